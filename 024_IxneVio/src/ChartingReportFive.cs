/*
 * Part of a report control that loads SharePoint Online report data into a WPF DataGrid and its
 * labels. The external sharing report is built from a tenant admin client context on the calling
 * thread. The grid columns, column picker and snapshot tables are then rebuilt through the
 * dispatcher. The inactive OneDrive users report reads the database kind from an XML settings file
 * and makes sure its results table exists in OLE DB, SQL Server or SQLite. It shows the newest
 * saved session if that session is younger than the retention setting, and otherwise starts a
 * fresh refresh. A helper grants or removes site collection admin rights on OneDrive sites through
 * the Tenant API.
 */
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    public partial class ChartingReportFive : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Collects the external sharing data before touching any control, so the tenant calls run
        /// on the caller's thread and only the grid work is queued to the UI thread. Errors from
        /// the data calls are logged in the catch below. Anything thrown inside the queued delegate
        /// runs after this method has returned, outside this try block.
        /// </summary>
        private void LoadExternalSharingReport(string userName, string password)
        {
            try
            {
                ExternalShareTable extSharetbl = new ExternalShareTable();

                // Column names are taken before AddSites runs, so only columns defined when the
                // table is constructed get a grid column and a picker entry.
                string[] columnNames = extSharetbl.Columns.Cast<System.Data.DataColumn>()
                                 .Select(x => x.ColumnName)
                                 .ToArray();

                var SPOUrl = SPOnlineReporter.UserControls.ReportViewer.ConfigContext.Url;
                // The admin context uses the URL and authentication choice held by the shared
                // report viewer, together with the credentials passed in.
                var adminContext = GetClientContext(SPOnlineReporter.UserControls.ReportViewer.AuthenticationComboBox, SPOUrl, userName, password);

                extSharetbl.AddSites(adminContext);

                // SystemIdle priority queues the rebuild behind all other pending dispatcher work,
                // so it runs once the UI thread has nothing else to do.
                this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() =>
                {
                    reportGrid.Visibility = Visibility.Visible;
                    // Columns, ItemsSource and the picker are cleared first so a previous report's
                    // columns and rows do not remain alongside the new ones.
                    reportGrid.Columns.Clear();


                    reportGrid.ItemsSource = null;
                    columnSelector.Items.Clear();
                    foreach (var column in columnNames)
                    {

                        ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                        System.Windows.Controls.CheckBox chk = new System.Windows.Controls.CheckBox();
                        chk.Checked += new RoutedEventHandler(ColumnCheckBox_Checked);
                        chk.Unchecked += new RoutedEventHandler(ColumnCheckBox_Unchecked);
                        chk.Content = column;
                        // Setting IsChecked after subscribing fires ColumnCheckBox_Checked once per
                        // column while the list is built.
                        chk.IsChecked = true;
                        item.Content = chk;

                        columnSelector.Items.Add(item);

                        // Each grid column binds by name to the DataTable column of the same name.
                        // SizeToCells widths are held between 110 and 300 units, and the wrap
                        // styles let long values grow in height instead of width, both when shown
                        // and when edited.
                        var dc = new DataGridTextColumn();
                        dc.Header = column;
                        dc.Binding = new System.Windows.Data.Binding(column);
                        dc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        dc.MaxWidth = 300;
                        dc.MinWidth = 110;

                        Style style = new Style(typeof(System.Windows.Controls.TextBlock));
                        style.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        dc.ElementStyle = style;
                        System.Windows.Style ccStyle = new System.Windows.Style(typeof(TextBox));
                        ccStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        dc.EditingElementStyle = ccStyle;

                        reportGrid.Columns.Add(dc);
                    }

                    titleLabel.Content = "Sites Configured for External Sharing";
                    // Three tables are kept: reportData is a detached copy of the full table, the
                    // grid shows the live DefaultView, and displayTable is a snapshot of that view
                    // as it stands now. cachedTable is cleared to null for the new report.
                    reportData = extSharetbl.Copy();
                    System.Data.DataView view = extSharetbl.DefaultView;
                    reportGrid.ItemsSource = view;
                    System.Data.DataView dva = ((DataView)reportGrid.ItemsSource);

                    displayTable = dva.ToTable();

                    cachedTable = null;
                    reportGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                    // Local time formatted as two-digit day, abbreviated month name, four-digit
                    // year and 24-hour time.
                    lastRefreshedText.Text = System.DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss");


                }));
            }
            catch (Exception e)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AllSiteConfigurationSettings - II", e.Message);
            }

        }


        /// <summary>
        /// Fill In Inactive OneDrive Users grid 
        /// </summary>
        public void FillInActiveOneDriveUsers(bool doStart)
        {
            try
            {
                // The status text depends on the call: doStart marks the first load from saved
                // data; otherwise a pending cancellation takes precedence over the normal loading
                // message. A failure here is only logged and does not stop the load below.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (doStart)
                        thread.OnProcessStatusUpdate("Checking report data from last run...");
                    else if (cancelRequested)
                        thread.OnProcessStatusUpdate("Cancellation in process...");
                    else
                        thread.OnProcessStatusUpdate("Loading report data...");
                }));
            }
            catch (Exception e)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillInActiveOneDriveUsers - Loading Report ", e.Message);
            }
            try
            {

                System.Data.DataTable grdGroupTable = new System.Data.DataTable();
                String TableName = "GetInActiveOneDriveUsers_tbl";
                // Starts as an empty string so that, when the table has just been created and no
                // MAX query runs, the check further down treats it as no previous session and
                // starts a refresh.
                object MsessionIndex = "";

                SPOnlineReporter.DatabaseSettings dbConnection = new SPOnlineReporter.DatabaseSettings();

                string installationPath = getLogFOlder();

                // Path is the folder from getLogFOlder, then the settings subfolder, then
                // ServerSettings.XML.
                string dbSettingsPath = string.Format("{0}\\{1}\\{2}.XML", installationPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string DBServerName = string.Empty;
                string DatabaseName = string.Empty;
                string ServercredType = string.Empty;
                short Authentication = 0;
                short DatabaseType = 0;

                // Returns the connection object for the configured database and fills the ref
                // values. DatabaseType selects the branch below: 0 is OLE DB with Access-style
                // LONGTEXT, 1 is SQL Server, and 2 is SQLite. Any other value skips table setup
                // and leaves MsessionIndex empty, which leads to a refresh.
                var db = dbConnection.GetSqlServerSettingsFromXML(dbSettingsPath, ref Authentication, ref DBServerName, ref DatabaseName, ref ServercredType, ref DatabaseType, MailSuite.Support.Valuestore.TenantName);
                if (DatabaseType == 0)
                {
                    OleDbConnection oleServer = (OleDbConnection)db;

                    SqlConnection sSer = new SqlConnection();
                    SQLiteConnection sqlSer = new SQLiteConnection();

                    // The last argument names the database kind. The other two connections are new
                    // objects with no connection string, passed only to fill the parameter list.
                    bool doesTableExist = DoesTableExistInDatabase(TableName, sSer, oleServer, sqlSer, 0);
                    //Create Table for Access db type
                    if (!doesTableExist)
                    {
                        // Stores each inactive user's OneDrive and profile details, plus the
                        // session number of the run that wrote the row and its timestamp.
                        // [MSession IndexID] and [Refreshed On] must keep these names because the
                        // queries below read them.
                        string sql = "CREATE TABLE [" + TableName + "] ([User Name] LONGTEXT, [OneDrive Creation Date] datetime, [Number Of Items] integer,[Last Accessed Date] datetime, [First Name] LONGTEXT, [Last Name] LONGTEXT,  [Mobile] LONGTEXT, [Title] LONGTEXT, [Department] LONGTEXT, [Office] LONGTEXT, [City] LONGTEXT,[Location] LONGTEXT,  [Address] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)";
                        using (var cmd = new OleDbCommand(sql, oleServer))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                        // MAX picks the newest stored session. On an empty table it yields a
                        // database NULL, which ADO.NET returns as DBNull.Value. Its ToString is
                        // empty, so the check below sends the call to a refresh.
                        using (var cmd1 = new OleDbCommand("select MAX([MSession IndexID]) from " + TableName + "", oleServer))
                        {
                            MsessionIndex = cmd1.ExecuteScalar();

                        }
                    }

                }
                else if (DatabaseType == 1)
                {
                    SqlConnection sServer = (SqlConnection)db;
                    OleDbConnection oleSer = new OleDbConnection();
                    SQLiteConnection sqlSer = new SQLiteConnection();

                    bool doesTableExist = DoesTableExistInDatabase(TableName, sServer, oleSer, sqlSer, DatabaseType);
                    if (!doesTableExist)
                    {
                        // Same columns as the OLE DB branch in SQL Server types; nvarchar(max)
                        // holds text of any length.
                        var create1 = "CREATE TABLE " + TableName + " ([User Name] [nvarchar](max) NULL, [OneDrive Creation Date] [datetime] NULL, [Number Of Items] [int] NULL, [Last Accessed Date] [datetime] NULL, [First Name] [nvarchar](max) NULL,  [Last Name] [nvarchar](max) NULL, [Mobile] [nvarchar](max) NULL, [Title] [nvarchar](max) NULL, [Department] [nvarchar](max) NULL,  [Office] [nvarchar](max) NULL,[City] [nvarchar](max) NULL,[Location] [nvarchar](max) NULL, [Address] [nvarchar](max) NULL,  [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                        using (var cmd = new SqlCommand(create1, sServer))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (var cmd1 = new SqlCommand("select MAX([MSession IndexID]) from " + TableName + "", sServer))
                        {
                            MsessionIndex = cmd1.ExecuteScalar();

                        }
                    }
                }
                else if (DatabaseType == 2)
                {

                    SqlConnection sSer = new SqlConnection();
                    OleDbConnection oleSer = new OleDbConnection();
                    SQLiteConnection sqlServer = (SQLiteConnection)db;

                    bool doesTableExist = DoesTableExistInDatabase(TableName, sSer, oleSer, sqlServer, DatabaseType);
                    if (!doesTableExist)
                    {
                        // SQLite maps these declared type names through type affinity, so the bare
                        // nvarchar, datetime and int names still give text, numeric and integer
                        // storage.
                        var create1 = "CREATE TABLE " + TableName + " ([User Name] [nvarchar] NULL, [OneDrive Creation Date] [datetime] NULL, [Number Of Items] [int] NULL, [Last Accessed Date] [datetime] NULL, [First Name] [nvarchar] NULL,  [Last Name] [nvarchar] NULL, [Mobile] [nvarchar] NULL, [Title] [nvarchar] NULL, [Department] [nvarchar] NULL,  [Office] [nvarchar] NULL,[City] [nvarchar] NULL,[Location] [nvarchar] NULL, [Address] [nvarchar] NULL,  [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                        using (var cmd = new SQLiteCommand(create1, sqlServer))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (var cmd1 = new SQLiteCommand("select MAX([MSession IndexID]) from " + TableName + "", sqlServer))
                        {
                            MsessionIndex = cmd1.ExecuteScalar();


                        }
                    }
                }

                // A non-empty value means a session number was found. An empty one covers both a
                // freshly created table and an existing empty table, and both start a refresh with
                // the stored credentials.
                if (!string.IsNullOrEmpty(MsessionIndex.ToString()))
                {
                    if (DatabaseType == 0)
                    {
                        OleDbConnection oleServer = (OleDbConnection)db;

                        // The (int) unboxing relies on MAX over an integer column coming back as
                        // Int32 from this provider.
                        using (var command = new OleDbCommand("select * from " + TableName + " where [MSession IndexID] = " + (int)MsessionIndex + "", oleServer))
                        {
                            using (var da = new OleDbDataAdapter(command))
                            {
                                da.Fill(grdGroupTable);
                            }

                        }
                    }
                    else if (DatabaseType == 1)
                    {
                        SqlConnection sServer = (SqlConnection)db;
                        using (var command = new SqlCommand("select * from " + TableName + " where [MSession IndexID] = " + (int)MsessionIndex + "", sServer))
                        {
                            using (var da = new SqlDataAdapter(command))
                            {
                                da.Fill(grdGroupTable);
                            }
                        }
                    }
                    else if (DatabaseType == 2)
                    {
                        SQLiteConnection sqlServer = (SQLiteConnection)db;
                        // SQLite returns integers as Int64, so unboxing straight to int would
                        // throw InvalidCastException. Going through the string and Int32.Parse
                        // avoids that, though a value beyond the Int32 range would throw
                        // OverflowException.
                        int MsessionIndex_as_int = Int32.Parse(MsessionIndex.ToString());

                        using (var command = new SQLiteCommand("select * from " + TableName + " where [MSession IndexID] = " + MsessionIndex_as_int + "", sqlServer))
                        {
                            using (var da = new SQLiteDataAdapter(command))
                            {
                                da.Fill(grdGroupTable);
                            }

                        }
                    }

                    // Only rows of the newest session are loaded, so its last row's Refreshed On
                    // is taken as the time of that run. A session with no rows shows the no-data
                    // panel instead of refreshing.
                    if (grdGroupTable.Rows.Count != 0)
                    {
                        txtDateTime = grdGroupTable.Rows[grdGroupTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();

                        TimeSpan dif; double range;
                        // Age counts whole days, truncated: a run 2 days and 20 hours old gives
                        // range 2. The saved data is shown while range is below
                        // DataRetentionSettings, e.g. 2 < 7; at 7 or more a refresh runs. The
                        // timestamp is converted to a string and back with Convert.ToDateTime,
                        // both in the current culture.
                        dif = System.DateTime.Now - Convert.ToDateTime(txtDateTime);
                        range = dif.Days;
                        if (range < MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                titleLabel.Visibility = Visibility.Visible;
                                DaysComboBox.Visibility = Visibility.Visible;
                                string[] combo2vals = { "7 days", "15 days", "30 days", "60 days", "90 days", "180 days" };
                                // The index is read before ItemsSource is reset, because clearing
                                // ItemsSource also clears the selection. On the first load it is
                                // -1, so index 1, "15 days", is chosen.
                                int selectedIndex = DaysComboBox.SelectedIndex;
                                DaysComboBox.ItemsSource = null;
                                DaysComboBox.ItemsSource = combo2vals;

                                DaysComboBox.Tag = "Inactive OneDrive";
                                if (selectedIndex < 0)
                                    DaysComboBox.SelectedIndex = 1;
                                else
                                    DaysComboBox.SelectedIndex = selectedIndex;

                                DaysComboBox.Margin = new Thickness(6, 1, 324, 9);
                                titleLabel.Content = "Inactive OneDrive Users - in the last ";
                                lastRefreshedText.Text = grdGroupTable.Rows[grdGroupTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                            }));
                        }
                        else
                            RefreshInactiveOneDriveUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false, false);
                    }
                    else
                        NodataPanel();
                }
                else
                    RefreshInactiveOneDriveUsers(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false, false);
                // Only the starting call stops the loading panel; other callers manage it
                // themselves.
                if (doStart)
                    LoadingPanelStop(false);
            }

            catch (Exception e)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillInActiveOneDriveUsers - End ", e.Message);
            }
        }

        /// <summary>
        /// Turns the ratio q into a percentage rounded to four decimals, e.g. q = 0.123456789 gives
        /// 12.3457. Math.Round's default rounds exact midpoints to the even digit.
        /// </summary>
        private double RoundedRatioPercent(double GB, double q)
        {
            double Tx = System.Math.Round(q * 100, 4);
            return Tx;
        }

        /// <summary>
        /// Returns an empty string on success. Otherwise it returns a fixed message when the URL's
        /// host is not a -my OneDrive host, or the exception message after logging it. action is
        /// passed to SetSiteAdmin as the grant or remove flag for loginName on that site.
        /// </summary>
        private string GrantSiteAdminAccess(string SiteURL, bool action, string loginName, ClientContext adminContext)
        {
            string errorMessage = string.Empty;

            try
            {
                // new Uri throws on a malformed or relative URL, and the catch turns that into the
                // returned message.
                var adminUri = new Uri(SiteURL);

                // GetLeftPart(Authority) keeps only scheme, host and port, so the check looks at
                // the host and not at path text.
                var sharepointSite = adminUri.GetLeftPart(System.UriPartial.Authority);

                if (sharepointSite.Contains("-my.sharepoint.com"))
                {
                    sharepointSite = sharepointSite.Replace("-my.sharepoint.com", "-admin.sharepoint.com");
                    // The using block disposes the passed admin context once the query runs, so
                    // callers cannot reuse that context after this call. ExecuteQuery is what
                    // actually sends the queued SetSiteAdmin request.
                    using (var context = adminContext)
                    {
                        var tenant = new Tenant(context);
                        tenant.SetSiteAdmin(SiteURL, loginName, action);

                        context.ExecuteQuery();
                    }
                }
                else
                    errorMessage = "Not a valid Tenant Site";
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, currentUserDisplayName + " -- SetSiteAdminAccessPermission", ex.Message);
                errorMessage = ex.Message;
            }
            return errorMessage;
        }
    }

}
