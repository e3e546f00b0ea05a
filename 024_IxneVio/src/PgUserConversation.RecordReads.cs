using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// The page's shared members, as in the recipient pickers whose steps it repeats
    /// (UserPickerMain): the cache table in use, the users picked, the user lists' items, the newest
    /// session of a cache table, the value and proxy helpers, and the data collection's progress
    /// controls.
    /// </summary>
    public partial class PgUserConversation : Page
    {
        private static string ModuleName = "PgUserConversation";
        private string tableName = string.Empty;
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();
        List<ListBoxItem> lstItemUserCollection = new List<ListBoxItem>();
        int Count;
        ProgressBar progBar = new ProgressBar();
        Button btnGenerateReport = new Button();
        Button btnAction = new Button();

        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText = "")
        {
            return NewestSession(new SqlDataAdapter(), new SqlCommand(), sqlConnection, tableName, filterText);
        }

        private DataTable getRecordsFromSQLite(string tableName, SQLiteConnection sqlConnection, string filterText = "")
        {
            return NewestSession(new SQLiteDataAdapter(), new SQLiteCommand(), sqlConnection, tableName, filterText);
        }

        private DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText = "")
        {
            return NewestSession(new OleDbDataAdapter(), new OleDbCommand(), sqlConnection, tableName, filterText);
        }

        /// <summary>The rows of the newest [Session Index] of a cache table, with the condition given; the connection is closed after.</summary>
        private DataTable NewestSession(DbDataAdapter adapter, DbCommand command, DbConnection connection, string tableName, string filterText)
        {
            DataTable records = new DataTable();
            try
            {
                command.Connection = connection;
                command.CommandText = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterText != "" ? " AND " + filterText : "");
                adapter.SelectCommand = command;
                adapter.Fill(records);
                connection.Close();
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecords", ex.Message);
            }
            return records;
        }

        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            return Mail_Analytics.AnalyticsDataCollection.ConvertValueToDbtype(fieldValue, dbfldType);
        }

        private bool getproxy()
        {
            return Mail_Analytics.AnalyticsDataCollection.getproxy();
        }
    }
}
