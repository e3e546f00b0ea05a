/*
 * Exports a DataTable of report rows to a CSV, XLSX or HTML file and places the result at a path
 * the caller chooses. ExporttoLocal first picks a working folder, either from an
 * AppdataFolder/Location entry in a settings.xml under the machine-wide application data folder or
 * from a fixed Export folder under public documents. It then names a timestamped temp file there
 * and dispatches on the extension of the requested path. Each writer sets shared static settings
 * on mGlob, drives its exporter through Start, Append and End, copies the temp file to a final
 * name (timestamped, overwritten or derived from the report title) and deletes the temp file. Each
 * method catches its own exceptions and logs them through ActiveErrorLogWriter, so callers get no
 * failure signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.Win32;
using System.Xml.Linq;
using MailSuite.Support;
using System.IO;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using static Pelvera.Office.Application.Logging.ErrorLog;
using ExchgTaskRunner;

namespace ExchgTaskRunner
{
    /// <summary>
    /// Holds no instance state; per-export settings arrive as parameters or through static members
    /// of mGlob, Valuestore and ExchgTaskRunner, so exports running at the same time share those
    /// statics.
    /// </summary>
    public class ExportExchg
    {

        /// <summary>
        /// localPath is the final destination, and only its extension chooses the format. The other
        /// arguments are passed unchanged to the chosen writer, and any exception raised here is
        /// logged and not rethrown.
        /// </summary>
        public void ExporttoLocal(DataTable recordsTable, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {

            try
            {
                string tgtPath = string.Empty;
                // Config folder under the machine-wide application data folder (for example
                // C:\ProgramData on a typical install), created if missing before settings.xml is
                // looked for inside it.
                string _FexchangeLocation = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(_FexchangeLocation))
                {
                    Directory.CreateDirectory(_FexchangeLocation);
                }
                string _AppDataLocation = string.Format("{0}\\settings.xml", _FexchangeLocation);
                // Without settings.xml, the working folder falls back to an Export folder under
                // the public documents folder.
                if (!System.IO.File.Exists(_AppDataLocation))
                {
                    tgtPath = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    XDocument xmlDoc = XDocument.Load(_AppDataLocation);
                    // Each AppdataFolder element is visited, and each successful read overwrites
                    // tgtPath, so the last one with a Location child wins; Location values D:\a
                    // then D:\b give D:\b\Export.
                    IEnumerable<XElement> xAppDataLocaiton = xmlDoc.Descendants("AppdataFolder");
                    foreach (XElement itemEntry in xAppDataLocaiton)
                    {
                        // A missing Location child throws on .Value; the inner catch logs it and
                        // moves on, leaving tgtPath at the previous element's value, or empty if
                        // no element has succeeded yet.
                        try
                        {
                            tgtPath = string.Format("{0}\\{1}", itemEntry.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // If tgtPath is still empty here (settings.xml exists but yields no Location),
                // CreateDirectory throws, the outer catch logs it and no file is written.
                if (!Directory.Exists(tgtPath))
                {
                    Directory.CreateDirectory(tgtPath);
                }
                string _Fname = string.Empty;

                // The comparisons below use ToLower, so report.CSV takes the CSV branch; any other
                // extension, or none at all, falls to the HTML branch.
                string fileExt = Path.GetExtension(localPath);
                //Export .csv file
                if (fileExt.ToLower() == ".csv")
                {
                    // The temp name stamp uses "hh", the 12-hour clock with no AM/PM marker, so an
                    // export at 14:30:05 ends in 02-30-05, as one at 02:30:05 would.
                    _Fname = string.Format("{0}\\exportcsv_{1}.csv", tgtPath, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                    WriteToCsvFile(recordsTable, _Fname, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);
                }
                //Export .xlsx file
                else if (fileExt.ToLower() == ".xlsx")
                {
                    // All three temp names share the exportcsv_ prefix and the same stamp, so only
                    // the extension tells the formats apart.
                    _Fname = string.Format("{0}\\exportcsv_{1}.xlsx", tgtPath, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                    WriteToXlsxFile(recordsTable, _Fname, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);

                }
                //Export .htm file
                else
                {
                    _Fname = string.Format("{0}\\exportcsv_{1}.html", tgtPath, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                    WriteToHtmlFile(recordsTable, _Fname, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);
                }
            }
            catch (Exception e)
            {
                // Catches failures from folder setup, settings parsing and the extension check;
                // failures inside a writer are caught and logged by that writer instead.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "exporttolocal", e.Message);
            }
        }

        /// <summary>
        /// Method to Append reportdata to HTML
        /// </summary>
        /// <param name="recordsTable"></param>
        /// <param name="fName"></param>
        /// <param name="finalfname"></param>
        /// <param name="overwriteConditon"></param>
        private void WriteToHtmlFile(DataTable recordsTable, string fName, string finalfname, OverwriteCondition overwriteConditon, string reportname, bool IsEvel, string Userrept = "")
        {
            // The order below is fixed: configure the exporter and the static mGlob values, then
            // StartReportProcessing, the append call and EndReportProcessing, and only then move
            // the temp file. The exporter is given fName as its InputFileName, and the copy steps
            // read fName after processing ends.
            try
            {
                Pelvera.ReportServices.CustomHTMLExport objHtml = new Pelvera.ReportServices.CustomHTMLExport();
                // mGlob is static, so the error log path is refreshed and EvalCounter is zeroed
                // before every export; otherwise a count left by an earlier run would carry into
                // this one.
                Pelvera.ReportServices.mGlob.ErrLogFilePath = Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                objHtml.Productname = "Pelvera Office 365 Management Suite";
                objHtml.ProductVersion = "6.3";
                objHtml.InputFileName = fName;
                objHtml.ReportName = reportname;
                objHtml.AddReportHeader("Report Name", reportname);
                // The five response-time report names get an extra "Current View" header from the
                // static ExchgTaskRunner.Filtertype; the same five names are tested again below
                // when the file name is chosen.
                if (reportname == "Response Time Summary" ||
                    reportname == "Response Time Summary for Mailbox" ||
                    reportname == "Response Time Summary for Distribution Group" ||
                    reportname == "Response Time Summary for Shared Mailbox" ||
                    reportname == "Response Time for mails from External users"
                   )
                {
                    objHtml.AddReportHeader("Current View", ExchgTaskRunner.Filtertype);
                }
                objHtml.IsEval = IsEvel;
                Pelvera.ReportServices.mGlob.LicenseType = Valuestore.gstrLicenseType;
                // With a limit of 0, IsEval is forced off and EVAL_RECORD_COUNT is set to -1,
                // whatever IsEvel says; e.g. limit 0 with IsEvel false ends with IsEval false and
                // count -1.
                if (Valuestore.ExchgEvalLimit == 0)
                {
                    objHtml.IsEval = false;
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;

                }
                // Limit 500 gives count 500 whatever IsEvel is, and IsEval keeps the caller's
                // value. Limit 0 with IsEvel true also enters this block, so the -1 set just above
                // becomes 0 while IsEval stays false.
                if (IsEvel || Valuestore.ExchgEvalLimit != 0)
                {
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = (long)Valuestore.ExchgEvalLimit;

                }

                objHtml.StartReportProcessing();
                // A null or empty Userrept takes the plain table path; otherwise the helper fills
                // the four header names and also replaces Userrept before it reaches the exporter.
                if (string.IsNullOrEmpty(Userrept))
                {
                    objHtml.AppendDataFromDataTable(ref recordsTable);
                }
                else
                {
                    string h1 = string.Empty, h2 = string.Empty, h3 = string.Empty, h4 = string.Empty;
                    GetReportExpanderandChildNamesReport(reportname, ref Userrept, ref h1, ref h2, ref h3, ref h4);
                    objHtml.AppendUserReportDataFromDataTable(ref recordsTable, ref Userrept, h1, h2, h3, h4);
                }
                objHtml.EndReportProcessing("");

                //Overwrite Fresh or Rename Mechanism
                if (System.IO.File.Exists(finalfname) || reportname == "Response Time Summary" ||
                    reportname == "Response Time Summary for Mailbox" ||
                    reportname == "Response Time Summary for Shared Mailbox" ||
                    reportname == "Response Time Summary for Distribution Group" ||
                    reportname == "Response Time for mails from External users")
                {
                    // Reached when the destination already exists, or when the report is one of
                    // the five response-time reports even if no file is there yet. The directory,
                    // bare name and extension are split here so a new name can be built from them.
                    string strDirectoty = Path.GetDirectoryName(finalfname);
                    string strFileName = Path.GetFileNameWithoutExtension(finalfname);
                    string strFileExt = Path.GetExtension(finalfname);
                    // rename keeps any existing file and copies to a new timestamped name; any
                    // other OverwriteCondition value replaces the target file.
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string newfName = string.Empty;
                        if (reportname == "List of Role Groups" ||
                            reportname == "List of Groups"
                            || reportname == "Recently added Users" ||
                            reportname == "Recently added Users" ||
                            reportname == "Recently added Groups" ||
                            reportname == "List of Mailboxes" ||
                            reportname == "List of Users"
                           )
                        {
                            // Example: finalfname C:\out\rep.html, report "List of Users" at
                            // 14:30:05 gives C:\out\rep_List of Users_2024-03-01-14-30-05.html.
                            // The hour is 24-hour, so only exports in the same second share a
                            // name.
                            newfName = string.Format("{0}\\{1}_{2}{3}", strDirectoty, strFileName + "_" + reportname, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), strFileExt);
                        }
                        else
                        {
                            newfName = string.Format("{0}\\{1}_{2}{3}", strDirectoty, strFileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), strFileExt);
                        }
                        // This copy does not overwrite, so a name taken in the same second gets
                        // a counter: rep_2024-03-01-14-30-05_1.html.
                        string stampedfName = newfName;
                        for (int n = 1; System.IO.File.Exists(newfName); n++)
                        {
                            // The counter goes in front of the extension: the extension is cut off
                            // the stamped name and _1, _2 and so on are tried in turn until a free
                            // name turns up.
                            newfName = string.Format("{0}_{1}{2}", stampedfName.Substring(0, stampedfName.Length - strFileExt.Length), n, strFileExt);
                        }
                        System.IO.File.Copy(fName, newfName);
                    }
                    else
                    {
                        // Non-rename path; the copy below passes overwrite true, so an existing
                        // file of the chosen name is replaced.
                        string FilteredfName = string.Empty;
                        if (reportname == "List of Role Groups" ||
                            reportname == "List of Groups"
                            || reportname == "Recently added Users" ||
                            reportname == "Recently added Users" ||
                            reportname == "Recently added Groups" ||
                            reportname == "List of Mailboxes" ||
                            reportname == "List of Users")
                        {
                            // List reports add the report title to the caller's name;
                            // C:\out\rep.csv for "List of Groups" becomes C:\out\rep_List of
                            // Groups.csv.
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, strFileName + "_" + reportname, strFileExt);
                        }
                        else if (reportname == "Response Time Summary" ||
                        reportname == "Response Time Summary for Mailbox" ||
                        reportname == "Response Time Summary for Distribution Group" ||
                        reportname == "Response Time Summary for Shared Mailbox" ||
                        reportname == "Response Time for mails from External users")
                        {
                            // Response-time reports drop the caller's file name entirely and use
                            // task name, dash and current view; task Daily with view Weekly gives
                            // C:\out\Daily-Weekly.html.
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, ExchgTaskRunner._TaskName + "-" + ExchgTaskRunner.Filtertype, strFileExt);
                        }
                        else
                        {
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, strFileName, strFileExt);
                        }
                        System.IO.File.Copy(fName, FilteredfName, true);
                    }
                    // The temp file is removed only after a copy succeeds; if a copy throws,
                    // control jumps to the catch and fName stays in the working folder.
                    System.IO.File.Delete(fName);
                }
                else
                {
                    // The destination was absent at the check above, so a plain copy is used. List
                    // reports keep the caller's file name unchanged here, so "List of Users" to a
                    // new C:\out\rep.html lands at C:\out\rep.html with no title suffix.
                    System.IO.File.Copy(fName, finalfname);
                    System.IO.File.Delete(fName);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, with no stack trace, and the caller is not
                // told that the export failed.
                ActiveErrorLogWriter.WriteToLog("publishfile", "writetohtml", e.Message);
            }
        }

        /// <summary>
        /// Method to Append reportdata to Xlsx
        /// </summary>
        /// <param name="recordsTable"></param>
        /// <param name="fName"></param>
        /// <param name="finalfname"></param>
        /// <param name="overwriteConditon"></param>
        private void WriteToXlsxFile(DataTable recordsTable, string fName, string finalfname, OverwriteCondition overwriteConditon, string reportname, bool IsEvel, string UserRept = "")
        {
            // Same sequence as WriteToHtmlFile, with two differences: mGlob.ExcelColumnCount is
            // taken from the table before processing, and the "Report Name" header is skipped when
            // reportname is empty.
            try
            {
                Pelvera.ReportServices.mGlob.ErrLogFilePath = Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomExcelExport objExportToExcel = new Pelvera.ReportServices.CustomExcelExport();
                objExportToExcel.Productname = "Pelvera Office 365 Management Suite";
                objExportToExcel.productVersion = "6.3";
                objExportToExcel.InputFileName = fName;
                objExportToExcel.Reportname = reportname;
                // Set from the incoming table before any processing call; a table with no columns
                // stores 0.
                Pelvera.ReportServices.mGlob.ExcelColumnCount = recordsTable.Columns.Count;
                if (reportname != string.Empty)
                {
                    objExportToExcel.AddReportHeader("Report Name", reportname);
                }
                if (reportname == "Response Time Summary" ||
                   reportname == "Response Time Summary for Mailbox" ||
                   reportname == "Response Time Summary for Distribution Group" ||
                   reportname == "Response Time Summary for Shared Mailbox" ||
                   reportname == "Response Time for mails from External users")
                {
                    objExportToExcel.AddReportHeader("Current View", ExchgTaskRunner.Filtertype);
                }
                objExportToExcel.IsEval = IsEvel;
                Pelvera.ReportServices.mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Same evaluation rules as the HTML writer: a zero ExchgEvalLimit forces IsEval
                // off with count -1, and a nonzero limit becomes EVAL_RECORD_COUNT whatever IsEvel
                // is.
                if (Valuestore.ExchgEvalLimit == 0)
                {
                    objExportToExcel.IsEval = false;
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;

                }
                if (IsEvel || Valuestore.ExchgEvalLimit != 0)
                {
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = (long)Valuestore.ExchgEvalLimit;

                }

                objExportToExcel.StartReportProcessing();
                if (string.IsNullOrEmpty(UserRept))
                {
                    // Unlike the HTML and CSV exporters, this exporter takes the table and the
                    // user-report text by value rather than by ref.
                    objExportToExcel.AppendDataFromDataTable(recordsTable);
                }
                else
                {
                    string h1 = string.Empty, h2 = string.Empty, h3 = string.Empty, h4 = string.Empty;
                    // After this call UserRept holds "User Report" or "True", never the caller's
                    // text, and that value is what reaches AppendUserReportDataFromDataTable.
                    GetReportExpanderandChildNamesReport(reportname, ref UserRept, ref h1, ref h2, ref h3, ref h4);
                    objExportToExcel.AppendUserReportDataFromDataTable(recordsTable, UserRept, h1, h2, h3, h4);
                }
                objExportToExcel.EndReportProcessing("");

                //Overwrite Fresh or Rename Mechanism
                if (System.IO.File.Exists(finalfname) || reportname == "Response Time Summary" ||
                    reportname == "Response Time Summary for Mailbox" ||
                    reportname == "Response Time Summary for Shared Mailbox" ||
                    reportname == "Response Time Summary for Distribution Group" ||
                    reportname == "Response Time for mails from External users"
                    )
                {
                    // Entered when the .xlsx destination exists or the report is a response-time
                    // report; the name is then split so a new one can be built from its parts.
                    string strDirectoty = Path.GetDirectoryName(finalfname);
                    string strFileName = Path.GetFileNameWithoutExtension(finalfname);
                    string strFileExt = Path.GetExtension(finalfname);
                    // With rename, the timestamp uses "HH", the 24-hour clock, unlike the 12-hour
                    // stamp on the temp name.
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string newfName = string.Empty;
                        if (reportname == "List of Role Groups" ||
                            reportname == "List of Groups"
                            || reportname == "Recently added Users" ||
                            reportname == "Recently added Users" ||
                            reportname == "Recently added Groups" ||
                            reportname == "List of Mailboxes" ||
                            reportname == "List of Users"
                           )
                        {
                            // C:\out\rep.xlsx for "List of Mailboxes" at 14:30:05 becomes
                            // C:\out\rep_List of Mailboxes_ followed by the stamp ending 14-30-05,
                            // then .xlsx.
                            newfName = string.Format("{0}\\{1}_{2}{3}", strDirectoty, strFileName + "_" + reportname, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), strFileExt);
                        }
                        else
                        {
                            newfName = string.Format("{0}\\{1}_{2}{3}", strDirectoty, strFileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), strFileExt);
                        }

                        System.IO.File.Copy(fName, newfName);
                    }
                    else
                    {
                        string FilteredfName = string.Empty;
                        if (reportname == "List of Role Groups" ||
                            reportname == "List of Groups"
                            || reportname == "Recently added Users" ||
                            reportname == "Recently added Users" ||
                            reportname == "Recently added Groups" ||
                            reportname == "List of Mailboxes" ||
                            reportname == "List of Users")
                        {
                            // Overwrite path for list reports: the report title is added to the
                            // caller's name, with no timestamp.
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, strFileName + "_" + reportname, strFileExt);
                        }
                        else if (reportname == "Response Time Summary" ||
                        reportname == "Response Time Summary for Mailbox" ||
                        reportname == "Response Time Summary for Distribution Group" ||
                        reportname == "Response Time Summary for Shared Mailbox" ||
                        reportname == "Response Time for mails from External users")
                        {
                            // The response-time name depends only on the static task name and
                            // current view, so a later run with the same pair replaces the earlier
                            // workbook.
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, ExchgTaskRunner._TaskName + "-" + ExchgTaskRunner.Filtertype, strFileExt);
                        }
                        else
                        {
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, strFileName, strFileExt);
                        }

                        // overwrite true lets this copy replace a workbook of the same name.
                        System.IO.File.Copy(fName, FilteredfName, true);
                    }
                    System.IO.File.Delete(fName);
                }
                else
                {
                    // A new destination gets the caller's exact name, even for list and
                    // response-time reports not handled above.
                    System.IO.File.Copy(fName, finalfname);
                    System.IO.File.Delete(fName);
                }

            }
            catch (Exception e)
            {
                // Logged under the "writetoxlsx" tag, so failures here can be told apart from the
                // CSV and HTML writers in the log.
                ActiveErrorLogWriter.WriteToLog("publishfile", "writetoxlsx", e.Message);
            }



        }

        /// <summary>
        /// Method to Append reportdata to CSV
        /// </summary>
        /// <param name="recordsTable"></param>
        /// <param name="fName"></param>
        /// <param name="finalfname"></param>
        /// <param name="overwriteConditon"></param>
        private void WriteToCsvFile(DataTable recordsTable, string fName, string finalfname, OverwriteCondition overwriteConditon, string reportname, bool IsEvel, string UserRept = "")
        {
            // Same sequence as the other two writers; here both append calls take the table by
            // ref, and the user-report call also takes the report text by ref.
            try
            {
                Pelvera.ReportServices.mGlob.ErrLogFilePath = Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                // EvalCounter is zeroed before the exporter is created, so this CSV run starts its
                // count from nothing.
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomCSVExport objCsv = new Pelvera.ReportServices.CustomCSVExport();
                objCsv.Productname = "Pelvera Office 365 Management Suite";
                objCsv.ProductVersion = "6.3";
                objCsv.InputFileName = fName;
                objCsv.ReportName = reportname;
                // Added even when reportname is empty, as in the HTML writer and unlike the XLSX
                // writer.
                objCsv.AddReportHeader("Report Name", reportname);
                if (reportname == "Response Time Summary" ||
                    reportname == "Response Time Summary for Mailbox" ||
                    reportname == "Response Time Summary for Distribution Group" ||
                    reportname == "Response Time Summary for Shared Mailbox" ||
                    reportname == "Response Time for mails from External users")
                {
                    objCsv.AddReportHeader("Current View", ExchgTaskRunner.Filtertype);
                }
                objCsv.IsEval = IsEvel;
                Pelvera.ReportServices.mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Zero limit: IsEval off and count -1. Nonzero limit, say 500, gives count 500 in
                // the next block whatever IsEvel is.
                if (Valuestore.ExchgEvalLimit == 0)
                {
                    objCsv.IsEval = false;
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;

                }
                if (IsEvel || Valuestore.ExchgEvalLimit != 0)
                {
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = (long)Valuestore.ExchgEvalLimit;

                }

                objCsv.StartReportProcessing();
                // A null or empty UserRept appends the table as plain rows; any other value
                // switches to the user-report layout.
                if (string.IsNullOrEmpty(UserRept))
                {
                    objCsv.AppendDataFromDatatable(ref recordsTable);
                }
                else
                {
                    string h1 = string.Empty, h2 = string.Empty, h3 = string.Empty, h4 = string.Empty;
                    // Fills h1 to h4 and rewrites UserRept; for a report name the helper does not
                    // list, h3 and h4 stay empty strings.
                    GetReportExpanderandChildNamesReport(reportname, ref UserRept, ref h1, ref h2, ref h3, ref h4);
                    objCsv.AppendUserReportDataFromDatatable(ref recordsTable, ref UserRept, h1, h2, h3, h4);
                }
                objCsv.EndReportProcessing("");

                //Overwrite Fresh or Rename Mechanism
                if (System.IO.File.Exists(finalfname) || reportname == "Response Time Summary" ||
                    reportname == "Response Time Summary for Mailbox" ||
                    reportname == "Response Time Summary for Shared Mailbox" ||
                    reportname == "Response Time Summary for Distribution Group" ||
                    reportname == "Response Time for mails from External users")
                {
                    string strDirectoty = Path.GetDirectoryName(finalfname);
                    string strFileName = Path.GetFileNameWithoutExtension(finalfname);
                    string strFileExt = Path.GetExtension(finalfname);
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string newfName = string.Empty;
                        if (reportname == "List of Role Groups" ||
                            reportname == "List of Groups"
                            || reportname == "Recently added Users" ||
                            reportname == "Recently added Users" ||
                            reportname == "Recently added Groups" ||
                            reportname == "List of Mailboxes" ||
                            reportname == "List of Users"
                           )
                        {
                            // For a list report, C:\out\rep.csv at 09:05:00 becomes
                            // C:\out\rep_List of Users_ followed by the stamp ending 09-05-00,
                            // then .csv.
                            newfName = string.Format("{0}\\{1}_{2}{3}", strDirectoty, strFileName + "_" + reportname, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), strFileExt);
                        }
                        else
                        {
                            // Other reports put the stamp right after the caller's bare file name,
                            // before the extension.
                            newfName = string.Format("{0}\\{1}_{2}{3}", strDirectoty, strFileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), strFileExt);
                        }
                        System.IO.File.Copy(fName, newfName);
                    }
                    else
                    {
                        string FilteredfName = string.Empty;
                        if (reportname == "List of Role Groups" ||
                            reportname == "List of Groups"
                            || reportname == "Recently added Users" ||
                            reportname == "Recently added Users" ||
                            reportname == "Recently added Groups" ||
                            reportname == "List of Mailboxes" ||
                            reportname == "List of Users")
                        {
                            // List reports on the overwrite path: C:\out\rep.csv becomes
                            // C:\out\rep_Recently added Groups.csv.
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, strFileName + "_" + reportname, strFileExt);
                        }
                        else if (reportname == "Response Time Summary" ||
                        reportname == "Response Time Summary for Mailbox" ||
                        reportname == "Response Time Summary for Distribution Group" ||
                        reportname == "Response Time Summary for Shared Mailbox" ||
                        reportname == "Response Time for mails from External users")
                        {
                            // Response-time reports always leave the caller's file name aside on
                            // this path and use task name, dash and view.
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, ExchgTaskRunner._TaskName + "-" + ExchgTaskRunner.Filtertype, strFileExt);
                        }
                        else
                        {
                            FilteredfName = string.Format("{0}\\{1}{2}", strDirectoty, strFileName, strFileExt);
                        }

                        System.IO.File.Copy(fName, FilteredfName, true);
                    }
                    // Runs after either copy succeeds; a throwing copy skips it and leaves the
                    // temp CSV in the working folder.
                    System.IO.File.Delete(fName);
                }
                else
                {
                    // Copy first, then delete; if the copy throws, the delete never runs.
                    System.IO.File.Copy(fName, finalfname);
                    System.IO.File.Delete(fName);
                }
            }
            catch (Exception e)
            {
                // Logged under "writetocsv"; the method then returns normally to ExporttoLocal.
                ActiveErrorLogWriter.WriteToLog("publishfile", "writetocsv", e.Message);
            }
        }

        /// <summary>
        /// For UReports To Show in Reports
        /// </summary>
        /// <param name="repName"></param>
        /// <param name="userRept"></param>
        /// <param name="h1"></param>
        /// <param name="h2"></param>
        /// <param name="h3"></param>
        private void GetReportExpanderandChildNamesReport(string repName, ref string userRept, ref string h1, ref string h2, ref string h3, ref string h4)
        {
            // Supplies the header names for user-report exports. h1 and h2 are always "Header1"
            // and "Header2", and userRept is always overwritten. Five report names set h3 and h4;
            // any other name leaves them as passed in, which every caller in this class passes as
            // empty strings.
            try
            {
                h1 = "Header1";
                h2 = "Header2";
                // Default value, which the two OneDrive reports replace with "True" below; the
                // other three named reports keep "User Report".
                userRept = "User Report";

                if (repName == "Security Impact Report for Users")
                {
                    h3 = "Account Name";
                    h4 = "Group Membership";
                }
                else if (repName == "OneDrive User Permissions")
                {
                    h3 = "Account Name";
                    h4 = "OneDrive Access";
                    userRept = "True";
                }
                else if (repName == "OneDrive Non-Owner Permissions")
                {
                    h3 = "Folder or File Name";
                    h4 = "OneDrive Access";
                    userRept = "True";
                }
                else if (repName == "Response Time Report for Mailbox")
                {
                    // The response-time reports have a single child column, so h4 is set to an
                    // empty string.
                    h3 = "Sender of the first mail";
                    h4 = "";
                }
                else if (repName == "Response Time Report for Distribution Group")
                {
                    h3 = "Sender of the first mail";
                    h4 = "";
                }
            }
            catch (Exception ex)
            {
                // Logged under the class and method names rather than the "publishfile" tag the
                // writers use.
                ActiveErrorLogWriter.WriteToLog("ExportExchg", "GetReportExpanderandChildNamesReport", ex.Message);
            }
        }
    }
}
