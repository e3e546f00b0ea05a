/*
 * Builds report files from data tables, can render a chart to PNG, and mails the results over
 * SMTP. ExporttoLocal and ExportDataTable pick an export folder from settings.xml or a
 * common-documents default. They write each table through ExportCSV, WriteToXlsxFile or
 * WriteToHtmlFile, then call SendEmail with a main file, an optional second file and a zip path.
 * SendEmail either zips both files via ZipFilesAndFolders or attaches them directly, returning
 * failure text through a ref string. ZipFilesAndFolders recurses through AddFilesAndFolder, which
 * needs the zipRootPath field set first to turn full paths into entry names for AddFileToZip.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using Pelvera.Office.Application.Logging;

namespace ReportEmailExport
{
    partial class ReportEmailSender
    {
        /// <summary>
        /// Base folder for the item currently being zipped. ZipFilesAndFolders sets it before each
        /// top-level item, and AddFilesAndFolder strips it plus one separator from every file path
        /// to get the entry name.
        /// </summary>
        private string zipRootPath = string.Empty;
        /// <summary>
        /// Source tag written with every error-log entry from this class.
        /// </summary>
        private string logSource = "DashboardEmailFile";
        /// <summary>
        /// Returns true only when SmtpClient.Send completes; every failure path leaves it false and
        /// puts a reason in ReportStatus. With zipping requested and the zip built, it sends one
        /// zip attachment. Otherwise it attaches attachmentPath, plus chartPath when that is
        /// non-empty. Each of the three branches has its own try, so an SMTP failure is reported
        /// per branch rather than by the outer catch.
        /// </summary>
        public bool SendEmail(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath, string chartPath, bool IsZipNeeded, string ZipfilePathName, ref string ReportStatus, string SenderDisplayName)
        {
            string proxyServer = string.Empty;
            System.Net.Mail.MailMessage newEmail;
            System.Net.Mail.Attachment attachmentEmail;
            System.Net.Mail.Attachment attachmentEmail1;
            System.Net.Mail.SmtpClient smtpMailClient;
            bool IsMailSent = false;
            string msgStatus = string.Empty;	
            // Recipients arrive as one semicolon-separated string.
            var mDelimiter = ';';
            // Picks which attachment branch runs below.
            bool isZipBuilt;
            try
            {
                string prodRegards = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v4.0. Please visit </span><a href=\"http://www.product-updates.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">www.product-updates.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
                string prodRegardsText = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically generated mail from Pelvera Office 365 Management Suite v4.0. Please visit www.product-updates.example for updates and more products.";
                // Stays false unless IsZipNeeded is set and ZipFilesAndFolders reports success, so
                // a failed zip falls back to plain attachments.
                isZipBuilt = false;
                // An empty server name is replaced, so the value handed to SmtpClient below is
                // never empty.
                if (string.IsNullOrEmpty(smtpServerName))
                {
                    smtpServerName = "Default";
                }
                proxyServer = smtpServerName;
                if (!string.IsNullOrEmpty(proxyServer))
                {
                    newEmail = new System.Net.Mail.MailMessage();
                    // Without a display name the address itself is shown as the sender name.
                    if (!string.IsNullOrEmpty(SenderDisplayName))
                        newEmail.From = new System.Net.Mail.MailAddress(sender, SenderDisplayName);
                    else
                        newEmail.From = new System.Net.Mail.MailAddress(sender, sender);
                    foreach (string recip in recipients.Split(mDelimiter))
                    {
                        if (!string.IsNullOrEmpty(recip))
                        {
                            newEmail.To.Add(recip);
                        }
                    }
                    newEmail.Subject = subject;

                    // The plain-text view gets the body plus a text footer. The HTML view gets the
                    // same body with line breaks turned into <br /> plus an HTML footer. For
                    // example, "Hi\r\nAll" becomes "Hi<br />All".
                    var textView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(body + prodRegardsText, null, "text/plain");
                    string htmlBody = body.Replace(System.Environment.NewLine, "<br />");
                    var htmlView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(htmlBody + prodRegards, null, "text/html");
                    newEmail.AlternateViews.Add(textView);
                    newEmail.AlternateViews.Add(htmlView);
                    // Body holds the raw text without either footer; the footers appear only in
                    // the alternate views.
                    newEmail.Body = body;
                    if (IsZipNeeded)
                        isZipBuilt = ZipFilesAndFolders(attachmentPath, chartPath, ZipfilePathName);

                    if (isZipBuilt)
                    {
                        // The zip holds both report files, so it is the only attachment on this
                        // path.
                        attachmentEmail = new System.Net.Mail.Attachment(ZipfilePathName);
                        newEmail.Attachments.Add(attachmentEmail);
                        try
                        {
                            // The client is built from the host name alone, so the library's
                            // default port and settings apply.
                            smtpMailClient = new System.Net.Mail.SmtpClient(proxyServer);
                            smtpMailClient.Send(newEmail);
                            IsMailSent = true;
                            smtpMailClient = null;
                            // The attachment is disposed after a successful send; on a failed send
                            // it is not disposed here.
                            attachmentEmail.Dispose();
                            newEmail.Attachments.Clear();
                        }
                        catch (System.Net.Mail.SmtpFailedRecipientsException ex)
                        {
                            // This catch must precede the SmtpException one, because
                            // SmtpFailedRecipientsException derives from it and would otherwise
                            // never be reached.
                            IsMailSent = false;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - SMTPException", ex.Message);
                            // Plain assignment rather than +=, so the status becomes the header
                            // followed by one failed recipient per line. For example, two failures
                            // give the header, then a newline and the first address, then a
                            // newline and the second.
                            msgStatus = "Failed to deliver message to following recipients." ;
                            for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                msgStatus = msgStatus + System.Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                            }
                        }
                        catch (System.Net.Mail.SmtpException ex)
                        {
                            IsMailSent = false;
                            msgStatus += ex.Message;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - SMTPException", ex.Message);
                        }
                        catch (System.Exception ex)
                        {
                            IsMailSent = false;
                            msgStatus += ex.Message;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail", ex.Message);
                        }
                    }
                    else
                    {
                        // Fallback path: zipping was not requested or did not succeed, so the
                        // report file is attached as it is.
                        attachmentEmail = new System.Net.Mail.Attachment(attachmentPath);
                        newEmail.Attachments.Add(attachmentEmail);
                        // The chart or second report is attached only when a path was given.
                        // ExporttoLocal passes an empty path when there is no chart, and
                        // ExportDataTable does so when there is no second table.
                        if (!string.IsNullOrEmpty(chartPath))
                        {
                            attachmentEmail1 = new System.Net.Mail.Attachment(chartPath);
                            newEmail.Attachments.Add(attachmentEmail1);
                            try
                            {
                                smtpMailClient = new System.Net.Mail.SmtpClient(proxyServer);
                                smtpMailClient.Send(newEmail);
                                IsMailSent = true;
                                smtpMailClient = null;
                                attachmentEmail.Dispose();
                                attachmentEmail1.Dispose();
                                newEmail.Attachments.Clear();
                            }
                            catch (System.Net.Mail.SmtpFailedRecipientsException ex)
                            {
                                IsMailSent = false;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - SMTPException", ex.Message);
                                msgStatus = "Failed to deliver message to following recipients.";
                                for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                    msgStatus = msgStatus + System.Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                                }
                            }
                            catch (System.Net.Mail.SmtpException ex)
                            {
                                IsMailSent = false;
                                msgStatus += ex.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - SMTPException", ex.Message);
                            }
                            catch (System.Exception ex)
                            {
                                IsMailSent = false;
                                msgStatus += ex.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail", ex.Message);
                            }
                        }
                        else
                        {
                            // Single-attachment send, with the same three-level error handling as
                            // above.
                            try
                            {
                                smtpMailClient = new System.Net.Mail.SmtpClient(proxyServer);
                                smtpMailClient.Send(newEmail);
                                IsMailSent = true;
                                smtpMailClient = null;
                                attachmentEmail.Dispose();
                                newEmail.Attachments.Clear();
                            }
                            catch (System.Net.Mail.SmtpFailedRecipientsException ex)
                            {
                                IsMailSent = false;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - SMTPException", ex.Message);
                                msgStatus = "Failed to deliver message to following recipients.";
                                for (int i = 0; i <= ex.InnerExceptions.Length - 1; i++)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                                    msgStatus = msgStatus + System.Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                                }
                            }
                            catch (System.Net.Mail.SmtpException ex)
                            {
                                IsMailSent = false;
                                msgStatus += ex.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail - SMTPException", ex.Message);
                            }
                            catch (System.Exception ex)
                            {
                                IsMailSent = false;
                                msgStatus += ex.Message;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail", ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    msgStatus += "SMTP Server name is not set." ;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail", "SMTP Server name is not set.");
                    IsMailSent = false;
                }
            }
            catch (Exception _ex)
            {
                IsMailSent = false;
                msgStatus += _ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendEmail", msgStatus);
            }
            finally
            {
                // Runs on every path, so the caller always receives the accumulated status. After
                // a successful send it is empty.
                ReportStatus = msgStatus;
            }
            return IsMailSent;
        }
       
        /// <summary>
        /// Packs up to two files or folders into one package at zipFilePath. It returns true once
        /// every item has been visited. Errors inside AddFilesAndFolder and AddFileToZip are logged
        /// there and do not turn the result false; only a failure to open, flush or close the
        /// package does.
        /// </summary>
        public bool ZipFilesAndFolders(string itemToZip1, string itemToZip2,  string zipFilePath )
        {
            var mDelimiter = ';';
            bool mStatus;
            string itemToZip = string.Empty;

            // Both items are joined with ';' so the loop below can treat one or two items the same
            // way.
            if(!string.IsNullOrEmpty(itemToZip2))
            {
               itemToZip =  itemToZip1 + ";" + itemToZip2;

            }
            else
            {
                itemToZip = itemToZip1;
            }
          

            System.IO.Packaging.Package zipFilePackage = null;
             try
            {
                 mStatus = false;
                // An existing zip is removed first so OpenOrCreate starts from an empty package.
                // If the delete fails, the error is logged and Open proceeds on the existing file.
                if(!string.IsNullOrEmpty(zipFilePath))
                {
                    try
                    {
                        if(File.Exists(zipFilePath))
                            File.Delete(zipFilePath);
                    }
                    catch(Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ZipFilesAndFolders", ex.Message);
                    }
                }
                // The package stays open while every part is added and is closed only after the
                // loop. An exception before Close skips it and goes straight to the catch.
                zipFilePackage = System.IO.Packaging.Package.Open(zipFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
              
                foreach (string s in itemToZip.Split(mDelimiter))
                {
                    // Names that are neither an existing folder nor an existing file are silently
                    // skipped, including the empty string when only one item was given.
                    if (System.IO.Directory.Exists(s))
                    {
                        // For a folder, entries keep paths relative to the folder itself. For
                        // example, root C:\Exp and file C:\Exp\a.csv give entry "a.csv".
                        zipRootPath = s;
                        AddFilesAndFolder(s, zipFilePackage);
                    }
                    else if (System.IO.File.Exists(s))
                    {
                        // For a single file the root is its parent folder, so the entry name is
                        // just the file name.
                        System.IO.FileInfo fileinfo = new System.IO.FileInfo(s);
                        zipRootPath = fileinfo.Directory.FullName;
                        AddFilesAndFolder(s, zipFilePackage);
                    }
                }
                mStatus = true;
                // Flush writes pending part data before Close releases the file, which SendEmail
                // then attaches.
                zipFilePackage.Flush();
                zipFilePackage.Close();
                zipFilePackage = null;
             }
             catch ( Exception _Zip)
             {
                 mStatus = false;
                 ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ZipFilesAndFolders", _Zip.Message);
             }
            return mStatus;
        }
        /// <summary>
        /// Recursively adds a file, or every file under a folder, to the package. Entry names are
        /// built relative to zipRootPath, which must already hold a prefix of itemToZip. Any error
        /// is logged and swallowed, so one bad item does not stop the others.
        /// </summary>
        public void AddFilesAndFolder(string itemToZip, System.IO.Packaging.Package zipFilePackage)
        {
            string parentPath = string.Empty;
            try
            {
                if (System.IO.Directory.Exists(itemToZip))
                {
                    // Files of this folder are added before subfolders are descended into.
                    if (System.IO.Directory.GetFiles(itemToZip).Length > 0)
                    {
                        foreach (string strFile in System.IO.Directory.GetFiles(itemToZip))
                        {
                            // Worked example: zipRootPath "C:\Exp" has length 6, so for
                            // "C:\Exp\a.csv" (length 12) Substring(7, 5) yields "a.csv". Files in
                            // subfolders keep their subfolder prefix, because zipRootPath is not
                            // changed during recursion.
                            parentPath = strFile.Substring(zipRootPath.Length+1 , strFile.Length - zipRootPath.Length-1);
                            AddFileToZip(parentPath , strFile, zipFilePackage );

                        }
                    }
                    if (System.IO.Directory.GetDirectories(itemToZip).Length > 0)
                    {
                        foreach (string str in System.IO.Directory.GetDirectories(itemToZip))
                        {
                            // Recursion reuses the same root, so nested files get names relative
                            // to the top-level folder.
                            AddFilesAndFolder(str ,  zipFilePackage);                            
                        }
                    }
                }
                else if (System.IO.File.Exists(itemToZip))
                {
                    parentPath = itemToZip.Substring(zipRootPath.Length + 1, itemToZip.Length - zipRootPath.Length - 1);
                    AddFileToZip(parentPath, itemToZip,  zipFilePackage);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AddFilesAndFolder", ex.Message);
            }
        }
        /// <summary>
        /// Writes one file into the package as a compressed part named after zipPath. A part with
        /// the same name is replaced, and any error is logged rather than thrown.
        /// </summary>
        public void AddFileToZip(string zipPath , string sourceFilePath ,System.IO.Packaging.Package zipFilePackage )
        {
            string str2 = string.Empty;
            string str1 = string.Empty;
            try
            {
                // Spaces become underscores before the part URI is built. For example, "My
                // Report.csv" is stored as "My_Report.csv".
                if (zipPath.Contains(" "))
                { str2 = zipPath.Replace(" ", "_"); }
                else
                { str2 = zipPath; }
                Uri uri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(str2, UriKind.Relative));
                // Deleting an existing part first lets CreatePart succeed when the same name is
                // added twice.
                if (zipFilePackage.PartExists(uri))
                {
                    zipFilePackage.DeletePart(uri);
                }
                // Content type: .xml, .jpeg, .tiff and .xls get their own types. .png, .pdf, .doc,
                // .docx, .ppt, .txt, .rtf and .gif keep "application/zip". Every other extension,
                // such as .csv, .xlsx or .html, falls to "application/octet-stream". ToLower makes
                // ".PNG" match ".png".
                str1 = "application/zip";
                switch (System.IO.Path.GetExtension(sourceFilePath).ToLower())
                {
                    case ".xml": str1 = "text/xml"; break;
                    case ".jpeg": str1 = "image/jpeg"; break;
                    case ".tiff": str1 = "image/tiff"; break;
                    case ".xls": str1 = "text/richtext"; break;
                    case ".png": break;
                    case ".pdf": break;
                    case ".doc": break;
                    case ".docx": break;
                    case ".ppt": break;
                    case ".txt": break;
                    case ".rtf": break;
                    case ".gif": break; 
                    default: str1 = "application/octet-stream"; break;
                }
                System.IO.Packaging.PackagePart part = zipFilePackage.CreatePart(uri, str1, System.IO.Packaging.CompressionOption.Normal);
                // The whole file is read into memory and written to the part's stream in one call.
                byte[] contentSource = File.ReadAllBytes(sourceFilePath);
                part.GetStream().Write(contentSource, 0, contentSource.Length);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AddFileToZip", ex.Message);
            }
        }
      
        /// <summary>
        /// Writes recordsTable as CSV, XLSX or HTML, saves an optional chart image, mails both via
        /// SendEmail, and shows the outcome in a message box. Returns true only when the mail was
        /// sent; the generated files are then deleted. On failure they stay in the export folder.
        /// chartType is used only as the chart file's name suffix.
        /// </summary>
        public bool ExporttoLocal(DataTable recordsTable, Chart chrtFirst, string chartType,string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip,string reportName, bool EvalRestriction)
        {
           
            try
            {
                var mOutputPath = string.Empty;
                // The config folder under CommonApplicationData is created if missing, even though
                // only the settings file inside it is read.
                string mconfigpath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "4x", "Config");
                if (!Directory.Exists(mconfigpath))
                {
                    Directory.CreateDirectory(mconfigpath);
                }
                string mFilePath1 = string.Format(@"{0}\settings.xml", mconfigpath);
                // Without settings.xml the export folder defaults to an Export subfolder under
                // CommonDocuments.
                if (!File.Exists(mFilePath1))
                {
                    mOutputPath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");

                }
                else
                {
                    // Each AppdataFolder element overwrites the path, so the last one wins. An
                    // element without Location throws inside the inner try and is only logged.
                    // With no such element the path stays empty, and CreateDirectory below throws
                    // into the outer catch, which returns false.
                    var document1 = System.Xml.Linq.XDocument.Load(mFilePath1);
                    var OutputData = document1.Descendants("AppdataFolder");
                    foreach (var epath in OutputData)
                    {
                        try
                        {
                            mOutputPath = string.Format(@"{0}\{1}", epath.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                if (!Directory.Exists(mOutputPath))
                {
                    Directory.CreateDirectory(mOutputPath);
                }

                var tempPath = string.Empty;
                if (chrtFirst != null)
                {
                    // The chart file is named "<report>_Chart" plus chartType, for example
                    // "Sizes_Chart.png" for ".png". The content is always PNG whatever the suffix
                    // says.
                    tempPath = string.Format(@"{0}\{1}_Chart{2}", mOutputPath, reportName, chartType);
                    try
                    {
                        // The bitmap is 40 pixels wider and taller than the chart's rendered size
                        // at 96 DPI. For example, a 600x400 chart gives a 640x440 image. A chart
                        // not yet laid out has zero size here.
                        var RenderBitmap1 = new System.Windows.Media.Imaging.RenderTargetBitmap((int)chrtFirst.ActualWidth + 40,
                            (int)chrtFirst.ActualHeight + 40, 96, 96, System.Windows.Media.PixelFormats.Default);
                        RenderBitmap1.Render(chrtFirst);

                        using (var OutStream1 = new FileStream(tempPath, FileMode.Create))
                        {
                            var BitEncoder1 = new System.Windows.Media.Imaging.PngBitmapEncoder();

                            BitEncoder1.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(RenderBitmap1));
                            BitEncoder1.Save(OutStream1);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ExporttoLocal", ex.Message);
                    }

                }
                var graphFilePath = string.Empty;

                // Any extension other than ".csv" or ".xlsx" produces an HTML file.
                if (extension == ".csv")
                {
                    // The file name is the report name plus a second-resolution timestamp, for
                    // example "<out>\Sizes_<timestamp>.csv".
                    graphFilePath = string.Format(@"{0}\{1}_{2}.csv", mOutputPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    ExportCSV(recordsTable, graphFilePath,reportName,EvalRestriction);
                }
                else if (extension == ".xlsx")
                {
                    graphFilePath = string.Format(@"{0}\{1}_{2}.xlsx", mOutputPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToXlsxFile(recordsTable, graphFilePath,reportName,EvalRestriction);
                }
                else
                {
                    graphFilePath = string.Format(@"{0}\{1}_{2}.html", mOutputPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHtmlFile(recordsTable, graphFilePath,reportName,EvalRestriction);
                }

                // The zip sits beside the report with the same base name and a .zip extension.
                string zipFileName = string.Format(@"{0}\{1}.zip", Path.GetDirectoryName(graphFilePath), Path.GetFileNameWithoutExtension(graphFilePath));
                string message = string.Empty;
                // The sender address doubles as the display name. If the render above failed,
                // tempPath still names a chart file that may not exist.
                var flagStatus = SendEmail(senderName, recipient, subject, body, extension, smtpServername, graphFilePath, tempPath, isZip, zipFileName, ref message,senderName);
                if(flagStatus)
                {
                    MessageBox.Show("E-mail sent successfully", "Send Mail", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Generated files are removed only after a successful send.
                    if (File.Exists(graphFilePath))
                        File.Delete(graphFilePath);
                    if (File.Exists(tempPath))
                        File.Delete(tempPath);
                    if (File.Exists(zipFileName))
                        File.Delete(zipFileName);
                    System.Threading.Thread.Sleep(500);
                    return true;
                }
                else
                {
                    MessageBox.Show(message, "Send Mail", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
             
              
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ExportToLocal", ex.Message);
                return false;
            }        
        }
        /// <summary>
        /// Like ExporttoLocal, but sends two tables instead of a chart. dtSecond, when it has rows,
        /// is written first and passed to SendEmail as the second attachment. recordsTable is
        /// always written and is the main attachment. Report names may carry "@" followed by a day
        /// count. Only the part before "@" is used in file names, while the full name goes to the
        /// writers.
        /// </summary>
        public bool ExportDataTable(DataTable recordsTable, DataTable dtSecond, string extension , string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName, string reportName1 , bool EvalRestriction)
        {
            try
            {
                string mOutputPath = string.Empty;
                string mconfigpath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "4x", "Config");
                if (!Directory.Exists(mconfigpath))
                {
                    Directory.CreateDirectory(mconfigpath);
                }
                string mFilePath1 = string.Format(@"{0}\settings.xml", mconfigpath);
                if (!File.Exists(mFilePath1))
                {
                    mOutputPath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");

                }
                else
                {
                    var document1 = System.Xml.Linq.XDocument.Load(mFilePath1);
                    var OutputData = document1.Descendants("AppdataFolder");
                    foreach (var epath in OutputData)
                    {
                        try
                        {
                            mOutputPath = string.Format(@"{0}\{1}", epath.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                if (!Directory.Exists(mOutputPath))
                {
                    Directory.CreateDirectory(mOutputPath);
                }

                var graphFilePath = string.Empty;
                // A null or empty second table leaves graphFilePath empty, so SendEmail attaches
                // or zips only the main file.
                if (dtSecond != null && dtSecond.Rows.Count > 0)
                {
                    if (extension == ".csv")
                    {
                        var secondreort = string.Empty;
                        // For example, "List of Groups@7" gives a file named "List of
                        // Groups_<timestamp>". The writer still receives "List of Groups@7" so it
                        // can show the day count.
                        if (reportName1.Contains('@'))
                        {
                            secondreort = reportName1.Split('@').First();
                            graphFilePath = string.Format(@"{0}\{1}_{2}.csv", mOutputPath, secondreort, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        }
                        else
                        {
                            graphFilePath = string.Format(@"{0}\{1}_{2}.csv", mOutputPath, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        }
                        ExportCSV(dtSecond, graphFilePath,reportName1, EvalRestriction);
                    }
                    else if (extension == ".xlsx")
                    {
                        var secondreort = string.Empty;
                        if (reportName1.Contains('@'))
                        {
                            secondreort = reportName1.Split('@').First();
                            graphFilePath = string.Format(@"{0}\{1}_{2}.xlsx", mOutputPath, secondreort, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        }
                        else
                        {
                            graphFilePath = string.Format(@"{0}\{1}_{2}.xlsx", mOutputPath, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        }
                        WriteToXlsxFile(dtSecond, graphFilePath,reportName1, EvalRestriction);
                    }
                    else
                    {
                        var secondreort = string.Empty;
                        if (reportName1.Contains('@'))
                        {
                            secondreort = reportName1.Split('@').First();
                            graphFilePath = string.Format(@"{0}\{1}_{2}.html", mOutputPath, secondreort, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        }
                        else
                        {
                            graphFilePath = string.Format(@"{0}\{1}_{2}.html", mOutputPath, reportName1, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        }
                        WriteToHtmlFile(dtSecond, graphFilePath,reportName1, EvalRestriction);
                    }
                }
                var output2Path = string.Empty;
                // Same naming rule for the main report as for the second one above.
                if (extension == ".csv")
                {
                    var firstreport = string.Empty;
                    if (reportName.Contains('@'))
                    {
                        firstreport = reportName.Split('@').First();
                        output2Path = string.Format(@"{0}\{1}_{2}.csv", mOutputPath, firstreport, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }
                    else
                    {
                        output2Path = string.Format(@"{0}\{1}_{2}.csv", mOutputPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }
                    ExportCSV(recordsTable, output2Path, reportName, EvalRestriction);
                }
                else if (extension == ".xlsx")
                {
                    var firstreport = string.Empty;
                    if (reportName.Contains('@'))
                    {
                        firstreport = reportName.Split('@').First();
                        output2Path = string.Format(@"{0}\{1}_{2}.xlsx", mOutputPath, firstreport, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }
                    else
                    {
                        output2Path = string.Format(@"{0}\{1}_{2}.xlsx", mOutputPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }
                       
                    WriteToXlsxFile(recordsTable, output2Path, reportName, EvalRestriction);
                }
                else
                {
                    var firstreport = string.Empty;
                    if (reportName.Contains('@'))
                    {
                        firstreport = reportName.Split('@').First();
                        output2Path = string.Format(@"{0}\{1}_{2}.html", mOutputPath, firstreport, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }
                    else
                    {
                        output2Path = string.Format(@"{0}\{1}_{2}.html", mOutputPath, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    }
                        
                    WriteToHtmlFile(recordsTable, output2Path, reportName, EvalRestriction);
                }
               
               // The zip takes the main report's base name, except for three report names that are
               // widened to cover both tables.
               string mzipFileName = Path.GetFileNameWithoutExtension(output2Path);
               if (reportName.Split('@').First() == "List of Users")
               {
                   // Split('_')[1] takes the timestamp segment. For example, "List of
                   // Users_<timestamp>" becomes "List of Users&Mailboxes_<timestamp>". This holds
                   // because the timestamp contains no underscore and these names contain none
                   // either.
                   mzipFileName = "List of Users&Mailboxes" + "_" + mzipFileName.Split('_')[1].ToString();
               }
               else if (reportName.Split('@').First() == "Recently added Users")
                {
                    mzipFileName = "Recently added Users&Groups" + "_" + mzipFileName.Split('_')[1].ToString();
                }
               else if (reportName.Split('@').First() == "List of Groups")
                {
                    mzipFileName = "List of Groups&Distribution Groups" + "_" + mzipFileName.Split('_')[1].ToString();
                }
               else
                {
                    mzipFileName = Path.GetFileNameWithoutExtension(output2Path);
                }
                // The zip is placed in the same folder as the main report.
                string zipFileName = string.Format(@"{0}\{1}.zip", Path.GetDirectoryName(output2Path), mzipFileName);
                string message = string.Empty;
                // The main report is passed as the attachment and the second report as the chart
                // path, so with zipping both go into one archive.
                var flagStatus = SendEmail(senderName, recipient, subject, body, extension,smtpServername, output2Path, graphFilePath, isZip, zipFileName,ref  message,senderName);
                    
              
                
                // On success the main file, second file and zip are deleted; on failure they stay
                // and the SMTP status text is shown.
                if (flagStatus)
                {
                    MessageBox.Show("E-Mailed Successfully.", "Send E-mail", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (File.Exists(output2Path))
                        File.Delete(output2Path);
                    if (File.Exists(graphFilePath))
                        File.Delete(graphFilePath);
                    if (File.Exists(zipFileName))
                        File.Delete(zipFileName);
                    return true;
                }
                else
                {
                    MessageBox.Show(message, "Send E-mail", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ExportDataTable", ex.Message);
                return false;
            }

        }

      
        /// <summary>
        /// Writes dtDataTable to an XLSX file through CustomExcelExport. It sets shared static
        /// values on mGlob before each export, so every call resets the counter and limits. Errors
        /// are logged, not thrown, so callers carry on and mail whatever file exists.
        /// </summary>
        private void WriteToXlsxFile(DataTable dtDataTable, string exportfilepath, string reportType,bool isEval)
        {
            string numofdays = string.Empty;
            try
            {
               
                // "Name@N" splits into a report name and a day-count header. For example, "List of
                // Users@30" gives name "List of Users" and header value "30 Days". Without "@" no
                // day-count header is added.
                if (reportType.Contains('@'))
                {
                    numofdays = reportType.Split('@').Last();
                    numofdays = numofdays + " Days";
                    reportType = reportType.Split('@').First();
                }

                Pelvera.ReportServices.mGlob.ErrLogFilePath =  ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                // The counter is reset before every export so a previous report's count does not
                // carry over.
                Pelvera.ReportServices.mGlob.EvalCounter = 0;
                Pelvera.ReportServices.CustomExcelExport mXlsxExport = new Pelvera.ReportServices.CustomExcelExport();
                mXlsxExport.Productname = "Pelvera Office 365 Management Suite";
                mXlsxExport.productVersion = "4.0";
                mXlsxExport.InputFileName = exportfilepath;
                mXlsxExport.Reportname = reportType;
                mXlsxExport.AddReportHeader("Report Name", reportType);
                if(!string.IsNullOrEmpty(numofdays))
                {
                mXlsxExport.AddReportHeader("Showing Records for the Past", numofdays);
                }
                mXlsxExport.IsEval = isEval;
                Pelvera.ReportServices.mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                // The record limit comes from ExchgEvalLimit for the "Exchange Reports" module and
                // from MgrRecordsLimit for everything else.
                if(MailSuite.Support.Valuestore.CurrentModuleName == "Exchange Reports")
                {
                // Trace: a limit of 0 turns IsEval off and sets the count to -1. If isEval is
                // true, the next block then overwrites the count with 0 while IsEval stays false.
                // A limit of 50 leaves IsEval as passed and sets the count to 50.
                if (MailSuite.Support.Valuestore.ExchgEvalLimit == 0)
                {
                    mXlsxExport.IsEval = false;
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                }
                if (isEval || MailSuite.Support.Valuestore.ExchgEvalLimit != 0)
                {
                    Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.ExchgEvalLimit;
                }
                }
                else
                {
                    if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                    {
                        mXlsxExport.IsEval = false;
                        Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (isEval || MailSuite.Support.Valuestore.MgrRecordsLimit != 0)
                    {
                        Pelvera.ReportServices.mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                    }
                }
                // The export needs this order: start processing, append the table, then end
                // processing to finish the file.
                mXlsxExport.StartReportProcessing();

                mXlsxExport.AppendDataFromDataTable(dtDataTable);

                mXlsxExport.EndReportProcessing("");
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WriteToXlsxFile", ex.Message);
            }

        }
    }
}
