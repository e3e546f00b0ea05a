/*
 * Builds a report file from a DataTable, can pack it or other files into a zip archive, and emails
 * the result over SMTP. ExporttoLocal picks an export folder from a settings file and writes a CSV
 * or XLSX through the report export library. It then calls SendEmail and deletes the generated
 * files only when sending succeeds. SendEmail builds plain and HTML bodies, attaches either a zip
 * from ZipFilesAndFolders or the raw file, gets credentials through Valuestore and a profile
 * manager, and sends with SSL. ZipFilesAndFolders and the recursive AddFilesAndFolder share the
 * folderToZipAs field, which holds the prefix cut from each file path to form its entry name in
 * the archive.
 */
using System;
using System.Net.Mail;
using System.IO;
using System.IO.Packaging;
using Pelvera.Office.Application.Logging;
using System.Data;
using System.Xml.Linq;
using System.Linq;
using MailSuite.Support;
using System.Collections;
using System.Collections.Generic;
using System.Text; using System.Linq;

namespace MailReports {
    class ReportMailer {
        #region Declaration

        /// <summary>
        /// FolderToZipAs
        /// </summary>

        string folderToZipAs = string.Empty;
        public static bool RespTimeSummarySendMail = false;

        /// <summary>
        /// Module label used for log entries from SendEmail and the zip methods.
        /// </summary>
        string logModule = "EmailFile";
        #endregion Declaration

