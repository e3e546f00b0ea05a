/*
 * Collects directory users from Microsoft Graph, stores each run's rows in the local report table,
 * and shows the stored rows in a WPF grid. FillUserGrid reads the latest stored session. If there
 * is none, or the data is older than the retention setting, it calls EnumerateGetUser.
 * EnumerateGetUser pages through the users endpoint, writes the rows under a new session index and
 * current date, and then calls back into the fill method for the selected report. Both methods
 * read the same table, which is named "GetUser_tbl_1". Every run's rows share one session index,
 * and the read query filters on it. Grid and status updates are queued to the control's
 * Dispatcher.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.UI;

using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
namespace IxneVio
{
    public partial class ChartingReportFour : UserControl
    {
        /// <summary>
        /// Runs one full collection. It picks the next session index, downloads every page of
        /// users, flattens each user into a DataTable row and hands the table to WritetoDatabase.
        /// It then refreshes the grid that matches ReportFullName, passing the same session index
        /// and timestamp so the fill reads back exactly these rows. Failures are logged, not
        /// thrown. The outer catch covers settings and session lookup, the inner one covers the
        /// download and write. UserName, Password and doHide are not read here; doCheck only
        /// decides whether the loading panel is stopped at the end.
        /// </summary>
        private void EnumerateGetUser(string UserName, string Password, bool doCheck,bool doHide)
        {
            try
            {
                // Always overwritten below. It becomes 1 for an empty or unreadable table, or the
                // stored maximum plus one.
                int session = -1;
                // Starts as an empty string so that, if the MAX query throws (for example, the
                // table does not exist yet), the check below still sees an empty value and starts
                // at session 1.
                object banana = "";

                // Must match the table name in FillUserGrid, because the rows written here are
                // read back there.
                string tabName = "GetUser_tbl_1";
                SPOnlineReporter.DatabaseSettings objDbSetting = new SPOnlineReporter.DatabaseSettings();

                string logFilePath2 = MailSuite.Support.Common.getLogFOlder();
                // Builds "<log folder>\Pelvera Office 365 Management Suite
                // Settings\ServerSettings.XML", the same settings file FillUserGrid reads.
                string configFilePath3 = string.Format("{0}\\{1}\\{2}.XML", logFilePath2, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string serverName = string.Empty; string databaseName = string.Empty; string password = string.Empty; Int16 integartedSecurity = 0; Int16 dbType = 0;

                // The returned object's concrete type follows dbType: OleDb for 0, SqlClient for
                // 1, SQLite for 2. Each branch below casts it to the matching type, so a mismatch
                // throws InvalidCastException, which the catch below logs.
                Object connection = objDbSetting.GetSqlServerSettingsFromXML(configFilePath3, ref integartedSecurity, ref serverName, ref databaseName, ref password, ref dbType, Valuestore.TenantName);

                // Captured once, so every row of this run carries the same "Current Date". The
                // same value is passed to the fill methods for their retention check.
                DateTime thebear = DateTime.Now;

                MailSuite.Support.Common.ConvertValueToDbtype(thebear.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbType);


                try
                {
                    // The same MAX query is issued through whichever provider dbType selects; a
                    // dbType outside 0 to 2 runs no query and leaves banana as an empty string.
                    if (dbType == 0)
                    {
                        System.Data.OleDb.OleDbConnection cnn = (System.Data.OleDb.OleDbConnection)connection;

                        System.Data.SqlClient.SqlConnection cnn1 = new System.Data.SqlClient.SqlConnection();

                        using (System.Data.OleDb.OleDbCommand command = new System.Data.OleDb.OleDbCommand("select MAX([Session Index]) from " + tabName, cnn))
                        {
                            banana = command.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        System.Data.SqlClient.SqlConnection cnn = (System.Data.SqlClient.SqlConnection)connection;

                        System.Data.OleDb.OleDbConnection cnn1 = new System.Data.OleDb.OleDbConnection();

                        using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + tabName, cnn))
                        {
                            banana = command.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        System.Data.SQLite.SQLiteConnection cnn = (System.Data.SQLite.SQLiteConnection)connection;
                        System.Data.OleDb.OleDbConnection cnn1 = new System.Data.OleDb.OleDbConnection();
                        using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + tabName, cnn))
                        {
                            banana = command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "enumerategetuser", ex.Message);
                }

                // MAX over an empty table returns DBNull, whose ToString is empty, so an empty
                // table and a failed query both start at session 1. Otherwise a stored maximum of
                // 4 gives session 5.
                if (!string.IsNullOrEmpty(banana.ToString()))
                {
                    session = int.Parse(banana.ToString());
                    session++;
                }
                else
                {
                    session = 1;
                }

                // A new RootObject has no nextPage, so the first request goes to the base users
                // URI.
                MailSuite.Support.GraphProperties.RootObject root = new MailSuite.Support.GraphProperties.RootObject();
                System.Collections.Generic.List<MailSuite.Support.GraphProperties.PropertyBag> userCollection = new System.Collections.Generic.List<MailSuite.Support.GraphProperties.PropertyBag>();
                // Column names match the database table and the later SELECT. Only Created Date,
                // Session Index and Current Date are typed; the rest default to string.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("Display Name");
                dataTable.Columns.Add("Mail Address");
                dataTable.Columns.Add("Mail");
                dataTable.Columns.Add("First Name");
                dataTable.Columns.Add("Last Name");
                dataTable.Columns.Add("User Enabled");
                dataTable.Columns.Add("User Type");
                dataTable.Columns.Add("Office");
                dataTable.Columns.Add("Department");
                dataTable.Columns.Add("Designation");
                dataTable.Columns.Add("Is Licensed");
                dataTable.Columns.Add("Mobile");
                dataTable.Columns.Add("City");
                dataTable.Columns.Add("Country");
                dataTable.Columns.Add("Usage Location");
                dataTable.Columns.Add("Created Date",typeof(DateTime));
                dataTable.Columns.Add("Deleted Date");
                dataTable.Columns.Add("Session Index",typeof(int));
                dataTable.Columns.Add("Current Date",typeof(DateTime));

                try
                {
                    // The token is sent as a bearer token on every page request made by this
                    // client.
                    string authResult = MailSuite.Support.Common.GetAuthResult();
                    System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                    // The first page comes from the beta users endpoint on the configured resource
                    // URL. Later pages use the full next-page link that the response returns.
                    string uri1 = Valuestore.AzureResourceUrl + "/beta/users";
                    do
                    {
                        // On every pass after the first, root holds the previous page, so its
                        // next-page link replaces the URI.
                        if (!string.IsNullOrEmpty(root.nextPage))
                        {
                            uri1 = root.nextPage;
                        }
                        // Blocks on .Result for both the request and the body read, so the calling
                        // thread waits for each page in turn.
                        System.Net.Http.HttpResponseMessage message = client.GetAsync(uri1, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                        string responseString = message.Content.ReadAsStringAsync().Result;
                        try
                        {
                            // A failed status is only logged; the body is still deserialized and
                            // its users, if any, are still added.
                            if (!message.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "enemerategetuser", message.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "enemerategetuser", responseString);
                            }
                        }
                        catch
                        {
                        }
                        // The whole response is deserialized as it is, so values that contain
                        // backslashes or escaped quotes are stored as they are.
                        root = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(responseString);
                        // Users are only buffered here; rows are built after the last page, so the
                        // status count reflects all pages fetched so far.
                        foreach (MailSuite.Support.GraphProperties.PropertyBag propertyBag in root.value)
                        {
                            try
                            {
                                userCollection.Add(propertyBag);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "enumerategetuser", ex.Message);
                            }
                        }
                        try
                        {
                            // The lambda captures userCollection itself, so the count shown is
                            // whatever the list holds when the dispatcher runs the action, which
                            // can be higher than when it was queued.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate(string.Format("Collected information for {0} users...", userCollection.Count));
                            }));
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillUserGrid - Loading Report ", ex.Message);
                        }
                    } while (!string.IsNullOrEmpty(root.nextPage));
                    // No DataTable rows are built when no users came back, so the check below
                    // skips the write and the grid refresh.
                    if (userCollection.Count > 0)
                    {
                        try
                        {
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate(string.Format("Writing collected information to database...", userCollection.Count));
                            }));
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillUserGrid - Loading Report ", ex.Message);
                        }
                        // Each user is handled in its own try, so a bad record is logged and
                        // skipped without losing the rest of the run.
                        foreach (MailSuite.Support.GraphProperties.PropertyBag graphData in userCollection)
                        {
                            try
                            {
                                DataRow rows = dataTable.NewRow();
                                rows["Display Name"] = graphData.displayName;
                                rows["Mail Address"] = graphData.userPrincipalName;
                                rows["Mail"] = graphData.mail;
                                rows["First Name"] = graphData.givenName;
                                rows["Last Name"] = graphData.surname;
                                // Stored as text because the column is untyped, so the enabled
                                // flag becomes its string form.
                                rows["User Enabled"] = graphData.accountEnabled;
                                rows["User Type"] = graphData.userType;
                                rows["Office"] = graphData.officeLocation;
                                rows["Department"] = graphData.department;
                                rows["Designation"] = graphData.jobTitle;
                                // A user counts as licensed when at least one license is assigned.
                                // A null or empty license list gives "No".
                                if(graphData.assignedLicenses != null && graphData.assignedLicenses.Count > 0)
                                {
                                    rows["Is Licensed"] = "Yes";
                                }
                                else
                                {
                                    rows["Is Licensed"] = "No";
                                }
                                rows["Mobile"] = graphData.mobilePhone;
                                rows["City"] = graphData.city;
                                rows["Country"] = graphData.country;
                                rows["Usage Location"] = graphData.usageLocation;
                                // Round-trip parsing keeps the kind given in the text; a trailing
                                // Z yields a UTC value. A null or malformed creation time throws,
                                // and the whole user is skipped by the catch below.
                                rows["Created Date"] = DateTime.Parse(graphData.createdDateTime, null, DateTimeStyles.RoundtripKind);
                                rows["Deleted Date"] = null;
                                try
                                {
                                    // A deleted time that fails to parse is swallowed here, so the
                                    // row is still added with the value set just above.
                                    if (graphData.deletedDateTime != null)
                                    {
                                        rows["Deleted Date"] = DateTime.Parse(graphData.deletedDateTime, null, DateTimeStyles.RoundtripKind);
                                    }
                                }
                                catch
                                {

                                }
                                // Every row of this run gets the same session index and timestamp,
                                // which lets FillUserGrid select exactly this run with its WHERE
                                // clause.
                                rows["Session Index"] = session;
                                rows["Current Date"] = thebear;
                                dataTable.Rows.Add(rows);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateGetUser", ex.Message);
                            }
                        }
                    }
                    // Only a non-empty result is written; when every user failed, the stored data
                    // and grid stay as they were.
                    if (dataTable.Rows.Count > 0)
                    {
                        WritetoDatabase(connection, dataTable, tabName);
                        // Only the four listed report names trigger a grid refresh. For any other
                        // name the data is written but nothing is displayed here.
                        if (ReportFullName == "List of Users")
                        {
                            // Passing doStart false with the fresh session and the timestamp just
                            // taken means FillUserGrid reads these rows. The data's age is near
                            // zero, so it fills the grid instead of collecting again.
                            FillUserGrid(false, session, thebear);
                        }
                        else if (ReportFullName == "List of Mailboxes")
                        {
                            FillMailboxesGrid(false, session, thebear);
                        }
                        else if (ReportFullName == "Recently added Users")
                        {
                            FillRecentUserGrid(false, session, thebear);
                        }
                        else if (ReportFullName == "Recently Deleted Users")
                        {
                            FillRecentDeletedUserGrid(false, session, thebear);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateGetUser - PsCredentials", ex.Message);
                }
                // The panel is left running when the run was cancelled, or when the caller (such
                // as FillUserGrid) stops it itself.
                if (doCheck && !isProcessEnded)
                {
                    LoadingPanelStop(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateGetUser", ex.Message);
            }
        }

        /// <summary>
        /// Fills the users grid from stored data, collecting fresh data first when needed. With
        /// doStart true, the newest stored session replaces sessionIndex. A session of -1 means no
        /// stored run, so EnumerateGetUser is called. Stored rows older than
        /// Valuestore.DataRetentionSettings days (measured from currentDate) also trigger a new
        /// collection. Otherwise the grid columns are rebuilt, the rows are bound and the last
        /// refresh time is shown. An empty session calls DataNotAvailable. doSkipOver skips all of
        /// this, but the loading panel is still stopped when doStart is true.
        /// </summary>
        public void FillUserGrid(bool doStart, int sessionIndex, DateTime currentDate)
        {
            if (!doSkipOver)
            {
                try
                {
                    // The status text is chosen when the dispatcher runs the action, so a
                    // cancellation that sets isProcessEnded in the meantime already shows
                    // "Cancellation in process...".
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    {
                        if (doStart)
                        {
                            objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                        }
                        else
                        {
                            if (isProcessEnded)
                            {
                                objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                            }
                            else
                            {
                                objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                            }
                        }
                    }));
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillUserGrid - Loading Report ", ex.Message);
                }
                try
                {
                    // Must match the table EnumerateGetUser writes to.
                    string tabName = "GetUser_tbl_1";
                    // The field is replaced on every call. The dispatcher action below reads it
                    // when it runs, not when it is queued.
                    grdUserTable = new DataTable();

                    // Database Settings
                    SPOnlineReporter.DatabaseSettings objDbSetting = new SPOnlineReporter.DatabaseSettings();

                    string logFilePath2 = MailSuite.Support.Common.getLogFOlder();
                    string configFilePath3 = string.Format("{0}\\{1}\\{2}.XML", logFilePath2, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                    string serverName = string.Empty; string databaseName = string.Empty; string password = string.Empty; Int16 integartedSecurity = 0; Int16 dbType = 0;

                    // Same settings file and connection lookup as EnumerateGetUser; dbType 0, 1 or
                    // 2 selects OleDb, SqlClient or SQLite.
                    Object connection = objDbSetting.GetSqlServerSettingsFromXML(configFilePath3, ref integartedSecurity, ref serverName, ref databaseName, ref password, ref dbType, Valuestore.TenantName);

                    // Starts empty so that a skipped or failed query leaves sessionIndex
                    // unchanged.
                    object banana = "";

                    try
                    {
                        // Only a starting call asks the database for the latest session; follow-up
                        // calls from EnumerateGetUser already pass the session they just wrote.
                        if (doStart)
                        {
                            if (dbType == 0)
                            {
                                System.Data.OleDb.OleDbConnection cnn = (System.Data.OleDb.OleDbConnection)connection;

                                System.Data.SqlClient.SqlConnection cnn1 = new System.Data.SqlClient.SqlConnection();

                                using (System.Data.OleDb.OleDbCommand command = new System.Data.OleDb.OleDbCommand("select MAX([Session Index]) from " + tabName, cnn))
                                {
                                    banana = command.ExecuteScalar();
                                }
                            }
                            else if (dbType == 1)
                            {
                                System.Data.SqlClient.SqlConnection cnn = (System.Data.SqlClient.SqlConnection)connection;

                                System.Data.OleDb.OleDbConnection cnn1 = new System.Data.OleDb.OleDbConnection();

                                using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + tabName, cnn))
                                {
                                    banana = command.ExecuteScalar();
                                }
                            }
                            else if (dbType == 2)
                            {
                                System.Data.SQLite.SQLiteConnection cnn = (System.Data.SQLite.SQLiteConnection)connection;
                                System.Data.OleDb.OleDbConnection cnn1 = new System.Data.OleDb.OleDbConnection();
                                using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + tabName, cnn))
                                {
                                    banana = command.ExecuteScalar();
                                }
                            }
                            // An empty table returns DBNull, which prints as empty, so the
                            // caller's sessionIndex is kept. A caller passing -1 on an empty table
                            // therefore reaches the collection branch below.
                            if (!string.IsNullOrEmpty(banana.ToString()))
                            {
                                sessionIndex = int.Parse(banana.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On a first run the SQL Server or SQLite table does not exist yet, so the
                        // MAX query fails here. The table is created next and sessionIndex stays
                        // as passed.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillTopDistributionGroup", ex.Message);
                    }

                    // Create database table when not found
                    if (dbType == 1)
                    {
                        System.Data.SqlClient.SqlConnection cnn = (System.Data.SqlClient.SqlConnection)connection;

                        System.Data.OleDb.OleDbConnection cnn1 = new System.Data.OleDb.OleDbConnection();
                        System.Data.SQLite.SQLiteConnection cnn2 = new System.Data.SQLite.SQLiteConnection();
                        // Table creation happens only for SQL Server and SQLite; for dbType 0 the
                        // table must already exist.
                        if (!DoesTableExistInDatabase(tabName, cnn, cnn1, cnn2, 1))
                        {
                            // All text columns are nvarchar(max), and the two dates plus Current
                            // Date are datetime, matching the DataTable built in EnumerateGetUser.
                            using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(string.Format("create table [{0}] ([Display Name] nvarchar(max), [Mail Address] nvarchar(max), [Mail] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User Enabled] nvarchar(max), [User Type] nvarchar(max), [Office] nvarchar(max), [Department] nvarchar(max), [Designation] nvarchar(max), [Is Licensed] nvarchar(max), [Mobile] nvarchar(max), [City] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Deleted Date] datetime,  [Session Index] int, [Current Date] datetime)", tabName), cnn))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (dbType == 2)
                    {
                        System.Data.SqlClient.SqlConnection cnn = new System.Data.SqlClient.SqlConnection();
                        System.Data.OleDb.OleDbConnection cnn1 = new System.Data.OleDb.OleDbConnection();
                        System.Data.SQLite.SQLiteConnection cnn2 = (System.Data.SQLite.SQLiteConnection)connection;
                        // Same check and schema as the SQL Server branch, using SQLite's nvarchar
                        // without a length.
                        if (!DoesTableExistInDatabase(tabName, cnn, cnn1, cnn2, dbType))
                        {
                            using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(string.Format("create table [{0}] ([Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar, [First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar, [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar, [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", tabName), cnn2))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    // -1 here means no stored session was found, so the else branch collects fresh
                    // data instead of reading.
                    if (sessionIndex != -1)
                    {
                        if (dbType == 0)
                        {
                            System.Data.OleDb.OleDbConnection cnn = (System.Data.OleDb.OleDbConnection)connection;
                            // Reads 15 columns for the chosen session only. Mail, Deleted Date,
                            // Session Index and Current Date are stored but not shown in this
                            // grid.
                            using (System.Data.OleDb.OleDbCommand command = new System.Data.OleDb.OleDbCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from " + tabName + " where [Session Index] = " + sessionIndex, cnn))
                            {
                                using (System.Data.OleDb.OleDbDataAdapter adp = new System.Data.OleDb.OleDbDataAdapter(command))
                                {
                                    adp.Fill(grdUserTable);
                                }
                            }
                        }
                        else if (dbType == 1)
                        {
                            System.Data.SqlClient.SqlConnection cnn = (System.Data.SqlClient.SqlConnection)connection;
                            using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from " + tabName + " where [Session Index] = " + sessionIndex, cnn))
                            {
                                using (System.Data.SqlClient.SqlDataAdapter adp = new System.Data.SqlClient.SqlDataAdapter(command))
                                {
                                    adp.Fill(grdUserTable);
                                }
                            }
                        }
                        else if (dbType == 2)
                        {
                            System.Data.SQLite.SQLiteConnection cnn = (System.Data.SQLite.SQLiteConnection)connection;
                            using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from " + tabName + " where [Session Index] = " + sessionIndex, cnn))
                            {
                                using (System.Data.SQLite.SQLiteDataAdapter adp = new System.Data.SQLite.SQLiteDataAdapter(command))
                                {
                                    adp.Fill(grdUserTable);
                                }
                            }
                        }
                        // Stored rows are read for every provider. When the session has none,
                        // the report shows that no data is available.
                        if (grdUserTable.Rows.Count != 0)
                        {
                            // Export and email are enabled whenever the session has rows, even on
                            // the path below that recollects because the data is too old.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                btnExport.IsEnabled = btnEmail.IsEnabled = true;
                            }));

                            // Freshness is judged from currentDate as passed by the caller, not
                            // from the stored Current Date. For example, data 3 days old with a
                            // retention of 7 is shown, while a retention of 2 triggers a new
                            // collection.
                            if ((DateTime.Now - currentDate).TotalDays < Valuestore.DataRetentionSettings)
                            {
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                                    {
                                        // Columns are cleared and rebuilt on every fill, so no
                                        // columns from an earlier table remain.
                                        grdUser.Columns.Clear();

                                        grdUser.ItemsSource = null;

                                        if (grdUserTable.Rows.Count != 0)
                                        {
                                            // One text column per DataTable column, with the
                                            // column name used as both header and binding path.
                                            foreach (DataColumn preReformatted in grdUserTable.Columns)
                                            {
                                                try
                                                {
                                                    DataGridTextColumn displayName = new DataGridTextColumn();
                                                    displayName.Header = preReformatted.ColumnName;
                                                    displayName.Binding = new Binding(preReformatted.ColumnName);
                                                    // Sized to content but held between 150 and 300
                                                    // pixels, so long values wrap inside the cell
                                                    // instead of widening the grid.
                                                    displayName.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                                    displayName.MaxWidth = 300;
                                                    displayName.MinWidth = 150;

                                                    // Wrapping is set for both display and edit mode, so
                                                    // a long value keeps the same layout when a cell is
                                                    // edited.
                                                    Style cellWrap = new Style(typeof(TextBlock));
                                                    cellWrap.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                    displayName.ElementStyle = cellWrap;

                                                    Style inlineEditWrap = new Style(typeof(TextBox));
                                                    inlineEditWrap.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                    displayName.EditingElementStyle = inlineEditWrap;

                                                    grdUser.Columns.Add(displayName);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "filltopdistributiongroup", ex.Message);
                                                }
                                            }
                                        }

                                        // Binding the default view lets the grid sort and filter
                                        // without changing grdUserTable itself.
                                        System.Data.DataView dv = grdUserTable.DefaultView;

                                        grdUser.ItemsSource = dv;
                                        grdUser.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                                        // The heading is fixed to "List of Users" regardless of
                                        // which report reached this method.
                                        lblNumDays1.Content = "List of Users";
                                        try
                                        {
                                            Object obt = null;
                                            if (dbType == 0)
                                            {
                                                System.Data.OleDb.OleDbConnection cnn = (System.Data.OleDb.OleDbConnection)connection;

                                                System.Data.SqlClient.SqlConnection cnn1 = new System.Data.SqlClient.SqlConnection();

                                                // Runs inside the dispatcher action on the shared
                                                // connection. It takes the latest Current Date
                                                // across the whole table, not just the displayed
                                                // session.
                                                using (System.Data.OleDb.OleDbCommand command = new System.Data.OleDb.OleDbCommand("select MAX([Current Date]) from " + tabName, cnn))
                                                {
                                                    obt = command.ExecuteScalar();
                                                }
                                            }
                                            else if (dbType == 1)
                                            {
                                                System.Data.SqlClient.SqlConnection cnn = (System.Data.SqlClient.SqlConnection)connection;

                                                System.Data.OleDb.OleDbConnection cnn1 = new System.Data.OleDb.OleDbConnection();

                                                using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("select MAX([Current Date]) from " + tabName, cnn))
                                                {
                                                    obt = command.ExecuteScalar();
                                                }
                                            }
                                            else if (dbType == 2)
                                            {
                                                System.Data.SQLite.SQLiteConnection cnn = (System.Data.SQLite.SQLiteConnection)connection;
                                                System.Data.OleDb.OleDbConnection cnn1 = new System.Data.OleDb.OleDbConnection();
                                                using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand("select MAX([Current Date]) from " + tabName, cnn))
                                                {
                                                    obt = command.ExecuteScalar();
                                                }
                                            }
                                            // An empty table yields DBNull, which prints as empty,
                                            // so the refresh label is left blank. Otherwise the
                                            // stored value is parsed with the current culture and
                                            // shown again as text.
                                            if (!string.IsNullOrEmpty(obt.ToString()))
                                            {
                                                obt = DateTime.Parse(obt.ToString());
                                            }
                                            lblChartRefreshText.Text = obt.ToString();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillUserGrid", ex.Message);
                                        }
                                    }));
                            }
                            else
                            {
                                // The stored data is older than the retention window. Passing
                                // doCheck false means this method, not EnumerateGetUser, stops the
                                // loading panel afterwards.
                                EnumerateGetUser(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false, false);
                            }
                        }
                        else
                        {
                            // The session index exists but its query returned no rows.
                            DataNotAvailable();
                        }
                    }
                    else
                    {
                        // No stored session was found, so a new collection runs. It fills the grid
                        // again through its callback when ReportFullName is "List of Users".
                        EnumerateGetUser(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false, false);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillUserGrid - End", ex.Message);
                }
            }
            // Runs even when doSkipOver skipped the work above, so a starting call always releases
            // the loading panel.
            if (doStart)
            {
                LoadingPanelStop(true);
            }
        }
        
    }
}
