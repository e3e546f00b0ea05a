/*
 * Shows response-time reports for mail conversations in a WPF user control that has a summary
 * grid, a detailed grid filtered by mail type, and export and email actions. Refresh opens a user
 * picker, then ConversationReportLoadData opens the report database, fills the period and time
 * labels, runs the analytics status dialog and lets FrmOutputDisplay fill the summary grid.
 * Choosing a mail type stores it in Valuestore.ResponseTimeSummarySelectedMailType and opens a
 * wait dialog; the dialog's ProcessStart queues WaitToLoad, which copies
 * Valuestore.ReponseTimeReportrecordstable into a fresh table bound to the detailed grid. Export
 * sets isExportBool first, so the WaitToLoad run inside ExportRecordsToFile also hands its table
 * to recordscollection, which is what gets written. The selected mail type and selecteditemname
 * decide the report title and which grid is used for email and export.
 */
using MailboxReceipentCollection = MailSuite.Support.TeamsReceipentCollection;
namespace Mail_Analytics.Conversation_UserControl
{
    #region Using namespaces.
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using Microsoft.Win32;    
    using System.Timers;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.IO;
    using MailSuite.Support;
    using System.Windows.Data;
    using Mail_Analytics.User_Control;
    using Pelvera.Office.Application.Logging;
    using Pelvera.Office.Application.UI;
    using System.Collections.Generic;
    using System.Data.SQLite;
    #endregion

    #region Public class
    /// <summary>
    /// ConversationReportDisplay class contains the source code for handaling the
    /// Display Information of Converstaion Analytics.
    /// </summary>
    public partial class ConversationReportDisplay : UserControl
    {

        #region user variable

       /// <summary>
       /// Filled through out parameters of Common.OpenSQLConnection in ExportBegin and
       /// ConversationReportLoadData; which of the three connections is used follows
       /// Valuestore.DBType.
       /// </summary>
       public SqlConnection sqlconnection;
       public OleDbConnection oldbconnection;
       public SQLiteConnection sqlliteconnection;

        /// <summary>
        /// These are copied from Valuestore when the control is built, so
        /// ConversationReportLoadData sees the credentials of that moment, while ExportBegin reads
        /// Valuestore directly each time.
        /// </summary>
        public string SqlServerName = Valuestore.SqlServerName;
        public string SqlUserName = Valuestore.SqlUserName;
        public string SqlPassword = Valuestore.SqlPassword;
        /// <summary>
        /// Set from Valuestore.ReportName in the constructor; it picks the combo items, the report
        /// title and the exporter's report type. btnexport_Click stores it back with ':', '/' and
        /// '=' replaced by '-'.
        /// </summary>
        private string ReportType = string.Empty;
        /// <summary>
        /// True until the detailed view has loaded once; BtnRefresh_Click sets it back to true so
        /// the next detailed view starts again from "None".
        /// </summary>
        private bool firsttimehtml = true;
        /// <summary>
        /// When true, WaitToLoad gives the table it builds to recordscollection and to
        /// Valuestore.ReponseTimeReportrecordstable; MailboxChangedIndex sets it back to false for
        /// ordinary display loads.
        /// </summary>
        public bool isExportBool = false;
        public ConversationReportDisplay.UpdateCallback ProcssUpdater;


        /// <summary>
        /// Replaced with the picker's selection in BtnRefresh_Click and passed to
        /// FrmAnalyticsStatus during the load.
        /// </summary>
        public List<MailboxReceipentCollection> userconve = new List<MailboxReceipentCollection>();
        public List<MailboxReceipentCollection> DistributionGroupList = new List<MailboxReceipentCollection>();
        public List<MailboxReceipentCollection> SharedMailboxList = new List<MailboxReceipentCollection>();
        /// <summary>
        /// The table ExportRecordsToFile hands to the exporter; WaitToLoad replaces it during an
        /// export, and the GetRecords methods fill it from a session table.
        /// </summary>
        public DataTable recordscollection = new DataTable();

        public string ReportObjectType = string.Empty;
        /// <summary>
        /// Created anew on each mail type change; its ProcessStart event is what leads to
        /// WaitToLoad.
        /// </summary>
        private ProcessStatusUpdater waitdialog;
        public string modulename = "ConversationReportDisplay()";
        /// <summary>
        /// An empty value means the summary view is current and btnEmail_Click sends the summary
        /// grid; otherwise it holds a mail type label and the detailed grid is sent. It is also
        /// passed to the exporter.
        /// </summary>
        public string selecteditemname = string.Empty;
        public BackgroundWorker MailsCollectingBGWorker = new BackgroundWorker();

