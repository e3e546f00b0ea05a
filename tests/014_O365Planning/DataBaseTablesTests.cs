using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using O365Planning.Collection;
using Xunit;

namespace Tests.O365Planning
{
    // The migration-planning report store of one server, with the application database (SQLite).
    public class DataBaseTablesTests
    {
        [Fact]
        public void ReportTableIsCreatedFilledReadCountedAndDropped()
        {
            DataBaseTables db = new DataBaseTables();
            db.ApplicationDBPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "DB");
            string dbName = "exch01contosocom";

            Assert.Equal("Application_Database", db.CheckDBType());
            Assert.False(db.CheckDBExists(dbName));
            Assert.True(db.CreateDB(dbName));
            Assert.True(db.CheckDBExists(dbName));

            Assert.False(db.CheckTableExists(dbName, "List_of_Recipients"));
            Assert.True(db.ExecuteQuery(dbName, "Create Table [List_of_Recipients] ([Name] nvarchar Collate NOCASE, [User name] nvarchar Collate NOCASE)"));
            Assert.True(db.CheckTableExists(dbName, "List_of_Recipients"));

            // The collectors read the empty table for its columns, add rows and write them back.
            DataTable table = new DataTable();
            db.GetResultedTable(dbName, "Select * from [List_of_Recipients]", ref table);
            Assert.Equal(new[] { "Name", "User name" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            table.Rows.Add("Ann O'Neil", "ann");
            table.Rows.Add("Bob", "bob");
            Assert.True(db.UpdateDatatable(table, "List_of_Recipients", dbName, "Select * from List_of_Recipients"));

            DataTable stored = new DataTable();
            db.GetResultedTable(dbName, "Select * from [List_of_Recipients] order by [Name]", ref stored);
            Assert.Equal(2, stored.Rows.Count);
            Assert.Equal("Ann O'Neil", stored.Rows[0]["Name"]);

            // One count a query, in order; a query that fails counts 0.
            List<int> counts = new List<int>();
            db.ExecuteListQuery(dbName, new List<string> { "Select Count(*) from [List_of_Recipients] where [Name] = 'BOB'", "Select Count(*) from [Missing]", "Select Count(*) from [List_of_Recipients]" }, ref counts);
            Assert.Equal(new List<int> { 1, 0, 2 }, counts);

            db.deleteTable(dbName, "List_of_Recipients");
            Assert.False(db.CheckTableExists(dbName, "List_of_Recipients"));
            Assert.False(db.ExecuteQuery(dbName, "Insert into [List_of_Recipients] values ('x', 'y')"));
        }
    }
}
