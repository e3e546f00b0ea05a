/*
 * Makes sure a cache table exists in the database behind the window's Connection, reads back the
 * latest session index and collection date from it, and drives the background work that fills and
 * reloads the recipient picker. TableCreate tells an OLE DB, SQL Server or SQLite connection apart
 * by its type name, then picks a column set from the Reports value and the table name. The Max
 * values it reads are stored in the sessionIndex and dateCollectionTime fields, and the date is
 * pushed to a label through the Dispatcher. The background worker runs GenerateData off the UI
 * thread, and its completion handler reloads the existing recipients before hiding the progress
 * display.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using System.ComponentModel;
using Pelvera.Office.Application.Modal;
using Pelvera.Office;


namespace IxneVio
{    
    /// <summary>
    /// Interaction logic for ItemUserPicker.xaml
    /// </summary>
    public partial class ItemUserPicker : Window
    {
        /// <summary>
        /// Creates tableName only if it does not already exist, so a table that exists is never
        /// altered even if its columns differ from the set chosen here. It then sets sessionIndex
        /// and dateCollectionTime from the table's Max values. Each provider branch builds its own
        /// SQL, so a column added to one schema has to be added to the matching schema in the other
        /// two branches to keep them in step.
        /// </summary>
        private void TableCreate(string tableName)
        {
            // Any exception not caught closer in, such as a failing CREATE TABLE or a failed cast
            // of Connection, is logged under "TableCreate" and ends the method without updating
            // the label.
            try
            {
                // A DbConnection's ToString gives its full type name, so
                // "System.Data.OleDb.OleDbConnection" lowercased contains "oledbconnection".
                // "sqliteconnection" does not contain "sqlconnection", so SQLite falls through to
                // the last branch, and so does any other connection type.
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    var objConnection = (OleDbConnection)Connection;
                    // Open throws if the connection is already open, so the empty catch lets an
                    // open connection be reused by later calls.
                    try { objConnection.Open(); }
                    catch { }
                    // The fourth OLE DB schema restriction is the table type, so only tables of
                    // type "TABLE" are listed and views and system tables are left out.
                    string[] restrictions = { null, null, null, "TABLE" };
                    var listTables = new List<string>();
                    var dtTables = objConnection.GetSchema("Tables", restrictions);

                    // Add table names to the list
                    foreach (DataRow row in dtTables.Rows)
                    {
                        try
                        {
                            // Column 2 of the OLE DB Tables schema rowset is TABLE_NAME.
                            // List.Contains below compares names with exact case, so tableName
                            // must match the stored spelling for an existing table to be found.
                            listTables.Add(row.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            // A row whose name cannot be read is logged and skipped, so the other
                            // tables are still checked.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                    // With Reports equal to 5 the table name picks one of five column sets; with
                    // any other value every table gets the same ten-column layout used in the else
                    // branch.
                    if (Reports == 5)
                    {
                        // Create table if not exists
                        if (!listTables.Contains(tableName))
                        {
                            // Seven columns with role fields and no Alias, Identity or Context
                            // Login; all text is LONGTEXT and the dates are datetime.
                            if (tableName == "Cache_Admin1_RoleMembers")
                            {
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] " +
                                                                                         "([Display Name] LONGTEXT, " +
                                                                                         "[E-mail Address] LONGTEXT, " +
                                                                                         "[Distinguished Name] LONGTEXT, " +
                                                                                         "[Role Name] LONGTEXT, " +
                                                                                         "[Role Member Type] LONGTEXT, " +
                                                                                         "[Session Index] integer, " +
                                                                                         "[Current Date] datetime)", tableName), objConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if ((tableName == "Cache_Groups") || (tableName == "Cache_AllGroups") || (tableName == "Cache_GroupUsers"))
                            {
                                // The three group caches share one twelve-column layout, which
                                // adds Created Date and Modified Date to the common set.
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] " +
                                                                                         "([Display Name] LONGTEXT, " +
                                                                                         "[E-mail Address] LONGTEXT, " +
                                                                                         "[Distinguished Name] LONGTEXT, " +
                                                                                         "[Alias] LONGTEXT, " +
                                                                                         "[Identity] LONGTEXT, " +
                                                                                         "[ObjectType] LONGTEXT, " +
                                                                                         "[Recipient Type] LONGTEXT, " +
                                                                                         "[Created Date] datetime, " +
                                                                                         "[Modified Date] datetime, " +
                                                                                         "[Session Index] integer," +
                                                                                         "[Current Date] datetime, " +
                                                                                         "[Context Login] LONGTEXT)", tableName), objConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_MobileDevices")
                            {
                                // Nine columns; this layout has no Recipient Type column.
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] " +
                                                                                         "([Display Name] LONGTEXT, " +
                                                                                         "[E-mail Address] LONGTEXT, " +
                                                                                         "[Distinguished Name] LONGTEXT, " +
                                                                                         "[Alias] LONGTEXT, " +
                                                                                         "[Identity] LONGTEXT, " +
                                                                                         "[ObjectType] LONGTEXT, " +
                                                                                         "[Session Index] integer," +
                                                                                         "[Current Date] datetime, " +
                                                                                         "[Context Login] LONGTEXT)", tableName), objConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_User_Mailbox")
                            {
                                // Ten columns, the same layout the non-5 branch uses for every
                                // table.
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] " +
                                                                                         "([Display Name] LONGTEXT, " +
                                                                                         "[E-mail Address] LONGTEXT, " +
                                                                                         "[Distinguished Name] LONGTEXT, " +
                                                                                         "[Alias] LONGTEXT, " +
                                                                                         "[Identity] LONGTEXT, " +
                                                                                         "[ObjectType] LONGTEXT, " +
                                                                                         "[Recipient Type] LONGTEXT, " +
                                                                                         "[Session Index] integer," +
                                                                                         "[Current Date] datetime, " +
                                                                                         "[Context Login] LONGTEXT)", tableName), objConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                // The fallback for any other table name under Reports 5 is the
                                // widest layout at 26 columns, with name, department, licence,
                                // service, location and logon fields, and Session Index, Current
                                // Date and Context Login last as in the others.
                                using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] " +
                                                                                         "([Display Name] LONGTEXT, " +
                                                                                         "[E-mail Address] LONGTEXT, " +
                                                                                         "[Distinguished Name] LONGTEXT, " +
                                                                                         "[Alias] LONGTEXT, " +
                                                                                         "[Identity] LONGTEXT, " +
                                                                                         "[ObjectType] LONGTEXT, " +
                                                                                         "[Recipient Type] LONGTEXT, " +
                                                                                         "[First Name] LONGTEXT, " +
                                                                                         "[Last Name] LONGTEXT, " +
                                                                                         "[Department] LONGTEXT, " +
                                                                                         "[Title] LONGTEXT, " +
                                                                                         "[Is Licensed] LONGTEXT, " +
                                                                                         "[Licenses] LONGTEXT, " +
                                                                                         "[Service Name] LONGTEXT, " +
                                                                                         "[Service Type] LONGTEXT, " +
                                                                                         "[Service Status] LONGTEXT, " +
                                                                                         "[City] LONGTEXT, " +
                                                                                         "[State] LONGTEXT, " +
                                                                                         "[Country] LONGTEXT, " +
                                                                                         "[Usage Location] LONGTEXT, " +
                                                                                         "[Created Date] datetime, " +
                                                                                         "[Last Password Change] datetime, " +
                                                                                         "[Last Logon] datetime, " +
                                                                                         "[Session Index] integer, " +
                                                                                         "[Current Date] datetime, " +
                                                                                         "[Context Login] LONGTEXT)", tableName), objConnection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Create table if not exists
                        if (!listTables.Contains(tableName))
                        {
                            // Every table gets this common ten-column layout when Reports is not
                            // 5, whatever its name.
                            using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] " +
                                                                                     "([Display Name] LONGTEXT, " +
                                                                                     "[E-mail Address] LONGTEXT, " +
                                                                                     "[Distinguished Name] LONGTEXT, " +
                                                                                     "[Alias] LONGTEXT, " +
                                                                                     "[Identity] LONGTEXT, " +
                                                                                     "[ObjectType] LONGTEXT, " +
                                                                                     "[Recipient Type] LONGTEXT, " +
                                                                                     "[Session Index] integer," +
                                                                                     "[Current Date] datetime, " +
                                                                                     "[Context Login] LONGTEXT)", tableName), objConnection))
                            { cmd.ExecuteNonQuery(); }
                        }
                    }


                    // On an empty table Max returns DBNull, the int cast throws, and the error is
                    // logged; sessionIndex then keeps whatever value it had before this call.
                    using (OleDbCommand cmdSessionIndex = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), objConnection))
                    {
                        try { sessionIndex = (int)cmdSessionIndex.ExecuteScalar(); }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                    using (OleDbCommand cmdSessionIndex = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), objConnection))
                    {
                        // Same pattern for the latest Current Date; an empty table leaves
                        // dateCollectionTime unchanged, so the label may show an earlier value or
                        // the field's default.
                        try { dateCollectionTime = (DateTime)cmdSessionIndex.ExecuteScalar(); }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                }

                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    // The SQL Server branch checks for the table in SQL rather than through
                    // GetSchema, so one command both tests and creates it.
                    var objConnection = (SqlConnection)Connection;

                    // The empty catch lets a connection that is already open be reused.
                    try { objConnection.Open(); }
                    catch { }

                    string createTableCmd = string.Empty;

                    if (Reports == 5)
                    {
                        // Each string fills {0} for the sysobjects lookup and {1} for the CREATE
                        // target with the same tableName, so the existence check and the created
                        // table refer to the same name. The column sets mirror the OLE DB branch,
                        // with nvarchar(max) in place of LONGTEXT.
                        if (tableName == "Cache_Admin1_RoleMembers")
                        { createTableCmd = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max), [Distinguished Name] nvarchar(max), [Role Name] nvarchar(max), [Role Member Type] nvarchar(max), [Session Index] int, [Current Date] datetime)", tableName, tableName); }
                        else if ((tableName == "Cache_Groups") || (tableName == "Cache_AllGroups") || (tableName == "Cache_GroupUsers"))
                        { createTableCmd = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName); }
                        else if (tableName == "Cache_MobileDevices")
                        { createTableCmd = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName); }
                        else if (tableName == "Cache_User_Mailbox")
                        { createTableCmd = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName); }
                        else
                        { createTableCmd = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName); }
                    }
                    else
                    {
                        // The common ten-column layout for every table when Reports is not 5.
                        createTableCmd = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }


                    // ExecuteNonQuery runs the guarded CREATE; if the table already exists the IF
                    // skips it and nothing changes.
                    using (SqlCommand cmd = new SqlCommand(createTableCmd, objConnection)) { cmd.ExecuteNonQuery(); }

                    // Reads from the dbo schema explicitly, while the CREATE above uses the
                    // connection's default schema, so both refer to the same table only when that
                    // default is dbo.
                    using (SqlCommand cmdSessionIndex = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), objConnection))
                    {
                        // An empty table gives DBNull, the cast throws and the catch swallows it
                        // without logging, which leaves sessionIndex as it was.
                        try { sessionIndex = (int)cmdSessionIndex.ExecuteScalar(); }
                        catch { }
                    }

                    using (SqlCommand cmdSessionIndex = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), objConnection))
                    {
                        // Same silent fallback for the latest date: a failed read keeps the
                        // previous dateCollectionTime.
                        try { dateCollectionTime = (DateTime)cmdSessionIndex.ExecuteScalar(); }
                        catch { }
                    }
                }
                else
                {
                    // Any connection that is neither OLE DB nor SQL Server is cast to
                    // SQLiteConnection; a different type makes the cast throw, and the outer catch
                    // logs it.
                    var objConnection = (SQLiteConnection)Connection;


                    try { objConnection.Open(); }
                    catch { }

                    string createTableCmd = string.Empty;

                    if (Reports == 5)
                    {
                        // SQLite supports CREATE TABLE IF NOT EXISTS directly, so no lookup is
                        // needed. Only {1} appears in these strings, and both arguments are
                        // tableName. Text columns are plain nvarchar.
                        if (tableName == "Cache_Admin1_RoleMembers")
                        { createTableCmd = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar, [Distinguished Name] nvarchar, [Role Name] nvarchar, [Role Member Type] nvarchar, [Session Index] int, [Current Date] datetime)", tableName, tableName); }
                        else if ((tableName == "Cache_Groups") || (tableName == "Cache_AllGroups") || (tableName == "Cache_GroupUsers"))
                        { createTableCmd = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName); }
                        else if (tableName == "Cache_MobileDevices")
                        { createTableCmd = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName); }
                        else if (tableName == "Cache_User_Mailbox")
                        { createTableCmd = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName); }
                        else
                        { createTableCmd = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName); }
                    }
                    else
                    {
                        // The common ten-column layout again, matching the other two providers'
                        // non-5 schema.
                        createTableCmd = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }

                    // Runs the CREATE, which does nothing when the table already exists.
                    using (SQLiteCommand cmd = new SQLiteCommand(createTableCmd, objConnection)) { cmd.ExecuteNonQuery(); }



                    using (SQLiteCommand cmdSessionIndex = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), objConnection))
                    {
                        // System.Data.SQLite returns integer results as Int64, so the value goes
                        // through ToString and int.Parse instead of an int cast. On an empty table
                        // DBNull.ToString() gives "", int.Parse throws FormatException, and
                        // sessionIndex keeps its old value.
                        try { sessionIndex = int.Parse(cmdSessionIndex.ExecuteScalar().ToString()); }
                        catch { }
                    }

                    using (SQLiteCommand cmdSessionIndex = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), objConnection))
                    {
                        // The stored date is turned into text and parsed with Convert.ToDateTime
                        // under the current culture; an empty table gives "", which throws and
                        // leaves dateCollectionTime unchanged.
                        try { dateCollectionTime = Convert.ToDateTime(cmdSessionIndex.ExecuteScalar().ToString()); }
                        catch { }
                    }
                }


                // Dispatcher.Invoke runs the label update on the window's thread and blocks until
                // it finishes, so TableCreate can be called from the background worker without
                // touching the label across threads.
                this.Dispatcher.Invoke(() =>
                {
                    // Shows whichever date the field holds after the reads above, formatted with
                    // the current culture's default DateTime pattern.
                    lblDataCollectionTime.Content = dateCollectionTime.ToString();
                });
            }

            catch (Exception ex)
            {
                // Catches failures from the CREATE commands, the connection casts and the
                // Dispatcher call, and logs them with this module's name.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }
        private void UserSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// BackgroundWorker raises DoWork on a thread-pool thread, so anything GenerateData does to
        /// the UI has to go through the Dispatcher, as TableCreate does for its label.
        /// </summary>
        private void backgroundworker_DoWork(object sender, DoWorkEventArgs e)
        {
            // An exception from GenerateData is not caught here; BackgroundWorker captures it and
            // passes it to the completion handler in e.Error.
            GenerateData();
        }

        private void backgroundworker_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Raised once DoWork has returned or thrown; e.Error is not checked, so the list is
        /// reloaded and the progress display hidden either way.
        /// </summary>
        private void backgroundworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reloads the recipients first, so the list shows the newly generated data by the time
            // the progress display goes away.
            LoadExistingRecipients();
            // Hides the progress display only after loading is done, so the user cannot act on a
            // half-filled list.
            HideProgressEx();
        }
    }
}
