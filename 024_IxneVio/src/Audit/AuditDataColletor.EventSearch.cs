/*
 * Reads which audit events the user ticked across fourteen category list boxes, turns the chosen
 * date-range option into start and end dates, filters and opens those lists as the user types in
 * the search box, and converts PowerShell audit objects into a DataTable. GetSelectedEvents fills
 * the shared selectedEvents list through GetFileEvents and then calls GetDateRange. Each selected
 * entry keeps its list box name, which GetCategoryName, GetTableName and GetExpanderName map to a
 * display label, a table name and an expander. ReturnDataTable stamps every row with that label
 * and the shared currentDate field, and CheckWhetherItemExists looks up an Identity in a SQL
 * Server or SQLite table. On load the window hosts the schedule panel and, in edit mode, restores
 * a saved task's settings.
 */
using SPOnlineReporter.RecipientPickers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using MailExport;
using Pelvera.Office.Application.Configuration;
using Pelvera.Office.Application.Runspace;
using Pelvera.Office.Application.Logging;
using System.Xml.Linq;
using Pelvera.Office.Application;
using PelveraTaskScheduler;

namespace IxneVio.Audit
{
    public partial class AuditDataColletor : Window
    {
        #region Methods

        /// <summary>
        /// Turns each PSObject into one row. The Category label comes from lstBoxName through
        /// GetCategoryName, and CurrentDate comes from the currentDate field, so that field should
        /// be set before the call. The SessionIndex column receives the activity count computed
        /// from AuditData below.
        /// </summary>
        private DataTable ReturnDataTable(Collection<PSObject> objectColl, string lstBoxName, int sessionIndex)
        {
            DataTable returnData = new DataTable();
            try
            {
                returnData.Columns.Add("Category");
                returnData.Columns.Add("Operations");
                // Creation Date, Result Index, Result Count, SessionIndex and CurrentDate are
                // typed columns, so values stored in them must convert to DateTime or int. The
                // other columns are string columns.
                returnData.Columns.Add("Creation Date", typeof(DateTime));
                returnData.Columns.Add("User Id");
                returnData.Columns.Add("Event Details");
                returnData.Columns.Add("Result Index", typeof(int));
                returnData.Columns.Add("Result Count", typeof(int));
                returnData.Columns.Add("Identity");
                returnData.Columns.Add("SessionIndex", typeof(int));
                returnData.Columns.Add("CurrentDate", typeof(DateTime));

                foreach (PSObject entry in objectColl)
                {
                    // Each entry has its own try, so one bad entry is logged and skipped while the
                    // rest are still added. The table can therefore hold fewer rows than
                    // objectColl.
                    try
                    {
                        DataRow row = returnData.NewRow();
                        row["Category"] = GetCategoryName(lstBoxName);
                        // A failure while reading or storing any of these properties ends this
                        // entry's try block before the row is added.
                        row["Operations"] = entry.Properties["Operations"].Value;
                        row["Creation Date"] = entry.Properties["CreationDate"].Value;
                        row["User Id"] = entry.Properties["UserIds"].Value;
                        row["Event Details"] = entry.Properties["AuditData"].Value;
                        row["Result Index"] = entry.Properties["ResultIndex"].Value;
                        row["Result Count"] = entry.Properties["ResultCount"].Value;
                        row["Identity"] = entry.Properties["Identity"].Value;

                        // These defaults stand when AuditData is null or parsing fails before the
                        // split, so such a row gets an activity count of 0.
                        int activityCount = 0;
                        string extendedProperties = string.Empty;
                        string actor = string.Empty;
                        string target = string.Empty;

                        try
                        {
                            // AuditData is handled as JSON text and measured by string cutting.
                            // The ExtendedProperties, Actor and Target arrays are cut out in that
                            // order, each search running on the text left by the previous cut. The
                            // count is the number of comma-separated pieces left, plus one for
                            // each array found. For {"A":1,"Actor":[{"ID":"x","Type":0}],"B":2}
                            // the cut is "Actor":[{"ID":"x","Type":0}], which leaves
                            // {"A":1,"B":2}. That gives two pieces, so the count is 3.
                            if (entry.Properties["AuditData"].Value != null)
                            {
                                string auditDataValue = entry.Properties["AuditData"].Value.ToString();

                                if (auditDataValue.Contains("\"ExtendedProperties\":[{"))
                                {
                                    int beginIndex = auditDataValue.IndexOf("\"ExtendedProperties\":[{");
                                    int endIndex = auditDataValue.IndexOf("}]", beginIndex);
                                    // The length adds 3 past the start of the first "}]" after
                                    // the array start, so the cut keeps "}]" plus one more
                                    // character, usually the comma after the array.
                                    extendedProperties = auditDataValue.Substring(beginIndex, endIndex - beginIndex + 3);
                                    // Replace removes every occurrence of the cut text, not only
                                    // the first. Afterwards the prefix and "}]" are stripped from
                                    // the cut itself, leaving the array's inner fields.
                                    auditDataValue = auditDataValue.Replace(extendedProperties, "");
                                    extendedProperties = extendedProperties.Replace("\"ExtendedProperties\":[{", "");
                                    extendedProperties = extendedProperties.Replace("}]", "");
                                }
                                // Same cut as for ExtendedProperties, applied to the already
                                // shortened text. The trimmed actor and target text is used here
                                // only to decide whether one is added to the count.
                                if (auditDataValue.Contains("\"Actor\":[{"))
                                {
                                    int beginIndex = auditDataValue.IndexOf("\"Actor\":[{");
                                    int endIndex = auditDataValue.IndexOf("}]", beginIndex);
                                    actor = auditDataValue.Substring(beginIndex, endIndex - beginIndex + 3);
                                    auditDataValue = auditDataValue.Replace(actor, "");
                                    actor = actor.Replace("\"Actor\":[{", "");
                                    actor = actor.Replace("}]", "");
                                }
                                if (auditDataValue.Contains("\"Target\":[{"))
                                {
                                    int beginIndex = auditDataValue.IndexOf("\"Target\":[{");
                                    int endIndex = auditDataValue.IndexOf("}]", beginIndex);
                                    target = auditDataValue.Substring(beginIndex, endIndex - beginIndex + 3);
                                    auditDataValue = auditDataValue.Replace(target, "");
                                    target = target.Replace("\"Target\":[{", "");
                                    target = target.Replace("}]", "");
                                }

                                // Split yields one more piece than there are commas, so text with
                                // no comma counts as 1. Commas inside quoted values also split.
                                activityCount = auditDataValue.Split(',').Length;

                                // Each removed array counts as a single item, however many fields
                                // it held.
                                if (extendedProperties != "")
                                {
                                    activityCount = activityCount + 1;
                                }
                                if (actor != "")
                                {
                                    activityCount = activityCount + 1;
                                }
                                if (target != "")
                                {
                                    activityCount = activityCount + 1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parsing failure is logged and the row is still added, carrying the
                            // count reached so far.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ReturnDataTable", ex.Message);
                        }
                        // Every row produced by one call takes its CurrentDate from the same
                        // currentDate field.
                        row["SessionIndex"] = activityCount;
                        row["CurrentDate"] = currentDate;

                        returnData.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ReturnDataTable", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only if building the columns or walking objectColl fails, for example
                // when the collection is null. The table is returned with whatever columns and
                // rows were made so far.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ReturnDataTable", ex.Message);
            }

            return returnData;
        }

        /// <summary>
        /// Collects the ticked events into selectedEvents and, only when at least one is ticked,
        /// sets the date range. Because the dates are passed by ref, the caller's values come back
        /// unchanged when nothing is ticked.
        /// </summary>
        private void GetSelectedEvents(ref DateTime? startDate, ref DateTime? endDate)
        {
            try
            {
                // Clearing first means each call reflects only the current ticks, with no entries
                // left over from an earlier search.
                selectedEvents.Clear();

                // Every category list is read in this order, which is also the order entries
                // appear in selectedEvents.
                ListBox[] fileListbox = { lstAuditFile, lstAuditFolder, lstAuditSharing, lstAuditSync, lstAuditSPAdmin, lstAuditMailbox, lstAuditUser, lstAuditGroup, lstAuditApplication, lstAuditRole, lstAuditDirectory, lstAuditMicrosoftTeam, lstAuditeDiscovery, lstAuditSitePermission };
                foreach (ListBox targetListbox in fileListbox)
                {
                    // A list that throws is logged and skipped, so the remaining lists are still
                    // read.
                    try
                    {
                        GetFileEvents(targetListbox);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getselectedevents()", ex.Message);
                    }
                }

                if (selectedEvents.Count > 0)
                {
                    // GetDateRange keeps the time of day in what it returns. The two steps below
                    // widen the range to whole days, and they run only here, not inside
                    // GetDateRange.
                    GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.SelectedDate, out startDate, out endDate);
                    if (startDate != null)
                    {
                        startDate = startDate.Value.Date;
                    }
                    if (endDate != null)
                    {
                        // The end moves to 23:59:59 of its own day, so an end at 08:00 still
                        // includes the rest of that day.
                        endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                else
                {
                    // No dates are computed in this branch, so startDate and endDate keep the
                    // values passed in.
                    MessageBox.Show("Select atleast one event to proceed", "Audit Log", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getselectedevents()", ex.Message);
            }
        }

        /// <summary>
        /// Each ListBoxItem is expected to hold a Grid whose first child is an AccessText label and
        /// whose second child is a CheckBox, with the event name in the item's Tag. The Category
        /// saved is the list box's Name, such as lstAuditFile, which GetCategoryName and
        /// GetTableName later translate.
        /// </summary>
        private void GetFileEvents(ListBox targetListbox)
        {
            try
            {
                foreach (ListBoxItem checkedValue in targetListbox.Items)
                {
                    try
                    {
                        // An item with a different layout throws here or on the next line, because
                        // the as casts give null or the index is missing. Such an item is logged
                        // and skipped.
                        Grid gridItems = checkedValue.Content as Grid;
                        if ((gridItems.Children[1] as CheckBox).IsChecked == true)
                        {
                            AccessText accessText = gridItems.Children[0] as AccessText;
                            // A ticked item whose first child is not an AccessText is skipped
                            // without being logged.
                            if (accessText != null)
                            {
                                var adddetails = new SelectedCategories();
                                adddetails.Category = targetListbox.Name;
                                // A null Tag throws here, and that item is logged and skipped.
                                adddetails.Event = checkedValue.Tag.ToString();
                                adddetails.EventDisplayName = accessText.Text;
                                selectedEvents.Add(adddetails);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFileEvents", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFileEvents", ex.Message);
            }
        }

        /// <summary>
        /// Maps the date-range option text, matched case-insensitively, to start and end dates
        /// relative to now. Times of day are kept, so callers such as GetSelectedEvents trim them.
        /// Any option not listed uses the two picker values. The option text is also stored in
        /// DateRangeText before matching.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                DateRangeText = condition;
                // A null condition throws here, and the catch then returns startValue and endValue
                // unchanged.
                switch (condition.ToLower())
                {
                    case "yesterday":
                        {
                            var selectedDate = DateTime.Now.AddDays(-1);
                            startDate = selectedDate;
                            // Start and end are the same day, so after trimming the range covers
                            // yesterday only.
                            endDate = selectedDate;
                            break;
                        }

                    case "today":
                        {
                            startDate = DateTime.Now;
                            // The end is one day after now, so once GetSelectedEvents trims it, a
                            // search made at 10:00 covers today from midnight through the end of
                            // tomorrow.
                            endDate = DateTime.Now.AddDays(1);
                            break;
                        }

                    case "in the last 7 days":
                        {
                            // Start is exactly seven days before the current time and end is today
                            // at midnight. GetSelectedEvents then moves the start to midnight of
                            // that earlier day and the end to 23:59:59 today, so eight calendar
                            // days are covered.
                            var selectedDate = DateTime.Now.AddDays(-7);
                            startDate = selectedDate;
                            endDate = DateTime.Now.Date;
                            break;
                        }

                    case "last week":
                        {
                            // Steps back from today to the most recent Sunday, which is today
                            // itself when it is Sunday. On a Wednesday the latest Sunday is three
                            // days back, so last week runs from ten days ago to the Saturday four
                            // days ago.
                            var firstDayOfWeek = DayOfWeek.Sunday;
                            var today = DateTime.Today;
                            while (today.DayOfWeek != firstDayOfWeek)
                                today = today.AddDays(-1);

                            startDate = today.AddDays(-7);
                            endDate = today.AddDays(-1);
                            break;
                        }
                    case "this week":
                        {
                            // Same walk back to Sunday. The range runs from that Sunday to the
                            // following Saturday, so it can end after today: on a Wednesday it
                            // reaches three days ahead.
                            var selectedDate = DayOfWeek.Sunday;
                            var today = DateTime.Today;

                            while (today.DayOfWeek != selectedDate)
                                today = today.AddDays(-1);

                            var endOfWeek = today.AddDays(6);

                            startDate = today;
                            endDate = endOfWeek;
                            break;
                        }


                    case "last month":
                        {
                            var lastMonth = DateTime.Now.AddMonths(-1);
                            // For a date in March the range is 1 to 28 or 29 February.
                            var firstDayOfLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                            // DaysInMonth supplies the last day, so 30-day months, 31-day months
                            // and leap years all come out right.
                            var lastDayOfLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                            startDate = firstDayOfLastMonth;
                            endDate = lastDayOfLastMonth;
                            break;
                        }

                    case "this month":
                        {
                            var firstDayOfThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            // The range covers the whole current month, including days still
                            // ahead. In a 30-day month it runs from day 1 to day 30 whatever today
                            // is.
                            var lastDayOfThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                            startDate = firstDayOfThisMonth;
                            endDate = lastDayOfThisMonth;
                            break;
                        }

                    default:
                        {
                            // For a custom range with only a start picked, the end equals the
                            // start, giving a one-day range after trimming. A null startValue
                            // gives a null start, which GetSelectedEvents leaves null.
                            startDate = startValue;
                            if (endValue != null)
                            {
                                endDate = endValue;
                            }
                            else
                            {
                                endDate = startValue;
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Out parameters must be assigned on every path, so on any failure the picker
                // values are passed straight through.
                startDate = startValue;
                endDate = endValue;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }

        /// <summary>
        /// Reports whether a row with the given Identity exists in tableName. It queries SQL Server
        /// when sqlConn is given, otherwise SQLite when liteConn is given, and answers false when
        /// neither is given. The table name is formatted into the SQL text, while the identity is
        /// bound as a parameter, with null sent as an empty string.
        /// </summary>
        private bool CheckWhetherItemExists(string idValue, string tableName, OleDbConnection oledbConn = null, SqlConnection sqlConn = null, SQLiteConnection liteConn = null)
        {
            bool isWritten = false;
            try
            {
                if (sqlConn != null)
                {
                    using (SqlCommand sqlCom = new SqlCommand(string.Format("SELECT TOP 1 * FROM [dbo].[{0}] WHERE [dbo].[{0}].[Identity] = @identity", tableName), sqlConn))
                    {
                        sqlCom.Parameters.AddWithValue("@identity", (object)idValue ?? string.Empty);
                        try
                        {
                            // ExecuteScalar returns the first column of the first row, or null
                            // when no row matches. Here that first column of SELECT * is cast to
                            // string. If the query or the cast throws, the inner catch makes the
                            // result false without logging.
                            string remove = (string)sqlCom.ExecuteScalar();
                            if (remove != null)
                            {
                                isWritten = true;
                            }
                            else
                            {
                                isWritten = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            isWritten = false;
                        }
                    }
                }
                else if (liteConn != null)
                {
                    // The SQLite query selects Identity itself, so the scalar is the matched
                    // identity text. LIMIT 1 stops at the first match.
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [{0}].[Identity] FROM [{0}] WHERE [{0}].[Identity] = @identity limit 1", tableName), liteConn))
                    {
                        cmd.Parameters.AddWithValue("@identity", (object)idValue ?? string.Empty);
                        try
                        {
                            string remove = (string)cmd.ExecuteScalar();
                            if (remove != null)
                            {
                                isWritten = true;
                            }
                            else
                            {
                                isWritten = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            isWritten = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner blocks, such as while building a command, are logged,
                // and the result stays false.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckWhetherItemExists", ex.Message);
            }
            return isWritten;
        }

        /// <summary>
        /// Maps a list box Name to the label written to the Category column. lstAuditDirectory and
        /// any name not listed fall to the default.
        /// </summary>
        private string GetCategoryName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstAuditFile":
                    return "File and Page activities";

                case "lstAuditSharing":
                    return "Sharing and access request activities";

                case "lstAuditSync":
                    return "Synchronization activities";

                case "lstAuditSPAdmin":
                    return "Site Administration activities";

                case "lstAuditMailbox":
                    return "Exchange mailbox activities";

                case "lstAuditUser":
                    return "User administration activities";

                case "lstAuditGroup":
                    return "Group administration activities";

                case "lstAuditApplication":
                    return "Application administration activities";

                case "lstAuditRole":
                    return "Role administration activities";

                case "lstAuditMicrosoftTeam":
                    return "Microsoft Teams activities";

                case "lstAuditeDiscovery":
                    return "eDiscovery Activities";

                case "lstAuditFolder":
                    return "Folder activities";
                case "lstAuditSitePermission":
                    return "Site Permission activities";

                default:
                    {
                        return "Directory administration activities";
                    }
            }
        }

        /// <summary>
        /// Maps a list box Name to its audit table name. lstAuditSPAdmin, lstAuditApplication and
        /// lstAuditMicrosoftTeam map to AuditSiteAdmin, AuditAppAdmin and AuditAdminActivity.
        /// Unlisted names, including lstAuditDirectory, give AuditDirectory.
        /// </summary>
        private string GetTableName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstAuditFile":
                    return "AuditFile";

                case "lstAuditSharing":
                    return "AuditSharing";

                case "lstAuditSync":
                    return "AuditSync";

                case "lstAuditSPAdmin":
                    return "AuditSiteAdmin";

                case "lstAuditMailbox":
                    return "AuditMailbox";

                case "lstAuditUser":
                    return "AuditUser";

                case "lstAuditGroup":
                    return "AuditGroup";

                case "lstAuditApplication":
                    return "AuditAppAdmin";

                case "lstAuditRole":
                    return "AuditRole";

                case "lstAuditMicrosoftTeam":
                    return "AuditAdminActivity";

                case "lstAuditeDiscovery":
                    return "AuditeDiscovery";

                case "lstAuditFolder":
                    return "AuditFolder";
                case "lstAuditSitePermission":
                    return "AuditSitePermission";

                default:
                    {
                        return "AuditDirectory";
                    }
            }
        }

        /// <summary>
        /// Resets the search. Setting the text back to "Search" makes txtExchangeSearch_TextChanged
        /// skip its filtering. Every expander is then closed and made visible, and every item in
        /// every list is shown again.
        /// </summary>
        private void btnExchangeSearch_Click(object sender, RoutedEventArgs e)
        {
            string reff = "btnExchangeSearch_Click";
            try
            {
                txtExchangeSearch.Text = "Search";

                Expander[] searchExpander = { AuditFileActivities, AuditSharingActivities, AuditSyncActivities, AuditSPAdminActivities, AuditMailboxActivities, AuditUserActivities, AuditGroupActivities, AuditAppActivities, AuditRoleActivities, AuditDirectoryActivities, AuditMicrosoftTeams, eDiscoveryActivities, AuditFolderActivities, AuditSitePermissionActivities };

                foreach (Expander epd in searchExpander)
                {
                    try
                    {
                        epd.IsExpanded = false;
                        epd.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, reff, ex.Message);
                    }
                }

                ListBox[] lstBoxItems = { lstAuditFile, lstAuditSharing, lstAuditSync, lstAuditSPAdmin, lstAuditMailbox, lstAuditUser, lstAuditGroup, lstAuditApplication, lstAuditRole, lstAuditDirectory, lstAuditMicrosoftTeam, lstAuditeDiscovery, lstAuditFolder, lstAuditSitePermission };

                foreach (ListBox lstBox in lstBoxItems)
                {
                    try
                    {
                        foreach (ListBoxItem lstBoxItem in lstBox.Items)
                        {
                            lstBoxItem.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, reff, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, reff, ex.Message);
            }
        }

        /// <summary>
        /// Filters the event lists by the typed text. Items whose label contains it, ignoring case,
        /// stay visible, and a category with no match has its expander hidden. The placeholder text
        /// "Search" is ignored, so the reset in btnExchangeSearch_Click does not filter anything.
        /// </summary>
        private void txtExchangeSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int searchCount = 0;
                if (txtExchangeSearch.Text != "Search")
                {
                    Expander[] searchExpander = { AuditFileActivities, AuditSharingActivities, AuditSyncActivities, AuditSPAdminActivities, AuditMailboxActivities, AuditUserActivities, AuditGroupActivities, AuditAppActivities, AuditRoleActivities, AuditDirectoryActivities, AuditMicrosoftTeams, eDiscoveryActivities, AuditFolderActivities, AuditSitePermissionActivities };

                    // All expanders are opened and made visible first, undoing any hiding from the
                    // previous keystroke, before each list is filtered again.
                    foreach (Expander epd in searchExpander)
                    {
                        epd.Visibility = Visibility.Visible;
                        epd.IsExpanded = true;
                    }

                    ListBox[] lstBoxItems = { lstAuditFile, lstAuditSharing, lstAuditSync, lstAuditSPAdmin, lstAuditMailbox, lstAuditUser, lstAuditGroup, lstAuditApplication, lstAuditRole, lstAuditDirectory, lstAuditMicrosoftTeam, lstAuditeDiscovery, lstAuditFolder, lstAuditSitePermission };

                    foreach (ListBox lstBox in lstBoxItems)
                    {
                        lstBox.Visibility = Visibility.Visible;
                        foreach (ListBoxItem lstBoxItem in lstBox.Items)
                        {
                            lstBoxItem.Visibility = Visibility.Visible;
                        }
                    }

                    foreach (ListBox lstBox in lstBoxItems)
                    {
                        foreach (ListBoxItem lstBoxItem in lstBox.Items)
                        {
                            // Empty or whitespace-only text keeps every item visible. The casts
                            // assume each item's Content is a Grid with an AccessText first child.
                            // Any other layout throws into the catch, leaving the remaining lists
                            // unfiltered.
                            if ((((lstBoxItem.Content as Grid).Children[0] as AccessText).Text.ToLower().Contains(txtExchangeSearch.Text.ToLower())) || txtExchangeSearch.Text.Trim() == string.Empty)
                            {
                                lstBoxItem.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                lstBoxItem.Visibility = Visibility.Collapsed;
                            }
                        }

                        // searchCount counts the categories left with no visible item.
                        if (lstBox.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Visibility == Visibility.Visible).ToList().Count == 0)
                        {
                            GetExpanderName(lstBox.Name).Visibility = Visibility.Collapsed;
                            searchCount++;
                        }

                        // The width check runs after each list, so the count after the last list
                        // decides the final width. Exactly ten empty categories set it to 302, and
                        // any other count pins it to its current rendered width.
                        if (searchCount == 10)
                        {
                            scrollVisible.Width = 302;
                        }
                        else
                        {
                            scrollVisible.Width = scrollVisible.ActualWidth;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "txtExchangeSearch_MouseDown", ex.Message);
            }
        }

        /// <summary>
        /// Clearing on focus removes the "Search" placeholder. The resulting empty text runs the
        /// filter, which opens every expander and shows every item.
        /// </summary>
        private void txtExchangeSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            txtExchangeSearch.Text = string.Empty;
        }

        /// <summary>
        /// Returns the expander for a list box Name, used to hide a category with no matching
        /// items. Unlisted names, including lstAuditDirectory, return AuditDirectoryActivities.
        /// </summary>
        private Expander GetExpanderName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstAuditFile":
                    return AuditFileActivities;

                case "lstAuditSharing":
                    return AuditSharingActivities;

                case "lstAuditSync":
                    return AuditSyncActivities;

                case "lstAuditSPAdmin":
                    return AuditSPAdminActivities;

                case "lstAuditMailbox":
                    return AuditMailboxActivities;

                case "lstAuditUser":
                    return AuditUserActivities;

                case "lstAuditGroup":
                    return AuditGroupActivities;

                case "lstAuditApplication":
                    return AuditAppActivities;

                case "lstAuditRole":
                    return AuditRoleActivities;

                case "lstAuditMicrosoftTeam":
                    return AuditMicrosoftTeams;

                case "lstAuditeDiscovery":
                    return eDiscoveryActivities;

                case "lstAuditFolder":
                    return AuditFolderActivities;
                case "lstAuditSitePermission":
                    return AuditSitePermissionActivities;

                default:
                    {
                        return AuditDirectoryActivities;
                    }
            }
        }

        /// <summary>
        /// Click handler on a category's image, whose Tag names the category. A sender that is not
        /// an Image, or that has no Tag, throws and is logged.
        /// </summary>
        private void chkAllItems(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                ChkAllItemsContent(img.Tag.ToString());
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "chkAllItems", ex.Message);
            }
        }

        /// <summary>
        /// Tags differ from the list box names, for example AuditSP, AuditAppAdmin and
        /// AuditMicrosoftTeam. Each tag opens its expander and passes the matching list to
        /// chkAllListBoxItems. Any other tag, including the directory one, goes to the directory
        /// list.
        /// </summary>
        private void ChkAllItemsContent(string senderTag)
        {
            try
            {
                switch (senderTag)
                {
                    case "AuditFile":
                        AuditFileActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditFile);
                        break;

                    case "AuditSharing":
                        AuditSharingActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditSharing);
                        break;

                    case "AuditSync":
                        AuditSyncActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditSync);
                        break;

                    case "AuditSP":
                        AuditSPAdminActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditSPAdmin);
                        break;

                    case "AuditMailbox":
                        AuditMailboxActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditMailbox);
                        break;

                    case "AuditUser":
                        AuditUserActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditUser);
                        break;

                    case "AuditGroup":
                        AuditGroupActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditGroup);
                        break;

                    case "AuditAppAdmin":
                        AuditAppActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditApplication);
                        break;

                    case "AuditRole":
                        AuditRoleActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditRole);
                        break;

                    case "AuditMicrosoftTeam":
                        AuditMicrosoftTeams.IsExpanded = true;
                        chkAllListBoxItems(lstAuditMicrosoftTeam);
                        break;

                    case "AuditeDiscovery":
                        eDiscoveryActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditeDiscovery);
                        break;
                    case "AuditFolder":
                        AuditFolderActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditFolder);
                        break;
                    case "AuditSitePermission":
                        AuditSitePermissionActivities.IsExpanded = true;
                        chkAllListBoxItems(lstAuditSitePermission);
                        break;

