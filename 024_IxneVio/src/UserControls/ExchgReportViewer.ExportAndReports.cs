/*
 * Exports the report grid to a file, runs the license evaluation and stores its results in shared
 * static values, finds the log folder, checks tenant and database settings, and prepares the
 * control's fields before report data is loaded. ExportReport asks for a target file, keeps only
 * the selected columns, and passes the table to ExportTableToFile. ExportTableToFile runs
 * CheckEval first, so the evaluation type it sets decides the trial flag given to the exporter.
 * CheckEval calls getLogFOlder to build the license log path. The per-report methods copy the same
 * identity and database values from MailSuite.Support.Valuestore into instance fields, then call
 * GetInfoForTabs, which therefore sees them already set.
 */
using O365Planning.Common;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;

namespace IxneVio.UserControls
{
    /// <summary>This class for display the Selected Reports based on the Report Types</summary>
    public partial class ExchgReportViewer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Method to export the reports
        /// </summary>
        /// <param name="ExportQuery">Query for the selected columns of the grid</param>
        public bool ExportReport(string ExportQuery)
        {
            System.Collections.Generic.List<string> tableNames;
            // Looks up tables for the report recorded in the shared store, not the instance
            // fields. A report method such as MailBoxReport must already have written ReportId,
            // ReportCategory and ReportName there.
            FunctionsOfMA.GetTableNames(MailSuite.Support.Valuestore.ReportId, MailSuite.Support.Valuestore.ReportCategory, MailSuite.Support.Valuestore.ReportName, out tableNames);
            int count = tableNames.Count;
            bool succeeded = false;
            string name = string.Empty;
            string path = string.Empty;
            // Relative log path. It goes by ref into MailSuite.Support.Product.CurrentPath below,
            // and the value that call returns replaces it before it reaches the export dialog.
            string logPath = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";
            try
            {
                name = MailSuite.Support.Valuestore.ReportName;
                // Shows the WinForms wait cursor while the dialog and export run.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Replaces ':', '/' and '=' in the report name with '-'. For example, "Size/Quota:
                // A=B" becomes "Size-Quota- A-B".
                name = name.Replace(":", "-");
                name = name.Replace("/", "-");
                name = name.Replace("=", "-");
                // Collects the tenant, the cleaned report name and this control's UserName as
                // labelled pairs.
                System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
                dictionary.Add("Tenant Name", MailSuite.Support.Valuestore.TenantName);
                dictionary.Add("Report Name", name);
                dictionary.Add("Source", this.UserName);
                path = MailSuite.Support.Product.CurrentPath(ref path);
                logPath = MailSuite.Support.Product.CurrentPath(ref logPath);
                // The dialog receives the report header and the resolved log path. Only an OK
                // result leads to an export; any other result leaves the method without writing a
                // file.
                ExportFileDlg exportFileDlg = new ExportFileDlg(this.UIReportHeader, logPath);
                if (exportFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // DataView.ToTable copies the rows the view currently exposes, so the grid's
                    // filter and sort carry into the export. If ItemsSource is not a DataView, the
                    // 'as' cast yields null and the call throws into the outer catch.
                    System.Data.DataTable table = (this.lvReports.ItemsSource as System.Data.DataView).ToTable();
                    // Columns are read from the original table while they are removed from the
                    // copy. Removing from the collection being enumerated would throw.
                    System.Data.DataTable exportTable = table.Copy();
                    foreach (System.Data.DataColumn column in table.Columns)
                    {
                        // A column survives only if its exact ColumnName is in selectedColumns.
                        // With columns A, B and C and a selection of A and C, the exported table
                        // holds A and C.
                        if (!this.selectedColumns.Contains(column.ColumnName))
                        {
                            exportTable.Columns.Remove(column.ColumnName);
                        }
                    }
                    string exportPath = exportFileDlg.filePath;
                    try
                    {
                        // Any file already at the chosen path is deleted first. ExportTableToFile
                        // reports success by checking that the file exists, so an old file must
                        // not be left there. A failed delete is ignored and the export still runs.
                        if (System.IO.File.Exists(exportPath))
                        {
                            System.IO.File.Delete(exportPath);
                        }
                    }
                    catch
                    {
                    }
                    // Passes the trimmed table to ExportTableToFile, which shows the result to the
                    // user.
                    this.ExportTableToFile(exportTable, exportPath);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure in the dialog, table copy or export setup is logged under this
                // control's ModuleName.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ExportReport()", ex.Message);
                succeeded = false;
            }
            return succeeded;
        }

        /// <summary>
        /// Method to export the reports to the file
        /// </summary>
        /// <param name="dbTable">variable to refer the full table value</param>
        /// <param name="exportPath">variable to refer the export file location</param>
        private void ExportTableToFile(System.Data.DataTable dbTable, string exportPath)
        {
            try
            {
                ExportExchg exportExchg = new ExportExchg();
                OverwriteCondition overwriteCondition = OverwriteCondition.overwrite;
                // The exporter is given the rename condition; the earlier overwrite value is
                // replaced before use.
                overwriteCondition = OverwriteCondition.rename;
                bool flag = false;
                // Runs the license check for this module so that gVssEvalType is current when it
                // is read next. Only that shared side effect is used here; the returned bool is
                // ignored.
                this.CheckEval(false, "Exchange Reports", "6.3");
                // The exporter's flag is true only for a Trial evaluation. Every other type passes
                // false, including the expired, full-feature and corporate types.
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Trial)
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
                // Hands the exporter the table, target path, rename condition, report header and
                // trial flag. The remaining arguments are null and an empty string.
                exportExchg.ExporttoLocal(dbTable, exportPath, overwriteCondition, this.UIReportHeader, flag, null, "");
                // The success message appears only if a file exists at exportPath after the call.
                // ExportReport deleted any earlier file there, so a file found now came from this
                // export.
                if (System.IO.File.Exists(exportPath))
                {
                    System.Windows.MessageBox.Show("Exported successfully", "Report Export", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (System.Exception exception)
            {
                // Export failures are logged under fixed source labels, not under ModuleName.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", exception.Message);
            }
        }

        /// <summary>
        /// Method to check eval and display the text
        /// </summary>
        /// <param name="blnRegisterProduct">Option to check the product whether register or not</param> <param name="strModuleName">variable to refer module name</param> <param name="strModuleVersion">variable to refer module version</param> <returns>Returns true, if eval successful; false, otherwise</returns>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // A new evaluation object is created on each call, so no license state is carried
            // between calls inside this method.
            ZalvaVik.Vss_LicEvaluation vss_LicEvaluation = new ZalvaVik.Vss_LicEvaluation();
            // Builds a four-part path rooted at the machine-wide CommonApplicationData folder and
            // passes it to SetAppPath.
            string text = string.Format("{0}\\{1}\\{2}\\{3}", new object[]
            {
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                "Pelvera",
                "Pelvera Office 365 Management Suite",
                "6x"
            });
            // Starts true. It becomes false only when the evaluation period has expired, when the
            // type is expired, or when an exception is caught.
            bool result = true;
            try
            {
                if (vss_LicEvaluation != null)
                {
                    // Called for its side effects: it creates the Config folder and the log folder
                    // if they are missing. Its returned path is discarded here and fetched again
                    // below.
                    UserControls.ExchgReportViewer.getLogFOlder();
                    vss_LicEvaluation.SetAppPath(text);
                    vss_LicEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                    vss_LicEvaluation.ProductShortName = "Office 365 Suite";
                    vss_LicEvaluation.ProductVersion = "6.3";
                    vss_LicEvaluation.ModuleName = strModuleName;
                    string text2 = UserControls.ExchgReportViewer.getLogFOlder();
                    vss_LicEvaluation.ModuleVersion = strModuleVersion;
                    // Appends the Log subfolder and file name to the folder from getLogFOlder. If
                    // that call failed and returned an empty string, the result starts with a
                    // backslash and points at the current drive's root.
                    vss_LicEvaluation.ProductLogFilePath = string.Format("{0}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt", text2);
                    vss_LicEvaluation.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool flag = false;
                    // SetProductTitle reports through the ref flag, but the flag is not read
                    // afterwards.
                    vss_LicEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref flag);
                    if (blnRegisterProduct)
                    {
                        // The registration result is cast to the evaluation type only when it is
                        // non-zero. A zero result leaves the earlier gVssEvalType unchanged.
                        int num = (int)vss_LicEvaluation.RegisterProduct();
                        if (num != 0)
                        {
                            MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)num;
                        }
                    }
                    else
                    {
                        short moduleId = 1;
                        // Without registration, the evaluation call sets the type directly, using
                        // module id 1.
                        MailSuite.Support.Valuestore.gVssEvalType = vss_LicEvaluation.Evaluation("Office 365 Suite", "6.3", moduleId);
                    }
                    try
                    {
                        // The module name picks which license limits are parsed into the shared
                        // store. A name matching no branch changes no limit. The string comparison
                        // is exact, so a different casing matches no branch.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // int.Parse accepts plain integers, so "500" gives 500. A missing
                                // "records" key or a value such as "unlimited" or "1,000" throws,
                                // and the catch sets the limit to 0.
                                MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                // Same rule as above for this module's record limit: parse the
                                // "records" entry, or use 0 if it is missing or not a plain
                                // integer.
                                MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                // Same parse-or-zero rule for this module's "records" limit.
                                MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                // Same parse-or-zero rule, stored in the Teams record limit.
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // The three limits are parsed in order inside one try block.
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(vss_LicEvaluation.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(vss_LicEvaluation.LicenseLimit["public folders"]);
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(vss_LicEvaluation.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                // One failure zeroes all three limits, including any already
                                // parsed. If "mailboxes" is 250 but "public folders" is missing,
                                // the mailbox limit is first set to 250 and then reset to 0 here.
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // Five limits are parsed in sequence; any missing key or bad value
                                // stops the sequence.
                                MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(vss_LicEvaluation.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(vss_LicEvaluation.LicenseLimit["admin roles"]);
                                MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(vss_LicEvaluation.LicenseLimit["groups"]);
                                MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(vss_LicEvaluation.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                // As in the branch above, one bad entry resets every limit of this
                                // module to 0, even those that parsed successfully.
                                MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
                                MailSuite.Support.Valuestore.MgrGroupLimit = 0;
                                MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // License type, display name, description and customer name are copied for
                    // every module, whichever limit branch ran.
                    MailSuite.Support.Valuestore.gstrLicenseType = vss_LicEvaluation.LicenseType;
                    MailSuite.Support.Valuestore.gstrLicenseDisplayName = vss_LicEvaluation.LicenseDisplayName;
                    MailSuite.Support.Valuestore.gstrLicenseDescription = vss_LicEvaluation.LicenseDescription;
                    MailSuite.Support.Valuestore.gstrCustomerName = vss_LicEvaluation.CustomerName;
                    // An expired evaluation period makes the method return false, even for a type
                    // whose switch case below does not clear result.
                    MailSuite.Support.Valuestore.gblnEvalExpired = vss_LicEvaluation.IsEvalPeriodExpired;
                    if (MailSuite.Support.Valuestore.gblnEvalExpired)
                    {
                        result = false;
                    }
                    // The evaluation type decides which day counters are read; the expired case
                    // always marks the evaluation as expired and makes this method return false,
                    // whatever the expiry flag read above said.
                    switch (MailSuite.Support.Valuestore.gVssEvalType)
                    {
                        case MailSuite.Support.Valuestore.VSSEvalType.VSSEvalTypeExpired:
                            MailSuite.Support.Valuestore.giMaxEvalDays = vss_LicEvaluation.GetTotalPeriod();
                            MailSuite.Support.Valuestore.gblnEvalExpired = true;
                            result = false;
                            break;
                        // Trial reads the total period. It reads the current day only while the
                        // evaluation has not expired, so after expiry giNthEvalDay keeps its
                        // earlier value.
                        case MailSuite.Support.Valuestore.VSSEvalType.Trial:
                            MailSuite.Support.Valuestore.giMaxEvalDays = vss_LicEvaluation.GetTotalPeriod();
                            if (!MailSuite.Support.Valuestore.gblnEvalExpired)
                            {
                                MailSuite.Support.Valuestore.giNthEvalDay = vss_LicEvaluation.GetNthDay();
                            }
                            // Puts the total period into the message text. For example, a 30-day
                            // period gives "This is a 30-day evaluation version of" followed by
                            // the product name.
                            MailSuite.Support.Valuestore.gStr_EvalMesg = "This is a " + MailSuite.Support.Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            // The expiry message is the evaluation message plus one trailing
                            // space.
                            MailSuite.Support.Valuestore.GStr_EvalExpMesg = MailSuite.Support.Valuestore.gStr_EvalMesg + " ";
                            break;
                        // Full feature reads the same day counters as Trial but sets no message
                        // text.
                        case MailSuite.Support.Valuestore.VSSEvalType.VssEvalTypeFullFeature:
                            MailSuite.Support.Valuestore.giMaxEvalDays = vss_LicEvaluation.GetTotalPeriod();
                            if (!MailSuite.Support.Valuestore.gblnEvalExpired)
                            {
                                MailSuite.Support.Valuestore.giNthEvalDay = vss_LicEvaluation.GetNthDay();
                            }
                            break;
                        case MailSuite.Support.Valuestore.VSSEvalType.Corporate:
                            // This method only ever sets the corporate flag to true, so once set
                            // it stays true for later calls.
                            MailSuite.Support.Valuestore.GB_IsCorporate = true;
                            break;
                        case MailSuite.Support.Valuestore.VSSEvalType.Unregistered:
                            MailSuite.Support.Valuestore.GB_FullVersion = true;
                            break;
                    }
                    vss_LicEvaluation = null;
                    // Full-version status is decided only after the switch, so it overrides the
                    // value the Unregistered case set above; Corporate, Commercial, full feature
                    // and Unregistered count as full, and every other evaluation type, Trial and
                    // expired included, clears it.
                    if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Corporate || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Commercial || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VssEvalTypeFullFeature || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Unregistered)
                    {
                        MailSuite.Support.Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        MailSuite.Support.Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception from the license component shows a configuration warning and
                // returns false. Shared values already written before the exception are left as
                // they are.
                System.Windows.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                if (vss_LicEvaluation != null)
                {
                    vss_LicEvaluation = null;
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Getting the log folder for the loading 
        /// </summary>
        /// <returns>Return string value correspongding to log folder</returns>
        public static string getLogFOlder()
        {
            // Empty string is returned if building the path or reading the settings fails.
            string result = string.Empty;
            try
            {
                // Builds the Config folder path under CommonApplicationData and creates it if it
                // is missing, before looking for settings.xml inside it.
                string text = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", new object[]
                {
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                    "Pelvera",
                    "Pelvera Office 365 Management Suite",
                    "6x",
                    "Config"
                });
                if (!System.IO.Directory.Exists(text))
                {
                    System.IO.Directory.CreateDirectory(text);
                }
                string text2 = string.Format("{0}\\settings.xml", text);
                // Without settings.xml, the log folder falls back to a named folder under the
                // CommonDocuments special folder.
                if (!System.IO.File.Exists(text2))
                {
                    result = string.Format("{0}\\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Reads every AppdataFolder element, and each one found overwrites result, so
                    // the last one wins. If an element has no Location child, Element returns
                    // null, .Value throws, the error is logged, and result keeps its previous
                    // value.
                    foreach (System.Xml.Linq.XElement item in System.Xml.Linq.XDocument.Load(text2).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            result = item.Element("Location").Value;
                        }
                        catch (System.Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // Creates the chosen folder if it is missing. If result is still empty, for
                // example when settings.xml has no AppdataFolder element, CreateDirectory("")
                // throws ArgumentException. The outer catch logs it and an empty string is
                // returned.
                if (!System.IO.Directory.Exists(result))
                {
                    System.IO.Directory.CreateDirectory(result);
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Collects the distinct values of each row's first column, in the order they first appear.
        /// Rows "a", "b", "a" give ["a", "b"]. A DBNull cell becomes an empty string. A failing row
        /// is logged and skipped. A null table is logged by the outer catch, and an empty list is
        /// returned.
        /// </summary>
        private System.Collections.Generic.List<string> LoadUserNames(System.Data.DataTable dTable)
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            try
            {
                foreach (System.Data.DataRow row in dTable.Rows)
                {
                    try
                    {
                        string userName = row.ItemArray[0].ToString();
                        if (!list.Contains(userName))
                        {
                            list.Add(userName);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmreports", "loadusernames", ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmreports", "loadusernames", ex.Message);
            }
            return list;
        }

        /// <summary>
        /// Used to generate the report
        /// </summary>
        public void SetInfoForUsers()
        {
            try
            {
                FunctionsOfMA functionsOfMA = new FunctionsOfMA();
                // The report database name comes from the tenant name in the shared store.
                string reportDataBaseName = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");
                // Opens a connection with the instance SQL fields and stores the opened objects in
                // the Sqlconnection, oledbconn and sqliteConn fields. If opening fails, nothing
                // else happens and no message is shown.
                if (MailSuite.Support.Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, reportDataBaseName, out Sqlconnection, out oledbconn, out sqliteConn, DBType, "", MailSuite.Support.Valuestore.accessdblocation))
                {
                    // Records the fetch time as a string in the current culture's format.
                    MailSuite.Support.Valuestore.Timestamp = System.DateTime.Now.ToString();
                    System.Collections.Generic.List<string> tableNames;
                    // Uses the instance ReportId, ReportCategory and ReportName, so one of the
                    // per-report methods must have set them first.
                    FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out tableNames);
                    foreach (string table in tableNames)
                    {
                        // Every table of the report is checked and created if needed before any
                        // data is fetched into it.
                        functionsOfMA.CheckAndCreateTable(table, Sqlconnection, oledbconn, sqliteConn, DBType, "");
                    }
                    // Passes a mix of shared-store values and instance fields, including the SQL
                    // user, password and authentication fields that the per-report methods copied.
                    functionsOfMA.GetData(MailSuite.Support.Valuestore.TenantName, MailSuite.Support.Valuestore.Url, MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, MailSuite.Support.Valuestore.SqlServerName, SqlUserName, SqlPassword, SqlAthentication, MailSuite.Support.Valuestore.DBType, ReportId, ReportCategory, ReportName, MailSuite.Support.Valuestore.AllMailbox, MailSuite.Support.Valuestore.SpecificMailbox, MailSuite.Support.Valuestore.RecipientCollection, ItemSearchFilterCollection, MailSuite.Support.Valuestore.dicProxy, ReportTypeValue, MailSuite.Support.Valuestore.StartDate, MailSuite.Support.Valuestore.EndDate, "", "", "", "", "", null, null, SendAsPermission, FullAccessPermission, false, null, "", null, false, false, null, "", null);
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "setinfoforusers", ex.Message);
            }
        }

        /// <summary>
        /// Used to check the credential
        /// </summary>
        /// <returns>Return true, if credential validation success; false, otherwise</returns>
        private bool CheckCredValues()
        {
            bool result = false;
            try
            {
                // Requires tenant and user, plus either a password or MFA, plus a SQL server name
                // unless DBType is 0 or 2. For example, DBType 1 with an empty server name fails
                // here and shows the tenant settings message.
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.TenantName) && !string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.SqlServerName) || MailSuite.Support.Valuestore.DBType == 0 || MailSuite.Support.Valuestore.DBType == 2))
                {
                    if (MailSuite.Support.Valuestore.DBType == 0)
                    {
                        // DBType 0 passes only if the Access file at accessdblocation exists.
                        if (MailSuite.Support.Common.DoesMDBExist(MailSuite.Support.Valuestore.accessdblocation))
                        {
                            result = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("This Module requires MS Access database to proceed. Click Settings and Click Database settings to provide MS Access settings.", "Pelvera Office 365 Management Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "MDB-Database does not exist");
                        }
                    }
                    else if (MailSuite.Support.Valuestore.DBType == 2)
                    {
                        // DBType 2 uses the same DoesMDBExist check, applied to the SQLite file
                        // location.
                        if (MailSuite.Support.Common.DoesMDBExist(MailSuite.Support.Valuestore.SqliteDbLocation))
                        {
                            result = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("SQLite database doesn't exist", "Pelvera Office 365 Management Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQLite database does not exist");
                        }
                    }
                    else if (MailSuite.Support.Valuestore.DBType == 1)
                    {
                        string errorText = string.Empty;
                        // The SQL check reports its error errorText through the ref argument, which is
                        // appended to the log entry.
                        if (MailSuite.Support.Common.DoesDatabaseExist(MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, ""), MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, ref errorText))
                        {
                            result = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("This Module requires SQL database to proceed. Click Settings and Click Database settings to provide SQL Server settings. ", "Pelvera Office 365 Management Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQl-Database does not exist" + errorText);
                        }
                    }
                }
                else
                {
                    // Shown when any required tenant, credential or server value is missing.
                    System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Settings to provide Tenant settings, Database settings and Exchange settings. ", "Pelvera Office 365 Management Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (System.Exception ex)
            {
                // An unexpected exception is logged and the method returns false.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "checkcredvalues", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Used to generate the result in mail box report
        /// </summary>
        private void MailBoxReport()
        {
            try
            {
                // Copies credentials from the shared store into this control's fields.
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                // UIReportName becomes the report id, UIReportType the category and UIReportHeader
                // the name. They are written back to the shared store so that ExportReport's table
                // lookup uses the same report.
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                // The mailbox selection comes from the shared store here, not from the recipient
                // picker.
                AllMailbox = MailSuite.Support.Valuestore.AllMailbox;
                SpecificMailbox = MailSuite.Support.Valuestore.SpecificMailbox;
                RecipientCollection = MailSuite.Support.Valuestore.RecipientCollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                // Called last, so it sees every field set above.
                GetInfoForTabs();
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "MailBoxReport", ex.Message);
            }
        }

        /// <summary>
        /// Used to generate the result in mail item report
        /// </summary>
        private void MailItemReport()
        {
            try
            {
                // Same sequence as MailBoxReport: credentials, report identity, shared-store
                // mailbox selection, then database settings.
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                AllMailbox = MailSuite.Support.Valuestore.AllMailbox;
                SpecificMailbox = MailSuite.Support.Valuestore.SpecificMailbox;
                RecipientCollection = MailSuite.Support.Valuestore.RecipientCollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                // Runs after all fields are assigned.
                GetInfoForTabs();
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "mailitemreport", ex.Message);
            }
        }

        private void MailUserReport()
        {
            try
            {
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                // The mailbox selection is taken from the recipient picker dialog's static values,
                // not from the shared store.
                AllMailbox = RecipientPickerDialog.AllMailBox;
                SpecificMailbox = RecipientPickerDialog.SpecificMailbox;
                RecipientCollection = RecipientPickerDialog.Recipientcollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                // Runs after all fields are assigned.
                GetInfoForTabs();
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "mailuserreport", ex.Message);
            }
        }

        private void DistributionGroupReport()
        {
            try
            {
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                // Mailbox selection is read from the shared store, as in MailBoxReport.
                AllMailbox = MailSuite.Support.Valuestore.AllMailbox;
                SpecificMailbox = MailSuite.Support.Valuestore.SpecificMailbox;
                RecipientCollection = MailSuite.Support.Valuestore.RecipientCollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                // Runs after all fields are assigned.
                GetInfoForTabs();
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "groupreport", ex.Message);
            }
        }

        private void MailContactReport()
        {
            try
            {
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                // The mailbox selection comes from the recipient picker, as in MailUserReport.
                AllMailbox = RecipientPickerDialog.AllMailBox;
                SpecificMailbox = RecipientPickerDialog.SpecificMailbox;
                RecipientCollection = RecipientPickerDialog.Recipientcollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                // Runs after all fields are assigned.
                GetInfoForTabs();
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "mailcontactreport", ex.Message);
            }
        }

        /// <summary>
        /// Used to generate the result in public folder report
        /// </summary>
        private void PublicFolderReport()
        {
            try
            {
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                // The mailbox selection comes from the recipient picker before the report identity
                // is pushed to the shared store; the order has no effect on the values.
                AllMailbox = RecipientPickerDialog.AllMailBox;
                SpecificMailbox = RecipientPickerDialog.SpecificMailbox;
                RecipientCollection = RecipientPickerDialog.Recipientcollection;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                // Runs after all fields are assigned.
                GetInfoForTabs();
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "publicfolderreport", ex.Message);
            }
        }

        private void OtherReport()
        {
            try
            {
                // tabdisplay and dgridchange are set before loading. dgridchange stays true only
                // while GetInfoForTabs runs and is cleared once it returns.
                tabdisplay = true;
                MailSuite.Support.Valuestore.dgridchange = true;
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                AllMailbox = RecipientPickerDialog.AllMailBox;
                SpecificMailbox = RecipientPickerDialog.SpecificMailbox;
                RecipientCollection = RecipientPickerDialog.Recipientcollection;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                // Only this report method pushes the instance start and end dates into the shared
                // store before loading.
                MailSuite.Support.Valuestore.StartDate = StartDate;
                MailSuite.Support.Valuestore.EndDate = EndDate;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                GetInfoForTabs();
                // This reset is skipped if GetInfoForTabs throws, because control goes straight to
                // the catch.
                MailSuite.Support.Valuestore.dgridchange = false;
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "otherreport", ex.Message);
            }
        }

        /// <summary>
        /// Used to generate the result in licence report
        /// </summary>
        /// <param name="ReportValue">string value with report name</param>
        private void LicenceReport(string ReportValue)
        {
            try
            {
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                // Two input codes map to each license report. For example, "LI6" selects "L2",
                // "License type by users".
                if (ReportValue == "LI1" || ReportValue == "LI5")
                {
                    ReportId = "L1";
                    ReportCategory = "License";
                    ReportName = "Organization License";
                    MailSuite.Support.Valuestore.ReportId = "L1";
                    MailSuite.Support.Valuestore.ReportCategory = "License";
                    MailSuite.Support.Valuestore.ReportName = "Organization License";
                }
                else if (ReportValue == "LI2" || ReportValue == "LI6")
                {
                    ReportId = "L2";
                    ReportCategory = "License";
                    ReportName = "License type by users";
                    MailSuite.Support.Valuestore.ReportId = "L2";
                    MailSuite.Support.Valuestore.ReportCategory = "License";
                    MailSuite.Support.Valuestore.ReportName = "License type by users";
                }
                else if (ReportValue == "LI3" || ReportValue == "LI7")
                {
                    ReportId = "L3";
                    ReportCategory = "License";
                    ReportName = "Users by license type";
                    MailSuite.Support.Valuestore.ReportId = "L3";
                    MailSuite.Support.Valuestore.ReportCategory = "License";
                    MailSuite.Support.Valuestore.ReportName = "Users by license type";
                }
                else if (ReportValue == "LI4" || ReportValue == "LI8")
                {
                    ReportId = "L4";
                    ReportCategory = "License";
                    ReportName = "License count by license type";
                    MailSuite.Support.Valuestore.ReportId = "L4";
                    MailSuite.Support.Valuestore.ReportCategory = "License";
                    MailSuite.Support.Valuestore.ReportName = "License count by license type";
                }
                else if (ReportValue == "LI11" || ReportValue == "LI12")
                {
                    // LI11 and LI12 both map to L11.
                    ReportId = "L11";
                    ReportCategory = "License";
                    ReportName = "License count by Groups – Summary";
                    MailSuite.Support.Valuestore.ReportId = "L11";
                    MailSuite.Support.Valuestore.ReportCategory = "License";
                    MailSuite.Support.Valuestore.ReportName = "License count by Groups – Summary";
                }
                // A ReportValue that matches no code above leaves ReportId, ReportCategory,
                // ReportName and the shared store unchanged from the previous report. Database
                // settings are still copied and GetInfoForTabs still runs.
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                GetInfoForTabs();
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "licesereport", ex.Message);
            }
        }
    }
}
