/*
 * Builds permission reports for shared mailboxes and public folders by running PowerShell commands
 * through the given runspace and saving the rows to SQL Server, Access or SQLite. The two report
 * methods fill the shared reportTable field inside a try block, and their finally blocks write
 * whatever was collected to the store chosen by DBType before clearing the field. The public
 * folder report needs a PublicFoldersPath table that maps folder names to folder paths, and it
 * calls GetPublicFoldersPathUserReport to fill that table the first time it finds it empty. That
 * method keeps its rows in a local table and writes them itself, one INSERT per row for Access and
 * SQLite. Errors are logged and never rethrown, so a caller sees no exception and may get a
 * partial report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Globalization;
using System.Data.OleDb;
using System.Collections.ObjectModel;
using Pelvera.Office.Application.Logging;
using System.Data.SQLite;


namespace NormeBex
{
    public partial class Sample
    {
        //Extract Shared Mailbox User Report
        public void GetSharedMailboxUserReport(string UserName, string Password, string TableName, string ObjectPath,
            string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp,
            Dictionary<short, string[]> dicProxy, Dictionary<string, string[]> lstUserPropertiesDetails)
        {
            // The finally block always writes reportTable to the database, even after an
            // exception here. Rows collected before a failure are still stored, and a failure
            // partway through gives a partial report rather than nothing.
            try
            {
                // reportTable is a field, not a local, so it is shared by every report method in
                // this class. It is rebuilt at the start of each call and set to null in the
                // finally block, so two of these methods must not run at the same time on one
                // instance.
                reportTable = new DataTable();
                // The column set comes from the number passed in, and the rows below write Account
                // Name, Mailbox Name, Mailbox E-mail Address, Identity, User E-mail Address,
                // AccessRights, SessionIndex and CurrentDate. Assigning to a column the table
                // lacks throws ArgumentException, which ends the report through the outer catch.
                AddReportColumns(reportTable, 29);
                DataRow _dr;
                object col_CreatedDate = null;
                try
                {
                    // The timestamp is taken once per call, so every row of one report carries the
                    // same CurrentDate. It is formatted with the invariant culture as
                    // month/day/year and a 24-hour time before conversion, and if the conversion
                    // throws it stays null and rows get a null date.
                    col_CreatedDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {

                }
                Collection<PSObject> _psObjMailboxsColl = null;
                // Get-Mailbox is limited to shared mailboxes, and the unlimited result size lifts
                // the cmdlet's default cap on returned objects.
                Command cmdCmdlet = new Command("Get-Mailbox");
                cmdCmdlet.Parameters.Add("RecipientTypeDetails", "SharedMailbox");
                cmdCmdlet.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(cmdCmdlet);
                // Invoke blocks until the command finishes and returns all results at once. A
                // terminating error from the cmdlet throws here and goes straight to the outer
                // catch and then the finally write, which stores nothing because no rows exist
                // yet.
                _psObjMailboxsColl = pipeline.Invoke();
                if (_psObjMailboxsColl != null && _psObjMailboxsColl.Count > 0)
                {
                    foreach (PSObject _pso in _psObjMailboxsColl)
                    {
                        // A mailbox is kept only when IsShared reads "True" in any letter case. A
                        // missing property or a null value throws here and ends the whole loop, so
                        // mailboxes later in the list are not reported.
                        if (string.Equals(_pso.Properties["IsShared"].Value.ToString(), "True", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The mailbox's string form is the target of the first permission
                            // query (code 3). The entries it returns are read through IsInherited,
                            // User, Identity and AccessRights.
                            Collection<PSObject> _psObjMailboxUserSendAsPermissionsColl = ConnecttoServerPS(UserName, Password, 3, _pso.ToString(),
                                    "", runspace, dicProxy, true, 0, "", null, null, null);
                            if (_psObjMailboxUserSendAsPermissionsColl != null && _psObjMailboxUserSendAsPermissionsColl.Count > 0)
                            {
                                foreach (PSObject _psobj in _psObjMailboxUserSendAsPermissionsColl)
                                {
                                    string _IsInheritedkey = _psobj.Properties["IsInherited"].Value.ToString();
                                    string UserDisplayName = _psobj.Properties["User"].Value.ToString();
                                    // Only entries set directly on the mailbox count: inherited
                                    // entries and the mailbox's own NT AUTHORITY\SELF entry are
                                    // skipped. For example, IsInherited "False" with User
                                    // "DOMAIN\svc01" passes, while IsInherited "True" for the same
                                    // user is dropped.
                                    if (string.Equals(_IsInheritedkey, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", UserDisplayName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        string Accountname = string.Empty;
                                        if (lstUserPropertiesDetails.Count > 0)
                                        {
                                            // The match is case-insensitive, so keys that differ
                                            // only in letter case all match, and the loop below
                                            // keeps the first array element of the last match.
                                            var results = from _drPRResult in lstUserPropertiesDetails.Cast<KeyValuePair<string, string[]>>()
                                                          where _drPRResult.Key.Equals(UserDisplayName, StringComparison.InvariantCultureIgnoreCase)
                                                          select _drPRResult;
                                            // The query runs twice, once for ToList and again for
                                            // the foreach. An empty value array makes Value[0]
                                            // throw, which ends the report through the outer
                                            // catch.
                                            if (results.ToList().Count > 0)
                                            {
                                                foreach (var result in results)
                                                {
                                                    Accountname = result.Value[0];
                                                }
                                            }
                                        }
                                        // Entries whose user has no account name in
                                        // lstUserPropertiesDetails are dropped, so an empty
                                        // dictionary yields an empty report.
                                        if (!string.IsNullOrEmpty(Accountname))
                                        {
                                            _dr = reportTable.NewRow();
                                            _dr["Account Name"] = Accountname;
                                            // DisplayName is stored as the raw property value,
                                            // while the other columns are stored as strings.
                                            _dr["Mailbox Name"] = _pso.Properties["DisplayName"].Value;
                                            _dr["Mailbox E-mail Address"] = _pso.Properties["UserPrincipalName"].Value.ToString();
                                            _dr["Identity"] = _psobj.Properties["Identity"].Value.ToString();
                                            _dr["User E-mail Address"] = _psobj.Properties["User"].Value.ToString();
                                            _dr["AccessRights"] = _psobj.Properties["AccessRights"].Value.ToString();
                                            // sessionIndex is a field read when each row is built,
                                            // so every row of one call gets the value it holds at
                                            // that moment.
                                            _dr["SessionIndex"] = sessionIndex;
                                            _dr["CurrentDate"] = col_CreatedDate;
                                            reportTable.Rows.Add(_dr);
                                        }
                                    }
                                }
                            }

                            // The second query (code 20) goes through the same filter, but the
                            // user is read from Trustee instead of User. A user found by both
                            // queries gets two rows for the same mailbox, each with its own
                            // AccessRights.
                            Collection<PSObject> _psObjMailboxUserFullAccessPermissionsColl = ConnecttoServerPS(UserName, Password, 20, _pso.ToString(),
                                    "", runspace, dicProxy, true, 0, "", null, null, null);
                            if (_psObjMailboxUserFullAccessPermissionsColl != null && _psObjMailboxUserFullAccessPermissionsColl.Count > 0)
                            {
                                foreach (PSObject _psobj in _psObjMailboxUserFullAccessPermissionsColl)
                                {
                                    string _IsInheritedkey = _psobj.Properties["IsInherited"].Value.ToString();
                                    string UserDisplayName = _psobj.Properties["Trustee"].Value.ToString();
                                    if (string.Equals(_IsInheritedkey, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", UserDisplayName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        string Accountname = string.Empty;
                                        if (lstUserPropertiesDetails.Count > 0)
                                        {
                                            var results = from _drPRResult in lstUserPropertiesDetails.Cast<KeyValuePair<string, string[]>>()
                                                          where _drPRResult.Key.Equals(UserDisplayName, StringComparison.InvariantCultureIgnoreCase)
                                                          select _drPRResult;
                                            if (results.ToList().Count > 0)
                                            {
                                                foreach (var result in results)
                                                {
                                                    Accountname = result.Value[0];
                                                }
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(Accountname))
                                        {
                                            _dr = reportTable.NewRow();
                                            _dr["Account Name"] = Accountname;
                                            _dr["Mailbox Name"] = _pso.Properties["DisplayName"].Value;
                                            _dr["Mailbox E-mail Address"] = _pso.Properties["UserPrincipalName"].Value.ToString();
                                            _dr["Identity"] = _psobj.Properties["Identity"].Value.ToString();
                                            _dr["User E-mail Address"] = _psobj.Properties["Trustee"].Value.ToString();
                                            _dr["AccessRights"] = _psobj.Properties["AccessRights"].Value.ToString();
                                            _dr["SessionIndex"] = sessionIndex;
                                            _dr["CurrentDate"] = col_CreatedDate;
                                            reportTable.Rows.Add(_dr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return;

            }
            catch (Exception ex)
            {
                // Only the message is logged, and the method returns normally, so the caller
                // cannot tell a failed run from a complete one.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSharedMailboxUserReport", ex.Message);
                return;
            }
            finally
            {
                try
                {
                    // The SQL Server path copies reportTable only when it has rows. The Access and
                    // fallback calls get just the connection and table name and run without that
                    // check, and any DBType that is neither SQL Server nor Access goes to the
                    // SQLite insert.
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
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // A failed write is logged with the "SqlCopy-Method" prefix and not retried.
                    // The rows are then cleared below and lost.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSharedMailboxUserReport", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Clearing runs only after the write above, so the write still sees the
                    // collected rows. A null reportTable, from a failure before line 31 finishes,
                    // is caught and ignored here.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }


        //Extract Public Folder Mailbox User Report
        public void GetPublicFolderMailboxUserReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace,
            SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp,
            Dictionary<short, string[]> dicProxy)
        {
            try
            {
                // The same shared field is rebuilt here, so the rule against running two report
                // methods on one instance at once also applies to this method.
                reportTable = new DataTable();
                // The column set picked by this number must include Folder Name and Folder Path as
                // well as the columns the shared mailbox report uses.
                AddReportColumns(reportTable, 30);
                DataRow _dr;
                object col_CreatedDate = null;
                DataTable publicfoldername = new DataTable();
                DataTable gdt_Folder_Access = new DataTable();
                try
                {
                    col_CreatedDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {

                }
                Collection<PSObject> _psObjMailboxsColl = null;
                // Each public folder returned here is matched by its string form against the
                // Folder Name column of PublicFoldersPath.
                Command cmdCmdlet = new Command("Get-MailPublicFolder");
                cmdCmdlet.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(cmdCmdlet);
                _psObjMailboxsColl = pipeline.Invoke();
                if (_psObjMailboxsColl != null && _psObjMailboxsColl.Count > 0)
                {
                    foreach (PSObject _pso in _psObjMailboxsColl)
                    {
                        DataTable publickFolderpath = new DataTable();
                        // This query only checks whether PublicFoldersPath has any rows at all.
                        string publicFolderPath = "select [Folder Name] from PublicFoldersPath ";
                        // The branch uses MailboxCategory.DBType and MailboxCategory credentials,
                        // not the DBType, UserName and Password parameters. Any value other than
                        // 0 or 1 reads the paths from the local file database.
                        if (MailboxCategory.DBType == (short)MailSuite.Support.DBType.Access)
                        {
                            // The path table is filled on demand. After one fill that stores rows,
                            // the check passes and no further fill happens. If the fill stores
                            // nothing, the check and the fill repeat for every public folder.
                            if (MailSuite.Support.Common.OpenoleDataTableWithQuery(publicFolderPath, oledbconn, "").Rows.Count == 0)
                            {
                                GetPublicFoldersPathUserReport(MailboxCategory.UserName, MailboxCategory.Password, "PublicFoldersPath", runspace, Connection, oledbconn,
                                    sqliteConn, MailboxCategory.DBType, MailboxCategory.dicProxy);
                            }
                            // Single quotes in the folder name are doubled so the name fits inside
                            // the quoted literal; a name such as Q'4 becomes Q''4 in the WHERE
                            // clause.
                            publickFolderpath = MailSuite.Support.Common.OpenoleDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + _pso.ToString().Replace("'", "''") + "'", oledbconn, "GetAllRecipientsInfo()");
                        }
                        else if (MailboxCategory.DBType == (short)MailSuite.Support.DBType.SQLServer)
                        {
                            if (MailSuite.Support.Common.OpenDataTableWithQuery(publicFolderPath, Connection, "").Rows.Count == 0)
                            {
                                GetPublicFoldersPathUserReport(MailboxCategory.UserName, MailboxCategory.Password, "PublicFoldersPath", runspace, Connection, oledbconn,
                                    sqliteConn, MailboxCategory.DBType, MailboxCategory.dicProxy);
                            }
                            publickFolderpath = MailSuite.Support.Common.OpenDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + _pso.ToString().Replace("'", "''") + "'", Connection, "GetAllRecipientsInfo()");
                        }
                        else
                        {
                            if (MailSuite.Support.Common.OpenLiteDataTableWithQuery(publicFolderPath, sqliteConn, "").Rows.Count == 0)
                            {
                                GetPublicFoldersPathUserReport(MailboxCategory.UserName, MailboxCategory.Password, "PublicFoldersPath", runspace, Connection, oledbconn,
                                    sqliteConn, MailboxCategory.DBType, MailboxCategory.dicProxy);
                            }
                            publickFolderpath = MailSuite.Support.Common.OpenLiteDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + _pso.ToString().Replace("'", "''") + "'", sqliteConn, "GetAllRecipientsInfo()");
                        }
                        if (publickFolderpath.Rows.Count > 0)
                        {

                            // A folder name can match several stored paths, and each one is
                            // queried on its own. A folder with no stored path produces no rows.
                            for (int i = 0; i < publickFolderpath.Rows.Count; i++)
                            {
                                // ObjectName is reused to hold the current folder path, so the
                                // value the caller passed is not read after this point.
                                ObjectName = publickFolderpath.Rows[i]["Folder Path"].ToString();
                                // Each stored path is the target of the permission query (code
                                // 15), run with the parameter credentials rather than the
                                // MailboxCategory ones used for the fill.
                                Collection<PSObject> _psObjMailboxUserPublicFolderColl = ConnecttoServerPS(UserName, Password, 15,
                                        ObjectName, "", runspace, dicProxy, true, 0, "", null, null, null);
                                if (_psObjMailboxUserPublicFolderColl != null && _psObjMailboxUserPublicFolderColl.Count > 0)
                                {
                                    foreach (PSObject _psobj in _psObjMailboxUserPublicFolderColl)
                                    {
                                        string _userName = _psobj.Properties["User"].Value.ToString();
                                        // Every entry except Default and Anonymous (any letter
                                        // case) is kept. There is no account-name lookup here, so
                                        // Account Name is simply the User string.
                                        if (!string.Equals("Default", _userName, StringComparison.InvariantCultureIgnoreCase) && !string.Equals("Anonymous", _userName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            _dr = reportTable.NewRow();
                                            _dr["Account Name"] = _psobj.Properties["User"].Value.ToString();
                                            _dr["Folder Name"] = _psobj.Properties["FolderName"].Value;
                                            // Folder Path and Identity both take the entry's
                                            // Identity value.
                                            _dr["Folder Path"] = _psobj.Properties["Identity"].Value.ToString();
                                            _dr["Identity"] = _psobj.Properties["Identity"].Value.ToString();
                                            _dr["User E-mail Address"] = _psobj.Properties["User"].Value.ToString();
                                            _dr["AccessRights"] = _psobj.Properties["AccessRights"].Value.ToString();
                                            _dr["SessionIndex"] = sessionIndex;
                                            _dr["CurrentDate"] = col_CreatedDate;
                                            reportTable.Rows.Add(_dr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderMailboxUserReport", ex.Message);
                return;
            }
            finally
            {
                try
                {
                    // The write follows the same rules as in the shared mailbox report: the SQL
                    // Server path needs rows, and any other DBType goes to the Access or SQLite
                    // insert.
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
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderMailboxUserReport", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // If reportTable is still null because the failure came before it was built,
                    // the exception here is caught and ignored.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }

        //Get Public Folder Paths
        public void GetPublicFoldersPathUserReport(string UserName, string Password, string TableName,
            Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType,
            Dictionary<short, string[]> dicProxy)
        {
            // A local table is used, not reportTable, so calling this method in the middle of the
            // public folder report leaves that report's rows untouched.
            DataTable FolderCollection = new DataTable();
            try
            {
                // Columns built without a type default to string, so the property values assigned
                // below are stored as their string conversions.
                DataColumn _dataColumn = new DataColumn();
                _dataColumn.ColumnName = "Folder Path";
                FolderCollection.Columns.Add(_dataColumn);

                _dataColumn = new DataColumn();
                _dataColumn.ColumnName = "Folder Name";
                FolderCollection.Columns.Add(_dataColumn);
                DataRow _dr;
                object col_CreatedDate = null;
                try
                {
                    col_CreatedDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {

                }
                // The folder query (code 13) is run without a target object and with different
                // flag values from the per-mailbox calls.
                Collection<PSObject> _psObjFolderColl = ConnecttoServerPS(UserName, Password, 13, "", "", runspace, dicProxy, false, 1, "", null, null, null);
                if (_psObjFolderColl != null && _psObjFolderColl.Count > 0)
                {
                    foreach (var _pso in _psObjFolderColl)
                    {
                        _dr = FolderCollection.NewRow();
                        // If reading Identity throws, the path is set to an empty string. The
                        // Access and SQLite inserts later store that as NULL.
                        try
                        {
                            _dr["Folder Path"] = _pso.Properties["Identity"].Value;
                        }
                        catch (Exception ex)
                        {
                            _dr["Folder Path"] = "";
                        }
                        // Name has no guard, so a failure here ends the loop. Rows added before it
                        // are still written by the finally block.
                        _dr["Folder Name"] = _pso.Properties["Name"].Value;
                        FolderCollection.Rows.Add(_dr);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFoldersPathUserReport", ex.Message);
                return;
            }
            finally
            {
                try
                {
                    // The SQL Server path bulk copies without checking the row count, and it is
                    // the only branch that clears the rows afterwards.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        BulkCopyToSql(TableName, FolderCollection, Connection);
                        FolderCollection.Rows.Clear();
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // Each row is inserted with its own command inside its own try. A failed
                        // row is logged and the remaining rows are still inserted.
                        foreach (DataRow rowinfodraftVal1 in FolderCollection.Rows)
                        {
                            try
                            {
                                StringBuilder insertinfovalue1 = new StringBuilder();
                                List<object> parameterValues = new List<object>();
                                // The table name is wrapped in brackets, so a name with spaces can
                                // still be used as one identifier.
                                insertinfovalue1.Append(string.Format("INSERT INTO [{0}] ", TableName));
                                insertinfovalue1.Append("(");

                                foreach (DataColumn Dc in FolderCollection.Columns)
                                {
                                    try
                                    {
                                        insertinfovalue1.Append(string.Format("[{0}], ", Dc.ColumnName));

                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderPathUserReport", ex.Message);
                                    }
                                }
                                // This removes the comma of the trailing ", " and keeps the space:
                                // "[Folder Path], [Folder Name], " becomes "[Folder Path], [Folder
                                // Name] " before ")" is added.
                                insertinfovalue1.Remove(insertinfovalue1.Length - 2, 1);
                                insertinfovalue1.Append(")");
                                insertinfovalue1.Append(" VALUES (");
                                foreach (DataColumn Dc in FolderCollection.Columns)
                                {
                                    string cellValue = rowinfodraftVal1[Dc.ColumnName].ToString();
                                    // Empty cells are sent as DBNull, so an empty string never
                                    // reaches the table.
                                    if (cellValue == "")
                                    {
                                        cellValue = null;
                                    }
                                    // OLE DB binds "?" placeholders by position, so the "@p" names
                                    // added below are ignored and only the order of
                                    // parameterValues counts.
                                    insertinfovalue1.Append("?, ");
                                    parameterValues.Add(cellValue == null ? (object)DBNull.Value : cellValue);
                                }

                                insertinfovalue1.Remove(insertinfovalue1.Length - 2, 1);
                                insertinfovalue1.Append(")");
                                string insert = insertinfovalue1.ToString();
                                // A TableName that already has brackets, such as
                                // "[PublicFoldersPath]", produces "[[PublicFoldersPath]]", and
                                // these replacements reduce it back to a single pair.
                                if (insert.ToLower().Contains("[["))
                                {
                                    insert = insert.Replace("[[", "[");
                                }
                                if (insert.ToLower().Contains("]]"))
                                {
                                    insert = insert.Replace("]]", "]");
                                }
                                // The connection is not opened here, so it must already be open or
                                // ExecuteNonQuery throws.
                                OleDbCommand cmdmeetinginfodraft = new OleDbCommand(insert, oledbconn);
                                for (int p = 0; p < parameterValues.Count; p++)
                                {
                                    cmdmeetinginfodraft.Parameters.AddWithValue("@p" + p, parameterValues[p]);
                                }
                                cmdmeetinginfodraft.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                            }
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.SQLite)
                    {
                        // Only an explicit SQLite type is written here. Any other DBType value
                        // leaves the folder rows unsaved, unlike the report methods, which send
                        // every non-SQL Server, non-Access value to SQLite.
                        foreach (DataRow rowinfodraftVal1 in FolderCollection.Rows)
                        {
                            try
                            {
                                StringBuilder insertinfovalue1 = new StringBuilder();
                                List<object> parameterValues = new List<object>();
                                insertinfovalue1.Append(string.Format("INSERT INTO [{0}] ", TableName));
                                insertinfovalue1.Append("(");

                                foreach (DataColumn Dc in FolderCollection.Columns)
                                {
                                    try
                                    {
                                        insertinfovalue1.Append(string.Format("[{0}], ", Dc.ColumnName));

                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderPathUserReport", ex.Message);
                                    }
                                }
                                insertinfovalue1.Remove(insertinfovalue1.Length - 2, 1);
                                insertinfovalue1.Append(")");
                                insertinfovalue1.Append(" VALUES (");
                                foreach (DataColumn Dc in FolderCollection.Columns)
                                {
                                    string cellValue = rowinfodraftVal1[Dc.ColumnName].ToString();
                                    if (cellValue == "")
                                    {
                                        cellValue = null;
                                    }
                                    // The placeholder number is the list count before the value is
                                    // added, so @p0 and @p1 match the parameters named at the same
                                    // index below. A row gives "VALUES (@p0, @p1 )".
                                    insertinfovalue1.Append(string.Format("@p{0}, ", parameterValues.Count));
                                    parameterValues.Add(cellValue == null ? (object)DBNull.Value : cellValue);
                                }

                                insertinfovalue1.Remove(insertinfovalue1.Length - 2, 1);
                                string insert = insertinfovalue1.Append(")").ToString();
                                if (insert.ToLower().Contains("[["))
                                {
                                    insert = insert.Replace("[[", "[");
                                }
                                if (insert.ToLower().Contains("]]"))
                                {
                                    insert = insert.Replace("]]", "]");
                                }
                                // SQLite binds these parameters by name, so the "@p" names here
                                // must match the placeholders written into the statement.
                                SQLiteCommand cmdmeetinginfodraft = new SQLiteCommand(insert, sqliteConn);
                                for (int p = 0; p < parameterValues.Count; p++)
                                {
                                    cmdmeetinginfodraft.Parameters.AddWithValue("@p" + p, parameterValues[p]);
                                }
                                cmdmeetinginfodraft.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // This catch handles failures outside the per-row blocks, such as the bulk
                    // copy, and logs them with the "SqlCopy-Method" prefix.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFoldersPathUserReport", "SqlCopy-Method " + ex1.Message);
                }
            }
        }
    }
}
