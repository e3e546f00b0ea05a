using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;

namespace Office365Reporting
{
    /// <summary>
    /// What the dashboard collectors call: storing a collected table, the size of a usage report
    /// in megabytes, and the date filters of the recent-users and recent-groups reports.
    /// </summary>
    internal partial class AdminRoleReporter
    {
        /// <summary>
        /// Appends the rows of a collected table to a report table, matching columns by name, over
        /// the connection that the server settings opened (SQL Server, Access or SQLite).
        /// </summary>
        private void InsertRowsIntoTable(object connection, DataTable table, string tableName)
        {
            if (connection is SqlConnection)
            {
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)connection))
                {
                    bulkCopy.DestinationTableName = tableName;
                    foreach (DataColumn column in table.Columns)
                    {
                        bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                    }
                    bulkCopy.WriteToServer(table);
                }
                return;
            }
            string columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]"));
            string markers = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => connection is OleDbConnection ? "?" : "@p" + c.Ordinal));
            string query = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tableName, columns, markers);
            foreach (DataRow row in table.Rows)
            {
                using (IDbCommand command = connection is OleDbConnection ? (IDbCommand)new OleDbCommand(query, (OleDbConnection)connection) : new SQLiteCommand(query, (SQLiteConnection)connection))
                {
                    foreach (DataColumn column in table.Columns)
                    {
                        IDbDataParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + column.Ordinal;
                        parameter.Value = row[column] ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>A size that the usage report gives in bytes, in megabytes with the given decimals.</summary>
        private string ConvertBytes(long value, int decimalPlaces)
        {
            return Math.Round(value / 1024m / 1024m, decimalPlaces).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Users created on or after the cutoff (a row without a date counts).</summary>
        sealed class CreatedSinceRangeFilter
        {
            public DateTime dtUserDefinedDate;

            public bool IsCreatedSince(DataRow row) { return row.Field<DateTime?>("Created Date") >= dtUserDefinedDate || row.Field<DateTime?>("Created Date") == null; }
        }

        /// <summary>Groups created between the cutoff and now.</summary>
        sealed class CreatedInRangeFilter
        {
            public DateTime dtUserDefinedDate;

            public bool IsCreatedInRange(DataRow row) { return row.Field<DateTime>("Created Date") >= dtUserDefinedDate && row.Field<DateTime>("Created Date") <= DateTime.Now; }
        }
    }
}
