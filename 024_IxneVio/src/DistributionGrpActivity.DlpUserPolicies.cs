/*
 * Loads the newest saved snapshot of DLP user policies into the analytics grids, or triggers a
 * fresh collection when there is none. FillDLPUserPolicy gets a connection from GetDBConnection,
 * whose dbType picks one of three ADO.NET providers. It creates GetDlpUserPolicy_tbl if missing,
 * or else reads the highest SessionID. The rows of that session, optionally narrowed by a caller's
 * condition, are filled into the shared grdTable field. The grids are then rebuilt on the UI
 * thread through the Dispatcher. An empty or missing session hands off to EnumerateDLPUserPolicy
 * with the stored credentials.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;
using ExceptionLogging = Pelvera.Office.Application;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application;
namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DistributionGrpActivity.xaml
    /// </summary>
    public partial class DistributionGrpActivity : System.Windows.Controls.UserControl
    {
        #region Analytics tab - SimpleFeatures and DLP

        /// <summary>
        /// strQuery is either empty or a bare condition fragment without "where", because it is
        /// appended after "and" to the session filter built below.
        /// </summary>
        public void FillDLPUserPolicy(string strQuery)
        {

            try
            {

                // The same table name is used in every CREATE, MAX and SELECT statement below, so
                // all three providers read and write one logical table.
                string TableName = "GetDlpUserPolicy_tbl";
                // grdTable is a field rather than a local because the Dispatcher callback reads it
                // after this method has queued that callback.
                grdTable = new DataTable();
                string[] columnNames = new string[0]; ;
                // SessionID starts as an empty string, so when the table has just been created the
                // check after the provider blocks sees no session and starts a new collection.
                short dbType = 0; object SessionID = "";
                // dbType comes back through the ref argument: 0 means the connection is OleDb, 1
                // means SqlClient, 2 means SQLite, matching the casts in each branch.
                var dbConnect = GetDBConnection(ref dbType);
                if (dbType == 0)
                {

                    // DoesTableExistInDatabase takes one connection of each kind plus dbType; in
                    // this branch only the OleDb one comes from GetDBConnection.
                    OleDbConnection OleDbConnect = (OleDbConnection)dbConnect;
                    SqlConnection SqlConnect = new SqlConnection();
                    SQLiteConnection SQLiteConnect = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(TableName, SqlConnect, OleDbConnect, SQLiteConnect, dbType))
                    {
                        // All three CREATE statements define the same 14 columns in the same
                        // order, so the later "select *" gives grdTable the same shape on every
                        // provider.
                        using (OleDbCommand oleDbCommand = new OleDbCommand
                  ("CREATE TABLE [" + TableName + "] ([Policy Name] LONGTEXT, [Sensitive Info Type] LONGTEXT, " +
                  " [Severity Level] LONGTEXT, [Activation Date] datetime, [Expiry Date] datetime, [Created By] LONGTEXT, [Notify User] LONGTEXT, " +
                  " [Notify Email Custom Text] LONGTEXT, [Workload] LONGTEXT, [Disabled] LONGTEXT, [Mode] LONGTEXT, [Policy Setting Name] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", OleDbConnect))
                            oleDbCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        // MAX over an empty existing table returns DBNull, whose ToString is
                        // empty, so an existing but empty table also falls through to a new
                        // collection.
                        using (OleDbCommand oleDbCommand = new OleDbCommand("select MAX([SessionID]) from " + TableName, OleDbConnect))
                            SessionID = oleDbCommand.ExecuteScalar();
                    }


                }
                else if (dbType == 1)
                {

                    // Same create-or-read-max step as the OleDb branch, using SqlClient types.
                    SqlConnection SqlConnect = (SqlConnection)dbConnect;
                    OleDbConnection OleDbConnect = new OleDbConnection();
                    SQLiteConnection SQLiteConnect = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(TableName, SqlConnect, OleDbConnect, SQLiteConnect, dbType))
                    {

                        using (SqlCommand SqlCommand = new SqlCommand
                     ("CREATE TABLE " + TableName + " ([Policy Name] [nvarchar](max) NULL, [Sensitive Info Type] [nvarchar](50), " +
                     "[Severity Level] [nvarchar](50), [Activation Date] [datetime] NULL, [Expiry Date] [datetime] NULL, [Created By][nvarchar](max) NULL, [Notify User][nvarchar](max) NULL, " +
                     "[Notify Email Custom Text][nvarchar](max) NULL, [Workload][nvarchar](max) NULL, [Disabled] [nvarchar](max) NULL, [Mode] [nvarchar](max) NULL, [Policy Setting Name] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)",

                                SqlConnect))

                            SqlCommand.ExecuteNonQuery();
                    }

                    else
                    {
                        using (SqlCommand SqlCommand = new SqlCommand("select MAX([SessionID]) from " + TableName, SqlConnect))
                            SessionID = SqlCommand.ExecuteScalar();

                    }

                }
                else if (dbType == 2)
                {

                    SqlConnection SqlConnect = new SqlConnection();
                    OleDbConnection OleDbConnect = new OleDbConnection();
                    // Same create-or-read-max step, using SQLite types.
                    SQLiteConnection SQLiteConnect = (SQLiteConnection)dbConnect;
                    if (!DoesTableExistInDatabase(TableName, SqlConnect, OleDbConnect, SQLiteConnect, dbType))
                    {
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand
                        ("CREATE TABLE " + TableName + " ([Policy Name] [nvarchar] NULL, [Sensitive Info Type] [nvarchar] NULL, [Severity Level] [nvarchar] NULL, [Activation Date] [datetime] NULL, " +
                        "[Expiry Date] [datetime] NULL, [Created By] [nvarchar] NULL, [Notify User] [nvarchar] NULL, [Notify Email Custom Text][nvarchar] NULL, " +
                        "[Workload][nvarchar] NULL, [Disabled] [nvarchar]  NULL, [Mode] [nvarchar] NULL, [Policy Setting Name] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", SQLiteConnect))

                            SQLiteCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand("select MAX([SessionID]) from " + TableName, SQLiteConnect))
                            SessionID = SQLiteCommand.ExecuteScalar();

                    }


                }
                // A non-empty value means some earlier run stored rows; only the newest session is
                // shown.
                if (!string.IsNullOrEmpty(SessionID.ToString()))
                {
                    // For example, MAX returning 7 gives "7" and then 7. With strQuery "[Workload]
                    // = 'Exchange'" the query becomes "select * from GetDlpUserPolicy_tbl where
                    // [SessionID] = 7 and [Workload] = 'Exchange'".
                    int sessionId = int.Parse(SessionID.ToString());
                    if (string.IsNullOrEmpty(strQuery))
                        strQuery = "select * from " + TableName + " where [SessionID] = " + sessionId + "";
                    else
                        strQuery = "select * from " + TableName + " where [SessionID] = " + sessionId + " and " + strQuery;

                    // The connection is cast again per provider because dbConnect is held as a
                    // general object from GetDBConnection.
                    if (dbType == 0)
                    {
                        OleDbConnection OleDbConnect = (OleDbConnection)dbConnect;

                        using (OleDbCommand OleDbCommand = new OleDbCommand(strQuery, OleDbConnect))
                        {
                            using (OleDbDataAdapter OleDbadapt = new OleDbDataAdapter(OleDbCommand))
                            {
                                OleDbadapt.Fill(grdTable);
                            }
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection SqlConnect = (SqlConnection)dbConnect;

                        using (SqlCommand SqlCommand = new SqlCommand(strQuery, SqlConnect))
                        {
                            using (SqlDataAdapter sqlAdapt = new SqlDataAdapter(SqlCommand))
                            {
                                sqlAdapt.Fill(grdTable);
                            }
                        }
                    }
                    else if (dbType == 2)
                    {

                        SQLiteConnection SQLiteConnect = (SQLiteConnection)dbConnect;

                        using (SQLiteCommand SQLiteCommand = new SQLiteCommand(strQuery, SQLiteConnect))
                        {
                            using (SQLiteDataAdapter SQLiteAdapt = new SQLiteDataAdapter(SQLiteCommand))
                            {
                                SQLiteAdapt.Fill(grdTable);
                            }
                        }

                    }

                    // A filter that matches nothing in the newest session lands in the
                    // empty-result branch, not the collection branch, because a session was found.
                    if (grdTable.Rows.Count != 0)
                    {
                        // Grid and label changes are queued on the control's Dispatcher so they
                        // run on the UI thread; the callback runs later, after this method may
                        // have returned.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // This inner try is needed because an exception thrown inside the
                            // queued callback would not reach the outer catch, which has already
                            // finished.
                            try
                            {
                                // SessionID and Refreshed On are bookkeeping columns, so the 14
                                // stored columns become 12 visible ones.
                                columnNames = grdTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "SessionID" && x.ColumnName != "Refreshed On").Select(x => x.ColumnName).ToArray();
                                // Columns and ItemsSource of both grids are cleared first so a
                                // repeated call does not stack a second set of columns.
                                DtGrdAnalyticsReports.Columns.Clear();
                                DtGrdAnalyticsReports.ItemsSource = null;
                                dtSummaryGrid.Columns.Clear();
                                dtSummaryGrid.ItemsSource = null;
                                DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                                lblNoobject.Visibility = Visibility.Hidden;
                                foreach (string HeaderName in columnNames)
                                {
                                    // Each column sizes to its cells but is clamped between 150
                                    // and 300 pixels; wrapping styles set further down let longer
                                    // text grow in height instead of width.
                                    DataGridTextColumn textCol = new DataGridTextColumn();
                                    textCol.Header = HeaderName;
                                    textCol.Binding = new System.Windows.Data.Binding(HeaderName);
                                    textCol.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    textCol.MaxWidth = 300;
                                    textCol.MinWidth = 150;

                                    // A second, separate column object is built for dtSummaryGrid
                                    // because a WPF DataGridColumn can belong to only one DataGrid
                                    // at a time.
                                    DataGridTextColumn textColOne = new DataGridTextColumn(); //for the page2 of analytics
                                    textColOne.Header = HeaderName;
                                    textColOne.Binding = new System.Windows.Data.Binding(HeaderName);
                                    textColOne.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    textColOne.MaxWidth = 300;
                                    textColOne.MinWidth = 150;
                                    // create a new style for the textblock
                                    Style textWrapStyle = new Style(typeof(TextBlock));
                                    // Both columns share one wrap style; a Style can be used by
                                    // many elements.
                                    textWrapStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    //sets the style to the text block in the data grid
                                    textCol.ElementStyle = textWrapStyle;
                                    textColOne.ElementStyle = textWrapStyle;

                                    // create a new style for the textbox to match wrapping of the textblock
                                    Style textBoxWrapStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                    // The editing TextBox gets the same wrapping so a cell does
                                    // not change layout when it enters edit mode.
                                    textBoxWrapStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    //sets the textbox style to the editing style of the cell
                                    textCol.EditingElementStyle = textBoxWrapStyle;
                                    textColOne.EditingElementStyle = textBoxWrapStyle;

                                    DtGrdAnalyticsReports.Columns.Add(textCol);
                                    dtSummaryGrid.Columns.Add(textColOne);
                                    // selectedColumns gets each visible header appended in display
                                    // order.
                                    selectedColumns.Add(HeaderName);
                                }

                                // Only DtGrdAnalyticsReports is bound to the rows here;
                                // dtSummaryGrid gets matching columns but its ItemsSource stays
                                // null in this method.
                                var sr = grdTable.DefaultView;
                                DtGrdAnalyticsReports.ItemsSource = sr;

                                // The last row's Refreshed On is shown as the collection time;
                                // Field<DateTime> throws on a null value, which the inner catch
                                // logs.
                                lblDataCollTimeText.Text = grdTable.Rows[grdTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                            }
                            catch (Exception err)
                            {
                                // The "- I" tag separates errors raised in the UI callback from
                                // those logged by the outer catch.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDLPUserPolicy - I", err.Message);
                            }
                        }));


                    }
                    else
                    {

                        // With no matching rows, the timestamp shows the current time and the grid
                        // and navigator are hidden behind the no-object label.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            lblDataCollTimeText.Text = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                            DtGrdAnalyticsReports.Visibility = Visibility.Hidden;
                            stckPanelNavigator.Visibility = Visibility.Hidden;
                            lblNoobject.Visibility = Visibility.Visible;
                        }));
                    }
                }
                else
                {

                    // Reached when no session exists, whether the table was just created or is
                    // empty; EnumerateDLPUserPolicy receives the user name and password held in
                    // Valuestore.
                    EnumerateDLPUserPolicy(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                }
            }
            catch (Exception err)
            {
                // Failures in connection, table creation, querying or parsing end here and are
                // only logged, so the grids keep whatever they showed before.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDLPUserPolicy - End", err.Message);
            }
        }
        #endregion
    }
}
