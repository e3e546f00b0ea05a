using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxneVio;
using Mail_Analytics;
using MailSuite.Support;
using Xunit;

using static Tests.Private;
namespace Tests.MailAnalytics
{
    // The analytics report filter dialog (FrmAnalyticsFilter), as the report view opens it for a group
    // traffic report by day: it offers the report's columns, and a condition built in it is saved for
    // the report in a new report database (Filter_2, which the dialog makes) and found again.
    // Process-wide state: "ErrorLog".
    [Collection("ErrorLog")]
    public class AnalyticsFilterTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("analyticsfilter");
        readonly StaticState settings = new StaticState(typeof(Valuestore));

        public AnalyticsFilterTests()
        {
            Valuestore.DBType = 2;
            Valuestore.accessdblocation = Path.Combine(testTenant.Dir, "DB", "report.sqlite");
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.ReportId = "GroupTrafficLogs_Inbound";
            Valuestore.ReportCategory = "group_traffic_logs";
            Valuestore.ReportName = "Inbound Group Traffic";
        }

        public void Dispose()
        {
            settings.Dispose();
            testTenant.Dispose();
        }

        FrmAnalyticsFilter Open()
        {
            FrmAnalyticsFilter filter = new FrmAnalyticsFilter(new List<string> { "Group Name", "Mailbox Name", "Date", "Mail Count", "Message Type" });
            filter.strMailVolumeTimeRange = "Day";
            filter.Show();
            return filter;
        }

        [Fact]
        public void TheConditionOnAReportColumnIsSavedForTheReport()
        {
            using (FrmAnalyticsFilter filter = Open())
            {
                Assert.Equal(new[] { "[Group Name]", "[Mailbox Name]", "[Date]", "[Mail Count]", "[Message Type]" }, filter.cboField.Items.Cast<string>());
                filter.cboField.SelectedIndex = 0;
                filter.cboOperator.Text = "Equals";
                Field<TextBox>(filter, "cboData").Text = "Sales";
                Call(filter, "cmdAdd_Click", filter.cmdAdd, EventArgs.Empty);
                Call(filter, "cmdOK_Click", filter.cmdOK, EventArgs.Empty);
                Assert.True(filter.sFilter);
            }

            using (FrmAnalyticsFilter filter = Open())
                Assert.Equal(new[] { "[Group Name] = 'Sales'" }, filter.lbDisplayFilter.Items.Cast<string>());
        }

        [Fact]
        public void AddOnAReportWithoutATableDoesNotFail()
        {
            // The folders' mail volume by month has no table of its own: no column is offered,
            // and Add leaves the dialog open.
            Valuestore.ReportCategory = "lstMailVolumeReport";
            Valuestore.ReportId = "MA7";
            using (FrmAnalyticsFilter filter = new FrmAnalyticsFilter(new List<string>()) { strMailVolumeTimeRange = "Month" })
            {
                filter.Show();
                Assert.Empty(filter.cboField.Items);
                Field<TextBox>(filter, "cboData").Text = "Sales";
                Call(filter, "cmdAdd_Click", filter.cmdAdd, EventArgs.Empty);
                Assert.True(filter.Visible);
            }
        }
    }
}
