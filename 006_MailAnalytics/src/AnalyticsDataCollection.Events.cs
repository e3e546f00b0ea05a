using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// Writes one row for a team of the Teams event analytics (024 FrmTeamsOutputDisplay):
        /// the number of events found in its calendar and their hours, stamped with the session
        /// index and the collection time, into tblEventAnalyticsVolume.
        /// </summary>
        public void GetEventAnalyticsVolume(List<Item> itemCollection, string TeamsName, string TeamsEmail, string TeamsId,
            SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                reportTableName = "tblEventAnalyticsVolume";
                string createQuery = string.Empty;
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    createQuery = "create table tblEventAnalyticsVolume([Teams Name] LONGTEXT, [Address of Teams] LONGTEXT, [Total Number of Meetings] integer, [Total Meeting Hours] double, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createQuery = "create table tblEventAnalyticsVolume([Teams Name] nvarchar(max), [Address of Teams] nvarchar(max), [Total Number of Meetings] int, [Total Meeting Hours] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    createQuery = "create table tblEventAnalyticsVolume([Teams Name] nvarchar, [Address of Teams] nvarchar, [Total Number of Meetings] int, [Total Meeting Hours] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createQuery, reportTableName, Valuestore.DBType);

                reportTable = new DataTable();
                reportTable.Columns.Add("Teams Name", typeof(string));
                reportTable.Columns.Add("Address of Teams", typeof(string));
                reportTable.Columns.Add("Total Number of Meetings", typeof(int));
                reportTable.Columns.Add("Total Meeting Hours", typeof(double));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                DataRow dr = reportTable.NewRow();
                dr["Teams Name"] = TeamsName;
                dr["Address of Teams"] = TeamsEmail;
                dr["Total Number of Meetings"] = itemCollection.Count;
                dr["Total Meeting Hours"] = Math.Round(itemCollection.OfType<Appointment>().Sum(a => (a.End - a.Start).TotalHours), 2);
                dr["SessionIndex"] = sessionIndex;
                dr["CurrentDate"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                reportTable.Rows.Add(dr);
                WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetEventAnalyticsVolume", ex.Message);
            }
        }
    }
}
