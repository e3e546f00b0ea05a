/*
 * Builds and runs the background work behind a report form. DoWork chooses a path from the static
 * report name or id. For the per-user security and OneDrive reports it walks every recipient and
 * that report's table list. BuildManagerUserReportQuery reads matching rows from the configured
 * backend (Access through OleDb, SQL Server or SQLite) and appends a caption row and data rows to
 * the shared MainTable. LoadOneDriveinformationintoDatatable then empties
 * CommonGridForSecurityReport and writes MainTable into it, by bulk copy or by row-by-row INSERT
 * text built with ConvertValueToDbtype. The connection fields, MainTable and recordsTable are
 * shared instance state across these calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using System.Globalization;
using System.Data.SQLite;
using System.Data.SqlTypes;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Linq;
using System.Data.Common;

namespace IxneVio
{
    public partial class FrmDisplay: System.Windows.Forms.Form
    {
        /// <summary>
        /// BackgroundWorker runs this handler off the UI thread. Any exception is logged and
        /// swallowed, so RunWorkerCompleted gets no error and the form closes as after a normal
        /// run.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // These three report names share the per-user path, which fills MainTable row by
                // row and then stores it in the grid table.
                if (Valuestore.ReportName == "Security Impact Report for Users" || Valuestore.ReportName == "OneDrive User Permissions" || Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                {
                    // The collection is keyed by e-mail address, and each value is a string array
                    // whose first element is used as the display name. When it is null, nothing is
                    // queried or stored.
                    NormeBex.MailboxCategory.RecipientCollection = Valuestore.RecipientCollection;
                    if (NormeBex.MailboxCategory.RecipientCollection != null)
                    {
                        foreach (KeyValuePair<string, string[]> entry in NormeBex.MailboxCategory.RecipientCollection)
                        {
                            var Username = string.Empty;
                            // An empty value array throws here; the outer catch then stops the
                            // loop for every remaining recipient.
                            Username = entry.Value[0];
                            var EmailAddress = entry.Key;
                            string tableName;

                            // The table list is fetched again for each recipient, so each pass
                            // gets a fresh list before the extra name is added.
                            FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out List<string> tablename);
                            tablename.Add("CommonGridForSecurityReport");
                            string[] arrLine = tablename.ToArray();
                            // The bound Length-2 stops just before the appended
                            // CommonGridForSecurityReport entry. For example, if GetTableNames
                            // returns three names the array has four, j runs 0..2, and only the
                            // three returned tables are queried.
                            for (int j = 0; j <= arrLine.Length - 2; j++)
                            {
                                tableName = arrLine[j];
                                this.BuildManagerUserReportQuery(this.dgvGroupMembersReports, tableName, Username, EmailAddress);
                            }
                        }
                        // Runs once, after every recipient has been appended, so the grid table
                        // receives the whole accumulated MainTable in one write.
                        this.LoadOneDriveinformationintoDatatable(MainTable);
                    }
                }
                else if(Valuestore.ReportName == "Audit and Compliance Reports")
                {
                    // The audit branch tests two different fields, reportNameAll and
                    // currentReportName, which are set outside this handler; when none matches,
                    // nothing is done.
                    if (reportNameAll == "AuditQuery2")
                    {
                        this.BuildAuditReportQuery();
                    }
                    else if (currentReportName == "AuditUser7")
                    {
                        // The aggregated results land in ResultLoginTable for later display;
                        // SourceLoginTable must already be filled.
                        ResultLoginTable = GetAggregatedLastLoginTable(SourceLoginTable);
                    }
                    else if (currentReportName == "AuditUser10")
                    {
                        ResultLoginTable = GetAggregatedRecentPasswordTable(SourceLoginTable);
                    }
                    else if (currentReportName == "AuditQuery1")
                    {                        
                        ResultLoginTable = GetEventValuesFromDb();
                    }
                }
               
               
                else if (Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName=="Mail Attachments" || Valuestore.ReportId == "MI13")
                {
                    this.BuildMailDetailsQuery(this.dgvExchangeReports);
                }
                else
                {
                    // Every report not matched above falls through to the generic query against
                    // the Exchange list view.
                    this.BuildQuery(this.dgvExchangeReports);
                }
            }
            catch (Exception errorLogException)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "backgroundWorker1_DoWork", errorLogException.Message);
            }
        }

        /// <summary>
        /// The form closes whether the work finished, failed or was cancelled.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
        }
               
        void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // CancelAsync only sets CancellationPending on the worker. It throws
                // InvalidOperationException when WorkerSupportsCancellation is false, and the
                // catch below logs that.
                this.backgroundWorker1.CancelAsync();
            }
            catch (Exception errorLogException)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "backgroundWorker1_DoWork", errorLogException.Message);
            }
        }

        /// <summary>
        /// Handles one user and one table. It makes sure MainTable has the Header columns this
        /// table needs, reads the user's records into recordsTable, and appends a caption row of
        /// column names followed by one row per record. When no record is found it appends a
        /// placeholder row instead. Every row starts with the "name (email)" label in cell 0 and
        /// the section heading in cell 1.
        /// </summary>
        private void BuildManagerUserReportQuery(ListView grdUserReport, string TableName,string Username,string EmailAddress)
        {
            try
            {
                var reportDatabaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                // If any one of the three connections is null, all three out fields are
                // overwritten by a new open call for the configured DBType.
                if (this.connection == null || this.oledbconn == null || this.sqliteConn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportDatabaseName, out this.connection, out this.oledbconn, out this.sqliteConn, Valuestore.DBType,"",Valuestore.accessdblocation);
                }
                
                string usernamefilter = string.Empty;
                // Single quotes are doubled so the name can sit inside a SQL string literal; for
                // example, O'Brien becomes O''Brien. The doubled form is also what the placeholder
                // row shows.
                if (Username.ToString().Contains("'"))
                {
                    Username = Username.ToString().Replace("'", "''");
                }

                // The escaped copy goes only into the filter text. The unescaped EmailAddress is
                // still passed to the record readers, which escape it themselves.
                string emailAddressFilter = EmailAddress;
                if (emailAddressFilter != null && emailAddressFilter.Contains("'"))
                {
                    emailAddressFilter = emailAddressFilter.Replace("'", "''");
                }

                // Only these two categories produce rows; for any other category the method reads
                // nothing and adds nothing.
                if (Valuestore.ReportCategory == "SecurityImpactReport" || Valuestore.ReportCategory == "SharepointOneDriveReport")
                {
                    // A new table for each call means one table's records never mix with another's
                    // in the caption and data loops.
                    this.recordsTable = new System.Data.DataTable();
                    
                    DataRow row = MainTable.NewRow();
                    string heading = string.Empty;
                    // Each branch sets the heading shown in cell 1 and adds Header1..HeaderN if
                    // missing. The Contains check makes repeated calls across users and tables add
                    // each column only once. For example, this branch guarantees Header1..Header8
                    // exist.
                    if (TableName == "ManagerGroupSecurityReport")
                    {
                        heading = "Group Membership";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string Header = "Header" + j.ToString();
                            if (!MainTable.Columns.Contains(Header))
                            {
                                MainTable.Columns.Add(Header, System.Type.GetType("System.String"));
                            }
                        }
                        // string.Format with no placeholders just returns the concatenated text.
                        // It is appended after the session condition to limit rows to this user.
                        usernamefilter = string.Format(" AND [E-mail Address] = '" + emailAddressFilter + "'");
                    }
                    else if (TableName == "ManagerDistGroupSecurityReport")
                    {
                        heading = "Distribution Group Membership";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string Header = "Header" + j.ToString();
                            if (!MainTable.Columns.Contains(Header))
                            {
                                MainTable.Columns.Add(Header, System.Type.GetType("System.String"));
                            }
                        }
                        usernamefilter = string.Format(" AND [E-mail Address] = '" + emailAddressFilter + "'");
                    }
                    else if (TableName == "ManagerAdminSecurityReport")
                    {
                        // The admin-roles table gets seven header columns, one fewer than most
                        // other sections.
                        heading = "Administration Roles";
                        for (int i = 7, j = 1; j <= i; j++)
                        {
                            string Header = "Header" + j.ToString();
                            if (!MainTable.Columns.Contains(Header))
                            {
                                MainTable.Columns.Add(Header, System.Type.GetType("System.String"));
                            }
                        }
                        usernamefilter = string.Format(" AND [E-mail Address] = '" + emailAddressFilter + "'");
                    }
                    else if (TableName == "ManagerMBSecurityReport")
                    {
                        heading = "Other User Mailbox Access";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string Header = "Header" + j.ToString();
                            if (!MainTable.Columns.Contains(Header))
                            {
                                MainTable.Columns.Add(Header, System.Type.GetType("System.String"));
                            }
                        }
                        // The mailbox access tables match on the [User E-mail Address] column, not
                        // [E-mail Address].
                        usernamefilter = string.Format(" AND [User E-mail Address] = '" + emailAddressFilter + "'");
                    }
                    else if (TableName == "ManagerSharesMBSecurityReport")
                    {
                        heading = "Shared Mailbox Access";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string Header = "Header" + j.ToString();
                            if (!MainTable.Columns.Contains(Header))
                            {
                                MainTable.Columns.Add(Header, System.Type.GetType("System.String"));
                            }
                        }
                        usernamefilter = string.Format(" AND [User E-mail Address] = '" + emailAddressFilter + "'");
                    }
                    else if (TableName == "ManagerPubFoldSecurityReport")
                    {
                        heading = "Public Folder Access";
                        for (int i = 8, j = 1; j <= i; j++)
                        {
                            string Header = "Header" + j.ToString();
                            if (!MainTable.Columns.Contains(Header))
                            {
                                MainTable.Columns.Add(Header, System.Type.GetType("System.String"));
                            }
                        }
                        usernamefilter = string.Format(" AND [User E-mail Address] = '" + emailAddressFilter + "'");
                    }
                    else if (TableName == "ManagerLicenseSecurityReport")
                    {
                        heading = "License Granted for the User";
                        // The license table needs nine header columns.
                        for (int i = 9, j = 1; j <= i; j++)
                        {
                            string Header = "Header" + j.ToString();
                            if (!MainTable.Columns.Contains(Header))
                            {
                                MainTable.Columns.Add(Header, System.Type.GetType("System.String"));
                            }
                        }
                        usernamefilter = string.Format(" AND [E-mail Address] = '" + emailAddressFilter + "'");
                    }
                    
                    else if (TableName == "ManagerOneDriveSecurityReport")
                    {
                        // This branch sets no filter; the OneDrive readers build their own user
                        // filter from the name and address.
                        heading = "OneDrive Access";
                        for (int i = 13, j = 1; j <= i; j++)
                        {
                            string Header = "Header" + j.ToString();
                            if (!MainTable.Columns.Contains(Header))
                            {
                                MainTable.Columns.Add(Header, System.Type.GetType("System.String"));
                            }
                        }
                    }


                    // The DBType value picks which connection field and reader are used. For an
                    // unmatched type recordsTable stays empty and has no columns.
                    if (Valuestore.DBType == (int)DBType.Access)
                    {
                        getRecordsFromMdb(TableName, this.oledbconn, Username, EmailAddress, ref recordsTable, usernamefilter);
                    }
                    else if (Valuestore.DBType == (int)DBType.SQLServer)
                    {
                        getRecordsFromSql(TableName, this.connection, Username, EmailAddress, ref recordsTable, usernamefilter);
                    }
                    else if (Valuestore.DBType == (int)DBType.SQLite)
                    {
                        getRecordsFromSqlite(TableName, this.sqliteConn, Username, EmailAddress, ref recordsTable, usernamefilter);
                    }
                    // These names are only consulted by the Security Impact caption loop, which
                    // leaves the matching cells empty.
                    List<string> columsList = new List<string>();
                    if (Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                    {
                        columsList.AddRange(new[] { "SessionIndex", "CurrentDate", "User DisplayName", "External" });
                    }
                    else if (Valuestore.ReportName == "OneDrive User Permissions")
                    {
                        columsList.AddRange(new[] { "Account Type","SessionIndex", "CurrentDate", "User DisplayName", "External" });
                    }
                    else if (Valuestore.ReportName == "Security Impact Report for Users")
                    {
                        columsList.AddRange(new[] { "SessionIndex", "CurrentDate" });
                    }
                    var username = string.Format("{0} ({1})", Username, EmailAddress);

                    // This replaces the row made earlier, so the caption starts from a blank row.
                    row = MainTable.NewRow();
                    if (recordsTable.Rows.Count > 0)
                    {
                        // Column names are copied out once so the caption loops can index them by
                        // position.
                        var columnNames = recordsTable.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray();
                        int k = 0;
                        row[0] = username;
                        row[1] = heading;
                        if (Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive User Permissions")
                        {
                            // For the OneDrive reports every column name is written from cell 2
                            // on. For example, 10 columns fill cells 2..11, so MainTable needs at
                            // least 12 columns; the OneDrive branch guarantees Header1..Header13.
                            int i = 2;
                            for (k = 0; k < recordsTable.Columns.Count; k++)
                            {
                                row[i] = columnNames[k];
                                i++;
                            }
                        }
                        else if (Valuestore.ReportName == "Security Impact Report for Users")
                        {
                            // Here the cell index starts at 2 and the name index k at 0, and both
                            // stop when the cell reaches Columns.Count. With 6 columns, cells 2..5
                            // get names 0..3 and the last two names are not placed. Names listed
                            // in columsList leave their cell empty.
                            for (int i = 2; i < recordsTable.Columns.Count; i++)
                            {
                                if (!columsList.Contains(columnNames[k]))
                                {
                                    row[i] = columnNames[k];
                                }
                                k++;
                            }
                        }
                        MainTable.Rows.Add(row);
                       
                        if (Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive User Permissions")
                        {
                            // Each record becomes one MainTable row: label, heading, then all of
                            // the record's values shifted right by two cells.
                            foreach (DataRow dr in recordsTable.Rows)
                            {
                                int j = 0;
                                row = MainTable.NewRow();
                                row[0] = username;
                                row[1] = heading;
                                int c = 2;                                
                                for (j = 0; j < recordsTable.Columns.Count; j++)
                                {
                                    row[c] = dr.ItemArray[j];
                                    c++;
                                }
                                MainTable.Rows.Add(row);
                            }
                        }
                        else if (Valuestore.ReportName == "Security Impact Report for Users")
                        {
                            foreach (DataRow dr in recordsTable.Rows)
                            {
                                int j = 0;
                                row = MainTable.NewRow();
                                row[0] = username;
                                row[1] = heading;
                              
                                // This uses the same offset as the caption: cells 2..Count-1
                                // receive values 0..Count-3, so values line up under their names.
                                for (int i = 2; i < recordsTable.Columns.Count; i++)
                                {
                                    row[i] = dr.ItemArray[j];
                                    j++;
                                }
                                MainTable.Rows.Add(row);
                            }
                        }
                    }
                    else
                    {
                        // With no records the caption is still built from whatever columns the
                        // reader left in recordsTable. If the query never ran, there are no
                        // columns and the row holds only label and heading.
                        var columnNames = recordsTable.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName).ToArray();
                        int k = 0;
                        row[0] = username;
                        row[1] = heading;
                        int i = 2;
                        int j = 0;
                        if (Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive User Permissions")
                        {
                            for (k = 0; k < recordsTable.Columns.Count; k++)
                            {
                                row[i] = columnNames[k];
                                i++;
                            }
                        }
                        else if (Valuestore.ReportName == "Security Impact Report for Users")
                        {
                            for (int l = 2; l < recordsTable.Columns.Count; l++)
                            {
                                if (!columsList.Contains(columnNames[k]))
                                {
                                    row[l] = columnNames[k];
                                }
                                k++;
                            }
                        }                        
                        MainTable.Rows.Add(row);

                        j = 0;
                        // The placeholder row puts the user name in cell 2 and "--NA--" in every
                        // further cell the loop reaches, so the user still appears with an empty
                        // section.
                        row = MainTable.NewRow();
                        row[0] = username;
                        row[1] = heading;
                        if (Valuestore.ReportName == "OneDrive Non-Owner Permissions" || Valuestore.ReportName == "OneDrive User Permissions")
                        {
                            // z counts cells from 2 for as many steps as recordsTable has columns.
                            // With 4 columns, cells 2..5 get the name followed by three "--NA--".
                            int z = 2;
                            for (j = 0; j < recordsTable.Columns.Count; j++)
                            {
                                if (z == 2)
                                {
                                    row[z] = Username;
                                }
                                else
                                {
                                    row[z] = "--NA--";
                                }
                                z++;
                            }
                        }
                        else if (Valuestore.ReportName == "Security Impact Report for Users")
                        {
                            // This loop stops at Columns.Count itself, the same bound as the
                            // Security Impact caption and data rows.
                            for (int z = 2; z < recordsTable.Columns.Count; z++)
                            {
                                if (z == 2)
                                {
                                    row[z] = Username;
                                }
                                else
                                {
                                    row[z] = "--NA--";
                                }
                            }
                        }                        
                        MainTable.Rows.Add(row);
                    }
                }                                
            }
            catch (Exception errorLogException)
            {
                // Errors are logged and swallowed. Rows appended before the failure stay in
                // MainTable and are still stored later.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "BuildManagerUserReportQuery", errorLogException.Message);
            }
        }

        /// <summary>
        /// Builds a SELECT limited to the table's highest SessionIndex, with a report-specific
        /// filter, and fills the caller's recordsTable. The query parameter carries the caller's
        /// filter, but both OneDrive reports replace it with their own.
        /// </summary>
        private void getRecordsFromSqlite(string tableName, System.Data.SQLite.SQLiteConnection sqlConnection, string Username, string EmailAddr, ref DataTable recordsTable, string query)
        {
            try
            {
                string sql = string.Empty;
                if (EmailAddr != null && EmailAddr.Contains("'"))
                {
                    EmailAddr = EmailAddr.Replace("'", "''");
                }
                // sql stays empty when Username is empty or when the report name matches none of
                // the branches.
                if (Username != "")
                {
                    if (Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                    {
                        // Non-owner rows are matched on the display-name column in the form "Name
                        // (email)". Username arrives already quote-doubled from the caller, and
                        // EmailAddr was doubled just above.
                        Username = string.Format("{0} ({1})", Username, EmailAddr);
                        query = string.Format(" AND [User DisplayName] = '{0}'", Username);
                        // Only the exact values "External" and "Internal" add a match on the
                        // [External] column, with a lower-case value. Any other value keeps just
                        // the display-name filter.
                        if (!string.IsNullOrEmpty(this.ODexternaluserfilter))
                        {
                            if (this.ODexternaluserfilter == "External")
                            {
                                query = string.Format(" AND [User DisplayName] = '{0}' AND [External] = '{1}'", Username, "external");
                            }
                            else if (this.ODexternaluserfilter == "Internal")
                            {
                                query = string.Format(" AND [User DisplayName] = '{0}' AND [External] = '{1}'", Username, "internal");
                            }
                        }
                        // The subquery keeps rows from the newest session only. COLLATE NOCASE
                        // attaches to the last operand of the appended filter, so the final
                        // comparison ignores case.
                        sql = string.Format("SELECT [Folder or File Name],[Object Type],[Folder or File URL],[Account Name], [Email Address], [Account Type],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", tableName, query);
                    }
                    else if (Valuestore.ReportName == "OneDrive User Permissions")
                    {
                        // The user-permissions report filters on [Email Address] instead of the
                        // display name, using the quote-doubled address.
                        query = string.Format(" AND [Email Address] = '" + EmailAddr + "'");
                        sql = string.Format("SELECT [Account Name], [Email Address], [Folder or File Name],[Object Type],[Folder or File URL],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", tableName, query);
                    }
                    else if (Valuestore.ReportName == "Security Impact Report for Users")
                    {

                        // SELECT * makes the column order, including SessionIndex and CurrentDate,
                        // whatever the table defines. The caption and data loops in the caller
                        // depend on that order.
                        sql = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", tableName,query);
                    }
                }
                SQLiteCommand command = new SQLiteCommand(sql, sqliteConn);
                command.CommandTimeout = 0;
                SQLiteDataAdapter sda = new SQLiteDataAdapter(command);
                // Fill appends to the passed table; ref lets it fill the caller's recordsTable
                // directly. A data adapter opens a closed connection itself for the fill.
                sda.Fill(recordsTable);
                sqliteConn.Close();
                sda.Dispose();
            }
            catch (Exception errorLogException)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", errorLogException.Message);
            }
        }

        /// <summary>
        /// Replaces the contents of CommonGridForSecurityReport with MainTable on the configured
        /// backend. Nothing happens when MainTable has no rows or when the chosen connection is not
        /// open. Any DBType other than SQL Server and Access uses the SQLite branch if that
        /// connection is open.
        /// </summary>
        private void LoadOneDriveinformationintoDatatable(DataTable MainTable)
        {
            SqlCommand cmd1;
            OleDbCommand cmd;
            SQLiteCommand cmd2;
            try
            {   
                if (MainTable.Rows.Count > 0)
                {
                    if (Valuestore.DBType == (int)DBType.SQLServer)
                    {
                        if (this.connection != null && (this.connection.State == System.Data.ConnectionState.Open))
                        {
                            var tableName = "CommonGridForSecurityReport";
                            // TRUNCATE removes every earlier row first, so the grid table holds
                            // only this run's output.
                            cmd1 = new SqlCommand("TRUNCATE TABLE [" + tableName + "]", this.connection);
                            // For SqlCommand, a timeout of 0 means no time limit.
                            cmd1.CommandTimeout = 0;
                            cmd1.ExecuteNonQuery();
                            cmd1.Dispose();
                            // With no column mappings, SqlBulkCopy maps columns by position, so
                            // MainTable's column order must match the table's.
                            this.SqlCopy(tableName, MainTable, this.connection);
                        }
                    }
                    else if (Valuestore.DBType == (int)DBType.Access)
                    {
                        if (this.oledbconn != null && (this.oledbconn.State == System.Data.ConnectionState.Open))
                        {
                            var tableName = "CommonGridForSecurityReport";
                            // Access uses the DELETE * form to clear the table before the
                            // row-by-row inserts.
                            cmd = new OleDbCommand("DELETE * FROM [" + tableName + "]", this.oledbconn);
                            cmd.CommandTimeout = 0;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                            this.LoadInMdb(this.oledbconn, tableName, MainTable);
                        }
                    }

                    else if (this.sqliteConn != null && (this.sqliteConn.State == System.Data.ConnectionState.Open))
                    {
                        var tableName = "CommonGridForSecurityReport";
                        cmd2 = new SQLiteCommand("DELETE FROM [" + tableName + "]", this.sqliteConn);
                        cmd2.CommandTimeout = 0;
                        cmd2.ExecuteNonQuery();
                        cmd2.Dispose();
                        this.LoadInSqlite(this.sqliteConn, tableName, MainTable);
                    }
                }
            }
            catch (Exception errorLogException)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName,ModuleName, "SqlCopy-Method " + errorLogException.Message);
            }
        }
        /// <summary>
        /// Streams the whole DataTable into the named SQL Server table, sending rows to the server
        /// 50 at a time. Bulk-copy SQL errors are logged with an extra prefix; other failures are
        /// logged by the outer catch. Neither is rethrown.
        /// </summary>
        void SqlCopy(string DestinationTableName, DataTable SourceDatatable, SqlConnection Connection)
        {
            try
            {                
                SqlBulkCopy bulkcopy = new SqlBulkCopy(Connection);
                bulkcopy.BatchSize = 50;
                bulkcopy.DestinationTableName = DestinationTableName;                
                try
                {
                    bulkcopy.WriteToServer(SourceDatatable);
                }
                catch (SqlException ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName,"SqlCopy","Inside Sql Bulk Copy" + ex.Message);
                }
            }
            catch (Exception errorLogException)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName,"SqlCopy", errorLogException.Message);
            }
        }

        /// <summary>
        /// Writes each DataRow as its own INSERT naming every DataTable column in brackets. A
        /// failing row is logged and the loop moves on, so one bad row does not stop the others.
        /// </summary>
        private void LoadInMdb(OleDbConnection oledbconn, string TableName, DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();

                    // append insert head
                    sb.Append(string.Format("INSERT INTO [{0}] ", TableName));
                    sb.Append("(");

                    // loop through the field names


                    foreach (DataColumn field in dt.Columns)
                    {
                        try
                        {
                            sb.Append(string.Format("[{0}], ", field.ColumnName));

                        }
                        catch (Exception errorLogException)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadInMDB", errorLogException.Message);
                        }
                    }
                    // strip off comma
                    sb.Remove(sb.Length - 2, 1);


                    // close field names and prepare values
                    sb.Append(")");
                    sb.Append(" VALUES (");

                    // loop through fields again getting values this time

                    foreach (DataColumn field in dt.Columns)
                    {
                        string DatarowValue;
                        DatarowValue = dr[field.ColumnName].ToString();
                        // Empty text becomes null so ConvertValueToDbtype returns a typed SQL
                        // null. Its ToString gives Null, which the statement then reads as the
                        // NULL keyword.
                        if (DatarowValue == "")
                        {
                            DatarowValue = null;
                        }
                        object fValue = ConvertValueToDbtype(DatarowValue, field.DataType.FullName);
                        // Strings, dates and GUIDs come back already wrapped in quotes, while
                        // numbers and booleans are written bare.
                        sb.Append(string.Format("{0}, ", fValue));
                    }

                    // strip off comma
                    sb.Remove(sb.Length - 2, 1);

                    // close values
                    string sqldata;
                    sqldata = sb.Append(")").ToString();
                    // Collapses doubled brackets; for example, a column already named "[Name]"
                    // would otherwise appear as "[[Name]]".
                    if (sqldata.ToLower().Contains("[["))
                    {
                        sqldata = sqldata.Replace("[[", "[");
                    }
                    if (sqldata.ToLower().Contains("]]"))
                    {
                        sqldata = sqldata.Replace("]]", "]");
                    }

                    OleDbCommand cmdexc;
                    cmdexc = new OleDbCommand(sqldata, oledbconn);
                    cmdexc.ExecuteNonQuery();
                }
                catch (Exception errorLogException)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadInMDB", errorLogException.Message);
                }
            }
        }

        /// <summary>
        /// Works the same way as LoadInMdb, building one INSERT text per row, but runs each
        /// statement as a SQLite command.
        /// </summary>
        private void LoadInSqlite(SQLiteConnection oledbconn, string TableName, DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();

                    // append insert head
                    sb.Append(string.Format("INSERT INTO [{0}] ", TableName));
                    sb.Append("(");

                    // loop through the field names


                    foreach (DataColumn field in dt.Columns)
                    {
                        try
                        {
                            sb.Append(string.Format("[{0}], ", field.ColumnName));

                        }
                        catch (Exception errorLogException)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadInSqlite", errorLogException.Message);
                        }
                    }
                    // strip off comma
                    sb.Remove(sb.Length - 2, 1);


                    // close field names and prepare values
                    sb.Append(")");
                    sb.Append(" VALUES (");

                    // loop through fields again getting values this time

                    foreach (DataColumn field in dt.Columns)
                    {
                        string DatarowValue;
                        DatarowValue = dr[field.ColumnName].ToString();
                        if (DatarowValue == "")
                        {
                            DatarowValue = null;
                        }
                        object fValue = ConvertValueToDbtype(DatarowValue, field.DataType.FullName);
                        sb.Append(string.Format("{0}, ", fValue));
                    }

                    // strip off comma
                    sb.Remove(sb.Length - 2, 1);

                    // close values
                    string sqldata;
                    sqldata = sb.Append(")").ToString();
                    if (sqldata.ToLower().Contains("[["))
                    {
                        sqldata = sqldata.Replace("[[", "[");
                    }
                    if (sqldata.ToLower().Contains("]]"))
                    {
                        sqldata = sqldata.Replace("]]", "]");
                    }

                    SQLiteCommand cmdexc;
                    cmdexc = new SQLiteCommand(sqldata, sqliteConn);
                    cmdexc.ExecuteNonQuery();
                }
                catch (Exception errorLogException)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadInSqlite", errorLogException.Message);
                }
            }
        }
        /// <summary>
        /// Turns one value into text ready to drop into an INSERT statement, chosen by the .NET
        /// type name of the target column. Null maps to the matching SqlTypes Null, and parsed
        /// values are reformatted or quoted as shown in each case.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            // returns provided value in a format that can be inserted into Store....
            object retValue;
            try
            {
                // Quote doubling applies only to System.String columns; for example, O'Brien
                // becomes O''Brien before it is wrapped in quotes below.
                if (fieldValue != null)
                {
                    if (dbfldType == "System.String")
                    {
                        if (fieldValue.ToString().Contains("'"))
                        {
                            fieldValue = fieldValue.ToString().Replace("'", "''");
                        }
                    }

                }
            }
            catch (Exception errorLogException)
            {
                ActiveErrorLogWriter.WriteToLog("Sample", "convertvaluetodbtype_singlequote", errorLogException.Message);
            }
            // Preset so that if any parse below throws, the caller still gets the quote-escaped
            // input rather than nothing.
            retValue = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    case "System.Int64":
                        //c#: long int64
                        //ms sql numeric Min value:-9,223,372,036,854,775,808, Max value:9,223,372,036,854,775,807 
                        if (fieldValue == null)
                        {
                            retValue = SqlInt64.Null;
                        }
                        else
                        {
                            // Commas and dots are both stripped before parsing; "1,234" gives
                            // 1234, and "12.50" gives 1250.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            retValue = System.Int64.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.Byte[]":
                        //c#: byte[]
                        //ms sql varbinary(1-8000), varbinary(max) Variable-length binary data. n can be a value from 1 through 8,000. 
                        //max indicates that the maximum storage size is 2^31-1 bytes. The storage size is the actual length of the data entered + 2 bytes
                        if (fieldValue == null)
                        {
                            retValue = SqlBytes.Null;
                        }
                        else
                        {
                            // The text is encoded as ASCII and written as a quoted hex string;
                            // "AB" becomes bytes 0x41 0x42 and then '4142'.
                            byte[] x = System.Text.Encoding.ASCII.GetBytes(fieldValue.ToString());
                            retValue = x;
                            retValue = string.Format("'{0}'", BitConverter.ToString(x).Replace("-", ""));
                        }
                        break;

                    case "System.Boolean":
                        //boolean: bool
                        //bit  
                        if (fieldValue == null)
                        {
                            retValue = SqlBoolean.Null;
                        }
                        else
                        {
                            // yes/no and 1/0 (any case) are mapped to true/false so Boolean.Parse
                            // accepts them. The bool is later written as True or False.
                            if (fieldValue.ToString().ToLower() == "yes")
                            {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToString().ToLower() == "no")
                            {
                                fieldValue = "false";
                            }
                            if (fieldValue.ToString().ToLower() == "1")
                            {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToString().ToLower() == "0")
                            {
                                fieldValue = "false";
                            }
                            retValue = System.Boolean.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.DateTime":
                        //datetime:System.DateTime
                        //ms sql datetime Date and time data from January 1, 1753, through December 31, 9999, with an accuracy of 3.33 milliseconds.
                        //ms sql date for 3.0 Defines a date. The range is from Jan 1, 0001 to Dec 31, 9999.
                        //c# DateTime min,max range
                        //DateTime.MinValue = 12:00:00 midnight, January 1, 0001  
                        //DateTime.MaxValue = 11:59:59 P.M., 31 December, 9999 A.D.  
                        if (fieldValue == null)
                        {
                            retValue = SqlDateTime.Null;
                        }
                        else
                        {
                            // The value is parsed with invariant culture and rewritten as quoted
                            // yyyy-MM-dd HH:mm:ss, so the text has the same shape whatever the
                            // machine's culture.
                            retValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            retValue = string.Format("'{0}'", retValue);
                        }
                        break;

                    case "System.DateTimeOffset":
                        //datetimeoffset: System.DateTimeOffset
                        //ms sql datetimeoffset Defines a date that is combined with a time of day that has time zone awareness 
                        //and is based on a 24-hour clock. 7 is the number of digits of precision for the clock (collection of all time zones) 

                        if (fieldValue == null)
                        {
                            retValue = SqlDateTime.Null;
                        }
                        else
                        {
                            // Handled like DateTime; only the date and time are written and no
                            // offset appears in the text.
                            retValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            retValue = string.Format("'{0}'", retValue);
                        }
                        break;

                    case "System.Decimal":
                        // c#:decimal
                        //ms sql decimal. Fixed precision and scale numbers. 
                        //When precision is 38, scale must be between 0 and 38. Default precision is 18 and default scale is 0. 
                        //Fixed precision and scale numbers. When maximum precision is used, valid values are from - 10^38 +1 through 10^38 - 1. 
                        //The ISO synonyms for decimal are dec and dec(p, s). numeric is functionally equivalent to decimal.
                        if (fieldValue == null)
                        {
                            retValue = SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are removed and the dot stays the decimal point under
                            // invariant culture; for example, "1,234.5" becomes 1234.5.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            retValue = System.Decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double":
                        //double: double
                        //ms sql float [ ( n ) ] n is the number of bits that are used to store the mantissa of the float number in scientific notation 
                        //and, therefore, dictates the precision and storage size. If n is specified, it must be a value between 1 and 53. The default value of n is 53

                        if (fieldValue == null)
                        {
                            retValue = SqlDouble.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            // Parsed like Decimal with invariant culture after commas are removed,
                            // and written bare.
                            retValue = System.Double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Int32":
                        //c#: int
                        //ms sql int
                        if (fieldValue == null)
                        {
                            retValue = SqlInt32.Null;
                        }
                        else
                        {
                            // Like Int64, commas and dots are stripped, so "2.0" would parse as
                            // 20.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            retValue = System.Int32.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.Single":
                        //c#: single|float
                        //ms sql real The ISO synonym for real is float [ (n) ] (except for float (n) for 53). 
                        //n is the number of bits that are used to store the mantissa of the float number in scientific notation and, therefore, dictates the precision and storage size. 
                        //If n is specified, it must be a value between 1 and 24. The default value of n is 24.

                        if (fieldValue == null)
                        {
                            retValue = SqlSingle.Null;
                        }
                        else
                        {
                            // Parsed with the current culture, since no culture is passed, and
                            // turned back into unquoted text.
                            retValue = System.Single.Parse(fieldValue.ToString());
                            retValue = string.Format("{0}", retValue);
                        }
                        break;

                    case "System.Int16":
                        //int16 System.Int16
                        //ms sql smallint Integer (whole number) data from -2^15 (-32,768) through 2^15 - 1 (32,767).
                        if (fieldValue == null)
                        {
                            retValue = SqlInt16.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            retValue = System.Int16.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        //timespan
                        //ms sql time [ ( fractional seconds precision ) ]
                        // Defines a time of day. The time is without time zone awareness and is based on a 24-hour clock.
                        if (fieldValue == null)
                        {
                            // A null TimeSpan becomes TimeSpan.Zero instead of a SQL null type;
                            // non-null values are parsed and quoted.
                            retValue = TimeSpan.Zero;
                        }
                        else
                        {
                            retValue = TimeSpan.Parse(fieldValue.ToString());
                            retValue = string.Format("'{0}'", retValue);
                        }
                        break;

                    case "System.Byte":
                        //byte
                        //ms sql tinyint Integer (whole number) data from 0 through 255.
                        if (fieldValue == null)
                        {
                            retValue = SqlByte.Null;
                        }
                        else
                        {
                            // The byte is validated by parsing and then written inside quotes.
                            retValue = System.Byte.Parse(fieldValue.ToString());
                            retValue = string.Format("'{0}'", retValue);
                        }
                        break;

                    case "System.Guid":
                        //guid
                        //ms sql uniqueidentifier
                        if (fieldValue == null)
                        {
                            retValue = SqlGuid.Null;
                        }
                        else
                        {
                            // Parsing checks the text is a valid GUID and writes it back in
                            // standard hyphenated form inside quotes.
                            retValue = System.Guid.Parse(fieldValue.ToString());
                            retValue = string.Format("'{0}'", retValue);
                        }
                        break;
                    // Every type not listed, including strings, is wrapped in single quotes; the
                    // quotes inside were already doubled above.
                    default:
                        //defualt: string
                        //ms sql char [ ( n ) ] Fixed-length, non-Unicode, character data with length of n.
                        if (fieldValue == null)
                        {
                            retValue = SqlString.Null;
                        }
                        else
                        {
                            retValue = fieldValue;
                            retValue = string.Format("'{0}'", retValue);
                        }
                        break;
                }
            }
            catch (Exception errorLogException)
            {
                // A failed parse is logged, and the preset or partly updated retValue is returned
                // unchanged.
                ActiveErrorLogWriter.WriteToLog("ManagerUserReport", "ConvertValueToDbType", errorLogException.Message);
            }
            return retValue;
        }
    }
}
