/*
 * Exports a DataTable report to a CSV, XLSX or HTML file in an export folder, e-mails it over SMTP
 * (optionally zipped), and deletes the files once the send succeeds. ExporttoLocal picks the
 * folder from settings.xml and hands the table to one of three writer methods that drive the
 * report export classes. It then calls SendEmail with the file path and a zip path beside it.
 * SendEmail builds a plain-text and HTML message, calls ZipFilesAndFolders when zipping is asked
 * for, and attaches the raw file if no zip was built. ZipFilesAndFolders, AddFilesAndFolder and
 * AddFileToZip share the _PackagePath field, which is set before each top-level item is walked so
 * that entry names come out relative to it; failures are logged, and SendEmail returns its error
 * text through ReportStatus for ExporttoLocal to show.
 */
using ProfileManager = LicenseManager.ProfileManager;
#region NameSpace

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Security.Authentication;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Data;
using System.IO.Packaging;
using SPOnlineReporter;
using Pelvera.ReportServices;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;

#endregion NameSpace

namespace ReportExport
{
    /// <summary>
    /// Keeps no state between calls except _PackagePath, which the zip methods overwrite for every
    /// top-level item they walk.
    /// </summary>
    class ReportEmailer
    {
        #region Variables

        /// <summary>
        /// Base folder whose length, plus one separator, is cut from each full file path to form
        /// its entry name inside the zip; ZipFilesAndFolders sets it and AddFilesAndFolder reads
        /// it.
        /// </summary>
        String _PackagePath = String.Empty;
        /// <summary>
        /// Log file key passed to ActiveErrorLogWriter by the send and zip methods; the export and
        /// writer methods pass their own literal keys instead.
        /// </summary>
        String _ActiveErrorLogFileName = "EmailFile";

        #endregion Variables

        #region Methods

        /// <summary>
        /// Send an email using the settings that specified can attach a file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="recipients"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="attachmentFormat"></param>
        /// <param name="smtpServerName"></param>
        /// <param name="attachmentPath"></param>
        /// <param name="IsZipNeeded"></param>
        /// <param name="ZipfilePathName"></param>
        /// <param name="ReportStatus"></param>
        /// <returns></returns>
        public bool SendEmail(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
        {
            string host = string.Empty;
            MailMessage msg;
            Attachment data;
            SmtpClient smtpclient;
            bool isSent = false;
            string userName = string.Empty;
            bool ZipCreated;
            // Recipients arrive as one string with addresses separated by semicolons.
            char recpSeperator = ';';
            string exception = string.Empty;
            // HTML footer appended after the body in the text/html view, set off by three line
            // breaks and a horizontal rule.
            string appendText = "<br />" + "<br />" + "<br />" + "<hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" />" + "<span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span>" + "<a href=\"http://www.pelvera.example/\">" + "<span style=\"font-size: 10pt; font-family: Tahoma\">www.pelvera.example</span>" + "</a>" + "<span style=\"font-size: 10pt; font-family: Tahoma\">" + " for updates and more products.</span>";
            // Plain-text form of the same footer, appended after the body in the text/plain view.
            string mailBodyText = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.pelvera.example for updates and more products.";
            try
            {
                ZipCreated = false;

                // A null or empty server name is replaced by the literal "Default", which is then
                // used as the SMTP host name.
                if (string.IsNullOrEmpty(smtpServerName))
                    smtpServerName = "Default";

                host = smtpServerName;
                if (!string.IsNullOrEmpty(host))
                {
                    msg = new MailMessage();

                    // The display name falls back to the sender address itself when none is given;
                    // a malformed sender makes MailAddress throw, and the outer catch records that
                    // message in ReportStatus.
                    if (!string.IsNullOrEmpty(SenderDisplayName))
                        msg.From = new MailAddress(sender, SenderDisplayName);
                    else
                        msg.From = new MailAddress(sender, sender);

                    foreach (string recipient in recipients.Split(recpSeperator))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                            msg.To.Add(recipient);
                    }

                    msg.Subject = subject;

                    // Two alternate views carry the body: the plain one keeps line breaks as they
                    // are, while the HTML one turns each Environment.NewLine into a br tag so the
                    // line layout survives HTML rendering.
                    AlternateView plainTextView = AlternateView.CreateAlternateViewFromString(body + mailBodyText, null, "text/plain");

                    AlternateView HTMLView = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + appendText, null, "text/html");
                    msg.AlternateViews.Add(plainTextView);
                    msg.AlternateViews.Add(HTMLView);
                    // Body is also set to the bare text, without either footer.
                    msg.Body = body;
                    // When zipping is asked for but ZipFilesAndFolders returns false, ZipCreated
                    // stays false and the unzipped file at attachmentPath is attached instead, so
                    // a failed zip does not stop the send.
                    if (IsZipNeeded)
                        ZipCreated = ZipFilesAndFolders(attachmentPath, ZipfilePathName);

                    if (ZipCreated)
                        data = new Attachment(ZipfilePathName);

                    else
                        data = new Attachment(attachmentPath);

                    // Exactly one attachment is added to each message, either the zip or the
                    // original file.
                    msg.Attachments.Add(data);

                    try
                    {
                        // The SMTP user name is cached in Valuestore and is read from the XML
                        // settings only while that cache is empty. Only the user name is kept from
                        // that call; the port and server it returns are dropped, and the host
                        // still comes from smtpServerName.
                        if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            string SMTPServerName = "", SMTPPort = "";
                            userName = "";
                            if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref SMTPPort, ref SMTPServerName, ref userName))
                            {
                                Valuestore.EmailUserName = userName;
                            }
                        }

