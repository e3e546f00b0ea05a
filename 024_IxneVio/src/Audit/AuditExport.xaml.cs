/*
 * Exports audit report tables that were prepared beforehand to files in a folder the user picks.
 * The constructor shows or hides a record-limit note based on the current module and the license
 * values in Valuestore. The caller fills dbToExport before the user clicks OK. btnOk_Click then
 * builds the target folder, with an optional timestamp subfolder, and reads the overwrite or
 * rename choice. It passes each table with four header entries to ExportExchg.ExporttoLocal.
 * Errors are written to ActiveErrorLogWriter under ModuleName and are not shown to the user.
 */
using System;   
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Data;
using System.IO;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;


namespace IxneVio.Audit
{
    public partial class AuditExport : Window
    {
        #region "Variable Declaration"
        /// <summary>
        /// Module name passed to every log write made by this window.
        /// </summary>
        private string ModuleName = "IxneVio.Audit_AuditExport";
        /// <summary>
        /// Filled by the caller before OK is clicked, and each entry leads to one ExporttoLocal
        /// call. If it is empty, OK still creates the folder but writes no file and leaves the
        /// window open.
        /// </summary>
        public List<ExportDetails> dbToExport = new List<ExportDetails>();
        /// <summary>
        /// Reused for every row, holding the four header entries that are passed to the exporter
        /// with that row's table.
        /// </summary>
        public Dictionary<string, string> collectionData = new Dictionary<string, string>();
        #endregion

