/*
 * Loads two stored OneDrive reports, storage per user and inactive users, from a report table in
 * the database named by a settings file. It then either shows the rows in this control or falls
 * back to a fresh enumeration. Both methods follow the same path: post a status message on the UI
 * thread, read the connection and a numeric database type from the settings XML, optionally take
 * the newest session index, make sure the table exists, then read that session's rows. Rows
 * younger than the retention setting are shown, and the refresh label gets the newest stored date.
 * Older rows, or a session index of -1, lead to the matching Enumerate method instead. Type 0 is
 * used with the OleDb classes, 1 with SqlClient and 2 with SQLite, so each query appears once per
 * provider.
 */
using System;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using System.Windows;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using System.Data.OleDb;
using System.Data.SQLite;

namespace IxneVio
{
    public partial class ChartingReportFour : UserControl
    {
        #region All Async Methods

        #region OneDrive Storage Methods

        /// <summary>
        /// Fills the storage grid from one session of GetOneDriveStorage_tbl_1. With doStart true,
        /// the passed sessionIndex is replaced by the table's highest index when one is found, and
        /// the loading panel is stopped at the end. currentDate is the age reference compared with
        /// the retention days.
        /// </summary>
        public async Task FillOneDriveStorage(bool doStart, int sessionIndex, DateTime currentDate)
        {
            try
            {
                // Posted to the dispatcher and awaited, so the status line changes before the
                // database work starts. A failure here is only logged and does not stop the load,
                // because the rest runs in a separate try.
                await this.Dispatcher
                  .BeginInvoke(DispatcherPriority.Normal,
                  new Action(delegate ()
                  {
                      // doStart picks the last-run message; otherwise isProcessEnded chooses
                      // between the cancellation message and the loading message.
                      if (doStart)
                      {
                          this.objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                      }
                      else
                      {
                          if (this.isProcessEnded)
                          {
                              this.objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                          }
                          else
                          {
                              this.objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                          }
                      }
                  }));
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillTopOneDriveUsers - Loading Report ", exp.Message);
            }
            try
            {
                string tabName = "GetOneDriveStorage_tbl_1";
                // grdUserTable is a member table that the rendering code below also reads. Fill
                // appends rows, so without this clear a second call would show the earlier rows
                // again next to the new ones.
                grdUserTable.Rows.Clear();
                SPOnlineReporter.DatabaseSettings SQLSettings = new SPOnlineReporter.DatabaseSettings();
                string appDataPath = MailSuite.Support.Common.getLogFOlder();
                // Builds the path of ServerSettings.XML inside a fixed settings subfolder of the
                // folder returned by getLogFOlder.
                string strFilePath = String.Format("{0}\\{1}\\{2}.XML", appDataPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string strServerName = string.Empty;
                string strUserName = string.Empty;
                string strPassword = string.Empty;
                short intSecurity = 0;
                // intSecurity, the server name, user name, password and dbType are filled by
                // reference from the settings file. dbType keeps its 0 default unless that call
                // writes it, and it chooses the provider cast and command class for every query
                // below.
                short dbType = 0;

                //get database connection depends on database type
                object connection = SQLSettings.GetSqlServerSettingsFromXML(strFilePath, ref intSecurity, ref strServerName, ref strUserName, ref strPassword, ref dbType, MailSuite.Support.Valuestore.TenantName);
                // Starts as an empty string, so if dbType matches none of the three branches the
                // emptiness check below keeps the passed sessionIndex.
                object getmaxsessionindex = "";

                // Any failure in the max lookup, such as the table not existing yet, is logged
                // here. The caller's sessionIndex is then used unchanged.
                try
                {
                    if (doStart)
                    {
                        if (dbType == 0)
                        {
                            OleDbConnection cnx = (OleDbConnection)connection;
                            SqlConnection cnx1 = new SqlConnection();
                            using (OleDbCommand cmdo = new OleDbCommand("select MAX([Session Index]) from " + tabName, cnx))
                            {
                                getmaxsessionindex = cmdo.ExecuteScalar();
                            }
                        }

                        else if (dbType == 1)
                        {
                            SqlConnection cnx = (SqlConnection)connection;
                            OleDbConnection cnx1 = new OleDbConnection();
                            using (SqlCommand cmds = new SqlCommand("select MAX([Session Index]) from " + tabName, cnx))
                            {
                                getmaxsessionindex = cmds.ExecuteScalar();
                            }
                        }

                        else if (dbType == 2)
                        {
                            SQLiteConnection cnx = (SQLiteConnection)connection;
                            OleDbConnection cnx1 = new OleDbConnection();
                            using (SQLiteCommand cmdo = new SQLiteCommand("select MAX([Session Index]) from " + tabName, cnx))
                            {
                                getmaxsessionindex = cmdo.ExecuteScalar();
                            }
                        }

                        // Example: stored sessions 1, 2 and 5 give 5, which replaces the passed
                        // index. An empty table gives a single DBNull from MAX, whose string is
                        // empty, so the passed index stays.
                        if (!string.IsNullOrEmpty(getmaxsessionindex.ToString()))
                        {
                            sessionIndex = int.Parse(getmaxsessionindex.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillOneDriveStorage", ex.Message);
                }

                // The table is created only for types 1 and 2; for type 0 the select below runs
                // against whatever table already exists.
                if (dbType == 1)
                {
                    SqlConnection cnx = (SqlConnection)connection;
                    OleDbConnection cnx1 = new OleDbConnection();
                    SQLiteConnection cnx2 = new SQLiteConnection();
#pragma warning disable CA2100
                    // DoesTableExistInDatabase takes one connection per provider plus the type
                    // code. The live connection goes in the slot for type 1, and new connections
                    // that were never opened fill the other two.
                    if (!DoesTableExistInDatabase(tabName, cnx, cnx1, cnx2, 1))
                    {
                        // Session Index filters rows in the select below, and Current Date feeds
                        // the refresh label; the grid shows only User Name, URL and the three size
                        // columns.
                        using (SqlCommand command = new SqlCommand(string.Format("create table [{0}] ([User Name] nvarchar(max), [Mail Address] nvarchar(max), [URL] nvarchar(max), [Allocated(MB)] float, [Used(MB)] float, [Usage %] float, [Session Index] int, [Current Date] datetime)", tabName), cnx))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
#pragma warning restore CA2100
                }
                else if (dbType == 2)
                {
                    SqlConnection cnx = new SqlConnection();
                    OleDbConnection cnx1 = new OleDbConnection();
                    SQLiteConnection cnx2 = (SQLiteConnection)connection;
#pragma warning disable CA2100
                    // Same existence check for SQLite, with the live connection in the third slot.
                    if (!DoesTableExistInDatabase(tabName, cnx, cnx1, cnx2, 2))
                    {
                        // SQLite accepts nvarchar without a length, so these columns match the SQL
                        // Server ones apart from the size.
                        using (SQLiteCommand command = new SQLiteCommand(string.Format("create table [{0}] ([User Name] nvarchar, [Mail Address] nvarchar, [URL] nvarchar, [Allocated(MB)] float, [Used(MB)] float, [Usage %] float, [Session Index] int, [Current Date] datetime)", tabName), cnx2))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
#pragma warning restore CA2100
                }

                // -1 means there is no stored session to show, so the report is gathered anew
                // instead of being read from the table.
                if (sessionIndex != -1)
                {
                    if (dbType == 0)
                    {
                        OleDbConnection cn = (OleDbConnection)connection;
#pragma warning disable CA2100
                        // The session index is formatted into the query text. On first use Fill
                        // adds the five selected columns to grdUserTable, then appends the
                        // matching rows.
                        using (OleDbCommand cmd = new OleDbCommand(string.Format("select [User Name], [URL], [Allocated(MB)], [Used(MB)], [Usage %] from {0} where [Session Index] = {1}", tabName, sessionIndex), cn))
                        {
                            using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                            {
                                sda.Fill(grdUserTable);
                            }
                        }
#pragma warning restore CA2100
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection cn = (SqlConnection)connection;
#pragma warning disable CA2100
                        using (SqlCommand cmd = new SqlCommand(string.Format("select [User Name], [URL], [Allocated(MB)], [Used(MB)], [Usage %] from {0} where [Session Index] = {1}", tabName, sessionIndex), cn))
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                sda.Fill(grdUserTable);
                            }
                        }
#pragma warning restore CA2100
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection cn = (SQLiteConnection)connection;
#pragma warning disable CA2100
                        using (SQLiteCommand cmd = new SQLiteCommand(string.Format("select [User Name], [URL], [Allocated(MB)], [Used(MB)], [Usage %] from {0} where [Session Index] = {1}", tabName, sessionIndex), cn))
                        {
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                sda.Fill(grdUserTable);
                            }
                        }
#pragma warning restore CA2100
                    }

                    // At least one stored row: export and email are enabled before deciding
                    // whether the rows are recent enough to show.
                    if (grdUserTable.Rows.Count > 0)
                    {
                        await this.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new Action(delegate ()
                        {
                            btnExport.IsEnabled = true;
                            btnEmail.IsEnabled = true;
                        })
                      );
                        // Age check against the retention days. Example: a currentDate 3 days ago
                        // with retention 7 gives 3 < 7, so the stored rows are shown; 10 days ago
                        // fails, and the report is enumerated again.
                        if ((DateTime.Now - currentDate).TotalDays < MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            // All work on grdUser, the labels and the refresh text runs in this
                            // one dispatcher call. That includes the last-date query, so that
                            // query also runs on the UI thread.
                            await this.Dispatcher
                .BeginInvoke(DispatcherPriority.Normal,
                new Action(delegate ()
                {
                    grdUser.Visibility = Visibility.Visible;
                    // Columns and ItemsSource are reset first, so a repeated call does not add a
                    // second set of columns beside the old ones.
                    grdUser.Columns.Clear();
                    grdUser.ItemsSource = null;
                    // One text column per DataTable column, bound by column name, so the grid
                    // follows whatever columns the select produced.
                    foreach (DataColumn dc in grdUserTable.Columns)
                    {
                        DataGridTextColumn dgTextCol = new DataGridTextColumn();

                        dgTextCol.Header = dc.ColumnName;
                        dgTextCol.Binding = new Binding(dc.ColumnName);
                        // SizeToCells with MinWidth and MaxWidth both at 300 holds each column at
                        // 300 units. The wrapping style lets longer values such as URLs run onto
                        // more lines.
                        dgTextCol.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        dgTextCol.MaxWidth = 300;
                        dgTextCol.MinWidth = 300;

                        Style styleb = new Style(typeof(TextBlock));
                        styleb.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        dgTextCol.ElementStyle = styleb;

                        // Gives the TextBox used while a cell is edited the same wrapping as the
                        // display TextBlock.
                        Style stylet = new Style(typeof(System.Windows.Controls.TextBox));
                        stylet.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        dgTextCol.EditingElementStyle = stylet;

                        grdUser.Columns.Add(dgTextCol);
                    }
                    lblNumDays1.Content = "OneDrive Storage";

                    // Sorting the DefaultView orders the shown rows by user name without
                    // reordering grdUserTable itself.
                    DataView dv = grdUserTable.DefaultView;
                    dv.Sort = "User Name asc";
                    grdUser.ItemsSource = dv;
                    grdUser.HorizontalAlignment = HorizontalAlignment.Left;

                    // A failure while reading the last date is logged and leaves the refresh label
                    // as it was; the grid is already filled by then.
                    try
                    {
                        // Reads the newest Current Date over the whole table, not just the session
                        // being shown.
                        object date = null;
                        if (dbType == 0)
                        {
                            OleDbConnection cnx = (OleDbConnection)connection;
                            SqlConnection cnx1 = new SqlConnection();
#pragma warning disable CA2100
                            using (OleDbCommand cmd = new OleDbCommand("select MAX([Current Date]) from " + tabName, cnx))
                            {
                                date = cmd.ExecuteScalar();
                            }
#pragma warning restore CA2100
                        }
                        else if (dbType == 1)
                        {
                            SqlConnection cnx = (SqlConnection)connection;
                            OleDbConnection cnx1 = new OleDbConnection();
#pragma warning disable CA2100
                            using (SqlCommand cmd = new SqlCommand("select MAX([Current Date]) from " + tabName, cnx))
                            {
                                date = cmd.ExecuteScalar();
                            }
#pragma warning restore CA2100
                        }
                        else if (dbType == 2)
                        {
                            SQLiteConnection cnx = (SQLiteConnection)connection;
                            OleDbConnection cnx1 = new OleDbConnection();
#pragma warning disable CA2100
                            using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Current Date]) from " + tabName, cnx))
                            {
                                date = cmd.ExecuteScalar();
                            }
#pragma warning restore CA2100
                        }

                        // A returned date is parsed back into a DateTime, so the label shows it in
                        // the current culture's date format.
                        if (!string.IsNullOrEmpty(date.ToString()))
                        {
                            date = DateTime.Parse(date.ToString());
                        }
                        this.lblChartRefreshText.Text = date.ToString();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillOneDriveStorage", ex.Message);
                    }
                })
                    );
                        }
                        else
                        {
                            // The stored rows are older than the retention days, so the storage
                            // report is enumerated again with the stored credentials.
                            await EnumerateOneDriveStorage(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false);
                        }
                    }
                    else
                    {
                        // Rows can be absent even with a valid session index, for a session
                        // with no rows.
                        DataNotAvailable();

                    }

                }
                else
                {
                    // Session index -1: no stored session, so the report is enumerated directly.
                    await EnumerateOneDriveStorage(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false);
                }

                if (doStart == true)
                {
                    // Only the doStart path stops the loading panel here.
                    LoadingPanelStop(false);
                }
            }
            catch (Exception exp)
            {
                // Failures from settings, table creation or reading are logged under this tag and
                // the method returns normally, so an awaiting caller sees no exception.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, $"FillOneDriveStorage - End", exp.Message);
            }
        }

