/*
 * Records the license changes from a bulk rule run in a per-tenant audit store and in a CSV file,
 * and supplies helpers that turn rule-filter text into query terms and date ranges.
 * WriteToDatabase2 and WriteToCsv build the same eight-column DataTable from the shared bulkUsers,
 * userInformation and licenseSettings state, then differ only in the sink. The database sink is an
 * Access, SQL Server or SQLite database chosen from the stored server settings; the CSV sink is a
 * per-tenant file in the log folder. CreateLicenseTable prepares an empty LicenseManagerUsers
 * table on whichever of the three connection kinds it is given, and ConvertValueToDbType produces
 * the timestamp text stamped on every audit row. Each method writes its failures to the error log
 * instead of throwing them to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Resources;
using System.Text;
using System.Web;
using static Pelvera.Office.Application.Logging.ErrorLog;
using LicenseManager;
using MailSuite.Support;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using ManagerbyRules;
using ZalvaVik;
using SPOnlineReporter;
namespace LicTaskRunner
{
    public partial class TaskRunner : Form
    {
        /// <summary>
        /// Makes sure a LicenseManagerUsers table exists on the given connection and then empties
        /// it. The same twenty columns are created for all three providers; only the column types
        /// differ per SQL dialect. Any failure, including a cast to the wrong connection class, is
        /// caught once at the bottom and logged, so the caller is never told whether the table is
        /// ready.
        /// </summary>
        private void CreateLicenseTable(object connection) {
            try {
                // The provider is picked from the lowercased ToString text of the connection,
                // which for these connection classes carries the type name. A SQLite connection's
                // text holds "sqliteconnection", which matches neither test because "ite" sits
                // between "sql" and "connection", so it reaches the final branch.
                if (connection.ToString().ToLower().Contains("oledbconnection")) {
                    OleDbConnection msAccessConnection = (OleDbConnection)connection;
                    // The fourth restriction filters the schema rows on table type, with catalog,
                    // schema and name left open.
                    string[] restrictionsdb1 = { null, null, null, "TABLE" };
                    List<string> mailtablenames = new List<string>();
                    foreach (DataRow row in msAccessConnection.GetSchema("Tables", restrictionsdb1).Rows) {
                        try {
                            // The third item of each schema row is read as the table name; a row
                            // that cannot be read is skipped so the remaining names are still
                            // collected.
                            mailtablenames.Add(row.ItemArray[2].ToString());
                        }
                        catch { }
                    }
                    // List.Contains compares with exact, case-sensitive matching, so the table is
                    // created only when no listed name is spelled exactly "LicenseManagerUsers".
                    if (!mailtablenames.Contains("LicenseManagerUsers")) {
                        // Access dialect: bounded nvarchar(255) text columns, with LONGTEXT for
                        // the street address so longer addresses fit.
                        using (OleDbCommand command = new OleDbCommand("create table LicenseManagerUsers([Display name] nvarchar(255),[First name] nvarchar(255),[Last name] nvarchar(255),[E-mail address] nvarchar(255),[Mobile phone] nvarchar(255)," +
                            "[Fax] nvarchar(255),[Office] nvarchar(255),[Department] nvarchar(255),[Street address] LONGTEXT,[Postal code] nvarchar(255),[City] nvarchar(255),[State] nvarchar(255)," +
                            "[Country] nvarchar(255),[Blackberry user] nvarchar(5),[Licensed] nvarchar(5),[Service name] nvarchar(255),[Service type] nvarchar(255),[Service status] nvarchar(255),[Usage location] nvarchar(255),[ObjectId] nvarchar(255))", msAccessConnection)) {
                            command.ExecuteNonQuery();
                        }
                    }
                    // Runs whether or not the table was just created, so afterwards the table is
                    // always empty and holds only what the caller inserts next.
                    using (OleDbCommand command = new OleDbCommand("delete from [LicenseManagerUsers]", msAccessConnection)) {
                        command.ExecuteNonQuery();
                    }
                }
                else if (connection.ToString().ToLower().Contains("sqlconnection")) {
                    // SQL Server branch: same schema check, create and delete as the Access
                    // branch, using SqlClient commands.
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> sqltablenames = new List<string>();
                    foreach (DataRow row in sqlConnection.GetSchema("Tables", restrictions).Rows) {
                        try {
                            sqltablenames.Add(row.ItemArray[2].ToString());
                        }
                        catch { }
                    }
                    if (!sqltablenames.Contains("LicenseManagerUsers")) {
                        // SQL Server dialect uses nvarchar(max) for most columns; only "Blackberry
                        // user" (5) and ObjectId (255) are bounded.
                        using (SqlCommand command = new SqlCommand("create table LicenseManagerUsers([Display name] nvarchar(max),[First name] nvarchar(max),[Last name] nvarchar(max),[E-mail address] nvarchar(max),[Mobile phone] nvarchar(max)," +
                            "[Fax] nvarchar(max),[Office] nvarchar(max),[Department] nvarchar(max),[Street address] nvarchar(max),[Postal code] nvarchar(max),[City] nvarchar(max),[State] nvarchar(max)," +
                            "[Country] nvarchar(max),[Blackberry user] nvarchar(5),[Licensed] nvarchar(max),[Service name] nvarchar(max),[Service type] nvarchar(max),[Service status] nvarchar(max),[Usage location] nvarchar(max),[ObjectId] nvarchar(255))", sqlConnection)) {
                            command.ExecuteNonQuery();
                        }
                    }
                    using (SqlCommand command = new SqlCommand("delete from [LicenseManagerUsers]", sqlConnection)) {
                        command.ExecuteNonQuery();
                    }
                }
                else {
                    // Any connection object that is neither OleDb nor SqlClient is cast to
                    // SQLiteConnection here; another type throws InvalidCastException, which the
                    // outer catch logs.
                    SQLiteConnection sQLiteConnection = (SQLiteConnection)connection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> tablenames = new List<string>();
                    foreach (DataRow row in sQLiteConnection.GetSchema("Tables", restrictions).Rows) {
                        try {
                            tablenames.Add(row.ItemArray[2].ToString());
                        }
                        catch { }
                    }
                    if (!tablenames.Contains("LicenseManagerUsers")) {
                        // SQLite dialect: untyped-length nvarchar for most columns, keeping the
                        // same bounded lengths on "Blackberry user" and ObjectId.
                        using (SQLiteCommand command = new SQLiteCommand("create table LicenseManagerUsers([Display name] nvarchar,[First name] nvarchar,[Last name] nvarchar,[E-mail address] nvarchar,[Mobile phone] nvarchar," +
                            "[Fax] nvarchar,[Office] nvarchar,[Department] nvarchar,[Street address] nvarchar,[Postal code] nvarchar,[City] nvarchar,[State] nvarchar,[Country] nvarchar,[Blackberry user] nvarchar(5),[Licensed] nvarchar,[Service name] nvarchar,[Service type] nvarchar,[Service status] nvarchar,[Usage location] nvarchar,[ObjectId] nvarchar(255))", sQLiteConnection)) {
                            command.ExecuteNonQuery();
                        }
                    }
                    using (SQLiteCommand command = new SQLiteCommand("delete from [LicenseManagerUsers]", sQLiteConnection)) {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) {
                // Logs only the message text under the method name; the exception is not rethrown.
                ActiveErrorLogWriter.WriteToLog(logSource, "CreateLicenseTable", ex.Message);
            }
        }
        /// <summary>
        /// Writes one audit row per license change from the current bulk run into the
        /// LicenseManagerAudit_1 table of the configured database. The rows are first built into an
        /// in-memory DataTable, then inserted row by row with parameters for Access and SQLite, or
        /// sent in one SqlBulkCopy for SQL Server.
        /// </summary>
        private void WriteToDatabase2() {
            try {
                // The database name is only passed on in the SQL Server branch; the Access and
                // SQLite branches build a file path from the tenant name instead.
                string dbname = MailSuite.Support.Common.GetReportDataBaseName(licenseSettings.TenantName, "");
                string dbServer = string.Empty;
                string dbUsername = string.Empty;
                string dbpassword = string.Empty;
                // These zero values are overwritten through the ref parameters of
                // GetSqlServerSettingsFromXML below; dbtype then selects the write branch.
                short authentication = 0;
                short dbtype = 0;
                string appdatafolder = getLogFOlder();
                object performdate;
                DateTime now = DateTime.Now;
                // Computed once so every row of this run carries the identical timestamp.
                // ConvertValueToDbType returns it as text in "yyyy-MM-dd HH:mm:ss" form, not as a
                // DateTime object.
                performdate = ConvertValueToDbType(now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                // The settings file is ServerSettings.XML in a fixed settings subfolder of the log
                // folder.
                string settingsxml = string.Format("{0}\\{1}\\{2}.XML", appdatafolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                // Returns the already chosen connection object and fills in server, credentials,
                // authentication mode and database type from the XML for this tenant.
                object connection = new SPOnlineReporter.DatabaseSettings().GetSqlServerSettingsFromXML(settingsxml, ref authentication, ref dbServer, ref dbUsername, ref dbpassword, ref dbtype, licenseSettings.TenantName);
                // All columns are untyped and so hold strings. Their order matters: the positional
                // "?" inserts and the SqlBulkCopy below both rely on it.
                DataTable datatable = new DataTable();
                datatable.Columns.Add("User Name");
                datatable.Columns.Add("License Plan");
                datatable.Columns.Add("Service Name");
                datatable.Columns.Add("Action");
                datatable.Columns.Add("Used Login");
                datatable.Columns.Add("Machine name and login used");
                datatable.Columns.Add("Performed DateTime");
                datatable.Columns.Add("Action Feature");
                foreach (BulkUsersInformation bulkobj in bulkUsers) {
                    // Finds the display name of the user whose ObjectId equals the bulk entry's
                    // UserPrincipalName value.
                    var userlist = from stl in userInformation.Cast<UsersInformation>()
                                   where stl.ObjectId.Equals(bulkobj.UserPrincipalName)
                                   select stl.DisplayName;
                    string username = string.Empty;
                    // Takes the first matching name; with no match the user column stays empty,
                    // which the inserts below store as NULL.
                    if (userlist.ToList().Count > 0) {
                        username = userlist.ToList()[0];
                    }
                    // A user with no service information contributes no rows at all.
                    if (bulkobj.ServiceInformation.Count > 0) {
                        foreach (BulkSelectedLicenses licenses in bulkobj.ServiceInformation) {
                            // Each license yields rows in one of three ways, tried in order: one
                            // per modified service detail, else one per selected plan, else a
                            // single row with no service. Example: a license with three modified
                            // details gives three rows even if it also lists two selected plans; a
                            // license with none of either gives one row.
                            if (licenses.ModifiedLicenseDetails.Count > 0) {
                                foreach (ModifiedDetails mdobj in licenses.ModifiedLicenseDetails) {
                                    DataRow datarow = datatable.NewRow();
                                    datarow["User Name"] = username;
                                    datarow["License Plan"] = licenses.LicensePlan;
                                    // Service name and action are trimmed so stray surrounding
                                    // spaces do not reach the audit table.
                                    datarow["Service Name"] = mdobj.ServiceName.Trim();
                                    datarow["Action"] = mdobj.Action.Trim();
                                    datarow["Used Login"] = licenseSettings.OnlineUserName;
                                    datarow["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                    datarow["Performed DateTime"] = performdate;
                                    datarow["Action Feature"] = "Manage licenses using rules";
                                    datatable.Rows.Add(datarow);
                                }
                            }
                            else if (licenses.SelectedPlans.Count > 0) {
                                foreach (string serviceplan in licenses.SelectedPlans) {
                                    DataRow datarow = datatable.NewRow();
                                    datarow["User Name"] = username;
                                    datarow["License Plan"] = licenses.LicensePlan;
                                    datarow["Service Name"] = serviceplan;
                                    // For plan-based rows the action is the global assignment rule
                                    // from the settings, not a per-user value.
                                    datarow["Action"] = licenseSettings.LicenseAssignmentRule;
                                    datarow["Used Login"] = licenseSettings.OnlineUserName;
                                    datarow["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                    datarow["Performed DateTime"] = performdate;
                                    datarow["Action Feature"] = "Manage licenses using rules";
                                    datatable.Rows.Add(datarow);
                                }
                            }
                            else {
                                DataRow datarow = datatable.NewRow();
                                datarow["User Name"] = username;
                                datarow["License Plan"] = licenses.LicensePlan;
                                datarow["Service Name"] = "";
                                // For rows without any service, the action is the rule chosen for
                                // that particular user.
                                datarow["Action"] = bulkobj.SelectedLicenseRule;
                                datarow["Used Login"] = licenseSettings.OnlineUserName;
                                datarow["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                datarow["Performed DateTime"] = performdate;
                                datarow["Action Feature"] = "Manage licenses using rules";
                                datatable.Rows.Add(datarow);
                            }
                        }
                    }
                }
                if (dbtype == (short)MailSuite.Support.DBType.Access) {
                    // The Access file is DB\<tenant>.mdb under the log folder.
                    string database = string.Format("{0}\\{1}\\{2}.mdb", appdatafolder, "DB", licenseSettings.TenantName);
                    // Asks the shared support code to create the common tables in that Access file
                    // before any insert; the server arguments are left empty for a file database.
                    MailSuite.Support.Common.CreateCommonTables("", "", "", "", 0, 0, database);
                    var conn = (OleDbConnection)connection;
                    foreach (DataRow row in datatable.Rows) {
                        // Each row is inserted in its own try block, so a failing row is logged
                        // and the remaining rows are still written.
                        try {
                            StringBuilder insertquery = new StringBuilder();
                            // Builds "INSERT INTO [LicenseManagerAudit_1] ([col], ...) VALUES (?,
                            // ...)" afresh for each row from the DataTable's columns.
                            insertquery.Append(string.Format("INSERT INTO [{0}] ", "LicenseManagerAudit_1"));
                            insertquery.Append("(");
                            foreach (DataColumn column in datatable.Columns) {
                                try {
                                    insertquery.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex) {
                                    ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabases", ex.Message);
                                }
                            }
                            // Deletes the comma of the trailing ", " and leaves the space.
                            // Example: "[A], [B], " becomes "[A], [B] " and then "[A], [B] )"
                            // after the closing bracket is appended.
                            insertquery.Remove(insertquery.Length - 2, 1);
                            insertquery.Append(")");
                            insertquery.Append(" VALUES (");
                            List<object> values = new List<object>();
                            foreach (DataColumn column in datatable.Columns) {
                                string value = row[column.ColumnName].ToString();
                                // OleDb placeholders are positional "?" markers, so values are
                                // matched by order, not by name.
                                insertquery.Append("?, ");
                                // Empty cells, such as an unmatched user name or an empty service
                                // name, are sent as database NULL.
                                values.Add(value == "" ? (object)DBNull.Value : value);
                            }
                            insertquery.Remove(insertquery.Length - 2, 1);
                            string query = insertquery.Append(")").ToString();
                            // Collapses doubled brackets, so a column name that already carried
                            // its own brackets still yields a single pair.
                            if (query.ToLower().Contains("[[")) {
                                query = query.Replace("[[", "[");
                            }
                            if (query.ToLower().Contains("]]")) {
                                query = query.Replace("]]", "]");
                            }
                            using (OleDbCommand command = new OleDbCommand(query, conn)) {
                                // Parameters are added in the same column order as the
                                // placeholders; changing either loop alone would shift values into
                                // the wrong columns.
                                foreach (object paramvalue in values) {
                                    command.Parameters.AddWithValue("?", paramvalue);
                                }
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex) {
                            ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", ex.Message);
                        }
                    }
                }
                else if (dbtype == (short)MailSuite.Support.DBType.SQLServer) {
                    // For SQL Server the shared support code is given the server settings with
                    // type 1 so it creates the common tables there.
                    MailSuite.Support.Common.CreateCommonTables(dbname, dbServer, dbUsername, dbpassword, authentication, 1, "");
                    // Without column mappings, SqlBulkCopy matches DataTable columns to the
                    // destination table by ordinal position, so the column order built above must
                    // match the table layout.
                    using (SqlBulkCopy sqlBulk = new SqlBulkCopy((SqlConnection)connection)) {
                        sqlBulk.BatchSize = 100;
                        // A timeout of zero lets the bulk copy run without a time limit; rows are
                        // sent in batches of 100.
                        sqlBulk.BulkCopyTimeout = 0;
                        sqlBulk.DestinationTableName = "LicenseManagerAudit_1";
                        sqlBulk.WriteToServer(datatable);
                    }
                }
                else {
                    // The SQLite file is DB\<tenant>.sqlite under the log folder, and the support
                    // code is called with type 2 for it.
                    string database = string.Format("{0}\\{1}\\{2}.sqlite", appdatafolder, "DB", licenseSettings.TenantName);
                    MailSuite.Support.Common.CreateCommonTables("", "", "", "", 0, 2, database);
                    var conn = (SQLiteConnection)connection;
                    // Same per-row build and insert as the Access branch, except that SQLite
                    // placeholders are named.
                    foreach (DataRow row in datatable.Rows) {
                        try {
                            StringBuilder insertquery = new StringBuilder();
                            insertquery.Append(string.Format("INSERT INTO [{0}] ", "LicenseManagerAudit_1"));
                            insertquery.Append("(");
                            foreach (DataColumn column in datatable.Columns) {
                                try {
                                    insertquery.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex) {
                                    ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabases", ex.Message);
                                }
                            }
                            insertquery.Remove(insertquery.Length - 2, 1);
                            insertquery.Append(")");
                            insertquery.Append(" VALUES (");
                            List<object> values = new List<object>();
                            foreach (DataColumn column in datatable.Columns) {
                                string value = row[column.ColumnName].ToString();
                                // Names the placeholders @p0, @p1, ... from the current value
                                // count, so the name of each placeholder equals the index of its
                                // value.
                                insertquery.Append(string.Format("@p{0}, ", values.Count));
                                values.Add(value == "" ? (object)DBNull.Value : value);
                            }
                            insertquery.Remove(insertquery.Length - 2, 1);
                            string query = insertquery.Append(")").ToString();
                            if (query.ToLower().Contains("[[")) {
                                query = query.Replace("[[", "[");
                            }
                            if (query.ToLower().Contains("]]")) {
                                query = query.Replace("]]", "]");
                            }
                            using (SQLiteCommand command = new SQLiteCommand(query, conn)) {
                                for (int i = 0; i < values.Count; i++) {
                                    // Binds each value to the placeholder of the same index, so
                                    // the values line up with the columns by name rather than by
                                    // order alone.
                                    command.Parameters.AddWithValue(string.Format("@p{0}", i), values[i]);
                                }
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex) {
                            ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Catches failures outside the per-row inserts, such as reading settings, opening
                // the database or the bulk copy, and logs them.
                ActiveErrorLogWriter.WriteToLog(logSource, "WriteToDatabase()", ex.Message);
            }
        }
        /// <summary>
        /// Appends the same audit rows that WriteToDatabase2 builds to a per-tenant CSV file in the
        /// log folder, after removing exact duplicate rows.
        /// </summary>
        private void WriteToCsv() {
            string location = "WriteToCsv";
            try {
                string appdatafolder = getLogFOlder();
                // One file per tenant, named LicenseChanges_<tenant>.csv, so repeated runs for a
                // tenant add to the same file.
                string csvpath = string.Format("{0}\\LicenseChanges_{1}.csv", appdatafolder, licenseSettings.TenantName);
                // One shared timestamp for the whole run, in the same text form as the database
                // audit rows.
                object performdate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                DataTable datatable = new DataTable();
                datatable.Columns.Add("User Name");
                datatable.Columns.Add("License Plan");
                datatable.Columns.Add("Service Name");
                datatable.Columns.Add("Action");
                datatable.Columns.Add("Used Login");
                datatable.Columns.Add("Machine name and login used");
                datatable.Columns.Add("Performed DateTime");
                datatable.Columns.Add("Action Feature");
                // The row rules here match those of WriteToDatabase2: rows per modified detail,
                // else per selected plan, else one row without a service.
                foreach (BulkUsersInformation bulkobj in bulkUsers) {
                    var userlist = from stl in userInformation.Cast<UsersInformation>()
                                   where stl.ObjectId.Equals(bulkobj.UserPrincipalName)
                                   select stl.DisplayName;
                    string username = string.Empty;
                    if (userlist.ToList().Count > 0) {
                        username = userlist.ToList()[0];
                    }
                    if (bulkobj.ServiceInformation.Count > 0) {
                        foreach (BulkSelectedLicenses licenses in bulkobj.ServiceInformation) {
                            if (licenses.ModifiedLicenseDetails.Count > 0) {
                                foreach (ModifiedDetails mdobj in licenses.ModifiedLicenseDetails) {
                                    DataRow datarow = datatable.NewRow();
                                    datarow["User Name"] = username;
                                    datarow["License Plan"] = licenses.LicensePlan;
                                    datarow["Service Name"] = mdobj.ServiceName.Trim();
                                    datarow["Action"] = mdobj.Action.Trim();
                                    datarow["Used Login"] = licenseSettings.OnlineUserName;
                                    datarow["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                    datarow["Performed DateTime"] = performdate;
                                    datarow["Action Feature"] = "Manage licenses using rules";
                                    datatable.Rows.Add(datarow);
                                }
                            }
                            else if (licenses.SelectedPlans.Count > 0) {
                                foreach (string serviceplan in licenses.SelectedPlans) {
                                    DataRow datarow = datatable.NewRow();
                                    datarow["User Name"] = username;
                                    datarow["License Plan"] = licenses.LicensePlan;
                                    datarow["Service Name"] = serviceplan;
                                    datarow["Action"] = licenseSettings.LicenseAssignmentRule;
                                    datarow["Used Login"] = licenseSettings.OnlineUserName;
                                    datarow["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                    datarow["Performed DateTime"] = performdate;
                                    datarow["Action Feature"] = "Manage licenses using rules";
                                    datatable.Rows.Add(datarow);
                                }
                            }
                            else {
                                DataRow datarow = datatable.NewRow();
                                datarow["User Name"] = username;
                                datarow["License Plan"] = licenses.LicensePlan;
                                datarow["Service Name"] = "";
                                datarow["Action"] = bulkobj.SelectedLicenseRule;
                                datarow["Used Login"] = licenseSettings.OnlineUserName;
                                datarow["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                datarow["Performed DateTime"] = performdate;
                                datarow["Action Feature"] = "Manage licenses using rules";
                                datatable.Rows.Add(datarow);
                            }
                        }
                    }
                }
                DataTable dt = datatable;
                // ToTable with distinct set to true keeps one copy of rows equal in all eight
                // columns. Since every row shares the same timestamp, two identical changes for
                // one user, plan and service collapse into a single line.
                DataTable dt1 = dt.DefaultView.ToTable(true, "User Name", "License Plan", "Service Name", "Action", "Used Login", "Machine name and login used", "Performed DateTime", "Action Feature");
                ModifiedCSVExport csvExport = new ModifiedCSVExport();
                // Product name and version are set on the exporter before any data is written.
                csvExport.Productname = "Examplesoft Office 365 Management Suite";
                csvExport.ProductVersion = "6.3";
                // The third argument is true when the CSV file already exists and false when this
                // call will create it.
                if (File.Exists(csvpath)) {
                    csvExport.AppendDataFromDataTable(csvpath, dt1, true);
                }
                else {
                    csvExport.AppendDataFromDataTable(csvpath, dt1, false);
                }
            }
            catch (Exception ex) {
                // Logs under "WriteToCsv"; a failed export leaves whatever was written to the file
                // before the failure.
                ActiveErrorLogWriter.WriteToLog(logSource, location, ex.Message);
            } }
        /// <summary>
        /// Turns text into a value suited to the named .NET type by type-name string. Numeric,
        /// boolean and GUID-like text is parsed; several types come back as single-quoted strings
        /// and DateTime as unquoted "yyyy-MM-dd HH:mm:ss" text. A null input gives the matching
        /// SqlTypes Null, except for TimeSpan. Parse errors are caught and logged, and the method
        /// then returns the quote-doubled input text.
        /// </summary>
        private object ConvertValueToDbType(string value, string sqlType)
        {
            try {
                // Every single quote is doubled first, for all types, so "O'Neil" continues as
                // "O''Neil".
                if (value != null && value.Contains("'")) {
                    value = value.Replace("'", "''");
                }
            }
            catch (Exception ex) { ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message); }
                // This fallback is what remains returned when parsing below fails, because each
                // case assigns result only after a successful parse.
                object result = value;
            try {
                switch (sqlType) {
                    // Thousands separators and decimal points are both stripped before parsing.
                    // Example: "1,234" becomes "1234" and parses to 1234.
                    case "System.Int64":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlInt64.Null;
                            break;
                        }
                        if (value.Contains(",")) {
                            value = value.Replace(",", "");
                        }
                        if (value.Contains(".")) {
                            value = value.Replace(".", "");
                        }
                        result = Int64.Parse(value);
                        break;
                    case "System.Byte[]":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlBytes.Null;
                            break;
                        }
                        // Stores the hex of the ASCII bytes in quotes. Example: "AB" gives bytes
                        // 0x41 and 0x42, then "'4142'".
                        result = ASCIIEncoding.ASCII.GetBytes(value);
                        result = string.Format("'{0}'", BitConverter.ToString((byte[])result).Replace("-", ""));
                        break;
                    case "System.Boolean":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlBoolean.Null;
                            break;
                        }
                        // Yes/no and 1/0 are compared case-insensitively and rewritten to
                        // true/false; anything else goes to Boolean.Parse as is. Example: "YES"
                        // becomes "true" and then true.
                        if (value.ToLower() == "yes") {
                            value = "true";
                        }
                        if (value.ToLower() == "no") {
                            value = "false";
                        }
                        if (value.ToLower() == "1") {
                            value = "true";
                        }
                        if (value.ToLower() == "0") {
                            value = "false";
                        }
                        result = Boolean.Parse(value);
                        break;
                    case "System.DateTime":
                        if (value != null) {
                            // Parses with the invariant culture and reformats to "yyyy-MM-dd
                            // HH:mm:ss". Example: "MM/dd/yyyy HH:mm:ss" input as built by the
                            // writers comes back reordered year first, as text.
                            result = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            result = string.Format("{0}", result);
                        }
                        else {
                            result = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlDateTime.Null;
                            break;
                        }
                        // DateTimeOffset text is treated exactly like DateTime and returns the
                        // same plain text form; its null case reuses SqlDateTime.Null.
                        result = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        result = string.Format("{0}", result);
                        break;
                    case "System.Decimal":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlDecimal.Null;
                            break;
                        }
                        // Decimal and Double strip only commas, so the decimal point survives.
                        // Example: "1,234.50" parses to 1234.50.
                        if (value.Contains(",")) {
                            value = value.Replace(",", "");
                        }
                        result = Decimal.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "System.Double":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlDouble.Null;
                            break;
                        }
                        if (value.Contains(",")) {
                            value = value.Replace(",", "");
                        }
                        result = Double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "System.Int32":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlInt32.Null;
                            break;
                        }
                        if (value.Contains(",")) {
                            value = value.Replace(",", "");
                        }
                        if (value.Contains(".")) {
                            value = value.Replace(".", "");
                        }
                        result = Int32.Parse(value);
                        break;
                    case "System.Single":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlSingle.Null;
                            break;
                        }
                        // Single, TimeSpan, Byte and Guid are parsed to check the text and then
                        // returned as quoted strings, for example "'12'" for a byte value of 12.
                        result = Single.Parse(value);
                        result = string.Format("'{0}'", result);
                        break;
                    case "System.Int16":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlInt16.Null;
                            break;
                        }
                        if (value.Contains(",")) {
                            value = value.Replace(",", "");
                        }
                        if (value.Contains(".")) {
                            value = value.Replace(".", "");
                        }
                        result = Int16.Parse(value);
                        break;
                    case "System.TimeSpan":
                        if (value == null) {
                            // Null TimeSpan input becomes TimeSpan.Zero instead of a SqlTypes
                            // Null.
                            result = TimeSpan.Zero;
                            break;
                        }
                        result = TimeSpan.Parse(value);
                        result = string.Format("'{0}'", result);
                        break;
                    case "System.Byte":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlByte.Null;
                            break;
                        }
                        result = Byte.Parse(value);
                        result = string.Format("'{0}'", result);
                        break;
                    case "System.Guid":
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlGuid.Null;
                            break;
                        }
                        result = Guid.Parse(value);
                        result = string.Format("'{0}'", result);
                        break;
                    // Any unlisted type name is returned as the quote-doubled text wrapped in
                    // quotes. Example: "O'Neil" gives "'O''Neil'".
                    default:
                        if (value == null) {
                            result = System.Data.SqlTypes.SqlString.Null;
                            break;
                        }
                        result = value;
                        result = string.Format("'{0}'", result);
                        break;
                }
            }
            catch (Exception ex) {
                // On a parse or format exception the result still holds the quote-doubled input
                // set before the switch.
                ActiveErrorLogWriter.WriteToLog("getsecurity", "convertvalietodbtype", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Maps a rule operator label to its short filter form: "equals" to "eq", "not equals" to
        /// "neq", "greater than" to "gt", and both "less than" and "lesser than" to "lt". Any other
        /// label, including null, is returned unchanged.
        /// </summary>
        private string MapOperator(string ruleoperation)
        {
            switch (ruleoperation) {
                case "equals":
                    return "eq";
                default:
                    if (ruleoperation == "not equals") {
                        return "neq";
                    }
                    if (ruleoperation == "greater than") {
                        return "gt";
                    }
                    // "less than" does not take this return; it reaches the break and falls
                    // through to the "lt" return after the switch. "lesser than" also gives "lt",
                    // and every other label is returned unchanged.
                    if (!(ruleoperation == "less than"))
                        return (ruleoperation == "lesser than")
                            ? "lt"
                            : ruleoperation;
                    break;
            }
            return "lt";
        }
        /// <summary>
        /// Used for bulk user rule filter.
        /// </summary>
        /// <param name="filterby">the filterby column</param>
        private string MapFieldName(string filterby)
        {
            // Labels are matched exactly, including case and spacing. Two labels map to
            // differently named fields: "Assigned License Name" to accountskuid and "E-mail
            // Address" to UserPrincipalName. Any unlisted label passes through unchanged, so
            // callers may also pass field names directly.
            switch (filterby) {
                case "Is Licensed":
                    return "IsLicensed";
                case "Assigned License Name":
                    return "accountskuid";
                case "Display Name":
                    return "DisplayName";
                case "First Name":
                    return "FirstName";
                case "Last Name":
                    return "LastName";
                case "E-mail Address":
                    return "UserPrincipalName";
                case "Usage Location":
                    return "UsageLocation";
                case "Created Date":
                    return "WhenCreated";
                case "Last Password Change":
                    return "LastPasswordChangeTimestamp";
                default:
                    return filterby;
            }
        }
        /// <summary>
        /// Get date range from filter value
        /// </summary>
        /// <param name="value">date value for conversion</param>
        /// <returns>date range</returns>
        public string GetDateRange(string value)
        {
            string daterange = string.Empty;
            // Matching is case-insensitive. A null value throws NullReferenceException here, since
            // this method has no catch.
            switch (value.ToLower()) {


                case "yesterday":
                    // Single-day results use DateTime.ToString, so the text follows the current
                    // culture and includes a midnight time part.
                    daterange = DateTime.Now.AddDays(-1).Date.ToString();
                    break;
                case "today":
                    daterange = DateTime.Now.Date.ToString();
                    break;
                case "in the last 7 days":
                    // Ranges are "<start> to <end>" in current-culture text; this one runs from
                    // the date seven days back to today's date, both at midnight.
                    daterange = DateTime.Now.AddDays(-7).Date + " to " + DateTime.Now.Date;
                    break;
                case "last week":
                    // Weeks start on Sunday: the loop steps back one day at a time, zero to six
                    // times, until it reaches the most recent Sunday, which is today itself on a
                    // Sunday.
                    DayOfWeek weekStart = DayOfWeek.Sunday;
                    DateTime startingDate = DateTime.Today;
                    while (startingDate.DayOfWeek != weekStart)
                        startingDate = startingDate.AddDays(-1);

                    // Example: on a Wednesday the loop lands three days back on Sunday; last week
                    // then runs from seven days before that Sunday to the Saturday just before it.
                    DateTime previousWeekStart = startingDate.AddDays(-7);
                    DateTime previousWeekEnd = startingDate.AddDays(-1);
                    daterange = previousWeekStart.Date + " to " + previousWeekEnd.Date;
                    break;
                case "this week":
                    DayOfWeek weekStart1 = DayOfWeek.Sunday;
                    DateTime startingDate1 = DateTime.Today;
                    while (startingDate1.DayOfWeek != weekStart1)
                        startingDate1 = startingDate1.AddDays(-1);

                    // This week runs from the current week's Sunday to the Saturday six days
                    // later, even when that Saturday is still ahead.
                    DateTime currentWeekEnd = startingDate1.AddDays(6);
                    daterange = startingDate1.Date + " to " + currentWeekEnd.Date;
                    break;
                case "last month":
                    // Takes the month before the current one, rolling back into the previous year
                    // when needed, then its first day and its last day from DaysInMonth. In a leap
                    // year this gives February 29 as the end of February.
                    DateTime previousMonth = DateTime.Now.AddMonths(-1);
                    var firstDayOfMonth = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                    var lastDayOfMonth = new DateTime(previousMonth.Year, previousMonth.Month,
                                                      DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));

                    daterange = firstDayOfMonth.Date + " to " + lastDayOfMonth.Date;
                    break;
                case "this month":
                    // The current month, from day one to its last day as given by DaysInMonth.
                    var thismonthfirstDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    var thislastDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month,
                                                      DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                    daterange = thismonthfirstDayOfMonth.Date + " to " + thislastDayOfMonth.Date;
                    break;
                default:
                    // Unrecognised text, such as an explicit date, is returned unchanged, with its
                    // original case, for the caller to use as given.
                    daterange = value;
                    break;
            }
            return daterange;
        }
        private void HandleProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
    }
}
