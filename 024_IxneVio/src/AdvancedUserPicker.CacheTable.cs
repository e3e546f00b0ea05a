/*
 * Ensures that a cache table named by the caller exists in whichever database the shared
 * Connection reaches, over OLE DB, SQL Server or SQLite. The table's column set is chosen from
 * Reports and the table name. After creating it, the code reads the highest [Session Index] and
 * the latest [Current Date] from that table into the sessionIndex and dateCollectionTime fields,
 * then shows the date on lblDataCollectionTime through the window's Dispatcher. The
 * BackgroundWorker handlers run GenerateData on the worker and, once it finishes, call
 * LoadExistingRecipients and then HideProgressEx. Failures are logged through ErrorLog or
 * swallowed, never rethrown to the caller.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for AdvancedUserPicker.xaml
    /// </summary>
    public partial class AdvancedUserPicker : Window
    { 
        #region TableCreation
        /// <summary>
        /// Creates tableName if it is absent, then refreshes sessionIndex and dateCollectionTime
        /// from it. When the table holds no rows or a read fails, those fields keep the values they
        /// had before the call, and the label still shows dateCollectionTime.
        /// </summary>
        private void TableCreate(string tableName)
        {
            // This outer catch covers every provider branch, so a failed schema read, cast or
            // CREATE TABLE ends the method with one log entry and skips the label update.
            try
            {
                // The provider is picked from the connection's type name, which these connection
                // classes return from ToString, for example "system.data.oledb.oledbconnection"
                // after lowering. "sqliteconnection" does not contain "sqlconnection", so SQLite
                // connections fall through to the last branch, and so does any other connection
                // type.
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oConn = (OleDbConnection)Connection;

                    // Open throws when the connection is already open, so the empty catch lets an
                    // already-open shared connection be reused; any other open failure surfaces at
                    // the next command on it.
                    try
                    {
                        oConn.Open();
                    }
                    catch
                    {
                    }

                    // The four OLE DB Tables restrictions are catalog, schema, table name and
                    // table type, so only user tables are listed, not views or system tables.
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> existingTableName = new List<string>();
                    DataTable dTable = oConn.GetSchema("Tables", restrictions);
                    foreach (DataRow dr in dTable.Rows)
                    {
                        try
                        {
                            // Item 2 of an OLE DB Tables schema row is TABLE_NAME; a row that
                            // cannot be read is logged and skipped rather than ending the listing.
                            existingTableName.Add(dr.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                    // With Reports equal to 5 the layout depends on tableName; any other value
                    // gives every table the same ten-column layout that Cache_User_Mailbox uses.
                    // The same split is repeated for SQL Server and SQLite, so a column change
                    // must be made in all three branches.
                    if (Reports == 5)
                    {
                        // No IF NOT EXISTS is used on this provider, so existence is checked
                        // against the listed names with an exact, case-sensitive string
                        // comparison.
                        if (!existingTableName.Contains(tableName))
                        {
                            // Role members get seven columns and no [Context Login], unlike every
                            // other layout.
                            if (tableName == "Cache_Admin1_RoleMembers")
                            {
                                using (OleDbCommand QueryTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] " + "([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Role Name] LONGTEXT, [Role Member Type] LONGTEXT, [Session Index] integer, [Current Date] datetime)", tableName), oConn))
                                {
                                    QueryTable.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                            {
                                // The three group tables share one twelve-column layout that adds
                                // [Created Date] and [Modified Date].
                                using (OleDbCommand QueryTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] " + "([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oConn))
                                {
                                    QueryTable.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_MobileDevices")
                            {
                                // Mobile devices omit [Recipient Type], leaving nine columns.
                                using (OleDbCommand QueryTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] " + "([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oConn))
                                {
                                    QueryTable.ExecuteNonQuery();
                                }
                            }
                            else if (tableName == "Cache_User_Mailbox")
                            {
                                using (OleDbCommand QueryTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] " + "([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oConn))
                                {
                                    QueryTable.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                // Any other name under Reports 5 gets the widest layout, 26
                                // columns covering name, licence, service, location and logon
                                // data.
                                using (OleDbCommand QueryTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] " +
                                "([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName), oConn))
                                {
                                    QueryTable.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!existingTableName.Contains(tableName))
                        {
                            using (OleDbCommand QueryTable = new OleDbCommand(string.Format("CREATE TABLE [{0}] " + "([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oConn))
                            {
                                QueryTable.ExecuteNonQuery();
                            }
                        }
                    }

                    // Get Session Index
                    using (OleDbCommand QueryTable = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), oConn))
                    {
                        try
                        {
                            // MAX over an empty table returns DBNull, so the int cast throws, the
                            // error is logged and sessionIndex is left unchanged.
                            sessionIndex = (int)QueryTable.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                    // Get Last Collection Time
                    using (OleDbCommand QueryTable = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), oConn))
                    {
                        try
                        {
                            // An empty table gives DBNull here too, so the cast fails and
                            // dateCollectionTime keeps its earlier value.
                            dateCollectionTime = (System.DateTime)QueryTable.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                }

                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {

                    // The connection is opened as in the OLE DB branch; an already-open connection
                    // makes Open throw, and the catch ignores it.
                    SqlConnection sConn = (SqlConnection)Connection;

                    try
                    {
                        sConn.Open();
                    }
                    catch
                    {
                    }
                    string query = string.Empty;
                    // Create Table Query
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin1_RoleMembers")
                        {
                            // The format string uses only {1}, so tableName is passed twice but
                            // inserted once, into CREATE TABLE. The existence test instead
                            // compares sysobjects names against the @tableName parameter bound
                            // below.
                            query = string.Format("If not exists (select name from sysobjects where name = @tableName) CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max), [Role Name] nvarchar(max), [Role Member Type] nvarchar(max), [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups"
                            || tableName == "Cache_GroupUsers")
                        {
                            query = string.Format("If not exists (select name from sysobjects where name = @tableName) CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            query = string.Format("If not exists (select name from sysobjects where name = @tableName) CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            query = string.Format("If not exists (select name from sysobjects where name = @tableName) CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else
                        {
                            // This is the 26-column fallback, matching the OLE DB one but with
                            // nvarchar(max) for text.
                            query = string.Format("If not exists (select name from sysobjects where name = @tableName) CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                    }
                    else
                    {
                        // This is the layout for any Reports value other than 5, matching the
                        // ten-column OLE DB and SQLite tables.
                        query = string.Format("If not exists (select name from sysobjects where name = @tableName) CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }

                    // Create Table
                    using (SqlCommand createTable = new SqlCommand(query, sConn))
                    {
                        // Binds the name used by the sysobjects check; a null tableName is sent as
                        // DBNull.
                        createTable.Parameters.AddWithValue("@tableName", (object)tableName ?? DBNull.Value);
                        createTable.ExecuteNonQuery();
                    }

                    // Get Session Index
                    using (SqlCommand GetIndex = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), sConn))
                    {
                        try
                        {
                            // Reads from [dbo].[tableName]. Unlike the OLE DB branch, a DBNull
                            // result or any other failure is swallowed without a log entry.
                            sessionIndex = (int)GetIndex.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }

                    // Get Last Collection Time
                    using (SqlCommand GetIndex = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), sConn))
                    {
                        try
                        {
                            // The latest date of an empty table is handled the same silent way,
                            // leaving dateCollectionTime unchanged.
                            dateCollectionTime = (System.DateTime)GetIndex.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }
                }

                else
                {
                    // Reached for any connection whose type name matched neither earlier test; for
                    // a type that is not SQLiteConnection the cast throws into the outer catch.
                    SQLiteConnection sConn = (SQLiteConnection)Connection;

                    try
                    {
                        sConn.Open();
                    }
                    catch
                    {
                    }
                    string query = string.Empty;
                    //Create Table Query
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin1_RoleMembers")
                        {
                            // SQLite supports IF NOT EXISTS directly, so no table listing is
                            // needed, and its loose type affinity accepts bare nvarchar.
                            query = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar, [Role Name] nvarchar, [Role Member Type] nvarchar, [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                        {
                            query = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            query = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            query = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else
                        {
                            query = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                    }
                    else
                    {
                        // This is the same ten-column layout the other providers use when Reports
                        // is not 5.
                        query = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }

                    // Create Table
                    using (SQLiteCommand createTable = new SQLiteCommand(query, sConn))
                    {
                        // No parameter is bound here, because the table name is written straight
                        // into the statement.
                        createTable.ExecuteNonQuery();
                    }

                    // Get Session Index
                    using (SQLiteCommand GetIndex = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), sConn))
                    {
                        try
                        {
                            // SQLite may return the maximum as a long or another type, so the
                            // value goes through its string form. An empty table yields DBNull,
                            // whose string is empty, so int.Parse("") throws FormatException,
                            // which is caught silently and leaves sessionIndex unchanged.
                            sessionIndex = int.Parse(GetIndex.ExecuteScalar().ToString());
                        }
                        catch
                        {
                        }
                    }

                    // Get Last Collection Time
                    using (SQLiteCommand GetIndex = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), sConn))
                    {
                        try
                        {
                            // The stored date comes back in whatever form was saved, so
                            // DateTime.Parse reads its string form using the current culture. An
                            // empty table gives an empty string, the parse throws, and
                            // dateCollectionTime keeps its earlier value.
                            dateCollectionTime = System.DateTime.Parse(GetIndex.ExecuteScalar().ToString());
                        }
                        catch
                        {
                        }
                    }
                }

                // Set Last Data Collection Date and Time
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Dispatcher.Invoke runs the assignment on the window's thread and waits for
                    // it, which WPF requires for controls when this code runs on another thread.
                    // If no date was ever read, the label shows DateTime's default value.
                    lblDataCollectionTime.Content = dateCollectionTime.ToString();
                }));
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the stack trace and any inner exception
                // are dropped.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }
        #endregion

        #region Events and Properties

        #region UserSelection_SelectionChanged
        private void UserSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        #endregion

        #region backgroundworker_DoWork
        private void backgroundworker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a thread-pool thread, so any changes to the window made during this
            // call have to go through the Dispatcher, as TableCreate does for its label.
            GenerateData();
        }
        #endregion

        #region backgroundworker_ProcessChanged
        private void backgroundworker_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
            
        }
        #endregion

        #region LoadExistingRecipients
        private void backgroundworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This handler is raised after DoWork returns, even if GenerateData threw. e.Error and
            // e.Cancelled are not read, so recipients are loaded and progress is hidden whatever
            // the outcome.
            LoadExistingRecipients();
            // Progress is hidden only after loading, so the progress display stays up while
            // LoadExistingRecipients runs.
            HideProgressEx();
        }
        #endregion

        #endregion

    }
}
