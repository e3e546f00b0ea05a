/*
 * Handles the export, e-mail and mail-display actions of the conversation viewer, and also holds a
 * license evaluation routine and several plain data classes. The export and e-mail handlers first
 * strip internal ID columns from exportdatatable when the report is a Conversation Search, then
 * pass the table to a file writer or a mail dialog. CheckEval writes the license type, the
 * evaluation state and per-module limits into static Valuestore fields. The export paths read
 * Valuestore.ExchgEvalLimit from there, so a nonzero Exchange limit marks later exports as
 * evaluation output. The database handlers pick their ADO.NET provider from the selector
 * GetDBConnection returns: 0 OleDb, 1 SQL Server client, 2 SQLite.
 */
using System;
using System.Data;
using System.Net.Mail;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.UI;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data.OleDb;
using System.Windows.Documents;
using Pelvera.Office.Application.Logging;
using System.Windows.Threading;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Collections.Generic;
using ExportFileDlg = O365Planning.Common.ExportFileDlg;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ConversationViewer.xaml
    /// </summary>
    public partial class ConversationViewer : UserControl
    {
        #region"Email Click Events"
        /// <summary>
        /// Exports the current exportdatatable to a file the user picks, then reports success or
        /// failure by checking whether a file exists at the chosen path.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Only Conversation Search results carry the internal columns. The SessionID check
            // means the removal runs only while that column is still in the table, so a second
            // export of the same table does not repeat it.
            if (ExportReportName == "Conversation Search")
            {
                if (exportdatatable.Columns.Contains("SessionID"))
                {
                    exportdatatable.Columns.RemoveColumns(new string[] { "SessionID", "Refreshed On", "ConID", "ItemID" });
                }
            }
            string strExportReportPath;
            strExportReportPath = @"Log\Pelvera Office 365 Management Suite ErrorLog.txt";
            // The relative path is resolved against the product's current path and passed to the
            // dialog together with the report name.
            strExportReportPath = Product.CurrentPath(ref strExportReportPath);
            ExportFileDlg objExportDlg = new ExportFileDlg(ExportReportName, strExportReportPath);
            if (objExportDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                OverwriteCondition objcondition = OverwriteCondition.overwrite;
                // The first assignment is immediately replaced, so exports always use the rename
                // condition.
                objcondition = OverwriteCondition.rename;
                bool isEval = false;
                // A nonzero Exchange record limit, set by CheckEval for the "Exchange Reports"
                // module, marks the export as evaluation output. For example, a license limit of
                // 500 gives isEval true, while 0 gives false.
                if (Valuestore.ExchgEvalLimit != 0)
                {
                    isEval = true;
                }
                else
                {
                    isEval = false;
                }
                // Nothing is written when the dialog returns an empty folder path, and the
                // existence check below then reports that the file was not exported.
                if (!string.IsNullOrEmpty(objExportDlg.folderPathValue))
                {

                    ExportExchg objExportExchg = new ExportExchg();
                    objExportExchg.ExporttoLocal(exportdatatable, objExportDlg.filePath, objcondition, ExportReportName, isEval, null, UserReportStatus);
                }
                // Success is decided only by whether a file exists at filePath afterwards, not by
                // any result from ExporttoLocal.
                if (System.IO.File.Exists(objExportDlg.filePath))
                {
                    MessageBox.Show("Report  '" + ExportReportName + "'  Exported Successfully", "Summary", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("File not exported. \n Check the log files for details.", "Summary", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// To Export the Table rows to the file
        /// </summary>
        /// <param name="dbTable" type="DataTable">Pass the type of type DataTable</param>
        private void ExportTableToFile(DataTable dbTable, string exportPath)
        {
            //To Export to File
            try
            {
                ExportExchg objExportExchg = new ExportExchg();
                OverwriteCondition objcondition = OverwriteCondition.overwrite;
                objcondition = OverwriteCondition.rename;
                bool isEval = false;
                if (Valuestore.ExchgEvalLimit != 0)
                {
                    isEval = true;
                }
                else
                {
                    isEval = false;
                }
                string strType = "User Report";
                objExportExchg.ExporttoLocal(dbTable, exportPath, objcondition, "Conversation Report", isEval, null, strType);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }

        }
        /// <summary>
        /// Runs the license evaluation object and copies its results into static Valuestore fields.
        /// It returns false when the evaluation period has expired, when the type is "not
        /// evaluation", or when any unexpected exception occurs, and true otherwise. With
        /// blnRegisterProduct true it runs registration instead of the evaluation check.
        /// strModuleName selects which per-module limits are read.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation _ZalvaVikEvaluation = null;
            bool Excute = true;
            // The application path is built from the common application data folder plus three
            // fixed subfolder names.
            string strFilePath = string.Format(@"{0}\{1}\{2}\{3}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short iRetVal;
            short iEvaltype;
            try
            {
                //License related Code
                _ZalvaVikEvaluation = new ZalvaVik.Vss_LicEvaluation();
                if ((_ZalvaVikEvaluation != null))
                {
                    _ZalvaVikEvaluation.SetAppPath(strFilePath);
                    _ZalvaVikEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                    _ZalvaVikEvaluation.ProductShortName = "Office 365 Suite";
                    _ZalvaVikEvaluation.ProductVersion = "6.3";
                    _ZalvaVikEvaluation.ModuleName = strModuleName;
                    _ZalvaVikEvaluation.ModuleVersion = strModuleVersion;
                    _ZalvaVikEvaluation.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool product = false;
                    _ZalvaVikEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref (product));
                    // When registration throws, iRetVal becomes 0. A result of 0 leaves
                    // gVssEvalType unchanged, so it keeps whatever value an earlier call set.
                    if ((blnRegisterProduct == true))
                    {
                        try
                        {
                            iRetVal = (short)_ZalvaVikEvaluation.RegisterProduct();
                        }
                        catch (Exception ex)
                        {
                            iRetVal = 0;
                        }
                        if ((iRetVal != 0))
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)iRetVal;
                        }
                    }
                    else
                    {
                        iEvaltype = 1;
                        // In the non-register path, the evaluation result itself becomes the
                        // global evaluation type that the switch below inspects.
                        Valuestore.gVssEvalType = (Valuestore.VSSEvalType)_ZalvaVikEvaluation.Evaluation("Office 365 Suite", "6.3", iEvaltype);
                    }

                    try
                    {
                        // Each module reads only its own limit keys. If reading or parsing any key
                        // throws, every limit of that module falls back to 0, and 0 is the value
                        // the export code treats as non-evaluation.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0;
                            }

                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // The three values are parsed in order. If "subfolders" fails
                                // after the first two succeed, the catch still resets all three to
                                // 0.
                                Valuestore.ExportMailBoxLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // As with the export module, a failure on any one of these five
                                // keys resets all five Manager limits to 0, including those
                                // already parsed.
                                Valuestore.MgrMailboxLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(_ZalvaVikEvaluation.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    {
                    }

                    Valuestore.gstrLicenseType = _ZalvaVikEvaluation.LicenseType;
                    Valuestore.gstrLicenseDisplayName = _ZalvaVikEvaluation.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = _ZalvaVikEvaluation.LicenseDescription;
                    Valuestore.gstrCustomerName = _ZalvaVikEvaluation.CustomerName;
                    Valuestore.gblnEvalExpired = _ZalvaVikEvaluation.IsEvalPeriodExpired;
                    // An expired evaluation makes the method return false no matter which
                    // evaluation type follows.
                    if ((Valuestore.gblnEvalExpired == true))
                    {
                        Excute = false;
                    }

                    // Each case sets the globals its license kind needs. The day counter is read
                    // only while the evaluation has not expired, so an expired evaluation keeps
                    // the earlier giNthEvalDay.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.vssEvalNotEvaluation:
                            //' No Evalutaion / Notvalid
                            Valuestore.giMaxEvalDays = _ZalvaVikEvaluation.GetTotalPeriod();
                            // The "not evaluation" type is treated as expired and blocks
                            // execution, even when IsEvalPeriodExpired was false.
                            Valuestore.gblnEvalExpired = true;
                            Excute = false;
                            break;
                        case Valuestore.VSSEvalType.vssEvalCalendarTimeLimitMessageApp:
                            Valuestore.giMaxEvalDays = _ZalvaVikEvaluation.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired != true)
                            {
                                Valuestore.giNthEvalDay = _ZalvaVikEvaluation.GetNthDay();
                            }
                            // For example, a total period of 30 produces a message that begins
                            // "This is a 30-day evaluation version". The expiry message is that
                            // text followed by a space.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        case Valuestore.VSSEvalType.vssEvalCalendarTimeLimitMessageOnly:
                            Valuestore.giMaxEvalDays = _ZalvaVikEvaluation.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired != true)
                            {
                                Valuestore.giNthEvalDay = _ZalvaVikEvaluation.GetNthDay();
                            }
                            break;
                        case Valuestore.VSSEvalType.vssIsCorporate:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.vssIsFullVersion:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }
                    _ZalvaVikEvaluation = null;
                    // This final assignment decides GB_FullVersion for every type. Corporate, full
                    // version and both calendar-limited types count as full, and anything else
                    // resets it to false, overriding the earlier switch case.
                    if ((Valuestore.gVssEvalType == Valuestore.VSSEvalType.vssIsCorporate || Valuestore.gVssEvalType == Valuestore.VSSEvalType.vssEvalCalendarTimeLimitMessageOnly || Valuestore.gVssEvalType == Valuestore.VSSEvalType.vssEvalCalendarTimeLimitMessageApp || Valuestore.gVssEvalType == Valuestore.VSSEvalType.vssIsFullVersion))
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during setup or evaluation shows a configuration warning and makes
                // the method return false.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if ((_ZalvaVikEvaluation != null))
                {
                    _ZalvaVikEvaluation = null;
                }
                Excute = false;
            }
            return Excute;
        }
        /// <summary>
        /// Strips the same internal columns as the export handler, then opens the mail dialog
        /// modally with the table, the report name and the user report status. The dialog is
        /// disposed once it closes, and errors are logged instead of shown.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExportReportName == "Conversation Search")
                {
                    if (exportdatatable.Columns.Contains("SessionID"))
                    {
                        exportdatatable.Columns.RemoveColumns(new string[] { "SessionID", "Refreshed On", "ConID", "ItemID" });
                    }
                }
                FrmE_Mail emailDialog = new FrmE_Mail(exportdatatable, ExportReportName, UserReportStatus);
                emailDialog.ShowDialog();
                emailDialog.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEmail_Click", ex.Message);
            }
        }
        #endregion
        #region "Mail Events"
        /// <summary>
        /// Opens the conversation view for a clicked hyperlink. Both conversation tables are loaded
        /// in full through whichever provider GetDBConnection selected, and the hyperlink's Tag
        /// text identifies the conversation passed to MailConversation.
        /// </summary>
        private void DiplayMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink hyperlink = (Hyperlink)sender;
                ConItem value = (ConItem)hyperlink.DataContext;
                DataTable tblResponse = new DataTable();
                DataTable tblItems = new DataTable();
                short selDatabase = 0;
                object db_Connection = null;
                // GetDBConnection returns the connection as object and reports its kind through
                // selDatabase. The casts below depend on that pairing: 0 is OleDb, 1 is SQL Server
                // and 2 is SQLite.
                db_Connection = GetDBConnection(ref selDatabase);
                if (selDatabase == 0)
                {
                    OleDbConnection objConn = (OleDbConnection)db_Connection;

                    // Each branch fills tblResponse first and tblItems second from the same two
                    // tables. A selector outside 0 to 2 leaves both tables empty.
                    using (OleDbCommand objSelectCommand = new OleDbCommand("select * from ConversationResponse_tbl", objConn))
                    {
                        using (OleDbDataAdapter objOraDataAdapt = new OleDbDataAdapter(objSelectCommand))
                        {
                            objOraDataAdapt.Fill(tblResponse);
                        }
                    }
                    using (OleDbCommand objSelectCommand = new OleDbCommand("select * from ConversationItemID_tbl", objConn))
                    {
                        using (OleDbDataAdapter objOraDataAdapt = new OleDbDataAdapter(objSelectCommand))
                        {
                            objOraDataAdapt.Fill(tblItems);
                        }
                    }
                }
                else if (selDatabase == 1)
                {
                    System.Data.SqlClient.SqlConnection objConn = (System.Data.SqlClient.SqlConnection)db_Connection;
                    using (System.Data.SqlClient.SqlCommand objSelectCommand = new System.Data.SqlClient.SqlCommand("select * from ConversationResponse_tbl", objConn))
                    {
                        using (System.Data.SqlClient.SqlDataAdapter objOraDataAdapt = new System.Data.SqlClient.SqlDataAdapter(objSelectCommand))
                        {
                            objOraDataAdapt.Fill(tblResponse);
                        }
                    }
                    using (System.Data.SqlClient.SqlCommand objSelectCommand = new System.Data.SqlClient.SqlCommand("select * from ConversationItemID_tbl", objConn))
                    {
                        using (System.Data.SqlClient.SqlDataAdapter objOraDataAdapt = new System.Data.SqlClient.SqlDataAdapter(objSelectCommand))
                        {
                            objOraDataAdapt.Fill(tblItems);
                        }
                    }
                }
                else if (selDatabase == 2)
                {
                    System.Data.SQLite.SQLiteConnection objConn = (System.Data.SQLite.SQLiteConnection)db_Connection;

                    using (System.Data.SQLite.SQLiteCommand objSelectCommand = new System.Data.SQLite.SQLiteCommand("select * from ConversationResponse_tbl", objConn))
                    {
                        using (System.Data.SQLite.SQLiteDataAdapter objOraDataAdapt = new System.Data.SQLite.SQLiteDataAdapter(objSelectCommand))
                        {
                            objOraDataAdapt.Fill(tblResponse);
                        }
                    }
                    using (System.Data.SQLite.SQLiteCommand objSelectCommand = new System.Data.SQLite.SQLiteCommand("select * from ConversationItemID_tbl", objConn))
                    {
                        using (System.Data.SQLite.SQLiteDataAdapter objOraDataAdapt = new System.Data.SQLite.SQLiteDataAdapter(objSelectCommand))
                        {
                            objOraDataAdapt.Fill(tblItems);
                        }
                    }
                }
                // The window is shown only when its constructor set newDateSelection. If it stays
                // at DateTime.MinValue, nothing is displayed.
                MailConversation formmailConversation = new MailConversation((hyperlink.Tag.ToString()), tblItems, tblResponse, "Response");
                if (formmailConversation.newDateSelection != DateTime.MinValue)
                {
                    // Owning the window by the host window and keeping it off the taskbar keeps
                    // the modal dialog tied to the viewer.
                    formmailConversation.Owner = Window.GetWindow(this);
                    formmailConversation.ShowInTaskbar = false;
                    formmailConversation.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DiplayMail_Click", ex.Message);
            }
        }
        /// <summary>
        /// Empties the named table if it exists, using the provider that GetDBConnection selects.
        /// The connection is obtained before the try block, so exceptions from GetDBConnection are
        /// not caught here.
        /// </summary>
        private void DeleteTableRows(string tblName)
        {
            short selDatabase = 0;
            object db_Connection = null;
            db_Connection = GetDBConnection(ref selDatabase);
            try
            {
                // The name is appended directly to the SQL text, so only letters, digits,
                // underscores and dots are accepted. For example, "ConversationResponse_tbl"
                // passes, while a name containing a space or a semicolon returns silently without
                // deleting anything.
                if (!System.Text.RegularExpressions.Regex.IsMatch(tblName ?? string.Empty, @"^[\w\.]+$"))
                {
                    return;
                }
                if (selDatabase == 0)
                {
                    OleDbConnection objConn = (OleDbConnection)db_Connection;
                    // DoesTableExistInDatabase takes one connection of each kind plus an index.
                    // The unused two are fresh empty connections, and the index (0 here) tells it
                    // which argument is the real one.
                    System.Data.SqlClient.SqlConnection objSQLConn = new System.Data.SqlClient.SqlConnection();
                    System.Data.SQLite.SQLiteConnection objSQLiteConn = new System.Data.SQLite.SQLiteConnection();
                    if ((DoesTableExistInDatabase(tblName, objSQLConn, objConn, objSQLiteConn, 0)))
                    {
                        using (OleDbCommand selectCommand = new OleDbCommand("Delete from " + tblName, objConn))
                        {
                            selectCommand.ExecuteNonQuery();
                        }
                    }
                }
                else if (selDatabase == 1)
                {
                    System.Data.SqlClient.SqlConnection objConn = (System.Data.SqlClient.SqlConnection)db_Connection;
                    OleDbConnection objOleConn = new OleDbConnection();
                    System.Data.SQLite.SQLiteConnection objSQLiteConn = new System.Data.SQLite.SQLiteConnection();
                    if ((DoesTableExistInDatabase(tblName, objConn, objOleConn, objSQLiteConn, 1)))
                    {
                        // SQL Server empties the table with TRUNCATE, while the OleDb and SQLite
                        // branches use DELETE FROM.
                        using (System.Data.SqlClient.SqlCommand selectCommand = new System.Data.SqlClient.SqlCommand("Truncate table " + tblName, objConn))
                        {
                            selectCommand.ExecuteNonQuery();
                        }
                    }
                }
                else if (selDatabase == 2)
                {
                    System.Data.SQLite.SQLiteConnection objConn = (System.Data.SQLite.SQLiteConnection)db_Connection;
                    OleDbConnection objOleConn = new OleDbConnection();
                    System.Data.SqlClient.SqlConnection objSQLConn = new System.Data.SqlClient.SqlConnection();
                    if ((DoesTableExistInDatabase(tblName, objSQLConn, objOleConn, objConn, 2)))
                    {
                        using (System.Data.SQLite.SQLiteCommand selectCommand = new System.Data.SQLite.SQLiteCommand("Delete from " + tblName, objConn))
                        {
                            selectCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under "DeleteDatabaseStorage" and not rethrown.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DeleteDatabaseStorage", ex.Message);
            }
        }

        #endregion
        /// <summary>
        /// Toggles the clicked expander, so each left-button press flips its expanded state.
        /// </summary>
        private void iExpander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Expander objMyButton = (Expander)sender;
            objMyButton.IsExpanded = !(objMyButton.IsExpanded);
        }
        /// <summary>
        /// Asks for new Conversation Search criteria and, when the dialog is confirmed, starts a
        /// background process with a fresh status updater. Cancelling the dialog leaves the current
        /// state untouched.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ConversationDialogWindow AdvanceWin = new ConversationDialogWindow("Conversation Search");
            AdvanceWin.lblContent.Content = "Conversation Search";
            AdvanceWin.lblContentText.Content = "Select mailbox. search for the mailitem by entering the subject of mail";
            AdvanceWin.Owner = Application.Current.MainWindow;
            bool? dialogresult = AdvanceWin.ShowDialog();
            if (dialogresult == true)
            {
                objStatusUpdater.CanCancel = true;
                objStatusUpdater.MarqueeStyle = true;
                // The dialog's exceed value and property list are copied into fields before the
                // process starts, so the process handlers can read them.
                isProcessEnded = false;
                exceedVal = AdvanceWin.exdValue;
                lstProps = AdvanceWin.lstProp;
                // A new updater replaces the previous one. Its start and cancel handlers must be
                // attached before StartProcess, or the start event would not reach
                // objStatusUpdater_ProcessStart.
                objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E2", null);
            }
        }
    }
    /// <summary>
    /// Plain field holder describing one mail: sender, recipient list, subject and mCount.
    /// </summary>
    public class MailItem
    {
        public string From;
        public string[] Recipients;
        public string Subject;
        public int mCount;
    }
    /// <summary>
    /// Holds conversation timing figures, all stored as preformatted strings rather than dates or
    /// time spans.
    /// </summary>
    public class ConversationRecord
    {
        public string ArrivalDate;
        public string FirstResponse;
        public string LastResponse;
        public string TotalResponseTime;
        public string Title;
        public string TopmostReponseTime;
        public string LeastReponseTime;
        public string PeriodOfTopMost;
        public string PeriodOfLeastResponse;
        public string SpanArrival;
    }
    /// <summary>
    /// Groups a conversation's items under its ID and subject. Items is not initialized here, so it
    /// stays null until a caller assigns a list.
    /// </summary>
    public class ConverseHeader
    {
        public string ConItemID { get; set; }
        public string ConSubject { get; set; }
        public List<ConItem> Items { get; set; }
    }
    /// <summary>
    /// One displayed entry of a conversation. DiplayMail_Click casts a hyperlink's DataContext to
    /// this type.
    /// </summary>
    public class ConItem
    {
        public string LHSVal { get; set; }
        public string RHSVal { get; set; }
        public string VisVal { get; set; }
        public string TagItem { get; set; }
    }
    /// <summary>
    /// Top-level container that nests the ConverseHeader groups under a single header string.
    /// mainCourse starts out null.
    /// </summary>
    public class MainConverse
    {
        public string topHeader { get; set; }
        public List<ConverseHeader> mainCourse { get; set; }
    }
    /// <summary>
    /// Flat record of one mailbox message with its addresses, identifiers and times. The incoming,
    /// outgoing and total mail counts are kept as strings, not numbers.
    /// </summary>
    public class ShareMailinbox
    {
        public string ObjectName { get; set; }
        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public string MailSubject { get; set; }
        public string emailitemid { get; set; }
        public string Conversationid { get; set; }
        public string shtconversationid { get; set; }
        public string mailboxtype { get; set; }
        public string SentTime { get; set; }
        public string Receivedtime { get; set; }
        public string inmailcount { get; set; }
        public string outmailcount { get; set; }
        public string totalmailcount { get; set; }
    }
}
