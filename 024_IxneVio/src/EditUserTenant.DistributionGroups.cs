/*
 * Loads the distribution-group rows shown in grdUser for the groups named in lstGetIT. It reads
 * them from the newest snapshot session stored in a local database, and calls
 * EnumerateFillDistribution instead when no usable snapshot exists. Connection settings come from
 * an XML file. The group names become a quoted IN list, the snapshot table is created if missing,
 * and its highest session index is read. Fresh matching rows also fill dtReserveGroup and dtDialog
 * and queue a grid rebuild on the UI dispatcher. The connection is disposed in the finally block
 * whether the method succeeds or fails.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Data;
using MailSuite.Support;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Media;
namespace IxneVio
{
    /// <summary>
    /// Interaction logic for EditUserTenant.xaml
    /// </summary>
    public partial class EditUserTenant : UserControl
    {
        /// <summary>
        /// doStart only decides whether LoadingPanelStop(true) is called at the end of a successful
        /// pass. When an exception reaches the outer catch, that call is skipped whatever doStart
        /// is.
        /// </summary>
        public void FillDistribution(bool doStart)
        {
            // DBTABLE1 holds one row per group per snapshot session. DBTABLE1_Reserve is only read
            // here, never created, so the queries against it expect the table to be present
            // already.
            string DBTABLE1 = "EditBulkDistGroup_tbl";
            string DBTABLE1_Reserve = "GetManagedByUser_tbl";
            // Counts the names taken into the IN list so far; see the limit check inside the loop
            // for how it stops.
            int countlimit = 1;
            // grdUserTable is replaced on every call, so the grid binds to a new table.
            // dtReserveGroup and dtDialog are not recreated here and only receive rows through
            // Fill below.
            grdUserTable = new DataTable();
            // Starts as an empty string so that, when the table has just been created and no MAX
            // query runs, the emptiness check before the cached-read branch sends control to
            // re-enumeration.
            object stringmaxSessionIndex = "";

            DatabaseSettings objExJETInsertRD = new DatabaseSettings();

            // The columns are cleared before the seven change-log columns are added again. Adding
            // a column name that is already present to a DataColumnCollection throws, so repeated
            // calls depend on this clear.
            if (dtGrpDisplay.Columns.Count != 0)
            {
                dtGrpDisplay.Columns.Clear();
            }

            dtGrpDisplay.Columns.Add("ObjID");
            dtGrpDisplay.Columns.Add("GroupID");
            dtGrpDisplay.Columns.Add("Column Changed");
            dtGrpDisplay.Columns.Add("After Change");
            dtGrpDisplay.Columns.Add("Applied By");
            dtGrpDisplay.Columns.Add("Applied From");
            dtGrpDisplay.Columns.Add("Applied On");

            string LogFolder = getLogFOlder();
            // The settings file is ServerSettings.XML, found in a fixed settings subfolder under
            // the folder returned by getLogFOlder.
            string configXmlFilePath = string.Format("{0}\\{1}\\{2}.XML", LogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string MsSqlServerInstanceName = string.Empty, SqlServerUsername = string.Empty, SqlServerPassword = string.Empty;
            short isAuthWindow = 0;
            // dbType is set through ref by the settings reader and picks the provider branch: 0 is
            // OleDb/Jet, 1 is SQL Server, 2 is SQLite.
            short dbType = 0;
            object activeDBCon = null;
            try
            {
                // The returned object is cast according to dbType in each branch below, so it has
                // to be the connection type that matches that code. A mismatch raises
                // InvalidCastException, which lands in the outer catch.
                activeDBCon = objExJETInsertRD.GetSqlServerSettingsFromXML(configXmlFilePath, ref isAuthWindow, ref MsSqlServerInstanceName, ref SqlServerUsername, ref SqlServerPassword, ref dbType, Valuestore.TenantName);
                strQueryValues = string.Empty;
                // core changes allowed group only
                foreach (string item in lstGetIT.ToArray())
                {
                    // Single quotes are doubled so a name stays inside its SQL literal: O'Brien
                    // Team becomes O''Brien Team. A null item stays null and concatenates as an
                    // empty literal.
                    string escapedItem = item == null ? item : item.Replace("'", "''");
                    // Builds a comma-separated list of quoted names. For example, Sales and
                    // O'Brien Team give 'Sales','O''Brien Team'.
                    if (!string.IsNullOrEmpty(strQueryValues))
                    {
                        strQueryValues += ",'" + escapedItem + "'";
                    }
                    else
                    {
                        strQueryValues = "'" + escapedItem + "'";
                    }
                    // The check runs after the name has been added. With MgrGroupLimit 3 and four
                    // names, countlimit is 1, 2, then 3 at the third name, so exactly three names
                    // are kept. A limit of zero or below never matches, so every name is included.
                    if (Valuestore.MgrGroupLimit == countlimit)
                        break;
                    countlimit++;
                }
                // Each branch does the same work with its own provider: it creates the snapshot
                // table when it is missing, and otherwise reads the MAX session index. A dbType
                // outside 0 to 2 matches no branch, leaves the index empty and leads to
                // re-enumeration.
                if (dbType == 0)
                {
                    OleDbConnection activeJetCon = (OleDbConnection)activeDBCon;
                    SqlConnection activeSqlConnection = new SqlConnection();
                    SQLiteConnection sqlliteCon = new SQLiteConnection();
                    // The cast yields the live connection. The other two connection arguments are
                    // newly constructed, unconnected objects, and the last argument repeats the
                    // type code.
                    if (!DoesTableExistInDatabase(DBTABLE1, activeSqlConnection, activeJetCon, sqlliteCon, 0))
                    {
                        // A newly created table has no rows and the MAX query is skipped, so this
                        // path always ends in EnumerateFillDistribution.
                        using (OleDbCommand cmdm = new OleDbCommand("CREATE TABLE [" + DBTABLE1 + "] ([Display Name] LONGTEXT, [Owners] LONGTEXT, [Members] LONGTEXT, [ObjectID] LONGTEXT, [Identity] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)", activeJetCon))
                        {
                            cmdm.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // MAX over an existing but empty table returns DBNull. Its ToString is
                        // empty, so that case also re-enumerates.
                        using (OleDbCommand selectCommand1Count4 = new OleDbCommand("select MAX([MSession IndexID]) from " + DBTABLE1, activeJetCon))
                        {
                            stringmaxSessionIndex = selectCommand1Count4.ExecuteScalar();
                        }
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection activeSqlCon = (SqlConnection)activeDBCon;
                    OleDbConnection activeJetCon = new OleDbConnection();
                    SQLiteConnection sqlliteCon = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(DBTABLE1, activeSqlCon, activeJetCon, sqlliteCon, 1))
                    {
                        // Same seven columns as the Jet schema, using nvarchar(max) for text and
                        // int and datetime for the session index and timestamp.
                        using (SqlCommand cmdm = new SqlCommand("CREATE TABLE " + DBTABLE1 + " ([Display Name] [nvarchar](max) NULL, [Owners] [nvarchar](max) NULL, [Members] [nvarchar](max) NULL, [ObjectID] [nvarchar](max) NULL, [Identity] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", activeSqlCon))
                        {
                            cmdm.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand selectCommand1Count4 = new SqlCommand("select MAX([MSession IndexID]) from " + DBTABLE1, activeSqlCon))
                        {
                            stringmaxSessionIndex = selectCommand1Count4.ExecuteScalar();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection activeSqlCon = new SqlConnection();
                    OleDbConnection activeJetCon = new OleDbConnection();
                    SQLiteConnection sqlliteCon = (SQLiteConnection)activeDBCon;
                    if (!DoesTableExistInDatabase(DBTABLE1, activeSqlCon, activeJetCon, sqlliteCon, 2))
                    {
                        // SQLite accepts these bracketed type names as declared column types. The
                        // column names match the other two providers, so later queries and
                        // bindings work unchanged.
                        using (SQLiteCommand cmdm = new SQLiteCommand("CREATE TABLE " + DBTABLE1 + " ([Display Name] [nvarchar] NULL, [Owners] [nvarchar] NULL, [Members] [nvarchar] NULL, [ObjectID] [nvarchar] NULL, [Identity] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlliteCon))
                        {
                            cmdm.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand selectCommand1Count4 = new SQLiteCommand("select MAX([MSession IndexID]) from " + DBTABLE1, sqlliteCon))
                        {
                            stringmaxSessionIndex = selectCommand1Count4.ExecuteScalar();
                        }
                    }
                }
                // Stored rows are used only when a session index was found and
                // GroupPickerDialogMain.isEnumerate is false. Setting that flag forces a fresh
                // enumeration even when a snapshot exists.
                if (!string.IsNullOrEmpty(stringmaxSessionIndex.ToString()) && !GroupPickerDialogMain.isEnumerate)
                {
                    if (dbType == 0)
                    {
                        OleDbConnection activeJetCon = (OleDbConnection)activeDBCon;
                        // Selects the newest session's rows, limited to the escaped names in
                        // strQueryValues. The names are concatenated into the command text, and
                        // the quote doubling above keeps a name like O'Brien inside its literal.
                        // The boxed MAX value is unboxed with (int), which matches the Int32 an
                        // integer column returns.
                        using (OleDbCommand distCmd = new OleDbCommand("select * from " + DBTABLE1 + " where [MSession IndexID] = " + (int)stringmaxSessionIndex + " and [Display Name] IN (" + strQueryValues + ")", activeJetCon))
                        {
                            using (OleDbDataAdapter origSelectAdap2 = new OleDbDataAdapter(distCmd))
                            {
                                origSelectAdap2.Fill(grdUserTable);
                            }
                        }
                        // Runs the same query a second time into dtReserveGroup, giving a copy of
                        // the rows that is separate from the one bound to the grid.
                        using (OleDbCommand distCmdReserve = new OleDbCommand("select * from " + DBTABLE1 + " where [MSession IndexID] = " + (int)stringmaxSessionIndex + " and [Display Name] IN (" + strQueryValues + ")", activeJetCon))
                        {
                            using (OleDbDataAdapter origSelectAdap2 = new OleDbDataAdapter(distCmdReserve))
                            {
                                origSelectAdap2.Fill(dtReserveGroup);
                            }
                        }
                        // dtDialog receives every row of the reserve table's own newest session,
                        // found by a subquery on that table's MAX index, with no name filter.
                        using (OleDbCommand distCmdReserve1 = new OleDbCommand("select * from " + DBTABLE1_Reserve + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + DBTABLE1_Reserve + " )", activeJetCon))
                        {
                            using (OleDbDataAdapter origSelectAdap1 = new OleDbDataAdapter(distCmdReserve1))
                            {
                                origSelectAdap1.Fill(dtDialog);
                            }
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection activeSqlCon = (SqlConnection)activeDBCon;
                        using (SqlCommand distCmd = new SqlCommand("select * from " + DBTABLE1 + " where [MSession IndexID] = " + (int)stringmaxSessionIndex + " and [Display Name] IN (" + strQueryValues + ")", activeSqlCon))
                        {
                            using (SqlDataAdapter origSelectAdap2 = new SqlDataAdapter(distCmd))
                            {
                                origSelectAdap2.Fill(grdUserTable);
                            }
                        }
                        using (SqlCommand distCmdReserve = new SqlCommand("select * from " + DBTABLE1 + " where [MSession IndexID] = " + (int)stringmaxSessionIndex + " and [Display Name] IN (" + strQueryValues + ")", activeSqlCon))
                        {
                            using (SqlDataAdapter origSelectAdap2 = new SqlDataAdapter(distCmdReserve))
                            {
                                origSelectAdap2.Fill(dtReserveGroup);
                            }
                        }
                        using (SqlCommand distCmdReserve1 = new SqlCommand("select * from " + DBTABLE1_Reserve + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + DBTABLE1_Reserve + " )", activeSqlCon))
                        {
                            using (SqlDataAdapter origSelectAdap1 = new SqlDataAdapter(distCmdReserve1))
                            {
                                origSelectAdap1.Fill(dtDialog);
                            }
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection sqlliteCon = (SQLiteConnection)activeDBCon;
                        // System.Data.SQLite returns integer aggregates as 64-bit values, so the
                        // index is parsed from its text form instead of being unboxed to int.
                        using (SQLiteCommand distCmd = new SQLiteCommand("select * from " + DBTABLE1 + " where [MSession IndexID] = " + int.Parse(stringmaxSessionIndex.ToString()) + " and [Display Name] IN (" + strQueryValues + ")", sqlliteCon))
                        {
                            using (SQLiteDataAdapter origSelectAdap2 = new SQLiteDataAdapter(distCmd))
                            {
                                origSelectAdap2.Fill(grdUserTable);
                            }
                        }
                        using (SQLiteCommand distCmdReserve = new SQLiteCommand("select * from " + DBTABLE1 + " where [MSession IndexID] = " + int.Parse(stringmaxSessionIndex.ToString()) + " and [Display Name] IN ("+strQueryValues+")", sqlliteCon))
                        {
                            using (SQLiteDataAdapter origSelectAdap2 = new SQLiteDataAdapter(distCmdReserve))
                            {
                                origSelectAdap2.Fill(dtReserveGroup);
                            }
                        }
                        using (SQLiteCommand distCmdReserve1 = new SQLiteCommand("select * from " + DBTABLE1_Reserve + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + DBTABLE1_Reserve + " )", sqlliteCon))
                        {
                            using (SQLiteDataAdapter origSelectAdap1 = new SQLiteDataAdapter(distCmdReserve1))
                            {
                                origSelectAdap1.Fill(dtDialog);
                            }
                        }
                    }
                    // An empty result, meaning none of the named groups appear in the newest
                    // session, goes to enumeration.
                    if (grdUserTable.Rows.Count != 0)
                    {
                        // Freshness is judged from the last filled row's timestamp. It is turned
                        // into text here and parsed back with Convert.ToDateTime, both using the
                        // current culture.
                        string gridRefreshTime = grdUserTable.Rows[grdUserTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                        // TimeSpan.Days truncates, so this accepts data up to just under 48 hours
                        // old. A refresh 47 hours ago gives Days 1 and the data is reused; 49
                        // hours ago gives 2 and triggers EnumerateFillDistribution.
                        if ((DateTime.Now - Convert.ToDateTime(gridRefreshTime)).Days <= 1)
                        {
                            // This catch only covers queuing the work. Exceptions thrown inside
                            // the lambda surface later on the dispatcher, not here.
                            try
                            {
                                // The lambda runs later on the UI thread, possibly after the
                                // finally block has disposed the connection. It reads only the
                                // in-memory grdUserTable, so the closed connection does not affect
                                // it.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    // Columns and ItemsSource are reset first so that repeated
                                    // fills do not stack duplicate columns.
                                    grdUser.Columns.Clear();
                                    grdUser.ItemsSource = null;
                                    grdUser.HorizontalAlignment = HorizontalAlignment.Center;
                                    // The first column is a narrow button cell whose template
                                    // comes from the myDynamicButton resource on grdEditTenant.
                                    // The as-cast leaves the template null if that key holds
                                    // something that is not a DataTemplate.
                                    DataGridTemplateColumn boldColumn = new DataGridTemplateColumn();
                                    DataTemplate boldCellTemplate = grdEditTenant.Resources["myDynamicButton"] as DataTemplate;
                                    boldColumn.IsReadOnly = true;
                                    boldColumn.MinWidth = 27;
                                    boldColumn.MaxWidth = 28;
                                    // dgsBold removes cell borders and is shared by the first,
                                    // Display Name, Owners and Members columns. The hidden GUID
                                    // column keeps the default cell style.
                                    Style dgsBold = new Style(typeof(DataGridCell));
                                    dgsBold.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
                                    boldColumn.CellStyle = dgsBold;
                                    boldColumn.CellTemplate = boldCellTemplate;
                                    grdUser.Columns.Add(boldColumn);


                                    DataGridTemplateColumn boldColumn1 = new DataGridTemplateColumn();
                                    DataTemplate boldCellTemplate1 = new DataTemplate();
                                    // The hidden column binds a TextBox to a GUID field. Because
                                    // it is collapsed, it takes no width in the grid.
                                    FrameworkElementFactory boldCellFactory1 = new FrameworkElementFactory(typeof(TextBox));
                                    boldCellFactory1.SetBinding(TextBox.TextProperty, new Binding("GUID"));
                                    boldCellTemplate1.VisualTree = boldCellFactory1;
                                    boldColumn1.CellTemplate = boldCellTemplate1;
                                    boldColumn1.Visibility = Visibility.Collapsed;
                                    grdUser.Columns.Add(boldColumn1);


                                    DataGridTemplateColumn boldColumn2 = new DataGridTemplateColumn();
                                    DataTemplate boldCellTemplate2 = new DataTemplate();
                                    FrameworkElementFactory boldCellFactory2 = new FrameworkElementFactory(typeof(TextBox));
                                    // Binding paths resolve against the DataView's column names,
                                    // so this path has to match the [Display Name] column created
                                    // in the snapshot table.
                                    boldCellFactory2.SetBinding(TextBox.TextProperty, new Binding("Display Name"));
                                    boldCellFactory2.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
                                    boldCellFactory2.SetValue(TextBox.IsReadOnlyProperty, true);
                                    boldCellFactory2.SetValue(TextBox.FocusableProperty, false);
                                    boldCellFactory2.SetValue(TextBox.BackgroundProperty, Brushes.Transparent);
                                    // The TextBox is read-only and cannot take focus, so
                                    // GridColumn_TextChanged is raised when the binding sets the
                                    // text rather than by typing.
                                    boldCellFactory2.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(GridColumn_TextChanged));
                                    boldColumn2.Header = ColumnHeader("Display Name");
                                    boldColumn2.MinWidth = 110;
                                    boldColumn2.MaxWidth = 300;
                                    boldCellTemplate2.VisualTree = boldCellFactory2;
                                    boldColumn2.CellTemplate = boldCellTemplate2;
                                    boldColumn2.CellStyle = dgsBold;
                                    grdUser.Columns.Add(boldColumn2);

                                    DataGridTemplateColumn boldColumn3 = new DataGridTemplateColumn();
                                    DataTemplate boldCellTemplate3 = new DataTemplate();
                                    // The Owners and Members columns are built the same way apart
                                    // from their labels and click handlers. Each row's button
                                    // routes to btnOwners_Click or btnMembers_Click.
                                    FrameworkElementFactory boldCellFactory3 = new FrameworkElementFactory(typeof(Button));
                                    boldCellFactory3.SetValue(Button.ToolTipProperty, "Select Owners");
                                    boldCellFactory3.SetValue(Button.CursorProperty, Cursors.Hand);
                                    boldCellFactory3.SetValue(Button.VisibilityProperty, Visibility.Visible);
                                    boldCellFactory3.SetValue(Button.ContentProperty, "Select Owners..");
                                    boldCellFactory3.SetValue(Button.HeightProperty, (Double)24);
                                    boldCellFactory3.SetValue(Button.WidthProperty, (Double)110);
                                    boldCellFactory3.SetValue(Button.FocusableProperty, false);
                                    boldCellFactory3.SetValue(Button.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                                    boldCellFactory3.AddHandler(Button.ClickEvent, new RoutedEventHandler(btnOwners_Click));
                                    boldColumn3.Header = "Owners";
                                    boldColumn3.MinWidth = 111;
                                    boldColumn3.MaxWidth = 113;
                                    boldCellTemplate3.VisualTree = boldCellFactory3;
                                    boldColumn3.CellTemplate = boldCellTemplate3;
                                    boldColumn3.CellStyle = dgsBold;
                                    grdUser.Columns.Add(boldColumn3);

                                    DataGridTemplateColumn boldColumn4 = new DataGridTemplateColumn();
                                    DataTemplate boldCellTemplate4 = new DataTemplate();
                                    FrameworkElementFactory boldCellFactory4 = new FrameworkElementFactory(typeof(Button));
                                    boldCellFactory4.SetValue(Button.ToolTipProperty, "Select Members");
                                    boldCellFactory4.SetValue(Button.CursorProperty, Cursors.Hand);
                                    boldCellFactory4.SetValue(Button.VisibilityProperty, Visibility.Visible);
                                    boldCellFactory4.SetValue(Button.ContentProperty, "Select Members..");
                                    boldCellFactory4.SetValue(Button.HeightProperty, (Double)24);
                                    boldCellFactory4.SetValue(Button.WidthProperty, (Double)110);
                                    boldCellFactory4.SetValue(Button.FocusableProperty, false);
                                    boldCellFactory4.SetValue(Button.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                                    boldCellFactory4.AddHandler(Button.ClickEvent, new RoutedEventHandler(btnMembers_Click));
                                    boldColumn4.Header = "Members";
                                    boldColumn4.MinWidth = 111;
                                    boldColumn4.MaxWidth = 113;
                                    boldCellTemplate4.VisualTree = boldCellFactory4;
                                    boldColumn4.CellTemplate = boldCellTemplate4;
                                    boldColumn4.CellStyle = dgsBold;
                                    grdUser.Columns.Add(boldColumn4);

                                    // Binding to the DataView makes each DataRowView the data
                                    // context of its row's cells, which is what the path bindings
                                    // above resolve against.
                                    grdUser.ItemsSource = grdUserTable.DefaultView;
                                    // The label shows the same last-row timestamp that the
                                    // freshness check used.
                                    lblChartRefreshText.Text = grdUserTable.Rows[grdUserTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                                }));
                            }
                            catch (Exception exc)
                            {
                                // Logs only failures raised while queuing the grid rebuild.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillTenantUser - First", exc.Message);
                            }
                        }
                        else
                        {
                            // Stale data is re-enumerated with both flags false. The two else
                            // branches below make the same call for an empty result and for a
                            // missing session.
                            EnumerateFillDistribution(false, false);
                        }
                    }
                    else
                    {
                        EnumerateFillDistribution(false, false);
                    }
                }
                else
                {
                     EnumerateFillDistribution(false, false);
                }
                // Runs after the cached path and after enumeration alike. On the cached path it
                // may run before the queued grid rebuild has executed, because BeginInvoke returns
                // without waiting.
                if (doStart)
                {
                    LoadingPanelStop(true);
                }
            }
            catch (Exception helEx)
            {
                // Any exception from reading settings, casting, running commands or enumeration is
                // logged and swallowed here, and LoadingPanelStop is then skipped.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillTenantUser - Second", helEx.Message);
            }
            finally
            {
                // The as-cast handles a null activeDBCon, which happens when the settings reader
                // threw, and disposes whichever provider connection was returned.
                IDisposable disposableCon = activeDBCon as IDisposable;
                if (disposableCon != null)
                {
                    disposableCon.Dispose();
                }
            }
        }
    }
}
