/*
 * Exports a DataTable to a CSV, spreadsheet or markup report file in a resolved shared folder, can
 * pack that file into a zip package, and emails it over SMTP, deleting the files only when the
 * send succeeds. Each Export* entry point resolves the output folder, calls one ExportDatatableTo*
 * writer, derives a zip path beside the export, and passes both paths to SendEmail,
 * SendEmailtoOwner or DashboardSendEmailScheduler. Zipping goes through ZipFilesAndFolders or
 * DashboardZipFilesAndFolders. Both set the ObjStrWrkDir field before the recursive
 * AddFilesAndFolder and AddFileToZip use it to build entry names. The senders report their outcome
 * through a bool and a ref status string, and they log failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Authentication;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;
using SPOnlineReporter;
using System.Resources;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using Pelvera.ReportServices;
using App.Strings;

namespace SPTaskRunner
{
    /// <summary>
    /// The only instance state is the zip working directory, which both zip methods overwrite on
    /// every call. Everything else works from arguments, the static Valuestore settings and the
    /// mGlob fields.
    /// </summary>
    public class ManagerEmailFile
    {       
        /// <summary>
        /// Base directory of the item being zipped. AddFilesAndFolder removes its length plus one
        /// separator character from each full path to get the entry name, so it must be set before
        /// that call.
        /// </summary>
        private string ObjStrWrkDir = String.Empty;
        /// <summary>
        /// Log file name used by most ActiveErrorLogWriter calls in this class. The export writers
        /// and the folder lookups pass their own string-table names instead.
        /// </summary>
        string ErrFileName = StringTable.TextSegment163();

        /// <summary>
        /// Sends one message with a single attachment: either the zip built from attachmentPath, or
        /// attachmentPath itself when zipping is off or fails. Returns true only when the send
        /// completes. ReportStatus is always assigned in the finally block, whatever path the
        /// method takes. Exceptions are caught and logged, so callers see only the bool and the
        /// status text.
        /// </summary>
        public Boolean SendEmail(string sender, string recipients, string subject, string body, 
                    string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName, 
            ref string ReportStatus,string SenderDisplayName)
        {
            string strSmtpServerName=string.Empty;
            MailMessage message;
            Attachment data;
            SmtpClient client;

            bool isSuccess=false;
            string rptStatus=string.Empty;
            // Recipients and zip items are both split on semicolons. Empty pieces from ";;" or a
            // trailing ";" are skipped below.
            char[] delimiterChars = { ';' };

            bool isIncluded = false;
            try
            {

            // Fixed text appended to the two alternate views. The second value starts with three
            // line breaks so its text is separated from the body.
            string strEmailBodyHTML = StringTable.TextSegment165();
            string strEmailBodyText = (System.Environment.NewLine + System.Environment.NewLine
                               + System.Environment.NewLine + StringTable.TextSegment166());
            isIncluded = false;

            // A missing server name falls back to a string-table default. The check that follows
            // catches the case where that default is also empty.
            if (string.IsNullOrEmpty(smtpServerName))
                smtpServerName = StringTable.TextSegment167();
            
            strSmtpServerName = smtpServerName;
            if (!string.IsNullOrEmpty(strSmtpServerName))
            {
                message = new MailMessage();
                // With no display name given, the sender address is also used as the display name.
                if (!string.IsNullOrEmpty(SenderDisplayName))
                    message.From = new MailAddress(sender, SenderDisplayName);
                else
                    message.From = new MailAddress(sender, sender);

                // Each non-empty piece is passed to MailAddressCollection.Add. A malformed address
                // throws there and is reported by the outer catch, so nothing is sent.
                foreach (string recipient in recipients.Split(delimiterChars))
                {
                    if (!string.IsNullOrEmpty(recipient))
                        message.To.Add(recipient);
                }

                message.Subject = subject;
                // The message carries two alternate views with string-table media types. The first
                // view is the body plus the line-break footer. The second view is the body with
                // each Environment.NewLine replaced by a string-table value, followed by the other
                // footer. Body is also set directly.
                AlternateView avHtml = AlternateView.CreateAlternateViewFromString(body +
                                    strEmailBodyText, null, StringTable.TextSegment168());
             
                AlternateView avText = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, StringTable.TextSegment169()) + strEmailBodyHTML, 
                                null,StringTable.TextSegment170());
                                    
                message.AlternateViews.Add(avHtml);
                message.AlternateViews.Add(avText);
                message.Body = body;


                //Condition for Compression - STARTS
                if (IsZipNeeded == true)
                {
                    // isIncluded becomes true only when zipping was requested and
                    // ZipFilesAndFolders reports success. Otherwise the raw file is attached.
                    isIncluded = ZipFilesAndFolders(attachmentPath, ZipfilePathName);
                }
                // If zipping failed, the zip path is not used, even if a partly written file
                // remains there.
                if (isIncluded == true)
                {
                    data = new Attachment(ZipfilePathName);
                }
                else
                {
                    data = new Attachment(attachmentPath);
                }

                //Condition for Compression - END

                message.Attachments.Add(data);
                try
                {

                    // The SMTP user name is cached in the static Valuestore. It is read from the
                    // XML settings only while it is still empty, and it stays empty when that read
                    // returns false.
                    if (String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                    {
                        string strEmailFrom = "";
                        string strSMTPServer = "";
                        string strEmailUserName = "";
                        if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref strSMTPServer, ref strEmailFrom, ref strEmailUserName))
                            MailSuite.Support.Valuestore.EmailUserName = strEmailUserName;
                    }
                   

                    // A new client is built for each send. Default Windows credentials are
                    // switched off, so only the credential assigned below is used.
                    client = new SmtpClient(strSmtpServerName);
                    client.UseDefaultCredentials = false;
                    // Only when a user name is known does the client get a stored credential from
                    // ProfileManager, network delivery and port 587. Without one, Credentials is
                    // never assigned here and the port is left as the client starts.
                    if (!String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                    {
                        ProfileManager obj = new ProfileManager();

                        var n = obj.GetNetworkCredential(MailSuite.Support.Valuestore.EmailUserName);
                     
                        client.Credentials = new NetworkCredential(n.UserName, n.Password);
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;
                        client.Port = 587;
                    }



                    try
                    {
                        // SSL is requested on the first attempt in every case.
                        client.EnableSsl = true;
                        client.Send(message);
                    }

                    catch (AuthenticationException)
                    {
                        // A TLS authentication failure with a credential attached is rethrown to
                        // the handlers below. Without a credential, the failure is logged and the
                        // send is retried once on port 25, still with SSL. An error from that
                        // retry also goes to the handlers below.
                        if (client.Credentials != null) throw;
                        ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), StringTable.TextSegment210());
                        client.Port = 25;
                        client.EnableSsl = true;
                        client.Send(message);
                    }

                    // These lines run only after a send succeeds. Disposing the attachment
                    // releases its file, which the Export* callers delete after a true result.
                    isSuccess = true;
                    client = null;
                    data.Dispose();
                    message.Attachments.Clear();
                    
                }

                catch (SmtpFailedRecipientsException ec)
                {
                    isSuccess = false;
                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment211(), ec.Message);
                    // This handler replaces rptStatus instead of appending to it. The loop adds
                    // one line per rejected address, for example the header text followed by two
                    // lines when two recipients fail. SmtpFailedRecipientsException derives from
                    // SmtpException, so this handler must stay before the SmtpException handler.
                    rptStatus = StringTable.TextSegment172();

                    for (int i = 0; i <= ec.InnerExceptions.Length - 1; i++)
                    {
                        ActiveErrorLogWriter.WriteToLog(ErrFileName,  StringTable.TextSegment212() + ec.InnerExceptions[i].FailedRecipient, ec.Message);
                        rptStatus = rptStatus + Environment.NewLine + ec.InnerExceptions[i].FailedRecipient;
                    }

                }
                catch (SmtpException ex)
                {
                    isSuccess = false;
                    // For general SMTP and other errors, the exception message is appended to
                    // whatever status text is already present.
                    rptStatus += ex.Message;
                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment211(), ex.Message);

                }
                    
                
                catch (Exception ex)
                {
                    isSuccess = false;
                    rptStatus += ex.Message;
                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), ex.Message);

                }


            }
            else
            {
                // Reached only when both the given server name and the fallback are empty. No
                // message or attachment is created.
                rptStatus += StringTable.TextSegment175();
                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), StringTable.TextSegment175());
                isSuccess = false;
            }


            }
            catch (Exception ex)
            {
                isSuccess = false;
                rptStatus += ex.Message;
                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), rptStatus);
            }
            finally
            {
                // Assigned in finally so that the caller's ref string always receives the
                // collected status, including the empty string on success.
                ReportStatus = rptStatus;
            }
            return isSuccess;
        }

        /// <summary>
        /// Writes every semicolon-separated file or folder in itemToZip into one package at
        /// zipFilePath, keeping paths relative to each item's own base directory. Returns false and
        /// logs when anything throws. A null or empty zipFilePath makes Package.Open throw, so the
        /// result is false.
        /// </summary>
        public bool ZipFilesAndFolders(string itemToZip, string zipFilePath)
        {
            bool zipped = false;
            char[] delimiterChars = { ';' };
            Package zipFilePackage = null;
           
            try
            {
                zipped = false;
                // Any existing file at the target is deleted first so the package starts empty. If
                // the delete fails, the error is only logged and Package.Open then opens the old
                // package, where AddFileToZip replaces parts with the same name.
                if (!String.IsNullOrEmpty(zipFilePath))
                {
                    try
                    {
                        if (File.Exists(zipFilePath))
                        {
                            File.Delete(zipFilePath);
                        }
                    }
                    catch (Exception exFile)
                    {
                        ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment214(), exFile.Message);
                    }
                }
                zipFilePackage = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                // Paths that are neither an existing folder nor an existing file are skipped
                // without any log entry, so an input that matches nothing still returns true with
                // an empty package.
                foreach (string actPath in itemToZip.Split(delimiterChars))
                {
                    if (Directory.Exists(actPath))
                    {
                        // For a folder, the folder itself is the base, so entry names start with
                        // its contents. For a file, the parent directory is the base, so the entry
                        // name is just the file name.
                        ObjStrWrkDir = actPath;
                        AddFilesAndFolder(actPath, zipFilePackage);
                    }
                    else if (File.Exists(actPath))
                    {
                        FileInfo ext = new FileInfo(actPath);
                        ObjStrWrkDir = ext.Directory.FullName;
                        AddFilesAndFolder(actPath, zipFilePackage);
                    }

                   
                }
                // zipped is set before Flush and Close. If either of them throws, the catch sets
                // it back to false.
                zipped = true;
                zipFilePackage.Flush();
                zipFilePackage.Close();
                zipFilePackage = null;
            }
            catch (Exception ex)
            {
                zipped = false;
                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment214(), ex.Message);
                // Best-effort close after a failure. Any error from Close is ignored so the
                // original exception is the one logged.
                try { if (zipFilePackage != null) zipFilePackage.Close(); } catch { }
            }

            return zipped;
        }

        /// <summary>
        /// Same packing as ZipFilesAndFolders, but for two inputs. When the second input is
        /// non-empty, the two are joined with a string-table separator into one list. The combined
        /// string is then split on semicolons exactly as in the single-input method.
        /// </summary>
        public bool DashboardZipFilesAndFolders(string itemToZip1,string itemToZip2,string zipFilePath)
        {
            bool zipped = false;
            char[] delimiterChars = { ';' };


            Package zipFilePackage = null;
            string itemToZip=string.Empty;

            // An empty or null second input leaves only the first path to zip.
            if (!String.IsNullOrEmpty(itemToZip2))
            {
                itemToZip = itemToZip1 + StringTable.TextSegment213() + itemToZip2;
            }
            else
            {
                itemToZip = itemToZip1;
            }
            try
            {
                zipped = false;
                if (!String.IsNullOrEmpty(zipFilePath))
                {
                    try
                    {
                        if (File.Exists(zipFilePath))
                        {
                            File.Delete(zipFilePath);
                        }
                    }
                    catch (Exception exFile)
                    {
                        ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment214(), exFile.Message);
                    }
                }
                zipFilePackage = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                foreach (string actPath in itemToZip.Split(delimiterChars))
                {
                    if (Directory.Exists(actPath))
                    {
                        ObjStrWrkDir = actPath;
                        AddFilesAndFolder(actPath, zipFilePackage);
                    }
                    else if (File.Exists(actPath))
                    {
                        FileInfo ext = new FileInfo(actPath);
                        ObjStrWrkDir = ext.Directory.FullName;
                        AddFilesAndFolder(actPath, zipFilePackage);
                    }

                }
                zipped = true;
                zipFilePackage.Flush();
                zipFilePackage.Close();
                zipFilePackage = null;
            }
            catch (Exception ex)
            {
                zipped = false;
                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment214(), ex.Message);
                try { if (zipFilePackage != null) zipFilePackage.Close(); } catch { }
            }

            return zipped;
        }
        /// <summary>
        /// Sends the scheduled report using sender, recipients, subject, body, server and
        /// compression flag taken from xmlValues. One of three branches runs. If compression is on
        /// and the zip succeeds, the zip is the only attachment. Otherwise attachmentPath is
        /// attached, plus attachmentPath1 when that is non-empty. Each branch repeats the same
        /// credential, SSL, port-25 retry and error handling as SendEmail, and ReportStatus is
        /// always set in finally.
        /// </summary>
        public bool DashboardSendEmailScheduler(TaskXmlDetails xmlValues, string attachmentPath,string attachmentPath1, string ZipfilePathName,
           ref string ReportStatus)
        {
            string strSmtpServerName = string.Empty;

            MailMessage message;
            Attachment data, data1;
            SmtpClient client = null;

            bool isSuccess = false;
            string rptStatus = string.Empty;
            char[] delimiterChars = { ';' };

            bool isIncluded = false;
            try
            {

                string strEmailBodyHTML = StringTable.TextSegment165();
                string strEmailBodyText = (System.Environment.NewLine + System.Environment.NewLine
                                   + System.Environment.NewLine + StringTable.TextSegment166());
                isIncluded = false;

                // The string-table default is written back into xmlValues.SmtpServer, so the
                // caller's object keeps the fallback server after this call.
                if (string.IsNullOrEmpty(xmlValues.SmtpServer))
                    xmlValues.SmtpServer = StringTable.TextSegment167();

                strSmtpServerName = xmlValues.SmtpServer;
                if (!string.IsNullOrEmpty(strSmtpServerName))
                {
                    message = new MailMessage();
                    // Unlike SendEmail, no display name is taken from the settings. The sender
                    // address is also used as its display name.
                    message.From = new MailAddress(xmlValues.EmailFrom, xmlValues.EmailFrom);

                    foreach (string recipient in xmlValues.EmailTo.Split(delimiterChars))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                            message.To.Add(recipient);
                    }

                    message.Subject = xmlValues.EmailSubject;
                    AlternateView avHtml = AlternateView.CreateAlternateViewFromString(xmlValues.EmailBodyText +
                                        strEmailBodyText, null, StringTable.TextSegment168());

                    AlternateView avText = AlternateView.CreateAlternateViewFromString(xmlValues.EmailBodyText.Replace(Environment.NewLine, StringTable.TextSegment169()) + strEmailBodyHTML,
                                    null, StringTable.TextSegment170());

                    message.AlternateViews.Add(avHtml);
                    message.AlternateViews.Add(avText);
                    message.Body = xmlValues.EmailBodyText;


                    //Condition for Compression - STARTS
                    if (xmlValues.EmailCompressChecked == true)
                    {
                        // Both attachment paths go into one package, so a scheduled report with
                        // two tables is sent as a single zip.
                        isIncluded = DashboardZipFilesAndFolders(attachmentPath, attachmentPath1, ZipfilePathName);
                    }
                    if (isIncluded == true)
                    {
                        data = new Attachment(ZipfilePathName);
                        message.Attachments.Add(data);
                        try
                        {

                            if (String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                            {
                                string strEmailFrom = "";
                                string strSMTPServer = "";
                                string strEmailUserName = "";
                                if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref strEmailFrom, ref strSMTPServer, ref strEmailUserName))
                                    MailSuite.Support.Valuestore.EmailUserName = strEmailUserName;
                            }

                            client = new SmtpClient(strSmtpServerName);

                            client.UseDefaultCredentials = false;
                            if (!String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                            {
                                ProfileManager obj = new ProfileManager();

                                var n = obj.GetNetworkCredential(MailSuite.Support.Valuestore.EmailUserName);

                                client.Credentials = new NetworkCredential(n.UserName, n.Password);
                                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                                client.Port = 587;
                            }



                            try
                            {
                                client.EnableSsl = true;
                                client.Send(message);
                            }

                            catch (AuthenticationException)
                            {
                                if (client.Credentials != null) throw;
                                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), StringTable.TextSegment210());
                                client.Port = 25;
                                client.EnableSsl = true;
                                client.Send(message);
                            }

                            isSuccess = true;
                            client = null;
                            data.Dispose();
                            message.Attachments.Clear();

                        }

                        catch (SmtpFailedRecipientsException ec)
                        {
                            isSuccess = false;
                            ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment211(), ec.Message);
                            rptStatus = StringTable.TextSegment172();

                            for (int i = 0; i <= ec.InnerExceptions.Length - 1; i++)
                            {
                                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment212() + ec.InnerExceptions[i].FailedRecipient, ec.Message);
                                rptStatus = rptStatus + Environment.NewLine + ec.InnerExceptions[i].FailedRecipient;
                            }

                        }
                        catch (SmtpException ex)
                        {
                            isSuccess = false;
                            rptStatus += ex.Message;
                            ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment211(), ex.Message);

                        }


                        catch (Exception ex)
                        {
                            isSuccess = false;
                            rptStatus += ex.Message;
                            ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), ex.Message);

                        }

                    }
                    else
                    {
                        // Without a zip, the first file is always attached. The Attachment
                        // constructor throws for a missing file, and the outer catch turns that
                        // into a false result.
                        data = new Attachment(attachmentPath);
                        message.Attachments.Add(data);

                        // A second file is attached only when its path is non-empty.
                        // ExporttoScheduler always passes an empty path here, so it reaches the
                        // single-attachment branch.
                        if (!string.IsNullOrEmpty(attachmentPath1))
                        {

                            data1 = new Attachment(attachmentPath1);
                            message.Attachments.Add(data1);
                            try
                            {

                                if (String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                                {
                                    string strEmailFrom = "";
                                    string strSMTPServer = "";
                                    string strEmailUserName = "";
                                    if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref strEmailFrom, ref strSMTPServer, ref strEmailUserName))
                                        MailSuite.Support.Valuestore.EmailUserName = strEmailUserName;
                                }

                                client = new SmtpClient(strSmtpServerName);

                                client.UseDefaultCredentials = false;
                                if (!String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                                {
                                    ProfileManager obj = new ProfileManager();

                                    var n = obj.GetNetworkCredential(MailSuite.Support.Valuestore.EmailUserName);

                                    client.Credentials = new NetworkCredential(n.UserName, n.Password);
                                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                                    client.Port = 587;
                                }



                                try
                                {
                                    client.EnableSsl = true;
                                    client.Send(message);
                                }

                                catch (AuthenticationException)
                                {
                                    if (client.Credentials != null) throw;
                                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), StringTable.TextSegment210());
                                    client.Port = 25;
                                    client.EnableSsl = true;
                                    client.Send(message);
                                }

                                // Both attachments are disposed after a successful send so that
                                // ExportDoubleScheduler can delete both export files.
                                isSuccess = true;
                                client = null;
                                data.Dispose();
                                data1.Dispose();
                                message.Attachments.Clear();

                            }

                            catch (SmtpFailedRecipientsException ec)
                            {
                                isSuccess = false;
                                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment211(), ec.Message);
                                rptStatus = StringTable.TextSegment172();

                                for (int i = 0; i <= ec.InnerExceptions.Length - 1; i++)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment212() + ec.InnerExceptions[i].FailedRecipient, ec.Message);
                                    rptStatus = rptStatus + Environment.NewLine + ec.InnerExceptions[i].FailedRecipient;
                                }

                            }
                            catch (SmtpException ex)
                            {
                                isSuccess = false;
                                rptStatus += ex.Message;
                                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment211(), ex.Message);

                            }


                            catch (Exception ex)
                            {
                                isSuccess = false;
                                rptStatus += ex.Message;
                                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), ex.Message);

                            }
                        }
                        else
                        {

                            // Single-file branch, used when compression is off or fails and there
                            // is no second file.
                            try
                            {

                                if (String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                                {
                                    string strEmailFrom = "";
                                    string strSMTPServer = "";
                                    string strEmailUserName = "";
                                    if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref strEmailFrom, ref strSMTPServer, ref strEmailUserName))
                                        MailSuite.Support.Valuestore.EmailUserName = strEmailUserName;
                                }

                                client = new SmtpClient(strSmtpServerName);

                                client.UseDefaultCredentials = false;
                                if (!String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                                {
                                    ProfileManager obj = new ProfileManager();

                                    var n = obj.GetNetworkCredential(MailSuite.Support.Valuestore.EmailUserName);

                                    client.Credentials = new NetworkCredential(n.UserName, n.Password);
                                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                                    client.Port = 587;
                                }



                                try
                                {
                                    client.EnableSsl = true;
                                    client.Send(message);
                                }

                                catch (AuthenticationException)
                                {
                                    if (client.Credentials != null) throw;
                                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), StringTable.TextSegment210());
                                    client.Port = 25;
                                    client.EnableSsl = true;
                                    client.Send(message);
                                }

                                isSuccess = true;
                                client = null;
                                data.Dispose();
                                message.Attachments.Clear();

                            }

                            catch (SmtpFailedRecipientsException ec)
                            {
                                isSuccess = false;
                                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment211(), ec.Message);
                                rptStatus = StringTable.TextSegment172();

                                for (int i = 0; i <= ec.InnerExceptions.Length - 1; i++)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment212() + ec.InnerExceptions[i].FailedRecipient, ec.Message);
                                    rptStatus = rptStatus + Environment.NewLine + ec.InnerExceptions[i].FailedRecipient;
                                }

                            }
                            catch (SmtpException ex)
                            {
                                isSuccess = false;
                                rptStatus += ex.Message;
                                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment211(), ex.Message);

                            }


                            catch (Exception ex)
                            {
                                isSuccess = false;
                                rptStatus += ex.Message;
                                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), ex.Message);

                            }
                        }
                    }
                }
                else
                {
                    rptStatus += StringTable.TextSegment175();
                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), StringTable.TextSegment175());
                    isSuccess = false;
                }


            }
            catch (Exception ex)
            {
                isSuccess = false;
                rptStatus += ex.Message;
                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment209(), rptStatus);
            }
            finally
            {
                ReportStatus = rptStatus;
            }
            return isSuccess;
        }


        /// <summary>
        /// Adds a file, or a folder with all its files and subfolders, to the package. Entry names
        /// are made relative to ObjStrWrkDir, which the caller must set first. Any failure is
        /// logged and rethrown, so the zip method's catch ends the whole zip.
        /// </summary>
        public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
        {
            string strZipPath=string.Empty;
            try
            {
                if (Directory.Exists(itemToZip))
                {


                    // Files at this level are added before recursing, so each folder's files go in
                    // before its subfolders' files.
                    if (Directory.GetFiles(itemToZip).Length != 0)
                    {
                        foreach (string actPath in Directory.GetFiles(itemToZip))
                        {
                            // Strips the base directory and one separator character. For example,
                            // base C:\r and file C:\r\s\a.csv give Substring(5, 12 - 4 - 1), which
                            // is s\a.csv. The base stays the same during recursion, so nested
                            // files keep their folder structure.
                            strZipPath=actPath.Substring((ObjStrWrkDir.Length+1),actPath.Length-ObjStrWrkDir.Length-1);
                            AddFileToZip(strZipPath, actPath, zipFilePackage);
                         
                        }
                    }

                    if (Directory.GetDirectories(itemToZip).Length != 0)
                    {
                        foreach (string actPath in Directory.GetDirectories(itemToZip))
                        {
                            // The recursive call reuses the same ObjStrWrkDir rather than the
                            // subfolder, which is why nested entry names include the subfolder
                            // names.
                            AddFilesAndFolder(actPath, zipFilePackage);
                        }
                    }
                }
                else if (File.Exists(itemToZip))
                {

                    // For a single file whose base is its parent directory, this leaves only the
                    // file name.
                    strZipPath = itemToZip.Substring((ObjStrWrkDir.Length + 1), itemToZip.Length - ObjStrWrkDir.Length-1);
                    AddFileToZip(strZipPath, itemToZip, zipFilePackage);
                   
                  
                }
            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment208(), ex.Message);
                // Rethrown after logging so the calling zip method returns false instead of
                // reporting a partial package as success.
                throw;
            }
        }

        /// <summary>
        /// Writes one file into the package as a part named from zipPath, with a content type
        /// chosen from the source file's extension and normal compression. A part with the same URI
        /// is deleted first, so a repeated name replaces the earlier content. Errors are logged and
        /// rethrown.
        /// </summary>
        public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
        {
            string zipPathData = string.Empty;
            string partName = string.Empty;
            try
            {
                // Only when the relative path contains the literal "-&-" is a string-table
                // sequence replaced before the part URI is built. Other paths are used unchanged.
                if (zipPath.Contains("-&-"))
                {
                    zipPathData = zipPath.Replace(StringTable.DecodeAt10Len2(), StringTable.TextSegment147());
                }
                else
                {
                    zipPathData = zipPath;
                }
                byte[] fileBytes;
                // PackUriHelper.CreatePartUri turns the relative path into an absolute part URI
                // rooted at "/". It throws for paths it cannot accept, and that exception is
                // handled like any other write failure.
                Uri partUriDoc = PackUriHelper.CreatePartUri(new Uri(zipPathData, UriKind.Relative));

                // Without this check, CreatePart would throw for a name that is already in the
                // package, for example when Package.Open reopened an old file whose delete failed.
                if (zipFilePackage.PartExists(partUriDoc))
                {
                    zipFilePackage.DeletePart(partUriDoc);
                }

                // Content type selection is lower-case and exact-match against string-table
                // extensions. It starts from a default type that the final branch may replace.
                partName = StringTable.TextSegment188();
                string extension = Path.GetExtension(sourceFilePath).ToLower();

                if (extension == StringTable.DecodeAt1278Len8())
                {
                    partName = StringTable.TextSegment199();
                }
                else if (extension == StringTable.TextSegment189())
                {
                    partName = StringTable.TextSegment168();
                }
                else if (extension == StringTable.TextSegment190())
                {
                    partName = StringTable.TextSegment200();
                }
                else if (extension == StringTable.TextSegment191())
                {
                    partName = StringTable.TextSegment201();
                }
                else if (extension == StringTable.TextSegment192())
                {
                    partName = StringTable.TextSegment202();
                }
                else if (extension == StringTable.TextSegment193())
                {
                    partName = StringTable.TextSegment203();
                }
                else if (extension == StringTable.TextSegment194())
                {
                    partName = StringTable.TextSegment204();
                }
                else if (extension == StringTable.TextSegment198())
                {
                    partName = StringTable.TextSegment205();
                }
                else if (extension != StringTable.TextSegment195()
                    && extension != StringTable.TextSegment196()
                    && extension != StringTable.TextSegment197())
                {
                    // Extensions outside the matched list get this fallback type, except three
                    // listed extensions, which keep the default type set above.
                    partName = StringTable.TextSegment206();
                }
                PackagePart packagePartDoc = zipFilePackage.CreatePart(partUriDoc, partName, CompressionOption.Normal);

                // The whole source file is read into memory and written to the part stream in one
                // Write call.
                fileBytes = File.ReadAllBytes(sourceFilePath);
                packagePartDoc.GetStream().Write(fileBytes, 0, fileBytes.Length);
            }
            catch (Exception exAddFile)
            {

                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment207(), exAddFile.Message);
                throw;
            }
        }       

        /// <summary>
        /// Writes recordsTable in the chosen format to a time-stamped file in the resolved folder,
        /// then mails it through SendEmail with senderName as both address and display name. The
        /// export file and any zip are deleted only when the send returns true. Both stay on disk
        /// after a failed send. Any exception is logged and gives false.
        /// </summary>
        public  bool ExporttoLocal(DataTable recordsTable, String extension, String senderName, String recipient,
          String subject, String body, String attachmentFormat, String smtpServername, Boolean isZip, String reportName, bool EvalRestriction, String ManagerUserReport="")
        {
            try
            {
                string strFinalPath = string.Empty;
                // The configuration folder under the common application data directory is built
                // from a string-table format and created if missing. Only the XML file inside it
                // is read here.
                string applicationCommonApplicationFolder = string.Format(StringTable.LoadString408(),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.LoadString409(), StringTable.LoadString410(), StringTable.LoadString411(), StringTable.LoadString412());

                if (!Directory.Exists(applicationCommonApplicationFolder))
                    Directory.CreateDirectory(applicationCommonApplicationFolder);

                String appCommonAppFolderXMLFile = string.Format(StringTable.LoadString413(), applicationCommonApplicationFolder);

                // When the XML settings file is absent, a string-table path under the common
                // documents folder is used instead.
                if (!System.IO.File.Exists(appCommonAppFolderXMLFile))
                {
                    strFinalPath = String.Format(
                       StringTable.TextSegment154(),
                       Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), StringTable.LoadString410(), StringTable.TextSegment155());
                }
                else
                {
                    System.Xml.Linq.XDocument xDoc = LoadCommonAppFolderDocument(appCommonAppFolderXMLFile);
                    IEnumerable<System.Xml.Linq.XElement> commonAppFolder = xDoc.Descendants(StringTable.LoadString415());

                    foreach (XElement commonAppFolderList in commonAppFolder)
                    {
                        try
                        {

                            // Every matching element overwrites strFinalPath, so the last one in
                            // document order wins. An element that fails, for example one without
                            // the expected child, is logged and skipped. If no element matches,
                            // the path stays empty and the directory creation below throws into
                            // the outer catch.
                            strFinalPath = String.Format(
                                StringTable.LoadString414(),
                                commonAppFolderList.Element(StringTable.LoadString416()).Value, StringTable.TextSegment155());

                        }
                        catch (System.Exception exError)
                        {
                            ActiveErrorLogWriter.WriteToLog(
                                StringTable.TextSegment156(), StringTable.DecodeAt156812Len34(), exError.Message);
                        }
                    }
                }
                if (!Directory.Exists(strFinalPath))
                {
                    Directory.CreateDirectory(strFinalPath);
                }
                String exportPath = string.Empty;
                string attachFilePath = string.Empty;
               
                // Extensions are compared in lower case. Anything other than the two matched
                // values falls through to the markup writer. All three file names combine the
                // folder, reportName and the current time in a string-table format.
                if (extension.ToLower() == StringTable.TextSegment157())
                {
                    exportPath = String.Format(StringTable.TextSegment176(),
                                            strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    // The writers log their own errors and never rethrow. A failed export only
                    // shows up later, when the missing file makes the send fail.
                    ExportDatatableToCsv(recordsTable, exportPath, reportName, EvalRestriction, ManagerUserReport); 
                }
                else if (extension.ToLower() == StringTable.TextSegment159())
                {
                    exportPath = String.Format(StringTable.TextSegment177(),
                                           strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToExcel(recordsTable, exportPath, reportName, EvalRestriction,ManagerUserReport);
                }
                else
                {
                    exportPath = String.Format(StringTable.TextSegment178(),
                                           strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToXml(recordsTable, exportPath, reportName, EvalRestriction, ManagerUserReport);
                }


                // The zip path is built from the export's folder and its name without the
                // extension, so each export gets its own zip beside it.
                attachFilePath = String.Format(StringTable.TextSegment179(), Path.GetDirectoryName(exportPath), Path.GetFileNameWithoutExtension(exportPath));
                String reportStatus= string.Empty;


                // The export path is also the item to zip. When isZip is false or zipping fails,
                // the export file itself is attached.
                if (SendEmail(senderName, recipient, subject, body,
                    extension, smtpServername, exportPath, isZip,
                                           attachFilePath, ref reportStatus,senderName))
                {


                    // Cleanup runs only after a successful send. File.Exists guards the zip path,
                    // which was never created when compression was off.
                    if (File.Exists(exportPath))
                        File.Delete(exportPath);

                    if (File.Exists(attachFilePath))
                        File.Delete(attachFilePath);

                    return true;
                }
                else
                    return false;

                
            }
            catch (Exception ex)
            {
                // Errors from folder setup or path building are logged to a separate string-table
                // log file name.
                ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment180(), StringTable.TextSegment162(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Scheduled version of ExporttoLocal. The format, recipients and compression come from
        /// xmlValues, and the send goes through DashboardSendEmailScheduler with no second
        /// attachment. The export and zip files are deleted only when the send succeeds.
        /// </summary>
        public bool ExporttoScheduler(TaskXmlDetails xmlValues,
            DataTable recordsTable, String reportName, Boolean EvalRestriction)
        {
            try
            {
               string strFinalPath = string.Empty;
                string applicationCommonApplicationFolder = string.Format(StringTable.LoadString408(),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.LoadString409(), StringTable.LoadString410(), StringTable.LoadString411(), StringTable.LoadString412());

                if (!Directory.Exists(applicationCommonApplicationFolder))
                    Directory.CreateDirectory(applicationCommonApplicationFolder);

                String appCommonAppFolderXMLFile = string.Format(StringTable.LoadString413(), applicationCommonApplicationFolder);

                if (!System.IO.File.Exists(appCommonAppFolderXMLFile))
                {
                    strFinalPath = String.Format(
                       StringTable.TextSegment154(),
                       Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), StringTable.LoadString410(),StringTable.TextSegment155());
                }
                else
                {
                    System.Xml.Linq.XDocument xDoc = LoadCommonAppFolderDocument(appCommonAppFolderXMLFile);
                    IEnumerable<System.Xml.Linq.XElement> commonAppFolder = xDoc.Descendants(StringTable.LoadString415());

                    foreach (XElement commonAppFolderList in commonAppFolder)
                    {
                        try
                        {

                            strFinalPath = String.Format(
                                StringTable.LoadString414(),
                                commonAppFolderList.Element(StringTable.LoadString416()).Value, StringTable.TextSegment155());
                            
                        }
                        catch (System.Exception exError)
                        {
                            ActiveErrorLogWriter.WriteToLog(
                                StringTable.TextSegment156(), StringTable.DecodeAt156812Len34(), exError.Message);
                        }
                    }
                }
                if (!Directory.Exists(strFinalPath))
                {
                    Directory.CreateDirectory(strFinalPath);
                }

                String exportPath = string.Empty;
                String attachFilePath = string.Empty;
                // Never assigned, so the scheduler receives an empty second path and sends one
                // file or one zip.
                String attachFilePath1 = string.Empty;
                                

                if (xmlValues.EmailAttachmentFormat.ToLower() == StringTable.TextSegment157())
                {
                    exportPath = String.Format(StringTable.TextSegment176(),
                                            strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToCsv(recordsTable, exportPath, reportName, EvalRestriction,"");
                }
                else if (xmlValues.EmailAttachmentFormat.ToLower() == StringTable.TextSegment159())
                {
                    exportPath = String.Format(StringTable.TextSegment177(),
                                           strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToExcel(recordsTable, exportPath, reportName, EvalRestriction,"");
                }
                else
                {
                    exportPath = String.Format(StringTable.TextSegment178(),
                                           strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToXml(recordsTable, exportPath, reportName, EvalRestriction,"");
                }

                
                attachFilePath = String.Format(StringTable.TextSegment179(), Path.GetDirectoryName(exportPath), Path.GetFileNameWithoutExtension(exportPath));
                String reportStatus = string.Empty;


                // The arguments are ordered as first file, second file, then zip path, matching
                // the scheduler's parameters.
                if (DashboardSendEmailScheduler(xmlValues, exportPath,attachFilePath1, attachFilePath, 
                    ref reportStatus))
                {


                    if (File.Exists(exportPath))
                        File.Delete(exportPath);

                    if (File.Exists(attachFilePath))
                        File.Delete(attachFilePath);

                    return true;
                }
                else
                    return false;


            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment180(), StringTable.TextSegment162(), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Exports up to two tables in the scheduled format and sends them together. When dtSecond
        /// has rows, it is written under reportName1, and recordsTable is always written under
        /// reportName. Both files, or one zip holding both, are mailed by
        /// DashboardSendEmailScheduler, and all three paths are deleted after a successful send.
        /// </summary>
        public bool ExportDoubleScheduler(TaskXmlDetails xmlValues,
            DataTable recordsTable, DataTable dtSecond, String reportName, String reportName1, Boolean EvalRestriction)
        {
            try
            {
                string strFinalPath = string.Empty;
                // This folder path uses a different string-table segment from the other Export*
                // methods, so it may read a different settings file.
                string applicationCommonApplicationFolder = string.Format(StringTable.LoadString408(),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.LoadString409(), StringTable.LoadString410(), StringTable.TextSegment186(), StringTable.LoadString412());

                if (!Directory.Exists(applicationCommonApplicationFolder))
                    Directory.CreateDirectory(applicationCommonApplicationFolder);

                String appCommonAppFolderXMLFile = string.Format(StringTable.LoadString413(), applicationCommonApplicationFolder);

                if (!System.IO.File.Exists(appCommonAppFolderXMLFile))
                {
                    strFinalPath = String.Format(
                       StringTable.TextSegment154(),
                       Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), StringTable.LoadString410(), StringTable.TextSegment155());
                }
                else
                {
                    System.Xml.Linq.XDocument xDoc = LoadCommonAppFolderDocument(appCommonAppFolderXMLFile);
                    IEnumerable<System.Xml.Linq.XElement> commonAppFolder = xDoc.Descendants(StringTable.LoadString415());

                    foreach (XElement commonAppFolderList in commonAppFolder)
                    {
                        try
                        {

                            strFinalPath = String.Format(
                                StringTable.LoadString414(),
                                commonAppFolderList.Element(StringTable.LoadString416()).Value, StringTable.TextSegment155());

                        }
                        catch (System.Exception exError)
                        {
                            ActiveErrorLogWriter.WriteToLog(
                                ErrFileName, StringTable.DecodeAt156812Len34(), exError.Message);
                        }
                    }
                }
                if (!Directory.Exists(strFinalPath))
                {
                    Directory.CreateDirectory(strFinalPath);
                }

                String exportPath = string.Empty;
                String exportPath1 = string.Empty;
                String attachFilePath = string.Empty;

                // A null or empty second table leaves exportPath empty, which the scheduler treats
                // as having no second attachment.
                if (dtSecond !=null && dtSecond.Rows.Count > 0)
                {
                    if (xmlValues.EmailAttachmentFormat.ToLower() == StringTable.TextSegment157())
                    {
                        exportPath = String.Format(StringTable.TextSegment176(),
                                                strFinalPath.ToString(), reportName1, DateTime.Now.ToString(StringTable.TextSegment148()));

                        ExportDatatableToCsv(dtSecond, exportPath, reportName1, EvalRestriction,"");
                    }
                    else if (xmlValues.EmailAttachmentFormat.ToLower() == StringTable.TextSegment159())
                    {
                        exportPath = String.Format(StringTable.TextSegment177(),
                                               strFinalPath.ToString(), reportName1, DateTime.Now.ToString(StringTable.TextSegment148()));

                        ExportDatatableToExcel(dtSecond, exportPath, reportName1, EvalRestriction,"");
                    }
                    else
                    {
                        exportPath = String.Format(StringTable.TextSegment178(),
                                               strFinalPath.ToString(), reportName1, DateTime.Now.ToString(StringTable.TextSegment148()));

                        ExportDatatableToXml(dtSecond, exportPath, reportName1, EvalRestriction,"");
                    }
                }
               
                // The main table is written after the optional second one, and both names use the
                // same timestamp format. Two calls in the same time unit with the same report name
                // map to the same file.
                if (xmlValues.EmailAttachmentFormat.ToLower() == StringTable.TextSegment157())
                {
                    exportPath1 = String.Format(StringTable.TextSegment176(),
                                            strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToCsv(recordsTable, exportPath1, reportName, EvalRestriction,"");
                }
                else if (xmlValues.EmailAttachmentFormat.ToLower() == StringTable.TextSegment159())
                {
                    exportPath1 = String.Format(StringTable.TextSegment177(),
                                           strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToExcel(recordsTable, exportPath1, reportName, EvalRestriction, "");
                }
                else
                {
                    exportPath1 = String.Format(StringTable.TextSegment178(),
                                           strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToXml(recordsTable, exportPath1, reportName, EvalRestriction, "");
                }


                // The zip path is derived from the main table's export, not from the second one.
                attachFilePath = String.Format(StringTable.TextSegment179(), Path.GetDirectoryName(exportPath1), Path.GetFileNameWithoutExtension(exportPath1));
                String reportStatus = string.Empty;

                // The main export is passed as the first attachment and the optional second export
                // as the second, so the main report is always attached first.
                if (DashboardSendEmailScheduler(xmlValues, exportPath1,exportPath, attachFilePath,
                     ref reportStatus))
                {


                    if (File.Exists(exportPath1))
                        File.Delete(exportPath1);
                    // File.Exists returns false for the empty path left when there was no second
                    // table, so this delete is skipped in that case.
                    if (File.Exists(exportPath))
                        File.Delete(exportPath);
                    if (File.Exists(attachFilePath))
                        File.Delete(attachFilePath);

                    return true;
                }
                else
                    return false;


            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment187(), ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Writes the table through the HTML exporter to exportPath. Before the exporter runs, it
        /// sets the shared mGlob values: log path, evaluation counter reset, license type and
        /// record limit. The exporter calls run in a fixed order: header, StartReportProcessing,
        /// data append, then EndReportProcessing. Errors are logged and not rethrown.
        /// </summary>
        private void ExportDatatableToXml(DataTable recordsTable, String exportPath, String Protectedreportname, Boolean EvalRestriction, string ManagerUserReport = "")

        {
            try
            {
                // These mGlob assignments are shared global state and must happen before
                // StartReportProcessing. Resetting EvalCounter to 0 keeps an earlier export's
                // count from carrying over into this one.
                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomHTMLExport objExcelExport = new CustomHTMLExport
                {
                    Productname = StringTable.LoadString410(),
                    ProductVersion = StringTable.ProductVersionText(),
                    InputFileName = exportPath,
                    ReportName = Protectedreportname
                };
                objExcelExport.AddReportHeader(StringTable.TextSegment139(), Protectedreportname);
                objExcelExport.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                // Together these two checks set EVAL_RECORD_COUNT to SPEvalLimit when it is
                // non-zero, and to -1 when it is zero, whatever EvalRestriction is. For example, a
                // limit of 50 gives 50. A limit of 0 with EvalRestriction true first gives 0, then
                // -1.
                if (EvalRestriction || MailSuite.Support.Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.SPEvalLimit;
                }
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                // The append must come between StartReportProcessing and EndReportProcessing.
                objExcelExport.StartReportProcessing();
                if (string.IsNullOrEmpty(ManagerUserReport))
                {
                    objExcelExport.AppendDataFromDataTable(ref recordsTable);
                }
                else
                {
                    string strKeyCol = string.Empty;
                    string strSingleColor = string.Empty;
                    string strAltColor = string.Empty;
                    string strAltRow = string.Empty;
                    // A non-empty ManagerUserReport selects the user-report layout.
                    // GetReportFormat overwrites it by reference, together with the key column and
                    // colour values, before the append uses them.
                    GetReportFormat(Protectedreportname, ref ManagerUserReport, ref strKeyCol, ref strSingleColor, ref strAltColor, ref strAltRow);
                    objExcelExport.AppendUserReportDataFromDataTable(ref recordsTable, ref ManagerUserReport, strKeyCol, strSingleColor, strAltColor, strAltRow);
                }
                objExcelExport.EndReportProcessing("");
            }
            catch (Exception exReportFormats)
            {
                // Logged with a string-table file name and swallowed, so the caller goes on to
                // mail whatever file exists.
                ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment180(), StringTable.TextSegment185(), exReportFormats.Message);
            }

        }

        /// <summary>
        /// Spreadsheet version of the XML writer, with the same mGlob setup, record limit rule and
        /// call order. It also records the table's column count in mGlob before the header is
        /// added. Errors are logged and swallowed.
        /// </summary>
        private void ExportDatatableToExcel(DataTable recordsTable, String exportPath, String Protectedreportname, bool EvalRestriction, string ManagerUserReport = "")
        {


            try
            {
                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomExcelExport objExcelExport = new CustomExcelExport
                {
                    Productname = StringTable.LoadString410(),
                    productVersion = StringTable.ProductVersionText(),
                    InputFileName = exportPath,
                    Reportname = Protectedreportname
                };
                // Set before AddReportHeader and the data append, so the exporter has the column
                // count when it lays out the sheet.
                mGlob.ExcelColumnCount = recordsTable.Columns.Count;
                objExcelExport.AddReportHeader(StringTable.TextSegment139(), Protectedreportname);
                objExcelExport.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                if (EvalRestriction || MailSuite.Support.Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.SPEvalLimit;
                }
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                objExcelExport.StartReportProcessing();
                if (String.IsNullOrEmpty(ManagerUserReport))
                {

                    objExcelExport.AppendDataFromDataTable(recordsTable);

                }
                else
                {
                    string strKeyCol = string.Empty;
                    string strSingleColor = string.Empty;
                    string strAltColor = string.Empty;
                    string strAltRow = string.Empty;
                    GetReportFormat(Protectedreportname, ref ManagerUserReport, ref strKeyCol, ref strSingleColor, ref strAltColor, ref strAltRow);
                    objExcelExport.AppendUserReportDataFromDataTable(recordsTable, ManagerUserReport, strKeyCol, strSingleColor, strAltColor, strAltRow);
                }
                objExcelExport.EndReportProcessing("");
            }
            catch (Exception exReportFormats)
            {
                ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment180(), StringTable.TextSegment184(), exReportFormats.Message);
            }
        }

        /// <summary>
        /// CSV version of the same export sequence, with identical mGlob setup, record limit rule
        /// and user-report branch. Errors are logged and swallowed.
        /// </summary>
        private void ExportDatatableToCsv(DataTable recordsTable, String exportPath, String Protectedreportname, Boolean EvalRestriction, string ManagerUserReport = "")

        {
            try
            {
                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomCSVExport objExcelExport = new CustomCSVExport
                {
                    Productname = StringTable.LoadString410(),
                    ProductVersion = StringTable.ProductVersionText(),
                    InputFileName = exportPath,
                    ReportName = Protectedreportname
                };
                objExcelExport.AddReportHeader(StringTable.TextSegment139(), Protectedreportname);
                objExcelExport.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                if (EvalRestriction || MailSuite.Support.Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.SPEvalLimit;
                }
                if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
                {
                    mGlob.EVAL_RECORD_COUNT = -1;
                }
                objExcelExport.StartReportProcessing();
                if (String.IsNullOrEmpty(ManagerUserReport))
                {
                    objExcelExport.AppendDataFromDatatable(ref recordsTable);
                }
                else
                {
                    string strKeyCol = string.Empty;
                    string strSingleColor = string.Empty;
                    string strAltColor = string.Empty;
                    string strAltRow = string.Empty;
                    GetReportFormat(Protectedreportname, ref ManagerUserReport, ref strKeyCol, ref strSingleColor, ref strAltColor, ref strAltRow);
                    objExcelExport.AppendUserReportDataFromDatatable(ref recordsTable, ref ManagerUserReport, strKeyCol, strSingleColor, strAltColor, strAltRow);
                }
                objExcelExport.EndReportProcessing("");
            }
            catch (Exception exReportFormats)
            {
                ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment180(), StringTable.TextSegment183(), exReportFormats.Message);
            }
        }

        /// <summary>
        /// Fills the layout values for a user report from string-table constants keyed on the
        /// report name. The key column, single colour and a default ManagerUserReport are always
        /// set. Alternate colour and alternate row are set only for the five recognised names. Two
        /// of those names also replace ManagerUserReport with a second layout value.
        /// </summary>
        private void GetReportFormat(string Protectedreportname, ref string ManagerUserReport, ref string strKeyCol, ref string strSingleColor, ref string strAltColor, ref string strAltRow)
        {

            try
            {
                // These three values are set before the name checks, so an unrecognised report
                // still gets the defaults. Its alternate colour and row keep the caller's values,
                // which are empty in every caller here.
                strKeyCol = StringTable.TextSegment126();
                strSingleColor = StringTable.TextSegment127();
                ManagerUserReport = StringTable.LoadString345();

                // Report names are compared exactly and case-sensitively against string-table
                // values, and the first match wins.
                if (Protectedreportname == StringTable.TextSegment128())
                {
                    strAltColor = StringTable.TextSegment129();
                    strAltRow = StringTable.TextSegment130();
                }
                else if (Protectedreportname == StringTable.SecondFormatReportName())
                {
                    strAltColor = StringTable.TextSegment129();
                    strAltRow = StringTable.TextSegment131();
                    ManagerUserReport = StringTable.TextSegment132();
                }
                else if (Protectedreportname == StringTable.ThirdFormatReportName())
                {
                    strAltColor = StringTable.TextSegment133();
                    strAltRow = StringTable.TextSegment131();
                    ManagerUserReport = StringTable.TextSegment132();
                }
                else if (Protectedreportname == StringTable.TextSegment134())
                {
                    // The last two recognised reports share one alternate colour and have an empty
                    // alternate row value.
                    strAltColor = StringTable.TextSegment135();
                    strAltRow = "";
                }
                else if (Protectedreportname == StringTable.TextSegment136())
                {
                    strAltColor = StringTable.TextSegment135();
                    strAltRow = "";
                }

            }
            catch (Exception exReportFormats)
            {
                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment138(), exReportFormats.Message);
            }
        }

        /// <summary>
        /// Loads the folder settings file into an XDocument. DTDs are ignored and no XmlResolver is
        /// set, so no external document is fetched while reading. The reader is disposed when Load
        /// returns, and a malformed file throws to the caller's catch.
        /// </summary>
        private static XDocument LoadCommonAppFolderDocument(string xmlFilePath)
        {
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(xmlFilePath, settings))
            {
                return XDocument.Load(reader);
            }
        }

        /// <summary>
        /// Same as SendEmail, with three differences. The server name always comes from the string
        /// table, whatever the caller passes. A ProfileManager credential, port 587 and SSL are
        /// always used, with no port-25 retry. Failures are logged under different string-table
        /// messages. ReportStatus is still always set in finally.
        /// </summary>
        public bool SendEmailtoOwner(string sender, string recipients, string subject, string body,
                    string attachmentFormat, string smtpServerName, string attachmentPath, bool IsZipNeeded, string ZipfilePathName,
            ref string ReportStatus, string SenderDisplayName)
        {
            string strSmtpServerName = string.Empty;
            MailMessage message;
            Attachment data;

            bool isSuccess = false;
            string rptStatus = string.Empty;
            char[] delimiterChars = { ';' };


            bool isIncluded = false;
            // This overwrites the smtpServerName argument, so the caller's value is never used.
            // The empty check below applies only to this string-table value.
            smtpServerName = StringTable.TextSegment164();
            try
            {

                string strEmailBodyHTML = StringTable.TextSegment165();
                string strEmailBodyText = (System.Environment.NewLine + System.Environment.NewLine
                                   + System.Environment.NewLine + StringTable.TextSegment166());
                isIncluded = false;

                if (string.IsNullOrEmpty(smtpServerName))
                    smtpServerName = StringTable.TextSegment167();

                strSmtpServerName = smtpServerName;
                if (!string.IsNullOrEmpty(strSmtpServerName))
                {
                    message = new MailMessage();
                    if (!string.IsNullOrEmpty(SenderDisplayName))
                        message.From = new MailAddress(sender, SenderDisplayName);
                    else
                        message.From = new MailAddress(sender, sender);

                    foreach (string recipient in recipients.Split(delimiterChars))
                    {
                        if (!string.IsNullOrEmpty(recipient))
                            message.To.Add(recipient);
                    }

                    message.Subject = subject;
                    AlternateView avHtml = AlternateView.CreateAlternateViewFromString(body +
                                        strEmailBodyText, null, StringTable.TextSegment168());

                    AlternateView avText = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, StringTable.TextSegment169()) + strEmailBodyHTML,
                                    null, StringTable.TextSegment170());

                    message.AlternateViews.Add(avHtml);
                    message.AlternateViews.Add(avText);
                    message.Body = body;


                    //Condition for Compression - STARTS
                    if (IsZipNeeded == true)
                    {
                        isIncluded =ZipFilesAndFolders(attachmentPath, ZipfilePathName);
                    }
                    if (isIncluded == true)
                    {
                        data = new Attachment(ZipfilePathName);
                    }
                    else
                    {
                        data = new Attachment(attachmentPath);
                    }

                    //Condition for Compression - END

                    message.Attachments.Add(data);
                    try
                    {

                        if (String.IsNullOrEmpty(MailSuite.Support.Valuestore.EmailUserName))
                        {
                            string strEmailFrom = "";
                            string strSMTPServer = "";
                            string strEmailUserName = "";
                            if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref strSMTPServer, ref strEmailFrom, ref strEmailUserName))
                                MailSuite.Support.Valuestore.EmailUserName = strEmailUserName;
                        }

                        SmtpClient client = new SmtpClient(strSmtpServerName) { UseDefaultCredentials = false };
                        // The credential is requested even when EmailUserName is still empty after
                        // the settings lookup. Whatever ProfileManager returns for that name is
                        // used.
                        var n = new ProfileManager().GetNetworkCredential(MailSuite.Support.Valuestore.EmailUserName);
                        client.Credentials = new NetworkCredential(n.UserName, n.Password);
                        client.DeliveryMethod = SmtpDeliveryMethod.Network;
                        client.Port = 587;

                        client.EnableSsl = true;
                        // A single send attempt. An AuthenticationException here is handled by the
                        // general Exception handler below and gives false.
                        client.Send(message);


                        isSuccess = true;
                        data.Dispose();
                        message.Attachments.Clear();

                    }

                    catch (SmtpFailedRecipientsException ec)
                    {
                        isSuccess = false;
                        ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment171(), ec.Message);
                        rptStatus = StringTable.TextSegment172();

                        for (int i = 0; i <= ec.InnerExceptions.Length - 1; i++)
                        {
                            ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment173() + ec.InnerExceptions[i].FailedRecipient, ec.Message);
                            rptStatus = rptStatus + Environment.NewLine + ec.InnerExceptions[i].FailedRecipient;
                        }

                    }
                    catch (SmtpException ex)
                    {
                        isSuccess = false;
                        rptStatus += ex.Message;
                        ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment171(), ex.Message);

                    }

                    catch (Exception ex)
                    {
                        isSuccess = false;
                        rptStatus += ex.Message;
                        ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment174(), ex.Message);

                    }


                }
                else
                {
                    rptStatus += StringTable.TextSegment175();
                    ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment174(), StringTable.TextSegment175());
                    isSuccess = false;
                }


            }
            catch (Exception ex)
            {
                isSuccess = false;
                rptStatus += ex.Message;
                ActiveErrorLogWriter.WriteToLog(ErrFileName, StringTable.TextSegment174(), rptStatus);
            }
            finally
            {
                ReportStatus = rptStatus;
            }
            return isSuccess;
        }

        /// <summary>
        /// Owner version of ExporttoLocal: same folder resolution, format choice and cleanup, but
        /// mailed through SendEmailtoOwner. Because of that, the smtpServername argument has no
        /// effect on the send.
        /// </summary>
        public  bool ExportOwnertoLocal(DataTable recordsTable, String extension, String senderName, String recipient,
          String subject, String body, String attachmentFormat, String smtpServername, Boolean isZip, String reportName, bool EvalRestriction, String ManagerUserReport="")
        {
            try
            {
            string strFinalPath = string.Empty;
            string applicationCommonApplicationFolder = string.Format(StringTable.LoadString408(),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.LoadString409(), StringTable.LoadString410(), StringTable.LoadString411(), StringTable.LoadString412());

            if (!Directory.Exists(applicationCommonApplicationFolder))
                Directory.CreateDirectory(applicationCommonApplicationFolder);

            String appCommonAppFolderXMLFile = string.Format(StringTable.LoadString413(), applicationCommonApplicationFolder);

            if (!System.IO.File.Exists(appCommonAppFolderXMLFile))
            {
                strFinalPath = String.Format(
                   StringTable.TextSegment154(),
                   Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), StringTable.LoadString410(),StringTable.TextSegment155());
            }
            else
            {
                    System.Xml.Linq.XDocument xDoc = LoadCommonAppFolderDocument(appCommonAppFolderXMLFile);
                    IEnumerable<System.Xml.Linq.XElement> commonAppFolder = xDoc.Descendants(StringTable.LoadString415());

                foreach (XElement commonAppFolderList in commonAppFolder)
                {
                    try
                    {

                        strFinalPath = String.Format(
                            StringTable.LoadString414(),
                            commonAppFolderList.Element(StringTable.LoadString416()).Value, StringTable.TextSegment155());

                    }
                    catch (System.Exception exError)
                    {
                        ActiveErrorLogWriter.WriteToLog(
                            StringTable.TextSegment156(), StringTable.DecodeAt156812Len34(), exError.Message);
                    }
                }
            }
            if (!Directory.Exists(strFinalPath))
            {
                Directory.CreateDirectory(strFinalPath);
            }
            String exportPath = string.Empty;
                String attachFilePath = string.Empty;
               
                if (extension.ToLower() == StringTable.TextSegment157())
                {
                    exportPath = String.Format(StringTable.TextSegment176(),
                                            strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToCsv(recordsTable, exportPath, reportName, EvalRestriction,ManagerUserReport);
                }
                else if (extension.ToLower() == StringTable.TextSegment159())
                {
                    exportPath = String.Format(StringTable.TextSegment177(),
                                           strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToExcel(recordsTable, exportPath, reportName, EvalRestriction, ManagerUserReport);
                }
                else
                {
                    exportPath = String.Format(StringTable.TextSegment178(),
                                           strFinalPath.ToString(), reportName, DateTime.Now.ToString(StringTable.TextSegment148()));

                    ExportDatatableToXml(recordsTable, exportPath, reportName, EvalRestriction,ManagerUserReport);
                }


                attachFilePath = String.Format(StringTable.TextSegment179(), Path.GetDirectoryName(exportPath), Path.GetFileNameWithoutExtension(exportPath));
                String reportStatus = string.Empty;


                // senderName is passed as both sender address and display name. The files are
                // deleted only after a true result.
                if (SendEmailtoOwner(senderName, recipient, subject, body,
                    extension, smtpServername, exportPath, isZip,
                    attachFilePath, ref reportStatus, senderName))
                {


                    if (File.Exists(exportPath))
                        File.Delete(exportPath);

                    if (File.Exists(attachFilePath))
                        File.Delete(attachFilePath);

                    return true;
                }
                else
                    return false;



            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(StringTable.TextSegment180(), StringTable.TextSegment162(), ex.Message);
                return false;
            }
        }
    }
}
