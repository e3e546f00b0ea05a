/*
 * Builds a report view control that, from a lot number, sets a report id and title, may start a
 * background collection task using the stored user name and password, and opens a status dialog
 * started with a per-lot code. FillDistributionInbound reads the current session's rows from one
 * of three database backends into grdTable, records the earliest received date, and then on the UI
 * thread rebuilds the grid columns, binds a sorted view and runs the report view handler. An empty
 * result shows the no-object label instead. The constructor, the fill method and the UI callbacks
 * share grdTable, selectedColumns, LeastTime and objStatusUpdater.
 */
using System;
using System.Windows;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Win32;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.DataCollection.Internal;
using Pelvera.Office.Application.Common;
using System.Data.Common;
using System.Management.Automation;
using Pelvera.Office.Application.Report.Log;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DistributionGrpActivity.xaml
    /// </summary>
    public partial class DistributionGrpActivity : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Every branch of the constructor replaces this initial updater. If lot is 1 to 3 with an
        /// empty filter list, or lot is outside 1 to 8, this instance stays with no start or cancel
        /// handlers attached.
        /// </summary>
        Pelvera.Office.Application.UI.ProcessStatusUpdater objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
        /// <summary>
        /// Session key that the fill query filters on. It is joined into the SQL text as a plain
        /// number.
        /// </summary>
        private int sesID;
        private bool isEnded = false;
        private bool isErrorCode = false;
        /// <summary>
        /// FillDistributionInbound replaces this table on each call. The UI callback queued by that
        /// call reads it later, so a newer fill can swap it before the callback runs.
        /// </summary>
        private DataTable grdTable = null;
        /// <summary>
        /// Earliest "Received Date" from the last fill that returned rows. A fill with no rows
        /// leaves it unchanged.
        /// </summary>
        private DateTime LeastTime;
        private List<string> lstUserFiller;
        /// <summary>
        /// Set to true only for lots 1, 2, 3 and 8, which are the lots that start a background
        /// enumeration task.
        /// </summary>
        private bool IsRunning;
        /// <summary>
        /// The constructor replaces this dictionary with the caller's own instance, so the empty
        /// one created here is discarded. Lot 7 reads its id and title from the caller's
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> dicSelection = new Dictionary<string, string>();
        private string strBounceDateRange = String.Empty;
        public string strReportId = String.Empty;
        public string strReportName = String.Empty;
        private string ModuleName = "DistributionGrpActivity";
        public string strReportCategory = "Distribution Bonds";
        /// <summary>
        /// Holds at most one entry: the first filter's date field mapped to its value, added only
        /// when the filter list is not empty.
        /// </summary>
        public Dictionary<string, string> mainDateVal = new Dictionary<string, string>();
        /// <summary>
        /// Each successful fill appends one name per displayed column, and nothing here clears the
        /// list. A second fill therefore adds the names again.
        /// </summary>
        public List<string> selectedColumns = new List<string>();
        public List<string> selectedFolders = new List<string>();
        /// <summary>
        /// The lot number selects the report. Lots 1 to 3 also need a non-empty lstProp, and a null
        /// lstProp throws at the Count check.
        /// </summary>
        public DistributionGrpActivity(Dictionary<string, string> dicGrpUsrVal,List<ConversationFilterValue> lstProp, int lotNumber)
        {
            InitializeComponent();
            dicSelection = dicGrpUsrVal;
            if (lstProp.Count != 0)
            {
                // Only the first filter value is used, even when the list holds more.
                mainDateVal.Add(lstProp[0].FieldDate, lstProp[0].FieldValue);
                if (lotNumber == 1)
                {
                    strReportName = "Distribution Group Activity - Inbound Mails";
                    strReportId = "DIG1";
                    IsRunning = true;
                    // The task is started and not awaited, so the constructor returns at once. Any
                    // exception thrown inside the task is not observed here.
                    Task.Run(async () => { await EnumerateDistributionInboundGroup(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password); });
                    // The handlers are attached before StartProcess so that the start event
                    // reaches objStatusUpdater_ProcessStart.
                    objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E1", null);
                    stckPanelNavigator.Visibility = Visibility.Collapsed;
                }
                else if (lotNumber == 2)
                {
                    strReportName = "Distribution Group Activity - Outbound Mails";
                    strReportId = "DIG2";
                    IsRunning = true;
                    // Lots 2 and 3 run the same enumeration method with the same status code. They
                    // differ only in id, title and visibility of the summary grid.
                    Task.Run(async () => { await EnumerateDistributionOutboundGroup(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password); });
                    objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E2", null);
                }
                else if (lotNumber == 3)
                {
                    strReportName = "Top 10 Users Mail Activity";
                    strReportId = "DIG3";
                    IsRunning = true;
                    Task.Run(async () => { await EnumerateDistributionOutboundGroup(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password); });
                    objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E2", null);
                    stckSummaryGrid.Visibility = Visibility.Visible;
                }
            }
            // This check is not joined to the block above, so lots 4 to 8 do not depend on lstProp
            // at all.
            if(lotNumber == 4)
            {
                // Lots 4 to 7 start no background task here and leave IsRunning false. They only
                // set the id and title and start the dialog.
                strReportId = "DLP1";
                strReportName = "DLP Policies";
                objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E4", null);
                stckPanelNavigator.Visibility = Visibility.Collapsed;
            }
            else if(lotNumber == 5)
            {
                strReportId = "DLP2";
                strReportName = "DLP policy matches";
                objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E5", null);
                stckSummaryGrid.Visibility = Visibility.Visible;
            }
            else if(lotNumber == 6)
            {
                strReportId = "DLP3";
                strReportName = "False positive and override";
                objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E6", null);
                stckSummaryGrid.Visibility = Visibility.Visible;
            }
            else if(lotNumber == 7)
            {
                // The first key and value are taken from the caller's dictionary. When it is
                // empty, both the id and the title become null.
                strReportId = dicSelection.Keys.FirstOrDefault();
                strReportName = dicSelection.Values.FirstOrDefault();
                objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E7", null);
            }
            // This check is also separate, but since lotNumber holds one value, only one of lots 4
            // to 8 can match.
            if(lotNumber == 8)
            {
                strReportId = "BM1";
                strReportName = "Bounced Mails";
                IsRunning = true;
                Task.Run(async () => { await EnumerateBounceMail(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password); });
                objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E9", null);
                stckPanelNavigator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// DBDate, when supplied, is shown as the data collection time. strQuery is an optional
        /// condition joined with AND after the session filter.
        /// </summary>
        private void FillDistributionInbound(object DBDate = null, string strQuery = null)
        {
            try
            {
                // The status text is posted to the UI thread, which lets this method run on a
                // background thread. The try only covers queuing the call, not running it.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    objStatusUpdater.OnProcessStatusUpdate("Processing to Display the Records");
                }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDistributionInbound - I", ex.Message);
            }

            // A fresh table is made each call, so rows from an earlier fill never mix with new
            // ones.
            grdTable = new DataTable();
            string strTableName = "GetDistributionInbound_tbl";
            short DataBaseType = 0;
            string[] columnNames = new string[] { };
            
            // GetDBConnection reports the backend through the ref argument: 0 is OLE DB, 1 is SQL
            // Server, 2 is SQLite. Any other value skips the query and leaves the table empty,
            // which then takes the no-rows path.
            Object DBAccessObject = GetDBConnection(ref DataBaseType);

            // For example, with sesID 5 and strQuery "[Display Name] like 'A%'", the text becomes:
            // select * from GetDistributionInbound_tbl where [SessionID] = 5 and [Display Name]
            // like 'A%'.
            if (string.IsNullOrEmpty(strQuery))
                strQuery = "select * from " + strTableName + " where [SessionID] = " + sesID + "";
            else
                strQuery = "select * from " + strTableName + " where [SessionID] = " + sesID + " and " + strQuery;

            System.Threading.Thread.Sleep(1000);
            if (DataBaseType == 0)
            {
                OleDbConnection conn = (OleDbConnection)DBAccessObject;
                using (OleDbCommand cmd = new OleDbCommand(strQuery, conn))
                {
                    using (OleDbDataAdapter adp = new OleDbDataAdapter(cmd))
                    {
                        // A data adapter opens a closed connection for the fill and restores its
                        // earlier state afterwards, so the caller does not have to open it.
                        adp.Fill(grdTable);
                    }
                }
            }
            else if (DataBaseType == 1)
            {
                SqlConnection conn = (SqlConnection)DBAccessObject;
                using (SqlCommand cmd = new SqlCommand(strQuery, conn))
                {
                    using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
                    {
                        adp.Fill(grdTable);
                    }
                }
            }
            else if (DataBaseType == 2)
            {
                SQLiteConnection conn = (SQLiteConnection)DBAccessObject;
                using (SQLiteCommand cmd = new SQLiteCommand(strQuery, conn))
                {
                    using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd))
                    {
                        adp.Fill(grdTable);
                    }
                }
            }

            if (grdTable.Rows.Count != 0)
            {
                // This runs on the calling thread before any UI work. Field<DateTime> throws if
                // any row holds a null received date, and that exception is not caught in this
                // method.
                LeastTime = grdTable.Rows.OfType<DataRow>().Min(x => x.Field<DateTime>("Received Date"));

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            // SessionID and Refreshed On are left out, so they never get grid
                            // columns or entries in selectedColumns.
                            columnNames = grdTable.Columns.Cast<DataColumn>().Where((x) => x.ColumnName != "SessionID" && x.ColumnName != "Refreshed On").Select(x => x.ColumnName).ToArray();

                            // Columns and the items source are cleared first so that columns from
                            // a previous fill do not remain alongside the new ones.
                            DtGrdAnalyticsReports.Columns.Clear();
                            DtGrdAnalyticsReports.ItemsSource = null;
                            DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                            lblNoobject.Visibility = Visibility.Collapsed;

                            foreach (string strColumnName in columnNames)
                            {
                                DataGridTextColumn dgtColumn = new DataGridTextColumn();
                                dgtColumn.Header = strColumnName;
                                dgtColumn.Binding = new Binding(strColumnName);
                                // Each column sizes to its cells, limited to between 150 and 300
                                // pixels. The wrap styles below let long text make rows taller
                                // instead of widening the column.
                                dgtColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                dgtColumn.MaxWidth = 300;
                                dgtColumn.MinWidth = 150;
                                Style style = new Style(typeof(TextBlock));
                                style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                dgtColumn.ElementStyle = style;
                                Style styleEdit = new Style(typeof(TextBox));
                                styleEdit.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                dgtColumn.EditingElementStyle = styleEdit;
                                DtGrdAnalyticsReports.Columns.Add(dgtColumn);
                                this.selectedColumns.Add(strColumnName);
                            }

                            DataView dv = grdTable.DefaultView;
                            // Sorting the table's shared default view means the ascending Display
                            // Name order also stays on grdTable.DefaultView for any later reader.
                            dv.Sort = "Display Name asc";
                            DtGrdAnalyticsReports.ItemsSource = dv;

                            // Without a date the label keeps whatever text it showed before.
                            if (DBDate != null)
                            {
                                lblDataCollTimeText.Text = DBDate.ToString();
                            }

                            // The handler is called directly with a null sender and null
                            // arguments, so it must not rely on either.
                            btnReportView_Click(null, null);
                        }
                        catch (Exception ex)
                        {
                            // A failure partway through leaves the grid partly rebuilt. Only the
                            // message is logged, under the II tag.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDistributionInbound - II", ex.Message);
                        }
                    }));
            }
            else
            {
                // No rows hides the grid and shows the no-object label. The existing columns,
                // selectedColumns and LeastTime are left as they were.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        DtGrdAnalyticsReports.Visibility = Visibility.Collapsed;
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
            }
        }
    }
}