        #region public methods
        /// <summary>
        /// SendEmail
        /// </summary>
        public bool SendEmail(string sender, string recipients, string subject, string body,
            string attachmentFormat, string smtpServerName, string attachmentPath
, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
        {
            // Sends one message and returns true only when the SMTP send completes. Every failure
            // is logged and its text collected in errDetails, which the finally block copies to
            // ReportStatus on every path, so callers see an empty string after success.
            string smtpName = string.Empty;
            MailMessage mailMessage;
            Attachment attachment;
            SmtpClient smtpclient;
            bool result = false;
            string errDetails = string.Empty;
            bool bStatus;


            char separator = ';';
            string status = string.Empty;
            try
            {
                string productName = "Fabrikam Office 365 Management Suite";
                string productVersion = "v6.3";

                // HTML footer for the HTML view; the product name and version above feed both this
                // and the plain-text footer, so the two stay in step.
                var headerInfo = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from " + productName + " " + productVersion + ". Please visit </span><a href=\"http://www.fabrikam.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.fabrikam.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
                string Text_mailBody = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from " + productName + " " + productVersion + ". Please visit www.fabrikam.example for updates and more products.";
                bStatus = false;
                // An empty server name becomes the literal host "Default", so the SmtpClient below
                // is always given some host name.
                if (string.IsNullOrEmpty(smtpServerName))
                {
                    smtpServerName = "Default";
                }
                smtpName = smtpServerName;

                if (!string.IsNullOrEmpty(smtpName))
                {
                    mailMessage = new MailMessage();
                    // Without a display name, the sender address is reused as the display name.
                    if (!string.IsNullOrEmpty(SenderDisplayName))
                        mailMessage.From = new MailAddress(sender, SenderDisplayName);
                    else
                        mailMessage.From = new MailAddress(sender, sender);

                    foreach (string recipient in recipients.Split(separator))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                        {
                            mailMessage.To.Add(recipient);
                        }
                    }

                    mailMessage.Subject = subject;

                    // Both alternate views carry the same body: the plain one gets the text
                    // footer, while the HTML one has each line break turned into <br /> so the
                    // line layout survives HTML rendering, followed by the HTML footer.
                    AlternateView plainView = AlternateView.CreateAlternateViewFromString(body + Text_mailBody,
                         null, "text/plain");
                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + headerInfo,
                        null, "text/html");

                    mailMessage.AlternateViews.Add(plainView);
                    mailMessage.AlternateViews.Add(htmlView);

                    mailMessage.Body = body;


                    string ZipSourcePath = string.Empty;
                    // For the four response-time summary reports, the attachment is always a zip
                    // of every path in Valuestore.RespTimeSmrySendmailpathList, whatever
                    // IsZipNeeded says. Each path is followed by a semicolon, so a.csv and b.csv
                    // give "a.csv;b.csv;", and ZipFilesAndFolders skips the empty piece after the
                    // last separator.
                    if (Valuestore.ReportName == "Response Time Summary"
                        || Valuestore.ReportName == "Response Time Summary for Mailbox"
                        || Valuestore.ReportName == "Response Time Summary for Distribution Group"
                        || Valuestore.ReportName == "Response Time Summary for Shared Mailbox")
                    {
                        StringBuilder Sb = new StringBuilder();
                        foreach (string item in Valuestore.RespTimeSmrySendmailpathList)
                        {
                            Sb.Append(item).Append(";");
                        }
                        ZipSourcePath = Sb.ToString();
                        bStatus = ZipFilesAndFolders(ZipSourcePath, ZipfilePathName);
                    }
                    else if (IsZipNeeded)
                    {
                        // Other reports are zipped only on request; attachmentPath may name a
                        // single file or a folder.
                        bStatus = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
                    }

                    // bStatus stays false when no zip was attempted or zipping failed, and in both
                    // cases the source path is attached as it is; a path that names no file makes
                    // the Attachment constructor throw into the outer catch.
                    if (bStatus)
                    {
                        attachment = new Attachment(ZipfilePathName);

                    }
                    else
                    {
                        if (Valuestore.ReportName == "Response Time Summary"
                        || Valuestore.ReportName == "Response Time Summary for Mailbox"
                        || Valuestore.ReportName == "Response Time Summary for Distribution Group"
                        || Valuestore.ReportName == "Response Time Summary for Shared Mailbox")
                        {
                            attachment = new Attachment(ZipSourcePath);
                        }
                        else
                        {
                            attachment = new Attachment(attachmentPath);
                        }
                    }

                    // The Attachment keeps its source file open until it is disposed after a
                    // successful send.
                    mailMessage.Attachments.Add(attachment);

                    try
                    {
                        // Settings are read only while Valuestore.EmailUserName is empty, and only
                        // the user name is kept and cached in Valuestore for later sends; the
                        // server and port returned alongside it are discarded.
                        if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            string emailUserName = "";
                            string SMTPServer = "";
                            string SMTPPort = "";

                            if (Common.GetSMTPServerSettingsFromXML("", ref SMTPServer, ref SMTPPort, ref emailUserName))
                            {
                                Valuestore.EmailUserName = emailUserName;
                            }
                        }
                        smtpclient = new SmtpClient(smtpName);
                        smtpclient.UseDefaultCredentials = false;
                        // With no stored user name, the client sends without credentials on its
                        // default port. With a user name, the stored network credential for that
                        // name is looked up, copied into a new NetworkCredential, and port 587 is
                        // used.
                        if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            SPOnlineReporter.ProfileManager profileManager = new SPOnlineReporter.ProfileManager();
                            var data = (System.Net.NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);

                            smtpclient.Credentials = new System.Net.NetworkCredential(data.UserName, data.Password);
                            smtpclient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            smtpclient.Port = 587;
                        }
                        try
                        {

                            // SSL is switched on for every attempt, including the fallback below.
                            smtpclient.EnableSsl = true;
                            smtpclient.Send(mailMessage);
                        }
                        catch (System.Security.Authentication.AuthenticationException)
                        {
                            // An SSL authentication failure is retried once on port 25 only when
                            // no credentials were set. With credentials, the exception is rethrown
                            // and reaches the general catch below, which logs it and returns
                            // false.
                            if (smtpclient.Credentials != null) throw;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "SendEmail", "Port 25 set for mailing");
                            smtpclient.Port = 25;
                            smtpclient.EnableSsl = true;
                            smtpclient.Send(mailMessage);
                        }
                        // Disposing the attachment releases its file handle, which ExporttoLocal
                        // relies on when it deletes the report and zip after a true result.
                        result = true;
                        smtpclient = null;
                        attachment.Dispose();
                        mailMessage.Attachments.Clear();
                    }
                    catch (SmtpFailedRecipientsException smtpe)
                    {
                        // This handler must stay ahead of the SmtpException one, because
                        // SmtpFailedRecipientsException derives from SmtpException. It appends
                        // each rejected address on its own line after a fixed heading in
                        // errDetails.
                        result = false;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "SendEmail - SMTPException", smtpe.Message);

                        errDetails = "Failed to deliver message to following recipients.";

