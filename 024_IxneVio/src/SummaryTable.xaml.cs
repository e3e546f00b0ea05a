/*
 * Builds the window's summary grid: a table of event-type labels, each paired with a fixed English
 * description, bound to lstGrdSummaryTable when the window is constructed. The class also holds
 * data helpers. One turns a list of objects with Key and Value properties into a DataTable. One
 * pivots per-status counts into one row per date. Two build database connections: one to a fixed
 * SQL Server database, and one that opens an Access, SQL Server or SQLite connection chosen by a
 * DBType code.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.ComponentModel;
using System.Data.SQLite;
using System.Data.OleDb;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for SummaryTable.xaml
    /// </summary>
    public partial class ItemDisplayWindow : Window
    {
        /// <summary>
        /// Builds the XAML-defined controls first and then fills the summary grid, so the window
        /// opens with its data already bound.
        /// </summary>
        public ItemDisplayWindow()
        {
            // Must run before SummaryTableList, because lstGrdSummaryTable is created here and is
            // null until this call.
            InitializeComponent(); //IMP
            SummaryTableList();
        }
        /// <summary>
        /// Fills the summary table in two passes: one row per label, then a description column set
        /// by a switch on each row's label.
        /// </summary>
        public void SummaryTableList()
        {
            List<string> myList = new string[] {
                    "GoodMail", "Malware", "TransportRuleHits","SpamIPBlock", "SpamDBEBFilter","SpamEnvelopeBlock","SpamContentFiltered","Spam_AdditionalSpamFiltered",
                    "Spam_BulkFiltered", "Spam_ContentScanFiltered","Spam_ETRFiltered","Spam_SenderBlocked", "NonSpam_AdditionalSpamFilterPassed","NonSpam_BulkPassed",
                    "NonSpam_ContentScanPassed","NonSpam_ETRPassed","NonSpam_IntraOrg","NonSpam_IPAllowed", "NonSpam_SafeSender","BCL0","BCL1","BCL2","BCL3",
                    "BCL4","BCL5","BCL6","BCL7","BCL8","BCL9"}.ToList();
            // LabelTextValue is added without a type, so it defaults to string, which the switch
            // below compares against.
            DataTable dt = new DataTable();
            dt.Columns.Add("LabelTextValue");
            foreach (string key in myList)
            {
                DataRow row = dt.NewRow();
                row["LabelTextValue"] = key;
                dt.Rows.Add(row);
                // Commits each new row so the table holds no pending Added changes.
                dt.AcceptChanges();
            }

            // Added after the rows exist, so every row starts with DBNull here until the switch
            // assigns it.
            dt.Columns.Add("MailDescription", typeof(string));
            foreach (DataRow dr in dt.Rows)
            {
                // Every label in myList has a matching case, so each row gets a description. A
                // label added to the list without a case keeps DBNull in MailDescription.
                switch (dr["LabelTextValue"].ToString())
                {
                    case "BCL0":
                        dr["MailDescription"] = "The Message Isn't From a Bulk Sender.";
                        break;
                    case "GoodMail":
                        dr["MailDescription"] = "Messages that were delivered after passing through the malware and spam filters.";
                        break;
                    case "Malware":
                        dr["MailDescription"] = "Messages that were marked as malware.";
                        break;
                    case "TransportRuleHits":
                        dr["MailDescription"] = "Messages that matched a rule. If a message matched multiple rules, this event type would show each of the rule matches.";
                        break;
                    case "SpamIPBlock":
                        dr["MailDescription"] = "Messages that were blocked based on the sender IP.";
                        break;
                    case "SpamDBEBFilter":
                        dr["MailDescription"] = "Messages that were blocked based on checking the recipient against the directory. This happens when a message is addressed to an unknown recipient.";
                        break;
                    case "SpamEnvelopeBlock":
                        dr["MailDescription"] = "Messages that were blocked based on SMTP.";
                        break;
                    case "SpamContentFiltered":
                        dr["MailDescription"] = "Messages that passed the initial IP and SMTP filters and were filtered based on content, rules or other spam configurations.";
                        break;
                    case "Spam_AdditionalSpamFiltered":
                        dr["MailDescription"] = "Messages filtered based on advanced spam filters that have been enabled. For details about the advanced spam filter.";
                        break;
                    case "Spam_BulkFiltered":
                        dr["MailDescription"] = "Messages that were filtered as bulk mail.";
                        break;
                    case "Spam_ContentScanFiltered":
                        dr["MailDescription"] = "Messages that were filtered based on the message content.";
                        break;
                    case "Spam_ETRFiltered":
                        dr["MailDescription"] = "Messages that were filtered due to a transport rule.";
                        break;
                    case "Spam_SenderBlocked":
                        dr["MailDescription"] = "Messages that were filtered because the sender was on a block list.";
                        break;
                    case "NonSpam_AdditionalSpamFilterPassed":
                        dr["MailDescription"] = "Messages that were passed based on advanced spam filters that have been enabled.";
                        break;
                    case "NonSpam_BulkPassed":
                        dr["MailDescription"] = "Messages that were determined not to be bulk mail.";
                        break;
                    case "NonSpam_ContentScanPassed":
                        dr["MailDescription"] = "Messages that were passed by the content scan.";
                        break;
                    case "NonSpam_ETRPassed":
                        dr["MailDescription"] = "Messages that passed based on a transport rule.";
                        break;
                    case "NonSpam_IntraOrg":
                        dr["MailDescription"] = "Messages that were deemed as low risk of spam based on factors such as intra-organizational mail.";
                        break;
                    case "NonSpam_IPAllowed":
                        dr["MailDescription"] = "Messages that were passed because the sending IP was on the IP allow list.";
                        break;
                    case "NonSpam_SafeSender":
                        dr["MailDescription"] = "Messages that were passed because the sender was marked as safe.";
                        break;
                    case "BCL1":
                        dr["MailDescription"] = "The message is from a bulk sender that generates few complaints.";
                        break;
                    case "BCL2":
                        dr["MailDescription"] = "The message is from a bulk sender that generates few complaints.";
                        break;
                    case "BCL3":
                        dr["MailDescription"] = "The message is from a bulk sender that generates few complaints.";
                        break;
                    case "BCL4":
                        dr["MailDescription"] = "The message is from a bulk sender that generates a mixed number of complaints.";
                        break;
                    case "BCL5":
                        dr["MailDescription"] = "The message is from a bulk sender that generates a mixed number of complaints.";
                        break;
                    case "BCL6":
                        dr["MailDescription"] = "The message is from a bulk sender that generates a mixed number of complaints.";
                        break;
                    case "BCL7":
                        dr["MailDescription"] = "The message is from a bulk sender that generates a mixed number of complaints.";
                        break;
                    case "BCL8":
                        dr["MailDescription"] = "The message is from a bulk sender that generates a high number of complaints.";
                        break;
                    case "BCL9":
                        dr["MailDescription"] = "The message is from a bulk sender that generates a high number of complaints.";
                        break;
                }
                dt.AcceptChanges();
            }
            // The table is given as the grid's DataContext rather than its ItemsSource, so the
            // XAML binding decides which part of it is shown.
            lstGrdSummaryTable.DataContext = dt;
        }
        /// <summary>
        /// Builds one column per public property of T. Nullable property types are unwrapped, so an
        /// int? property becomes an int column that allows DBNull. Then it adds one row per item. T
        /// must expose properties named Key and Value, as KeyValuePair&lt;TKey, TValue&gt; does, or
        /// the renames below throw NullReferenceException.
        /// </summary>
        public DataTable ConvertToDataTable<T>(IList<T> data)
        {
            PropertyDescriptorCollection props =
                TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            foreach (PropertyDescriptor prop in props)
            {
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in props)
                {
                    // Null property values are stored as DBNull, because DataRow cells do not
                    // accept a CLR null.
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            // Renames the pair columns to LabelTextValue and ColumnValue. LabelTextValue matches
            // the column name used by SummaryTableList.
            table.Columns["Key"].ColumnName = "LabelTextValue";
            table.Columns["Value"].ColumnName = "ColumnValue";
            table.AcceptChanges();
            return table;
        }
        /// <summary>
        /// Pivots rows of (MEvent Status, MReceived On, MCount) into one row per distinct date,
        /// with one int column per distinct status. Each cell holds the summed MCount for that
        /// status and date. For example, rows (Malware, day A, 3), (Malware, day A, 2) and
        /// (GoodMail, day B, 5) give Date|Malware|GoodMail rows day A|5|0 and day B|0|5.
        /// </summary>
        private DataTable TableRowstoColumn(DataTable dtChartFillUp)
        {
            DataTable dtMergedColumns = new DataTable();
            try
            {
                // Date is column 0, so the fill loop below starts at column 1 to visit only the
                // status columns.
                dtMergedColumns.Columns.Add("Date", typeof(DateTime));

                foreach (DataRow dr2 in dtChartFillUp.Rows)
                {
                    // Adds each distinct status as an int column, in the order each status first
                    // appears in the input.
                    if (!dtMergedColumns.Columns.Contains(dr2["MEvent Status"].ToString()))
                    {
                        dtMergedColumns.Columns.Add(dr2["MEvent Status"].ToString(), typeof(int));
                    }

                    // Date matching is exact DateTime equality, so two times on the same day
                    // create separate rows.
                    if (dtMergedColumns.AsEnumerable().Where(x => x.Field<DateTime>("Date") == Convert.ToDateTime(dr2["MReceived On"])).Count() == 0)
                    {
                        // Passes the date as a string. The DataTable converts it back to DateTime
                        // for the typed Date column, and all status cells start as DBNull.
                        dtMergedColumns.Rows.Add(dr2["MReceived On"].ToString());
                    }
                }

                // Each cell is written again for every input row (loop d), with the same summed
                // value each time. A date and status pair with no input rows sums to 0.
                for (int c = 1; c < dtMergedColumns.Columns.Count; c++)// for each merged column
                {
                    for (int j = 0; j < dtMergedColumns.Rows.Count; j++)// for each row
                    {
                        DateTime questionName = Convert.ToDateTime(dtMergedColumns.Rows[j][0]);
                        for (int d = 0; d < dtChartFillUp.Rows.Count; d++) //from each result row
                        {
                            string userName = dtMergedColumns.Columns[c].ColumnName;
                            // Field<DateTime> and Field<int> need those columns typed as DateTime
                            // and int with no DBNull in the summed rows. Otherwise an
                            // InvalidCastException is thrown and caught below.
                            dtMergedColumns.Rows[j][c] = dtChartFillUp.AsEnumerable()
                                               .Where(x => x.Field<string>("MEvent Status") == userName)
                                               .Where(y => y.Field<DateTime>("MReceived On") == questionName)
                                               .Sum(r => r.Field<int>("MCount"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any error the user sees the message, and the table is returned as far as it
                // was built, so callers may get missing columns or empty cells.
                MessageBox.Show(ex.Message);
            }
            return dtMergedColumns;
        }
        /// <summary>
        /// Builds a SQL Server connection with SQL authentication, fixed server and catalog, and a
        /// 30-second connect timeout.
        /// </summary>
        private SqlConnection GetConnection()
        {
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder();
            sqlBuilder.DataSource = "dbhost.example\\SQLEXPRESS";
            sqlBuilder.InitialCatalog = "SampleReportDB";
            sqlBuilder.IntegratedSecurity = false;
            sqlBuilder.UserID = "report_user";
            sqlBuilder.Password = "<PASSWORD>";
            sqlBuilder.ConnectTimeout = 30;
            // The connection is returned unopened. The caller must open it and dispose it.
            return new SqlConnection(sqlBuilder.ConnectionString);
        }

        /// <summary>
        /// OpenSQLConnection
        /// </summary>
        /// <param name="ServerName">ServerName</param>
        /// <param name="UserName">UserName</param>
        /// <param name="Password">Password</param>
        /// <param name="SqlAuthentication">SqlAuthentication</param>
        /// <returns>returns</returns>
        private object OpenSQLConnection(string ServerName, string UserName, string Password, short SqlAuthentication, string databaseName, int DBType, string accessdblocation = "")
        {
            // Returns an opened connection as object, so the caller must cast it to the type that
            // matches DBType. Which parameters are read depends on the branch: Access uses only
            // accessdblocation, SQL Server uses server, catalog and credentials, and SQLite uses
            // ServerName as the database file path.
            try
            {
                // DBType is compared as an int against the DBType enum values, so a code that
                // matches none of the three falls through to return null.
                if (DBType == (int)MailSuite.Support.DBType.MSAccess)
                {
                    OleDbConnection dbConnection = new OleDbConnection();
                    // Needs the ACE OLE DB 12.0 provider installed on the machine, or Open throws
                    // and the catch below returns null.
                    dbConnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + accessdblocation;
                    dbConnection.Open();
                    return dbConnection;
                }
                else if (DBType == (int)MailSuite.Support.DBType.SQLServer)
                {
                    SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder();
                    sqlBuilder.DataSource = ServerName;
                    sqlBuilder.InitialCatalog = databaseName;
                    sqlBuilder.IntegratedSecurity = false;
                    sqlBuilder.UserID = UserName;
                    sqlBuilder.Password = Password;
                    sqlBuilder.ConnectTimeout = 30;
                    SqlConnection connection = new SqlConnection(sqlBuilder.ConnectionString);
                    connection.Open();
                    return connection;
                }
                else if(DBType == (int)MailSuite.Support.DBType.SQLite)
                {
                    SQLiteConnectionStringBuilder sqliteBuilder = new SQLiteConnectionStringBuilder();
                    // SQLite opens a local file. No server, user name or password is involved.
                    sqliteBuilder.DataSource = ServerName; //file
                    SQLiteConnection connection = new SQLiteConnection(sqliteBuilder.ConnectionString);
                    connection.Open();
                    return connection;

                }
                // Reached only for an unrecognised DBType code.
                return null;
            }
            catch (Exception ex)
            {
                // A failed open shows the error and returns null, the same as an unknown type, so
                // callers must check for null before casting.
                MessageBox.Show(ex.Message);
                return null;
            }
        }
    }
}
