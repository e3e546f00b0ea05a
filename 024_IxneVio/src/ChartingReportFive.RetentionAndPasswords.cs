/*
 * Loads the mailbox retention report from the newest stored run, or starts a fresh collection when
 * there is no stored run or the stored one is too old. It also collects per-user password settings
 * from Office 365 through PowerShell and writes them to a database table under a new run ID. The
 * value s_dbmode, read from the server settings XML, chooses the ADO.NET provider: 0 is OleDb, 1
 * is SqlClient and 2 is SQLite. Both methods share the class state reportData, processedCount,
 * cancelRequested and the status reporter in thread. Grid and status work is queued to the WPF
 * dispatcher, while database and PowerShell work runs on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportFive.xaml
    /// </summary>
    public partial class ChartingReportFive
    {
        #region FillMailboxRetention
        /// <summary>
        /// This function will fill the data grid with mailbox retention 
        /// data.
        /// </summary>
        /// <param name="doStart">True when the report is loaded for the first time.</param>
        public void FillMailboxRetention(bool doStart)
        {
            // Dispatcher.BeginInvoke only queues the lambda, so this catch sees scheduling
            // failures only; an exception inside the status update is raised later on the UI
            // thread.
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        // The first load gets its own message; later calls report either
                        // cancellation or loading, depending on cancelRequested.
                        if (doStart)
                            thread.OnProcessStatusUpdate("Checking report data from last run...");
                        else
                        {
                            if (cancelRequested)
                                thread.OnProcessStatusUpdate("Cancellation in process...");
                            else
                                thread.OnProcessStatusUpdate("Loading report data...");
                        }
                    }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailboxRetention - Loading Report ", ex.Message);
            }

            try
            {
                // iDlastrun starts as an empty string so that a freshly created table, or an
                // s_dbmode outside 0–2, leaves it empty and routes the method to a new collection
                // below.
                object iDlastrun = ""; var tableName = "GetMailboxRetention_tbl"; var str_col_names = new string[] { };
                // Fill appends to a DataTable, so the rows from any earlier load are removed first
                // to keep one run per display.
                reportData.Rows.Clear();

                //This code block will connect to the database, create the report table
                //if it does not exist yet, and otherwise fetch the ID of the newest run.
                var ds_dbdetails = new SPOnlineReporter.DatabaseSettings();
                var str_logfolders = getLogFOlder();
                // The settings file is found beneath the log folder, in a fixed subfolder with a
                // fixed file name.
                var str_xmlpath = string.Format("{0}\\{1}\\{2}.XML", str_logfolders, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                var str_server_name = string.Empty;
                var str_username = string.Empty;
                var str_password = string.Empty;
                short s_authmode = 0;
                short s_dbmode = 0;
                // The returned connection object has the concrete type chosen by s_dbmode, and
                // each branch below casts it to that type. The ref arguments receive the other
                // stored settings.
                var obj_connection = ds_dbdetails.GetSqlServerSettingsFromXML(str_xmlpath, ref s_authmode, ref str_server_name, ref str_username, ref str_password, ref s_dbmode,
                    MailSuite.Support.Valuestore.TenantName);
                if (s_dbmode == 0)
                {
                    var oc = (OleDbConnection)obj_connection;
                    var sqlcon = new SqlConnection();
                    var sqlight = new SQLiteConnection();
                    // DoesTableExistInDatabase receives one connection of each provider plus the
                    // mode; only the one matching the mode comes from the settings, and the other
                    // two are new, unconfigured objects.
                    if (!DoesTableExistInDatabase(tableName, sqlcon, oc, sqlight, 0))
                    {
                        // Creating the table means there can be no earlier run, so iDlastrun stays
                        // empty and the method collects instead of loading.
                        var oc_tablecreation = @"CREATE TABLE [" + tableName + @"] ([User Name] LONGTEXT, [Retention Policy] LONGTEXT, [Display Name] LONGTEXT, [Identity] LONGTEXT, [Alias] LONGTEXT, [Location] LONGTEXT, [Mail Address] LONGTEXT, [Account Disabled] LONGTEXT, [Created Date] datetime, [Mailbox When Created] datetime, [Modified Date] datetime, [IsShared] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)";
                        using (var command = new OleDbCommand(oc_tablecreation, oc))
                            command.ExecuteNonQuery();
                    }
                    else
                    {
                        // On an existing but empty table, MAX returns DBNull, whose ToString is
                        // empty, so it takes the same collection path as a missing table.
                        using (var command = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, oc))
                            iDlastrun = command.ExecuteScalar();
                    }
                }
                else if (s_dbmode == 1)
                {
                    var ss = (SqlConnection)obj_connection;
                    var olc = new OleDbConnection();
                    var sqlght = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tableName, ss, olc, sqlght, 1))
                    {
                        // SQL Server variant of the same 14 columns; only Retention Policy is
                        // capped, at 50 characters.
                        var ss_tablecreation = @"CREATE TABLE " + tableName + @" ([User Name] [nvarchar](max) NULL,[Retention Policy] [nvarchar](50) NULL, [Display Name][nvarchar](max) NULL, [Identity][nvarchar](max) NULL, [Alias] [nvarchar](max)  NULL, [Location] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [Account Disabled] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                        using (var command = new SqlCommand(ss_tablecreation, ss))
                            command.ExecuteNonQuery();
                    }
                    else
                    {
                        using (var command = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, ss))
                            iDlastrun = command.ExecuteScalar();
                    }
                }
                else if (s_dbmode == 2)
                {
                    var olc = new SqlConnection();
                    var os = new OleDbConnection();
                    var ss = (SQLiteConnection)obj_connection;
                    if (!DoesTableExistInDatabase(tableName, olc, os, ss, s_dbmode))
                    {
                        // SQLite variant with the same column names and order, but without the max
                        // lengths on the text columns.
                        var ss_tablecreation = @"CREATE TABLE " + tableName + @" ([User Name] [nvarchar] NULL,[Retention Policy] [nvarchar](50) NULL, [Display Name][nvarchar] NULL, [Identity][nvarchar] NULL, [Alias] [nvarchar]  NULL, [Location] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [Account Disabled] [nvarchar] NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                        using (var command = new SQLiteCommand(ss_tablecreation, ss))
                            command.ExecuteNonQuery();
                    }
                    else
                    {
                        using (var command = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, ss))
                            iDlastrun = command.ExecuteScalar();
                    }
                }

                // A non-empty value means at least one earlier run is stored, and only that newest
                // run is loaded.
                if (!string.IsNullOrEmpty(iDlastrun.ToString()))
                {
                    if (s_dbmode == 0)
                    {
                        var oc = (OleDbConnection)obj_connection;
                        Thread.Sleep(500);
                        // The unboxing cast (int) succeeds only if the provider boxed an Int32;
                        // the SQLite branch below parses the text instead, which does not depend
                        // on the boxed numeric type.
                        using (var command = new OleDbCommand("select * from " + tableName + " where [MSession IndexID] = " + (int)iDlastrun, oc))
                        using (var adapter = new OleDbDataAdapter(command))
                            adapter.Fill(reportData);
                    }
                    else if (s_dbmode == 1)
                    {
                        var ss = (SqlConnection)obj_connection;
                        Thread.Sleep(500);
                        using (var command = new SqlCommand("select * from " + tableName + " where [MSession IndexID] = " + (int)iDlastrun, ss))
                        using (var adapter = new SqlDataAdapter(command))
                            adapter.Fill(reportData);
                    }
                    else if (s_dbmode == 2)
                    {
                        var ss = (SQLiteConnection)obj_connection;
                        Thread.Sleep(500);
                        // The ID is read through its text, so a MAX returned as 64-bit or 32-bit
                        // gives the same number.
                        var iidd = int.Parse(iDlastrun.ToString());
                        using (var command = new SQLiteCommand("select * from " + tableName + " where [MSession IndexID] = " + iidd, ss))
                        using (var adapter = new SQLiteDataAdapter(command))
                            adapter.Fill(reportData);
                    }
                    // A run ID that matches no rows goes to the no-data panel below instead of the
                    // grid.
                    if (reportData.Rows.Count != 0)
                    {
                        //Setting the date time for the time data was refreshed on.
                        txtDateTime = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();

                        //Creating the user defined columns based on the dataset.
                        if (NeedsInitialization)
                        {
                            ControlRearrange();
                            NeedsInitialization = false;
                        }
                        // Six bookkeeping and detail columns are hidden. With the 14 columns
                        // created above, this leaves 8 visible: User Name, Retention Policy,
                        // Alias, Location, Mail Address, Account Disabled, Created Date and
                        // Modified Date.
                        str_col_names = reportData.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "MSession IndexID" && x.ColumnName != "Refreshed On" && x.ColumnName != "Display Name" &&
                            x.ColumnName != "Identity" && x.ColumnName != "Mailbox When Created" && x.ColumnName != "IsShared").Select(x => x.ColumnName).ToArray();
                        // Days counts whole elapsed days. Data refreshed 3 days and 20 hours ago
                        // gives 3; with a retention setting of 7, 3 < 7 and the saved data is
                        // shown. At 7 days or more the report is collected again.
                        var retentVal = (DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                        if (retentVal < MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            // Grid controls can only be changed on the UI thread, so this block is
                            // queued; it captures reportData and str_col_names as they are when it
                            // runs.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {

                            //The following code block will load the data grid 
                            //with the mailbox retention data. It creates the column headers and 
                            //fills the data rows accordingly.
                            reportGrid.Visibility = Visibility.Visible;
                            // Old columns and the old source are removed first so that columns
                            // from a previous load are not kept beside the new ones.
                            reportGrid.Columns.Clear();
                            reportGrid.ItemsSource = null;
                            // An empty selectedColumns means no column choice is kept, so the
                            // selector and grid are rebuilt with every visible column checked.
                            // Otherwise RebuildColumns restores the existing choice.
                            if (selectedColumns.Count == 0)
                            {
                                columnSelector.Items.Clear();

                                foreach (var str_col_name in str_col_names)
                                {
                                    var item = new ComboBoxItem();
                                    var check = new CheckBox();
                                    // The handlers are attached before IsChecked is set, so the
                                    // assignment to true raises ColumnCheckBox_Checked for each
                                    // new box.
                                    check.Checked += ColumnCheckBox_Checked;
                                    check.Unchecked += ColumnCheckBox_Unchecked;
                                    check.Content = str_col_name;
                                    check.IsChecked = true;
                                    item.Content = check;
                                    columnSelector.Items.Add(item);

                                    // Each column binds to the DataRowView field of the same name;
                                    // SizeToCells width is kept between 150 and 300 pixels.
                                    var dataGridColumn = new DataGridTextColumn
                                    {
                                        Header = str_col_name,
                                        Binding = new Binding(str_col_name),
                                        Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells),
                                        MaxWidth = 300,
                                        MinWidth = 150
                                    };
                                    // Both the display and the editing styles wrap text, so long
                                    // values grow in height instead of widening past MaxWidth.
                                    var style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    dataGridColumn.ElementStyle = style;
                                    var st = new Style(typeof(TextBox));
                                    st.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    dataGridColumn.EditingElementStyle = st;
                                    reportGrid.Columns.Add(dataGridColumn);
                                }
                            }
                            else
                            {
                                RebuildColumns();
                            }
                            titleLabel.Content = "User Retention Policy";
                            // The sort is set on reportData's DefaultView itself, so it applies to
                            // every user of that view, not only to this grid.
                            var dv = reportData.DefaultView;
                            dv.Sort = "User Name asc";
                            reportGrid.ItemsSource = dv;

                            var data = reportGrid.ItemsSource as DataView;
                            // ToTable copies the rows in their sorted order; the same six hidden
                            // columns are then removed, so displayTable matches what the grid
                            // shows.
                            displayTable = data.ToTable();
                            displayTable.Columns.RemoveColumns("IsShared", "Identity", "Display Name", "Mailbox When Created", "Refreshed On", "MSession IndexID");
                            cachedTable = null;
                            reportGrid.HorizontalAlignment = HorizontalAlignment.Left;
                            // This repeats the refresh time from the last row, formatted with the
                            // current culture.
                            lastRefreshedText.Text = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                        }));
                        }
                        else
                        {
                            // Saved data at or past the retention limit is replaced by a new
                            // collection with the stored credentials, as neither a click nor a
                            // navigation.
                            EnumerateMailboxRetention(MailSuite.Support.Valuestore.UserName,MailSuite.Support.Valuestore.Password, false,false);
                        }
                    }
                    else
                    {
                        // A run ID that exists but matches no rows shows the no-data panel
                        // instead of an empty grid.
                        NodataPanel();
                    }
                }
                else
                {
                    // With no stored run at all, data is collected at once.
                    EnumerateMailboxRetention(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false,false);
                }
                

                // Only the first load calls LoadingPanelStop(false), and it does so after either
                // showing saved data or starting a collection.
                if (doStart)
                {
                    LoadingPanelStop(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure after the status message, in the database or in the collection, is
                // logged here and the method returns normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailboxRetention - End", ex.Message);
            }
        } 
        #endregion

        #region EnumerateManagePassword
        /// <summary>
        /// This function will enumerate the users with the given credentials, read their
        /// password settings and save them to the database.
        /// </summary>
        /// <param name="strUserName">UserName</param>
        /// <param name="strPassword">PassWord</param>
        /// <param name="bIsClicked">Flag to check button click</param>
        /// <param name="bIsNavigated">Flag to check Navigation</param>
        private void EnumerateManagePassword(string strUserName, string strPassword, bool bIsClicked,bool bIsNavigated)
        {
            // A click starts the loading panel here; the matching LoadingPanelStop(false) at the end
            // runs whatever the collection found.
            if (bIsClicked)
                LoadingPanelStart();

            // Every row inserted by this call is stamped with lastrun, which groups the rows as
            // one run for later loads.
            var lastrun = 0;

            try
            {
                // This only queues the status text; the collection below runs without waiting for
                // it.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        thread.OnProcessStatusUpdate("Collecting report data...");
                    }));
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateManagePassword - Collecting Data ", exc.Message);
            }

            object iDlastrun = "";

            //Refresh time stored with every row of this run.
            var crd = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

            //This code block fetches the ID of the last run, so that this run
            //gets the next one.
            var ds_dbdetails = new SPOnlineReporter.DatabaseSettings();
            // The settings file and the provider choice are read the same way as in
            // FillMailboxRetention.
            var str_logfolders = getLogFOlder();
            var str_xmlpath = string.Format("{0}\\{1}\\{2}.XML", str_logfolders, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            var str_server_name = string.Empty;
            var str_username = string.Empty;
            var str_password = string.Empty;
            short s_authmode = 0;
            short s_dbmode = 0;
            var obj_connection = ds_dbdetails.GetSqlServerSettingsFromXML(str_xmlpath, ref s_authmode, ref str_server_name, ref str_username, ref str_password, ref s_dbmode,
                MailSuite.Support.Valuestore.TenantName);
            // Unlike the retention report, this method does not create its table, so
            // GetManagePassword_tbl must already exist.
            if (s_dbmode == 0)
            {
                var oc = (OleDbConnection)obj_connection;
                using (var command = new OleDbCommand("select MAX([MSession IndexID]) from " + "GetManagePassword_tbl", oc))
                    iDlastrun = command.ExecuteScalar();
            }
            else if (s_dbmode == 1)
            {
                var ss = (SqlConnection)obj_connection;
                using (var command = new SqlCommand("select MAX([MSession IndexID]) from " + "GetManagePassword_tbl", ss))
                    iDlastrun = command.ExecuteScalar();
            }
            else if (s_dbmode == 2)
            {
                var ss = (SQLiteConnection)obj_connection;
                using (var command = new SQLiteCommand("select MAX([MSession IndexID]) from " + "GetManagePassword_tbl", ss))
                    iDlastrun = command.ExecuteScalar();
            }
            // The new run ID is one above the stored maximum. For example, MAX of 4 gives run 5,
            // and an empty table (DBNull, empty text) gives run 1.
            if (!string.IsNullOrEmpty(iDlastrun.ToString()))
            {
                // Parsing the text accepts whichever integer type the provider boxed.
                var srg = int.Parse(iDlastrun.ToString());
                lastrun = srg;
                lastrun++;
            }
            else
            {
                lastrun = 1;
            }

            //The following code block will connect to the o365 with the MSOnline module
            //and will fetch all users using the Get-MsolUser command.
            try
            {
                // PSCredential requires a SecureString, so the plain password is copied into one
                // character at a time.
                var password = new SecureString();
                foreach (var c in strPassword)
                    password.AppendChar(c);
                var myCreds = new PSCredential(strUserName, password);
                //the credentials are stored in the myCreds variable
                //we are using the myCreds as a parameter to authenticate to o365

                const string strExchangeShellURI = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

                var connectionInfo = new WSManConnectionInfo(new Uri(@"https://outlook.office365.com/powershell-liveid/"), strExchangeShellURI,
                    myCreds);

                // Basic authentication is used, and the proxy from the Internet Explorer settings
                // is applied only when getproxy returns true.
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (getproxy())
                    connectionInfo.ProxyAccessType = ProxyAccessType.IEConfig;
                connectionInfo.SkipRevocationCheck = false;
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipCNCheck = false;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                // Both timeouts are in milliseconds, so 50000 is 50 seconds.
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                var runSpace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powerSpell = null;
                try
                {
                    // The runspace is built from the default session state with the MSOnline
                    // module imported, so the Msol cmdlets are available inside it.
                    var iss = InitialSessionState.CreateDefault();
                    iss.ImportPSModule(new[] { "MSOnline" });
                    runSpace = RunspaceFactory.CreateRunspace(iss);
                    runSpace.Open();
                    powerSpell = PowerShell.Create();
                    var newCommand = new PSCommand();
                    // Connect-MsolService must run before Get-MsolUser; both commands use the same
                    // runspace, so the signed-in session carries over to the second call.
                    newCommand.AddCommand("Connect-MsolService");
                    newCommand.AddParameter("Credential", myCreds);
                    powerSpell.Commands = newCommand;

                    powerSpell.Runspace = runSpace;
                    powerSpell.Invoke();

                    newCommand = new PSCommand();
                    newCommand.AddCommand("Get-MsolUser");
                    // All is added as a switch parameter so that every user is returned rather
                    // than the cmdlet's default limited set.
                    newCommand.AddParameter("All");
                    powerSpell.Commands = newCommand;

                    powerSpell.Runspace = runSpace;
                    var resultSMTP = powerSpell.Invoke();
                    // An empty user list skips the insert loop and goes to the no-data branch.
                    if (resultSMTP.Count > 0)
                    {
                        // One list is reused for every user and cleared at the start of each pass.
                        // Index 0 is the display name, 1 PasswordNeverExpires, 2
                        // StrongPasswordRequired and 3 the user principal name.
                        var columnValues = new List<object>();
                        foreach (var smtp in resultSMTP)
                        {
                            try
                            {
                                //This check is used to see if the task is cancelled.
                                if (thread.IsCancelRequested)
                                    thread.CancelProcess();
                                // While cancelRequested is set, the loop keeps running but inserts
                                // nothing and does not count the user.
                                if (!cancelRequested)
                                {

                                    //The default value for password never expiry is 'True' and 'False'.
                                    //Thus we are converting it to 'Yes' and 'No' respectively.

                                    //Along with PasswordNeverExpires, we are also checking for 
                                    //Strong password required.
                                    columnValues.Clear();
                                    columnValues.Add(ConvertValueToDbType(smtp.Properties["DisplayName"].Value, "System.String"));
                                    columnValues.Add(ConvertValueToDbType(smtp.Properties["PasswordNeverExpires"].Value, "System.String"));
                                    columnValues.Add(ConvertValueToDbType(smtp.Properties["StrongPasswordRequired"].Value, "System.String"));
                                    columnValues.Add(ConvertValueToDbType(smtp.Properties["UserPrincipalName"].Value, "System.String"));
                                    // A present value becomes "Yes" only when its converted text
                                    // is exactly "True"; any other text becomes "No". A missing
                                    // value becomes null.
                                    if ((smtp.Properties["PasswordNeverExpires"].Value != null))
                                    {
                                        if (columnValues[1].ToString() == "True")
                                        {
                                            columnValues[1] = "Yes";

                                        }
                                        else
                                        {
                                            columnValues[1] = "No";
                                        }
                                    }
                                    else
                                    {
                                        // Convert.ToString turns this null into an empty string,
                                        // so a missing setting is stored as "" rather than as a
                                        // database NULL.
                                        columnValues[1] = null;
                                    }
                                    if ((smtp.Properties["StrongPasswordRequired"].Value != null))
                                    {
                                        if (columnValues[2].ToString() == "True")
                                        {
                                            columnValues[2] = "Yes";

                                        }
                                        else
                                        {
                                            columnValues[2] = "No";
                                        }
                                    }
                                    else
                                    {
                                        columnValues[2] = null;
                                    }
                                    // The insert lists no column names, so the six values must
                                    // follow the table's column order: display name, never-expires
                                    // flag, strong-password flag, principal name, run ID and
                                    // refresh time.
                                    var query = "Insert into " + "GetManagePassword_tbl" + " Values(@p0, @p1, @p2, @p3, @p4, @p5)";
                                    var queryValues = new object[]
                                    {
                                        Convert.ToString(columnValues[0]), Convert.ToString(columnValues[1]), Convert.ToString(columnValues[2]),
                                        Convert.ToString(columnValues[3]), lastrun, Convert.ToString(crd)
                                    };
                                    if (s_dbmode == 0)
                                    {
                                        var oc = (OleDbConnection)obj_connection;
                                        using (var command = new OleDbCommand(query, oc))
                                        {
                                            // Parameters are added as @p0 to @p5 in array order.
                                            // OleDb binds them by position, so this order also has
                                            // to match the placeholders in the query.
                                            for (var index = 0; index < queryValues.Length; index++)
                                                command.Parameters.AddWithValue("@p" + index, queryValues[index]);
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    else if (s_dbmode == 1)
                                    {
                                        var ss = (SqlConnection)obj_connection;
                                        using (var command = new SqlCommand(query, ss))
                                        {
                                            for (var index = 0; index < queryValues.Length; index++)
                                                command.Parameters.AddWithValue("@p" + index, queryValues[index]);
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    else if (s_dbmode == 2)
                                    {
                                        var ss = (SQLiteConnection)obj_connection;
                                        using (var command = new SQLiteCommand(query, ss))
                                        {
                                            for (var index = 0; index < queryValues.Length; index++)
                                                command.Parameters.AddWithValue("@p" + index, queryValues[index]);
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    // processedCount counts only users whose row was inserted, and
                                    // later decides whether the grid is refreshed.
                                    processedCount++;
                                }



                            }
                            //Below exception will catch where the system is 
                            //unable to enumerate user data properly.
                            catch (Exception exc)
                            {
                                // A failure for one user is logged, and the loop goes on with the
                                // next user; that user is not counted.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateManagePassword - foreach", exc.Message);
                            }
                        }
                        // The grid is reloaded only outside navigation and only if processedCount
                        // is non-zero. It is not reset in this method, so earlier increments also
                        // count.
                        if (!bIsNavigated && processedCount != 0)
                        {
                            // Passing false reloads the report as a later load rather than as a
                            // first start.
                            FillManagePassword(false);
                        }
                    }
                    else
                    {
                        // An empty user list skips the insert loop; outside navigation, the
                        // no-data panel is shown.
                        if (!bIsNavigated)
                        {
                            // No users outside navigation shows the no-data panel instead of
                            // refreshing the grid.
                            NodataPanel();
                        }

                    }
                }
                //Below exception will be returned when there are problems about PowerShell
                //to interact with O365.
                catch (Exception exc)
                {
                    // Failures in opening the runspace, connecting or listing users are logged
                    // here, and cleanup still runs in the finally block.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateManagePassword - RunSpaceOpen", exc.Message);
                }
                finally
                {
                    try
                    {
                        // Cleanup runs whether or not the collection worked. If the runspace
                        // failed before powerSpell was created, the Dispose call on null throws,
                        // and the catch below logs it.
                        runSpace.Close();
                        runSpace.Dispose();
                        runSpace = null;
                        powerSpell.Dispose();
                        powerSpell = null;
                        myCreds = null;
                    }
                    //Below exception will arise from problems in cleaning the
                    //unmanaged objects.
                    catch (Exception exc)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateManagePassword - RunSpaceClose", exc.Message);
                    }
                }
            }
            //Below exception will arise when the system is unable to Set a proper environment
            //to see PowerShell.
            catch (Exception exc)
            {
                // This outer catch covers building the credential and the connection settings,
                // before any runspace exists.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateManagePassword - PsCredentials", exc.Message);
            }

            // This stop matches the LoadingPanelStart at the top, so only clicked runs open and
            // close the loading panel here.
            if (bIsClicked)
                LoadingPanelStop(false);
        } 
        #endregion
    }
}
