using System;
using System.Data.SQLite;
using System.IO;
using Mail_Analytics;
using MailSuite.Support;
using Xunit;

namespace Tests.MailAnalytics
{
    // The report's tables in the report database (SQLite, DBType 2): created when missing, and
    // emptied (not dropped) before a new run of the report.
    public class ReportTablesTests
    {
        [Fact]
        public void ReportTablesAreCreatedOnceAndEmptiedBeforeARun()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "report.sqlite");
            System.Data.SqlClient.SqlConnection sql;
            System.Data.OleDb.OleDbConnection ole;
            SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", file));
            using (lite)
            {
                var functions = new FunctionsOfMailAnalytics();
                functions.CheckAndCreateTable("tblMailFoldersRecipientsCount", sql, ole, lite, 2, "Test");
                Assert.True(Common.ExecuteQuery("INSERT INTO tblMailFoldersRecipientsCount ([Mailbox Name], [Total Mail Count]) VALUES ('A', 3)", sql, ole, lite, 2, "Test"));
                // An existing table is kept as it is.
                functions.CheckAndCreateTable("tblMailFoldersRecipientsCount", sql, ole, lite, 2, "Test");
                Assert.Equal(1L, new SQLiteCommand("SELECT COUNT(*) FROM tblMailFoldersRecipientsCount", lite).ExecuteScalar());

                // MA4 (recipients count) is emptied; MA1's table doesn't exist yet and is skipped.
                functions.ClearData("MA4", "lstMailVolumeReport", "", sql, ole, lite, 2);
                functions.ClearData("MA1", "lstMailVolumeReport", "", sql, ole, lite, 2);
                Assert.True(Common.DoesTableExistInDatabase("tblMailFoldersRecipientsCount", sql, ole, lite, 2));
                Assert.Equal(0L, new SQLiteCommand("SELECT COUNT(*) FROM tblMailFoldersRecipientsCount", lite).ExecuteScalar());
                Assert.False(Common.DoesTableExistInDatabase("tblMailVolumebySubject", sql, ole, lite, 2));
            }
        }
    }
}