        #region AuditExport
        public AuditExport()
        {
            InitializeComponent();
            // SharePoint reports take their note from SPEvalLimit and every other module takes it
            // from AuditEvalLimit. In both cases a limit of zero hides the note.
            if (Valuestore.CurrentModuleName == "SharePoint Reports")
            {
                if (Valuestore.SPEvalLimit != 0)
                {
                    // The EVAL type gets fixed "evaluation" wording, and any other type puts the
                    // license type string into the note.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.EVAL)
                    {
                        txtNotExceed.Text = $"Note: This evaluation version exports only {Valuestore.SPEvalLimit} records.\r\n";
                    }
                    else
                    {
                        txtNotExceed.Text = $"Note: This {Valuestore.gstrLicenseType} version exports only {Valuestore.SPEvalLimit} records.\r\n";
                    }
                }
                else
                {
                    txtNotExceed.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (Valuestore.AuditEvalLimit != 0)
                {
                    txtNotExceed.Text = $"Note: During {Valuestore.gstrLicenseType} period, only the first {Valuestore.AuditEvalLimit} records will be exported.\r\n";
                }
                else
                {
                    txtNotExceed.Visibility = Visibility.Hidden;

                }
            }
        }
        /// <summary>
        ///  <c> Invoke when browse button is clicked. </c> It will allows you to select the folder path where the report has to be generated.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            string methodname = "btnBrowse_Click";
            try
            {
                // This is the WinForms folder dialog. The path text changes only when the dialog
                // returns OK, so cancelling keeps the previous path.
                System.Windows.Forms.FolderBrowserDialog folderdialog = new System.Windows.Forms.FolderBrowserDialog();
                if (folderdialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtExportPath.Text = folderdialog.SelectedPath;
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, exp.Message);
            }
        }
        /// <summary>
        ///  <c> Invoke when Ok button is clicked. </c> It will allows you to select the path and generate the report.
        /// </summary> 

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // flag records an empty path and only skips the export loop. The overwrite choice,
                // the path build and the folder creation before that loop still run.
                bool flag = false;
                bool limit;
                OverwriteCondition overwritecondition = CheckingOverwriteCondition();
                if (txtExportPath.Text.Trim() == string.Empty)
                {
                    flag = true;
                    MessageBox.Show("Export Path cannot be Empty!");
                }
                string CurrentPath, _main;
                // With the box checked, a path of C:\Reports becomes C:\Reports\yyyy-MM-dd
                // HH.mm.ss in local time. Dots replace the colons because Windows does not allow
                // colons in folder names.
                if (chkExportTimeStamp.IsChecked == true)
                {
                    _main = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");
                    CurrentPath = string.Format("{0}\\{1}", txtExportPath.Text, _main);
                }
                else
                {
                    CurrentPath = txtExportPath.Text;
                }
                ExportExchg exporter = new ExportExchg();
                // The limit flag for the exporter is true whenever AuditEvalLimit is nonzero,
                // whatever the current module is.
                if (Valuestore.AuditEvalLimit != 0)
                {
                    limit = true;
                }
                else
                {
                    limit = false;
                }
                // CreateDirectory also creates any missing parent folders, so the timestamp
                // subfolder is created together with its parent.
                if (!Directory.Exists(CurrentPath))
                {
                    Directory.CreateDirectory(CurrentPath);
                }
                if (!flag)
                {
                    string sFileName = string.Empty;
                    foreach (var row in dbToExport)
                    {
                        try
                        {
                            // Clearing is required because Dictionary.Add throws on a duplicate
                            // key, and the same four keys are added again for each row.
                            collectionData.Clear();
                            collectionData.Add("Report Header", row.CategoryHeaders);
                            collectionData.Add("From Date", row.startDated);
                            collectionData.Add("To Date", row.endDated);
                            collectionData.Add("Data Available In Database", row.dbdated);
                            // A null header gives the name CustomReport, for example
                            // C:\Out\CustomReport.csv when the format text is csv. The special
                            // category name gives "Recent Password Changes" with a dot. Any other
                            // category name is followed directly by the format text, with no dot
                            // inserted.
                            if (row.CategoryHeaders == null)
                            {
                                sFileName = string.Format("{0}\\{1}.{2}", CurrentPath, "CustomReport", reptFormatValue.Text);
                            }
                            else if(row.CategoryName== "Recent Password Changes and Recent Password Changes and Recent Password Changes")
                            {
                                sFileName = string.Format("{0}\\{1}.{2}", CurrentPath, "Recent Password Changes", reptFormatValue.Text);

                            }
                            else
                            {
                                sFileName = string.Format("{0}\\{1}{2}", CurrentPath, row.CategoryName, reptFormatValue.Text);
                            }
                            // Passes the table, the target file, the overwrite or rename choice,
                            // the category, the limit flag and the header dictionary, with null as
                            // the last argument.
                            exporter.ExporttoLocal(row.categoryTable, string.Format(sFileName), overwritecondition, row.CategoryName, limit, collectionData, null);
                            this.Close();
                        }
                        catch (Exception exp)
                        {
                            // The catch is inside the loop, so a row that fails is logged and the
                            // loop moves on to the next row.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click_Report", exp.Message);
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click_Report", exp.Message);
            }
        }
        /// <summary>
        /// Maps a list box control name to its activity category label. Any name that does not
        /// match, null included, falls through to "Directory administration activities".
        /// </summary>
        private string GetCategoryName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstAuditFile":
                    return "File and Page activities";
                case "lstAuditSharing":
                    return "Sharing and access request activities";
                case "lstAuditSync":
                    return "Synchronization activities";
                case "lstAuditSPAdmin":
                    return "Site Administration activities";
                case "lstAuditMailbox":
                    return "Exchange mailbox activities";
                case "lstAuditUser":
                    return "User administration activities";
                case "lstAuditGroup":
                    return "Group administration activities";
                case "lstAuditApplication":
                    return "Application administration activities";
                case "lstAuditRole":
                    return "Role administration activities";
                case "lstAuditMicrosoftTeam":
                    return "Microsoft Teams activities";
                case "lstAuditeDiscovery":
                    return "eDiscovery activity";
                case "lstAuditFolder":
                    return "Folder activities";
                case "lstAuditSitePermission":
                    return "Site Permission activities";
                default:
                    return "Directory administration activities";
            }
        }
        /// <summary>
        /// Overwrite is the starting value, so it is also the result when neither radio button is
        /// checked.
        /// </summary>
        private OverwriteCondition CheckingOverwriteCondition()
        {
            OverwriteCondition overwrite = OverwriteCondition.overwrite;
            if (rdbOverwrite.IsChecked == true)
            {
                overwrite = OverwriteCondition.overwrite;
            }
            else if (rdbRename.IsChecked == true)
            {
                overwrite = OverwriteCondition.rename;
            }
            return overwrite;
        }
        /// <summary>
        ///  <c> Invoke when  Cancel button is clicked. </c> It will close the export window.
        /// </summary> 
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without exporting anything.
            this.Close();
        }

        #endregion
    }
    /// <summary>
    /// Describes one report to export: its header text, the category name used for the file name,
    /// its data table, and the from, to and stored-data date strings written as header entries.
    /// </summary>
    public class ExportDetails
    {
        public string CategoryHeaders { get; set; }
        public string CategoryName { get; set; }
        public DataTable categoryTable { get; set; }
        public string startDated { get; set; }
        public string endDated { get; set; }
        public string dbdated { get; set; }
    }
}
