/*
 * Records license changes made in the form in an audit table and supports the form's UI.
 * WriteToDatabase2 turns the pending per-user license changes in bulkUsers into a de-duplicated
 * DataTable with one shared timestamp. It then writes that table to Access through OLE DB, to SQL
 * Server by bulk copy, or to SQLite, as the server settings file chooses. getLogFOlder supplies
 * the root folder for both that settings file and the local database files. The remaining members
 * handle the form itself: marking a user's list image, closing the form when a background worker
 * finishes, keeping parent and child tree checkboxes in step, and owner-drawing a combo box. Every
 * method catches its own exceptions and writes them to the shared error log instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml.Linq;
using System.Drawing;
using System.Data.Common;
using System.Data.OleDb;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using Newtonsoft.Json;
using MailSuite.Support;
using System.Globalization;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
namespace LicenseManager
{
    public partial class frmLicenses : Form
    {
        /// <summary>
        /// Sets the image of the list item whose key is m to image 0. The change is marshalled to
        /// the UI thread with Invoke. When the caller is already on the thread that owns the list,
        /// InvokeRequired is false and nothing is changed.
        /// </summary>
        private void ChangeImage(string m)
        {
            try
            {
                if(assignedUsersList.InvokeRequired)
                {
                     
                    assignedUsersList.Invoke(new MethodInvoker(() => 
                    {
                         // Indexing Items by a key that is not in the list yields null, so this
                         // line throws. Invoke passes that exception back to the caller, where the
                         // catch below logs it.
                         assignedUsersList.Items[m.ToString()].ImageIndex = 0;
                    }));
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "changeimage()",ex.Message);
            }
          
        }
        /// <summary>
        /// Completion handler with the RunWorkerCompleted signature. It re-enables FinishButton and
        /// then closes the form, whatever the worker's result or error was.
        /// </summary>
        private void OnWorkerCompleted(object m, RunWorkerCompletedEventArgs e)
        {
            FinishButton.Enabled = true;
            this.Close();
        }



        /// <summary>
        /// Turns a value into the form it needs for the database type given by its .NET type name.
        /// A null input becomes the matching SqlTypes Null for most types, and TimeSpan.Zero for
        /// TimeSpan. Numeric and Boolean types come back as typed values. Guid, TimeSpan, Byte,
        /// Byte[] and every unlisted type, including System.String, come back as single-quoted
        /// text. DateTime, DateTimeOffset and Single come back as unquoted text. If a conversion
        /// throws, the error is logged and the input is returned as it stood after the quote
        /// doubling.
        /// </summary>
        public static object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            object convertedValue;
            try
            {
                // Doubling single quotes keeps string literals intact once the default case wraps
                // them in quotes. For example, O'Neil becomes 'O''Neil'.
                if (fieldValue != null && dbfldType == "System.String")
                {
                    if (fieldValue.ToString().Contains("'"))
                    {
                        fieldValue = fieldValue.ToString().Replace("'", "''");
                    }
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "convertvaluetodbtype_singlequote", ex.Message);
            }
            
            // This default is what a failed conversion returns. Later lines reassign fieldValue,
            // but convertedValue keeps this reference until a conversion succeeds.
            convertedValue = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    case "System.Int64":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {

                            // Commas and dots are both removed before parsing, so any fractional
                            // part is folded into the digits. For example, "1,234.50" becomes
                            // "123450", which parses to 123450. The same stripping is used for
                            // Int32 and Int16.
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            if (fieldValue.ToString().Contains("."))
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            convertedValue = Convert.ToInt64(fieldValue.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // The string is encoded as ASCII and then written as hex digits with
                            // no separators. For example, "AB" gives bytes 0x41 and 0x42, which
                            // become '4142'.
                            convertedValue = System.Text.Encoding.ASCII.GetBytes(fieldValue.ToString());
                            // After this line the result is the quoted hex text of the bytes.
                            convertedValue = string.Format("'{0}'", BitConverter.ToString((byte[])convertedValue).Replace("-", ""));
                            break;
                        }
                        break;
                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // The text yes, no, 1 and 0 are mapped to true and false, ignoring
                            // case. Any other text goes to Convert.ToBoolean, which accepts only
                            // true or false in any case and throws otherwise.
                            if (fieldValue.ToString().ToLower() == "yes")
                                fieldValue = "true";
                            if (fieldValue.ToString().ToLower() == "no")
                                fieldValue = "false";
                            if (fieldValue.ToString().ToLower() == "1")
                                fieldValue = "true";
                            if (fieldValue.ToString().ToLower() == "0")
                                fieldValue = "false";
                            convertedValue = Convert.ToBoolean(fieldValue.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            // The input is parsed with the invariant culture, so text must be
                            // month-first when it is not ISO-like. It is then rewritten as
                            // year-month-day text with a 24-hour time. The string.Format that
                            // follows returns the same text unchanged.
                            convertedValue = Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture).ToString
                        ("yyyy-MM-dd HH:mm:ss");
                            convertedValue = string.Format("{0}", convertedValue);
                            break;
                        }
                        else
                        {
                            convertedValue = System.Data.SqlTypes.SqlDateTime.Null;

                        }
                        break;
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            convertedValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString
                        ("yyyy-MM-dd HH:mm:ss");
                            convertedValue = string.Format("{0}", convertedValue);
                            break;
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are stripped here, so the dot is kept as the invariant
                            // decimal separator. For example, "1,234.50" parses to 1234.50. Double
                            // below uses the same rule.
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            convertedValue = Convert.ToDecimal(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            convertedValue = Convert.ToDouble(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            if (fieldValue.ToString().Contains("."))
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            convertedValue = Convert.ToInt32(fieldValue.ToString());
                        }
                        break;
                    case "System.Single":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Unlike Decimal and Double, Single is parsed and formatted with the
                            // current culture, and commas are not stripped.
                            convertedValue = Convert.ToSingle(fieldValue.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                            break;
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            if (fieldValue.ToString().Contains("."))
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            convertedValue = Convert.ToInt16(fieldValue.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        // A missing TimeSpan becomes a zero duration, not a database null. A
                        // present value is parsed and returned quoted, for example '01:30:00'.
                        if (fieldValue == null)
                        {
                            convertedValue = TimeSpan.Zero;
                        }
                        else
                        {

                            convertedValue = TimeSpan.Parse(fieldValue.ToString());
                            convertedValue = string.Format("'{0}'", convertedValue);
                            break;
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            convertedValue = Convert.ToByte(fieldValue.ToString());
                            convertedValue = string.Format("'{0}'", convertedValue);
                            break;
                        }
                        break;
                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            convertedValue = Guid.Parse(fieldValue.ToString());
                            convertedValue = string.Format("'{0}'", convertedValue);
                            break;
                        }
                        break;
                    // This default case also handles System.String, so string values that reach
                    // here get their already-doubled quotes wrapped in single quotes.
                    default:
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            convertedValue = fieldValue;
                            convertedValue = string.Format("'{0}'", convertedValue);
                            break;
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "ConvertValueToDbType", ex.Message);
            }
            return convertedValue;
        }
        /// <summary>
        /// Builds the audit rows for the current license changes and inserts them into the table
        /// LicenseManagerAudit_1 in the database chosen by the server settings. Any failure before
        /// the per-row loops, such as a connection object of the wrong type, is logged by the outer
        /// catch, and nothing is written.
        /// </summary>
        private void WriteToDatabase2()
        {
            try
            {

                string reportdBName = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                string sqlServer_ipAddress = string.Empty;
                string sqlServer_userName = string.Empty;
                string sqlServer_Password = string.Empty;
                Int16 sqlServer_portNumber = 0;

                Int16 databaseTypeSelectedint = 0;

                string folderName = getLogFOlder();
                string filePath = string.Format(@"{0}\{1}\{2}.XML", folderName, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                
                DatabaseSettings settings = new DatabaseSettings();
                
                // Reads the settings XML and fills the ref arguments: server address, credentials,
                // port and the database type selector. It returns the connection object that each
                // branch below casts to its own provider type.
                object connection = settings.GetSqlServerSettingsFromXML(filePath, ref sqlServer_portNumber, ref sqlServer_ipAddress, ref sqlServer_userName, ref sqlServer_Password, ref databaseTypeSelectedint, Valuestore.TenantName, reportdBName);
                object converted;


                // The current time is written as month-first text with the invariant culture.
                // ConvertValueToDbtype then re-parses it with the invariant culture and returns
                // year-month-day text. Every row in this run shares this single timestamp.
                converted = Convert.ToDateTime(DateTime.Now).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                converted = ConvertValueToDbtype(converted, "System.DateTime");

                // Columns added only by name are string columns, so every value, including the
                // timestamp, is stored as text.
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("User Name");
                dataTable.Columns.Add("License Plan");
                dataTable.Columns.Add("Service Name");
                dataTable.Columns.Add("Action");
                dataTable.Columns.Add("Used Login");
                dataTable.Columns.Add("Machine name and login used");
                dataTable.Columns.Add("Performed DateTime");
                dataTable.Columns.Add("Action Feature");
                foreach(BulkUsersInformation usersInfo in bulkUsers)
                {
                    // The display name is the first user in allUsers with the same
                    // UserPrincipalName. When there is no match, the name stays an empty string,
                    // and the insert loops below turn it into DBNull.
                    var userName = from UsersInformation user in allUsers.Cast<UsersInformation>().Where(user => user.UserPrincipalName == usersInfo.UserPrincipalName) select user.DisplayName;
                    string username = string.Empty;
                    if(userName.ToList().Count>0)
                    username = userName.ToList()[0].ToString();
                    // A user with no ServiceInformation entries adds no rows at all.
                    if (usersInfo.ServiceInformation.Count > 0)
                    {
                        foreach (BulkSelectedLicenses selectedLicenses in usersInfo.ServiceInformation)
                        {
                            // When the plan has modified services, each one gets its own row with
                            // the service name and action, both trimmed. Otherwise a single row
                            // records the whole plan with an empty service name and the user's
                            // SelectedLicenseRule as the action.
                            if (selectedLicenses.ModifiedLicenseDetails.Count > 0)
                            {
                                foreach (ModifiedDetails modified in selectedLicenses.ModifiedLicenseDetails)
                                {

                                    DataRow dr = dataTable.NewRow();

                                    dr["User Name"] = username;
                                    dr["License Plan"] =selectedLicenses.LicensePlan;
                                    dr["Service Name"] = modified.PlanName.Trim();
                                    dr["Action"] = modified.Action.Trim();
                                    dr["Used Login"] =Valuestore.UserName;
                                    dr["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                    dr["Performed DateTime"] = converted;
                                    dr["Action Feature"] = "Manage licenses";
                                    // A row is filled in but only added when its license plan is
                                    // non-empty. Rows with an empty plan are dropped.
                                    if (!string.IsNullOrEmpty(selectedLicenses.LicensePlan))
                                        dataTable.Rows.Add(dr);
                                }

                            }
                            else
                            {
                                DataRow dr = dataTable.NewRow();
                                dr["User Name"] =username;
                                dr["License Plan"] = selectedLicenses.LicensePlan;
                                dr["Service Name"] = "";
                                dr["Action"] = usersInfo.SelectedLicenseRule;
                                dr["Used Login"] = Valuestore.UserName;
                                dr["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                dr["Performed DateTime"] = converted;
                                dr["Action Feature"] = "Manage licenses";
                                if (!string.IsNullOrEmpty(selectedLicenses.LicensePlan))
                                    dataTable.Rows.Add(dr);
                            }

                         
                        }
                    }
                }
                // The distinct flag removes rows that match in all eight columns. Because every
                // row shares one timestamp, repeated changes from this run collapse to one row.
                DataTable resultTable = dataTable.DefaultView.ToTable(true, new[] { "User Name", "License Plan", "Service Name", 
                    "Action", "Used Login", "Machine name and login used","Performed DateTime","Action Feature"});
               
                
               
                // A selector of 0 means an Access file through OLE DB, 1 means SQL Server, and any
                // other value means SQLite.
                if (databaseTypeSelectedint == 0)
                {

                    string databasePath1 = string.Format(@"{0}\{1}\{2}.mdb", folderName, "DB", Valuestore.TenantName);

                    // Creates the shared tables in the tenant's .mdb file under the DB folder. The
                    // inserts below use the connection returned from the settings, not this path.
                    Common.CreateCommonTables("", "", "", "", 0, 0, databasePath1);

                    OleDbConnection connection1 = (OleDbConnection)connection;
                    

                    foreach (DataRow dr in resultTable.Rows)
                    {
                        try
                        {
                            string statement;
                            List<object> parameterValues = new List<object>();
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.Append(string.Format(@"INSERT INTO [{0}] ", "LicenseManagerAudit_1"));
                            stringBuilder.Append("(");
                            foreach (DataColumn column in resultTable.Columns)
                            {
                                try
                                {
                                    stringBuilder.Append(string.Format(@"[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                }
                            }
                            // This removes the last comma but keeps the space after it. For
                            // example, "([A], [B], " becomes "([A], [B] " and then "([A], [B] )".
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            stringBuilder.Append(")");
                            stringBuilder.Append(" VALUES (");
                            foreach (DataColumn column in resultTable.Columns)
                            {
                                // An empty cell, including a missing display name or the blank
                                // service name, is sent as DBNull instead of an empty string.
                                string fieldValue = dr[column.ColumnName].ToString();
                                if (fieldValue == "")
                                {
                                    fieldValue = null;
                                }
                                // OLE DB binds "?" placeholders by position, so values must be
                                // added in the same column order as the names in the column list.
                                parameterValues.Add(fieldValue == null ? (object)DBNull.Value : fieldValue);
                                stringBuilder.Append("?, ");
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            statement = stringBuilder.Append(")").ToString();                          
                            // Collapses doubled brackets to single ones, for a column name that
                            // already carries its own brackets.
                            if (statement.ToLower().Contains("[["))
                            {
                                statement = statement.Replace("[[", "[");
                            }
                            if (statement.ToLower().Contains("]]"))
                            {
                                statement = statement.Replace("]]", "]");
                            }
                            OleDbCommand command = new OleDbCommand(statement, connection1);
                            foreach (object parameterValue in parameterValues)
                            {
                                command.Parameters.AddWithValue("?", parameterValue);
                            }
                            command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // A failed row is logged and the loop moves on. Rows already inserted
                            // stay in the table, because there is no transaction.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                        }
                    }
                   

                }
                else if (databaseTypeSelectedint == 1)
                {
                    // SQL Server path: the shared tables are created in the report database on the
                    // configured server, and then the whole result table is sent in one bulk copy.
                    Common.CreateCommonTables(reportdBName, sqlServer_ipAddress, sqlServer_userName, sqlServer_Password, sqlServer_portNumber, 1, "");

                    // No ColumnMappings are set, so SqlBulkCopy matches source columns to
                    // destination columns by position. The audit table's column order must
                    // therefore match the eight columns above.
                    using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy((SqlConnection)connection))
                    {
                        sqlBulkCopy.BatchSize = 100;
                        // A timeout of 0 lets the copy run without a time limit. Rows are sent in
                        // batches of 100.
                        sqlBulkCopy.BulkCopyTimeout = 0;
                        sqlBulkCopy.DestinationTableName = "LicenseManagerAudit_1";
                        sqlBulkCopy.WriteToServer(resultTable);

                    }
                }
                else
                {
                   

                // SQLite path: the shared tables are created in the tenant's .sqlite file under
                // the DB folder, and rows are then inserted one at a time, as in the OLE DB path.
                string databasePath = string.Format(@"{0}\{1}\{2}.sqlite", folderName, "DB", Valuestore.TenantName);
                                
                Common.CreateCommonTables("", "", "", "", 0,2, databasePath);
                System.Data.SQLite.SQLiteConnection sqliteConnection = (System.Data.SQLite.SQLiteConnection)connection;


                    foreach (DataRow dr in resultTable.Rows)
                    {
                        try
                        {
                            string statement;
                            List<object> parameterValues = new List<object>();
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.Append(string.Format(@"INSERT INTO [{0}] ", "LicenseManagerAudit_1"));
                            stringBuilder.Append("(");
                            foreach (DataColumn column in resultTable.Columns)
                            {
                                try
                                {
                                    stringBuilder.Append(string.Format(@"[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                }
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            stringBuilder.Append(")");
                            stringBuilder.Append(" VALUES (");
                            foreach (DataColumn column in resultTable.Columns)
                            {
                                string fieldValue = dr[column.ColumnName].ToString();
                                if (fieldValue == "")
                                {
                                    fieldValue = null;
                                }
                                // Each placeholder is named after the list count before the value
                                // is added, so the name always matches that value's index. For
                                // example, the third column gets @p2, which is parameterValues[2].
                                stringBuilder.Append(string.Format("@p{0}, ", parameterValues.Count));
                                parameterValues.Add(fieldValue == null ? (object)DBNull.Value : fieldValue);
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            statement = stringBuilder.Append(")").ToString();                            
                            if (statement.ToLower().Contains("[["))
                            {
                                statement = statement.Replace("[[", "[");
                            }
                            if (statement.ToLower().Contains("]]"))
                            {
                                statement = statement.Replace("]]", "]");
                            }
                             
                            System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(statement, sqliteConnection);
                            for (int parameterIndex = 0; parameterIndex < parameterValues.Count; parameterIndex++)
                            {
                                // Parameters are bound by name here, using the same @p index that
                                // was used when building the statement.
                                command.Parameters.AddWithValue("@p" + parameterIndex, parameterValues[parameterIndex]);
                            }
                            command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // A failed row is logged and the loop moves on, leaving rows that were
                            // already inserted in place.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                        }
                    }

                }

        
            }
            catch(Exception ex)
            {
                // Logged under the form's logSource field, unlike the fixed tags used for the
                // per-row errors.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource,"WriteToDatabase()", ex.Message);
            }
        }
        /// <summary>
        /// Keeps a two-level tree consistent. Checking or unchecking a top-level node sets all its
        /// children to the same state. A child's change sets its parent to checked only when every
        /// sibling is checked. Deeper levels are not handled.
        /// </summary>
        private void HandleTreeAfterCheck(object m, TreeViewEventArgs e)
        {

            try
            {
                // The handler is detached while it sets Checked in code. Otherwise each change
                // would fire AfterCheck again. For example, unchecking the parent from a child
                // would then uncheck every child.
                LicenseTree.AfterCheck -= HandleTreeAfterCheck;
                if (e.Node.Level == 0)
                {
                    if (e.Node.Checked)
                    {
                        foreach (object node in e.Node.Nodes)
                        {
                            ((TreeNode)node).Checked = true;
                        }
                    }
                    else
                    {
                        foreach (object node in e.Node.Nodes)
                        {
                            ((TreeNode)node).Checked = false;
                        }
                    }
                }
                else
                {
                    if (e.Node.Checked == false)
                    {
                        e.Node.Parent.Checked = false;
                    }
                    else
                    {
                        // The parent is checked only when the checked count equals the child
                        // count. For example, with 3 children and 2 already checked, checking the
                        // third gives 3 == 3, so the parent is checked.
                        if (e.Node.Parent.Nodes.Cast<TreeNode>().Where(cb => cb.Checked == true).ToList().Count == e.Node.Parent.Nodes.Count)
                        {
                            e.Node.Parent.Checked = true;
                        }
                        else
                        {
                            e.Node.Parent.Checked = false;
                        }
                    }
                }
                // The handler is reattached only on this path. If an exception is caught above, it
                // stays detached.
                LicenseTree.AfterCheck += HandleTreeAfterCheck;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses","treebulkuser_afterselect",ex.Message);
            }
        }

        /// <summary>
        /// Returns the data folder that WriteToDatabase2 uses as the root for the settings XML and
        /// the DB files. The config folder under CommonApplicationData is created if it is missing.
        /// Without settings.xml, the folder is a fixed one under CommonDocuments.
        /// </summary>
        public static string getLogFOlder()
        {
            string LogFolder = string.Empty;
            try
            {
                string configDir = string.Format(@"{0}\{1}\{2}\{3}\{4}",
                           Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                          "Pelvera",
                          "Pelvera Office 365 Management Suite",
                          "6x",
                           "Config"
                        );


                if (!Directory.Exists(configDir))
                {
                    Directory.CreateDirectory(configDir);
                }


                string configXml = string.Format(@"{0}\settings.xml",
                           configDir
                        );
                if (!File.Exists(configXml))
                {
                    LogFolder = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // When several AppdataFolder elements exist, the last one with a Location
                    // child wins. An element with no Location throws a null reference inside the
                    // inner try, which is logged, and the earlier value is kept.
                    foreach (XElement settings in XDocument.Load(configXml).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            LogFolder = settings.Element("Location").Value;
                          

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }

                }
                // If settings.xml has no usable AppdataFolder, LogFolder is still empty here.
                // CreateDirectory then throws, the outer catch logs it, and the empty string is
                // returned.
                if (!Directory.Exists(LogFolder))
                {
                    Directory.CreateDirectory(LogFolder);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmLicenses", "getlogfolder()", ex.Message);
            }


            return LogFolder;
        }
        /// <summary>
        /// Owner-draw handler for a combo box whose items are KeyValuePair&lt;string, string&gt;.
        /// It draws each item's Value at the item's top-left corner. An e.Index of -1, which occurs
        /// when there is no item, throws on the indexer and is only logged.
        /// </summary>
        private void DrawGroupItem(object m, DrawItemEventArgs e)
        {
            Brush brushobj=null;
            try
            {
            e.DrawBackground();
            ComboBox combobox = (ComboBox)m;
            string text= ((System.Collections.Generic.KeyValuePair<string, string>)combobox.Items[e.Index]).Value;

            brushobj = Brushes.Black;
            combobox.BackColor = Color.White;
            Font font = new Font(combobox.Font, FontStyle.Bold);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // The selected item is shaded Gainsboro, except for items 1 and 2, which are repainted
            // in the window colour so their selection is not shown. The inner test repeats the
            // outer conditions and is always true on this path.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                if (e.Index == 1 || e.Index == 2)
                {
                    e.Graphics.FillRectangle(new SolidBrush(SystemColors.Window), e.Bounds);
                }
                else
                {
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected && (e.Index != 1 && e.Index != 2))
                    {
                        e.Graphics.FillRectangle(new SolidBrush(Color.Gainsboro), e.Bounds);
                    }
                }
            }
           
               
          
            // Only item 2 is drawn with the bold copy of the combo box's font. All other items use
            // the normal font.
            if (e.Index == 2)
            {
                e.Graphics.DrawString(text, font, brushobj,
               e.Bounds.X, e.Bounds.Y);
            }
            else
            {
                e.Graphics.DrawString(text, combobox.Font, brushobj,
              e.Bounds.X, e.Bounds.Y);
            }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmLicenses","drpGroups_DrawItem()",ex.Message);

            }
         
        }
    }
}
