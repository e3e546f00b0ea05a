/*
 * Runs Exchange administration commands through a PowerShell runspace and records each outcome
 * according to DBType. For SQL Server, rows go into a DataTable that is bulk copied when the
 * method ends; for other types, INSERT statements go through Common.ExecuteQuery.
 * SetMailboxPermissions, SetMailboxFolderPermissions and ManageAdminRoleMembers each walk a
 * dictionary of selected users or groups, build a Grant or Remove cmdlet per recipient or user,
 * and turn each invocation into a status for the report. CreateSharedMailboxes reads a CSV whose
 * header gives New-Mailbox parameter names and runs one command per data row. reportTable is a
 * shared field: CreateSharedMailboxes always creates it, and the other three create it only for
 * SQL Server, and each clears it and sets it to null in finally, so one call must finish before
 * another uses it. HasDefaultProxy and CheckImpersonation are probes that return false instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;

using Pelvera.Office.Application.Logging;
using MailSuite.Support;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Returns true only when the system default proxy has an address whose AbsoluteUri is not
        /// empty. Any exception is treated as no proxy, including the NullReferenceException raised
        /// when Address is null.
        /// </summary>
        private bool HasDefaultProxy()
        {
            bool hasProxy = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    hasProxy = true;
                }

            }
            catch (Exception)
            {
                hasProxy = false;
            }
            return hasProxy;

        }
        //Check Impersonation
        private bool CheckImpersonation(Microsoft.Exchange.WebServices.Data.ExchangeService exservice, string user)
        {
            // Probes whether the current account can impersonate user. It sets an SMTP-based
            // ImpersonatedUserId on exservice and binds that user's Junk Email folder, returning
            // true if the bind succeeds. The impersonation and the anchor header stay set on the
            // service after the call returns, whichever way it returns.
            try
            {
                exservice.ImpersonatedUserId = new Microsoft.Exchange.WebServices.Data.ImpersonatedUserId(Microsoft.Exchange.WebServices.Data.ConnectingIdType.SmtpAddress, user);
                try
                {
                    // A dictionary throws when asked to add a key it already holds, so the old
                    // X-AnchorMailbox entry is removed first; this lets the same service be probed
                    // for several users in turn. Header errors are swallowed here so they never
                    // decide the result.
                    exservice.HttpHeaders.Remove("X-AnchorMailbox");
                    exservice.HttpHeaders.Add("X-AnchorMailbox", user);
                }
                catch
                {
                }
                // The bind is only a probe, and the returned folder is discarded. Any failure,
                // whether from rights, the network or a bad address, lands in the catch below and
                // yields false.
                Microsoft.Exchange.WebServices.Data.Folder.Bind(exservice,
                                                 Microsoft.Exchange.WebServices.Data.WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", ex.Message);
                // The second message names the signed-in account from Valuestore.UserName, not the
                // user passed in for impersonation.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", string.Format("Application impersonation not assigned for the current user: {0}", Valuestore.UserName));
                return false;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. null becomes an empty string, and any other object goes through ToString first, so
        /// a KeyValuePair is written in the form [key, value].
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Creates one shared mailbox per data row of ImportedCsvFileName by running New-Mailbox
        /// with the Shared switch in runspace. The header row supplies the parameter names, and
        /// each later row supplies the values in the same column order. The report is written in
        /// finally through the branch that matches DBType.
        /// </summary>
        public void CreateSharedMailboxes(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, string ImportedCsvFileName, string ExportedCsvFileName, string LicensePlanName, string CurrentLocation, List<string> LicensePlan, Dictionary<int, string[]> dicLicensePlans, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                try
                {
                    DateTime usaDate = DateTime.Now;
                    string newDate = usaDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    ConvertValueToDbType(newDate, "System.DateTime");
                }
                catch
                {
                }


                // The finally block reads reportTable, so it is rebuilt here before any step that
                // can return or throw.
                reportTable = new DataTable();
                // The report has two columns, Script and Timestamp. For SQL Server, the finally
                // block copies it only when it holds rows.
                DataColumn myDataColumn = new DataColumn("Script");
                reportTable.Columns.Add(myDataColumn);
                myDataColumn = new DataColumn("Timestamp");
                reportTable.Columns.Add(myDataColumn);


                // Password is copied character by character into a SecureString, which is then
                // used to build the PSCredential.
                SecureString secureStr = new SecureString();
                foreach (char c in Password)
                {
                    secureStr.AppendChar(c);
                }

                PSCredential credential = new PSCredential(UserName, secureStr);
                System.Management.Automation.PowerShell powerShell = System.Management.Automation.PowerShell.Create();
                Command mycommand = null;
                string delimiter = ",";
                // Matches a comma only when the rest of the line holds an even number of double
                // quotes, so commas inside quoted fields are not split points. The comma is
                // captured, and Regex.Split returns captured text as extra elements, which the
                // Where filters below drop. For Name,"A,B",C the split gives Name, a comma, "A,B"
                // with its quotes kept, a comma, and C; the filter leaves three fields.
                Regex CSVParser = new Regex("(" + delimiter + ")(?=(?:[^\"]|\"[^\"]*\")*$)");
                try
                {
                    using (StreamReader sr = new StreamReader(ImportedCsvFileName))
                    {
                        string attributesname = null;
                        string[] AttributeName = null;
                        // ReadLine returns null on an empty file, so an empty or missing header
                        // returns at once. The finally block still runs in that case.
                        attributesname = sr.ReadLine();
                        if (string.IsNullOrEmpty(attributesname))
                        {
                            return;
                        }
                        // Header names become parameter names, so their order must match the order
                        // of the values in every data row.
                        AttributeName = CSVParser.Split(attributesname).Where(field => field != delimiter).ToArray();
                        // Rows may end with CRLF or LF, and the last row may lack a line break.
                        // Empty split elements, such as the one after a trailing line break, are
                        // skipped.
                        string[] userinfo = Regex.Split(sr.ReadToEnd(), "\r?\n");
                        for (int j = 0; j < userinfo.Length; j++)
                        {
                            if (userinfo[j].Length == 0)
                            {
                                continue;
                            }
                            string[] MailboxNames = CSVParser.Split(userinfo[j]).Where(field => field != delimiter).ToArray();
                            int iCount = 0;
                            mycommand = new Command("New-Mailbox");
                            // Fields are paired with header names by position, and extra fields in
                            // a row are ignored. A row with fewer fields than the header throws
                            // IndexOutOfRangeException, which leaves the using block and is logged
                            // by the outer catch, so the remaining rows are not processed.
                            foreach (string attribute in AttributeName)
                            {
                                // Each header name is given a leading dash. The row's field text
                                // is passed unchanged as the value, including any surrounding
                                // quotes.
                                mycommand.Parameters.Add("-" + attribute, MailboxNames[iCount]);
                                iCount = iCount + 1;
                            }
                            // Added with no value, so it acts as a switch on New-Mailbox.
                            mycommand.Parameters.Add("-Shared");
                            Pipeline pipeline2 = null;
                            // A fresh pipeline is built for each row, and Invoke runs
                            // synchronously, so each mailbox command finishes before the next row
                            // is read.
                            pipeline2 = runspace.CreatePipeline();
                            pipeline2.Commands.Add(mycommand);
                            try
                            {
                                // A failure for one row is discarded without logging, so the later
                                // rows still run.
                                pipeline2.Invoke();
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs failures opening or reading the CSV, including a short row, and ends
                    // the import. Mailboxes created from earlier rows remain.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSharedMailbox", ex.Message);
                }
            }


            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSharedMailbox", ex.Message);
            }
            finally
            {
                try
                {
                    // SQL Server gets a bulk copy only when the table has rows. Access goes to
                    // InsertIntoMdb, and every other DBType value goes to InsertIntoSqlite,
                    // whatever reportTable holds.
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
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSharedMailbox", "SqlCopy-Method " + ex.Message);
                }

                try
                {
                    // Errors here are swallowed, so the finally block itself cannot throw. The
                    // next method that needs reportTable builds its own.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// For each selected user or group, this grants or removes Full Access, Send As and Send On
        /// Behalf on ObjectName, one pass per enabled right. Grant takes precedence when both flags
        /// are set. Results go to reportTable for SQL Server, or are inserted row by row
        /// otherwise.
        /// </summary>
        public void SetMailboxPermissions(string UserName, string Password, string TableName, string ObjectPath, string ObjectName,Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, Dictionary<short, string[]> dicProxy, bool SendAsPermission, bool FullAccessPermission, bool SendOnbehalfOf, Dictionary<string, string[]> lstMailboxes, bool GrantPermission, bool RemovePermission, bool AutoMapping)
        {
            try
            {
                // delegates lives across every entry of lstMailboxes. Send On Behalf builds on the
                // list left by the previous entry and writes the whole list each time, and the
                // list is read from the server only while it is empty.
                List<string> delegates = new List<string>();
                string status = string.Empty;
                // Only SQL Server collects rows in reportTable. The other database types insert
                // each row at once, so for them the field is not touched here or in finally.
                if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    reportTable = new DataTable();
                    // The rows below fill the columns Object Name, User Name, Access Type, Access
                    // Rights and Status by name, so AddReportColumns must create them; a missing
                    // column makes the DataRow indexer throw.
                    AddReportColumns(reportTable, 24);
                }

                string onBehalfUserName = null;
                System.Management.Automation.PowerShell powerShell = System.Management.Automation.PowerShell.Create();
                              
                string prvilegesType = string.Empty;

                // When both flags are set, the label is Grant, which matches the cmdlet choices
                // below. When neither flag is set, the label stays empty.
                if (GrantPermission)
                {
                    prvilegesType = "Grant";
                }
                else if (RemovePermission)
                {
                    prvilegesType = "Remove";
                }

                Command mycommand = null;

                // Each key names a user or group, and Value[0] says which kind it is. An empty
                // Value array throws there, and the outer catch ends the whole run.
                foreach(KeyValuePair<string, string[]> splist in lstMailboxes)
                {
                    Collection<PSObject> runspaceuser = null;

                    // Mode 0 is passed for entries marked Users and 10 for anything else. The
                    // returned objects must expose UserPrincipalName and RecipientType, plus
                    // Identity for Send On Behalf. A missing property comes back as null, and
                    // reading its Value then throws into the outer catch.
                    if (splist.Value[0] == "Users")
                    {
                        runspaceuser = ConnecttoServerPS(UserName, Password, 0, splist.Key, "", runspace, dicProxy, false, 0, "", null, null, null);
                    }

                    else
                    {
                        runspaceuser = ConnecttoServerPS(UserName, Password, 10, splist.Key, "", runspace, dicProxy, false, 0, "", null, null, null);
                    }

                    //Full Access Permission
                    if (FullAccessPermission && runspaceuser != null)
                    {
                        // A group entry can resolve to several recipients, and each one gets its
                        // own command and report row. RecipientType is compared as text, so only
                        // the exact value UserMailbox is processed; other recipients are logged
                        // and skipped.
                        foreach (var data in runspaceuser)
                        {
                            string username = (((System.Management.Automation.PSMemberInfo)data.Properties["UserPrincipalName"]).Value).ToString();
                            string type = (((System.Management.Automation.PSMemberInfo)data.Properties["RecipientType"]).Value).ToString();
                            Pipeline pipeline2 = null;

                            if (type == "UserMailbox")
                            {
                                if (GrantPermission)
                                {
                                    mycommand = new Command("Add-MailboxPermission");
                                }
                                else if (RemovePermission)
                                {
                                    mycommand = new Command("Remove-MailboxPermission");
                                }

                                // ObjectName is the mailbox the right is set on, and username is
                                // the recipient who receives it. InheritanceType All is sent for
                                // both grant and removal.
                                mycommand.Parameters.Add("Identity", ObjectName);
                                mycommand.Parameters.Add("User", username);
                                mycommand.Parameters.Add("AccessRights", "FullAccess");
                                mycommand.Parameters.Add("InheritanceType", "All");

                                // AutoMapping is sent only on a grant; the removal command
                                // receives no such parameter.
                                if (GrantPermission)
                                {
                                    if (AutoMapping)
                                    {
                                        mycommand.Parameters.Add("AutoMapping", true);
                                    }

                                    else
                                    {
                                        mycommand.Parameters.Add("Automapping", false);
                                    }
                                }

                                mycommand.Parameters.Add("Confirm", false);
                                // With ErrorAction SilentlyContinue, non-terminating cmdlet errors
                                // do not throw. Success therefore means only that Invoke returned
                                // without a terminating error.
                                mycommand.Parameters.Add("ErrorAction", "SilentlyContinue");
                                pipeline2 = runspace.CreatePipeline();
                                pipeline2.Commands.Add(mycommand);

                                try
                                {
                                    pipeline2.Invoke();
                                    status = "Success";
                                }
                                catch (Exception ex)
                                {
                                    // Failed is the only failure status for this right. The
                                    // exception text goes only to the log.
                                    status = "Failed";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FullAccess - SetMailboxPermissions", ex.Message);
                                }

                                string accessRights = "Full Access Permission";

                                if (DBType == (short)MailSuite.Support.DBType.Access || DBType == (short)MailSuite.Support.DBType.SQLite)
                                {
                                    // The user column records the whole selection entry, not the
                                    // individual user name resolved above. Rows are inserted here
                                    // for DBType 0 and 2 and collected only for DBType 1. No other
                                    // type gets a row for this right.
                                    Common.ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlValue(ObjectName) + "','" + EscapeSqlValue(splist) + "','" + prvilegesType + "','" + accessRights + "','" + EscapeSqlValue(status) + "')", Connection, oledbconn, sqliteConn, DBType, "SetMailboxPermissions");
                                }
                                else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                                {
                                    DataRow dr = reportTable.NewRow();
                                    dr["Object Name"] = ObjectName;
                                    dr["User Name"] = splist;
                                    dr["Access Type"] = prvilegesType;
                                    dr["Access Rights"] = accessRights;
                                    dr["Status"] = status;

                                    reportTable.Rows.Add(dr);
                                }
                            }
                            else
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailbxPermissions", username + " doesn't have User Mailbox.");
                            }
                        }
                    }

                    //Send As Permission
                    if (SendAsPermission && runspaceuser != null)
                    {
                        // This is the same recipient walk as for Full Access, except that
                        // non-mailbox recipients are skipped here without a log entry.
                        foreach (var data in runspaceuser)
                        {
                            string username2 = (((System.Management.Automation.PSMemberInfo)data.Properties["UserPrincipalName"]).Value).ToString();
                            string type = (((System.Management.Automation.PSMemberInfo)data.Properties["RecipientType"]).Value).ToString();

                            if (type == "UserMailbox")
                            {
                                if (GrantPermission)
                                {
                                    mycommand = new Command("Add-RecipientPermission");
                                }

                                else if (RemovePermission)
                                {
                                    mycommand = new Command("Remove-RecipientPermission");
                                }

                                mycommand.Parameters.Add("Identity", ObjectName);
                                mycommand.Parameters.Add("AccessRights", "SendAs");
                                // Send As names the recipient through Trustee rather than User.
                                // The right is granted or removed on ObjectName.
                                mycommand.Parameters.Add("Trustee", username2);
                                mycommand.Parameters.Add("Confirm", false);
                                mycommand.Parameters.Add("ErrorAction", "SilentlyContinue");
                                Pipeline pipeline2 = null;
                                pipeline2 = runspace.CreatePipeline();
                                pipeline2.Commands.Add(mycommand);

                                try
                                {
                                    pipeline2.Invoke();
                                    status = "Success";
                                }
                                catch (Exception ex)
                                {
                                    status = "Failed";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendAs - SetMailboxPermissions", ex.Message);
                                }

                                string accessRights = "Send As Permission";

                                if (DBType == (short)MailSuite.Support.DBType.Access || DBType == (short)MailSuite.Support.DBType.SQLite)
                                {
                                    // The same DBType rule as for Full Access applies: only 0, 1
                                    // and 2 record a Send As result.
                                    Common.ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlValue(ObjectName) + "','" + EscapeSqlValue(splist) + "','" + prvilegesType + "','" + accessRights + "','" + EscapeSqlValue(status) + "')", Connection, oledbconn, sqliteConn, DBType, "SetMailboxPermissions");
                                }

                                else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                                {
                                    DataRow dr = reportTable.NewRow();
                                    dr["Object Name"] = ObjectName;
                                    dr["User Name"] = splist;
                                    dr["Access Type"] = prvilegesType;
                                    dr["Access Rights"] = accessRights;
                                    dr["Status"] = status;

                                    reportTable.Rows.Add(dr);
                                }
                            }
                        }
                    }

                    //Send On behalf Of
                    if (SendOnbehalfOf && runspaceuser != null)
                    {
                        //get existing delegates
                        if (delegates.Count == 0)
                        {
                            // Reads the current GrantSendOnBehalfTo of ObjectName so that the list
                            // sent to Set-Mailbox below keeps the existing delegates. If the list
                            // is still empty afterwards, the read repeats on the next entry and
                            // then picks up whatever Set-Mailbox wrote.
                            Command findcommand = new Command("Get-Mailbox");
                            findcommand.Parameters.Add("Identity", ObjectName);
                            Pipeline pipeline2 = null;
                            pipeline2 = runspace.CreatePipeline();
                            pipeline2.Commands.Add(findcommand);
                            try
                            {
                                Collection<PSObject> runspaceuser2 = pipeline2.Invoke();
                                PSPropertyInfo results1 = null;
                                // If Get-Mailbox returns several objects, only the property of the
                                // last one is kept.
                                foreach (PSObject PSObjdata in runspaceuser2)
                                {
                                    results1 = PSObjdata.Properties["GrantSendOnBehalfTo"];
                                }
                                // If the lookup returned nothing, results1 is null and this
                                // throws. The catch then logs the error and skips this entry, so
                                // existing delegates are not overwritten.
                                object valueList = results1.Value is PSObject ? ((PSObject)results1.Value).BaseObject : results1.Value;

                                // The property value is unwrapped from a PSObject to its
                                // BaseObject before the IEnumerable test. Each delegate is stored
                                // as its ToString text, and a value that is not enumerable adds
                                // nothing.
                                if (valueList is IEnumerable)
                                {
                                    IEnumerator valueEnumerator = ((IEnumerable)valueList).GetEnumerator();

                                    while (valueEnumerator.MoveNext())
                                    {
                                        delegates.Add(valueEnumerator.Current.ToString());
                                    }
                                }
                            }

                            catch (Exception ex)
                            {
                                // Clearing the list leaves it empty, so the next entry tries the
                                // read again.
                                delegates.Clear();
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendOnbahalf - SetMailboxPermissions", ex.Message);
                                continue;
                            }
                        }

                        //add or remove new delegated mailboxes
                        if (runspaceuser != null)
                        {
                            if (runspaceuser.Count > 0)
                            {
                                // New delegates are identified by their Identity property, not the
                                // UserPrincipalName used for the other two rights. A grant appends
                                // without checking for an equal entry. A removal drops only the
                                // first entry whose text matches exactly, so the Identity text
                                // must match the form read back from GrantSendOnBehalfTo for the
                                // removal to take effect.
                                foreach (PSObject delegado in runspaceuser)
                                {
                                    string userName = string.Empty;
                                    userName = (((System.Management.Automation.PSMemberInfo)delegado.Properties["Identity"]).Value).ToString();

                                    string type = (((System.Management.Automation.PSMemberInfo)delegado.Properties["RecipientType"]).Value).ToString();
                                    if (type == "UserMailbox")
                                    {
                                        if (GrantPermission)
                                        {
                                            delegates.Add(userName);
                                        }
                                        else if (RemovePermission)
                                        {
                                            delegates.Remove(userName);
                                        }
                                    }
                                }
                            }
                        }
                        // Set-Mailbox receives the whole delegates list, which replaces the
                        // GrantSendOnBehalfTo value of the mailbox, so the list must hold every
                        // delegate to keep. One status and one report row are recorded per entry,
                        // not per recipient.
                        mycommand = new Command("Set-Mailbox");
                        mycommand.Parameters.Add("Identity", ObjectName);
                        mycommand.Parameters.Add("GrantSendOnBehalfTo", delegates);
                        Pipeline pipeline1 = null;
                        pipeline1 = runspace.CreatePipeline();
                        pipeline1.Commands.Add(mycommand);

                        try
                        {
                            pipeline1.Invoke();
                            status = "Success";
                        }
                        catch (Exception ex)
                        {
                            status = "Failed";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendOnbahalf - SetMailboxPermissions", ex.Message);
                        }

                        string accessRights2 = "Send On Behalf Permission";

                        if (DBType == (short)MailSuite.Support.DBType.Access)
                        {
                            // onBehalfUserName is never assigned in this method, so the user
                            // column is written as an empty string for this right. Like the
                            // other rights, Send On Behalf also records a row for DBType 2.
                            Common.ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlValue(ObjectName) + "','" + EscapeSqlValue(onBehalfUserName) + "','" + prvilegesType + "','" + accessRights2 + "','" + EscapeSqlValue(status) + "')", Connection, oledbconn, sqliteConn, DBType, "SetMailboxPermissions");
                        }

                        else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                        {
                            DataRow dr = reportTable.NewRow();
                            dr["Object Name"] = ObjectName;
                            dr["User Name"] = onBehalfUserName;
                            dr["Access Type"] = prvilegesType;
                            dr["Access Rights"] = accessRights2;
                            dr["Status"] = status;

                            reportTable.Rows.Add(dr);
                        }

                        else if (DBType == (short)MailSuite.Support.DBType.SQLite)
                        {
                            Common.ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlValue(ObjectName) + "','" + EscapeSqlValue(onBehalfUserName) + "','" + prvilegesType + "','" + accessRights2 + "','" + EscapeSqlValue(status) + "')", Connection, oledbconn, sqliteConn, DBType, "SetMailboxPermissions");
                        }
                    }                  
                }
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxPermissions", ex.Message);
                return;
            }

            finally
            {
                //Report Export
                try
                {
                    // Rows gathered for SQL Server are bulk copied here even when the method left
                    // through the catch, so results recorded before a failure are still saved.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxPermissions", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Only a SQL Server call created the table, so only then is it cleared and
                    // released.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        reportTable.Rows.Clear();
                        reportTable = null;
                    }
                }
                catch (Exception ex)
                {

                }
            }

        }

        /// <summary>
        /// For each selected user or group, sets one folder permission entry on ObjectName for
        /// every mailbox recipient. Any existing entry for the recipient is removed first, and on a
        /// grant a new entry with the requested rights is added. The status is Success or the
        /// exception message.
        /// </summary>
        public void SetMailboxFolderPermissions(string UserName, string Password, string TableName, string ObjectPath, string ObjectName,Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, Dictionary<short, string[]> dicProxy, string FoldPermission, Dictionary<string, string[]> UserSelection, bool GrantPermission, bool RemovePermission, List<string> CustomFolderPermission)
        {
            try
            {
                if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    reportTable = new DataTable();
                    AddReportColumns(reportTable, 24);
                }

                string status = string.Empty;
                System.Management.Automation.PowerShell powerShell = System.Management.Automation.PowerShell.Create();
                Command mycommand = null;
                string prvilegesType = string.Empty;

                // Grant wins when both flags are set. This label only feeds the report; the
                // commands below choose their action from GrantPermission alone.
                if (GrantPermission)
                {
                    prvilegesType = "Grant";
                }

                else if (RemovePermission)
                {
                    prvilegesType = "Remove";
                }

                foreach (KeyValuePair<string, string[]> splist in UserSelection)
                {
                    Collection<PSObject> runspaceuser = null;

                    if (splist.Value[0] == "Users")
                    {
                        runspaceuser = ConnecttoServerPS(UserName, Password, 0, splist.Key, "", runspace, dicProxy, false, 0, "", null, null, null);
                    }

                    else
                    {
                        runspaceuser = ConnecttoServerPS(UserName, Password, 10, splist.Key, "", runspace, dicProxy, false, 0, "", null, null, null);
                    }

                    // A null result from ConnecttoServerPS skips the entry without a report row.
                    if (runspaceuser != null)
                    {
                        foreach (var data in runspaceuser)
                        {
                            string username = (((System.Management.Automation.PSMemberInfo)data.Properties["UserPrincipalName"]).Value).ToString();
                            string type = (((System.Management.Automation.PSMemberInfo)data.Properties["RecipientType"]).Value).ToString();

                            if (type == "UserMailbox")
                            {
                                // The removal runs for every mailbox recipient whatever the flags
                                // are. A grant therefore replaces an existing entry instead of
                                // adding a second one, and with neither flag set the recipient's
                                // entry is still removed.
                                mycommand = new Command("Remove-MailboxFolderPermission");
                                mycommand.Parameters.Add("Identity", ObjectName);
                                mycommand.Parameters.Add("User", username);
                                mycommand.Parameters.Add("Confirm", false);
                                mycommand.Parameters.Add("ErrorAction", "SilentlyContinue");
                                Pipeline pipeline2 = null;
                                pipeline2 = runspace.CreatePipeline();
                                pipeline2.Commands.Add(mycommand);
                                try
                                {
                                    pipeline2.Invoke();
                                    status = "Success";
                                }

                                catch (Exception ex)
                                {
                                    // A failure stores the exception message as the status. On a
                                    // grant, the add below overwrites it, so the recorded status
                                    // reflects the removal only when no add is attempted.
                                    status = ex.Message.ToString();
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions", ex.Message);
                                }

                                if (GrantPermission)
                                {
                                    mycommand = new Command("Add-MailboxFolderPermission");

                                    // When FoldPermission is "None", CustomFolderPermission
                                    // decides the rights. If it holds, for example, ReadItems and
                                    // CreateItems, that list is sent as AccessRights; if it is
                                    // empty, "None" itself is sent. Any other FoldPermission value
                                    // is sent as a single right. CustomFolderPermission must not
                                    // be null in the "None" case, or Count throws into the outer
                                    // catch.
                                    if (FoldPermission == "None")
                                    {
                                        if (CustomFolderPermission.Count > 0)
                                        {
                                            mycommand.Parameters.Add("AccessRights", CustomFolderPermission);
                                        }
                                        else
                                        {
                                            mycommand.Parameters.Add("AccessRights", FoldPermission);
                                        }
                                    }

                                    else
                                    {
                                        mycommand.Parameters.Add("AccessRights", FoldPermission);
                                    }

                                    mycommand.Parameters.Add("Identity", ObjectName);
                                    mycommand.Parameters.Add("User", username);
                                    mycommand.Parameters.Add("Confirm", false);
                                    mycommand.Parameters.Add("ErrorAction", "SilentlyContinue");
                                    Pipeline pipeline1 = null;
                                    pipeline1 = runspace.CreatePipeline();
                                    pipeline1.Commands.Add(mycommand);
                                    try
                                    {
                                        pipeline1.Invoke();
                                        status = "Success";
                                    }

                                    catch (Exception ex)
                                    {
                                        status = ex.Message.ToString();
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions", ex.Message);
                                    }
                                }
                                // The Access Rights column records FoldPermission, so it shows
                                // "None" even when the custom list was sent. Access and every
                                // DBType other than SQL Server run the same INSERT.
                                if (DBType == (short)MailSuite.Support.DBType.Access)
                                {
                                    Common.ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlValue(ObjectName) + "','" + EscapeSqlValue(splist) + "','" + prvilegesType + "','" + EscapeSqlValue(FoldPermission) + "','" + EscapeSqlValue(status) + "')", Connection, oledbconn, sqliteConn, DBType, "SetMailboxFolderPermissions");
                                }
                                else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                                {
                                    DataRow dr = reportTable.NewRow();
                                    dr["Object Name"] = ObjectName;
                                    dr["User Name"] = splist;
                                    dr["Access Type"] = prvilegesType;
                                    dr["Access Rights"] = FoldPermission;
                                    dr["Status"] = status;

                                    reportTable.Rows.Add(dr);
                                }
                                else
                                {
                                    Common.ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlValue(ObjectName) + "','" + EscapeSqlValue(splist) + "','" + prvilegesType + "','" + EscapeSqlValue(FoldPermission) + "','" + EscapeSqlValue(status) + "')", Connection, oledbconn, sqliteConn, DBType, "SetMailboxFolderPermissions");
                                }

                            }
                            else
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailbxFolderPermissions", username + " doesn't have User Mailbox.");
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions", ex.Message);
                return;
            }

            finally
            {
                //Report Export
                try
                {
                    // As in SetMailboxPermissions, the collected rows are bulk copied even after
                    // the outer catch has run.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        reportTable.Rows.Clear();
                        reportTable = null;
                    }
                }
                catch (Exception ex)
                {

                }
            }

        }

        /// <summary>
        /// Adds or removes each user in UserCollection as a member of the role group named by
        /// RoleCollection.Key, with one command and one report row per user. Each key is passed as
        /// Member, and Value[0] is recorded as the user's e-mail address. Grant wins when both
        /// flags are set. One flag must be true: with neither, mycommand stays null, the first
        /// Parameters.Add throws, and the outer catch ends the run with nothing recorded.
        /// </summary>
        public void ManageAdminRoleMembers(string UserName, string Password, string TableName, string ObjectPath, string ObjectName,Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, Dictionary<string, string[]> UserCollection, KeyValuePair<string, string[]> RoleCollection, bool GrantUser, bool RemoveUser)
        {
            try
            {
                // This report uses its own four columns, created here rather than through
                // AddReportColumns, and the rows below fill them by name.
                if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    reportTable = new DataTable();
                    reportTable.Columns.Add("Role Name");
                    reportTable.Columns.Add("User Name");
                    reportTable.Columns.Add("User Email Address");
                    reportTable.Columns.Add("Status");
                }

                string rolevalues = RoleCollection.Key;
                string status = string.Empty;               
                Command mycommand = null;
                System.Management.Automation.PowerShell powerShell = System.Management.Automation.PowerShell.Create();

                // An entry with an empty Value array throws at Value[0], which ends the loop
                // through the outer catch and skips the remaining users.
                foreach (KeyValuePair<string, string[]> userCol in UserCollection)
                {
                    string USERCOLKEY = userCol.Key;
                    string USERCOLVAL = userCol.Value[0];

                    if (GrantUser)
                    {
                        mycommand = new Command("Add-RoleGroupMember");
                    }
                    else if (RemoveUser)
                    {
                        mycommand = new Command("Remove-RoleGroupMember");
                    }

                    mycommand.Parameters.Add("Identity", rolevalues);
                    mycommand.Parameters.Add("Member", USERCOLKEY);
                    mycommand.Parameters.Add("Confirm", false);

                    Pipeline pipeline1 = null;
                    pipeline1 = runspace.CreatePipeline();
                    pipeline1.Commands.Add(mycommand);

                    try
                    {
                        pipeline1.Invoke();
                        status = "Success";
                    }

                    catch (Exception ex)
                    {
                        // The exception message becomes the status, so a failed row holds the
                        // error text rather than a fixed word.
                        status = ex.Message.ToString();
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManageAdminRoleMembers", ex.Message);
                    }

                    // Access and every type other than SQL Server run the same four-value INSERT.
                    // Its value order is role, user, e-mail and status, and it must match the
                    // column layout of TableName.
                    if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        Common.ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlValue(rolevalues) + "','" + EscapeSqlValue(USERCOLKEY) + "','" + EscapeSqlValue(USERCOLVAL) + "','" + EscapeSqlValue(status) + "')", Connection, oledbconn, sqliteConn, DBType, TableName);
                    }
                    else if(DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        DataRow dr = reportTable.NewRow();
                        dr["Role Name"] = rolevalues;
                        dr["User Name"] = USERCOLKEY;
                        dr["User Email Address"] = USERCOLVAL;
                        dr["Status"] = status;

                        reportTable.Rows.Add(dr);
                    }
                    else
                    {
                        Common.ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlValue(rolevalues) + "','" + EscapeSqlValue(USERCOLKEY) + "','" + EscapeSqlValue(USERCOLVAL) + "','" + EscapeSqlValue(status) + "')", Connection, oledbconn, sqliteConn, DBType, TableName);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManageAdminRoleMembers", ex.Message);
                return;
            }


            finally
            {
                //Report Export
                try
                {
                    // Rows for SQL Server are bulk copied even when the loop ended through the
                    // outer catch, so users processed before a failure still appear in the report.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManageGroupMembers", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        reportTable.Rows.Clear();
                        reportTable = null;
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

    }
}
