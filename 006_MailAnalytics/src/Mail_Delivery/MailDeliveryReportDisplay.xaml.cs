/*
 * Shows a per-recipient delivery report for one chosen mail, read from the MailRecipientStatus
 * table in either SQLite or SQL Server. The report appears either as a one-row summary grid or as
 * a filtered detail grid. Control runs from a selection dialog and a status dialog, through
 * ClickSummaryView or the filter combo, to a ProcessStatusUpdater. Its ProcessStart handler queues
 * ReaadDataFromDb on the dispatcher, which routes a view name to one Get method; that method
 * builds a DataTable and passes it to LoadDataInGrid. strDefaultView is the shared state that
 * export and email use to pick which grid's rows to copy and to title the output. CheckEval writes
 * license state into the shared Valuestore, and that state sets the evaluation flag passed to the
 * exporter.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using MailSuite.Support;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Input;
using System.Windows.Data;
using Pelvera.Office.Application.UI;
using ZalvaVik;
using Pelvera.Office.Application.Logging;
using System.Data.SQLite;

namespace Mail_Analytics.Mail_Delivery
{
    /// <summary>
    /// Interaction logic for MailDeliveryReportDisplay.xaml
    /// </summary>
    public partial class MailDeliveryReportDisplay : UserControl
    {
        /// <summary>
        /// Updater for the latest load. Each view change replaces it with a fresh instance and
        /// subscribes ProcessStatus_ProcessStart, which reads this field back to set its progress
        /// options. The field therefore has to be assigned before StartProcess is called on the new
        /// instance.
        /// </summary>
        ProcessStatusUpdater ProcessStatus;
        public delegate void UpdateCallback();
        public UpdateCallback ProcssUpdater = null;

        /// <summary>
        /// Source label passed as the first argument of every ErrorLog write in this control. The
        /// second argument names the method, though a few writes use labels that differ from the
        /// method they sit in.
        /// </summary>
        string CLASS_NAME = "Mail_Analytics.Mail_Delivery_MailDeliveryReportDisplay";
        /// <summary>
        /// The five selection fields are copied from WndMailSelection whenever its dialog returns
        /// true and are passed unchanged to MailDeliveryStatus. They keep their previous values
        /// when the dialog is cancelled. strSelectedMailbox is also recorded under the Mailbox key
        /// when exporting.
        /// </summary>
        private string strDate = string.Empty;
        private string strDateVal = string.Empty;
        private string strSelectedMailbox = string.Empty;
        private string strMailItemId = string.Empty;
        private string strMailConversationId = string.Empty;
        /// <summary>
        /// Name of the view currently shown: "Summary" or one of the six filter strings. Export and
        /// email compare it with "Summary" to choose between ApplicationControlGrid and
        /// ApplicationControlGridDetailed, and they append it to the report title. It has to change
        /// together with any change of the visible grid.
        /// </summary>
        private string strDefaultView = string.Empty;
        /// <summary>
        /// Writes the report name and category into the shared Valuestore before
        /// InitializeComponent, so code that reads those globals during control setup sees this
        /// report's values. ExportReport and btnEmail_Click set them again, so those paths do not
        /// depend on the values still being in place.
        /// </summary>
        public MailDeliveryReportDisplay()
        {
            Valuestore.ReportName = "Recipient Mail Status";
            Valuestore.ReportCategory = "Mail Traffic Reports";
            InitializeComponent();
        }

        /// <summary>
        /// Entry point for the host. It asks for a mail with WndMailSelection, runs
        /// MailDeliveryStatus on the chosen values, then shows the summary. A cancelled or closed
        /// selection dialog leaves every field and the display untouched. Any exception, including
        /// one from either dialog, is logged and swallowed, so the caller gets no signal of
        /// failure.
        /// </summary>
        public void MailDeliveryLoadContent()
        {
            try
            {
                WndMailSelection NewFormInstance = new WndMailSelection();
                // Owning the dialog by the main window keeps it in front of that window.
                // ShowDialog blocks until the user closes the dialog.
                NewFormInstance.Owner = Application.Current.MainWindow;
                NewFormInstance.ShowDialog();
                // DialogResult is a nullable bool, so comparing it with true treats both false and
                // null (closed without a result) as a cancel.
                if (NewFormInstance.DialogResult == true)
                {
                    // dockDelivery is made visible only here. btnRefresh_Click repeats the rest of
                    // this sequence without touching it, so the report area has to be opened
                    // through this method first.
                    dockDelivery.Visibility = Visibility.Visible;
                    strDate = NewFormInstance.DateCondition;
                    strDateVal = NewFormInstance.DateValue;
                    strSelectedMailbox = NewFormInstance.SelectedMailbox;
                    strMailItemId = NewFormInstance.SelectedItemIds;
                    strMailConversationId = NewFormInstance.ConversationIds;
                    // ShowDialog blocks here, so the summary query started by ClickSummaryView
                    // runs only after the MailDeliveryStatus dialog has closed.
                    MailDeliveryStatus md = new MailDeliveryStatus(strDate, strDateVal, strSelectedMailbox, strMailItemId, strMailConversationId);
                    md.ShowDialog();
                    ClickSummaryView();
                }
                
            }
            catch (Exception ex)
            {
                // Only the exception message is written to the log; the user sees no error from
                // this method.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "MailDeliveryLoadContent", ex.Message);
            }
        }

        /// <summary>
        /// Click handler for the summary button. It delegates to the parameterless overload, which
        /// the two dialog paths also call directly.
        /// </summary>
        private void ClickSummaryView(object sender, RoutedEventArgs e)
        {
            ClickSummaryView();
        }
        /// <summary>
        /// Switches the UI to summary mode and starts a load of the "Summary" view. The visibility
        /// changes come first, so the summary grid is in place when the queued load fills it. The
        /// filter combo and its label are hidden because the summary query does not use the filter.
        /// </summary>
        private void ClickSummaryView()
        {
            try
            {
                // Set before the load starts, so export and email pick ApplicationControlGrid and
                // add " - Summary" to the title even if they are used before the load finishes.
                strDefaultView = "Summary";
                ApplicationControlGrid.Visibility = Visibility.Visible;
                Grid_DetailedView.Visibility = Visibility.Collapsed;
                dockViewButtons.Visibility = Visibility.Visible;

                // Bold marks the active view button; btnDetailedView_Click swaps the weights, and
                // label3 and label4 swap the same way.
                btnDetailedView.FontWeight = FontWeights.Normal;
                btnSummaryView.FontWeight = FontWeights.Bold;

                label3.Visibility = Visibility.Visible;
                label4.Visibility = Visibility.Hidden;

                dock2Delivery.Visibility = Visibility.Visible;
                Valuestore.ResponseTimeSummarySelectedMailType = "";
                dockNewText_Copy1.Visibility = Visibility.Collapsed;
                cboFilter.Visibility = Visibility.Collapsed;
                lblFilter.Visibility = Visibility.Collapsed;

                // A new updater is created for each load, and the handler is attached before
                // StartProcess so that it is in place when ProcessStart fires. The second argument
                // is the same string that ReaadDataFromDb tests to select GetSummaryView.
                ProcessStatus = new ProcessStatusUpdater(false);
                ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                ProcessStatus.StartProcess(null, "Summary", null);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "ClickSummaryView", ex.Message);
            }
        }
        /// <summary>
        /// Dispatches on the exact view string to one loader. Each loader receives the same string
        /// and passes it on to LoadDataInGrid, where "Summary" selects the summary grid and every
        /// other value selects the detail grid. Matching is case-sensitive and exact. A string that
        /// matches no branch does nothing and leaves the grids as they were. Both read-status views
        /// share GetReadUsers, which tells them apart by the string itself.
        /// </summary>
        private void ReaadDataFromDb(string RetrievType)
        {
            try
            {
                if (RetrievType == "Summary")
                {
                    GetSummaryView(RetrievType);
                }
                else
                    if (RetrievType == "All users")
                {
                    GetAllUsersView(RetrievType);
                }
                else
                        if (RetrievType == "Users who received the mail")
                {
                    GetReceivedUsers(RetrievType);
                }
                else if (RetrievType == "Users who read the mail" || RetrievType=="Users who didn't read the mail")
                {
                    GetReadUsers(RetrievType);
                }
                else if (RetrievType == "Users who deleted the mail")
                {
                    GetDeletedUsers(RetrievType);
                }
                else if (RetrievType == "Users who likely deleted the mail permanently or didn't receive the mail")
                {
                    GetMissingUsers(RetrievType);
                }
            }
            catch (Exception ex)
            {
                // Each loader has its own outer catch, so exceptions raised inside a loader are
                // logged under that loader's name rather than here.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "ReaadDataFromDb", ex.Message);

            }
        }

        /// <summary>
        /// Loads recipients whose Is Received value is not 'Yes', using the same row copy as the
        /// other detail loaders but with no Is Deleted column. An empty query result hides both
        /// grids and disables export and email. Rows that fail conversion are logged and skipped
        /// one at a time.
        /// </summary>
        private void GetMissingUsers(string EventStatus)
        {
            try
            {
                // The connection comes back as an untyped object, and the server details come back
                // through ref arguments. All of them are read from ServerSettings.XML for the
                // current tenant, and only the returned object is used below.
                SPOnlineReporter.DatabaseSettings MyDb1 = new SPOnlineReporter.DatabaseSettings();

                string ServerName = string.Empty;
                string LocalDBPath = string.Empty;
                string Useridd = string.Empty;
                short IntegratedSecurity = 0;

                short UseFirstRow = 0;
                string UseTenantName = Valuestore.TenantName;
                // The settings path has the shape <log folder>\<fixed settings
                // folder>\ServerSettings.XML. Every loader in this control rebuilds the same path
                // from scratch on each load.
                string gstrFileName1 = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Contoso Office 365 Management Suite Settings", "ServerSettings");

                object sqlconn = MyDb1.GetSqlServerSettingsFromXML(gstrFileName1, ref IntegratedSecurity, ref ServerName, ref LocalDBPath, ref Useridd, ref UseFirstRow, UseTenantName);

                // Output schema for this view. Only Mail Sent Time is typed DateTime; the other
                // columns take the DataColumn default of string. Mail Received Time therefore
                // holds the parsed date as text and sorts as text in the grid.
                DataTable ExportedData1 = new DataTable();
                ExportedData1.Columns.Add("Sender Address");
                ExportedData1.Columns.Add("Sender Name");
                ExportedData1.Columns.Add("Subject");
                ExportedData1.Columns.Add("Mail Sent Time", typeof(DateTime));
                ExportedData1.Columns.Add("Recipient Address");
                ExportedData1.Columns.Add("Recipient Name");
                ExportedData1.Columns.Add("Is Received");
                ExportedData1.Columns.Add("Mail Received Time");
                ExportedData1.Columns.Add("Is Read");



                // The settings object has to match Valuestore.DBType: SQLite casts it to
                // SQLiteConnection, and any other type casts it to SqlConnection. A mismatch
                // throws InvalidCastException, which the outer catch logs, leaving the grids
                // unchanged.
                if (Valuestore.DBType == Database_Type.SQLite)
                {


                    DataTable rTable = new DataTable();

                    SQLiteConnection mySqlConnection = (SQLiteConnection)sqlconn;
                    // CommandTimeout 0 removes the time limit, and this runs inside the dispatcher
                    // callback, so the UI waits for as long as the query takes. SQL comparisons
                    // with NULL are never true, so rows whose Is Received is NULL match neither
                    // this query nor the 'Yes' query in GetReceivedUsers.
                    SQLiteDataAdapter objStatAdapter = new SQLiteDataAdapter(new SQLiteCommand(@"SELECT * FROM [MailRecipientStatus] where [Is Received] != 'Yes'", mySqlConnection) { CommandTimeout = 0 });
                    objStatAdapter.Fill(rTable);
                    // Columns are read by position, not by name, so the table's column order is
                    // part of the contract. Positions 0-3 hold sender address, sender name,
                    // subject and sent time; 5-6 hold recipient address and name; 7 is the
                    // received flag, 8 the received time and 9 the read flag. Position 4 is never
                    // copied.
                    if (rTable.Rows.Count > 0)
                    {
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                // DateTime.Parse uses the current culture. A sent time that cannot
                                // be parsed throws into the per-row catch, so that recipient is
                                // logged and left out of the grid while the rest of the load
                                // continues.
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                dr["Is Received"] = rcrd[7].ToString();
                                // A received time that is empty or cannot be parsed is ignored
                                // here, leaving the cell DBNull. The rest of the row is still
                                // added.
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                dr["Is Read"] = rcrd[9].ToString();
                                ExportedData1.Rows.Add(dr);
                                // AcceptChanges moves each new row from the Added state to
                                // Unchanged, so the DataView handed to the grid holds no pending
                                // changes.
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                // Per-row failures are logged with the exception message only. The
                                // row's source values are not included, so the log does not show
                                // which recipient was skipped.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetMissingUsers", ex.Message);

                            }
                        }
                        // The grid gets ExportedData1, not rTable. If every row failed conversion,
                        // the table is empty and LoadDataInGrid falls back to the empty-result
                        // display, even though the query found rows.
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        // Empty-result state: both grids hidden, the dockNewText_Copy1 panel
                        // shown, and export and email disabled. The same five settings appear in
                        // every loader's empty branch and in LoadDataInGrid, so a change to this
                        // state has to be made in all of them.
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
                else
                {

                    DataTable rTable = new DataTable();

                    // SQL Server branch. It uses the same filter as the SQLite branch with the dbo
                    // schema prefix. The row copy that follows matches the SQLite one line for
                    // line and has to be kept in step with it.
                    SqlConnection mySqlConnection = (SqlConnection)sqlconn;
                    SqlDataAdapter objStatAdapter = new SqlDataAdapter(new SqlCommand(@"SELECT * FROM [dbo].[MailRecipientStatus] where [Is Received] != 'Yes'", mySqlConnection) { CommandTimeout = 0 });

                    objStatAdapter.Fill(rTable);

                    if (rTable.Rows.Count > 0)
                    {
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                dr["Is Received"] = rcrd[7].ToString();
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                dr["Is Read"] = rcrd[9].ToString();
                                ExportedData1.Rows.Add(dr);
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetMissingUsers", ex.Message);

                            }
                        }
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetMissingUsers", ex.Message);
            }
        }

        /// <summary>
        /// Loads recipients whose Is Deleted value is 'Yes'. The output leaves out an Is Deleted
        /// column, which would hold 'Yes' on every row, and position 10 is not read.
        /// </summary>
        private void GetDeletedUsers(string EventStatus)
        {
            try
            {
                SPOnlineReporter.DatabaseSettings MyDb1 = new SPOnlineReporter.DatabaseSettings();

                string ServerName = string.Empty;
                string LocalDBPath = string.Empty;
                string Useridd = string.Empty;
                short IntegratedSecurity = 0;

                short UseFirstRow = 0;
                string UseTenantName = Valuestore.TenantName;
                string gstrFileName1 = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Contoso Office 365 Management Suite Settings", "ServerSettings");

                object sqlconn = MyDb1.GetSqlServerSettingsFromXML(gstrFileName1, ref IntegratedSecurity, ref ServerName, ref LocalDBPath, ref Useridd, ref UseFirstRow, UseTenantName);

                DataTable ExportedData1 = new DataTable();
                ExportedData1.Columns.Add("Sender Address");
                ExportedData1.Columns.Add("Sender Name");
                ExportedData1.Columns.Add("Subject");
                ExportedData1.Columns.Add("Mail Sent Time", typeof(DateTime));
                ExportedData1.Columns.Add("Recipient Address");
                ExportedData1.Columns.Add("Recipient Name");
                ExportedData1.Columns.Add("Is Received");
                ExportedData1.Columns.Add("Mail Received Time");
                ExportedData1.Columns.Add("Is Read");



                if (Valuestore.DBType == Database_Type.SQLite)
                {


                    DataTable rTable = new DataTable();

                    SQLiteConnection mySqlConnection = (SQLiteConnection)sqlconn;
                    // The filter names the column in SQL while the copy below reads columns by
                    // position. Renaming a MailRecipientStatus column breaks the query, and
                    // reordering columns breaks the copy.
                    SQLiteDataAdapter objStatAdapter = new SQLiteDataAdapter(new SQLiteCommand(@"SELECT * FROM [MailRecipientStatus] where [Is Deleted] = 'Yes'", mySqlConnection) { CommandTimeout = 0 });
                    objStatAdapter.Fill(rTable);
                    if (rTable.Rows.Count > 0)
                    {
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                dr["Is Received"] = rcrd[7].ToString();
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                dr["Is Read"] = rcrd[9].ToString();
                                ExportedData1.Rows.Add(dr);
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetDeletedUsers", ex.Message);

                            }
                        }
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
                else
                {

                    DataTable rTable = new DataTable();

                    SqlConnection mySqlConnection = (SqlConnection)sqlconn;
                    SqlDataAdapter objStatAdapter = new SqlDataAdapter(new SqlCommand(@"SELECT * FROM [dbo].[MailRecipientStatus] where [Is Deleted] = 'Yes'", mySqlConnection) { CommandTimeout = 0 });

                    objStatAdapter.Fill(rTable);

                    if (rTable.Rows.Count > 0)
                    {
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                dr["Is Received"] = rcrd[7].ToString();
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                dr["Is Read"] = rcrd[9].ToString();
                                ExportedData1.Rows.Add(dr);
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetDeletedUsers", ex.Message);

                            }
                        }
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetDeletedUsers", ex.Message);
            }
        }

        /// <summary>
        /// Serves both read-status views. "Users who read the mail" selects rows with Is Read =
        /// 'Yes', and any other string, which from ReaadDataFromDb can only be "Users who didn't
        /// read the mail", selects Is Read = 'No'. The output replaces the Is Read column with Is
        /// Deleted, read from position 10.
        /// </summary>
        private void GetReadUsers(string EventStatus)
        {
            try
            {
                SPOnlineReporter.DatabaseSettings MyDb1 = new SPOnlineReporter.DatabaseSettings();

                string ServerName = string.Empty;
                string LocalDBPath = string.Empty;
                string Useridd = string.Empty;
                short IntegratedSecurity = 0;

                short UseFirstRow = 0;
                string UseTenantName = Valuestore.TenantName;
                string gstrFileName1 = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Contoso Office 365 Management Suite Settings", "ServerSettings");

                object sqlconn = MyDb1.GetSqlServerSettingsFromXML(gstrFileName1, ref IntegratedSecurity, ref ServerName, ref LocalDBPath, ref Useridd, ref UseFirstRow, UseTenantName);

                // Nine columns, with Is Deleted in the last place, where the other detail views
                // show Is Read.
                DataTable ExportedData1 = new DataTable();
                ExportedData1.Columns.Add("Sender Address");
                ExportedData1.Columns.Add("Sender Name");
                ExportedData1.Columns.Add("Subject");
                ExportedData1.Columns.Add("Mail Sent Time", typeof(DateTime));
                ExportedData1.Columns.Add("Recipient Address");
                ExportedData1.Columns.Add("Recipient Name");
                ExportedData1.Columns.Add("Is Received");
                ExportedData1.Columns.Add("Mail Received Time");
                ExportedData1.Columns.Add("Is Deleted");



                if (Valuestore.DBType == Database_Type.SQLite)
                {


                    DataTable rTable = new DataTable();

                    SQLiteConnection mySqlConnection = (SQLiteConnection)sqlconn;
                    string strQuery = string.Empty;
                    // Example: EventStatus "Users who didn't read the mail" fails this test and
                    // gets the 'No' query. Rows whose Is Read holds any value other than 'Yes' or
                    // 'No', including NULL, appear in neither view.
                    if (EventStatus == "Users who read the mail")
                    {
                        strQuery = "SELECT * FROM [MailRecipientStatus] where [Is Read] = 'Yes'";
                    }
                    else
                    {
                        strQuery = "SELECT * FROM [MailRecipientStatus] where [Is Read] = 'No'";
                    }
                    // The query text is one of two fixed literals chosen in C#, so EventStatus
                    // itself never becomes part of the SQL.
                    SQLiteDataAdapter objStatAdapter = new SQLiteDataAdapter(new SQLiteCommand(strQuery , mySqlConnection) { CommandTimeout = 0 });
                    objStatAdapter.Fill(rTable);
                    if (rTable.Rows.Count > 0)
                    {
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                dr["Is Received"] = rcrd[7].ToString();
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                // Position 9 (Is Read) is not copied, because within one view
                                // every row has the same read value; Is Deleted comes from
                                // position 10.
                                dr["Is Deleted"] = rcrd[10].ToString();
                                ExportedData1.Rows.Add(dr);
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetReadUsers", ex.Message);

                            }
                        }
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
                else
                {

                    DataTable rTable = new DataTable();

                    SqlConnection mySqlConnection = (SqlConnection)sqlconn;
                    string strQuery = string.Empty;
                    // The view-name test is repeated in each database branch, so a new read-status
                    // view name has to be handled in both.
                    if (EventStatus == "Users who read the mail")
                    {
                        strQuery = "SELECT * FROM [dbo].[MailRecipientStatus] where [Is Read] = 'Yes'";
                    }
                    else
                    {
                        strQuery = "SELECT * FROM [dbo].[MailRecipientStatus] where [Is Read] = 'No'";
                    }
                    SqlDataAdapter objStatAdapter = new SqlDataAdapter(new SqlCommand(strQuery, mySqlConnection) { CommandTimeout = 0 });

                    objStatAdapter.Fill(rTable);

                    if (rTable.Rows.Count > 0)
                    {
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                dr["Is Received"] = rcrd[7].ToString();
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                dr["Is Deleted"] = rcrd[10].ToString();
                                ExportedData1.Rows.Add(dr);
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetReadUsers", ex.Message);

                            }
                        }
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetReadUsers", ex.Message);
            }
        }

        /// <summary>
        /// Loads recipients whose Is Received value is 'Yes'. Is Received is dropped from the
        /// output, because every row would show 'Yes'. The row copy skips position 7 but still
        /// reads positions 8, 9 and 10.
        /// </summary>
        private void GetReceivedUsers(string EventStatus)
        {
            try
            {
                SPOnlineReporter.DatabaseSettings MyDb1 = new SPOnlineReporter.DatabaseSettings();

                string ServerName = string.Empty;
                string LocalDBPath = string.Empty;
                string Useridd = string.Empty;
                short IntegratedSecurity = 0;

                short UseFirstRow = 0;
                string UseTenantName = Valuestore.TenantName;
                string gstrFileName1 = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Contoso Office 365 Management Suite Settings", "ServerSettings");

                object sqlconn = MyDb1.GetSqlServerSettingsFromXML(gstrFileName1, ref IntegratedSecurity, ref ServerName, ref LocalDBPath, ref Useridd, ref UseFirstRow, UseTenantName);

                // There is no Is Received column here; Mail Received Time follows Recipient Name
                // directly.
                DataTable ExportedData1 = new DataTable();
                ExportedData1.Columns.Add("Sender Address");
                ExportedData1.Columns.Add("Sender Name");
                ExportedData1.Columns.Add("Subject");
                ExportedData1.Columns.Add("Mail Sent Time", typeof(DateTime));
                ExportedData1.Columns.Add("Recipient Address");
                ExportedData1.Columns.Add("Recipient Name");
                ExportedData1.Columns.Add("Mail Received Time");
                ExportedData1.Columns.Add("Is Read");
                ExportedData1.Columns.Add("Is Deleted");



                if (Valuestore.DBType == Database_Type.SQLite)
                {


                    DataTable rTable = new DataTable();

                    SQLiteConnection mySqlConnection = (SQLiteConnection)sqlconn;
                    SQLiteDataAdapter objStatAdapter = new SQLiteDataAdapter(new SQLiteCommand(@"SELECT * FROM [MailRecipientStatus] where [Is Received] = 'Yes'", mySqlConnection) { CommandTimeout = 0 });
                    objStatAdapter.Fill(rTable);
                    if (rTable.Rows.Count > 0)
                    {
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                // Is Read and Is Deleted come from positions 9 and 10, the same
                                // positions the all-users view uses.
                                dr["Is Read"] = rcrd[9].ToString();
                                dr["Is Deleted"] = rcrd[10].ToString();
                                ExportedData1.Rows.Add(dr);
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetReceivedUsers", ex.Message);

                            }
                        }
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
                else
                {

                    DataTable rTable = new DataTable();

                    SqlConnection mySqlConnection = (SqlConnection)sqlconn;
                    SqlDataAdapter objStatAdapter = new SqlDataAdapter(new SqlCommand(@"SELECT * FROM [dbo].[MailRecipientStatus] where [Is Received] = 'Yes'", mySqlConnection) { CommandTimeout = 0 });

                    objStatAdapter.Fill(rTable);

                    if (rTable.Rows.Count > 0)
                    {
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                dr["Is Read"] = rcrd[9].ToString();
                                dr["Is Deleted"] = rcrd[10].ToString();
                                ExportedData1.Rows.Add(dr);
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetReceivedUsers", ex.Message);

                            }
                        }
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetReceivedUsers", ex.Message);
            }
        }

        /// <summary>
        /// Loads every row of MailRecipientStatus with all ten copied columns. It is the only
        /// detail loader that enables the filter, email and export controls itself before the loop.
        /// LoadDataInGrid enables them again when rows survive conversion.
        /// </summary>
        private void GetAllUsersView(string EventStatus)
        {
            try
            {
                SPOnlineReporter.DatabaseSettings MyDb1 = new SPOnlineReporter.DatabaseSettings();

                string ServerName = string.Empty;
                string LocalDBPath = string.Empty;
                string Useridd = string.Empty;
                short IntegratedSecurity = 0;

                short UseFirstRow = 0;
                string UseTenantName = Valuestore.TenantName;
                string gstrFileName1 = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Contoso Office 365 Management Suite Settings", "ServerSettings");

                object sqlconn = MyDb1.GetSqlServerSettingsFromXML(gstrFileName1, ref IntegratedSecurity, ref ServerName, ref LocalDBPath, ref Useridd, ref UseFirstRow, UseTenantName);

                // Ten columns, the full set the detail loaders copy. Each of the other detail
                // views is this schema with one flag column removed.
                DataTable ExportedData1 = new DataTable();
                ExportedData1.Columns.Add("Sender Address");
                ExportedData1.Columns.Add("Sender Name");
                ExportedData1.Columns.Add("Subject");
                ExportedData1.Columns.Add("Mail Sent Time", typeof(DateTime));
                ExportedData1.Columns.Add("Recipient Address");
                ExportedData1.Columns.Add("Recipient Name");
                ExportedData1.Columns.Add("Is Received");
                ExportedData1.Columns.Add("Mail Received Time");
                ExportedData1.Columns.Add("Is Read");
                ExportedData1.Columns.Add("Is Deleted");

                
                
                if (Valuestore.DBType == Database_Type.SQLite)
                {


                    DataTable rTable = new DataTable();

                    SQLiteConnection mySqlConnection = (SQLiteConnection)sqlconn;
                    // There is no WHERE clause. The whole table is read into rTable and then
                    // copied row by row, so both rTable and ExportedData1 hold every recipient at
                    // once.
                    SQLiteDataAdapter objStatAdapter = new SQLiteDataAdapter(new SQLiteCommand(@"SELECT * FROM [MailRecipientStatus]", mySqlConnection) { CommandTimeout = 0 });
                    objStatAdapter.Fill(rTable);
                    if (rTable.Rows.Count > 0)
                    {
                        // These controls are enabled before any row is copied. If every row then
                        // fails conversion, LoadDataInGrid's empty branch disables email and
                        // export but leaves cboFilter enabled.
                        cboFilter.IsEnabled = true;
                        btnEmail.IsEnabled = true;
                        btnExport.IsEnabled = true;
                        foreach (DataRow rcrd in rTable.Rows)
                        {
                            try
                            {
                                DataRow dr = ExportedData1.NewRow();
                                dr["Sender Address"] = rcrd[0].ToString();
                                dr["Sender Name"] = rcrd[1].ToString();
                                dr["Subject"] = rcrd[2].ToString();
                                dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                dr["Recipient Address"] = rcrd[5].ToString();
                                dr["Recipient Name"] = rcrd[6].ToString();
                                dr["Is Received"] = rcrd[7].ToString();
                                try
                                {
                                    dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                }
                                catch
                                {
                                }
                                dr["Is Read"] = rcrd[9].ToString();
                                dr["Is Deleted"] = rcrd[10].ToString();
                                ExportedData1.Rows.Add(dr);
                                ExportedData1.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                // Per-row failures are logged as "Getallusersview" while outer
                                // failures use "GetAllUsersView", so searching the log needs both
                                // spellings.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "Getallusersview", ex.Message);

                            }
                        }
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
                else
                
                    {
                    
                            DataTable rTable = new DataTable();

                            SqlConnection mySqlConnection = (SqlConnection)sqlconn;
                            SqlDataAdapter objStatAdapter = new SqlDataAdapter(new SqlCommand(@"SELECT * FROM [dbo].[MailRecipientStatus]", mySqlConnection) { CommandTimeout = 0 });
                           
                            objStatAdapter.Fill(rTable);
                             
                            if (rTable.Rows.Count > 0)
                            {
                                cboFilter.IsEnabled = true;
                                btnEmail.IsEnabled = true;
                                btnExport.IsEnabled = true;
                                foreach (DataRow rcrd in rTable.Rows)
                                {
                                    try
                                    {
                                        DataRow dr = ExportedData1.NewRow();
                                        dr["Sender Address"] = rcrd[0].ToString();
                                        dr["Sender Name"] = rcrd[1].ToString();
                                        dr["Subject"] = rcrd[2].ToString();
                                        dr["Mail Sent Time"] = DateTime.Parse(rcrd[3].ToString());
                                        dr["Recipient Address"] = rcrd[5].ToString();
                                        dr["Recipient Name"] = rcrd[6].ToString();
                                        dr["Is Received"] = rcrd[7].ToString();
                                        try
                                        {
                                            dr["Mail Received Time"] = DateTime.Parse(rcrd[8].ToString());
                                        }
                                        catch
                                        {
                                        }
                                        dr["Is Read"] = rcrd[9].ToString();
                                        dr["Is Deleted"] = rcrd[10].ToString();
                                        ExportedData1.Rows.Add(dr);
                                        ExportedData1.AcceptChanges();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "Getallusersview", ex.Message);

                                    }
                                }
                                // The full table goes to the detail grid, because "All users" is
                                // not "Summary".
                                LoadDataInGrid(ExportedData1, EventStatus);
                            }
                            else
                            {
                               

                                ApplicationControlGrid.Visibility = Visibility.Collapsed;
                                Grid_DetailedView.Visibility = Visibility.Collapsed;
                                dockNewText_Copy1.Visibility = Visibility.Visible;
                                btnEmail.IsEnabled = false;
                                btnExport.IsEnabled = false;
                                
                            }
                        }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetAllUsersView", ex.Message);
            }
        }
        /// <summary>
        /// Builds the single-row summary. Sender address, sender name, subject and sent time come
        /// from one row, and five counts come from separate COUNT(*) queries over the whole table.
        /// Each count runs in its own try. A failing count is logged with a numbered label (1 to 5
        /// in query order) and leaves its cell empty, while the other counts still fill.
        /// </summary>
        private void GetSummaryView(string EventStatus)
        {
            try
            {
                SPOnlineReporter.DatabaseSettings MyDb1 = new SPOnlineReporter.DatabaseSettings();

                string ServerName = string.Empty;
                string LocalDBPath = string.Empty;
                string Useridd = string.Empty;
                short IntegratedSecurity = 0;

                short UseFirstRow = 0;
                string UseTenantName = Valuestore.TenantName;
                string gstrFileName1 = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Contoso Office 365 Management Suite Settings", "ServerSettings");

                object sqlconn = MyDb1.GetSqlServerSettingsFromXML(gstrFileName1, ref IntegratedSecurity, ref ServerName, ref LocalDBPath, ref Useridd, ref UseFirstRow, UseTenantName);

                // The count columns have no type, so the counts are stored as strings. Each header
                // text also serves as that column's binding path in LoadDataInGrid.
                DataTable ExportedData1 = new DataTable();
                ExportedData1.Columns.Add("Sender Address");
                ExportedData1.Columns.Add("Sender Name");
                ExportedData1.Columns.Add("Subject");
                ExportedData1.Columns.Add("Mail Sent Time", typeof(DateTime));
                ExportedData1.Columns.Add("Number of users who received the mail");
                ExportedData1.Columns.Add("Number of users who read the mail");
                ExportedData1.Columns.Add("Number of users who didn't read the mail");
                ExportedData1.Columns.Add("Number of users who deleted the mail");
                ExportedData1.Columns.Add("Number of users who likely deleted the mail permanently or didn't receive the mail");


                if (Valuestore.DBType == Database_Type.SQLite)
                {


                    DataTable rTable = new DataTable();

                    SQLiteConnection mySqlConnection = (SQLiteConnection)sqlconn;
                    // limit 1 without ORDER BY returns whichever row SQLite yields first. The
                    // header fields come from that one row, so they describe the whole table only
                    // when all rows share the same sender, subject and sent time.
                    SQLiteDataAdapter objStatAdapter = new SQLiteDataAdapter(new SQLiteCommand(@"SELECT [Sender Address], [Sender Name], [Subject], [Mail Sent Time] FROM [MailRecipientStatus] limit 1", mySqlConnection) { CommandTimeout = 0 });
                    objStatAdapter.Fill(rTable);
                    if (rTable.Rows.Count > 0)
                    {
                        cboFilter.IsEnabled = true;
                        btnEmail.IsEnabled = true;
                        btnExport.IsEnabled = true;
                        // Only one DataRow is ever built for the summary, so the summary grid
                        // shows a single line whenever it shows any.
                        DataRow dr = ExportedData1.NewRow();
                        dr["Sender Address"] = rTable.Rows[0][0].ToString();
                        dr["Sender Name"] = rTable.Rows[0][1].ToString();
                        dr["Subject"] = rTable.Rows[0][2].ToString();
                        // A sent time that fails DateTime.Parse throws past this block to the
                        // outer catch. The summary is then not shown, and the grids keep their
                        // previous content.
                        dr["Mail Sent Time"] = DateTime.Parse(rTable.Rows[0][3].ToString());

                        // Example: with 10 rows where 7 have Is Received 'Yes', 2 have 'No' and 1
                        // is NULL, this count is 7 and the fifth count (!= 'Yes') is 2. The NULL
                        // row is in neither count, so the two need not add up to the total.
                        using (SQLiteCommand myCmd = new SQLiteCommand(@"SELECT count(*) FROM [MailRecipientStatus] where [Is Received] = 'Yes'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who received the mail"] = myCmd.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 1", ex.Message);
                            }
                        }
                        using (SQLiteCommand myCmd1 = new SQLiteCommand(@"SELECT count(*) FROM [MailRecipientStatus] where [Is Read] = 'Yes'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who read the mail"] = myCmd1.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 2", ex.Message);
                            }
                        }
                        // In the same way, the Read 'Yes' count plus this count equals the total
                        // only when Is Read holds nothing but those two values.
                        using (SQLiteCommand myCmd2 = new SQLiteCommand(@"SELECT count(*) FROM [MailRecipientStatus] where [Is Read] = 'No'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who didn't read the mail"] = myCmd2.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 3", ex.Message);
                            }
                        }
                        using (SQLiteCommand myCmd3 = new SQLiteCommand(@"SELECT count(*) FROM [MailRecipientStatus] where [Is Deleted] = 'Yes'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who deleted the mail"] = myCmd3.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 4", ex.Message);
                            }
                        }
                        // This count uses the same condition as GetMissingUsers, so it matches the
                        // row count of that detail view. The other four counts match
                        // GetReceivedUsers, both GetReadUsers views and GetDeletedUsers in the
                        // same way.
                        using (SQLiteCommand myCmd4 = new SQLiteCommand(@"SELECT count(*) FROM [MailRecipientStatus] where [Is Received] != 'Yes'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who likely deleted the mail permanently or didn't receive the mail"] = myCmd4.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 5", ex.Message);
                            }
                        }
                        // The row is added only after all five counts have run, so the grid
                        // receives one complete row. A count that failed stays DBNull.
                        ExportedData1.Rows.Add(dr);
                        ExportedData1.AcceptChanges();
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                    
                }
                else
                {
                    DataTable rTable = new DataTable();

                    SqlConnection mySqlConnection = (SqlConnection)sqlconn;
                    // SQL Server branch. TOP 1 replaces limit 1, with the same uncertainty about
                    // which row comes back. The five counts that follow mirror the SQLite ones and
                    // log with the same labels.
                    SqlDataAdapter objStatAdapter = new SqlDataAdapter(new SqlCommand(@"SELECT Top 1 [Sender Address], [Sender Name], [Subject], [Mail Sent Time] FROM [dbo].[MailRecipientStatus]", mySqlConnection) { CommandTimeout = 0 });
                    objStatAdapter.Fill(rTable);

                    if (rTable.Rows.Count > 0)
                    {
                        cboFilter.IsEnabled = true;
                        btnEmail.IsEnabled = true;
                        btnExport.IsEnabled = true;
                        DataRow dr = ExportedData1.NewRow();
                        dr["Sender Address"] = rTable.Rows[0][0].ToString();
                        dr["Sender Name"] = rTable.Rows[0][1].ToString();
                        dr["Subject"] = rTable.Rows[0][2].ToString();
                        dr["Mail Sent Time"] = DateTime.Parse(rTable.Rows[0][3].ToString());

                        using (SqlCommand myCmd = new SqlCommand(@"SELECT count(*) FROM [dbo].[MailRecipientStatus] where [Is Received] = 'Yes'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who received the mail"] = myCmd.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 1", ex.Message);
                            }
                        }
                        using (SqlCommand myCmd1 = new SqlCommand(@"SELECT count(*) FROM [dbo].[MailRecipientStatus] where [Is Read] = 'Yes'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who read the mail"] = myCmd1.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 2", ex.Message);
                            }
                        }
                        using (SqlCommand myCmd2 = new SqlCommand(@"SELECT count(*) FROM [dbo].[MailRecipientStatus] where [Is Read] = 'No'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who didn't read the mail"] = myCmd2.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 3", ex.Message);
                            }
                        }
                        using (SqlCommand myCmd3 = new SqlCommand(@"SELECT count(*) FROM [dbo].[MailRecipientStatus] where [Is Deleted] = 'Yes'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who deleted the mail"] = myCmd3.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 4", ex.Message);
                            }
                        }
                        using (SqlCommand myCmd4 = new SqlCommand(@"SELECT count(*) FROM [dbo].[MailRecipientStatus] where [Is Received] != 'Yes'", mySqlConnection))
                        {
                            try
                            {
                                dr["Number of users who likely deleted the mail permanently or didn't receive the mail"] = myCmd4.ExecuteScalar().ToString();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "GetSummaryView 5", ex.Message);
                            }
                        }
                        ExportedData1.Rows.Add(dr);
                        ExportedData1.AcceptChanges();
                        LoadDataInGrid(ExportedData1, EventStatus);
                    }
                    else
                    {
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Visible;
                        btnEmail.IsEnabled = false;
                        btnExport.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "getsummaryview", ex.Message);

            }
        }
        /// <summary>
        /// Rebuilds the target grid's columns from the DataTable on each call and binds the grid to
        /// the table's DefaultView. "Summary" targets ApplicationControlGrid, and any other view
        /// name targets ApplicationControlGridDetailed and shows Grid_DetailedView. An empty table
        /// goes to the empty-result state instead. One column is created by hand for each
        /// DataColumn, so the headers are exactly the names the loaders set.
        /// </summary>
        private void LoadDataInGrid(DataTable ExportedData1, string loadViewType)
        {
            try
            {
                // Callers reach here only after their query returned rows, but conversion failures
                // can still leave the table empty, and this test catches that case.
                if (ExportedData1.Rows.Count > 0)
                {
                    if (loadViewType == "Summary")
                    {
                        ApplicationControlGrid.Visibility = Visibility.Visible;
                        Grid_DetailedView.Visibility = Visibility.Collapsed;
                        dockNewText_Copy1.Visibility = Visibility.Collapsed;
                        cboFilter.IsEnabled = true;
                        btnEmail.IsEnabled = true;
                        btnExport.IsEnabled = true;
                        // Existing columns are cleared first; without this, each reload would add
                        // another full set of columns to the grid.
                        ApplicationControlGrid.Columns.Clear();

                        // Creating columns
                        foreach (DataColumn dtcolu in ExportedData1.Columns)
                        {
                            try
                            {
                                DataGridTextColumn tc = new DataGridTextColumn();
                                // SizeToCells fits each column to its content, kept between 100
                                // and 300 device-independent pixels. Text wider than 300 wraps
                                // through the TextBlock style below instead of widening the
                                // column.
                                tc.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                tc.MaxWidth = 300;
                                tc.MinWidth = 100;
                                Style st = new Style(typeof(TextBlock));
                                st.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                tc.ElementStyle = st;
                                // EditingElementStyle applies only while a cell is in edit mode;
                                // it wraps the editing TextBox the same way as the display
                                // TextBlock.
                                Style sty = new Style(typeof(TextBox));
                                sty.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                tc.EditingElementStyle = sty;

                                // The binding path is the DataColumn name, so the header text and
                                // the binding always come from the same string.
                                tc.Binding = new Binding(dtcolu.ColumnName);
                                string strHeader = dtcolu.ColumnName;
                                tc.Header = strHeader;
                                ApplicationControlGrid.Columns.Add(tc);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "LoadDataInGrid", ex.Message);

                            }
                        }
                        // Binding to DefaultView gives the grid DataRowView items. Export and
                        // email later read this same DataView back from ItemsSource.
                        ApplicationControlGrid.ItemsSource = ExportedData1.DefaultView;
                    }
                    else
                    {
                        // Detail mode: the summary grid is collapsed and Grid_DetailedView is
                        // shown. The column setup below repeats the summary case against
                        // ApplicationControlGridDetailed.
                        ApplicationControlGrid.Visibility = Visibility.Collapsed;
                        Grid_DetailedView.Visibility = Visibility.Visible;
                        dockNewText_Copy1.Visibility = Visibility.Collapsed;
                        cboFilter.IsEnabled = true;
                        btnEmail.IsEnabled = true;
                        btnExport.IsEnabled = true;
                        // The detail grid is cleared separately from the summary grid, so
                        // switching views leaves the other grid's columns and rows in place until
                        // that grid is loaded again.
                        ApplicationControlGridDetailed.Columns.Clear();
                        // Creating columns
                        foreach (DataColumn dtcolu in ExportedData1.Columns)
                        {
                            try
                            {
                                DataGridTextColumn tc = new DataGridTextColumn();
                                tc.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                tc.MaxWidth = 300;
                                tc.MinWidth = 100;
                                Style st = new Style(typeof(TextBlock));
                                st.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                tc.ElementStyle = st;
                                Style sty = new Style(typeof(TextBox));
                                sty.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                tc.EditingElementStyle = sty;
                                tc.Binding = new Binding(dtcolu.ColumnName);
                                string strHeader = dtcolu.ColumnName;
                                tc.Header = strHeader;
                                ApplicationControlGridDetailed.Columns.Add(tc);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "LoadDataInGrid", ex.Message);

                            }
                        }
                        ApplicationControlGridDetailed.ItemsSource = ExportedData1.DefaultView;
                    }
                }
                else
                {
                    // Reached when a loader's table ends up with no rows. cboFilter is left as it
                    // was, so another view can still be picked.
                    ApplicationControlGrid.Visibility = Visibility.Collapsed;
                    Grid_DetailedView.Visibility = Visibility.Collapsed;
                    dockNewText_Copy1.Visibility = Visibility.Visible;
                    btnEmail.IsEnabled = false;
                    btnExport.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "LoadDataInGrid", ex.Message); 
            }
        }
        /// <summary>
        /// Runs the selection and status dialogs again and then returns to the summary view. It is
        /// the same sequence as MailDeliveryLoadContent, except that dockDelivery's visibility is
        /// not changed. Cancelling keeps the previous selection and the current grid contents.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A fresh dialog instance is created each time, and this code does not prefill it
                // with earlier choices.
                WndMailSelection NewFormInstance = new WndMailSelection();
                NewFormInstance.Owner = Application.Current.MainWindow;
                NewFormInstance.ShowDialog();
                if (NewFormInstance.DialogResult == true)
                {
                    strDate = NewFormInstance.DateCondition;
                    strDateVal = NewFormInstance.DateValue;
                    strSelectedMailbox = NewFormInstance.SelectedMailbox;
                    strMailItemId = NewFormInstance.SelectedItemIds;
                    strMailConversationId = NewFormInstance.ConversationIds;
                    MailDeliveryStatus md = new MailDeliveryStatus(strDate, strDateVal, strSelectedMailbox, strMailItemId, strMailConversationId);
                    md.ShowDialog();
                    // The view is reset to Summary after a refresh, whichever detail filter was
                    // shown before.
                    ClickSummaryView();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "BtnRefresh_Click", ex.Message);
            }
        }
        /// <summary>
        /// Exports whatever the grid chosen by strDefaultView holds; the empty string is the only
        /// argument this button passes.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExportReport("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "btnExport_Click", ex.Message);
            }
        }

        /// <summary>
        /// Asks for a file through ExportAnalyticsFile, copies the rows of the grid that matches
        /// strDefaultView, deletes any existing file at the chosen path, and hands the copy to
        /// ExportMessageReport. The title is the report name with ':', '/' and '=' replaced by '-',
        /// then " - " and the view name. For example, view "Users who read the mail" gives
        /// "Recipient Mail Status - Users who read the mail". Failures are logged, and the method
        /// returns false.
        /// </summary>
        public bool ExportReport(String ExportQuery)
        {
            bool blnStatus = false;
            string rName = string.Empty;
            string strFilePath = string.Empty;

            string strDefaultFileNm = "Log\\Contoso Office 365 Management Suite ErrorLog.txt";
            // The shared report globals are set again here, so the title and file name below use
            // this report's name even if the globals changed after the constructor ran.
            Valuestore.ReportCategory = "Mail Traffic Reports";
            Valuestore.ReportName = "Recipient Mail Status";
            try
            {
                rName = Valuestore.ReportName;

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;


                // Each replacement is applied to the whole string on its own, so a name like
                // "A:B/C=D" becomes "A-B-C-D".
                rName = rName.Replace(":", "-");
                rName = rName.Replace("/", "-");
                rName = rName.Replace("=", "-");


                #region "Form Dictionary"
                // Key/value pairs for tenant, report title and mailbox. The title entry uses the
                // same " - " joining as the export dialog.
                Dictionary<string, string> _dictReportFilters = new Dictionary<string, string>();

                _dictReportFilters.Add("Tenant Name", MailSuite.Support.Valuestore.TenantName);
                _dictReportFilters.Add("Report Name", rName + " - " + strDefaultView);

                _dictReportFilters.Add("Mailbox", strSelectedMailbox);

                #endregion

                // CurrentPath takes its argument by reference, and its return value replaces each
                // variable. strFilePath starts empty, and the default file name starts as the
                // relative error-log path.
                strFilePath = MailSuite.Support.Product.CurrentPath(ref strFilePath);
                strDefaultFileNm = MailSuite.Support.Product.CurrentPath(ref strDefaultFileNm);


                #region "Report Export"

                #region "Report Export"
                // The dialog result is compared with the WinForms DialogResult.OK, so any other
                // result, including closing the dialog, skips the export entirely.
                ExportAnalyticsFile objFrm = new ExportAnalyticsFile(rName + " - " + strDefaultView, null, strDefaultFileNm);

                if (objFrm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DataView dvDetailedReport_Export = null;
                    // The grid is chosen by strDefaultView, not by which grid is visible, so the
                    // two have to agree. After ClickSummaryView it holds "Summary", and after a
                    // filter change it holds that filter's name. If the chosen grid has no
                    // ItemsSource yet, the cast gives null and ToTable below throws into the outer
                    // catch.
                    if (strDefaultView == "Summary")
                    {
                        dvDetailedReport_Export = ApplicationControlGrid.ItemsSource as DataView;
                    }
                    else
                    {
                        dvDetailedReport_Export = ApplicationControlGridDetailed.ItemsSource as DataView;
                    }

                    // filePath is the path chosen in the dialog; it is the target of both the
                    // delete below and the export.
                    string chrt = objFrm.filePath;

                    try
                    {
                        // An existing file at the path is deleted first. A delete that fails is
                        // ignored, and ExportMessageReport then runs with that file still in
                        // place.
                        if (System.IO.File.Exists(chrt))
                        {
                            System.IO.File.Delete(chrt);
                        }
                    }
                    catch
                    { }

                    // ToTable copies the view's rows, in their current sort and filter order, into
                    // a new DataTable, so the export does not depend on later grid reloads.
                    ExportMessageReport(dvDetailedReport_Export.ToTable(), chrt);
                }
                #endregion


                #endregion
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "ExportReport()", ex.Message);
                blnStatus = false;
            }
            return blnStatus;
        }

        /// <summary>
        /// Writes the table to the given path through ExportAnalyitcsExch and reports success if
        /// the file exists afterwards. CheckEval refreshes the license state just before the write,
        /// and only the TrialProd evaluation type sets the flag passed to the exporter. Failures
        /// are logged under the "btnOk_Click" label, not this method's name.
        /// </summary>
        private void ExportMessageReport(DataTable _DataTable, string chrt)
        {
            try
            {
                ExportAnalyitcsExch _RepExport = new ExportAnalyitcsExch();
                OverwriteCondition _ovCond = OverwriteCondition.overwrite;
                // The overwrite condition ends up as rename; the overwrite value assigned above is
                // replaced before it is used.
                _ovCond = OverwriteCondition.rename;
                bool evalstatus = false;
                // Registration is off, so CheckEval only evaluates the license again and rewrites
                // the shared Valuestore license fields. These include gVssEvalType, read on the
                // next line, and ExchgEvalLimit for this module name.
                CheckEval(false, "Exchange Reports", "6.3");
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.TrialProd)
                {
                    evalstatus = true;
                }
                else
                {
                    evalstatus = false;
                }
                
                // The title passed to the exporter is built from Valuestore.ReportName without the
                // character replacement done in ExportReport; the file path already comes from the
                // export dialog.
                _RepExport.ExporttoLocal(_DataTable, null, chrt, _ovCond, Valuestore.ReportName + " - " + strDefaultView, evalstatus,
                    "");

                // Success is judged only by whether a file exists at chrt; when it does not, no
                // message of any kind is shown.
                if (System.IO.File.Exists(chrt))
                {
                    MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "btnOk_Click", ex.Message);
            }
        }
        
        /// <summary>
        /// Sets up a license evaluator for the product and the named module, then runs either
        /// registration or evaluation. It copies the outcome into shared Valuestore fields:
        /// evaluation type, per-module limits, license text, expiry, trial day counts and the
        /// full-version flags. It returns the blnRegisterProduct argument unless an expired
        /// evaluation, a TrialExpired result or an exception clears it. Called with false, as in
        /// ExportMessageReport, it returns false on every path.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {

            ZalvaVik.Vss_LicEvaluation ObjEvaluateEncryption = new ZalvaVik.Vss_LicEvaluation();
            // The evaluator's data folder is the machine-wide common application data folder
            // followed by three fixed folder names.
            string gstrFilePath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso", "Contoso Office 365 Management Suite", "6x");



            // iRslt is assigned and read only in the registration branch.
            Int16 iRslt;
            try
            {
                if ((ObjEvaluateEncryption != null))
                {
                    var errLogFilePath = MailSuite.Support.Common.getLogFOlder();

                    ObjEvaluateEncryption.SetAppPath(gstrFilePath);
                    ObjEvaluateEncryption.ProductLongName = "Contoso Office 365 Management Suite";
                    ObjEvaluateEncryption.ProductShortName = "Office 365 Suite";
                    ObjEvaluateEncryption.ProductVersion = "6.3";
                    ObjEvaluateEncryption.ModuleName = strModuleName;
                    var logFolderStr = MailSuite.Support.Common.getLogFOlder();
                    ObjEvaluateEncryption.ModuleVersion = strModuleVersion;
                    // The evaluator logs to the suite's error log, a file in the Log subfolder of
                    // the log folder.
                    string gstrFileName1 = string.Format(@"{0}\Log\Contoso Office 365 Management Suite ErrorLog.txt", logFolderStr);
                    ObjEvaluateEncryption.ProductLogFilePath = gstrFileName1;
                    ObjEvaluateEncryption.SetCopyrightString("Copyright © 2015-2021 Contoso Corporation. All Rights Reserved.");
                    bool pbBannerRequired = false;
                    ObjEvaluateEncryption.SetProductTitle("Contoso Office 365 Management Suite", ref pbBannerRequired);

                    // blnRegisterProduct is needed only when we call this function the very first time to register the product
                    // Otherwise set it false
                    if (blnRegisterProduct == true)
                    {
                        // Registration path: RegisterProduct's result is converted to a 16-bit
                        // value and cast directly to VSSEvalType. A result of zero leaves
                        // gVssEvalType as it was, so the previous evaluation state survives a
                        // registration that returns 0.
                        iRslt = Convert.ToInt16(ObjEvaluateEncryption.RegisterProduct());
                        if (iRslt != 0)
                        {
                            Valuestore.gVssEvalType = ((Valuestore.VSSEvalType)iRslt);
                        }
                    }
                    else
                    {
                        short pFull;
                        pFull = 1;
                        // Evaluation path: pFull is fixed at 1, and the result replaces
                        // gVssEvalType outright, whatever it held before.
                        Valuestore.gVssEvalType = ObjEvaluateEncryption.Evaluation("Office 365 Suite", "6.3", pFull);
                    }


                    try
                    {
                        // Only the block that matches strModuleName updates its limits; the other
                        // modules' limits keep their old values. Each read parses a LicenseLimit
                        // entry, and a missing key or non-numeric value throws and sets that
                        // module's limits to 0. In blocks with several limits, one failure zeroes
                        // all of them, including ones already parsed. For example, if "mailboxes"
                        // parses as 50 and "groups" is missing in the Manager block,
                        // MgrMailboxLimit still ends at 0.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0;
                            }
                        }
                        else
                        if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else
                          if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                Valuestore.AuditEvalLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else
                            if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                Valuestore.MgrMailboxLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(ObjEvaluateEncryption.LicenseLimit["user accounts"]);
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
                    { }




                    // The license text fields are copied after the limits and before the expiry
                    // check. Each call that gets this far overwrites them, so they describe the
                    // latest evaluation.
                    Valuestore.gstrLicenseType = ObjEvaluateEncryption.LicenseType;
                    Valuestore.gstrLicenseDisplayName = ObjEvaluateEncryption.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = ObjEvaluateEncryption.LicenseDescription;
                    Valuestore.gstrCustomerName = ObjEvaluateEncryption.CustomerName;

                    Valuestore.gblnEvalExpired = ObjEvaluateEncryption.IsEvalPeriodExpired;


                    // An expired evaluation period forces the return value to false, even when
                    // registration was requested.
                    if (Valuestore.gblnEvalExpired == true)
                    {
                        blnRegisterProduct = false;
                    }


                    // Follow-up by type. The three trial types record the total evaluation period,
                    // and TrialProd and TrialUsage also record the current day while not expired.
                    // TrialExpired marks the evaluation expired whatever the evaluator reported,
                    // and ProdCorp sets the corporate flag. Types not listed change nothing here.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.TrialExpired:
                            Valuestore.giMaxEvalDays = ObjEvaluateEncryption.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnRegisterProduct = false;
                            break;
                        case Valuestore.VSSEvalType.TrialProd:
                            Valuestore.giMaxEvalDays = ObjEvaluateEncryption.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                                Valuestore.giNthEvalDay = ObjEvaluateEncryption.GetNthDay();
                            // Example: a total period of 30 gives a message starting "This is a
                            // 30-day evaluation version of". The expiry message is the same text
                            // plus a trailing space.
                            Valuestore.gStr_EvalMesg = @"This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Contoso Office 365 Management Suite." ;
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + @" " ;
                            break;

                        case Valuestore.VSSEvalType.TrialUsage:
                            Valuestore.giMaxEvalDays = ObjEvaluateEncryption.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                                Valuestore.giNthEvalDay = ObjEvaluateEncryption.GetNthDay();
                            break;
                        case Valuestore.VSSEvalType.ProdCorp:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.ProdReg:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }

                    // The evaluator is released here. All its results are already copied into
                    // Valuestore, and the checks below read only Valuestore.
                    ObjEvaluateEncryption = null;

                    // This final check sets GB_FullVersion for every type, so it replaces the
                    // value set in the ProdReg case above. TrialProd counts as full version here,
                    // while TrialExpired and TrialUsage turn it off.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.ProdCorp || Valuestore.gVssEvalType == Valuestore.VSSEvalType.ProdReg || Valuestore.gVssEvalType == Valuestore.VSSEvalType.TrialProd || Valuestore.gVssEvalType == Valuestore.VSSEvalType.ProdReg
                        || Valuestore.gVssEvalType == Valuestore.VSSEvalType.ProdInform || Valuestore.gVssEvalType == Valuestore.VSSEvalType.ProdDistrib)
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
                // Any exception in the block above shows a configuration warning and makes the
                // method return false. Valuestore fields assigned before the failure keep their
                // new values.
                System.Windows.MessageBox.Show("System has not been configured properly.", "Contoso Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if ((ObjEvaluateEncryption != null))
                {
                    ObjEvaluateEncryption = null;
                }

                blnRegisterProduct = false;
            }
            return blnRegisterProduct;
        }









        /// <summary>
        /// Emails the rows of the grid chosen by strDefaultView, using the same grid choice and
        /// title joining as ExportReport. FrmAnalyticsEmail receives a copy of the rows and is
        /// disposed once its modal dialog closes. A null ItemsSource makes ToTable throw, and the
        /// exception is logged.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Valuestore.ReportCategory = "Mail Traffic Reports";
                Valuestore.ReportName = "Recipient Mail Status";
                DataView dvDetailedReport_Export = null;
                if (strDefaultView == "Summary")
                {
                    dvDetailedReport_Export = ApplicationControlGrid.ItemsSource as DataView;
                }
                else
                {
                    dvDetailedReport_Export = ApplicationControlGridDetailed.ItemsSource as DataView;
                }

                // The email title joins the report name and view the same way as the export, but
                // without the character replacement.
                FrmAnalyticsEmail objFrm = new FrmAnalyticsEmail(dvDetailedReport_Export.ToTable(), null, Valuestore.ReportName + " - " + strDefaultView, "");
                objFrm.ShowDialog();
                objFrm.Dispose();

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "btnEmail_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Switches to detail mode and starts a load for the filter shown in cboFilter. If nothing
        /// is selected yet, index 0 is selected first. That raises cboFilter_SelectionChanged,
        /// which starts its own "All users" load, so the first switch to detail mode can start two
        /// loads into the same grid.
        /// </summary>
        private void btnDetailedView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplicationControlGrid.Visibility = Visibility.Collapsed;
                btnSummaryView.FontWeight = FontWeights.Normal;


                Grid_DetailedView.Visibility = Visibility.Visible;
                btnDetailedView.FontWeight = FontWeights.Bold;
                btnSummaryView.FontWeight = FontWeights.Normal;

                // Hidden, unlike Collapsed, keeps the hidden label's layout space, so swapping
                // label3 and label4 does not shift the surrounding layout.
                label3.Visibility = Visibility.Hidden;
                label4.Visibility = Visibility.Visible;

                dockViewButtons.Visibility = Visibility.Visible;
                dock2Delivery.Visibility = Visibility.Visible;
                dockNewText_Copy1.Visibility = Visibility.Collapsed;
                cboFilter.Visibility = Visibility.Visible;
                lblFilter.Visibility = Visibility.Visible;
                if (cboFilter.SelectedIndex == -1)
                {
                    cboFilter.SelectedIndex = 0;
                }
                // strDefaultView takes the combo's displayed text. Export and email compare it
                // only with "Summary", so any filter text counts as detail mode for them.
                strDefaultView = cboFilter.Text;


                ProcessStatus = new ProcessStatusUpdater(false);
                ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                ProcessStatus.StartProcess(null, cboFilter.Text, null);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "btnDetailedView_Click", ex.Message);
            }
        }
        /// <summary>
        /// Maps the filter index to one of the six detail view names, stores the name in
        /// strDefaultView and starts a load for it. The names have to match ReaadDataFromDb's
        /// strings exactly. Index -1, or any index above 5, matches no case and does nothing.
        /// </summary>
        private void cboFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                switch (cboFilter.SelectedIndex)
                {
                    case 0:
                        strDefaultView = "All users";
                        // Each case builds a new updater and subscribes the handler before
                        // starting, as in ClickSummaryView. The same string goes to strDefaultView
                        // and to StartProcess, so the export title and the loaded data agree.
                        ProcessStatus = new ProcessStatusUpdater(false);
                        ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        ProcessStatus.StartProcess(null, "All users", null);
                        break;
                    case 1:
                        strDefaultView = "Users who received the mail";
                        ProcessStatus = new ProcessStatusUpdater(false);
                        ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        ProcessStatus.StartProcess(null, "Users who received the mail", null);
                        break;
                    case 2:
                        strDefaultView = "Users who read the mail";
                        ProcessStatus = new ProcessStatusUpdater(false);
                        ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        ProcessStatus.StartProcess(null, "Users who read the mail", null);
                        break;
                    case 3:
                        strDefaultView = "Users who didn't read the mail";
                        ProcessStatus = new ProcessStatusUpdater(false);
                        ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        ProcessStatus.StartProcess(null, "Users who didn't read the mail", null);
                        break;
                    case 4:
                        strDefaultView = "Users who deleted the mail";
                        ProcessStatus = new ProcessStatusUpdater(false);
                        ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        ProcessStatus.StartProcess(null, "Users who deleted the mail", null);
                        break;
                    case 5:
                        strDefaultView = "Users who likely deleted the mail permanently or didn't receive the mail";
                        ProcessStatus = new ProcessStatusUpdater(false);
                        ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        ProcessStatus.StartProcess(null, "Users who likely deleted the mail permanently or didn't receive the mail", null);
                        break;
                }
                
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "btnDetailedView_Click", ex.Message);
            }
        }

        /// <summary>
        /// Runs when an updater raises ProcessStart. It sets the progress display to a cancellable
        /// marquee, then queues ReaadDataFromDb with the event's process name on this control's
        /// Dispatcher. BeginInvoke returns at once, and the load runs later on the UI thread, which
        /// the loaders need because they change grids and buttons directly. The handler reads the
        /// ProcessStatus field, so it configures whichever updater was created last.
        /// </summary>
        void ProcessStatus_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            
            {
                try
                {
                    ProcessStatus.ShowProgressBar = true;
                    ProcessStatus.CanCancel = true;
                    ProcessStatus.MarqueeStyle = true;
                    try
                    {
                        // Exceptions thrown by the queued load never reach this catch, because
                        // BeginInvoke only queues the delegate; the loaders' own try blocks handle
                        // them.
                        this.Dispatcher.BeginInvoke(new Action(delegate()
                        {
                            ReaadDataFromDb(e.ProcessName);
                        }));
                    }
                    catch (Exception x)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "ProcessStatus_ProcessStart", x.Message);
                    }
                }
                catch (Exception x)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(CLASS_NAME, "ProcessStatus_ProcessStart", x.Message);
                }
            }
        }
    }
}