                    default:
                        {
                            AuditDirectoryActivities.IsExpanded = true;
                            chkAllListBoxItems(lstAuditDirectory);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkAllItemsContent", ex.Message);
            }
        }

        /// <summary>
        /// Refine stays disabled unless rdbSpecificUsers is checked at the moment this runs.
        /// </summary>
        private void rdbAllUsers_Checked(object sender, RoutedEventArgs e)
        {
            string reff = "rdbAllUsers_Checked";
            try
            {
                btnRefine.IsEnabled = false;
                if (rdbSpecificUsers.IsChecked == true)
                {
                    btnRefine.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, reff, ex.Message);
            }
        }

        #endregion Methods

        /// <summary>
        /// Places the schedule panel in wfHost and sets defaults: a start time five minutes from
        /// now, the one-time date set to now, and the first schedule type. In edit mode the saved
        /// task is loaded after these defaults are set, and the task name box is disabled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string reff = "Window_Loaded";
            try
            {
                wfHost.Child = scheduleSettUI.pnlSchedule;
                scheduleSettUI.dtpStartTime.Value = DateTime.Now.AddMinutes(5);
                scheduleSettUI.DtpOnce.Value = DateTime.Now;
                scheduleSettUI.drpScheduleType.SelectedIndex = 0;

                if (isEditMode)
                {
                    EditTaskLoadProperties();
                    scheduleSettUI.txtTaskName.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, reff, ex.Message);
            }
        }

        /// <summary>
        /// Fills the form from the saved task details in xmlDetails, the stored recipients and the
        /// task's saved schedule.
        /// </summary>
        private void EditTaskLoadProperties()
        {
            try
            {
                // Edit mode always opens with the schedule option chosen before the saved report
                // selection is applied.
                rdbSchedule.IsChecked = true;
                SelectReport(xmlDetails);

                // The export path is restored only when export was on; otherwise the field keeps
                // its current text.
                if (xmlDetails.ExportChecked)
                {
                    scheduleSettUI.txtExportPath.Text = xmlDetails.ExportPath;
                }
                ScheduleTaskSettings settingsReader = new ScheduleTaskSettings();

                cmbDateRange.Text = xmlDetails.SpecificReportsDateRangeOption;
                // DisplayDate only sets which month each picker's calendar shows. The pickers'
                // SelectedDate is not set here.
                dtFromPicker.DisplayDate = xmlDetails.SpecificReportsStartDate;
                dtToPicker.DisplayDate = xmlDetails.SpecificReportsEndDate;

                // Only the exact lowercase value "all" selects all users. Any other value switches
                // to specific users and reloads the picker's list.
                if (xmlDetails.SpecificReportsUserType == "all")
                {
                    rdbAllUsers.IsChecked = true;
                }
                else
                {
                    rdbSpecificUsers.IsChecked = true;

                    // UsersFromUI is cleared before refilling, so afterwards it holds exactly the
                    // saved recipients' SMTP addresses.
                    RecipientPickerDialog.UsersFromUI.Clear();
                    foreach (var item in editReceientDetails)
                    {
                        RecipientPickerDialog.UsersFromUI.Add(item.smtpAddress);
                    }
                }
                string strTempLocation = string.Empty;
                // The Config folder under the common application data folder is created if it is
                // missing, before settings.xml is looked for inside it.
                string strTempFolPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                strTempLocation = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", strTempFolPath, "Pelvera",
                       "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(strTempLocation))
                {
                    Directory.CreateDirectory(strTempLocation);
                }
                string strTempPath = string.Format(@"{0}\settings.xml", strTempLocation);
                string file = string.Empty;
                // Without settings.xml, the schedule file path is built under the public Documents
                // folder. With it, the path is built from each AppdataFolder element's Location,
                // and the last element wins. An element without a Location is logged and skipped.
                if (!File.Exists(strTempPath))
                {
                    file = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                        "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", EditTaskName, "ScheduleDetails");
                }
                else
                {
                    XDocument xDoc = XDocument.Load(strTempPath);
                    IEnumerable<XElement> appfolderelement = xDoc.Descendants("AppdataFolder");
                    foreach (XElement element in appfolderelement)
                    {
                        try
                        {
                            file = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", element.Element("Location").Value, "Task Settings",
                                      "AuditReports", EditTaskName, "ScheduleDetails");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // The saved schedule is read through ScheduleTaskSettings by task name, and the
                // result is passed to LoadScheduleProperties.
                LoadScheduleProperties(settingsReader.LoadScheduleSettings(EditTaskName));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "edittaskloadproperties", ex.Message);
            }
        }
    }
}
