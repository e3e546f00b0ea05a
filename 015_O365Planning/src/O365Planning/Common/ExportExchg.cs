/*
 * Exports a DataTable report to a chosen path as CSV, XLSX or HTML. ExporttoLocal picks a staging
 * folder, either from settings.xml in the common application data config folder or a default under
 * common documents, and then chooses the writer from the target path's extension. Each writer
 * splits the display name and day caption, adds report headers and sets the record-limit globals
 * in mGlob from Valuestore. It then runs its export object through StartReportProcessing, one
 * append and EndReportProcessing into a staging file. That file is copied to the target, asking
 * the user before an overwrite, and deleted; exceptions are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Pelvera.ReportServices;

namespace O365Planning.Common
{
    public class ExportExchg
    {
        /// <summary>
        /// Report title read by all three writers as the export object's report name; the HTML
        /// writer also uses it as the "Report Name" header text.
        /// </summary>
        public string ReportText { get; set; }

        /// <summary>
        /// The parameter ReportText hides the property of the same name and is passed on as
        /// displayReportName. ReportName becomes reportType and EvalRestriction becomes the
        /// writers' licence flag. localPath is the final destination, and at this stage only its
        /// extension is read. Any exception raised while the staging folder is prepared lands in
        /// the catch below and is logged, and the method returns nothing.
        /// </summary>
        public void ExporttoLocal(DataTable recordsTable, string localPath, string ReportText, string ReportName, bool EvalRestriction,
            Dictionary<string, string> reportHeaders, string UserReport = "")
        {
            try
            {
                var exportDir = string.Empty;
                // The config folder is CommonApplicationData\Contoso\Contoso Office 365 Management
                // Suite\6x\Config, and it is created if absent before settings.xml is looked for.
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}",
               Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                 "Contoso", "Contoso Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(configFolder))
                {
                    System.IO.Directory.CreateDirectory(configFolder);
                }
                string settingsFile = string.Format("{0}\\settings.xml",
              configFolder);
                if (!System.IO.File.Exists(settingsFile))
                {
                    // Without settings.xml the staging folder defaults to CommonDocuments\Office
                    // 365 Suite\Export.
                    exportDir = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Office 365 Suite", "Export");
                }
                else
                {
                    XDocument doc = XDocument.Load(settingsFile);
                    // Each AppdataFolder element overwrites exportDir, so the last one in document
                    // order wins. An element without a Location child makes .Value throw on null;
                    // that error is logged, the loop moves on, and the previous value is kept. If
                    // no element yields a value, exportDir stays empty, the CreateDirectory below
                    // throws, and the outer catch logs it, so no export happens.
                    foreach (XElement xElement in doc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            exportDir = string.Format("{0}\\{1}", xElement.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                if (!System.IO.Directory.Exists(exportDir))
                {
                    System.IO.Directory.CreateDirectory(exportDir);
                }

                var fileName = string.Empty;
                // GetExtension returns the dot and suffix, e.g. ".CSV" for Report.CSV, which
                // ToLower turns into ".csv". An empty extension or any other one, ".html"
                // included, falls through to the HTML writer.
                string fileExt = System.IO.Path.GetExtension(localPath);
                if (fileExt.ToLower() == ".csv")
                {
                    // Staging names start with exportcsv_ whatever the format. The hh pattern is a
                    // 12-hour clock with no AM/PM marker, so 13:05:09 renders as 01-05-09. The
                    // writer sets this path as its InputFileName and later copies it to localPath.
                    fileName = string.Format("{0}\\exportcsv_{1}.csv", exportDir, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    this.WriteToCsvFile(recordsTable, fileName, localPath, ReportText, ReportName, EvalRestriction, reportHeaders, UserReport);
                }
                else if (fileExt.ToLower() == ".xlsx")
                {
                    fileName = string.Format("{0}\\exportcsv_{1}.xlsx", exportDir, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    this.WriteToXlsxFile(recordsTable, fileName, localPath, ReportText, ReportName, EvalRestriction, reportHeaders, UserReport);
                }
                else
                {
                    fileName = string.Format("{0}\\exportcsv_{1}.html", exportDir, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    this.WriteToHTMLFile(recordsTable, fileName, localPath, ReportText, ReportName, EvalRestriction, reportHeaders, UserReport);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "exporttolocal", ex.Message);
            }
        }
        /// <summary>
        /// Builds the report into fileAbsolutePath, the staging file, and then moves it to
        /// htmlFilePath. This writer takes the report name and the "Report Name" header from the
        /// ReportText property, so displayReportName only decides whether that header and the
        /// caption are added. reportType feeds only the expander lookup for user reports, and
        /// isLicensed seeds IsEval.
        /// </summary>
        private void WriteToHTMLFile(DataTable dt, string fileAbsolutePath, string htmlFilePath, string displayReportName, string reportType,
            bool isLicensed, Dictionary<string, string> reportHeaders, string userReport = "")
        {
            string reportCaptionTime = string.Empty;
            try
            {
                // A name containing '@' carries a day count after the last '@'. "Mailbox Usage@30"
                // gives displayReportName "Mailbox Usage" and caption "30 Days"; "a@b@c" gives
                // name "a" and caption "c Days".
                if (displayReportName.Contains('@'))
                {
                    reportCaptionTime = displayReportName.Split('@').Last();
                    reportCaptionTime += " Days";
                    displayReportName = displayReportName.Split('@').First();
                }

                CustomHTMLExport objhtmlExport = new CustomHTMLExport();
                // The error log path is copied into mGlob, and EvalCounter is set to 0 at the
                // start of each export.
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                objhtmlExport.Productname = "Contoso Office 365 Management Suite";
                objhtmlExport.ProductVersion = "6.3";
                objhtmlExport.InputFileName = fileAbsolutePath;
                objhtmlExport.ReportName = this.ReportText;
                // This test reads displayReportName, but the header text added comes from the
                // ReportText property.
                if (displayReportName != "")
                {
                    objhtmlExport.AddReportHeader("Report Name", this.ReportText);
                    if (!String.IsNullOrEmpty(reportCaptionTime))
                    {
                        objhtmlExport.AddReportHeader("Showing Records for the Past", reportCaptionTime);
                    }

                }
                // reportHeaders is not null-checked in this method. A null dictionary throws at
                // Count, this inner catch logs it, and the export goes on without the extra
                // headers. Caller-supplied pairs are added after the name and caption headers, in
                // dictionary order.
                try
                {
                    if (reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> rptHeader in reportHeaders)
                        {
                            objhtmlExport.AddReportHeader(rptHeader.Key, rptHeader.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("exortexchg", "writetohtml", ex.Message);
                }
                // Licence state resolves in two steps. With MigrationPlanningRecordsLimit 0,
                // IsEval is forced false and EVAL_RECORD_COUNT becomes -1; if isLicensed is also
                // true, the second test then overwrites the count with 0. With a nonzero limit
                // such as 100, IsEval keeps isLicensed and EVAL_RECORD_COUNT becomes 100.
                objhtmlExport.IsEval = isLicensed;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                if (Valuestore.MigrationPlanningRecordsLimit == 0)
                {
                    objhtmlExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;

                }
                if ((isLicensed) || (Valuestore.MigrationPlanningRecordsLimit != 0))
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.MigrationPlanningRecordsLimit;

                }
                // Processing runs as StartReportProcessing, one append call and then
                // EndReportProcessing, and only after that is fileAbsolutePath copied. If no file
                // exists there, File.Copy throws into the outer catch.
                objhtmlExport.StartReportProcessing();

                if (String.IsNullOrEmpty(userReport))
                {
                    objhtmlExport.AppendDataFromDataTable(ref dt);
                }
                else
                {
                    string linkedFieldName = string.Empty;
                    string reportUrl = string.Empty;
                    string expandingFieldName = string.Empty;
                    string expanderCaption = string.Empty;
                    Common.CheckReportContainsExpander(reportType, ref linkedFieldName, ref reportUrl,
                          ref expandingFieldName, ref expanderCaption);
                    objhtmlExport.AppendUserReportDataFromDataTable(ref dt, ref userReport, linkedFieldName, reportUrl, expandingFieldName, expanderCaption);
                }

                objhtmlExport.EndReportProcessing("");
                // When no target exists, the staging file is copied and then deleted, which acts
                // as a move. If the target exists, Yes rebuilds the same directory, name and
                // extension and overwrites it. No writes a new file beside it with a 24-hour
                // suffix, so Report.html saved at 14:05:09 becomes "Report yyyy-MM-dd
                // 14-05-09.html". Because that copy also overwrites, a repeat within the same
                // second replaces the earlier copy.
                if (!System.IO.File.Exists(htmlFilePath))
                {
                    System.IO.File.Copy(fileAbsolutePath, htmlFilePath);
                    System.IO.File.Delete(fileAbsolutePath);
                }
                else
                {
                    if (MessageBox.Show("File name already exists. Do you want to overwrite the existing file?", "File Exists", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                        MessageBoxResult.Yes)
                    {
                        string dirName = System.IO.Path.GetDirectoryName(htmlFilePath);
                        string onlyFileName = System.IO.Path.GetFileNameWithoutExtension(htmlFilePath);
                        string Ext = System.IO.Path.GetExtension(htmlFilePath);
                        string newcsvfilename = string.Format("{0}\\{1}{2}", dirName, onlyFileName, Ext);
                        System.IO.File.Copy(fileAbsolutePath, newcsvfilename, true);
                        System.IO.File.Delete(fileAbsolutePath);
                    }
                    else
                    {
                        string dirName = System.IO.Path.GetDirectoryName(htmlFilePath);
                        string onlyFileName = System.IO.Path.GetFileNameWithoutExtension(htmlFilePath);
                        string Ext = System.IO.Path.GetExtension(htmlFilePath);
                        string newcsvfilename = string.Format("{0}\\{1}{2}", dirName, onlyFileName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"), Ext);
                        System.IO.File.Copy(fileAbsolutePath, newcsvfilename, true);
                        System.IO.File.Delete(fileAbsolutePath);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetohtml", ex.Message);
            }
        }

        /// <summary>
        /// Follows the HTML writer's flow, with a few differences. The "Report Name" header uses
        /// displayReportName after the '@' split, and the name and caption headers are added only
        /// when reportHeaders is non-null and displayReportName is not empty. It also stores the
        /// table's column count in mGlob and passes the table without ref.
        /// </summary>
        private void WriteToXlsxFile(DataTable recordsTable, string fileAbsolutePath, string xlsxFilePath, string displayReportName, string reportType,
            bool bisLicensed, Dictionary<string, string> reportHeaders, string userReport = "")
        {
            string reportCaptionTime = string.Empty;
            try
            {
                if (displayReportName.Contains('@'))
                {
                    reportCaptionTime = displayReportName.Split('@').Last();
                    reportCaptionTime += " Days";
                    displayReportName = displayReportName.Split('@').First();
                }
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomExcelExport objexcelExport = new Pelvera.ReportServices.CustomExcelExport();
                objexcelExport.Productname = "Contoso Office 365 Management Suite";
                objexcelExport.productVersion = "6.3";
                objexcelExport.InputFileName = fileAbsolutePath;
                objexcelExport.Reportname = ReportText;
                // The column count is stored before any data is appended; a 12-column table sets
                // ExcelColumnCount to 12.
                mGlob.ExcelColumnCount = recordsTable.Columns.Count;
                if (reportHeaders != null && displayReportName != "")
                {
                    objexcelExport.AddReportHeader("Report Name", displayReportName);
                    if (!String.IsNullOrEmpty(reportCaptionTime))
                    {
                        objexcelExport.AddReportHeader("Showing Records for the Past", reportCaptionTime);
                    }
                }
                try
                {
                    // The null test above guards only the name and caption headers. A null
                    // dictionary still throws at Count here, the error is logged, and processing
                    // continues.
                    if (reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> rptHeader in reportHeaders)
                        {
                            objexcelExport.AddReportHeader(rptHeader.Key, rptHeader.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("exortexchg", "WriteToXlsxFile", ex.Message);
                }
                // Uses the same two-step licence resolution: a limit of 0 with bisLicensed false
                // ends with IsEval false and EVAL_RECORD_COUNT -1.
                objexcelExport.IsEval = bisLicensed;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                if (Valuestore.MigrationPlanningRecordsLimit == 0)
                {
                    objexcelExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                if ((bisLicensed) || (Valuestore.MigrationPlanningRecordsLimit != 0))
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.MigrationPlanningRecordsLimit;

                }
                objexcelExport.StartReportProcessing();

                if (String.IsNullOrEmpty(userReport))
                {
                    objexcelExport.AppendDataFromDataTable(recordsTable);
                }
                else
                {
                    string linkedFieldName = string.Empty;
                    string reportUrl = string.Empty;
                    string expandingFieldName = string.Empty;
                    string expanderCaption = string.Empty;
                    Common.CheckReportContainsExpander(reportType, ref linkedFieldName, ref reportUrl,
                          ref expandingFieldName, ref expanderCaption);
                    objexcelExport.AppendUserReportDataFromDataTable(recordsTable, userReport, linkedFieldName, reportUrl, expandingFieldName, expanderCaption);
                }

                objexcelExport.EndReportProcessing("");
                // Target handling matches the HTML writer; the local named newcsvfilename holds
                // the xlsx path here.
                if (!System.IO.File.Exists(xlsxFilePath))
                {
                    System.IO.File.Copy(fileAbsolutePath, xlsxFilePath);
                    System.IO.File.Delete(fileAbsolutePath);
                }
                else
                {
                    if (MessageBox.Show("File name already exists. Do you want to overwrite the existing file?", "File Exists", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                        MessageBoxResult.Yes)
                    {
                        string dirName = System.IO.Path.GetDirectoryName(xlsxFilePath);
                        string onlyFileName = System.IO.Path.GetFileNameWithoutExtension(xlsxFilePath);
                        string Ext = System.IO.Path.GetExtension(xlsxFilePath);
                        string newcsvfilename = string.Format("{0}\\{1}{2}", dirName, onlyFileName, Ext);
                        System.IO.File.Copy(fileAbsolutePath, newcsvfilename, true);
                        System.IO.File.Delete(fileAbsolutePath);
                    }
                    else
                    {
                        string dirName = System.IO.Path.GetDirectoryName(xlsxFilePath);
                        string onlyFileName = System.IO.Path.GetFileNameWithoutExtension(xlsxFilePath);
                        string Ext = System.IO.Path.GetExtension(xlsxFilePath);
                        string newcsvfilename = string.Format("{0}\\{1}{2}", dirName, onlyFileName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"), Ext);
                        System.IO.File.Copy(fileAbsolutePath, newcsvfilename, true);
                        System.IO.File.Delete(fileAbsolutePath);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetoxlsx", ex.Message);
            }
        }
        /// <summary>
        /// CSV counterpart of the XLSX writer, with the same '@' split, header rules, licence
        /// globals and copy-then-delete to csvFilePath. The difference is that its append methods
        /// take the table and userReport by ref, and no column count is stored.
        /// </summary>
        private void WriteToCsvFile(DataTable dt, string fileAbsolutePath, string csvFilePath, string displayReportName, string reportType,
            bool isLicensed, Dictionary<string, string> reportHeaders, string userReport = "")
        {
            string reportCaptionTime = string.Empty;
            try
            {
                if (displayReportName.Contains('@'))
                {
                    reportCaptionTime = displayReportName.Split('@').Last();
                    reportCaptionTime += " Days";
                    displayReportName = displayReportName.Split('@').First();
                }

                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                Pelvera.ReportServices.CustomCSVExport objcsvExport = new Pelvera.ReportServices.CustomCSVExport();
                objcsvExport.Productname = "Contoso Office 365 Management Suite";
                objcsvExport.ProductVersion = "6.3";
                objcsvExport.InputFileName = fileAbsolutePath;
                objcsvExport.ReportName = ReportText;
                if (reportHeaders != null && displayReportName != "")
                {
                    objcsvExport.AddReportHeader("Report Name", displayReportName);
                    if (!String.IsNullOrEmpty(reportCaptionTime))
                    {
                        objcsvExport.AddReportHeader("Showing Records for the Past", reportCaptionTime);
                    }

                }
                try
                {
                    if (reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> rptHeader in reportHeaders)
                        {
                            objcsvExport.AddReportHeader(rptHeader.Key, rptHeader.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("exortexchg", "WriteToCsvFile", ex.Message);
                }

                objcsvExport.IsEval = isLicensed;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                if (Valuestore.MigrationPlanningRecordsLimit == 0)
                {
                    objcsvExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                if ((isLicensed) || (Valuestore.MigrationPlanningRecordsLimit != 0))
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.MigrationPlanningRecordsLimit;

                }
                objcsvExport.StartReportProcessing();
                // A null or empty userReport selects the plain table append; any other value runs
                // the expander lookup on reportType first.
                if (String.IsNullOrEmpty(userReport))
                {
                    objcsvExport.AppendDataFromDatatable(ref dt);
                }
                else
                {
                    string linkedFieldName = string.Empty;
                    string reportUrl = string.Empty;
                    string expandingFieldName = string.Empty;
                    string expanderCaption = string.Empty;
                    Common.CheckReportContainsExpander(reportType, ref linkedFieldName, ref reportUrl,
                          ref expandingFieldName, ref expanderCaption);
                    objcsvExport.AppendUserReportDataFromDatatable(ref dt, ref userReport, linkedFieldName, reportUrl, expandingFieldName, expanderCaption);
                }

                objcsvExport.EndReportProcessing("");
                // On Yes the existing csvFilePath is replaced. On No, Report.csv becomes "Report
                // yyyy-MM-dd HH-mm-ss.csv" next to it.
                if (!System.IO.File.Exists(csvFilePath))
                {
                    System.IO.File.Copy(fileAbsolutePath, csvFilePath);
                    System.IO.File.Delete(fileAbsolutePath);
                }
                else
                {
                    if (MessageBox.Show("File name already exists. Do you want to overwrite the existing file?", "File Exists", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                        MessageBoxResult.Yes)
                    {
                        string dirName = System.IO.Path.GetDirectoryName(csvFilePath);
                        string onlyFileName = System.IO.Path.GetFileNameWithoutExtension(csvFilePath);
                        string Ext = System.IO.Path.GetExtension(csvFilePath);
                        string newcsvfilename = string.Format("{0}\\{1}{2}", dirName, onlyFileName, Ext);
                        System.IO.File.Copy(fileAbsolutePath, newcsvfilename, true);
                        System.IO.File.Delete(fileAbsolutePath);
                    }
                    else
                    {
                        string dirName = System.IO.Path.GetDirectoryName(csvFilePath);
                        string onlyFileName = System.IO.Path.GetFileNameWithoutExtension(csvFilePath);
                        string Ext = System.IO.Path.GetExtension(csvFilePath);
                        string newcsvfilename = string.Format("{0}\\{1}{2}", dirName, onlyFileName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"), Ext);
                        // If the copy throws, the delete is skipped, the staging file stays in the
                        // export folder, and the outer catch logs the error.
                        System.IO.File.Copy(fileAbsolutePath, newcsvfilename, true);
                        System.IO.File.Delete(fileAbsolutePath);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetocsv", ex.Message);
            }
        }
    }
}
