/*
 * Reads and writes the viewer's report tables on one of three database backends: OLE DB (Access
 * MDB), SQL Server or SQLite. GetSessionIndex picks the backend from dbType and sets the instance
 * fields sessionIndex and dateCollectionTime from the rows already stored, so sessionIndex ends
 * one past the highest stored index. LoadInMdb and LoadInSQlite take their rows from the shared
 * DataTable field dt and insert them one parameterized INSERT per row. SqlCopy writes a whole
 * DataTable to SQL Server with SqlBulkCopy. GetColumnName turns hour keys into readable hour
 * ranges, and AssignedPlans is a plain data class of string properties.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Data;
using System.Text;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Animation;
using Microsoft.Graph;
using System.DirectoryServices;

namespace IxneVio.UserControls
{
    /// <summary>
    /// Interaction logic for ExchgReportViewer.xaml
    /// </summary>
    public partial class ExchgReportViewer : UserControl
    {
        #region GLOBAL DECLARATION
        /// <summary>
        /// Both fields are static, so every ExchgReportViewer instance shares the same value
        /// instead of keeping its own.
        /// </summary>
        private static bool LoadRecPicker = true;
        public static string PreviousReportType = string.Empty;
        /// <summary>
        /// Delegate type that any method taking no arguments and returning nothing can be bound to.
        /// </summary>
        public delegate void UpdateCallback();
        #endregion

        #region SQL QUERIES
        /// <summary>
        /// dbType 0 uses oledbconn and 1 uses sqlCOnnection. Any other value uses the sqliteConn
        /// field and ignores both parameters. The connection that is not used can be null. Each
        /// branch runs two scalar queries: one for the highest SessionIndex and one for the latest
        /// CurrentDate.
        /// </summary>
        public void GetSessionIndex(string TableName, SqlConnection sqlCOnnection, OleDbConnection oledbconn, short dbType)
        {
            try
            {
                // Set before any query so that a failed or empty lookup still leaves 1. Max over
                // an empty table returns DBNull, the conversion below throws, and the catch keeps
                // this 1. If the stored maximum is 7, the next line makes it 8.
                sessionIndex = 1;

                //MDB
                if (dbType == 0)
                {
                    using (OleDbCommand cmdMaxIndex = new OleDbCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", TableName), oledbconn))
                    {
                        try
                        {
                            // The unboxing cast needs ExecuteScalar to return an Int32. DBNull or
                            // any other type throws, and the catch logs the error while
                            // sessionIndex stays 1.
                            sessionIndex = (int)(cmdMaxIndex.ExecuteScalar());
                            sessionIndex++;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "GetSessionIndex", ex.Message);
                        }
                    }
                    // On failure dateCollectionTime is not reset, so it keeps whatever value it
                    // had before this call.
                    using (OleDbCommand cmdMaxIndex = new OleDbCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", TableName), oledbconn))
                    {
                        try
                        {
                            this.dateCollectionTime = (DateTime)(cmdMaxIndex.ExecuteScalar());

                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "GetSessionIndex", ex.Message);
                        }
                    }
                }
                //SQL
                else if (dbType == 1)
                {
                    // The table name goes straight into the command text inside brackets under the
                    // dbo schema. Failures in this branch are swallowed without logging, unlike
                    // the OLE DB branch.
                    using (SqlCommand cmdMaxIndex = new SqlCommand(string.Format("SELECT Max([SessionIndex]) FROM [dbo].[{0}]", TableName), sqlCOnnection))
                    {

                        try
                        {
                            sessionIndex = (int)(cmdMaxIndex.ExecuteScalar());
                            sessionIndex++;
                        }
                        catch
                        {

                        }
                    }

                    using (SqlCommand cmdMaxIndex = new SqlCommand(string.Format("SELECT Max([CurrentDate]) FROM [dbo].[{0}]", TableName), sqlCOnnection))
                    {
                        try
                        {
                            this.dateCollectionTime = (DateTime)(cmdMaxIndex.ExecuteScalar());
                        }
                        catch
                        {
                        }
                    }
                }
                //SQLITE
                else
                {
                    // Converting through ToString and int.Parse accepts whatever numeric type the
                    // provider returns. An empty table gives DBNull, its ToString is empty,
                    // int.Parse throws FormatException, and sessionIndex stays 1.
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", TableName), sqliteConn))
                    {
                        try
                        {
                            sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                            sessionIndex++;
                        }
                        catch
                        {

                        }
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", TableName), sqliteConn))
                    {
                        try
                        {
                            // The provider may return the date as text, so it is converted rather
                            // than cast. If it cannot be converted the previous dateCollectionTime is kept.
                            this.dateCollectionTime = Convert.ToDateTime(cmd.ExecuteScalar());
                        }
                        catch
                        {

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Reached only by exceptions raised outside the inner try blocks, which catch the
                // failures of the queries themselves.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "GetSessionIndex()", ex.Message);
            }
        }

        /// <summary>
        /// Inserts each row of dt into TableName, using dt's column names as the target columns.
        /// Each row runs as its own command with no transaction, so rows inserted before a failing
        /// row stay in the table.
        /// </summary>
        private void LoadInMdb(OleDbConnection oledbconn, string TableName)
        {
            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    System.Text.StringBuilder Query = new System.Text.StringBuilder();
                    Query.Append(string.Format("INSERT INTO [{0}] ", TableName));
                    Query.Append("(");
                    foreach (DataColumn dc in dt.Columns)
                    {
                        try
                        {
                            Query.Append(string.Format("[{0}], ", dc.ColumnName));
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                        }
                    }
                    // Removes only the comma of the trailing ", ", so for columns A and B the text
                    // becomes "INSERT INTO [T] ([A], [B] )" once the closing parenthesis is
                    // appended.
                    Query.Remove(Query.Length - 2, 1);
                    Query.Append(")");
                    Query.Append(" VALUES (");
                    List<object> values = new List<object>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        object Value = row[dc.ColumnName];
                        // DBNull.ToString() is also empty, so existing nulls stay null. Empty
                        // strings and any value whose text form is empty are stored as NULL rather
                        // than as "".
                        if (Value.ToString() == "")
                        {
                            Value = DBNull.Value; //Convert Value to null
                        }
                        values.Add(Value);
                        Query.Append("?, ");
                    }
                    Query.Remove(Query.Length - 2, 1);
                    Query.Append(")");
                    string str = Query.ToString();
                    // Collapses doubled brackets, so a column or table name that already carries
                    // brackets, such as "[Name]", ends up as "[Name]" rather than "[[Name]]".
                    if (str.ToLower().Contains("[["))
                    {
                        str = str.Replace("[[", "[");
                    }
                    if (str.ToLower().Contains("]]"))
                    {
                        str = str.Replace("]]", "]");
                    }
                    using (OleDbCommand cmdInsert = new OleDbCommand(str, oledbconn))
                    {
                        foreach (object v in values)
                        {
                            // OLE DB placeholders are positional, so the "?" name has no effect.
                            // Parameters must be added in the same order as the columns, which
                            // both loops over dt.Columns keep. DateTime values are given
                            // OleDbType.Date explicitly rather than the type inferred from the
                            // value.
                            OleDbParameter p = cmdInsert.Parameters.AddWithValue("?", v);
                            if (v is DateTime)
                            {
                                p.OleDbType = OleDbType.Date;
                            }
                        }
                        // An exception here is caught per row, logged, and the loop goes on with
                        // the next row.
                        cmdInsert.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadinmdb", ex.Message);
                }
            }
        }

        /// <summary>
        /// Works the same way as LoadInMdb but uses the SQLiteConnection passed in, not the
        /// sqliteConn field, and uses named placeholders.
        /// </summary>
        private void LoadInSQlite(SQLiteConnection oledbconn, string TableName)
        {
            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    System.Text.StringBuilder Query = new System.Text.StringBuilder();
                    Query.Append(string.Format("INSERT INTO [{0}] ", TableName));
                    Query.Append("(");
                    foreach (DataColumn dc in dt.Columns)
                    {
                        try
                        {
                            Query.Append(string.Format("[{0}], ", dc.ColumnName));
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                        }
                    }
                    Query.Remove(Query.Length - 2, 1);
                    Query.Append(")");
                    Query.Append(" VALUES (");
                    List<object> values = new List<object>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        object Value = row[dc.ColumnName];
                        if (Value.ToString() == "")
                        {
                            Value = DBNull.Value; //Convert Value to null
                        }
                        // The placeholder is written before the value is added, so its number
                        // equals the value's index in the list. The first column gets @p0, the
                        // second @p1, and so on.
                        Query.Append(string.Format("@p{0}, ", values.Count));
                        values.Add(Value);
                    }
                    Query.Remove(Query.Length - 2, 1);
                    Query.Append(")");

                    string str = Query.ToString();
                    if (str.ToLower().Contains("[["))
                    {
                        str = str.Replace("[[", "[");
                    }
                    if (str.ToLower().Contains("]]"))
                    {
                        str = str.Replace("]]", "]");
                    }
                    using (SQLiteCommand cmdInsert = new SQLiteCommand(str, oledbconn))
                    {
                        for (int i = 0; i < values.Count; i++)
                        {
                            // Rebuilds the same names "@p" plus index, which ties each parameter
                            // to the placeholder written for that column.
                            cmdInsert.Parameters.AddWithValue("@p" + i, values[i]);
                        }
                        cmdInsert.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadinmdb", ex.Message);
                }
            }
        }

        /// <summary>
        /// Columns are matched by position, because no ColumnMappings are set, so SourceDatatable's
        /// column order must line up with the destination table. A SqlException is logged with an
        /// extra prefix, and any other exception goes to the outer catch.
        /// </summary>
        private void SqlCopy(string DestinationTableName, DataTable SourceDatatable, SqlConnection Connection)
        {
            try
            {
                SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(Connection);
                // Rows are sent in batches of 50. Without an internal transaction, batches already
                // sent stay committed if a later batch fails.
                sqlBulkCopy.BatchSize = 50;
                sqlBulkCopy.DestinationTableName = DestinationTableName;
                try
                {
                    sqlBulkCopy.WriteToServer(SourceDatatable);
                }
                catch (SqlException ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SqlCopy", "Inside Sql Bulk Copy" + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SqlCopy", ex.Message);
            }

        }

        /// <summary>
        /// Maps "H1" to "H24" onto the hour that starts at n-1, so "H10" gives "09:00 to 09:59" and
        /// "H24" gives "23:00 to 23:59". The match is case-sensitive, so "h1", "H0", "H25" and null
        /// all fall to the default and return an empty string.
        /// </summary>
        private string GetColumnName(string Hour)
        {
            string Value = string.Empty;
            try
            {
                switch (Hour)
                {
                    case "H1":
                        Value = "00:00 to 00:59";
                        break;
                    case "H2":
                        Value = "01:00 to 01:59";
                        break;
                    case "H3":
                        Value = "02:00 to 02:59";
                        break;
                    case "H4":
                        Value = "03:00 to 03:59";
                        break;
                    case "H5":
                        Value = "04:00 to 04:59";
                        break;
                    case "H6":
                        Value = "05:00 to 05:59";
                        break;
                    case "H7":
                        Value = "06:00 to 06:59";
                        break;
                    case "H8":
                        Value = "07:00 to 07:59";
                        break;
                    case "H9":
                        Value = "08:00 to 08:59";
                        break;
                    case "H10":
                        Value = "09:00 to 09:59";
                        break;
                    case "H11":
                        Value = "10:00 to 10:59";
                        break;
                    case "H12":
                        Value = "11:00 to 11:59";
                        break;
                    case "H13":
                        Value = "12:00 to 12:59";
                        break;
                    case "H14":
                        Value = "13:00 to 13:59";
                        break;
                    case "H15":
                        Value = "14:00 to 14:59";
                        break;
                    case "H16":
                        Value = "15:00 to 15:59";
                        break;
                    case "H17":
                        Value = "16:00 to 16:59";
                        break;
                    case "H18":
                        Value = "17:00 to 17:59";
                        break;
                    case "H19":
                        Value = "18:00 to 18:59";
                        break;
                    case "H20":
                        Value = "19:00 to 19:59";
                        break;
                    case "H21":
                        Value = "20:00 to 20:59";
                        break;
                    case "H22":
                        Value = "21:00 to 21:59";
                        break;
                    case "H23":
                        Value = "22:00 to 22:59";
                        break;
                    case "H24":
                        Value = "23:00 to 23:59";
                        break;
                    default:
                        Value = "";
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetColumnName", ex.Message);
            }
            return Value;
        }
        #endregion
    }

    /// <summary>
    /// Holds six string properties and no behaviour. assignedDateTime is kept as text, so any date
    /// parsing is left to the code that reads it.
    /// </summary>
    public class AssignedPlans
    {
        public string skuId { get; set; }
        public string planId { get; set; }
        public string assignedDateTime { get; set; }
        public string capabilityStatus { get; set; }
        public string service { get; set; }
        public string servicePlanId { get; set; }
    }

}
