/*
 * Builds mail-volume report rows for one mailbox folder and stores them in a database table, and
 * also provides date helpers for period overlap and weekday lists. The five reporting methods
 * share one pattern. Each picks an Access, SQL Server or SQLite create statement from
 * Valuestore.DBType and passes it to CheckAndCreateDatabaseTables. Each then fills the shared
 * reportTable field with rows built from the given Item list and hands each row to
 * WritetoDatabase. Errors are logged through ErrorLog under ModuleName instead of being thrown,
 * and the finally block empties reportTable and sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;

using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;

using Pelvera.Office.Application.Logging;

using MailArchiver;
using Microsoft.Exchange.WebServices.Data;
using System.Globalization;
using MailSuite.Support;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        #region -- Get Mail Volume By Folder Path --
        /// <summary>
        /// Returns the overlap of period a–b with period c–d as (start, end, days). The start is
        /// the later of the two starts and the end is the earlier of the two ends. Example: a = Jan
        /// 1, b = Jan 10, c = Jan 5, d = Jan 20 gives Jan 5, Jan 10 and 5.0 days.
        /// </summary>
        private Tuple<DateTime, DateTime, double> GetIntersectionPeriodTuple(DateTime a, DateTime b, DateTime c, DateTime d)
        {
            var overlappingStart = a > c ? a : c;
            var overlappingEnd = b < d ? b : d;
            var overlapTimeSpan = overlappingEnd - overlappingStart;
            // When the periods don't overlap, the end comes before the start and the span is
            // negative, so the day count is set to 0. The start and end are still returned as
            // computed, with start after end. Touching periods (b == c) also give 0.
            var overlappingDays = overlapTimeSpan > TimeSpan.FromSeconds(0) ? overlapTimeSpan.TotalDays : 0;
            return Tuple.Create(overlappingStart, overlappingEnd, overlappingDays);
        }

        /// <summary>
        /// Uses the same overlap rule as GetIntersectionPeriodTuple but returns the result in a
        /// DateInfo object. When there is no overlap, OverlappingDays is 0 and StartDate may be
        /// later than EndDate.
        /// </summary>
        private DateInfo GetIntersectionPeriod(DateTime a, DateTime b, DateTime c, DateTime d)
        {
            DateInfo dinfo = new DateInfo();

            var overlappingStart = a > c ? a : c;
            var overlappingEnd = b < d ? b : d;
            var overlapTimeSpan = overlappingEnd - overlappingStart;
            var overlappingDays = overlapTimeSpan > TimeSpan.FromSeconds(0) ? overlapTimeSpan.TotalDays : 0;

            dinfo.StartDate = overlappingStart;
            dinfo.EndDate = overlappingEnd;
            dinfo.OverlappingDays = overlappingDays;

            return dinfo;
        }

        /// <summary>
        /// Returns one date per month from startDate's month onward, namely the ordinal-th
        /// dayOfWeek of that month. An ordinal of 5 is treated as the last such weekday. Time of
        /// day in the results is midnight.
        /// </summary>
        public static List<DateTime> GetDatesByOrdinalDay(DateTime startDate, DateTime endDate, DayOfWeek dayOfWeek, int ordinal)
        {
            List<DateTime> dates = new List<DateTime>();

            // Clamps ordinal into 1..5, so 0 or negative values act as 1 and values above 5 act as
            // 5.
            ordinal = Math.Min(Math.Max(ordinal, 1), 5);

            while (startDate <= endDate)
            {
                var month = startDate.Month;
                var date = new DateTime(startDate.Year, month, 1);
                // Moves from the 1st of the month to the first day with the requested weekday,
                // wrapping into the next week when the 1st falls later in the week. Example: Feb 1
                // 2024 is a Thursday (4) and Wednesday is 3, so it adds 7 - 4 + 3 = 6 days, giving
                // Feb 7.
                date = date.DayOfWeek > dayOfWeek ? date.AddDays(7 - (int)date.DayOfWeek + (int)dayOfWeek) :
                                                        date.AddDays((int)dayOfWeek - (int)date.DayOfWeek);
                date = date.AddDays((ordinal - 1) * 7);
                // If adding whole weeks ran into the next month, it steps back one week, so the
                // result is the last occurrence. Example: Feb 7 2024 + 28 days = Mar 6, which is
                // in the wrong month, so the result becomes Feb 28.
                date = date.Month != month ? date.AddDays(-7) : date;

                // The date is added without being compared to startDate or endDate. In the first
                // and last month it can therefore fall before startDate or after endDate.
                dates.Add(date);
                // Advances to one second before midnight on the same day next month. Example: Jan
                // 15 10:00 becomes Feb 15 23:59:59. The loop visits each month once, and the check
                // against endDate uses that new value.
                var nxtMonth = startDate.AddMonths(1);
                nxtMonth = nxtMonth.Date.AddDays(1);
                startDate = nxtMonth.AddSeconds(-1);
            }

            return dates;
        }

        //get the entire weekday list between the date range.

        public static List<DateTime> Get_DayofWeek_DatesBetween(DateTime startDate, DateTime endDate, DayOfWeek dayOfWeek)
        {
           // Lists every date in the inclusive range startDate..endDate that falls on dayOfWeek,
           // in ascending order, 7 days apart.
           List<DateTime> dates = new List<DateTime>();

           // Counts days inclusively, ignoring time of day. Jan 1 to Jan 31 gives 31. If endDate
           // is before startDate the count is 0 or less, and the list comes back empty.
           double dateCount = (endDate.Date - startDate.Date).TotalDays + 1;
           // This is the number of days from startDate to its first matching weekday. A negative
           // difference means the weekday is earlier in the week, so adding 7 moves it to the
           // following week. The offset is always in 0..6.
           int DateIncreaseCount = (int) dayOfWeek - (int) startDate.DayOfWeek;

           if (DateIncreaseCount < 0)
           {
               DateIncreaseCount += 7;
           }

           // Example: startDate is Monday Jan 1 2024, dayOfWeek is Friday and endDate is Jan 31.
           // The offset is 5 - 1 = 4, so i takes 4, 11, 18 and 25, giving Jan 5, 12, 19 and 26.
           // The next value, 32, is not below 31, so the loop stops.
           for (int i = DateIncreaseCount; i < dateCount; i += 7)
            {
                // Offsets are added to startDate itself, so each result keeps startDate's time of
                // day.
                dates.Add(startDate.AddDays(i));
            }

            return dates;
        }

        #endregion //Get Mail Volume By Folder Path

        #region -- Get Mail Volume by Subject --
        /// <summary>
        /// function to Get Mail Count By Subject
        /// </summary> 

        public void GetMailCountBySubject(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            // Builds one row per distinct subject in itemCollection with the number of items that
            // share it, then writes every row. A failure on a single item is ignored so the
            // remaining items are still counted. A failure before the loop (for example a null
            // FolderPath) is logged, and no rows are written.
            try
            {
                // The table name is kept in reportTableName and passed to CheckAndCreateDatabaseTables,
                // which receives the create statement for the current database type.
                reportTableName = "tblMailVolumebySubject";

                // create a table only if the table is not there
                string query = string.Empty;
                // The column names must stay the same in all three dialects and in the DataTable
                // built below, because rows are written by column name from reportTable.
                if(Valuestore.DBType == (int)DBFormat.Access)
                {
                    query = "create table tblMailVolumebySubject([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Message Subject] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.MSSQL)
                {
                    query = "create table tblMailVolumebySubject([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Message Subject] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.Sqlite)
                {
                    query = "create table tblMailVolumebySubject([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Message Subject] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }


                // When DBType matches none of the three formats, query is still an empty string at
                // this point.
                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, query, reportTableName, Valuestore.DBType);

                //Create the Data Table Structure
                this.reportTable = new DataTable();

                // Add the coulmns to the Data Table

                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Type", typeof(string));
                reportTable.Columns.Add("Message Subject", typeof(string));
                reportTable.Columns.Add("Total Mail Count", typeof(int));
                // SessionIndex and CurrentDate are added without a type, so the DataTable gives
                // them the default string type and stores sessionIndex and currentdate as strings.
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");


                DataRow datarow;
                object currentdate = null;
                try
                {
                    // The timestamp is formatted with the invariant culture before conversion, so
                    // the text does not depend on the machine's locale. If ConvertValueToDbtype
                    // throws, currentdate stays null and rows get a null CurrentDate.
                    currentdate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                { }

                // Both tests match a substring anywhere in the lower-cased path, so
                // "Inbox/Projects" counts as Inbound. Inbox is tested first, so a path containing
                // both words is Inbound. Other folders leave type empty and are classified per
                // subject further down.
                string type = string.Empty;
                //Add a check 
                if (FolderPath.ToLower().Contains("inbox"))
                {
                    type = "Inbound";
                }
                else if (FolderPath.ToLower().Contains("sent items"))
                {
                    type = "Outbound";
                }


                try
                {                    
                    foreach (var item in itemCollection)
                    {
                        try
                        {
                            // This starting value of 1 is used only when a subject's row is
                            // created. Existing rows read their stored count instead.
                            int totalMailCount = 1;

                            // Finds the row by an exact, case-sensitive string comparison, so "RE:
                            // Plan" and "Re: Plan" get separate rows. Each lookup scans all rows
                            // built so far, so the work grows with the square of the number of
                            // distinct subjects.
                            var row = reportTable.Rows.Cast<DataRow>().Where(r => Convert.ToString(r["Message Subject"]) == item.Subject).FirstOrDefault();

                            if (row == null)
                            {
                                datarow = reportTable.NewRow();
                                datarow["Mailbox Name"] = MailboxName;
                                datarow["Email Address"] = MailboxEmail;
                                datarow["Folder Path"] = FolderPath;
                                datarow["Folder Name"] = FolderName;

                                // Only folders that are neither inbox nor sent items reach this
                                // test. Type is decided from the first item seen with each
                                // subject, and later items with the same subject do not change it.
                                if (string.IsNullOrEmpty(type))
                                {
                                    // Inbound means MailboxName appears as a case-sensitive
                                    // substring of the To or Cc display text. Null display fields
                                    // are skipped so that Contains is not called on null. Anything
                                    // else is Outbound.
                                    if ((item.DisplayTo != null && item.DisplayTo.Contains(MailboxName)) || (item.DisplayCc != null && item.DisplayCc.Contains(MailboxName)))
                                    {
                                        datarow["Type"] = "Inbound";
                                    }
                                    else
                                    {
                                        datarow["Type"] = "Outbound";
                                    }
                                }
                                else
                                {
                                    datarow["Type"] = type;
                                }

                                datarow["Message Subject"] = item.Subject;
                                datarow["Total Mail Count"] = totalMailCount;
                                datarow["SessionIndex"] = sessionIndex;
                                datarow["CurrentDate"] = currentdate;

                                reportTable.Rows.Add(datarow);
                            }
                            else
                            {
                                // The column is typed int, so the cast unboxes the stored count
                                // directly. Example: a third item with the same subject reads 2
                                // and writes 3.
                                totalMailCount = (int)row["Total Mail Count"];
                                row["Total Mail Count"] = totalMailCount + 1;

                                row.EndEdit();
                                // Marks every row in the table as unchanged after each increment.
                                reportTable.AcceptChanges();
                            }
                        }
                        catch
                        { }
                    }

                    // Every row is written separately. A row that fails is logged under
                    // "GetMailCountBySubject - WritetoDatabase", and the rows after it are still
                    // written.
                    foreach (DataRow dr in reportTable.Rows)
                    {
                        try
                        {
                            WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                        }
                        catch (Exception err)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailCountBySubject - WritetoDatabase", err.Message);
                        }
                    }
                }
                catch (Exception err)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailCountBySubject", err.Message);

                }
                
            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailCountBySubject", err.Message);

            }
            finally
            {
                // Remove the Data Table

                try
                {
                    // Runs even when reportTable was never created. The NullReferenceException that results
                    // is swallowed, and reportTable always ends up null.
                    this.reportTable.Rows.Clear();
                    this.reportTable = null;
                }
                catch (Exception) { }
            }
        }

        #endregion //Get Mail Volume by Subject

        #region -- Get Mail Volume by Distribution of Size Range --
        /// <summary>
        /// function to Get Mail Count By Distribution Size
        /// </summary> 
        public void GetMailCountByDistributionSizeRange(List<Item> itemCollection, ExchangeService Service, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection, double TotalCountPercentage, double TotalSizePercentage)
        {
            try
            {
                // Writes one summary row for the folder, counting items in five size buckets,
                // together with the total count and the two percentages supplied by the caller.
                reportTableName = "tblMailVolumebyDistributionSize";

                // create a table only if the table is not there
                string query = string.Empty;

                if (Valuestore.DBType == (int)DBFormat.Access)
                {
                    query = "create table tblMailVolumebyDistributionSize([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Less than 50 KB] integer, [50 KB - 250 KB] integer, [250 KB - 500 KB] integer, [500 KB - 1 MB] integer, [Greater than 1 MB] integer, [Total Mail Count] integer, [% of Total Count] double, [% of Total Size] double, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.MSSQL)
                {
                    query = "create table tblMailVolumebyDistributionSize([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Less than 50 KB] int, [50 KB - 250 KB] int, [250 KB - 500 KB] int, [500 KB - 1 MB] int, [Greater than 1 MB] int, [Total Mail Count] int, [% of Total Count] float, [% of Total Size] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.Sqlite)
                {
                    query = "create table tblMailVolumebyDistributionSize([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Less than 50 KB] int, [50 KB - 250 KB] int, [250 KB - 500 KB] int, [500 KB - 1 MB] int, [Greater than 1 MB] int, [Total Mail Count] int, [% of Total Count] float, [% of Total Size] float, [SessionIndex] int, [CurrentDate] datetime)";
                }

                
                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, query, reportTableName, Valuestore.DBType);

                // Create the Data Table Structure
                this.reportTable = new DataTable();

                // Add the coulmns to the Data Table
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Type", typeof(string));

                reportTable.Columns.Add("Less than 50 KB", typeof(int));
                reportTable.Columns.Add("50 KB - 250 KB", typeof(int));
                reportTable.Columns.Add("250 KB - 500 KB", typeof(int));
                reportTable.Columns.Add("500 KB - 1 MB", typeof(int));
                reportTable.Columns.Add("Greater than 1 MB", typeof(int));

                reportTable.Columns.Add("Total Mail Count", typeof(int));
                reportTable.Columns.Add("% of Total Count", typeof(double));
                reportTable.Columns.Add("% of Total Size", typeof(double));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");



                DataRow datarow;

                object currentdate = null;
                try
                {
                    currentdate = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                { }

                //Add a check 
                string type = string.Empty;
                // Unlike the subject report, any folder whose path does not contain "sent items"
                // is labelled Inbound.
                if (FolderPath.ToLower().Contains("sent items"))
                {
                    type = "Outbound";
                }
                else
                {
                    type = "Inbound";
                }

                // This report builds exactly one row, so a single WritetoDatabase call covers it.
                datarow = reportTable.NewRow();
                datarow["Mailbox Name"] = MailboxName;
                datarow["Email Address"] = MailboxEmail;
                datarow["Folder Path"] = FolderPath;
                datarow["Folder Name"] = FolderName;
                datarow["Type"] = type;

                // Item.Size is in bytes, and the limits are KB multiples of 1024: 51200 = 50 KB,
                // 256000 = 250 KB, 512000 = 500 KB and 1048576 = 1 MB.
                datarow["Less than 50 KB"] = itemCollection.Cast<Item>().Where(r => r.Size < 51200).ToList().Count; //below 50 kb
                // The upper limits are inclusive and the next bucket starts one byte higher. An
                // item of exactly 256000 bytes counts as "50 KB - 250 KB", and one of 256001 bytes
                // counts as "250 KB - 500 KB".
                datarow["50 KB - 250 KB"] = itemCollection.Cast<Item>().Where(r => r.Size >= 51200 && r.Size <= 256000).ToList().Count; // 50 kb - 250 kb
                datarow["250 KB - 500 KB"] = itemCollection.Cast<Item>().Where(r => r.Size >= 256001 && r.Size <= 512000).ToList().Count; //250 kb - 500 kb
                datarow["500 KB - 1 MB"] = itemCollection.Cast<Item>().Where(r => r.Size >= 512001 && r.Size <= 1048576).ToList().Count;//500 kb - 1024 kb
                // Together the five buckets cover every integer size exactly once, so their counts
                // add up to Total Mail Count.
                datarow["Greater than 1 MB"] = itemCollection.Cast<Item>().Where(r => r.Size > 1048576).ToList().Count; // atleast 1 mb
                
                // This total is the whole list passed in. No filtering happens here.
                datarow["Total Mail Count"] = itemCollection.Count;
                // Both percentages come from the caller and are only rounded to 3 decimal places
                // here. Example: 12.34567 becomes 12.346.
                datarow["% of Total Count"] = Math.Round(TotalCountPercentage, 3);
                datarow["% of Total Size"] = Math.Round(TotalSizePercentage, 3);
                datarow["SessionIndex"] = sessionIndex;
                datarow["CurrentDate"] = currentdate;

                reportTable.Rows.Add(datarow);

                // Write to the table using the Data Table
                WritetoDatabase(datarow, SqlConnection, OleDbConnection, SqliteConnection, reportTable);

            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailCountByDistributionSizeRange", err.Message);
            }
            finally
            {
                // Remove the Data Table
                try
                {
                    // Every reporting method assigns the same reportTable and reportTableName
                    // fields, and this block sets reportTable to null. For that reason two of
                    // these methods must not run at the same time on one instance.
                    this.reportTable.Rows.Clear();
                    this.reportTable = null;
                }
                catch (Exception) { }
            }
        }

        #endregion //Get Mail Volume by Distribution of Size Range

        #region -- Get Mail Volume by Custom Size Range --
        /// <summary>
        /// function to Get Mail Count By Custom Size Range
        /// </summary> 
        public void GetMailCountByCustomSizeRange(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection, string SizeRange, double TotalCountPercentage, double TotalSizePercentage)
        {
            try
            {
                // Writes one row for the folder that records the caller's size-range text, the
                // number of items passed in and the caller's two percentages.
                reportTableName = "tblMailVolumebyCustomSize";

                // create a table only if the table is not there
                string query = string.Empty;
                if (Valuestore.DBType == (int)DBFormat.Access)
                {                   
                    query = "create table tblMailVolumebyCustomSize([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Message Size Range] LONGTEXT, [Total Message Count] integer, [% of Total Count] double, [% of Total Size] double, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.MSSQL)
                {                   
                    query = "create table tblMailVolumebyCustomSize([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Message Size Range] nvarchar(max), [Total Message Count] int, [% of Total Count] float, [% of Total Size] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if(Valuestore.DBType == (int)DBFormat.Sqlite)
                {                     
                    query = "create table tblMailVolumebyCustomSize([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Message Size Range] nvarchar, [Total Message Count] int, [% of Total Count] float, [% of Total Size] float, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, query, reportTableName, Valuestore.DBType);

                // Create the Data Table Structure
                this.reportTable = new DataTable();

                // Add the coulmns to the Data Table
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Type", typeof(string));

                reportTable.Columns.Add("Message Size Range", typeof(string));
                
                reportTable.Columns.Add("Total Message Count", typeof(int));
                reportTable.Columns.Add("% of Total Count", typeof(double));
                reportTable.Columns.Add("% of Total Size", typeof(double));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                DataRow datarow;

                object currentdate = null;
                try
                {
                    currentdate = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                { }

                // A null or empty range is stored as the text "None".
                if(String.IsNullOrEmpty(SizeRange))
                {
                    SizeRange = "None";
                }
                else
                {
                    // Every colon in the range text is removed. For example "x:y" is stored as
                    // "xy". The Format call that follows returns the same text unchanged.
                    SizeRange = SizeRange.Replace(":", "");
                    SizeRange = String.Format("{0}", SizeRange);
                }


                //Add a check 
                string type = string.Empty;
                if (FolderPath.ToLower().Contains("sent items"))
                {
                    type = "Outbound";
                }
                else
                {
                    type = "Inbound";
                }

                datarow = reportTable.NewRow();
                datarow["Mailbox Name"] = MailboxName;
                datarow["Email Address"] = MailboxEmail;
                datarow["Folder Path"] = FolderPath;
                datarow["Folder Name"] = FolderName;
                datarow["Type"] = type;
                datarow["Message Size Range"] = SizeRange;
                // This column is named "Total Message Count" rather than "Total Mail Count". The
                // name must match the create statements above, because the row is written by
                // column name.
                datarow["Total Message Count"] = itemCollection.Count;
                datarow["% of Total Count"] = Math.Round(TotalCountPercentage, 3);
                datarow["% of Total Size"] = Math.Round(TotalSizePercentage, 3);     
                datarow["SessionIndex"] = sessionIndex;
                datarow["CurrentDate"] = currentdate;

                reportTable.Rows.Add(datarow);

                // Write to the table using the Data Table
                WritetoDatabase(datarow, SqlConnection, OleDbConnection, SqliteConnection, reportTable);

            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailCountByCustomSizeRange", err.Message);
            }
            finally
            {
                // Remove the Data Table
                try
                {
                    this.reportTable.Rows.Clear();
                    this.reportTable = null;
                }
                catch (Exception) { }
            }
        }

        #endregion //Get Mail Volume by Custom Size Range

        #region -- Get Mail Volume By Keywords --
        /// <summary>
        /// function to Get Mail Count By Keywords
        /// </summary> 
        public void GetMailCountByKeywords(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection, List<string> KeywordsText)
        {
            try
            {
                // Writes one row for the folder that records a keyword label and the number of
                // items passed in.
                reportTableName = "tblMailVolumebyBodyKeywords";

                // create a table only if the table is not there
                string query = string.Empty;
                if (Valuestore.DBType == (int)DBFormat.Access)
                {
                    query = "create table tblMailVolumebyBodyKeywords([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Body Keyword] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.MSSQL)
                {
                    query = "create table tblMailVolumebyBodyKeywords([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Body Keyword] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.Sqlite)
                {
                    query = "create table tblMailVolumebyBodyKeywords([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Body Keyword] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, query, reportTableName, Valuestore.DBType);

                // Create the Data Table Structure
                this.reportTable = new DataTable();

                // Add the coulmns to the Data Table

                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Type", typeof(string));

                reportTable.Columns.Add("Body Keyword", typeof(string));
                
                reportTable.Columns.Add("Total Mail Count", typeof(int));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                DataRow datarow;

                object currentdate = null;
                try
                {
                    currentdate = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                { }

                string Keywordsfortbl = string.Empty;


                // Each entry is expected in "type:keywords" form. The loop overwrites
                // Keywordsfortbl on every pass, so only the keyword part of the last entry is
                // stored. An empty list stores "None".
                if (KeywordsText.Count > 0)
                {
                    foreach (string KeywordsTextStr in KeywordsText)
                    {
                        // An entry without a colon has no arr[1]. The exception this raises is
                        // caught by the outer handler and logged, and no row is written.
                        string[] arr = KeywordsTextStr.Split(':');

                        string KeywordsType = arr[0].Trim().ToLower();
                        string Keywords = arr[1].Trim().ToLower();

                        Keywordsfortbl = Keywords;
                    }
                }
                else
                {
                    Keywordsfortbl = "None";
                }

                // This report has no per-item fallback, so a folder that is neither inbox nor sent
                // items gets an empty Type.
                string type = string.Empty;
                //Add a check 
                if (FolderPath.ToLower().Contains("inbox"))
                {
                    type = "Inbound";
                }
                else if (FolderPath.ToLower().Contains("sent items"))
                {
                    type = "Outbound";
                }



                datarow = reportTable.NewRow();
                datarow["Mailbox Name"] = MailboxName;
                datarow["Email Address"] = MailboxEmail;
                datarow["Folder Path"] = FolderPath;
                datarow["Folder Name"] = FolderName;
                datarow["Type"] = type;
                datarow["Body Keyword"] = Keywordsfortbl;

                // The count is the size of itemCollection as given. No keyword test is applied to
                // the items here.
                datarow["Total Mail Count"] = itemCollection.Count;
                datarow["SessionIndex"] = sessionIndex;
                datarow["CurrentDate"] = currentdate;

                reportTable.Rows.Add(datarow);

                // Write to the table using the Data Table
                WritetoDatabase(datarow, SqlConnection, OleDbConnection, SqliteConnection, reportTable);

            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailCountByKeywords", err.Message);

            }
            finally
            {
                // Remove the Data Table
                try
                {
                    this.reportTable.Rows.Clear();
                    this.reportTable = null;
                }
                catch (Exception) { }
            }
        }

        #endregion //Get Mail Volume By Keywords

        #region -- Get Mailbox and all Folders Total Mail Volume Count --
        /// <summary>
        /// function to Get Mailbox and all Folders Total Mail Volume Count
        /// </summary> 
        public void GetMailboxFoldersVolumeCount(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection, string SelectedDate, string SelectedDateValue)
        {
            try
            {
                // Writes one row for the folder with a text label for the selected date period and
                // the number of items passed in. The computed StartDate and EndDate are used only
                // to build that label.
                reportTableName = "tblMailFoldersVolumeCount";

                // create a table only if the table is not there
                string query = String.Empty;

                if (Valuestore.DBType == (int)DBFormat.Access)
                {
                    query = "create table tblMailFoldersVolumeCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Date] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.MSSQL)
                {
                    query = "create table tblMailFoldersVolumeCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Date] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == (int)DBFormat.Sqlite)
                {
                    query = "create table tblMailFoldersVolumeCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Date] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, query, reportTableName, Valuestore.DBType);

                // Gets filled only for named periods that are not handled explicitly below. Each
                // entry maps a start-date string to an array whose first element is the end-date
                // string.
                Dictionary<string, string[]> dict = new Dictionary<string, string[]>();



                //assign variables  
                string dateselected = string.Empty;

                // Both dates default to now. They keep that value for "anytime" and when
                // GetRequiredDate returns no entries.
                DateTime StartDate = DateTime.Now;
                DateTime EndDate = DateTime.Now;


                if (SelectedDate.ToLower() != "anytime")
                {
                    // Derive ON value

                    if (SelectedDate.ToLower() == "on")
                    {
                        // The "on" option spans the whole day. Example: "04/01/2012" gives
                        // 04/01/2012 00:00:00 to 04/01/2012 23:59:59.
                        StartDate = DateTime.Parse(SelectedDateValue, CultureInfo.InvariantCulture);      //on

                        EndDate = StartDate.AddHours(23);
                        EndDate = EndDate.AddMinutes(59);
                        EndDate = EndDate.AddSeconds(59);

                    }

                    // Derive ON or AFTER val

                    else if (SelectedDate.ToLower() == "on or after")
                    {
                        // The "on or after" option runs from the parsed date to the current
                        // moment.
                        StartDate = DateTime.Parse(SelectedDateValue, CultureInfo.InvariantCulture);     //on or after
                        EndDate = DateTime.Now;
                    }

                    // Derive ON or BEFORE

                    else if (SelectedDate.ToLower() == "on or before")
                    {
                        // For "on or before", StartDate is set to the current moment and EndDate
                        // to the end of the parsed day. The label below therefore lists today's
                        // date first.
                        StartDate = DateTime.Now;
                        EndDate = DateTime.Parse(SelectedDateValue, CultureInfo.InvariantCulture);     //on or before

                        EndDate = EndDate.AddHours(23);
                        EndDate = EndDate.AddMinutes(59);
                        EndDate = EndDate.AddSeconds(59);

                    }

                    // Derive Between 2 Dates Type

                    else if (SelectedDate.ToLower() == "between")
                    {
                        // Splits the value on the text "to". Example: "01/01/2012 to 03/31/2012"
                        // gives "01/01/2012 " and " 03/31/2012", and DateTime.Parse ignores the
                        // surrounding spaces. The end is then pushed to 23:59:59 of that day.
                        string[] SelectedDate_split = SelectedDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        StartDate = DateTime.Parse(SelectedDate_split[0], CultureInfo.InvariantCulture);      //between startdate to enddate  reading 2nd(dates[1])
                        EndDate = DateTime.Parse(SelectedDate_split[1], CultureInfo.InvariantCulture);        //between startdate to enddate      04/01/2012 12:00:00 AM

                        EndDate = EndDate.AddHours(23);
                        EndDate = EndDate.AddMinutes(59);
                        EndDate = EndDate.AddSeconds(59);

                    }

                    //If None of the Above then get the function date called GetRequiredDate
                    else
                    {
                        // Every other option (for example "today" or "yesterday") is resolved by
                        // GetRequiredDate. With several entries, the loop keeps the dates of the
                        // last one.
                        dict = GetRequiredDate(SelectedDate);



                        if (dict.Count > 0)
                        {
                            foreach (var lst in dict)
                            {
                                // These strings are parsed with the current culture, while the
                                // explicit options above parse with the invariant culture.
                                StartDate = Convert.ToDateTime(lst.Key, CultureInfo.CurrentCulture);
                                EndDate = Convert.ToDateTime(lst.Value[0], CultureInfo.CurrentCulture);
                            }
                        }
                    }

                    
                }

                // single date if today, yesterday or on option is used
                if(SelectedDate.ToLower() == "today" || SelectedDate.ToLower() == "yesterday" || SelectedDate.ToLower() == "on")
                {
                    // Single-day options are labelled with just the start date, in the current
                    // culture's short date format.
                    dateselected = String.Format("{0}", StartDate.ToShortDateString());
                }
                else if (SelectedDate.ToLower() == "anytime")
                {
                    // The "anytime" option is labelled "All", and the default dates are not shown.
                    dateselected = "All";
                }
                else
                {
                    // All other options are labelled "start to end". Example: "01/01/2012 to
                    // 03/31/2012" in a US-style culture.
                    dateselected = String.Format("{0} to {1}", StartDate.ToShortDateString(), EndDate.ToShortDateString());
                }

                // Create the Data Table Structure
                this.reportTable = new DataTable();

                // Add the coulmns to the Data Table

                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Date", typeof(string));
                reportTable.Columns.Add("Total Mail Count", typeof(int));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                // Unlike the other methods, currentdate first holds DateTime.Now. If
                // ConvertValueToDbtype then throws, the row keeps that DateTime value instead of
                // null.
                dynamic currentdate = null;
                try
                {
                    currentdate = System.DateTime.Now;
                    currentdate = ConvertValueToDbtype(currentdate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                { }

                DataRow datarow;
                datarow = reportTable.NewRow();
                datarow["Mailbox Name"] = MailboxName;
                datarow["Email Address"] = MailboxEmail;
                datarow["Folder Path"] = FolderPath;
                datarow["Folder Name"] = FolderName;
                datarow["Date"] = dateselected;

                // The count is the list as passed in. It is not re-filtered against StartDate and
                // EndDate here.
                datarow["Total Mail Count"] = itemCollection.Count;
                datarow["SessionIndex"] = sessionIndex;
                datarow["CurrentDate"] = currentdate;

                reportTable.Rows.Add(datarow);

                // Write to the table using the Data Table
                WritetoDatabase(datarow, SqlConnection, OleDbConnection, SqliteConnection, reportTable);

            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFoldersVolumeCount", err.Message);
            }
            finally
            {
                // Remove the Data Table
                try
                {
                    // As in the other reports, this runs even when the method failed before the
                    // table was created. The resulting exception is ignored, and reportTable ends
                    // up null either way.
                    this.reportTable.Rows.Clear();
                    this.reportTable = null;
                }
                catch (Exception) { }
            }
        }

        #endregion //Get Mailbox and all Folders Total Mail Volume Count
    }//end class
}//end namespace
