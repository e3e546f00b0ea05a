/*
 * Exports a user's OneDrive document libraries into one folder per library under an export path.
 * The method walks the given lists and keeps only document libraries that are not excluded by
 * template and whose title was selected. For each one it shows the user and library in the status
 * label, creates the folder and awaits ExportListItemsAsync before moving on. Errors are logged,
 * not thrown, so one failing library does not stop the others.
 */
using System;
using System.Management.Automation.Runspaces;
using Microsoft.SharePoint.Client;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using MailArchiver;
using System.Management.Automation;
using Microsoft.Exchange.WebServices.Data;
using System.Reflection;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;

namespace TaskRunner
{
    public partial class frmMailExportTaskRunner : Form
    {
        /// <summary>
        /// lstListCollection picks libraries by title, and lstFolderCollection is handed unchanged
        /// to ExportListItemsAsync. Nothing is logged or exported when the collection is empty.
        /// </summary>
        private async System.Threading.Tasks.Task ProcessOneDriveListCollection(IQueryable<List> LstOneDriveCollection, ClientContext context, Web iWeb, string UserDisplayName, string ExportFolderPath, List<string> lstListCollection, List<string> lstFolderCollection)
        {
            try
            {
                if (LstOneDriveCollection.ToList().Count > 0)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection - ListOneDriveCollection Username - ", UserDisplayName);
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection - ListOneDriveCollection - ", LstOneDriveCollection.ToList().Count.ToString());

                    foreach (List iList in LstOneDriveCollection.ToList())
                    {
                        try
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection - List Title - ", iList.Title);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection - List Base Type - ", iList.BaseType.ToString());
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection - List Default View Url - ", iList.DefaultViewUrl.ToString());

                            // BaseType is compared as lowercase text, so only lists whose base
                            // type name is "documentlibrary" are exported, and other lists are
                            // skipped without a log entry.
                            if (iList.BaseType.ToString().ToLower() == "documentlibrary")
                            {
                                // Document libraries with any of these four template values are
                                // skipped.
                                if (iList.BaseTemplate != 113 && iList.BaseTemplate != 111 && iList.BaseTemplate != 114 && iList.BaseTemplate != 112)
                                {
                                    string userprogress = string.Format("{0}/{1}", UserDisplayName, iList.Title.ToString());

                                    // Controls must be updated on the UI thread, so the status
                                    // text goes through Invoke when this runs on another thread.
                                    if (OverallProgressBar.InvokeRequired)
                                    {
                                        StatusLabel.Invoke(new MethodInvoker(delegate { StatusLabel.Text = userprogress; }));
                                    }
                                    else
                                    {
                                        StatusLabel.Text = userprogress;
                                    }

                                    // An "emptynode" entry works as select-all, so every remaining
                                    // library passes this check.
                                    if (lstListCollection.Contains(iList.Title) || lstListCollection.Contains("emptynode"))
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection - Processing List Title - ", iList.Title);

                                        // ExportFolderPath is used as is, so it must already end
                                        // with a backslash: "C:\Export\" and the title "Documents"
                                        // give "C:\Export\Documents\".
                                        string folderpath = string.Format(@"{0}{1}\", ExportFolderPath, iList.Title.ToString());
                                        CreateExportDirectory(folderpath);

                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection - Library Folder created - ", folderpath);

                                        // Because this is awaited, libraries are exported one at a
                                        // time in collection order.
                                        await ExportListItemsAsync(iList, context, iWeb, UserDisplayName, folderpath, userprogress, lstFolderCollection, false, null);

                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection - List title for - ", string.Concat(iList.Title, " Exported"));
                                    }
                                }
                            }
                        }
                        catch (Exception innerException)
                        {
                            // Only the message is logged, and the loop continues with the next
                            // list.
                            Exception Ex = innerException;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection", Ex.Message);
                        }
                    }
                }
            }
            catch (Exception outerException)
            {
                // Catches failures outside the per-list handling, such as reading the collection,
                // after which the method returns normally.
                Exception Ex = outerException;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ProcessOneDriveListCollection", Ex.Message);
            }
        }
    }
}
