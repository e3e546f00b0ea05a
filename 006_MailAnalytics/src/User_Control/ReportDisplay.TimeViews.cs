/*
 * Builds three grid reports of group mail traffic: counts per weekday, counts per hour of day, and
 * a plain total. Each view method reads the server-settings XML to get a connection object and
 * picks SQLite or SQL Server by Valuestore.DBType. It loads every GroupTrafficData row whose
 * CurrentDate equals lastupdatedate into an in-memory table, groups it by distinct group, mailbox
 * and message type, and counts the matching rows. It then rebuilds the dgvExchangeReports columns
 * from the result table and binds it. GetSelectedDateTime turns the stored range choice into a
 * start and end instant, and the weekday and summary views call it. Failures are written to the
 * error log under the method's name instead of being thrown.
 */
using MailSuite.Support;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;


namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>
    public partial class ReportDisplay : UserControl
    {
        #region Get Date Years Months Selection

        /// <summary>
        /// Fills FromDate and ToDate from Valuestore.strAnalyticsDateRange and, for "between" and
        /// unrecognised choices, from Valuestore.strAnalyticsDateValue. Starts are at midnight and
        /// ends at 23:59:59 of the same day, so every range covers whole calendar days. Both refs
        /// are overwritten by the defaults first, so whatever the caller passes in does not matter.
        /// </summary>
        private void GetSelectedDateTime(ref DateTime FromDate, ref DateTime ToDate)
        {
            #region Local field

            DateTime Today;
            DateTime Yesterday;
            string[] DateValues;
            #endregion

            // Defaults kept when a choice sets nothing or fails before assigning. Called at 09:00
            // on day D, they give D−10 at 00:00:00 through D at 23:59:59.
            FromDate = DateTime.Now.AddDays(-10).Date;
            ToDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);

            try
            {
                Today = DateTime.Today;
                // One second before today's midnight is 23:59:59 of the previous day. The
                // "yesterday" case takes .Date of it to get that day's midnight.
                Yesterday = Today.AddSeconds(-1);

                // The labels are compared exactly and case-sensitively. Any other text falls to
                // the default branch, which reads the stored value as one single date.
                switch (Valuestore.strAnalyticsDateRange)
                {
                    // Today minus six days through today gives seven calendar days including
                    // today. Day D yields D−6 at 00:00:00 to D at 23:59:59.
                    case "last 7 days":
                        ToDate = Today.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        FromDate = Today.AddDays(-6).Date;
                        break;
                    case "today":
                        FromDate = Today.Date;
                        ToDate = Today.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "yesterday":
                        FromDate = Yesterday.Date;
                        ToDate = Yesterday.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "between":

                        // The value is expected as two dates joined by " to " with its spaces, and
                        // empty pieces are dropped. A null value makes Split throw, which the
                        // catch below logs while the defaults stay.
                        DateValues = (Valuestore.strAnalyticsDateValue as string).Split(new string[] { " to " }, System.StringSplitOptions.RemoveEmptyEntries);
                        // Any piece count other than two, such as a single date without the
                        // separator, leaves the ten-day default in place.
                        if (DateValues.Length == 2)
                        {
                            // Parsed with the invariant culture, so the text must be readable that
                            // way whatever the machine's regional settings. If only the second
                            // date fails to parse, FromDate has already changed while ToDate keeps
                            // its default.
                            FromDate = Convert.ToDateTime(DateValues[0], CultureInfo.InvariantCulture).Date;
                            ToDate = Convert.ToDateTime(DateValues[1], CultureInfo.InvariantCulture).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        break;
                    default:
                        // One date yields that whole day, from midnight to 23:59:59. If parsing
                        // fails here, both values keep their defaults.
                        FromDate = Convert.ToDateTime(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture).Date;
                        ToDate = Convert.ToDateTime(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The method returns normally with whatever values
                // were set before the failure.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedDateTime", ex.Message);
            }
        }

        #endregion

        #region Get Logs View
        /// <summary>
        /// Builds one row per distinct group, mailbox and message type, with a column per weekday
        /// (Monday first) holding how many loaded rows arrived on that day, plus their total. An
        /// exception outside the per-column loop is logged, and if it happens before the display
        /// section the grid keeps its earlier content.
        /// </summary>
        private void GetDayOfWeekView()
        {
            #region Local field

            // Staging table that mirrors the seven selected columns. Only Received Date is typed
            // DateTime, and the rest default to string, which the Field<string> lookups below rely
            // on.
            DataTable objClassification = new DataTable();
            objClassification.Columns.Add("Group Name");
            objClassification.Columns.Add("Mailbox Name");
            objClassification.Columns.Add("Received Date", typeof(DateTime));
            objClassification.Columns.Add("Sender Address");
            objClassification.Columns.Add("Recipient Address");
            objClassification.Columns.Add("Subject");
            objClassification.Columns.Add("Message Type");

            DateTime FromDate;
            DateTime ToDate;
            DataTable dtSrc;

            System.DayOfWeek[] weekdays;

            #endregion

            try
            {
                #region Database Connection
                SPOnlineReporter.DatabaseSettings objSettings = new SPOnlineReporter.DatabaseSettings();
                string sqlServerIP = string.Empty;
                string sqlServerUsername = string.Empty;
                string sqlServerPassword = string.Empty;
                short databaseType = 0;
                short encryptType = 0;
                string TenantName = Valuestore.TenantName;
                string settingsFilePath = string.Format("{0}\\{1}\\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                // Runs afresh on every view load, so each load rereads the settings file for
                // Valuestore.TenantName and gets a new connection object.
                object o = objSettings.GetSqlServerSettingsFromXML(settingsFilePath, ref databaseType, ref sqlServerIP, ref sqlServerUsername, ref sqlServerPassword, ref encryptType,TenantName);
                #endregion

                #region Constuct DataTable
                #region AppSettings.AnalyticsDateRange
                DataTable dtRangeData=new DataTable();

                // The returned object is cast to the connection type that matches
                // Valuestore.DBType, and a mismatch throws InvalidCastException into the outer
                // catch. For any other database type no query runs, dtRangeData stays empty and
                // the grid shows only headers.
                if (Valuestore.DBType == Database_Type.SQLite)
                {
                    SQLiteConnection DBObj = null;
                    DBObj = (SQLiteConnection)o;
                    string QueryStr = "SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM"
                            + " [GroupTrafficData] where [CurrentDate] = @CurrentDate";
                    using (SQLiteCommand SqlComObj = new SQLiteCommand(QueryStr, DBObj))
                    {
                        // The SQLite and SQL Server branches run the same query and copy rows
                        // identically, differing only in provider classes, so a change to one must
                        // be repeated in the other.
                        SqlComObj.CommandTimeout = 0;
                        // Rows are matched by exact equality on CurrentDate. The format
                        // "yyyy-MM-dd HH:mm:ss" must agree with how the value was stored, or
                        // nothing is returned. lastupdatedate supplies the value, and it is used as it
                        // stands.
                        SqlComObj.Parameters.AddWithValue("@CurrentDate", lastupdatedate.ToString("yyyy-MM-dd HH:mm:ss"));
                        using (SQLiteDataAdapter DBAdptr = new SQLiteDataAdapter(SqlComObj))
                        {
                            // Fill opens the connection if it is closed and returns it to that
                            // state afterwards.
                            DBAdptr.Fill(dtRangeData);
                            if (dtRangeData.Rows.Count > 0)
                            {
                                foreach (DataRow r in dtRangeData.Rows)
                                {
                                    DataRow objnew = objClassification.NewRow();
                                    // Copying through ToString turns DBNull into an empty string,
                                    // so the grouping and comparisons below never see null in
                                    // these text columns.
                                    objnew["Group Name"] = r[0].ToString();
                                    objnew["Mailbox Name"] = r[1].ToString();
                                    // Received Date is read back as text and parsed with the
                                    // current culture. A value that does not parse throws and ends
                                    // the whole view in the outer catch.
                                    objnew["Received Date"] = DateTime.Parse(r[2].ToString());
                                    objnew["Sender Address"] = r[3].ToString();
                                    objnew["Recipient Address"] = r[4].ToString();
                                    objnew["Subject"] = r[5].ToString();
                                    objnew["Message Type"] = r[6].ToString();
                                    objClassification.Rows.Add(objnew);
                                    // Commits each added row at once so the staging table holds no
                                    // pending changes. The counting queries read the rows either
                                    // way.
                                    objClassification.AcceptChanges();
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    SqlConnection DBObj = null;
                    DBObj = (SqlConnection)o;
                    string QueryStr = "SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM"
                            + " [GroupTrafficData] where [CurrentDate] = @CurrentDate";
                    using (SqlCommand SqlComObj = new SqlCommand(QueryStr, DBObj))
                    {
                        // For SqlCommand a timeout of zero means waiting without limit, so a slow
                        // query blocks this call until it finishes.
                        SqlComObj.CommandTimeout = 0;
                        SqlComObj.Parameters.AddWithValue("@CurrentDate", lastupdatedate.ToString("yyyy-MM-dd HH:mm:ss"));
                        using (SqlDataAdapter DBAdptr = new SqlDataAdapter(SqlComObj))
                        {
                            DBAdptr.Fill(dtRangeData);
                            if (dtRangeData.Rows.Count > 0)
                            {
                                foreach (DataRow r in dtRangeData.Rows)
                                {
                                    DataRow objnew = objClassification.NewRow();
                                    objnew["Group Name"] = r[0].ToString();
                                    objnew["Mailbox Name"] = r[1].ToString();
                                    objnew["Received Date"] = DateTime.Parse(r[2].ToString());
                                    objnew["Sender Address"] = r[3].ToString();
                                    objnew["Recipient Address"] = r[4].ToString();
                                    objnew["Subject"] = r[5].ToString();
                                    objnew["Message Type"] = r[6].ToString();
                                    objClassification.Rows.Add(objnew);
                                    objClassification.AcceptChanges();
                                }
                            }
                        }
                    }
                }
                #endregion

                // Both values are overwritten inside GetSelectedDateTime. These assignments only
                // make the ref arguments definitely assigned, as C# requires.
                FromDate = DateTime.Now;
                ToDate = DateTime.Now;
                GetSelectedDateTime(ref FromDate, ref ToDate);


                dtSrc = new DataTable();
                // Anonymous types compare by the values of all their properties, so Distinct
                // yields one entry per combination. Rows (G1, M1, T1) twice and (G1, M1, T2) once
                // give two entries.
                var withoutDupes = (from objdata in objClassification.AsEnumerable() select new { GroupName = objdata.Field<string>("Group Name"), MailboxName = objdata.Field<string>("Mailbox Name"), MsgType = objdata.Field<string>("Message Type") }).Distinct();

                dtSrc.Columns.Add("Group Name", typeof(string));
                dtSrc.Columns.Add("Mailbox Name", typeof(string));

                // Listed Monday first rather than in DayOfWeek enum order, which starts on Sunday.
                // This array sets the grid's column order.
                weekdays = new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };

                foreach (DayOfWeek currentDay in weekdays)
                {
                    // Column names come from DayOfWeek.ToString, the enum names such as "Monday".
                    // The counting loop indexes the row with the same strings.
                    dtSrc.Columns.Add(currentDay.ToString(), typeof(string));
                }
                // Mail Count and Message Type are added after the weekday columns, so they appear
                // last in the grid.
                dtSrc.Columns.Add("Mail Count", typeof(int));
                dtSrc.Columns.Add("Message Type", typeof(string));

                // ToList runs the distinct query once for this check and the foreach runs it
                // again. With no loaded rows no data rows are added, yet the grid is still shown
                // with its headers.
                if (withoutDupes.ToList().Count > 0)
                {
                    foreach (var Mail in withoutDupes)
                    {
                        #region Insert Data to DataTable

                        DataRow objDataRow = dtSrc.NewRow();

                        objDataRow["Group Name"] = Mail.GroupName;
                        objDataRow["Mailbox Name"] = Mail.MailboxName;

                        int TotMailCount = 0;
                        foreach (DayOfWeek currentDay in weekdays)
                        {
                            int RcptCount = 0;
                            // Matches on group, message type and weekday, and compares the mailbox
                            // name against the column named by
                            // Valuestore.strAnalyticsDateCriteria. That setting must name a string
                            // column of the staging table, or Field throws and the whole view goes
                            // to the outer catch. Each pass scans every staged row, so k
                            // combinations cost 7·k full scans.
                            RcptCount = (from dtLogdat in objClassification.AsEnumerable()
                                         where dtLogdat.Field<string>("Group Name") == Mail.GroupName && dtLogdat.Field<string>(Valuestore.strAnalyticsDateCriteria) == Mail.MailboxName && dtLogdat.Field<string>("Message Type") == Mail.MsgType && ((DateTime)(dtLogdat.Field<DateTime>("Received Date"))).DayOfWeek == currentDay
                                         select dtLogdat).Count();
                            objDataRow[currentDay.ToString()] = RcptCount.ToString();
                            // Every DateTime has exactly one weekday, so the seven counts add up
                            // to all rows of the combination. Three on Monday and two on Friday
                            // give a total of 5.
                            TotMailCount = TotMailCount + RcptCount;
                        }

                        // The total is written as text into the int column, and the DataTable
                        // converts it on assignment.
                        objDataRow["Mail Count"] = TotMailCount.ToString();
                        objDataRow["Message Type"] = Mail.MsgType;

                        dtSrc.Rows.Add(objDataRow);

                        #endregion
                    }
                }

                #region Get the Data to Display
                // Reached even when dtSrc has no rows, so the grid and the export and email
                // buttons are enabled and the no-records panel hidden whatever the row count.
                dgvExchangeReports.Visibility = Visibility.Visible;
                NoRecordsPanel.Visibility = Visibility.Collapsed;
                btnExportReport.IsEnabled = btnEmailReport.IsEnabled = true;
                // Old columns are cleared because each view has its own column set. Columns are
                // regenerated from dtSrc, so headers always match its column names.
                dgvExchangeReports.Columns.Clear();

                foreach (DataColumn dc in dtSrc.Columns)
                {
                    // A failure while building one column is logged and the loop goes on with the
                    // rest, so the grid can end up without that column.
                    try
                    {
                        DataGridTextColumn dcSRCol = new DataGridTextColumn();
                        // Each column sizes to its cells but is clamped between 100 and 300 units.
                        // The wrap styles let long group or mailbox names break onto several lines
                        // within that width, in both display and edit mode.
                        dcSRCol.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                        dcSRCol.MaxWidth = 300;
                        dcSRCol.MinWidth = 100;

                        Style sty = new Style(typeof(TextBlock));
                        sty.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        dcSRCol.ElementStyle = sty;

                        Style styTB = new Style(typeof(TextBox));
                        styTB.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        dcSRCol.EditingElementStyle = styTB;

                        // The binding path is the DataTable column name, which resolves against
                        // the DataRowView items of dtSrc.DefaultView.
                        dcSRCol.Binding = new System.Windows.Data.Binding(dc.ColumnName);

                        string strHeaderName = dc.ColumnName as string;

                        dcSRCol.Header = strHeaderName;
                        dgvExchangeReports.Columns.Add(dcSRCol);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDayOfWeekView", ex.Message);
                    }
                }
                // ItemsSource is set after the columns are rebuilt, so the new rows bind to the
                // new column set.
                dgvExchangeReports.ItemsSource = dtSrc.DefaultView;
                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // A failure here is only logged and the user sees no message. If it came before
                // the display section, the grid keeps its earlier state.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDayOfWeekView", ex.Message);
            }
        }

        /// <summary>
        /// Loads and groups rows the same way as the weekday view, but gives one column per hour of
        /// the day, 0 to 23. Unlike the other two views, it does not call GetSelectedDateTime.
        /// </summary>
        private void GetHourOfDayView()
        {
            #region Local field

            DataTable objClassification = new DataTable();
            objClassification.Columns.Add("Group Name");
            objClassification.Columns.Add("Mailbox Name");
            objClassification.Columns.Add("Received Date", typeof(DateTime));
            objClassification.Columns.Add("Sender Address");
            objClassification.Columns.Add("Recipient Address");
            objClassification.Columns.Add("Subject");
            objClassification.Columns.Add("Message Type");

            DataTable dtSrc;

            #endregion

            try
            {
                #region Database Connection

                SPOnlineReporter.DatabaseSettings objSettings = new SPOnlineReporter.DatabaseSettings();
                string sqlServerIP = string.Empty;
                string sqlServerUsername = string.Empty;
                string sqlServerPassword = string.Empty;
                short databaseType = 0;
                short encryptType = 0;
                string TenantName = Valuestore.TenantName;
                string settingsFilePath = string.Format("{0}\\{1}\\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                object o = objSettings.GetSqlServerSettingsFromXML(settingsFilePath, ref databaseType, ref sqlServerIP, ref sqlServerUsername, ref sqlServerPassword, ref encryptType,TenantName);
                #endregion

                #region Constuct DataTable

                #region AppSettings.AnalyticsDateRange
                DataTable dtRangeData=new DataTable();

                if (Valuestore.DBType == Database_Type.SQLite)
                {
                    SQLiteConnection DBObj = null;
                    DBObj = (SQLiteConnection)o;
                    string QueryStr = "SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM"
                            + " [GroupTrafficData] where [CurrentDate] = @CurrentDate";
                    using (SQLiteCommand SqlComObj = new SQLiteCommand(QueryStr, DBObj))
                    {
                        SqlComObj.CommandTimeout = 0;
                        SqlComObj.Parameters.AddWithValue("@CurrentDate", lastupdatedate.ToString("yyyy-MM-dd HH:mm:ss"));
                        using (SQLiteDataAdapter DBAdptr = new SQLiteDataAdapter(SqlComObj))
                        {
                            DBAdptr.Fill(dtRangeData);
                            if (dtRangeData.Rows.Count > 0)
                            {
                                foreach (DataRow r in dtRangeData.Rows)
                                {
                                    DataRow objnew = objClassification.NewRow();
                                    objnew["Group Name"] = r[0].ToString();
                                    objnew["Mailbox Name"] = r[1].ToString();
                                    objnew["Received Date"] = DateTime.Parse(r[2].ToString());
                                    objnew["Sender Address"] = r[3].ToString();
                                    objnew["Recipient Address"] = r[4].ToString();
                                    objnew["Subject"] = r[5].ToString();
                                    objnew["Message Type"] = r[6].ToString();
                                    objClassification.Rows.Add(objnew);
                                    objClassification.AcceptChanges();
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    SqlConnection DBObj = null;
                    DBObj = (SqlConnection)o;
                    string QueryStr = "SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM"
                            + " [GroupTrafficData] where [CurrentDate] = @CurrentDate";
                    using (SqlCommand SqlComObj = new SqlCommand(QueryStr, DBObj))
                    {
                        SqlComObj.CommandTimeout = 0;
                        SqlComObj.Parameters.AddWithValue("@CurrentDate", lastupdatedate.ToString("yyyy-MM-dd HH:mm:ss"));
                        using (SqlDataAdapter DBAdptr = new SqlDataAdapter(SqlComObj))
                        {
                            DBAdptr.Fill(dtRangeData);
                            if (dtRangeData.Rows.Count > 0)
                            {
                                foreach (DataRow r in dtRangeData.Rows)
                                {
                                    DataRow objnew = objClassification.NewRow();
                                    objnew["Group Name"] = r[0].ToString();
                                    objnew["Mailbox Name"] = r[1].ToString();
                                    objnew["Received Date"] = DateTime.Parse(r[2].ToString());
                                    objnew["Sender Address"] = r[3].ToString();
                                    objnew["Recipient Address"] = r[4].ToString();
                                    objnew["Subject"] = r[5].ToString();
                                    objnew["Message Type"] = r[6].ToString();
                                    objClassification.Rows.Add(objnew);
                                    objClassification.AcceptChanges();
                                }
                            }
                        }
                    }
                }
                #endregion

                // Same grouping as the weekday view: anonymous-type Distinct gives one entry per
                // group, mailbox and message type.
                dtSrc = new DataTable();
                var withoutDupes = (from objdata in objClassification.AsEnumerable() select new { GroupName = objdata.Field<string>("Group Name"), MailboxName = objdata.Field<string>("Mailbox Name"), MsgType = objdata.Field<string>("Message Type") }).Distinct();

                dtSrc.Columns.Add("Group Name", typeof(string));
                dtSrc.Columns.Add("Mailbox Name", typeof(string));

                // Creates 24 columns named from the hour without zero padding, "0:00 to 0:59"
                // through "23:00 to 23:59". The counting loop rebuilds the same names to index the
                // row, so the two expressions must stay identical.
                for (int j = 0; j <= 23; j++)
                {
                    // These hour columns are typed double, while the weekday columns are string.
                    // The counts written as text are converted on assignment.
                    dtSrc.Columns.Add(j + ":00" + " to " + j + ":59", typeof(double));
                }
                dtSrc.Columns.Add("Mail Count", typeof(int));
                dtSrc.Columns.Add("Message Type", typeof(string));

                if (withoutDupes.ToList().Count > 0)
                {
                    foreach (var Mail in withoutDupes)
                    {
                        #region Insert Data to DataTable

                        DataRow objDataRow = dtSrc.NewRow();

                        objDataRow["Group Name"] = Mail.GroupName;
                        objDataRow["Mailbox Name"] = Mail.MailboxName;

                        int TotMailCount = 0;
                        for (int h = 0; h <= 23; h++)
                        {
                            int RcptCount = 0;
                            // Hour is the 0–23 hour of the parsed Received Date, so 14:30 lands in
                            // "14:00 to 14:59". Apart from the hour test, the filter matches the
                            // weekday view's, including the need for strAnalyticsDateCriteria to
                            // name an existing string column.
                            RcptCount = (from dtLogdat in objClassification.AsEnumerable()
                                         where dtLogdat.Field<string>("Group Name") == Mail.GroupName && dtLogdat.Field<string>(Valuestore.strAnalyticsDateCriteria) == Mail.MailboxName && dtLogdat.Field<string>("Message Type") == Mail.MsgType && ((DateTime)(dtLogdat.Field<DateTime>("Received Date"))).Hour == h
                                         select dtLogdat).Count();
                            objDataRow[h + ":00" + " to " + h + ":59"] = RcptCount.ToString();
                            // Each DateTime has exactly one hour, so the 24 counts sum to every
                            // row of the combination.
                            TotMailCount = TotMailCount + RcptCount;

                        }

                        objDataRow["Mail Count"] = TotMailCount.ToString();
                        objDataRow["Message Type"] = Mail.MsgType;

                        dtSrc.Rows.Add(objDataRow);

                        #endregion
                    }
                }

                #region Get the Data to Display
                dgvExchangeReports.Visibility = Visibility.Visible;
                NoRecordsPanel.Visibility = Visibility.Collapsed;
                btnExportReport.IsEnabled = btnEmailReport.IsEnabled = true;
                dgvExchangeReports.Columns.Clear();

                foreach (DataColumn dc in dtSrc.Columns)
                {
                    try
                    {
                        DataGridTextColumn dcSRCol = new DataGridTextColumn();
                        dcSRCol.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                        dcSRCol.MaxWidth = 300;
                        dcSRCol.MinWidth = 100;

                        Style sty = new Style(typeof(TextBlock));
                        sty.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        dcSRCol.ElementStyle = sty;

                        Style styTB = new Style(typeof(TextBox));
                        styTB.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        dcSRCol.EditingElementStyle = styTB;

                        dcSRCol.Binding = new System.Windows.Data.Binding(dc.ColumnName);

                        string strHeaderName = dc.ColumnName as string;

                        dcSRCol.Header = strHeaderName;
                        dgvExchangeReports.Columns.Add(dcSRCol);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetHourOfDayView", ex.Message);
                    }
                }
                dgvExchangeReports.ItemsSource = dtSrc.DefaultView;
                #endregion

                #endregion
            }

            catch (Exception ex)
            {
                // Logged under this method's name, and nothing is rethrown to the caller.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetHourOfDayView", ex.Message);
            }
        }

        /// <summary>
        /// Simplest of the three views: one row per distinct group, mailbox and message type, with
        /// a single Mail Count of all matching loaded rows and no time breakdown.
        /// </summary>
        private void GetSummaryView()
        {
            #region Local field

            DataTable objClassification = new DataTable();
            objClassification.Columns.Add("Group Name");
            objClassification.Columns.Add("Mailbox Name");
            objClassification.Columns.Add("Received Date", typeof(DateTime));
            objClassification.Columns.Add("Sender Address");
            objClassification.Columns.Add("Recipient Address");
            objClassification.Columns.Add("Subject");
            objClassification.Columns.Add("Message Type");

            DateTime FromDate;
            DateTime ToDate;
            DataTable dtSrc;

            #endregion

            try
            {
                #region Database Connection

                SPOnlineReporter.DatabaseSettings objSettings = new SPOnlineReporter.DatabaseSettings();
                string sqlServerIP = string.Empty;
                string sqlServerUsername = string.Empty;
                string sqlServerPassword = string.Empty;
                short databaseType = 0;
                short encryptType = 0;
                string TenantName = Valuestore.TenantName;
                string settingsFilePath = string.Format("{0}\\{1}\\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                object o = objSettings.GetSqlServerSettingsFromXML(settingsFilePath, ref databaseType, ref sqlServerIP, ref sqlServerUsername, ref sqlServerPassword, ref encryptType,TenantName);
                #endregion

                #region Construct DataTable

                #region AppSettings.AnalyticsDateRange
                DataTable dtRangeData=new DataTable();

                if (Valuestore.DBType == Database_Type.SQLite)
                {
                    SQLiteConnection DBObj = null;
                    DBObj = (SQLiteConnection)o;
                    string QueryStr = "SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM"
                            + " [GroupTrafficData] where [CurrentDate] = @CurrentDate";
                    using (SQLiteCommand SqlComObj = new SQLiteCommand(QueryStr, DBObj))
                    {
                        SqlComObj.CommandTimeout = 0;
                        SqlComObj.Parameters.AddWithValue("@CurrentDate", lastupdatedate.ToString("yyyy-MM-dd HH:mm:ss"));
                        using (SQLiteDataAdapter DBAdptr = new SQLiteDataAdapter(SqlComObj))
                        {
                            DBAdptr.Fill(dtRangeData);
                            if (dtRangeData.Rows.Count > 0)
                            {
                                foreach (DataRow r in dtRangeData.Rows)
                                {
                                    DataRow objnew = objClassification.NewRow();
                                    objnew["Group Name"] = r[0].ToString();
                                    objnew["Mailbox Name"] = r[1].ToString();
                                    objnew["Received Date"] = DateTime.Parse(r[2].ToString());
                                    objnew["Sender Address"] = r[3].ToString();
                                    objnew["Recipient Address"] = r[4].ToString();
                                    objnew["Subject"] = r[5].ToString();
                                    objnew["Message Type"] = r[6].ToString();
                                    objClassification.Rows.Add(objnew);
                                    objClassification.AcceptChanges();
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    SqlConnection DBObj = null;
                    DBObj = (SqlConnection)o;
                    string QueryStr = "SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM"
                            + " [GroupTrafficData] where [CurrentDate] = @CurrentDate";
                    using (SqlCommand SqlComObj = new SqlCommand(QueryStr, DBObj))
                    {
                        SqlComObj.CommandTimeout = 0;
                        SqlComObj.Parameters.AddWithValue("@CurrentDate", lastupdatedate.ToString("yyyy-MM-dd HH:mm:ss"));
                        using (SqlDataAdapter DBAdptr = new SqlDataAdapter(SqlComObj))
                        {
                            DBAdptr.Fill(dtRangeData);
                            if (dtRangeData.Rows.Count > 0)
                            {
                                foreach (DataRow r in dtRangeData.Rows)
                                {
                                    DataRow objnew = objClassification.NewRow();
                                    objnew["Group Name"] = r[0].ToString();
                                    objnew["Mailbox Name"] = r[1].ToString();
                                    objnew["Received Date"] = DateTime.Parse(r[2].ToString());
                                    objnew["Sender Address"] = r[3].ToString();
                                    objnew["Recipient Address"] = r[4].ToString();
                                    objnew["Subject"] = r[5].ToString();
                                    objnew["Message Type"] = r[6].ToString();
                                    objClassification.Rows.Add(objnew);
                                    objClassification.AcceptChanges();
                                }
                            }
                        }
                    }
                }
                #endregion

                FromDate = DateTime.Now;
                ToDate = DateTime.Now;
                GetSelectedDateTime(ref FromDate, ref ToDate);

                dtSrc = new DataTable();
                var withoutDupes = (from objdata in objClassification.AsEnumerable() select new { GroupName = objdata.Field<string>("Group Name"), MailboxName = objdata.Field<string>("Mailbox Name"), MsgType = objdata.Field<string>("Message Type") }).Distinct();

                dtSrc.Columns.Add("Group Name", typeof(string));
                dtSrc.Columns.Add("Mailbox Name", typeof(string));
                // Only four columns here, with Mail Count placed before Message Type as in the
                // other two views.
                dtSrc.Columns.Add("Mail Count", typeof(int));
                dtSrc.Columns.Add("Message Type", typeof(string));

                if (withoutDupes.ToList().Count > 0)
                {
                    foreach (var Mail in withoutDupes)
                    {
                        #region Insert Data to DataTable

                        DataRow objDataRow = dtSrc.NewRow();

                        objDataRow["Group Name"] = Mail.GroupName;
                        objDataRow["Mailbox Name"] = Mail.MailboxName;

                        int RcptCount = 0;
                        // Same filter as the other views without the time test. For the same
                        // loaded data, this count equals the Mail Count those views compute for
                        // the combination.
                        RcptCount = (from dtLogdat in objClassification.AsEnumerable()
                                     where dtLogdat.Field<string>("Group Name") == Mail.GroupName && dtLogdat.Field<string>(Valuestore.strAnalyticsDateCriteria) == Mail.MailboxName && dtLogdat.Field<string>("Message Type") == Mail.MsgType
                                     select dtLogdat).Count();
                        objDataRow["Mail Count"] = RcptCount.ToString();
                        objDataRow["Message Type"] = Mail.MsgType;

                        dtSrc.Rows.Add(objDataRow);

                        #endregion
                    }
                }

                #region Get the Data to Display
                // As in the other views, the grid is shown and the export and email buttons are
                // enabled even when dtSrc has no rows.
                dgvExchangeReports.Visibility = Visibility.Visible;
                NoRecordsPanel.Visibility = Visibility.Collapsed;
                btnExportReport.IsEnabled = btnEmailReport.IsEnabled = true;
                dgvExchangeReports.Columns.Clear();

                foreach (DataColumn dc in dtSrc.Columns)
                {
                    try
                    {
                        DataGridTextColumn dcSRCol = new DataGridTextColumn();
                        dcSRCol.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                        dcSRCol.MaxWidth = 300;
                        dcSRCol.MinWidth = 100;

                        Style sty = new Style(typeof(TextBlock));
                        sty.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        dcSRCol.ElementStyle = sty;

                        Style styTB = new Style(typeof(TextBox));
                        styTB.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        dcSRCol.EditingElementStyle = styTB;

                        dcSRCol.Binding = new System.Windows.Data.Binding(dc.ColumnName);

                        string strHeaderName = dc.ColumnName as string;

                        dcSRCol.Header = strHeaderName;
                        dgvExchangeReports.Columns.Add(dcSRCol);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummaryView", ex.Message);
                    }
                }
                dgvExchangeReports.ItemsSource = dtSrc.DefaultView;
                #endregion

                #endregion
            }

            catch (Exception ex)
            {
                // Logged under this method's name, and nothing is rethrown to the caller.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummaryView", ex.Message);
            }
        }
        #endregion

    }
}