                        // UseDefaultCredentials is turned off so that only the explicit
                        // credentials set below, if any, go to the server.
                        smtpclient = new SmtpClient(host);
                        smtpclient.UseDefaultCredentials = false;

                        // With a known user name, the password comes from ProfileManager for that
                        // name and the client sends on port 587; without one, no credentials are
                        // set and the port is left at SmtpClient's default.
                        if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            ProfileManager profileManager = new ProfileManager();

                            NetworkCredential networkCredential = (NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);

                            // The returned credential is copied field by field into a new
                            // NetworkCredential; a null return throws here and ends up in the
                            // general catch below.
                            smtpclient.Credentials = new NetworkCredential(networkCredential.UserName, networkCredential.Password);

                            smtpclient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            smtpclient.Port = 587;
                        }

                        try
                        {
                            // SSL is always enabled. If the first send fails with
                            // AuthenticationException, the same message is retried once on port
                            // 25, still with SSL; a failure on that retry is not retried again and
                            // falls into the catches below.
                            smtpclient.EnableSsl = true;
                            smtpclient.Send(msg);
                        }
                        catch (AuthenticationException)
                        {
                            ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "SendEmail", "Port 25 set for mailing");
                            smtpclient.Port = 25;
                            smtpclient.EnableSsl = true;
                            smtpclient.Send(msg);
                        }
                        isSent = true;
                        smtpclient = null;
                        // Disposing the attachment releases its open handle on the attachment
                        // file, which ExporttoLocal deletes right after a successful send.
                        data.Dispose();
                        msg.Attachments.Clear();
                    }
                    catch (SmtpFailedRecipientsException smtpEx)
                    {
                        // This catch must stay above the SmtpException catch, because
                        // SmtpFailedRecipientsException derives from SmtpException and C# rejects
                        // a catch clause placed after one for its base type.
                        isSent = false;
                        ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "SendEmail - SMTPException", smtpEx.Message);
                        // ReportStatus gets a header line followed by one line per failed address;
                        // two rejected recipients give the header and then each address on its own
                        // line.
                        exception = "Failed to deliver message to following recipients.";
                        for (int i = 0; i <= smtpEx.InnerExceptions.Length - 1; i++)
                        {
                            ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "SendEmail - Failed to deliver message to " + smtpEx.InnerExceptions[i].FailedRecipient, smtpEx.Message);
                            exception = exception + Environment.NewLine + smtpEx.InnerExceptions[i].FailedRecipient;
                        }
                    }
                    catch (SmtpException smtpEx)
                    {
                        isSent = false;
                        // Messages are appended rather than assigned, so the text may also carry
                        // anything collected earlier in the call.
                        exception += smtpEx.Message;
                        ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "SendEmail - SMTPException", smtpEx.Message);
                    }
                    catch (Exception ex)
                    {
                        isSent = false;
                        exception += ex.Message;
                        ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "SendEmail", ex.Message);
                    }
                }
                else
                {
                    exception += "SMTP Server name is not set.";
                    ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "SendEmail", "SMTP Server name is not set.");
                    isSent = false;
                }
            }
            catch (Exception ex)
            {
                // Errors raised before the inner try end here, such as a malformed sender, a
                // recipient address the To collection rejects, or an attachment file that does not
                // exist.
                isSent = false;
                exception += ex.Message;
                ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "SendEmail", exception);
            }
            finally
            {
                // Assigned in finally so the caller always receives the collected error text,
                // which is empty after a successful send.
                ReportStatus = exception;
            }
            return isSent;
        }

        /// <summary>
        /// Compress files and folders into Zip file format
        /// </summary>
        /// <param name="itemToZip">Files or Folder which want to zip</param>
        /// <param name="zipFilePath">Path of output file</param>
        /// <returns>True if successfully zipped</returns>
        public bool ZipFilesAndFolders(string itemToZip, string zipFilePath)
        {
            bool ZipCreated;
            // Several paths can be zipped together, separated by semicolons in the same way as the
            // recipient list.
            char _Recipientseprator = ';';
            Package Zippackage = null;
            try
            {
                ZipCreated = false;
                // An existing zip is deleted first so that OpenOrCreate starts a fresh package; if
                // the delete fails, the error is logged and the existing file is opened as it is.
                if (!string.IsNullOrEmpty(zipFilePath))
                {
                    try
                    {
                        if (File.Exists(zipFilePath))
                        {
                            File.Delete(zipFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "ZipFilesAndFolders", ex.Message);
                    }
                }

                // A null or empty zipFilePath makes Package.Open throw, and the outer catch turns
                // that into a false return.
                Zippackage = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                foreach (string recipient in itemToZip.Split(_Recipientseprator))
                {
                    // For a folder, the folder itself becomes the base, so its own name is not
                    // part of the entries: zipping C:\Out\Run that holds a.csv gives the entry
                    // a.csv. For a file, its parent folder is the base, so C:\Out\r.csv becomes
                    // r.csv. Paths that are neither are skipped without a log entry.
                    if (Directory.Exists(recipient))
                    {
                        _PackagePath = recipient;
                        AddFilesAndFolder(recipient, Zippackage);
                    }
                    else if (File.Exists(recipient))
                    {
                        FileInfo fileInfo = new FileInfo(recipient);
                        _PackagePath = fileInfo.Directory.FullName;
                        AddFilesAndFolder(recipient, Zippackage);
                    }
                }
                // ZipCreated is set before Flush and Close; if either of them throws, the catch
                // resets it to false.
                ZipCreated = true;
                // Flush writes the parts and their recorded content types to disk, and Close
                // releases the file so it can be attached and later deleted.
                Zippackage.Flush();
                Zippackage.Close();
                Zippackage = null;
            }
            catch (Exception ex)
            {
                ZipCreated = false;
                ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "ZipFilesAndFolders", ex.Message);
                // A file that failed leaves the package open; it is closed so that its file can
                // be deleted after the unzipped export is sent.
                try { if (Zippackage != null) Zippackage.Close(); } catch { }
            }
            return ZipCreated;
        }

        /// <summary>
        /// Method iterating through the files and folder
        /// </summary>
        /// <param name="itemToZip">Path of folder or file</param>
        /// <param name="zipFilePackage">Package instance of output file</param>
        public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
        {
            string destinationZipPath = string.Empty;
            try
            {
                // Walks a folder depth first, handling its own files and then each subfolder
                // through a recursive call that keeps the same _PackagePath. Nested files
                // therefore keep their subfolder prefix: C:\Out\Run\Sub\b.csv under the base
                // C:\Out\Run becomes Sub\b.csv.
                if (Directory.Exists(itemToZip))
                {
                    if (Directory.GetFiles(itemToZip).Length != 0)
                    {
                        string[] fileArr = Directory.GetFiles(itemToZip);
                        foreach (string file in fileArr)
                        {
                            // Cuts off the base path plus one character for the separator, which
                            // needs every path to start with _PackagePath; this holds because the
                            // paths come from walking below that base.
                            destinationZipPath = file.Substring(_PackagePath.Length + 1, file.Length - _PackagePath.Length - 1);
                            AddFileToZip(destinationZipPath, file, zipFilePackage);
                        }

                    }

                    if (Directory.GetDirectories(itemToZip).Length != 0)
                    {
                        string[] directoryArr = Directory.GetDirectories(itemToZip);
                        foreach (string directory in directoryArr)
                        {
                            AddFilesAndFolder(directory, zipFilePackage);
                        }
                    }
                }
                else if (File.Exists(itemToZip))
                {
                    // Single-file case, where the base is the file's parent folder, so only the
                    // file name remains as the entry name.
                    destinationZipPath = itemToZip.Substring(_PackagePath.Length + 1, itemToZip.Length - _PackagePath.Length - 1);
                    AddFileToZip(destinationZipPath, itemToZip, zipFilePackage);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "AddFilesAndFolder", ex.Message);
                // Rethrown so that one failing file aborts the whole zip and ZipFilesAndFolders
                // reports false.
                throw;
            }
        }

        /// <summary>
        /// Method to compress the file and add it to the Package
        /// </summary>
        /// <param name="zipPath">Destination path of the current file</param>
        /// <param name="sourceFilePath">Input file path</param>
        /// <param name="zipFilePackage">Package instance of output file</param>
        public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
        {
            string destinationZipPath = string.Empty;
            string contentType = string.Empty;
            try
            {
                // Spaces become underscores in the entry name, so "Mail Report.csv" becomes
                // "Mail_Report.csv"; the source file is still read from its real path.
                if (zipPath.Contains(" "))
                {
                    destinationZipPath = zipPath.Replace(" ", "_");
                }
                else
                {
                    destinationZipPath = zipPath;
                }

                // CreatePartUri turns the relative name into an absolute part URI with a leading
                // slash and throws for names that are not valid part names; the rethrow below then
                // fails the whole zip.
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(destinationZipPath, UriKind.Relative));

                // An existing part with the same URI is removed first, so when two items map to
                // the same name the later one replaces the earlier one instead of making
                // CreatePart throw.
                if (zipFilePackage.PartExists(partUri))
                    zipFilePackage.DeletePart(partUri);

                // The type starts as application/zip, and the file extension, compared in lower
                // case, picks another type. .doc, .docx and .ppt keep that starting value, while
                // any unlisted extension, such as .csv, .html or .jpg, gets
                // application/octet-stream.
                contentType = "application/zip";
                switch (Path.GetExtension(sourceFilePath).ToLower())
                {
                    case ".xml":
                        contentType = "text/xml";
                        break;

                    case ".txt":
                        contentType = "text/plain";
                        break;

                    case ".rtf":
                        contentType = "application/rtf";
                        break;

                    case ".gif":
                        contentType = "image/gif";
                        break;

                    case ".jpeg":
                        contentType = "image/jpeg";
                        break;

                    case ".tiff":
                        contentType = "image/tiff";
                        break;

                    case ".pdf":
                        contentType = "application/pdf";
                        break;

                    case ".xls":
                        contentType = "text/richtext";
                        break;

                    case ".doc":
                    case ".docx":
                    case ".ppt":
                        break;

                    default:
                        contentType = "application/octet-stream";
                        break;
                }

                // The whole file is read into memory and written in one call to the part stream,
                // which the package compresses with the Normal option.
                PackagePart packagePart = zipFilePackage.CreatePart(partUri, contentType, CompressionOption.Normal);
                byte[] FileByte = System.IO.File.ReadAllBytes(sourceFilePath);
                packagePart.GetStream().Write(FileByte, 0, FileByte.Length);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(_ActiveErrorLogFileName, "AddFileToZip", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Export the dataTable into csv,xlxs or html based on attachment format and temporarily saves it in AppDataFolder to send email to the recipient and deletes after the mail is sent.
        /// </summary>
        /// <param name="recordsTable">Datatable contains the report data</param>
        /// <param name="extension">attachment format</param>
        /// <param name="senderName">Who sends the mail</param>
        /// <param name="recipient">The receiever to whom the mail should be delivered</param>
        /// <param name="subject">subject of the mail to be</param>
        /// <param name="body">Content of the mail</param>
        /// <param name="attachmentFormat">Format of the attachment</param>
        /// <param name="smtpServername">Mail server name</param>
        /// <param name="isZip">whether to be zip the folder or not</param>
        /// <param name="reportName">Name of the report</param>
        /// <param name="EvalRestriction">Flag to check whether eval or not</param>
        /// <param name="reportHeaders">Headers to be added to the report</param>
        /// <returns>True if mail sent successfully</returns>
        public bool ExporttoLocal(DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName, bool EvalRestriction, Dictionary<string, string> reportHeaders, string userReport = "")
        {
            try
            {
                string filename = string.Empty;
                string exportfilename = string.Empty;
                string statusMsg = string.Empty;
                // The config folder under CommonApplicationData is created if it is missing, so
                // that settings.xml can be looked up there.
                string settingsFolderDir = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(settingsFolderDir))
                {
                    Directory.CreateDirectory(settingsFolderDir);
                }

                string settingsFile = string.Format(@"{0}\settings.xml", settingsFolderDir);

                // Without settings.xml, exports go to an Export folder under CommonDocuments. With
                // it, each AppdataFolder element's Location plus \Export is taken in turn, so the
                // last element read wins.
                if (!File.Exists(settingsFile))
                {
                    filename = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    XDocument xelm = XDocument.Load(settingsFile);
                    foreach (XElement xnode in xelm.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An AppdataFolder element without a Location child throws
                            // NullReferenceException here; it is logged and the loop moves on,
                            // keeping the previous value.
                            filename = string.Format(@"{0}\{1}", xnode.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // If settings.xml yields no AppdataFolder location, filename is still empty and
                // CreateDirectory throws ArgumentException, which the outer catch turns into a
                // false return without any message box.
                if (!Directory.Exists(filename))
                {
                    Directory.CreateDirectory(filename);
                }

                exportfilename = string.Empty;
                // The writer is chosen case-insensitively: .csv and .xlsx get their own writers,
                // and any other extension, including an empty one, is written as HTML. The file
                // name adds a timestamp with the hour on the 12-hour clock, so report Licenses
                // becomes Licenses_ followed by year, month, day, hour, minute and second joined
                // by hyphens.
                if (extension.ToLower() == ".csv")
                {
                    exportfilename = string.Format(@"{0}\{1}_{2}.csv", filename, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    // reportName is passed twice: once as the report name, which the writer splits
                    // at @, and once as filename, which CheckReportContainsExpander matches
                    // unsplit.
                    WriteToCsvFile(recordsTable, exportfilename, reportName, reportName, EvalRestriction, reportHeaders,userReport);
                }
                else if (extension.ToLower() == ".xlsx")
                {
                    exportfilename = string.Format(@"{0}\{1}_{2}.xlsx", filename, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToXlsxFile(recordsTable, exportfilename, reportName, reportName, EvalRestriction, reportHeaders,userReport);
                }
                else
                {
                    exportfilename = string.Format(@"{0}\{1}_{2}.html", filename, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHTML(recordsTable, exportfilename, reportName, reportName, EvalRestriction, reportHeaders,userReport);
                }
                // The zip path sits beside the export with the same base name, so
                // Export\Licenses_stamp.html gives Export\Licenses_stamp.zip; SendEmail only
                // builds that zip when isZip is true.
                string zipfilepath = string.Format(@"{0}\{1}.zip", System.IO.Path.GetDirectoryName(exportfilename), System.IO.Path.GetFileNameWithoutExtension(exportfilename));
                string ReportStatus = string.Empty;
                // senderName serves as both the From address and its display name.
                if (SendEmail(senderName, recipient, subject, body, extension, smtpServername, exportfilename, isZip, zipfilepath, ref ReportStatus, senderName))
                {
                    // Both files are removed only after a successful send. A failed send leaves
                    // them in the export folder and shows the collected SMTP error text to the
                    // user.
                    if (System.IO.File.Exists(exportfilename))
                        File.Delete(exportfilename);
                    if (System.IO.File.Exists(zipfilepath))
                        File.Delete(zipfilepath);

                    return true;
                }
                else
                {
                    MessageBox.Show(ReportStatus, "Send E-mail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Errors from reading settings, creating folders or running the writers end here;
                // they are logged and no message box is shown.
                ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Wrtite the data into HTML file
        /// </summary>
        /// <param name="dataTable">Datatable containing the report data</param>
        /// <param name="filePath">path of the html file to be saved</param>
        /// <param name="reportName">name of the report</param>
        /// <param name="filename">file name of the exported report</param>
        /// <param name="EvalRestriction">flag for the eval</param>
        /// <param name="reportHeaders">Headers to be added to the report</param>
        /// <param name="userReportHeader">userReportHeader</param>
        private void WriteToHTML(DataTable dataTable, string filePath, string reportName, string filename, bool EvalRestriction, Dictionary<string, string> reportHeaders, string userReportHeader = "")
        {
            string strFromDate = string.Empty;

            try
            {
                // A report name of the form name@N carries a look-back period, so "Mailbox
                // Usage@30" becomes the report name "Mailbox Usage" with the header value "30
                // Days". With several @ signs, only the first and last pieces are kept.
                if (reportName.Contains('@'))
                {
                    strFromDate = reportName.Split('@').Last();
                    strFromDate += " Days";
                    reportName = reportName.Split('@').First();
                }

                CustomHTMLExport objHtmlExport = new CustomHTMLExport();
                // Values in mGlob are set before the exporter starts: the error log path, and the
                // counter, which is reset to 0 for this run.
                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                objHtmlExport.Productname = "Pelvera Office 365 Management Suite";
                objHtmlExport.ProductVersion = "6.3";

                objHtmlExport.InputFileName = filePath;
                objHtmlExport.ReportName = reportName;
                // The report-name and look-back headers are added first, followed by the caller's
                // headers in dictionary order.
                if (reportName != "")
                {
                    objHtmlExport.AddReportHeader("Report Name", reportName);

                    if (!string.IsNullOrEmpty(strFromDate))
                    {
                        objHtmlExport.AddReportHeader("Showing Records for the Past", strFromDate);
                    }
                }
                try
                {
                    // A null reportHeaders throws here; the inner catch logs it and the export
                    // carries on without the extra headers.
                    if (reportHeaders.Count > 0)
                    {
                        foreach (var reportHeader in reportHeaders)
                        {
                            objHtmlExport.AddReportHeader(reportHeader.Key, reportHeader.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog("exortexchg", "writetohtml", ex.Message);
                }

                objHtmlExport.IsEval = EvalRestriction;

                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // With MigrationPlanningRecordsLimit at 0, IsEval is forced off and
                // EVAL_RECORD_COUNT becomes -1, but if EvalRestriction is true the next check sets
                // the count back to 0. With a limit of 500, the count becomes 500 and IsEval keeps
                // the caller's flag.
                if (Valuestore.MigrationPlanningRecordsLimit == 0)
                {
                    objHtmlExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                if (EvalRestriction || Valuestore.MigrationPlanningRecordsLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.MigrationPlanningRecordsLimit;
                }
                objHtmlExport.StartReportProcessing();
                // Without a user report header the table is appended as it is; with one, the
                // expander column names found by CheckReportContainsExpander for filename are
                // passed along with the header.
                if (string.IsNullOrEmpty(userReportHeader))
                {
                    objHtmlExport.AppendDataFromDataTable(ref dataTable);
                }
                else
                {
                    string ParentColumnName = string.Empty;
                    string ChildColumnName = string.Empty;
                    string ParentExpanderName = string.Empty;
                    string ChildExpanderName = string.Empty;
                    CheckReportContainsExpander(filename, ref ParentColumnName, ref ChildColumnName, ref ParentExpanderName, ref ChildExpanderName);

                    objHtmlExport.AppendUserReportDataFromDataTable(ref dataTable, ref userReportHeader, ParentColumnName, ChildColumnName, ParentExpanderName, ChildExpanderName);
                }
                objHtmlExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("publishfile", "writetohtml", ex.Message);
                // Rethrown so that ExporttoLocal stops before trying to send a missing or partial
                // file.
                throw;
            }
        }

        /// <summary>
        /// Wrtite the data into Excel file
        /// </summary>
        /// <param name="dataTable">Datatable containing the report data</param>
        /// <param name="filePath">path of the Excel file to be saved</param>
        /// <param name="reportName">name of the report</param>
        /// <param name="filename">file name of the exported report</param>
        /// <param name="EvalRestriction">flag for the eval</param>
        /// <param name="reportHeaders">Headers to be added to the report</param>
        /// <param name="userReportHeader">userReportHeader</param>
        private void WriteToXlsxFile(DataTable dataTable, string filePath, string reportName, string filename, bool EvalRestriction, Dictionary<string, string> reportHeaders, string userReportHeader = "")
        {

            string strFromDate = string.Empty;

            try
            {
                // Same @ split as the HTML writer: the first piece becomes the report name and the
                // last piece plus " Days" becomes the look-back header.
                if (reportName.Contains('@'))
                {
                    strFromDate = reportName.Split('@').Last();
                    strFromDate += " Days";
                    reportName = reportName.Split('@').First();
                }

                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomExcelExport objExcelExport = new CustomExcelExport();
                objExcelExport.Productname = "Pelvera Office 365 Management Suite";
                objExcelExport.productVersion = "6.3";
                objExcelExport.InputFileName = filePath;
                objExcelExport.Reportname = reportName;
                // The table's column count is stored in mGlob before the export starts.
                mGlob.ExcelColumnCount = dataTable.Columns.Count;
                // Here the report-name headers are added only when reportHeaders is non-null; a
                // null dictionary still throws in the loop below, where it is logged and skipped.
                if (reportHeaders != null && reportName != "")
                {
                    objExcelExport.AddReportHeader("Report Name", reportName);

                    if (!string.IsNullOrEmpty(strFromDate))
                    {
                        objExcelExport.AddReportHeader("Showing Records for the Past", strFromDate);
                    }
                }
                try
                {
                    if (reportHeaders.Count > 0)
                    {
                        foreach (var reportHeader in reportHeaders)
                        {
                            objExcelExport.AddReportHeader(reportHeader.Key, reportHeader.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog("exortexchg", "WriteToXlsxFile", ex.Message);
                }
                objExcelExport.IsEval = EvalRestriction;

                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Same record-limit rule as the HTML writer: a limit of 0 gives -1, or 0 when
                // EvalRestriction is true, and any other limit is used as the count.
                if (Valuestore.MigrationPlanningRecordsLimit == 0)
                {
                    objExcelExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                if (EvalRestriction || Valuestore.MigrationPlanningRecordsLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.MigrationPlanningRecordsLimit;
                }
                objExcelExport.StartReportProcessing();
                if (string.IsNullOrEmpty(userReportHeader))
                {
                    objExcelExport.AppendDataFromDataTable(dataTable);
                }
                else
                {
                    string ParentColumnName = string.Empty;
                    string ChildColumnName = string.Empty;
                    string ParentExpanderName = string.Empty;
                    string ChildExpanderName = string.Empty;
                    CheckReportContainsExpander(filename, ref ParentColumnName, ref ChildColumnName, ref ParentExpanderName, ref ChildExpanderName);

                    objExcelExport.AppendUserReportDataFromDataTable(dataTable, userReportHeader, ParentColumnName, ChildColumnName, ParentExpanderName, ChildExpanderName);
                }
                objExcelExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("publishfile", "writetoxlsx", ex.Message);
                // Rethrown so that ExporttoLocal does not send the workbook.
                throw;
            }
        }

        /// <summary>
        /// Wrtite the data into CSV file
        /// </summary>
        /// <param name="dataTable">Datatable containing the report data</param>
        /// <param name="filePath">path of the CSV file to be saved</param>
        /// <param name="reportName">name of the report</param>
        /// <param name="filename">file name of the exported report</param>
        /// <param name="EvalRestriction">flag for the eval</param>
        /// <param name="reportHeaders">Headers to be added to the report</param>
        /// <param name="userReportHeader">userReportHeader</param>
        private void WriteToCsvFile(DataTable dataTable, string filePath, string reportName, string filename, bool EvalRestriction, Dictionary<string, string> reportHeaders, string userReportHeader = "")
        {

            string strFromDate = string.Empty;

            try
            {
                // Same @ split as the other writers, so "Licenses@7" gives the report name
                // "Licenses" and the header value "7 Days".
                if (reportName.Contains('@'))
                {
                    strFromDate = reportName.Split('@').Last();
                    strFromDate += " Days";
                    reportName = reportName.Split('@').First();
                }
                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                CustomCSVExport objCSVExport = new CustomCSVExport();
                objCSVExport.Productname = "Pelvera Office 365 Management Suite";
                objCSVExport.ProductVersion = "6.3";
                objCSVExport.InputFileName = filePath;
                objCSVExport.ReportName = reportName;
                // As in the Excel writer, the report-name headers need a non-null reportHeaders
                // and a non-empty report name.
                if (reportHeaders != null && reportName != "")
                {
                    objCSVExport.AddReportHeader("Report Name", reportName);

                    if (!string.IsNullOrEmpty(strFromDate))
                    {
                        objCSVExport.AddReportHeader("Showing Records for the Past", strFromDate);
                    }
                }
                try
                {
                    if (reportHeaders.Count > 0)
                    {
                        foreach (var reportHeader in reportHeaders)
                        {
                            objCSVExport.AddReportHeader(reportHeader.Key, reportHeader.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog("exortexchg", "WriteToCsvFile", ex.Message);
                }
                objCSVExport.IsEval = EvalRestriction;

                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Same record-limit rule as the other writers, applied before
                // StartReportProcessing so that the exporter sees it from the first row.
                if (Valuestore.MigrationPlanningRecordsLimit == 0)
                {
                    objCSVExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                if (EvalRestriction || Valuestore.MigrationPlanningRecordsLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.MigrationPlanningRecordsLimit;
                }
                objCSVExport.StartReportProcessing();
                if (string.IsNullOrEmpty(userReportHeader))
                {
                    objCSVExport.AppendDataFromDatatable(ref dataTable);
                }
                else
                {
                    string ParentColumnName = string.Empty;
                    string ChildColumnName = string.Empty;
                    string ParentExpanderName = string.Empty;
                    string ChildExpanderName = string.Empty;
                    CheckReportContainsExpander(filename, ref ParentColumnName, ref ChildColumnName, ref ParentExpanderName, ref ChildExpanderName);

                    objCSVExport.AppendUserReportDataFromDatatable(ref dataTable, ref userReportHeader, ParentColumnName, ChildColumnName, ParentExpanderName, ChildExpanderName);
                }
                objCSVExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("publishfile", "writetocsv", ex.Message);
                // Rethrown so that ExporttoLocal does not send the CSV file.
                throw;
            }
        }

        /// <summary>
        /// Check whether report contains the expander and return it with ParentColumnName, ChildColumnName, Parentexpanders name and Childexpanders name.
        /// </summary>
        /// <param name="ReportName">Name of the report as input</param>
        /// <param name="ParentColumnName">ParentColumnName as ref value</param>
        /// <param name="ChildColumnName">ChildColumnName as ref value</param>
        /// <param name="ParentExpanderName">ParentExpanderName as ref value</param>
        /// <param name="ChildExpanderName">ChildExpanderName as ref value</param>
        public void CheckReportContainsExpander(string ReportName, ref string ParentColumnName, ref string ChildColumnName, ref string ParentExpanderName, ref string ChildExpanderName)
        {
            // All four outputs are reset to null first, so an empty or unlisted name returns null
            // for each of them rather than the caller's initial empty strings.
            ParentColumnName = null;
            ChildColumnName = null;
            ParentExpanderName = null;
            ChildExpanderName = null;
            if (ReportName != string.Empty)
            {
                // Exact, case-sensitive match on the whole name, so a name still carrying an @
                // suffix matches none of the cases. Only Desktop Client Summary sets a child
                // column, and ChildExpanderName stays null in every case.
                switch (ReportName)
                {
                    case "Mailbox Attachment Size Report":
                        ParentColumnName = "Name";
                        ParentExpanderName = "Email Address";
                        break;
                    case "Desktop_Inventory":
                        ParentColumnName = "Name";
                        ParentExpanderName = "Server Name";
                        break;
                    case "DNS Settings Report":
                        ParentColumnName = "Name";
                        ParentExpanderName = "Zone Name";
                        break;
                    case "Desktop Client Summary":
                        ParentColumnName = "ParentExpanderName";
                        ChildColumnName = "ChildExpanderName";
                        ParentExpanderName = "Account Type";
                        break;
                    case "Permission Summary":
                        ParentColumnName = "Name";
                        ParentExpanderName = "Access Rights";
                        break;
                }
            }
        }

        /// <summary>
        /// Groups dt's rows by equal Size, sums each group's sizes and adds the sums, which gives
        /// the total of all rows: sizes 1.5, 1.5 and 2 give groups of 3 and 2 and a total of 5. A
        /// null or non-double Size throws during grouping, before any sum is added, so the catch
        /// logs it and 0 is returned.
        /// </summary>
        private double getTotalSize(string dbname, DataTable dt)
        {
            double totalsize = 0;
            try
            {
                foreach (var group in dt.AsEnumerable().GroupBy(p => p.Field<double>("Size")).Select(g => new { Size = g.Key, Count = g.Sum(p => p.Field<double>("Size")) }))
                {
                    // Each group's sum goes through ToString and double.Parse before it is added
                    // to the running total.
                    totalsize = totalsize + double.Parse(group.Count.ToString());
                }
                // The total is rounded to four decimal places, so 5.123456 becomes 5.1235.
                totalsize = Math.Round(totalsize, 4);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", ex.Message);
            }
            return totalsize;
        }

        #endregion Methods
    }
}
