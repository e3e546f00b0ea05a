/*
 * Writes a DataTable to a local report file as CSV, Excel or HTML, chosen by the extension of the
 * target path. ExporttoLocal first settles a working folder: a path read from an XML settings file
 * under the common application data folder, or a fallback under the common documents folder. It
 * then builds a timestamped temporary file name in that folder and hands off to one of the three
 * private exporters. Each exporter sets shared static values on mGlob, drives its report writer
 * through start, append and end, and then copies the temporary file to the requested path
 * following the overwrite rule before deleting the temporary file. Every method catches its own
 * exceptions and only logs the message, so callers never see a failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using App.Strings;
using Pelvera.Office.Application.Logging;
using Pelvera.ReportServices;
using System.Xml.Linq;
using OverwriteCondition = IxneVio.OverwriteCondition;

namespace SPTaskRunner
{
    /// <summary>
    /// Holds no instance state; each export reads shared static values from
    /// MailSuite.Support.Valuestore and writes shared static values on mGlob, so two exports
    /// running at once touch the same mGlob fields.
    /// </summary>
    public class ManagerExport
    {
        /// <summary>
        /// Entry point; picks the working folder, then the format, then delegates.
        /// ManagerUserReport left empty selects the plain table layout in the exporters, while any
        /// non-empty value selects the user report layout; Filledlabels replaces its text there.
        /// </summary>
        public void ExporttoLocal(DataTable recordsTable, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string ManagerUserReport="")
        {
            try
            {
                string defaultprogramdataPath = string.Empty;
                // The settings folder is composed from the common application data folder and
                // fixed table strings, and is created if absent so later runs can find the
                // settings file in it.
                string xmlPath = string.Format(StringTable.LoadString408(), Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.LoadString409(), StringTable.LoadString410(), StringTable.LoadString411(), StringTable.LoadString412());
                if (!Directory.Exists(xmlPath))
                {
                    Directory.CreateDirectory(xmlPath);
                }
                string XmlFilePath = string.Format(StringTable.LoadString413(), xmlPath);
                // Without a settings file, the working folder falls back to a path under the
                // common documents folder and the XML is never read.
                if (!File.Exists(XmlFilePath))
                {
                    defaultprogramdataPath = string.Format(StringTable.TextSegment154(), Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), StringTable.LoadString410(), StringTable.TextSegment155());
                }
                else
                {
                    XDocument DefaultPathDoc = XDocument.Load(XmlFilePath);
                    // Selects every descendant with the configured element name, at any depth in
                    // the document.
                    IEnumerable<XElement> queInfo = from di in DefaultPathDoc.Descendants(StringTable.LoadString415()) select di;
                    // Each matching element overwrites defaultprogramdataPath, so when several
                    // match, the last one in document order wins. When none match, the path stays
                    // as the empty string it started as.
                    foreach (XElement XRSetup in queInfo)
                    {
                        // A matching element without the expected child makes Element return null,
                        // and reading Value then throws. That error is logged here and the path
                        // keeps whatever an earlier element set.
                        try
                        {
                            defaultprogramdataPath = string.Format(StringTable.LoadString414(), XRSetup.Element(StringTable.LoadString416()).Value, StringTable.TextSegment155());
                        }
                        catch (Exception Ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment156(), StringTable.DecodeAt156812Len34(), Ex.Message);
                        }
                    }
                }
                // If the settings file yielded no path, defaultprogramdataPath is empty;
                // Directory.CreateDirectory rejects an empty path and throws. The outer catch then
                // logs the error and no export happens.
                if (!Directory.Exists(defaultprogramdataPath))
                {
                    Directory.CreateDirectory(defaultprogramdataPath);
                }
                string marprogdata_temp = "";
                // Path.GetExtension returns an empty string when localPath has no extension, which
                // falls through to the HTML branch below.
                string extensionFromlocalPath = Path.GetExtension(localPath);


                // The extension is lower-cased before comparing, so the match is case-insensitive
                // for the first two formats. Any extension that matches neither of them, including
                // none at all, is exported as HTML.
                if (extensionFromlocalPath.ToLower() == StringTable.TextSegment157())
                {
                    // The temporary file name combines the working folder with the current time
                    // formatted by the shared timestamp pattern. Two exports whose timestamps
                    // format to the same text get the same temporary name.
                    marprogdata_temp = string.Format(StringTable.TextSegment158(), defaultprogramdataPath, DateTime.Now.ToString(StringTable.TextSegment148()));
                    exportToCSV(recordsTable, marprogdata_temp, localPath, overwriteConditon, reportName, EvalRestriction, ManagerUserReport);
                }
                else if (extensionFromlocalPath.ToLower() == StringTable.TextSegment159())
                {
                    marprogdata_temp = string.Format(StringTable.TextSegment160(), defaultprogramdataPath, DateTime.Now.ToString(StringTable.TextSegment148()));
                    exportToExcel(recordsTable, marprogdata_temp, localPath, overwriteConditon, reportName, EvalRestriction, ManagerUserReport);
                }
                else
                {
                    marprogdata_temp = string.Format(StringTable.TextSegment161(), defaultprogramdataPath, DateTime.Now.ToString(StringTable.TextSegment148()));
                    exportToHTML(recordsTable, marprogdata_temp, localPath, overwriteConditon, reportName, EvalRestriction, ManagerUserReport);
                }
            }
            catch (Exception ex)
            {
                // Reached only by errors in folder and settings handling, or in building the
                // temporary name, since each exporter catches its own errors. Only the message is
                // logged and the method returns normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment150(), StringTable.TextSegment162(), ex.Message);
            }
        }

        /// <summary>
        /// Generates the HTML report into fileName, then moves it to outPutFile or a derived name.
        /// The copy steps below read fileName, so they rely on the report having been written there
        /// by the time EndReportProcessing returns.
        /// </summary>
        private void exportToHTML(DataTable records, string fileName, string outPutFile, OverwriteCondition overwrite, string reportName, bool IsEval, string ManagerUserReport = "")
        {
            try
            {
                CustomHTMLExport xht = new CustomHTMLExport();
                // These mGlob values are set before StartReportProcessing so the writer starts
                // from the current error log path and a counter reset to zero for this export.
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                xht.Productname = StringTable.LoadString410();
                xht.ProductVersion = StringTable.Я();
                xht.InputFileName = fileName;
                xht.ReportName = reportName;
                xht.AddReportHeader(StringTable.TextSegment139(), reportName);
                xht.IsEval = IsEval;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                // Together with the next check, EVAL_RECORD_COUNT ends up equal to SPEvalLimit
                // whenever that limit is non-zero, and -1 when it is zero, whatever IsEval is. For
                // example, a limit of 50 gives 50, and a limit of 0 with IsEval true is first set
                // to 0 and then replaced by -1.
                if (IsEval || (MailSuite.Support.Valuestore.SPEvalLimit != 0))
                {
                    mGlob.EVAL_RECORD_COUNT = (long)MailSuite.Support.Valuestore.SPEvalLimit;
                }
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1L;
                }
                // The writer is driven strictly in the order start, append, end; the append call
                // is one of two forms depending on ManagerUserReport.
                xht.StartReportProcessing();
                if (String.IsNullOrEmpty(ManagerUserReport))
                {
                    xht.AppendDataFromDataTable(ref records);
                }
                else
                {
                    string strReportTitle = string.Empty, strReportDescription = string.Empty, strLabel1 = string.Empty, strLabel2 = string.Empty;
                    // Filledlabels overwrites ManagerUserReport and the title, description and
                    // label strings in place. The labels stay empty if the report name matches
                    // none of its cases.
                    Filledlabels(reportName, ref ManagerUserReport, ref strReportTitle, ref strReportDescription, ref strLabel1, ref strLabel2);
                    // records and ManagerUserReport are passed by ref, so the writer is able to
                    // replace the caller's references.
                    xht.AppendUserReportDataFromDataTable(ref records, ref ManagerUserReport, strReportTitle, strReportDescription, strLabel1, strLabel2);
                }
                xht.EndReportProcessing("");

                // When the target does not exist, the temporary file is copied there and then
                // deleted. When it does exist, the overwrite setting decides between a new
                // timestamped name and replacing a file.
                if (!File.Exists(outPutFile))
                {
                    File.Copy(fileName, outPutFile);
                    File.Delete(fileName);
                }
                else
                {
                    string extDir = Path.GetDirectoryName(outPutFile);
                    string extFileName = Path.GetFileNameWithoutExtension(outPutFile);
                    string extFileExtn = Path.GetExtension(outPutFile);
                    // In rename mode the existing target is left alone and the report goes to a
                    // new name built with the same timestamp pattern as the temporary file.
                    if (overwrite == OverwriteCondition.rename)
                    {
                        string renameString = string.Empty;
                        // For report names in this fixed set, the report name is appended to the
                        // base file name after a separator, so those reports get names that differ
                        // by report. Other names keep the target's base name.
                        if (reportName == StringTable.TextSegment140() || reportName == StringTable.TextSegment141() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment143() || reportName == StringTable.TextSegment144() || reportName == StringTable.TextSegment145())
                        {
                            renameString = string.Format(StringTable.TextSegment146(), extDir, extFileName + StringTable.TextSegment147() + reportName, DateTime.Now.ToString(StringTable.TextSegment148()), extFileExtn);
                        }
                        else
                        {
                            renameString = string.Format(StringTable.TextSegment146(), extDir, extFileName, DateTime.Now.ToString(StringTable.TextSegment148()), extFileExtn);
                        }
                        // This copy does not overwrite, so it throws if a file with the
                        // timestamped name already exists. The catch below then logs it and the
                        // temporary file is not deleted.
                        File.Copy(fileName, renameString);
                    }
                    else
                    {
                        // Outside rename mode the destination is rebuilt from the target's folder,
                        // base name and extension, with the same report-name suffix rule as in
                        // rename mode.
                        string newPath = string.Empty; ;
                        if (reportName == StringTable.TextSegment140() || reportName == StringTable.TextSegment141() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment143() || reportName == StringTable.TextSegment144() || reportName == StringTable.TextSegment145())
                        {
                            newPath = string.Format(StringTable.TextSegment149(), extDir, extFileName + StringTable.TextSegment147() + reportName, extFileExtn);
                        }
                        else
                        {
                            newPath = string.Format(StringTable.TextSegment149(), extDir, extFileName, extFileExtn);
                        }
                        // Passing true lets this copy replace an existing file at newPath.
                        File.Copy(fileName, newPath, true);
                    }
                    // The temporary file is removed only after a successful copy; a failed copy
                    // skips this and leaves it in the working folder.
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                // Logs with a message specific to the HTML path and swallows the exception, so
                // ExporttoLocal carries on as if the export finished.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment150(), StringTable.TextSegment153(), ex.Message);
            }
        }

        /// <summary>
        /// Same flow as exportToHTML with three differences: the column count is published on
        /// mGlob, the header is added only for a non-empty report name, and records are passed to
        /// the writer by value rather than by ref.
        /// </summary>
        private void exportToExcel(DataTable records, string fileName, string outPutFile, OverwriteCondition overwrite, string reportName, bool IsEval, string ManagerUserReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                CustomExcelExport xlt = new CustomExcelExport();
                xlt.Productname = StringTable.LoadString410();
                xlt.productVersion = StringTable.Я();
                xlt.InputFileName = fileName;
                xlt.Reportname = reportName;

                // Published on mGlob before StartReportProcessing, so the writer has the column
                // count from the start of the report.
                mGlob.ExcelColumnCount = records.Columns.Count;
                // An empty reportName produces no header row here, whereas the HTML and CSV paths
                // always add one.
                if (reportName != "")
                {
                    xlt.AddReportHeader(StringTable.TextSegment139(), reportName);
                }
                xlt.IsEval = IsEval;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                // Same rule as in exportToHTML: a non-zero SPEvalLimit is used as is and zero
                // becomes -1.
                if (IsEval || (MailSuite.Support.Valuestore.SPEvalLimit != 0))
                {
                    mGlob.EVAL_RECORD_COUNT = (long)MailSuite.Support.Valuestore.SPEvalLimit;
                }
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1L;
                }
                xlt.StartReportProcessing();
                if (String.IsNullOrEmpty(ManagerUserReport))
                {
                    xlt.AppendDataFromDataTable(records);
                }
                else
                {
                    string strReportTitle = string.Empty, strReportDescription = string.Empty, strLabel1 = string.Empty, strLabel2 = string.Empty;
                    Filledlabels(reportName, ref ManagerUserReport, ref strReportTitle, ref strReportDescription, ref strLabel1, ref strLabel2);
                    // Unlike the HTML and CSV calls, nothing is passed by ref here, so the writer
                    // cannot replace the caller's table or column text.
                    xlt.AppendUserReportDataFromDataTable(records, ManagerUserReport, strReportTitle, strReportDescription, strLabel1, strLabel2);
                }
                xlt.EndReportProcessing("");

                // File placement follows the same rules as exportToHTML: a direct copy when the
                // target is absent, and otherwise a timestamped name or an overwrite, each with
                // the report-name suffix rule.
                if (!File.Exists(outPutFile))
                {
                    File.Copy(fileName, outPutFile);
                    File.Delete(fileName);
                }
                else
                {
                    string extDir = Path.GetDirectoryName(outPutFile);
                    string extFileName = Path.GetFileNameWithoutExtension(outPutFile);
                    string extFileExtn = Path.GetExtension(outPutFile);
                    if (overwrite == OverwriteCondition.rename)
                    {
                        string renameString = string.Empty;
                        if (reportName == StringTable.TextSegment140() || reportName == StringTable.TextSegment141() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment143() || reportName == StringTable.TextSegment144() || reportName == StringTable.TextSegment145())
                        {
                            renameString = string.Format(StringTable.TextSegment146(), extDir, extFileName + StringTable.TextSegment147() + reportName, DateTime.Now.ToString(StringTable.TextSegment148()), extFileExtn);
                        }
                        else
                        {
                            renameString = string.Format(StringTable.TextSegment146(), extDir, extFileName, DateTime.Now.ToString(StringTable.TextSegment148()), extFileExtn);
                        }
                        File.Copy(fileName, renameString);
                    }
                    else
                    {
                        string newPath = string.Empty; ;
                        if (reportName == StringTable.TextSegment140() || reportName == StringTable.TextSegment141() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment143() || reportName == StringTable.TextSegment144() || reportName == StringTable.TextSegment145())
                        {
                            newPath = string.Format(StringTable.TextSegment149(), extDir, extFileName + StringTable.TextSegment147() + reportName, extFileExtn);
                        }
                        else
                        {
                            newPath = string.Format(StringTable.TextSegment149(), extDir, extFileName, extFileExtn);
                        }
                        File.Copy(fileName, newPath, true);
                    }
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                // Logs with the message for the Excel path and swallows the exception.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment150(), StringTable.TextSegment152(), ex.Message);
            }
        }

        /// <summary>
        /// CSV counterpart of exportToHTML, with the same configuration, writer call order, eval
        /// limit rule and file placement; records and column text are passed by ref.
        /// </summary>
        private void exportToCSV(DataTable records, string fileName, string outPutFile, OverwriteCondition overwrite, string reportName, bool IsEval, string ManagerUserReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                CustomCSVExport ce = new CustomCSVExport();
                ce.Productname = StringTable.LoadString410();
                ce.ProductVersion = StringTable.Я();
                ce.InputFileName = fileName;
                ce.ReportName = reportName;
                // As in the HTML path, the header is added even when reportName is empty.
                ce.AddReportHeader(StringTable.TextSegment139(), reportName);
                ce.IsEval = IsEval;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                if (IsEval || (MailSuite.Support.Valuestore.SPEvalLimit != 0))
                {
                    mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.SPEvalLimit;
                }
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1L;
                }
                ce.StartReportProcessing();
                if (String.IsNullOrEmpty(ManagerUserReport))
                {
                    // The writer's method names here use Datatable, unlike the DataTable spelling
                    // on the other two writers.
                    ce.AppendDataFromDatatable(ref records);
                }
                else
                {
                    string strReportTitle = string.Empty, strReportDescription = string.Empty, strLabel1 = string.Empty, strLabel2 = string.Empty;
                    Filledlabels(reportName, ref ManagerUserReport, ref strReportTitle, ref strReportDescription, ref strLabel1, ref strLabel2);
                    ce.AppendUserReportDataFromDatatable(ref records, ref ManagerUserReport, strReportTitle, strReportDescription, strLabel1, strLabel2);
                }
                ce.EndReportProcessing("");

                // File placement follows the same rules as exportToHTML.
                if (!File.Exists(outPutFile))
                {
                    File.Copy(fileName, outPutFile);
                    File.Delete(fileName);
                }
                else
                {
                    string extDir = Path.GetDirectoryName(outPutFile);
                    string extFileName = Path.GetFileNameWithoutExtension(outPutFile);
                    string extFileExtn = Path.GetExtension(outPutFile);
                    if (overwrite == OverwriteCondition.rename)
                    {
                        string renameString = string.Empty;
                        if (reportName == StringTable.TextSegment140() || reportName == StringTable.TextSegment141() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment143() || reportName == StringTable.TextSegment144() || reportName == StringTable.TextSegment145())
                        {
                            renameString = string.Format(StringTable.TextSegment146(), extDir, extFileName + StringTable.TextSegment147() + reportName, DateTime.Now.ToString(StringTable.TextSegment148()), extFileExtn);
                        }
                        else
                        {
                            renameString = string.Format(StringTable.TextSegment146(), extDir, extFileName, DateTime.Now.ToString(StringTable.TextSegment148()), extFileExtn);
                        }
                        File.Copy(fileName, renameString);
                    }
                    else
                    {
                        string newPath = string.Empty; ;
                        if (reportName == StringTable.TextSegment140() || reportName == StringTable.TextSegment141() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment142() || reportName == StringTable.TextSegment143() || reportName == StringTable.TextSegment144() || reportName == StringTable.TextSegment145())
                        {
                            newPath = string.Format(StringTable.TextSegment149(), extDir, extFileName + StringTable.TextSegment147() + reportName, extFileExtn);
                        }
                        else
                        {
                            newPath = string.Format(StringTable.TextSegment149(), extDir, extFileName, extFileExtn);
                        }
                        File.Copy(fileName, newPath, true);
                    }
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                // Logs with the message for the CSV path and swallows the exception.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment150(), StringTable.TextSegment151(), ex.Message);
            }
        }

        // This method will give value to coloumn namescommonlabel, reportTitle based on reportname
        private void Filledlabels(string Reportname, ref string columnnames, ref string reportTitle, ref string reportDescription, ref string Label1, ref string Label2)
        {
            // Every caller passes empty strings for the title, description and labels, so any
            // value not set below stays empty.
            try
            {
                reportTitle = StringTable.TextSegment126();
                reportDescription = StringTable.TextSegment127();
                // columnnames is replaced before any comparison, so the text the caller passed in
                // is never used. Only the Е and Ж cases below change it again.
                columnnames = StringTable.LoadString345();

                // Report names are compared exactly, so letter case counts. A name that matches no
                // case keeps the defaults above, and Label1 and Label2 keep the caller's values.
                if (Reportname == StringTable.TextSegment128())
                {
                    Label1 = StringTable.TextSegment129();
                    Label2 = StringTable.TextSegment130();
                }
                else if (Reportname == StringTable.Е())
                {
                    Label1 = StringTable.TextSegment129();
                    Label2 = StringTable.TextSegment131();
                    columnnames = StringTable.TextSegment132();
                }
                else if (Reportname == StringTable.Ж())
                {
                    Label1 = StringTable.TextSegment133();
                    Label2 = StringTable.TextSegment131();
                    columnnames = StringTable.TextSegment132();
                }
                else if (Reportname == StringTable.TextSegment134())
                {
                    // Label2 is explicitly cleared for this case and the next, so only one label
                    // is supplied.
                    Label1 = StringTable.TextSegment135();
                    Label2 = "";
                }
                else if (Reportname == StringTable.TextSegment136())
                {
                    Label1 = StringTable.TextSegment135();
                    Label2 = "";
                }
            }

            catch (Exception Ex)
            {
                // Values assigned before the failure keep their new contents in the caller's
                // variables. The caller still goes on to append data with them.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment137(), StringTable.TextSegment138(), Ex.Message);
            }
        }
    }
}
