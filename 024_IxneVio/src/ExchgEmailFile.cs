/*
 * Builds a report file from a DataTable, optionally zips it, mails it as an attachment over SMTP,
 * and deletes the local files once the send succeeds. ExporttoLocal chooses an export folder from
 * settings.xml and runs one of the CSV, XLSX or HTML writers. Each writer first sets static export
 * state (log path, eval counter, license type, record limit) and then feeds the table to an export
 * object. SendEmail builds a message with plain and HTML views; when asked, it zips the file
 * through ZipFilesAndFolders, which recurses via AddFilesAndFolder into AddFileToZip, using the
 * rootPath field to shorten entry names. Most failures are logged and turned into a false result
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.IO.Packaging;
using System.Linq;
using System.IO.Compression;
using System.Security.Authentication;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.TextFileReader;
using MailSuite.Support;

namespace IxneVio
{
    /// <summary>
    /// The only instance state is rootPath, which each zip item rewrites, so one instance can be
    /// reused for successive zips but not for two zips at the same time.
    /// </summary>
    public class ExchgEmailFile
    {
        /// <summary>
        /// Directory that zip entry names are made relative to. ZipFilesAndFolders sets it for each
        /// item before calling AddFilesAndFolder, which reads it unchanged through all its
        /// recursion.
        /// </summary>
        private string rootPath = string.Empty;
        
        //Provides guidance in emitting errorlog.
        private string ModuleName = "EmailFile";
        /// <summary>
        /// Returns true only when SmtpClient.Send completes on the first or the port 25 attempt.
        /// ReportStatus is assigned in the finally block on every path, so it is empty after a
        /// success and holds the gathered error text after a failure.
        /// </summary>
        public bool SendEmail(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
        {
            string SmtpServer = string.Empty;
            MailMessage message;
            Attachment attachment;
            SmtpClient emailClient;
            bool mailStatus=false;
            string filePath = string.Empty;
            bool IsZippedCreated;
            char ppSeparator = ';';
            string strReportStatus = string.Empty;

            try
            {
                string HtmlSignature = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" />" + "<span style=\"font-size: 10pt; font-family: Tahoma\">" + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span>" + "<a href=\"http://www.product-site.example/\">" + "<span style=\"font-size: 10pt; font-family: Tahoma\">" + "www.product-site.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\">" + " for updates and more products.</span>";
                string PlainBodySignature = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.product-site.example for updates and more products.";
                IsZippedCreated = false;
            
                if (String.IsNullOrEmpty(smtpServerName))
                {
                    // An empty name becomes the literal host name "Default", so SmtpClient is
                    // always handed a non-empty host string.
                    smtpServerName = "Default";
                }
                SmtpServer = smtpServerName;

                if (!String.IsNullOrEmpty(SmtpServer))
                {
                    message = new MailMessage();

                    // Without a display name, the sender address is also used as the display name.
                    if (!string.IsNullOrEmpty(SenderDisplayName))
                    {
                        message.From = new MailAddress(sender, SenderDisplayName);
                    }
                    else
                    {
                        message.From = new MailAddress(sender, sender);
                    }

                    // check for multiple recipients
                    foreach(string recipient in recipients.Split(ppSeparator))
                    {
                        if (!String.IsNullOrEmpty(recipient))
                        {
                            message.To.Add(recipient);
                        }
                    }

                    message.Subject = subject;
                    // The plain view gets the body unchanged plus the text signature. The HTML
                    // view turns line breaks into <br /> tags. Environment.NewLine is replaced
                    // before "\n" so that on Windows "a\r\nb" becomes "a<br />b" and not "a\r<br
                    // />b".
                    AlternateView plainTextAltView = AlternateView.CreateAlternateViewFromString(body + PlainBodySignature, null, "text/plain");
                    AlternateView hmlAltView = AlternateView.CreateAlternateViewFromString((body.Replace(Environment.NewLine, "<br />").Replace("\n", "<br />") + HtmlSignature), null, "text/html");
                    message.AlternateViews.Add(plainTextAltView);
                    message.AlternateViews.Add(hmlAltView);
                    message.Body = body;

                    // Zipping runs only when requested. When it is not requested, or
                    // ZipFilesAndFolders returns false, the unzipped file at attachmentPath is
                    // attached instead.
                    if (IsZipNeeded)
                    {
                        IsZippedCreated = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
                    }

                    if (IsZippedCreated)
                    {
                        // The Attachment constructor opens the file, so a missing file throws
                        // here, before the inner try, and is reported by the outer catch.
                        attachment = new Attachment(ZipfilePathName);
                    }
                    else
                    {
                        attachment = new Attachment(attachmentPath);
                    }

                    message.Attachments.Add(attachment);

                    try
                    {
                        // The SMTP user name is cached in static Valuestore. Settings are read
                        // only while it is empty, and the name is stored only when
                        // GetSMTPServerSettingsFromXML returns true.
                        if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            string Password = "";
                            string SMTPServerPassword = "";
                            string EmailUserName = "";

                            if (Common.GetSMTPServerSettingsFromXML("", ref SMTPServerPassword, ref Password, ref EmailUserName))
                            {
                                Valuestore.EmailUserName = EmailUserName;
                            }
                        }

                        // A new client is made for each send. Turning off default credentials
                        // means no Windows logon identity is sent when the branch below attaches
                        // nothing.
                        emailClient = new SmtpClient(SmtpServer);                        
                        emailClient.UseDefaultCredentials = false;

                        // With a stored user name, the credential comes from the profile manager,
                        // its user name and password are copied into a fresh NetworkCredential,
                        // and the port is set to 587. Without one, the client keeps its default
                        // port and has no credentials.
                        if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            System.Net.NetworkCredential network;
                            network = new SPOnlineReporter.ProfileManager().GetNetworkCredential(Valuestore.EmailUserName);
                            emailClient.Credentials = new System.Net.NetworkCredential(network.UserName, network.Password);
                            emailClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            emailClient.Port = 587;                            
                        }

                        try
                        {
                            // SSL is always tried first, and the authentication fallback keeps
                            // it enabled.
                            emailClient.EnableSsl = true;
                            emailClient.Send(message);
                        }
                        catch (AuthenticationException AuthEx)
                        {
                            // The port 25 retry runs only when no credentials were
                            // attached, which happens only when no stored user name exists. An
                            // authentication failure with credentials is rethrown and lands in the
                            // general handler below.
                            if (emailClient.Credentials != null)
                            {
                                throw;
                            }

                            // The log entry records that the port 25 fallback was taken, so
                            // a delivery on port 25 can be traced later.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", "Port 25 set for mailing");
                            emailClient.Port = 25;
                            emailClient.EnableSsl = true;
                            emailClient.Send(message);
                        }
                        
                        // Disposing the attachment releases its open file, which ExporttoLocal
                        // needs before it can delete the report and zip after a successful send.
                        mailStatus = true;
                        emailClient = null;
                        attachment.Dispose();
                        message.Attachments.Clear();
                    }
                    catch (SmtpFailedRecipientsException Smtp_OR_Ex)
                    {
                        mailStatus = false;

                        ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", Smtp_OR_Ex.Message);
                        // Each failed address is logged and appended on its own line. With two
                        // failures, the status reads "Failed to deliver message to following
                        // recipients." followed by one line per address.
                        strReportStatus = "Failed to deliver message to following recipients.";

                        for (int Count = 0; Count <= Smtp_OR_Ex.InnerExceptions.Length - 1; Count++)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - Failed to deliver message to " + Smtp_OR_Ex.InnerExceptions[Count].FailedRecipient, Smtp_OR_Ex.Message);
                            strReportStatus += Environment.NewLine + Smtp_OR_Ex.InnerExceptions[Count].FailedRecipient;
                        }

                    }
                    catch (SmtpException SMTP_Ex)
                    {
                        mailStatus = false;
                        // Appends the SMTP error text to the status, which is still empty at this
                        // point because no earlier handler ran.
                        strReportStatus += SMTP_Ex.Message;
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", SMTP_Ex.Message);

                    }
                    catch (Exception Ex)
                    {
                        mailStatus = false;
                        strReportStatus += Ex.Message;
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", Ex.Message);
                    }

                }
                else
                {
                    strReportStatus += "SMTP Server name is not set.";
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", "SMTP Server name is not set.");
                    mailStatus = false;
                }
            }

            catch (Exception Ex)
            {
                mailStatus = false;
                strReportStatus += Ex.Message;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", strReportStatus);
            }
            finally
            {
                ReportStatus = strReportStatus;
            }

            return mailStatus;
        }

        /// <summary>
        /// Zips each ';'-separated file or folder into zipFilePath. It returns false if opening,
        /// flushing or closing the package, or adding any file, throws.
        /// </summary>
        public bool ZipFilesAndFolders(string itemToZip, string zipFilePath)
        {
            // Accepts a ';'-separated list of paths. Each existing folder is added recursively,
            // each existing file is added alone, and any path that is neither is skipped without a
            // log entry.
            FileInfo ZipFileInfo;
            char ppSeparator = ';';

            Package Zipfile = null;
            bool returnValue;

            try
            {
                returnValue = false;


                // A leftover zip from an earlier run is deleted so that the package starts empty.
                // If the delete throws, it is only logged and Package.Open reopens the old file,
                // so its parts stay unless a new entry of the same name replaces them.
                if (!string.IsNullOrEmpty(zipFilePath))
                {
                    try
                    {
                        if (File.Exists(zipFilePath))
                        {
                            File.Delete(zipFilePath);
                        }
                    }
                    catch (Exception Ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "ZipFilesAndFolders", Ex.Message);
                    }

                }

                // An empty zipFilePath skips the delete and makes this call throw, which the catch
                // below turns into false.
                Zipfile = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);


                foreach (string itemZip in itemToZip.Split(ppSeparator))
                {

                    if (Directory.Exists(itemZip))
                    {
                        // For a folder, entry names are relative to the folder itself, so
                        // "C:\r\out" containing "C:\r\out\sub\a.txt" yields the entry "sub\a.txt"
                        // before AddFileToZip replaces spaces and builds the part URI.
                        rootPath = itemZip;
                        AddFilesAndFolder(itemZip, Zipfile);
                    }
                    else if (File.Exists(itemZip))
                    {
                        ZipFileInfo = new FileInfo(itemZip);

                        // For a single file, the root is its parent folder, so the entry name is
                        // just the file name.
                        rootPath = ZipFileInfo.Directory.FullName;
                        AddFilesAndFolder(itemZip, Zipfile);
                    }

                }

                // Success is recorded before Flush and Close, and the catch resets it to false if
                // either of them throws.
                returnValue = true;
                Zipfile.Flush();
                Zipfile.Close();
                Zipfile = null;
            }
            catch (Exception Ex)
            {
                returnValue = false;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ZipFilesAndFolders", Ex.Message);
                // A file that failed leaves the package open; it is closed so that its file can
                // be deleted after the unzipped report is sent.
                try { if (Zipfile != null) Zipfile.Close(); } catch { }
            }

            return returnValue;
        }

        /// <summary>
        /// Recursively adds the files of a folder, then its subfolders. An exception is logged and
        /// passed on to the caller.
        /// </summary>
        public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
        {
            string attachmentZipPath = string.Empty;

            try
            {
                if (Directory.Exists(itemToZip))
                {
                    if (Directory.GetFiles(itemToZip).Length > 0)
                    {
                        foreach (string filesAvailable in Directory.GetFiles(itemToZip))
                        {
                            // Drops the root plus one separator character. With rootPath "C:\r",
                            // the file "C:\r\x.csv" becomes "x.csv".
                            attachmentZipPath = filesAvailable.Substring(rootPath.Length + 1, filesAvailable.Length - rootPath.Length - 1);
                            AddFileToZip(attachmentZipPath, filesAvailable, zipFilePackage);
                        }
                    }

                    if (Directory.GetDirectories(itemToZip).Length > 0)
                    {
                        foreach (string foldersAvailable in Directory.GetDirectories(itemToZip))
                        {
                            // Recursion does not change rootPath, so nested files keep their
                            // folder prefix, such as "sub\deeper\b.txt".
                            AddFilesAndFolder(foldersAvailable, zipFilePackage);
                        }
                    }
                }
                else if (File.Exists(itemToZip))
                {
                    // Reached when AddFilesAndFolder is given a single file, whose parent folder
                    // the caller set as rootPath.
                    attachmentZipPath = itemToZip.Substring(rootPath.Length + 1, itemToZip.Length - rootPath.Length - 1);
                    AddFileToZip(attachmentZipPath, itemToZip, zipFilePackage);
                }
            }
            catch (Exception Ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilesAndFolder", Ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes one file into the package under the given relative name. The MIME type is chosen
        /// from the source file's extension, and errors are logged and rethrown to the caller.
        /// </summary>
        public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
        {
            string zippingFileName = string.Empty;
            string mimeType = string.Empty;

            try
            {
                // Every space in the entry name becomes an underscore, so "My Report.csv" is
                // stored as "My_Report.csv".
                if (zipPath.Contains(""))
                {
                    zippingFileName = zipPath.Replace(" ", "_");
                }
                else
                {
                    zippingFileName = zipPath;
                }
                
                byte[] content;
                // CreatePartUri turns the relative entry name into the package part URI, which is
                // also the key used by PartExists.
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(zippingFileName, UriKind.Relative));

                // An existing part with the same URI is removed first, so two files that map to
                // the same entry name leave only the one added last.
                if (zipFilePackage.PartExists(partUri))
                {
                    zipFilePackage.DeletePart(partUri);
                }

                // This value survives only for ".doc", ".docx" and ".ppt", whose cases do not
                // change mimeType.
                mimeType = System.Net.Mime.MediaTypeNames.Application.Zip;

                // The extension is lower-cased, so ".PDF" matches ".pdf". Only ".jpeg" is listed,
                // so ".jpg" falls to the default case.
                switch (Path.GetExtension(sourceFilePath).ToLower())
                {
                    case ".xml":
                        mimeType = System.Net.Mime.MediaTypeNames.Text.Xml;
                        break;

                    case ".txt":
                        mimeType = System.Net.Mime.MediaTypeNames.Text.Plain;
                        break;

                    case ".rtf":
                        mimeType = "application/rtf";
                        break;

                    case ".gif":
                        mimeType = System.Net.Mime.MediaTypeNames.Image.Gif;
                        break;

                    case ".jpeg":
                        mimeType = System.Net.Mime.MediaTypeNames.Image.Jpeg;
                        break;

                    case ".tiff":
                        mimeType = System.Net.Mime.MediaTypeNames.Image.Tiff;
                        break;

                    case ".pdf":
                        mimeType = System.Net.Mime.MediaTypeNames.Application.Pdf;
                        break;

                    case ".xls":
                        mimeType = System.Net.Mime.MediaTypeNames.Text.RichText;
                        break;

                    case ".doc":
                        break;
                    case ".docx":
                        break;
                    case ".ppt":
                        break;

                    // Any extension not listed, ".csv" included, is stored as a generic octet
                    // stream.
                    default:
                        mimeType = System.Net.Mime.MediaTypeNames.Application.Octet;
                        break;
                }

                PackagePart part = zipFilePackage.CreatePart(partUri, mimeType, CompressionOption.Normal);

                // The whole source file is read into memory at once before being written to the
                // part stream with normal compression.
                content = File.ReadAllBytes(sourceFilePath);

                part.GetStream().Write(content, 0, content.Length);
            }
            catch (InvalidOperationException InvOpEx)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFileToZip", InvOpEx.Message);
                throw;
            }
            catch (Exception Ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFileToZip", Ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns true only if SendEmail succeeds, after deleting the report and its zip. Any
        /// failure, including one while choosing or creating the folder, is logged and gives false.
        /// A failed send leaves both files on disk.
        /// </summary>
        public bool ExporttoLocal(DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName,bool EvalRestriction, Dictionary<string, string> reportHeaders, string userReport = "")
        {
            try
            {
                string ExchgappDataFolder = string.Empty;
                // The config folder under CommonApplicationData is created if missing, though only
                // settings.xml inside it is read.
                string ExchgappDataFolderPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(ExchgappDataFolderPath))
                {
                    Directory.CreateDirectory(ExchgappDataFolderPath);
                }

                string settingsXmlPath = string.Format("{0}\\settings.xml", ExchgappDataFolderPath);

                // Without settings.xml, reports go to an Export folder under CommonDocuments.
                if (!File.Exists(settingsXmlPath))
                {
                    ExchgappDataFolder = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    XDocument documentManagerXDocument = XDocument.Load(settingsXmlPath);
                    IEnumerable<XElement> appDataManager =
                        from el in documentManagerXDocument.Descendants("AppdataFolder")
                        select el;
                    // Each AppdataFolder element overwrites the folder, so the last one wins. An
                    // element without Location throws on .Value and is only logged. With no such
                    // elements the folder stays empty, CreateDirectory throws, and the method
                    // returns false.
                    foreach (XElement el in appDataManager)
                    {
                        try
                        {
                            ExchgappDataFolder = string.Format("{0}\\{1}", el.Element("Location").Value, "Export");
                        }
                        catch (Exception Ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", Ex.Message);
                        }
                    }
                }

                if (!Directory.Exists(ExchgappDataFolder))
                {
                    Directory.CreateDirectory(ExchgappDataFolder);
                }
                
                string filePath = string.Empty;
            
                // The extension is compared case-insensitively. Anything other than ".csv" or
                // ".xlsx", including an empty value, produces an HTML report.
                if (extension.ToLower() == ".csv")
                {
                    // The time stamp uses "hh", a 12-hour clock, so a report made at 15:05:09 ends
                    // in "-03-05-09". Two runs twelve hours apart on the same day therefore get
                    // the same name.
                    filePath = string.Format("{0}\\{1}_{2}.csv", ExchgappDataFolder, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToCsvFile(recordsTable, filePath, reportName, EvalRestriction, reportHeaders, userReport);
                }
                else if (extension.ToLower() == ".xlsx")
                {
                    filePath = string.Format("{0}\\{1}_{2}.xlsx", ExchgappDataFolder, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToXlsxFile(recordsTable, filePath, reportName, EvalRestriction, reportHeaders, userReport);
                }
                else
                {
                    filePath = string.Format("{0}\\{1}_{2}.html", ExchgappDataFolder, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHtmlFile(recordsTable, filePath, reportName, EvalRestriction, reportHeaders, userReport);
                }

                // The zip sits beside the report with the same base name, for example
                // "Report_….csv" and "Report_….zip".
                string zippedFile = string.Format("{0}\\{1}.zip", Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));

                string ReportStatus = string.Empty;

                // senderName is passed both as the address and as the display name. The writers
                // swallow their own errors, so a missing report file only shows up here, when the
                // Attachment constructor throws and SendEmail returns false.
                if (SendEmail(senderName, recipient, subject, body, extension, smtpServername, filePath, isZip, zippedFile, ref ReportStatus,senderName))
                {
                    // The zip may not exist when zipping was off or failed, hence the separate
                    // existence checks.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                    if (File.Exists(zippedFile))
                    {
                        File.Delete(zippedFile);
                    }

                    return true;
                }

                return false;
            }
            catch (Exception Ex)
            {
                ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", Ex.Message);

                return false;
            }
        }
        /// <summary>
        /// Writes an HTML report through CustomHTMLExport. Any exception is logged and not
        /// rethrown, so the caller cannot tell that the file was not made.
        /// </summary>
        private void WriteToHtmlFile(DataTable recordsTable, string exportFilePath, string reportName,bool EvalRestriction, Dictionary<string,string> reportHeaders, string UserReport = "")
        {
            try
            {
                // These static settings are shared with the export library and are set before
                // StartReportProcessing. EvalCounter is reset to 0 for each new report.
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomHTMLExport objHTMLExport = new Pelvera.ReportServices.CustomHTMLExport();

                objHTMLExport.Productname = "Pelvera Office 365 Management Suite";
                objHTMLExport.ProductVersion = "6.3";

                objHTMLExport.InputFileName = exportFilePath;
                objHTMLExport.ReportName = reportName;
                // "Report Name" is always the first header, followed by the caller's headers in
                // dictionary order. A failure while adding them is logged and the report is still
                // produced.
                objHTMLExport.AddReportHeader("Report Name", reportName);

                try
                {
                    if (reportHeaders != null && reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> pair in reportHeaders)
                        {
                            objHTMLExport.AddReportHeader(pair.Key, pair.Value);
                        }
                    }
                }

                catch (Exception Ex)
                {
                    ActiveErrorLogWriter.WriteToLog("exchgemailfile", "WriteToHtmlFile", Ex.Message);
                }

                // IsEval starts from the caller's flag, and the module's limit may then override
                // it. With a limit of 0, IsEval becomes false and the count becomes -1, or 0 if
                // EvalRestriction is true. With a limit of 50, the count becomes 50 whatever the
                // flag.
                objHTMLExport.IsEval = EvalRestriction;
                Pelvera.ReportServices.mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                    // The module is matched by exact name. Every module other than the two listed
                    // uses MgrRecordsLimit, and every path assigns EVAL_RECORD_COUNT.
                    if (MailSuite.Support.Valuestore.CurrentModuleName == "Exchange Reports")
                    {
                        if (MailSuite.Support.Valuestore.ExchgEvalLimit == 0)
                        {
                            objHTMLExport.IsEval = false;
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                        }
                        if (EvalRestriction || MailSuite.Support.Valuestore.ExchgEvalLimit != 0)
                        {
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.ExchgEvalLimit;
                        }
                    }
                    else if (MailSuite.Support.Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                    {
                        if (MailSuite.Support.Valuestore.TeamsRecordsLimit == 0)
                        {
                            objHTMLExport.IsEval = false;
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                        }
                        if (EvalRestriction || MailSuite.Support.Valuestore.TeamsRecordsLimit!= 0)
                        {
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.TeamsRecordsLimit;
                        }
                    }
                    else
                    {
                        if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                        {
                            objHTMLExport.IsEval = false;
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                        }
                        if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit != 0)
                        {
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                        }
                    }


                objHTMLExport.StartReportProcessing();
                // A non-empty UserReport only switches to the grouped layout. Its content is
                // replaced by GetReportExpanderandChildNamesReport before use.
                if (string.IsNullOrEmpty(UserReport))
                {
                    objHTMLExport.AppendDataFromDataTable(ref recordsTable);
                }
                else
                {
                    string Parentexpander = string.Empty, Childexpander = string.Empty, pColumn = string.Empty, cColumn = string.Empty;
                    GetReportExpanderandChildNamesReport(reportName, ref UserReport, ref Parentexpander, ref Childexpander, ref pColumn, ref cColumn);
                    objHTMLExport.AppendUserReportDataFromDataTable(ref recordsTable, ref UserReport, Parentexpander, Childexpander, pColumn, cColumn);
                }
                objHTMLExport.EndReportProcessing("");

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("Emailfile", "writetohtmlfile", ex.Message);

            }
        }

        /// <summary>
        /// Same flow as WriteToHtmlFile but for XLSX. Errors are likewise logged and not rethrown.
        /// </summary>
        private void WriteToXlsxFile(DataTable recordsTable, string exportFilePath, string reportName, bool EvalRestriction, Dictionary<string, string> reportHeaders, string UserReport = "")
        {
            try
            {
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomExcelExport objXlsxExport = new Pelvera.ReportServices.CustomExcelExport();

                objXlsxExport.Productname = "Pelvera Office 365 Management Suite";
                objXlsxExport.productVersion = "6.3";

                objXlsxExport.InputFileName = exportFilePath;
                objXlsxExport.Reportname = reportName;
                // The export library receives the table's column count through static state before
                // any headers or data are added.
                Pelvera.ReportServices.mGlob.ExcelColumnCount = recordsTable.Columns.Count;
                objXlsxExport.AddReportHeader("Report Name", reportName);
                
                try
                {
                    if (reportHeaders != null && reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> pair in reportHeaders)
                        {
                            objXlsxExport.AddReportHeader(pair.Key, pair.Value);
                        }
                    }
                }

                catch (Exception Ex)
                {
                    ActiveErrorLogWriter.WriteToLog("exchgemailfile", "WriteToXlsxFile", Ex.Message);
                }

                // The record-limit rules per module are the same as in WriteToHtmlFile.
                objXlsxExport.IsEval = EvalRestriction;

                Pelvera.ReportServices.mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                    if (MailSuite.Support.Valuestore.CurrentModuleName == "Exchange Reports")
                    {
                        if (MailSuite.Support.Valuestore.ExchgEvalLimit == 0)
                        {
                            objXlsxExport.IsEval = false;
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                        }
                        if (EvalRestriction || MailSuite.Support.Valuestore.ExchgEvalLimit != 0)
                        {
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.ExchgEvalLimit;
                        }
                    }
                    else if (MailSuite.Support.Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                    {
                        if (MailSuite.Support.Valuestore.TeamsRecordsLimit == 0)
                        {
                            objXlsxExport.IsEval = false;
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                        }
                        if (EvalRestriction || MailSuite.Support.Valuestore.TeamsRecordsLimit != 0)
                        {
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.TeamsRecordsLimit;
                        }
                    }
                    else
                    {
                        if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                        {
                            objXlsxExport.IsEval = false;
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                        }
                        if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit != 0)
                        {
                            Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                        }
                    }


                objXlsxExport.StartReportProcessing();
                if (string.IsNullOrEmpty(UserReport))
                {
                    objXlsxExport.AppendDataFromDataTable(recordsTable);
                }
                else
                {
                    string Parentexpander = string.Empty, Childexpander = string.Empty, pColumn = string.Empty, cColumn = string.Empty;
                    GetReportExpanderandChildNamesReport(reportName, ref UserReport, ref Parentexpander, ref Childexpander, ref pColumn, ref cColumn);
                    // Unlike the HTML and CSV writers, the table and UserReport are passed by
                    // value here.
                    objXlsxExport.AppendUserReportDataFromDataTable(recordsTable, UserReport, Parentexpander, Childexpander, pColumn, cColumn);
                }
                objXlsxExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToXlsxFile", ex.Message);
            }
        }

        /// <summary>
        /// Same flow as WriteToHtmlFile but for CSV output. Errors are logged and not rethrown.
        /// </summary>
        private void WriteToCsvFile(DataTable exportTable, string exportFilePath, string reportName, bool EvalRestriction, Dictionary<string, string> reportHeaders, string UserReport = "")
        {
            try
            {
                Pelvera.ReportServices.mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomCSVExport objCSVExport = new Pelvera.ReportServices.CustomCSVExport();

                objCSVExport.Productname = "Pelvera Office 365 Management Suite";
                objCSVExport.ProductVersion = "6.3";

                objCSVExport.InputFileName = exportFilePath;
                objCSVExport.ReportName = reportName;
                objCSVExport.AddReportHeader("Report Name", reportName);

                try
                {
                    if (reportHeaders != null && reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> pair in reportHeaders)
                        {
                            objCSVExport.AddReportHeader(pair.Key, pair.Value);
                        }
                    }
                }

                catch (Exception Ex)
                {
                    ActiveErrorLogWriter.WriteToLog("exchgemailfile", "WriteToCsvFile", Ex.Message);
                }

                // The record-limit rules per module are the same as in WriteToHtmlFile.
                objCSVExport.IsEval = EvalRestriction;

                Pelvera.ReportServices.mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                if (MailSuite.Support.Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (MailSuite.Support.Valuestore.ExchgEvalLimit == 0)
                    {
                        objCSVExport.IsEval = false;
                        Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.ExchgEvalLimit != 0)
                    {
                        Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.ExchgEvalLimit;
                    }
                }
                else if (MailSuite.Support.Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (MailSuite.Support.Valuestore.TeamsRecordsLimit == 0)
                    {
                        objCSVExport.IsEval = false;
                        Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.TeamsRecordsLimit != 0)
                    {
                        Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.TeamsRecordsLimit;
                    }
                }
                else
                {
                    if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                    {
                        objCSVExport.IsEval = false;
                        Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit != 0)
                    {
                        Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                    }
                }


                objCSVExport.StartReportProcessing();
                if (string.IsNullOrEmpty(UserReport))
                {
                    objCSVExport.AppendDataFromDatatable(ref exportTable);
                }
                else
                {
                    string Parentexpander = string.Empty, Childexpander = string.Empty, pColumn = string.Empty, cColumn = string.Empty;
                    GetReportExpanderandChildNamesReport(reportName, ref UserReport, ref Parentexpander, ref Childexpander, ref pColumn, ref cColumn);
                    objCSVExport.AppendUserReportDataFromDatatable(ref exportTable, ref UserReport, Parentexpander, Childexpander, pColumn, cColumn);
                }
                objCSVExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToCsvFile", ex.Message);
            }
        }

        /// <summary>
        /// Sets the group layout for a known report name. The expander names are always "Header1"
        /// and "Header2". For an unlisted report name, ParentColumn and ChildColumn keep whatever
        /// the caller passed, which the writers initialise to empty strings.
        /// </summary>
        private void GetReportExpanderandChildNamesReport(string ReportName, ref string Userreport, ref string ParentExpander, ref string ChildExpander, ref string ParentColumn, ref string ChildColumn)
        {
            try
            {
                ParentExpander = "Header1";
                ChildExpander = "Header2";
                // The caller's UserReport text is always overwritten. The two OneDrive reports
                // change it again to "True".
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
                    // For example, "OneDrive User Permissions" groups by "Account Name" with
                    // "OneDrive Access" as child rows and sets UserReport to "True".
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
                    // The response time reports group by sender with no child column.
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
                ActiveErrorLogWriter.WriteToLog("ExportExchg", "GetReportExpanderandChildNamesReport", ex.Message);
            }
        }
        /// <summary>
        /// Sums the double "Size" column over all rows and rounds the result to four decimals. Rows
        /// are grouped by their own Size value and the group sums are added, so sizes 1.5, 1.5 and
        /// 2 give groups 3 and 2 and a total of 5.
        /// </summary>
        private double LoadTotalSize(string treeitemText, DataTable recordsTable)
        {
            double TotalSize = 0;
            try
            {
                // The query is lazy, so a DBNull or non-double Size, or a missing column, throws
                // on the first foreach step before anything is added, and the method returns 0.
                var sizeSum = from row in recordsTable.AsEnumerable()
                              group row by row.Field<double>("Size") into grp
                              select new
                              {
                                  ParentValue = grp.Key
                                 ,
                                  Size = grp.Sum(row => row.Field<double>("Size"))
                              };

                foreach (var item in sizeSum)
                {
                    TotalSize += Double.Parse(item.Size.ToString());

                }

                // Rounds to four decimals, so a total of 5.123456 is returned as 5.1235.
                TotalSize = Math.Round(TotalSize, 4);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", ex.Message);
            }
            return TotalSize;
        }
    }
}
