/*
 * Handles a change in the day-range combo box by loading one of five reports, chosen by the box's
 * Tag text: deleted users, recently created users, inactive OneDrive users, recent password
 * changes or recently created groups. Each branch parses a day count from the selected text and
 * computes a midnight cutoff that many days back. It then reads the database kind and connection
 * from the server settings XML, finds the newest session index in its table and loads only that
 * session's rows. The rows are filtered in memory against the cutoff, copied into a class-level
 * table and shown in grdUser through columns built at run time; when nothing matches, a no-data
 * label is shown instead. ReportFullName, userDateTimeSelection, grdUserTable, grdMailboxTable and
 * dtDialogBox1 are fields of the partial class, so other members see the values this handler
 * leaves in them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportFour.xaml
    /// </summary>
    public partial class ChartingReportFour : UserControl
    {
          /// <summary>
          /// Tag must be non-null, because Tag.ToString() is called before any comparison. A Tag
          /// matching none of the five report names makes the handler do nothing. Every branch
          /// repeats the same sequence: parse the days, compute the cutoff, load settings, run the
          /// session query, filter, then build the grid or show a message.
          /// </summary>
          private void cmUserSelect1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when the selection is cleared; nothing is loaded then, and
                // the grid keeps whatever it showed.
                if (cmUserSelect1.SelectedIndex >= 0)
                {
                    // Deleted-users branch. Detaching the old source first means a failure further
                    // down leaves an empty grid rather than the previous report's rows.
                    if (cmUserSelect1.Tag.ToString() == "Deleted User")
                    {
                        if (grdUser.ItemsSource != null)
                        {
                            grdUser.ItemsSource = null;
                        }

                        // The selected value's text must start with an integer followed by a space
                        // or the end of the text. For an item reading "30 Days", the first token
                        // "30" gives selectedDays = 30. Text without a leading number makes
                        // int.Parse throw, and the outer catch logs it.
                        int selectedDays = int.Parse(cmUserSelect1.SelectedValue.ToString().Split(' ')[0]);
                        // The title and day count are joined by '@'; with 30 selected this gives
                        // "Recently Deleted Users@30".
                        ReportFullName = "Recently Deleted Users@" + selectedDays;

                        // Convert.ToDateTime on a DateTime returns that value, so Currentdate is
                        // today at midnight. Subtracting selectedDays moves the cutoff back to
                        // midnight at the start of that earlier day; with 30 selected, anything
                        // stamped from midnight thirty days ago onward is inside the window.
                        DateTime Currentdate = Convert.ToDateTime(DateTime.Today, System.Globalization.CultureInfo.InvariantCulture);
                        DateTime dtUserDefinedDate = Currentdate.AddDays(-selectedDays);

                        // The cutoff date is stored as text with a fixed 00:00:01 time part. This
                        // handler only writes userDateTimeSelection and never reads it back.
                        userDateTimeSelection = dtUserDefinedDate.ToString("yyyy-MM-dd 00:00:01");
                        userDateTimeSelection = string.Format("{0}", userDateTimeSelection);

                        DataTable dtmapping = new DataTable();
                        // The user snapshot table is read with column names in square brackets,
                        // because several names contain spaces.
                        string strtable = "GetUser_tbl_1";
                        object sessionidobj = "";
                        // The settings file lives in a subfolder of the log folder.
                        // GetSqlServerSettingsFromXML fills the ref arguments for the current
                        // tenant and returns a connection object.
                        SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                        string path = MailSuite.Support.Common.getLogFOlder();
                        string strFilePath = string.Format(@"{0}\{1}\{2}.XML", path, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                        String strIPAddress = String.Empty;
                        String strUserName = String.Empty;
                        String strPwd = String.Empty;
                        // These locals only receive values through the ref arguments; of them,
                        // only dbtype is used afterwards, to choose the provider.
                        Int16 intWindowsauth = 0;
                        Int16 dbtype = 0;
                        // The casts below require the returned object's type to match dbtype: 0
                        // needs an OleDbConnection, 1 a SqlConnection and 2 a SQLiteConnection.
                        object objconnection = dbSettings.GetSqlServerSettingsFromXML(strFilePath, ref intWindowsauth, ref strIPAddress, ref strUserName, ref strPwd, ref dbtype, MailSuite.Support.Valuestore.TenantName);
                        // Any dbtype other than 0, 1 or 2 runs no query. dtmapping then stays
                        // empty, the filter finds nothing and the no-data message is shown.
                        if (dbtype == 0)
                        {
                            
                            OleDbConnection oleConn = (OleDbConnection)objconnection;
                            // There are two queries in order: the first finds the newest session
                            // index, the second loads only that session's rows. The report
                            // therefore reflects the latest snapshot rather than every stored run.
                            // The connection is used as returned and is neither opened nor closed
                            // here.
                            using (OleDbCommand cmd1 = new OleDbCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            // The (int) unbox needs the provider to return the maximum as a boxed
                            // Int32. Sixteen named columns are loaded, and their order here
                            // becomes the grid's column order.
                            using (OleDbCommand cmdgetarchiveremail = new OleDbCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + strtable + " where [Session Index] = " + (int)sessionidobj, oleConn))
                            {                                
                                using (OleDbDataAdapter adp = new OleDbDataAdapter(cmdgetarchiveremail))
                                {
                                    // Fill creates dtmapping's columns from the result set and
                                    // adds the rows; those column names later become the grid
                                    // headers and binding paths.
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 1)
                        {
                            
                            SqlConnection oleConn = (SqlConnection)objconnection;
                            // This is the same two-step lookup through SqlClient, and the cast
                            // again expects the MAX value as an Int32.
                            using (SqlCommand cmd1 = new SqlCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            using (SqlCommand cmdgetarchiveremail = new SqlCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + strtable + " where [Session Index] = " + (int)sessionidobj, oleConn))
                            {
                                using (SqlDataAdapter adp = new SqlDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 2)
                        {
                            // SQLite branch; the detail query below uses the same sixteen columns
                            // as the other providers.
                            SQLiteConnection oleConn = (SQLiteConnection)objconnection;
                            using (SQLiteCommand cmd1 = new SQLiteCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            // SQLite returns integer results as 64-bit values, so the session
                            // index is converted through its text form instead of being unboxed to
                            // int.
                            int sessionid = int.Parse(sessionidobj.ToString());
                            using (SQLiteCommand cmdgetarchiveremail = new SQLiteCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + strtable + " where [Session Index] = " + sessionid, oleConn))
                            {
                                using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }

                        // Deleted Date is read as a nullable DateTime, so rows without a deletion
                        // date compare false and drop out. Rows deleted at or after the cutoff
                        // remain, oldest deletion first. The query is deferred: each Count() or
                        // CopyToDataTable() call runs it again over dtmapping.
                        var row = from myRow in dtmapping.AsEnumerable()
                                  where myRow.Field<DateTime?>("Deleted Date") >= dtUserDefinedDate
                                  orderby myRow.Field<DateTime?>("Deleted Date")
                                  select myRow;

                        // CopyToDataTable throws on an empty sequence, so this count check must
                        // come first; it also decides between showing the grid and showing the
                        // no-data label.
                        if (row.Count() != 0)
                        {
                            grdUser.Visibility = Visibility.Visible;
                            lblNoData.Visibility = Visibility.Hidden;
                            // grdUserTable is replaced by a new table with dtmapping's schema,
                            // holding only the matching rows.
                            grdUserTable = row.CopyToDataTable();
                            // Columns are rebuilt for each load because every report has a
                            // different schema; stale columns from an earlier report would
                            // otherwise bind to names that no longer exist.
                            grdUser.Columns.Clear();
                            foreach (DataColumn dc in grdUserTable.Columns)
                            {
                                // A failure while building one column is logged and the loop
                                // continues, so one bad column does not keep the others from
                                // appearing.
                                try
                                {
                                    // Each column binds to its DataColumn by name, so the binding
                                    // path depends on the exact column text from the query.
                                    DataGridTextColumn tc = new DataGridTextColumn();
                                    tc.Header = dc.ColumnName;
                                    tc.Binding = new Binding(dc.ColumnName);
                                    // Columns start sized to their cells and are clamped between
                                    // 150 and 300 device-independent units. Text wider than 300
                                    // wraps through the TextBlock style below.
                                    tc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    tc.MaxWidth = 300;
                                    tc.MinWidth = 150;
                                    Style style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    tc.ElementStyle = style;
                                    // The TextBox style keeps the same wrapping while a cell is
                                    // being edited, so long values do not widen the column during
                                    // editing.
                                    Style stylenew = new Style(typeof(TextBox));
                                    stylenew.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    tc.EditingElementStyle = stylenew;
                                    // Add/insert the column where appropriate
                                    grdUser.Columns.Add(tc);
                                }
                                catch(Exception ex)
                                {
                                    // The logged method name is in lower case, unlike the name
                                    // used by the outer catch.
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmuserselect1_selectionchanged", ex.Message);
                                }                             
                               
                            }

                            // The view sorts by display name, so the grid shows rows
                            // alphabetically rather than in the deletion-date order from the
                            // query. Sort text must name an existing column exactly.
                            DataView dv = grdUserTable.DefaultView;
                            dv.Sort = "Display Name asc";
                            grdUser.ItemsSource = dv;
                            grdUser.HorizontalAlignment = HorizontalAlignment.Left;
                        }
                        else
                        {
                            // With no matching rows the grid is hidden, dtDialogBox1 is cleared
                            // and lblNoData shows the range in centred red text.
                            grdUser.Visibility = Visibility.Hidden;
                            lblNoData.Visibility = Visibility.Visible;
                            dtDialogBox1 = null;
                            // With 30 selected, the label reads "No records to display for the
                            // past 30 days."
                            lblNoData.Content = "No records to display for the past " + selectedDays + " days.";
                            lblNoData.FontSize = 16;
                            lblNoData.Foreground = System.Windows.Media.Brushes.Red;
                            lblNoData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            lblNoData.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        }
                    }
                    else if (cmUserSelect1.Tag.ToString() == "Recent User")
                    {
                        
                        // Recently created users branch. It reads the same table and repeats the
                        // parsing, cutoff and two-step session query of the deleted-users branch,
                        // differing only in the filter and layout.
                        grdUser.ItemsSource = null;

                        int selectedDays = int.Parse(cmUserSelect1.SelectedValue.ToString().Split(' ')[0]);

                        // With 7 selected this gives "Recently added Users@7".
                        ReportFullName = "Recently added Users@" + selectedDays;

                        DateTime Currentdate = Convert.ToDateTime(DateTime.Today, System.Globalization.CultureInfo.InvariantCulture);
                        DateTime dtUserDefinedDate = Currentdate.AddDays(-selectedDays);
                        userDateTimeSelection = dtUserDefinedDate.ToString("yyyy-MM-dd 00:00:01");
                        userDateTimeSelection = string.Format("{0}", userDateTimeSelection);

                        
                        DataTable dtmapping = new DataTable();
                        string strtable = "GetUser_tbl_1";
                        object sessionidobj = "";
                        SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                        string path = MailSuite.Support.Common.getLogFOlder();
                        string strFilePath = string.Format(@"{0}\{1}\{2}.XML", path, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                        String strIPAddress = String.Empty;
                        String strUserName = String.Empty;
                        String strPwd = String.Empty;
                        Int16 intWindowsauth = 0;
                        Int16 dbtype = 0;
                        // The same settings lookup as above; dbtype again decides which cast and
                        // provider run.
                        object objconnection = dbSettings.GetSqlServerSettingsFromXML(strFilePath, ref intWindowsauth, ref strIPAddress, ref strUserName, ref strPwd, ref dbtype, MailSuite.Support.Valuestore.TenantName);
                        if (dbtype == 0)
                        {

                            OleDbConnection oleConn = (OleDbConnection)objconnection;
                            using (OleDbCommand cmd1 = new OleDbCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            using (OleDbCommand cmdgetarchiveremail = new OleDbCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + strtable + " where [Session Index] = " + (int)sessionidobj, oleConn))
                            {                                
                                using (OleDbDataAdapter adp = new OleDbDataAdapter(cmdgetarchiveremail))
                                {
                                  adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 1)
                        {
                            
                            SqlConnection oleConn = (SqlConnection)objconnection;
                            using (SqlCommand cmd1 = new SqlCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            using (SqlCommand cmdgetarchiveremail = new SqlCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + strtable + " where [Session Index] = " + (int)sessionidobj, oleConn))
                            {
                                using (SqlDataAdapter adp = new SqlDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 2)
                        {
                            SQLiteConnection oleConn = (SQLiteConnection)objconnection;
                            using (SQLiteCommand cmd1 = new SQLiteCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {

                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            // SQLite returns integers as 64-bit values, so the index is parsed
                            // from text here too.
                            int sessionid = int.Parse(sessionidobj.ToString());
                            using (SQLiteCommand cmdgetarchiveremail = new SQLiteCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + strtable + " where [Session Index] = " + sessionid, oleConn))
                            {                                
                                using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }

                        // Rows created at or after the cutoff are kept, and so are rows with no
                        // Created Date at all, unlike the deleted-users filter, which drops nulls.
                        // LINQ orders a null DateTime? before any value, so undated rows come
                        // first.
                        var row = from myRow in dtmapping.AsEnumerable()
                                  where myRow.Field<DateTime?>("Created Date") >= dtUserDefinedDate || myRow.Field<DateTime?>("Created Date") == null
                                  orderby myRow.Field<DateTime?>("Created Date")
                                  select myRow;


                        if (row.Count() != 0)
                        {
                            grdUser.Visibility = Visibility.Visible;
                            lblNoData.Visibility = Visibility.Hidden;
                            // CopyToDataTable is reached only when the count above is non-zero,
                            // because it throws on an empty sequence.
                            grdUserTable = row.CopyToDataTable();
                            grdUser.Columns.Clear();
                            // This loop has no per-column try/catch; a failure here goes to the
                            // outer catch and stops building the rest of the grid.
                            foreach (DataColumn dc in grdUserTable.Columns)
                            {
                                DataGridTextColumn tc = new DataGridTextColumn();
                                tc.Header = dc.ColumnName;
                                tc.Binding = new Binding(dc.ColumnName);
                                tc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                tc.MaxWidth = 300;
                                tc.MinWidth = 150;
                                Style style = new Style(typeof(TextBlock));
                                style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                tc.ElementStyle = style;
                                Style stylenew = new Style(typeof(TextBox));
                                stylenew.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                tc.EditingElementStyle = stylenew;
                                grdUser.Columns.Add(tc);

                            }

                            // No Sort is set on this view, so the grid keeps the Created Date
                            // order from the query, with undated rows at the top.
                            DataView dv = grdUserTable.DefaultView;
                            grdUser.ItemsSource = dv;
                            grdUser.HorizontalAlignment = HorizontalAlignment.Left;
                            // lblNoData1's layout is adjusted here as well; this branch shows its
                            // own empty message through lblNoData.
                            lblNoData1.HorizontalAlignment = HorizontalAlignment.Left;
                            lblNoData1.Margin = new Thickness(100);
                        }
                        else
                        {
                            grdUser.Visibility = Visibility.Hidden;
                            lblNoData.Visibility = Visibility.Visible;
                            // dtDialogBox1 is cleared only on this empty path; a successful load
                            // here leaves it unchanged.
                            dtDialogBox1 = null;
                            lblNoData.Content = "No records to display for the past " + selectedDays + " days.";
                            lblNoData.FontSize = 16;
                            lblNoData.Foreground = System.Windows.Media.Brushes.Red;
                            lblNoData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            // Unlike the deleted-users message, this one is left-aligned with a
                            // 100-unit margin on every side.
                            lblNoData.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            lblNoData.Margin = new Thickness(100);
                        }
                    }
                    else if (cmUserSelect1.Tag.ToString() == "Inactive OneDrive")
                    {
                        // Inactive OneDrive branch. It reads a separate table and does not set
                        // userDateTimeSelection. The grid is made visible before loading, so a
                        // failure leaves it visible but empty.
                        if (grdUser.ItemsSource != null)
                        {
                            grdUser.ItemsSource = null;
                        }

                        grdUser.Visibility = Visibility.Visible;

                        int selectedDays = int.Parse(cmUserSelect1.SelectedValue.ToString().Split(' ')[0]);
                        ReportFullName = "Inactive OneDrive Users@" + selectedDays;

                        DateTime Currentdate = Convert.ToDateTime(DateTime.Today, System.Globalization.CultureInfo.InvariantCulture);
                        // Here the cutoff is an upper bound: a user counts as inactive when the
                        // last access is on or before midnight selectedDays days ago. With 90
                        // selected, an access 91 days ago is listed and one from yesterday is not.
                        DateTime dtUserDefinedDate = Currentdate.AddDays(-selectedDays);

                        // This list of columns to display starts empty and is filled only when
                        // rows match.
                        string[] dtValsInactive = new string[] { };

                        DataTable dtmapping = new DataTable();
                        string strtableInactive = "GetInActiveOneDriveUsers_tbl_1";
                        object sessionidobj = "";
                        SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                        string path = MailSuite.Support.Common.getLogFOlder();
                        string strFilePath = string.Format(@"{0}\{1}\{2}.XML", path, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                        String strIPAddress = String.Empty;
                        String strUserName = String.Empty;
                        String strPwd = String.Empty;
                        Int16 intWindowsauth = 0;
                        Int16 dbtype = 0;
                        object objconnection = dbSettings.GetSqlServerSettingsFromXML(strFilePath, ref intWindowsauth, ref strIPAddress, ref strUserName, ref strPwd, ref dbtype, MailSuite.Support.Valuestore.TenantName);
                        if (dbtype == 0)
                        {

                            // The same two-step pattern: newest session index first, then that
                            // session's rows.
                            OleDbConnection oleConn = (OleDbConnection)objconnection;

                            using (OleDbCommand cmd1 = new OleDbCommand("select MAX([Session Index]) from " + strtableInactive, oleConn))
                            {

                                sessionidobj = cmd1.ExecuteScalar();
                            }

                            // Through OleDb every column is loaded, including Session Index and
                            // Refreshed On. Through SqlClient and SQLite, five named columns are
                            // loaded. The columns shown below are derived from whatever was
                            // actually loaded.
                            using (OleDbCommand cmdgetarchiveremail = new OleDbCommand("select * from " + strtableInactive + " where [Session Index] = " + (int)sessionidobj, oleConn))
                            {
                                using (OleDbDataAdapter adp = new OleDbDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 1)
                        {

                            SqlConnection oleConn = (SqlConnection)objconnection;

                            using (SqlCommand cmd1 = new SqlCommand("select MAX([Session Index]) from " + strtableInactive, oleConn))
                            {

                                sessionidobj = cmd1.ExecuteScalar();
                            }

                            // SqlClient loads user name, mail address, OneDrive creation date,
                            // item count and last access date.
                            using (SqlCommand cmdgetarchiveremail = new SqlCommand("select [User Name], [Mail Address], [OneDrive Creation Date], [Number Of Items], [Last Accessed Date] from " + strtableInactive + " where [Session Index] = " + (int)sessionidobj, oleConn)) 
                             {
                                using (SqlDataAdapter adp = new SqlDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 2)
                        {
                            SQLiteConnection oleConn = (SQLiteConnection)objconnection;
                            using (SQLiteCommand cmd1 = new SQLiteCommand("select MAX([Session Index]) from " + strtableInactive, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            // The SQLite session index is parsed from its text form inline, for
                            // the same 64-bit reason as in the other branches.
                            using (SQLiteCommand cmdgetarchiveremail = new SQLiteCommand("select [User Name], [Mail Address], [OneDrive Creation Date], [Number Of Items], [Last Accessed Date] from " + strtableInactive + " where [Session Index] = " + int.Parse(sessionidobj.ToString()), oleConn))
                             {                               
                                using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }

                        // Last Accessed Date is read as a non-nullable DateTime, so every loaded
                        // row must hold a value for the filter to run. Rows come out least
                        // recently accessed first, before the view's sort is applied.
                        var row = from myRow in dtmapping.AsEnumerable()
                                  where myRow.Field<DateTime>("Last Accessed Date") <= dtUserDefinedDate
                                  orderby myRow.Field<DateTime>("Last Accessed Date")
                                  select myRow;

                        if (row.Count() != 0)
                        {
                            {
                                // The grid columns are every loaded column except Session Index
                                // and Refreshed On, in load order. With the five-column SqlClient
                                // or SQLite queries, all five remain.
                                dtValsInactive = (from x in dtmapping.Columns.Cast<DataColumn>()
                                                  where x.ColumnName != "Session Index" && x.ColumnName != "Refreshed On"
                                                  select x.ColumnName).ToArray();
                            }
                            grdUser.Visibility = Visibility.Visible;
                            lblNoData.Visibility = Visibility.Hidden;

                            // A fresh table holding only the inactive rows replaces grdUserTable.
                            grdUserTable = row.CopyToDataTable();

                            grdUser.Columns.Clear();


                            if (row.Count() != 0)
                            {
                                // Headers and binding paths come from the names kept above, so an
                                // excluded column is still in grdUserTable but gets no grid
                                // column.
                                foreach (string strVals in dtValsInactive)
                                {
                                    DataGridTextColumn tc = new DataGridTextColumn();
                                    tc.Header = strVals;
                                    tc.Binding = new Binding(strVals);
                                    tc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    tc.MaxWidth = 300;
                                    tc.MinWidth = 150;
                                    Style style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    tc.ElementStyle = style;
                                    Style stylenew = new Style(typeof(TextBox));
                                    stylenew.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    tc.EditingElementStyle = stylenew;
                                    // Add/insert the column where appropriate
                                    grdUser.Columns.Add(tc);
                                }
                            }
                            // Sorting by user name replaces the access-date order in the grid; the
                            // User Name column must be present in what was loaded.
                            DataView dv = grdUserTable.DefaultView;
                            dv.Sort = "User Name asc";
                            grdUser.ItemsSource = dv;
                            // ToTable copies the view's rows in their sorted order, so
                            // dtDialogBox1 is a separate table ordered by user name. The two
                            // bookkeeping column names are then passed to RemoveColumns for that
                            // copy only.
                            DataView dt = grdUser.ItemsSource as DataView;
                            dtDialogBox1 = dt.ToTable();
                            dtDialogBox1.Columns.RemoveColumns(new[] { "Session Index", "Refreshed On" });
                            grdUser.Visibility = Visibility.Visible;
                            grdUser.HorizontalAlignment = HorizontalAlignment.Left;
                            lblNoData1.HorizontalAlignment = HorizontalAlignment.Left;
                            lblNoData1.Margin = new Thickness(100);
                            // Email and export are enabled only on this path; the other branches
                            // leave both buttons as they were.
                            btnEmail.IsEnabled = true;
                            btnExport.IsEnabled = true;
                        }
                        else
                        {
                            // When no user is inactive, RecordNotAvailable receives the day count;
                            // in this branch the no-data display is left to that method.
                            RecordNotAvailable(selectedDays);
                        }
                    }
                    else if (cmUserSelect1.Tag.ToString() == "Password Change")
                    {
                       
                        // Password change branch. Its table keys snapshots by an [MSession
                        // IndexID] column instead of [Session Index], and the detail query
                        // brackets the table name.
                        grdUser.ItemsSource = null;

                        int selectedDays = int.Parse(cmUserSelect1.SelectedValue.ToString().Split(' ')[0]);

                        // With 14 selected this gives "Recent Password Changes@14".
                        ReportFullName = "Recent Password Changes@" + selectedDays;

                        DateTime Currentdate = Convert.ToDateTime(DateTime.Today, System.Globalization.CultureInfo.InvariantCulture);
                        DateTime dtUserDefinedDate = Currentdate.AddDays(-selectedDays);
                        userDateTimeSelection = dtUserDefinedDate.ToString("yyyy-MM-dd 00:00:01");
                        userDateTimeSelection = string.Format("{0}", userDateTimeSelection);

                        
                        DataTable dtmapping = new DataTable();
                        string strtable = "GetRecentPasswordChange_tbl";
                        object sessionidobj = "";
                        SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                        string path = MailSuite.Support.Common.getLogFOlder();
                        string strFilePath = string.Format(@"{0}\{1}\{2}.XML", path, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                        String strIPAddress = String.Empty;
                        String strUserName = String.Empty;
                        String strPwd = String.Empty;
                        Int16 intWindowsauth = 0;
                        Int16 dbtype = 0;
                        object objconnection = dbSettings.GetSqlServerSettingsFromXML(strFilePath, ref intWindowsauth, ref strIPAddress, ref strUserName, ref strPwd, ref dbtype, MailSuite.Support.Valuestore.TenantName);
                        if (dbtype == 0)
                        {

                            OleDbConnection oleConn = (OleDbConnection)objconnection;
                            // The newest snapshot is found by the maximum of [MSession IndexID],
                            // the same column the detail query filters on.
                            using (OleDbCommand cmd1 = new OleDbCommand("select MAX([MSession IndexID]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            // The interpolated string places the unboxed session index into the
                            // SQL text, so the maximum must again arrive as an Int32.
                            using (OleDbCommand cmdgetarchiveremail = new OleDbCommand($"select [User Name], [Password Change Datetime], [First Name], [Last Name], [Mobile], [Title], [Department], [Office], [Address], [City], [Country] from [{strtable}] where [MSession IndexID] = {(int)sessionidobj}", oleConn))
                            {
                                using (OleDbDataAdapter adp = new OleDbDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 1)
                        {

                            SqlConnection oleConn = (SqlConnection)objconnection;
                            using (SqlCommand cmd1 = new SqlCommand("select MAX([MSession IndexID]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            using (SqlCommand cmdgetarchiveremail = new SqlCommand($"select [User Name], [Password Change Datetime], [First Name], [Last Name], [Mobile], [Title], [Department], [Office], [Address], [City], [Country] from [{strtable}] where [MSession IndexID] = {(int)sessionidobj}", oleConn))
                            {
                                using (SqlDataAdapter adp = new SqlDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 2)
                        {
                            SQLiteConnection oleConn = (SQLiteConnection)objconnection;
                            using (SQLiteCommand cmd1 = new SQLiteCommand("select MAX([MSession IndexID]) from " + strtable, oleConn))
                            {

                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            // SQLite returns a 64-bit integer here as well, so the value is parsed
                            // through its text form.
                            int sessionid = int.Parse(sessionidobj.ToString());
                            using (SQLiteCommand cmdgetarchiveremail = new SQLiteCommand($"select [User Name], [Password Change Datetime], [First Name], [Last Name], [Mobile], [Title], [Department], [Office], [Address], [City], [Country] from [{strtable}] where [MSession IndexID] = {sessionid}", oleConn))
                            {
                                using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }

                        // The window is closed at both ends, from the cutoff up to the current
                        // moment, so a change stamped later than DateTime.Now is left out. The
                        // column is read as non-nullable, so every row needs a value.
                        var row = from myRow in dtmapping.AsEnumerable()
                                  where myRow.Field<DateTime>("Password Change Datetime") >= dtUserDefinedDate && myRow.Field<DateTime>("Password Change Datetime") <= DateTime.Now
                                  orderby myRow.Field<DateTime>("Password Change Datetime")
                                  select myRow;


                        // As in the other branches, the count check guards CopyToDataTable against
                        // an empty result.
                        if (row.Count() != 0)
                        {
                            grdUser.Visibility = Visibility.Visible;
                            lblNoData.Visibility = Visibility.Hidden;
                            grdUserTable = row.CopyToDataTable();
                            grdUser.Columns.Clear();
                            foreach (DataColumn dc in grdUserTable.Columns)
                            {
                                DataGridTextColumn tc = new DataGridTextColumn();
                                tc.Header = dc.ColumnName;
                                tc.Binding = new Binding(dc.ColumnName);
                                tc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                tc.MaxWidth = 300;
                                tc.MinWidth = 150;
                                Style style = new Style(typeof(TextBlock));
                                style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                tc.ElementStyle = style;
                                Style stylenew = new Style(typeof(TextBox));
                                stylenew.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                tc.EditingElementStyle = stylenew;
                                grdUser.Columns.Add(tc);

                            }

                            DataView dv = grdUserTable.DefaultView;
                            // Sorting by user name overrides the change-time order from the query.
                            // This success path does not update dtDialogBox1.
                            dv.Sort = "User Name asc";
                            grdUser.ItemsSource = dv;
                        }
                        else
                        {
                            // The empty case matches the deleted-users message: centred red text
                            // naming the day range.
                            grdUser.Visibility = Visibility.Hidden;
                            lblNoData.Visibility = Visibility.Visible;
                            dtDialogBox1 = null;
                            lblNoData.Content = "No records to display for the past " + selectedDays + " days.";
                            lblNoData.FontSize = 16;
                            lblNoData.Foreground = System.Windows.Media.Brushes.Red;
                            lblNoData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            lblNoData.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        }
                    }
                    // Recent Group is tested with a separate if after the chain. The Tag text can
                    // equal only one name, so at most one of the five branches runs for a
                    // selection.
                    if (cmUserSelect1.Tag.ToString() == "Recent Group")
                    {
                        grdUser.ItemsSource = null;

                        int selectedDays = int.Parse(cmUserSelect1.SelectedValue.ToString().Split(' ')[0]);

                        // With 14 selected this gives "Recently added Groups@14".
                        ReportFullName = "Recently added Groups@" + selectedDays;

                        DateTime Currentdate = Convert.ToDateTime(DateTime.Today, System.Globalization.CultureInfo.InvariantCulture);
                        DateTime dtUserDefinedDate = Currentdate.AddDays(-selectedDays);
                        userDateTimeSelection = dtUserDefinedDate.ToString("yyyy-MM-dd 00:00:01");
                        userDateTimeSelection = string.Format("{0}", userDateTimeSelection);

                        
                        DataTable dtmapping = new DataTable();
                        // The group snapshot table supplies five columns: display name, mail
                        // address, group type, created date and member count.
                        string strtable = "GetDistributionGroup_tbl_3";
                        object sessionidobj = "";
                        SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                        string path = MailSuite.Support.Common.getLogFOlder();
                        string strFilePath = string.Format(@"{0}\{1}\{2}.XML", path, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                        String strIPAddress = String.Empty;
                        String strUserName = String.Empty;
                        String strPwd = String.Empty;
                        Int16 intWindowsauth = 0;
                        Int16 dbtype = 0;
                        object objconnection = dbSettings.GetSqlServerSettingsFromXML(strFilePath, ref intWindowsauth, ref strIPAddress, ref strUserName, ref strPwd, ref dbtype, MailSuite.Support.Valuestore.TenantName);
                        if (dbtype == 0)
                        {

                            // The same two-step lookup as the user branches, using [Session
                            // Index].
                            OleDbConnection oleConn = (OleDbConnection)objconnection;
                            using (OleDbCommand cmd1 = new OleDbCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            using (OleDbCommand cmdgetarchiveremail = new OleDbCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + strtable + " where [Session Index] = " + (int)sessionidobj, oleConn))
                            {
                                using (OleDbDataAdapter adp = new OleDbDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 1)
                        {

                            SqlConnection oleConn = (SqlConnection)objconnection;
                            using (SqlCommand cmd1 = new SqlCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {
                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            using (SqlCommand cmdgetarchiveremail = new SqlCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + strtable + " where [Session Index] = " + (int)sessionidobj, oleConn))
                            {
                                using (SqlDataAdapter adp = new SqlDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }
                        else if (dbtype == 2)
                        {
                            SQLiteConnection oleConn = (SQLiteConnection)objconnection;
                            using (SQLiteCommand cmd1 = new SQLiteCommand("select MAX([Session Index]) from " + strtable, oleConn))
                            {

                                sessionidobj = cmd1.ExecuteScalar();
                            }
                            // The SQLite maximum is parsed from text because it comes back as a
                            // 64-bit integer.
                            int sessionid = int.Parse(sessionidobj.ToString());
                            using (SQLiteCommand cmdgetarchiveremail = new SQLiteCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + strtable + " where [Session Index] = " + sessionid, oleConn))
                            {
                                using (SQLiteDataAdapter adp = new SQLiteDataAdapter(cmdgetarchiveremail))
                                {
                                    adp.Fill(dtmapping);
                                }
                            }
                        }

                        // Groups must have a Created Date between the cutoff and now. The column
                        // is read as non-nullable, so a null in any loaded row makes the query
                        // throw into the outer catch.
                        var row = from myRow in dtmapping.AsEnumerable()
                                  where myRow.Field<DateTime>("Created Date") >= dtUserDefinedDate && myRow.Field<DateTime>("Created Date") <= DateTime.Now
                                  orderby myRow.Field<DateTime>("Created Date")
                                  select myRow;


                        if (row.Count() != 0)
                        {
                            // This branch reports emptiness through lblNoData1, so that label is
                            // hidden on success.
                            lblNoData1.Visibility = Visibility.Hidden;

                            // Groups go into grdMailboxTable rather than grdUserTable, although
                            // they appear in the same grdUser grid.
                            grdMailboxTable = row.CopyToDataTable();


                            grdUser.Visibility = Visibility.Visible;
                            // Columns are cleared before the source is detached, so no stale
                            // columns remain bound to the previous report's names.
                            grdUser.Columns.Clear();
                            grdUser.ItemsSource = null;
                            
                            // Columns are added here only while lstMailboxValues is empty; when
                            // that list has entries, this branch adds no columns to the grid.
                            if (lstMailboxValues.Count == 0)
                            {
                                foreach (DataColumn dc in grdMailboxTable.Columns)
                                {
                                    DataGridTextColumn tc = new DataGridTextColumn();
                                    tc.Header = dc.ColumnName;
                                    tc.Binding = new Binding(dc.ColumnName);
                                    tc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    tc.MaxWidth = 300;
                                    tc.MinWidth = 150;
                                    Style style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    tc.ElementStyle = style;
                                    Style stylenew = new Style(typeof(TextBox));
                                    stylenew.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    tc.EditingElementStyle = stylenew;
                                    // Add/insert the column where appropriate
                                    grdUser.Columns.Add(tc);
                                }
                            }

                            // The group view is sorted by display name before being shown.
                            DataView dv = grdMailboxTable.DefaultView;
                            dv.Sort = "Display Name asc";
                            grdUser.ItemsSource = dv;
                            // After a successful group load, lblNoData is moved to the left with a
                            // 100-unit margin.
                            lblNoData.HorizontalAlignment = HorizontalAlignment.Left;
                            lblNoData.Margin = new Thickness(100);
                        }
                        else
                        {
                            // An empty group result is shown through lblNoData1 in red,
                            // left-aligned with a 100-unit margin; dtDialogBox1 is left as it was.
                            grdUser.Visibility = Visibility.Hidden;
                            lblNoData1.Visibility = Visibility.Visible;
                            lblNoData1.Content = "No records to display for the past " + selectedDays + " days.";
                            lblNoData1.FontSize = 16;
                            lblNoData1.Foreground = System.Windows.Media.Brushes.Red;
                            lblNoData1.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            lblNoData1.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            lblNoData1.Margin = new Thickness(100);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the chosen branch ends here with only the message logged. Such
                // failures include an unparsable day count, a settings or query error, a cast
                // mismatch or a null in a non-nullable date column. Controls keep whatever state
                // they had reached before the exception.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmUserSelect1_SelectionChanged", ex.Message);
            }
        }
    
    }
}
