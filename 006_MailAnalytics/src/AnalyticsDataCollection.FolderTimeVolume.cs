/*
 * Turns a list of Exchange mail items from one folder into volume statistics and saves them as
 * rows in an Access, SQL Server or SQLite table, chosen by Valuestore.DBType. Each of the three
 * public methods picks a table name and a matching create statement, has
 * CheckAndCreateDatabaseTables make the table, and resolves a start and end time from the
 * SelectedDate mode. It then builds rows in the instance field reportTable and hands each row to
 * WritetoDatabase. Counting is left to CheckHour, CheckDay, CheckWeek and CheckDayOfWeek. Because
 * reportTable and reportTableName are shared instance fields, two of these methods running at once
 * on one instance would work on the same table.
 */
#region "Namespaces"
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Exchange.WebServices.Data;
using System.Globalization;
using System.Security.Principal;
using System.Data;
using MailSuite.Support;
using System.Data.SqlClient;
using System.Data.OleDb;
#endregion

namespace Mail_Analytics
{
    #region "ExchangeDataCollection"

    public partial class AnalyticsDataCollection
    {
        #region "GetMailboxFoldersTimeHoursVolumeCount"
        /// <summary>
        /// Writes one row per call. For each hour of the day it holds the number of items that
        /// CheckHour places in that hour, divided by the number of days in the selected range, and
        /// it also holds the raw total. SelectedDate picks the range mode: "anytime", "on", "on or
        /// after", "on or before", "between", or a named range resolved by GetRequiredDate.
        /// SelectedDateValue carries the date text those modes parse. Errors are written to the
        /// error log and are not rethrown.
        /// </summary>
        public void GetMailboxFoldersTimeHoursVolumeCount(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, System.Data.SQLite.SQLiteConnection SqliteConnection, string SelectedDate, string SelectedDateValue)
        {
            try
            {
                DateTime StartDate;
                DateTime EndDate;

                // reportTableName holds the target table name; CheckAndCreateDatabaseTables receives it
                // together with the matching create statement, so both must name the same table.
                reportTableName = "tblMailFoldersTimeHoursVolumeCount";
                // Only Access, SQL Server and SQLite have statements; any other DBType leaves
                // tableQuery empty when it is passed on.
                string tableQuery = string.Empty;
                if (Valuestore.DBType == (short)DBType.Access)
                {
                    // The hour column names here are the names the row values are written under,
                    // so they have to stay in step with the names UpdateColoumInDatatable gives
                    // for H1 to H24.
                    tableQuery = "create table tblMailFoldersTimeHoursVolumeCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Date] LONGTEXT, [00:00 to 00:59] double, [01:00 to 01:59] double, [02:00 to 02:59] double, [03:00 to 03:59] double, [04:00 to 04:59] double, [05:00 to 05:59] double, [06:00 to 06:59] double, [07:00 to 07:59] double, [08:00 to 08:59] double, [09:00 to 09:59] double, [10:00 to 10:59] double, [11:00 to 11:59] double, [12:00 to 12:59] double, [13:00 to 13:59] double, [14:00 to 14:59] double, [15:00 to 15:59] double, [16:00 to 16:59] double, [17:00 to 17:59] double, [18:00 to 18:59] double, [19:00 to 19:59] double, [20:00 to 20:59] double, [21:00 to 21:59] double, [22:00 to 22:59] double, [23:00 to 23:59] double, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (short)DBType.MSSQLServer)
                {
                    // Same 32 columns as the Access statement, with nvarchar(max) for text and
                    // float for the hourly averages.
                    tableQuery = "create table tblMailFoldersTimeHoursVolumeCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Date] nvarchar(max), [00:00 to 00:59] float, [01:00 to 01:59] float, [02:00 to 02:59] float, [03:00 to 03:59] float, [04:00 to 04:59] float, [05:00 to 05:59] float, [06:00 to 06:59] float, [07:00 to 07:59] float, [08:00 to 08:59] float, [09:00 to 09:59] float, [10:00 to 10:59] float, [11:00 to 11:59] float, [12:00 to 12:59] float, [13:00 to 13:59] float, [14:00 to 14:59] float, [15:00 to 15:59] float, [16:00 to 16:59] float, [17:00 to 17:59] float, [18:00 to 18:59] float, [19:00 to 19:59] float, [20:00 to 20:59] float, [21:00 to 21:59] float, [22:00 to 22:59] float, [23:00 to 23:59] float, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (short)DBType.SQLite)
                {
                    // SQLite takes the same layout; it accepts nvarchar without a length because
                    // column type names there only set an affinity.
                    tableQuery = "create table tblMailFoldersTimeHoursVolumeCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Date] nvarchar, [00:00 to 00:59] float, [01:00 to 01:59] float, [02:00 to 02:59] float, [03:00 to 03:59] float, [04:00 to 04:59] float, [05:00 to 05:59] float, [06:00 to 06:59] float, [07:00 to 07:59] float, [08:00 to 08:59] float, [09:00 to 09:59] float, [10:00 to 10:59] float, [11:00 to 11:59] float, [12:00 to 12:59] float, [13:00 to 13:59] float, [14:00 to 14:59] float, [15:00 to 15:59] float, [16:00 to 16:59] float, [17:00 to 17:59] float, [18:00 to 18:59] float, [19:00 to 19:59] float, [20:00 to 20:59] float, [21:00 to 21:59] float, [22:00 to 22:59] float, [23:00 to 23:59] float, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }

                // Runs before any row is built, so the table exists by the time WritetoDatabase is
                // called.
                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, tableQuery, reportTableName, Valuestore.DBType);

                // Filled only by the named-range branch below; the other modes compute their dates
                // directly.
                Dictionary<string, string[]> dRange = new Dictionary<string, string[]>();
                // Both bounds begin at the current time. For "anytime", and for a named range
                // where GetRequiredDate returns no entries, they stay at roughly the same moment,
                // so the day count below is 0 and each hour is divided by 1.
                StartDate = DateTime.Now;
                EndDate = DateTime.Now;

                // Mode names are compared after ToLower, so the caller's casing does not matter.
                if (SelectedDate.ToLower() != "anytime")
                {
                    if (SelectedDate.ToLower() == "on")
                    {
                        // SelectedDateValue is parsed with the invariant culture, so it must use
                        // an invariant format such as month/day/year. A date with no time part
                        // gives midnight, and adding 23:59:59 then covers that whole day.
                        StartDate = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        EndDate = StartDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else if (SelectedDate.ToLower() == "on or after")
                    {
                        StartDate = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        // The range runs up to the moment of the call, so the day count grows with
                        // the time elapsed since the chosen date.
                        EndDate = DateTime.Now;
                    }
                    else if (SelectedDate.ToLower() == "on or before")
                    {
                        // Starting at now means a chosen date in the future gives a range from now
                        // to the end of that day.
                        StartDate = DateTime.Now;
                        EndDate = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        EndDate = EndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                        // The items are those received up to the chosen date, so a date before
                        // today starts the range at the earliest of them.
                        if (EndDate < StartDate)
                        {
                            // With no items there is no minimum to take, so the range shrinks to
                            // the chosen day alone.
                            StartDate = itemCollection.Count > 0 ? itemCollection.Min(item => item.DateTimeReceived).Date : EndDate.Date;
                        }
                    }
                    else if (SelectedDate.ToLower() == "between")
                    {
                        // The value is split on the text "to": "A to B" gives "A " and " B", and
                        // DateTime.Parse ignores the surrounding spaces. At least two parts are
                        // needed; with fewer, the index below throws and the outer catch logs it.
                        string[] dtTempValue = SelectedDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        StartDate = DateTime.Parse(dtTempValue[0], System.Globalization.CultureInfo.InvariantCulture);
                        EndDate = DateTime.Parse(dtTempValue[1], System.Globalization.CultureInfo.InvariantCulture);
                        EndDate = EndDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else
                    {
                        // Named ranges such as "today" and "yesterday" end up here. Each key is a
                        // start and Value[0] is its end. The loop keeps only the last entry, and
                        // these strings are parsed with the current culture rather than the
                        // invariant one.
                        dRange = GetRequiredDate(SelectedDate);
                        if (dRange.Count > 0)
                        {
                            foreach (KeyValuePair<string, string[]> item in dRange)
                            {
                                StartDate = Convert.ToDateTime(item.Key, System.Globalization.CultureInfo.CurrentCulture);
                                EndDate = Convert.ToDateTime(item.Value[0], System.Globalization.CultureInfo.CurrentCulture);
                            }
                        }
                    }
                }

                string dateValue = string.Empty;
                // dateValue is the label stored in the Date column. Single-day modes get one short
                // date, "anytime" gets "All", and every other mode gets "start to end".
                // ToShortDateString formats with the current culture.
                if (SelectedDate.ToLower() == "today" || SelectedDate.ToLower() == "yesterday" || SelectedDate.ToLower() == "on")
                {
                    dateValue = string.Format("{0}", StartDate.ToShortDateString());
                }
                else if (SelectedDate.ToLower() == "anytime")
                {
                    dateValue = "All";
                }
                else
                {
                    dateValue = string.Format("{0} to {1}", StartDate.ToShortDateString(), EndDate.ToShortDateString());
                }

                // The columns follow the create statement above in the same order, so a column
                // added to one should be added to the other.
                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Date", typeof(string));
                // H1 to H24 are passed through UpdateColoumInDatatable to get the column names.
                // The writing loop below calls it with the same keys, so both sides name the
                // columns the same way.
                for (int hourCount = 1; hourCount <= 24; hourCount++)
                {
                    string dtColumnHourValue = string.Format("H{0}", hourCount.ToString());
                    string dtColumnHour = UpdateColoumInDatatable(dtColumnHourValue);
                    reportTable.Columns.Add(dtColumnHour, typeof(double));
                }

                reportTable.Columns.Add("Total Mail Count", typeof(int));
                // SessionIndex and CurrentDate are added without a type, so DataTable makes them
                // string columns.
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                object CurrentDate = null;
                try
                {
                    // The timestamp is formatted with the invariant culture before
                    // ConvertValueToDbtype converts it. If that conversion throws, CurrentDate
                    // stays null and the rows are still written.
                    CurrentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                { }

                // DateDiff with DateInterval.Day counts whole days elapsed between the bounds. For
                // "on" the bounds are midnight and 23:59:59 of the same day, giving 0; a seven-day
                // "between" range gives 6. The divisor below is totalDays + 1, so 1 and 7 in those
                // cases.
                long totalDays = Microsoft.VisualBasic.DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Day, StartDate, EndDate, Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1);

                DateTime OneStartDateValue = StartDate;
                DateTime OneEndDateValue = OneStartDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);


                // hourTotal adds up raw counts, not the averages, so Total Mail Count is the sum
                // of what the 24 CheckHour passes matched.
                int hourTotal = 0;
                DataRow dr;
                try
                {
                    dr = reportTable.NewRow();
                    dr["Mailbox Name"] = MailboxName;
                    dr["Email Address"] = MailboxEmail;
                    dr["Folder Path"] = FolderPath;
                    dr["Folder Name"] = FolderName;

                    // The hourly row carries the label of the whole range rather than a single
                    // day, because each value is an average over that range.
                    dr["Date"] = dateValue;
                    for (int hourCountWrite = 1; hourCountWrite <= 24; hourCountWrite++)
                    {
                        int hour = hourCountWrite - 1;

                        // The list is scanned once per hour, 24 times in all. CheckHour receives
                        // the full range and the hour from 0 to 23.
                        int folderItemCount = itemCollection.Cast<Item>().Where(item => CheckHour(item, StartDate, EndDate, hour)).Count();

                        string dtColumnHour = string.Format("H{0}", hourCountWrite.ToString());
                        string dtColumnHourValue = UpdateColoumInDatatable(dtColumnHour);
                        // Gives the average per day for this hour. For example, 10 matching items
                        // over a seven-day range give 10 / 7 = 1.42857..., stored as 1.429 after
                        // rounding to three places.
                        double dataValue = double.Parse(folderItemCount.ToString()) / double.Parse((totalDays + 1).ToString());
                        dr[dtColumnHourValue] = Math.Round(dataValue, 3);

                        hourTotal = hourTotal + folderItemCount;
                    }

                    dr["Total Mail Count"] = hourTotal;
                    // sessionIndex is a static field of the class, so every row written from any
                    // instance while it holds a value carries that same index.
                    dr["SessionIndex"] = AnalyticsDataCollection.sessionIndex;
                    dr["CurrentDate"] = CurrentDate;
                    reportTable.Rows.Add(dr);

                    // reportTable holds only this one row, and it is passed along with the row.
                    WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                }
                catch (Exception ex)
                {
                    // Failures while building or writing the row are logged under this method's
                    // name and not rethrown; the finally block still runs.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFoldersTimeHoursVolumeCount", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Catches failures in table creation and date parsing, for example a
                // SelectedDateValue that cannot be parsed; in that case no row is written.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFoldersTimeHoursVolumeCount", ex.Message);
            }
            finally
            {
                try
                {
                    // reportTable is an instance field. It is emptied and set to null after every call, and
                    // any exception here is swallowed, so each method builds a fresh table.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                { }
            }

        }
        #endregion

        #region "GetMailboxFoldersTimeDailyVolumeCount"
        /// <summary>
        /// Writes one row per day or one row per week of the range, each holding a count of
        /// matching items, depending on whether SelectedTimeRange is "day" or "week". Any other
        /// SelectedTimeRange creates no table and writes no rows. The date range is resolved with
        /// the same modes as the hourly report.
        /// </summary>
        public void GetMailboxFoldersTimeDailyVolumeCount(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, System.Data.SQLite.SQLiteConnection SqliteConnection, string SelectedDate, string SelectedDateValue, string SelectedTimeRange)
        {
            try
            {
                // The day and week reports go to separate tables with the same eight-column
                // layout. reportTableName is set before CheckAndCreateDatabaseTables is called so
                // that both refer to the same table.
                if (SelectedTimeRange.ToLower() == "day")
                {
                    reportTableName = "tblMailFoldersTimeDailyVolumeCount";
                    string tableQuery = string.Empty;
                    if (Valuestore.DBType == (short)DBType.Access)
                    {
                        tableQuery = "create table tblMailFoldersTimeDailyVolumeCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Date] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                    }
                    else if (Valuestore.DBType == (short)DBType.MSSQLServer)
                    {
                        tableQuery = "create table tblMailFoldersTimeDailyVolumeCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Date] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                    }
                    else if (Valuestore.DBType == (short)DBType.SQLite)
                    {
                        tableQuery = "create table tblMailFoldersTimeDailyVolumeCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Date] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                    }

                    CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, tableQuery, reportTableName, Valuestore.DBType);
                }
                else if (SelectedTimeRange.ToLower() == "week")
                {
                    reportTableName = "tblMailFoldersTimeWeeklyVolumeCount";
                    string tableQuery = string.Empty;
                    if (Valuestore.DBType == (short)DBType.Access)
                    {
                        tableQuery = "create table tblMailFoldersTimeWeeklyVolumeCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Date] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                    }
                    else if (Valuestore.DBType == (short)DBType.MSSQLServer)
                    {
                        tableQuery = "create table tblMailFoldersTimeWeeklyVolumeCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Date] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                    }
                    else if (Valuestore.DBType == (short)DBType.SQLite)
                    {
                        tableQuery = "create table tblMailFoldersTimeWeeklyVolumeCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Date] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                    }

                    CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, tableQuery, reportTableName, Valuestore.DBType);
                }

                Dictionary<string, string[]> dRange = new Dictionary<string, string[]>();
                string dateValue = string.Empty;
                DateTime startDateValue = DateTime.Now;
                DateTime endDateValue = DateTime.Now;

                // Same range rules as the hourly method: invariant-culture parsing for the typed
                // modes, and the current culture for the named ranges from GetRequiredDate.
                if (SelectedDate.ToLower() != "anytime")
                {
                    if (SelectedDate.ToLower() == "on")
                    {
                        startDateValue = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = startDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else if (SelectedDate.ToLower() == "on or after")
                    {
                        startDateValue = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = DateTime.Now;
                    }
                    else if (SelectedDate.ToLower() == "on or before")
                    {
                        startDateValue = DateTime.Now;
                        endDateValue = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = endDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                        if (endDateValue < startDateValue)
                        {
                            startDateValue = itemCollection.Count > 0 ? itemCollection.Min(item => item.DateTimeReceived).Date : endDateValue.Date;
                        }
                    }
                    else if (SelectedDate.ToLower() == "between")
                    {
                        string[] dtTempValue = SelectedDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        startDateValue = DateTime.Parse(dtTempValue[0], System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = DateTime.Parse(dtTempValue[1], System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = endDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else
                    {
                        dRange = GetRequiredDate(SelectedDate);
                        if (dRange.Count > 0)
                        {
                            foreach (KeyValuePair<string, string[]> item in dRange)
                            {
                                startDateValue = Convert.ToDateTime(item.Key, System.Globalization.CultureInfo.CurrentCulture);
                                endDateValue = Convert.ToDateTime(item.Value[0], System.Globalization.CultureInfo.CurrentCulture);
                            }
                        }
                    }
                }

                if (SelectedDate.ToLower() == "today" || SelectedDate.ToLower() == "yesterday" || SelectedDate.ToLower() == "on")
                {
                    dateValue = string.Format("{0}", startDateValue.ToShortDateString());
                }
                else if (SelectedDate.ToLower() == "anytime")
                {

                }
                else
                {
                    dateValue = string.Format("{0} to {1}", startDateValue.ToShortDateString(), endDateValue.ToShortDateString());
                }

                // Eight columns, in the same order as the day and week create statements.
                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Date", typeof(string));
                reportTable.Columns.Add("Total Mail Count", typeof(int));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                object CurrentDate = null;
                try
                {
                    CurrentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                { }

                // For "day", totalDays + 1 rows are written: "on" gives one row, and a seven-day
                // "between" range gives seven.
                long totalDays = Microsoft.VisualBasic.DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Day, startDateValue, endDateValue, Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1);
                DataRow dr;

                if (SelectedTimeRange.ToLower() == "day")
                {
                    // StartDateTime takes the time of day of startDateValue (midnight when it came
                    // from a date-only string), and each step below adds exactly 24 hours.
                    DateTime StartDateTime = startDateValue;
                   
                    DateTime EndDateTime = StartDateTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                    for (int dayCount = 0; dayCount <= totalDays; dayCount++)
                    {
                        try
                        {
                            dr = reportTable.NewRow();
                            dr["Mailbox Name"] = MailboxName;
                            dr["Email Address"] = MailboxEmail;
                            dr["Folder Path"] = FolderPath;
                            dr["Folder Name"] = FolderName;

                            dr["Date"] = StartDateTime.ToShortDateString();
                            // CheckDay is given only this day's start, not EndDateTime.
                            int folderItemCount = itemCollection.Cast<Item>().Where(item => CheckDay(item, StartDateTime)).Count();

                            dr["Total Mail Count"] = folderItemCount;
                            dr["SessionIndex"] = AnalyticsDataCollection.sessionIndex;
                            dr["CurrentDate"] = CurrentDate;
                            reportTable.Rows.Add(dr);

                            // Each day's row is written as soon as it is built. reportTable keeps
                            // the earlier rows, so it grows by one row per day, and dr is always
                            // the newest.
                            WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);

                            // EndDateTime plus one second is the next day at the start's time of
                            // day, so consecutive days never overlap.
                            StartDateTime = EndDateTime.AddSeconds(1);
                            EndDateTime = StartDateTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        catch (Exception ex)
                        {
                            // An error on one day is logged under this method's name, and the loop
                            // goes on with the next dayCount.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFoldersTimeDailyVolumeCount", ex.Message);
                        }
                       
                    }
                }
                else if (SelectedTimeRange.ToLower() == "week")
                {
                    // currentDate walks forward through the range. startDateValue is reused as the
                    // start of each week and is moved forward at the end of every pass.
                    DateTime currentDate = startDateValue;
                    // Weeks close on Saturday, so after a partial first week every row covers
                    // Sunday through Saturday.
                    System.DayOfWeek dayOfWeek = System.DayOfWeek.Saturday;
                    while (currentDate < endDateValue)
                    {
                        DateTime dtStartDateValue = startDateValue;
                        DateTime dtEndDate;

                        // Steps day by day to the first Saturday on or after currentDate, and
                        // stays put if it already is a Saturday. For example, a Wednesday start
                        // moves 3 days, so the first row covers Wednesday to Saturday.
                        while (currentDate.DayOfWeek != dayOfWeek)
                        {
                            currentDate = currentDate.AddDays(1);
                        }
                                               
                        // The week ends 23:59:59 after Saturday's time of day and is clamped to
                        // the range end, so the last row stops there.
                        dtEndDate = currentDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                        if (dtEndDate >= endDateValue)
                        {
                            dtEndDate = endDateValue;
                        }

                        // One row per week, filled the same way as the daily rows.
                        dr = reportTable.NewRow();
                        dr["Mailbox Name"] = MailboxName;
                        dr["Email Address"] = MailboxEmail;
                        dr["Folder Path"] = FolderPath;
                        dr["Folder Name"] = FolderName;

                        // The label uses this week's own start and its clamped end, not the whole
                        // range.
                        string WeekRange = string.Format("{0} to {1}", dtStartDateValue.ToShortDateString(), dtEndDate.ToShortDateString());
                        dr["Date"] = WeekRange;

                        // CheckWeek receives the week's start and its clamped end.
                        int folderItemCount = itemCollection.Cast<Item>().Where(item => CheckWeek(item, dtStartDateValue, dtEndDate)).Count();

                        dr["Total Mail Count"] = folderItemCount;
                        dr["SessionIndex"] = AnalyticsDataCollection.sessionIndex;
                        dr["CurrentDate"] = CurrentDate;
                        reportTable.Rows.Add(dr);

                        // Written right away, so the rows for earlier weeks have already been
                        // passed to WritetoDatabase if a later week fails.
                        WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);

                        // One second past the week end is the following Sunday at the start's time
                        // of day. The outer loop stops once that time reaches endDateValue.
                        currentDate = dtEndDate.AddSeconds(1);
                        startDateValue = currentDate;

                    }

                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-day try are logged here and end the method, and that
                // includes every failure in the weekly loop, which has no inner catch.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFoldersTimeDailyVolumeCount", ex.Message);
            }
            finally
            {
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                { }
            }
        }
        #endregion

        #region "GetMailboxFoldersTimeDayOfWeekVolumeCount"

        /// <summary>
        /// Writes a single row. For each weekday it holds the count of items CheckDayOfWeek assigns
        /// to that day, divided by how many times that weekday falls in the range. The row is
        /// written only when SelectedTimeRange is "day of week"; for any other value the table is
        /// still created but no row is written.
        /// </summary>
        public void GetMailboxFoldersTimeDayOfWeekVolumeCount(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, System.Data.SQLite.SQLiteConnection SqliteConnection, string SelectedDate, string SelectedDateValue, string SelectedTimeRange)
        {
            try
            {
                reportTableName = "tblMailFoldersTimeDayOfWeekVolumeCount";


                string tableQuery = string.Empty;
                if (Valuestore.DBType == (short)DBType.Access)
                {
                    tableQuery = "create table tblMailFoldersTimeDayOfWeekVolumeCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Date] LONGTEXT, [Average on Sunday] double, [Average on Monday] double, [Average on Tuesday] double, [Average on Wednesday] double, [Average on Thursday] double, [Average on Friday] double, [Average on Saturday] double, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (short)DBType.MSSQLServer)
                {
                    tableQuery = "create table tblMailFoldersTimeDayOfWeekVolumeCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Date] nvarchar(max), [Average on Sunday] float, [Average on Monday] float, [Average on Tuesday] float, [Average on Wednesday] float, [Average on Thursday] float, [Average on Friday] float, [Average on Saturday] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (short)DBType.SQLite)
                {
                    tableQuery = "create table tblMailFoldersTimeDayOfWeekVolumeCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Date] nvarchar, [Average on Sunday] float, [Average on Monday] float, [Average on Tuesday] float, [Average on Wednesday] float, [Average on Thursday] float, [Average on Friday] float, [Average on Saturday] float, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, tableQuery, reportTableName, Valuestore.DBType);

                Dictionary<string, string[]> dRange = new Dictionary<string, string[]>();
                string dateValue = string.Empty;
                DateTime startDateValue = DateTime.Now;
                DateTime endDateValue = DateTime.Now;

                if (SelectedDate.ToLower() != "anytime")
                {
                    if (SelectedDate.ToLower() == "on")
                    {
                        startDateValue = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = startDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else if (SelectedDate.ToLower() == "on or after")
                    {
                        startDateValue = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = DateTime.Now;
                    }
                    else if (SelectedDate.ToLower() == "on or before")
                    {
                        startDateValue = DateTime.Now;
                        endDateValue = DateTime.Parse(SelectedDateValue, System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = endDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                        if (endDateValue < startDateValue)
                        {
                            startDateValue = itemCollection.Count > 0 ? itemCollection.Min(item => item.DateTimeReceived).Date : endDateValue.Date;
                        }
                    }
                    else if (SelectedDate.ToLower() == "between")
                    {
                        string[] dtTempValue = SelectedDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        startDateValue = DateTime.Parse(dtTempValue[0], System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = DateTime.Parse(dtTempValue[1], System.Globalization.CultureInfo.InvariantCulture);
                        endDateValue = endDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else
                    {
                        dRange = GetRequiredDate(SelectedDate);
                        if (dRange.Count > 0)
                        {
                            foreach (KeyValuePair<string, string[]> item in dRange)
                            {
                                startDateValue = Convert.ToDateTime(item.Key, System.Globalization.CultureInfo.CurrentCulture);
                                endDateValue = Convert.ToDateTime(item.Value[0], System.Globalization.CultureInfo.CurrentCulture);
                            }
                        }
                    }
                }
                

                // Label for the Date column, formed the same way as in the hourly method.
                if (SelectedDate.ToLower() == "today" || SelectedDate.ToLower() == "yesterday" || SelectedDate.ToLower() == "on")
                {
                    dateValue = string.Format("{0}", startDateValue.ToShortDateString());
                }
                else if (SelectedDate.ToLower() == "anytime")
                {
                    dateValue = "All";
                }
                else
                {
                    dateValue = string.Format("{0} to {1}", startDateValue.ToShortDateString(), endDateValue.ToShortDateString());
                }

                // These names match DayOfWeek.ToString(), which does not depend on culture, so the
                // weekday comparison below works in any culture. The same names build the "Average
                // on" columns that the create statement declares.
                string[] arrDay = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Date", typeof(string));
                foreach (string day in arrDay)
                {
                    reportTable.Columns.Add("Average on " + day, typeof(double));
                }

                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                object CurrentDate = null;
                try
                {
                    CurrentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                { }
                long totalDays = Microsoft.VisualBasic.DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Day, startDateValue, endDateValue, Microsoft.VisualBasic.FirstDayOfWeek.Sunday, Microsoft.VisualBasic.FirstWeekOfYear.Jan1);
                DataRow dr;
                if (SelectedTimeRange.ToLower() == "day of week")
                {
                    // Only one row is built, because each column already averages across the whole
                    // range.
                    dr = reportTable.NewRow();
                    dr["Mailbox Name"] = MailboxName;
                    dr["Email Address"] = MailboxEmail;
                    dr["Folder Path"] = FolderPath;
                    dr["Folder Name"] = FolderName;

                    dr["Date"] = dateValue;
                    foreach (string day in arrDay)
                    {
                        int days = 0;
                        // Counts calendar dates from the start while date < end. For "on" the end
                        // is 23:59:59 of the start day, so only that day's weekday counts, once. A
                        // seven-day "between" range counts each weekday once.
                        for (DateTime date = startDateValue; date < endDateValue; date = date.AddDays(1))
                        {
                            if (date.DayOfWeek.ToString() == day)
                            {
                                days++;
                            }
                        }

                        // CheckDayOfWeek is given only the weekday name, not the range bounds.
                        int folderItemCount = itemCollection.Cast<Item>().Where(item => CheckDayOfWeek(item, day)).Count();

                        // Double division; a weekday that does not occur in the range stores 0.
                        double ddays = days == 0 ? 0 : double.Parse(folderItemCount.ToString()) / double.Parse(days.ToString());
                        dr["Average on " + day] = Math.Round(ddays, 3);
                    }

                    // This table has no Total Mail Count column; the row holds only the seven
                    // averages and the two bookkeeping fields.
                    dr["SessionIndex"] = AnalyticsDataCollection.sessionIndex;
                    dr["CurrentDate"] = CurrentDate;
                    reportTable.Rows.Add(dr);

                    WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                }
            }
            catch (Exception ex)
            {
                // Logged under this method's name and not rethrown, the same as the other two
                // reports.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFoldersTimeDayOfWeekVolumeCount", ex.Message);
            }
            finally
            {
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                { }
            }
        }

        #endregion
    }
    #endregion
}
