/*
 * Builds a WPF report view in code and fills its parts from report tables and a settings-selected
 * database. Choosing a day count in the filter combo box computes a cutoff date, counts inactive
 * and total users for the latest session through an OleDb, SQL Server or SQLite connection, and
 * redraws the chart as a single active/inactive pie series. Three summary builders each reduce a
 * report table to a two-column label/value table naming the rows with the largest and smallest
 * value of one numeric column. The export and email handlers copy the displayed table, trim its
 * columns and hand it to a dialog together with the chart. The run button maps the current report
 * key to a process code and starts a status updater that the collecting-status step later reports
 * through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.IO;
using System.Net;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using SPOnlineReporter;
using MailSuite.Support;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Controls.DataVisualization.Charting;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using System.Globalization;
using System.Data.SQLite;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportThree
    /// </summary>
    public partial class ChartingReportThree : UserControl
    {
        public static Microsoft.SharePoint.Client.ClientContext context = null;
#pragma warning disable 169, 414
        private static CookieCollection cookies = null;
        private static string defaultText = string.Empty;
#pragma warning restore 169, 414

        /// <summary>
        /// InitializeComponent: Builds the report layout and hooks up its events.
        /// </summary>
        public void InitializeComponent()
        {
            if (isDataLoaded)
                return;

            isDataLoaded = true;

            ChartLayoutGrid = new Grid();
            contentGrid = new Grid();

            exportButton = new Button();
            exportButton.Click += new RoutedEventHandler(OnExportClick);

            emailButton = new Button();
            emailButton.Click += new RoutedEventHandler(OnEmailClick);

            exportButton2 = new Button();
            exportButton2.Click += new RoutedEventHandler(OnRunButtonClick);

            headerText = new TextBlock();
            RefreshedLabel = new TextBlock();
            PeriodLabel = new Label();

            FilterComboBox = new ComboBox();
            FilterComboBox.SelectionChanged += new SelectionChangedEventHandler(OnDaysSelectionChanged);

            reportChart = new Chart();
            chartPanel = new StackPanel();
            captionText = new TextBlock();

            Hyperlink showItemsLink = new Hyperlink();
            showItemsLink.Click += new RoutedEventHandler(OnShowItemsClick);
            captionText.Inlines.Add(showItemsLink);

            LegendListView = new ListView();
            detailGrid = new Grid();
            dateLabel = new Label();
            filterPanel = new StackPanel();
            columnsLabel = new Label();
            ColumnSelector = new ComboBox();

            applyButton = new Button();
            applyButton.Click += new RoutedEventHandler(OnApplyClick);

            buttonPanel = new StackPanel();
            ReceiverDataGrid = new DataGrid();

            UIElement[] headerItems = { exportButton, emailButton, exportButton2, headerText, RefreshedLabel, PeriodLabel, FilterComboBox };
            for (int index = 0; index < headerItems.Length; index++)
            {
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetColumn(headerItems[index], index);
                contentGrid.Children.Add(headerItems[index]);
            }

            chartPanel.Children.Add(captionText);
            chartPanel.Children.Add(LegendListView);

            filterPanel.Orientation = Orientation.Horizontal;
            filterPanel.Children.Add(columnsLabel);
            filterPanel.Children.Add(ColumnSelector);
            filterPanel.Children.Add(applyButton);

            UIElement[] detailItems = { dateLabel, filterPanel, buttonPanel, ReceiverDataGrid };
            for (int index = 0; index < detailItems.Length; index++)
            {
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = index == detailItems.Length - 1 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
                Grid.SetRow(detailItems[index], index);
                detailGrid.Children.Add(detailItems[index]);
            }

            UIElement[] layoutItems = { contentGrid, reportChart, chartPanel, detailGrid };
            for (int index = 0; index < layoutItems.Length; index++)
            {
                ChartLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = (index == 1 || index == 3) ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
                Grid.SetRow(layoutItems[index], index);
                ChartLayoutGrid.Children.Add(layoutItems[index]);
            }

            Content = ChartLayoutGrid;
        }

        #region SummaryDataTable

        /// <summary>
        /// BuildAttachmentSizeSummary: Find the greatest value from Sender and smallest value from sender mails Attachment.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>

        private DataTable BuildAttachmentSizeSummary(DataTable dt)
        {
            // Created before the try so a table is always returned: on an early failure it has no
            // columns, and on a later failure it holds whatever rows were added before the
            // exception.
            DataTable dtTopSenderAttachments = new DataTable();


            try
            {

                // Field<double> needs the column to hold doubles, and a DBNull cell throws.
                // Distinct only shrinks the list. With sizes 2.5, 0.1, 2.5 the list is {2.5, 0.1},
                // giving min 0.1 and max 2.5. An empty table makes Min throw, which the catch
                // logs.
                List<double> lstMesgAttachments = dt.AsEnumerable().Select(al => al.Field<double>("Attachment Size(MB)")).Distinct().ToList();
                double minValue = lstMesgAttachments.Min();
                double maxValue = lstMesgAttachments.Max();



                // The extremes come from this same column, so exact equality always finds a row.
                // FirstOrDefault resolves ties to the earliest row in table order.
                DataRow drminValue = (from m in dt.AsEnumerable()
                                      where m.Field<double>("Attachment Size(MB)") == minValue

                                      select m).FirstOrDefault();

                DataRow drmaxValue = (from m in dt.AsEnumerable()
                                      where m.Field<double>("Attachment Size(MB)") == maxValue

                                      select m).FirstOrDefault();



                // A DBNull user name fails this cast and ends in the catch, leaving the table with
                // no columns.
                string smallUsername = (string)drminValue["User Name"];

                string largeUsername = (string)drmaxValue["User Name"];


                dtTopSenderAttachments.Columns.Add(new DataColumn("LabelTextValue", typeof(String)));

                dtTopSenderAttachments.Columns.Add(new DataColumn("ColumnValue", typeof(String)));



                // The test compares user names, not sizes. When one user holds both extremes, as
                // with a single-row table, only the largest pair of rows is added.
                if (smallUsername != largeUsername)
                {

                    dtTopSenderAttachments.Rows.Add("User with largest Attachment Size : ", largeUsername);

                    // The size is concatenated using current-culture formatting, so 2.5 becomes
                    // "2.5  MB" with two spaces, or "2,5  MB" in cultures that use a decimal
                    // comma.
                    dtTopSenderAttachments.Rows.Add("Attachment Size : ", maxValue + "  MB");

                    dtTopSenderAttachments.Rows.Add("User with Smallest Attachment Size : ", smallUsername);

                    dtTopSenderAttachments.Rows.Add("Attachment Size : ", minValue + "  MB");


                }

                else
                {
                    dtTopSenderAttachments.Rows.Add("User with largest Attachment Size : ", largeUsername);

                    dtTopSenderAttachments.Rows.Add("Attachment Size : ", maxValue + "  MB");


                }



                // Marks the added rows as unchanged, so consumers that check row state see no
                // pending changes.
                dtTopSenderAttachments.AcceptChanges();

            }

            catch (Exception ex)
            {
                // Only the message is logged and the exception is swallowed, so callers cannot
                // tell a failure from an empty result except by the table's shape.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SummaryTableSenderAttachments()", ex.Message);
            }

            return dtTopSenderAttachments;
        }

        /// <summary>
        /// BuildGroupMemberSummary : Find out group count Report Summary
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>

        private DataTable BuildGroupMemberSummary(DataTable dt)
        {


            // Returned on every path, as in the attachment summary: it has no columns if the
            // failure comes before they are added.
            DataTable dtdistribution = new DataTable();


            try
            {

                // Member counts must be stored as Int32 for Field<int>. The extremes are widened
                // to double, and the int-to-double comparisons below stay exact for whole numbers.
                List<int> groupCounts = dt.AsEnumerable().Select(al => al.Field<int>("Member Count")).Distinct().ToList();
                double minValue = groupCounts.Min();
                double maxValue = groupCounts.Max();




                // Ties on the member count resolve to the first matching group in row order.
                DataRow drminvalue = (from m in dt.AsEnumerable()
                                      where m.Field<int>("Member Count") == minValue

                                      select m).FirstOrDefault();

                DataRow drmaxvalue = (from m in dt.AsEnumerable()
                                      where m.Field<int>("Member Count") == maxValue

                                      select m).FirstOrDefault();

                string minGroupname = (string)drminvalue["Group Name"];

                string maxGroupname = (string)drmaxvalue["Group Name"];



                dtdistribution.Columns.Add(new DataColumn("LabelTextValue", typeof(String)));

                dtdistribution.Columns.Add(new DataColumn("ColumnValue", typeof(String)));



                // A single group, or one name holding both extremes, yields only the maximum pair.
                if (minGroupname != maxGroupname)
                {

                    dtdistribution.Rows.Add("Group with Maximum Members : ", maxGroupname);

                    // The double is stored into a string column, so a count of 12 appears as "12",
                    // without a decimal part.
                    dtdistribution.Rows.Add("Member Count : ", maxValue);

                    dtdistribution.Rows.Add("Group with Minimum Members : ", minGroupname);

                    dtdistribution.Rows.Add("Member Count : ", minValue);


                }

                else
                {
                    dtdistribution.Rows.Add("Group with Maximum Members : ", maxGroupname);

                    dtdistribution.Rows.Add("Member Count : ", maxValue);


                }



                dtdistribution.AcceptChanges();

            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SummaryTableTopDistribution", ex.Message);
            }

            return dtdistribution;
        }

        /// <summary>
        /// BuildTopOneDriveUsersSummary : Find out the User Name Report Summary
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>

        private DataTable BuildTopOneDriveUsersSummary(DataTable dt)
        {


            // Same shape as the other summaries: a LabelTextValue/ColumnValue table, returned
            // empty on an early failure.
            DataTable dtNotActiveUsers = new DataTable();

            try
            {

                // With item counts 40, 3, 40 the distinct list is {40, 3}. The maximum row is the
                // first user with 40 items, and the minimum row is the user with 3.
                List<int> lstUsersCounts = dt.AsEnumerable().Select(al => al.Field<int>("Number Of Items")).Distinct().ToList();
                double minValue = lstUsersCounts.Min();
                double maxValue = lstUsersCounts.Max();

                DataRow drminvalue = (from m in dt.AsEnumerable()
                                      where m.Field<int>("Number Of Items") == minValue

                                      select m).FirstOrDefault();

                DataRow drmaxvalue = (from m in dt.AsEnumerable()
                                      where m.Field<int>("Number Of Items") == maxValue

                                      select m).FirstOrDefault();

                string minUsername = (string)drminvalue["User Name"];

                string maxUsername = (string)drmaxvalue["User Name"];



                dtNotActiveUsers.Columns.Add(new DataColumn("LabelTextValue", typeof(String)));

                dtNotActiveUsers.Columns.Add(new DataColumn("ColumnValue", typeof(String)));

             

                // Users are compared by name, so duplicate names with different counts also
                // collapse to the single maximum pair.
                if (minUsername != maxUsername)
                {

                    dtNotActiveUsers.Rows.Add("User with Maximum Items : ", maxUsername);

                    dtNotActiveUsers.Rows.Add("Number Of Items : ", maxValue);

                    dtNotActiveUsers.Rows.Add("User with Minimum Items : ", minUsername);

                    dtNotActiveUsers.Rows.Add("Number Of Items : ", minValue);


                }

                else
                {
                    dtNotActiveUsers.Rows.Add("User with Maximum Items : ", maxUsername);

                    dtNotActiveUsers.Rows.Add("Number Of Items : ", maxValue);


                }

                dtNotActiveUsers.AcceptChanges();

            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SummaryTableTopOneDriveUsers", ex.Message);
            }

            return dtNotActiveUsers;
        }

        #endregion


        #region Methods

        /// <summary>
        /// IsProxyConfigured:  To Check the proxy Availability in the System
        /// </summary>
        /// <returns></returns>

        private bool IsProxyConfigured()
        {
            // False unless a default proxy with a readable address is found.
            bool proxFlag = false;

            try
            {
                // Any exception, including a null proxy address, is caught below and reported as
                // no proxy.
                WebProxy proxyObj = (WebProxy)WebProxy.GetDefaultProxy();
                if (proxyObj.Address.AbsoluteUri != string.Empty)
                {
                    proxFlag = true;
                }

            }

            catch (Exception)
            {
                proxFlag = false;
            }

            return proxFlag;
        }

        

        /// <summary>
        /// OnDaysSelectionChanged: Select the username according to combo seleted value selections.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnDaysSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
            try
            {

                // SelectedIndex is -1 when the selection is cleared, and the chart is then left
                // unchanged.
                if (FilterComboBox.SelectedIndex >= 0)
                {
                    // Takes the first space-separated token of the selected value, so "30 Days"
                    // yields 30. A value that is not numeric throws FormatException and is logged.
                    txtComboSelectedValue = Int32.Parse(FilterComboBox.SelectedValue.ToString().Split(' ')[0]);

                    DateTime todaysDate = Convert.ToDateTime(System.DateTime.Today, CultureInfo.InvariantCulture);

                    // Subtracting the selected count from today gives the cutoff. Users whose last
                    // login is on or before that day count as inactive.
                    DateTime last30Day = todaysDate.AddDays(-txtComboSelectedValue);

                   

                    // "00:00:01" is not a date specifier, so it is copied as is, apart from the
                    // colons, which become the culture's time separator. The result is the cutoff
                    // day at one second past midnight in yyyy-MM-dd form.
                    string sortByDate = last30Day.ToString("yyyy-MM-dd 00:00:01");

                    sortByDate = string.Format("{0}", sortByDate);

                    // tabSentValue names the source table, and the string cutoff is passed through
                    // to the query.
                    DataTable activeStatusdt = BuildActiveStatusTable(tabSentValue, sortByDate);
                    
                    // Clearing first keeps exactly one pie series on the chart after each
                    // selection.
                    reportChart.Series.Clear();
                    
                    var lstActiveValue = new List<KeyValuePair<string, int>>();


                    foreach (DataRow dr in activeStatusdt.Rows)
                    {
                        // Each Status/User Count row becomes a slice, so the slice order follows
                        // the row order: Active first, then InActive.
                        lstActiveValue.Add(new KeyValuePair<string, int>(dr["Status"].ToString(), Convert.ToInt32(dr["User Count"])));
                    }

                    // The bindings read the pair's Key and Value. If ChartLayoutGrid has no
                    // LegendItemStyle1 resource, the lookup gives null and the legend keeps its
                    // default style.
                    var pieChart = new PieSeries { IndependentValueBinding = new System.Windows.Data.Binding("Key"), DependentValueBinding = new System.Windows.Data.Binding("Value"), ItemsSource = lstActiveValue, LegendItemStyle = this.ChartLayoutGrid.Resources["LegendItemStyle1"] as Style, AnimationSequence = AnimationSequence.LastToFirst };



                    reportChart.Series.Add(pieChart);

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportThree", "cmSelection_SelectionChanged", ex.Message);
            }
           

        }

        /// <summary>
        /// BuildActiveStatusTable: Active and InActive Status Report table
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="returnVal"></param>
        /// <returns></returns>

        private DataTable BuildActiveStatusTable(string tableName, string returnVal)
        {
            DataTable dtActiveStatus = new DataTable();

            try
            {
                // These start as strings. If dbType is none of 0, 1 or 2, the (int) unboxing at
                // the subtraction throws InvalidCastException, and an empty table is returned.
                object currentSessionId = "";
                object allUserCount = "";
                object inActiveUserCount = "";

                DatabaseSettings objSettings = new DatabaseSettings();

                String mailboxPermissionLogFolder = getLogFOlder();

                // The server settings XML sits in a fixed subfolder of the folder that
                // getLogFOlder resolves, so that folder must be readable for any query to run.
                String serverSettingsPath = string.Format("{0}\\{1}\\{2}.XML", mailboxPermissionLogFolder, @"Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string DSN = string.Empty;
                string DBUserName = string.Empty;
                string DBPassword = string.Empty;
                short versionNo = 0;
                short dbType = 0;

                // The ref arguments receive the DSN, credentials, version and database type. The
                // returned object is the open connection, whose concrete type must match dbType
                // for the casts below.
                var DBObject = objSettings.GetSqlServerSettingsFromXML(serverSettingsPath, ref versionNo, ref DSN, ref DBUserName, ref DBPassword, ref dbType, MailSuite.Support.Valuestore.TenantName);
               

                if (dbType == 0)
                {

                    var accessConn = (OleDbConnection)DBObject;

                    // Only the newest session, the highest MSession IndexID, is counted. An empty
                    // table returns DBNull, and the (int) cast that follows throws into the catch.
                    using (OleDbCommand cmdGetLatestSessionId = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, accessConn))
                        currentSessionId = cmdGetLatestSessionId.ExecuteScalar();

                    // OleDb binds parameters by position, so the single "?" takes the date added
                    // next. The session id is concatenated into the text and must unbox as an
                    // Int32.
                    OleDbCommand cmdGettotalInActiveUser = new OleDbCommand("select Top 10 COUNT(*) from " + tableName + " where [Last Login] <= ? and [MSession IndexID] = " + (int)currentSessionId, accessConn);
                    try
                    {
                      cmdGettotalInActiveUser.Parameters.Add("@lastLogin", OleDbType.Date).Value = Convert.ToDateTime(returnVal, CultureInfo.InvariantCulture);
                      // The direct (int) unboxing requires the provider to return COUNT(*) as
                      // Int32. The SQL Server and SQLite branches use Convert.ToInt32 instead.
                      inActiveUserCount = (int)cmdGettotalInActiveUser.ExecuteScalar();
                    }
                    finally 
                    {
                        if (cmdGettotalInActiveUser != null)
                            ((IDisposable)cmdGettotalInActiveUser).Dispose();
                    }

                    using (OleDbCommand cmdGetAllQueryCount = new OleDbCommand("select Top 10 COUNT(*) from " + tableName + " where [MSession IndexID] = " + (int)currentSessionId, accessConn))
                        allUserCount = (int)cmdGetAllQueryCount.ExecuteScalar();
                }

                // The cutoff is bound here as the raw string, leaving its conversion to a date to
                // the server.
                if (dbType == 1)
                {
                    var sqlConn = (System.Data.SqlClient.SqlConnection)DBObject;

                    SqlCommand cmdGetLatestSessionId = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlConn);
                    try
                    {
                      currentSessionId = cmdGetLatestSessionId.ExecuteScalar();
                    }
                    finally 
                    { 
                        if (cmdGetLatestSessionId != null)
                            ((IDisposable)cmdGetLatestSessionId).Dispose();
                    }

                    SqlCommand cmdGettotalInActiveUser = new SqlCommand("select Top 10 COUNT(*) from " + tableName + " where [Last Login] <= @lastLogin and [MSession IndexID] = " + (int)currentSessionId, sqlConn);
                    try
                    {
                        cmdGettotalInActiveUser.Parameters.AddWithValue("@lastLogin", returnVal);
                        inActiveUserCount = Convert.ToInt32(cmdGettotalInActiveUser.ExecuteScalar());
                    }
                    finally 
                    {
                        if (cmdGettotalInActiveUser != null)
                            ((IDisposable)cmdGettotalInActiveUser).Dispose();
                    }
                    
                    SqlCommand cmdGetAllQueryCount = new SqlCommand("select Top 10 COUNT(*) from " + tableName + " where [MSession IndexID] = " + (int)currentSessionId, sqlConn);
                    try
                    {
                       allUserCount     = Convert.ToInt32(cmdGetAllQueryCount.ExecuteScalar());
                    }
                    finally 
                    {
                        if (cmdGetAllQueryCount != null)
                            ((IDisposable)cmdGetAllQueryCount).Dispose();
                    }
                   
                }

                // SQLite has no TOP clause, so these queries are a plain COUNT(*) with the same
                // session and date filters.
                if (dbType == 2)
                {


                    var sqlLiteConn = (SQLiteConnection)DBObject;


                    SQLiteCommand cmdGetLatestSessionId = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sqlLiteConn);
                    try
                    {
                         currentSessionId = cmdGetLatestSessionId.ExecuteScalar();
                    }
                    finally 
                    {
                        if (cmdGetLatestSessionId != null)
                            ((IDisposable)cmdGetLatestSessionId).Dispose();
                    }

                    SQLiteCommand cmdGettotalInActiveUser = new SQLiteCommand("select COUNT(*) from " + tableName + " where [Last Login] <= @lastLogin and [MSession IndexID] = " + (int)currentSessionId, sqlLiteConn);
                    try
                    {
                        cmdGettotalInActiveUser.Parameters.AddWithValue("@lastLogin", returnVal);
                        inActiveUserCount = Convert.ToInt32(cmdGettotalInActiveUser.ExecuteScalar());
                    }
                    finally 
                    {
                        if (cmdGettotalInActiveUser != null)
                            ((IDisposable)cmdGettotalInActiveUser).Dispose();
                    }
                    

                    SQLiteCommand cmdGetAllQueryCount = new SQLiteCommand("select COUNT(*) from " + tableName + " where [MSession IndexID] = " + (int)currentSessionId, sqlLiteConn);
                    try
                    {
                        allUserCount = Convert.ToInt32(cmdGetAllQueryCount.ExecuteScalar());
                    }
                    finally 
                    {
                        if (cmdGetAllQueryCount != null)
                        ((IDisposable)cmdGetAllQueryCount).Dispose();
                    }
                    
                }


                // With 120 users in the session and 45 inactive, 75 are active.
                int activeUserCount = (int)allUserCount - (int)inActiveUserCount;

                dtActiveStatus.Columns.Add(new DataColumn("Status", typeof(String)));

                dtActiveStatus.Columns.Add(new DataColumn("User Count", typeof(Int32)));


                dtActiveStatus.Rows.Add("Active", activeUserCount);

                dtActiveStatus.Rows.Add("InActive", inActiveUserCount);

                // Commits the two rows. The caller reads them by the column names Status and User
                // Count.
                dtActiveStatus.AcceptChanges();

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportThree", "ActiveStatus(string tableName, string returnVal)", ex.Message);
            }

            return dtActiveStatus;
        }

        #endregion

        /// <summary>
        /// getLogFOlder: Folder to check and create folder for settings.
        /// </summary>
        /// <returns></returns>
        public static string getLogFOlder()
        {
            // Stays empty if resolution fails early, and callers then build settings paths from an
            // empty folder.
            string mailboxpermissionLogFile = string.Empty;

            try
            {
                // Builds the config folder under CommonApplicationData from fixed names, creating
                // it if needed, so the settings.xml check below has a place to look.
                string checkDataFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
               "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");

                if (!Directory.Exists(checkDataFolder))
                {
                    Directory.CreateDirectory(checkDataFolder);
                }

                string settingsPath = string.Format("{0}\\settings.xml", checkDataFolder);

                // Without settings.xml, a fixed folder under CommonDocuments is used instead.
                if (!File.Exists(settingsPath))
                {
                    mailboxpermissionLogFile = string.Format("{0}\\{1}", System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }

                else
                {
                    XDocument xDoc = XDocument.Load(settingsPath);

                    // Every AppdataFolder element is visited, so with several elements the last
                    // readable Location wins.
                    IEnumerable<XElement> element = xDoc.Descendants("AppdataFolder");

                    foreach (XElement item in element)
                    {
                        try
                        {
                            // A missing Location child makes Element return null, and .Value then
                            // throws. That element is logged and skipped, and the loop continues.
                            mailboxpermissionLogFile = item.Element("Location").Value;
                        }

                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }

                }

                // If settings.xml exists but yields no Location, the path is empty and
                // CreateDirectory throws. The outer catch logs it and the empty string is
                // returned.
                if (!Directory.Exists(mailboxpermissionLogFile))
                {
                    Directory.CreateDirectory(mailboxpermissionLogFile);
                }


            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }

            return mailboxpermissionLogFile;
        }

        /// <summary>
        /// dateTransfer
        /// </summary>
        /// <returns></returns>
        public static string dateTransfer()
        {
            // Reads txtDateTime from the static chartThree instance, so it needs that field to be
            // set before it is called.
            return chartThree.txtDateTime;
        }
        #region Event Handlers

        /// <summary>
        /// ShowCollectingStatus: Shows the data collection status.
        /// </summary>
        private void ShowCollectingStatus()
        {
            // statusUpdate is created in OnRunButtonClick, so this needs a prior run, or
            // statusUpdate is null.
            statusUpdate.OnProcessStatusUpdate("Collecting report data...");
        }

        /// <summary>
        /// OnRunButtonClick: Starts loading the selected report.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnRunButtonClick(object sender, RoutedEventArgs e)
        {
            // Because "a" is not a specifier and "\t" escapes the t, the text reads "at". Time
            // uses 24-hour H followed by the AM/PM designator tt.
            RefreshedLabel.Text = DateTime.Now.ToString("dd-MMM-yy a\\t H:mm:ss tt");

            string processCode;

            // Unknown report keys return here with no process started, though the refreshed label
            // has already been updated.
            switch (reportKey)
            {
                case "Active":
                    processCode = "E4";
                    break;
                case "SenderAttach":
                    processCode = "E5";
                    break;
                case "ReceiverAttach":
                    processCode = "E6";
                    break;
                case "TopDistribution":
                    processCode = "E8";
                    break;
                case "TopOneDriveUsers":
                    processCode = "E10";
                    break;
                default:
                    return;
            }

            // A new updater and new handlers are created on every run, replacing the object that
            // ShowCollectingStatus reports through.
            statusUpdate = new ProcessStatusUpdater(true);
            statusUpdate.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.OnProcessStart);
            statusUpdate.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(this.OnProcessCancel);
            statusUpdate.StartProcess(null, processCode, null);
        }

        /// <summary>
        /// OnExportClick: Report to be Exported.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnExportClick(object sender, RoutedEventArgs e)
        {
            // Collects the names of columns to drop from the export copy.
            ObservableCollection<string> columns = new ObservableCollection<string>();

            // Working on a copy keeps column removal from touching the table the view displays.
            DataTable exp = displayTable.Copy();

            string dirPath = string.Empty;

            string logFilePath = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";

            try
            {

                dirPath = Product.CurrentPath(ref dirPath);

                logFilePath = Product.CurrentPath(ref logFilePath);

                // Columns not listed in excludedColumns are the ones collected for removal. With
                // columns A, B, C and excludedColumns {A, C}, the export keeps A and C. An empty
                // set exports every column.
                if (excludedColumns.Count > 0)
                {
                    foreach (DataColumn dr in exp.Columns)
                    {

                        if (!excludedColumns.Contains(dr.ToString()))
                            columns.Add(dr.ToString());

                    }

                    exp.Columns.RemoveColumns(columns.ToArray());
                }

                ExportGridDlg exportDlg = new ExportGridDlg(exp, null, reportChart, reportTitle, "", logFilePath);

                // When there is no chart, ControlAccessStart is called before the dialog opens.
                if (reportChart == null)
                    exportDlg.ControlAccessStart();

                // Setting Owner ties the modal dialog to the window that hosts this control.
                exportDlg.Owner = Window.GetWindow(this);

                exportDlg.ShowDialog();
            }

            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnExport_Click", exception.Message);
            }
        }

        /// <summary>
        /// OnEmailClick : Send mail to the report
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEmailClick(object sender, RoutedEventArgs e)
        {

            ObservableCollection<string> columns = new ObservableCollection<string>();

            // Copying also gives a table that belongs to no DataSet, which Tables.Add below
            // requires.
            DataTable exp = displayTable.Copy();

            try
            {

                // Same column rule as export: only columns named in excludedColumns survive.
                if (excludedColumns.Count > 0)
                {
                    foreach (DataColumn dr in exp.Columns)
                    {

                        if (!excludedColumns.Contains(dr.ToString()))
                            columns.Add(dr.ToString());

                    }

                    exp.Columns.RemoveColumns(columns.ToArray());
                }

                DataSet dataTableCol = new DataSet();

                dataTableCol.Tables.Add(exp);

                DashboardSendMail sendMail = new DashboardSendMail(dataTableCol, reportChart, reportTitle, "", false);

                if (reportChart == null)
                    sendMail.MailControlAccess();

                sendMail.Owner = Window.GetWindow(this);

                sendMail.ShowDialog();

                // Detaches the copy after the dialog closes, so the copy no longer belongs to the
                // DataSet.
                dataTableCol.Tables.RemoveAt(0);
            }

            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnEmail_Click", exception.Message);
            }
        }

        /// <summary>
        /// OnApplyClick : Apply button click handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnApplyClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// RebuildGridColumns: Column Name will be assigned to the Grid
        /// </summary>


        private void RebuildGridColumns()
        {
            DataGridTextColumn columns = null;

            // Columns are rebuilt from scratch, so the grid shows only the currently checked
            // selections.
            ReceiverDataGrid.Columns.Clear();
            foreach (ComboBoxItem cmb in ColumnSelector.Items)
            {
                // Each combo item's content must be a CheckBox, or chk is null and the next line
                // throws, since no catch handles it here.
                CheckBox chk = cmb.Content as CheckBox;
                // A null IsChecked from an indeterminate checkbox counts as unchecked.
                if (chk.IsChecked ?? false)
                {
                    columns = new DataGridTextColumn();
                    columns.Header = chk.Content.ToString();
                    // The binding path is the checkbox label, so labels must match resultTable
                    // column names exactly for cells to show values.
                    columns.Binding = new Binding(chk.Content.ToString());
                    // Width sizes to cell content but is clamped between 150 and 300, and the wrap
                    // styles let long text grow rows instead of columns.
                    columns.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                    columns.MaxWidth = 300;
                    columns.MinWidth = 150;
                    Style elementStyle = new Style(typeof(TextBlock));
                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                    columns.ElementStyle = elementStyle;

                    Style stl = new Style(typeof(TextBox));
                    stl.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                    columns.EditingElementStyle = stl;

                    ReceiverDataGrid.Columns.Add(columns);

                }
            }
            // The source is assigned after the columns are built, and each column binds by name
            // into resultTable's default view.
            ReceiverDataGrid.ItemsSource = resultTable.DefaultView;
        }

        #endregion

    }
}
