/*
 * Builds small two-column summary tables for a dashboard from report tables kept in one of three
 * database back ends: OLE DB, SQL Server or SQLite. Each summary method loads the connection
 * object named in a settings XML under the log folder, picks the provider branch, and reads the
 * top ten rows of the newest import session (the highest MSession IndexID). It then finds the
 * minimum and maximum metric and writes label/value rows into a fresh table with LabelTextValue
 * and ColumnValue columns. Two helpers reshape data: one pivots event counts into one column per
 * event type, the other turns a list of key/value objects into a Name/ObjectID table. A small URL
 * check reports whether a URL uses the https scheme.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Web;
using System.Windows.Forms;

namespace Office365Reporting
{
    #region Using Directives
    using MailSuite.Support;
    #endregion

    internal partial class AdminRoleReporter
    {
        /// <summary>
        /// Returns up to four label/value rows naming the users with the largest and smallest total
        /// mailbox size in the newest session of tablName. The provider branch follows the dbInt
        /// argument, not the UserType read from settings, so the caller must pass 0 for OLE DB, 1
        /// for SQL Server or 2 for SQLite to match the connection object. A mismatched value makes
        /// the connection cast throw, and the error is logged. Any other value leaves the source
        /// table empty.
        /// </summary>
        private System.Data.DataTable BuildMailSizeSummary(int dbInt, string tablName)
        {
            // dtSender is created before the try so the method always returns a table; when a step
            // fails before the columns are added, the caller gets a table with no columns and no
            // rows.
            System.Data.DataTable dtSender = new System.Data.DataTable();
            System.Data.DataTable dt_Excel = new System.Data.DataTable();
            try
            {
                double mailmin;
                double MailMax;
                SPOnlineReporter.DatabaseSettings objDbSettings = new SPOnlineReporter.DatabaseSettings();
                string LogFilePath = getLogFOlder();
                // The settings XML sits in a fixed subfolder of the folder returned by
                // getLogFOlder, and the tenant name is passed to the reader alongside it.
                string strtemp = LogFilePath + @"\Pelvera Office 365 Management Suite Settings\ServerSettings.XML";
                string serverIP1 = string.Empty;
                string DatabaseName = string.Empty;
                string strUserName = string.Empty;
                short odbcport = 0;
                short UserType = 0;
                // The reader fills the ref arguments and returns the connection as a plain object;
                // this method uses only the returned object, which each branch below casts to its
                // provider's connection type.
                object dbConn = objDbSettings.GetSqlServerSettingsFromXML(strtemp, ref odbcport, ref serverIP1, ref DatabaseName, ref strUserName, ref UserType, Valuestore.TenantName);
                if (dbInt == 0)
                {
                    System.Data.OleDb.OleDbConnection oleDbConnection1 = (System.Data.OleDb.OleDbConnection)dbConn; 
                    // The subquery keeps only rows of the most recent session, Top 10 limits the
                    // result to ten users, and the size is aliased MailGroupCount so the code
                    // after the branches reads the same column name for every provider.
                    using (System.Data.OleDb.OleDbCommand _oleDbCommand1 = new System.Data.OleDb.OleDbCommand(@"select Top 10 [User Name], [Total Item Size(MB)] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by [Total Item Size(MB)] desc", oleDbConnection1))
                    {
                        // DbDataAdapter.Fill opens the connection if it is closed and then
                        // restores its earlier state, so no explicit Open call is made here.
                        using (System.Data.OleDb.OleDbDataAdapter _sqlAdp1 = new System.Data.OleDb.OleDbDataAdapter(_oleDbCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                else if (dbInt == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlConnection1 = (System.Data.SqlClient.SqlConnection)dbConn;
                    using (System.Data.SqlClient.SqlCommand _sqlCommand1 = new System.Data.SqlClient.SqlCommand(@"select Top 10 [User Name], [Total Item Size(MB)] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by MailGroupCount desc", sqlConnection1))
                    {
                        using (SqlDataAdapter _sqlAdp1 = new System.Data.SqlClient.SqlDataAdapter(_sqlCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                else if (dbInt == 2)
                {
                    System.Data.SQLite.SQLiteConnection sqliteConnection1 = (System.Data.SQLite.SQLiteConnection)dbConn;
                    // SQLite has no TOP keyword, so this branch puts limit 10 after the ORDER BY
                    // to get the same ten rows.
                    using (System.Data.SQLite.SQLiteCommand _sqLiteCommand1 = new System.Data.SQLite.SQLiteCommand(@"select [User Name], [Total Item Size(MB)] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by MailGroupCount desc limit 10", sqliteConnection1))
                    {
                        using (System.Data.SQLite.SQLiteDataAdapter _sqlAdp1 = new System.Data.SQLite.SQLiteDataAdapter(_sqLiteCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                // Trace: sizes 500, 120 and 500 give the distinct list [500, 120], so the max is
                // 500 and the min is 120. An empty result makes Min throw
                // InvalidOperationException, which the catch below logs.
                List<double> values = dt_Excel.AsEnumerable().Select(row => Convert.ToDouble(row["MailGroupCount"])).Distinct().ToList();
                mailmin = values.Min();
                MailMax = values.Max();
                // FirstOrDefault picks the first row in query order that carries the extreme
                // value, so when several users tie for the max or min, the first one returned
                // wins.
                DataRow _drMaxMail = dt_Excel.AsEnumerable().Where(t => Convert.ToDouble(t["MailGroupCount"]) == MailMax).FirstOrDefault();
                DataRow _drMiniMail = dt_Excel.AsEnumerable().Where(t => Convert.ToDouble(t["MailGroupCount"]) == mailmin).FirstOrDefault();
                // The cast needs a non-null string user name; a DBNull name throws
                // InvalidCastException, which is caught and logged.
                string drMax = (string)_drMaxMail["User Name"];
                string drMini = (string)_drMiniMail["User Name"];
                dtSender.Columns.Add(new System.Data.DataColumn("LabelTextValue", typeof(string)));
                dtSender.Columns.Add(new System.Data.DataColumn("ColumnValue", typeof(string)));
                // Users are compared by name, not by value. With the trace above, A (500) and B
                // (120) differ, so four rows are written. With a single row, or when every size is
                // equal, both lookups return the same first row and only the two largest rows are
                // written.
                if (drMax != drMini)
                {
                    dtSender.Rows.Add(new object[] { "User with largest Mailbox Size : ", drMax });
                    // The double is appended to a string in the current culture's default format,
                    // so 512.5 becomes "512.5  MB".
                    dtSender.Rows.Add(new object[] { "Mailbox Size : ", MailMax + "  MB" });
                    dtSender.Rows.Add(new object[] { "User with Smallest Mailbox Size : ", drMini });
                    dtSender.Rows.Add(new object[] { "Mailbox Size : ", mailmin + "  MB" });
                }
                else
                {
                    dtSender.Rows.Add(new object[] { "User with largest Mailbox Size : ", drMax });
                    dtSender.Rows.Add(new object[] { "Mailbox Size : ", MailMax + "  MB" });
                }
                // AcceptChanges marks the added rows as unchanged, so the returned table reports
                // no pending row changes.
                dtSender.AcceptChanges();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under an older method label. Execution
                // continues to the return with whatever dtSender held at the point of failure.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SummaryTableMailSize(int dbInt, string tablName)", ex.Message);
            }
            return dtSender;
        }

        /// <summary>
        /// Returns up to four label/value rows naming the users with the highest and lowest item
        /// count in the newest session of tablName. Unlike the size summary, the provider branch
        /// follows the UserType value the settings reader writes back. A UserType outside 0 to 2
        /// leaves the source table empty, which ends in a logged error and an empty result.
        /// </summary>
        private System.Data.DataTable BuildMailCountSummary(string tablName)
        {
            System.Data.DataTable dtSender = new System.Data.DataTable();
            System.Data.DataTable dt_Excel = new System.Data.DataTable();
            try
            {
                int MailMax;
                int mailmin;

                SPOnlineReporter.DatabaseSettings objDbSettings = new SPOnlineReporter.DatabaseSettings();
                string LogFilePath = getLogFOlder();
                string strtemp = LogFilePath + @"\Pelvera Office 365 Management Suite Settings\ServerSettings.XML";
                string serverIP1 = string.Empty;
                string DatabaseName = string.Empty;
                string strUserName = string.Empty;
                short odbcport = 0;
                short UserType = 0;
                object dbConn = objDbSettings.GetSqlServerSettingsFromXML(strtemp, ref odbcport, ref serverIP1, ref DatabaseName, ref strUserName, ref UserType,Valuestore.TenantName);
                // UserType is written by the settings reader through its ref parameter, and 0, 1
                // and 2 select the OLE DB, SQL Server and SQLite casts respectively.
                if (UserType == 0)
                {
                    System.Data.OleDb.OleDbConnection oleDbConnection1 = (System.Data.OleDb.OleDbConnection)dbConn; 
                    // Item Count is aliased MailGroupCount so the shared min/max code below can
                    // read it by one name whichever provider filled the table.
                    using (System.Data.OleDb.OleDbCommand _oleDbCommand1 = new System.Data.OleDb.OleDbCommand(@"select Top 10 [User Name], [Item Count] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by [Item Count] desc", oleDbConnection1))
                    {
                        using (System.Data.OleDb.OleDbDataAdapter _sqlAdp1 = new System.Data.OleDb.OleDbDataAdapter(_oleDbCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                else if (UserType == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlConnection1 = (System.Data.SqlClient.SqlConnection)dbConn;
                    using (System.Data.SqlClient.SqlCommand _sqlCommand1 = new System.Data.SqlClient.SqlCommand(@"select Top 10 [User Name], [Item Count] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by [Item Count] desc", sqlConnection1))
                    {
                        using (SqlDataAdapter _sqlAdp1 = new System.Data.SqlClient.SqlDataAdapter(_sqlCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                else if (UserType == 2)
                {
                    System.Data.SQLite.SQLiteConnection sqliteConnection1 = (System.Data.SQLite.SQLiteConnection)dbConn;
                    // As in the other SQLite queries, limit 10 after ORDER BY stands in for TOP
                    // 10.
                    using (System.Data.SQLite.SQLiteCommand _sqLiteCommand1 = new System.Data.SQLite.SQLiteCommand(@"select [User Name], [Item Count] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by [Item Count] desc limit 10", sqliteConnection1))
                    {
                        using (System.Data.SQLite.SQLiteDataAdapter _sqlAdp1 = new System.Data.SQLite.SQLiteDataAdapter(_sqLiteCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                // Convert.ToInt32 rounds fractional values and throws OverflowException for counts
                // beyond int range; either exception is caught and logged.
                List<int> values = dt_Excel.AsEnumerable().Select(row => Convert.ToInt32(row["MailGroupCount"])).Distinct().ToList();
                mailmin = values.Min();
                MailMax = values.Max();
                // Ties resolve to the first matching row in query order, as in the size summary.
                DataRow _drMaxMail = dt_Excel.AsEnumerable().Where(t => Convert.ToInt32(t["MailGroupCount"]) == MailMax).FirstOrDefault();
                DataRow _drMiniMail = dt_Excel.AsEnumerable().Where(t => Convert.ToInt32(t["MailGroupCount"]) == mailmin).FirstOrDefault();
                string drMax = (string)_drMaxMail["User Name"];
                string drMini = (string)_drMiniMail["User Name"];
                dtSender.Columns.Add(new System.Data.DataColumn("LabelTextValue", typeof(string)));
                dtSender.Columns.Add(new System.Data.DataColumn("ColumnValue", typeof(string)));
                if (drMax != drMini)
                {
                    dtSender.Rows.Add(new object[] { "User with highest Mail Count : ", drMax });
                    // The int is placed in a string column, so the DataTable stores its text form,
                    // for example 42 becomes "42".
                    dtSender.Rows.Add(new object[] { "Mail Count : ", MailMax });
                    dtSender.Rows.Add(new object[] { "User with lowest Mail Count : ", drMini });
                    dtSender.Rows.Add(new object[] { "Mail Count : ", mailmin });
                }
                else
                {
                    dtSender.Rows.Add(new object[] { "User with highest Mail Count : ", drMax });
                    dtSender.Rows.Add(new object[] { "Mail Count : ", MailMax });
                }
                dtSender.AcceptChanges();
            }
            catch (Exception ex)
            {
                // The log entry uses an older method label; the caller receives dtSender as it
                // stood when the error occurred.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SummaryTableMailCount(string tablName)", ex.Message);
            }
            return dtSender;
        }

        /// <summary>
        /// Returns up to four label/value rows naming the users who received the most and the
        /// fewest incoming mail in the newest session. Mail Count is summed per user over rows
        /// whose MDirection is 'Incoming', so a user with several rows in the session counts once
        /// with their total.
        /// </summary>
        private System.Data.DataTable BuildSenderSummary(string tablName)
        {
            System.Data.DataTable dtSender = new System.Data.DataTable();
            System.Data.DataTable dt_Excel = new System.Data.DataTable();
            try
            {
                int mailmin;
                int MailMax;

                SPOnlineReporter.DatabaseSettings objDbSettings = new SPOnlineReporter.DatabaseSettings();
                // The two extreme rows are declared here and assigned after the provider branch
                // has filled dt_Excel.
                DataRow _drMaxMail;
                DataRow _drMiniMail;
                string LogFilePath = getLogFOlder();
                string strtemp = LogFilePath + @"\Pelvera Office 365 Management Suite Settings\ServerSettings.XML";
                string serverIP1 = string.Empty;
                string DatabaseName = string.Empty;
                string strUserName = string.Empty;
                short odbcport = 0;
                short UserType = 0;
                object dbConn = objDbSettings.GetSqlServerSettingsFromXML(strtemp, ref odbcport, ref serverIP1, ref DatabaseName, ref strUserName, ref UserType, Valuestore.TenantName);
                if (UserType == 0)
                {
                    System.Data.OleDb.OleDbConnection oleDbConnection1 = (System.Data.OleDb.OleDbConnection)dbConn;
                    // Grouping by User Name turns many rows per user into one total per user, and
                    // only the ten largest totals are kept.
                    using (System.Data.OleDb.OleDbCommand _oleDbCommand1 = new System.Data.OleDb.OleDbCommand(@"select Top 10 [User Name],sum([Mail Count]) AS MailGroupCount from " + tablName + " where [MDirection] = 'Incoming' and [MSession IndexID] IN (select max([MSession IndexID]) FROM " + tablName + ") group by [User Name] order by sum([Mail Count]) desc ", oleDbConnection1))
                    {
                        using (System.Data.OleDb.OleDbDataAdapter _sqlAdp1 = new System.Data.OleDb.OleDbDataAdapter(_oleDbCommand1))
                        {
                            // FillSchema creates the result columns without rows, so their types
                            // can still be changed before any data is loaded.
                            _sqlAdp1.FillSchema(dt_Excel, SchemaType.Source);
                            // Column 1 is the summed MailGroupCount; forcing it to int makes Fill
                            // convert the provider's sum to int. This must happen after FillSchema
                            // creates the column and before Fill adds rows, because a DataColumn's
                            // type cannot change once it holds data.
                            dt_Excel.Columns[1].DataType = typeof(int);
                            _sqlAdp1.Fill(dt_Excel);
                        }
                    }
                }
                else if (UserType == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlConnection1 = (System.Data.SqlClient.SqlConnection)dbConn;
                    using (System.Data.SqlClient.SqlCommand _sqlCommand1 = new System.Data.SqlClient.SqlCommand(@"select Top 10 [User Name],sum([Mail Count]) as MailGroupCount from " + tablName + " where [MDirection] = 'Incoming' and [MSession IndexID] IN (select max([MSession IndexID]) FROM " + tablName + ") group by [User Name] order by MailGroupCount desc ", sqlConnection1))
                    {
                        using (SqlDataAdapter _sqlAdp1 = new System.Data.SqlClient.SqlDataAdapter(_sqlCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                else if (UserType == 2)
                {
                    System.Data.SQLite.SQLiteConnection sqliteConnection1 = (System.Data.SQLite.SQLiteConnection)dbConn;
                    // The SQLite form orders by the alias and ends with limit 10 in place of TOP.
                    using (System.Data.SQLite.SQLiteCommand _sqLiteCommand1 = new System.Data.SQLite.SQLiteCommand(@"select [User Name],sum([Mail Count]) as MailGroupCount from " + tablName + " where [MDirection] = 'Incoming' and [MSession IndexID] IN (select max([MSession IndexID]) FROM " + tablName + ") group by [User Name] order by MailGroupCount desc limit 10", sqliteConnection1))
                    {
                        using (System.Data.SQLite.SQLiteDataAdapter _sqlAdp1 = new System.Data.SQLite.SQLiteDataAdapter(_sqLiteCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                // Trace: totals 30, 12 and 7 give max 30 and min 7. A single user gives min equal
                // to max, so the branch below writes two rows.
                List<int> values = dt_Excel.AsEnumerable().Select(row => Convert.ToInt32(row["MailGroupCount"])).Distinct().ToList();
                mailmin = values.Min();
                MailMax = values.Max();
                _drMaxMail = dt_Excel.AsEnumerable().Where(t => Convert.ToInt32(t["MailGroupCount"]) == MailMax).FirstOrDefault();
                _drMiniMail = dt_Excel.AsEnumerable().Where(t => Convert.ToInt32(t["MailGroupCount"]) == mailmin).FirstOrDefault();
                // The user name must be a non-null string; a DBNull name throws and is logged by
                // the catch.
                string drMax = (string)_drMaxMail["User Name"];
                string drMini = (string)_drMiniMail["User Name"];
                dtSender.Columns.Add(new System.Data.DataColumn("LabelTextValue", typeof(string)));
                dtSender.Columns.Add(new System.Data.DataColumn("ColumnValue", typeof(string)));
                if (drMax != drMini)
                {
                    dtSender.Rows.Add(new object[] { "User with Maximum Mail Count : ", drMax });
                    // The int totals are stored in the string ColumnValue column as text.
                    dtSender.Rows.Add(new object[] { "Mail Count  : ", MailMax });
                    dtSender.Rows.Add(new object[] { "User with Minimum Mail Count : ", drMini });
                    dtSender.Rows.Add(new object[] { "Mail Count  : ", mailmin });
                }
                else
                {
                    dtSender.Rows.Add(new object[] { "User with Maximum Mail Count : ", drMax });
                    dtSender.Rows.Add(new object[] { "Mail Count  : ", MailMax });
                }
                dtSender.AcceptChanges();
            }
            catch (Exception ex)
            {
                // The log label differs from the method name, which matters when searching logs
                // for this summary.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SummaryTableSender()", ex.Message);
            }
            return dtSender;
        }

        /// <summary>
        /// Pivots rows of (Event Type, Received Date, count) into one row per calendar day, with a
        /// Date column followed by one int column per event type. Each cell holds the summed count
        /// for that day and type. Trace: Send on day D1 with 3, Receive on D1 with 4 and Send on D2
        /// with 5 give columns Date, Send and Receive. D1 then holds Send 3 and Receive 4, and D2
        /// holds Send 5 and Receive 0, since an empty Sum is 0.
        /// </summary>
        private System.Data.DataTable PivotRowsToColumns(System.Data.DataTable dtRec)
        {
            System.Data.DataTable dtRows = new System.Data.DataTable();
            try
            {
                // Date is column 0; the filling loops below start at column 1, so every later
                // column is an event type.
                dtRows.Columns.Add("Date", typeof(DateTime));
                foreach (DataRow dr2 in dtRec.Rows)
                {
                    // Event types become column names in the order they first appear, and a
                    // repeated type adds no second column.
                    if (!dtRows.Columns.Contains(dr2["Event Type"].ToString()))
                    {
                        dtRows.Columns.Add(dr2["Event Type"].ToString(), typeof(int));
                    }
                    // Days are matched on their MM/dd/yyyy text, so two timestamps on the same day
                    // with different times share one row.
                    int Finddt = dtRows.AsEnumerable().Where(t => Convert.ToDateTime(t["Date"]).ToString("MM/dd/yyyy") == Convert.ToDateTime(dr2["Received Date"]).ToString("MM/dd/yyyy")).Count();
                    if (Finddt == 0)
                    {
                        // The received date is added as text and converted by the DataTable to the
                        // DateTime type of the Date column; the event-type cells stay null until
                        // the loops below fill them.
                        dtRows.Rows.Add(new object[] { dr2["Received Date"].ToString() });
                    }
                }
                // Every (day, event type) cell is filled, including pairs with no source rows,
                // which receive 0.
                for (int colIndex = 1; colIndex < dtRows.Columns.Count; colIndex++)
                {
                    for (int rowIndex = 0; rowIndex < dtRows.Rows.Count; rowIndex++)
                    {
                        // The row's date is read back from column 0 and compared as MM/dd/yyyy
                        // text, the same way the rows were deduplicated.
                        DateTime rcdate = Convert.ToDateTime(dtRows.Rows[rowIndex][0]);
                        for (int k = 0; k < dtRec.Rows.Count; k++)
                        {
                            string filter = dtRows.Columns[colIndex].ColumnName;
                            // Sums the count column over source rows with this event type and day.
                            // Field<int> needs count to be stored as int and Field<string> needs
                            // Event Type to be a string, otherwise the cast throws and the catch
                            // logs it, returning the table built so far.
                            dtRows.Rows[rowIndex][colIndex] = dtRec.AsEnumerable().Where(r => r.Field<string>("Event Type") == filter).Where(r => Convert.ToDateTime(r["received date"]).ToString("MM/dd/yyyy") == rcdate.ToString("MM/dd/yyyy")).Sum(r => r.Field<int>("count"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure leaves dtRows as far as it was filled, and that partial table is still
                // returned.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "TableRowstoColumn()", ex.Message);
            }
            return dtRows;
        }

        /// <summary>
        /// Builds a DataTable with one column per public property of T and one row per item, then
        /// renames the Key column to Name and the Value column to ObjectID. T must expose
        /// properties named Key and Value, as KeyValuePair does; otherwise Columns["Key"] is null
        /// and the rename throws NullReferenceException to the caller, since no catch is present.
        /// </summary>
        public System.Data.DataTable ConvertToDataTable<T>(IList<T> data)
        {
            PropertyDescriptorCollection properties =
                TypeDescriptor.GetProperties(typeof(T));
            System.Data.DataTable table = new System.Data.DataTable();
            foreach (PropertyDescriptor prop in properties)
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in properties)
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            // The renames run after the rows are filled, so each value stays in its column under
            // the new name.
            table.Columns["Key"].ColumnName = "Name";
            table.Columns["Value"].ColumnName = "ObjectID";
            // AcceptChanges leaves every row unchanged, so the caller sees no pending additions.
            table.AcceptChanges(); return table;
        }

        /// <summary>
        /// Returns up to four label/value rows naming the users with the latest and the earliest
        /// Last Login among ten users of the newest session. The latest login is labelled most
        /// active and the earliest least active. The provider branch follows the UserType written
        /// back by the settings reader.
        /// </summary>
        private System.Data.DataTable BuildActiveUserSummary(string tablName)
        {
            System.Data.DataTable dtSender = new System.Data.DataTable();
            System.Data.DataTable dt_Excel = new System.Data.DataTable();
            try
            {
                SPOnlineReporter.DatabaseSettings objDbSettings = new SPOnlineReporter.DatabaseSettings();
                string LogFilePath = getLogFOlder();
                string strtemp = LogFilePath + @"\Pelvera Office 365 Management Suite Settings\ServerSettings.XML";
                string serverIP1 = string.Empty;
                string DatabaseName = string.Empty;
                string strUserName = string.Empty;
                short odbcport = 0;
                short UserType = 0;
                object dbConn = objDbSettings.GetSqlServerSettingsFromXML(strtemp, ref odbcport, ref serverIP1, ref DatabaseName, ref strUserName, ref UserType, Valuestore.TenantName);
                if (UserType == 0)
                {
                    System.Data.OleDb.OleDbConnection oleDbConnection1 = (System.Data.OleDb.OleDbConnection)dbConn;
                    // These queries have no ORDER BY, so the ten rows are whichever the database
                    // returns first for the newest session; the min and max below are taken only
                    // among those ten.
                    using (System.Data.OleDb.OleDbCommand _oleDbCommand1 = new System.Data.OleDb.OleDbCommand(@"select Top 10 [User Name],[Last Login] FROM " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ")", oleDbConnection1))
                    {
                        using (System.Data.OleDb.OleDbDataAdapter _sqlAdp1 = new System.Data.OleDb.OleDbDataAdapter(_oleDbCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                else if (UserType == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlConnection1 = (System.Data.SqlClient.SqlConnection)dbConn;
                    using (System.Data.SqlClient.SqlCommand _sqlCommand1 = new System.Data.SqlClient.SqlCommand(@"select Top 10 [User Name],[Last Login] FROM " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ")", sqlConnection1))
                    {
                        using (System.Data.SqlClient.SqlDataAdapter _sqlAdp1 = new System.Data.SqlClient.SqlDataAdapter(_sqlCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                else if (UserType == 2)
                {
                    System.Data.SQLite.SQLiteConnection sqliteConnection1 = (System.Data.SQLite.SQLiteConnection)dbConn;
                    // The SQLite form likewise takes the first ten rows with limit 10 and no
                    // ordering.
                    using (System.Data.SQLite.SQLiteCommand _sqLiteCommand1 = new System.Data.SQLite.SQLiteCommand(@"select [User Name],[Last Login] FROM " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") limit 10", sqliteConnection1))
                    {
                        using (System.Data.SQLite.SQLiteDataAdapter _sqlAdp1 = new System.Data.SQLite.SQLiteDataAdapter(_sqLiteCommand1))
                        { _sqlAdp1.Fill(dt_Excel); }
                    }
                }
                // A DBNull or unparseable Last Login makes Convert.ToDateTime throw, which is
                // logged, and the method returns the table built so far.
                List<DateTime> values = dt_Excel.AsEnumerable().Select(row => Convert.ToDateTime(row["Last Login"])).Distinct().ToList();
                DateTime mailmin = Convert.ToDateTime(values.Min());
                DateTime MailMax = Convert.ToDateTime(values.Max());
                // The row whose login equals the latest time is found; on a tie, the first such
                // row in query order wins.
                var _drMaxMail = (from t in dt_Excel.AsEnumerable()
                                  where Convert.ToDateTime(t["Last Login"]) == MailMax
                                  select t).FirstOrDefault();
                var _drMiniMail = (from t in dt_Excel.AsEnumerable()
                                   where Convert.ToDateTime(t["Last Login"]) == mailmin
                                   select t).FirstOrDefault();
                // Both lookups return rows here because the min and max came from the same rows;
                // the casts then need string user names.
                string drMax = (string)_drMaxMail["User Name"];
                string drMini = (string)_drMiniMail["User Name"];
                dtSender.Columns.Add(new System.Data.DataColumn("LabelTextValue", typeof(string)));
                dtSender.Columns.Add(new System.Data.DataColumn("ColumnValue", typeof(string)));
                if (drMax != drMini)
                {
                    dtSender.Rows.Add(new object[] { "Most Active User  : ", drMax });
                    // The DateTime goes into a string column, so it is stored as text in the
                    // current culture's date format.
                    dtSender.Rows.Add(new object[] { "Last Login Date  : ", MailMax });
                    dtSender.Rows.Add(new object[] { "Least Active User : ", drMini });
                    dtSender.Rows.Add(new object[] { "Last Login Date  : ", mailmin });
                }
                else
                {
                    dtSender.Rows.Add(new object[] { "Most Active User  : ", drMax });
                    dtSender.Rows.Add(new object[] { "Last Login Date  : ", MailMax });
                }
                dtSender.AcceptChanges();
            }
            catch (Exception ex)
            {
                // The log label has a leading space and an older name; the caller gets dtSender as
                // it was at the point of failure.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, " SummaryTableActive()", ex.Message);
            }
            return dtSender;
        }

        /// <summary>
        /// Returns up to four label/value rows naming the users with the largest and smallest
        /// attachment size in the newest session. Unlike the other summaries, reading the settings
        /// and running the query sit outside the try block, so a settings, cast or query error
        /// reaches the caller instead of being logged here. Only the min/max step is guarded.
        /// </summary>
        private System.Data.DataTable BuildAttachmentSizeSummary(string tablName)
        {
            System.Data.DataTable dtSenderAttachments = new System.Data.DataTable();
            System.Data.DataTable dt_Excel = new System.Data.DataTable();
            SPOnlineReporter.DatabaseSettings objDbSettings = new SPOnlineReporter.DatabaseSettings();
            string LogFilePath = getLogFOlder();
            string strtemp = LogFilePath + @"\Pelvera Office 365 Management Suite Settings\ServerSettings.XML";
            string serverIP1 = string.Empty;
            string DatabaseName = string.Empty;
            string strUserName = string.Empty;
            short odbcport = 0;
            short UserType = 0;
            // The connection object is read fresh for this call, as in every summary method, and
            // UserType picks which cast and SQL dialect follow.
            object dbConn = objDbSettings.GetSqlServerSettingsFromXML(strtemp, ref odbcport, ref serverIP1, ref DatabaseName, ref strUserName, ref UserType, Valuestore.TenantName);
            if (UserType == 0)
            {
                // Attachment Size(MB) is aliased MailGroupCount so the min/max code below reads
                // the same column name as the mailbox size summary.
                System.Data.OleDb.OleDbConnection oleDbConnection1 = (System.Data.OleDb.OleDbConnection)dbConn; using (System.Data.OleDb.OleDbCommand _oleDbCommand1 = new System.Data.OleDb.OleDbCommand(@"select Top 10 [User Name], [Attachment Size(MB)] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by [Attachment Size(MB)] desc", oleDbConnection1))
                {
                    using (System.Data.OleDb.OleDbDataAdapter _sqlAdp1 = new System.Data.OleDb.OleDbDataAdapter(_oleDbCommand1)) 
                    {
                        _sqlAdp1.Fill(dt_Excel); 
                    }
                }
            }
            else if (UserType == 1)
            {
                System.Data.SqlClient.SqlConnection sqlConnection1 = (System.Data.SqlClient.SqlConnection)dbConn;
                using (System.Data.SqlClient.SqlCommand _sqlCommand1 = new System.Data.SqlClient.SqlCommand(@"select Top 10 [User Name], [Attachment Size(MB)] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by MailGroupCount desc", sqlConnection1))
                {
                    using (System.Data.SqlClient.SqlDataAdapter _sqlAdp1 = new System.Data.SqlClient.SqlDataAdapter(_sqlCommand1))
                    {
                        _sqlAdp1.Fill(dt_Excel); 
                    }
                }
            }
            else if (UserType == 2)
            {
                // The SQLite branch orders by the alias and limits to ten rows in place of TOP.
                System.Data.SQLite.SQLiteConnection sqliteConnection1 = (System.Data.SQLite.SQLiteConnection)dbConn; using (System.Data.SQLite.SQLiteCommand _sqLiteCommand1 = new System.Data.SQLite.SQLiteCommand(@"select [User Name], [Attachment Size(MB)] as MailGroupCount from " + tablName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + tablName + ") order by MailGroupCount desc limit 10", sqliteConnection1))
                {
                    using (System.Data.SQLite.SQLiteDataAdapter _sqlAdp1 = new System.Data.SQLite.SQLiteDataAdapter(_sqLiteCommand1))
                    { 
                        _sqlAdp1.Fill(dt_Excel); 
                    }
                }
            }
            // From here on, failures such as an empty result (Min throws) or a DBNull user name
            // are logged, and the table is returned without columns or partly built.
            try
            {
                // Trace: sizes 8.5, 2 and 8.5 give max 8.5 and min 2. The first user with 8.5 and
                // the user with 2 are then reported.
                List<double> values = dt_Excel.AsEnumerable().Select(row => Convert.ToDouble(row["MailGroupCount"])).Distinct().ToList();
                double mailmin = values.Min();
                double MailMax = values.Max();

                DataRow _drMaxMail = dt_Excel.AsEnumerable().Where(t => Convert.ToDouble(t["MailGroupCount"]) == MailMax).FirstOrDefault();
                DataRow _drMiniMail = dt_Excel.AsEnumerable().Where(t => Convert.ToDouble(t["MailGroupCount"]) == mailmin).FirstOrDefault();
                string drMax = (string)_drMaxMail["User Name"];
                string drMini = (string)_drMiniMail["User Name"];
                dtSenderAttachments.Columns.Add(new System.Data.DataColumn("LabelTextValue", typeof(string)));
                dtSenderAttachments.Columns.Add(new System.Data.DataColumn("ColumnValue", typeof(string)));
                // When a single user is returned, or every size is equal, both lookups give the
                // same row and only the two largest rows are written.
                if (drMax != drMini)
                {
                    dtSenderAttachments.Rows.Add(new object[] { "User with largest Attachment Size : ", drMax });
                    // The double is formatted in the current culture, so 8.5 is written as "8.5
                    // MB".
                    dtSenderAttachments.Rows.Add(new object[] { "Attachment Size : ", MailMax + "  MB" });
                    dtSenderAttachments.Rows.Add(new object[] { "User with Smallest Attachment Size : ", drMini });
                    dtSenderAttachments.Rows.Add(new object[] { "Attachment Size : ", mailmin + "  MB" });
                }
                else
                {
                    dtSenderAttachments.Rows.Add(new object[] { "User with largest Attachment Size : ", drMax });
                    dtSenderAttachments.Rows.Add(new object[] { "Attachment Size : ", MailMax + "  MB" });
                }
                dtSenderAttachments.AcceptChanges();
            }
            catch (Exception ex)
            {
                // The log label differs from the method name, which matters when matching log
                // entries to this summary.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SummaryTableSenderAttachments()", ex.Message);
            }
            return dtSenderAttachments;
        }

        /// <summary>
        /// Returns true only when the URL's scheme is https.
        /// </summary>
        private static bool IsHttpsUrl(String url)
        {
            bool isHttps = false;
            // The Uri constructor throws UriFormatException for a relative or malformed URL and
            // ArgumentNullException for null; neither is caught here.
            var uri = new Uri(url);
            if (uri.Scheme == "https")
            {
                isHttps = true;
            }
            return isHttps;
        }
    }
}
