/*
 * Loads a stored top-ten list of distribution groups ranked by member count and shows it in a WPF
 * grid and bar chart, or calls EnumerateTopDistributionGroup when no session is usable or the
 * stored data is older than the retention setting. The database work runs on the calling thread.
 * The control updates go through the Dispatcher, so grdTable is the state shared between the query
 * code and the UI delegates that bind it. The numeric dbType picks the provider: 0 is OleDb, 1 is
 * SQL Server and 2 is SQLite, and each query is repeated once per provider. The class also holds
 * helpers for hex decoding, recursive Exchange folder listing, certificate and redirect callbacks,
 * proxy setup, and a row-by-row parameterized insert of a DataTable.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportOne.xaml
    /// </summary>
    public partial class ChartingReportOne : UserControl
    {
        /// <summary>
        /// Caller passes doStart to let the latest stored session override sessionIndex;
        /// sessionIndex -1 means there is no stored session to show. currentDate is the time the
        /// stored data was gathered and is compared against the retention window in days. The
        /// loading panel is stopped here only when doStart is true.
        /// </summary>
        public void FillTopDistributionGroup(bool doStart, int sessionIndex, DateTime currentDate)
        {
            try
            {
                // The status text is posted asynchronously, so it may appear after the database
                // work below has started. A start request takes priority over the cancellation
                // flag when choosing the message.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    if (doStart)
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                    }
                    else if (isProcessEnded == true)
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                    }
                    else
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                    }

                }));
            }
            catch(Exception x)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillTopDistributionGroup - Loading Data ", x.Message);
            }

            // This second try is separate from the status try above, so a failed status post never
            // stops the data load.
            try
            {
                string tabName = "GetDistributionGroup_tbl_3";
                // Invoke is synchronous here, so the grid is detached from its view before
                // grdTable's rows are cleared on this thread. Clearing rows while the grid was
                // still bound to the table would touch a bound collection from a non-UI thread.
                this.Dispatcher.Invoke(new Action(() => grdReportOne.ItemsSource = null));
                grdTable.Rows.Clear();

                //Get SQL SERVER CONNECTION           
                SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                string folder = Common.getLogFOlder();
                // The settings file is read from a fixed subfolder of the log folder, giving a
                // path of the form folder\subfolder\ServerSettings.XML.
                string mPath = string.Format("{0}\\{1}\\{2}.XML", folder, @"Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string datasource = string.Empty;
                string uid = string.Empty;
                string pwd = string.Empty;
                short port = 0;
                short dbType = 0;
                // Besides returning an open-or-usable connection object, this call fills dbType
                // through ref. dbType decides every cast below: a mismatch between the returned
                // object and dbType makes the cast throw and lands in the outer catch.
                object connection = dbSettings.GetSqlServerSettingsFromXML(mPath, ref port, ref datasource, ref uid, ref pwd, ref dbType, Valuestore.TenantName);

                var result = "";
                try
                {
                    // Only a start request replaces the caller's sessionIndex with the highest
                    // stored one. A missing table throws, is logged, and leaves sessionIndex
                    // unchanged.
                    if (doStart)
                    {
                        // Get Session Index
                        if (dbType == 0)
                        {
                            OleDbConnection dbConn = (OleDbConnection)connection;
                            SqlConnection dummyVar = new SqlConnection();
                            using (OleDbCommand cmd = new OleDbCommand(@"select MAX([Session Index]) from " + tabName, dbConn))
                            {
                                result = cmd.ExecuteScalar().ToString();
                            }
                        }
                        else if (dbType == 1)
                        {
                            SqlConnection dbConn = (SqlConnection)connection;
                            OleDbConnection dummyVar = new OleDbConnection();
                            using (SqlCommand cmd = new SqlCommand(@"select MAX([Session Index]) from " + tabName, dbConn))
                            {
                                result = cmd.ExecuteScalar().ToString();
                            }
                        }
                        else if (dbType == 2)
                        {
                            SQLiteConnection dbConn = (SQLiteConnection)connection;
                            OleDbConnection dummyVar = new OleDbConnection();
                            using (SQLiteCommand cmd = new SQLiteCommand(@"select MAX([Session Index]) from " + tabName, dbConn))
                            {
                                result = cmd.ExecuteScalar().ToString();
                            }
                        }
                        // On an empty table MAX returns DBNull, whose ToString is an empty string,
                        // so sessionIndex keeps the caller's value, for example -1, which later
                        // leads to a fresh enumeration.
                        if (!string.IsNullOrEmpty(result))
                        {
                            sessionIndex = int.Parse(result);
                        }
                    }
                }
                catch (Exception x)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillTopDistributionGroup", x.Message);
                }

                // The table is created only for SQL Server and SQLite. For OleDb it must already
                // exist. SQL Server gets nvarchar(max) columns while SQLite gets plain nvarchar,
                // but both layouts have the same column names, which the select and the chart code
                // below rely on.
                if (dbType == 1)
                {
                    SqlConnection dbConn = (SqlConnection)connection;
                    OleDbConnection dummyVar = new OleDbConnection();
                    SQLiteConnection dummyVar1 = new SQLiteConnection();
                    if (DoesTableExistInDatabase(tabName, dbConn, dummyVar, dummyVar1, dbType) == false)
                    {
                        using (SqlCommand cmd = new SqlCommand(string.Format("create table [{0}] ([Id] nvarchar(max), [Deleted DateTime] nvarchar(max), [Classification] nvarchar(max), [Created Date] datetime, [Description] nvarchar(max), [Display Name] nvarchar(max), [Group Type] nvarchar(max), [Mail Address] nvarchar(max), [Mail Enabled] nvarchar(max), [Mail NickName] nvarchar(max), [Security Enabled] nvarchar(max), [Visibility] nvarchar(max), [Member Count] int, [Session Index] int, [Current Date] datetime)", tabName), dbConn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection dummyVar = new SqlConnection();
                    OleDbConnection oleDB = new OleDbConnection();
                    SQLiteConnection sqlDb = (SQLiteConnection)connection;
                    if (DoesTableExistInDatabase(tabName, dummyVar, oleDB, sqlDb, dbType) == false)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(string.Format("create table [{0}] ([Id] nvarchar, [Deleted DateTime] nvarchar, [Classification] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Mail NickName] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Member Count] int, [Session Index] int, [Current Date] datetime)", tabName), sqlDb))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // With a known session, only that session's rows are read. Otherwise there is
                // nothing stored to show and enumeration is started instead.
                if (sessionIndex != -1)
                {                    
                    if (dbType == 1)
                    {
                        SqlConnection dbConn = (SqlConnection)connection;
                        // SQL Server and OleDb limit the result with Top 10, while SQLite needs
                        // limit 10 at the end. All three sort by member count descending, so the
                        // grid gets the largest groups first.
                        using (SqlCommand cmd = new SqlCommand(@"select Top 10 [Display Name], [Mail Address], [Member Count], [Group Type], [Created Date] from " + tabName + @" where [Session Index] = " + sessionIndex + " order by [Member Count] desc ", dbConn))
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                            {
                                da.Fill(grdTable);
                            }
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection dbConn = (SQLiteConnection)connection;
                        using (SQLiteCommand cmd = new SQLiteCommand(@"select [Display Name], [Mail Address], [Member Count], [Group Type], [Created Date] from " + tabName + @" where [Session Index] = " + sessionIndex + " order by [Member Count] desc limit 10 ", dbConn))
                        {
                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                            {
                                da.Fill(grdTable);
                            }
                        }
                    }
                    else if (dbType == 0)
                    {
                        OleDbConnection dbConn = (OleDbConnection)connection;
                        using (OleDbCommand cmd = new OleDbCommand(@"select Top 10 [Display Name], [Mail Address], [Member Count], [Group Type], [Created Date] from " + tabName + @" where [Session Index] = " + sessionIndex + " order by [Member Count] desc ", dbConn))
                        {
                            using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                            {
                                da.Fill(grdTable);
                            }
                        }
                    }
                    // An empty result for a valid session goes to DataNotAvailable instead of
                    // enumeration. Export and email are enabled as soon as rows exist, even when
                    // the data turns out to be too old to display.
                    if (grdTable.Rows.Count != 0)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                        {
                            btnExport.IsEnabled = true;
                            btnEmail.IsEnabled = true;
                        }));

                        // The age is measured in days against the retention setting. For example,
                        // data gathered 3 days ago with a setting of 7 gives 3 < 7 and is shown.
                        // Data gathered 10 days ago is not shown, and enumeration runs instead.
                        if ((DateTime.Now - currentDate).TotalDays < Valuestore.DataRetentionSettings)
                        {
                            // Everything in this delegate touches controls, so it runs on the UI
                            // thread after the method may already have moved on. It reads grdTable
                            // at that later time.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                            {
                                chartMailSender.Series.Clear();
                                chartMailSender.Axes.Clear();

                                // Columns are rebuilt from grdTable on every load, so the grid
                                // always matches the five selected fields. The old chart series
                                // and axes are cleared first so repeated loads do not stack.
                                grdReportOne.Columns.Clear();
                                grdReportOne.ItemsSource = null;
                                if (grdTable.Rows.Count != 0)
                                {
                                    foreach (DataColumn col in grdTable.Columns)
                                    {
                                        try
                                        {
                                            System.Windows.Controls.DataGridTextColumn c = new System.Windows.Controls.DataGridTextColumn();
                                            c.Header = col.ColumnName;
                                            c.Binding = new System.Windows.Data.Binding(col.ColumnName);
                                            // Each column sizes to its cells but stays between 150
                                            // and 300 pixels wide. Wrapping styles on both the
                                            // display TextBlock and the editing TextBox let long
                                            // names grow in height instead of width.
                                            c.Width = new System.Windows.Controls.DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            c.MaxWidth = 300;
                                            c.MinWidth = 150;
                                            Style test = new Style(typeof(System.Windows.Controls.TextBlock));
                                            test.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            c.ElementStyle = test;
                                            Style objStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            objStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            c.EditingElementStyle = objStyle;
                                            grdReportOne.Columns.Add(c);

                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "filltopdistributiongroup", ex.Message);
                                        }
                                    }
                                }

                                // Binding the table's DefaultView lets the grid follow grdTable
                                // directly, in the descending order the query produced.
                                System.Data.DataView view = grdTable.DefaultView;
                                grdReportOne.ItemsSource = view;

                                System.Data.DataTable distinctValues = view.ToTable(true, "Display Name", "Member Count");


                                // Transfer data to Bar Chart 
                                List<KeyValuePair<string, double>> UsersList = new List<KeyValuePair<string, double>>();
                                foreach (DataRow dtr in grdTable.Rows)
                                {
                                    UsersList.Add(new KeyValuePair<string, double>(dtr["Display Name"].ToString(), Convert.ToDouble(dtr["Member Count"])));
                                }

                                var barSeries = new System.Windows.Controls.DataVisualization.Charting.BarSeries();
                                barSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                                barSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                                // The chart list is re-sorted ascending by member count, the
                                // reverse of the grid order. Group names go on the category Y axis
                                // and counts go on the linear X axis.
                                barSeries.ItemsSource = UsersList.OrderBy(pair => pair.Value).ToList();
                                barSeries.LegendItemStyle = (Style)grdMailActive.Resources["LegendItemStyle1"];
                                barSeries.DataPointStyle = (Style)grdMailActive.Resources["BarChartDataStylePoint"];
                                this.chartMailSender.Series.Add(barSeries);
                                this.chartMailSender.Title = "Top Distribution Groups by Member Count";
                                // Legend items are cleared on the first series, the only one added
                                // above, because a single series needs no legend.
                                this.chartMailSender.Series.First().LegendItems.Clear();
                                this.chartMailSender.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.LinearAxis { Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X, Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Bottom, Title = Environment.NewLine + "Member Count", TitleStyle = (Style)grdMailActive.Resources["LinearAxisXStyle"], ShowGridLines = true });
                                this.chartMailSender.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.CategoryAxis { Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y, Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Left, Title = Environment.NewLine + "Groups", TitleStyle = (Style)grdMailActive.Resources["LinearAxisXStyle"] });

                                try
                                {
                                    // The refresh label shows the newest Current Date in the whole
                                    // table, not only in the displayed session.
                                    var idVal = null as object;
                                    if (dbType == 0)
                                    {
                                        OleDbConnection dbConn = (OleDbConnection)connection;
                                        SqlConnection dummyVar = new SqlConnection();
                                        using (OleDbCommand cmd = new OleDbCommand(@"select MAX([Current Date]) from " + tabName, dbConn))
                                        {
                                            idVal = cmd.ExecuteScalar();
                                        }
                                    }
                                    else if (dbType == 1)
                                    {
                                        SqlConnection dbConn = (SqlConnection)connection;
                                        OleDbConnection dummyVar = new OleDbConnection();
                                        using (SqlCommand cmd = new SqlCommand(@"select MAX([Current Date]) from " + tabName, dbConn))
                                        {
                                            idVal = cmd.ExecuteScalar();
                                        }
                                    }
                                    else if(dbType == 2)
                                    {
                                        SQLiteConnection dbConn = (SQLiteConnection)connection;
                                        OleDbConnection dummyVar = new OleDbConnection();
                                        using (SQLiteCommand cmd = new SQLiteCommand(@"select MAX([Current Date]) from " + tabName, dbConn))
                                        {
                                            idVal = cmd.ExecuteScalar();
                                        }
                                    }
                                    // An empty table yields DBNull, whose ToString is empty, so
                                    // the label is left blank instead of parsing. A stored value
                                    // is parsed and shown again in the current culture's date
                                    // format.
                                    if (!string.IsNullOrEmpty(idVal.ToString()))
                                    {
                                        idVal = DateTime.Parse(idVal.ToString());
                                    }
                                    lblChartRefreshText.Text = idVal.ToString();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailCountChart", ex.Message);
                                }
                            }));
                        }
                        else
                        {
                            //Enumerate fresh data
                            EnumerateTopDistributionGroup(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false);
                        }
                    }
                    else
                    {
                        DataNotAvailable(dbType);
                    }
                }
                else
                {
                    //Enumerate fresh data
                    EnumerateTopDistributionGroup(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false);
                }
                // Stopping the loading panel is tied to doStart, so a call without doStart leaves
                // the panel state to whoever started it.
                if (doStart)
                    LoadingPanelStop();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillTopDistributionGroups - End", ex.Message);
            }           
        }

        /// <summary>
        /// Reads two characters at a time as one base-16 byte. For example, "0A1F" becomes {0x0A,
        /// 0x1F}.
        /// </summary>
        internal static byte[] HexStringToByteArray(String HexString)
        {
            // The output holds Length / 2 bytes, so the input length must be even. With an odd
            // length, the last Substring call runs past the end and throws.
            byte[] bytes = new byte[HexString.Length / 2];
            for (int i = 0; i < HexString.Length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
            }

            return bytes;
        }

        #region Private Methods

        /// <summary>
        /// Gets the sub folders.
        /// </summary>
        /// <param name="subFolder">The sub folder.</param>
        /// <param name="filteredCollection">The filtered collection.</param>
        private Collection<Folder> GetSubFOlders(Folder subFolder, Collection<Folder> filteredCollection)
        {
            try
            {
                // Walks the folder tree depth first, adding each folder before its children into
                // the caller's collection. That same collection is returned, so the caller's
                // instance is filled in place.
                FolderView view = new FolderView(int.MaxValue);

                //Get the sub folders of the parent folder
                Collection<Folder> folders = subFolder.FindFolders(view).Folders;

                //Iterate the folders and add to the filtrered collection
                foreach (Folder objSubFolder in folders)
                {
                    // A failure on one child folder is logged and the loop continues with its
                    // siblings, so one unreadable folder drops only its own subtree.
                    try
                    {
                        filteredCollection.Add(objSubFolder);

                        //Check if the folder has sub folders
                        if (objSubFolder.FindFolders(view).TotalCount > 0)
                        {
                            // Recursion happens only when a TotalCount query reports children. The
                            // children are then fetched again inside the recursive call.
                            this.GetSubFOlders(objSubFolder, filteredCollection);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSubFOlders_foreach", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSubFOlders", ex.Message);
            }
            return filteredCollection;
        }


        /// <summary>
        /// TLS certificate callback: the connection is accepted only when the policy check reports
        /// no errors at all.
        /// </summary>
        private Boolean Validate(Object sender, X509Certificate cert,
             X509Chain chain,
             SslPolicyErrors ssPolicy)
        {
            return ssPolicy == SslPolicyErrors.None;
        }

        private static bool RedirectionUrlValidationCallback(String redirectionUrl)
        {
            return true;
        }

        /// <summary>
        /// Reads the system default proxy. When it has an address, the process-wide
        /// WebRequest.DefaultWebProxy is replaced with a copy carrying the current user's network
        /// credentials, which affects every later WebRequest.
        /// </summary>
        internal static WebProxy setProxy()
        {
            WebProxy px = WebProxy.GetDefaultProxy();
            try
            {
                if (px.Address != null)
                {
                    px.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = new WebProxy(px.Address, px.BypassProxyOnLocal, px.BypassList, px.Credentials);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "setProxy()", ex.Message);
            }
            // The proxy from GetDefaultProxy is returned either way. It carries default
            // credentials only when an address was found.
            return px;
        }

        /// <summary>
        /// Writes to Database.
        /// </summary>
        /// <param name="connection">The connection</param>
        private void WritetoDatabase(object connection, DataTable publicFolderTable, string tblName)
        {
            // Writing records to Database
            try
            {
                // The provider is chosen from the connection's ToString, which for a SqlConnection
                // contains its type name. Any other object is cast to SQLiteConnection, and a
                // wrong type throws into the outer catch.
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection conn = (SqlConnection)connection;
                    try
                    {
                        // Each row gets its own INSERT, so the column list is rebuilt per row.
                        // Because the try sits outside the loop, one failing insert stops all
                        // later rows, while rows already written remain.
                        foreach (DataRow row in publicFolderTable.Rows)
                        {
                            List<object> values = new List<object>();
                            StringBuilder sql = new StringBuilder();
                            sql.Append(string.Format("INSERT INTO [{0}] ", tblName));

                            // note that primary key is not inserted.
                            sql.Append("(");
                            foreach (DataColumn column in publicFolderTable.Columns)
                            {
                                try
                                {
                                    sql.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
                                }
                            }
                            // This removes the last comma but keeps its trailing space. For
                            // example, "([a], [b], " becomes "([a], [b] ", and the closing
                            // parenthesis follows it.
                            sql.Remove(sql.Length - 2, 1);
                            sql.Append(")");

                            sql.Append(" VALUES (");

                            foreach (DataColumn column in publicFolderTable.Columns)
                            {
                                // Values are taken as strings, and empty strings become DBNull.
                                // This means an empty text field is stored as NULL rather than as
                                // an empty value.
                                var value = row[column.ColumnName].ToString();
                                if (value == "")
                                    value = null;
                                // DateTime columns are parsed with the current culture and then
                                // rewritten in the fixed invariant pattern MM/dd/yyyy HH:mm:ss, so
                                // the stored text does not depend on the machine's regional
                                // settings.
                                if (column.DataType.FullName == "System.DateTime")
                                {
                                    if (value != null)
                                    {
                                        value = Convert.ToDateTime(value, System.Globalization.CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    else
                                        value = null;
                                }
                                // Placeholder names come from the running count of values, so @p0,
                                // @p1 and so on line up with the parameters added below by the
                                // same index.
                                sql.Append(string.Format("@p{0}, ", values.Count));
                                values.Add(value == null ? (object)DBNull.Value : value);
                            }
                            sql.Remove(sql.Length - 2, 1);
                            sql.Append(")");

                            using (SqlCommand cmd = new SqlCommand(sql.ToString(), conn))
                            {
                                for (int i = 0; i < values.Count; i++)
                                {
                                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "writetodatabase", ex.Message);
                    }
                }
                else
                {
                    SQLiteConnection conn = (SQLiteConnection)connection;
                    try
                    {
                        // This branch mirrors the SQL Server one but sends the statement through
                        // SQLite. It uses the same per-row build and the same
                        // stop-on-first-failure behaviour.
                        foreach (DataRow row in publicFolderTable.Rows)
                        {
                            List<object> values = new List<object>();
                            StringBuilder sql = new StringBuilder();
                            sql.Append(string.Format("INSERT INTO [{0}] ", tblName));

                            // note that primary key is not inserted.
                            sql.Append("(");
                            foreach (DataColumn column in publicFolderTable.Columns)
                            {
                                try
                                {
                                    sql.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
                                }
                            }
                            sql.Remove(sql.Length - 2, 1);
                            sql.Append(")");

                            sql.Append(" VALUES (");

                            foreach (DataColumn column in publicFolderTable.Columns)
                            {
                                var value = row[column.ColumnName].ToString();
                                if (value == "")
                                    value = null;
                                if (column.DataType.FullName == "System.DateTime")
                                {
                                    if (value != null)
                                    {
                                        value = Convert.ToDateTime(value, System.Globalization.CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                }
                                sql.Append(string.Format("@p{0}, ", values.Count));
                                values.Add(value == null ? (object)DBNull.Value : value);
                            }
                            sql.Remove(sql.Length - 2, 1);
                            sql.Append(")");
                            var sQuery = sql.ToString();
                            // A table or column name that already carries brackets would appear as
                            // [[name]] after wrapping. These replacements collapse that back to
                            // [name] in the SQL text; parameter values are not part of that text.
                            if (sQuery.ToLower().Contains("[["))
                            {
                                sQuery = sQuery.Replace("[[", "[");
                            }
                            if (sQuery.ToLower().Contains("]]"))
                            {
                                sQuery = sQuery.Replace("]]", "]");
                            }
                            // Parameters are bound by the same @p index used when building the
                            // VALUES list, so the values never enter the SQL text itself.
                            using (SQLiteCommand cmd = new SQLiteCommand(sQuery, conn))
                            {
                                for (int i = 0; i < values.Count; i++)
                                {
                                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "writetodatabase", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
            }
        }
        #endregion
    }
}