        #endregion

        #region Inactive OneDrive users Methods

        /// <summary>
        /// Follows the same flow as FillOneDriveStorage, but for GetInActiveOneDriveUsers_tbl_1.
        /// The rows go into a local table, and the shown view sets up the period selector rather
        /// than grid columns.
        /// </summary>
        public async Task FillInActiveOneDriveUsers(bool doStart, int sessionIndex, DateTime currentDate)
        {
            try
            {
                await this.Dispatcher
                  .BeginInvoke(DispatcherPriority.Normal,
                  new Action(delegate ()
                  {
                      if (doStart)
                      {
                          this.objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                      }
                      else
                      {
                          if (this.isProcessEnded)
                          {
                              this.objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                          }
                          else
                          {
                              this.objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                          }
                      }
                  }));
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillInActiveOneDriveUsers - Loading Report ", exp.Message);
            }
            try
            {

                // This local table hides the member grdUserTable, so each call starts empty and
                // the storage report's table is left untouched.
                DataTable grdUserTable = new DataTable();
                string tabName = "GetInActiveOneDriveUsers_tbl_1";

                // Starts empty so that an unmatched dbType leaves the passed sessionIndex in
                // place.
                object getmaxsessionindex = "";
                SPOnlineReporter.DatabaseSettings SQLSettings = new SPOnlineReporter.DatabaseSettings();
                string appDataPath = MailSuite.Support.Common.getLogFOlder();
                string strFilePath = String.Format("{0}\\{1}\\{2}.XML", appDataPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string strServerName = string.Empty;
                string strUserName = string.Empty;
                string strPassword = string.Empty;
                short intSecurity = 0;
                short dbType = 0;

                //get database connection depends on database type
                object connection = SQLSettings.GetSqlServerSettingsFromXML(strFilePath, ref intSecurity, ref strServerName, ref strUserName, ref strPassword, ref dbType, MailSuite.Support.Valuestore.TenantName);


                // A failed max lookup, for example on a table not yet created, is logged and the
                // caller's index is kept.
                try
                {
                    if (doStart)
                    {
                        if (dbType == 0)
                        {
                            OleDbConnection cnx = (OleDbConnection)connection;
                            SqlConnection cnx1 = new SqlConnection();
                            using (OleDbCommand cmdo = new OleDbCommand("select MAX([Session Index]) from " + tabName, cnx))
                            {
                                getmaxsessionindex = cmdo.ExecuteScalar();
                            }
                        }

                        else if (dbType == 1)
                        {
                            SqlConnection cnx = (SqlConnection)connection;
                            OleDbConnection cnx1 = new OleDbConnection();
                            using (SqlCommand cmds = new SqlCommand("select MAX([Session Index]) from " + tabName, cnx))
                            {
                                getmaxsessionindex = cmds.ExecuteScalar();
                            }
                        }

                        else if (dbType == 2)
                        {
                            SQLiteConnection cnx = (SQLiteConnection)connection;
                            OleDbConnection cnx1 = new OleDbConnection();
                            using (SQLiteCommand cmdo = new SQLiteCommand("select MAX([Session Index]) from " + tabName, cnx))
                            {
                                getmaxsessionindex = cmdo.ExecuteScalar();
                            }
                        }

                        if (!string.IsNullOrEmpty(getmaxsessionindex.ToString()))
                        {
                            // Example: stored sessions 2 and 4 give 4; an empty table yields
                            // DBNull, whose empty string keeps the passed index.
                            sessionIndex = int.Parse(getmaxsessionindex.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillActiveOneDriveUsers", ex.Message);
                }

                // As in the storage method, only types 1 and 2 create the table. The name here is
                // unbracketed, which works because it has no spaces.
                if (dbType == 1)
                {
                    SqlConnection cnx = (SqlConnection)connection;
                    OleDbConnection cnx1 = new OleDbConnection();
                    SQLiteConnection cnx2 = new SQLiteConnection();
#pragma warning disable CA2100
                    if (!DoesTableExistInDatabase(tabName, cnx, cnx1, cnx2, 1))
                    {
                        // Five report columns, plus Session Index for filtering and Current Date
                        // for the refresh label.
                        using (SqlCommand command = new SqlCommand(string.Format("create table {0} ([User Name] nvarchar(max), [Mail Address] nvarchar(max), [OneDrive Creation Date] datetime, [Number Of Items] int, [Last Accessed Date] datetime, [Session Index] int, [Current Date] datetime)", tabName), cnx))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
#pragma warning restore CA2100

                }
                else if (dbType == 2)
                {
                    SqlConnection cnx = new SqlConnection();
                    OleDbConnection cnx1 = new OleDbConnection();
                    SQLiteConnection cnx2 = (SQLiteConnection)connection;
#pragma warning disable CA2100
                    // Passes dbType, which is 2 inside this branch, as the type code.
                    if (!DoesTableExistInDatabase(tabName, cnx, cnx1, cnx2, dbType))
                    {
                        using (SQLiteCommand command = new SQLiteCommand(string.Format("create table {0} ([User Name] nvarchar, [Mail Address] nvarchar, [OneDrive Creation Date] datetime, [Number Of Items] int, [Last Accessed Date] datetime, [Session Index] int, [Current Date] datetime)", tabName), cnx2))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
#pragma warning restore CA2100
                }

                // -1 skips the database read and enumerates the inactive users afresh.
                if (sessionIndex != -1)
                {
                    if (dbType == 0)
                    {
                        OleDbConnection cn = (OleDbConnection)connection;
#pragma warning disable CA2100
                        // The session index is concatenated into the WHERE clause. Fill creates
                        // the five columns on this fresh table and adds that session's rows.
                        using (OleDbCommand cmd = new OleDbCommand("select [User Name], [Mail Address], [OneDrive Creation Date], [Number Of Items], [Last Accessed Date] from " + tabName + " where [Session Index] = " + sessionIndex + "", cn))
                        {
                            using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                            {
                                sda.Fill(grdUserTable);
                            }
                        }
#pragma warning restore CA2100
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection cn = (SqlConnection)connection;
#pragma warning disable CA2100
                        using (SqlCommand cmd = new SqlCommand("select [User Name], [Mail Address], [OneDrive Creation Date], [Number Of Items], [Last Accessed Date] from " + tabName + " where [Session Index] = " + sessionIndex + "", cn))
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                sda.Fill(grdUserTable);
                            }
                        }
#pragma warning restore CA2100
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection cn = (SQLiteConnection)connection;
#pragma warning disable CA2100
                        using (SQLiteCommand cmd = new SQLiteCommand("select [User Name], [Mail Address], [OneDrive Creation Date], [Number Of Items], [Last Accessed Date] from " + tabName + " where [Session Index] = " + sessionIndex + "", cn))
                        {
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                sda.Fill(grdUserTable);
                            }
                        }
#pragma warning restore CA2100
                    }

                    // Any stored row enables export and email before the age check decides between
                    // showing and re-enumerating.
                    if (grdUserTable.Rows.Count != 0)
                    {
                        await this.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new Action(delegate ()
                        {
                            btnExport.IsEnabled = true;
                            btnEmail.IsEnabled = true;
                        })
                      );
                        // Same retention test: with retention 30, data 12 days old is shown and
                        // data 45 days old is enumerated again.
                        if ((DateTime.Now - currentDate).TotalDays < MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            await this.Dispatcher
   .BeginInvoke(DispatcherPriority.Normal,
    new Action(delegate ()
    {
        lblNumDays1.Visibility = Visibility.Visible;
        cmUserSelect1.Visibility = Visibility.Visible;
        // Six fixed periods for the selector; an entry's position in this array is its
        // SelectedIndex.
        string[] TimepartList1 = new string[] { "7 days", "15 days", "30 days", "60 days", "90 days", "180 days" };
        // The current selection is saved before ItemsSource is replaced, because replacing the
        // source clears the selection. It is restored below, so repeated loads keep the chosen
        // period.
        int indexval = cmUserSelect1.SelectedIndex;

        cmUserSelect1.ItemsSource = null;
        cmUserSelect1.ItemsSource = TimepartList1;
        cmUserSelect1.Tag = "Inactive OneDrive";
        // With no earlier selection (-1), index 1, "15 days", is chosen; any earlier index from 0
        // to 5 is kept.
        if (indexval < 0)
        {
            cmUserSelect1.SelectedIndex = 1;
        }
        else
        {
            cmUserSelect1.SelectedIndex = indexval;
        }
        cmUserSelect1.Margin = new Thickness(6, 1, 324, 9);
        // The label ends in a space so that it reads straight into the selected period, for
        // example "in the last 15 days".
        lblNumDays1.Content = "Inactive OneDrive Users - in the last ";
        try
        {
            // Same newest-date query as the storage report, over the whole inactive-users table.
            object date = null;
            if (dbType == 0)
            {
                OleDbConnection cnx = (OleDbConnection)connection;
                SqlConnection cnx1 = new SqlConnection();
#pragma warning disable CA2100
                using (OleDbCommand cmd = new OleDbCommand("select MAX([Current Date]) from " + tabName, cnx))
                {
                    date = cmd.ExecuteScalar();
                }
#pragma warning restore CA2100
            }
            else if (dbType == 1)
            {
                SqlConnection cnx = (SqlConnection)connection;
                OleDbConnection cnx1 = new OleDbConnection();
#pragma warning disable CA2100
                using (SqlCommand cmd = new SqlCommand("select MAX([Current Date]) from " + tabName, cnx))
                {
                    date = cmd.ExecuteScalar();
                }
#pragma warning restore CA2100
            }
            else if (dbType == 2)
            {
                SQLiteConnection cnx = (SQLiteConnection)connection;
                OleDbConnection cnx1 = new OleDbConnection();
#pragma warning disable CA2100
                using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Current Date]) from " + tabName, cnx))
                {
                    date = cmd.ExecuteScalar();
                }
#pragma warning restore CA2100
            }

            // A returned date is parsed into a DateTime before being shown, so the label uses the
            // current culture's date format.
            if (!string.IsNullOrEmpty(date.ToString()))
            {
                date = DateTime.Parse(date.ToString());
            }
            this.lblChartRefreshText.Text = date.ToString();
        }
        catch (Exception ex)
        {
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "fillctiveonedriveusers", ex.Message);
        }
    })
   );
                        }
                        else
                        {
                            // The stored rows are past the retention days, so the inactive users
                            // are enumerated again with the stored credentials.
                            await EnumerateInActiveOneDriveUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false);
                        }
                    }
                    else
                    {
                        // The session exists or was passed in but holds no rows. The age check is
                        // skipped, and export and email are not enabled on this path.
                        DataNotAvailable();

                    }
                }
                else
                {
                    // No stored session, so the inactive users are enumerated directly.
                    await EnumerateInActiveOneDriveUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false);
                }

                if (doStart == true)
                {
                    // As in the storage method, only a doStart call stops the loading panel.
                    LoadingPanelStop(false);
                }
            }
            catch (Exception exp)
            {
                // Any failure in the settings, table or reading steps is logged here, and the
                // method completes without rethrowing.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, $"FillInActiveOneDriveUsers - End ", exp.Message);
            }
        }

        #endregion

        #endregion
    }
}
