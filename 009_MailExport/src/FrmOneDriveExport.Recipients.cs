/*
 * Keeps a per-session table of the tenant's users in whichever database the form is connected to
 * (OLE DB, SQL Server or SQLite), picking the provider from the connection's type name each time.
 * CreateRecipientTable makes sure the table exists and reads the highest stored session index into
 * sessionIndex. LoadRecipients reads the rows of that latest session into recipientRecords and
 * hands over to EnumerateRecipients. If nothing is stored, EnumerateRecipients runs Get-User over
 * a remote PowerShell runspace, saves the users as session sessionIndex + 1 and re-reads them,
 * then fills lvw_users with every row that is not a group. Because new rows are numbered from
 * sessionIndex, CreateRecipientTable has to run before EnumerateRecipients for the saved batch to
 * be the one the readers return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Management.Automation.Runspaces;
using System.IO;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Data;
using System.Reflection;
using System.ComponentModel;
using System.Management.Automation;
using System.Runtime.InteropServices;
using Pelvera.Office.Application.Logging;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;
using System.Security;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Win32;
using System.Security.Principal;
using MailSuite.Support;
using System.Security.Cryptography;
using Microsoft.VisualBasic.FileIO;
using System.Collections.ObjectModel;
using System.Globalization;
namespace MailExport
{
    /// <summary>
    /// Form that lists the tenant's users for the OneDrive export.
    /// </summary>
    public partial class FrmOneDriveExport : System.Windows.Forms.Form
    {
        #region Generate Data

        #region Recipient Data

        /// <summary>
        /// Creates the recipient table if it does not exist and reads its latest session index.
        /// </summary>
        /// <param name="currentFolder">The table name</param>
        private void CreateRecipientTable(string currentFolder)
        {

            // Any failure here, whether a cast, the schema read or the CREATE statement, is logged
            // and swallowed, and sessionIndex keeps whatever value it already had.
            try
            {

                // The connection's ToString text includes its class name, so the lower-cased text
                // tells the three providers apart; any connection that is neither OLE DB nor SQL
                // Server falls through to the SQLite branch and is cast there.
                if (dbConnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection mdb = (OleDbConnection)dbConnection;
                    // The OLE DB "Tables" schema takes four restrictions (catalog, schema, table
                    // name, table type); only the type is set, so views and system tables are left
                    // out of the list.
                    string[] restrictions = { null, null, null, "TABLE" };

                    DataTable schemaTable = mdb.GetSchema("Tables", restrictions);

                    List<string> tables = new List<string>();
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        try
                        {
                            // Column 2 of the Tables schema row is the table name; a row that
                            // cannot be read is logged and skipped, and the loop goes on with the
                            // rest.
                            tables.Add(row.ItemArray[2].ToString());
                        }

                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                        }

                    }
                    // List.Contains compares names exactly, including case.
                    if (!tables.Contains(currentFolder))
                    {
                        // The ten columns and their order match the DataTable that
                        // EnumerateRecipients builds, and the list fill reads columns 0 to 5 by
                        // position, so the order here matters.
                        string mkFolderIfNotExistStatement = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", currentFolder);

                        using (OleDbCommand mkfolderifnotcommand = new OleDbCommand(mkFolderIfNotExistStatement, mdb))
                        {
                            mkfolderifnotcommand.ExecuteNonQuery();
                        }
                    }

                    // Picks the newest session; with stored indexes 1, 2 and 3 the result is 3,
                    // and on an empty table MAX yields a database null.
                    string sqlselmax = string.Format("SELECT Max([Session Index]) FROM [{0}]", currentFolder);

                    using (OleDbCommand selmaxcmd = new OleDbCommand(sqlselmax, mdb))
                    {
                        try
                        {
                            // The unboxing cast needs a 32-bit integer; a database null from an
                            // empty table throws, the error is logged, and sessionIndex stays
                            // unchanged.
                            sessionIndex = (int)selmaxcmd.ExecuteScalar();
                        }

                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                        }
                    }
                }


                else if (dbConnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection mdf = (SqlConnection)dbConnection;

                    // The existence test and the CREATE run as one batch, so an existing table is
                    // left as it is; both placeholders receive currentFolder.
                    string mkFolderIfNotExistStatement = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", currentFolder, currentFolder);

                    using (SqlCommand mkfolderifnotcommand = new SqlCommand(mkFolderIfNotExistStatement, mdf))
                    {
                        mkfolderifnotcommand.ExecuteNonQuery();
                    }

                    // The name is qualified with the dbo schema, the same way LoadRecipients
                    // addresses this table.
                    string sqlselmax = string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", currentFolder);

                    using (SqlCommand selmaxcmd = new SqlCommand(sqlselmax, mdf))
                    {
                        try
                        {
                            // Unlike the OLE DB branch, a failed read (for example a null MAX on
                            // an empty table) is ignored here without logging.
                            sessionIndex = (int)selmaxcmd.ExecuteScalar();
                        }

                        catch { }
                    }

                }

                else
                {
                    SQLiteConnection mdb = (SQLiteConnection)dbConnection;

                    // SQLite's IF NOT EXISTS clause replaces the separate existence check; only
                    // the second placeholder appears in the text.
                    string mkFolderIfNotExistStatement = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", currentFolder, currentFolder);

                    using (SQLiteCommand mkfolderifnotcommand = new SQLiteCommand(mkFolderIfNotExistStatement, mdb))
                    {
                        mkfolderifnotcommand.ExecuteNonQuery();
                    }


                    string sqlselmax = string.Format("SELECT Max([Session Index]) FROM [{0}]", currentFolder);

                    using (SQLiteCommand selmaxcmd = new SQLiteCommand(sqlselmax, mdb))
                    {
                        try
                        {
                            // The scalar goes through text and int.Parse rather than a cast, so
                            // whatever integer type the SQLite provider returns is accepted; an
                            // empty table gives a null whose text is empty, the parse throws and
                            // the catch ignores it.
                            sessionIndex = int.Parse(selmaxcmd.ExecuteScalar().ToString());
                        }

                        catch { }
                    }

                }
            }

            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);

            }

        }


        /// <summary>
        /// Loads the recipients of the latest session from the database and fills the list.
        /// </summary>
        private void LoadRecipients()
        {

            // Any failure while reading or listing is logged and the list is left as it stands.
            try
            {

                // getting datatable from database.
                if (dbConnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)dbConnection;
                    // Each reader returns only the rows of the highest session index, and an empty
                    // table if the read fails; either way an empty result makes
                    // EnumerateRecipients fetch the users from the online service.
                    recipientRecords = GetRecordsFromSql(string.Format("[dbo].[{0}]", recipientTableName), sqlConnection, "");
                }


                else if (dbConnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection mdbConnection = (OleDbConnection)dbConnection;

                    recipientRecords = GetRecordsFromMdb(string.Format("[{0}]", recipientTableName), mdbConnection, "");
                }

                else
                {
                    SQLiteConnection mdbConnection = (SQLiteConnection)dbConnection;
                    recipientRecords = GetRecordsFromMdbsqlite(string.Format("[{0}]", recipientTableName), mdbConnection, "");
                }

                // EnumerateRecipients chooses between the stored rows and an online fetch by
                // looking at recipientRecords.Rows.Count.
                EnumerateRecipients();
            }

            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("enumeraterecipients", "EnumerateRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Enumerate Recipients
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {

                // The readers always return the latest session, so the count is zero only when the
                // table holds no rows or the read failed; stored users are reused in every other
                // case, and no new session is written.
                if (recipientRecords.Rows.Count == 0)
                {
                    DataTable impgetValueDT = new DataTable();

                    // PSCredential needs the password as a SecureString, so the stored plain-text
                    // password is copied into one character by character.
                    SecureString securePwd = new SecureString();
                    string p = onlinePassword;
                    foreach (char c in p)
                    {
                        securePwd.AppendChar(c);
                    }

                    PSCredential credential = new PSCredential(onlineUsername, securePwd);
                    // Taken once, so every row written in this run shares the same Current Date.
                    DateTime dt = DateTime.Now;



                    PowerShell PowerShellInstance = null;
                    Runspace runspace = null;

                    try
                    {

                        // Connection settings for the remote Exchange Online PowerShell endpoint,
                        // built from the credential assembled above.
                        WSManConnectionInfo ConnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);

                        string ExchangeServiceURL = "https://outlook.office365.com/powershell-liveid/";


                        // Two connection paths: without MFA a fresh runspace is opened for this
                        // call and closed again in the finally block; with MFA one runspace is
                        // kept in Valuestore.RegularRunspace and shared between calls.
                        if (!MailSuite.Support.Valuestore.UseMFA)
                        {
                            MailSuite.Support.Common.OpenRunspace(onlineUsername, onlinePassword, ExchangeServiceURL, out runspace, ConnectionInfo, "");
                            // If the helper hands back a closed runspace, it is opened here before
                            // the command is attached to it.
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed) runspace.Open();
                        }
                        else
                        {
                            String stro = String.Empty;

                            if (MailSuite.Support.Valuestore.RegularRunspace == null)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref stro, out runspace, "");
                                MailSuite.Support.Valuestore.RegularRunspace = runspace;
                            }
                            else
                            {
                                runspace = MailSuite.Support.Valuestore.RegularRunspace;

                                // Only the Closed state triggers a reconnect; a cached runspace in
                                // any other state is used as it is.
                                if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                {
                                    MailSuite.Support.Common.ConnectToMFA(ref stro, out runspace, "");
                                    MailSuite.Support.Valuestore.RegularRunspace = runspace;
                                }
                            }
                        }

                        // ResultSize "unlimited" makes Get-User return every user instead of
                        // stopping at the cmdlet's default cap.
                        PowerShellInstance = PowerShell.Create().AddCommand("Get-User");
                        PowerShellInstance.AddParameter("-ResultSize", "unlimited");
                        PowerShellInstance.Runspace = runspace;


                        // Invoke is synchronous and blocks this worker thread until the whole user
                        // list has arrived.
                        Collection<PSObject> PSOutput = PowerShellInstance.Invoke();
                        // These columns take the default DataColumn type of String, so later every
                        // value reaches ConvertValueToDBType as "System.String" and is written as
                        // a quoted text literal.
                        impgetValueDT.Columns.Add("Display Name");
                        impgetValueDT.Columns.Add("E-mail Address");
                        impgetValueDT.Columns.Add("Distinguished Name");
                        impgetValueDT.Columns.Add("Alias");
                        impgetValueDT.Columns.Add("Identity");
                        impgetValueDT.Columns.Add("ObjectType");
                        impgetValueDT.Columns.Add("Recipient Type");
                        impgetValueDT.Columns.Add("Session Index");
                        impgetValueDT.Columns.Add("Current Date");
                        impgetValueDT.Columns.Add("Context Login");

                        {
                            // Results are sorted by display name, so the rows are stored, and
                            // later listed, in alphabetical order.
                            foreach (PSObject outputItem in from output in PSOutput
                                                            orderby ((PSMemberInfo)output.Properties["DisplayName"]).Value.ToString()
                                                            select output)
                            {
                                {
                                    // Cancellation is checked once per user: after a cancel the
                                    // remaining users are skipped, but the loop still runs to its
                                    // end and the rows collected so far are saved.
                                    if (!checkloadlists_bkGrndProcess.CancellationPending)
                                    {
                                        string displayname = (((PSMemberInfo)outputItem.Properties["DisplayName"]).Value).ToString();
                                        // A user with this exact display name is left out of the
                                        // table.
                                        if (displayname != "Discovery Search Mailbox")
                                        {
                                            DataRow newRow2 = impgetValueDT.NewRow();

                                            newRow2["Display Name"] = ((PSMemberInfo)outputItem.Properties["DisplayName"]).Value.ToString();
                                            // The e-mail column takes the user principal name;
                                            // Distinguished Name, Alias and Recipient Type are
                                            // left empty, and ObjectType is fixed to "user", so
                                            // the later GROUP filter never drops these rows.
                                            newRow2["E-mail Address"] = ((PSMemberInfo)outputItem.Properties["UserPrincipalName"]).Value.ToString();
                                            newRow2["Distinguished Name"] = "";
                                            newRow2["Alias"] = "";
                                            newRow2["Identity"] = ((PSMemberInfo)outputItem.Properties["Identity"]).Value.ToString();
                                            newRow2["ObjectType"] = "user";
                                            newRow2["Recipient Type"] = "";

                                            // If CreateRecipientTable read 3, these rows get 4,
                                            // and because the readers select MAX([Session Index]),
                                            // exactly this batch is what gets read back.
                                            newRow2["Session Index"] = sessionIndex + 1;
                                            // The timestamp is written in an invariant pattern so
                                            // that ConvertValueToDBType can parse it whatever the
                                            // machine's culture, and the cell receives the
                                            // "yyyy-MM-dd HH:mm:ss" text it returns.
                                            newRow2["Current Date"] = ConvertValueToDBType(dt.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                                            newRow2["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;

                                            impgetValueDT.Rows.Add(newRow2);
                                            impgetValueDT.AcceptChanges();
                                        }
                                    }
                                }
                            }

                            // If no users were collected, nothing is written, recipientRecords
                            // stays empty and the list below remains empty.
                            if (impgetValueDT.Rows.Count > 0)
                            {

                                if (dbConnection.ToString().ToLower().Contains("sqlconnection"))
                                {
                                    SqlConnection sqlConnection = (SqlConnection)dbConnection;

                                    try
                                    {
                                        // The readers close the connection after filling, so it is
                                        // normally closed at this point; if it is already open,
                                        // Open throws and the error is ignored.
                                        sqlConnection.Open();
                                    }

                                    catch { }

                                    // With no column mappings, SqlBulkCopy matches columns by
                                    // position, so the DataTable's column order must match the
                                    // table's; the server converts the text values into the int
                                    // and datetime columns, 100 rows go per batch, and a timeout
                                    // of 0 means no time limit.
                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnection))
                                    {
                                        bulkCopy.BatchSize = 100;
                                        bulkCopy.BulkCopyTimeout = 0;
                                        bulkCopy.DestinationTableName = recipientTableName;
                                        bulkCopy.WriteToServer(impgetValueDT);
                                    }

                                    // Re-reading gives recipientRecords the stored rows in the
                                    // table's own column types, limited to the session just
                                    // written.
                                    recipientRecords = GetRecordsFromSql(string.Format("[dbo].[{0}]", recipientTableName), sqlConnection, "");

                                }
                                else if (dbConnection.ToString().ToLower().Contains("oledbconnection"))
                                {
                                    OleDbConnection mdbConnection = (OleDbConnection)dbConnection;

                                    try
                                    {
                                        mdbConnection.Open();
                                    }

                                    catch { }

                                    // Access has no bulk copy here, so each row becomes its own
                                    // INSERT statement built as text; a row that fails is logged
                                    // and the remaining rows are still tried.
                                    foreach (DataRow row in impgetValueDT.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder strInsert = new StringBuilder();
                                            strInsert.Append(string.Format("INSERT INTO [{0}] ", recipientTableName));
                                            strInsert.Append("(");

                                            foreach (DataColumn col in impgetValueDT.Columns)
                                            {
                                                try
                                                {
                                                    strInsert.Append(string.Format("[{0}], ", col.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                                }
                                            }

                                            // Removing one character at Length - 2 drops the
                                            // trailing comma but keeps its space, so "[Identity],
                                            // " becomes "[Identity] " before ")" is appended.
                                            strInsert.Remove(strInsert.Length - 2, 1);
                                            strInsert.Append(")");
                                            strInsert.Append(" VALUES (");

                                            foreach (DataColumn col in impgetValueDT.Columns)
                                            {
                                                // An empty cell becomes null, for which
                                                // ConvertValueToDBType returns SqlString.Null; its
                                                // text form "Null" is then written unquoted, so an
                                                // empty Alias is stored as a database NULL.
                                                string strval = row[col.ColumnName].ToString();

                                                if (strval == "")
                                                {
                                                    strval = null;
                                                }

                                                object item = ConvertValueToDBType(strval, col.DataType.FullName);

                                                // Values arrive already formatted as SQL literals,
                                                // for example "O'Brien" becomes 'O''Brien', so they
                                                // are appended without further quoting.
                                                strInsert.Append(string.Format("{0}, ", item));
                                            }

                                            strInsert.Remove(strInsert.Length - 2, 1);

                                            string finalQuery = strInsert.Append(")").ToString();

                                            // This replacement runs over the whole statement text,
                                            // quoted values included.
                                            if (finalQuery.ToLower().Contains("[["))
                                            {
                                                finalQuery = finalQuery.Replace("[[", "[");
                                            }
                                            if (finalQuery.ToLower().Contains("]]"))
                                            {
                                                finalQuery = finalQuery.Replace("]]", "]");
                                            }

                                            OleDbCommand insCommand = new OleDbCommand(finalQuery, mdbConnection);
                                            int insCommandResult = insCommand.ExecuteNonQuery();

                                        }
                                        catch (Exception ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);

                                        }
                                    }

                                    // Reloads the latest session from the Access table so that the
                                    // list below shows the stored rows.
                                    recipientRecords = GetRecordsFromMdb(recipientTableName, mdbConnection, "");

                                }

                                else
                                {
                                    SQLiteConnection mdbConnection = (SQLiteConnection)dbConnection;

                                    try
                                    {
                                        mdbConnection.Open();
                                    }

                                    catch { }

                                    // The same row-by-row INSERT building as the Access branch,
                                    // run through the SQLite provider; a failing row is logged and
                                    // skipped.
                                    foreach (DataRow row in impgetValueDT.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder strInsert = new StringBuilder();
                                            strInsert.Append(string.Format("INSERT INTO [{0}] ", recipientTableName));
                                            strInsert.Append("(");

                                            foreach (DataColumn col in impgetValueDT.Columns)
                                            {
                                                try
                                                {
                                                    strInsert.Append(string.Format("[{0}], ", col.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                                }
                                            }

                                            // Drops the last comma but keeps its space, exactly as
                                            // in the Access branch.
                                            strInsert.Remove(strInsert.Length - 2, 1);
                                            strInsert.Append(")");
                                            strInsert.Append(" VALUES (");

                                            foreach (DataColumn col in impgetValueDT.Columns)
                                            {
                                                // Empty cells become null here as well, so they are
                                                // written as an unquoted Null literal.
                                                string strval = row[col.ColumnName].ToString();

                                                if (strval == "")
                                                {
                                                    strval = null;
                                                }

                                                object item = ConvertValueToDBType(strval, col.DataType.FullName);

                                                strInsert.Append(string.Format("{0}, ", item));
                                            }

                                            strInsert.Remove(strInsert.Length - 2, 1);

                                            string finalQuery = strInsert.Append(")").ToString();

                                            if (finalQuery.ToLower().Contains("[["))
                                            {
                                                finalQuery = finalQuery.Replace("[[", "[");
                                            }
                                            if (finalQuery.ToLower().Contains("]]"))
                                            {
                                                finalQuery = finalQuery.Replace("]]", "]");
                                            }

                                            SQLiteCommand insCommand = new SQLiteCommand(finalQuery, mdbConnection);
                                            int insCommandResult = insCommand.ExecuteNonQuery();

                                        }
                                        catch (Exception ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);

                                        }
                                    }

                                    // Reloads the latest session from the SQLite table for the
                                    // list below.
                                    recipientRecords = GetRecordsFromMdbsqlite(recipientTableName, mdbConnection, "");

                                }
                            }

                        }

                    }

                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "EnumerateRecipients", ex.Message);
                    }
                    finally
                    {
                        // Only the non-MFA runspace is closed and disposed; the MFA runspace stays
                        // open in Valuestore.RegularRunspace for the next call, and any error
                        // during cleanup is logged.
                        try
                        {
                            if (!MailSuite.Support.Valuestore.UseMFA)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                            }

                            PowerShellInstance.Dispose();
                            PowerShellInstance = null;

                            credential = null;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "EnumerateRecipients", ex.Message);
                        }
                    }

                }

                int count = 1;

                // This runs both for rows already stored and for rows that were just fetched;
                // columns are read by position: 0 display name, 1 e-mail, 2 distinguished name, 3
                // alias, 4 identity, 5 object type.
                foreach (DataRow sourcefolderval in recipientRecords.Rows)
                {
                    try
                    {

                        // Rows whose object type is GROUP, in any letter case, are not listed.
                        if (sourcefolderval[5].ToString().ToUpper()!="GROUP")
                        {
                        recipientItem = new ListViewItem(sourcefolderval[0].ToString());
                        // The sub-items go in a different order from the table: e-mail, object
                        // type, distinguished name, alias, identity, all but the e-mail
                        // upper-cased.
                        recipientItem.SubItems.Add(sourcefolderval[1].ToString());
                        recipientItem.SubItems.Add(sourcefolderval[5].ToString().ToUpper());
                        recipientItem.SubItems.Add(sourcefolderval[2].ToString().ToUpper());
                        recipientItem.SubItems.Add(sourcefolderval[3].ToString().ToUpper());
                        recipientItem.SubItems.Add(sourcefolderval[4].ToString().ToUpper());
                        // The method runs on the background worker's thread, so the ListView is
                        // updated through Invoke; because Invoke waits for the UI thread, the
                        // shared recipientItem field is added before the next row overwrites it.
                        if (InvokeRequired)
                        {
                            Invoke(new MethodInvoker(() =>
                            {
                                lvw_users.Items.Add(recipientItem);
                            }));
                        }
                        else
                        {
                            lvw_users.Items.Add(recipientItem);
                        }

                        count++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog()", "enumeraterecipients", ex.Message);
                    }
                }

                // Selects and focuses the first list entry when there is one; any failure here is
                // ignored.
                try
                {
                    if (InvokeRequired)
                    {
                        Invoke(new MethodInvoker(() =>
                        {

                            if (lvw_users.Items.Count > 0)
                            {
                                lvw_users.Items[0].Selected = true;
                                lvw_users.Select();

                            }
                        }));
                    }
                    else
                    {
                        if (lvw_users.Items.Count > 0)
                        {
                            lvw_users.Items[0].Selected = true;
                            lvw_users.Select();

                        }

                    }
                }
                catch { }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "generatedata", ex.Message);
            }


        }
        /// <summary>
        /// Get records from sql.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="mdbConnection">The SQL connection.</param>
        /// <param name="whereClause">The where clause.</param>
        /// <returns></returns>
        private DataTable GetRecordsFromSql(string tableName, SqlConnection mdbConnection, string whereClause)
        {
            // On failure the table that is returned is empty, which EnumerateRecipients treats as
            // "nothing stored".
            DataTable dataTable = new DataTable();
            string whereClauseStr = string.Empty;

            try
            {
                // An optional extra condition is joined with AND; for example "[Alias] = 'x'"
                // becomes " AND [Alias] = 'x'" after the session filter.
                if (whereClause != "")
                {
                    whereClauseStr = string.Format(" AND {0}", whereClause);
                }

                string fetchRecords = string.Empty;

                // The table name goes into the text as given, so callers pass it already bracketed
                // or schema-qualified; the subquery limits the result to the highest session
                // index.
                fetchRecords = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, whereClauseStr);

                SqlCommand cmdFetchRecords = new SqlCommand(fetchRecords, mdbConnection);
                // A timeout of 0 lets the query run without a time limit.
                cmdFetchRecords.CommandTimeout = 0;
                SqlDataAdapter adapter = new SqlDataAdapter(cmdFetchRecords);
                adapter.Fill(dataTable);
                // The connection is closed after every read, whatever state it was in before, so a
                // caller that writes afterwards has to open it again.
                mdbConnection.Close();
                adapter.Dispose();
            }

            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message);
            }
            return dataTable;
        }
        /// <summary>
        /// Get records from mdb.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="mdbConnection">The MDB connection.</param>
        /// <param name="whereClause">The where clause.</param>
        /// <returns></returns>
        private DataTable GetRecordsFromMdb(string tableName, OleDbConnection mdbConnection, string whereClause)
        {
            // Returns an empty table when the read fails, just like the SQL Server reader.
            DataTable dataTable = new DataTable();
            string whereClauseStr = string.Empty;

            try
            {
                if (whereClause != "")
                {
                    // The optional condition is appended after the session filter with AND.
                    whereClauseStr = string.Format(" AND {0}", whereClause);
                }

                string fetchRecords = string.Empty;

                // Same latest-session query as the SQL Server reader; the name is used exactly as
                // the caller passes it.
                fetchRecords = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, whereClauseStr);

                OleDbCommand cmdFetchRecords = new OleDbCommand(fetchRecords, mdbConnection);
                cmdFetchRecords.CommandTimeout = 0;
                OleDbDataAdapter adapter = new OleDbDataAdapter(cmdFetchRecords);
                adapter.Fill(dataTable);
                // Closes the connection after reading, so later writes reopen it.
                mdbConnection.Close();
            }

            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message);
            }
            return dataTable;

        }
        /// <summary>
        /// Get records from SQLite.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="mdbConnection">The SQLite connection.</param>
        /// <param name="whereClause">The where clause.</param>
        /// <returns></returns>
        private DataTable GetRecordsFromMdbsqlite(string tableName, SQLiteConnection mdbConnection, string whereClause)
        {
            // Returns an empty table when the read fails.
            DataTable dataTable = new DataTable();
            string whereClauseStr = string.Empty;

            try
            {
                if (whereClause != "")
                {
                    // The optional condition is appended after the session filter with AND.
                    whereClauseStr = string.Format(" AND {0}", whereClause);
                }

                string fetchRecords = string.Empty;

                // COLLATE NOCASE comes last, after the optional condition; with a condition such
                // as "[Alias] = 'x'" it makes that comparison ignore case.
                fetchRecords = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", tableName, whereClauseStr);

                SQLiteCommand cmdFetchRecords = new SQLiteCommand(fetchRecords, mdbConnection);
                cmdFetchRecords.CommandTimeout = 0;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmdFetchRecords);
                adapter.Fill(dataTable);
                // Closes the connection after reading, like the other two readers.
                mdbConnection.Close();
            }

            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message);
            }
            return dataTable;

        }


        /// <summary>
        /// Function to format the value based on sql requirements.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="columnType">Type of the column.</param>
        /// <returns></returns>
        private object ConvertValueToDBType(object value, string columnType)
        {
            // Formats one value as text to paste into an INSERT statement, according to the CLR
            // type name of its column; a null value gives the matching SqlTypes null, whose text
            // form is "Null". If parsing fails, the error is logged and the value is returned as
            // it was at that point.
            try
            {
                // Single quotes are doubled only for string-typed columns, so "O'Neil" becomes
                // "O''Neil", and the default case later wraps it as 'O''Neil'.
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
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "convertvaluetodbtype_singlequote", ex.Message);
            }

            object returnedValue = value;

            try
            {
                switch (columnType)
                {
                    case "System.Int64":
                        if (value == null)
                        {
                            returnedValue = SqlInt64.Null;
                        }
                        else
                        {
                            // Thousands separators are removed before parsing, so "1,234" gives
                            // 1234.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }

                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }

                            returnedValue = Int64.Parse(value.ToString());
                        }

                        break;


                    case "System.Byte[]":
                        if (value == null)
                        {
                            returnedValue = SqlBytes.Null;
                        }
                        else
                        {
                            // The text is encoded as ASCII bytes and written as a quoted hex
                            // string, so "AB" becomes '4142'.
                            returnedValue = Encoding.ASCII.GetBytes(value.ToString());
                            returnedValue = string.Format("'{0}'", BitConverter.ToString((byte[])returnedValue).Replace("-", ""));
                        }

                        break;
                    case "System.Boolean":
                        if (value == null)
                        {
                            returnedValue = SqlBoolean.Null;
                        }
                        else
                        {
                            // yes, no, 1 and 0 (in any letter case) are mapped to true or false
                            // before bool.Parse; any other text that is not true or false makes
                            // the parse throw, and the original value is returned.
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

                            returnedValue = bool.Parse(value.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (value != null)
                        {
                            // Parsed with the invariant culture and written unquoted as
                            // "yyyy-MM-dd HH:mm:ss"; EnumerateRecipients stores this text in a
                            // string column, and that column quotes it later during the insert.
                            returnedValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            returnedValue = string.Format("{0}", returnedValue);
                        }
                        else
                        {
                            returnedValue = SqlDateTime.Null;
                        }
                        break;

                    case "System.DateTimeOffset":
                        if (value == null)
                        {
                            returnedValue = SqlDateTime.Null;
                        }
                        else
                        {
                            // DateTimeOffset values are formatted exactly like DateTime values,
                            // and their null is also a SqlDateTime null.
                            returnedValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            returnedValue = string.Format("{0}", returnedValue);
                        }
                        break;

                    case "System.Decimal":
                        if (value == null)
                        {
                            returnedValue = SqlDecimal.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }

                            // Commas are removed and the rest is parsed with the invariant
                            // culture, so "1,234.50" gives 1234.50.
                            returnedValue = decimal.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double":
                        if (value == null)
                        {
                            returnedValue = SqlDouble.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }

                            // Handled like Decimal: commas are removed and the value is parsed
                            // with the invariant culture.
                            returnedValue = double.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Int32":
                        if (value == null)
                        {
                            returnedValue = SqlInt32.Null;
                        }
                        else
                        {
                            // Thousands separators are removed before the Int32 parse, as in the
                            // Int64 case.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }

                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }

                            returnedValue = Int32.Parse(value.ToString());
                        }
                        break;

                    case "System.Single":
                        if (value == null)
                        {
                            returnedValue = SqlSingle.Null;
                        }
                        else
                        {
                            // Parsed and turned back into text with the current culture, and left
                            // unquoted.
                            returnedValue = float.Parse(value.ToString());
                            returnedValue = string.Format("{0}", returnedValue);
                        }
                        break;

                    case "System.Int16":
                        if (value == null)
                        {
                            returnedValue = SqlInt16.Null;
                        }
                        else
                        {
                            // Thousands separators are removed before the Int16 parse, as in the
                            // other integer cases.
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }

                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }

                            returnedValue = Int16.Parse(value.ToString());
                        }
                        break;

                    case "System.TimeSpan":
                        if (value == null)
                        {
                            // A missing TimeSpan gives TimeSpan.Zero rather than a null; a present
                            // one is quoted, so "01:30:00" becomes '01:30:00'.
                            returnedValue = TimeSpan.Zero;
                        }
                        else
                        {
                            returnedValue = TimeSpan.Parse(value.ToString());
                            returnedValue = string.Format("'{0}'", returnedValue);
                        }
                        break;

                    case "System.Byte":
                        if (value == null)
                        {
                            returnedValue = SqlByte.Null;
                        }
                        else
                        {
                            // The byte is checked by parsing and then written quoted, so "7"
                            // becomes '7'.
                            returnedValue = byte.Parse(value.ToString());
                            returnedValue = string.Format("'{0}'", returnedValue);
                        }
                        break;

                    case "System.Guid":
                        if (value == null)
                        {
                            returnedValue = SqlGuid.Null;
                        }
                        else
                        {
                            // Parsing checks the GUID and writes it quoted in Guid's default
                            // lower-case hyphenated form.
                            returnedValue = Guid.Parse(value.ToString());
                            returnedValue = string.Format("'{0}'", returnedValue);
                        }
                        break;

                    default:
                        // Strings and any type not listed above end up here: null gives
                        // SqlString.Null, anything else is wrapped in single quotes.
                        if (value == null)
                        {
                            returnedValue = SqlString.Null;
                        }
                        else
                        {
                            returnedValue = value;
                            returnedValue = string.Format("'{0}'", returnedValue);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "ConvertValueToDbType", ex.Message);
            }
            return returnedValue;
        }
        #endregion

        /// <summary>
        /// Progress handler of the background worker.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">ProgressChangedEventArgs</param>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Method to update UI elements once Background work completes
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RunWorkerCompletedEventsArgs</param>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs once the worker has finished filling lvw_users, so in edit mode
            // LoadTaskRecipients finds the full list in place.
            if (isEditMode)
            {
                LoadTaskRecipients();
            }
            // The counts and buttons are updated last, after any edit-mode loading.
            ButtonControl3();
        }

        /// <summary>
        /// Shows the selection count and re-enables the buttons.
        /// </summary>
        private void ButtonControl3()
        {
            PIyE1.Visible = true;
            // For example, 3 checked out of 120 listed users shows "3 selected of 120".
            PIyE1.Text = string.Format("{0} selected of {1}", lvw_users.CheckedItems.Count, lvw_users.Items.Count);

            // Hides the progress bar and re-enables the next, load and filter buttons now that the
            // list is complete.
            progress_bar.Visible = false;
            btn_next.Enabled = true;
            btn_loadUsers.Enabled = true;
            btn_filterUsers.Enabled = true;

        }
        #endregion


    }
}
