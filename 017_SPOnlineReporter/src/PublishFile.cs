/*
 * Turns a report DataTable into a CSV, Excel or HTML file, then either copies it to a local path
 * or uploads it to a SharePoint document library. ExporttoLocal finds the export folder from
 * settings.xml, builds a timestamped temp file name there and passes everything to one writer,
 * chosen by extension. Each writer sets shared mGlob values and adds report headers, with a total
 * size for inventory reports. It then runs its exporter's start, append and end steps in that
 * order and places the file, renaming or overwriting when the target already exists. Errors are
 * logged rather than thrown, so ExporttoLocal returns normally whether or not anything was
 * written.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Client;
using MailSuite.Support;
using Pelvera.ReportServices;
using Pelvera.Office.Application.Logging;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.WindowsManagement;
using OverwriteCondition = IxneVio.OverwriteCondition;

namespace SPOnlineReporter
{
    public class PublishFile
    {
        /// <summary>
        /// localPath has two roles here. For export it is the final file and the source of the
        /// format; for publish the format comes from pubExtension instead.
        /// </summary>
        public void ExporttoLocal(DataTable recordsTable, string localPath, ClientContext context, string listName,
            PublishCondition pubCondition, OverwriteCondition overwriteConditon, string pubFileName,
            string pubExtension, string siteUrl, string reportName, string scopeName, bool EvalRestriction)
        {
            try
            {
                //Convert internal to display name
                reportName = ConvertInternaltoDisplayReportname(reportName);
                string AppDataPath = string.Empty;

                // The Config folder sits below the common application data folder, nested by
                // ProductLongName and logFileVersion. It is created on demand, but creating it
                // does not create settings.xml.
                string hiddenFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                       "Pelvera", SPProduct.ProductLongName, SPProduct.logFileVersion, "Config");
                if (!System.IO.Directory.Exists(hiddenFolder))
                {
                    System.IO.Directory.CreateDirectory(hiddenFolder);
                }
                string xmlFile = string.Format(@"{0}\settings.xml", hiddenFolder);
                // Without settings.xml, exports go to an Export folder named after ProductLongName
                // under the common Documents folder.
                if (!System.IO.File.Exists(xmlFile))
                {
                    AppDataPath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                     SPProduct.ProductLongName, "Export");
                }
                else
                {
                    // A malformed settings.xml makes Load throw. The outer catch logs it and no
                    // report is written.
                    XDocument xm = XDocument.Load(xmlFile);
                    // Each AppdataFolder element overwrites AppDataPath, so the last one wins. An
                    // element without Location throws on .Value, which is logged and skipped. If
                    // no element supplies a path, AppDataPath stays empty, CreateDirectory below
                    // throws, and the export ends in the outer catch.
                    foreach (XElement tect in xm.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            AppDataPath = string.Format(@"{0}\{1}", tect.Element("Location").Value, "Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                if (!Directory.Exists(AppDataPath))
                {
                    Directory.CreateDirectory(AppDataPath);
                }

                string localFilePath = string.Empty;

                string file_Extension = pubExtension;

                // Only export takes the extension from the target file. For example, exporting to
                // D:\out\sites.XLSX gives ".XLSX", which the lower-cased comparison below routes
                // to the Excel writer.
                if (pubCondition == PublishCondition.export)
                {
                    file_Extension = Path.GetExtension(localPath);
                }

                if (file_Extension.ToLower() == ".csv")
                {
                    // Temp names use the "exportcsv" prefix and a timestamp to the second, for
                    // example exportcsv_<yyyy-MM-dd-hh-mm-ss>.csv. The writer deletes this file
                    // after a successful copy or upload.
                    localFilePath = string.Format(@"{0}\{1}_{2}.csv", AppDataPath, "exportcsv", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToCsv(recordsTable, localFilePath, context, listName, localPath, pubCondition, overwriteConditon, pubFileName, pubExtension, siteUrl, reportName, scopeName, EvalRestriction);
                }
                else if (file_Extension.ToLower() == ".xlsx")
                {
                    // The Excel temp file also carries the exportcsv prefix, so in the export
                    // folder only the extension tells formats apart.
                    localFilePath = string.Format(@"{0}\{1}_{2}.xlsx", AppDataPath, "exportcsv", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WritetoXlsx(recordsTable, localFilePath, context, listName, localPath, pubCondition, overwriteConditon, pubFileName, pubExtension, siteUrl, reportName, scopeName, EvalRestriction);
                }
                else
                {
                    // Any other extension, including an empty one, produces an HTML report.
                    localFilePath = string.Format(@"{0}\{1}_{2}.html", AppDataPath, "exportcsv", DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WritetoHTML(recordsTable, localFilePath, context, listName, localPath, pubCondition, overwriteConditon, pubFileName, pubExtension, siteUrl, reportName, scopeName, EvalRestriction);
                }
            }
            catch (Exception exp)
            {
                // Errors while resolving the folder or building the path end up here and are only
                // logged. The writers catch their own errors, so the caller gets no sign of
                // success or failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "exporttolocal", exp.Message);
            }
        }

        /// <summary>
        /// pOutputPath is the temp file that CustomHTMLExport fills. Once the report is complete,
        /// that file is copied to localPath for export or sent to the library for publish, and then
        /// deleted.
        /// </summary>
        private void WritetoHTML(DataTable dSet, string pOutputPath, ClientContext context, string listName,
            string localPath, PublishCondition pubCondition, OverwriteCondition overwriteConditon, string pubFileName,
            string pubExtension, string siteUrl, string reportName, string scopeName, bool EvalRestriction)
        {
            try
            {
                CustomHTMLExport html = new CustomHTMLExport();
                // The shared mGlob values are set before any exporter call in this method.
                // EvalCounter goes back to zero for every report.
                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                html.Productname = SPProduct.ProductNameWithVersion;
                html.ProductVersion = "6.3";
                html.InputFileName = pOutputPath;
                html.ReportName = reportName;

                html.AddReportHeader("Report Name", reportName);

                html.AddReportHeader("Site URL", siteUrl);

                //Get total size values
                if (reportName.ToLower().Contains("inventory"))
                {
                    // Any report whose display name contains "inventory" gets an extra header with
                    // the summed Size column in MB. "list inventory" and "site inventory" have
                    // their own labels; any other, such as "List Item Inventory", falls to the
                    // list-item label.
                    double totalSize = 0;
                    totalSize = LoadTotalSize(reportName, dSet);

                    string header = string.Empty;
                    switch (reportName.ToLower())
                    {
                        case "list inventory":
                            header = "Total size of all lists";
                            break;
                        case "site inventory":
                            header = "Total size of all sites";
                            break;
                        default:
                            header = "Total size of all list items";
                            break;
                    }

                    // LoadTotalSize returns 0 on failure, so a missing or non-double Size column
                    // shows as "0 MB" rather than stopping the report.
                    html.AddReportHeader(header, totalSize.ToString() + " MB");
                }
                //Get total size values -- end

                html.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Two worked cases. With SPEvalLimit 0 and no restriction, IsEval is false and
                // EVAL_RECORD_COUNT is -1. With a limit of 50, IsEval follows EvalRestriction and
                // EVAL_RECORD_COUNT becomes 50, because the second check overwrites the first.
                if (Valuestore.SPEvalLimit == 0)
                {
                    html.IsEval = false;
	
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                if (EvalRestriction || Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.SPEvalLimit;
                }

                //write header to html file
                html.StartReportProcessing();

                //export values
                html.AppendDataFromDataTable(ref dSet);

                //write footer to html file
                html.EndReportProcessing(string.Empty);

                // Start, append and end have all run, so pOutputPath now holds the finished
                // report. If localPath already exists, rename mode writes
                // report_<yyyy-MM-dd-HH-mm-ss>.html beside report.html, and any other mode
                // replaces it.
                if (pubCondition == PublishCondition.export)
                {
                    //if file already exists
                    if (!System.IO.File.Exists(localPath))
                    {
                        System.IO.File.Copy(pOutputPath, localPath);
                        System.IO.File.Delete(pOutputPath);
                    }
                    else
                    {
                        //file exists
                        string filePath = Path.GetDirectoryName(localPath);
                        // Directory, name and extension are split apart so that rename mode can
                        // insert the timestamp between name and extension.
                        string fileName = Path.GetFileNameWithoutExtension(localPath);
                        string fileExtension = Path.GetExtension(localPath);

                        if (overwriteConditon == OverwriteCondition.rename)
                        {
                            string replacesPubFilePath = string.Format(@"{0}\{1}_{2}{3}",
                            filePath, fileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fileExtension);
                            // Copy without overwrite throws if this timestamped name already
                            // exists, for example after two exports in the same second. The
                            // exception is logged and the temp file stays in the export folder.
                            System.IO.File.Copy(pOutputPath, replacesPubFilePath);
                        }
                        else
                        {
                            // Rebuilt from its own parts, this is the same path as localPath, so
                            // the copy with overwrite true replaces the existing file.
                            string replacesPubFilePath = string.Format(@"{0}\{1}{2}",
                        filePath, fileName, fileExtension);
                            System.IO.File.Copy(pOutputPath, replacesPubFilePath, true);
                        }

                        System.IO.File.Delete(pOutputPath);
                    }
                }
                else
                {
                    if (pubCondition == PublishCondition.publish)
                    {
                        // The temp file is deleted only when PublishtoLibrary returns true. On
                        // failure it stays in the export folder.
                        bool WriteToLibrary = PublishtoLibrary(context, localPath, listName, pOutputPath,
                           overwriteConditon, pubFileName, pubExtension);
                        if (WriteToLibrary)
                            System.IO.File.Delete(pOutputPath);
                    }
                }
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetohtml", er.Message);
            }
        }

        /// <summary>
        /// Follows the same sequence as WritetoHTML, but with CustomExcelExport. Its members are
        /// cased differently (productVersion, Reportname), and its append method takes the table
        /// without ref.
        /// </summary>
        private void WritetoXlsx(DataTable dSet, string pOutputPath, ClientContext context, string listName,
            string localPath, PublishCondition pubCondition, OverwriteCondition overwriteConditon, string pubFileName,
            string pubExtension, string siteUrl, string reportName, string scopeName, bool EvalRestriction)
        {
            try
            {
                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                CustomExcelExport xlsx = new CustomExcelExport();
                xlsx.Productname = SPProduct.ProductNameWithVersion;
                xlsx.productVersion = "6.3";
                xlsx.InputFileName = pOutputPath;
                xlsx.Reportname = reportName;

                xlsx.AddReportHeader("Report Name", reportName);

                xlsx.AddReportHeader("Site URL", siteUrl);

                //Get total size values
                if (reportName.ToLower().Contains("inventory"))
                {
                    double totalSize = 0;
                    // LoadTotalSize only reads rows, so the table exported below is unchanged by
                    // this step.
                    totalSize = LoadTotalSize(reportName, dSet);

                    string header = string.Empty;
                    switch (reportName.ToLower())
                    {
                        case "list inventory":
                            header = "Total size of all lists";
                            break;
                        case "site inventory":
                            header = "Total size of all sites";
                            break;
                        default:
                            header = "Total size of all list items";
                            break;
                    }

                    xlsx.AddReportHeader(header, totalSize.ToString() + " MB");
                }
                //Get total size values -- end

                xlsx.IsEval = EvalRestriction;
                // LicenseType is copied into mGlob on every export, whatever the eval outcome.
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                if (Valuestore.SPEvalLimit == 0)
                {
                    xlsx.IsEval = false;
	
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                // As in the HTML writer, a non-zero SPEvalLimit always ends up in
                // EVAL_RECORD_COUNT. The value -1 survives only when the limit is 0 and
                // EvalRestriction is false.
                if (EvalRestriction || Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.SPEvalLimit;
                }


                //write header to excel sheet
                xlsx.StartReportProcessing();

                //export values
                xlsx.AppendDataFromDataTable(dSet);

                //write footer to excel sheet
                xlsx.EndReportProcessing(string.Empty);

                // Placement follows the HTML writer. Because Delete comes after Copy, a failed
                // copy leaves the temp file in place.
                if (pubCondition == PublishCondition.export)
                {
                    //if file already exists
                    if (!System.IO.File.Exists(localPath))
                    {
                        System.IO.File.Copy(pOutputPath, localPath);
                        System.IO.File.Delete(pOutputPath);
                    }
                    else
                    {
                        //file exists
                        string filePath = Path.GetDirectoryName(localPath);
                        string fileName = Path.GetFileNameWithoutExtension(localPath);
                        string fileExtension = Path.GetExtension(localPath);

                        if (overwriteConditon == OverwriteCondition.rename)
                        {
                            string replacesPubFilePath = string.Format(@"{0}\{1}_{2}{3}",
                            filePath, fileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fileExtension);
                            System.IO.File.Copy(pOutputPath, replacesPubFilePath);
                        }
                        else
                        {
                            string replacesPubFilePath = string.Format(@"{0}\{1}{2}",
                        filePath, fileName, fileExtension);
                            System.IO.File.Copy(pOutputPath, replacesPubFilePath, true);
                        }

                        System.IO.File.Delete(pOutputPath);
                    }
                }
                else
                {
                    if (pubCondition == PublishCondition.publish)
                    {
                        bool WriteToLibrary = PublishtoLibrary(context, localPath, listName, pOutputPath,
                           overwriteConditon, pubFileName, pubExtension);
                        if (WriteToLibrary)
                            System.IO.File.Delete(pOutputPath);
                    }
                }
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetoxlsx", er.Message);
            }
        }

        /// <summary>
        /// Follows the same sequence with CustomCSVExport. Its append method is spelled
        /// AppendDataFromDatatable, with a lower-case t, and takes the table by ref.
        /// </summary>
        private void WriteToCsv(DataTable dSet, string pOutputPath, ClientContext context, string listName, 
            string localPath, PublishCondition pubCondition, OverwriteCondition overwriteConditon, string pubFileName,
            string pubExtension, string siteUrl,string reportName, string scopeName, bool EvalRestriction)
        {
            try
            {
                mGlob.ErrLogFilePath = ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;

                CustomCSVExport csv = new CustomCSVExport();
                csv.Productname = SPProduct.ProductNameWithVersion;
                csv.ProductVersion = "6.3";
                csv.InputFileName = pOutputPath;
                csv.ReportName = reportName;

                csv.AddReportHeader("Report Name", reportName);

                csv.AddReportHeader("Site URL", siteUrl);

                //Get total size values
                if (reportName.ToLower().Contains("inventory"))
                {
                    double totalSize = 0;
                    totalSize = LoadTotalSize(reportName, dSet);

                    string header = string.Empty;
                    switch (reportName.ToLower())
                    {
                        case "list inventory":
                            header = "Total size of all lists";
                            break;
                        case "site inventory":
                            header = "Total size of all sites";
                            break;
                        default:
                            header = "Total size of all list items";
                            break;
                    }

                    csv.AddReportHeader(header, totalSize.ToString() + " MB");
                }
                //Get total size values -- end


                csv.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // EvalRestriction true with SPEvalLimit 0 gives IsEval false and EVAL_RECORD_COUNT
                // 0, because the -1 set here is then replaced by the limit.
                if (Valuestore.SPEvalLimit == 0)
                {
                    csv.IsEval = false;
	
                    mGlob.EVAL_RECORD_COUNT = -1;
                }

                if (EvalRestriction || Valuestore.SPEvalLimit != 0)
                {
                    mGlob.EVAL_RECORD_COUNT = Valuestore.SPEvalLimit;
                }


                //write header to csv file
                csv.StartReportProcessing();

                //export values
                csv.AppendDataFromDatatable(ref dSet);

                //write footer to csv file
                csv.EndReportProcessing(string.Empty);

                if (pubCondition == PublishCondition.export)
                {
                    //if file already exists
                    if (!System.IO.File.Exists(localPath))
                    {
                        // The file is copied and then deleted rather than moved. If Copy throws,
                        // Delete never runs.
                        System.IO.File.Copy(pOutputPath, localPath);
                        System.IO.File.Delete(pOutputPath);
                    }
                    else
                    {
                        //file exists
                        string filePath = Path.GetDirectoryName(localPath);
                        string fileName = Path.GetFileNameWithoutExtension(localPath);
                        string fileExtension = Path.GetExtension(localPath);

                        if (overwriteConditon == OverwriteCondition.rename)
                        {
                            string replacesPubFilePath = string.Format(@"{0}\{1}_{2}{3}",
                            filePath, fileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), fileExtension);
                            System.IO.File.Copy(pOutputPath, replacesPubFilePath);
                        }
                        else
                        {
                            string replacesPubFilePath = string.Format(@"{0}\{1}{2}",
                        filePath, fileName, fileExtension);
                            System.IO.File.Copy(pOutputPath, replacesPubFilePath, true);
                        }

                        System.IO.File.Delete(pOutputPath);
                    }
                }
                else
                {
                    if (pubCondition == PublishCondition.publish)
                    {
                        bool WriteToLibrary = PublishtoLibrary(context, localPath, listName, pOutputPath,
                           overwriteConditon, pubFileName, pubExtension);
                        if (WriteToLibrary)
                            System.IO.File.Delete(pOutputPath);
                    }
                }
                                
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetocsv", er.Message);
            }
        }

        /// <summary>
        /// Uploads the temp file to the root folder of the library titled libName, named
        /// pubFileName plus pubExtension. If no file has that name, it uploads directly. If one
        /// does, overwrite mode deletes the matches first, and rename mode uses a timestamped name.
        /// Returns true once every request has completed; any exception is logged and returns
        /// false.
        /// </summary>
        private bool PublishtoLibrary(ClientContext webCont, string publicfilePath, string libName, string pOutputPath,
            OverwriteCondition overwriteCond, string pubFileName, string pubExtension)
        {
            try
            {
                //open the library
                Web web = webCont.Web;
                // GetByTitle sends nothing by itself, so a wrong libName only fails at the next
                // ExecuteQuery, which is inside the try.
                webCont.Load(web.Lists);
                webCont.ExecuteQuery();
                List docLibrary = web.Lists.GetByTitle(libName);

                //check if the file exists
                CamlQuery query = new CamlQuery();
                // The query matches FileLeafRef, the file name. Escape turns characters like & and
                // < into entities so the name cannot break the CAML XML; for example, "Q&A" plus
                // ".csv" is sent as Q&amp;A.csv. The view has no recursive scope, so only
                // root-folder items are checked, which is where uploads go.
                string qString = string.Format("<View><Query><Where><Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq></Where></Query></View>",
                                    "FileLeafRef", System.Security.SecurityElement.Escape(pubFileName + pubExtension));
                query.ViewXml = qString;
                ListItemCollection existingItems = docLibrary.GetItems(query);
                webCont.Load(existingItems);
                webCont.ExecuteQuery();


                // One FileCreationInformation is filled once, reading the whole temp file into
                // memory as Content. Each branch below sets only its Url.
                FileCreationInformation newFile = new FileCreationInformation();
                newFile.Content = System.IO.File.ReadAllBytes(pOutputPath);

               

                if (existingItems.Count == 0)
                {
                    // A relative Url names the file inside the folder it is added to, here the
                    // library's root folder.
                    newFile.Url = string.Format("{0}{1}", pubFileName, pubExtension);

                    //upload in the library
                    webCont.Load(docLibrary.RootFolder.Files);
                    webCont.ExecuteQuery();
                    Microsoft.SharePoint.Client.File uploadFile = docLibrary.RootFolder.Files.Add(newFile);
                    webCont.Load(uploadFile);
                    webCont.ExecuteQuery();
                }

                if (existingItems.Count != 0 && overwriteCond == OverwriteCondition.overwrite)
                {
                    // ToList copies the items first, so deleting during the loop does not change
                    // the sequence being enumerated. Each delete is sent in its own ExecuteQuery.
                    foreach (ListItem item in existingItems.ToList())
                    {
                        item.DeleteObject();
                        webCont.ExecuteQuery();
                    }

                    // The plain name is reused, since the matching items were deleted above.
                    newFile.Url = string.Format("{0}{1}", pubFileName, pubExtension);

                    //upload in the library
                    webCont.Load(docLibrary.RootFolder.Files);
                    webCont.ExecuteQuery();
                    Microsoft.SharePoint.Client.File uploadFile = docLibrary.RootFolder.Files.Add(newFile);
                    webCont.Load(uploadFile);
                    webCont.ExecuteQuery();
                }

                // In rename mode a timestamp is added to the name, in the same 24-hour format used
                // for local files.
                if (existingItems.Count != 0 && overwriteCond == OverwriteCondition.rename)
                {
                    newFile.Url = string.Format("{0}_{1}{2}", pubFileName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), pubExtension);
                    
                    //upload in the library
                    webCont.Load(docLibrary.RootFolder.Files);
                    webCont.ExecuteQuery();
                    Microsoft.SharePoint.Client.File uploadFile = docLibrary.RootFolder.Files.Add(newFile);
                    webCont.Load(uploadFile);
                    webCont.ExecuteQuery();
                }

                // This line is reached only when every request sent above completed without an
                // exception.
                return true;
            }
            catch (Exception er)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "publishtolibrary", er.Message);
                return false;
            }
        }

        /// <summary>
        /// Sums the Size column over all rows and rounds to four decimals, returning 0 if anything
        /// throws. Grouping by Size and summing each group gives the same total as summing rows
        /// directly: sizes 1.5, 1.5 and 2 form groups of 3.0 and 2, which total 5.
        /// </summary>
        private double LoadTotalSize(string reportName, DataTable dSet)
        {
            double totalSize = 0;
            try
            {
                // Field<double> throws for a missing Size column, a non-double column or a DBNull
                // value. The grouping reads every row on the first loop step, so such a failure
                // comes before any addition and 0 is returned.
                var TotalSum = dSet.AsEnumerable().GroupBy(row => row.Field<double>("Size")).Select(g => new
                {
                    Key = g.Key,
                    Sum = g.Sum(r => r.Field<double>("Size"))
                });

                foreach (var item in TotalSum)
                {
                    totalSize = totalSize + double.Parse(item.Sum.ToString());
                }
                // Rounding keeps four decimals, so 12.345678 becomes 12.3457.
                totalSize = Math.Round(totalSize, 4);
            }
            catch (Exception exp)
            {
                // This method logs under "reportviewer" rather than "publishfile", so search the
                // log for that name.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", exp.Message);
            }

            return totalSize;

        }

        /// <summary>
        /// Maps short report keys to display titles by exact, case-sensitive match. Any other
        /// value, including one already in display form, is returned unchanged. For example,
        /// "siteinventory" becomes "Site Inventory", which the writers lower-case and match as
        /// "site inventory".
        /// </summary>
        private string ConvertInternaltoDisplayReportname(string internalreportname)
        {
            switch (internalreportname)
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
                case "foldereffectiveperm":
                    return "Effective permissions of folders";
                case "listitemeffectiveperm":
                    return "Effective permissions of list items";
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
                    return internalreportname;
            }
        }
    }
}
