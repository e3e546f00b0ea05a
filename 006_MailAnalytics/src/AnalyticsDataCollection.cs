/*
 * Builds a room-mailbox settings report from mailbox query results and stores it in whichever
 * database type is configured. GetRoomDetails picks a create-table statement for the active
 * database type and passes it on to be checked or created. It then turns each result object into
 * one row of a fresh in-memory table and writes each row to the database as soon as it is built.
 * Failures on a single row are logged and skipped so that the remaining rows are still processed.
 * Failures elsewhere are logged and end the call.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Management.Automation;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// Module label used on every error-log entry written by this class, so log lines can be
        /// traced back to it.
        /// </summary>
        public const string ModuleName = "AnalyticsDataCollection";
        private DataTable roomDetails;
        /// <summary>
        /// Inside GetRoomDetails these connection fields are hidden by parameters of the same
        /// names, so that method works only with the connections passed in.
        /// </summary>
        private SqlConnection sqlCOnnection;
        private SQLiteConnection SqliteConnection;
        private OleDbConnection oledbConn;
        private bool retryingConnection;
        private int retryCount;

        /// <summary>
        /// This method is used to get the Room Mailbox details
        /// </summary>
        /// <param name="AllMailboxresults">All Mailbox details</param>
        /// <param name="MailboxName">Selected Mailbox Name</param>
        /// <param name="MailboxEmail">Selected Mailbox Email address</param>
        public void GetRoomDetails(Collection<PSObject> AllMailboxresults, string MailboxName, string MailboxEmail, SqlConnection sqlCOnnection, OleDbConnection oledbConn, SQLiteConnection SqliteConnection)
        {
            try
            {
                reportTableName = "tblRoomDetails_1";
                // Stays empty if the configured database type matches none of the three branches
                // below, and the empty text is still passed on.
                string Schema = string.Empty;

                if (MailSuite.Support.Valuestore.DBType == Converters.DBConnection.MSHighEnd)
                {
                    Schema = @"create table tblRoomDetails_1([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Automate Processing] LONGTEXT, [Allow Conflicts] LONGTEXT, [Booking Window (in Days)] double, [Maximum Duration (in Hours)] double, [Allow Repeating Meetings] LONGTEXT, [Schedule Only During Work Hours] LONGTEXT,[Add Organizer to Subject] LONGTEXT, [Delete Non Calendar Items] LONGTEXT, [Delegates] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (MailSuite.Support.Valuestore.DBType == Converters.DBConnection.SqlServer)
                {
                    Schema = @"create table tblRoomDetails_1([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Automate Processing] nvarchar(max), [Allow Conflicts] nvarchar(max), [Booking Window (in Days)] float, [Maximum Duration (in Hours)] float, [Allow Repeating Meetings] nvarchar(max), [Schedule Only During Work Hours] nvarchar(max),[Add Organizer to Subject] nvarchar(max), [Delete Non Calendar Items] nvarchar(max), [Delegates] nvarchar(max), [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (MailSuite.Support.Valuestore.DBType == Converters.DBConnection.SQLite)
                {
                    Schema = @"create table tblRoomDetails_1([Mailbox Name] nvarchar, [Email Address] nvarchar, [Automate Processing] nvarchar, [Allow Conflicts] nvarchar, [Booking Window (in Days)] float, [Maximum Duration (in Hours)] float, [Allow Repeating Meetings] nvarchar, [Schedule Only During Work Hours] nvarchar,[Add Organizer to Subject] nvarchar, [Delete Non Calendar Items] nvarchar,[Delegates] nvarchar,[SessionIndex] int, [CurrentDate] datetime)";
                }

                // The DDL is handed over before any rows are built, so the table is checked or
                // created before the first write.
                CheckAndCreateDatabaseTables(sqlCOnnection, oledbConn, SqliteConnection, Schema, reportTableName, MailSuite.Support.Valuestore.DBType);

                // A new table replaces any earlier one on each call. Columns added by name alone
                // are string-typed, so numeric values such as the hour count are stored as text
                // here.
                roomDetails = new System.Data.DataTable();
                roomDetails.Columns.Add("Mailbox Name");
                roomDetails.Columns.Add("Email Address");
                roomDetails.Columns.Add("Automate Processing");
                roomDetails.Columns.Add("Allow Conflicts");
                roomDetails.Columns.Add("Booking Window (in Days)");
                roomDetails.Columns.Add("Maximum Duration (in Hours)");
                roomDetails.Columns.Add("Allow Repeating Meetings");
                roomDetails.Columns.Add("Schedule Only During Work Hours");
                roomDetails.Columns.Add("Add Organizer to Subject");
                roomDetails.Columns.Add("Delete Non Calendar Items");
                roomDetails.Columns.Add("Delegates");
                roomDetails.Columns.Add("SessionIndex");
                roomDetails.Columns.Add("CurrentDate");

                //To store current time in the variable        
                object currentDate = null;
                try
                {
                    // Formatted with the invariant culture so the text has the same layout on
                    // every machine. If the conversion throws, the value stays null and every row
                    // gets a null date.
                    currentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch (Exception)
                { }

                // Every row gets the same mailbox name and email from the parameters; only the
                // settings columns come from the result object.
                foreach (PSObject resultCollection in AllMailboxresults)
                {
                    try
                    {
                        DataRow dtrow = roomDetails.NewRow();

                        dtrow["Mailbox Name"] = MailboxName;
                        dtrow["Email Address"] = MailboxEmail;
                        // If the property is missing, this throws before the row is added, and the
                        // whole row is skipped and logged.
                        string AutomateProcessing = resultCollection.Properties["AutomateProcessing"].Value.ToString();
                        // Only these two values are mapped. Any other value leaves the column
                        // empty (DBNull).
                        if (AutomateProcessing == "AutoUpdate")
                            dtrow["Automate Processing"] = "No";
                        else if (AutomateProcessing == "AutoAccept")
                            dtrow["Automate Processing"] = "Yes";

                        dtrow["Allow Conflicts"] = resultCollection.Properties["AllowConflicts"].Value.ToString();
                        dtrow["Booking Window (in Days)"] = resultCollection.Properties["BookingWindowInDays"].Value.ToString();

                        int MaximumDurationInMinutes = 0;
                        try
                        {
                            MaximumDurationInMinutes = int.Parse(resultCollection.Properties["MaximumDurationInMinutes"].Value.ToString());
                            // Integer division truncates to whole hours, for example 1440 minutes
                            // gives 24 and 90 minutes gives 1.
                            MaximumDurationInMinutes = MaximumDurationInMinutes / 60;
                        }
                        catch { }

                        dtrow["Maximum Duration (in Hours)"] = MaximumDurationInMinutes;
                        dtrow["Allow Repeating Meetings"] = resultCollection.Properties["AllowRecurringMeetings"].Value.ToString();
                        dtrow["Schedule Only During Work Hours"] = resultCollection.Properties["ScheduleOnlyDuringWorkHours"].Value.ToString();
                        dtrow["Add Organizer to Subject"] = resultCollection.Properties["AddOrganizerToSubject"].Value.ToString();

                        dtrow["Delete Non Calendar Items"] = resultCollection.Properties["DeleteNonCalendarItems"].Value.ToString();
                        dtrow["Delegates"] = resultCollection.Properties["ResourceDelegates"].Value.ToString();

                        dtrow["SessionIndex"] = sessionIndex;
                        dtrow["CurrentDate"] = currentDate;

                        // The row is added to the in-memory table before the write, so it remains
                        // there even if the write below throws.
                        roomDetails.Rows.Add(dtrow);

                        //Writing data into the database
                        WritetoDatabase(dtrow, sqlCOnnection, oledbConn, SqliteConnection, roomDetails);
                    }
                    catch (Exception ex)
                    {
                        // Logs the error and continues with the next result object instead of
                        // stopping the loop.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRoomDetails - foreach", ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-row loop, such as during table setup. These are
                // logged and end the call without reaching the caller.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRoomDetails", ex.Message);
            }

        }

    }
}
