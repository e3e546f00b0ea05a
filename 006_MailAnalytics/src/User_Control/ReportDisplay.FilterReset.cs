using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Windows;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// The report display's shared helpers: the chart view collapsed while the report view comes
    /// up, and the report's saved filter cleared.
    /// </summary>
    public partial class ReportDisplay
    {
        /// <summary>
        /// The chart handed to the export window; cleared while a report (not the start panel) is
        /// shown.
        /// </summary>
        System.Windows.Controls.DataVisualization.Charting.Chart Chart;

        /// <summary>
        /// A new chart type draws the chart again.
        /// </summary>
        private void ChartTypeDisplay_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            FillChartTablesData();
        }

        /// <summary>
        /// Collapses the chart view, so that the report view shows first.
        /// </summary>
        private void CollapseSelectionPanelObject()
        {
            grdChartView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Removes the current report's saved filter (Filter_2, as the filter dialog keeps it) and
        /// shows the report and its chart unfiltered again.
        /// </summary>
        private void ClearFilter()
        {
            try
            {
                SqlConnection sqlConnection;
                OleDbConnection oleDbConnection;
                SQLiteConnection sqliteConnection;
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, Common.GetReportDataBaseName(Valuestore.TenantName, ""), out sqlConnection, out oleDbConnection, out sqliteConnection, Valuestore.DBType, "", Valuestore.accessdblocation))
                {
                    const string deleteFilter = "DELETE FROM Filter_2 WHERE [Report ID] = @ReportId";
                    if (Valuestore.DBType == Database_Type.Microsoft_Access)
                    {
                        if (oleDbConnection.State != ConnectionState.Open) oleDbConnection.Open();
                        OleDbCommand command = new OleDbCommand(deleteFilter.Replace("@ReportId", "?"), oleDbConnection);
                        command.Parameters.AddWithValue("ReportId", strReportId);
                        command.ExecuteNonQuery();
                    }
                    else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                    {
                        if (sqlConnection.State != ConnectionState.Open) sqlConnection.Open();
                        SqlCommand command = new SqlCommand(deleteFilter, sqlConnection);
                        command.Parameters.AddWithValue("@ReportId", strReportId);
                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        if (sqliteConnection.State != ConnectionState.Open) sqliteConnection.Open();
                        SQLiteCommand command = new SQLiteCommand(deleteFilter, sqliteConnection);
                        command.Parameters.AddWithValue("@ReportId", strReportId);
                        command.ExecuteNonQuery();
                    }
                }
                FrmOutputDisplay display = new FrmOutputDisplay();
                display.TrafficView = reportType;
                dgvExchangeReports.ItemsSource = null;
                display.dgvExchangeReports = dgvExchangeReports;
                display.ShowDialog();
                display.Dispose();
                DataView dataView = dgvExchangeReports.ItemsSource as DataView;
                dtChartTable = dataView.Table.DefaultView.ToTable();
                spFilterApplied.Visibility = Visibility.Collapsed;
                LoadAnalyticsChartData();
                LoadEmptyPanel();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearFilter", ex.Message);
            }
        }
    }

    /// <summary>
    /// A row of the inbox conversation (response time) summary that the report display keeps.
    /// </summary>
    public class InboxConversationreportsummary
    {
    }
}
