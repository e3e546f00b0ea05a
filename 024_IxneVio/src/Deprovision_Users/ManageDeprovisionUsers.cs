/*
 * Keeps a local cache of Exchange Online mailbox data for the deprovisioning view, and handles two
 * small UI tasks. TableCreate makes sure a cache table exists in whatever store Connection points
 * to: Access through OLE DB, SQL Server, or SQLite, chosen from the connection's type name. It
 * then reads that table's highest session index and latest collection time into the shared fields
 * sessionIndex and dateCollectionTime. GenerateEmailAddressData runs only while recordsTable is
 * empty. It signs in to remote PowerShell with a password or MFA and runs Get-Mailbox. It stamps
 * one row per mailbox with sessionIndex + 1, writes the rows to the table named by the tableName
 * field, and reloads recordsTable from the store. That table must already exist under the same
 * name, so TableCreate has to run first. Reports picks the per-table schemas (5) and whether
 * groups are added and the view is loaded (0).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Pelvera.Office.Application.Logging;
using System.Windows.Media.Animation;
using System.Web;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using Pelvera.Office.Application;
using System.Windows.Threading;
using MailSuite.Support;
using System.Management.Automation.Host;
using System.Management;
using System.Security.Principal;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Drawing.Drawing2D;
using System.Linq;

namespace IxneVio.Deprovision_Users
{
    public partial class ManageDeprovisionUsers : UserControl
    {
        #region Class methods

        /// <summary>
        /// Ensures the named cache table exists, loads sessionIndex and dateCollectionTime from its
        /// newest rows, then shows that time in the data-collection labels. The store is picked by
        /// lowercasing Connection.ToString() and looking for a type name. Any connection whose name
        /// holds neither "oledbconnection" nor "sqlconnection" is cast to SQLiteConnection, and a
        /// failed cast is caught by the outer handler and only logged.
        /// </summary>
        private void TableCreate(string tableName)
        {
            try
            {
                // OLE DB path: Access has no CREATE TABLE IF NOT EXISTS, so the existing user
                // tables are listed first and the create runs only when tableName is not among
                // them.
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection connection = (OleDbConnection)Connection;
                    // Open throws when the connection is already open; that exception is swallowed
                    // so a connection left open by an earlier call is reused as it is.
                    try
                    {
                        connection.Open();
                    }
                    catch { }
                    // The four schema restrictions are catalog, schema, table name and table type;
                    // only the type is set, so the listing holds user tables and leaves out system
                    // tables and views.
                    string[] strTables = { null, null, null, "TABLE" };
                    List<string> list = new List<string>();
                    foreach (DataRow tablerow in connection.GetSchema("Tables", strTables).Rows)
                    {
                        try
                        {
                            // Item 2 of each schema row is the table name. A row that fails here
                            // is logged and skipped, and the listing goes on.
                            list.Add(tablerow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    // With Reports equal to 5 the column set depends on the table name; every
                    // other Reports value uses the single ten-column mailbox layout in the else
                    // branch below.
                    if (Reports == 5)
                    {
                        if (!list.Contains(tableName))
                        {
                            // Role-member layout: role name and member type instead of alias,
                            // identity and recipient type, and no Context Login column.
                            if (tableName == "Cache_Admin1_RoleMembers")
                            {
                                string createCmd = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Role Name] LONGTEXT, [Role Member Type] LONGTEXT, [Session Index] integer, [Current Date] datetime)", tableName);
                                {
                                    using (OleDbCommand cmd = new OleDbCommand(createCmd, connection))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                            {
                                // The three group tables share one layout, which adds created and
                                // modified dates to the mailbox columns.
                                string createCmd = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                                {
                                    using (OleDbCommand cmd = new OleDbCommand(createCmd, connection))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            else if (tableName == "Cache_MobileDevices")
                            {
                                // Mobile-device layout: the mailbox columns without Recipient
                                // Type.
                                string createCmd = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                                {
                                    using (OleDbCommand cmd = new OleDbCommand(createCmd, connection))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            else if (tableName == "Cache_User_Mailbox")
                            {
                                // Same ten columns, in the same order, as the default layout used
                                // when Reports is not 5.
                                string createCmd = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                                {
                                    using (OleDbCommand cmd = new OleDbCommand(createCmd, connection))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            else
                            {
                                // Any other name under Reports 5 gets the full user layout with
                                // name, licence, service, location and date columns, 26 columns in
                                // all.
                                string createCmd = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                                {
                                    using (OleDbCommand cmd = new OleDbCommand(createCmd, connection))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!list.Contains(tableName))
                        {
                            // Default layout; its ten columns and their order match the DataTable
                            // that GenerateEmailAddressData fills.
                            string createCmd = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                            {
                                using (OleDbCommand cmd = new OleDbCommand(createCmd, connection))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    // On a table with rows this gives the largest session index; new rows are then
                    // stamped with that value plus one, so 3 here gives 4. On an empty table the
                    // result is DBNull, the cast throws, the error is logged and sessionIndex
                    // keeps its earlier value.
                    using (OleDbCommand command = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), connection))
                    {
                        try
                        {
                            sessionIndex = (int)command.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    // Latest collection time over all sessions. As with the index, an empty table
                    // leaves dateCollectionTime unchanged after the failed cast is logged.
                    using (OleDbCommand command = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), connection))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)command.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                }
                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    // SQL Server path: the existence test runs inside the same batch as the
                    // create, so no separate table listing is needed.
                    SqlConnection connection = (SqlConnection)Connection;
                    try
                    {
                        connection.Open();
                    }
                    catch { }
                    string cmdCreateTable = string.Empty;
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin1_RoleMembers")
                        {
                            // The existence test looks the name up in sysobjects without a type
                            // filter, so any object with that name, not only a table, stops the
                            // create.
                            cmdCreateTable = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max), [Distinguished Name] nvarchar(max),[Role Name] nvarchar(max), [Role Member Type] nvarchar(max), [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                        {
                            cmdCreateTable = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            cmdCreateTable = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            cmdCreateTable = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                        else
                        {
                            // These layouts mirror the OLE DB branch, with nvarchar(max) in place
                            // of LONGTEXT and int for the session index.
                            cmdCreateTable = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                        }
                    }
                    else
                    {
                        cmdCreateTable = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    // This call has no local try, so a failure here skips the Max reads and the
                    // label update and lands in the outer catch.
                    using (SqlCommand cmd = new SqlCommand(cmdCreateTable, connection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SqlCommand command = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), connection))
                    {
                        try
                        {
                            // Failures here, such as the DBNull from an empty table, are dropped
                            // without logging, and sessionIndex stays as it was.
                            sessionIndex = (int)command.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }
                    using (SqlCommand command = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), connection))
                    {
                        try
                        {
                            // Same as above for the date: on failure dateCollectionTime keeps its
                            // earlier value.
                            dateCollectionTime = (DateTime)command.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // SQLite path: CREATE TABLE IF NOT EXISTS does the existence test itself. Only
                    // placeholder {1} is used; both format arguments are tableName, so the text is
                    // the same either way.
                    SQLiteConnection connection = (SQLiteConnection)Connection;
                    try
                    {
                        connection.Open();
                    }
                    catch { }
                    string strQuery = string.Empty;
                    if (Reports == 5)
                    {
                        if (tableName == "Cache_Admin1_RoleMembers")
                        {
                            // SQLite gives declared nvarchar columns text affinity, so no length
                            // is needed.
                            strQuery = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar, [Distinguished Name] nvarchar,[Role Name] nvarchar, [Role Member Type] nvarchar, [Session Index] int, [Current Date] datetime)", tableName, tableName);
                        }
                        else if (tableName == "Cache_Groups" || tableName == "Cache_AllGroups" || tableName == "Cache_GroupUsers")
                        {
                            strQuery = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_MobileDevices")
                        {
                            strQuery = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else if (tableName == "Cache_User_Mailbox")
                        {
                            strQuery = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else
                        {
                            strQuery = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                    }
                    else
                    {
                        strQuery = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    using (SQLiteCommand command = new SQLiteCommand(strQuery, connection))
                    {
                        // As on SQL Server, a failed create is not caught locally and ends the
                        // method in the outer catch.
                        command.ExecuteNonQuery();
                    }
                    // SQLite returns Max as a 64-bit integer, so it is converted rather than
                    // unboxed. On an empty table Max is DBNull, the conversion throws and
                    // sessionIndex stays unchanged.
                    using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), connection))
                    {
                        try
                        {
                            sessionIndex = Convert.ToInt32(command.ExecuteScalar());
                        }
                        catch { }
                    }
                    using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), connection))
                    {
                        try
                        {
                            // On an empty table the DBNull result makes the conversion throw, and
                            // dateCollectionTime keeps its value.
                            dateCollectionTime = Convert.ToDateTime(command.ExecuteScalar());
                        }
                        catch { }
                    }
                }
                // The labels belong to the UI thread. Dispatcher.Invoke runs this block there and
                // waits for it, so the method can be called from a worker thread. The time is
                // shown in the current culture's format.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lblDataColl.Visibility = Visibility.Visible;
                    lblDataCollectionTime.Visibility = Visibility.Visible;
                    lblDataCollectionTime.Content = dateCollectionTime.ToString();

                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }
        /// <summary>
        /// Fetches every mailbox from Exchange Online into the cache table named by tableName, but
        /// only when recordsTable is empty; otherwise the cached rows are kept. Steps: connect, run
        /// Get-Mailbox, build one row per mailbox, add groups when Reports is 0, write the rows to
        /// the store, reload recordsTable, and update the labels. With Reports 0 it then passes
        /// recordsTable to LoadUsersAndGroups. The rows take sessionIndex + 1 and go to an existing
        /// table, so TableCreate must already have run for this table.
        /// </summary>
        private void GenerateEmailAddressData()
        {
            try
            {
                // An empty recordsTable means nothing is cached yet. A non-empty one skips the
                // whole fetch, but the Reports 0 load at the end still runs.
                if (recordsTable.Rows.Count == 0)
                {
                    DataTable dataTable = new DataTable();
                    // The stored plain-text password is copied into a SecureString one character
                    // at a time, because PSCredential takes a SecureString.
                    SecureString securepassword = new SecureString();
                    string password = MailSuite.Support.Valuestore.Password;
                    for (int i = 0; i < password.Length; i++)
                    {
                        char ch = password[i];
                        securepassword.AppendChar(ch);
                    }
                    PSCredential credentials = new PSCredential(MailSuite.Support.Valuestore.UserName, securepassword);
                    // Remote PowerShell endpoint and Exchange configuration name for Exchange
                    // Online; connInfo is passed both to OpenRunspace and to GetGroups.
                    var connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"),
                   "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);
                    // One timestamp, taken before the fetch, stamps every row of this run and
                    // later becomes dateCollectionTime.
                    var CollertionTime = DateTime.Now;
                    string webService = "https://outlook.office365.com/powershell-liveid/";
                    Runspace runspace = null;
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        // Password sign-in opens a new runspace for this call only; the finally
                        // block closes and disposes it.
                        MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, webService, out runspace, connInfo, "");
                        if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string errormsg = string.Empty;
                        // The MFA connection is set up and stored once, and again when the stored
                        // one is closed. Later calls reuse it and skip the interactive sign-in.
                        if (MailSuite.Support.Valuestore.RegularRunspace == null || MailSuite.Support.Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref errormsg, out runspace, "");
                            MailSuite.Support.Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = MailSuite.Support.Valuestore.RegularRunspace;
                            // A stored runspace that was never opened is opened here. A failure is
                            // ignored and surfaces as an exception when Get-Mailbox is invoked.
                            if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                            {
                                try
                                {
                                    runspace.Open();
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    PowerShell powershell = null;
                    try
                    {
                        // ResultSize unlimited makes Get-Mailbox return every mailbox instead of
                        // stopping at its default result cap.
                        powershell = PowerShell.Create().AddCommand("Get-Mailbox");
                        powershell.AddParameter("-ResultSize", "unlimited");
                        powershell.Runspace = runspace;
                        // Invoke runs synchronously and returns all mailbox objects at once before
                        // any row is built.
                        Collection<PSObject> psobjects = powershell.Invoke();
                        // Columns added by name are string columns. Their order must match the
                        // table's column order, because SqlBulkCopy without column mappings
                        // matches columns by position.
                        dataTable.Columns.Add("Display Name");
                        dataTable.Columns.Add("E-mail Address");
                        dataTable.Columns.Add("Distinguished Name");
                        dataTable.Columns.Add("Alias");
                        dataTable.Columns.Add("Identity");
                        dataTable.Columns.Add("ObjectType");
                        dataTable.Columns.Add("Recipient Type");
                        dataTable.Columns.Add("Session Index");
                        dataTable.Columns.Add("Current Date");
                        dataTable.Columns.Add("Context Login");
                        foreach (PSObject aa in psobjects)
                        {
                            // The built-in discovery search mailbox is left out by its display
                            // name. If any property read below has a null value, ToString throws
                            // and the catch further down ends the run, so no rows from this fetch
                            // are stored.
                            if (((PSPropertyInfo)aa.Properties["DisplayName"]).Value.ToString() != "Discovery Search Mailbox")
                            {
                                DataRow dr = dataTable.NewRow();
                                dr["Display Name"] = ((PSPropertyInfo)aa.Properties["DisplayName"]).Value.ToString();
                                dr["E-mail Address"] = ((PSPropertyInfo)aa.Properties["primarysmtpaddress"]).Value.ToString();
                                dr["Distinguished Name"] = ((PSPropertyInfo)aa.Properties["DistinguishedName"]).Value.ToString();
                                dr["Alias"] = ((PSPropertyInfo)aa.Properties["Alias"]).Value.ToString();
                                dr["Identity"] = ((PSPropertyInfo)aa.Properties["Identity"]).Value.ToString();
                                dr["ObjectType"] = "user";
                                dr["Recipient Type"] = ((PSPropertyInfo)aa.Properties["RecipientTypeDetails"]).Value.ToString();
                                // All rows of one run share one session index, one above the
                                // largest stored value read by TableCreate; with a stored maximum
                                // of 7, every row of this run gets 8.
                                dr["Session Index"] = sessionIndex + 1;
                                // The collection time is formatted with the invariant culture, so
                                // the text handed to ConvertValueToDbtype does not depend on the
                                // machine's regional settings.
                                dr["Current Date"] = objCommon.ConvertValueToDbtype(CollertionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                dataTable.Rows.Add(dr);
                                dataTable.AcceptChanges();
                            }
                        }
                        // With Reports 0 the table goes to GetGroups by ref, together with the
                        // open runspace, so whatever table it leaves behind is the one written
                        // below. RefreshForwardingAddressMailbox is then set to true.
                        if (Reports == 0)
                        {

                            GetGroups(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, webService, connInfo, ref dataTable, runspace);
                            RefreshForwardingAddressMailbox = true;
                        }
                        // When nothing came back, the store is left untouched and only the
                        // collection time is shown.
                        if (dataTable.Rows.Count > 0)
                        {
                            // The store is chosen again by the same type-name test as in
                            // TableCreate.
                            if (Connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection connection = (SqlConnection)Connection;
                                try
                                {
                                    connection.Open();
                                }
                                catch
                                {
                                }
                                // Rows are sent in batches of 100, and a BulkCopyTimeout of 0
                                // removes the time limit. With no column mappings, the ten
                                // DataTable columns land in the table's first ten columns by
                                // position.
                                using (SqlBulkCopy bc = new SqlBulkCopy(connection))
                                {
                                    bc.BatchSize = 100;
                                    bc.BulkCopyTimeout = 0;
                                    bc.DestinationTableName = tableName;
                                    bc.WriteToServer(dataTable);
                                }
                                // recordsTable is refilled from the store rather than taken from
                                // dataTable, so the view gets what the store now holds.
                                recordsTable = objCommon.getRecordsFromSql("[dbo].[" + tableName + "]", connection, "");
                            }
                            else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection connection = (OleDbConnection)Connection;
                                try
                                {
                                    connection.Open();
                                }
                                catch { }
                                // OLE DB path: each row gets its own INSERT built from the
                                // DataTable column names. Each runs in its own try, so a failing
                                // row is logged and the remaining rows are still inserted.
                                foreach (DataRow dr in dataTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sbInsert = new StringBuilder();
                                        sbInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                        sbInsert.Append("(");
                                        foreach (DataColumn col in dataTable.Columns)
                                        {
                                            try
                                            {
                                                sbInsert.Append(string.Format("[{0}], ", col.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                            }
                                        }
                                        // Every name was followed by ", ". Removing one character
                                        // at Length - 2 drops the last comma and keeps the space,
                                        // so "[Context Login], " becomes "[Context Login] " before
                                        // ")" is added.
                                        sbInsert.Remove(sbInsert.Length - 2, 1);
                                        sbInsert.Append(")");
                                        sbInsert.Append(" VALUES (");
                                        List<object> values = new List<object>();
                                        foreach (DataColumn col in dataTable.Columns)
                                        {
                                            string value = dr[col.ColumnName].ToString();
                                            // Empty strings are sent as DBNull so blank values are
                                            // stored as NULL rather than as empty text, which a
                                            // datetime column could not take.
                                            values.Add(value == "" ? (object)DBNull.Value : value);
                                            // OLE DB parameters are positional: the n-th "?" takes
                                            // the n-th value, so values must be added in column
                                            // order.
                                            sbInsert.Append("?, ");
                                        }
                                        sbInsert.Remove(sbInsert.Length - 2, 1);
                                        sbInsert.Append(")");
                                        string query = sbInsert.ToString();
                                        // Collapses doubled brackets, which would appear if a
                                        // column name already carried its own brackets.
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        using (OleDbCommand command = new OleDbCommand(query, connection))
                                        {
                                            foreach (object paramValue in values)
                                            {
                                                // The parameter name is not used for binding here;
                                                // only the order of the Add calls matters.
                                                command.Parameters.AddWithValue("?", paramValue);
                                            }
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                    }
                                }
                                // recordsTable is reloaded from the Access table after all rows
                                // were tried, including when some inserts failed.
                                recordsTable = objCommon.getRecordsFromMdb(tableName, connection, "");
                            }
                            else
                            {
                                SQLiteConnection connection = (SQLiteConnection)Connection;
                                try
                                {
                                    connection.Open();
                                }
                                catch { }
                                // SQLite path: the same INSERT shape as above, but with named
                                // parameters instead of "?".
                                foreach (DataRow dr in dataTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sbInsert = new StringBuilder();
                                        sbInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                        sbInsert.Append("(");
                                        foreach (DataColumn col in dataTable.Columns)
                                        {
                                            try
                                            {
                                                sbInsert.Append(string.Format("[{0}], ", col.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                            }
                                        }
                                        sbInsert.Remove(sbInsert.Length - 2, 1);
                                        sbInsert.Append(")");
                                        sbInsert.Append(" VALUES (");
                                        List<object> values = new List<object>();
                                        foreach (DataColumn col in dataTable.Columns)
                                        {
                                            string value = dr[col.ColumnName].ToString();
                                            // Each placeholder is numbered from the current count
                                            // before its value is added, so the first column gets
                                            // @p0 and, with ten columns, the last gets @p9.
                                            sbInsert.Append(string.Format("@p{0}, ", values.Count));
                                            values.Add(value == "" ? (object)DBNull.Value : value);
                                        }
                                        sbInsert.Remove(sbInsert.Length - 2, 1);
                                        sbInsert.Append(")");
                                        string query = sbInsert.ToString();
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        using (SQLiteCommand command = new SQLiteCommand(query, connection))
                                        {
                                            for (int p = 0; p < values.Count; p++)
                                            {
                                                // The names match the placeholders built above, so
                                                // binding does not depend on the order of the Add
                                                // calls.
                                                command.Parameters.AddWithValue("@p" + p, values[p]);
                                            }
                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                                    }
                                }
                                recordsTable = objCommon.getRecordsFromSqlite(tableName, connection, "");
                            }
                            // Both branches record the same collection time and show it on the UI
                            // thread, whether or not any rows were written.
                            dateCollectionTime = CollertionTime;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblDataColl.Visibility = Visibility.Visible;
                                lblDataCollectionTime.Visibility = Visibility.Visible;
                                lblDataCollectionTime.Content = dateCollectionTime.ToString();

                            }));
                        }
                        else
                        {
                            dateCollectionTime = CollertionTime;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblDataColl.Visibility = Visibility.Visible;
                                lblDataCollectionTime.Visibility = Visibility.Visible;
                                lblDataCollectionTime.Content = dateCollectionTime.ToString();

                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                    }
                    finally
                    {
                        try
                        {
                            // The finally block sets dateCollectionTime on every path, including a
                            // failed fetch. Password runspaces are closed and disposed, while the
                            // MFA runspace stays stored in Valuestore for reuse. A failure during
                            // cleanup is logged only.
                            dateCollectionTime = CollertionTime;
                            if (!MailSuite.Support.Valuestore.UseMFA)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                            }                            
                            powershell.Dispose();
                            powershell = null;
                            credentials = null;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
                        }
                    }
                }
                // This runs whether the data was fetched now or was already cached. After a logged
                // failure above, the view receives whatever recordsTable held at that point.
                if(Reports == 0)
                {
                    LoadUsersAndGroups(recordsTable);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateEmailAddressData()", ex.Message);
            }
        }
        /// <summary>
        /// Returns the WhenCreated value of the user matched by userName, using Get-User on the
        /// given runspace, which must already be open. If the command fails or returns nothing, the
        /// result is the time of the call; if several objects come back, the last one wins. A null
        /// WhenCreated converts to DateTime.MinValue.
        /// </summary>
        private DateTime GetUserCreationDate(object userName, Runspace runspace)
        {
            DateTime returnValue = DateTime.Now;
            try
            {
                Command command = new Command("Get-User");
                command.Parameters.Add("Identity", userName);
                command.Parameters.Add("-ResultSize", "unlimited");
                Pipeline runshell = runspace.CreatePipeline();
                runshell.Commands.Add(command);
                foreach (PSObject ps in runshell.Invoke())
                {
                    // The current culture matters only if the value arrives as text; a DateTime
                    // value passes through the conversion unchanged.
                    returnValue = Convert.ToDateTime(ps.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Same pattern with Get-MailboxStatistics and LastLogOnTime. It gives DateTime.Now on
        /// failure or an empty result, the last object's value when several come back, and
        /// DateTime.MinValue when the property is null.
        /// </summary>
        private DateTime GetUserLastLogonDate(object userName, Runspace runspace)
        {
            DateTime returnValue = DateTime.Now;
            try
            {
                Command command = new Command("Get-MailboxStatistics");
                command.Parameters.Add("Identity", userName);
                Pipeline runshell = runspace.CreatePipeline();
                runshell.Commands.Add(command);
                foreach (PSObject ps in runshell.Invoke())
                {
                    returnValue = Convert.ToDateTime(ps.Properties["LastLogOnTime"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserLastLogonDate", ex.Message);
            }
            return returnValue;
        }
       
        #endregion

        private void LoadDomainsinCombobox()
        {
            try
            {
                string domainName = MailSuite.Support.Valuestore.UserName.Split('@')[1].ToString();
                CboDomainName.Items.Add(domainName);
               CboDomainName.SelectedIndex = 0;
                IsLoadedAttributes = true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadDomainsinCombobox", ex.Message);
            }
        }
        /// <summary>
        /// Opens the replace-details dialog over the main window, seeded with the current
        /// dctReplaceadditional; ShowDialog blocks until it closes. A non-empty
        /// dctAdditionalDetails then becomes the new dctReplaceadditional, and an empty one resets
        /// it to a new empty dictionary, so earlier entries are dropped.
        /// </summary>
        private void btnReplaceAdditionalDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowReplaceAdditionalDetails replaceAdditionalDetails = new WindowReplaceAdditionalDetails();
                replaceAdditionalDetails.Owner = System.Windows.Application.Current.MainWindow;
                // The dialog receives the same dictionary object this control holds, not a copy.
                replaceAdditionalDetails.dctReplaceadditional = dctReplaceadditional;
                replaceAdditionalDetails.ShowDialog();
                if (replaceAdditionalDetails.dctAdditionalDetails.Count > 0)
                {
                    dctReplaceadditional = new Dictionary<string, string[]>();
                    dctReplaceadditional = replaceAdditionalDetails.dctAdditionalDetails;
                }
                else if (replaceAdditionalDetails.dctAdditionalDetails.Count == 0)
                {
                    dctReplaceadditional = new Dictionary<string, string[]>();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnReplaceAdditionalDetails_Click", ex.Message);
            }
        }
    }
}
