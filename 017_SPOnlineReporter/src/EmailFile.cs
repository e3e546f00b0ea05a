/*
 * Turns a DataTable report into a CSV, XLSX or HTML file in an export folder and mails it as an
 * attachment, optionally packed into a zip. ExporttoLocal and ExporttoLocaltoOwner pick the folder
 * from settings.xml and call one of the three private writers. They then hand the file path and a
 * matching .zip path to SendEmail or SendEmailtoOwner, which build a plain and an HTML view and
 * zip through ZipFilesAndFolders. ZipFilesAndFolders walks each item with AddFilesAndFolder and
 * stores every file through AddFileToZip; when zipping fails, the raw file is attached instead.
 * The ZipRootFolder field is state shared by the zip methods and must be set before
 * AddFilesAndFolder runs. After a successful send the caller deletes both files.
 */
namespace SPOnlineReporter
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net;
    using System.Net.Mail;
    using Pelvera.Office.Application.Logging;
    using System.Xml.Linq;
    using System.Linq;
    using System.IO.Packaging;
    using Pelvera.ReportServices;
    using System.IO;

    /// <summary>
    /// Provides properties and methods for sending report via email
    /// </summary>
    public class EmailFile
    {
        #region Variables Declaration

        /// <summary>
        /// Folder that zip entry names are made relative to. ZipFilesAndFolders sets it for each
        /// item before calling AddFilesAndFolder, which reads it through the whole recursion, and
        /// it keeps the last item's root after a zip finishes.
        /// </summary>
        string ZipRootFolder = string.Empty;
        /// <summary>
        /// Module name passed as the first argument to every error-log write in the send and zip
        /// methods; the export, writer and size methods pass their own literal names instead.
        /// </summary>
        string module = "EmailFile";

        #endregion Variables Declaration

        #region Email

        /// <summary>
        /// Method to send report via email
        /// </summary>
        /// <param name="sender">Sender e-mail address</param>
        /// <param name="recipients">Recipient e-mail addresses . separated by ; </param>
        /// <param name="subject">Subject</param>
        /// <param name="body">Body</param>
        /// <param name="attachmentFormat">Attachment  formats</param>
        /// <param name="smtpServerName">Smtp Server name</param>
        /// <param name="attachmentPath">Attachment files path (Optional)</param>
        public bool SendEmail(string sender, string recipients, string subject, string body,
            string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus,string SenderDisplayName)
        {
            // Sends one message with a single attachment and returns true only when
            // SmtpClient.Send completes. Failure text collects in result and is copied to
            // ReportStatus in the finally block, so the caller gets it on every path, including
            // the outer catch. The attachment is the zip at ZipfilePathName when IsZipNeeded is
            // true and zipping succeeds, otherwise the file at attachmentPath.
            string smtpServer = string.Empty;
            MailMessage mail;
            Attachment attach;
            SmtpClient SmtpMail;
            bool returnValue = false;
            string result = string.Empty;
            bool isZipSuccess;
            char[] separator = { ';' };

            try
            {
                // HTML footer appended after the body in the text/html view; disclaimerPlainText
                // below is its plain-text counterpart, separated from the body by three line
                // breaks.
                String disclaimer =
                    "<br /><br /><br />"
                    + "<hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" />"
                    + "<span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.pelvera.com/\">"
                    + "<span style=\"font-size: 10pt; font-family: Tahoma\">www.pelvera.com</span></a>"
                    + "<span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>"
                    ;

                String disclaimerPlainText =
                   
                    Environment.NewLine + Environment.NewLine + Environment.NewLine
                    + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.pelvera.com for updates and more products."
                    ;

                // Stays false unless zipping is requested and succeeds, which decides below
                // whether the zip or the raw report file is attached.
                isZipSuccess = false;

                // An empty server name becomes the literal "Default", which is later handed to
                // SmtpClient as its host name.
                if (string.IsNullOrEmpty(smtpServerName))
                {
                    smtpServerName = "Default";
                }

                smtpServer = smtpServerName;

                if (!string.IsNullOrEmpty(smtpServer))
                {
                    mail = new MailMessage();

                    // Without a display name the sender address doubles as the display name. An
                    // invalid sender makes MailAddress throw, which the outer catch turns into a
                    // false result with the exception message in ReportStatus.
                    if (!string.IsNullOrEmpty(SenderDisplayName))
                    {
                        mail.From = new MailAddress(sender, SenderDisplayName);
                    }
                    else
                    {
                        mail.From = new MailAddress(sender, sender);
                    }
                    // Recipients are split on ';' and empty pieces are skipped, so "x;y;" or
                    // "x;;y" yield two addresses. A null recipients string throws here and ends in
                    // the outer catch.
                    foreach (string recipient in recipients.Split(separator))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                        {
                            mail.To.Add(recipient);
                        }
                    }

                    mail.Subject = subject;
                    // Two alternate views carry the body. The plain one adds the plain disclaimer;
                    // the HTML one first turns each Environment.NewLine into <br /> so line breaks
                    // survive, e.g. "Hello\r\nReport attached" becomes "Hello<br />Report
                    // attached" followed by the HTML disclaimer.
                    AlternateView avPlain =
                       AlternateView.CreateAlternateViewFromString(body + disclaimerPlainText, null, "text/plain");
                    AlternateView avHtml =
                      AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + disclaimer
                      , null, "text/html");
                    mail.AlternateViews.Add(avPlain);
                    mail.AlternateViews.Add(avHtml);

                    mail.Body = body;

                    // Zipping runs only on request. A false return is not reported to the caller;
                    // it only leaves isZipSuccess false, so the send still goes ahead with the raw
                    // file.
                    if (IsZipNeeded)
                    {
                        isZipSuccess = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
                    }

                    // When the zip was not requested or could not be built, the unzipped report at
                    // attachmentPath is attached instead.
                    if (isZipSuccess)
                    {
                        attach = new Attachment(ZipfilePathName);
                    }
                    else
                    {
                        attach = new Attachment(attachmentPath);
                    }

                    mail.Attachments.Add(attach);
                    try
                    {
                        // When no SMTP user name is cached in Valuestore, one is loaded through
                        // GetSMTPServerSettingsFromXML and stored there, so later sends reuse it;
                        // only the user name it returns is kept.
                        if (string.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                        {
                            string SMTPserver = "";
                            string SMTPPort = "";
                            string SMTPUsername = "";
                            if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref SMTPPort, ref SMTPserver, ref SMTPUsername))
                            {
                                MailSuite.Support.Valuestore.EmailUserName = SMTPUsername;
                            }
                        }

                        // The client targets smtpServer on its default port unless the credential
                        // branch below switches it to 587.
                        SmtpMail = new SmtpClient(smtpServer);


                        SmtpMail.UseDefaultCredentials = false;
                        // Credentials are set only when a user name is known. They are looked up
                        // by that name through ProfileManager and copied into a new
                        // NetworkCredential, and in that case delivery goes over the network on
                        // port 587. Without a user name the client keeps no credentials, because
                        // UseDefaultCredentials was turned off above.
                        if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                        {
                            ProfileManager pfmg = new ProfileManager();

                            var cr = pfmg.GetNetworkCredential(MailSuite.Support.Valuestore.EmailUserName);

                            System.Net.NetworkCredential sentCredential = new System.Net.NetworkCredential(cr.UserName, cr.Password);
                            SmtpMail.Credentials = new System.Net.NetworkCredential(sentCredential.UserName, sentCredential.Password);
                            SmtpMail.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                            SmtpMail.Port = 587;
                        }
                        // TLS is requested for every send, with or without credentials.
                        SmtpMail.EnableSsl = true;
                        // Sending blocks until the server answers. Any failure lands in one of the
                        // catch blocks below with returnValue left false.
                        SmtpMail.Send(mail);
                        returnValue = true;
                        SmtpMail = null;
                        // Disposing the attachment releases its hold on the file, so the caller
                        // can delete the report and zip right after a successful send.
                        attach.Dispose();
                        mail.Attachments.Clear();
                    }
                    catch (SmtpFailedRecipientsException ex)
                    {
                        // This handler must stay ahead of the SmtpException one, because
                        // SmtpFailedRecipientsException derives from SmtpException. Each failed
                        // recipient is logged, and the status text becomes a heading followed by
                        // one line per failed recipient, so two failures give three lines.
                        returnValue = false;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail - SMTPException", ex.Message);
                        result = "Failed to deliver message to following recipients.";
                        for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                            result = result + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                        }
                    }
                    catch (SmtpException ex)
                    {
                        // Other SMTP errors, such as a refused connection or a rejected login,
                        // append the server message to the status text.
                        returnValue = false;
                        result += ex.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail - SMTPException", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Any other error inside the send block is appended and logged the same
                        // way, and the method still returns normally.
                        returnValue = false;
                        result += ex.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail", ex.Message);
                    }
                }
                else
                {
                    result += "SMTP Server name is not set.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail", "SMTP Server name is not set.");

                    returnValue = false;
                }
            }
            catch (Exception ex)
            {
                // Errors before sending, such as a bad address or a null recipients string, end
                // here. The log gets the accumulated result text rather than only this exception's
                // message.
                returnValue = false;
                result += ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail", result);
            }
            finally
            {
                // ReportStatus is written on every exit path and stays empty after a successful
                // send.
                ReportStatus = result;
            }
            return returnValue;
        }
        /// <summary>
        /// Packs the ';'-separated files and folders in itemToZip into a new zip package at
        /// zipFilePath and returns true once the package is flushed and closed. Paths that are
        /// neither an existing folder nor an existing file are skipped silently, so an input of
        /// only missing paths still returns true with no report entries. Any exception is logged,
        /// the package is closed if it is open, and false is returned, which makes the send methods
        /// attach the raw file.
        /// </summary>
        public bool ZipFilesAndFolders(string itemToZip, string zipFilePath)
        {
            bool Result;
            char[] spearator = { ';' };
            Package zipFilePackage = null;
            try
            {
                Result = false;
                // An earlier file at the target path is deleted first so the package starts empty.
                // A failed delete is only logged, and Package.Open below then works on that
                // existing file.
                if (!string.IsNullOrEmpty(zipFilePath))
                {
                    try
                    {
                        if (System.IO.File.Exists(zipFilePath))
                        {
                            System.IO.File.Delete(zipFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "ZipFilesAndFolders", ex.Message);
                    }
                }

                // OpenOrCreate with ReadWrite creates the zip; a null or empty zipFilePath makes
                // this throw, and the method returns false.
                zipFilePackage = Package.Open(zipFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);

                // Each item sets ZipRootFolder before it is added. A folder becomes its own root,
                // so entries are paths inside it; a file gets its parent folder as root, so its
                // entry is the bare file name, e.g. C:\Export\r.csv is stored as r.csv. A null
                // itemToZip throws here and gives false.
                foreach (string item in itemToZip.Split(spearator))
                {
                    if (System.IO.Directory.Exists(item))
                    {
                        ZipRootFolder = item;
                        AddFilesAndFolder(item, zipFilePackage);
                    }
                    else if (System.IO.File.Exists(item))
                    {
                        System.IO.FileInfo file = new System.IO.FileInfo(item);
                        ZipRootFolder = file.Directory.FullName;
                        AddFilesAndFolder(item, zipFilePackage);
                    }
                }

                // Result is set before Flush and Close, but a failure in either still reaches the
                // catch, which resets it to false. Closing writes the package out and releases the
                // file so it can be attached.
                Result = true;
                zipFilePackage.Flush();
                zipFilePackage.Close();
                zipFilePackage = null;
            }
            catch (Exception ex)
            {
                Result = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "ZipFilesAndFolders", ex.Message);
                // Closing here releases the file handle after a failure; errors from Close itself
                // are swallowed so that the logged cause is the original one.
                try { if (zipFilePackage != null) zipFilePackage.Close(); } catch { }
            }
            return Result;
        }

        /// <summary>
        /// Adds a folder recursively, or a single file, to the package. Entry names are relative to
        /// ZipRootFolder, which the caller must set first. Failures are logged and rethrown, so
        /// the zip step fails.
        /// </summary>
        public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
        {
            string zipPath = string.Empty;
            try
            {
                // Folder case: files directly in the folder are added first, then each subfolder
                // recursively with the same ZipRootFolder, so a nested file keeps its subfolder
                // path in the entry name. An empty folder adds no entry.
                if (System.IO.Directory.Exists(itemToZip))
                {
                    if (System.IO.Directory.GetFiles(itemToZip).Length > 0)
                    {
                        foreach (string fileName in System.IO.Directory.GetFiles(itemToZip))
                        {
                            // Strips the root folder and its trailing separator so the entry is
                            // stored relative to that root. For example, with root C:\Export and
                            // file C:\Export\sub\a.csv, the entry becomes "sub\a.csv". Every file
                            // path must start with ZipRootFolder, otherwise Substring throws and
                            // the zip step fails.
                            zipPath = fileName.Substring(ZipRootFolder.Length + 1, fileName.Length - ZipRootFolder.Length - 1);
                            AddFileToZip(zipPath, fileName, zipFilePackage);
                        }
                    }

                    if (System.IO.Directory.GetDirectories(itemToZip).Length > 0)
                    {
                        foreach (string dirPath in System.IO.Directory.GetDirectories(itemToZip))
                        {
                            AddFilesAndFolder(dirPath, zipFilePackage);
                        }
                    }
                }
                else if (System.IO.File.Exists(itemToZip))
                {
                    // Single-file case: ZipFilesAndFolders has set ZipRootFolder to the file's
                    // parent folder, so only the file name remains, e.g. root C:\Export and
                    // C:\Export\r.csv give "r.csv".
                    zipPath = itemToZip.Substring(ZipRootFolder.Length + 1, itemToZip.Length - ZipRootFolder.Length - 1);
                    AddFileToZip(zipPath, itemToZip, zipFilePackage);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "AddFilesAndFolder", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Stores one source file as a package part named from zipPath. Spaces become underscores,
        /// the name is turned into a part URI, any part with the same URI is replaced, and the
        /// content type is chosen from the source file's extension. The whole file is read into
        /// memory and written to the part stream. Errors are logged and rethrown, so
        /// AddFilesAndFolder and then ZipFilesAndFolders fail too.
        /// </summary>
        public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
        {
            string stringZipPath = string.Empty;
            string stringExtension = string.Empty;
            try
            {
                // Every space in the entry name becomes an underscore, e.g. "Site
                // Inventory_01.csv" is stored as "Site_Inventory_01.csv".
                if (zipPath.Contains(""))
                {
                    stringZipPath = zipPath.Replace(" ", "_");
                }
                else
                {
                    stringZipPath = zipPath;
                }
                // PackUriHelper.CreatePartUri turns the relative name into a part URI starting
                // with "/", the form that PartExists, DeletePart and CreatePart expect.
                Uri zipURI = PackUriHelper.CreatePartUri(new Uri(stringZipPath, UriKind.Relative));

                // A part with the same URI is deleted first, so when two items map to the same
                // entry name the last one added wins instead of CreatePart throwing.
                if (zipFilePackage.PartExists(zipURI))
                {
                    zipFilePackage.DeletePart(zipURI);
                }
                // The extension is lower-cased before matching, so ".PDF" also maps to
                // application/pdf. The .doc, .docx and .ppt cases keep this initial
                // application/zip. Every extension not listed, including the .csv, .xlsx and .html
                // reports written by this class, gets application/octet-stream.
                stringExtension = "application/zip";
                switch (Path.GetExtension(sourceFilePath).ToLower())
                {
                    case ".xml":
                        stringExtension = "text/xml";
                        break;
                    case ".txt":
                        stringExtension = "text/plain";
                        break;
                    case ".rtf":
                        stringExtension = "application/rtf";
                        break;
                    case ".gif":
                        stringExtension = "image/gif";
                        break;
                    case ".jpeg":
                        stringExtension = "image/jpeg";
                        break;
                    case ".tiff":
                        stringExtension = "image/tiff";
                        break;
                    case ".pdf":
                        stringExtension = "application/pdf";
                        break;
                    case ".xls":
                        stringExtension = "text/richtext";
                        break;
                    case ".doc":
                        break;
                    case ".docx":
                        break;
                    case ".ppt":
                        break;
                    default:
                        stringExtension = @"application/octet-stream";
                        break;
                }
                // CompressionOption.Normal compresses the part's bytes inside the zip.
                PackagePart part = zipFilePackage.CreatePart(zipURI, stringExtension,
                    CompressionOption.Normal);

                // The whole file is loaded at once, so memory use grows with the report size.
                byte[] byteData = System.IO.File.ReadAllBytes(sourceFilePath);
                part.GetStream().Write(byteData, 0, byteData.Length);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "AddFileToZip", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes the report file, mails it through SendEmail and reports the outcome in message
        /// boxes; returns true only when the mail was sent. senderName serves as both the sender
        /// address and the display name. isSchedule suppresses only the success box. On success
        /// both the report and the zip are deleted; on failure they stay in the export folder. Any
        /// exception outside SendEmail is logged and gives false without a message box.
        /// </summary>
        public bool ExporttoLocal(DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName, string url, string scope, bool EvalRestriction, bool isSchedule = false)
        {
            try
            {
                string writePath = string.Empty;
                // Known report keys become display names used in the file name and the report
                // headers; other names pass through unchanged.
                reportName = fetchreportname(reportName);
                // Settings are looked up in a fixed Config folder under the common application
                // data folder, which is created if it is missing before settings.xml is checked.
                string ConfigPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(ConfigPath))
                {
                    Directory.CreateDirectory(ConfigPath);
                }
                string settingsFile = string.Format("{0}\\settings.xml", ConfigPath);
                // Without settings.xml the export folder is Export under the common documents
                // folder. With it, every AppdataFolder element is read, and the last one that has
                // a Location child wins, giving Location\Export; an element without Location
                // throws on .Value and is logged and skipped.
                if (!File.Exists(settingsFile))
                {
                    writePath = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    IEnumerable<XElement> xml = XDocument.Load(settingsFile).Descendants("AppdataFolder");
                    foreach (XElement node in xml)
                    {
                        try
                        {
                            writePath = string.Format("{0}\\{1}", node.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // If settings.xml has no usable AppdataFolder, writePath is still empty,
                // CreateDirectory throws, and the method logs and returns false without sending.
                if (!Directory.Exists(writePath))
                {
                    Directory.CreateDirectory(writePath);
                }
                string attachmentPath = string.Empty;
                // The extension is compared case-insensitively. Only .csv and .xlsx are special;
                // anything else, including an empty string, produces an HTML file. The stamp uses
                // the 12-hour hh, so a run at 14:05:09 adds "02-05-09" after the date.
                if (extension.ToLower() == ".csv")
                {
                    attachmentPath = string.Format("{0}\\{1}_{2}.csv", writePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    // The writers catch and log their own errors, so the method goes on to
                    // SendEmail even when no file was written.
                    CSVWriteToFile(recordsTable, attachmentPath, reportName, url, scope, EvalRestriction);
                }
                else if (extension.ToLower() == ".xlsx")
                {
                    attachmentPath = string.Format("{0}\\{1}_{2}.xlsx", writePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToXlsxFile(recordsTable, attachmentPath, reportName, url, scope, EvalRestriction);
                }
                else
                {
                    attachmentPath = string.Format("{0}\\{1}_{2}.html", writePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHTMLFile(recordsTable, attachmentPath, reportName, url, scope, EvalRestriction);
                }
                // The zip path reuses the report's folder and base name, e.g. Export\Site
                // Inventory_<stamp>.html pairs with Export\Site Inventory_<stamp>.zip. It is built
                // even when isZip is false, and the cleanup below checks it either way.
                string ZipfilePathName = string.Format("{0}\\{1}.zip", System.IO.Path.GetDirectoryName(attachmentPath), System.IO.Path.GetFileNameWithoutExtension(attachmentPath));
                string returnResult = string.Empty;
                bool Result = SendEmail(senderName, recipient, subject, body,
                               extension, smtpServername, attachmentPath, isZip, ZipfilePathName, ref returnResult,senderName);

                // Both files are removed only after a successful send, by which time SendEmail has
                // disposed the attachment.
                if (Result)
                {
                    if (!isSchedule)
                    {
                        System.Windows.MessageBox.Show("E-mailed successfully.", "Send E-mail",
                                   System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                    if (File.Exists(attachmentPath))
                    {
                        File.Delete(attachmentPath);
                    }
                    if (File.Exists(ZipfilePathName))
                    {
                        File.Delete(ZipfilePathName);
                    }
                    return true;
                }

                // The failure box shows the ReportStatus text from SendEmail and appears for
                // scheduled runs as well.
                System.Windows.MessageBox.Show(returnResult, "Send E-mail",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Method to write report data to html file
        /// </summary>
        /// <param name="recordsTable">Datatable</param>
        /// <param name="filePath">Filepath to write the report data</param>
        private void WriteToHTMLFile(DataTable recordsTable, string filePath, string reportname, string url, string scope, bool EvalRestriction)
        {
            // The error log path and EvalCounter are reset on the static mGlob before each export.
            // The exporter is then configured, headers are added, and StartReportProcessing,
            // AppendDataFromDataTable and EndReportProcessing run in that order.
            try
            {
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomHTMLExport HTMLExport = new Pelvera.ReportServices.CustomHTMLExport();
                HTMLExport.Productname = "Pelvera Office 365 Management Suite";
                HTMLExport.ProductVersion = "6.3";
                HTMLExport.InputFileName = filePath;
                HTMLExport.ReportName = reportname;
                HTMLExport.AddReportHeader("Report Name", reportname);
                HTMLExport.AddReportHeader("Site URL", url);
                // Inventory reports get an extra size header. Any name containing "inventory"
                // qualifies; "list inventory" and "site inventory" get their own labels, and
                // others such as "List Item Inventory" use the list-item label. The value is
                // LoadtotalSize's sum with " MB" appended.
                if (reportname.ToLower().Contains("inventory"))
                {
                    double size = 0;

                    size = LoadtotalSize(reportname, recordsTable);
                    string headerstr = string.Empty;
                    switch (reportname.ToLower())
                    {
                        case "list inventory":
                            headerstr = "Total size of all lists";
                            break;
                        case "site inventory":
                            headerstr = "Total size of all sites";
                            break;
                        default:
                            headerstr = "Total size of all list items";
                            break;

                    }
                    HTMLExport.AddReportHeader(headerstr, size.ToString() + " MB");
                }
                // Evaluation settings come from Valuestore. A limit of 0 turns IsEval off and sets
                // EVAL_RECORD_COUNT to -1, then any nonzero limit, or EvalRestriction, sets the
                // count to the limit. With EvalRestriction true and limit 0 the count ends as 0;
                // with limit 100 it ends as 100, while IsEval keeps EvalRestriction's value.
                HTMLExport.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    HTMLExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                };
                if (EvalRestriction || MailSuite.Support.Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Convert.ToInt64(MailSuite.Support.Valuestore.SPEvalLimit);
                }
                // Errors anywhere in these steps are logged and swallowed, so the caller cannot
                // tell that the write failed.
                HTMLExport.StartReportProcessing();
                HTMLExport.AppendDataFromDataTable(ref recordsTable);
                HTMLExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "writetohtmlfile", ex.Message);
            }
        }
        /// <summary>
        /// Method to write report data into excel file
        /// </summary>
        /// <param name="recordsTable">Datatable</param>
        /// <param name="filePath">Filepath to write the report data</param>
        private void WriteToXlsxFile(DataTable recordsTable, string filePath, string reportname, string url, string scope, bool EvalRestriction)
        {
            try
            {
                // Follows the same steps as the HTML writer: reset the shared mGlob state, set
                // product and file details, add headers, apply the evaluation limit, then start,
                // append and end.
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomExcelExport XlsxExport = new Pelvera.ReportServices.CustomExcelExport();
                XlsxExport.Productname = "Pelvera Office 365 Management Suite";
                XlsxExport.productVersion = "6.3";
                XlsxExport.InputFileName = filePath;
                XlsxExport.Reportname = reportname;
                XlsxExport.AddReportHeader("Report Name", reportname);
                XlsxExport.AddReportHeader("Site URL", url);
                if (reportname.ToLower().Contains("inventory"))
                {
                    double size = 0;

                    size = LoadtotalSize(reportname, recordsTable);
                    string headerstr = string.Empty;
                    switch (reportname.ToLower())
                    {
                        case "list inventory":
                            headerstr = "Total size of all lists";
                            break;
                        case "site inventory":
                            headerstr = "Total size of all sites";
                            break;
                        default:
                            headerstr = "Total size of all list items";
                            break;

                    }
                    XlsxExport.AddReportHeader(headerstr, size.ToString() + " MB");
                }
                // Same evaluation rules as the HTML writer: a limit of 0 gives IsEval false and a
                // count of -1, unless EvalRestriction then sets the count to 0.
                XlsxExport.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    XlsxExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                };
                if (EvalRestriction || MailSuite.Support.Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Convert.ToInt64(MailSuite.Support.Valuestore.SPEvalLimit);
                }
                XlsxExport.StartReportProcessing();
                // Unlike the HTML and CSV exporters, this one takes the table without ref.
                XlsxExport.AppendDataFromDataTable(recordsTable);
                XlsxExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToXlsxFile", ex.Message);
            }
        }

        /// <summary>
        /// Method to write report data into csv file
        /// </summary>
        /// <param name="recordsTable">Datatable</param>
        /// <param name="filePath">Filepath to write the report data</param>
        private void CSVWriteToFile(DataTable recordsTable, string filePath, string reportname, string url, string scope, bool EvalRestriction)
        {
            try
            {
                // Same sequence as the HTML and XLSX writers, using the CSV exporter with
                // identical headers and evaluation handling.
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;

                Pelvera.ReportServices.CustomCSVExport csvExport = new Pelvera.ReportServices.CustomCSVExport();
                csvExport.Productname = "Pelvera Office 365 Management Suite";
                csvExport.ProductVersion = "6.3";
                csvExport.InputFileName = filePath;
                csvExport.ReportName = reportname;
                csvExport.AddReportHeader("Report Name", reportname);
                csvExport.AddReportHeader("Site URL", url);
                if (reportname.ToLower().Contains("inventory"))
                {
                    double size = 0;

                    size = LoadtotalSize(reportname, recordsTable);
                    string headerstr = string.Empty;
                    switch (reportname.ToLower())
                    {
                        case "list inventory":
                            headerstr = "Total size of all lists";
                            break;
                        case "site inventory":
                            headerstr = "Total size of all sites";
                            break;
                        default:
                            headerstr = "Total size of all list items";
                            break;

                    }
                    csvExport.AddReportHeader(headerstr, size.ToString() + " MB");

                }
                // As in the other writers, a nonzero SPEvalLimit caps the record count even when
                // EvalRestriction is false, while IsEval then stays false.
                csvExport.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    csvExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                };
                if (EvalRestriction || MailSuite.Support.Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Convert.ToInt64(MailSuite.Support.Valuestore.SPEvalLimit);
                }
                csvExport.StartReportProcessing();
                // This exporter's append method is spelled AppendDataFromDatatable and takes the
                // table by ref.
                csvExport.AppendDataFromDatatable(ref recordsTable);
                csvExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToCsvFile", ex.Message);
            }
        }

        /// <summary>
        /// Adds up the double Size column over every row. Rows are grouped by equal Size and each
        /// group is summed, which gives the same total as summing all rows: sizes 1.5, 1.5 and 2
        /// form groups summing to 3 and 2, for a total of 5. An empty table gives 0. A missing Size
        /// column or a null value throws while the query runs, which is logged, and 0 is returned.
        /// </summary>
        private double LoadtotalSize(string ReportName, System.Data.DataTable dataTable)
        {

            double totalSize = 0;
            try
            {
                var q = from r in dataTable.AsEnumerable()
                        group r by r.Field<double>("Size") into g
                        select new { totalSize = g.Key, value = g.Sum(r => r.Field<double>("Size")) };

                foreach (var s in q)
                {
                    totalSize += double.Parse(s.value.ToString());
                }
                // Rounding happens once, on the total, e.g. 5.123456 becomes 5.1235.
                totalSize = Math.Round(totalSize, 4);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", ex.Message);
            }
            return totalSize;
        }
        /// <summary>
        /// Maps internal report keys to display names by exact, case-sensitive match and returns
        /// any other name unchanged. The display name matters downstream: "listinventory" becomes
        /// "List Inventory", which the writers lower-case to "list inventory" to pick the lists
        /// size label, and "listiteminventory" becomes "List Item Inventory", which falls to the
        /// list-item label.
        /// </summary>
        private string fetchreportname(string reportname)
        {
            switch (reportname)
            {
                case "lstgeneralsettings":
                    return "List General Settings";
                case "lsttemplates":
                    return "List Templates";
                case "siteworkflowtemp":
                    return "Site Collection Workflow Templates";
                case "sitecolumns":
                    return "Site Columns";
                case "sitecontenttypes":
                    return "Site Content Types";
                case "sitesettings":
                    return "Site Settings";
                case "sitetemplates":
                    return "Site Templates";
                case "siteworkflows":
                    return "Site Workflows";
                case "webparts":
                    return "Web Parts";
                case "siteeffectiveperm":
                    return "Effective permissions of sites";
                case "listeffectiveperm":
                    return "Effective permissions of lists";
                case "listitemeffectiveperm":
                    return "Effective permissions of list items";
                case "foldereffectiveperm":
                    return "Effective permissions of folders";
                case "usereffectiveperm":
                    return "Effective Permissions of Users and Groups";
                case "userbasicperm":
                    return "Basic Permissions of Users and Groups";
                case "consolidatedperm":
                    return "Consolidated Permissions";
                case "listnounnique":
                    return "Lists with no unique securable objects";
                case "sitenounique":
                    return "Sites with no unique securable objects";
                case "emptyperm":
                    return "Unique securable objects with empty permissions";
                case "groupowners":
                    return "Group ownership";
                case "limitedaccess":
                    return "Limited access permissions";
                case "listinventory":
                    return "List Inventory";
                case "listiteminventory":
                    return "List Item Inventory";
                case "siteinventory":
                    return "Site Inventory";
                default:
                    return reportname;
            }
        }

        /// <summary>
        /// Matches ExporttoLocal step for step, including folder choice, file naming, message boxes
        /// and cleanup, except that the mail goes through SendEmailtoOwner, so the smtpServername
        /// argument does not decide the server.
        /// </summary>
        public bool ExporttoLocaltoOwner(System.Data.DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName, string url, string scope, bool EvalRestriction, bool isSchedule = false)
        {
            try
            {
                string writePath = string.Empty;
                // The report key is mapped to its display name before it is used in the file name
                // and headers.
                reportName = fetchreportname(reportName);
                string ConfigPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(ConfigPath))
                {
                    Directory.CreateDirectory(ConfigPath);
                }
                string settingsFile = string.Format("{0}\\settings.xml", ConfigPath);
                if (!File.Exists(settingsFile))
                {
                    writePath = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    IEnumerable<XElement> xml = XDocument.Load(settingsFile).Descendants("AppdataFolder");
                    foreach (XElement node in xml)
                    {
                        try
                        {
                            writePath = string.Format("{0}\\{1}", node.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                if (!Directory.Exists(writePath))
                {
                    Directory.CreateDirectory(writePath);
                }
                string attachmentPath = string.Empty;
                // Same format choice as ExporttoLocal: .csv and .xlsx are matched
                // case-insensitively, and everything else becomes HTML.
                if (extension.ToLower() == ".csv")
                {
                    attachmentPath = string.Format("{0}\\{1}_{2}.csv", writePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    CSVWriteToFile(recordsTable, attachmentPath, reportName, url, scope, EvalRestriction);
                }
                else if (extension.ToLower() == ".xlsx")
                {
                    attachmentPath = string.Format("{0}\\{1}_{2}.xlsx", writePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToXlsxFile(recordsTable, attachmentPath, reportName, url, scope, EvalRestriction);
                }
                else
                {
                    attachmentPath = string.Format("{0}\\{1}_{2}.html", writePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHTMLFile(recordsTable, attachmentPath, reportName, url, scope, EvalRestriction);
                }
                // The zip path shares the report's folder and base name, as in ExporttoLocal.
                string ZipfilePathName = string.Format("{0}\\{1}.zip", System.IO.Path.GetDirectoryName(attachmentPath), System.IO.Path.GetFileNameWithoutExtension(attachmentPath));
                string returnResult = string.Empty;
                bool Result = SendEmailtoOwner(senderName, recipient, subject, body,
                               extension, smtpServername, attachmentPath, isZip, ZipfilePathName, ref returnResult,senderName);

                if (Result)
                {
                    if (!isSchedule)
                    {
                        System.Windows.MessageBox.Show("E-mailed successfully.", "Send E-mail",
                                   System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                    if (File.Exists(attachmentPath))
                    {
                        File.Delete(attachmentPath);
                    }
                    if (File.Exists(ZipfilePathName))
                    {
                        File.Delete(ZipfilePathName);
                    }
                    return true;
                }

                System.Windows.MessageBox.Show(returnResult, "Send E-mail",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Same steps, results and ReportStatus handling as SendEmail, except that the server name
        /// is replaced by smtp.office365.com before anything else runs, whatever the caller passes.
        /// </summary>
        public bool SendEmailtoOwner(string sender, string recipients, string subject, string body,
            string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus,string SenderDisplayName)
        {
            string smtpServer = string.Empty;
            MailMessage mail;
            Attachment attach;
            SmtpClient SmtpMail;
            bool returnValue = false;
            string result = string.Empty;
            bool isZipSuccess;
            char[] separator = { ';' };
            // Overwriting the parameter fixes the host that the SmtpClient below connects to.
            smtpServerName = "smtp.office365.com";
            try
            {
                String disclaimer =
                    "<br /><br /><br />"
                    + "<hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" />"
                    + "<span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.pelvera.com/\">"
                    + "<span style=\"font-size: 10pt; font-family: Tahoma\">www.pelvera.com</span></a>"
                    + "<span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>"
                    ;

                String disclaimerPlainText =
                   
                    Environment.NewLine + Environment.NewLine + Environment.NewLine
                    + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.pelvera.com for updates and more products."
                    ;

                // As in SendEmail, the zip is attached only when it is requested and built
                // successfully.
                isZipSuccess = false;

                if (string.IsNullOrEmpty(smtpServerName))
                {
                    smtpServerName = "Default";
                }

                smtpServer = smtpServerName;

                if (!string.IsNullOrEmpty(smtpServer))
                {
                    mail = new MailMessage();

                    if (!string.IsNullOrEmpty(SenderDisplayName))
                    {
                        mail.From = new MailAddress(sender, SenderDisplayName);
                    }
                    else
                    {
                        mail.From = new MailAddress(sender, sender);
                    }
                    // Recipients are split on ';', and empty pieces are skipped.
                    foreach (string recipient in recipients.Split(separator))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                        {
                            mail.To.Add(recipient);
                        }
                    }

                    mail.Subject = subject;
                    // The plain view appends the plain disclaimer, and the HTML view converts line
                    // breaks to <br /> before adding the HTML footer.
                    AlternateView avPlain =
                       AlternateView.CreateAlternateViewFromString(body + disclaimerPlainText, null, "text/plain");
                    AlternateView avHtml =
                      AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + disclaimer
                      , null, "text/html");
                    mail.AlternateViews.Add(avPlain);
                    mail.AlternateViews.Add(avHtml);

                    mail.Body = body;

                    if (IsZipNeeded)
                    {
                        isZipSuccess = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
                    }

                    if (isZipSuccess)
                    {
                        attach = new Attachment(ZipfilePathName);
                    }
                    else
                    {
                        attach = new Attachment(attachmentPath);
                    }

                    mail.Attachments.Add(attach);
                    try
                    {
                        // A missing cached user name is filled from GetSMTPServerSettingsFromXML
                        // and kept in Valuestore for later sends.
                        if (string.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                        {
                            string SMTPserver = "";
                            string SMTPPort = "";
                            string SMTPUsername = "";
                            if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref SMTPPort, ref SMTPserver, ref SMTPUsername))
                            {
                                MailSuite.Support.Valuestore.EmailUserName = SMTPUsername;
                            }
                        }

                        SmtpMail = new SmtpClient(smtpServer);


                        SmtpMail.UseDefaultCredentials = false;
                        // With a known user name this sends on port 587 with TLS using the
                        // credentials looked up by ProfileManager; without one, the client keeps
                        // its default port and sends without credentials.
                        if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                        {
                            ProfileManager pfmg = new ProfileManager();

                            var cr = pfmg.GetNetworkCredential(MailSuite.Support.Valuestore.EmailUserName);

                            System.Net.NetworkCredential sentCredential = new System.Net.NetworkCredential(cr.UserName, cr.Password);
                            SmtpMail.Credentials = new System.Net.NetworkCredential(sentCredential.UserName, sentCredential.Password);
                            SmtpMail.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                            SmtpMail.Port = 587;
                        }
                        SmtpMail.EnableSsl = true;
                        SmtpMail.Send(mail);
                        returnValue = true;
                        SmtpMail = null;
                        // The attachment is disposed only after a successful send, which lets the
                        // caller delete the files.
                        attach.Dispose();
                        mail.Attachments.Clear();
                    }
                    catch (SmtpFailedRecipientsException ex)
                    {
                        // This handler stays before the SmtpException one because its type derives
                        // from it; the status text lists each failed recipient on its own line
                        // after a heading.
                        returnValue = false;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail - SMTPException", ex.Message);
                        result = "Failed to deliver message to following recipients.";
                        for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                            result = result + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                        }
                    }
                    catch (SmtpException ex)
                    {
                        returnValue = false;
                        result += ex.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail - SMTPException", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        returnValue = false;
                        result += ex.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail", ex.Message);
                    }
                }
                else
                {
                    result += "SMTP Server name is not set.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail", "SMTP Server name is not set.");

                    returnValue = false;
                }
            }
            catch (Exception ex)
            {
                returnValue = false;
                result += ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(module, "SendEmail", result);
            }
            finally
            {
                // The caller receives the accumulated failure text, or an empty string after
                // success.
                ReportStatus = result;
            }
            return returnValue;
        }

        #endregion email
    }
}
