/*
 * Collects mailbox report data through remote PowerShell and stores it in a database table chosen
 * by DBType. Each of the four public methods builds a new DataTable in the shared reportTable
 * field and fills it from the PSObjects returned by ConnecttoServerPS. Every row is stamped with
 * the caller's Timestamp, the sessionIndex field and one CurrentDate computed per call. Each
 * method's finally block then writes the table through BulkCopyToSql, InsertIntoMdb or
 * InsertIntoSqlite. Because the write runs in finally, rows gathered before a failure are still
 * stored, and errors in both phases are logged instead of thrown. Since reportTable is a field,
 * two overlapping calls on one instance would replace each other's table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using Pelvera.Office.Application.Logging;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Gets the mailbox permissions.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Password">The password.</param>
        /// <param name="TableName">Name of the table.</param>
        /// <param name="ObjectPath">The object path.</param>
        /// <param name="ObjectName">Name of the object.</param>
        /// <param name="runspace">The runspace.</param>
        /// <param name="Connection">The connection.</param>
        /// <param name="oledbconn">The oledbconn.</param>
        /// <param name="DBType">Type of the DB.</param>
        public void GetMailboxPermission(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // If any step in this try throws, the loop stops at that object and control passes to
            // the catch and then the finally, which still writes the rows already added.
            try
            {
                // A new table replaces whatever the field held, including rows that GetMailboxSize
                // leaves behind for targets other than SQL Server.
                reportTable = new DataTable();
                // The column names written below must match those that AddReportColumns creates
                // for index 4. A name that is not there makes the DataRow indexer throw an
                // ArgumentException, which ends the loop through the outer catch.
                AddReportColumns(reportTable, 4); //tableIndex

                DataRow dataRow;

                // The third argument is the index passed to ConnecttoServerPS. GetMailboxSize,
                // GetMailboxLastLogon and GetInactiveMailboxes pass a different index from this
                // method.
                var result = ConnecttoServerPS(UserName, Password, 3, ObjectName, "", runspace, dicProxy);

                // A null or empty result builds no row. The finally block still runs: SQL Server
                // is skipped because the table is empty, but the Access and SQLite writers are
                // still called.
                if (result != null && result.Count > 0)
                {
                    // CurrentDate is computed once per call, so every row of this run shares the
                    // same value. If ConvertValueToDbType throws, the empty catch leaves it null
                    // and each row stores null.
                    object CurrentDate = null;
                    try
                    {
                        // The time is formatted with the invariant culture and a fixed month-first
                        // pattern, so the text handed to ConvertValueToDbType does not depend on
                        // the thread culture.
                        CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    }
                    catch
                    { }
          

                    // Each result object yields exactly one row. Properties are read without
                    // guards, so a missing property or a null value throws here and ends the loop,
                    // while earlier rows are kept.
                    foreach (PSObject psobj in result)
                    {
             

                        dataRow = reportTable.NewRow();
                        // Object Name comes from each object's Identity property, not from the
                        // ObjectName parameter.
                        dataRow["Object Name"] = psobj.Properties["Identity"].Value.ToString();
                        dataRow["User"] = psobj.Properties["User"].Value.ToString();
                        // Deny is compared as text ignoring case, so a boolean true, which prints
                        // as True, maps to Deny. Anything else, including False, maps to Allow.
                        if (string.Compare(psobj.Properties["Deny"].Value.ToString(), "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                            dataRow["Type"] = "Deny";
                        else
                            dataRow["Type"] = "Allow";
                        // These values are stored as the text returned by ToString, not as their
                        // original types.
                        dataRow["Permission"] = psobj.Properties["AccessRights"].Value.ToString();
                        dataRow["Inherited"] = psobj.Properties["IsInherited"].Value.ToString();
                        dataRow["State"] = psobj.Properties["ObjectState"].Value.ToString();
                        dataRow["Inheritance Type"] = psobj.Properties["InheritanceType"].Value.ToString();
                        // Timestamp is the caller's string and sessionIndex is a field, so all
                        // rows of one call carry the same pair.
                        dataRow["Timestamp"] = Timestamp;
                        dataRow["SessionIndex"] = sessionIndex;
                        dataRow["CurrentDate"] = CurrentDate;

                        reportTable.Rows.Add(dataRow);
                    }

                  
                }

            }
            catch (Exception ex)
            {
                // Only the message is logged and nothing is rethrown, so a caller cannot tell a
                // failed collection from an empty one.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxPermission", ex.Message);
            }
            finally
            {
                // Write errors are caught separately from collection errors, so the cleanup try
                // below still runs after a failed write.
                try
                {


                    // DBType selects the writer. Any value other than SQL Server or Access falls
                    // through to SQLite.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // Bulk copy runs only when rows exist, so an empty result sends nothing to
                        // SQL Server.
                        if (reportTable.Rows.Count > 0)
                        {

                            BulkCopyToSql(TableName, reportTable, Connection);

                        }

                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // The result table is not passed to this call, so reportTable must still
                        // hold the rows here. The table is cleared only after this call.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        // Like the Access branch, the SQLite writer gets only the connection and
                        // table name, and it is called even when reportTable has no rows.
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // The SqlCopy-Method prefix separates write failures from collection failures
                    // in the log.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxPermission", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // The shared reportTable field is released so the next collection method
                    // starts from a new table. If the write step never assigned it, the resulting
                    // exception is swallowed.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                { }
            }
         }


        /// <summary>
        /// Gets the mailbox size.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Password">The password.</param>
        /// <param name="TableName">Name of the table.</param>
        /// <param name="ObjectPath">The object path.</param>
        /// <param name="ObjectName">Name of the object.</param>
        /// <param name="runspace">The runspace.</param>
        /// <param name="Connection">The connection.</param>
        /// <param name="oledbconn">The oledbconn.</param>
        /// <param name="DBType">Type of the DB.</param>
        public void GetMailboxSize(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn,SQLiteConnection sqliteConn, short DBType,string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // This method has the same build, fill and write structure as GetMailboxPermission.
            // Size, count and time columns are guarded one by one, so a bad value there gives a
            // default instead of ending the loop.
            try
            {
                reportTable = new DataTable();
                // GetInactiveMailboxes uses the same column index and writes the same column
                // names, so both methods produce rows of the same shape.
                AddReportColumns(reportTable, 1); //tableIndex

          

               
                DataRow dataRow;
                // Index 2 is also used by GetMailboxLastLogon and GetInactiveMailboxes.
                var result = ConnecttoServerPS(UserName, Password, 2, ObjectName, "", runspace, dicProxy);

                if (result != null && result.Count>0)
                {
                   object CurrentDate =  null;
                   try
                   {
                       CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                   }
                   catch 
                   {}
                    foreach (PSObject psobj in result)
                    {
                        dataRow = reportTable.NewRow();
                        dataRow["Server Name"] = psobj.Properties["ServerName"].Value.ToString();
                        // Object Path and Object Name repeat the caller's parameters on every row,
                        // and Windows NT Account is always blank.
                        dataRow["Object Path"] = ObjectPath;
                        dataRow["Object Name"] = ObjectName;
                        dataRow["Display Name"] = psobj.Properties["DisplayName"].Value.ToString();
                        dataRow["Mailbox Type"] = psobj.Properties["MailboxType"].Value.ToString();
                        dataRow["Windows NT Account"] = "";
                        dataRow["Database Name"] = psobj.Properties["DatabaseName"].Value.ToString();

                        // The thread cultures are saved once per row, before any switch. Both size
                        // parsers restore these same saved values, whether they succeed or fail.
                        CultureInfo savedCulture = Thread.CurrentThread.CurrentCulture;
                        CultureInfo savedUICulture = Thread.CurrentThread.CurrentUICulture;
                        try
                        {
                            String cultureName;
                            cultureName = System.Globalization.CultureInfo.InvariantCulture.Name;                            
                            // Convert.ToInt64 parses with the current thread culture, so the
                            // thread is switched to a known culture for the parse. A thread
                            // running en-US gets the invariant culture, and any other thread gets
                            // en-US.
                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                            {
                                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                            }
                            else
                            {
                                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                            }

                            // The byte count is taken from inside the parentheses and cut at the
                            // first b. For "1.5 MB (1,572,864 bytes)", splitting on ( gives
                            // "1,572,864 bytes)". Splitting on b gives "1,572,864 ", and trimming
                            // and dropping the commas gives 1572864. Integer division by 1024
                            // yields 1536 KB. Sizes under 1024 bytes become 0. Text without (
                            // throws, as does a result above int.MaxValue KB, and the catch then
                            // stores 0.
                            int tsize = Convert.ToInt32(Convert.ToInt64((psobj.Properties["TotalItemSize"].Value.ToString().Split(new[] { "(" }, StringSplitOptions.None)[1].Split('b')[0]).Trim().Replace(",", "")) / 1024);

                            dataRow["Total Size (KB)"] = tsize;

                            // This restores the original culture on success. If parsing throws,
                            // the catch restores it.
                            Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            Thread.CurrentThread.CurrentCulture = savedCulture;

                        }
                        catch (Exception ex)
                        {
                            Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            Thread.CurrentThread.CurrentCulture = savedCulture;
                            // A parse failure stores 0 and logs the message, so the row is still
                            // added.
                            dataRow["Total Size (KB)"] = 0;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "GetMailboxSize", "Column-Total K::" + ex.Message);
                        }

                        try
                        {
                            // ItemCount is stored as its raw object. If the lookup or the
                            // assignment throws, 0 is stored.
                            dataRow["Total number of items"] = psobj.Properties["ItemCount"].Value;
                        }
                        catch (Exception)
                        {
                            dataRow["Total number of items"] = 0;
                        }

                        try
                        {
                            // A null value gives an empty string. A missing property makes the
                            // lookup throw, and the catch also gives an empty string.
                            if (psobj.Properties["LastLogonTime"].Value != null) dataRow["Last Logon Time"] = psobj.Properties["LastLogonTime"].Value.ToString();
                            else dataRow["Last Logon Time"] = "";
                        }
                        catch (Exception ex)
                        {
                            dataRow["Last Logon Time"] = "";
                        }

                        try
                        {
                            if (psobj.Properties["LastLogoffTime"].Value != null) dataRow["Last Logoff Time"] = psobj.Properties["LastLogoffTime"].Value.ToString();
                            else dataRow["Last Logoff Time"] = "";
                        }
                        catch (Exception ex)
                        {
                            dataRow["Last Logoff Time"] = "";
                        }

                        try
                        {
                            String cultureName;
                            cultureName = System.Globalization.CultureInfo.InvariantCulture.Name;

                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                            {
                                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                            }
                            else
                            {
                                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                            }
                            // The deleted-item size uses the same parse as TotalItemSize. For "512
                            // KB (524,288 bytes)" it stores 512.
                            int tsizedeleted = Convert.ToInt32(Convert.ToInt64((psobj.Properties["TotalDeletedItemSize"].Value.ToString().Split(new[] { "(" }, StringSplitOptions.None)[1].Split('b')[0]).Trim().Replace(",", "")) / 1024);

                            dataRow["Deleted Items (KB)"] = tsizedeleted;

                            // The cultures are restored here, so the remaining reads and the next
                            // row run under the caller's culture again.
                            Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            Thread.CurrentThread.CurrentCulture = savedCulture;

                        }
                        catch (Exception ex)
                        {
                            Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            Thread.CurrentThread.CurrentCulture = savedCulture;
                            dataRow["Deleted Items (KB)"] = 0;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "GetMailboxSize", "Column-Deleted Items (KB)::" + ex.Message);
                        }
                        // LegacyDN, AssociatedItemCount and DeletedItemCount are read without a
                        // try. A missing property among them ends the whole loop through the outer
                        // catch.
                        dataRow["Full Mailbox Directory Name"] = psobj.Properties["LegacyDN"].Value;
                        try
                        {
                            if (psobj.Properties["StorageLimitStatus"].Value != null) dataRow["Storage Limits"] = psobj.Properties["StorageLimitStatus"].Value.ToString();
                            else dataRow["Storage Limits"] = "";
                        }
                        catch (Exception ex)
                        {
                            dataRow["Storage Limits"] = "";
                        }

                        dataRow["Total number of associated messages"] = psobj.Properties["AssociatedItemCount"].Value;
                        dataRow["Total number of deleted items"] = psobj.Properties["DeletedItemCount"].Value;

                        try
                        {
                            if (psobj.Properties["LastLoggedOnUserAccount"].Value != null) dataRow["Last Logged On User Account"] = psobj.Properties["LastLoggedOnUserAccount"].Value.ToString();
                            else dataRow["Last Logged On User Account"] = "";
                        }
                        catch (Exception ex)
                        {
                            dataRow["Last Logged On User Account"] = "";
                        }

                        dataRow["Timestamp"] = Timestamp;
                        dataRow["SessionIndex"] = sessionIndex;
                        dataRow["CurrentDate"] = CurrentDate;
                        // Rows are added one at a time, so an exception on a later object keeps
                        // earlier rows for the finally block to write.
                        reportTable.Rows.Add(dataRow);
                    }
                }

            }
            catch (Exception remoteEx)
            {
                // Collection errors are logged and swallowed, and the finally block still writes
                // what was gathered.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "GetMailboxSize", remoteEx.Message);
            }
            finally
            {
                try
                {

                   
                    // The writer is chosen the same way as in GetMailboxPermission: SQL Server
                    // only when rows exist, Access or SQLite always.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {

                          
                            BulkCopyToSql(TableName, reportTable, Connection);

                           
                        }


                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // The Access writer is not given the table, so it depends on reportTable
                        // still holding the rows, which holds because nothing clears the field
                        // before this call.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }

                  
                   
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxSize", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // The table is released only for SQL Server. For the other database types,
                    // reportTable keeps its rows after this method returns.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        reportTable.Rows.Clear();
                        reportTable = null;
                    }
                }
                catch (Exception)
                { }
            }
        }


        /// <summary>
        /// Gets the mailbox last logon.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Password">The password.</param>
        /// <param name="TableName">Name of the table.</param>
        /// <param name="ObjectPath">The object path.</param>
        /// <param name="ObjectName">Name of the object.</param>
        /// <param name="runspace">The runspace.</param>
        /// <param name="Connection">The connection.</param>
        /// <param name="oledbconn">The oledbconn.</param>
        /// <param name="DBType">Type of the DB.</param>
        public void GetMailboxLastLogon(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Each row pairs an object from the index 2 query with an object from the index 1
            // query. Display name and logon times come from the first object, and path, name,
            // alias, principal name and dates come from the second.
            try
            {
                // Columns are defined inline, not through AddReportColumns. Columns.Add with only
                // a name creates string columns, so every value here is stored as text.
                reportTable = new DataTable();
                reportTable.Columns.Add(@"Object Path");
                reportTable.Columns.Add(@"Object Name");
                reportTable.Columns.Add(@"Display Name");
                reportTable.Columns.Add(@"Alias");
                reportTable.Columns.Add(@"Email Address");
                reportTable.Columns.Add(@"Last Logon Time");
                reportTable.Columns.Add(@"Last Logoff Time");
                reportTable.Columns.Add(@"Created Date");
                reportTable.Columns.Add(@"Modified Date");
                reportTable.Columns.Add("Timestamp");
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");
                
                DataRow dataRow;
                var result = ConnecttoServerPS(UserName, Password, 2, ObjectName, "", runspace, dicProxy);
                // A null or empty result adds no rows, and the finally block still calls the
                // Access or SQLite writer.
                if (result != null && result.Count > 0)
                {
                    object CurrentDate = null;
                    try
                    {
                        CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    }
                    catch
                    { }
                    
                    foreach (PSObject psobj in result)
                    {
                        // Objects whose display name is exactly Discovery Search Mailbox, compared
                        // case-sensitively, are skipped. A null DisplayName throws and ends the
                        // loop.
                        if (psobj.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                        {
                            // The second query uses the same arguments for every qualifying
                            // object, so each one adds a row for every object it returns. For
                            // example, 3 qualifying objects and 3 returned objects give 9 rows.
                            var result2 = ConnecttoServerPS(UserName, Password, 1, ObjectName, "", runspace, dicProxy);

                            if (result2 != null && result2.Count > 0)
                            {
                                foreach (PSObject psobj2 in result2)
                                {
                                    dataRow = reportTable.NewRow();
                                    // Path, name, alias and principal name are read without guards
                                    // from the second object. A missing property ends both loops
                                    // through the outer catch.
                                    dataRow["Object Path"] = psobj2.Properties["DistinguishedName"].Value.ToString();
                                    dataRow["Object Name"] = psobj2.Properties["Name"].Value.ToString();
                                    dataRow["Display Name"] = psobj.Properties["DisplayName"].Value.ToString();
                                    dataRow["Alias"] = psobj2.Properties["Alias"].Value.ToString();
                                    dataRow["Email Address"] = psobj2.Properties["UserPrincipalName"].Value.ToString();

                                    try
                                    {
                                        if (psobj.Properties["LastLogonTime"].Value != null) dataRow["Last Logon Time"] = psobj.Properties["LastUserActionTime"].Value.ToString();
                                        else dataRow["Last Logon Time"] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        dataRow["Last Logon Time"] = "";
                                    }

                                    try
                                    {
                                        // A null logoff time gives an empty string, and a missing
                                        // property also gives an empty string through the catch.
                                        if (psobj.Properties["LastLogoffTime"].Value != null) dataRow["Last Logoff Time"] = psobj.Properties["LastLogoffTime"].Value.ToString();
                                        else dataRow["Last Logoff Time"] = "";
                                    }
                                    catch (Exception ex)
                                    {
                                        dataRow["Last Logoff Time"] = "";
                                    }

                                    // Convert.ToDateTime returns DateTime.MinValue for null and
                                    // parses text with the current culture. The result lands in a
                                    // string column. A value it cannot convert throws and ends the
                                    // loops.
                                    dataRow["Created Date"] = Convert.ToDateTime(psobj2.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                                    dataRow["Modified Date"] = Convert.ToDateTime(psobj2.Properties["WhenChanged"].Value, CultureInfo.CurrentCulture);
                                    dataRow["Timestamp"] = Timestamp;
                                    dataRow["SessionIndex"] = sessionIndex;
                                    dataRow["CurrentDate"] = CurrentDate;

                                    reportTable.Rows.Add(dataRow);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxEmail", ex.Message);
            }
            finally
            {
                try
                {


                    // SQL Server gets a bulk copy only if at least one row exists. The other
                    // targets are always called.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {

                           

                            BulkCopyToSql(TableName, reportTable, Connection);

                           
                        }


                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(liteConn, TableName);
                    }

                   
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxEmail", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Unlike GetMailboxSize, this method releases the table for every database
                    // type.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                { }
            }
        }




        /// <summary>
        /// Gets the inactive mailboxes.
        /// </summary>
        /// <param name="UserName">Name of the user.</param>
        /// <param name="Password">The password.</param>
        /// <param name="TableName">Name of the table.</param>
        /// <param name="ObjectPath">The object path.</param>
        /// <param name="ObjectName">Name of the object.</param>
        /// <param name="runspace">The runspace.</param>
        /// <param name="Connection">The connection.</param>
        /// <param name="oledbconn">The oledbconn.</param>
        /// <param name="DBType">Type of the DB.</param>
        public void GetInactiveMailboxes(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn,SQLiteConnection liteConn, short DBType,string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Builds the same rows as GetMailboxSize from the same index 2 query, including the
            // size parsing, the culture switching and the per-column defaults.
            try
            {
                reportTable = new DataTable();
                AddReportColumns(reportTable, 1); //tableIndex

            
                DataRow dataRow;
                // Using the same index as GetMailboxSize means both methods read the same set of
                // properties.
                var result = ConnecttoServerPS(UserName, Password, 2, ObjectName, "", runspace, dicProxy);

                if (result != null && result.Count>0)
                {

                    object CurrentDate = null;
                    try
                    {
                        CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    }
                    catch
                    { }

                    foreach (PSObject psobj in result)
                    {
                        dataRow = reportTable.NewRow();
                        dataRow["Server Name"] = psobj.Properties["ServerName"].Value.ToString();
                        dataRow["Object Path"] = ObjectPath;
                        dataRow["Object Name"] = ObjectName;
                        dataRow["Display Name"] = psobj.Properties["DisplayName"].Value.ToString();
                        dataRow["Mailbox Type"] = psobj.Properties["MailboxType"].Value.ToString();
                        dataRow["Windows NT Account"] = "";
                        dataRow["Database Name"] = psobj.Properties["DatabaseName"].Value.ToString();

                        // Cultures are saved before switching so that both size parsers can
                        // restore them. The restore runs in both the try and the catch, so a
                        // malformed size cannot leave the thread culture changed.
                        CultureInfo savedCulture = Thread.CurrentThread.CurrentCulture;
                        CultureInfo savedUICulture = Thread.CurrentThread.CurrentUICulture;
                        try
                        {
                            String cultureName;
                            cultureName = System.Globalization.CultureInfo.InvariantCulture.Name;
                            // A thread running en-US is switched to invariant and any other thread
                            // to en-US, so the integer parse below never runs under an arbitrary
                            // user culture.
                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                            {
                                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                            }
                            else
                            {
                                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                            }

                            // Trace for "10.25 KB (10,496 bytes)": the text in parentheses becomes
                            // "10,496", then 10496, and 10496 / 1024 = 10, because integer
                            // division drops the fraction.
                            int tsize = Convert.ToInt32(Convert.ToInt64((psobj.Properties["TotalItemSize"].Value.ToString().Split(new[] { "(" }, StringSplitOptions.None)[1].Split('b')[0]).Trim().Replace(",", "")) / 1024);

                            dataRow["Total Size (KB)"] = tsize;

                            Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            Thread.CurrentThread.CurrentCulture = savedCulture;

                        }
                        catch (Exception ex)
                        {
                            Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            Thread.CurrentThread.CurrentCulture = savedCulture;
                            // A failure stores 0 instead of skipping the row, so a bad size still
                            // yields a row.
                            dataRow["Total Size (KB)"] = 0;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "GetMailboxSize", "Column-Total K::" + ex.Message);
                        }

                        try
                        {
                            dataRow["Total number of items"] = psobj.Properties["ItemCount"].Value;
                        }
                        catch (Exception)
                        {
                            dataRow["Total number of items"] = 0;
                        }

                        try
                        {
                            if (psobj.Properties["LastLogonTime"].Value != null) dataRow["Last Logon Time"] = psobj.Properties["LastLogonTime"].Value.ToString();
                            else dataRow["Last Logon Time"] = "";
                        }
                        catch (Exception ex)
                        {
                            dataRow["Last Logon Time"] = "";
                        }

                        try
                        {
                            if (psobj.Properties["LastLogoffTime"].Value != null) dataRow["Last Logoff Time"] = psobj.Properties["LastLogoffTime"].Value.ToString();
                            else dataRow["Last Logoff Time"] = "";
                        }
                        catch (Exception ex)
                        {
                            dataRow["Last Logoff Time"] = "";
                        }

                        try
                        {
                            String cultureName;
                            cultureName = System.Globalization.CultureInfo.InvariantCulture.Name;

                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                            {
                                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                            }
                            else
                            {
                                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                            }
                            // The deleted-item size uses the same parse. More than int.MaxValue KB
                            // makes Convert.ToInt32 throw, which stores 0.
                            int tsizedeleted = Convert.ToInt32(Convert.ToInt64((psobj.Properties["TotalDeletedItemSize"].Value.ToString().Split(new[] { "(" }, StringSplitOptions.None)[1].Split('b')[0]).Trim().Replace(",", "")) / 1024);

                            dataRow["Deleted Items (KB)"] = tsizedeleted;

                            Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            Thread.CurrentThread.CurrentCulture = savedCulture;

                        }
                        catch (Exception ex)
                        {
                            Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            Thread.CurrentThread.CurrentCulture = savedCulture;
                            dataRow["Deleted Items (KB)"] = 0;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "GetMailboxSize", "Column-Deleted Items (KB)::" + ex.Message);
                        }
                        dataRow["Full Mailbox Directory Name"] = psobj.Properties["LegacyDN"].Value;
                        try
                        {
                            if (psobj.Properties["StorageLimitStatus"].Value != null) dataRow["Storage Limits"] = psobj.Properties["StorageLimitStatus"].Value.ToString();
                            else dataRow["Storage Limits"] = "";
                        }
                        catch (Exception ex)
                        {
                            dataRow["Storage Limits"] = "";
                        }

                        // These two reads are unguarded, so a missing property ends the loop
                        // through the outer catch.
                        dataRow["Total number of associated messages"] = psobj.Properties["AssociatedItemCount"].Value;
                        dataRow["Total number of deleted items"] = psobj.Properties["DeletedItemCount"].Value;

                        try
                        {
                            if (psobj.Properties["LastLoggedOnUserAccount"].Value != null) dataRow["Last Logged On User Account"] = psobj.Properties["LastLoggedOnUserAccount"].Value.ToString();
                            else dataRow["Last Logged On User Account"] = "";
                        }
                        catch (Exception ex)
                        {
                            dataRow["Last Logged On User Account"] = "";
                        }

                        dataRow["Timestamp"] = Timestamp;
                        dataRow["SessionIndex"] = sessionIndex;
                        dataRow["CurrentDate"] = CurrentDate;
                        // The row is added only after every column is set, so a throw before this
                        // point leaves it out of the table.
                        reportTable.Rows.Add(dataRow);
                    }
                }

            }
            catch (Exception remoteEx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Sample.ModuleName, "GetMailboxSize", remoteEx.Message);
            }
            finally
            {
                try
                {
                   
                    // Same writer choice as the other methods: a bulk copy only for a non-empty
                    // table, otherwise Access or SQLite regardless of row count.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {

                            BulkCopyToSql(TableName, reportTable, Connection);

                           
                        }


                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(liteConn, TableName);
                    }

                    
                   
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxSize", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // The table is cleared and the field set to null for every database type, so
                    // the next method starts from its own new table.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                { }
            }
        }
    }
}
