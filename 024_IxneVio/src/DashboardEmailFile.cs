/*
 * Builds a report file from a DataTable, optionally packs it into a zip, and mails it over SMTP,
 * then reports the outcome to the user. ExporttoLocal drives the flow: it resolves the export
 * folder from a settings file, calls one of three writers by extension, and hands the paths to
 * SendEmail. SendEmail either zips through ZipFilesAndFolders, which recurses with
 * AddFilesAndFolder and AddFileToZip, or attaches the files directly. The writers share static
 * state on mGlob and Valuestore, and the zip helpers share the rootPath field, so that field must
 * be set before each top-level AddFilesAndFolder call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Data;
using System.Security;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Threading;
using System.IO.Packaging;
using System.Windows;
using MailSuite.Support;
using Pelvera.ReportServices;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
namespace IxneVio
{
    /// <summary>
    /// Holds no state across calls except rootPath, which every zip call overwrites, so two zips
    /// running at once on the same instance would see each other's root.
    /// </summary>
    class DashboardEmailFile
    {
        /// <summary>
        /// Folder that zip entry names are made relative to; ZipFilesAndFolders sets it per item
        /// before calling AddFilesAndFolder, which strips its length plus one separator from each
        /// file path.
        /// </summary>
        private string rootPath = string.Empty;
        /// <summary>
        /// Passed as the source name on every error log entry written by this class.
        /// </summary>
        private string ModuleName = "DashboardEmailFile";
        /// <summary>
        /// Sends one message with either a zip or the raw report (and optional chart) as
        /// attachments, returning true only when a Send call completed. Every failure path leaves
        /// its text in ReportStatus, because the finally block copies finalerrMsg there even after
        /// the early returns in the inner catch blocks.
        /// </summary>
        public bool SendEmail(string sender, string recipients, string subject,
                     string body, string attachmentFormat, string smtpServerName,
                     string attachmentPath, string chartPath, bool IsZipNeeded, string ZipfilePathName,ref string ReportStatus,string SenderDisplayName)
        {
            string errMsg = string.Empty;
            MailMessage mail;
            Attachment content;
            Attachment chartcontent = null;
            SmtpClient smtpServer;
            bool returnType = false;
            string sendTo = string.Empty;
            bool IsSendMail;
            // Recipient list separator; for a list like "X;;Y;" the empty pieces are skipped and
            // two addresses are added.
            char sep = ';';
            string finalerrMsg=string.Empty;

            try
            {
                // HTML footer appended to the HTML view only; the plain-text view gets the
                // matching text footer below.
                string Suite = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit </span><a href=\"http://www.product-site.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.product-site.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
                string Suite1 = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.product-site.example for updates and more products.";

                IsSendMail = false;
                // An empty server name becomes "Default", which is then used as the SmtpClient
                // host.
                if (string.IsNullOrEmpty(smtpServerName))
                {
                    smtpServerName = "Default";
                }

                // From here errMsg holds the SMTP host name, not an error text; it is passed to
                // each SmtpClient constructor below.
                errMsg = smtpServerName;

                if (string.IsNullOrEmpty(errMsg) == false)
                {

                    mail = new MailMessage();
                    // With no display name the sender address doubles as its own display name.
                    if(!string.IsNullOrEmpty(SenderDisplayName))
                    mail.From = new MailAddress(sender, SenderDisplayName);
                    else
                        mail.From = new MailAddress(sender, sender);

                    foreach (string recipnt in recipients.Split(sep))
                    {
                        if (String.IsNullOrEmpty(recipnt) == false)
                            mail.To.Add(recipnt);
                    }
                    mail.Subject = subject;
                    AlternateView plainView, htmlView;

                    // Two alternate views are built: the plain one keeps the body as is, and the
                    // HTML one turns each Environment.NewLine into a br tag so line breaks survive
                    // rendering. A null body throws here and ends in the outer catch.
                    plainView = AlternateView.CreateAlternateViewFromString(body+Suite1, null, "text/plain");
                    htmlView = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + Suite, null, "text/html");
                    mail.AlternateViews.Add(plainView);
                    mail.AlternateViews.Add(htmlView);
                    // Body is set as well as the alternate views, so the message also carries the
                    // unformatted text.
                    mail.Body = body;

                    // IsSendMail stays false when no zip is asked for or when zipping fails, so
                    // both cases fall through to the direct-attachment branch below.
                    if (IsZipNeeded)
                        IsSendMail = ZipFilesAndFolders(attachmentPath, chartPath, ZipfilePathName);


                    if (IsSendMail)
                    {
                        #region Zip Attachment
                        // The zip is attached by path; the file must exist at this point, and
                        // ZipFilesAndFolders has already closed the package so it can be read.
                        content = new Attachment(ZipfilePathName);
                        mail.Attachments.Add(content);

                        try
                        {
                            // When no mail user name is cached, the SMTP settings are read from
                            // XML and the fourth value returned is stored as the user name for
                            // later sends.
                            if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                            {
                                string __from = "";
                                string __server = "";
                                string sp_url = "";
                                if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML(string.Empty, ref __server, ref __from, ref sp_url))
                                {
                                    Valuestore.EmailUserName = sp_url;
                                }
                            }
                            // A new client per send; UseDefaultCredentials is turned off so only
                            // credentials set below are used.
                            smtpServer = new SmtpClient(errMsg);
                            smtpServer.UseDefaultCredentials = false;
                            // Credentials and port 587 are applied only when a user name is known;
                            // otherwise the client keeps its default port and has no credentials
                            // set here.
                            if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                            {
                                ProfileManager profileManag = new ProfileManager();
                                // The stored credential for the user name is copied into a fresh
                                // NetworkCredential holding only user name and password.
                                NetworkCredential netwrkCredential = (NetworkCredential)profileManag.GetNetworkCredential(Valuestore.EmailUserName);

                                NetworkCredential SPOCredentials = new NetworkCredential(netwrkCredential.UserName, netwrkCredential.Password);
                                smtpServer.Credentials = SPOCredentials;
                                smtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;

                                smtpServer.Port = 587;
                            }

                            try
                            {
                                // SSL is always turned on before the first attempt.
                                smtpServer.EnableSsl = true;

                                smtpServer.Send(mail);
                            }
                            catch (AuthenticationException ae)
                            {
                                if (smtpServer.Credentials != null) throw;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", "Port 25 set for mailing");
                                smtpServer.Port = 25;
                                smtpServer.EnableSsl = true;
                                smtpServer.Send(mail);
                            }
                            // Reached only when one of the two Send calls returned without
                            // throwing.
                            returnType = true;

                            smtpServer = null;
                            // The zip attachment is disposed and the list cleared so the file
                            // handle is released before ExporttoLocal deletes the zip.
                            content.Dispose();
                            mail.Attachments.Clear();
                        }
                        catch (SmtpFailedRecipientsException ex)
                        {
                            returnType = false;

                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", ex.Message);
                            // Replaces any earlier text, then appends one failed recipient per
                            // line; for two failed addresses ReportStatus ends as the heading plus
                            // two lines.
                            finalerrMsg = "Failed to deliver message to following recipients.";
                            for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                finalerrMsg = finalerrMsg + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;

                            }
                            return returnType;
                        }
                        catch (SmtpException exmsg)
                        {
                            returnType = false;
                            finalerrMsg = finalerrMsg + exmsg.Message;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", exmsg.Message);
                            return returnType;
                        }
                        catch (Exception er)
                        {
                            returnType = false;
                            finalerrMsg = finalerrMsg + er.Message;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", er.Message);
                            return returnType;
                        }
                        #endregion
                    }
                    else
                    {
                        #region attachment Report
                        // Direct attachment of the report file; a missing file throws here,
                        // outside the inner try, and is handled by the outer catch with its
                        // message in ReportStatus.
                        content = new Attachment(attachmentPath);
                        mail.Attachments.Add(content);
                        // A non-empty chart path adds a second attachment; ExporttoLocal always
                        // passes an empty one, so from there only the report is attached.
                        if (string.IsNullOrEmpty(chartPath) == false)
                        {

                            chartcontent = new Attachment(chartPath);
                            mail.Attachments.Add(chartcontent);
                            #region Attachment Chart
                            // Same send sequence as the zip branch: resolve the user name, apply
                            // credentials and port 587 when known, send with SSL, and retry on
                            // port 25 only when no credentials were set.
                            try
                            {
                                if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                                {
                                    string __from = "";
                                    string __server = "";
                                    string sp_url = "";
                                    if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML(string.Empty, ref __server, ref __from, ref sp_url))
                                    {
                                        Valuestore.EmailUserName = sp_url;
                                    }
                                }
                                smtpServer = new SmtpClient(errMsg);
                                smtpServer.UseDefaultCredentials = false;
                                if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                                {
                                    ProfileManager profileManag = new ProfileManager();
                                    NetworkCredential netwrkCredential = (NetworkCredential)profileManag.GetNetworkCredential(Valuestore.EmailUserName);

                                    NetworkCredential SPOCredentials = new NetworkCredential(netwrkCredential.UserName, netwrkCredential.Password);
                                    smtpServer.Credentials = SPOCredentials;
                                    smtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;

                                    smtpServer.Port = 587;
                                }

                                try
                                {
                                    smtpServer.EnableSsl = true;

                                    smtpServer.Send(mail);
                                }
                                catch (AuthenticationException ae)
                                {
                                    if (smtpServer.Credentials != null) throw;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", "Port 25 set for mailing");
                                    smtpServer.Port = 25;
                                    smtpServer.EnableSsl = true;
                                    smtpServer.Send(mail);
                                }
                                returnType = true;

                                smtpServer = null;
                                // Only the report attachment is disposed here; the chart
                                // attachment is cleared from the list along with it.
                                content.Dispose();
                                mail.Attachments.Clear();
                            }
                            catch (SmtpFailedRecipientsException ex)
                            {
                                returnType = false;

                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", ex.Message);
                                finalerrMsg = "Failed to deliver message to following recipients.";
                                for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                    finalerrMsg = finalerrMsg + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;

                                }
                                return returnType;
                            }
                            catch (SmtpException exmsg)
                            {
                                returnType = false;
                                finalerrMsg = finalerrMsg + exmsg.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", exmsg.Message);
                                return returnType;
                            }
                            catch (Exception er)
                            {
                                returnType = false;
                                finalerrMsg = finalerrMsg + er.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", er.Message);
                                return returnType;
                            }
                            #endregion
                        }
                        else
                        {
                            #region attachment Report
                            // Report-only send, identical in steps and error handling to the two
                            // branches above.
                            try
                            {
                                if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                                {
                                    string __from = "";
                                    string __server = "";
                                    string sp_url = "";
                                    if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML(string.Empty, ref __server, ref __from, ref sp_url))
                                    {
                                        Valuestore.EmailUserName = sp_url;
                                    }
                                }
                                smtpServer = new SmtpClient(errMsg);
                                smtpServer.UseDefaultCredentials = false;
                                if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                                {
                                    ProfileManager profileManag = new ProfileManager();
                                    NetworkCredential netwrkCredential = (NetworkCredential)profileManag.GetNetworkCredential(Valuestore.EmailUserName);

                                    NetworkCredential SPOCredentials = new NetworkCredential(netwrkCredential.UserName, netwrkCredential.Password);
                                    smtpServer.Credentials = SPOCredentials;
                                    smtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;

                                    smtpServer.Port = 587;
                                }

                                try
                                {
                                    smtpServer.EnableSsl = true;

                                    smtpServer.Send(mail);
                                }
                                catch (AuthenticationException ae)
                                {
                                    if (smtpServer.Credentials != null) throw;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", "Port 25 set for mailing");
                                    smtpServer.Port = 25;
                                    smtpServer.EnableSsl = true;
                                    smtpServer.Send(mail);
                                }
                                returnType = true;

                                smtpServer = null;
                                // Disposing the report attachment releases the export file so the
                                // caller can delete it after a successful send.
                                content.Dispose();
                                mail.Attachments.Clear();
                            }
                            catch (SmtpFailedRecipientsException ex)
                            {
                                returnType = false;

                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", ex.Message);
                                finalerrMsg = "Failed to deliver message to following recipients.";
                                for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                    finalerrMsg = finalerrMsg + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;

                                }
                                return returnType;
                            }
                            catch (SmtpException exmsg)
                            {
                                returnType = false;
                                finalerrMsg = finalerrMsg + exmsg.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", exmsg.Message);
                                return returnType;
                            }
                            catch (Exception er)
                            {
                                returnType = false;
                                finalerrMsg = finalerrMsg + er.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", er.Message);
                                return returnType;
                            }
                            #endregion
                        }
                        #endregion
                    }
                }
                else
                {
                    // Message and log entry used when the server name check above fails.
                    finalerrMsg = finalerrMsg + "SMTP Server name is not set.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", "SMTP Server name is not set.");
                    returnType = false;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner send blocks, such as a bad sender address, a
                // null recipients or body string, or a missing attachment file.
                returnType = false;
                finalerrMsg = finalerrMsg + ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", finalerrMsg);
            }
            finally
            {
                // Runs on every return path, including the early returns inside the catch blocks
                // above, so the caller always receives the collected message.
                ReportStatus = finalerrMsg;
            }
            return returnType;
        }
        /// <summary>
        /// Packs one or two paths, each a file or a folder, into an OPC package at zipFilePath and
        /// returns true only when every item was added and the package closed. The two inputs are
        /// joined with ';' and split again, so an empty second path yields just the first item.
        /// </summary>
        public bool ZipFilesAndFolders(string itemToZip1, string itemToZip2, string zipFilePath)
        {
            char seperator = ';';
            Package zipFilePackage = null;
            bool isZipGenreated;
            string itemToZip=string.Empty;
            if (!string.IsNullOrEmpty(itemToZip2))
            {
                itemToZip = itemToZip1 + ";" + itemToZip2;
            }
            else
                itemToZip = itemToZip1;
            
            try
            {
                isZipGenreated = false;

                // Any old zip at the same path is removed first so the package starts empty; a
                // failed delete is only logged, and the old package is then reopened and added to.
                if (string.IsNullOrEmpty(zipFilePath) == false)
                {

                    try
                    {
                        if (File.Exists(zipFilePath))
                            File.Delete(zipFilePath);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ZipFilesAndFolders", ex.Message);
                    }
                }

                // OpenOrCreate with ReadWrite creates the package file; an empty zipFilePath is
                // not checked here and throws, ending in the catch below with false.
                zipFilePackage = Package.Open(zipFilePath, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                foreach (string item in itemToZip.Split(seperator))
                {
                    // Items that are neither an existing folder nor an existing file are skipped
                    // without error.
                    if (Directory.Exists(item))
                    {
                        // For a folder, entries are named relative to the folder itself, so a file
                        // at Reports\sub\a.png under root Reports becomes sub\a.png inside the
                        // zip.
                        rootPath = item;
                        AddFilesAndFolder(item, zipFilePackage);
                    }
                    else
                        if (File.Exists(item))
                        {
                            FileInfo info = new FileInfo(item);
                            // For a file, the root is its parent folder, so the entry name is just
                            // the file name.
                            rootPath = info.Directory.FullName;

                            AddFilesAndFolder(item, zipFilePackage);
                        }
                }
                // The flag is set before Flush and Close, so a failure while closing still turns
                // it back to false in the catch.
                isZipGenreated = true;
                zipFilePackage.Flush();
                zipFilePackage.Close();
                zipFilePackage = null;
            }
            catch (Exception ex)
            {
                isZipGenreated = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ZipFilesAndFolders", ex.Message);
                // A file that failed leaves the package open; it is closed so that its file can
                // be deleted after the unzipped report is sent.
                try { if (zipFilePackage != null) zipFilePackage.Close(); } catch { }
            }
            finally
            {
            }
            return isZipGenreated;
        }

        /// <summary>
        /// Adds a file, or a folder tree by recursion, to the open package, naming each entry by
        /// cutting rootPath and one separator from the front of its full path. rootPath must
        /// already be set to a prefix of itemToZip, or Substring throws; every exception is logged
        /// and rethrown so ZipFilesAndFolders reports failure.
        /// </summary>
        public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
        {
            string zipPath = string.Empty;
            try
            {

                if (Directory.Exists(itemToZip) == true)
                {
                    // Files in the current folder are added before its subfolders are walked,
                    // depth first.
                    if (Directory.GetFiles(itemToZip).Length != 0)
                    {
                        foreach (string file in Directory.GetFiles(itemToZip))
                        {
                            // With rootPath C:\Out and file C:\Out\Data\r.csv, the start index is
                            // 7 and the entry name is Data\r.csv.
                            zipPath = file.Substring((rootPath.Length + 1), (file.Length - rootPath.Length - 1));
                            AddFileToZip(zipPath, file, zipFilePackage);
                        }
                    }

                    if (Directory.GetDirectories(itemToZip).Length != 0)
                    {
                        foreach (string subFolder in Directory.GetDirectories(itemToZip))
                        {
                            AddFilesAndFolder(subFolder, zipFilePackage);
                        }
                    }
                }
                else if (File.Exists(itemToZip) == true)
                {
                    zipPath = itemToZip.Substring((rootPath.Length + 1), (itemToZip.Length - rootPath.Length - 1));
                    AddFileToZip(zipPath, itemToZip, zipFilePackage);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilesAndFolder", ex.Message);
                throw;
            }

        }

        /// <summary>
        /// Writes one file into the package as a part whose URI comes from zipPath and whose
        /// content type comes from the source file's extension. The whole file is read into memory
        /// before it is written, and errors are logged and rethrown to the caller.
        /// </summary>
        public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
        {
            string sourceZipPath = string.Empty;
            string mimeType = string.Empty;
            try
            {
                // Spaces become underscores before the relative URI is built, so Report 1.csv is
                // stored as Report_1.csv.
                if (zipPath.Contains(" "))
                    sourceZipPath = zipPath.Replace(" ", "_");
                else
                    sourceZipPath = zipPath;

                Uri uri = PackUriHelper.CreatePartUri(new Uri(sourceZipPath, UriKind.Relative));

                // An existing part with the same URI is deleted first, so adding the same name
                // again replaces the earlier content instead of failing in CreatePart.
                if (zipFilePackage.PartExists(uri) == true)
                {
                    zipFilePackage.DeletePart(uri);
                }

                // Starting value for the switch below: extensions listed with an empty case keep
                // this type, while unlisted extensions get application/octet-stream.
                mimeType = "application/zip";
                // The extension is lowered before matching, so .XML and .xml map alike.
                switch (Path.GetExtension(sourceFilePath).ToLower())
                {
                    case ".xml":
                        mimeType = "text/xml";
                        break;
                    case ".jpeg":
                        mimeType = "image/jpeg";
                        break;
                    case ".tiff":
                        mimeType = "image/tiff";
                        break;
                    case ".xls":
                        mimeType = "text/richtext";
                        break;
                    case ".png":
                        break;
                    case ".pdf":
                        break;
                    case ".doc":
                        break;
                    case ".docx":
                        break;
                    case ".ppt":
                        break;
                    case ".txt":
                        break;
                    case ".rtf":
                        break;
                    case ".gif":
                        break;
                    default:
                        mimeType = "application/octet-stream";
                        break;
                }
                // Normal compression is applied to every part regardless of its content type.
                PackagePart packagePart = zipFilePackage.CreatePart(uri, mimeType, CompressionOption.Normal);

                Byte[] bites = File.ReadAllBytes(sourceFilePath);
                packagePart.GetStream().Write(bites, 0, bites.Length);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFileToZip", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes the DataTable to a timestamped file in the export folder, mails it (zipped when
        /// isZip is set), and shows a message box with the result. Files are deleted only after a
        /// successful send; on failure they stay in the export folder and the collected status text
        /// is shown. Any exception outside SendEmail is logged and returns false.
        /// </summary>
        public bool ExporttoLocal(DataTable recordsTable, string extension,string senderName,string recipient,string subject,string body,
           string attachmentFormat, string smtpServername, bool isZip, string reportName,bool EvalRestriction)
        {
            try
            {
                #region Variable
                string localexportFolderPath = String.Empty;
                string attachmentFilePath = string.Empty;
                string chartPath = string.Empty;
                string zipFilepath = string.Empty;
                string reportstatus=string.Empty;
                #endregion

                // The configuration folder under the common application data path is created if
                // missing, then checked for settings.xml.
                string exportFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                         "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(exportFolder))
                    Directory.CreateDirectory(exportFolder);
                string settingsFilepath = string.Format("{0}\\settings.xml", exportFolder);
                if (!File.Exists(settingsFilepath))
                {
                    // Without settings.xml the export goes to an Export folder under the common
                    // documents path.
                    localexportFolderPath = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    XDocument doc = XDocument.Load(settingsFilepath);
                    // Each AppdataFolder element overwrites the export path, so the last one wins;
                    // an element without Location throws inside the loop, is logged, and the
                    // previous value is kept.
                    foreach (XElement Config in doc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            localexportFolderPath = string.Format("{0}\\{1}", Config.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // If settings.xml had no usable AppdataFolder element the path is still empty,
                // directory creation throws, and the outer catch returns false.
                if (!Directory.Exists(localexportFolderPath))
                    Directory.CreateDirectory(localexportFolderPath);
                    attachmentFilePath = string.Empty;
                    string exportFilePath = string.Empty;
                    // The extension is compared in lower case; anything other than .csv or .xlsx
                    // is written as HTML.
                    if (extension.ToLower() == ".csv")
                    {
                        // File names are the report name plus a timestamp in yyyy-MM-dd-hh-mm-ss
                        // form, so exports of one report in different seconds get different names.
                        exportFilePath = string.Format("{0}\\{1}_{2}.csv", localexportFolderPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        // The writers log and swallow their own errors, so a failed write shows up
                        // only when SendEmail cannot attach the file.
                        WriteToCsvFile(recordsTable, exportFilePath, reportName,EvalRestriction);
                    }
                    else if (extension.ToLower() == ".xlsx")
                    {
                        exportFilePath = string.Format("{0}\\{1}_{2}.xlsx", localexportFolderPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        WriteToXlsxFile(recordsTable, exportFilePath, reportName,EvalRestriction);
                    }
                    else
                    {
                        exportFilePath = string.Format("{0}\\{1}_{2}.html", localexportFolderPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        WriteToHtmlFile(recordsTable, exportFilePath, reportName,EvalRestriction);
                    }

                    // The zip sits next to the export file with the same base name, so a report
                    // file r_stamp.html pairs with r_stamp.zip.
                    zipFilepath = string.Format("{0}\\{1}.zip", Path.GetDirectoryName(exportFilePath), Path.GetFileNameWithoutExtension(exportFilePath));

                    string ReportStatus = string.Empty;
                    // The sender name is passed both as the address and as the display name, and
                    // chartPath is always empty here.
                    if (SendEmail(senderName, recipient, subject,body,
                                   extension, smtpServername,
                                  exportFilePath, chartPath, isZip, zipFilepath, ref ReportStatus, senderName))
                    {
                        MessageBox.Show("E-mail sent successfully", "Send Mail", MessageBoxButton.OK, MessageBoxImage.Information);

                        if (File.Exists(exportFilePath))
                        {
                            File.Delete(exportFilePath);
                        }
                        // attachmentFilePath is never assigned a path in this method, so this
                        // check finds no file.
                        if (File.Exists(attachmentFilePath))
                        {
                            File.Delete(attachmentFilePath);
                        }
                        if (File.Exists(zipFilepath))
                        {
                            File.Delete(zipFilepath);
                        }
                        // The pause runs after the deletions and just before reporting success.
                        Thread.Sleep(500);
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(ReportStatus, "Send Mail", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }            
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportToLocal", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Writes the table as an HTML report through CustomHTMLExport, applying the report name,
        /// an optional day-range header, and the per-module record limit. The three steps Start,
        /// Append and End are called in that order, and any exception is logged without being
        /// rethrown.
        /// </summary>
        private void WriteToHtmlFile(System.Data.DataTable recordsTable, string exportFilePath, string reportName,bool EvalRestriction)
        {
            string reportfilter = string.Empty;
            try
            {
                // A name such as Mailboxes@30 is split into the name Mailboxes and the header
                // value 30 Days; with several @ signs, the first piece is the name and the last is
                // the filter.
                if (reportName.Contains('@'))
                {
                    reportfilter = reportName.Split('@').Last();
                    reportfilter += " Days";
                    reportName = reportName.Split('@').First();
                }
                // Shared static state is reset before each export: the error log path is copied
                // and the record counter goes back to zero.
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomHTMLExport htmlExport = new CustomHTMLExport();
                htmlExport.Productname = "Pelvera Office 365 Management Suite";
                htmlExport.ProductVersion = "6.3";
                htmlExport.InputFileName = exportFilePath;
                htmlExport.ReportName = reportName;
                htmlExport.AddReportHeader("Report Name", reportName);
                if (!string.IsNullOrEmpty(reportfilter))
                {
                    htmlExport.AddReportHeader("Showing Records for the Past", reportfilter);
                }
                htmlExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // The limit is chosen by module name. A limit of 0 turns off the eval flag and
                // sets the count to -1. A nonzero limit, or a set EvalRestriction, then stores the
                // limit as the count. For example, limit 0 with EvalRestriction true ends with the
                // flag off and a count of 0, while limit 50 keeps the flag as passed and sets 50.
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        htmlExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.ExchgEvalLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        htmlExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.TeamsRecordsLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        htmlExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.MgrRecordsLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                }
                // The table is passed by ref to the HTML exporter's append call.
                htmlExport.StartReportProcessing();
                htmlExport.AppendDataFromDataTable(ref recordsTable);
            htmlExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "writetohtmlfile", ex.Message);
            }
        }
        /// <summary>
        /// Same steps as the HTML writer, using CustomExcelExport; the table is passed by value,
        /// and errors are logged under WriteToXlsxFile.
        /// </summary>
        private void WriteToXlsxFile(System.Data.DataTable recordsTable, string exportFilePath, string reportName,bool EvalRestriction)
        {
            string reportfilter = string.Empty;
            try
            {
                // Splits the @ suffix into a day-range header exactly as the HTML writer does.
                if (reportName.Contains('@'))
                {
                    reportfilter = reportName.Split('@').Last();
                    reportfilter += " Days";
                    reportName = reportName.Split('@').First();
                }
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomExcelExport excelExport = new CustomExcelExport();
                excelExport.Productname = "Pelvera Office 365 Management Suite";
                excelExport.productVersion = "6.3";
                excelExport.InputFileName = exportFilePath;
                excelExport.Reportname = reportName;
                excelExport.AddReportHeader("Report Name", reportName);
                if (!string.IsNullOrEmpty(reportfilter))
                {
                    excelExport.AddReportHeader("Showing Records for the Past", reportfilter);
                }
                excelExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Same module-based limit rules as the HTML writer, applied to the Excel
                // exporter's eval flag and the shared record count.
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        excelExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.ExchgEvalLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        excelExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.TeamsRecordsLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        excelExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.MgrRecordsLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                }
                excelExport.StartReportProcessing();
                excelExport.AppendDataFromDataTable(recordsTable);
                excelExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToXlsxFile", ex.Message);
            }
        }
        /// <summary>
        /// Same steps as the other writers, using CustomCSVExport; the table goes by ref to
        /// AppendDataFromDatatable, and errors are logged under WriteToCsvFile.
        /// </summary>
        private void WriteToCsvFile(System.Data.DataTable exportTable, string exportFilePath, string reportName,bool EvalRestriction)
        {
            string reportfilter = string.Empty;
            try
            {
                // The @ suffix becomes the Past-days header here too, for example Logins@7 giving
                // Logins and 7 Days.
                if (reportName.Contains('@'))
                {
                    reportfilter = reportName.Split('@').Last();
                    reportfilter += " Days";
                    reportName = reportName.Split('@').First();
                }
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomCSVExport CsvExport = new CustomCSVExport();
                CsvExport.Productname = "Pelvera Office 365 Management Suite";
                CsvExport.ProductVersion = "6.3";
                CsvExport.InputFileName = exportFilePath;
                CsvExport.ReportName = reportName;
                CsvExport.AddReportHeader("Report Name", reportName);
                if (!string.IsNullOrEmpty(reportfilter))
                {
                    CsvExport.AddReportHeader("Showing Records for the Past", reportfilter);
                }
                CsvExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Same limit rules again: a zero limit clears the CSV eval flag and sets -1, and a
                // nonzero limit or a set EvalRestriction stores the limit.
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        CsvExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.ExchgEvalLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        CsvExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.TeamsRecordsLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        CsvExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || (Valuestore.MgrRecordsLimit) != 0)
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                }
                // Start must come before the data is appended and End after it, matching the order
                // used by the other two writers.
                CsvExport.StartReportProcessing();
                CsvExport.AppendDataFromDatatable(ref exportTable);
                CsvExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToCsvFile", ex.Message);
            }
        }
    }
}
