using System;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using IxneVio.Deprovision_Users;
using Xunit;

namespace Tests.IxneVio
{
    // The de-provisioning pickers read the mailboxes and users cached by the last collection:
    // only the rows of the highest session index, narrowed by the picker's filter. Values coming
    // from the service are turned into the cache columns' types first.
    public class DeprovisionCacheTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), "deprovision-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            if (File.Exists(file)) File.Delete(file);
        }

        [Fact]
        public void PickerReadsOnlyTheLatestSessionOfTheCache()
        {
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = new SQLiteCommand("CREATE TABLE Mailboxes ([Session Index] INTEGER, [Display Name] TEXT, [Recipient Type] TEXT);" +
                    "INSERT INTO Mailboxes VALUES (1, 'Adele Vance', 'UserMailbox'), (2, 'Adele Vance', 'UserMailbox'), (2, 'Help Desk', 'SharedMailbox'), (2, 'Alex Wilber', 'UserMailbox');", connection))
                {
                    command.ExecuteNonQuery();
                }

                DataTable all = new CommonClass().getRecordsFromSqlite("Mailboxes", connection, "");
                Assert.Equal(3, all.Rows.Count);
                Assert.All(all.Rows.Cast<DataRow>(), r => Assert.Equal(2L, r["Session Index"]));
            }
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                DataTable users = new CommonClass().getRecordsFromSqlite("Mailboxes", connection, "[Recipient Type] = 'UserMailbox'");
                Assert.Equal(new[] { "Adele Vance", "Alex Wilber" }, users.Rows.Cast<DataRow>().Select(r => (string)r["Display Name"]).OrderBy(n => n));
            }
        }

        [Fact]
        public void ServiceValuesAreConvertedToTheCacheColumnTypes()
        {
            var common = new CommonClass();
            Assert.Equal(1234567L, common.ConvertValueToDbtype("1,234,567", "System.Int64"));
            Assert.Equal(true, common.ConvertValueToDbtype("Yes", "System.Boolean"));
            Assert.Equal(false, common.ConvertValueToDbtype("0", "System.Boolean"));
            Assert.Equal("2026-12-01 10:15:00", common.ConvertValueToDbtype("12/01/2026 10:15:00", "System.DateTime"));
            Assert.Equal(SqlInt64.Null, common.ConvertValueToDbtype(null, "System.Int64"));
        }

        [Fact]
        public void FractionalValuesKeepTheirDecimalPoint()
        {
            var common = new CommonClass();
            Assert.Equal(12.5m, common.ConvertValueToDbtype("12.5", "System.Decimal"));
            Assert.Equal(0.75, common.ConvertValueToDbtype("0.75", "System.Double"));
        }
    }
}
