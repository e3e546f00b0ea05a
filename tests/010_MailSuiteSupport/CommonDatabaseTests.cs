using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using MailSuite.Support;
using Xunit;

namespace Tests.MailSuiteSupport
{
    // The report database that every report writes to, with the SQLite setting (DBType 2).
    public class CommonDatabaseTests
    {
        [Fact]
        public void SqliteReportDatabaseFindsTheTablesItHolds()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "DB", "tenant.sqlite");
            SqlConnection sql;
            OleDbConnection ole;
            SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", file));
            using (lite)
            {
                Assert.Null(sql);
                Assert.Null(ole);
                Assert.True(Common.ExecuteQuery("CREATE TABLE [Mailbox Sizes] ([Name] TEXT, [Size] TEXT)", sql, ole, lite, 2, "Test"));
                Assert.True(Common.DoesTableExistInDatabase("Mailbox Sizes", sql, ole, lite, 2));
                Assert.False(Common.DoesTableExistInDatabase("Mailbox Counts", sql, ole, lite, 2));
                Assert.Equal(new[] { "Mailbox Sizes" }, Common.GetAllTableNamesinDB(sql, ole, lite, 2));
                // A statement that fails reports false instead of throwing.
                Assert.False(Common.ExecuteQuery("INSERT INTO [Mailbox Counts] VALUES (1)", sql, ole, lite, 2, "Test"));
            }
        }

        [Fact]
        public void ValuesAreWrittenInTheFormOfTheChosenDatabase()
        {
            Assert.Equal("2026-12-14 10:05:00", Common.ConvertValueToDbtype("12/14/2026 10:05:00", "System.DateTime", 2));
            Assert.Equal("12/14/2026 10:05:00", Common.ConvertValueToDbtype("12/14/2026 10:05:00", "System.DateTime", 0));
            Assert.Equal("true", Common.ConvertValueToDbtype("Yes", "System.Boolean", 2));
            Assert.Equal("1234567", Common.ConvertValueToDbtype("1,234,567", "System.Int64", 2));
            Assert.Equal("O''Neil", Common.ReplaceQuotes("O'Neil"));
        }
    }
}