        public delegate void UpdateCallback();

        #endregion

        #region Constructor Related
        /// <summary>
        /// Constructor of this user control. It will Initialize all
        /// child controls and fill the mail type list.
        /// </summary>
        public ConversationReportDisplay()
        {
            InitializeComponent();
             ReportType = Valuestore.ReportName;
            FrmOutputDisplay exc = new FrmOutputDisplay(ReportType);
            // The mail type combo and its label start hidden; only the detailed view shows them.
            MailTypeCombo.Visibility = Visibility.Collapsed;
            MailTypeTxtBlock.Visibility = Visibility.Collapsed;
            // The distribution group report gets six choices, without the two "Unresponded
            // Automatic/User Mails" entries; the shared mailbox report and every other report get
            // the same eight choices, with "None" at index 0 in each list.
            if (ReportType == "ResponseTimeSummaryDistributionGroup")
            {
                MailTypeCombo.Items.Add("None");
                MailTypeCombo.Items.Add("Responded Mails");
                MailTypeCombo.Items.Add("Unresponded Mails");
                MailTypeCombo.Items.Add("Responses within Response Time Limit");
                MailTypeCombo.Items.Add("Responses Exceeding Response Time Limit");
                MailTypeCombo.Items.Add("Average Response Time");
            }
            else if (ReportType == "Response_Time_Shared_Mailbox_Summary")
            {
                MailTypeCombo.Items.Add("None");
                MailTypeCombo.Items.Add("Responded Mails");
                MailTypeCombo.Items.Add("Unresponded Mails");
                MailTypeCombo.Items.Add("Unresponded Automatic Mails");
                MailTypeCombo.Items.Add("Unresponded User Mails");
                MailTypeCombo.Items.Add("Responses within Response Time Limit");
                MailTypeCombo.Items.Add("Responses Exceeding Response Time Limit");
                MailTypeCombo.Items.Add("Average Response Time");
            }
            else
            {
                MailTypeCombo.Items.Add("None");
                MailTypeCombo.Items.Add("Responded Mails");
                MailTypeCombo.Items.Add("Unresponded Mails");
                MailTypeCombo.Items.Add("Unresponded Automatic Mails");
                MailTypeCombo.Items.Add("Unresponded User Mails");
                MailTypeCombo.Items.Add("Responses within Response Time Limit");
                MailTypeCombo.Items.Add("Responses Exceeding Response Time Limit");
                MailTypeCombo.Items.Add("Average Response Time");
            }
        }
        #endregion

        #region Summary View button events .
        /// <summary>
        /// This function is invoked, when user clicks the Summary button in the UserInbox UI page.
        /// This will fetch the session info from the DB and load that info in the summary datagrid.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Routed event arguments.</param>
        private void btnSummaryView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The summary view clears the stored mail type, so a later export or email titles
                // the report with " - Summary". For example, "Resp_Time_Summary" then gives
                // "Response Time Summary for Mailbox - Summary".
                ConversationsummaryDatagrid.Visibility = Visibility.Visible;
                selecteditemname = "ResponseTimeSummary";   
                DetailedViewGrid.Visibility = Visibility.Collapsed;                
                ViewSelectionGrid.Visibility = Visibility.Visible;
                btnDetailedView.FontWeight = FontWeights.Normal;
                btnSummaryView.FontWeight = FontWeights.Bold;
                btnprevious.Visibility = Visibility.Visible;
                lblPagenumber.Visibility = Visibility.Hidden;
                pagingpanel.Visibility = Visibility.Visible;
                ExportStatusPanel.Visibility = Visibility.Visible;
                MailTypeCombo.Visibility = Visibility.Collapsed;
                MailTypeTxtBlock.Visibility = Visibility.Collapsed;
                Valuestore.ResponseTimeSummarySelectedMailType = "";
                // selecteditemname ends up empty here, which btnEmail_Click reads as "send the
                // summary grid".
                selecteditemname = "";
                lblNoRecordsFound.Visibility = Visibility.Collapsed;
                
