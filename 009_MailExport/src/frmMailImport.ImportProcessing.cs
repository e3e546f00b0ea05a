/*
 * Imports the mailbox list from a remote PowerShell session into a database table when the table
 * holds no stored session, and shows the stored mailboxes in the form's list view. The shared
 * connection in _obj may be an OleDb, SQL Server or SQLite connection, and each method tells them
 * apart by the lowercased text of the object and then runs the matching SQL. EnumerateRecipients
 * loads the rows of the highest Session Index into exportTable and then calls ProcessController.
 * ProcessController first calls GetLastImportDate, which creates the table if needed and reads the
 * highest session index and date into the sessionIndex and lastImportDate fields. Only when
 * exportTable is empty does it fetch mailboxes with Get-Mailbox, store them as session
 * sessionIndex + 1, reload that session and fill the list view. The remaining handlers start a
 * refresh, search the list, and enable or disable the buttons around that work.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using System.Data.SqlTypes;

namespace MailExport
{
    public partial class frmMailImport : Form
    {
        /// <summary>
        /// Makes sure the mailbox table exists, reads the highest Session Index and Current Date
        /// from it into the sessionIndex and lastImportDate fields, and shows the date in
        /// lblLastimportdate. ProcessController calls it before an import, so new rows take
        /// sessionIndex + 1. The connection is opened if closed and is left open. On an empty table
        /// MAX returns NULL, the conversion throws and is logged or swallowed, and both fields keep
        /// whatever values they held before.
        /// </summary>
        private void GetLastImportDate(string tableName)
        {
            try
            {
                // The backend is picked from the object's text, which includes its type name, so
                // System.Data.OleDb.OleDbConnection lowercased contains "oledbconnection".
                // Anything that is neither OleDb nor SqlConnection falls through to the SQLite
                // branch and is cast there.
                if (_obj.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection myTempConn = (OleDbConnection)_obj;

                    if (myTempConn.State == ConnectionState.Closed)
                    {
                        myTempConn.Open();
                    }

                    // The OLE DB Tables schema takes catalog, schema, table name and table type as
                    // restrictions. Only the type is set, so the list holds tables of type TABLE
                    // and not views.
                    string[] restrictions = new string[4] { null, null, null, "TABLE" };

                    List<string> tables = new List<string>();
                    DataTable dt = myTempConn.GetSchema("Tables", restrictions);
                    foreach (DataRow row in dt.Rows)
                    {
                        try
                        {
                            // Column 2 of each Tables schema row is TABLE_NAME.
                            tables.Add(row.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            // A row whose name cannot be read is logged and left out of the list.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "listinventorytablecreate", ex.Message);
                        }
                    }

                    // The name comparison is exact and case-sensitive. If CREATE TABLE fails, the
                    // outer catch logs it and the reads and the label update below are skipped.
                    if (!tables.Contains(tableName))
                    {
                        // LONGTEXT is the Access memo type. The ten column names are the ones the
                        // DataTable in ProcessController uses, and the OleDb insert there refers
                        // to them by name.
                        string createSQL = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                        using (OleDbCommand myCommand = new OleDbCommand(createSQL, myTempConn))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                    }

                    string sql = string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName);
                    using (OleDbCommand myCommand = new OleDbCommand(sql, myTempConn))
                    {
                        try
                        {
                            // For an empty table ExecuteScalar returns DBNull, so the int cast
                            // throws. That is logged and sessionIndex keeps its earlier value; if
                            // it still holds 0, the first import is stored as session 1.
                            sessionIndex = (int)myCommand.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "listinventorytablecreate", ex.Message);
                        }
                    }

                    string sql1 = string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName);
                    using (OleDbCommand myCommand = new OleDbCommand(sql1, myTempConn))
                    {
                        try
                        {
                            // Same pattern for the date: on an empty table the cast fails and
                            // lastImportDate is left as it was.
                            lastImportDate = (DateTime)myCommand.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "listinventorytablecreate", ex.Message);
                        }
                    }
                }
                else if (_obj.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection myTempConn = (SqlConnection)_obj;
                    if (myTempConn.State == ConnectionState.Closed)
                    {
                        myTempConn.Open();
                    }

                    // The table is created only if sysobjects lists no object of that name.
                    // SqlBulkCopy in ProcessController pairs columns by position, so this column
                    // order must stay the same as the DataTable built there.
                    string createSQL = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    using (SqlCommand myCommand = new SqlCommand(createSQL, myTempConn))
                    {
                        myCommand.ExecuteNonQuery();
                    }

                    string sql = string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName);
                    using (SqlCommand myCommand = new SqlCommand(sql, myTempConn))
                    {
                        try
                        {
                            // Here a failed cast, including the one caused by the DBNull from an
                            // empty table, is swallowed without logging.
                            sessionIndex = (int)myCommand.ExecuteScalar();
                        }
                        catch
                        { }
                    }

                    string sql1 = string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName);
                    using (SqlCommand myCommand = new SqlCommand(sql1, myTempConn))
                    {
                        try
                        {
                            lastImportDate = (DateTime)myCommand.ExecuteScalar();
                        }
                        catch
                        { }
                    }
                }
                else
                {
                    SQLiteConnection myTempConn = (SQLiteConnection)_obj;
                    if (myTempConn.State == ConnectionState.Closed)
                    {
                        myTempConn.Open();
                    }

                    // Only the second format argument is used. SQLite skips the statement when the
                    // table already exists.
                    string createSQL = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    using (SQLiteCommand myCommand = new SQLiteCommand(createSQL, myTempConn))
                    {
                        myCommand.ExecuteNonQuery();
                    }

                    string sql = string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName);
                    using (SQLiteCommand myCommand = new SQLiteCommand(sql, myTempConn))
                    {
                        try
                        {
                            // The scalar is converted through its text. DBNull gives an empty
                            // string, which int.Parse rejects, so an empty table leaves
                            // sessionIndex unchanged.
                            sessionIndex = int.Parse(myCommand.ExecuteScalar().ToString());
                        }
                        catch
                        { }
                    }

                    string sql1 = string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName);
                    using (SQLiteCommand myCommand = new SQLiteCommand(sql1, myTempConn))
                    {
                        try
                        {
                            // The inserts in ProcessController store the date as yyyy-MM-dd
                            // HH:mm:ss text, and DateTime.Parse reads that back.
                            lastImportDate = DateTime.Parse(myCommand.ExecuteScalar().ToString());
                        }
                        catch
                        { }
                    }
                }

                // ProcessController, which checks bgw.CancellationPending, can run this method off
                // the UI thread. The label must only be set on the thread that owns the form, and
                // Invoke waits until it has been set.
                if (this.InvokeRequired)
                {
                    // it's on a different thread, so use Invoke
                    this.Invoke((MethodInvoker)delegate
                    {
                        // This runs on the UI thread!
                        lblLastimportdate.Text = lastImportDate.ToString();
                    });
                }
                else
                {
                    // we're already on the UI thread; just assign
                    lblLastimportdate.Text = lastImportDate.ToString();
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the inner handlers, such as an Open or CREATE TABLE error,
                // ends the method here with only a log entry.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "listinventorytablecreate", ex.Message);
            }
        }

        /// <summary>
        /// Loads the rows of the latest session into exportTable and then hands over to
        /// ProcessController. The reader methods close the connection after filling, and
        /// GetLastImportDate reopens it. If the table does not exist yet, the reader logs the
        /// failed query and returns an empty table. That empty result is what makes
        /// ProcessController run a fresh import.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                if (_obj.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection databaseObject = (SqlConnection)_obj;
                    // SQL Server names get the dbo schema prefix, while the other backends take
                    // the bracketed bare name. The SQLite connection goes to the SQLiteConnection
                    // overload of GetRecordsFromMdb.
                    exportTable = GetRecordsFromSql(string.Format("[dbo].[{0}]", _tableName), databaseObject, "");
                }
                else if (_obj.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection databaseObject = (OleDbConnection)_obj;
                    exportTable = GetRecordsFromMdb(string.Format("[{0}]", _tableName), databaseObject, "");
                }
                else
                {
                    SQLiteConnection databaseObject = (SQLiteConnection)_obj;
                    exportTable = GetRecordsFromMdb(string.Format("[{0}]", _tableName), databaseObject, "");
                }

                // This is reached even when a reader failed, because the readers log and return a
                // table instead of throwing.
                ProcessController();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "EnumerateRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Imports mailboxes only when exportTable is empty. Otherwise it just refreshes the last
        /// import date and fills the list view from the rows already loaded. An import runs
        /// Get-Mailbox over a remote runspace, stamps every row with the same session index, import
        /// time and Windows login, writes the rows with the backend's insert path, and then reloads
        /// exportTable so it holds only the new session.
        /// </summary>
        private void ProcessController()
        {
            try
            {
                // This call must come before the import. It creates the table if absent and sets
                // sessionIndex, from which the new rows take sessionIndex + 1; if sessionIndex
                // holds 3, the new rows get 4.
                GetLastImportDate(_tableName);
                // An empty result covers both an empty table and a read that failed; in either
                // case the mailboxes are fetched again.
                if (exportTable.Rows.Count == 0)
                {
                    DataTable dt = new DataTable();
                    // PSCredential takes its password as a SecureString, so the text is copied in
                    // one character at a time. A null onlinePassword throws here, and the outer
                    // handler at the end of the method logs it.
                    SecureString secureString = new SecureString();
                    string password = onlinePassword;
                    foreach (char c in password)
                    {
                        secureString.AppendChar(c);
                    }
                    PSCredential remoteCred = new System.Management.Automation.PSCredential(onlineUsername, secureString);
                    // Connects to the Exchange remote PowerShell endpoint given in the URI with
                    // the Microsoft.Exchange configuration name, authenticating as onlineUsername.
                    var connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", remoteCred);

                    connectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                    // The proxy is taken from the Internet Explorer settings only when the system
                    // default proxy has an address; otherwise the proxy access type is left at its
                    // default.
                    if (CheckProxyDetails())
                    {
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }

                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    // Up to four redirects from the endpoint are followed. Creating the runspace
                    // does not connect; Open inside the try does, so a failed connection is logged
                    // by the catch below.
                    Runspace remoteRunspace = RunspaceFactory.CreateRunspace(connectionInfo);
                    // Taken once before the fetch, so every row of this session, and
                    // lastImportDate afterwards, carry the same moment however long the fetch
                    // takes.
                    DateTime importDate = DateTime.Now;
                    // Declared outside the try so the finally block can reach it.
                    PowerShell powerShellInstance = null;
                    try
                    {
                        remoteRunspace.Open();

                        // -ResultSize unlimited asks Get-Mailbox for all mailboxes rather than its
                        // default limit. Invoke blocks until the whole result collection has
                        // arrived.
                        powerShellInstance = PowerShell.Create().AddCommand("Get-Mailbox");
                        powerShellInstance.AddParameter("-ResultSize", "unlimited");
                        powerShellInstance.Runspace = remoteRunspace;
                        Collection<PSObject> results = powerShellInstance.Invoke();

                        //Retrieving Every Mailboxes From Exchange
                        dt.Columns.Add("Display Name");
                        // These columns use the same names and order as the table created in
                        // GetLastImportDate. The OleDb and SQLite inserts match them by name, and
                        // SqlBulkCopy matches them by position.
                        dt.Columns.Add("E-mail Address");
                        dt.Columns.Add("Distinguished Name");
                        dt.Columns.Add("Alias");
                        dt.Columns.Add("Identity");
                        dt.Columns.Add("ObjectType");
                        dt.Columns.Add("Recipient Type");
                        dt.Columns.Add("Session Index");
                        dt.Columns.Add("Current Date");
                        dt.Columns.Add("Context Login");

                        foreach (PSObject result in results)
                        {
                            // Cancellation is checked per mailbox. Once isCancelled is set or bgw
                            // has a pending cancel, the remaining results are passed over without
                            // adding rows, but the loop still runs to the end, and rows already
                            // added are still written below.
                            if (isCancelled == false)
                            {
                                if (!bgw.CancellationPending)
                                {
                                    // The mailbox with exactly this display name is left out. A
                                    // result with no DisplayName value throws here, and the catch
                                    // below ends the whole import with a log entry.
                                    if (result.Properties["DisplayName"].Value.ToString() == "Discovery Search Mailbox")
                                    { }
                                    else
                                    {
                                        DataRow dr = dt.NewRow();

                                        dr["Display Name"] = result.Properties["DisplayName"].Value.ToString();
                                        // PSObject property lookup ignores case, so
                                        // primarysmtpaddress finds the PrimarySmtpAddress
                                        // property.
                                        dr["E-mail Address"] = result.Properties["primarysmtpaddress"].Value.ToString();
                                        dr["Distinguished Name"] = result.Properties["DistinguishedName"].Value.ToString();
                                        dr["Alias"] = result.Properties["Alias"].Value.ToString();
                                        dr["Identity"] = result.Properties["Identity"].Value.ToString();
                                        // ObjectType and Recipient Type are stored as empty
                                        // strings, which the OleDb and SQLite inserts turn into
                                        // NULL.
                                        dr["ObjectType"] = "";
                                        dr["Recipient Type"] = "";
                                        // Every row of this run shares sessionIndex + 1, which the
                                        // readers afterwards select as the latest session.
                                        dr["Session Index"] = sessionIndex + 1;
                                        // importDate is formatted as MM/dd/yyyy HH:mm:ss in the
                                        // invariant culture. ConvertValueToDbType parses it back
                                        // with the same culture and returns it as yyyy-MM-dd
                                        // HH:mm:ss text, and since columns added by name are
                                        // string columns, that text is what gets stored.
                                        dr["Current Date"] = ConvertValueToDbType(importDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;

                                        dt.Rows.Add(dr);
                                        // Marks the row unchanged; the writes below take every row
                                        // in dt whatever its state.
                                        dt.AcceptChanges();
                                    }
                                }
                            }
                        }

                        // When no rows were gathered, nothing is written and exportTable stays
                        // empty, but the label still shows this run's time.
                        if (dt.Rows.Count > 0)
                        {
                            if (_obj.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection myConnection20 = (SqlConnection)_obj;
                                try
                                {
                                    // GetLastImportDate left the connection open, so Open normally
                                    // throws here and the error is ignored. The try only matters
                                    // if the connection was closed in between, and the same guard
                                    // appears in the other two backends.
                                    myConnection20.Open();
                                }
                                catch
                                { }

                                // Rows are sent in batches of 100, and a BulkCopyTimeout of 0
                                // removes the time limit. With no column mappings, SqlBulkCopy
                                // pairs dt's columns with the table's columns by ordinal, and
                                // every value is sent as a string for SQL Server to convert to the
                                // column type.
                                using (SqlBulkCopy bulkcopy = new SqlBulkCopy(myConnection20))
                                {
                                    bulkcopy.BatchSize = 100;
                                    bulkcopy.BulkCopyTimeout = 0;
                                    bulkcopy.DestinationTableName = _tableName;
                                    bulkcopy.WriteToServer(dt);
                                }
                                // Reloads so exportTable holds the rows just written as the
                                // highest session. GetRecordsFromSql closes the connection
                                // afterwards.
                                exportTable = GetRecordsFromSql(string.Format("[dbo].[{0}]", _tableName), myConnection20, "");
                            }
                            else if (_obj.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection odc = (OleDbConnection)_obj;
                                try
                                {
                                    odc.Open();
                                }
                                catch
                                { }

                                // Each row gets its own INSERT command and its own try, so a
                                // failing row is logged and the rest are still inserted.
                                foreach (DataRow row in dt.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();

                                        sb.Append(string.Format("INSERT INTO [{0}] ", _tableName));
                                        sb.Append("(");

                                        foreach (DataColumn col in dt.Columns)
                                        {
                                            try
                                            {
                                                // Column names are bracketed because they contain
                                                // spaces and hyphens, such as [E-mail Address].
                                                sb.Append(string.Format("[{0}], ", col.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "PerformSelectedOperation_Update", ex.Message);
                                            }
                                        }

                                        // Removes only the comma of the final ", " and leaves the
                                        // space, so "[Context Login], " becomes "[Context Login] "
                                        // before ")" is appended.
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");

                                        sb.Append(" VALUES (");

                                        foreach (DataColumn col in dt.Columns)
                                        {                                            
                                            // OLE DB binds ? placeholders by position, not by
                                            // name, so the parameters added below must follow the
                                            // same column order.
                                            sb.Append("?, ");
                                        }

                                        sb.Remove(sb.Length - 2, 1);


                                        string str_insertStatement = sb.Append(")").ToString();
                                        // Collapses doubled brackets, which appear only if a
                                        // column name already carried its own brackets.
                                        if (str_insertStatement.ToLower().Contains("[["))
                                        {
                                            str_insertStatement = str_insertStatement.Replace("[[", "[");
                                        }

                                        if (str_insertStatement.ToLower().Contains("]]"))
                                        {
                                            str_insertStatement = str_insertStatement.Replace("]]", "]");
                                        }

                                        OleDbCommand myCodeCommand = new OleDbCommand(str_insertStatement, odc);
                                        foreach (DataColumn col in dt.Columns)
                                        {
                                            string temp = row[col.ColumnName].ToString();
                                            // Every value is passed as its string text, and an
                                            // empty string becomes DBNull, so blank fields are
                                            // stored as NULL.
                                            myCodeCommand.Parameters.AddWithValue("?", temp == "" ? (object)DBNull.Value : temp);
                                        }

                                        int resultRun = myCodeCommand.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "PerformSelectedOperation_Update", ex.Message);
                                    }
                                }
                                // Reloads the highest session, which is now the one just inserted,
                                // and closes the connection.
                                exportTable = GetRecordsFromMdb(_tableName, odc, "");
                            }
                            else
                            {
                                SQLiteConnection databaseObject = (SQLiteConnection)_obj;
                                try
                                {
                                    databaseObject.Open();
                                }
                                catch
                                { }

                                // Uses the same per-row scheme as the OleDb branch, but with named
                                // parameters built from each column's Ordinal, so the statement
                                // text and the parameters match by name.
                                foreach (DataRow row in dt.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        sb.Append(string.Format("INSERT INTO [{0}] ", _tableName));
                                        sb.Append("(");
                                        foreach (DataColumn col in dt.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", col.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "PerformSelectedOperation_Update", ex.Message);
                                            }
                                        }

                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");

                                        sb.Append(" VALUES (");

                                        foreach (DataColumn col in dt.Columns)
                                        {
                                            // For ten columns this gives @p0 through @p9; [Session
                                            // Index], the eighth column, binds to @p7.
                                            sb.Append(string.Format("@p{0}, ", col.Ordinal));
                                        }

                                        sb.Remove(sb.Length - 2, 1);

                                        string str_insertStatement = sb.Append(")").ToString();
                                        if (str_insertStatement.ToLower().Contains("[["))
                                        {
                                            str_insertStatement = str_insertStatement.Replace("[[", "[");
                                        }

                                        if (str_insertStatement.ToLower().Contains("]]"))
                                        {
                                            str_insertStatement = str_insertStatement.Replace("]]", "]");
                                        }

                                        SQLiteCommand myCodeCommand = new SQLiteCommand(str_insertStatement, databaseObject);
                                        foreach (DataColumn col in dt.Columns)
                                        {
                                            string temp = row[col.ColumnName].ToString();
                                            myCodeCommand.Parameters.AddWithValue(string.Format("@p{0}", col.Ordinal), temp == "" ? (object)DBNull.Value : temp);
                                        }

                                        int resultRun = myCodeCommand.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "PerformSelectedOperation_Update", ex.Message);
                                    }
                                }
                                exportTable = GetRecordsFromMdb(_tableName, databaseObject, "");
                            }
                            // Only a pass through one of the write branches reaches here.
                            // lastImportDate becomes the time taken before the fetch, not the time
                            // the writes finished.
                            lastImportDate = importDate;
                            //Label Updation
                            if (this.InvokeRequired)
                            {
                                // it's on a different thread, so use Invoke
                                this.Invoke((MethodInvoker)delegate
                                {
                                    // This runs on the UI thread!
                                    lblLastimportdate.Text = lastImportDate.ToString();
                                });
                            }
                            else
                            {
                                // we're already on the UI thread; just assign
                                lblLastimportdate.Text = lastImportDate.ToString();
                            }
                        }
                        else
                        {
                            // Even with no rows gathered, the attempt time is shown as the last
                            // import date although nothing was stored.
                            lastImportDate = importDate;
                            if (this.InvokeRequired)
                            {
                                // it's on a different thread, so use Invoke
                                this.Invoke((MethodInvoker)delegate
                                {
                                    // This runs on the UI thread!
                                    lblLastimportdate.Text = lastImportDate.ToString();
                                });
                            }
                            else
                            {
                                // we're already on the UI thread; just assign
                                lblLastimportdate.Text = lastImportDate.ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Runspace, Get-Mailbox and write failures all end here. exportTable keeps
                        // whatever it held, and the list view below is still filled from it.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "EnumerateRecipients", ex.Message);
                    }
                    finally
                    {
                        try
                        {
                            // The runspace is local to this call, so it is always closed here.
                            // powerShellInstance is still disposed, and it is null if Open threw,
                            // in which case the error is logged.
                            if (remoteRunspace != null)
                            {
                                remoteRunspace.Close();
                                remoteRunspace.Dispose();
                                remoteRunspace = null;
                            }

                            powerShellInstance.Dispose();
                            powerShellInstance = null;
                            remoteCred = null;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "EnumerateRecipients", ex.Message);
                        }
                    }
                }

                // From here on the method runs whether or not an import took place, filling
                // lvAllObject from exportTable.
                int index = 1;
                lvAllObject.Items.Clear();
                foreach (DataRow row in exportTable.Rows)
                {
                    try
                    {
                        //Populate ListView Items
                        i = new ListViewItem(row[0].ToString());
                        // The first five table columns, in order, are Display Name, E-mail
                        // Address, Distinguished Name, Alias and Identity, as created in
                        // GetLastImportDate. btnFind_Click relies on Text being the display name
                        // and SubItems[1] being the e-mail address.
                        i.SubItems.Add(row[1].ToString());
                        i.SubItems.Add(row[2].ToString());
                        i.SubItems.Add(row[3].ToString());
                        i.SubItems.Add(row[4].ToString());
                        // i is a field rather than a local, but Invoke waits for the delegate, so
                        // each item is added before the next one replaces it.
                        if (this.InvokeRequired)
                        {
                            // it's on a different thread, so use Invoke
                            this.Invoke((MethodInvoker)delegate
                            {
                                // This runs on the UI thread!
                                lvAllObject.Items.Add(i);
                            });
                        }
                        else
                        {
                            // we're already on the UI thread; just assign
                            lvAllObject.Items.Add(i);
                        }
                        index = index + 1;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "enumeraterecipients", ex.Message);
                    }
                }
                // Clears the cancel flag once the list is filled, so a cancel requested during
                // this run does not carry into the next one.
                isCancelled = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "generatedata", ex.Message);
            }
        }

        /// <summary>
        /// Converts a value according to the .NET type name in columnType. Numbers and booleans
        /// come back as parsed values, dates as yyyy-MM-dd HH:mm:ss text, and most other types as
        /// text in single quotes. Null comes back as the matching SqlTypes null, except for
        /// TimeSpan, which gives TimeSpan.Zero. If a conversion throws, it is logged and the last
        /// value assigned is returned, which in most cases is the input unchanged.
        /// </summary>
        private object ConvertValueToDbType(object value, string columnType)
        {
            try
            {
                // Single quotes are doubled only for System.String columns, so it's becomes it''s,
                // and the default case then wraps it as 'it''s'.
                if (value != null && columnType == "System.String")
                {
                    if (value.ToString().Contains("'"))
                    {
                        value = value.ToString().Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "convertvaluetodbtype_singlequote", ex.Message);
            }
            // returnValue starts as the possibly escaped input, and that is what comes back when a
            // case's parse throws.
            object returnValue = value;
            try
            {
                switch (columnType)
                {
                    case "System.Int64":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Both thousands separators and decimal points are removed before
                            // parsing, so "1,234.5" parses as 12345. The same applies to the other
                            // integer cases here.
                            if (value.ToString().Contains(','))
                            {
                                value = value.ToString().Replace(",", "");
                            }

                            if (value.ToString().Contains('.'))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            returnValue = Int64.Parse(value.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // ASCII encoding turns any character above 127 into '?' before the hex
                            // text is made; "AB" becomes '4142'.
                            returnValue = System.Text.Encoding.ASCII.GetBytes(value.ToString());
                            // The bytes are written as hex digits, so the result is the quoted
                            // byte contents and not the type name.
                            returnValue = string.Format("'{0}'", BitConverter.ToString((byte[])returnValue).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // yes/no and 1/0 are mapped to true/false in any letter case. Any
                            // other text goes to Boolean.Parse, which accepts only true or false
                            // in any case and otherwise throws, so the input is returned.
                            if (value.ToString().ToLower() == "yes")
                            {
                                value = "true";
                            }
                            if (value.ToString().ToLower() == "no")
                            {
                                value = "false";
                            }
                            if (value.ToString().ToLower() == "1")
                            {
                                value = "true";
                            }
                            if (value.ToString().ToLower() == "0")
                            {
                                value = "false";
                            }
                            returnValue = Boolean.Parse(value.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (value != null)
                        {
                            // Convert.ToDateTime reads text with invariant rules, so MM/dd/yyyy
                            // HH:mm:ss is accepted. The result is unquoted yyyy-MM-dd HH:mm:ss
                            // text, and the string.Format call leaves it as it is.
                            returnValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            returnValue = string.Format("{0}", returnValue);
                        }
                        else
                        {
                            returnValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;
                    // Handled the same way as System.DateTime, including the SqlDateTime null.
                    case "System.DateTimeOffset":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            returnValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            returnValue = string.Format("{0}", returnValue);
                        }
                        break;
                    case "System.Decimal":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Commas are dropped as thousands separators but the decimal point is
                            // kept, and parsing is invariant, so "1,234.5" becomes 1234.5. Double
                            // below works the same way.
                            if (value.ToString().Contains(','))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            returnValue = Decimal.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(','))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            returnValue = Double.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(','))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains('.'))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            returnValue = Int32.Parse(value.ToString());
                        }
                        break;
                    case "System.Single":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Single is parsed with the current culture and returned as unquoted
                            // text, unlike Decimal and Double, which return numbers.
                            returnValue = Single.Parse(value.ToString());
                            returnValue = string.Format("{0}", returnValue);
                        }
                        break;
                    case "System.Int16":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(','))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains('.'))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            returnValue = Int16.Parse(value.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        if (value == null)
                        {
                            // A null TimeSpan gives TimeSpan.Zero rather than a SqlTypes null.
                            // Other values become quoted text, so "1:30" gives '01:30:00'.
                            returnValue = System.TimeSpan.Zero;
                        }
                        else
                        {
                            returnValue = TimeSpan.Parse(value.ToString());
                            returnValue = string.Format("'{0}'", returnValue);
                        }
                        break;
                    case "System.Byte":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            // Byte comes back quoted like the default case, so "7" gives '7'. A
                            // value outside 0 to 255 throws, and the input is returned.
                            returnValue = Byte.Parse(value.ToString());
                            returnValue = string.Format("'{0}'", returnValue);
                        }
                        break;
                    case "System.Guid":
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // Guid.Parse accepts the usual Guid text forms, and the result is
                            // rewritten in the hyphenated lowercase form inside quotes.
                            returnValue = Guid.Parse(value.ToString());
                            returnValue = string.Format("'{0}'", returnValue);
                        }
                        break;
                    default:
                        if (value == null)
                        {
                            returnValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            // Every other type name, System.String included, is returned as its
                            // text inside single quotes.
                            returnValue = value;
                            returnValue = string.Format("'{0}'", returnValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "ConvertValueToDbType", ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns every row whose Session Index equals the table's highest, that is, the most
        /// recent import. When rightString is not empty, it is appended as an extra AND condition.
        /// tableName is inserted as given, so callers pass it already bracketed or
        /// schema-qualified. An empty table gives no rows, because MAX yields NULL and IN (NULL)
        /// matches nothing. On failure the error is logged, this method does not close the
        /// connection, and dt is returned as it stands.
        /// </summary>
        private DataTable GetRecordsFromSql(string tableName, SqlConnection myTempConn, string rightString)
        {
            DataTable dt = new DataTable();
            string tempString = string.Empty;
            try
            {
                if (rightString != "")
                {
                    tempString = string.Format(" AND {0}", rightString);
                }

                string selectString = string.Empty;
                // For tableName [dbo].[T] and an empty rightString, this selects from [dbo].[T]
                // where the Session Index is in the MAX subquery over [dbo].[T], followed by a
                // trailing space.
                selectString = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, tempString);

                SqlCommand cmd = new SqlCommand(selectString, myTempConn);
                // A CommandTimeout of 0 lets the query run without a time limit; the other two
                // readers do the same.
                cmd.CommandTimeout = 0;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                // Because the connection is closed here, the next user has to reopen it;
                // GetLastImportDate and the write branches in ProcessController do so.
                myTempConn.Close();
                da.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "getRecordsFromSql", ex.Message);
            }

            return dt;
        }
        /// <summary>
        /// The same latest-session query as GetRecordsFromSql, with the same close after filling,
        /// for an OleDb connection.
        /// </summary>
        private DataTable GetRecordsFromMdb(string tableName, OleDbConnection myTempConn, string rightString)
        {
            DataTable dt = new DataTable();
            string tempString = string.Empty;
            try
            {
                if (rightString != "")
                {
                    tempString = string.Format(" AND {0}", rightString);
                }

                string selectString = string.Empty;
                selectString = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, tempString);

                OleDbCommand cmd = new OleDbCommand(selectString, myTempConn);
                cmd.CommandTimeout = 0;

                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                da.Fill(dt);
                myTempConn.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "getRecordsFromMdb", ex.Message);
            }

            return dt;
        }
        /// <summary>
        /// The SQLite overload of the same reader, picked by overload resolution from the
        /// connection type. The query text is identical.
        /// </summary>
        private DataTable GetRecordsFromMdb(string tableName, SQLiteConnection myTempConn, string rightString)
        {
            DataTable dt = new DataTable();
            string tempString = string.Empty;
            try
            {
                if (rightString != "")
                {
                    tempString = string.Format(" AND {0}", rightString);
                }

                string selectString = string.Empty;
                selectString = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, tempString);

                SQLiteCommand cmd = new SQLiteCommand(selectString, myTempConn);
                cmd.CommandTimeout = 0;

                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                da.Fill(dt);
                myTempConn.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "getRecordsFromMdb", ex.Message);
            }

            return dt;
        }

        /// <summary>
        /// Reports whether the machine has a default proxy with an address.
        /// WebProxy.GetDefaultProxy reads the Internet Explorer proxy settings; with none set,
        /// Address is null, the property access throws, and the catch turns that into false.
        /// </summary>
        private bool CheckProxyDetails()
        {
            bool proxySet = false;
            try
            {
                WebProxy wp = WebProxy.GetDefaultProxy();
                if (wp.Address.AbsoluteUri != string.Empty)
                {
                    proxySet = true;
                }
            }
            catch (Exception)
            {
                proxySet = false;
            }
            return proxySet;
        }

        /// <summary>
        /// Starts a refresh only when neither bgw nor bw_ppp_genarate_data is running; otherwise
        /// the click does nothing. It empties exportTable and the list view, shows the processing
        /// panel with a marquee bar, disables the buttons, and starts bw_remove_contact in the
        /// background.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                if (!(bgw.IsBusy || bw_ppp_genarate_data.IsBusy))
                {
                    pnlProcessing.Visible = true;
                    exportTable.Rows.Clear();
                    lvAllObject.Items.Clear();
                    pgbar.Style = ProgressBarStyle.Marquee;
                    DisableControls();
                    bw_remove_contact.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "btnRefresh_Click", ex.Message);
            }
        }

        /// <summary>
        /// Re-enables the five action buttons. btnFind, which DisableControls turns off, is not
        /// touched here.
        /// </summary>
        private void EnableControls()
        {
            btnclose.Enabled = true;
            btnAddAll.Enabled = true;
            btnAdd.Enabled = true;
            btnselection.Enabled = true;
            btnRefresh.Enabled = true;
        }


        /// <summary>
        /// Turns off the same five buttons plus btnFind while work runs. It sets control properties
        /// directly, so it must be called on the UI thread, as btnRefresh_Click does.
        /// </summary>
        private void DisableControls()
        {
            btnclose.Enabled = false;
            btnAddAll.Enabled = false;
            btnAdd.Enabled = false;
            btnselection.Enabled = false;
            btnRefresh.Enabled = false;
            btnFind.Enabled = false;
        }

        /// <summary>
        /// Highlights the list items whose display name or e-mail address contains the search text,
        /// ignoring case. Every pass first resets all items to transparent, so earlier highlights
        /// are cleared. An empty or blank search only clears the highlights, and because nothing is
        /// collected it also shows the No object found message.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            try
            {
                List<ListViewItem> foundObjects = new List<ListViewItem>();
                string gFind = txtGlobalSearch.Text.Trim().ToLower();
                foreach (ListViewItem item in lvAllObject.Items)
                {
                    try
                    {
                        item.BackColor = Color.Transparent;
                        if (gFind != "")
                        {
                            // Text is the display name and SubItems[1] is the e-mail address, as
                            // filled by ProcessController. The else if adds an item only once even
                            // when both match.
                            if (item.Text.ToLower().Contains(gFind))
                            {
                                foundObjects.Add(item);
                            }
                            else if (item.SubItems[1].Text.ToLower().Contains(gFind))
                            {
                                foundObjects.Add(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "btnFind_Click", ex.Message);
                    }
                }

                if (gFind != "")
                {
                    foreach (ListViewItem item in foundObjects)
                    {
                        try
                        {
                            item.BackColor = Color.LightBlue;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "btnFind_Click", ex.Message);
                        }
                    }
                }

                if (foundObjects.Count == 0)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_errLogPath, "btnFind_Click", ex.Message);
            }
        }
    }
}