                        for (int i = 0; i <= smtpe.InnerExceptions.Length - 1; i++)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "SendEmail - Failed to deliver message to " + smtpe.InnerExceptions[i].FailedRecipient, smtpe.Message);
                            errDetails = errDetails + Environment.NewLine + smtpe.InnerExceptions[i].FailedRecipient;
                        }
                    }
                    catch (SmtpException smtpe)
                    {
                        // Other SMTP errors append only their message to errDetails.
                        result = false;
                        errDetails += smtpe.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "SendEmail - SMTPException", smtpe.Message);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        errDetails += ex.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "SendEmail", ex.Message);
                    }
                }
                else
                {
                    errDetails += "SMTP Server name is not set.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "SendEmail", "SMTP Server name is not set.");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Reached by failures before the send, such as a malformed sender or recipient
                // address or a missing attachment file.
                result = false;
                errDetails += ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "SendEmail", errDetails);
            }
            finally
            {
                ReportStatus = errDetails;
            }
            return result;
        }

        /// <summary>
        /// zipfolders
        /// </summary>
        public bool ZipFilesAndFolders(string itemToZip, string zipFilePath)
        {
            // Builds one archive at zipFilePath from a semicolon-separated list of files and
            // folders and returns true only if every entry was written. Any exception from
            // AddFilesAndFolder or AddFileToZip aborts the whole archive; it is logged, and false
            // is returned after the package is closed.
            bool result;
            FileInfo fileinfo;
            char separator = ';';
            Package allzipFilePackage = null;
            try
            {
                result = false;
                // The old archive is removed first so that OpenOrCreate below starts an empty
                // package. If the delete fails it is only logged, and the existing package is
                // opened and added to.
                if (!string.IsNullOrEmpty(zipFilePath)) { if (File.Exists(zipFilePath)) { try { File.Delete(zipFilePath); } catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "ZipFilesAndFolders", ex.Message); } } }
                // Package.Open writes an Open Packaging Conventions zip, so the archive also
                // carries the package's own content-types part alongside the report files.
                allzipFilePackage = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                foreach (string sourceStr in itemToZip.Split(separator))
                {
                    if (Directory.Exists(sourceStr)) { /* when folder to be included are provided */ folderToZipAs = sourceStr; AddFilesAndFolder(sourceStr, allzipFilePackage); }
                    else if (File.Exists(sourceStr)) { /* when folder and file to be included are provided */ fileinfo = new FileInfo(sourceStr); folderToZipAs = fileinfo.Directory.FullName; AddFilesAndFolder(sourceStr, allzipFilePackage); }
                }
                result = true;
                // Flush commits the written parts, and Close releases the file so it can be
                // attached and later deleted.
                allzipFilePackage.Flush();
                allzipFilePackage.Close();
                allzipFilePackage = null;
            }
            catch (Exception ex)
            {
                result = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "ZipFilesAndFolders", ex.Message);
                if (allzipFilePackage != null)
                    allzipFilePackage.Close();
            }
            return result;
        }

        /// <summary>
        /// Adds a single file, or walks a folder by adding its own files before descending into
        /// each subfolder. Entry names come from cutting folderToZipAs plus one separator off the
        /// full path, so itemToZip must lie under that folder. Errors are logged and rethrown so
        /// that ZipFilesAndFolders abandons the archive.
        /// </summary>
        public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
        {
            string zipPath = string.Empty;

            try
            {
                if (Directory.Exists(itemToZip))
                {
                    // Get the files in directory.
                    if (Directory.GetFiles(itemToZip).Length != 0)
                    {
                        // With folderToZipAs set to C:\Reports (10 characters),
                        // C:\Reports\sub\a.csv is cut from index 11, leaving the 9-character name
                        // sub\a.csv.
                        foreach (string fileName in Directory.GetFiles(itemToZip))
                        {
                            //Remove the parent folder for zipping.
                            zipPath = fileName.Substring(folderToZipAs.Length + 1, fileName.Length - folderToZipAs.Length - 1);
                            AddFileToZip(zipPath, fileName, zipFilePackage);
                        }
                    }

                    // Add files from subfolders

                    if (Directory.GetDirectories(itemToZip).Length != 0)
                    {
                        // Subfolders recurse with the same folderToZipAs, so their files keep
                        // their relative folder in the entry name.
                        foreach (string dir in Directory.GetDirectories(itemToZip))
                        {
                            AddFilesAndFolder(dir, zipFilePackage);
                        }
                    }
                }
                else if (File.Exists(itemToZip))
                {
                    // A single file uses the same prefix cut; ZipFilesAndFolders has already set
                    // folderToZipAs to the file's parent folder.
                    zipPath = itemToZip.Substring(folderToZipAs.Length + 1, itemToZip.Length - folderToZipAs.Length - 1);
                    AddFileToZip(zipPath, itemToZip, zipFilePackage);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "AddFilesAndFolder", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// AddFileToZip
        /// </summary>
        public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
        {
            // Writes one file's bytes as a compressed part named after zipPath and replaces any
            // part already stored under that name, so when two sources map to the same entry, the
            // later one wins.
            string pathStr = string.Empty;
            string contentType = string.Empty;

            try
            {
                // Spaces become underscores before the part URI is built, so My Report.csv is
                // stored as My_Report.csv.
                if (zipPath.Contains(" "))
                {
                    pathStr = zipPath.Replace(" ", "_");
                }
                else
                {
                    pathStr = zipPath;
                }

                // CreatePartUri turns the relative name into a part name rooted at the package.
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(pathStr, UriKind.Relative));

                if (zipFilePackage.PartExists(partUri))
                {
                    zipFilePackage.DeletePart(partUri);
                }

                // The type defaults to application/zip, which the .doc, .docx and .ppt cases keep.
                // Unlisted extensions, including .csv and .xlsx, become application/octet-stream.
                // The lowercase match means .PDF maps the same as .pdf.
                contentType = "application/zip";
                switch (Path.GetExtension(sourceFilePath).ToLower())
                {
                    case ".xml":
                        {
                            contentType = "text/xml";
                            break;
                        }
                    case ".txt":
                        {
                            contentType = "text/plain";
                            break;
                        }
                    case ".rtf":
                        {
                            contentType = "application/rtf";
                            break;
                        }
                    case ".gif":
                        {
                            contentType = "image/gif";
                            break;
                        }
                    case ".jpeg":
                        {
                            contentType = "image/jpeg";
                            break;
                        }
                    case ".tiff":
                        {
                            contentType = "image/tiff";
                            break;
                        }
                    case ".pdf":
                        {
                            contentType = "application/pdf";
                            break;
                        }
                    case ".xls":
                        {
                            contentType = "text/richtext";
                            break;
                        }
                    case ".doc":
                        case ".docx":
                        case ".ppt":
                        {
                            break;
                        }
                    default:
                        {
                            contentType = "application/octet-stream";
                            break;
                        }
                }

                PackagePart packagePart = zipFilePackage.CreatePart(partUri, contentType, CompressionOption.Normal);
                // The whole file is read into memory and written to the part stream in one call.
                Byte[] bytes = File.ReadAllBytes(sourceFilePath);
                packagePart.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logModule, "AddFileToZip", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Exports recordsTable to a timestamped file, then mails it through SendEmail with
        /// senderName as both the address and the display name, and returns SendEmail's result.
        /// Generated files are deleted only after a successful send and stay on disk otherwise; any
        /// exception is logged and reported as false.
        /// </summary>
        public bool ExporttoLocal(DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, Boolean isZip, string reportName, Boolean EvalRestriction)
        {
            try
            {


                var localAppData = string.Empty;
                // The settings file is looked for under the common application data folder in a
                // fixed product path; that folder is created if it is missing, even though only
                // the file inside it is read.
                var programDataFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fabrikam", "Fabrikam Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(programDataFolder))
                    Directory.CreateDirectory(programDataFolder);

                var settingsPath = string.Format("{0}\\settings.xml", programDataFolder);

                // Without settings.xml, reports go to an Export folder under the common documents
                // folder. Otherwise, each AppdataFolder element's Location plus \Export is used,
                // and the last element wins.
                if (!File.Exists(settingsPath))
                    localAppData = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Fabrikam Office 365 Management Suite", "Export");

                else
                {
                    foreach (var item in XDocument.Load(settingsPath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An AppdataFolder without a Location child makes Element return null,
                            // so the Value access throws. The error is logged, and the earlier
                            // value of localAppData is kept.
                            localAppData = string.Format("{0}\\{1}", item.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }

                    }
                }

                // If settings.xml holds no usable AppdataFolder, localAppData is still empty, so
                // CreateDirectory throws and the outer catch returns false.
                if (!Directory.Exists(localAppData))
                    Directory.CreateDirectory(localAppData);

                string outputFilename = string.Empty;
                // The extension is matched without regard to case, and anything other than .csv or
                // .xlsx also produces a CSV.
                if (extension.ToLower() == ".csv")
                {
                    // File names are reportName, an underscore and the local time, with a 12-hour
                    // hh field and no AM/PM marker, so two runs on one day at the same clock time
                    // twelve hours apart produce the same name.
                    outputFilename = string.Format("{0}\\{1}_{2}.csv", localAppData, reportName, System.DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                    WriteToCsvFile(recordsTable, outputFilename, reportName, EvalRestriction);
                }
                else if (extension.ToLower() == ".xlsx")
                {
                    outputFilename = string.Format("{0}\\{1}_{2}.xlsx", localAppData, reportName, System.DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                    WriteToXLSXFile(recordsTable, outputFilename, reportName, EvalRestriction);
                }
                else
                {
                    outputFilename = string.Format("{0}\\{1}_{2}.csv", localAppData, reportName, System.DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToCsvFile(recordsTable, outputFilename, reportName, EvalRestriction);
                }


                // The zip sits beside the export with the same base name, so Usage_T.csv pairs
                // with Usage_T.zip. This path is always computed, but SendEmail creates the file
                // only when zipping applies.
                var reportZip = string.Format("{0}\\{1}.zip", Path.GetDirectoryName(outputFilename), Path.GetFileNameWithoutExtension(outputFilename));
                string status = string.Empty;
                if (SendEmail(senderName, recipient, subject, body, extension, smtpServername, outputFilename, isZip, reportZip, ref status, senderName))
                {
                    if (File.Exists(outputFilename))
                        File.Delete(outputFilename);

                    if (File.Exists(reportZip))
                        File.Delete(reportZip);

                    // The response-time source files are removed too, since SendEmail zipped them
                    // from the shared Valuestore list rather than from outputFilename.
                    if (reportName == "Response Time Summary"
                        || reportName == "Response Time Summary for Mailbox"
                        || reportName == "Response Time Summary for Distribution Group"
                        || reportName == "Response Time Summary for Shared Mailbox")
                    {
                        foreach (var item in Valuestore.RespTimeSmrySendmailpathList)
                        {
                            if (File.Exists(item))
                                File.Delete(item);
                        }
                    }

                    return true;
                }
                else return false;
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", Ex.Message);
                return false;
            }

        }
        #endregion public methods

        #region private methods
        /// <summary>
        /// Drives the HTML exporter through start, append and end. Like the XLSX and CSV writers
        /// below, it first sets the static mGlob state and then logs and swallows every exception,
        /// so the caller cannot tell whether a file was written.
        /// </summary>
        private void WriteToHTMLFile(DataTable recordsTable, string outputFilename, string reportType, Boolean EvalRestriction, string path = "")
        {
            try
            {
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                // mGlob is static and keeps its values between exports, so EvalCounter is reset to
                // zero before each one.
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomHTMLExport objHTMLReader = new Pelvera.ReportServices.CustomHTMLExport();

                objHTMLReader.Productname = "Fabrikam Office 365 Management Suite";
                objHTMLReader.ProductVersion = "6.3";
                objHTMLReader.InputFileName = outputFilename;
                objHTMLReader.ReportName =
reportType;
                objHTMLReader.AddReportHeader("Report Name",
        reportType);
                objHTMLReader.IsEval = EvalRestriction;

                Pelvera.ReportServices.mGlob.LicenseType = Valuestore.gstrLicenseType;
                // The record limit is set in two steps. A TeamsRecordsLimit of zero first clears
                // IsEval and sets EVAL_RECORD_COUNT to -1, then the next check overwrites the
                // count with the limit whenever EvalRestriction is true or the limit is nonzero.
                // Limit 0 without restriction keeps -1, limit 0 with restriction ends at 0 with
                // IsEval false, and limit 500 gives 500 with IsEval equal to EvalRestriction.
                if (Valuestore.TeamsRecordsLimit == 0)
                {
                    objHTMLReader.IsEval = false;
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                }


                if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                {
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }

                objHTMLReader.StartReportProcessing();
                // A non-empty path selects the user-report append method, which also receives that
                // path.
                if (string.IsNullOrEmpty(path))
                    objHTMLReader.AppendDataFromDataTable(ref recordsTable);
                else
                    objHTMLReader.AppendUserReportDataFromDataTable(ref recordsTable, ref path);
                objHTMLReader.EndReportProcessing();
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "writetohtmlfile", Ex.Message);
            }
        }

        /// <summary>
        /// Returns the sum of the Size column, rounded to four decimals, by grouping rows by Size,
        /// summing each group and adding the group sums, so 1.5, 1.5 and 2.0 give groups 3.0 and
        /// 2.0 and a total of 5.0. A null or non-double Size, or a missing column, throws during
        /// the loop; the error is logged and the running total so far is returned unrounded.
        /// </summary>
        private double LoadTotalSize(string fileSize, DataTable recTable)
        {
            double iTotFileSizeColumn = 0;
            try
            {
                IEnumerable<SizeTotal<double, double>> summaryQuery = from readerrow in recTable.AsEnumerable()
                                                                          group readerrow by readerrow.Field<double>("Size") into totalsizeGroup
                                                                          select new SizeTotal<double, double>(totalsizeGroup.Key, totalsizeGroup.Sum(readerrow => readerrow.Field<double>("Size")));
                foreach (SizeTotal<double, double> recordValue in summaryQuery)
                {
                    iTotFileSizeColumn = iTotFileSizeColumn + double.Parse(recordValue.Value.ToString());
                }
                iTotFileSizeColumn = Math.Round(iTotFileSizeColumn, 4);
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", Ex.Message);
            }
            return iTotFileSizeColumn;
        }

        /// <summary>
        /// Same sequence as the HTML writer but with the Excel exporter, whose append methods take
        /// the table and path without ref.
        /// </summary>
        private void WriteToXLSXFile(DataTable recordsTable, string outputFilename, string reportType, Boolean EvalRestriction, string path = "")
        {
            try
            {
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;

                Pelvera.ReportServices.CustomExcelExport objxlsReader = new Pelvera.ReportServices.CustomExcelExport();
                objxlsReader.Productname = "Fabrikam Office 365 Management Suite";
                objxlsReader.productVersion = "6.3";
                objxlsReader.InputFileName = outputFilename;
                objxlsReader.Reportname = reportType;
                objxlsReader.AddReportHeader("Report Name",
        reportType);

                objxlsReader.IsEval = EvalRestriction;

                Pelvera.ReportServices.mGlob.LicenseType = Valuestore.gstrLicenseType;
                if (Valuestore.TeamsRecordsLimit == 0)
                {
                    objxlsReader.IsEval = false;
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                }

                // Same two-step limit rule as in WriteToHTMLFile, with the same outcomes for each
                // combination.
                if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                {
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }

                objxlsReader.StartReportProcessing();
                if (string.IsNullOrEmpty(path))
                    objxlsReader.AppendDataFromDataTable(recordsTable);
                else
                    objxlsReader.AppendUserReportDataFromDataTable(recordsTable, path);
                objxlsReader.EndReportProcessing();
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToXlsxFile", Ex.Message);
            }
        }

        /// <summary>
        /// Used by ExporttoLocal for .csv and for any unrecognized extension, with the same state
        /// reset, limit rule and exception swallowing as the other writers.
        /// </summary>
        private void WriteToCsvFile(DataTable recordsTable, string outputFilename, string reportType, Boolean EvalRestriction, string path = "")
        {
            try
            {
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;

                Pelvera.ReportServices.CustomCSVExport objCSVReader = new Pelvera.ReportServices.CustomCSVExport();
                objCSVReader.Productname = "Fabrikam Office 365 Management Suite";
                objCSVReader.ProductVersion = "6.3";
                objCSVReader.InputFileName = outputFilename;
                objCSVReader.ReportName =
reportType;
                objCSVReader.AddReportHeader("Report Name",
        reportType);
                objCSVReader.IsEval = EvalRestriction;

                Pelvera.ReportServices.mGlob.LicenseType = Valuestore.gstrLicenseType;
                if (Valuestore.TeamsRecordsLimit == 0)
                {
                    objCSVReader.IsEval = false;
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                }

                // Same two-step limit rule as the other writers: with limit 0 and no restriction
                // the count stays at -1.
                if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                {
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }

                objCSVReader.StartReportProcessing();
                // Without a path, the whole table is appended as standard report data.
                if (string.IsNullOrEmpty(path))
                    objCSVReader.AppendDataFromDatatable(ref recordsTable);
                else
                    objCSVReader.AppendUserReportDataFromDatatable(ref recordsTable,ref path);
                objCSVReader.EndReportProcessing();
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToCsvFile", Ex.Message);
            }
        }
        #endregion private methods
    }
}
