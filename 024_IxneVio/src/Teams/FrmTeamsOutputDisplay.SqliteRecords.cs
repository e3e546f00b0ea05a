/*
 * Loads rows from a named SQLite table into a caller-supplied DataTable, picking one of three
 * SELECT shapes from the report category and id held in Valuestore. The connection is closed after
 * the fill, and any exception is logged instead of rethrown.
 */
using MailSuite.Support;
using System;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Mail_Analytics;
using Pelvera.Office.Application;
using MailArchiver;

namespace IxneVio.Teams
{
    public partial class FrmTeamsOutputDisplay : Form
    {
        void getRecordsFromSqlite(string tableName, SQLiteConnection sqliteConnection, string filterquery, ref DataTable recordsTable)
        {
            string filterqry = string.Empty;
            try
            {
                string query = string.Empty;
                bool useReportType = false;
                // A non-empty filter gets an " AND " prefix so it extends the base WHERE
                // condition.
                if (filterquery != "")
                {
                    filterqry = string.Format(" AND {0}", filterquery);
                }
                if (Convert.ToString(Valuestore.ReportCategory) == "lstMailGrowthReport" && Convert.ToString(Valuestore.ReportId) != "Conversation_Reports")
                {
                    // Mail-growth reports, except conversation reports, filter on the Type column
                    // through a bound parameter.
                    query = string.Format("SELECT * FROM {0} where [Type] = @reportType {1} COLLATE NOCASE", tableName, filterqry);
                    useReportType = true;
                }
                else if (Convert.ToString(Valuestore.ReportCategory) == "lstResourceMailbox" && Convert.ToString(Valuestore.ReportId) == "lbiRoomTopUsers")
                {
                    // Room top-users ignores the filter and returns at most 10 rows for the
                    // current session, highest Total Count first.
                    query = string.Format("SELECT * FROM {0} Where [sessionindex] = {1} Order by [Total Count] desc Limit 10", tableName, AnalyticsDataCollection.sessionIndex);
                }
                else
                {
                    query = string.Format("SELECT * FROM {0} where [SessionIndex] = {1}{2}  COLLATE NOCASE", tableName, AnalyticsDataCollection.sessionIndex, filterqry);

                }
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(new SQLiteCommand(query, sqliteConnection) { CommandTimeout = 0 });
                if (useReportType)
                {
                    // A null Reporttype is bound as an empty string.
                    adapter.SelectCommand.Parameters.AddWithValue("@reportType", Reporttype ?? string.Empty);
                }
                // Fill adds rows to whatever the table already holds.
                adapter.Fill(recordsTable);
                sqliteConnection.Close();
                adapter.Dispose();
            }
            catch (Exception ex)
            {
                // Only the message is logged, so the caller sees no failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
        }
    }
}
