/*
 * Builds report files from a DataTable and a rendered chart, then mails them. ExporttoLocal picks
 * an export folder from a settings XML or a shared-Documents default, writes the data as CSV, XLSX
 * or HTML through the report export classes, renders the chart to a PNG, and passes the file paths
 * to SendEmail. SendEmail either zips the files with ZipFilesAndFolders or attaches them directly,
 * then sends over SMTP and retries once on port 25. ZipFilesAndFolders walks folders through
 * AddFilesAndFolder and stores each file with AddFileToZip, sharing the rootFolderPath field to
 * cut entry names. Generated files are deleted only after a successful send.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Controls.DataVisualization.Charting;
using Pelvera.Office.Application.Logging;
using System.Drawing;
using System.IO.Packaging;
using System.Windows;
using Pelvera.ReportServices;
using System.Xml.Linq;
using System.Net.Mail;
using System.Security.Authentication;
using MailSuite.Support;
using System.Windows.Media.Imaging;


namespace Mail_Analytics
{
    /// <summary>
    /// Carries the export and mail workflow. The two mutable fields, blnChartReport and
    /// rootFolderPath, live on the instance, so every call on one instance sees the values the last
    /// caller left in them.
    /// </summary>
    public class AnalyticsEmail
    {
        /// <summary>
        /// Directory prefix removed from each file path to form its entry name inside the zip.
        /// ZipFilesAndFolders sets it before each AddFilesAndFolder call, and AddFilesAndFolder
        /// reads it, so it must be set to a prefix of the item before AddFilesAndFolder runs.
        /// </summary>
        private string rootFolderPath = string.Empty;
        /// <summary>
        /// Module tag passed to the error log by most handlers here; a few handlers log under their
        /// own literal tags instead.
        /// </summary>
        private string moduleName = "EmailFile";
       

        /// <summary>
        /// When true, ExporttoLocal writes no data file and mails only the chart image, which is
        /// also rendered with 60 extra pixels of width instead of 300.
        /// </summary>
        public bool blnChartReport = false;
        /// <summary>
        /// Builds and sends one message and reports the outcome two ways: the bool result and
        /// ReportStatus. The finally block always copies the status text into ReportStatus, so it
        /// is empty on success and holds error text or refused recipients otherwise. Failures are
        /// caught and logged here, so the caller gets false rather than an exception.
        /// </summary>
        public bool SendEmail(string sender, string recipients, string subject, string body, string attachmentFormat, string smtpServerName, string attachmentPath,string StrChartpath,bool IsZipNeeded,string ZipfilePathName, ref string ReportStatus,string SenderDisplayName)
        {
            string hostName = string.Empty;
            MailMessage message = null;
            Attachment attachment = null;
            Attachment attachmentChart = null;
            SmtpClient smtp = null;
            bool sendmail = false;
            // Text footer added after three blank lines; only the plain alternate view receives
            // it, message.Body keeps the raw body.
            string Footer = Environment.NewLine+Environment.NewLine+Environment.NewLine  + "This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. Please visit www.suitevendor.example for updates and more products.";
            // HTML counterpart of the footer, placed after a horizontal rule in the text/html
            // view.
            string Footerhtml = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" />" +
                "<span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically generated mail from Pelvera Office 365 Management Suite v6.3. " +
                "Please visit </span><a href=\"http://www.suitevendor.example/\"><span style=\"font-size: 10pt; font-family: Tahoma\">" +
                "www.suitevendor.example</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";

            // Becomes true only when the zip was written successfully, and then the zip replaces
            // the separate attachments.
            bool isTempAttachmentPath = false;
            // Recipients arrive as one semicolon-separated string.
            char delimiters = ';';
            string strStatus = string.Empty;
            try
            {
                // An empty server name is replaced with the literal host name Default.
                if (String.IsNullOrEmpty(smtpServerName) == true)
                    smtpServerName = "Default";
                hostName = smtpServerName;
                
                if (String.IsNullOrEmpty(hostName) == false)
                {
                    //Creating a new Mail Message and initializing that with sender, recipient,                
                    message = new MailMessage();

                    // Without a display name, the sender address also serves as the display name.
                    if (String.IsNullOrEmpty(SenderDisplayName) == false)
                        message.From = new MailAddress(sender, SenderDisplayName);
                    else
                        message.From = new MailAddress(sender, sender);

                    foreach (string toRecipient in recipients.Split(delimiters))
                    {
                        if (String.IsNullOrEmpty(toRecipient) == false)
                            message.To.Add(toRecipient);
                    }

                    message.Subject = subject;

                    // The plain view carries the body unchanged plus the text footer.
                    AlternateView PlainView = AlternateView.CreateAlternateViewFromString(body + Footer, null, "text/plain");
                    // Line breaks become <br />: CRLF pairs are replaced first, then any remaining
                    // bare LF. With the opposite order, a CRLF would turn into a stray CR followed
                    // by <br />. For example, "a\r\nb\nc" becomes "a<br />b<br />c".
                    AlternateView HtmlView = AlternateView.CreateAlternateViewFromString(body.Replace(Environment.NewLine, "<br />").Replace("\n", "<br />") + Footerhtml, null, "text/html");
                    // Plain is added before HTML; under MIME multipart/alternative rules the last
                    // view a client can render is the one it prefers.
                    message.AlternateViews.Add(PlainView);
                    message.AlternateViews.Add(HtmlView);
                    message.Body = body;
                    
                    if (IsZipNeeded == true)
                    {
                        // ZipFilesAndFolders returns false on any failure, and the code below then
                        // attaches the files one by one.
                        isTempAttachmentPath = ZipFilesAndFolders(attachmentPath,StrChartpath,ZipfilePathName);
                        
                    }

                    // Attachment choice, in order: the zip if it was built; else only the chart
                    // when there is no data file (chart-only reports); else the data file, plus
                    // the chart when one was rendered.
                    if (isTempAttachmentPath == true)
                    {

                        attachment = new Attachment(ZipfilePathName);
                        message.Attachments.Add(attachment);
                    }
                    else if (string.IsNullOrEmpty(attachmentPath))
                    {
                        // Reached when attachmentPath is empty, so StrChartpath must name an
                        // existing file. Otherwise the Attachment constructor throws and the outer
                        // handler logs the error and returns false.
                        attachment = new Attachment(StrChartpath);
                        message.Attachments.Add(attachment);
                    }
                    else
                    {
                        attachment = new Attachment(attachmentPath);
                        message.Attachments.Add(attachment);
                        if (!string.IsNullOrEmpty(StrChartpath))
                        {
                            attachmentChart = new Attachment(StrChartpath);
                            message.Attachments.Add(attachmentChart);
                        }
                    }
                        

                    //Sending mail
                    try
                    {
                                            
                        // The SMTP user name is cached in Valuestore.EmailUserName. On first use
                        // it is loaded from the stored SMTP settings, and it stays empty if that
                        // lookup returns false.
                        if (string.IsNullOrEmpty(Valuestore.EmailUserName))
                        {
                            string fromAddress = ""; string smtpServer = ""; string strUserName = "";
                            // Only strUserName is kept from this lookup; the caller's host name
                            // and sender remain the ones used for the send.
                            if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref smtpServer, ref fromAddress, ref strUserName) == true)
                            {
                                Valuestore.EmailUserName = strUserName;
                            }

                        }
                        // Default credentials are switched off, so when no user name is stored
                        // Credentials stays unset and the send goes out without a login.
                        smtp = new SmtpClient(hostName);
                        smtp.UseDefaultCredentials = false;
                        // With a stored user name, the password comes from the profile store and
                        // the port moves to 587. Without one, the SmtpClient default port of 25
                        // applies.
                        if (string.IsNullOrEmpty(Valuestore.EmailUserName) == false)
                        {
                            LicenseManager.ProfileManager pm = new LicenseManager.ProfileManager();
                            System.Net.NetworkCredential nwdCredential = (System.Net.NetworkCredential)pm.GetNetworkCredential(Valuestore.EmailUserName);
                            // Builds a new NetworkCredential from the stored one's user name and
                            // password.
                            smtp.Credentials = new System.Net.NetworkCredential(nwdCredential.UserName, nwdCredential.Password);
                            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                            smtp.Port = 587;

                        }
                        try
                        {
                            // SSL is switched on for every attempt, including unauthenticated
                            // ones.
                            smtp.EnableSsl = true;
                            smtp.Send(message);
                        }
                        catch (AuthenticationException)
                        {
                            // An authentication failure with credentials set is rethrown to the
                            // handlers below. Only a client without credentials gets one retry on
                            // port 25, and SSL stays on for that retry.
                            if (smtp.Credentials != null) throw;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "Port 25 set for mailing");
                            smtp.Port = 25;
                            smtp.EnableSsl = true;
                            smtp.Send(message);
                        }

                        //All configurations are correct mail will be sent
                        sendmail = true;
                        //Clear the smtp reference, object will be Disposed by Gabage Collector
                        smtp = null;
                        // Disposing the attachments releases their file handles, which
                        // ExporttoLocal needs before it deletes those files after a successful
                        // send.
                        attachment.Dispose();
                        // A chart attachment exists only in the branch that attaches the data file
                        // and the chart separately, hence the null check.
                        if (attachmentChart != null && !string.IsNullOrEmpty(StrChartpath)) attachmentChart.Dispose();
                        message.Attachments.Clear();

                    }
                    catch (SmtpFailedRecipientsException g)
                    {
                        // Some or all recipients were refused. The status is reset to a header
                        // line followed by one line per refused address, e.g. two refusals give
                        // the header plus two address lines.
                        sendmail = false;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", g.Message);
                        strStatus = "Failed to deliver message to following recipients.";

                        // The bound i <= Length - 1 covers every inner exception, the same as i <
                        // Length.
                        for (int i = 0; i <= g.InnerExceptions.Length - 1; i++)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - Failed to deliver message to " + g.InnerExceptions[i].FailedRecipient, g.Message);
                            strStatus = strStatus + Environment.NewLine + g.InnerExceptions[i].FailedRecipient;
                        }

                    }

                    catch (SmtpException s)
                    {
                        // SmtpFailedRecipientsException derives from SmtpException, so its handler
                        // has to come before this one to be reached. Here, the message is appended
                        // to the status.
                        sendmail = false;
                        strStatus = strStatus + s.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail - SMTPException", s.Message);

                    }

                    catch (Exception ex)
                    {
                        // Any other failure during the send, including a failed port-25 retry, is
                        // logged the same way.
                        sendmail = false;
                        strStatus = strStatus + ex.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", ex.Message);

                    }
                }
                else
                {
                    strStatus = strStatus + "SMTP Server name is not set.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", "SMTP Server name is not set.");
                    sendmail = false;

                }

            }
            catch (Exception ex)
            {
                // Failures before the send land here, such as a malformed sender or recipient
                // address or a missing attachment file.
                sendmail = false;
                strStatus = strStatus + ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "SendEmail", strStatus);
            }
            finally
            {
                
                // Runs on every path, so the caller always receives the collected status text.
                ReportStatus = strStatus;
            }
            return sendmail; //Returning response sendmail
        }

        /// <summary>
        /// Writes every existing file or folder named in the semicolon list, plus the optional
        /// chart path, into a zip package at zipFilePath. It returns true only if every item was
        /// added and the package was closed. On any exception it logs, closes the package and
        /// returns false. Names that are neither a file nor a folder are skipped without notice.
        /// </summary>
        public bool ZipFilesAndFolders(string itemToZip, string Chartfilepath, string zipFilePath)
        {
            char delimiters = ';';
            Package zipFilePackage = null;

            // The chart path is appended to the list, e.g. "C:\out\r.csv" and "C:\out\r_Chart.png"
            // become "C:\out\r.csv;C:\out\r_Chart.png". If itemToZip is empty, the list starts
            // with an empty item, which matches neither check below and is skipped.
            if (!string.IsNullOrEmpty(Chartfilepath))
            {
                itemToZip = itemToZip + ";" + Chartfilepath;
            }
            
            bool status = false;
            try
            {
                status = false;

                // The old zip is deleted so that OpenOrCreate starts from an empty package. If the
                // delete fails, the error is only logged, new parts go into the existing package,
                // and same-named parts are replaced by AddFileToZip.
                if (string.IsNullOrEmpty(zipFilePath) == false)
                {
                    try
                    {
                        if (File.Exists(zipFilePath) == true)
                            File.Delete(zipFilePath);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "ZipFilesAndFolders", ex.Message);
                    }
                }

                
                // System.IO.Packaging writes an Open Packaging Conventions zip, which holds a
                // [Content_Types].xml entry next to the added files.
                zipFilePackage = Package.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                //Adding Files or Folders to zipfilepackage provided through itemToZip parameter               

                foreach (string item in itemToZip.Split(delimiters))
                {

                    if (Directory.Exists(item))
                    {
                        // For a folder, the folder itself is the root, so entries keep paths
                        // relative to it without the folder's own name, e.g. C:\out\a\b.txt under
                        // root C:\out\a becomes b.txt.
                        rootFolderPath = item;

                        AddFilesAndFolder(item, zipFilePackage);
                    }
                    else if (File.Exists(item))
                    {
                        FileInfo fi = new FileInfo(item);
                        // For a single file, its parent folder is the root, so only the file name
                        // becomes the entry name.
                        rootFolderPath = fi.Directory.FullName;
                        AddFilesAndFolder(item, zipFilePackage);
                    }
            }
                
                

                status = true;

                // Flush and Close write the package out to disk. The zip file has to be closed
                // before SendEmail opens it as an attachment.
                zipFilePackage.Flush();
                zipFilePackage.Close();
                zipFilePackage = null;

            }
            catch (Exception ex)
            {
                status = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "ZipFilesAndFolders", ex.Message);
                // Errors from Close are ignored so that the original exception is the one logged.
                try { if (zipFilePackage != null) zipFilePackage.Close(); } catch { }
            }
            return status;
        }

        /// <summary>
        /// Adds one file, or every file in a folder tree, to the package, naming each entry by its
        /// path after rootFolderPath. rootFolderPath must be a prefix of itemToZip; otherwise
        /// Substring cuts the wrong text or throws. Errors are logged and rethrown, so
        /// ZipFilesAndFolders catches them and returns false.
        /// </summary>
        public void AddFilesAndFolder(string itemToZip, Package zipFilePackage)
        {
            string zipPath = string.Empty; //to hold zip path

            try
            {
                if (Directory.Exists(itemToZip) == true)  //Selected item is folder
                {
                    //Get the files of the folder
                    if (Directory.GetFiles(itemToZip).Length > 0)
                    {
                        //Iterate to get all the files of the folder
                        foreach (string getFilesOfFolder in Directory.GetFiles(itemToZip))
                        {
                            //Get zip file path, by spliting the file name and excluding from FullName
                            zipPath = getFilesOfFolder.Substring(rootFolderPath.Length + 1, (getFilesOfFolder.Length - rootFolderPath.Length - 1));

                            // The entry name is the full path minus the root and its separator.
                            // For example, root C:\out (6 characters) and file C:\out\sub\r.csv
                            // give sub\r.csv; the + 1 drops the backslash.
                            AddFileToZip(zipPath, getFilesOfFolder, zipFilePackage);
                        }
                    }
                    //Get the subfolder of the folder, if exist call function again by sending the subfolder name
                    if (Directory.GetDirectories(itemToZip).Length > 0)
                        foreach (string subFolder in Directory.GetDirectories(itemToZip))
                        {
                            // Recursion goes depth-first and leaves rootFolderPath unchanged, so
                            // files in nested folders keep their subfolder prefix.
                            AddFilesAndFolder(subFolder, zipFilePackage);
                        }
                }
                else if (File.Exists(itemToZip) == true) //if the selected item is single file, call funtionality to zip that single file
                {
                    //Get zip file path, by spliting the file name and excluding from FullName
                    zipPath = itemToZip.Substring(rootFolderPath.Length + 1, (itemToZip.Length - rootFolderPath.Length - 1));
                    // For a single file whose root is its parent folder, only the file name
                    // remains, e.g. C:\out\r.csv gives r.csv.
                    AddFileToZip(zipPath, itemToZip, zipFilePackage);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "AddFilesAndFolder", ex.Message);
                throw;
            }
        }
        //Adding file to zip
        public void AddFileToZip(string zipPath, string sourceFilePath, Package zipFilePackage)
        {
            // Stores one file as a package part named from zipPath and replaces any part with the
            // same name. Spaces become underscores, e.g. "my report.csv" is stored as part
            // /my_report.csv, and CreatePartUri turns the relative name into an absolute part URI.
            // Errors are logged and rethrown.
            string uriPath = string.Empty; //to hold uri path
            string contentType = string.Empty; //to hold content type

            try
            {
                if (zipPath.Contains(" ") == true)
                    uriPath = zipPath.Replace(" ", "_");
                else
                    uriPath = zipPath;

                //Get the Uri Path
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(uriPath, UriKind.Relative));

                //If the parts of Zip delete that part. For overwriting the existing file
                if (zipFilePackage.PartExists(partUri) == true)
                    zipFilePackage.DeletePart(partUri);

                // Starts as application/zip. Every switch branch overwrites it except the empty
                // ones, so .doc, .docx, .ppt and .png keep application/zip. The type is recorded
                // in the package's content-type list, not in the file bytes.
                contentType = "application/zip";

                // Matching is case-insensitive through ToLower, so .PDF also maps to
                // application/pdf. Extensions not listed, such as .csv, .html or .xlsx, get
                // application/octet-stream.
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
                        break;
                    case ".docx":
                        break;
                    case ".ppt":
                        break;
                    case ".png":
                        break;
                    default:
                        contentType = "application/octet-stream";
                        break;
                }


                //Create the destination zip file
                PackagePart packagePart = zipFilePackage.CreatePart(partUri, contentType, CompressionOption.Normal);

                byte[] bytes;

                // The whole source file is read into memory, then written to the part stream,
                // which compresses it with CompressionOption.Normal.
                bytes = File.ReadAllBytes(sourceFilePath);

                // The content reaches the zip file on disk when ZipFilesAndFolders flushes and
                // closes the package.
                packagePart.GetStream().Write(bytes, 0, bytes.Length);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "AddFileToZip", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes the report and the chart into the export folder, mails them through SendEmail,
        /// and on success shows a message box and deletes the generated files. On failure the files
        /// stay in place and false is returned, and exceptions are logged rather than thrown.
        /// senderName serves as both the sender address and its display name.
        /// </summary>
        public bool ExporttoLocal(DataTable recordsTable, Chart SummaryChart, string extension, string senderName, string recipient, string subject, string body, string attachmentFormat, string smtpServername, bool isZip, string reportName,bool EvalRestriction,string userReport="")
        {

            try
            {
                // This local named Path hides System.IO.Path, which is why the static calls
                // further down spell out System.IO.Path in full.
                string Path = string.Empty;
                // The config folder sits under the machine-wide application data folder and is
                // created if it is missing.
                string strAppFolderPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (Directory.Exists(strAppFolderPath) == false) Directory.CreateDirectory(strAppFolderPath);
                string settingsfilepath = string.Format("{0}\\settings.xml", strAppFolderPath);
                 
                // Without settings.xml, the export folder defaults to a folder under the shared
                // Documents folder.
                if (File.Exists(settingsfilepath) == false)
                {
                    //create default settings directory

                    Path = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");

                }
                else
                {

                    string strLocation = "";
                    XDocument settingsdoc = XDocument.Load(settingsfilepath);
                    // Each AppdataFolder element with a Location child sets Path to
                    // Location\Export, so when there are several, the last one wins. With none,
                    // Path stays empty.
                    foreach (XElement elm in settingsdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                           // A missing Location child makes .Value throw; the error is logged and
                           // that element is skipped.
                           strLocation = elm.Element("Location").Value;
                           Path = string.Format("{0}\\{1}", strLocation, "Export");
                        }
                        catch (Exception ex1)
                        { ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex1.Message); }


                    }
                }
                // An empty Path, from a settings file with no usable location, makes
                // CreateDirectory throw, and the method then returns false.
                if (Directory.Exists(Path) == false) Directory.CreateDirectory(Path);
                string dataFilename = String.Empty;
                // Chart-only reports write no data file, so dataFilename stays empty and only the
                // chart is mailed.
                if (blnChartReport == false)
                {
                    // Names carry a yyyy-MM-dd-hh-mm-ss stamp after the report name. Any extension
                    // other than .csv, .xlsx or .html writes nothing and leaves dataFilename
                    // empty.
                    if (extension.ToLower() == ".csv")
                    {
                        dataFilename = string.Format("{0}\\{1}_{2}.csv", Path, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                        WriteToCsvFile(recordsTable, dataFilename, reportName, EvalRestriction, userReport);

                    }
                    else if (extension.ToLower() == ".xlsx")
                    {
                        dataFilename = string.Format("{0}\\{1}_{2}.xlsx", Path, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        WriteToXlsxFile(recordsTable, dataFilename, reportName, EvalRestriction, userReport);

                    }
                    else if (extension.ToLower() == ".html")
                    {
                        dataFilename = string.Format("{0}\\{1}_{2}.html", Path, reportName, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                        WriteToHtmlFile(recordsTable, dataFilename, reportName, EvalRestriction, userReport);

                    }
                }

                //Chart data to image
                string graphFilename = String.Empty;
                    if (SummaryChart != null)
                    {
                    // The chart file name has no timestamp, and its extension is
                    // FrmAnalyticsEmail.strCharttype appended as is, while the content below is
                    // always PNG-encoded.
                    graphFilename = string.Format("{0}\\{1}_Chart{2}", Path, reportName, FrmAnalyticsEmail.strCharttype);

                    try
                    {
                        // Save chart image

                        int Extensionsize = 0;
                        // Padding is added to the chart's measured size: 60 pixels of width for
                        // chart reports, 300 otherwise, and always 60 of height. For example, a
                        // 500 x 300 chart on a data report renders to 800 x 360.
                        if (blnChartReport)
                            Extensionsize = 60;
                        else
                            Extensionsize = 300;

                        // At 96 DPI one WPF unit is one pixel. The chart must already be laid out;
                        // otherwise ActualWidth is 0 and only the padding area is rendered.
                        RenderTargetBitmap bitmap = new RenderTargetBitmap((int)SummaryChart.ActualWidth + Extensionsize, (int)SummaryChart.ActualHeight + 60, 96, 96, System.Windows.Media.PixelFormats.Default);
                        bitmap.Render(SummaryChart);

                        using (FileStream stream = new FileStream(graphFilename, FileMode.Create))
                        {
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bitmap));
                            encoder.Save(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A rendering failure is only logged. graphFilename stays set, so a chart
                        // file that was never written makes its attachment fail later in
                        // SendEmail.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(moduleName, "ExporttoLocal", ex.Message);
                    }
                }


                string zipfilepath = string.Empty;
                
                // The zip takes the data file's name, e.g. Mailbox_<stamp>.csv gives
                // Mailbox_<stamp>.zip in the same folder. Chart-only reports use the chart name
                // and get Mailbox_Chart.zip.
                if (!string.IsNullOrEmpty(dataFilename))
                {
                    zipfilepath = string.Format("{0}\\{1}.zip", System.IO.Path.GetDirectoryName(dataFilename), System.IO.Path.GetFileNameWithoutExtension(dataFilename));
                   
                }
                else
                {
                    zipfilepath = string.Format("{0}\\{1}.zip", System.IO.Path.GetDirectoryName(graphFilename), System.IO.Path.GetFileNameWithoutExtension(graphFilename));
                }


                string emailstatus = string.Empty;

                // The zip path is always passed, but SendEmail builds the zip only when isZip is
                // true.
                if (SendEmail(senderName, recipient, subject, body, extension, smtpServername, dataFilename,graphFilename,isZip,zipfilepath,ref emailstatus,senderName))
                {
                    MessageBox.Show("E-mailed successfully.", "Send E-mail", MessageBoxButton.OK,MessageBoxImage.Information);
                    // Runs only after a successful send. File.Exists returns false for an empty or
                    // missing path, so absent files are skipped.
                    if (File.Exists(dataFilename)) File.Delete(dataFilename);
                    if (File.Exists(zipfilepath)) File.Delete(zipfilepath);
                    if (File.Exists(graphFilename)) File.Delete(graphFilename);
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
        /// Writes the table as an HTML report through CustomHTMLExport. The record limits travel
        /// through the shared mGlob fields, which are set again on each call. Failures are only
        /// logged, and the method returns normally either way.
        /// </summary>
        private void WriteToHtmlFile(DataTable recordsTable, string FilePath, string ReportName,bool EvalRestriction, string userReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomHTMLExport custHtmlExport = new CustomHTMLExport();
                custHtmlExport.Productname = "Pelvera Office 365 Management Suite";
                custHtmlExport.ProductVersion = "6.3";
               
                custHtmlExport.InputFileName = FilePath;
                custHtmlExport.ReportName = ReportName;
                // Traffic log reports use Valuestore.ReportId as the Report Name header and add
                // each key and value of responsetimesummaryexportHeader as further header rows.
                // All other reports get a single Report Name header.
                if (Valuestore.ReportId == "TrafficLogs_Inbound" || Valuestore.ReportId == "TrafficLogs_Outbound" || Valuestore.ReportId == "TrafficLogs_Outbound")
                {
                    custHtmlExport.AddReportHeader("Report Name", Valuestore.ReportId);
                    foreach (KeyValuePair<string, string> kvp in Valuestore.responsetimesummaryexportHeader)
                    {
                        custHtmlExport.AddReportHeader(kvp.Key, kvp.Value);
                    }
                }
                else
                    custHtmlExport.AddReportHeader("Report Name", ReportName);

                // Per module, a limit of 0 clears IsEval and sets EVAL_RECORD_COUNT to -1, and a
                // nonzero limit or EvalRestriction sets the count to the limit. For example, limit
                // 0 with EvalRestriction false gives IsEval false and -1; with EvalRestriction
                // true, the -1 is then overwritten with 0. Limit 100 keeps IsEval equal to
                // EvalRestriction and sets the count to 100.
                custHtmlExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        custHtmlExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.ExchgEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                    }
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        custHtmlExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                    }
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        custHtmlExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.MgrRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                    }
                }
                // Calls run in start, append, end order. A non-empty userReport selects the
                // user-report append instead of the plain table append.
                custHtmlExport.StartReportProcessing();
                if (string.IsNullOrEmpty(userReport))
                {
                    custHtmlExport.AppendDataFromDataTable(ref recordsTable);
                }
                else
                {
                    custHtmlExport.AppendUserReportDataFromDataTable(ref recordsTable, ref userReport);
                }
                custHtmlExport.EndReportProcessing("");
                return;
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "writetohtmlfile", exception.Message);
            }
        }
        /// <summary>
        /// Follows the same flow as the HTML writer but through CustomExcelExport. It also sets
        /// mGlob.ExcelColumnCount, and its append methods take the table and userReport by value.
        /// </summary>
        private void WriteToXlsxFile(DataTable tableToExport, string FilePath, string ReportName,bool EvalRestriction, string userReport = "")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomExcelExport custExcelExport = new CustomExcelExport();
                custExcelExport.Productname = "Pelvera Office 365 Management Suite";
                custExcelExport.productVersion = "6.3";
                custExcelExport.InputFileName = FilePath;
                custExcelExport.Reportname = ReportName;
                // The column count is read from the table before the header and limit setup; a
                // null table throws here, and the error is logged.
                mGlob.ExcelColumnCount = tableToExport.Columns.Count;
                if (Valuestore.ReportId == "TrafficLogs_Inbound" || Valuestore.ReportId == "TrafficLogs_Outbound" || Valuestore.ReportId == "TrafficLogs_Outbound")
                {
                    custExcelExport.AddReportHeader("Report Name", Valuestore.ReportId);
                    foreach (KeyValuePair<string, string> kvp in Valuestore.responsetimesummaryexportHeader)
                    {
                        custExcelExport.AddReportHeader(kvp.Key, kvp.Value);
                    }
                }
                else
                    custExcelExport.AddReportHeader("Report Name", ReportName);

                custExcelExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // The limit rules match the HTML writer: a zero limit clears IsEval and gives -1,
                // and a nonzero limit or EvalRestriction stores the limit.
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        custExcelExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.ExchgEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                    }
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        custExcelExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                    }
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        custExcelExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.MgrRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                    }
                }
  
                custExcelExport.StartReportProcessing();
                if (string.IsNullOrEmpty(userReport))
                {
                    custExcelExport.AppendDataFromDataTable(tableToExport);
                }
                else
                {
                    custExcelExport.AppendUserReportDataFromDataTable(tableToExport, userReport);
                    
                }
                custExcelExport.EndReportProcessing("");
                return;



            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToXlsxFile", exception.Message);
            }
        }

        /// <summary>
        /// CSV version of the same export flow through CustomCSVExport, whose append methods take
        /// the table and userReport by ref.
        /// </summary>
        private void WriteToCsvFile(DataTable recordsTable, string FilePath, string ReportName,bool EvalRestriction, string userReport="")
        {
            try
            {
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomCSVExport custCsvExport = new CustomCSVExport();
                custCsvExport.Productname = "Pelvera Office 365 Management Suite";
                custCsvExport.ProductVersion = "6.3";
                custCsvExport.InputFileName = FilePath;
                custCsvExport.ReportName = ReportName;
                if (Valuestore.ReportId == "TrafficLogs_Inbound" || Valuestore.ReportId == "TrafficLogs_Outbound" || Valuestore.ReportId == "TrafficLogs_Outbound")
                {
                    custCsvExport.AddReportHeader("Report Name", Valuestore.ReportId);
                    foreach (KeyValuePair<string, string> kvp in Valuestore.responsetimesummaryexportHeader)
                    {
                        custCsvExport.AddReportHeader(kvp.Key, kvp.Value);
                    }
                }
                else
                    custCsvExport.AddReportHeader("Report Name", ReportName);

                custCsvExport.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Same per-module limit rules as the HTML and Excel writers, read from
                // ExchgEvalLimit, TeamsRecordsLimit or MgrRecordsLimit.
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        custCsvExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.ExchgEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                    }
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        custCsvExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.TeamsRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                    }
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        custCsvExport.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || Valuestore.MgrRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                    }
                }
      
                custCsvExport.StartReportProcessing();
                if (String.IsNullOrEmpty(userReport))
                {
                    custCsvExport.AppendDataFromDatatable(ref recordsTable);
                }
                else
                {
                    custCsvExport.AppendUserReportDataFromDatatable(ref recordsTable, ref userReport);
                    
                }
                custCsvExport.EndReportProcessing("");
                return;
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Emailfile", "WriteToCsvFile", exception.Message);
            }
        }
        /// <summary>
        /// Sums the double Size column of itable. Grouping by Size and summing each group gives
        /// size times count, so the total equals the plain sum: sizes 2, 2 and 3 form groups 4 and
        /// 3, for a total of 7. GroupBy reads every row before the first group comes out, so a
        /// missing column or a non-double value fails before anything is added, and the method logs
        /// it and returns 0.
        /// </summary>
        private double loadtotalsize(string strfromdate, DataTable itable)
        {
            double strLatestActivityforFolder = 0;
            try
            {

                var dai = from row in itable.AsEnumerable()
                          group row by row.Field<double>("Size") into i

                          select new { discid = i.Key, files = i.Sum(a => a.Field<double>("Size")) };

                foreach (var ab in dai)
                {
                    strLatestActivityforFolder = strLatestActivityforFolder + double.Parse(ab.files.ToString());
                }

                // Keeps four decimals, e.g. 1.234567 becomes 1.2346.
                strLatestActivityforFolder = Math.Round(strLatestActivityforFolder, 4);

            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", exception.Message);

            }

            return strLatestActivityforFolder;
        }

        
    }
    /// <summary>
    /// Holds a date range and a count of overlapping days; nothing here computes OverlappingDays or
    /// checks it against the two dates.
    /// </summary>
    public class DateInfo
    {

        public DateTime StartDate
        {
            get;
            set;
        }

        public DateTime EndDate
        {
            get;
            set;
        }

        /// <summary>
        /// A double, so fractional day counts can be stored.
        /// </summary>
        public double OverlappingDays
        {
            get;
            set;
        }
    }
}
