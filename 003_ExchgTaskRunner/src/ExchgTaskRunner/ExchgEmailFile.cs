/*
 * Turns report DataTables into CSV, XLSX or HTML files in an export folder, optionally zips them,
 * and mails them over SMTP. The Export* methods resolve the folder from settings.xml, name the
 * file, call one of the three writers, and pass the path to SendEmail, DashboardSendEmailScheduler
 * or SendEmailtoOwners. They delete the files only when sending returned true. The send methods
 * build a plain and an HTML view with a footer, then attach either the raw file(s) or a zip made
 * by ZipFilesAndFolders or DashboardZipFilesAndFolders; they report errors through a ref status
 * string rather than throwing. Zipping walks folders through AddFilesAndFolder and AddFileToZip,
 * which share the myFolderPath field to compute entry names. Response Time Summary reports collect
 * their paths in Valuestore across calls and are mailed together when the static
 * RespTimeSummarySendMail flag is set.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Mail;
using System.Text;
using Pelvera.ReportServices;
using Pelvera.Office.Application.Logging;
using System.Xml.Linq;
using MailSuite.Support;
using System.Security.Authentication;
using SPOnlineReporter;

namespace ExchgTaskRunner
{
    /// <summary>
    /// Holds per-instance zip state in myFolderPath, so two zips must not run at once on the same
    /// instance. The static flag and the Valuestore values read here are shared by every instance.
    /// </summary>
    public class ExchgEmailFile
    {
        #region Global Declaration
        /// <summary>
        /// Root folder whose path, plus one separator, is cut from each file path to form its zip
        /// entry name. ZipFilesAndFolders and DashboardZipFilesAndFolders set it for each item
        /// before calling AddFilesAndFolder, which only reads it, at every level of its recursion.
        /// </summary>
        private string myFolderPath = string.Empty;
        /// <summary>
        /// Source name passed to the error log by most methods here; some log calls pass their own
        /// literal names instead.
        /// </summary>
        string gstrClassName = "EmailFile";
        /// <summary>
        /// Static gate for Response Time Summary mail: ExporttoLocal mails the collected summary
        /// files only while it is true, and sets it back to false right after that attempt whether
        /// or not sending worked.
        /// </summary>
        public static bool RespTimeSummarySendMail = false;
        #endregion

        #region Exchange Report
        /// <summary>
        /// Sends one report mail and returns true only when SmtpClient.Send completed. Every
        /// failure is caught, logged and described in ReportStatus, which stays empty on success.
        /// The attachment is the zip at ZipfilePathName when zipping ran and succeeded, otherwise
        /// the file at attachmentPath. Response Time Summary reports instead zip every path
        /// gathered in Valuestore.RespTimeSmrySendmailpathList, whatever IsZipNeeded says.
        /// </summary>
        public bool SendEmail(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
        {
            string ServerName = string.Empty;
            MailMessage message;
            Attachment attachment;
            SmtpClient smtpClient;
            bool Retvalue = false;
            string SMTPserver = string.Empty;
            bool blZipFilesAndFolders = false;

            // One separator serves both the recipient list and the joined path list handed to
            // ZipFilesAndFolders, so paths and addresses are always semicolon-delimited.
            char addrSeparator = ';';
            string strErrorMsg = string.Empty;

            try
            {
                string FooterContentHtml = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" />" +
                                            "<span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Fabrikam Office 365 Management Suite v6.3. Please visit </span>" +
                                            "<a href=\"http://www.fabrikam.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.fabrikam.example</span></a>" +
                                            "<span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";

                string FooterContentText = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Fabrikam Office 365 Management Suite v6.3. Please visit www.fabrikam.example for updates and more products.";

                blZipFilesAndFolders = false;

                // A null or empty server name becomes the literal host name "Default", which is
                // the name SmtpClient is then created with.
                if (string.IsNullOrEmpty(smtpServerName))
                {
                    smtpServerName = "Default";
                }

                SMTPserver = smtpServerName;

                if (string.IsNullOrEmpty(SMTPserver) == false)
                {
                    message = new MailMessage();

                    // Without a display name the sender address is reused as its own display name.
                    // A malformed sender makes MailAddress throw, and the outer catch turns that
                    // into a false result.
                    if (!string.IsNullOrEmpty(SenderDisplayName))
                    {
                        message.From = new MailAddress(sender, SenderDisplayName);
                    }
                    else
                    {
                        message.From = new MailAddress(sender, sender);
                    }
                    // Splitting on ';' leaves an empty last piece when the list ends with a
                    // separator, and the check drops it, so "first;second;" yields two To entries.
                    // Pieces are not trimmed here and are passed to To.Add as they stand.
                    foreach (string recipient in recipients.Split(addrSeparator))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                        {
                            message.To.Add(recipient);
                        }
                    }
                    message.Subject = subject;

                    // Two alternate views carry the body: plain text with the text footer, and
                    // HTML where each Environment.NewLine becomes <br /> before the HTML footer is
                    // appended. For example, "Line1" + NewLine + "Line2" gives "Line1<br />Line2"
                    // in the HTML view. Body itself keeps the raw text without a footer.
                    AlternateView plainView = AlternateView.CreateAlternateViewFromString(body + FooterContentText, null, "text/plain");

                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + FooterContentHtml, null, "text/html");

                    message.AlternateViews.Add(plainView);
                    message.AlternateViews.Add(htmlView);
                    message.Body = body;

                    string strRespTimeSummarySendmailList = string.Empty;

                    // All four Response Time Summary variants zip the files gathered by
                    // ExporttoLocal. The builder appends ';' after each path, so "C:\E\T-A.csv"
                    // and "C:\E\T-B.csv" become "C:\E\T-A.csv;C:\E\T-B.csv;". ZipFilesAndFolders
                    // then skips the empty piece after the last separator.
                    if (Valuestore.ReportName == "Response Time Summary" || Valuestore.ReportName == "Response Time Summary for Mailbox" || Valuestore.ReportName == "Response Time Summary for Distribution Group" || Valuestore.ReportName == "Response Time Summary for Shared Mailbox")
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        foreach (string sendmail in Valuestore.RespTimeSmrySendmailpathList)
                        {
                            stringBuilder.Append(sendmail).Append(addrSeparator);
                        }
                        strRespTimeSummarySendmailList = stringBuilder.ToString();
                        blZipFilesAndFolders = ZipFilesAndFolders(strRespTimeSummarySendmailList, ZipfilePathName);
                    }
                    else if (IsZipNeeded)
                    {
                        // Other reports zip only their single attachment file, and only when the
                        // caller asked for it. If that zip fails the flag stays false and the raw
                        // file at attachmentPath is attached instead.
                        blZipFilesAndFolders = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
                    }

                    // Creating an Attachment from a path opens that file. A missing file, for
                    // example when a writer logged an error and produced nothing, throws here; the
                    // outer catch then returns false with the message in ReportStatus.
                    if (blZipFilesAndFolders)
                    {
                        attachment = new Attachment(ZipfilePathName);
                    }
                    else if (Valuestore.ReportName == "Response Time Summary" || Valuestore.ReportName == "Response Time Summary for Mailbox" || Valuestore.ReportName == "Response Time Summary for Distribution Group" || Valuestore.ReportName == "Response Time Summary for Shared Mailbox")
                    {
                        attachment = new Attachment(strRespTimeSummarySendmailList);
                    }
                    else
                    {
                        attachment = new Attachment(attachmentPath);
                    }

                    message.Attachments.Add(attachment);

                    try
                    {
                        // The SMTP user name is loaded from the stored settings only while the
                        // static Valuestore.EmailUserName is empty. After a successful read it is
                        // kept there, so later sends skip the lookup. The server and from address
                        // returned by the same call are not used here.
                        if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            string storedFromAddress = "", storedSmtpServer = "", storedUserName = "";
                            if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName) == true)
                            {
                                Valuestore.EmailUserName = storedUserName;
                            }
                        }
                        // Send below is synchronous, so the method returns only after the server
                        // accepted or refused the message, or the connection failed.
                        smtpClient = new SmtpClient(SMTPserver);
                        smtpClient.UseDefaultCredentials = false;
                        // Credentials, port 587 and network delivery are set only when a user name
                        // is known. Without one the client keeps its default port and sends
                        // without explicit credentials, while SSL is still switched on below.
                        if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            ProfileManager profileManager = new ProfileManager();
                            // ProfileManager maps the user name to a stored credential. The cast
                            // expects a NetworkCredential back, and a new credential with the same
                            // user name and password is what the client receives.
                            NetworkCredential credential = (NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);
                            smtpClient.Credentials = (System.Net.ICredentialsByHost)new NetworkCredential(credential.UserName, credential.Password);
                            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            smtpClient.Port = 587;
                        }
                        // EnableSsl is set on every send, so SmtpClient negotiates STARTTLS; a
                        // server that does not offer it makes Send fail with an SmtpException.
                        smtpClient.EnableSsl = true;
                        smtpClient.Send(message);
                        Retvalue = true;
                        smtpClient = null;
                        // Disposing the attachment releases its open stream on the file, which the
                        // Export methods need before they can delete the report and zip. This runs
                        // only after a successful Send.
                        attachment.Dispose();
                        message.Attachments.Clear();
                    }
                    catch (SmtpFailedRecipientsException ex)
                    {
                        Retvalue = false;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - SMTPException", ex.Message);
                        strErrorMsg = "Failed to deliver message to following recipients.";
                        for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                            strErrorMsg = strErrorMsg + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                        }
                    }
                    catch (SmtpException smexp)
                    {
                        Retvalue = false;
                        strErrorMsg += smexp.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - SMTPException", smexp.Message);
                    }
                    catch (Exception exp)
                    {
                        Retvalue = false;
                        strErrorMsg += exp.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail", exp.Message);
                    }
                }
                else
                {
                    strErrorMsg += "SMTP Server name is not set.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail", "SMTP Server name is not set.");
                    Retvalue = false;
                }
            }
            catch (Exception ex)
            {
                Retvalue = false;
                strErrorMsg += ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail", strErrorMsg);
            }
            finally
            {
                // The finally block copies the accumulated message to ReportStatus on every path,
                // so callers always get a string, empty when the mail went out.
                ReportStatus = strErrorMsg;
            }

            return Retvalue;
        }
        #endregion 

        /// <summary>
        /// Builds a zip package at zipFilePath from a semicolon list of files and folders. Items
        /// that are neither an existing directory nor an existing file, including the empty piece
        /// after a trailing ';', are skipped without logging. A null or empty zipFilePath skips the
        /// delete and makes Package.Open throw, which is caught and returns false.
        /// </summary>
        public bool ZipFilesAndFolders(string itemToZip, string zipFilePath)
        {
            char addrSeparator = ';';
            // To create a zip archive from a collection of existing files and folders, a compression option must be specified when the archive is created.  All items created from existing files and folders are stored with this compression option.
            //   For more information, see Packaging.CompressionOption. 
            Package zipFile = null;
            bool blZipFilesAndFolders = false;

            try
            {
                blZipFilesAndFolders = false;
                // An old zip is deleted first because OpenOrCreate would otherwise open it and
                // keep the parts it already holds. If the delete fails the error is only logged,
                // and Package.Open then continues with the old file.
                if (string.IsNullOrEmpty(zipFilePath) == false)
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
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "ZipFilesAndFolders", ex.Message);
                    }
                }
                // System.IO.Packaging writes a ZIP container that also holds a [Content_Types].xml
                // entry listing the content types passed to CreatePart.
                zipFile = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                foreach (string strItemToZip in itemToZip.Split(addrSeparator))
                {
                    // For a folder, myFolderPath is the folder itself, so entries are relative to
                    // its inside: zipping C:\E\Sub stores C:\E\Sub\a.txt as a.txt and
                    // C:\E\Sub\D\b.txt as D\b.txt. For a file it is the parent folder, so
                    // C:\E\R.csv becomes R.csv. It must be set before AddFilesAndFolder runs.
                    if (Directory.Exists(strItemToZip))
                    {
                        myFolderPath = strItemToZip;
                        AddFilesAndFolder(strItemToZip, zipFile);
                    }
                    else if (File.Exists(strItemToZip))
                    {
                        FileInfo fileInfo = new FileInfo(strItemToZip);
                        myFolderPath = fileInfo.Directory.FullName;
                        AddFilesAndFolder(strItemToZip, zipFile);
                    }
                }

                // The result is true once the loop finishes, even if some items were skipped. A
                // file that can't be added throws, and the result stays false.
                blZipFilesAndFolders = true;
                // Flush and Close write the package to disk. The archive is complete only after
                // Close, which happens before the caller creates an Attachment from this path.
                zipFile.Flush();
                zipFile.Close();
                zipFile = null;

            }
            catch (Exception ex)
            {
                blZipFilesAndFolders = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "ZipFilesAndFolders", ex.Message);
                // On failure the package is closed to release the file. Any error from Close
                // itself is ignored, so the logged message is the original one.
                try { if (zipFile != null) zipFile.Close(); } catch { }
            }
            return blZipFilesAndFolders;
        }

        /// <summary>
        /// Zips the one or two report files passed by DashboardSendEmailScheduler into zipFilePath,
        /// using the same steps as ZipFilesAndFolders. itemToZip2 is appended after a ';' only when
        /// non-empty, so "C:\E\A.csv" and "C:\E\B.csv" become "C:\E\A.csv;C:\E\B.csv", and an empty
        /// second path leaves just the first. Its errors are logged under the name
        /// ZipFilesAndFolders.
        /// </summary>
        public bool DashboardZipFilesAndFolders(string itemToZip1, string itemToZip2, string zipFilePath)
        {
            char addrSeparator = ';';
            // To create a zip archive from a collection of existing files and folders, a compression option must be specified when the archive is created.  All items created from existing files and folders are stored with this compression option.
            //   For more information, see Packaging.CompressionOption. 
            Package zipFile = null;
            bool blZipFilesAndFolders = false;
            string itemToZip = string.Empty;
            if (!string.IsNullOrEmpty(itemToZip2))
            {
                itemToZip = itemToZip1 + ";" + itemToZip2;
            }
            else
            {
                itemToZip = itemToZip1;
            }
            
            
            try
            {
                blZipFilesAndFolders = false;
                // Same pre-delete as ZipFilesAndFolders: a leftover archive would otherwise be
                // reopened with its old entries still in it.
                if (string.IsNullOrEmpty(zipFilePath) == false)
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
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "ZipFilesAndFolders", ex.Message);
                    }
                }
                zipFile = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                foreach (string strItemToZip in itemToZip.Split(addrSeparator))
                {
                    // Taking each file's parent folder as myFolderPath puts both report files at
                    // the root of the archive under their own names. Two files with the same name
                    // map to one part, and AddFileToZip lets the later one replace the earlier.
                    if (Directory.Exists(strItemToZip))
                    {
                        myFolderPath = strItemToZip;
                        AddFilesAndFolder(strItemToZip, zipFile);
                    }
                    else if (File.Exists(strItemToZip))
                    {
                        FileInfo fileInfo = new FileInfo(strItemToZip);
                        myFolderPath = fileInfo.Directory.FullName;
                        AddFilesAndFolder(strItemToZip, zipFile);
                    }
                }

                // As in ZipFilesAndFolders, reaching this line means no item threw while it was
                // being added.
                blZipFilesAndFolders = true;
                zipFile.Flush();
                zipFile.Close();
                zipFile = null;

            }
            catch (Exception ex)
            {
                blZipFilesAndFolders = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "ZipFilesAndFolders", ex.Message);
                try { if (zipFile != null) zipFile.Close(); } catch { }
            }
            return blZipFilesAndFolders;
        }

        /// <summary>
        /// Mails one or two report files using settings from an XmlDetails object: server, from and
        /// to addresses, subject, body and the compress switch. With compression on and a
        /// successful zip, only the zip is attached. Otherwise attachmentPath is attached, plus
        /// attachmentPath1 when it is non-empty. Each of the three branches repeats the same send
        /// block, and the result is true only after Send completes, with errors returned through
        /// ReportStatus.
        /// </summary>
        public bool DashboardSendEmailScheduler(XmlDetails xmlValues, string attachmentPath, string attachmentPath1, string ZipfilePathName, ref string ReportStatus)
        {
            string ServerName = string.Empty;
            MailMessage message;
            Attachment attachment;
            Attachment attachment1;
            SmtpClient smtpClient;
            bool Retvalue = false;
            string SMTPserver = string.Empty;
            bool blZipFilesAndFolders = false;

            char addrSeparator = ';';
            string strErrorMsg = string.Empty;

            try
            {
                string FooterContentHtml = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" />" +
                                            "<span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Fabrikam Office 365 Management Suite v6.3. Please visit </span>" +
                                            "<a href=\"http://www.fabrikam.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.fabrikam.example</span></a>" +
                                            "<span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";

                string FooterContentText = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Fabrikam Office 365 Management Suite v6.3. Please visit www.fabrikam.example for updates and more products.";

                blZipFilesAndFolders = false;

                // An empty server in the settings becomes the literal host name "Default", as in
                // SendEmail.
                if (string.IsNullOrEmpty(xmlValues.SmtpServer))
                {
                    xmlValues.SmtpServer = "Default";
                }

                SMTPserver = xmlValues.SmtpServer;

                if (string.IsNullOrEmpty(SMTPserver) == false)
                {
                    message = new MailMessage();
                    // Here the from address is always its own display name, unlike SendEmail,
                    // which can take a separate one.
                    message.From = new MailAddress(xmlValues.EmailFrom, xmlValues.EmailFrom);

                    foreach (string recipient in xmlValues.EmailTo.Split(addrSeparator))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                        {
                            message.To.Add(recipient);
                        }
                    }
                    message.Subject = xmlValues.EmailSubject;

                    AlternateView plainView = AlternateView.CreateAlternateViewFromString(xmlValues.EmailBodyText + FooterContentText, null, "text/plain");

                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(xmlValues.EmailBodyText.Replace(Environment.NewLine, "<br />") + FooterContentHtml, null, "text/html");

                    message.AlternateViews.Add(plainView);
                    message.AlternateViews.Add(htmlView);
                    message.Body = xmlValues.EmailBodyText;



                    // Compression runs only when EmailCompressChecked is set. If zipping fails the
                    // flag stays false and control falls through to the branch that attaches the
                    // raw files.
                    if (xmlValues.EmailCompressChecked)
                    {
                        blZipFilesAndFolders = DashboardZipFilesAndFolders(attachmentPath, attachmentPath1, ZipfilePathName);
                    }

                    if (blZipFilesAndFolders)
                    {
                        attachment = new Attachment(ZipfilePathName);
                        message.Attachments.Add(attachment);

                        try
                        {
                            if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                            {
                                string storedFromAddress = "", storedSmtpServer = "", storedUserName = "";
                                if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName) == true)
                                {
                                    Valuestore.EmailUserName = storedUserName;
                                }
                            }
                            smtpClient = new SmtpClient(SMTPserver);
                            smtpClient.UseDefaultCredentials = false;
                            if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                            {
                                ProfileManager profileManager = new ProfileManager();
                                NetworkCredential credential = (NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);
                                smtpClient.Credentials = (System.Net.ICredentialsByHost)new NetworkCredential(credential.UserName, credential.Password);
                                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                                smtpClient.Port = 587;
                            }
                            smtpClient.EnableSsl = true;
                            smtpClient.Send(message);
                            Retvalue = true;
                            smtpClient = null;
                            // Only the zip attachment exists in this branch, so only it is
                            // disposed before the attachments list is cleared.
                            attachment.Dispose();
                            message.Attachments.Clear();
                        }
                        catch (SmtpFailedRecipientsException ex)
                        {
                            Retvalue = false;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - SMTPException", ex.Message);
                            strErrorMsg = "Failed to deliver message to following recipients.";
                            for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                strErrorMsg = strErrorMsg + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                            }
                        }
                        catch (SmtpException smexp)
                        {
                            Retvalue = false;
                            strErrorMsg += smexp.Message;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - SMTPException", smexp.Message);
                        }
                        catch (Exception exp)
                        {
                            Retvalue = false;
                            strErrorMsg += exp.Message;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail", exp.Message);
                        }
                        
                    }
                    else
                    {
                        // Without a zip the first file is always attached. The branch then splits
                        // on whether a second path was given, and both sub-branches send with the
                        // same client setup as the zip branch.
                        attachment = new Attachment(attachmentPath);
                        message.Attachments.Add(attachment);
                        if (!string.IsNullOrEmpty(attachmentPath1))
                        {
                            attachment1 = new Attachment(attachmentPath1);
                            message.Attachments.Add(attachment1);

                            try
                            {
                                if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                                {
                                    string storedFromAddress = "", storedSmtpServer = "", storedUserName = "";
                                    if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName) == true)
                                    {
                                        Valuestore.EmailUserName = storedUserName;
                                    }
                                }
                                smtpClient = new SmtpClient(SMTPserver);
                                smtpClient.UseDefaultCredentials = false;
                                if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                                {
                                    ProfileManager profileManager = new ProfileManager();
                                    NetworkCredential credential = (NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);
                                    smtpClient.Credentials = (System.Net.ICredentialsByHost)new NetworkCredential(credential.UserName, credential.Password);
                                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                                    smtpClient.Port = 587;
                                }
                                smtpClient.EnableSsl = true;
                                smtpClient.Send(message);
                                Retvalue = true;
                                smtpClient = null;
                                attachment.Dispose();
                                // Both attachments are disposed after a successful send so
                                // ExportDoubleScheduler can delete both report files.
                                attachment1.Dispose();
                                message.Attachments.Clear();
                            }
                            catch (SmtpFailedRecipientsException ex)
                            {
                                Retvalue = false;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - SMTPException", ex.Message);
                                strErrorMsg = "Failed to deliver message to following recipients.";
                                for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                    strErrorMsg = strErrorMsg + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                                }
                            }
                            catch (SmtpException smexp)
                            {
                                Retvalue = false;
                                strErrorMsg += smexp.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - SMTPException", smexp.Message);
                            }
                            catch (Exception exp)
                            {
                                Retvalue = false;
                                strErrorMsg += exp.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail", exp.Message);
                            }
                        }
                        else
                        {
                            // Single-file case, reached from ExporttoScheduler, and from
                            // ExportDoubleScheduler when its second table had no rows and
                            // compression was off or failed.
                            try
                            {
                                if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                                {
                                    string storedFromAddress = "", storedSmtpServer = "", storedUserName = "";
                                    if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName) == true)
                                    {
                                        Valuestore.EmailUserName = storedUserName;
                                    }
                                }
                                smtpClient = new SmtpClient(SMTPserver);
                                smtpClient.UseDefaultCredentials = false;
                                if (!string.IsNullOrEmpty(Valuestore.EmailUserName))
                                {
                                    ProfileManager profileManager = new ProfileManager();
                                    NetworkCredential credential = (NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);
                                    smtpClient.Credentials = (System.Net.ICredentialsByHost)new NetworkCredential(credential.UserName, credential.Password);
                                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                                    smtpClient.Port = 587;
                                }
                                smtpClient.EnableSsl = true;
                                smtpClient.Send(message);
                                Retvalue = true;
                                smtpClient = null;
                                attachment.Dispose();
                                message.Attachments.Clear();
                            }
                            catch (SmtpFailedRecipientsException ex)
                            {
                                Retvalue = false;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - SMTPException", ex.Message);
                                strErrorMsg = "Failed to deliver message to following recipients.";
                                for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                    strErrorMsg = strErrorMsg + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                                }
                            }
                            catch (SmtpException smexp)
                            {
                                Retvalue = false;
                                strErrorMsg += smexp.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail - SMTPException", smexp.Message);
                            }
                            catch (Exception exp)
                            {
                                Retvalue = false;
                                strErrorMsg += exp.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail", exp.Message);
                            }
                        }
                    }

                }
                else
                {
                    strErrorMsg += "SMTP Server name is not set.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail", "SMTP Server name is not set.");
                    Retvalue = false;
                }
            }
            catch (Exception ex)
            {
                // Errors raised outside the inner try blocks land here, such as a missing file in
                // an Attachment constructor or a malformed address. The status text then holds the
                // accumulated message.
                Retvalue = false;
                strErrorMsg += ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmail", strErrorMsg);
            }
            finally
            {
                ReportStatus = strErrorMsg;
            }

            return Retvalue;
        }


        /// <summary>
        /// Add Files to Zip
        /// </summary>
        /// <param name="itemToZip"></param>
        /// <param name="zipFilePackage"></param>
        public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
        {
            string destinationPath = string.Empty;
            //We will add all files from source directory
            try
            {
                // A folder is walked depth first: its own files go in first, then each subfolder
                // through a recursive call, so a folder with no files anywhere below it adds
                // nothing. Every entry name is the full path with myFolderPath and one separator
                // cut off. This requires the path to start with myFolderPath, which
                // ZipFilesAndFolders arranges.
                if (Directory.Exists(itemToZip))
                {
                    if (Directory.GetFiles(itemToZip).Length != 0)
                    {

                        foreach (string filePath in Directory.GetFiles(itemToZip))
                        {
                            // Example: with myFolderPath "C:\E" (length 4) and filePath
                            // "C:\E\Sub\a.txt" (length 14), the substring starts at index 5 and
                            // takes 14 - 5 = 9 characters, giving "Sub\a.txt".
                            destinationPath = filePath.Substring((myFolderPath.Length + 1), (filePath.Length - (myFolderPath.Length + 1)));
                            AddFileToZip(destinationPath, filePath, zipFilePackage);
                        }
                    }
                    if (Directory.GetDirectories(itemToZip).Length != 0)
                    {
                        // For those directories and subdirectories with atleast one file, we will add that files to zip file package
                        foreach (string dirPath in Directory.GetDirectories(itemToZip))
                        {
                            AddFilesAndFolder(dirPath, zipFilePackage);
                        }
                    }
                }
                else if (File.Exists(itemToZip))
                {
                    // A single file uses the same cut: myFolderPath "C:\E" and itemToZip
                    // "C:\E\R.csv" give "R.csv".
                    destinationPath = itemToZip.Substring((myFolderPath.Length + 1), (itemToZip.Length - (myFolderPath.Length + 1)));
                    AddFileToZip(destinationPath, itemToZip, zipFilePackage);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so the caller does not report an incomplete zip
                // as a success.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "AddFilesAndFolder", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Adding a new part (file) to zip file 
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="sourceFilePath"></param>
        /// <param name="zipFilePackage"></param>
        public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
        {
            string rPath = string.Empty;
            string strType = string.Empty;
            try
            {
                // Spaces in the entry name are replaced with underscores before the part URI is
                // built, so "Mailbox Size_x.csv" is stored as "Mailbox_Size_x.csv". The source
                // file is still read from its unchanged path.
                if (zipPath.Contains(" "))
                {
                    rPath = zipPath.Replace(" ", "_");
                }
                else
                {
                    rPath = zipPath;
                }

                //      Taking the relative path of each source file path which is exist in Directory folder or it’s subfolders
                //        for storing it on PackageParts of zip package.

                //         targeturi is the location URI for the part. It represents the target of a relationship. 
                //         Part Names are represented by URIs. URIs are hierarchical with each level delimited by a forward slash character('/'), and levels are specified in descending order.
                //        For example, a part named /documents/mydocument/chapter1 has three levels, with the last level specifying the internal component within the package. 
                //         Each part name must be unique within a package and valid according to URI construction rules (RFC 2396)."

                //        To conform to this requirement, path of all source files which have been copied to zip file package(without root directory path), 
                //        will be taken into consideration while adding 

                Uri uri = PackUriHelper.CreatePartUri(new Uri(rPath, UriKind.Relative));
                // CreatePart throws when a part with the same URI already exists, so an earlier
                // entry with this name is removed first and the last file added under a name wins.
                // CreatePartUri also prefixes the name with "/", turning "R.csv" into "/R.csv".
                if (zipFilePackage.PartExists(uri))
                {
                    zipFilePackage.DeletePart(uri);
                }

                // The content type starts as application/zip and is replaced for the listed
                // extensions. The .doc, .docx and .ppt cases only break, so they keep
                // application/zip. Every unlisted extension, .csv and .html included, falls to
                // application/octet-stream. The extension is lowercased first, so ".PDF" maps like
                // ".pdf". The type goes only into the package's content-type list; the stored
                // bytes are unchanged.
                strType = "application/zip";
                switch (Path.GetExtension(sourceFilePath).ToLower())
                {
                    case ".xml":
                        {
                            strType = "text/xml";
                            break;
                        }
                    case ".txt":
                        {
                            strType = "text/plain";
                            break;
                        }
                    case ".rtf":
                        {
                            strType = "application/rtf";
                            break;
                        }
                    case ".gif":
                        {
                            strType = "image/gif";
                            break;
                        }
                    case ".jpeg":
                        {
                            strType = "image/jpeg";
                            break;
                        }
                    case ".tiff":
                        {
                            strType = "image/tiff";
                            break;
                        }
                    case ".pdf":
                        {
                            strType = "application/pdf";
                            break;
                        }
                    case ".xls":
                        {
                            strType = "text/richtext";
                            break;
                        }
                    case ".doc":
                        {
                            //document
                            break;
                        }
                    case ".docx":
                        {
                            //document
                            break;
                        }
                    case ".ppt":
                        {
                            //theme
                            break;
                        }
                    default:
                        {
                            //files and folders with no extension or with different extension
                            strType = "application/octet-stream";
                            break;
                        }
                }

                //  "application/rtf" is the generic media type for rtf files found in MSDN library

                //      Creating a new instance of packagepart - which is required to add new part to zip file
                PackagePart packagePart = zipFilePackage.CreatePart(uri, strType, CompressionOption.Normal);

                //storing all files to zipfile
                byte[] bytes = File.ReadAllBytes(sourceFilePath);
                // The whole source file is read into memory and written to the part stream in one
                // call; CompressionOption.Normal, chosen when the part was created, decides how it
                // is compressed. A missing or locked source file throws, which is logged and
                // rethrown to AddFilesAndFolder.
                packagePart.GetStream().Write(bytes, 0, bytes.Length);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "AddFileToZip", ex.Message);
                throw;
            }

        }

        /// <summary>
        /// Writes one report to the export folder in the format given by extension and mails it
        /// through SendEmail. It returns true only when the mail went out and the files were then
        /// deleted. ".csv" and ".xlsx" are compared lowercased to pick their writers, and any other
        /// value produces HTML. Response Time Summary reports use a fixed per-task file name and a
        /// shared path list in Valuestore, and are mailed only when RespTimeSummarySendMail is set.
        /// Any exception is logged and returns false.
        /// </summary>
        public bool ExporttoLocal(System.Data.DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName,bool EvalRestriction)
        {
            try
            {
                string filePath = string.Empty;

                // The config folder under CommonApplicationData is created if absent, and
                // settings.xml inside it decides the export folder. Without the file, an Export
                // folder under CommonDocuments is used. With it, each AppdataFolder element's
                // Location plus "\Export" is taken in turn, so the last such element wins.
                string strXmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fabrikam", "Fabrikam Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(strXmlPath))
                {
                    Directory.CreateDirectory(strXmlPath);
                }

                string strXmlfilepath = string.Format(@"{0}\settings.xml", strXmlPath);
                if (!File.Exists(strXmlfilepath))
                {
                    filePath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Fabrikam Office 365 Management Suite", "Export");
                }
                else
                {
                    var root = XDocument.Load(strXmlfilepath);
                    var childValues = from xValue in root.Descendants("AppdataFolder")
                                      select xValue;
                    foreach (var values in childValues)
                    {
                        try
                        {
                            // An AppdataFolder without a Location child makes Element return null
                            // and .Value throw. That is logged, and filePath keeps the value from
                            // an earlier element, or stays empty if there was none.
                            filePath = string.Format(@"{0}\{1}", values.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // If settings.xml has no usable AppdataFolder element, filePath is empty here and
                // CreateDirectory throws; the outer catch logs that and returns false.
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                string strFilePath = string.Empty;
                if (extension.ToLower() == ".csv")
                {
                    // Response Time Summary files are named after the task and current filter with
                    // no timestamp: task "Weekly", filter "Mailbox" and ".csv" give
                    // "Export\Weekly-Mailbox.csv". Rerunning the same filter therefore rewrites
                    // the same file. The path is added to the shared list only once, and
                    // RespTimeSmrySendmailPathString is set to this latest path with a trailing
                    // ';'.
                    if (reportName == "Response Time Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox")
                    {
                        strFilePath = string.Format(@"{0}\{1}{2}", filePath, ExchgTaskRunner._TaskName + "-" + ExchgTaskRunner.Filtertype, extension);
                        if (!Valuestore.RespTimeSmrySendmailpathList.Contains(strFilePath))
                        {
                            Valuestore.RespTimeSmrySendmailpathList.Add(strFilePath);
                            Valuestore.RespTimeSmrySendmailPathString = strFilePath + ';';
                        }
                    }
                    else
                    {
                        // Other reports get reportName plus a timestamp. The hh pattern is the
                        // 12-hour clock, so runs at 02 and at 14 o'clock both write "02" in that
                        // field.
                        strFilePath = string.Format(@"{0}\{1}_{2}.csv", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }

                    WriteToCsvFile(recordsTable, strFilePath,reportName,EvalRestriction);
                }
                else if (extension.ToLower() == ".xlsx")
                {
                    if (reportName == "Response Time Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox")
                    {
                        strFilePath = string.Format(@"{0}\{1}{2}", filePath, ExchgTaskRunner._TaskName + "-" + ExchgTaskRunner.Filtertype, extension);
                        if (!Valuestore.RespTimeSmrySendmailpathList.Contains(strFilePath))
                        {
                            Valuestore.RespTimeSmrySendmailpathList.Add(strFilePath);
                            Valuestore.RespTimeSmrySendmailPathString = strFilePath + ';';
                        }
                    }
                    else
                    {
                        strFilePath = string.Format(@"{0}\{1}_{2}.xlsx", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }

                    WirteToXlsxFile(recordsTable, strFilePath,reportName,EvalRestriction);
                }
                else
                {
                    // In this HTML branch a Response Time Summary file keeps the caller's
                    // extension as given, while other reports always end in .html.
                    if (reportName == "Response Time Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox")
                    {
                        strFilePath = string.Format(@"{0}\{1}{2}", filePath, ExchgTaskRunner._TaskName + "-" + ExchgTaskRunner.Filtertype, extension);
                        if (!Valuestore.RespTimeSmrySendmailpathList.Contains(strFilePath))
                        {
                            Valuestore.RespTimeSmrySendmailpathList.Add(strFilePath);
                            Valuestore.RespTimeSmrySendmailPathString = strFilePath + ';';
                        }
                    }
                    else
                    {
                        strFilePath = string.Format(@"{0}\{1}_{2}.html", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }

                    WriteToHtmlFile(recordsTable, strFilePath,reportName,EvalRestriction);
                }

                // The zip path is the report path with .zip in place of its extension, so
                // "Export\Mailbox Size_stamp.csv" becomes "Export\Mailbox Size_stamp.zip".
                string ZipFilePathName = string.Format(@"{0}\{1}.zip", Path.GetDirectoryName(strFilePath), Path.GetFileNameWithoutExtension(strFilePath));
                string ReportStatus = string.Empty;
                bool blSendEmail = false;
                // Ordinary reports are mailed at once. Response Time Summary reports are mailed
                // only on the call where RespTimeSummarySendMail is true, with the zip named after
                // the task alone, for example "Export\Weekly.zip". The flag is cleared after that
                // attempt whatever its result. SendEmail then zips the whole shared list for these
                // reports, not just this call's file.
                if (reportName != "Response Time Summary" && reportName != "Response Time Summary for Mailbox" && reportName != "Response Time Summary for Distribution Group" && reportName != "Response Time Summary for Shared Mailbox")
                {
                    blSendEmail = SendEmail(senderName, recipient, subject, body, extension, smtpServername, strFilePath, isZip, ZipFilePathName, ref ReportStatus, senderName);
                }
                else if (reportName == "Response Time Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox")
                {
                    if (RespTimeSummarySendMail == true)
                    {
                        ZipFilePathName = string.Format(@"{0}\{1}.zip", filePath, ExchgTaskRunner._TaskName);
                        blSendEmail = SendEmail(senderName, recipient, subject, body, extension, smtpServername, strFilePath, isZip, ZipFilePathName, ref ReportStatus, senderName);
                        RespTimeSummarySendMail = false;
                    }
                }

                // Cleanup runs only after a successful send; on failure the report and zip stay in
                // the export folder. For Response Time Summary every path in the shared list is
                // deleted too, while the list itself is not cleared here.
                if (blSendEmail)
                {
                    if (File.Exists(strFilePath))
                    {
                        File.Delete(strFilePath);
                    }

                    if (File.Exists(ZipFilePathName))
                    {
                        File.Delete(ZipFilePathName);
                    }
                    if (reportName == "Response Time Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox")
                    {
                        foreach (string sendmail in Valuestore.RespTimeSmrySendmailpathList)
                        {
                            if (File.Exists(sendmail))
                            {
                                File.Delete(sendmail);
                            }
                        }
                    }

                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scheduled counterpart of ExporttoLocal: the format, addresses and compression come from
        /// xmlValues, and a non-empty UserReport makes the writers use their user-report append
        /// path. Folder resolution and file naming match the non-summary path of ExporttoLocal.
        /// strExtension is never assigned, so DashboardSendEmailScheduler receives an empty second
        /// path and sends only this one file or its zip.
        /// </summary>
        public bool ExporttoScheduler(XmlDetails  xmlValues, System.Data.DataTable recordsTable, string reportName, bool EvalRestriction, string UserReport = "")
        {
            try
            {
                string filePath = string.Empty;

                string strXmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fabrikam", "Fabrikam Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(strXmlPath))
                {
                    Directory.CreateDirectory(strXmlPath);
                }

                string strXmlfilepath = string.Format(@"{0}\settings.xml", strXmlPath);
                if (!File.Exists(strXmlfilepath))
                {
                    filePath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Fabrikam Office 365 Management Suite", "Export");
                }
                else
                {
                    var root = XDocument.Load(strXmlfilepath);
                    var childValues = from xValue in root.Descendants("AppdataFolder")
                                      select xValue;
                    foreach (var values in childValues)
                    {
                        try
                        {
                            filePath = string.Format(@"{0}\{1}", values.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                string strFilePath = string.Empty;
                string strExtension = string.Empty;

                // EmailAttachmentFormat is compared lowercased, and anything other than .csv or
                // .xlsx, including an empty string, yields HTML. A null format throws on ToLower,
                // and the outer catch returns false.
                if (xmlValues.EmailAttachmentFormat.ToLower() == ".csv")
                {
                    strFilePath = string.Format(@"{0}\{1}_{2}.csv", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToCsvFile(recordsTable, strFilePath,reportName,EvalRestriction,UserReport);
                }
                else if (xmlValues.EmailAttachmentFormat.ToLower() == ".xlsx")
                {
                    strFilePath = string.Format(@"{0}\{1}_{2}.xlsx", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WirteToXlsxFile(recordsTable, strFilePath,reportName,EvalRestriction,UserReport);
                }
                else
                {
                    strFilePath = string.Format(@"{0}\{1}_{2}.html", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHtmlFile(recordsTable, strFilePath,reportName,EvalRestriction,UserReport);
                }

                // The zip path is derived as in ExporttoLocal, and the report and zip are deleted
                // only after a successful send.
                string ZipFilePathName = string.Format(@"{0}\{1}.zip", Path.GetDirectoryName(strFilePath), Path.GetFileNameWithoutExtension(strFilePath));
                string ReportStatus = string.Empty;
                bool blSendEmail = DashboardSendEmailScheduler(xmlValues, strFilePath, strExtension, ZipFilePathName, ref ReportStatus);

                if (blSendEmail)
                {
                    if (File.Exists(strFilePath))
                    {
                        File.Delete(strFilePath);
                    }

                    if (File.Exists(ZipFilePathName))
                    {
                        File.Delete(ZipFilePathName);
                    }

                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "exporttolocal", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Mails two tables in one message: dtSecond under reportName1 and recordsTable under
        /// reportName, both in the format from xmlValues. The second table is written only when it
        /// is non-null and has rows. Otherwise strFilePath stays empty and
        /// DashboardSendEmailScheduler sends the main file alone. The zip, when compression is on
        /// and succeeds, holds both files.
        /// </summary>
        public bool ExportDoubleScheduler(XmlDetails xmlValues, System.Data.DataTable recordsTable, System.Data.DataTable dtSecond,string reportName, string reportName1, bool EvalRestriction)
        {
            try
            {
                string filePath = string.Empty;

                string strXmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fabrikam", "Fabrikam Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(strXmlPath))
                {
                    Directory.CreateDirectory(strXmlPath);
                }

                string strXmlfilepath = string.Format(@"{0}\settings.xml", strXmlPath);
                if (!File.Exists(strXmlfilepath))
                {
                    filePath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Fabrikam Office 365 Management Suite", "Export");
                }
                else
                {
                    var root = XDocument.Load(strXmlfilepath);
                    var childValues = from xValue in root.Descendants("AppdataFolder")
                                      select xValue;
                    foreach (var values in childValues)
                    {
                        try
                        {
                            filePath = string.Format(@"{0}\{1}", values.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }


                string strFilePath = string.Empty;

                // strFilePath holds the optional dtSecond file and strSecondFilePath the main
                // recordsTable file; the main one is passed first to DashboardSendEmailScheduler
                // and the optional one second.
                if (dtSecond != null && dtSecond.Rows.Count > 0)
                {
                    if (xmlValues.EmailAttachmentFormat.ToLower() == ".csv")
                    {

                        strFilePath = string.Format(@"{0}\{1}_{2}.csv", filePath, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        WriteToCsvFile(dtSecond, strFilePath, reportName1,EvalRestriction);
                    }
                    else if (xmlValues.EmailAttachmentFormat.ToLower() == ".xlsx")
                    {

                        strFilePath = string.Format(@"{0}\{1}_{2}.xlsx", filePath, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        WirteToXlsxFile(dtSecond, strFilePath,reportName1, EvalRestriction);
                    }
                    else
                    {

                        strFilePath = string.Format(@"{0}\{1}_{2}.html", filePath, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        WriteToHtmlFile(dtSecond, strFilePath,reportName1, EvalRestriction);
                    }
                }

                string strSecondFilePath = string.Empty;

                if (xmlValues.EmailAttachmentFormat.ToLower() == ".csv")
                {

                    strSecondFilePath = string.Format(@"{0}\{1}_{2}.csv", filePath,reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToCsvFile(recordsTable, strSecondFilePath, reportName,EvalRestriction);
                }
                else if (xmlValues.EmailAttachmentFormat.ToLower() == ".xlsx")
                {

                    strSecondFilePath = string.Format(@"{0}\{1}_{2}.xlsx", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WirteToXlsxFile(recordsTable, strSecondFilePath,reportName, EvalRestriction);
                }
                else
                {

                    strSecondFilePath = string.Format(@"{0}\{1}_{2}.html", filePath,reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHtmlFile(recordsTable, strSecondFilePath,reportName, EvalRestriction);
                }

                // The zip takes the main report's name, for example "Export\Mailbox
                // Size_stamp.zip", and DashboardZipFilesAndFolders puts both files in it.
                string ZipFilePathName = string.Format(@"{0}\{1}.zip", Path.GetDirectoryName(strSecondFilePath), Path.GetFileNameWithoutExtension(strSecondFilePath));
                string ReportStatus = string.Empty;
                bool blSendEmail = DashboardSendEmailScheduler(xmlValues, strSecondFilePath, strFilePath, ZipFilePathName, ref ReportStatus);

                // When no second file was written, strFilePath is empty and File.Exists returns
                // false for it, so only the main file and the zip are removed.
                if (blSendEmail)
                {
                    if (File.Exists(strSecondFilePath))
                    {
                        File.Delete(strSecondFilePath);
                    }

                    if (File.Exists(strFilePath))
                    {
                        File.Delete(strFilePath);
                    }

                    if (File.Exists(ZipFilePathName))
                    {
                        File.Delete(ZipFilePathName);
                    }

                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "ExportDataTable", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Renders a DataTable as an HTML report at FilePath through CustomHTMLExport, calling
        /// StartReportProcessing, then an append method, then EndReportProcessing, in that order.
        /// Before that it resets the shared mGlob evaluation counter and sets the record cap from
        /// Valuestore.ExchgEvalLimit and EvalRestriction. Exceptions are logged and swallowed, so
        /// the caller goes on to mail whatever exists at FilePath. If nothing was written, the
        /// Attachment constructor in the send method throws and the export returns false.
        /// </summary>
        private void WriteToHtmlFile(DataTable dtSource, string FilePath,string reportName, bool EvalRestriction,string UserReport ="")
        {
            try
            {
                mGlob.ErrLogFilePath = (Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogFile);
                // mGlob is static shared state, so every export resets EvalCounter to 0 and points
                // ErrLogFilePath at the active error log before writing.
                mGlob.EvalCounter = 0;
                CustomHTMLExport customHtmlExport = new CustomHTMLExport();
                customHtmlExport.Productname = "Fabrikam Office 365 Management Suite";
                customHtmlExport.ProductVersion = "6.3";
                customHtmlExport.InputFileName = FilePath;
                customHtmlExport.ReportName = reportName;
                // Every report gets a "Report Name" header. The four Response Time Summary
                // variants also get a "Current View" header holding ExchgTaskRunner.Filtertype.
                customHtmlExport.AddReportHeader("Report Name", reportName);
                if (reportName == "Response Time Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox")
                {
                    customHtmlExport.AddReportHeader("Current View", ExchgTaskRunner.Filtertype);
                }
                customHtmlExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // The two checks run in order, and the second can override the first. Limit 0, no
                // restriction: IsEval false, EVAL_RECORD_COUNT -1. Limit 0 with restriction:
                // IsEval false, then the second check sets the count to 0. Limit 50 without
                // restriction: IsEval false, count 50. Limit 50 with restriction: IsEval true,
                // count 50.
                if (Valuestore.ExchgEvalLimit == 0)
                {
                    customHtmlExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                if (EvalRestriction || Valuestore.ExchgEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                }
                customHtmlExport.StartReportProcessing();
                // An empty UserReport selects the plain table append. Otherwise the user-report
                // variant is called with UserReport by reference and four null arguments.
                if (string.IsNullOrEmpty(UserReport))
                    customHtmlExport.AppendDataFromDataTable(ref dtSource);
                else
                {
                    customHtmlExport.AppendUserReportDataFromDataTable(ref dtSource, ref UserReport, null, null, null, null);
                }

                customHtmlExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "writetohtmlfile", ex.Message);
            }
        }
        /// <summary>
        /// Same flow as WriteToHtmlFile but through CustomExcelExport, whose properties are cased
        /// productVersion and Reportname and whose append methods take the table by value rather
        /// than by ref. Errors are logged under WriteToXlsxFile and swallowed, so the caller still
        /// tries to mail the file.
        /// </summary>
        private void WirteToXlsxFile(DataTable dtSource, string FilePath, string reportName, bool EvalRestriction,string UserReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = (Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogFile);
                mGlob.EvalCounter = 0;
                CustomExcelExport customExcelExport = new CustomExcelExport();
                customExcelExport.Productname = "Fabrikam Office 365 Management Suite";
                customExcelExport.productVersion = "6.3";
                customExcelExport.InputFileName = FilePath;
                customExcelExport.Reportname = reportName;
                customExcelExport.AddReportHeader("Report Name", reportName);
                if (reportName == "Response Time Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox")
                {
                    customExcelExport.AddReportHeader("Current View", ExchgTaskRunner.Filtertype);
                }
                customExcelExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Same evaluation settings as the HTML writer: a zero limit clears IsEval and sets
                // the count to -1, and a restriction or a non-zero limit then sets the count to
                // the limit.
                if (Valuestore.ExchgEvalLimit == 0)
                {
                    customExcelExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                if (EvalRestriction || Valuestore.ExchgEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                }
                customExcelExport.StartReportProcessing();
                if(string.IsNullOrEmpty(UserReport))
                customExcelExport.AppendDataFromDataTable(dtSource);
                else
                {
                    customExcelExport.AppendUserReportDataFromDataTable(dtSource, UserReport, null, null, null, null);
                }

                customExcelExport.EndReportProcessing("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToXlsxFile", ex.Message);
            }
        }
        /// <summary>
        /// Same flow through CustomCSVExport, whose append methods are spelled
        /// AppendDataFromDatatable and AppendUserReportDataFromDatatable and take their arguments
        /// by ref. The evaluation settings are identical across the three writers, so a change to
        /// those rules has to be made in each of them.
        /// </summary>
        private void WriteToCsvFile(DataTable dtSource, string FilePath, string reportName, bool EvalRestriction,string UserReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = (Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogFile);
                mGlob.EvalCounter = 0;
                CustomCSVExport customCsvExport = new CustomCSVExport();
                customCsvExport.Productname = "Fabrikam Office 365 Management Suite";
                customCsvExport.ProductVersion = "6.3";
                customCsvExport.InputFileName = FilePath;
                customCsvExport.ReportName = reportName;
                customCsvExport.AddReportHeader("Report Name", reportName);
                if (reportName == "Response Time Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox")
                {
                    customCsvExport.AddReportHeader("Current View", ExchgTaskRunner.Filtertype);
                }
                customCsvExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                if (Valuestore.ExchgEvalLimit == 0)
                {
                    customCsvExport.IsEval = false;
                    mGlob.EVAL_RECORD_COUNT =-1;
                }
                if (EvalRestriction || Valuestore.ExchgEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                }
                customCsvExport.StartReportProcessing();
                if (string.IsNullOrEmpty(UserReport))
                    customCsvExport.AppendDataFromDatatable(ref dtSource);
                else
                {
                    customCsvExport.AppendUserReportDataFromDatatable(ref dtSource, ref UserReport, null, null, null, null);
                }

                customCsvExport.EndReportProcessing("");

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToCsvFile", ex.Message);
            }
        }
        /// <summary>
        /// Returns the sum of the "Size" column rounded to 4 decimal places. Rows are grouped by
        /// their Size value and each group is summed, which adds up to the plain column total:
        /// sizes 1.5, 1.5 and 2.25 give groups 3.0 and 2.25, total 5.25. Field&lt;Double&gt; throws
        /// on a DBNull or non-double cell. GroupBy reads every key before yielding, so that happens
        /// before any addition and the method logs and returns 0.
        /// </summary>
        private Double LoadTotalSize(string columnName, DataTable dtRecords)
        {
            Double totalSize = 0;
            try
            {  
                var sumValue = from r in dtRecords.AsEnumerable()
                               group r by r.Field<Double>("Size") into grp
                               select new { Key = grp.Key, Sum = grp.Sum(r => r.Field<Double>("Size")) };
                foreach (var value in sumValue)
                {
                    totalSize = totalSize + Double.Parse(value.Sum.ToString());
                }
                // Math.Round with a digit count rounds to the nearest value, so a total of
                // 5.123456 becomes 5.1235.
                totalSize = Math.Round(totalSize, 4);                             
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", ex.Message);
            }
            return totalSize;
        }


        #region Exchange Report
        /// <summary>
        /// Variant of ExporttoLocal without the Response Time Summary handling: every report gets a
        /// timestamped file name, and the mail goes through SendEmailtoOwners. senderName is passed
        /// both as sender and as display name, and SendEmailtoOwners builds the from address from
        /// the display-name argument. The report and zip are deleted only after a successful send.
        /// </summary>
        public bool ExportOwnertoLocal(System.Data.DataTable recordsTable, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName, bool EvalRestriction)
        {
            try
            {
                string filePath = string.Empty;

                string strXmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fabrikam", "Fabrikam Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(strXmlPath))
                {
                    Directory.CreateDirectory(strXmlPath);
                }

                string strXmlfilepath = string.Format(@"{0}\settings.xml", strXmlPath);
                if (!File.Exists(strXmlfilepath))
                {
                    filePath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Fabrikam Office 365 Management Suite", "Export");
                }
                else
                {
                    var root = XDocument.Load(strXmlfilepath);
                    var childValues = from xValue in root.Descendants("AppdataFolder")
                                      select xValue;
                    foreach (var values in childValues)
                    {
                        try
                        {
                            filePath = string.Format(@"{0}\{1}", values.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                string strFilePath = string.Empty;
                // Format choice matches ExporttoLocal: .csv and .xlsx by lowercase comparison, and
                // anything else becomes HTML with a .html file name.
                if (extension.ToLower() == ".csv")
                {
                    strFilePath = string.Format(@"{0}\{1}_{2}.csv", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                      WriteToCsvFile(recordsTable, strFilePath, reportName, EvalRestriction);
                }
                else if (extension.ToLower() == ".xlsx")
                {
                    strFilePath = string.Format(@"{0}\{1}_{2}.xlsx", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                      WirteToXlsxFile(recordsTable, strFilePath, reportName, EvalRestriction);
                }
                else
                {
                    strFilePath = string.Format(@"{0}\{1}_{2}.html", filePath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                      WriteToHtmlFile(recordsTable, strFilePath, reportName, EvalRestriction);
                }

                string ZipFilePathName = string.Format(@"{0}\{1}.zip", Path.GetDirectoryName(strFilePath), Path.GetFileNameWithoutExtension(strFilePath));
                string ReportStatus = string.Empty;
                bool blSendEmail = SendEmailtoOwners(senderName, recipient, subject, body, extension, smtpServername, strFilePath, isZip, ZipFilePathName, ref ReportStatus, senderName);

                if (blSendEmail)
                {
                    if (File.Exists(strFilePath))
                    {
                        File.Delete(strFilePath);
                    }

                    if (File.Exists(ZipFilePathName))
                    {
                        File.Delete(ZipFilePathName);
                    }
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "ExportOwnertoLocal", ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Sends like SendEmail but with fixed connection settings: the server argument is
        /// overwritten with a fixed host, and the credential lookup, port 587 and network delivery
        /// apply on every send, not only when a user name is known. The from address is parsed from
        /// SenderDisplayName alone, so that value must be a valid address or MailAddress throws and
        /// the outer catch returns false. Zipping follows only IsZipNeeded.
        /// </summary>
        public bool SendEmailtoOwners(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
        {
            string ServerName = string.Empty;
            MailMessage message;
            Attachment attachment;
            bool Retvalue = false;
            string SMTPserver = string.Empty;
            bool blZipFilesAndFolders = false;

            // Whatever server the caller passes is replaced by this host name, so the
            // smtpServername given to ExportOwnertoLocal has no effect on where the mail goes.
            smtpServerName = "smtp.office365.com";

            char addrSeparator = ';';
            string strErrorMsg = string.Empty;

            try
            {
                string FooterContentHtml = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" />" +
                                            "<span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Fabrikam Office 365 Management Suite v6.3. Please visit </span>" +
                                            "<a href=\"http://www.fabrikam.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.fabrikam.example</span></a>" +
                                            "<span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";

                string FooterContentText = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Fabrikam Office 365 Management Suite v6.3. Please visit www.fabrikam.example for updates and more products.";

                blZipFilesAndFolders = false;

                if (string.IsNullOrEmpty(smtpServerName))
                {
                    smtpServerName = "Default";
                }

                SMTPserver = smtpServerName;

                if (string.IsNullOrEmpty(SMTPserver) == false)
                {
                    message = new MailMessage();
                    message.From = new MailAddress(SenderDisplayName);

                    foreach (string recipient in recipients.Split(addrSeparator))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                        {
                            message.To.Add(recipient);
                        }
                    }
                    message.Subject = subject;

                    AlternateView plainView = AlternateView.CreateAlternateViewFromString(body + FooterContentText, null, "text/plain");

                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />") + FooterContentHtml, null, "text/html");

                    message.AlternateViews.Add(plainView);
                    message.AlternateViews.Add(htmlView);
                    message.Body = body;

                    // When zipping is skipped or fails, the raw report file at attachmentPath is
                    // attached instead.
                    if (IsZipNeeded)
                    {
                        blZipFilesAndFolders = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
                    }

                    if (blZipFilesAndFolders)
                    {
                        attachment = new Attachment(ZipfilePathName);
                    }
                    else
                    {
                        attachment = new Attachment(attachmentPath);
                    }

                    message.Attachments.Add(attachment);

                    try
                    {
                        if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            string storedFromAddress = "", storedSmtpServer = "", storedUserName = "";
                            if (Common.GetSMTPServerSettingsFromXML("", ref storedSmtpServer, ref storedFromAddress, ref storedUserName) == true)
                            {
                                Valuestore.EmailUserName = storedUserName;
                            }
                        }

                        SmtpClient smtpClient = new SmtpClient(SMTPserver);
                        smtpClient.UseDefaultCredentials = false;
                        // Unlike SendEmail, the credential is fetched even when
                        // Valuestore.EmailUserName is still empty after the settings lookup.
                        ProfileManager profileManager = new ProfileManager();
                        NetworkCredential credential = (NetworkCredential)profileManager.GetNetworkCredential(Valuestore.EmailUserName);
                        smtpClient.Credentials = (System.Net.ICredentialsByHost)new NetworkCredential(credential.UserName, credential.Password);
                        smtpClient.Port = 587;
                        smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtpClient.EnableSsl = true;
                        smtpClient.Send(message);
                        Retvalue = true;
                        // Disposing the attachment after a successful send releases the report
                        // file, so ExportOwnertoLocal can delete it and the zip.
                        attachment.Dispose();
                        message.Attachments.Clear();
                    }
                    catch (SmtpFailedRecipientsException ex)
                    {
                        Retvalue = false;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmailtoOwners - SMTPException", ex.Message);
                        strErrorMsg = "Failed to deliver message to following recipients.";
                        for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmailtoOwners - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                            strErrorMsg = strErrorMsg + Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                        }
                    }
                    catch (SmtpException smexp)
                    {
                        Retvalue = false;
                        strErrorMsg += smexp.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmailtoOwners - SMTPException", smexp.Message);
                    }
                    catch (Exception exp)
                    {
                        Retvalue = false;
                        strErrorMsg += exp.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmailtoOwners", exp.Message);
                    }
                }
                else
                {
                    strErrorMsg += "SMTP Server name is not set.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmailtoOwners", "SMTP Server name is not set.");
                    Retvalue = false;
                }
            }
            catch (Exception ex)
            {
                Retvalue = false;
                strErrorMsg += ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(gstrClassName, "SendEmailtoOwners", strErrorMsg);
            }
            finally
            {
                // ReportStatus is set on every path, although ExportOwnertoLocal acts only on the
                // boolean result.
                ReportStatus = strErrorMsg;
            }

            return Retvalue;
        }
        #endregion
    }
}
