/*
 * Writes a DataTable to a report file at a caller-chosen path in CSV, XLSX or HTML form.
 * ExporttoLocal works out an Export working folder, from settings.xml under the common application
 * data folder or else a default under common documents, and builds a timestamped temporary file
 * name there. It then hands off by the local path's extension to one of three writers. Each writer
 * sets shared values on mGlob and drives its export object through start, append and end calls. It
 * then copies the temporary file to the local path, or beside it when that path already exists,
 * and deletes the temporary file. Every method catches its own exceptions and only logs them, so
 * callers receive no error signal.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using Pelvera.ReportServices;

namespace ManagerTaskRunner
{
    /// <summary>
    /// Holds no fields; each call passes all state as arguments, apart from the values the writers
    /// set on mGlob and read from Valuestore.
    /// </summary>
    public class ManagerExport
    {
        /// <summary>
        /// Returns nothing and throws nothing: any failure while resolving folders or reading
        /// settings is logged under "exporttolocal". The writers log their own errors, so a failed
        /// export leaves only a log entry. ManagerUserReport defaults to empty, which selects the
        /// plain data path in each writer.
        /// </summary>
        public void ExporttoLocal(DataTable recordsTable, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction,string ManagerUserReport="")
        {
            try
            {
                string Dest_AppDataFolder = string.Empty;
                // Builds the config folder from fixed segments under CommonApplicationData using
                // backslash separators, so the path is Windows-shaped.
                string str_settingsdir = String.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                // CreateDirectory also creates any missing parent folders, so the whole chain
                // exists before settings.xml is looked up.
                if (!Directory.Exists(str_settingsdir))
                {
                    //We need to check this folder is exists or not. If not exist, we need to create the folder.
                    Directory.CreateDirectory(str_settingsdir);
                }

                // Only this exact file name is read. Its absence is not an error and leads to the
                // default working folder.
                string Src_SettingsFile = string.Format(@"{0}\settings.xml", str_settingsdir);

                if (!File.Exists(Src_SettingsFile))
                {
                    // The default working folder is used when settings.xml is absent, and also
                    // when the file exists but holds no location.
                    Dest_AppDataFolder = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    //Read Pelvera AppData folder location from Settingsfile.
                    foreach (XElement element in XDocument.Load(Src_SettingsFile).Descendants("AppdataFolder"))
                    {
                        // Each AppdataFolder element overwrites Dest_AppDataFolder in turn, so
                        // with several elements the last readable Location wins. The inner try
                        // lets one bad element be logged and skipped without ending the loop.
                        try
                        {
                            // If an AppdataFolder has no Location child, Element returns null and
                            // reading Value throws. That is caught below, and the folder is left
                            // as it was.
                            Dest_AppDataFolder = string.Format(@"{0}\{1}", element.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            // Logged under the "PublishFile" source, separate from the outer
                            // "publishfile" entry, because this failure does not stop the export.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // If no usable Location was read from the settings file, the default working
                // folder is used.
                if (string.IsNullOrEmpty(Dest_AppDataFolder))
                {
                    Dest_AppDataFolder = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }

                // The working folder, whether from settings or default, must exist before any
                // writer creates its temporary file in it.
                if (!Directory.Exists(Dest_AppDataFolder))
                {
                    Directory.CreateDirectory(Dest_AppDataFolder);
                }

                string downloadTemppath = string.Empty;

                // Only the extension of the destination picks the format. GetExtension returns an
                // empty string for a path without one, which then falls through to HTML.
                string pf = Path.GetExtension(localPath);

                // The comparison is lowercased, so "report.CSV" and "report.csv" both take the CSV
                // branch.
                if (pf.ToLower() == ".csv")
                {
                    // The temporary name is the prefix "exportcsv", an underscore and a timestamp.
                    // For example, the working folder plus "exportcsv_<stamp>.csv", where the
                    // stamp follows "yyyy-MM-dd-hh-mm-ss". This file is written first, and the
                    // user's path only receives a copy of it.
                    downloadTemppath = string.Format(@"{0}\{1}_{2}.csv", Dest_AppDataFolder, "exportcsv", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    // ManagerUserReport is passed on, so an empty value makes each writer take its
                    // plain data path.
                    WriteToCSV(recordsTable, downloadTemppath, localPath, overwriteConditon, reportName,EvalRestriction, ManagerUserReport);
                }
                else if (pf.ToLower() == ".xlsx")
                {
                    // The same "exportcsv" prefix is used for the XLSX temporary file; only the
                    // extension tells the formats apart in the working folder.
                    downloadTemppath = string.Format(@"{0}\{1}_{2}.xlsx", Dest_AppDataFolder, "exportcsv", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToXlsx(recordsTable, downloadTemppath, localPath, overwriteConditon, reportName, EvalRestriction, ManagerUserReport);
                }
                else
                {
                    // Every extension other than .csv and .xlsx, including .htm, .txt or none, is
                    // exported as HTML into a .html temporary file. The final copy keeps the local
                    // path's own extension.
                    downloadTemppath = string.Format(@"{0}\{1}_{2}.html", Dest_AppDataFolder, "exportcsv", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHtml(recordsTable, downloadTemppath, localPath, overwriteConditon, reportName,EvalRestriction, ManagerUserReport);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "exporttolocal", ex.Message);
            }
        }

        /// <summary>
        /// Renders recordsTable to Dest_ArchiveReportFileName with CustomHTMLExport, then places
        /// the result at Local_ArchiveReportFileName. The steps follow a fixed order: configure the
        /// exporter and mGlob, then start, append and end, then copy and delete. The copy needs a
        /// finished file, so it can only come after EndReportProcessing. Errors are logged under
        /// "writetohtml".
        /// </summary>
        private void WriteToHtml(DataTable recordsTable, string Dest_ArchiveReportFileName, string Local_ArchiveReportFileName, OverwriteCondition overwriteCondition, string EventName, bool EvalRestriction, string ManagerUserReport = "")
        {
            try
            {
                CustomHTMLExport hr = new CustomHTMLExport();

                // mGlob values are shared state read outside this class. They are set on every
                // call so that one export does not inherit settings from the previous one.
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;

                // EvalCounter is reset to 0 before each export starts.
                mGlob.EvalCounter = 0;

                //Set product name as "Pelvera Office 365 Management Suite"
                hr.Productname = "Pelvera Office 365 Management Suite";
                hr.ProductVersion = "6.3";

                //Attaching HTML input file path to intermediate file creation object 
                hr.InputFileName = Dest_ArchiveReportFileName;

                //passing whole word for export for ex: Recently added users
                hr.ReportName = EventName;

                //To Add Header for single search Listing
                hr.AddReportHeader("Report Name", EventName);

                // IsEval takes the caller's flag unchanged; the record limit set below is handled
                // separately through mGlob.
                hr.IsEval = EvalRestriction;

                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;

                // Together with the next check, this gives EVAL_RECORD_COUNT the value of
                // MgrRecordsLimit when that limit is nonzero, and -1 when it is 0, whatever
                // EvalRestriction is. For example, a limit of 500 gives 500, and a limit of 0
                // gives 0 at first and then -1.
                if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit!=0)
                {
                    mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                }

                // This check runs after the one above, so for a zero limit its assignment is the
                // one that stays.
                if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                //Initializing HTML intermediate file creation
                hr.StartReportProcessing();

                //Appending input data to intermediate file.
                if (String.IsNullOrEmpty(ManagerUserReport))
                {
                    // The plain path passes the table by ref and uses no header strings.
                    hr.AppendDataFromDataTable(ref recordsTable);
                }
                else
                {
                    string Headertext1 = string.Empty;
                    string Headertext2 = string.Empty;
                    string HeaderSubString = string.Empty;
                    string HeaderColumnName = string.Empty;

                    //Setting header string to above variables based on ReportName.
                    GetReportExpanderandChildNamesReport(EventName, ref ManagerUserReport, ref Headertext1, ref Headertext2, ref HeaderSubString, ref HeaderColumnName);

                    // Used only when the caller passed a non-empty ManagerUserReport. By this
                    // point the helper has replaced that value with "User Report" or "True" and
                    // filled the header strings for recognised report names.
                    hr.AppendUserReportDataFromDataTable(ref recordsTable, ref ManagerUserReport, Headertext1, Headertext2, HeaderSubString, HeaderColumnName);
                }

                //Initialize intermediate file processing completion.
                hr.EndReportProcessing("");

                // When nothing exists at the destination, the file goes to the exact path given,
                // with no report name or timestamp added.
                if (!File.Exists(Local_ArchiveReportFileName))
                {
                    File.Copy(Dest_ArchiveReportFileName, Local_ArchiveReportFileName);
                    // The temporary file is deleted only after the copy succeeds. If the copy
                    // throws, the catch runs and the temporary file stays in the working folder.
                    File.Delete(Dest_ArchiveReportFileName);
                }
                else
                {
                    string sdirectory = Path.GetDirectoryName(Local_ArchiveReportFileName);
                    string fname = Path.GetFileNameWithoutExtension(Local_ArchiveReportFileName);
                    string fextension = Path.GetExtension(Local_ArchiveReportFileName);

                    // In rename mode the existing file is left untouched and a new, timestamped
                    // name is made beside it.
                    if (overwriteCondition == OverwriteCondition.rename)
                    {
                        string targetFile = string.Empty;

                        // For these listed report names, the report name is appended to the base
                        // name, so different listing reports sent to one path land in separate
                        // files.
                        if (EventName == "List of Role Groups" || EventName == "List of Groups" ||
                            EventName == "Recently added Users" || EventName == "Recently added Users" ||
                            EventName == "Recently added Groups" || EventName == "List of Mailboxes" ||
                            EventName == "List of Users")
                        {
                            targetFile = string.Format(@"{0}\{1}_{2}{3}", sdirectory, fname + "_" + EventName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fextension);
                        }
                        else
                        {
                            targetFile = string.Format(@"{0}\{1}_{2}{3}", sdirectory, fname, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fextension);
                        }

                        // This copy has no overwrite flag, so it throws if a file with the same
                        // timestamped name already exists.
                        File.Copy(Dest_ArchiveReportFileName, targetFile);
                    }
                    else
                    {
                        // In any mode other than rename, the name carries no timestamp and an
                        // existing file with that name is replaced.
                        string targetFile = string.Empty;

                        if (EventName == "List of Role Groups" || EventName == "List of Groups" ||
                            EventName == "Recently added Users" || EventName == "Recently added Users" ||
                            EventName == "Recently added Groups" || EventName == "List of Mailboxes" ||
                            EventName == "List of Users")
                        {
                            // For listed reports the target is "users_List of Users.html" beside
                            // the given path, so the file at the given path itself is not changed.
                            targetFile = string.Format(@"{0}\{1}{2}", sdirectory, fname + "_" + EventName, fextension);
                        }
                        else
                        {
                            targetFile = string.Format(@"{0}\{1}{2}", sdirectory, fname, fextension);
                        }
                        // The overwrite flag is true. For unlisted reports the target is the given
                        // path, so the existing file is replaced.
                        File.Copy(Dest_ArchiveReportFileName, targetFile, true);
                    }
                    // Both branches share this deletion, so the temporary file is removed after
                    // either copy succeeds.
                    File.Delete(Dest_ArchiveReportFileName);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetohtml", ex.Message);
            }
        }



        /// <summary>
        /// Follows the same configure, start, append, end, copy and delete sequence as WriteToHtml,
        /// but uses CustomExcelExport. It differs in recording the column count on mGlob and in
        /// skipping the report-name header when EventName is empty. Errors are logged under
        /// "writetoxlsx".
        /// </summary>
        private void WriteToXlsx(DataTable recordsTable, string Dest_ArchiveReportFileName, string Local_ArchiveReportFileName, OverwriteCondition overwriteCondition, string EventName, bool EvalRestriction, string ManagerUserReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;

                mGlob.EvalCounter = 0;

                CustomExcelExport xl = new CustomExcelExport();
                //Set product name as "Pelvera Office 365 Management Suite"
                xl.Productname = "Pelvera Office 365 Management Suite";
                xl.productVersion = "6.3";
                //Attaching input file path to intermediate file creation object 
                xl.InputFileName = Dest_ArchiveReportFileName;

                //passing whole word for export for ex: Recently added users
                xl.Reportname = EventName;

                // The table's column count is stored on shared mGlob state before processing
                // starts; only the XLSX path does this.
                mGlob.ExcelColumnCount = recordsTable.Columns.Count;

                // An empty EventName adds no "Report Name" header, while the HTML and CSV writers
                // add it unconditionally.
                if (EventName != "")
                    //To Add Header for single search Listing
                    xl.AddReportHeader("Report Name", EventName);

                xl.IsEval = EvalRestriction;

                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;

                // This uses the same rule as the HTML writer: EVAL_RECORD_COUNT ends as
                // MgrRecordsLimit when it is nonzero, or -1 when it is 0.
                if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                }

                if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                //Initializing intermediate file creation
                xl.StartReportProcessing();

                //Appending input data to intermediate file.
                if (String.IsNullOrEmpty(ManagerUserReport))
                {
                    // Unlike the other two writers, the Excel exporter takes the table and the
                    // ManagerUserReport string by value rather than by ref.
                    xl.AppendDataFromDataTable(recordsTable);
                }
                else
                {
                    string Headertext1 = string.Empty;
                    string Headertext2 = string.Empty;
                    string HeaderSubString = string.Empty;
                    string HeaderColumnName = string.Empty;

                    //Setting header string to above variables based on ReportName.
                    GetReportExpanderandChildNamesReport(EventName, ref ManagerUserReport, ref Headertext1, ref Headertext2, ref HeaderSubString, ref HeaderColumnName);

                    // ManagerUserReport holds the value set by
                    // GetReportExpanderandChildNamesReport, not the caller's original text.
                    xl.AppendUserReportDataFromDataTable(recordsTable, ManagerUserReport, Headertext1, Headertext2, HeaderSubString, HeaderColumnName);
                }

                //Initialize intermediate file processing completion.
                xl.EndReportProcessing("");

                // When no file exists at the given path, the finished workbook is copied there as
                // is and the temporary file is deleted.
                if (!File.Exists(Local_ArchiveReportFileName))
                {
                    File.Copy(Dest_ArchiveReportFileName, Local_ArchiveReportFileName);
                    File.Delete(Dest_ArchiveReportFileName);
                }
                else
                {
                    string sdirectory = Path.GetDirectoryName(Local_ArchiveReportFileName);
                    string fname = Path.GetFileNameWithoutExtension(Local_ArchiveReportFileName);
                    string fextension = Path.GetExtension(Local_ArchiveReportFileName);

                    // The naming rules match the HTML writer. Rename mode adds a 24-hour
                    // timestamp, and the listed report names also add "_" plus the report name.
                    if (overwriteCondition == OverwriteCondition.rename)
                    {
                        string targetFile = string.Empty;
                        if (EventName == "List of Role Groups" || EventName == "List of Groups" ||
                            EventName == "Recently added Users" || EventName == "Recently added Users" ||
                            EventName == "Recently added Groups" || EventName == "List of Mailboxes" ||
                            EventName == "List of Users")
                        {
                            targetFile = string.Format(@"{0}\{1}_{2}{3}", sdirectory, fname + "_" + EventName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fextension);
                        }
                        else
                        {
                            targetFile = string.Format(@"{0}\{1}_{2}{3}", sdirectory, fname, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fextension);
                        }

                        // Without the overwrite flag, this copy fails if the timestamped target
                        // already exists, and the catch then logs under "writetoxlsx".
                        File.Copy(Dest_ArchiveReportFileName, targetFile);
                    }
                    else
                    {
                        string targetFile = string.Empty;
                        if (EventName == "List of Role Groups" || EventName == "List of Groups" ||
                            EventName == "Recently added Users" || EventName == "Recently added Users" ||
                            EventName == "Recently added Groups" || EventName == "List of Mailboxes" ||
                            EventName == "List of Users")
                        {
                            targetFile = string.Format(@"{0}\{1}{2}", sdirectory, fname + "_" + EventName, fextension);
                        }
                        else
                        {
                            targetFile = string.Format(@"{0}\{1}{2}", sdirectory, fname, fextension);
                        }

                        // The overwrite flag is true, so an existing file at the target name is
                        // replaced.
                        File.Copy(Dest_ArchiveReportFileName, targetFile, true);
                    }

                    // Runs only when the copy above did not throw.
                    File.Delete(Dest_ArchiveReportFileName);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetoxlsx", ex.Message);
            }
        }

        /// <summary>
        /// Follows the same sequence and file placement rules as WriteToHtml, using
        /// CustomCSVExport. Its append calls spell "Datatable" with a lowercase t and pass their
        /// arguments by ref. Errors are logged under "writetocsv".
        /// </summary>
        private void WriteToCSV(DataTable recordsTable, string Dest_ArchiveReportFileName, string Local_ArchiveReportFileName, OverwriteCondition overwriteCondition, string EventName, bool EvalRestriction, string ManagerUserReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;

                mGlob.EvalCounter = 0;

                CustomCSVExport cs = new CustomCSVExport();

                //Set product name as "Pelvera Office 365 Management Suite"
                cs.Productname = "Pelvera Office 365 Management Suite";
                cs.ProductVersion = "6.3";

                //Attaching input file path to intermediate file creation object 
                cs.InputFileName = Dest_ArchiveReportFileName;

                //passing whole word for export for ex: Recently added users
                cs.ReportName = EventName;

                //To Add Header for single search Listing
                cs.AddReportHeader("Report Name", EventName);

                cs.IsEval = EvalRestriction;

                // The license type and the record limit below are read from Valuestore on every
                // export, so any change there applies to the next call.
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;

                if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit!=0)
                {
                    mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                }

                if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                //Initializing intermediate file creation
                cs.StartReportProcessing();

                //Appending input data to intermediate file.
                if (String.IsNullOrEmpty(ManagerUserReport))
                {
                    // With an empty or null ManagerUserReport, the table is written as plain rows.
                    cs.AppendDataFromDatatable(ref recordsTable);
                }
                else
                {
                    string Headertext1 = string.Empty;
                    string Headertext2 = string.Empty;
                    string HeaderSubString = string.Empty;
                    string HeaderColumnName = string.Empty;

                    //Setting header string to above variables based on ReportName.
                    GetReportExpanderandChildNamesReport(EventName, ref ManagerUserReport, ref Headertext1, ref Headertext2, ref HeaderSubString, ref HeaderColumnName);

                    // The header strings are those chosen for EventName. For report names the
                    // helper does not recognise, HeaderSubString and HeaderColumnName stay empty,
                    // as initialised above.
                    cs.AppendUserReportDataFromDatatable(ref recordsTable, ref ManagerUserReport, Headertext1, Headertext2, HeaderSubString, HeaderColumnName);
                }

                //Initialize intermediate file processing completion.
                cs.EndReportProcessing("");

                // A path not yet in use receives the CSV directly, with no suffix.
                if (!File.Exists(Local_ArchiveReportFileName))
                {
                    File.Copy(Dest_ArchiveReportFileName, Local_ArchiveReportFileName);
                    File.Delete(Dest_ArchiveReportFileName);
    
                }
                else
                {
                    string sdirectory = Path.GetDirectoryName(Local_ArchiveReportFileName);
                    string fname = Path.GetFileNameWithoutExtension(Local_ArchiveReportFileName);
                    string fextension = Path.GetExtension(Local_ArchiveReportFileName);

                    // For example, "D:\r\list.csv" with "List of Groups" becomes "D:\r\list_List
                    // of Groups_<stamp>.csv" in rename mode, or "D:\r\list_List of Groups.csv"
                    // otherwise.
                    if (overwriteCondition == OverwriteCondition.rename)
                    {
                        string targetFile = string.Empty;
                        if (EventName == "List of Role Groups" || EventName == "List of Groups" ||
                            EventName == "Recently added Users" || EventName == "Recently added Users" ||
                            EventName == "Recently added Groups" || EventName == "List of Mailboxes" ||
                            EventName == "List of Users")
                        {
                            targetFile = string.Format(@"{0}\{1}_{2}{3}", sdirectory, fname + "_" + EventName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fextension);
                        }
                        else
                        {
                            targetFile = string.Format(@"{0}\{1}_{2}{3}", sdirectory, fname, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fextension);
                        }
                        // No overwrite flag is passed, so an existing timestamped target makes
                        // this copy throw.
                        File.Copy(Dest_ArchiveReportFileName, targetFile);
                    }
                    else
                    {
                        string targetFile = string.Empty;
                        if (EventName == "List of Role Groups" || EventName == "List of Groups" ||
                            EventName == "Recently added Users" || EventName == "Recently added Users" ||
                            EventName == "Recently added Groups" || EventName == "List of Mailboxes" ||
                            EventName == "List of Users")
                        {
                            targetFile = string.Format(@"{0}\{1}{2}", sdirectory, fname + "_" + EventName, fextension);
                        }
                        else
                        {
                            targetFile = string.Format(@"{0}\{1}{2}", sdirectory, fname, fextension);
                        }
                        // Replaces any existing file at the target name.
                        File.Copy(Dest_ArchiveReportFileName, targetFile, true);
                    }
                    File.Delete(Dest_ArchiveReportFileName);
                }
            }
            catch (Exception ex)
            {
                // The log receives only the exception message; no stack trace or file path is
                // recorded.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetocsv", ex.Message);
            }
        }

        /// <summary>
        /// Method to Load the header values for ManagerExporter report Exports
        /// </summary>
        private void GetReportExpanderandChildNamesReport(string EventName, ref string ManagerUserReport, ref string Headertext1, ref string Headertext2, ref string HeaderSubString, ref string HeaderColumnName)
        {
            // Fills the ref header values that the user-report append calls need. Every call sets
            // Headertext1, Headertext2 and ManagerUserReport. HeaderSubString and HeaderColumnName
            // are set only for the five report names tested below, so for any other name they keep
            // whatever the caller passed in.
            try
            {
                Headertext1 = "Header1";
                Headertext2 = "Header2";
                // This overwrites the caller's ManagerUserReport. Because each writer received
                // that string by value, the change stays inside the writer and does not reach
                // ExporttoLocal.
                ManagerUserReport = "User Report";


                // The names are matched exactly and case-sensitively, so a name that differs only
                // in case gets just the defaults set above.
                if (EventName == "Security Impact Report for Users")
                {
                    HeaderSubString = "Account Name";
                    HeaderColumnName = "Group Membership";
                }
                else if (EventName == "OneDrive User Permissions")
                {
                    HeaderSubString = "Account Name";
                    HeaderColumnName = "OneDrive Access";
                    // The two OneDrive reports replace "User Report" with "True" before it reaches
                    // the append call.
                    ManagerUserReport = "True";
                }
                else if (EventName == "OneDrive Non-Owner Permissions")
                {
                    HeaderSubString = "Folder or File Name";
                    HeaderColumnName = "OneDrive Access";
                    ManagerUserReport = "True";
                }
                else if (EventName == "Response Time Report for Mailbox")
                {
                    HeaderSubString = "Sender of the first mail";
                    // Both response-time reports set an explicitly empty column name and share the
                    // same HeaderSubString.
                    HeaderColumnName = "";
                }
                else if (EventName == "Response Time Report for Distribution Group")
                {
                    HeaderSubString = "Sender of the first mail";
                    HeaderColumnName = "";
                }
            }
            catch (Exception ex)
            {
                // Logged under the "Managerexport" source. The assignments here are plain string
                // sets, so execution normally does not reach this point.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Managerexport", "GetReportExpanderandChildNamesReport", ex.Message);
            }
        }


    }
}
