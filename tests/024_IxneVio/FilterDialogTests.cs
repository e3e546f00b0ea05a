using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxneVio;
using MailSuite.Support;
using Xunit;

using static Tests.Private;
namespace Tests.IxneVio
{
    // The report filter dialog (FrmFilter), as the report viewers open it with the columns they show:
    // a condition on one of the report's columns built in it is saved for the report in the report
    // database (Filter_2, which the dialog makes in a new one), where the report's query reads it
    // and the dialog finds it again.
    // Process-wide state: "ErrorLog".
    [Collection("ErrorLog")]
    public class FilterDialogTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("filterdialog");
        readonly StaticState settings = new StaticState(typeof(Valuestore));

        public FilterDialogTests()
        {
            Valuestore.DBType = 2;
            Valuestore.accessdblocation = Path.Combine(testTenant.Dir, "DB", "report.sqlite");
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.ReportId = "DG1";
            Valuestore.ReportCategory = "groups1";
            Valuestore.ReportName = "Distribution Group General Properties";
        }

        public void Dispose()
        {
            settings.Dispose();
            testTenant.Dispose();
        }

        [Fact]
        public void TheConditionOnAShownColumnIsSavedForTheReport()
        {
            System.Data.SqlClient.SqlConnection sql;
            System.Data.OleDb.OleDbConnection ole;
            System.Data.SQLite.SQLiteConnection connection;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out connection, 2, "Test", Valuestore.accessdblocation));
            DashboardCollector.Execute(connection, "create table DistributionGroupGeneral([Display Name] nvarchar, [E-mail] nvarchar)");
            DashboardCollector.Execute(connection, "insert into DistributionGroupGeneral values ('Sales', 'sales@contoso.example'), ('Staff', 'staff@contoso.example')");

            using (FrmFilter filter = new FrmFilter(new List<string> { "Display Name", "E-mail" }))
            {
                filter.Show();
                Assert.Equal(new[] { "Equals", "Not Equals", "Contains" }, filter.cboOperator.Items.Cast<string>());
                // The fields offered are the report's columns that the viewer shows (LoadFields); under
                // Mono that list stays empty, as it reads FrmDisplay.IsFiltered and FrmDisplay, whose
                // grids are WPF's, doesn't load: the column is offered here as LoadFields offers it.
                filter.cboField.Items.Add("[Display Name]");
                filter.cboField.SelectedIndex = 0;
                filter.cboOperator.Text = "Equals";
                Field<TextBox>(filter, "cboData").Text = "Sales";
                Call(filter, "cmdAdd_Click", filter.cmdAdd, EventArgs.Empty);
                Assert.Equal(new[] { "[Display Name] = 'Sales'" }, filter.lbDisplayFilter.Items.Cast<string>());
                Call(filter, "cmdOK_Click", filter.cmdOK, EventArgs.Empty);
                Assert.True(filter.sFilter);
            }

            string condition = (string)DashboardCollector.Read(connection, "select [Report Condition] from Filter_2 where [Report ID] = 'DG1'").Rows.Cast<System.Data.DataRow>().Single()[0];
            Assert.Equal(new object[] { "Sales" }, DashboardCollector.Read(connection, "select T0.[Display Name] from DistributionGroupGeneral T0 where " + condition).Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
            connection.Dispose();
            using (FrmFilter filter = new FrmFilter(new List<string> { "Display Name", "E-mail" }))
            {
                filter.Show();
                Assert.Equal(new[] { "[Display Name] = 'Sales'" }, filter.lbDisplayFilter.Items.Cast<string>());
            }
        }

        // "(" on a condition after the first goes after its OR, so the saved condition still reads
        // as a WHERE clause.
        [Fact]
        public void AParenthesisOnALaterConditionKeepsTheSavedConditionValid()
        {
            System.Data.SqlClient.SqlConnection sql;
            System.Data.OleDb.OleDbConnection ole;
            System.Data.SQLite.SQLiteConnection connection;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out connection, 2, "Test", Valuestore.accessdblocation));
            DashboardCollector.Execute(connection, "create table DistributionGroupGeneral([Display Name] nvarchar, [E-mail] nvarchar)");
            DashboardCollector.Execute(connection, "insert into DistributionGroupGeneral values ('Sales', 'sales@contoso.example'), ('Staff', 'staff@contoso.example'), ('HR', 'hr@contoso.example')");

            using (FrmFilter filter = new FrmFilter(new List<string> { "Display Name", "E-mail" }))
            {
                filter.Show();
                filter.cboField.Items.Add("[Display Name]");
                filter.cboField.SelectedIndex = 0;
                filter.cboOperator.Text = "Equals";
                Field<TextBox>(filter, "cboData").Text = "Sales";
                Call(filter, "cmdAdd_Click", filter.cmdAdd, EventArgs.Empty);
                Field<TextBox>(filter, "cboData").Text = "Staff";
                Call(filter, "cmdORToFilter_Click", null, EventArgs.Empty);
                filter.lbDisplayFilter.SelectedIndex = 1;
                Call(filter, "Open_Click", null, EventArgs.Empty);
                Call(filter, "Close1_Click", null, EventArgs.Empty);
                Assert.Equal(" OR ([Display Name] = 'Staff')", filter.lbDisplayFilter.Items[1]);
                Call(filter, "cmdOK_Click", filter.cmdOK, EventArgs.Empty);
            }

            string condition = (string)DashboardCollector.Read(connection, "select [Report Condition] from Filter_2 where [Report ID] = 'DG1'").Rows.Cast<System.Data.DataRow>().Single()[0];
            Assert.Equal(new object[] { "Sales", "Staff" }, DashboardCollector.Read(connection, "select T0.[Display Name] from DistributionGroupGeneral T0 where " + condition + " order by 1").Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
            connection.Dispose();
        }
    }
}
