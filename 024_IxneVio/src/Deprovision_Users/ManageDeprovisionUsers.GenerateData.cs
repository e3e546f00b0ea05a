/*
 * Loads the tenant's mailbox list into this control's data store. The list is loaded only once,
 * while recordsTable is still empty. GenerateData gets an Exchange Online remote PowerShell
 * runspace, using either the stored user name and password or a cached MFA runspace in
 * Valuestore.RegularRunspace. It runs Get-Mailbox and copies each mailbox into a ten-column
 * DataTable. It then writes that table to SQL Server, OLE DB or SQLite, chosen by the type of
 * Connection, and reloads recordsTable from the database. CheckCredValues returns true only when
 * the tenant settings are present and the configured database is found; otherwise it shows a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.OleDb;
using Microsoft.VisualBasic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Web;
using System.Configuration;
using System.DirectoryServices.ActiveDirectory;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.DirectoryServices;
using System.Windows.Forms;

using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Data;
using System.Data.SQLite;
using System.Security;
using System.Globalization;
using Pelvera.Office.Application;

namespace IxneVio.Deprovision_Users
{
    public partial class ManageDeprovisionUsers : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Any exception is logged through ErrorLog rather than rethrown, so callers cannot tell
        /// from the return whether collection succeeded. They must check recordsTable and
        /// dateCollectionTime instead.
        /// </summary>
        private void GenerateData()
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // When recordsTable already holds rows, nothing is collected or written. This
                // keeps repeated calls from inserting the same mailboxes again until the table is
                // emptied.
                if (this.recordsTable.Rows.Count == 0)
                {
                    DataTable tempTable = new DataTable();

                    // PSCredential takes its password only as a SecureString, so the stored plain
                    // password is copied into one a character at a time.
                    System.Security.SecureString myPWD = new System.Security.SecureString();

                    for (int i = 0; i < MailSuite.Support.Valuestore.Password.Length; i++)
                    {
                        char chr = MailSuite.Support.Valuestore.Password[i];
                        myPWD.AppendChar(chr);
                    }

                    System.Management.Automation.PSCredential myCred = new System.Management.Automation.PSCredential(MailSuite.Support.Valuestore.UserName, myPWD);

                    // This connection info points at the Exchange Online remote PowerShell
                    // endpoint with the Exchange shell schema. It is only handed to OpenRunspace
                    // on the non-MFA path.
                    System.Management.Automation.Runspaces.WSManConnectionInfo conn12 = new System.Management.Automation.Runspaces.WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", myCred);

                    // The time is taken once, before the query runs, so every row's Current Date
                    // and the final dateCollectionTime carry the same instant.
                    DateTime sTime = DateTime.Now;
                    string uri = "https://outlook.office365.com/powershell-liveid/";
                    System.Management.Automation.Runspaces.Runspace myRunSpace = null;
                    // Without MFA, a new runspace is opened on every call and closed in the
                    // finally block below. With MFA, the runspace is kept in
                    // Valuestore.RegularRunspace and shared with later calls.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, uri, out myRunSpace, conn12);

                        if (myRunSpace.RunspaceStateInfo.State == System.Management.Automation.Runspaces.RunspaceState.Closed)
                        {
                            myRunSpace.Open();
                        }
                    }
                    else
                    {
                        string connUri11 = string.Empty;
                        if (MailSuite.Support.Valuestore.RegularRunspace == null)
                        {
                            // The first MFA call creates the connection and caches it; connUri11
                            // is filled by ConnectToMFA but not read afterwards here.
                            MailSuite.Support.Common.ConnectToMFA(ref connUri11, out myRunSpace);
                            Valuestore.RegularRunspace = myRunSpace;
                        }
                        else
                        {
                            myRunSpace = Valuestore.RegularRunspace;
                            // A reused MFA runspace may have been closed elsewhere; a closed one
                            // cannot be opened again, so it is replaced by a new connection.
                            if (myRunSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref connUri11, out myRunSpace);
                                Valuestore.RegularRunspace = myRunSpace;
                            }
                        }
                    }
                    System.Management.Automation.PowerShell myPowershell = null;

                    try
                    {
                        // Without ResultSize unlimited, Get-Mailbox stops at its default cap of
                        // 1000 results, so larger tenants would be cut short.
                        myPowershell = PowerShell.Create().AddCommand("Get-Mailbox");
                        myPowershell.AddParameter("-ResultSize", "unlimited");
                        myPowershell.Runspace = myRunSpace;

                        Collection<PSObject> users = myPowershell.Invoke();

                        // SqlBulkCopy without column mappings matches columns by position. The
                        // order added here must therefore match the destination table's column
                        // order. The OLE DB and SQLite inserts use these names directly as column
                        // names.
                        tempTable.Columns.Add("Display Name");
                        tempTable.Columns.Add("E-mail Address");
                        tempTable.Columns.Add("Distinguished Name");
                        tempTable.Columns.Add("Alias");
                        tempTable.Columns.Add("Identity");
                        tempTable.Columns.Add("ObjectType");
                        tempTable.Columns.Add("Recipient Type");
                        tempTable.Columns.Add("Session Index");
                        tempTable.Columns.Add("Current Date");
                        tempTable.Columns.Add("Context Login");
                        
                        int i = 1;
                        foreach (PSObject user in users)
                        {
                           string str= user.Properties["DisplayName"].Value.ToString();
                            // The system Discovery Search Mailbox is skipped by exact display name
                            // match. A mailbox whose DisplayName value is null throws here and
                            // ends the whole loop in the catch below, so no rows are written.
                            if (user.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                            {
                                DataRow dr = tempTable.NewRow();
                                dr["Display Name"] = user.Properties["DisplayName"].Value.ToString();
                                // Property lookup on a PSObject ignores case, so the lower-case
                                // name still finds PrimarySmtpAddress.
                                dr["E-mail Address"] = user.Properties["primarysmtpaddress"].Value.ToString();
                                dr["Distinguished Name"] = user.Properties["DistinguishedName"].Value.ToString();
                                dr["Alias"] = user.Properties["Alias"].Value.ToString();
                                dr["Identity"] = user.Properties["Identity"].Value.ToString();
                                // Recipient Type is always an empty string. The SQL Server path
                                // stores it as such, while the OLE DB and SQLite paths turn it
                                // into NULL.
                                dr["ObjectType"] = "user";
                                dr["Recipient Type"] = "";
                                // Every column is a string column, so the session number is stored
                                // as text. For example, sessionIndex 3 is stored as "4".
                                dr["Session Index"] = this.sessionIndex + 1;
                                // The invariant-culture format keeps the date text independent of
                                // the machine's regional settings before ConvertValueToDbtype
                                // turns it into a DateTime. It then lands in a string column.
                                dr["Current Date"] = objCommon.ConvertValueToDbtype(sTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),"System.DateTime");
                                dr["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;                                
                                tempTable.Rows.Add(dr);
                                tempTable.AcceptChanges();

                            }

                            i++;
                        }
                        // The flag is set even when no mailbox rows were produced.
                        RefreshAllUsers = true;
                        if (tempTable.Rows.Count > 0)
                        {
                            // The backend is picked from the connection's type name, for example
                            // "System.Data.SqlClient.SqlConnection" lower-cased. Any type that
                            // matches neither test falls to the SQLite branch, where a failed cast
                            // is caught and logged by the catch below.
                            if (Connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection sqlConnection = (SqlConnection)Connection;
                                // An exception from Open is swallowed, such as the one thrown when
                                // the connection is already open. If the connection is really
                                // unusable, WriteToServer throws instead and the outer catch logs
                                // it.
                                try
                                {
                                    sqlConnection.Open();
                                }
                                catch
                                {
                                   
                                }
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnection))
                                {
                                    // Rows are sent 100 per batch with no time limit. For example,
                                    // 250 mailboxes go as batches of 100, 100 and 50.
                                    bulkCopy.BatchSize = 100;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    bulkCopy.DestinationTableName = tableName;
                                    bulkCopy.WriteToServer(tempTable);
                                }
                                // recordsTable becomes whatever getRecordsFromSql reads back from
                                // the table, not tempTable itself. The name is wrapped as
                                // [dbo].[name] for that read.
                                recordsTable = objCommon.getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConnection, "");
                            }
                            else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection mdbConnection = (OleDbConnection)Connection;
                                try
                                {
                                    mdbConnection.Open();
                                }
                                catch
                                {
                                   
                                }
                                // Each row gets its own INSERT. A failing row is logged and
                                // skipped, and the remaining rows are still attempted, so a
                                // partial load is possible.
                                foreach (DataRow dr in tempTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        // The INSERT is built as INSERT INTO [table] ([col1],
                                        // [col2], ...) with one bracketed name per column.
                                        sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                        sb.Append("(");
                                        foreach (DataColumn dc in tempTable.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                            }
                                        }
                                        // This removes the comma of the trailing ", ", leaving a
                                        // space before the closing parenthesis. For example,
                                        // "[Context Login], " becomes "[Context Login] )".
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");

                                        sb.Append(" VALUES (");
                                        List<object> parameterValues = new List<object>();
                                        foreach (DataColumn dc in tempTable.Columns)
                                        {
                                            string cellValue = dr[dc.ColumnName].ToString();
                                            // Empty cells are sent as DBNull, so blank values are
                                            // stored as NULL instead of empty text.
                                            if (cellValue == "")
                                            {
                                                cellValue = null;
                                            }
                                            // OLE DB parameters are positional, so values must be
                                            // added in the same column order as the markers. The
                                            // "?" name given to AddWithValue carries no meaning.
                                            sb.Append("?, ");
                                            parameterValues.Add((object)cellValue ?? DBNull.Value);
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        string query = sb.Append(")").ToString();

                                        // Collapses doubled brackets. For example, a tableName
                                        // already written as "[Users]" would otherwise give
                                        // "[[Users]]"; it becomes "[Users]".
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        OleDbCommand cmd = new OleDbCommand(query, mdbConnection);
                                        foreach (object parameterValue in parameterValues)
                                        {
                                            cmd.Parameters.AddWithValue("?", parameterValue);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                // Once every row has been attempted, the Access table is read back
                                // into recordsTable.
                                recordsTable = objCommon.getRecordsFromMdb(tableName, mdbConnection, "");
                            }
                            else
                            {
                                // Any connection that is neither SQL Server nor OLE DB is treated
                                // as SQLite.
                                SQLiteConnection sqliteConnection = (SQLiteConnection)Connection;
                                try
                                {
                                    sqliteConnection.Open();
                                }
                                catch
                                {

                                }
                                foreach (DataRow dr in tempTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                        sb.Append("(");
                                        foreach (DataColumn dc in tempTable.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                            }
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");

                                        sb.Append(" VALUES (");
                                        List<object> parameterValues = new List<object>();
                                        foreach (DataColumn dc in tempTable.Columns)
                                        {
                                            string cellValue = dr[dc.ColumnName].ToString();
                                            if (cellValue == "")
                                            {
                                                cellValue = null;
                                            }
                                            // Each marker is numbered from the list count before
                                            // the matching value is added, so marker @pN and list
                                            // entry N always pair up. With ten columns the markers
                                            // run @p0 to @p9, and the loop below binds them by the
                                            // same names.
                                            sb.Append(string.Format("@p{0}, ", parameterValues.Count));
                                            parameterValues.Add((object)cellValue ?? DBNull.Value);
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        string query = sb.Append(")").ToString();

                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        SQLiteCommand cmd = new SQLiteCommand(query, sqliteConnection);
                                        for (int p = 0; p < parameterValues.Count; p++)
                                        {
                                            cmd.Parameters.AddWithValue(string.Format("@p{0}", p), parameterValues[p]);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                   
                                }
                                // The SQLite table is read back into recordsTable after the
                                // per-row inserts.
                                recordsTable = objCommon.getRecordsFromSqlite(tableName, sqliteConnection, "");
                            }
                            this.dateCollectionTime = sTime;
                        }
                        else
                        {
                            // The collection time is recorded even when Get-Mailbox returned
                            // nothing usable.
                            this.dateCollectionTime = sTime;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                    }
                    finally
                    {

                        try
                        {
                            // Setting the time again here means dateCollectionTime equals sTime
                            // even when the query or the database write failed.
                            this.dateCollectionTime = sTime;                            
                            // Only the non-MFA runspace is closed and disposed. The MFA runspace
                            // stays cached for the next call, which replaces it if it has been
                            // closed by then.
                            if (!MailSuite.Support.Valuestore.UseMFA)
                            {
                                myRunSpace.Close();
                                myRunSpace.Dispose();
                                myRunSpace = null;
                            }
                            // If PowerShell.Create failed, myPowershell is still null here. The
                            // resulting exception is caught and logged by the catch below.
                            myPowershell.Dispose();
                            myPowershell = null;
                            myCred = null;
                            
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                        }
                    }
                }              
                // This is reached both after a collection and when the collection was skipped
                // because recordsTable already had rows.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
            }
        }
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// isFromAccess becomes true for any of the three database types once that type's database
        /// is confirmed to exist. An exception leaves whatever value it held at that point, and
        /// that value is returned.
        /// </summary>
        bool CheckCredValues()
        {
            bool isFromAccess = false;
            try
            {

                // Tenant name and user name are always required. The password may be empty only
                // with MFA. The SQL Server name is required unless DBType is 0 or 2, so DBType 1
                // with no server name shows the tenant-settings message.
                if (!String.IsNullOrEmpty(MailSuite.Support.Valuestore.TenantName) && !String.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!String.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA) && (!String.IsNullOrEmpty(MailSuite.Support.Valuestore.SqlServerName) || MailSuite.Support.Valuestore.DBType == 0 || MailSuite.Support.Valuestore.DBType == 2))
                {
                    // A DBType outside 0, 1 and 2 that passes the first check matches no branch
                    // here. In that case the method returns false without showing any message.
                    if (MailSuite.Support.Valuestore.DBType == 0)
                    {
                        if (MailSuite.Support.Common.DoesMDBExist(MailSuite.Support.Valuestore.accessdblocation))
                        {
                            isFromAccess = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("This Module requires MS Access database to proceed. Click Configuration module and Click Configuration settings to provide MS Access settings.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "MDB-Database does not exist");
                        }
                    }
                    else if (MailSuite.Support.Valuestore.DBType == 2)
                    {
                        // The SQLite file location is checked with the same DoesMDBExist helper
                        // used for the Access file.
                        if (MailSuite.Support.Common.DoesMDBExist(MailSuite.Support.Valuestore.SqliteDbLocation))
                        {
                            isFromAccess = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("SQLite database doesn't exist", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQLite database does not exist");
                        }
                    }

                    else if (MailSuite.Support.Valuestore.DBType == 1)
                    {
                        string error = string.Empty;
                        // The SQL database name comes from GetReportDataBaseName using the tenant
                        // name. DoesDatabaseExist fills error through the ref argument, and that
                        // text is appended to the log entry.
                        if (!MailSuite.Support.Common.DoesDatabaseExist(MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName,""),
                        MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, ref error))
                        {
                            System.Windows.MessageBox.Show("This Module requires SQL database to proceed. Click Configuration module and Click Configuration settings to provide SQL Server settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQl-Database does not exist" + error);
                        }
                        else
                        {
                            isFromAccess = true;
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and Click Configuration settings to provide Tenant settings, Database settings and Exchange settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // This catch logs under fixed module and method strings instead of ModuleName. The
                // method still returns normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "checkcredvalues", ex.Message);
            }
            return isFromAccess;
        }
    }
}
