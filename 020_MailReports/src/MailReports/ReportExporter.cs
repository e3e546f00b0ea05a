/*
 * Exports a DataTable to a caller-chosen file as CSV, XLSX or HTML, picking the format from the
 * destination's extension. ExporttoLocal first resolves a staging folder, either from a
 * settings.xml file or a default under the public documents folder. It then hands off to one
 * writer, which builds the report in a timestamped staging file and copies it to the destination.
 * Each writer sets shared static fields on mGlob and reads Valuestore before starting its
 * exporter. Exceptions are caught and logged at every level, so callers get no failure signal.
 */
using System;
using System.Xml.Linq;
using System.Data;
using TeamsTaskRunner;
using Pelvera.ReportServices;
using System.IO;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using OverwriteCondition = IxneVio.OverwriteCondition;

namespace MailReports
{
    /// <summary>
    /// Stateless apart from the static mGlob and Valuestore members it reads and writes, so
    /// concurrent exports share those values.
    /// </summary>
    class ReportExporter
    {
        #region ExporttoLocal

        /// <summary>
        /// Builds the staging folder and file name, then dispatches to exactly one writer;
        /// overwriteConditon, reportName, EvalRestriction and UserReport pass through unchanged,
        /// and any exception here ends the export after a log entry.
        /// </summary>
        public void ExporttoLocal(DataTable recordsTable, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {
            try
            {
                string AppDataFolder = string.Empty;
                // The config folder is created if absent so that the settings.xml existence check
                // below runs against a real directory.
                string settingsXmlFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind", "Northwind Office 365 Management Suite", "6x", "Config");

                if(!Directory.Exists(settingsXmlFolder))
                {
                    Directory.CreateDirectory(settingsXmlFolder);
                }

                string objSettingXMLPath = string.Format(@"{0}\settings.xml", settingsXmlFolder);

                // Without settings.xml, staging goes to an Export subfolder of the common
                // documents folder.
                if(!File.Exists(objSettingXMLPath))
                {
					AppDataFolder = string.Format(@"{0}{1}{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"\Northwind Office 365 Management Suite", @"\Export");
                }
                else
                {
                    var objRole = XDocument.Load(objSettingXMLPath);
                    // Every AppdataFolder element is visited and each successful read replaces
                    // AppDataFolder, so the last readable Location wins. An element lacking
                    // Location throws on .Value; that is logged and the loop moves on, keeping the
                    // earlier value. If no element matches, AppDataFolder stays empty and
                    // CreateDirectory below throws into the outer catch.
                    foreach (var roles in objRole.Descendants("AppdataFolder"))
                    {                            
                        try
                        {							
                            AppDataFolder = string.Format(@"{0}{1}", roles.Element("Location").Value, @"\Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);                            
                        }
                    }
                }

                if(!Directory.Exists(AppDataFolder))
                {
                    Directory.CreateDirectory(AppDataFolder);
                }

                string AppdataLocalPath = string.Empty;

                // Matching is case-insensitive through ToLower, so ".CSV" selects CSV. Any other
                // extension, including none, falls through to HTML.
                string extension = Path.GetExtension(localPath);

                if (extension.ToLower() == ".csv")
                {                    
					// The staging name carries a timestamp to the second plus the extension of the
					// chosen writer, so repeat exports in different seconds do not share a staging
					// file.
					AppdataLocalPath = string.Format(@"{0}{1}{2}{3}", AppDataFolder, @"\exportcsv_", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"), ".csv");
                    WriteToCSV(recordsTable, AppdataLocalPath, localPath, overwriteConditon,reportName,EvalRestriction,UserReport);
                }
                else if (extension.ToLower() == ".xlsx")
                {
					AppdataLocalPath = string.Format(@"{0}{1}{2}{3}", AppDataFolder, @"\exportcsv_", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"), ".xlsx");
                    WriteToExcel(recordsTable, AppdataLocalPath, localPath, overwriteConditon,reportName,EvalRestriction,UserReport);
                }
                else
                {					
                    AppdataLocalPath = string.Format(@"{0}{1}{2}{3}", AppDataFolder, @"\exportcsv_", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"), ".html");
                    WriteToHTML(recordsTable, AppdataLocalPath, localPath, overwriteConditon,reportName,EvalRestriction,UserReport);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "exporttolocal", ex.Message);
            }
        }
        #endregion

        #region WriteToHTML

        /// <summary>
        /// Renders the table to AppdataLocalPath with the HTML exporter, then moves the result to
        /// localPath by copy and delete, applying overwriteConditon when localPath already exists.
        /// </summary>
        private void WriteToHTML(DataTable recordsTable, string AppdataLocalPath, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {
            try
            {
                CustomHTMLExport customHTML = new CustomHTMLExport();

                // The mGlob fields are static and shared with the other writers, so they are reset
                // before each export. EvalCounter restarts at zero for this report.
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                customHTML.Productname = "Northwind Office 365 Management Suite";
                customHTML.ProductVersion = "6.3";
                customHTML.InputFileName = AppdataLocalPath;
                customHTML.ReportName = reportName;                
				customHTML.AddReportHeader("Report Name", reportName);
                customHTML.IsEval = EvalRestriction;

                mGlob.LicenseType = Valuestore.gstrLicenseType;

                // For example, a limit of 0 turns evaluation off and sets EVAL_RECORD_COUNT to -1.
                // A limit of 500 sets it to 500. With EvalRestriction true and a limit of 0, this
                // block sets -1 and the next block then overwrites it with 0.
                if (Valuestore.TeamsRecordsLimit == 0)
                {
                    customHTML.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                // Runs after the zero check, so its value wins whenever both blocks apply.
                if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }

                // Start, append and end must run in this order; the file at InputFileName is
                // expected to be complete only after EndReportProcessing.
                customHTML.StartReportProcessing();

                customHTML.AppendDataFromDataTable(ref recordsTable);
                customHTML.EndReportProcessing("");

                // With no existing destination, the staging file is copied in and then removed.
                if (!File.Exists(localPath))
                {
                    File.Copy(AppdataLocalPath, localPath);
                    File.Delete(AppdataLocalPath);
                }
                else
                {
                    string localDirectory = Path.GetDirectoryName(localPath);
                    string filename = Path.GetFileNameWithoutExtension(localPath);
                    string fileextension = Path.GetExtension(localPath);

                    // Rename keeps the existing file and writes a sibling with a 24-hour timestamp
                    // suffix: out\r.html becomes out\r_yyyy-MM-dd-HH-mm-ss.html. That copy does
                    // not overwrite, so a name already taken in the same second throws and is
                    // logged. Any other condition replaces localPath in place.
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string Filepath = string.Empty;
						
						Filepath = string.Format(@"{0}{1}{2}_{3}{4}", localDirectory, @"\", filename, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fileextension);
                        File.Copy(AppdataLocalPath, Filepath);
                    }
                    else
                    {
                        string Filepath = string.Empty;						
						Filepath = string.Format(@"{0}{1}{2}{3}", localDirectory, @"\", filename, fileextension);
                        File.Copy(AppdataLocalPath, Filepath, true);
                    }

                    // Reached only if the copy succeeded, so a failed copy leaves the staging file
                    // behind.
                    File.Delete(AppdataLocalPath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetohtml", ex.Message);
            }
        }
        #endregion

        #region WriteToExcel

        /// <summary>
        /// Same flow as WriteToHTML, using the Excel exporter. It also records the column count in
        /// mGlob and adds the report header only for a non-empty reportName.
        /// </summary>
        private void WriteToExcel(DataTable recordsTable, string AppdataLocalPath, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                CustomExcelExport customExcel = new CustomExcelExport();

                customExcel.Productname = "Northwind Office 365 Management Suite";
                customExcel.productVersion = "6.3";
                customExcel.InputFileName = AppdataLocalPath;

                customExcel.Reportname = reportName;
                // Set before StartReportProcessing so the shared column count matches this table.
                mGlob.ExcelColumnCount = recordsTable.Columns.Count;
                if (reportName != "")
                {
                    customExcel.AddReportHeader("Report Name", reportName);
                }
                
                customExcel.IsEval = EvalRestriction;

                mGlob.LicenseType = Valuestore.gstrLicenseType;

                if (Valuestore.TeamsRecordsLimit == 0)
                {
                    customExcel.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                // Same precedence as the HTML writer: a non-zero limit or EvalRestriction makes
                // the final EVAL_RECORD_COUNT equal TeamsRecordsLimit.
                if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }
            
                customExcel.StartReportProcessing();

                // Unlike the other two writers, the table is passed without ref.
                customExcel.AppendDataFromDataTable(recordsTable);
                customExcel.EndReportProcessing("");

                if (!File.Exists(localPath))
                {
                    File.Copy(AppdataLocalPath, localPath);
                    File.Delete(AppdataLocalPath);
                }
                else
                {
                    string localDirectory = Path.GetDirectoryName(localPath);
                    string filename = Path.GetFileNameWithoutExtension(localPath);
                    string fileextension = Path.GetExtension(localPath);

                    // Rename writes a timestamped sibling without overwrite; otherwise the
                    // existing destination is replaced.
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string Filepath = string.Empty;
                        Filepath = string.Format(@"{0}{1}{2}_{3}{4}", localDirectory, @"\", filename, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fileextension);
                        File.Copy(AppdataLocalPath, Filepath);
                    }
                    else
                    {
                        string Filepath = string.Empty;
                        Filepath = string.Format(@"{0}{1}{2}{3}", localDirectory, @"\", filename, fileextension);
                        File.Copy(AppdataLocalPath, Filepath, true);
                    }

                    File.Delete(AppdataLocalPath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetoxlsx", ex.Message);
            }
        }
        #endregion

        #region WriteToCSV

        /// <summary>
        /// Same flow as WriteToHTML, using the CSV exporter and always adding a Report Name header,
        /// even when reportName is empty.
        /// </summary>
        private void WriteToCSV(DataTable recordsTable, string AppdataLocalPath, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                CustomCSVExport customCSV = new CustomCSVExport();
                customCSV.Productname = "Northwind Office 365 Management Suite";
                customCSV.ProductVersion = "6.3";
                customCSV.InputFileName = AppdataLocalPath;
                customCSV.ReportName = reportName;
                customCSV.AddReportHeader("Report Name", reportName);
                customCSV.IsEval = EvalRestriction;

                mGlob.LicenseType = Valuestore.gstrLicenseType;

                if (Valuestore.TeamsRecordsLimit == 0)
                {
                    customCSV.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                // Evaluated after the zero check, so EvalRestriction with a zero limit ends with
                // EVAL_RECORD_COUNT at 0, not -1.
                if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }
                customCSV.StartReportProcessing();

                // The table is passed by ref, matching the HTML writer's call shape.
                customCSV.AppendDataFromDatatable(ref recordsTable);
                customCSV.EndReportProcessing("");

                if (!File.Exists(localPath))
                {
                    File.Copy(AppdataLocalPath, localPath);
                    File.Delete(AppdataLocalPath);
                }
                else
                {
                    string localDirectory = Path.GetDirectoryName(localPath);
                    string filename = Path.GetFileNameWithoutExtension(localPath);
                    string fileextension = Path.GetExtension(localPath);

                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string Filepath = string.Empty;
						Filepath = string.Format(@"{0}{1}{2}_{3}{4}", localDirectory, @"\", filename, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fileextension);
                        File.Copy(AppdataLocalPath, Filepath);
                    }
                    else
                    {
                        string Filepath = string.Empty;
						Filepath = string.Format(@"{0}{1}{2}{3}", localDirectory, @"\", filename, fileextension);
                        // The overwrite flag lets an existing destination be replaced; the staging
                        // file is deleted only after this copy returns.
                        File.Copy(AppdataLocalPath, Filepath, true);
                    }

                    File.Delete(AppdataLocalPath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetocsv", ex.Message);
            }
        }
        #endregion
    }
}
