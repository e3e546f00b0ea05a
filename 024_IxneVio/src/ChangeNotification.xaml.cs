/*
 * Builds a before-and-after comparison for one report chosen by the code in
 * pgComp.ReportNameSelection. The saved server settings supply a connection object for one of
 * three back ends: OLE DB, SQL Server or SQLite. The date range is turned into two session
 * numbers: the first stored session on or after the start and the last on or before the end. Each
 * session's rows are read with a report-specific query, the bookkeeping session columns are
 * dropped, and both tables are sorted by their first column. GetChildRows then combines them into
 * dtAllRows. Every failure ends in one catch block that logs the message.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using MailSuite.Support;
using SPOnlineReporter;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChangeNotification.xaml
    /// </summary>
    public partial class ChangeNotification : Window
    {
        /// <summary>
        /// Fills dtAllRows and strReportTitle for the selected report and returns nothing.
        /// startDate and endDate are pasted into SQL text as they are, so their format has to suit
        /// the back end in use: Access date literals between # signs, or quoted strings for SQL
        /// Server and SQLite. strItemName only names the finished table. On any exception the
        /// method logs and returns, and dtAllRows keeps its previous value unless the failure comes
        /// after GetChildRows. strReportTitle may already hold the new title, because each case
        /// sets it before its first query.
        /// </summary>
        private void DisplayRecords(string startDate, string endDate, string strItemName)
        {
            // One try block wraps the whole method, so an empty lookup, a failed cast or a
            // rejected SQL statement in any branch all reach the same logging call. Callers get no
            // exception and no return value that tells success from failure. They can only inspect
            // dtAllRows afterward.
            try
            {
                // lcl holds the report code (R1 to R12, G1 to G4, L1, L2 or U1), which picks both
                // the lookup table and the case below. A code outside that list matches no case,
                // so all four tables stay empty and the sort after the switch throws inside
                // CopyToDataTable, which the catch logs.
                string lcl = pgComp.ReportNameSelection;
                // tn is the table whose date column is searched to turn the date range into
                // session numbers. Most cases then read their detail rows from fixed tables such
                // as MailboxGeneral, so for them tn only supplies the session numbers. G4 and L1
                // read their detail rows from tn itself.
                string tn = GetTableName (lcl);

                // dt receives the start-side lookup: the session whose date is the earliest at or
                // after startDate. Only its first row is ever read.
                DataTable dt = new DataTable();
                // dt1 holds the report rows of the start-side session. It is trimmed of session
                // columns, sorted and passed to GetChildRows as the first table.
                DataTable dt1 = new DataTable();
                // dt2 mirrors dt for the end side: the latest session at or before endDate.
                DataTable dt2 = new DataTable();
                // dt3 holds the report rows of the end-side session and is the second argument to
                // GetChildRows. When the start and end resolve to the same session, dt1 and dt3
                // carry the same rows.
                DataTable dt3 = new DataTable();

                // db1 is used only to read the settings file and is not kept beyond this method.
                DatabaseSettings db1 = new DatabaseSettings();

                // The settings path is rooted at the folder that getLogFOlder returns.
                string folName = getLogFOlder();
                // filetoread joins three parts with backslashes: the log folder, a fixed settings
                // subfolder, and the file ServerSettings.XML. For a folder X the result is
                // X\<subfolder>\ServerSettings.XML.
                string filetoread = string.Format("{0}\\{1}\\{2}.XML", folName, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                // These receive values through ref from the settings reader. Only policy and the
                // returned connection object steer the rest of the method.
                string sqlServerName = string.Empty, accessFileName = string.Empty, databaseName = string.Empty;
                // policy selects the back end, as the casts in every case show: 0 leads to
                // OleDbConnection, 1 to SqlConnection and 2 to SQLiteConnection. Any other value
                // matches no branch in any case, so the tables stay empty and the later sort
                // throws. Both variables start at 0, so if the reader leaves policy unset, the OLE
                // DB path runs.
                short port = 0, policy = 0;

                // connection is typed object because its real type depends on policy, and each
                // branch casts it back. If the object's type does not match the policy, the cast
                // throws InvalidCastException before any query runs, and the catch logs it. The
                // same object serves all four queries of a branch.
                object connection = db1.GetSqlServerSettingsFromXML(filetoread, ref port, ref sqlServerName, ref accessFileName, ref databaseName, ref policy, Valuestore.TenantName);

                // Each case repeats one four-query pattern per back end. It finds the start
                // session in tn, reads that session's rows into dt1, finds the end session, then
                // reads its rows into dt3. Cases differ only in the title, the column lists, the
                // joined tables, and which session columns are removed afterward.
                switch (lcl)
                {

                    // R1 reads contact and address columns from MailboxGeneral alone, so each
                    // snapshot row is one mailbox and carries a single SessionIndex column. That
                    // one column is removed after the branch, whatever the back end.
                    case "R1":
                        strReportTitle = "Mailbox General Information and Address Details";
                        // OLE DB path. Date literals go between # signs, and TOP limits the row
                        // count.
                        if (policy == 0)
                        {
                            // The cast succeeds only when the settings reader returned an OLE DB
                            // connection; otherwise an InvalidCastException ends the method in the
                            // catch block.
                            OleDbConnection con = (OleDbConnection)connection;

                            // con3 and con1 are newly constructed SQL Server and SQLite objects
                            // with no connection string. They fill the other two connection
                            // parameters of DoesTableExistInDatabase, whose trailing 0 matches the
                            // policy of this branch.
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();


                            // When the check fails, the block is skipped and dt1 and dt3 stay
                            // empty. The sort after the switch then throws in CopyToDataTable, so
                            // the missing table is logged as an error rather than producing an
                            // empty report.
                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                // Finds the earliest session on or after startDate. DISTINCT
                                // collapses repeated (SessionIndex, CurrentDate) pairs, ORDER BY
                                // ASC puts the oldest qualifying date first, and TOP 1 keeps it.
                                // Access's TOP keeps rows tied on the ordering value, so two
                                // sessions with the same CurrentDate can both land in dt, and
                                // Rows[0] takes whichever comes first.
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        // Fill opens the connection if it is closed and returns it
                                        // to its prior state afterward. The using blocks dispose
                                        // only the adapter and the command, so con stays usable
                                        // for the next three queries.
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                // Example: sessions 4, 5 and 6 stamped on days 1, 8 and 15, with a
                                // range from day 3 to day 12, give lastsession 5. If no session is
                                // on or after startDate, dt has no rows, Rows[0] throws
                                // IndexOutOfRangeException, and the remaining three queries never
                                // run.
                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();


                                // Reads every mailbox of the start session. The index is appended
                                // without quotes, so it reaches the SQL as whatever text ToString
                                // produced from the stored value. SessionIndex is in the select
                                // list and is dropped after the branch, leaving only descriptive
                                // columns in the result.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Initials],T0.[Office],T0.[Manager],T0.[Assistant Name],  T0.[Department],T0.[Company],T0.[Phone],T0.[Home Phone],T0.[Mobile Phone],T0.[Fax],T0.[Pager],T0.[Other Home Phone],T0.[Other Mobile Phone],  T0.[Other Fax],T0.[E-mail],T0.[Notes],T0.[Web Page],T0.[Street Address],T0.[State or Province],T0.[Postal Code],T0.[Post Office Box],T0.[City],T0.[Country or Region],  T0.[SessionIndex] FROM MailboxGeneral T0  WHERE  T0.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                // The end-side lookup reverses both the comparison and the order:
                                // <= endDate with DESC picks the latest session not after endDate.
                                // With the sessions and range in the example above, it also gives
                                // session 5, so the start and end snapshots are the same. A range
                                // from day 3 to day 20 gives 5 and 6.
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                // Nothing ties endsession to lastsession. If startDate is later
                                // than endDate, the start side can resolve to a newer session than
                                // the end side. With sessions on days 1, 8 and 15 and a range from
                                // day 12 to day 5, lastsession is 6 and endsession is 4.
                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // Same column list as the start query, so dt1 and dt3 share a
                                // schema when GetChildRows receives them side by side.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Initials],T0.[Office],T0.[Manager],T0.[Assistant Name],  T0.[Department],T0.[Company],T0.[Phone],T0.[Home Phone],T0.[Mobile Phone],T0.[Fax],T0.[Pager],T0.[Other Home Phone],T0.[Other Mobile Phone],  T0.[Other Fax],T0.[E-mail],T0.[Notes],T0.[Web Page],T0.[Street Address],T0.[State or Province],T0.[Postal Code],T0.[Post Office Box],T0.[City],T0.[Country or Region],  T0.[SessionIndex] FROM MailboxGeneral T0  WHERE  T0.[SessionIndex] =  " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 1)
                        {
                            // SQL Server path. Dates are sent as quoted strings, so startDate and
                            // endDate must be text the server can convert when comparing with
                            // CurrentDate.
                            SqlConnection con = (SqlConnection)connection;

                            // New, unconfigured OLE DB and SQLite objects. In every branch the
                            // argument order to DoesTableExistInDatabase is SQL Server, OLE DB,
                            // SQLite, with the policy number last, so the live connection moves
                            // position with the policy.
                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                // TOP 1 is valid T-SQL as well, so this query differs from the OLE
                                // DB text only in quoting the date with single quotes instead of #
                                // signs. Without WITH TIES, SQL Server's TOP returns exactly one
                                // row even when two sessions share a CurrentDate.
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                // The value is read by column name, so the lookup query must keep
                                // the [SessionIndex] column name unchanged. Under any other name
                                // this indexer throws ArgumentException.
                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // Same text as the OLE DB query. Bracketed names containing spaces
                                // or hyphens, such as [E-mail] and [State or Province], are valid
                                // identifiers in both dialects.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Initials],T0.[Office],T0.[Manager],T0.[Assistant Name],  T0.[Department],T0.[Company],T0.[Phone],T0.[Home Phone],T0.[Mobile Phone],T0.[Fax],T0.[Pager],T0.[Other Home Phone],T0.[Other Mobile Phone],  T0.[Other Fax],T0.[E-mail],T0.[Notes],T0.[Web Page],T0.[Street Address],T0.[State or Province],T0.[Postal Code],T0.[Post Office Box],T0.[City],T0.[Country or Region],  T0.[SessionIndex] FROM MailboxGeneral T0  WHERE  T0.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                // End-side T-SQL lookup. It follows the same rules as the start
                                // side, with the comparison and sort order reversed.
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                // An empty end-side result throws here after dt1 has already been
                                // filled. The catch then discards that work along with everything
                                // else.
                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Initials],T0.[Office],T0.[Manager],T0.[Assistant Name],  T0.[Department],T0.[Company],T0.[Phone],T0.[Home Phone],T0.[Mobile Phone],T0.[Fax],T0.[Pager],T0.[Other Home Phone],T0.[Other Mobile Phone],  T0.[Other Fax],T0.[E-mail],T0.[Notes],T0.[Web Page],T0.[Street Address],T0.[State or Province],T0.[Postal Code],T0.[Post Office Box],T0.[City],T0.[Country or Region],  T0.[SessionIndex] FROM MailboxGeneral T0  WHERE  T0.[SessionIndex] =  " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            // SQLite path. The live connection is the third argument to
                            // DoesTableExistInDatabase, while the SQL Server and OLE DB slots get
                            // new objects.
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           // This cast fails unless the settings reader built a SQLiteConnection
                           // for policy 2.
                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                // SQLite has no TOP, so LIMIT 1 after ORDER BY takes the first row
                                // instead. SQLite also has no separate date type, so the
                                // comparison follows how CurrentDate is stored, and the startDate
                                // text must use a matching format for the ordering to hold.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite accepts square-bracketed identifiers as quoted names, so
                                // the same select list works unchanged on this back end.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Initials],T0.[Office],T0.[Manager],T0.[Assistant Name],  T0.[Department],T0.[Company],T0.[Phone],T0.[Home Phone],T0.[Mobile Phone],T0.[Fax],T0.[Pager],T0.[Other Home Phone],T0.[Other Mobile Phone],  T0.[Other Fax],T0.[E-mail],T0.[Notes],T0.[Web Page],T0.[Street Address],T0.[State or Province],T0.[Postal Code],T0.[Post Office Box],T0.[City],T0.[Country or Region],  T0.[SessionIndex] FROM MailboxGeneral T0  WHERE  T0.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                // LIMIT 1 returns one row even when several sessions tie on
                                // CurrentDate, as SQL Server's TOP does and Access's does not.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                // Same empty-result rule as the start side: no qualifying session
                                // means Rows[0] throws and dt3 is never filled.
                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Initials],T0.[Office],T0.[Manager],T0.[Assistant Name],  T0.[Department],T0.[Company],T0.[Phone],T0.[Home Phone],T0.[Mobile Phone],T0.[Fax],T0.[Pager],T0.[Other Home Phone],T0.[Other Mobile Phone],  T0.[Other Fax],T0.[E-mail],T0.[Notes],T0.[Web Page],T0.[Street Address],T0.[State or Province],T0.[Postal Code],T0.[Post Office Box],T0.[City],T0.[Country or Region],  T0.[SessionIndex] FROM MailboxGeneral T0  WHERE  T0.[SessionIndex] =  " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        // Runs after whichever branch ran. R1 selects from a single table, so each
                        // adapter returns one column named simply SessionIndex, and one name
                        // covers all three back ends. The removal comes before the sort, so column
                        // 0 is Object Name when the rows are ordered.
                        dt1.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        dt3.Columns.RemoveColumns(new string[] { "SessionIndex" });

                        break;

                    // R2 reads names with the Created and Modified columns from MailboxGeneral. As
                    // in R1, one table means one SessionIndex column to drop.
                    case "R2":
                        strReportTitle = "Mailbox Created and Modified Dates";
                        
                      if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            // The R2 branches repeat R1's lookups word for word; only the detail
                            // select lists change.
                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // Start snapshot. DISTINCT keeps one row per distinct combination
                                // of the seven listed columns in that session, removing rows that
                                // match in all of them.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Created],T0.[Modified],T0.[SessionIndex] FROM MailboxGeneral T0 WHERE T0.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End snapshot with the same seven columns, which keeps dt1 and
                                // dt3 column-compatible.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Created],T0.[Modified],T0.[SessionIndex] FROM MailboxGeneral T0 WHERE T0.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 1)
                        {
                           SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            // Table check for the SQL Server branch of R2. If it fails, the R2
                            // tables stay empty, just as in the other branches.
                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL copy of the R2 start query; the text is the same apart
                                // from the command type that runs it.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Created],T0.[Modified],T0.[SessionIndex] FROM MailboxGeneral T0 WHERE T0.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Created],T0.[Modified],T0.[SessionIndex] FROM MailboxGeneral T0 WHERE T0.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con, 2))
                            {
                                // The SQLite lookups for R2 use the same LIMIT 1 form as R1. The
                                // start session is the first row after sorting dates in ascending
                                // order.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // The session number is compared without quotes, as in the other
                                // back ends. SQLite applies its own type rules when the stored
                                // SessionIndex and the literal differ in type.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Created],T0.[Modified],T0.[SessionIndex] FROM MailboxGeneral T0 WHERE T0.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[Created],T0.[Modified],T0.[SessionIndex] FROM MailboxGeneral T0 WHERE T0.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        // R2's single-table selects produce one SessionIndex column on every back
                        // end, so one name is enough here too.
                        dt1.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        dt3.Columns.RemoveColumns(new string[] { "SessionIndex" });

                        break;

                    // R3 joins MailboxGeneral with MailboxEmail, giving one row per mailbox
                    // address. Both tables carry SessionIndex, so each result has two such
                    // columns. Their names differ by back end, which is why the removal sits
                    // inside each branch.
                    case "R3":
                        strReportTitle = "Mailbox Email Addresses";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // An implicit join on [Object Path], with T0 and T1 both filtered
                                // to the same session. Without the T1 filter, a mailbox present in
                                // sessions 5 and 6 would pair its session-5 row with the email
                                // rows of both sessions, doubling its lines.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Email Address Type], T1.[Email Address],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxEmail T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side join, identical except that both filters use
                                // endsession.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Email Address Type], T1.[Email Address],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxEmail T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // This branch drops the alias-qualified names T0.SessionIndex and
                            // T1.SessionIndex. That is the form the Access provider gives to two
                            // same-named fields in a join.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });

                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            // The table check looks at tn only. MailboxGeneral and MailboxEmail
                            // are not checked, so a missing joined table surfaces as a query error
                            // in the catch block.
                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R3 join. The implicit comma join and the
                                // WHERE conditions are the same as in the OLE DB text.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Email Address Type], T1.[Email Address],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxEmail T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Email Address Type], T1.[Email Address],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxEmail T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // SqlDataAdapter gives the second column with a repeated name a
                            // numeric suffix, so the pair arrives as SessionIndex and
                            // SessionIndex1. Dropping both leaves only the report columns.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        else if (policy == 2)
                        {

                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R3 join. Here too both SessionIndex
                                // filters use lastsession, so email rows from other sessions are
                                // excluded.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Email Address Type], T1.[Email Address],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxEmail T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Email Address Type], T1.[Email Address],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxEmail T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // The same two names as in the SQL Server branch are dropped, since
                            // this adapter also builds its columns through the common
                            // DbDataAdapter naming.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }

                        break;

                    // R4 joins mailbox names with the wide set of MailboxQuota columns: message
                    // sizes in KB, retention dates, sender restrictions, forwarding and
                    // send-on-behalf fields. Like R3, it carries two SessionIndex columns.
                    case "R4":
                        strReportTitle = "Mailbox Exchange Settings";
                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // The leading space is ignored by the parser. The join key is
                                // [Object Path], and KB figures arrive in whatever type the
                                // provider reports, without conversion here.
                                using (OleDbCommand cmd1 = new OleDbCommand(" SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Managed Folder Mailbox Policy],  T1.[Retention Start Date],T1.[Retention End Date],T1.[Outgoing Message Size (KB)],T1.[Incoming Message Size (KB)],T1.[Accept Messages From],  T1.[Reject Messages From],T1.[Require That All Senders Are Authenticated],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],  T1.[Prohibit send and receive at (KB)],T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Forwarding Address To],T1.[Give Send On Behalf Of Permission To],  T1.[Do Not Permanently Delete Items],T1.[Deliver Messages To Both Forwarding Address And Mailbox],T1.[Recipient Limits],T1.[SessionIndex] FROM MailboxGeneral T0,  MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side copy of the R4 join; only the session number changes.
                                using (OleDbCommand cmd1 = new OleDbCommand(" SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Managed Folder Mailbox Policy],  T1.[Retention Start Date],T1.[Retention End Date],T1.[Outgoing Message Size (KB)],T1.[Incoming Message Size (KB)],T1.[Accept Messages From],  T1.[Reject Messages From],T1.[Require That All Senders Are Authenticated],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],  T1.[Prohibit send and receive at (KB)],T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Forwarding Address To],T1.[Give Send On Behalf Of Permission To],  T1.[Do Not Permanently Delete Items],T1.[Deliver Messages To Both Forwarding Address And Mailbox],T1.[Recipient Limits],T1.[SessionIndex] FROM MailboxGeneral T0,  MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Same alias-qualified pair as in R3's OLE DB branch, since R4 also
                            // selects SessionIndex from T0 and from T1.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                        }


                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R4 join. Parenthesised names such as
                                // [Outgoing Message Size (KB)] need the brackets in both dialects.
                                using (SqlCommand cmd1 = new SqlCommand(" SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Managed Folder Mailbox Policy],  T1.[Retention Start Date],T1.[Retention End Date],T1.[Outgoing Message Size (KB)],T1.[Incoming Message Size (KB)],T1.[Accept Messages From],  T1.[Reject Messages From],T1.[Require That All Senders Are Authenticated],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],  T1.[Prohibit send and receive at (KB)],T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Forwarding Address To],T1.[Give Send On Behalf Of Permission To],  T1.[Do Not Permanently Delete Items],T1.[Deliver Messages To Both Forwarding Address And Mailbox],T1.[Recipient Limits],T1.[SessionIndex] FROM MailboxGeneral T0,  MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand(" SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Managed Folder Mailbox Policy],  T1.[Retention Start Date],T1.[Retention End Date],T1.[Outgoing Message Size (KB)],T1.[Incoming Message Size (KB)],T1.[Accept Messages From],  T1.[Reject Messages From],T1.[Require That All Senders Are Authenticated],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],  T1.[Prohibit send and receive at (KB)],T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Forwarding Address To],T1.[Give Send On Behalf Of Permission To],  T1.[Do Not Permanently Delete Items],T1.[Deliver Messages To Both Forwarding Address And Mailbox],T1.[Recipient Limits],T1.[SessionIndex] FROM MailboxGeneral T0,  MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }


                            // Removing the two numbered names leaves the R4 table starting with
                            // [Object Name], the key of the final sort.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R4 join; the same twenty-plus quota
                                // columns are read for the start session.
                                using (SQLiteCommand cmd1 = new SQLiteCommand(" SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Managed Folder Mailbox Policy],  T1.[Retention Start Date],T1.[Retention End Date],T1.[Outgoing Message Size (KB)],T1.[Incoming Message Size (KB)],T1.[Accept Messages From],  T1.[Reject Messages From],T1.[Require That All Senders Are Authenticated],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],  T1.[Prohibit send and receive at (KB)],T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Forwarding Address To],T1.[Give Send On Behalf Of Permission To],  T1.[Do Not Permanently Delete Items],T1.[Deliver Messages To Both Forwarding Address And Mailbox],T1.[Recipient Limits],T1.[SessionIndex] FROM MailboxGeneral T0,  MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand(" SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias],T1.[Managed Folder Mailbox Policy],  T1.[Retention Start Date],T1.[Retention End Date],T1.[Outgoing Message Size (KB)],T1.[Incoming Message Size (KB)],T1.[Accept Messages From],  T1.[Reject Messages From],T1.[Require That All Senders Are Authenticated],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],  T1.[Prohibit send and receive at (KB)],T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Forwarding Address To],T1.[Give Send On Behalf Of Permission To],  T1.[Do Not Permanently Delete Items],T1.[Deliver Messages To Both Forwarding Address And Mailbox],T1.[Recipient Limits],T1.[SessionIndex] FROM MailboxGeneral T0,  MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the SessionIndex pair from both R4 snapshots, using the
                            // suffixed naming of the SQLite adapter.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        break;

                    // R5 is a narrower view of the same MailboxGeneral–MailboxQuota join as R4:
                    // storage limits and deleted-item retention only.
                    case "R5":
                        strReportTitle = "Mailbox Storage Quota";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // The select list places T0.[SessionIndex] fifth and
                                // T1.[SessionIndex] last. Both are stripped later, so the
                                // remaining order is the four name columns followed by the quota
                                // fields.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name], T0.[SessionIndex],T1.[Alias],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Do Not Permanently Delete Items], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side R5 join. A mailbox with no MailboxQuota row in that
                                // session is left out, because the comma join keeps only matched
                                // pairs.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name], T0.[SessionIndex],T1.[Alias],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Do Not Permanently Delete Items], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Removes the Access-style alias-qualified session columns from both
                            // R5 tables.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                        }


                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R5 start query, with the same join key and
                                // session filters.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name], T0.[SessionIndex],T1.[Alias],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Do Not Permanently Delete Items], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name], T0.[SessionIndex],T1.[Alias],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Do Not Permanently Delete Items], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Removes SessionIndex and SessionIndex1, the names the SQL Server
                            // adapter gives the two repeated columns.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                         SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R5 start query.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name], T0.[SessionIndex],T1.[Alias],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Do Not Permanently Delete Items], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name], T0.[SessionIndex],T1.[Alias],T1.[Home Server],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[Deleted Item Retention Settings],T1.[Keep Deleted Item For (days)],T1.[Do Not Permanently Delete Items], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Removes the same numbered pair from the SQLite results of R5.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        break;

                    // R6 pairs mailboxes with their permission entries. Among the mailbox reports
                    // that join, it is the one that joins on [Object Name] instead of [Object
                    // Path].
                    case "R6":
                        strReportTitle = "Mailbox Permissions";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // Join on [Object Name]. If two mailboxes in one session share a
                                // name, each is paired with the other's permission rows as well.
                                // Example: two mailboxes named A with 2 and 3 permission rows can
                                // yield up to 2 × 5 = 10 rows before DISTINCT.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[User],T1.[Type],T1.[Permission],T1.[Inherited],T1.[State],T1.[Inheritance Type],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxPermission T1 WHERE T0.[Object Name] = T1.[Object Name] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side R6 join, with both tables held to endsession so that
                                // permissions from other sessions are not mixed in.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[User],T1.[Type],T1.[Permission],T1.[Inherited],T1.[State],T1.[Inheritance Type],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxPermission T1 WHERE T0.[Object Name] = T1.[Object Name] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Removes the alias-qualified session pair from both OLE DB results of
                            // R6.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R6 join on [Object Name].
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[User],T1.[Type],T1.[Permission],T1.[Inherited],T1.[State],T1.[Inheritance Type],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxPermission T1 WHERE T0.[Object Name] = T1.[Object Name] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[User],T1.[Type],T1.[Permission],T1.[Inherited],T1.[State],T1.[Inheritance Type],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxPermission T1 WHERE T0.[Object Name] = T1.[Object Name] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops SessionIndex and SessionIndex1 from the SQL Server results of
                            // R6.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                         }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R6 join. [User], [Type] and [State] are
                                // bracketed, so they are read as column names.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[User],T1.[Type],T1.[Permission],T1.[Inherited],T1.[State],T1.[Inheritance Type],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxPermission T1 WHERE T0.[Object Name] = T1.[Object Name] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[User],T1.[Type],T1.[Permission],T1.[Inherited],T1.[State],T1.[Inheritance Type],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxPermission T1 WHERE T0.[Object Name] = T1.[Object Name] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the suffixed session pair from the SQLite results of R6.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        break;

                    // R7 joins three tables (MailboxGeneral, MailboxQuota and MailboxSize) into
                    // one row per mailbox with its limits and usage figures. Three SessionIndex
                    // columns come back and all three are removed.
                    case "R7":
                        strReportTitle = "Mailbox Size";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // All three tables are joined on [Object Path] and each is
                                // filtered to the session. A mailbox missing from MailboxQuota or
                                // MailboxSize in that session drops out, because the comma join
                                // only keeps fully matched rows.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias], T1.[Home Server],T1.[Mailbox Plan],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[SessionIndex],T2.[Mailbox Type], T2.[Database Name],T2.[Total Size (KB)],T2.[Total number of items],T2.[Last Logon Time], T2.[Last Logoff Time],T2.[Deleted Items (KB)],T2.[Storage Limits], T2.[Total number of associated messages],T2.[Total number of deleted items], T2.[Last Logged On User Account],T2.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1, MailboxSize T2 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[Object Path] = T2.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession + " AND T2.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side three-way join; each of the three SessionIndex filters
                                // uses endsession.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias], T1.[Home Server],T1.[Mailbox Plan],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[SessionIndex],T2.[Mailbox Type], T2.[Database Name],T2.[Total Size (KB)],T2.[Total number of items],T2.[Last Logon Time], T2.[Last Logoff Time],T2.[Deleted Items (KB)],T2.[Storage Limits], T2.[Total number of associated messages],T2.[Total number of deleted items], T2.[Last Logged On User Account],T2.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1, MailboxSize T2 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[Object Path] = T2.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession + " AND T2.[SessionIndex] =  " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Access names the three repeated fields by alias, so T0, T1 and T2
                            // each have their own qualified name to drop.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex", "T2.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex", "T2.SessionIndex" });
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R7 three-way join.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias], T1.[Home Server],T1.[Mailbox Plan],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[SessionIndex],T2.[Mailbox Type], T2.[Database Name],T2.[Total Size (KB)],T2.[Total number of items],T2.[Last Logon Time], T2.[Last Logoff Time],T2.[Deleted Items (KB)],T2.[Storage Limits], T2.[Total number of associated messages],T2.[Total number of deleted items], T2.[Last Logged On User Account],T2.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1, MailboxSize T2 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[Object Path] = T2.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession + " AND T2.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias], T1.[Home Server],T1.[Mailbox Plan],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[SessionIndex],T2.[Mailbox Type], T2.[Database Name],T2.[Total Size (KB)],T2.[Total number of items],T2.[Last Logon Time], T2.[Last Logoff Time],T2.[Deleted Items (KB)],T2.[Storage Limits], T2.[Total number of associated messages],T2.[Total number of deleted items], T2.[Last Logged On User Account],T2.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1, MailboxSize T2 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[Object Path] = T2.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession + " AND T2.[SessionIndex] =  " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // With three repeated names, the adapter numbers them in select order
                            // as SessionIndex, SessionIndex1 and SessionIndex2, and all three are
                            // removed.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1", "SessionIndex2" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1", "SessionIndex2" });
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                          SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R7 three-way join.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias], T1.[Home Server],T1.[Mailbox Plan],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[SessionIndex],T2.[Mailbox Type], T2.[Database Name],T2.[Total Size (KB)],T2.[Total number of items],T2.[Last Logon Time], T2.[Last Logoff Time],T2.[Deleted Items (KB)],T2.[Storage Limits], T2.[Total number of associated messages],T2.[Total number of deleted items], T2.[Last Logged On User Account],T2.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1, MailboxSize T2 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[Object Path] = T2.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession + " AND T2.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Alias], T1.[Home Server],T1.[Mailbox Plan],T1.[Issue warning at (KB)],T1.[Prohibit send at (KB)],T1.[Prohibit send and receive at (KB)], T1.[SessionIndex],T2.[Mailbox Type], T2.[Database Name],T2.[Total Size (KB)],T2.[Total number of items],T2.[Last Logon Time], T2.[Last Logoff Time],T2.[Deleted Items (KB)],T2.[Storage Limits], T2.[Total number of associated messages],T2.[Total number of deleted items], T2.[Last Logged On User Account],T2.[SessionIndex] FROM MailboxGeneral T0,MailboxQuota T1, MailboxSize T2 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[Object Path] = T2.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession + " AND T2.[SessionIndex] =  " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Same three numbered names as in the SQL Server branch of R7.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1", "SessionIndex2" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1", "SessionIndex2" });
                        }
                        break;
                    // R8 lists folder permission entries per mailbox by joining MailboxGeneral
                    // with MailboxFolderSecurity on [Object Path].
                    case "R8":
                        strReportTitle = "Mailbox Default Folder Security";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // One row per folder, account and permission level in the session.
                                // Mailbox columns repeat on every row for that mailbox.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[Folder Name],T1.[Folder Path],T1.[Account Name],T1.[Permission Level],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderSecurity T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side R8 join, restricted to endsession on both tables.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[Folder Name],T1.[Folder Path],T1.[Account Name],T1.[Permission Level],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderSecurity T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Removes the alias-qualified session pair from the OLE DB results of
                            // R8.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R8 join.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[Folder Name],T1.[Folder Path],T1.[Account Name],T1.[Permission Level],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderSecurity T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[Folder Name],T1.[Folder Path],T1.[Account Name],T1.[Permission Level],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderSecurity T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the numbered session pair from the SQL Server results of R8.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                            SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R8 join.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[Folder Name],T1.[Folder Path],T1.[Account Name],T1.[Permission Level],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderSecurity T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + lastsession + " AND T1.[SessionIndex] =  " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex], T1.[Folder Name],T1.[Folder Path],T1.[Account Name],T1.[Permission Level],T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderSecurity T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] =  " + endsession + " AND T1.[SessionIndex] =  " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the numbered session pair from the SQLite results of R8.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        break;

                    // R9 reads MailboxQuota alone, with no join, so each row is one mailbox from
                    // the quota table.
                    case "R9":
                        strReportTitle = "Disabled Mailbox";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // Keeps rows whose [Account is disabled] field equals the text
                                // 'False'. The comparison is against a string literal, so the
                                // stored value has to be exactly that text to match.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[Alias],T0.[Home Server],T0.[Mailbox Plan],T0.[Issue warning at (KB)], T0.[Prohibit send at (KB)],T0.[Prohibit send and receive at (KB)] FROM MailboxQuota T0 WHERE T0.[Account is disabled] = 'False' AND T0.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side R9 query with the same filter, restricted to
                                // endsession.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[Alias],T0.[Home Server],T0.[Mailbox Plan],T0.[Issue warning at (KB)], T0.[Prohibit send at (KB)],T0.[Prohibit send and receive at (KB)] FROM MailboxQuota T0 WHERE T0.[Account is disabled] = 'False' AND T0.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R9 filter. The string comparison follows
                                // the database's collation rules for case.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[Alias],T0.[Home Server],T0.[Mailbox Plan],T0.[Issue warning at (KB)], T0.[Prohibit send at (KB)],T0.[Prohibit send and receive at (KB)] FROM MailboxQuota T0 WHERE T0.[Account is disabled] = 'False' AND T0.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[Alias],T0.[Home Server],T0.[Mailbox Plan],T0.[Issue warning at (KB)], T0.[Prohibit send at (KB)],T0.[Prohibit send and receive at (KB)] FROM MailboxQuota T0 WHERE T0.[Account is disabled] = 'False' AND T0.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                             SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R9 filter. SQLite compares text by its
                                // default binary collation, so the stored value must match 'False'
                                // letter for letter.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[Alias],T0.[Home Server],T0.[Mailbox Plan],T0.[Issue warning at (KB)], T0.[Prohibit send at (KB)],T0.[Prohibit send and receive at (KB)] FROM MailboxQuota T0 WHERE T0.[Account is disabled] = 'False' AND T0.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[Alias],T0.[Home Server],T0.[Mailbox Plan],T0.[Issue warning at (KB)], T0.[Prohibit send at (KB)],T0.[Prohibit send and receive at (KB)] FROM MailboxQuota T0 WHERE T0.[Account is disabled] = 'False' AND T0.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        dt1.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        dt3.Columns.RemoveColumns(new string[] { "SessionIndex" });

                        break;

                    // R10 reads folder statistics per mailbox by joining MailboxGeneral with
                    // MailboxFolderProperties on [Object Path].
                    case "R10":
                        strReportTitle = "Mailbox Folder Properties";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // One row per folder in each mailbox for the session, carrying the
                                // size, item counts and deleted-item counts for the folder and its
                                // subfolders. The double space before AND is plain whitespace.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Total Size (KB)],T1.[Created Date],T1.[Folder Type],T1.[Items in Folder],T1.[Deleted Items in Folder],T1.[Items in Folder and Subfolders], T1.[Deleted Items in Folder and Subfolders],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxFolderProperties T1 WHERE T0.[Object Path] = T1.[Object Path]  AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side R10 join, restricted to endsession on both tables.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Total Size (KB)],T1.[Created Date],T1.[Folder Type],T1.[Items in Folder],T1.[Deleted Items in Folder],T1.[Items in Folder and Subfolders], T1.[Deleted Items in Folder and Subfolders],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxFolderProperties T1 WHERE T0.[Object Path] = T1.[Object Path]  AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Removes the alias-qualified session pair from the OLE DB results of
                            // R10.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                        }

                        else if (policy == 1)
                        {
                           SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R10 join.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Total Size (KB)],T1.[Created Date],T1.[Folder Type],T1.[Items in Folder],T1.[Deleted Items in Folder],T1.[Items in Folder and Subfolders], T1.[Deleted Items in Folder and Subfolders],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxFolderProperties T1 WHERE T0.[Object Path] = T1.[Object Path]  AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Total Size (KB)],T1.[Created Date],T1.[Folder Type],T1.[Items in Folder],T1.[Deleted Items in Folder],T1.[Items in Folder and Subfolders], T1.[Deleted Items in Folder and Subfolders],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxFolderProperties T1 WHERE T0.[Object Path] = T1.[Object Path]  AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the numbered session pair from the SQL Server results of R10.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R10 join.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Total Size (KB)],T1.[Created Date],T1.[Folder Type],T1.[Items in Folder],T1.[Deleted Items in Folder],T1.[Items in Folder and Subfolders], T1.[Deleted Items in Folder and Subfolders],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxFolderProperties T1 WHERE T0.[Object Path] = T1.[Object Path]  AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Total Size (KB)],T1.[Created Date],T1.[Folder Type],T1.[Items in Folder],T1.[Deleted Items in Folder],T1.[Items in Folder and Subfolders], T1.[Deleted Items in Folder and Subfolders],T1.[SessionIndex] FROM MailboxGeneral T0,MailboxFolderProperties T1 WHERE T0.[Object Path] = T1.[Object Path]  AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the numbered session pair from the SQLite results of R10.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        break;

                    // R11 lists attachments per mailbox folder by joining MailboxGeneral with
                    // MailboxFolderAttachment on [Object Path].
                    case "R11":
                        strReportTitle = "Mailbox Attachments Summary";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // One row per attachment in the session, carrying folder, name,
                                // extension, path, size and last access time as stored in
                                // MailboxFolderAttachment.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Attachment Name],T1.[Attachment Extension],T1.[Attachment Path],T1.[Attachment Size],T1.[Last Access Time], T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderAttachment T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side R11 join, restricted to endsession on both tables.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Attachment Name],T1.[Attachment Extension],T1.[Attachment Path],T1.[Attachment Size],T1.[Last Access Time], T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderAttachment T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R11 join.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Attachment Name],T1.[Attachment Extension],T1.[Attachment Path],T1.[Attachment Size],T1.[Last Access Time], T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderAttachment T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Attachment Name],T1.[Attachment Extension],T1.[Attachment Path],T1.[Attachment Size],T1.[Last Access Time], T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderAttachment T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R11 join.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Attachment Name],T1.[Attachment Extension],T1.[Attachment Path],T1.[Attachment Size],T1.[Last Access Time], T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderAttachment T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Folder Name], T1.[Folder Path],T1.[Attachment Name],T1.[Attachment Extension],T1.[Attachment Path],T1.[Attachment Size],T1.[Last Access Time], T1.[SessionIndex] FROM MailboxGeneral T0, MailboxFolderAttachment T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                        dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });

                        break;

                    // R12 joins MailboxGeneral with MailboxSize to give size, item counts and
                    // logon details for each mailbox.
                    case "R12":
                        strReportTitle = "Mailbox exceeding Quota Limits";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // One row per mailbox in the session with its size figures.
                                // Mailboxes missing from MailboxSize are left out by the join.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Mailbox Type], T1.[Database Name],T1.[Total Size (KB)],T1.[Total number of items],T1.[Last Logon Time],T1.[Last Logoff Time],T1.[Deleted Items (KB)], T1.[Storage Limits],T1.[Total number of associated messages], T1.[Total number of deleted items],T1.[Last Logged On User Account], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxSize T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side R12 join, restricted to endsession.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Mailbox Type], T1.[Database Name],T1.[Total Size (KB)],T1.[Total number of items],T1.[Last Logon Time],T1.[Last Logoff Time],T1.[Deleted Items (KB)], T1.[Storage Limits],T1.[Total number of associated messages], T1.[Total number of deleted items],T1.[Last Logged On User Account], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxSize T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Removes the alias-qualified session pair from the OLE DB results of
                            // R12.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                        }
                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the R12 join.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Mailbox Type], T1.[Database Name],T1.[Total Size (KB)],T1.[Total number of items],T1.[Last Logon Time],T1.[Last Logoff Time],T1.[Deleted Items (KB)], T1.[Storage Limits],T1.[Total number of associated messages], T1.[Total number of deleted items],T1.[Last Logged On User Account], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxSize T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // The two spaces before AND are plain SQL whitespace and do not
                                // change the query.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Mailbox Type], T1.[Database Name],T1.[Total Size (KB)],T1.[Total number of items],T1.[Last Logon Time],T1.[Last Logoff Time],T1.[Deleted Items (KB)], T1.[Storage Limits],T1.[Total number of associated messages], T1.[Total number of deleted items],T1.[Last Logged On User Account], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxSize T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + "  AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the numbered session pair from the SQL Server results of R12.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        else if (policy == 2)
                        {  
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                            SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the R12 join.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Mailbox Type], T1.[Database Name],T1.[Total Size (KB)],T1.[Total number of items],T1.[Last Logon Time],T1.[Last Logoff Time],T1.[Deleted Items (KB)], T1.[Storage Limits],T1.[Total number of associated messages], T1.[Total number of deleted items],T1.[Last Logged On User Account], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxSize T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[E-mail],T0.[First Name],T0.[Last Name],T0.[SessionIndex],T1.[Mailbox Type], T1.[Database Name],T1.[Total Size (KB)],T1.[Total number of items],T1.[Last Logon Time],T1.[Last Logoff Time],T1.[Deleted Items (KB)], T1.[Storage Limits],T1.[Total number of associated messages], T1.[Total number of deleted items],T1.[Last Logged On User Account], T1.[SessionIndex] FROM MailboxGeneral T0,MailboxSize T1 WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + "  AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the numbered session pair from the SQLite results of R12.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        break;
                    // G1 reads group details from DistributionGroupGeneral alone, so each result
                    // has a single SessionIndex column to drop.
                    case "G1":
                        strReportTitle = "Group General Information and Address Details";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // One row per group in the session: name, alias, address,
                                // recipient and group type, manager, and created and modified
                                // dates.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[E-mail],T0.[Recipient Type],T0.[Group Type],T0.[Managed By], T0.[Created],T0.[Modified],T0.[SessionIndex] FROM DistributionGroupGeneral T0 WHERE T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side G1 query, restricted to endsession.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[E-mail],T0.[Recipient Type],T0.[Group Type],T0.[Managed By], T0.[Created],T0.[Modified],T0.[SessionIndex] FROM DistributionGroupGeneral T0 WHERE T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the G1 query.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[E-mail],T0.[Recipient Type],T0.[Group Type],T0.[Managed By], T0.[Created],T0.[Modified],T0.[SessionIndex] FROM DistributionGroupGeneral T0 WHERE T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[E-mail],T0.[Recipient Type],T0.[Group Type],T0.[Managed By], T0.[Created],T0.[Modified],T0.[SessionIndex] FROM DistributionGroupGeneral T0 WHERE T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                            SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the G1 query.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[E-mail],T0.[Recipient Type],T0.[Group Type],T0.[Managed By], T0.[Created],T0.[Modified],T0.[SessionIndex] FROM DistributionGroupGeneral T0 WHERE T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[E-mail],T0.[Recipient Type],T0.[Group Type],T0.[Managed By], T0.[Created],T0.[Modified],T0.[SessionIndex] FROM DistributionGroupGeneral T0 WHERE T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                        }

                        // One name suffices because G1 reads a single table on all three back
                        // ends.
                        dt1.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        dt3.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        break;

                    // G2 reads group addresses from DistributionGroupEmail alone, giving one row
                    // per address of each group.
                    case "G2":
                        strReportTitle = "Group Email Address";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // Single-table read; [Object Name] is first and becomes the sort
                                // key after SessionIndex is removed.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[Email Address Type],T0.[Email Address],T0.[SessionIndex] FROM DistributionGroupEmail T0  WHERE  T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side G2 query, restricted to endsession.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[Email Address Type],T0.[Email Address],T0.[SessionIndex] FROM DistributionGroupEmail T0  WHERE  T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the G2 query.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[Email Address Type],T0.[Email Address],T0.[SessionIndex] FROM DistributionGroupEmail T0  WHERE  T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[Email Address Type],T0.[Email Address],T0.[SessionIndex] FROM DistributionGroupEmail T0  WHERE  T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the G2 query.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[Email Address Type],T0.[Email Address],T0.[SessionIndex] FROM DistributionGroupEmail T0  WHERE  T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[Alias],T0.[Email Address Type],T0.[Email Address],T0.[SessionIndex] FROM DistributionGroupEmail T0  WHERE  T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        // Removes the single SessionIndex column from both G2 snapshots.
                        dt1.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        dt3.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        break;

                    // G3 joins DistributionGroupGeneral with DistributionGroupMember on [Object
                    // Path], giving one row per group member.
                    case "G3":
                        strReportTitle = "Group Members";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // [Number of members] comes from the member table T1, so its value
                                // repeats on every member row of a group. Group names from T0
                                // repeat in the same way.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[SessionIndex],T1.[Number of members],T1.[Member Name],T1.[First Name], T1.[Last Name],T1.[Alias],T1.[E-mail],T1.[Company],T1.[SessionIndex] FROM DistributionGroupGeneral T0,DistributionGroupMember T1  WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side G3 join, restricted to endsession on both tables.
                                using (OleDbCommand cmd1 = new OleDbCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[SessionIndex],T1.[Number of members],T1.[Member Name],T1.[First Name], T1.[Last Name],T1.[Alias],T1.[E-mail],T1.[Company],T1.[SessionIndex] FROM DistributionGroupGeneral T0,DistributionGroupMember T1  WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Removes the alias-qualified session pair from the OLE DB results of
                            // G3.
                            dt1.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                            dt3.Columns.RemoveColumns(new string[] { "T0.SessionIndex", "T1.SessionIndex" });
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the G3 join.
                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[SessionIndex],T1.[Number of members],T1.[Member Name],T1.[First Name], T1.[Last Name],T1.[Alias],T1.[E-mail],T1.[Company],T1.[SessionIndex] FROM DistributionGroupGeneral T0,DistributionGroupMember T1  WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[SessionIndex],T1.[Number of members],T1.[Member Name],T1.[First Name], T1.[Last Name],T1.[Alias],T1.[E-mail],T1.[Company],T1.[SessionIndex] FROM DistributionGroupGeneral T0,DistributionGroupMember T1  WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the numbered session pair from the SQL Server results of G3.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                           SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the G3 join.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[SessionIndex],T1.[Number of members],T1.[Member Name],T1.[First Name], T1.[Last Name],T1.[Alias],T1.[E-mail],T1.[Company],T1.[SessionIndex] FROM DistributionGroupGeneral T0,DistributionGroupMember T1  WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + lastsession + " AND T1.[SessionIndex] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("SELECT DISTINCT T0.[Object Name],T0.[Display Name],T0.[SessionIndex],T1.[Number of members],T1.[Member Name],T1.[First Name], T1.[Last Name],T1.[Alias],T1.[E-mail],T1.[Company],T1.[SessionIndex] FROM DistributionGroupGeneral T0,DistributionGroupMember T1  WHERE T0.[Object Path] = T1.[Object Path] AND T0.[SessionIndex] = " + endsession + " AND T1.[SessionIndex] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }

                            // Drops the numbered session pair from the SQLite results of G3.
                            dt1.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                            dt3.Columns.RemoveColumns(new string[] { "SessionIndex", "SessionIndex1" });
                        }

                        break;

                    // G4 uses another pair of bookkeeping columns, [MSession IndexID] and
                    // [Refreshed On], in place of SessionIndex and CurrentDate, and reads its
                    // detail rows straight from tn.
                    case "G4":
                        strReportTitle = "Recently added Groups";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                // Same earliest-on-or-after lookup as the other reports, keyed on
                                // [Refreshed On]. Access's TOP can still return tied rows, and
                                // only the first is used.
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] >= #" + startDate + "# order by [Refreshed On] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                // Read by the spaced column name. If the lookup's column name
                                // changes, this indexer throws and the catch logs it.
                                string lastsession = dt.Rows[0]["MSession IndexID"].ToString();

                                // select * takes every column of tn for the session, including the
                                // two bookkeeping columns, so the result's shape follows the table
                                // rather than a fixed list.
                                using (OleDbCommand cmd1 = new OleDbCommand("select * from " + tn + " Where [MSession IndexID] = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] <= #" + endDate + "# order by [Refreshed On] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["MSession IndexID"].ToString();

                                // End-side G4 read, with the same select * and therefore the same
                                // columns as dt1.
                                using (OleDbCommand cmd1 = new OleDbCommand("select * from " + tn + " Where [MSession IndexID] = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] >= '" + startDate + "' order by [Refreshed On] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["MSession IndexID"].ToString();

                                // T-SQL version of the G4 read.
                                using (SqlCommand cmd1 = new SqlCommand("select * from " + tn + " Where [MSession IndexID] = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] <= '" + endDate + "' order by [Refreshed On] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["MSession IndexID"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand("select * from " + tn + " Where [MSession IndexID] = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                            SQLiteConnection con = (SQLiteConnection)connection;


                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                // SQLite lookup on [Refreshed On], with LIMIT 1 standing in for
                                // TOP.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] >= '" + startDate + "' order by [Refreshed On] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["MSession IndexID"].ToString();

                                // SQLite version of the G4 read.
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select * from " + tn + " Where [MSession IndexID] = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] <= '" + endDate + "' order by [Refreshed On] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["MSession IndexID"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select * from " + tn + " Where [MSession IndexID] = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        // Both bookkeeping columns are dropped before the sort, so column 0 is
                        // whatever column of tn comes first after them.
                        dt1.Columns.RemoveColumns(new string[] { "MSession IndexID", "Refreshed On" });
                        dt3.Columns.RemoveColumns(new string[] { "MSession IndexID", "Refreshed On" });
                        break;

                    // L1 reads license and service-plan rows from tn itself and has branches only
                    // for SQL Server and SQLite.
                    case "L1":
                        strReportTitle = "Organization";

                        // With policy 0, neither branch of L1 runs, so both tables stay empty and
                        // the sort after the switch throws.
                        if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // string.Format puts tn at {1} and the session at {0}. For
                                // lastsession 7 and table T, the tail reads "from T T0 WHERE
                                // T0.[SessionIndex] = 7".
                                using (SqlCommand cmd1 = new SqlCommand(string.Format ("select distinct T0.[Sku Part Number], T0.[Sku id], T0.[License Id], T0.[License Applies To], T0.[Capability Status], T0.[Active Units], T0.[Consumed Units], T0.[Suspended units], T0.[Warning units], T0.[Service Plan Name], T0.[Service Plan Id], T0.[Provisioning Status], T0.[Service Applies To] from {1} T0 WHERE T0.[SessionIndex] = {0}", lastsession, tn), con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side L1 read, with the same format string and endsession at
                                // {0}.
                                using (SqlCommand cmd1 = new SqlCommand(string.Format("select distinct T0.[Sku Part Number], T0.[Sku id], T0.[License Id], T0.[License Applies To], T0.[Capability Status], T0.[Active Units], T0.[Consumed Units], T0.[Suspended units], T0.[Warning units], T0.[Service Plan Name], T0.[Service Plan Id], T0.[Provisioning Status], T0.[Service Applies To] from {1} T0 WHERE T0.[SessionIndex] = {0}", endsession, tn), con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                            SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the L1 read, built by the same string.Format
                                // call.
                                using (SQLiteCommand cmd1 = new SQLiteCommand(string.Format("select distinct T0.[Sku Part Number], T0.[Sku id], T0.[License Id], T0.[License Applies To], T0.[Capability Status], T0.[Active Units], T0.[Consumed Units], T0.[Suspended units], T0.[Warning units], T0.[Service Plan Name], T0.[Service Plan Id], T0.[Provisioning Status], T0.[Service Applies To] from {1} T0 WHERE T0.[SessionIndex] = {0}", lastsession, tn), con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand(string.Format("select distinct T0.[Sku Part Number], T0.[Sku id], T0.[License Id], T0.[License Applies To], T0.[Capability Status], T0.[Active Units], T0.[Consumed Units], T0.[Suspended units], T0.[Warning units], T0.[Service Plan Name], T0.[Service Plan Id], T0.[Provisioning Status], T0.[Service Applies To] from {1} T0 WHERE T0.[SessionIndex] = {0}", endsession, tn), con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        dt1.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        dt3.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        break;
                    // L2 reads per-user license and service rows from LicenseinfoUsers alone.
                    case "L2":
                        strReportTitle = "License Type by Users";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= #" + startDate + "# order by [CurrentDate] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // The column names here use lower-case second words such as
                                // [Display name]. [Display name] comes first, so it is the sort
                                // key once SessionIndex is dropped.
                                using (OleDbCommand cmd1 = new OleDbCommand(" SELECT DISTINCT T0.[Display name],T0.[First name],T0.[Last name],T0.[E-mail address],T0.[Blackberry user],  T0.[Licensed],T0.[Service name],T0.[Service type],T0.[Service status],T0.[Usage location],T0.[SessionIndex] FROM LicenseinfoUsers T0 WHERE T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= #" + endDate + "# order by [CurrentDate] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                // End-side L2 query, restricted to endsession.
                                using (OleDbCommand cmd1 = new OleDbCommand(" SELECT DISTINCT T0.[Display name],T0.[First name],T0.[Last name],T0.[E-mail address],T0.[Blackberry user],  T0.[Licensed],T0.[Service name],T0.[Service type],T0.[Service status],T0.[Usage location],T0.[SessionIndex] FROM LicenseinfoUsers T0 WHERE T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // T-SQL version of the L2 query.
                                using (SqlCommand cmd1 = new SqlCommand(" SELECT DISTINCT T0.[Display name],T0.[First name],T0.[Last name],T0.[E-mail address],T0.[Blackberry user],  T0.[Licensed],T0.[Service name],T0.[Service type],T0.[Service status],T0.[Usage location],T0.[SessionIndex] FROM LicenseinfoUsers T0 WHERE T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand(" SELECT DISTINCT T0.[Display name],T0.[First name],T0.[Last name],T0.[E-mail address],T0.[Blackberry user],  T0.[Licensed],T0.[Service name],T0.[Service type],T0.[Service status],T0.[Usage location],T0.[SessionIndex] FROM LicenseinfoUsers T0 WHERE T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };
                            }

                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                            SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] >= '" + startDate + "' order by [CurrentDate] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["SessionIndex"].ToString();

                                // SQLite version of the L2 query.
                                using (SQLiteCommand cmd1 = new SQLiteCommand(" SELECT DISTINCT T0.[Display name],T0.[First name],T0.[Last name],T0.[E-mail address],T0.[Blackberry user],  T0.[Licensed],T0.[Service name],T0.[Service type],T0.[Service status],T0.[Usage location],T0.[SessionIndex] FROM LicenseinfoUsers T0 WHERE T0.[SessionIndex]  = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [SessionIndex], [CurrentDate] from " + tn + " Where [CurrentDate] <= '" + endDate + "' order by [CurrentDate] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["SessionIndex"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand(" SELECT DISTINCT T0.[Display name],T0.[First name],T0.[Last name],T0.[E-mail address],T0.[Blackberry user],  T0.[Licensed],T0.[Service name],T0.[Service type],T0.[Service status],T0.[Usage location],T0.[SessionIndex] FROM LicenseinfoUsers T0 WHERE T0.[SessionIndex]  = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };
                            }
                        }

                        // Removes the single SessionIndex column from both L2 snapshots.
                        dt1.Columns.RemoveColumns(new string[] { "SessionIndex" });
                        dt3.Columns.RemoveColumns(new string[] { "SessionIndex" });

                        break;

                    // U1 looks up sessions in tn by [Refreshed On] but reads its rows from
                    // GetUser_tbl, so both tables must use the same [MSession IndexID] numbering.
                    case "U1":
                        strReportTitle = "List of Users";

                        if (policy == 0)
                        {
                            OleDbConnection con = (OleDbConnection)connection;
                            SqlConnection con3 = new SqlConnection();
                            SQLiteConnection con1 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con3, con, con1, 0))
                            {
                                // Earliest-on-or-after lookup on [Refreshed On], as in G4.
                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] >= #" + startDate + "# order by [Refreshed On] ASC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["MSession IndexID"].ToString();

                                // select * from GetUser_tbl returns every column for the session,
                                // so the result's shape follows that table.
                                using (OleDbCommand cmd1 = new OleDbCommand(" SELECT * FROM GetUser_tbl WHERE [MSession IndexID]  = " + lastsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (OleDbCommand cmd1 = new OleDbCommand("select Distinct Top 1 [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] <= #" + endDate + "# order by [Refreshed On] DESC ", con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["MSession IndexID"].ToString();

                                // End-side U1 read from GetUser_tbl, restricted to endsession.
                                using (OleDbCommand cmd1 = new OleDbCommand(" SELECT * FROM GetUser_tbl WHERE [MSession IndexID]  = " + endsession, con))
                                {
                                    using (OleDbDataAdapter daCopyDatatable = new OleDbDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 1)
                        {
                            SqlConnection con = (SqlConnection)connection;

                            OleDbConnection con1 = new OleDbConnection();
                            SQLiteConnection con2 = new SQLiteConnection();

                            if (DoesTableExistInDatabase(tn, con, con1, con2, 1))
                            {
                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] >= '" + startDate + "' order by [Refreshed On] ASC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["MSession IndexID"].ToString();

                                // T-SQL version of the U1 read.
                                using (SqlCommand cmd1 = new SqlCommand(" SELECT * FROM GetUser_tbl WHERE [MSession IndexID]  = " + lastsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SqlCommand cmd1 = new SqlCommand("select Distinct Top 1 [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] <= '" + endDate + "' order by [Refreshed On] DESC ", con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["MSession IndexID"].ToString();

                                using (SqlCommand cmd1 = new SqlCommand(" SELECT * FROM GetUser_tbl WHERE [MSession IndexID]  = " + endsession, con))
                                {
                                    using (SqlDataAdapter daCopyDatatable = new SqlDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }
                        else if (policy == 2)
                        {
                            SqlConnection con1 = new SqlConnection();
                            OleDbConnection con2 = new OleDbConnection();

                            SQLiteConnection con = (SQLiteConnection)connection;

                            if (DoesTableExistInDatabase(tn, con1, con2, con , 2))
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] >= '" + startDate + "' order by [Refreshed On] ASC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt);
                                    }
                                };

                                string lastsession = dt.Rows[0]["MSession IndexID"].ToString();

                                // SQLite version of the U1 read.
                                using (SQLiteCommand cmd1 = new SQLiteCommand(" SELECT * FROM GetUser_tbl WHERE [MSession IndexID]  = " + lastsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt1);
                                    }
                                };

                                using (SQLiteCommand cmd1 = new SQLiteCommand("select Distinct [MSession IndexID], [Refreshed On] from " + tn + " Where [Refreshed On] <= '" + endDate + "' order by [Refreshed On] DESC LIMIT 1", con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt2);
                                    }
                                };

                                string endsession = dt2.Rows[0]["MSession IndexID"].ToString();

                                using (SQLiteCommand cmd1 = new SQLiteCommand(" SELECT * FROM GetUser_tbl WHERE [MSession IndexID]  = " + endsession, con))
                                {
                                    using (SQLiteDataAdapter daCopyDatatable = new SQLiteDataAdapter(cmd1))
                                    {
                                        daCopyDatatable.Fill(dt3);
                                    }
                                };

                            }
                        }

                        // Both bookkeeping columns are removed before the sort, as in G4.
                        dt1.Columns.RemoveColumns(new string[] { "MSession IndexID", "Refreshed On" });
                        dt3.Columns.RemoveColumns(new string[] { "MSession IndexID", "Refreshed On" });
                        break;
                }

                // Runs after the switch for every case. OrderBy sorts rows by column 0 using the
                // default object comparer, and CopyToDataTable builds a new table with the source
                // schema. CopyToDataTable throws InvalidOperationException on an empty sequence,
                // so any case that ends with no rows, including a missing table, an unknown report
                // code or an unmatched policy, finishes in the catch block.
                dt1 = dt1.AsEnumerable().OrderBy(r => r[0]).CopyToDataTable();
                // The end snapshot gets the same ordering on its own column 0 before both tables
                // reach GetChildRows.
                dt3 = dt3.AsEnumerable().OrderBy(r => r[0]).CopyToDataTable();

                // GetChildRows receives the start snapshot first and the end snapshot second. Its
                // result replaces dtAllRows only when every step above has succeeded.
                this.dtAllRows = GetChildRows (dt1, dt3);
                // Names the result after strItemName. This runs after the assignment, so the name
                // goes on the new table rather than the previous one.
                this.dtAllRows.TableName = strItemName; 
            }
            catch (Exception ex)
            {
                // Only ex.Message is written, tagged with ModuleName and the method name. The
                // stack trace and exception type are not logged, and the exception is not
                // rethrown.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DisplayRecords", ex.Message);
            }
        }
    }
}
