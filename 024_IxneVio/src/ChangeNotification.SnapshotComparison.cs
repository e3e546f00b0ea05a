using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// The snapshot comparison (DisplayComparisonWizard opens it): a report and two of its
    /// collection dates are picked
    /// (pgComp), the snapshots nearest those dates are read and what changed between them is kept
    /// in dtAllRows, with the dates chosen (strComboStart, strEndVal) and the dates there were
    /// (lstAvailableDate).
    /// </summary>
    public partial class ChangeNotification : Window
    {
        private string ModuleName = "ChangeNotification";
        private string strReportTitle = string.Empty;
        public DataTable dtAllRows = new DataTable();
        public string strComboStart = string.Empty;
        public string strEndVal = string.Empty;
        public List<string> lstAvailableDate = new List<string>();
        private PgComparisonReport pgComp;

        /// <summary>The reports that DisplayRecords compares: id, title and the table whose sessions it reads.</summary>
        private static readonly string[,] Reports =
        {
            { "R1", "Mailbox General Information and Address Details", "MailboxGeneral" }, { "R2", "Mailbox Created and Modified Dates", "MailboxGeneral" },
            { "R3", "Mailbox Email Addresses", "MailboxGeneral" }, { "R4", "Mailbox Exchange Settings", "MailboxGeneral" },
            { "R5", "Mailbox Storage Quota", "MailboxGeneral" }, { "R6", "Mailbox Permissions", "MailboxGeneral" },
            { "R7", "Mailbox Size", "MailboxGeneral" }, { "R8", "Mailbox Default Folder Security", "MailboxGeneral" },
            { "R9", "Disabled Mailbox", "MailboxQuota" }, { "R10", "Mailbox Folder Properties", "MailboxGeneral" },
            { "R11", "Mailbox Attachments Summary", "MailboxGeneral" }, { "R12", "Mailbox exceeding Quota Limits", "MailboxGeneral" },
            { "G1", "Group General Information and Address Details", "DistributionGroupGeneral" }, { "G2", "Group Email Address", "DistributionGroupEmail" },
            { "G3", "Group Members", "DistributionGroupGeneral" }, { "G4", "Recently added Groups", "GetDistributionGroup_tbl" },
            { "L1", "Organization", "LicenseinfoOrganization_1" }, { "L2", "License Type by Users", "LicenseinfoUsers" },
            { "U1", "List of Users", "GetUser_tbl" }
        };

        public ChangeNotification()
        {
            InitializeComponent();
            pgComp = new PgComparisonReport(Reports);
            pgComp.cboReports.SelectionChanged += (s, e) => LoadAvailableDates();
            frmComparison.Navigate(pgComp);
        }

        private static string GetTableName(string reportId)
        {
            for (int i = 0; i < Reports.GetLength(0); i++)
            {
                if (Reports[i, 0] == reportId)
                    return Reports[i, 2];
            }
            return string.Empty;
        }

        private static string getLogFOlder()
        {
            return Common.getLogFOlder();
        }

        private static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            return Common.DoesTableExistInDatabase(TableName, connection, oledbconn, liteConn, DBType);
        }

        /// <summary>The collection dates of the chosen report's table, to pick the two snapshots from.</summary>
        private void LoadAvailableDates()
        {
            lstAvailableDate.Clear();
            pgComp.cboStart.Items.Clear();
            pgComp.cboEnd.Items.Clear();
            try
            {
                string table = GetTableName(pgComp.ReportNameSelection);
                string dateColumn = table == "GetDistributionGroup_tbl" || table == "GetUser_tbl" ? "Refreshed On" : "CurrentDate";
                short dbType;
                foreach (DataRow row in DashboardCollector.Read(DashboardCollector.OpenReportDatabase(out dbType), string.Format("select distinct [{0}] from [{1}] order by [{0}]", dateColumn, table)).Rows)
                    lstAvailableDate.Add(Convert.ToString(row[0]));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadAvailableDates", ex.Message);
            }
            foreach (string date in lstAvailableDate)
            {
                pgComp.cboStart.Items.Add(date);
                pgComp.cboEnd.Items.Add(date);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (pgComp.cboStart.SelectedItem == null || pgComp.cboEnd.SelectedItem == null)
            {
                MessageBox.Show("Select the report and the two dates to compare.", "Compare", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            strComboStart = (string)pgComp.cboStart.SelectedItem;
            strEndVal = (string)pgComp.cboEnd.SelectedItem;
            DisplayRecords(strComboStart, strEndVal, ((System.Windows.Controls.ComboBoxItem)pgComp.cboReports.SelectedItem).Content.ToString());
            DialogResult = true;
        }

        /// <summary>
        /// What changed between two snapshots of a report (rows read in the same columns): each row
        /// of the later one that the earlier one lacks, "Modified" where its first column stands in
        /// the earlier one, else "Added", and each row of the earlier one whose first column the
        /// later one lacks, "Removed".
        /// </summary>
        private DataTable GetChildRows(DataTable dtStart, DataTable dtEnd)
        {
            DataTable changes = dtEnd.Clone();
            changes.Columns.Add("Change");
            Func<DataRow, string> text = row => string.Join("\u0001", row.ItemArray.Select(Convert.ToString));
            HashSet<string> before = new HashSet<string>(dtStart.AsEnumerable().Select(text));
            HashSet<string> keysBefore = new HashSet<string>(dtStart.AsEnumerable().Select(row => Convert.ToString(row[0])));
            HashSet<string> keysAfter = new HashSet<string>(dtEnd.AsEnumerable().Select(row => Convert.ToString(row[0])));
            foreach (DataRow row in dtEnd.Rows)
            {
                if (!before.Contains(text(row)))
                    changes.Rows.Add(row.ItemArray.Concat(new object[] { keysBefore.Contains(Convert.ToString(row[0])) ? "Modified" : "Added" }).ToArray());
            }
            foreach (DataRow row in dtStart.Rows)
            {
                if (!keysAfter.Contains(Convert.ToString(row[0])))
                    changes.Rows.Add(row.ItemArray.Concat(new object[] { "Removed" }).ToArray());
            }
            return changes;
        }
    }
}
