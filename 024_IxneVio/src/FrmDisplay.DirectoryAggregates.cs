/*
 * Turns raw audit rows in a DataTable into per-user summary tables and records when the data was
 * gathered. The password method groups rows by lowercased "User Name" and keeps each user's latest
 * "Creation Date" and its details. It then adds placeholder rows for licensed users who have no
 * events. The other four methods share one pattern: count rows per lowercased "User id", keep the
 * busiest N users, add one count column per operation that matches a selected UI category, add a
 * total column, and copy the last row's "CurrentDate" into AggregatedDate. Exceptions are logged
 * through ActiveErrorLogWriter and never rethrown, so callers always get back whatever table was
 * built so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Security;
using System.Windows.Forms;
using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;
using IxneVio.Audit;

namespace IxneVio
{
    public partial class FrmDisplay : Form
    {
        /// <summary>
        /// Builds one row per distinct user (case-insensitive) from originalTable, then placeholder
        /// rows for license users with no events. originalTable needs "User Name", "Creation Date"
        /// and "EventDetails" columns. A null "User Name" makes ToLower throw once the query is
        /// first enumerated. The outer catch then returns the table with its four columns and no
        /// rows.
        /// </summary>
        internal DataTable GetAggregatedRecentPasswordTable(DataTable originalTable)
        {
            string methodName = "GetAggregatedRecentPasswordTable";

            List<string> validUser = new List<string>();

            DataTable aggregatedTable = new DataTable();

            try
            {
                // The columns have no type, so they default to string. Date and time are therefore
                // stored as formatted text, not as DateTime values.
                aggregatedTable.Columns.Add("User Name");
                aggregatedTable.Columns.Add("Last Modified Date");
                aggregatedTable.Columns.Add("Last Modified Time");
                aggregatedTable.Columns.Add("EventDetails");

                // The query is deferred. It runs when the foreach below starts, and it runs again
                // for every license user checked further down, so the grouping and date
                // conversions repeat each time.
                var results = (from row in originalTable.AsEnumerable()
                               group row by row.Field<string>("User Name").ToLower() into grp
                               select new
                               {
                                   // The group key is the lowercased name, so "Alice" and "alice"
                                   // merge into one row and the table shows "alice".
                                   UserName = grp.Key,
                                   EventDateTime = Convert.ToDateTime(grp.Max(x => x["Creation Date"]), CultureInfo.InvariantCulture),
                                   EventDate = Convert.ToDateTime(grp.Max(x => x["Creation Date"]), CultureInfo.InvariantCulture).ToShortDateString(),
                                   EventTime = Convert.ToDateTime(grp.Max(x => x["Creation Date"]), CultureInfo.InvariantCulture).ToShortTimeString(),
                                   EventDetails = grp.Where(row => Convert.ToDateTime(row["Creation Date"]) == Convert.ToDateTime(grp.Max(x => x["Creation Date"]), CultureInfo.InvariantCulture)).Select(row => row.Field<string>("EventDetails")).ToList()[0]
                               });
                // A failure inside one iteration is logged and skipped for that user only. A
                // failure while the grouping query itself runs escapes this loop and reaches the
                // outer catch.
                foreach (var accessedTime in results)
                {
                    try
                    {

                        // After cancellation the loop keeps iterating but adds no more rows, so
                        // the returned table holds only users processed before the cancel.
                        if (backgroundWorker1.CancellationPending == false)
                        {
                            DataRow row = aggregatedTable.NewRow();
                            row["User Name"] = accessedTime.UserName;
                            row["Last Modified Date"] = accessedTime.EventDate;
                            row["Last Modified Time"] = accessedTime.EventTime;
                            row["EventDetails"] = accessedTime.EventDetails;
                            aggregatedTable.Rows.Add(row);
                            // Accepting changes after each add leaves every row in the Unchanged
                            // state, so the result carries no pending edits.
                            aggregatedTable.AcceptChanges();
                            validUser.Add(accessedTime.UserName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                    }
                }
                // Stays null when no profile is stored for Valuestore.UserName. The ?. operators
                // below then pass null for both the user name and the password.
                PSCredential credentials = null;
                if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                {
                    NetworkCredential credential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                    SecureString password = new SecureString();
                    string passwordString = credential.Password;
                    // PSCredential takes its password as a SecureString, so the plain password is
                    // copied into one character by character.
                    for (int i = 0; i < passwordString.Length; i++)
                    {
                        char eachChar = passwordString[i];
                        password.AppendChar(eachChar);
                    }
                    credentials = new PSCredential(credential.UserName, password);
                    
                }
                // Starts empty so the placeholder loop does nothing when the lookup is skipped.
                List<string> licenseUsers = new List<string>();
                if (backgroundWorker1.CancellationPending==false)
                {
                    // The license lookup only runs when the worker has not been cancelled. After
                    // cancellation the list stays empty and no placeholder rows are added.
                    // The lookup reads the users through the application's Graph client, so it
                    // runs without a stored profile too.
                    licenseUsers = GetLicenseInfoUsers(credentials?.UserName, credentials?.Password);
                }
                if (backgroundWorker1.CancellationPending == false)
                {
                    foreach (var userName in licenseUsers)
                    {
                        try
                        {
                            if (backgroundWorker1.CancellationPending == false)
                            {
                                // A license user gets a placeholder only when no event group has
                                // the same name, ignoring case. For example, license user "Bob"
                                // with no events gets a row "Bob" with the fixed message in the
                                // date column and empty time and details. Placeholder names keep
                                // their original casing, unlike event names. A license name listed
                                // twice gets two rows.
                                if (results.Where(objName => objName.UserName.ToLower() == userName.ToLower()).ToList().Count == 0)
                                {
                                    DataRow row = aggregatedTable.NewRow();
                                    row["User Name"] = userName;
                                    row["Last Modified Date"] = "User not changed password recently";
                                    row["Last Modified Time"] = "";
                                    row["EventDetails"] = "";
                                    aggregatedTable.Rows.Add(row);
                                    aggregatedTable.AcceptChanges();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }

            // Returns the partly built table even when an exception stopped processing part way.
            return aggregatedTable;
        }
        /// <summary>
        /// Ranks users by how many rows they have, keyed by lowercased "User id", and keeps the top
        /// TopRoleActivities users. Each row holds per-operation counts for selected categories
        /// plus a total. originalTable needs "User id", "Operations" and "CurrentDate" columns.
        /// </summary>
        private DataTable GetAggregatedRoleTable(DataTable originalTable)
        {
            string methodName = "GetAggregatedRoleTable";

            DataTable aggregatedTable = new DataTable();

            try
            {
                aggregatedTable.Columns.Add("User Name");

                // Example: with u1 in 5 rows, u2 in 3 and TopRoleActivities = 1, only u1 with
                // total 5 is kept. GroupBy keeps first-appearance order and OrderByDescending is
                // stable, so tied users stay in the order they first appear. Take with zero or a
                // negative value yields no users.
                var peoples = originalTable.AsEnumerable()
                .GroupBy(row => row.Field<string>("User id").ToLower())
                .OrderByDescending(grp => grp.Count())
                .Select(grp => new { UserName = grp.Key, MailAccessedTime = grp.Count() })
                .Take(TopRoleActivities);

                foreach (var accessedTime in peoples)
                {
                    try
                    {
                        DataRow row = aggregatedTable.NewRow();
                        row["User Name"] = accessedTime.UserName;

                        // Re-scans the whole source table for each ranked user and counts that
                        // user's rows per lowercased operation name, busiest operation first.
                        var distintBams = originalTable.AsEnumerable().Where(aggregatedRow => aggregatedRow.Field<string>("User id").ToLower() == accessedTime.UserName.Trim().ToLower())
                                            .GroupBy(aggregatedRow => aggregatedRow.Field<string>("Operations").ToLower())
                                            .OrderByDescending(grp => grp.Count())
                                            .Select(grp => new { OperationName = grp.Key, topCount = grp.Count() });

                        foreach (var topCount in distintBams)
                        {

                            // Operations are matched to selectedEventsFromUI by lowercased Event
                            // name. An operation with no matching category gets no column but
                            // still counts toward the total. Example: 3 rows of OpA (selected) and
                            // 2 of OpB (not selected) give OpA's display name the value 3 and a
                            // total of 5.
                            var displayName = (from category in selectedEventsFromUI.Cast<SelectedCategories>()
                                               where category.Event.ToLower() == topCount.OperationName
                                               select category.EventDisplayName);

                            // If several categories share one Event, the first display name is
                            // used. The query is re-run by each ToList call here.
                            if (displayName.ToList().Count > 0)
                            {
                                // Columns are added as they are first seen across users. Cells in
                                // columns added after a row was filled stay DBNull for that row.
                                if (!(aggregatedTable.Columns.Contains(displayName.ToList()[0])))
                                {
                                    aggregatedTable.Columns.Add(displayName.ToList()[0]);
                                }
                                row[displayName.ToList()[0]] = topCount.topCount;
                            }
                        }
                        // The total column is added right after the first user's operation
                        // columns. Operation columns first seen for later users are appended after
                        // it. Example: the first user has A and B, giving User Name, A, B, Total;
                        // a later user's C lands after Total.
                        if (!(aggregatedTable.Columns.Contains("Total Role admin Activity count")))
                        {
                            aggregatedTable.Columns.Add("Total Role admin Activity count");
                        }
                        row["Total Role admin Activity count"] = accessedTime.MailAccessedTime;
                        // An exception for one user is logged and drops only that user's row.
                        // Later users are still processed.
                        aggregatedTable.Rows.Add(row);
                        aggregatedTable.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                    }
                }
                // On an empty originalTable this index is -1 and throws. The outer catch then
                // leaves AggregatedDate unchanged and returns a table with only the "User Name"
                // column.
                AggregatedDate = originalTable.Rows[originalTable.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }

            return aggregatedTable;
        }

      

        /// <summary>
        /// Same ranking and column-building steps as the role table. It keeps the top
        /// TopGroupActivities users and totals them under "Total Group admin Activity count".
        /// </summary>
        private DataTable GetAggregatedGroupTable(DataTable originalTable)
        {
            string methodName = "GetAggregatedGroupTable";

            DataTable aggregatedTable = new DataTable();

            try
            {
                aggregatedTable.Columns.Add("User Name");

                // Busiest users first. Ties keep first-appearance order, and the count is cut to
                // TopGroupActivities.
                var peoples = originalTable.AsEnumerable()
                .GroupBy(row => row.Field<string>("User id").ToLower())
                .OrderByDescending(grp => grp.Count())
                .Select(grp => new { UserName = grp.Key, MailAccessedTime = grp.Count() })
                .Take(TopGroupActivities);

                foreach (var accessedTime in peoples)
                {
                    try
                    {
                        DataRow row = aggregatedTable.NewRow();
                        row["User Name"] = accessedTime.UserName;

                        // Counts this user's rows per lowercased operation, scanning the full
                        // source table again.
                        var distintBams = originalTable.AsEnumerable().Where(aggregatedRow => aggregatedRow.Field<string>("User id").ToLower() == accessedTime.UserName.Trim().ToLower())
                                            .GroupBy(aggregatedRow => aggregatedRow.Field<string>("Operations").ToLower())
                                            .OrderByDescending(grp => grp.Count())
                                            .Select(grp => new { OperationName = grp.Key, topCount = grp.Count() });

                        foreach (var topCount in distintBams)
                        {

                            // Only operations whose lowercased Event matches a selected category
                            // become columns. The total still counts every row.
                            var displayName = (from category in selectedEventsFromUI.Cast<SelectedCategories>()
                                               where category.Event.ToLower() == topCount.OperationName
                                               select category.EventDisplayName);

                            if (displayName.ToList().Count > 0)
                            {
                                // Adds a display-name column the first time any user needs it, so
                                // earlier rows hold DBNull there.
                                if (!(aggregatedTable.Columns.Contains(displayName.ToList()[0])))
                                {
                                    aggregatedTable.Columns.Add(displayName.ToList()[0]);
                                }
                                row[displayName.ToList()[0]] = topCount.topCount;
                            }
                        }
                        if (!(aggregatedTable.Columns.Contains("Total Group admin Activity count")))
                        {
                            aggregatedTable.Columns.Add("Total Group admin Activity count");
                        }
                        // The total is the user's full row count from the ranking step, not the
                        // sum of the shown operation columns.
                        row["Total Group admin Activity count"] = accessedTime.MailAccessedTime;
                        aggregatedTable.Rows.Add(row);
                        aggregatedTable.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                    }
                }
                // Throws on an empty table, which the outer catch logs, leaving AggregatedDate as
                // it was.
                AggregatedDate = originalTable.Rows[originalTable.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }

            return aggregatedTable;
        }

        /// <summary>
        /// Same steps as the role and group tables, limited to TopUserActivities users and totalled
        /// under "Total User admin Activity count".
        /// </summary>
        private DataTable GetAggregatedUserTable(DataTable originalTable)
        {
            // Log entries from this method carry the name "GetAggregatedMailboxTable", so they
            // cannot be told apart in the log from the mailbox method's entries.
            string methodName = "GetAggregatedMailboxTable";

            DataTable aggregatedTable = new DataTable();

            try
            {
                aggregatedTable.Columns.Add("User Name");

                // Ranks users by row count on lowercased "User id", with ties in first-appearance
                // order, and keeps the top TopUserActivities.
                var peoples = originalTable.AsEnumerable()
                .GroupBy(row => row.Field<string>("User id").ToLower())
                .OrderByDescending(grp => grp.Count())
                .Select(grp => new { UserName = grp.Key, MailAccessedTime = grp.Count() })
                .Take(TopUserActivities);

                foreach (var accessedTime in peoples)
                {
                    try
                    {
                        DataRow row = aggregatedTable.NewRow();
                        row["User Name"] = accessedTime.UserName;

                        // Per-user operation counts come from a fresh scan of the whole source
                        // table.
                        var distintBams = originalTable.AsEnumerable().Where(aggregatedRow => aggregatedRow.Field<string>("User id").ToLower() == accessedTime.UserName.Trim().ToLower())
                                            .GroupBy(aggregatedRow => aggregatedRow.Field<string>("Operations").ToLower())
                                            .OrderByDescending(grp => grp.Count())
                                            .Select(grp => new { OperationName = grp.Key, topCount = grp.Count() });

                        foreach (var topCount in distintBams)
                        {

                            // Operations without a selected category are left out of the columns
                            // but included in the total.
                            var displayName = (from category in selectedEventsFromUI.Cast<SelectedCategories>()
                                               where category.Event.ToLower() == topCount.OperationName
                                               select category.EventDisplayName);

                            if (displayName.ToList().Count > 0)
                            {
                                if (!(aggregatedTable.Columns.Contains(displayName.ToList()[0])))
                                {
                                    aggregatedTable.Columns.Add(displayName.ToList()[0]);
                                }
                                row[displayName.ToList()[0]] = topCount.topCount;
                            }
                        }
                        // The total column's position depends on the first user's operations, as
                        // in the role table.
                        if (!(aggregatedTable.Columns.Contains("Total User admin Activity count")))
                        {
                            aggregatedTable.Columns.Add("Total User admin Activity count");
                        }
                        row["Total User admin Activity count"] = accessedTime.MailAccessedTime;
                        aggregatedTable.Rows.Add(row);
                        aggregatedTable.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                    }
                }
                // Reads "CurrentDate" from the last source row. An empty table throws here and is
                // only logged.
                AggregatedDate = originalTable.Rows[originalTable.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }

            return aggregatedTable;
        }
        /// <summary>
        /// Same steps as the other top-N tables, limited to TopMailboxUser users and totalled under
        /// "Total Exchange mailbox Activity count".
        /// </summary>
        private DataTable GetAggregatedMailboxTable(DataTable originalTable)
        {
            string methodName = "GetAggregatedMailboxTable";

            DataTable aggregatedTable = new DataTable();

            try
            {
                aggregatedTable.Columns.Add("User Name");

                // Users are ordered by row count, highest first, with ties in first-appearance
                // order, and cut to TopMailboxUser.
                var peoples = originalTable.AsEnumerable()
                .GroupBy(row => row.Field<string>("User id").ToLower())
                .OrderByDescending(grp => grp.Count())
                .Select(grp => new { UserName = grp.Key, MailAccessedTime = grp.Count() })
                .Take(TopMailboxUser);

                foreach (var accessedTime in peoples)
                {
                    try
                    {
                        DataRow row = aggregatedTable.NewRow();
                        row["User Name"] = accessedTime.UserName;

                        // Groups this user's rows by lowercased operation name to produce the
                        // per-column counts.
                        var distintBams = originalTable.AsEnumerable().Where(aggregatedRow => aggregatedRow.Field<string>("User id").ToLower() == accessedTime.UserName.Trim().ToLower())
                                            .GroupBy(aggregatedRow => aggregatedRow.Field<string>("Operations").ToLower())
                                            .OrderByDescending(grp => grp.Count())
                                            .Select(grp => new { OperationName = grp.Key, topCount = grp.Count() });

                        foreach (var topCount in distintBams)
                        {

                            // Display names come from selectedEventsFromUI. An operation that
                            // matches no category adds to the total only.
                            var displayName = (from category in selectedEventsFromUI.Cast<SelectedCategories>()
                                               where category.Event.ToLower() == topCount.OperationName
                                               select category.EventDisplayName);

                            if (displayName.ToList().Count > 0)
                            {
                                if (!(aggregatedTable.Columns.Contains(displayName.ToList()[0])))
                                {
                                    // New columns are appended as first seen, so cells in earlier
                                    // rows stay DBNull.
                                    aggregatedTable.Columns.Add(displayName.ToList()[0]);
                                }
                                row[displayName.ToList()[0]] = topCount.topCount;
                            }
                        }
                        if (!(aggregatedTable.Columns.Contains("Total Exchange mailbox Activity count")))
                        {
                            aggregatedTable.Columns.Add("Total Exchange mailbox Activity count");
                        }
                        row["Total Exchange mailbox Activity count"] = accessedTime.MailAccessedTime;
                        aggregatedTable.Rows.Add(row);
                        aggregatedTable.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                    }
                }
                // AggregatedDate is overwritten only when the source table has at least one row.
                // Otherwise the exception is logged and the previous value stays.
                AggregatedDate = originalTable.Rows[originalTable.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }

            return aggregatedTable;
        }
    }
}