                // A fresh FrmOutputDisplay for the current report type is given the summary grid
                // before ResponseTimeReports is called.
                FrmOutputDisplay exc = new FrmOutputDisplay(ReportType);
                exc.DataGridConversationsummary = ConversationsummaryDatagrid;
                exc.ResponseTimeReports();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(modulename, "btnSummaryView_Click", ex.Message);
            }
        }
        #endregion
        #region ExportInbox events
        /// <summary>
        ///  This function is invoked, when user clicks the detailed button in the UI page.
        ///  This will fetch the session info from the database.. and populte in the detailed grid.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Routed event argments.</param>
        private void btnDetailedView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConversationsummaryDatagrid.Visibility = Visibility.Collapsed;
                btnSummaryView.FontWeight = FontWeights.Normal;
                DetailedViewGrid.Visibility = Visibility.Visible;
                btnDetailedView.FontWeight = FontWeights.Bold;
                btnSummaryView.FontWeight = FontWeights.Normal;
                btnprevious.Visibility = Visibility.Hidden;
                lblPagenumber.Visibility = Visibility.Visible;
                ViewSelectionGrid.Visibility = Visibility.Visible;
                pagingpanel.Visibility = Visibility.Visible;
                ExportStatusPanel.Visibility = Visibility.Visible;
                MailTypeCombo.Visibility = Visibility.Visible;
                MailTypeTxtBlock.Visibility = Visibility.Visible;

                // Carries the combo's current choice into Valuestore and selecteditemname, so the
                // export and email titles name it; with no selection the values stay as the
                // summary view left them.
                if (MailTypeCombo.SelectedItem != null)
                {
                    Valuestore.ResponseTimeSummarySelectedMailType = MailTypeCombo.SelectedItem.ToString();
                    selecteditemname = MailTypeCombo.SelectedItem.ToString();
                }
                lblNoRecordsFound.Visibility = Visibility.Collapsed;


                // On the first detailed view the combo is forced to "None" and a load is started.
                // If the combo was not already at index 0, setting SelectedIndex also raises
                // MailTypeCombo_SelectionChanged, which starts its own load through
                // MailboxChangedIndex.
                if (firsttimehtml)
                {
                    MailTypeCombo.SelectedIndex = 0;
                    selecteditemname = "None";
                    MailboxChangedIndex(selecteditemname);
                    firsttimehtml = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(modulename, "btnDetailedView_Click", ex.Message);
            }
        }
        #endregion


        #region Export click events
        /// <summary>
        /// This function is used to export the currently loaded Inbox datas.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Routed event arguments.</param>
        private void btnexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must be set before ExportRecordsToFile runs WaitToLoad, so the rebuilt table
                // becomes recordscollection; it stays true until the next mail type change.
                isExportBool = true;
                string logname = "Log\\Fabrikam Office 365 Management Suite ErrorLog.txt";// error log filename
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                // Replaces characters with '-' and stores the result back in the field. For
                // example, "A:B/C" becomes "A-B-C". The four report names checked below contain
                // none of these characters, so they still match.
                ReportType = ReportType.Replace(":", "-");
                ReportType = ReportType.Replace("/", "-");
                ReportType = ReportType.Replace("=", "-");

                string sheetname = string.Empty;

                // Maps the report type to a readable title. Any other type leaves the title empty,
                // so it becomes only " - Summary" or " - " plus the mail type.
                if (ReportType == "Resp_Time_Summary")
                {
                    sheetname = "Response Time Summary for Mailbox";
                }
                else if (ReportType == "ResponseTimeSummaryDistributionGroup")
                {
                    sheetname = "Response Time Summary for Distribution Group";
                }
                else if (ReportType == "Response_Time_Shared_Mailbox_Summary")
                {
                    sheetname = "Response Time Summary for Shared Mailbox";
                }
                else if (ReportType == "ResponseTimeformailsfromExternalusers")
                {
                    sheetname = "Response Time for mails from External users";
                }              
               
                // Example: "ResponseTimeSummaryDistributionGroup" with "Responded Mails" selected
                // gives "Response Time Summary for Distribution Group - Responded Mails".
                if (Valuestore.ResponseTimeSummarySelectedMailType == "")
                {
                    sheetname = sheetname + " - Summary";
                }
                else
                {
                    sheetname = sheetname + " - " + Valuestore.ResponseTimeSummarySelectedMailType;
                }


                Dictionary<string, string> InfoHeaderDictionary = new Dictionary<string, string>();
                InfoHeaderDictionary.Add("Tenant Name", Valuestore.TenantName);
                InfoHeaderDictionary.Add("Report Name", sheetname);
                InfoHeaderDictionary.Add("Source", Valuestore.UserName);
              
                string dbpath = string.Empty;

                // Both paths go through Product.CurrentPath by reference; logname is the only one
                // passed on, to the export dialog.
                dbpath = Product.CurrentPath(ref dbpath);
                logname = Product.CurrentPath(ref logname);
                ExportAnalyticsFile exportanalysefile = new ExportAnalyticsFile(ReportType, logname);
                // Nothing is exported unless the dialog returns OK.
                if (exportanalysefile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The sheet title doubles as the file name; only the folder of the path picked
                    // in the dialog is used.
                    // ExportBegin logs its own failures instead of throwing, so the success
                    // message is shown only when it reports the export file exists afterwards.
                    if (ExportBegin(sheetname, exportanalysefile.filePath, ""))
                    {
                        System.Windows.MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationReportDisplay", "btnexport_Click", ex.Message);
            }
        }
        #endregion
        #region Export Event functionality
        /// <summary>
        /// this function exports the records to a file named after the given filename
        /// in the folder of the chosen export path.
        /// </summary>
        /// <param name="filename">hold the file name</param>
        /// <param name="exporttype">holds the chosen export path</param>
        ///  <param name="reportname">holds the reportname</param>
        /// <returns>true when the export file exists after the export</returns>
        private bool ExportBegin(string filename, string exporttype, string reportname)
        {
            // Stays false when the connection cannot be opened or when an exception is logged.
            bool exported = false;
            try
            {

                string dbname = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // The connection is opened with the current Valuestore settings, not the
                // credential fields copied at construction.
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dbname, out sqlconnection, out oldbconnection, out sqlliteconnection, Valuestore.DBType, "", Valuestore.accessdblocation))
                {
                        // Starts from an empty table; WaitToLoad, run inside ExportRecordsToFile,
                        // replaces it because isExportBool is set.
                        recordscollection = new DataTable();
                        
                        string exportfilename = string.Empty;

                        // Only the folder of the chosen path is kept. For example, folder
                        // "C:\Reports", title "Response Time Summary for Mailbox - Summary" and
                        // file type "xlsx" give "C:\Reports\Response Time Summary for Mailbox -
                        // Summary.xlsx".
                        string folderpath = Path.GetDirectoryName(exporttype);

                        exportfilename = string.Format("{0}\\{1}.{2}", folderpath, filename, Valuestore.exportfiletype);
                        ExportRecordsToFile(exportfilename);
                        // The result shows only whether a file exists at that path afterwards;
                        // errors inside ExportRecordsToFile are logged there and do not reach this
                        // method.
                        exported = File.Exists(exportfilename);

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationReportDisplay", "ExporttoFile", ex.Message);

            }
            finally
            {
                // Closes only the first open connection it finds, checking SQLite, then SQL
                // Server, then OleDb.
                if (sqlliteconnection != null && sqlliteconnection.State == System.Data.ConnectionState.Open)
                    sqlliteconnection.Close();
                else if (sqlconnection != null && sqlconnection.State == System.Data.ConnectionState.Open)
                    sqlconnection.Close();
                else
                    if (oldbconnection != null && oldbconnection.State == System.Data.ConnectionState.Open)
                        oldbconnection.Close();

            }
            return exported;
        }

        /// <summary>
        /// This function is to export the records to the given file name.
        /// </summary>
        /// <param name="filename">hold the filename</param>
        private void ExportRecordsToFile(string filename)
        {
            try
            {
                // Writes the detailed or summary data to the given file. The exporter receives the
                // evaluation flag, the mail type and the period and time labels.
                ExportAnalyitcsExch exchexport = new ExportAnalyitcsExch();
                OverwriteCondition overwritecondition;
                overwritecondition = OverwriteCondition.overwrite;
                overwritecondition = OverwriteCondition.rename;
                bool isvssEval = false;
                // The evaluation flag is read from Valuestore.gVssEvalType after CheckEval has run
                // on a ReportDisplay built for this report type.
                User_Control.ReportDisplay Rd = new User_Control.ReportDisplay(ReportType);
                Rd.CheckEval(false, "Exchange Reports", "6.3");
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Evaluation)
                {
                    isvssEval = true;
                }
                else
                {
                    isvssEval = false;
                }

                // The default name is used only when selecteditemname is null and the report type
                // is empty at the same time.
                if (selecteditemname == null && ReportType=="")
                {
                    selecteditemname = "ResponseTimeSummary";
                }
                // This must run before the export: with isExportBool true, WaitToLoad rebuilds the detail
                // table and assigns it to recordscollection, which is what gets exported.
                WaitToLoad();
                // The period and time labels are passed as the content objects
                // ConversationReportLoadData set on them.
                exchexport.ResponseTimeExporttoLocal(recordscollection, filename, overwritecondition, ReportType, isvssEval, "",selecteditemname,PeriodlblContentControl.Content, Timelblcontent.Content );

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(modulename, "ExportRecordsToFile", ex.Message);
            }
        }
        #endregion

        #region User Inbox data getting events    


        /// <summary>
        /// this function get the recordscollection from the table of the current session
        /// and fill in the recrodscollection datatable. 
        /// </summary>
        /// <param name="tablename">hold the tablename</param>
        /// <param name="filename">holds the chosen export path</param>
        /// <param name="servertype">holds the report type used as file name</param>
        /// <param name="exportfilename">receives the export file name</param>

        #region GetData for Records

        private void GetDataFromTable(string tablename, string filename, string servertype, ref string exportfilename)
        {
            try
            {
                // The export name comes from the chosen folder and servertype. For example, folder
                // "C:\Out", servertype "Resp_Time_Summary" and type "csv" give
                // "C:\Out\Resp_Time_Summary.csv".
                string folderpath = Path.GetDirectoryName(filename);

                exportfilename = string.Format("{0}\\{1}.{2}", folderpath, servertype, Valuestore.exportfiletype);
                FrmOutputDisplay exc = new FrmOutputDisplay(servertype);
                // GetSessionIndex picks the session whose rows are read. Microsoft_SQL goes to the
                // SQL Server reader and every other DBType goes to the SQLite reader.
                int sessionindex = exc.GetSessionIndex(tablename, sqlconnection, oldbconnection, sqlliteconnection, Valuestore.DBType);
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                    GetRecordsfromSQL(tablename, sqlconnection, sessionindex);
                else
                    GetRecordsFromSqlite(tablename, sqlliteconnection, sessionindex);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(modulename, "GetDataFromTable", ex.Message);
            }
        }

        /// <summary>
        /// This function is to get the User inbox records from sqlite database
        /// </summary>
        /// <param name="tablename">holds the Tablename</param>
        /// <param name="sqliteconnection">holds the SQLiteconnection</param>

        private void GetRecordsFromSqlite(string tablename, SQLiteConnection sqliteconnection, int sessionindex)
        {
            // Runs the query for one of five known tables, filtered by session index, and fills
            // recordscollection.
            try
            {

                string recordscollectionQuery = string.Empty;
                // Each known table has its own column list. Any other table name leaves the query
                // empty, and Fill then fails into the catch below.
                if (tablename == "TBL_InboxConversation_Analytics_7")
                {
                    recordscollectionQuery = string.Format("SELECT [Mailbox Name],[Email Address],[Number of Mails Received],[Number of Mails with Responses],[Total Number of Mails without Responses],[Number of Automatic Replies],[Actual Mails without Responses],[Number of Mails within the Response Time limit],[Number of Mails exceeding the Response Time limit]" +
                                       "FROM [{0}] where [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_InboxConversation_Analytics_ExceedTime_8")
                {                    
                    recordscollectionQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail ReceivedTime],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Subject],[Sent Mail Time],[Response Mail Time Duration]" +
                                       "FROM [{0}] where [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
                {                   
                    recordscollectionQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail ReceivedTime],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Subject],[Sent Mail Time],[Response Mail Time Duration]" +
                                       "FROM [{0}] where [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_NOResponseMail_7")
                {
                    recordscollectionQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time],[Reply Type]" +
                                                             "\tFROM [{0}]" +
                                                             "\twhere [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_FullCoversation_8")
                {
                    recordscollectionQuery = string.Format("SELECT [Mailbox Name],[From Address],[To Address],[Folder Name],[Subject],[CC],[Received Mail Time],[Has Responses],[Responded Mail From Address],[Responded Mail To Address],[Responded Mail Folder Name],[Responded Mail Subject],[Responded Mail CC],[Responded Mail Sent Time]" +
                                                             "\tFROM {0} where [SessionIndex] = {1}", tablename, sessionindex);
                }

                // Unlike the SQL Server path, rows are not cleared first, so Fill adds these rows
                // to whatever recordscollection already holds.
                SQLiteDataAdapter cmd = new SQLiteDataAdapter(new SQLiteCommand(recordscollectionQuery, sqliteconnection) { CommandTimeout = 0 });
                cmd.Fill(recordscollection);
                cmd.Dispose();
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(modulename, "GetRecordsFromSqlite", Ex.Message);
            }
        }

        /// <summary>
        /// This function is to get the records from sql database.
        /// </summary>
        /// <param name="tablename">holds the tablename</param>
        /// <param name="sqlconnection">holds the SQlconnection</param>

        private void GetRecordsfromSQL(string tablename, SqlConnection sqlconnection, int sessionindex)
        {
            // Runs the same five table queries as the SQLite path, but on the SQL Server
            // connection.
            try
            {

                string recordscollectionQuery = string.Empty;
                if (tablename == "TBL_InboxConversation_Analytics_7")
                {
                    recordscollectionQuery = string.Format("SELECT [Mailbox Name],[Email Address],[Number of Mails Received],[Number of Mails with Responses],[Total Number of Mails without Responses],[Number of Automatic Replies],[Actual Mails without Responses],[Number of Mails within the Response Time limit],[Number of Mails exceeding the Response Time limit]" +
                                       "FROM [{0}] where [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_InboxConversation_Analytics_ExceedTime_8")
                {
                    recordscollectionQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail ReceivedTime],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Subject],[Sent Mail Time],[Response Mail Time Duration]" +
                                       "FROM [{0}] where [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
                {
                    recordscollectionQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail ReceivedTime],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Subject],[Sent Mail Time],[Response Mail Time Duration]" +
                                       "FROM [{0}] where [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_NOResponseMail_7")
                {
                    recordscollectionQuery = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time],[Reply Type]" +
                                                             "\tFROM [{0}]" +
                                                             "\twhere [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_FullCoversation_8")
                {
                    recordscollectionQuery = string.Format("SELECT [Mailbox Name],[From Address],[To Address],[Folder Name],[Subject],[CC],[Received Mail Time],[Has Responses],[Responded Mail From Address],[Responded Mail To Address],[Responded Mail Folder Name],[Responded Mail Subject],[Responded Mail CC],[Responded Mail Sent Time]" +
                                                             "\tFROM {0} where [SessionIndex] = {1}", tablename, sessionindex);
                }


                // Clears only the rows; the existing columns stay and Fill adds any that are
                // missing.
                recordscollection.Rows.Clear();
                // A CommandTimeout of 0 lets the SqlCommand run with no time limit.
                SqlDataAdapter sqldataadapter = new SqlDataAdapter(new SqlCommand(recordscollectionQuery, sqlconnection) { CommandTimeout = 0 });
                sqldataadapter.Fill(recordscollection);
                sqldataadapter.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(modulename, "GetRecordsfromSQL", ex.Message);
            }
        }

        #endregion

        #endregion

        #region Email Action
        /// <summary>
        /// Emails the grid that matches the current view, with the same title rule as export.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dt = new DataTable();
                string sheetname = string.Empty;
                // If neither grid has a source, dt stays an empty table and is still sent. A
                // source that is not a DataView makes the cast null, so ToTable throws and the
                // error is logged.
                if (ConversationdataDataGrid.ItemsSource != null || ConversationsummaryDatagrid.ItemsSource != null)
                {
                    // An empty selecteditemname marks the summary view, as btnSummaryView_Click
                    // leaves it.
                    if (selecteditemname == "")
                    {
                        dt = (ConversationsummaryDatagrid.ItemsSource as DataView).ToTable();
                    }
                    else
                    {
                        dt = (ConversationdataDataGrid.ItemsSource as DataView).ToTable();
                    }
                }
               
                if (ReportType == "Resp_Time_Summary")
                {
                    sheetname = "Response Time Summary for Mailbox";
                }
                else if (ReportType == "ResponseTimeSummaryDistributionGroup")
                {
                    sheetname = "Response Time Summary for Distribution Group";
                }
                else if (ReportType == "Response_Time_Shared_Mailbox_Summary")
                {
                    sheetname = "Response Time Summary for Shared Mailbox";
                }
                else if (ReportType == "ResponseTimeformailsfromExternalusers")
                {
                    sheetname = "Response Time for mails from External users";
                }
                                               
                if (Valuestore.ResponseTimeSummarySelectedMailType == "")
                {
                    sheetname = sheetname + " - Summary";
                }
                else
                {
                    sheetname = sheetname + " - " + Valuestore.ResponseTimeSummarySelectedMailType;
                }

                // The email dialog gets a copy of the table, not the table bound to the grid, and
                // is disposed once it closes.
                FrmAnalyticsEmail mail = new FrmAnalyticsEmail(dt.Copy(), null, sheetname, "");
                mail.ShowDialog();
                mail.Dispose();

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(modulename, "btnEmail_Click", ex.Message);
            }
        }
        #endregion Email Action
        #region Mouse Events
        /// <summary>
        /// Reloads the whole report for a new set of users.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConversationUserPicker UP = new ConversationUserPicker(ReportType);
                // The picker is owned by the window that holds this control, so it opens as that
                // window's modal child.
                UP.Owner = Window.GetWindow(this);
                if (UP.ShowDialog() == true)
                {
                    // Nothing changes unless the picker returns true.
                    userconve = new List<MailboxReceipentCollection>();
                    userconve = UP.SelecteduserList;
                    ConversationReportLoadData();
                    // Reset after the load so the next detailed view starts again from "None"; the
                    // summary view is then shown.
                    firsttimehtml = true;
                    btnSummaryView_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(modulename, "BtnRefresh_Click", ex.Message);
            }

        }
        #endregion

        #region ConversationReports Data
        /// <summary>
        /// Loads the report for the users in userconve and shows its summary. Nothing happens if
        /// the database connection cannot be opened.
        /// </summary>
        public void ConversationReportLoadData()
        {
            try
            {
                string dbname = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, Valuestore.SqlAuthentication, dbname, out sqlconnection, out oldbconnection, out sqlliteconnection, Valuestore.DBType, "", Valuestore.accessdblocation))
                {
                    // Stamps the grid header area with the current local time as the report time.
                    ReportIndexInfo.Text = System.DateTime.Now.ToString();

                    // Each entry overwrites the labels, so the last entry wins. For example,
                    // TimeValue 24 and TimeFormat "Hours" show "24 Hours".
                    foreach (Valuestore.ResponseTimeInputs Values in Valuestore.UserinboxinputDetails)
                    {
                        PeriodlblContentControl.Content = string.Format("{0} (From {1} to {2})", Values.DateRange, Values.FromDate.ToShortDateString(), Values.ToDate.ToShortDateString());

                        Timelblcontent.Content = string.Format("{0} {1}", Values.TimeValue, Values.TimeFormat);
                    }
                  
                    // The status dialog is modal, so the summary is built only after it closes.
                    FrmAnalyticsStatus UserAnalyticsStatus = new FrmAnalyticsStatus(userconve,ReportObjectType);
                    UserAnalyticsStatus.ShowDialog();
                    // The mail type and the summary grid are cleared before FrmOutputDisplay is
                    // shown modally with that grid.
                    Valuestore.ResponseTimeSummarySelectedMailType = "";
                    ConversationsummaryDatagrid.ItemsSource = null;
                    ConversationsummaryDatagrid.Columns.Clear();                   
                    FrmOutputDisplay exc = new FrmOutputDisplay(ReportType);
                    exc.DataGridConversationsummary = ConversationsummaryDatagrid;
                    exc.ShowDialog();
                    // Restores summary-style buttons without changing which grid is visible.
                    ChangeButtonBorders();
                }
            }
            catch(Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationReportDisplay", "ConversationReportLoadData", ex.Message);
            }
        }

        /// <summary>
        /// Marks the summary view as current in the button bar: bold Summary, normal Detailed,
        /// previous button shown and page number hidden.
        /// </summary>
        private void ChangeButtonBorders()
        {
            btnprevious.Visibility = Visibility.Visible;
            btnDetailedView.FontWeight = FontWeights.Normal;
            btnSummaryView.FontWeight = FontWeights.Bold;
            lblPagenumber.Visibility = Visibility.Hidden;
        }



        private void MailTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem is null when the selection is cleared; ToString then throws and the
                // error is logged without a load.
                selecteditemname = MailTypeCombo.SelectedItem.ToString();
                MailboxChangedIndex(selecteditemname);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationReportDisplay", "MailTypeCombo_SelectionChanged", ex.Message);
            }
        }


        /// <summary>
        /// Starts a load of the detailed grid for one mail type.
        /// </summary>
        private void MailboxChangedIndex(string mailtype)
        {
            try
            {
                // The type is stored globally before the load starts; isExportBool is cleared so a
                // display load leaves recordscollection and the shared table alone.
                Valuestore.ResponseTimeSummarySelectedMailType = mailtype;
                isExportBool = false;
                // The handler is subscribed before StartProcess runs, and the name "FetchFromDB"
                // must match the check in ProcessStart, or no load happens.
                this.waitdialog = new ProcessStatusUpdater(false);
                this.waitdialog.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.ProcessStart);
                this.waitdialog.StartProcess(null, "FetchFromDB", null);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationReportDisplay", "MailboxChangeIndex", ex.Message);
            }
        }



        /// <summary>
        /// Configures the wait dialog as a cancellable marquee bar and, for "FetchFromDB", queues
        /// WaitToLoad.
        /// </summary>
        private void ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                this.waitdialog.ShowProgressBar = true;
                this.waitdialog.CanCancel = true;
                this.waitdialog.MarqueeStyle = true;
                string ProcessName = e.ProcessName;
                if (ProcessName == "FetchFromDB")
                {
                    try
                    {

                        // BeginInvoke runs WaitToLoad later on this control's UI thread, which WPF
                        // requires for touching the grids. It returns at once, so errors inside
                        // WaitToLoad are caught there and not here.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            WaitToLoad();

                        }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("Conversationreportdisplay", "ProcessStatus_ProcessStart", ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Conversationreportdisplay", "ProcessStatus_ProcessStart", ex.Message);
            }
        }
        #endregion

        #region Load Datas
        /// <summary>
        /// Rebuilds the summary, then copies Valuestore.ReponseTimeReportrecordstable into a new
        /// table bound to the detailed grid.
        /// </summary>
        private void WaitToLoad()
        {
            try
            {
                this.lblNoRecordsFound.Visibility = Visibility.Collapsed;
                // The detailed grid loses its columns and source first, so the column check below
                // normally finds zero columns and rebuilds them.
                ConversationdataDataGrid.Columns.Clear();
                ConversationdataDataGrid.ItemsSource = null;
                
                DataTable dt = new DataTable();
                FrmOutputDisplay exc = new FrmOutputDisplay(ReportType);
                    exc.DataGridConversationsummary = ConversationsummaryDatagrid;
                    // The summary is rebuilt through a fresh FrmOutputDisplay before the detailed
                    // rows are read from the shared table.
                    exc.ResponseTimeReports();


                if (ConversationdataDataGrid.Columns.Count == 0)
                {
                    dt.Columns.Clear();

                    // dt gets one column per source column, added by caption only, so every column
                    // in dt has the default string type.
                    AddcolumnstoDataGrid(ConversationdataDataGrid, Valuestore.ReponseTimeReportrecordstable, dt);
                }

                foreach (DataRow row in Valuestore.ReponseTimeReportrecordstable.Rows)
                {
                    try
                    {
                        // Each row's values are copied by position; a row that does not fit dt is
                        // logged and skipped while the rest go on.
                        dt.Rows.Add(row.ItemArray);
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationReportDisplay", "PopulateDataGrid", ex.Message);
                    }
                }
                // During export the new table replaces both recordscollection and the shared
                // table, so later loads read this copy.
                if(isExportBool)
                {
                    recordscollection = new DataTable();
                    recordscollection = dt;
                    Valuestore.ReponseTimeReportrecordstable = new DataTable();
                    Valuestore.ReponseTimeReportrecordstable = dt;
                }
                // An empty result hides the detailed grid and shows the no-records label;
                // otherwise the detailed grid is shown unless the summary grid is visible, and the
                // rows are bound.
                if (dt.Rows.Count != 0)
                {

                    if (ConversationsummaryDatagrid.Visibility != Visibility.Visible)
                    {
                        DetailedViewGrid.Visibility = Visibility.Visible;
                        ConversationsummaryDatagrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ConversationsummaryDatagrid.Visibility = Visibility.Visible;
                    }
                    ConversationdataDataGrid.ItemsSource = dt.DefaultView;
                }
                else
                {
                    DetailedViewGrid.Visibility = Visibility.Collapsed;
                    lblNoRecordsFound.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationReportDisplay", "PopulateDataGrid", ex.Message);
            }
        }

        /// <summary>
        /// Adds one wrapping text column to the grid per source column, bound by caption, and adds
        /// a column with the same name to dtnew so the bindings find their values.
        /// </summary>
        private void AddcolumnstoDataGrid(DataGrid datagrid, DataTable dt, DataTable dtnew)
        {
            foreach (DataColumn dc in dt.Columns)
            {
                try
                {
                    DataGridTextColumn column = new DataGridTextColumn();
                    // The width follows the header text but is held between 100 and 150 pixels.
                    column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader);
                    column.MaxWidth = 150;
                    column.MinWidth = 100;
                    Style DataStyle = new Style(typeof(TextBlock));
                    DataStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                    column.ElementStyle = DataStyle;
                    Style DataStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                    DataStyle1.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                    column.EditingElementStyle = DataStyle1;
                    string caption = dc.Caption;
                    // The binding path is the raw caption, while the header shows underscores as
                    // spaces. For example, "Mail_Subject" is bound as "Mail_Subject" and shown as
                    // "Mail Subject".
                    column.Binding = new Binding(caption);
                    column.Header = caption.Replace('_', ' ');
                    datagrid.Columns.Add(column);
                    // A duplicate caption makes this Add throw after the grid column was already
                    // added; the error is logged and the loop goes on.
                    dtnew.Columns.Add(caption);
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationReportDisplay", "AddcolumnstoDataGrid", ex.Message);
                }

            }


        }
        #endregion
    }
    #endregion


}
