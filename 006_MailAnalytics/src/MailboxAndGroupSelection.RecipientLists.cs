/*
 * Turns period labels into date strings, converts text values into typed database values, loads
 * the newest cached mailbox or group rows from one of three database backends into the recipient
 * list view, and tracks which rows the user ticks. Each list-box mouse-up handler first calls
 * ResetRecipientView, then sets Reports, SelectedListBoxItem and cacheTableName.
 * LoadRecipientsByType reads those fields to choose the filter and the table; the groups handler
 * instead starts a background worker. The list view's ItemsSource and TrafficUserCollection are
 * the shared state. The checkbox handlers add to and remove from that collection, then compare its
 * count with the row count to keep the select-all box and the "selected of" label in step.
 */
using Microsoft.Win32;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json.Linq;
using Valuestore = MailSuite.Support.Valuestore;
using ListviewCol = IxneVio.ListviewCol;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : Window
    {
        /// <summary>
        /// Maps a period label, in any letter case, to one date or to a "start to end" pair. Each
        /// date is written by DateTime.ToString() in the current culture, with a midnight time. A
        /// label the switch does not know is returned unchanged, and a null value throws at
        /// ToLower.
        /// </summary>
        public string GetDateRange(string value)
        {
            string strDateValues = string.Empty;
            // Lowering the label first makes "Last Week" and "last week" land on the same case.
            string strValue = value.ToLower();
            switch (strValue)
            {
                case "yesterday":
                    // "yesterday" and "today" yield a single date, not a range.
                    strDateValues = DateTime.Now.AddDays(-1).Date.ToString();
                    break;
                case "today":
                    strDateValues = DateTime.Now.Date.ToString();
                    break;
                case "in the last 7 days":
                    // The range covers eight calendar days, counting both ends: on a Wednesday the
                    // 17th it runs from Wednesday the 10th to the 17th.
                    strDateValues = String.Format("{0} to {1}", DateTime.Now.AddDays(-7).Date.ToString(), DateTime.Now.Date.ToString());
                    break;
                case "last week":
                    {
                        DayOfWeek KselectedDayOfWeek = DayOfWeek.Sunday;
                        DateTime Ktoday = DateTime.Today;
                        // Walks back to the latest Sunday, at most six steps; if today is a
                        // Sunday, Ktoday stays on today.
                        while (Ktoday.DayOfWeek != KselectedDayOfWeek)
                        {
                            Ktoday = Ktoday.AddDays(-1);
                        }

                        // The previous week runs Sunday to Saturday before the current week: on
                        // Wednesday the 17th, Ktoday becomes Sunday the 14th, giving the 7th to
                        // the 13th.
                        DateTime previousWeekStart = Ktoday.AddDays(-7);
                        DateTime previousWeekEnd = Ktoday.AddDays(-1);

                        strDateValues = String.Format("{0} to {1}", previousWeekStart.Date.ToString(), previousWeekEnd.Date.ToString());
                    }

                    break;
                case "this week":
                    {
                        DayOfWeek KselectedDayOfWeek = DayOfWeek.Sunday;
                        DateTime Ktoday = DateTime.Today;
                        while (Ktoday.DayOfWeek != KselectedDayOfWeek)
                        {
                            Ktoday = Ktoday.AddDays(-1);
                        }

                        // The current week runs from this Sunday to the Saturday six days later,
                        // so it can include days still to come: on Wednesday the 17th it gives the
                        // 14th to the 20th.
                        DateTime WeekEnd = Ktoday.AddDays(6);

                        strDateValues = String.Format("{0} to {1}", Ktoday.Date.ToString(), WeekEnd.Date.ToString());
                    }
                    break;
                case "last month":
                    // Only Year and Month of this value are used, so AddMonths clamping the day
                    // (for example from a 31st to a 30th) does not change the result.
                    DateTime dateLastMonth = DateTime.Now.AddMonths(-1);

                    DateTime dateLestMonthFirstDate = new DateTime(dateLastMonth.Year, dateLastMonth.Month, 1);

                    // DaysInMonth supplies the last day, including 29 for February in leap years.
                    DateTime dateLestMonthlastDate = new DateTime(dateLastMonth.Year, dateLastMonth.Month, DateTime.DaysInMonth(dateLastMonth.Year, dateLastMonth.Month));

                    strDateValues = String.Format("{0} to {1}", dateLestMonthFirstDate.Date.ToString(), dateLestMonthlastDate.Date.ToString());
                    break;
                case "this month":
                    // The whole current month is returned, including days that have not yet
                    // happened.
                    DateTime dateThisMonthFirstDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

                    DateTime dateThisMonthlastDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                    strDateValues = String.Format("{0} to {1}", dateThisMonthFirstDate.Date.ToString(), dateThisMonthlastDate.Date.ToString());
                    break;
                default:
                    // Labels the switch does not know, such as text that is already a custom
                    // range, pass through unchanged.
                    strDateValues = value;
                    break;
            }
            return strDateValues;
        }
        /// <summary>
        /// Converts a text value into an object for the .NET type name given in dataType. A null
        /// value maps to the matching SqlTypes Null, except TimeSpan, which gives TimeSpan.Zero.
        /// Several types come back as strings, some wrapped in single quotes, ready to be placed
        /// into SQL text. Parse errors are logged, and output then still holds the text value set
        /// before the switch.
        /// </summary>
        private object convertvaluetodbtype(string value, string dataType)
        {
            object output;
            try
            {
                // Quotes are doubled only when dataType is exactly "System.String", so it's
                // becomes it''s; for other types the text is left as it is.
                if (value != null && dataType == "System.String")
                {
                    if (value.ToString().Contains("'"))
                    {
                        value = value.ToString().Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }

            // output starts as the text, so a parse that throws below leaves the text as the
            // return value.
            output = value;
            try
            {
                // "System.String" has no case of its own and falls to default, so it's comes back
                // as 'it''s' with surrounding quotes.
                switch (dataType)
                {
                    case "System.Int64":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Both commas and dots are stripped before parsing, so "1,234.56"
                            // becomes 123456 and "12.0" becomes 120.
                            if (value.Contains(','))
                            {
                                value = value.Replace(",", "");
                            }
                            if (value.Contains('.'))
                            {
                                value = value.Replace(".", "");
                            }
                            // Int64.Parse uses the current culture; non-numeric or out-of-range
                            // text throws and is caught below.
                            output = Int64.Parse(value);
                        }
                        break;
                    case "System.Byte[]":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // GetBytes produces an array; the text of the value is what is
                            // returned, wrapped in quotes.
                            output = System.Text.Encoding.ASCII.GetBytes(value);
                            output = string.Format("'{0}'", value);
                        }
                        break;
                    case "System.Boolean":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // yes, no, 1 and 0 are mapped to "true" or "false" in any case; any
                            // other text goes straight to Boolean.Parse, which accepts true or
                            // false in any case and throws otherwise.
                            if (value.ToLower() == "yes")
                                value = "true";
                            if (value.ToLower() == "no")
                                value = "false";
                            if (value.ToLower() == "1")
                                value = "true";
                            if (value.ToLower() == "0")
                                value = "false";
                            output = Boolean.Parse(value);
                        }
                        break;
                    case "System.DateTime":
                        {
                            if (value != null)
                            {
                                // Parsed with the invariant culture, which reads month before day,
                                // and rendered as sortable "yyyy-MM-dd HH:mm:ss" text without
                                // quotes.
                                output = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                                output = string.Format("{0}", output);
                            }
                            else
                            {
                                output = System.Data.SqlTypes.SqlDateTime.Null;
                            }
                            break;
                        }
                    case "System.DateTimeOffset":
                        if (value == null)
                        {
                            // A DateTimeOffset null gives the same SqlDateTime.Null as DateTime,
                            // and non-null text is formatted the same way, so any offset in the
                            // text is not kept in the output.
                            output = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            output = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            output = string.Format("{0}", output);
                        }
                        break;
                    case "System.Decimal":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are removed here, so "1,234.5" parses to 1234.5 where
                            // the current culture uses a dot as the decimal separator.
                            if (value.Contains(','))
                            {
                                value = value.Replace(",", "");
                            }
                            output = Decimal.Parse(value);
                        }
                        break;
                    case "System.Double":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (value.Contains(','))
                            {
                                value = value.Replace(",", "");
                            }
                            // Same comma handling as Decimal; Double.Parse also uses the current
                            // culture.
                            output = Double.Parse(value);
                        }
                        break;
                    case "System.Int32":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (value.Contains(','))
                            {
                                value = value.Replace(",", "");
                            }
                            // Same stripping as Int64: "12.0" becomes 120, and results above
                            // Int32.MaxValue throw.
                            if (value.Contains('.'))
                            {
                                value = value.Replace(".", "");
                            }
                            output = Int32.Parse(value);
                        }
                        break;
                    case "System.Single":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Single is parsed only to check it, then returned as unquoted text.
                            output = Single.Parse(value);
                            output = string.Format("{0}", output);
                        }
                        break;
                    case "System.Int16":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (value.Contains(','))
                            {
                                value = value.Replace(",", "");
                            }
                            if (value.Contains('.'))
                            {
                                value = value.Replace(".", "");
                            }
                            // After stripping, anything outside -32768 to 32767 throws and leaves
                            // the text as the output.
                            output = Int16.Parse(value);
                        }
                        break;
                    case "System.TimeSpan":
                        if (value == null)
                        {
                            // A null TimeSpan returns TimeSpan.Zero rather than a SQL null.
                            output = TimeSpan.Zero;
                        }
                        else
                        {
                            output = TimeSpan.Parse(value);
                            // TimeSpan, Byte and Guid are parsed to check them and then returned
                            // as quoted text, e.g. "1:30" becomes '01:30:00'.
                            output = string.Format("'{0}'", output);
                        }
                        break;
                    case "System.Byte":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            output = Byte.Parse(value);
                            output = string.Format("'{0}'", output);
                        }
                        break;
                    case "System.Guid":
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // Malformed text makes Guid.Parse throw, leaving the raw text as the
                            // output.
                            output = Guid.Parse(value);
                            output = string.Format("'{0}'", output);
                        }
                        break;
                    // The default case covers "System.String" and any unlisted type name: quoted
                    // text, or SqlString.Null for null.
                    default:
                        if (value == null)
                        {
                            output = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            output = value;
                            output = string.Format("'{0}'", output);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", ex.Message);
            }
            return output;
        }

        /// <summary>
        /// Puts the recipient pane into its loaded state. It hides the progress UI, re-enables
        /// refresh and the list box, then shows either the no-data label or enables Next,
        /// select-all and search. It writes the found count with a noun chosen by Reports. It sets
        /// controls directly, so it must run on the UI thread.
        /// </summary>
        private void ShowRecipientsLoaded()
        {
            progressBar.Visibility = System.Windows.Visibility.Hidden;
            status.Visibility = System.Windows.Visibility.Collapsed;
            btnRefreshUser.IsEnabled = true;

            if (xz != null)
            {
                xz = null;
            }

            // With no rows, the select-all checkbox and btnSearchUser are disabled so nothing can be
            // selected from an empty list.
            if (lvwSelectedUsers.Items.Count == 0)
            {
                lblNoDataFound.Visibility = System.Windows.Visibility.Visible;
                lblNoDataFound.BringIntoView();
                lblSelectionCount.Content = string.Empty;
                chkSelectAll.IsEnabled = false;
                btnSearchUser.IsEnabled = false;
            }
            else
            {
                lblNoDataFound.Visibility = System.Windows.Visibility.Collapsed;
                // btnNext is only enabled here; the empty branch does not touch it, so it keeps
                // whatever state it had.
                btnNext.IsEnabled = true;
                chkSelectAll.IsEnabled = true;
                btnSearchUser.IsEnabled = true;
            }

            spCacheLastUpdated.Visibility = System.Windows.Visibility.Visible;
            lblExchangeMailboxCache.Visibility = System.Windows.Visibility.Visible;
            lbUsersAndGroups.IsEnabled = true;

            progressBar.IsIndeterminate = false;

            lblSelectionCount.Visibility = System.Windows.Visibility.Visible;
            // Reports picks the noun: 5 rows with Reports == 2 shows "5 group(s) found."; any
            // other Reports value leaves the label content unchanged.
            if (Reports == 0)
            {
                lblSelectionCount.Content = string.Format("{0}", lvwSelectedUsers.Items.Count) + " mailbox(es) found.";
            }
            else if (Reports == 2)
            {
                lblSelectionCount.Content = string.Format("{0}", lvwSelectedUsers.Items.Count) + " group(s) found.";
            }
            else if (Reports == 4)
            {
                lblSelectionCount.Content = string.Format("{0}", lvwSelectedUsers.Items.Count) + " public folder(s) found.";
            }
        }
        /// <summary>
        /// Clears the list view and the selection before a new recipient type is loaded, so rows
        /// and ticks from the previous type do not carry over.
        /// </summary>
        private void ResetRecipientView()
        {
            lblSelectionCount.Visibility = System.Windows.Visibility.Collapsed;
            lblNoDataFound.Visibility = System.Windows.Visibility.Collapsed;
            spCacheLastUpdated.Visibility = System.Windows.Visibility.Visible;
            lblExchangeMailboxCache.Visibility = System.Windows.Visibility.Visible;
            btnRefreshUser.IsEnabled = true;

            // Emptying both the rows and TrafficUserCollection makes the checkbox handlers' count
            // comparisons start from zero.
            lvwSelectedUsers.ItemsSource = null;
            TrafficUserCollection.Clear();

            // The list box stays disabled until a load finishes, which keeps another type from
            // being clicked mid-load; LoadRecipientsByType and ShowRecipientsLoaded re-enable it.
            lbUsersAndGroups.IsEnabled = false;
            chkAdditionalFolder.IsChecked = false;
            chkAdditionalFolder.Visibility = System.Windows.Visibility.Visible;

            // The handler is detached while the box is unticked, so ChkSelectAll_Unchecked does
            // not run, and is reattached so later user clicks still reach it.
            chkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
            chkSelectAll.IsChecked = false;
            chkSelectAll.Unchecked += ChkSelectAll_Unchecked;
        }

        /// <summary>
        /// User mailboxes use Reports 0 and the mailbox cache table; LoadRecipientsByType runs here
        /// on the UI thread, where its Dispatcher.Invoke calls run inline.
        /// </summary>
        private void lstAllMailboxes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ResetRecipientView();
                Reports = 0;
                SelectedListBoxItem = "Mailboxes";
                cacheTableName = "Cache_Analytics_Mailbox";
                LoadRecipientsByType();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstAllMailboxes_MouseUp", ex.Message);
            }
        }
        /// <summary>
        /// Shared mailboxes read the same table as Mailboxes; LoadRecipientsByType tells them apart
        /// by ObjectType 'True' versus 'False'.
        /// </summary>
        private void lstSharedMailboxes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ResetRecipientView();
                Reports = 0;
                SelectedListBoxItem = "Shared Mailboxes";
                cacheTableName = "Cache_Analytics_Mailbox";
                LoadRecipientsByType();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstSharedMailboxes_MouseUp", ex.Message);
            }
        }
        /// <summary>
        /// Groups take a different path: EnumerateRecipients, then a background worker whose DoWork
        /// and RunWorkerCompleted handlers do the loading.
        /// </summary>
        private void lstDistributionGroups_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ResetRecipientView();
                Reports = 2;
                SelectedListBoxItem = "Distribution Groups";
                cacheTableName = "Cache_Analytics_Groups";
                EnumerateRecipients();
                // RefreshAllUsers is set before RunWorkerAsync so it is already in place when the
                // worker starts.
                RefreshAllUsers = true;
                // A new worker is made on each click, with both handlers attached before
                // RunWorkerAsync.
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += backgroundWorker_DoWork;
                backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
                backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstDistributionGroups_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Reads the database settings file, picks the SQL Server, Access or SQLite path by the
        /// connection's type name, loads the latest cached rows for cacheTableName, and fills the list
        /// sorted by display name. UI changes go through Dispatcher.Invoke so the method can also
        /// run on a worker thread.
        /// </summary>
        private void LoadRecipientsByType()
        {
            try
            {
                string logPath = GetInventory.getLogFOlder();
                // The settings XML lives in a fixed settings subfolder under the log folder
                // returned by getLogFOlder.
                string serverSettingFilePath = string.Format(@"{0}\{1}\{2}.XML", logPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string sqlServerName = string.Empty;
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string userName = string.Empty;
                string password = string.Empty;
                short databaseType = 0;
                short authenticationType = 0;
                // GetSqlServerSettingsFromXML fills the ref values and returns a connection
                // object; only that object's type is used below, and the ref values are not read
                // again here.
                object connection = databaseSettings.GetSqlServerSettingsFromXML(serverSettingFilePath, ref databaseType, ref sqlServerName, ref userName, ref password, ref authenticationType, Valuestore.TenantName);

                DataTable recordsTable = new DataTable();

                string RecipientTypeDetails = string.Empty;

                // SelectedListBoxItem becomes a WHERE fragment; "All Mailboxes", "Public Folders"
                // and any unmatched text give an empty filter, so every row of the latest session
                // is returned.
                if (SelectedListBoxItem == "All Mailboxes")
                {
                    RecipientTypeDetails = "";
                }
                else if (SelectedListBoxItem == "Mailboxes")
                {
                    RecipientTypeDetails = string.Format("[ObjectType] = '{0}'", "False");
                }
                else if (SelectedListBoxItem == "Shared Mailboxes")
                {
                    RecipientTypeDetails = string.Format("[ObjectType] = '{0}'", "True");
                }
                else if (SelectedListBoxItem == "Distribution Groups")
                {
                    RecipientTypeDetails = string.Format("[ObjectType] = '{0}'", "MailUniversalDistributionGroup");
                }
                else if (SelectedListBoxItem == "Public Folders")
                {
                    RecipientTypeDetails = "";
                }

                // The backend is chosen by matching text in the lowered connection.ToString().
                // "sqliteconnection" does not contain "sqlconnection", so SQLite reaches the last
                // branch. Any other type fails the cast there and lands in the catch.
                if (connection.ToString().ToLower().Contains("sqlconnection") == true)
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;

                    // Only the SQL Server path qualifies the table with [dbo].; the other two use
                    // the bracketed name alone.
                    recordsTable = GetRecordsFromSql("[dbo].[" + cacheTableName + "]", sqlConnection, RecipientTypeDetails);
                }

                else if (connection.ToString().ToLower().Contains("oledbconnection") == true)
                {
                    OleDbConnection oleDbConnection = (OleDbConnection)connection;

                    recordsTable = GetRecordsFromMdb("[" + cacheTableName + "]", oleDbConnection, RecipientTypeDetails);
                }

                else
                {
                    SQLiteConnection sqliteConnection = (SQLiteConnection)connection;

                    recordsTable = GetRecordsFromSQLite("[" + cacheTableName + "]", sqliteConnection, RecipientTypeDetails);
                }

                // Old rows are cleared even when the query returns nothing, so an empty or failed
                // query leaves an empty list rather than the previous type's rows.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    lvwSelectedUsers.ItemsSource = null;
                    TrafficUserCollection.Clear();
                }));

                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> lstSelectedMailbox = new List<string>();

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        foreach (DataRow dr in recordsTable.Rows)
                        {
                            Listviewcollection.Add(new ListviewCol()
                            {
                                MBName = dr["DisplayName"].ToString(),
                                MBEmailAddress = dr["Email"].ToString(),
                                MBDistingName = dr["DistinguishedName"].ToString(),
                                MBAlias = dr["Alias"].ToString(),
                                MBType = dr["ObjectType"].ToString()
                            });

                        }

                        // Rows are sorted ascending by display name; ItemsSource enumerates the
                        // OrderBy sequence itself.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(item => item.MBName);

                        lvwSelectedUsers.SelectedItem = null;
                    }));
                }

                // Same end state as ShowRecipientsLoaded, but marshalled through the Dispatcher
                // and leaving the progress bar untouched.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    lblSelectionCount.Visibility = System.Windows.Visibility.Collapsed;
                    lblNoDataFound.Visibility = System.Windows.Visibility.Collapsed;
                    lbUsersAndGroups.IsEnabled = true;
                    btnRefreshUser.IsEnabled = true;
                    // Search is enabled here and then disabled again in the empty branch below.
                    btnSearchUser.IsEnabled = true;

                    lblSelectionCount.Visibility = System.Windows.Visibility.Visible;
                    if (lvwSelectedUsers.Items.Count == 0)
                    {
                        lblNoDataFound.Visibility = System.Windows.Visibility.Visible;
                        lblNoDataFound.BringIntoView();
                        lblSelectionCount.Content = string.Empty;
                        chkSelectAll.IsEnabled = false;
                        btnSearchUser.IsEnabled = false;
                    }
                    else
                    {
                        lblNoDataFound.Visibility = System.Windows.Visibility.Collapsed;
                        btnNext.IsEnabled = true;
                        chkSelectAll.IsEnabled = true;
                        btnSearchUser.IsEnabled = true;
                    }

                    if (Reports == 0)
                    {
                        lblSelectionCount.Content = string.Format("{0}", lvwSelectedUsers.Items.Count) + " mailbox(es) found.";
                    }
                    else if (Reports == 2)
                    {
                        lblSelectionCount.Content = string.Format("{0}", lvwSelectedUsers.Items.Count) + " group(s) found.";
                    }
                    else if (Reports == 4)
                    {
                        lblSelectionCount.Content = string.Format("{0}", lvwSelectedUsers.Items.Count) + " public folder(s) found.";
                    }
                }));
            }
            catch (Exception ex)
            {
                // Errors are logged under fixed labels rather than ModuleName.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupSelectionDialogMain", "GeGroupsRecipientType", ex.Message);
            }
        }
        /// <summary>
        /// Returns the rows of the newest session, those whose [Session Index] equals the table's
        /// maximum, optionally narrowed by the ObjectType clause. On error the message is logged
        /// and the empty or partly filled table is returned.
        /// </summary>
        private DataTable GetRecordsFromSql(string tableName, SqlConnection sqlcon, string RecipientTypeDetails)
        {
            DataTable dataTable = new DataTable();
            string RecipientFilter = string.Empty;
            try
            {
                if (RecipientTypeDetails != "")
                {
                    // The clause is appended after the subquery, giving e.g. "...FROM
                    // [dbo].[Cache_Analytics_Mailbox]) AND [ObjectType] = 'True'".
                    RecipientFilter = string.Format(" AND {0}", RecipientTypeDetails);
                }

                string querystring = string.Empty;

                querystring = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, RecipientFilter);

                SqlCommand cmd = new SqlCommand(querystring, sqlcon);
                // A CommandTimeout of 0 makes the command wait with no time limit.
                cmd.CommandTimeout = 0;

                SqlDataAdapter _sqlDataAdapter = new SqlDataAdapter();
                _sqlDataAdapter.SelectCommand = cmd;
                // Fill opens a closed connection itself; the Close that follows leaves the
                // caller's connection closed after a successful read, while an exception skips it.
                _sqlDataAdapter.Fill(dataTable);
                sqlcon.Close();
                _sqlDataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return dataTable;
        }
        /// <summary>
        /// Same newest-session query as GetRecordsFromSql, sent through OleDb for an Access
        /// database; the connection is closed after a successful fill.
        /// </summary>
        private DataTable GetRecordsFromMdb(string tableName, OleDbConnection oleDbCon, string RecipientTypeDetails)
        {
            DataTable dataTable = new DataTable();
            string RecipientFilter = string.Empty;
            try
            {
                if (RecipientTypeDetails != "")
                {
                    RecipientFilter = string.Format(" AND {0}", RecipientTypeDetails);
                }

                string querystring = string.Empty;

                querystring = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, RecipientFilter);

                OleDbCommand cmd = new OleDbCommand(querystring, oleDbCon);
                cmd.CommandTimeout = 0;

                OleDbDataAdapter _oleDbDataAdapter = new OleDbDataAdapter();
                _oleDbDataAdapter.SelectCommand = cmd;
                _oleDbDataAdapter.Fill(dataTable);
                oleDbCon.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
            return dataTable;
        }
        /// <summary>
        /// Same newest-session query for SQLite. When a filter is present, the trailing COLLATE
        /// NOCASE makes the ObjectType comparison ignore case.
        /// </summary>
        private DataTable GetRecordsFromSQLite(string tableName, SQLiteConnection sqlite_conn, string RecipientTypeDetails)
        {
            DataTable dataTable = new DataTable();
            string RecipientFilter = string.Empty;
            try
            {
                if (RecipientTypeDetails != "")
                {
                    RecipientFilter = string.Format(" AND {0}", RecipientTypeDetails);
                }

                string querystring = string.Empty;

                querystring = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", tableName, RecipientFilter);

                SQLiteCommand cmd = new SQLiteCommand(querystring, sqlite_conn);
                cmd.CommandTimeout = 0;

                SQLiteDataAdapter _sqlDataAdapter = new SQLiteDataAdapter();
                _sqlDataAdapter.SelectCommand = cmd;
                _sqlDataAdapter.Fill(dataTable);
                sqlite_conn.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSQLite", ex.Message);
            }
            return dataTable;
        }
        /// <summary>
        /// Adds ticked rows to TrafficUserCollection. In trial mode, once ExchMailboxLimit is
        /// reached, it rebuilds the list so already-selected rows stay ticked and the new one is
        /// not, shows a message and returns. Otherwise it ticks the select-all box silently when
        /// every row is selected and refreshes the "selected of" label.
        /// </summary>
        private void MailboxItem_Checked(object sender, RoutedEventArgs e)
        {
            var MB_checkBox = sender as CheckBox;
            // sender must be a CheckBox with a non-null Tag; otherwise this line throws, and
            // nothing here catches it.
            string Tagval = MB_checkBox.Tag.ToString();
            // Rows are matched by their Tag (the address), which the checkbox carries.
            IEnumerable<ListviewCol> checkedItems = lvwSelectedUsers.Items.Cast<ListviewCol>()
                                                    .Where(listItem => listItem.Tag == Tagval);
            if (_isTrial == true)
            {
                if (checkedItems.ToList().Count > 0)
                {
                    foreach (ListviewCol checkedItem in checkedItems.ToList())
                    {
                        // The limit is checked per item: with a limit of 10 and 10 already
                        // selected, the 11th tick goes to the else branch.
                        if (TrafficUserCollection.Count < ExchMailboxLimit)
                        {
                            Valuestore.TrafficLogUserSelection tluuSelecedUser = new Valuestore.TrafficLogUserSelection
                            {
                                EmailAddress = checkedItem.MBEmailAddress
                                ,
                                Username = checkedItem.MBName
                                ,
                                ObjectType = UserObjectType
                            };
                            TrafficUserCollection.Add(tluuSelecedUser);
                        }
                        else
                        {
                            // The rebuilt rows get Tag set to their address and MBItem true only
                            // when that address is already in TrafficUserCollection, so the row
                            // just ticked comes back with MBItem false.
                            List<ListviewCol> lstUnselectedlist = new List<ListviewCol>();

                            foreach (ListviewCol item in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listItem => listItem).ToList())
                            {
                                if (TrafficUserCollection.Any(TrafficUser => TrafficUser.EmailAddress == item.Tag.ToString()))
                                {
                                    ListviewCol lstvwcoll1 = new ListviewCol()
                                    {
                                        Tag = item.MBEmailAddress,
                                        MBItem = true,
                                        MBName = item.MBName,
                                        MBEmailAddress = item.MBEmailAddress,
                                        MBDistingName = item.MBDistingName,
                                        MBAlias = item.MBAlias,
                                        MBIdentity = item.MBIdentity,
                                        MBType = item.MBType,
                                        MBColor = "No"
                                    };
                                    lstUnselectedlist.Add(lstvwcoll1);

                                }
                                else
                                {
                                    ListviewCol lstvwcoll = new ListviewCol()
                                    {
                                        Tag = item.MBEmailAddress,
                                        MBItem = false,
                                        MBName = item.MBName,
                                        MBEmailAddress = item.MBEmailAddress,
                                        MBDistingName = item.MBDistingName,
                                        MBAlias = item.MBAlias,
                                        MBIdentity = item.MBIdentity,
                                        MBType = item.MBType,
                                        MBColor = "No"
                                    };
                                    lstUnselectedlist.Add(lstvwcoll);
                                }
                            }

                            // The rebuilt list replaces ItemsSource, sorted by name like the
                            // original load.
                            lvwSelectedUsers.ItemsSource = lstUnselectedlist.OrderBy(listItem => listItem.MBName);

                            System.Windows.MessageBox.Show(string.Format("The {0} allows you to generate report for {1} mailboxes only.", Valuestore.gstrLicenseType, ExchMailboxLimit), "Fabrikam Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                            // Returning here skips the select-all and count updates below.
                            return;
                        }
                    }
                }
            }
            else
            {
                // Outside trial mode there is no limit, and entries are added without checking
                // whether the address is already present.
                if (checkedItems.ToList().Count > 0)
                {
                    foreach (ListviewCol checkedItem in checkedItems.ToList())
                    {
                        Valuestore.TrafficLogUserSelection tluuSelecedUser = new Valuestore.TrafficLogUserSelection
                        {
                            EmailAddress = checkedItem.MBEmailAddress
                            ,
                            Username = checkedItem.MBName
                            ,
                            ObjectType = UserObjectType
                        };
                        TrafficUserCollection.Add(tluuSelecedUser);
                    }
                }
            }
            // When every row is selected, the header box is ticked with its Checked handler
            // detached, so ChkSelectAll_Checked does not run.
            if (lvwSelectedUsers.Items.Count == TrafficUserCollection.ToList().Count)
            {
                chkSelectAll.Checked -= ChkSelectAll_Checked;
                chkSelectAll.IsChecked = true;
                chkSelectAll.Checked += ChkSelectAll_Checked;
            }
            lblSelectionCount.Visibility = System.Windows.Visibility.Visible;
            // Shows e.g. "3 selected of 20.".
            lblSelectionCount.Content = string.Format("{0}", TrafficUserCollection.Count) + " selected of " + lvwSelectedUsers.Items.Count + ".";
        }
        /// <summary>
        /// Removes the first selected entry with the unticked row's address; if none matches,
        /// nothing is removed, but the header box and label are still brought up to date.
        /// </summary>
        private void MailboxItem_Unchecked(object sender, RoutedEventArgs e)
        {
            var MB_checkBox = sender as CheckBox;
            string Tagval = MB_checkBox.Tag.ToString();
            // Selected entries are matched by their address, the checkbox's Tag; only the first
            // match is removed per uncheck.
            IEnumerable<Valuestore.TrafficLogUserSelection> uncheckedUsers = TrafficUserCollection.Cast<Valuestore.TrafficLogUserSelection>()
                                                                             .Where(selectedUser => selectedUser.EmailAddress == Tagval);
            if (uncheckedUsers.ToList().Count > 0)
            {
                TrafficUserCollection.Remove(uncheckedUsers.ToList()[0]);
            }
            // The header checkbox is cleared without firing ChkSelectAll_Unchecked, so clearing it here
            // does not deselect every row.
            if (lvwSelectedUsers.Items.Count != TrafficUserCollection.ToList().Count)
            {
                chkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
                chkSelectAll.IsChecked = false;
                chkSelectAll.Unchecked += ChkSelectAll_Unchecked;
            }
            lblSelectionCount.Visibility = System.Windows.Visibility.Visible;
            // Shows the new count, e.g. "2 selected of 20." after unticking one of three.
            lblSelectionCount.Content = string.Format("{0}", TrafficUserCollection.Count) + " selected of " + lvwSelectedUsers.Items.Count + ".";
        }
    }
}
