/*
 * Shows a status form while report data is loaded, with a marquee progress bar and a background
 * worker started as soon as the form loads. The constructor only picks the status text.
 * `DisplayAllValues` branches on the database type held in `Valuestore`. Access reports are built
 * at once on the calling thread and the form then closes. SQL Server and SQLite hand the work to
 * `backgroundWorker1`. The public fields carry connections, query text, tables and audit settings
 * that callers set before the form runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Data.SQLite;
using IxneVio.Audit;
using System.Linq;
using System.Threading;
using MailSuite.Support;

namespace IxneVio
{
    public partial class FrmDisplay : Form
    {
        private const string ModuleName = "FrmDisplay";
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqliteConn;
        public System.Windows.Controls.DataGrid dgvExchangeReports;
        public string ConsQuery;
        public string ConsolidateTable;
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.Label label3;
        public System.Windows.Forms.ProgressBar progressBar1;
        public System.Windows.Forms.Button button1;
        public System.Windows.Forms.Label label2;
        public System.Windows.Forms.Label label1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Label label4;
        public List<string> geteventtbl = new List<string>();
        public string starttime = string.Empty;
        public string endtime = string.Empty;
        public string cmbDateText = string.Empty;
        private List<string> selectedUserids = new List<string>();
        public string FilterQuery = string.Empty;
        private DataTable recordsTable = new DataTable();
        public DataTable MainTable = new DataTable();
        public DataTable ResultLoginTable = new DataTable();
        public DataTable SourceLoginTable = new DataTable();
        public List<string> sqltbl = new List<string>();
        public string ODexternaluserfilter = string.Empty;
        /// <summary>
        /// `generatedData` only chooses the status text: false shows the check of data from the
        /// last run, true shows loading. Each branch sets the same text directly or, when called
        /// off the UI thread, through `Invoke`.
        /// </summary>
        public FrmDisplay(bool generatedData)
        {
            InitializeComponent();
            if (!generatedData)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        label4.Text = "Checking report data from last run...";
                    }));
                }
                else
                {
                    label4.Text = "Checking report data from last run...";
                }
            }
            else
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        label4.Text = "Loading report data...";
                    }));
                }
                else
                {
                    label4.Text = "Loading report data...";
                }
            }
        }

        /// <summary>
        /// The marquee style suits work of unknown length. It is set before `RunWorkerAsync` so the
        /// bar already animates while the worker runs.
        /// </summary>
        private void FrmDisplay_Load(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate ()
                {
                    progressBar1.Style = ProgressBarStyle.Marquee;
                }));
            }
            else
            {
                progressBar1.Style = ProgressBarStyle.Marquee;
            }

            backgroundWorker1.RunWorkerAsync();

        }

        private void FrmDisplay_Activated(object sender, EventArgs e)
        {

        }
        public System.Windows.Controls.ListView dgvGroupMembersReports = new System.Windows.Controls.ListView();
        /// <summary>
        /// Access work runs synchronously here and closes the form afterwards, while SQL Server and
        /// SQLite only restart the worker. Any other `DBType` value leaves this method doing
        /// nothing.
        /// </summary>
        public void DisplayAllValues()
        {
            if (Valuestore.DBType == (int)DBType.Access)
            {
                // Blocks the calling thread for one second before any query is built.
                Thread.Sleep(1000);
                if (Valuestore.ReportName == "Security Impact Report for Users" || Valuestore.ReportName == "OneDrive User Permissions" || Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                {

                    int i;
                    string[] TableName = null;
                    List<string> gettablename;
                    string sql = string.Empty;
                    // Copies the recipient collection into `NormeBex.MailboxCategory` so later
                    // calls read the same set. If it is null, no per-recipient query runs, but the
                    // form still closes.
                    NormeBex.MailboxCategory.RecipientCollection = Valuestore.RecipientCollection;
                    if (NormeBex.MailboxCategory.RecipientCollection != null)
                    {
                        foreach (KeyValuePair<string, string[]> Recipient in NormeBex.MailboxCategory.RecipientCollection)
                        {
                            string Input = string.Empty;
                            string[] Values = Recipient.Value;
                            // The first array element becomes the query input and the key becomes
                            // the owner name. An empty array would throw
                            // `IndexOutOfRangeException` here.
                            Input = Values[0];
                            string ownerName = Recipient.Key;


                            // Table names are fetched again for each recipient, using the same
                            // report id, category and name each time.
                            FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out gettablename);
                            TableName = gettablename.ToArray();
                            // The bound `Length - 2` leaves out the last table name. With three
                            // names only indices 0 and 1 run, and with zero or one name the loop
                            // body never runs.
                            for (i = 0; i <= TableName.Length - 2; i++)
                            {
                                sql = TableName[i];
                                BuildManagerUserReportQuery(dgvGroupMembersReports, sql, Input, ownerName);
                            }
                        }
                    }
                }
                else
                {
                    // Every other report name goes through a single `BuildQuery` call on the
                    // exchange report grid.
                    BuildQuery(dgvExchangeReports);
                }
                // Reached after both Access paths, so the form closes once the queries have been
                // built.
                Close();
            }
            else if (Valuestore.DBType == (int)DBType.SQLServer)
            {
                // `RunWorkerAsync` throws `InvalidOperationException` while the worker is still
                // busy. This call therefore needs the run started in `FrmDisplay_Load` to have
                // finished.
                backgroundWorker1.RunWorkerAsync();
            }
            else if (Valuestore.DBType == (int)DBType.SQLite)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }
        public List<string> AuditLstBoxNames = new List<string>();
        public string AuditReportId = string.Empty;
        /// <summary>
        /// All six Top counts start at 10 until a caller sets them.
        /// </summary>
        public int TopFileUser = 10;
        public int TopSiteUser = 10;
        public int TopMailboxUser = 10;
        public int TopUserActivities = 10;
        public int TopGroupActivities = 10;
        public int TopRoleActivities = 10;
        /// <summary>
        /// Both audit dates take `DateTime.Now` when the form is constructed, so they describe an
        /// empty range until a caller sets them.
        /// </summary>
        public DateTime? AuditStartDate = DateTime.Now;
        public string AggregatedDate = string.Empty;
        public DateTime? AuditEndDate = DateTime.Now;
        public DataTable mainDatatable = new DataTable();
        public List<SelectedCategories> selectedEventsFromUI = new List<SelectedCategories>();
        public string reportNameAll = string.Empty;
        public string currentReportName = string.Empty;
        public string getAllTableValues = string.Empty;
    }
}
