/*
 * Loads the rows of one report for one user into a DataTable the caller supplies. One method reads
 * through a SqlConnection and the other through an OleDbConnection, and both build the same
 * queries. MailSuite.Support.Valuestore.ReportName chooses the column list and the filter. Each
 * query keeps only rows whose SessionIndex equals the table's highest, so only the newest session
 * appears. The user value goes in as a command parameter, and errors are logged under ModuleName
 * rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace IxneVio
{
    public partial class FrmDisplay : Form
    {
        private void getRecordsFromSql(String tableName, SqlConnection sqlConnection, string Username, string EmailAddr, ref DataTable recordsTable, string query)
        {
            try
            {
                string strQuery = string.Empty;
                string filterValue = null;
                // An empty Username leaves strQuery empty, so the command has no text and Fill
                // fails into the catch. The same happens when ReportName matches none of the three
                // report names.
                if (Username != "")
                {
                    if (MailSuite.Support.Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                    {
                        // [User DisplayName] is matched against the name followed by the address
                        // in parentheses. For example, Username "N" and EmailAddr "E" give "N
                        // (E)".
                        Username = string.Format("{0} ({1})", Username, EmailAddr);
                        filterValue = Username;
                        query = " AND [User DisplayName] = @FilterValue";

                        // "External" or "Internal" adds a match on the lowercase [External] value.
                        // Any other non-empty text keeps only the display-name condition.
                        if (!string.IsNullOrEmpty(ODexternaluserfilter))
                        {
                            if (ODexternaluserfilter == "External")
                            {
                                query = string.Format(" AND [User DisplayName] = @FilterValue AND [External] = '{0}'", "external");
                            }
                            else if (ODexternaluserfilter == "Internal")
                            {
                                query = string.Format(" AND [User DisplayName] = @FilterValue AND [External] = '{0}'", "internal");
                            }
                        }

                        // {0} is the table name and is used twice, once for the outer select and
                        // once for the MAX subquery, so only rows of the newest session return.
                        // {1} appends the filter built above.
                        strQuery = string.Format("SELECT [Folder or File Name],[Object Type],[Folder or File URL],[Account Name], [Email Address], [Account Type],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", tableName,  query);
                    }
                    else if (MailSuite.Support.Valuestore.ReportName == "OneDrive User Permissions")
                    {
                        // A null address becomes an empty string, so filterValue is non-null and
                        // the parameter is still added for this report.
                        filterValue = EmailAddr ?? string.Empty;
                        query = " AND [Email Address] = @FilterValue";
                        strQuery = string.Format("SELECT [Account Name], [Email Address], [Folder or File Name],[Object Type],[Folder or File URL],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", tableName, query);
                    }
                    else if (MailSuite.Support.Valuestore.ReportName == "Security Impact Report for Users")
                    {
                        // This branch appends the caller's query unchanged and adds no parameter,
                        // so any condition it carries must already be complete SQL text.
                        strQuery = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", tableName,  query);
                    }
                }

                // CommandTimeout 0 lets the query run with no time limit.
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand(strQuery, sqlConnection) { CommandTimeout = 0 });
                // Only the two OneDrive branches set filterValue, so the parameter is added only
                // when the text contains @FilterValue.
                if (filterValue != null)
                {
                    da.SelectCommand.Parameters.AddWithValue("@FilterValue", filterValue);
                }
                // Fill adds the returned rows to the caller's table, after any rows it already
                // holds.
                da.Fill(recordsTable);
                // Fill leaves the connection in the state it found it. This Close also shuts a
                // connection the caller had opened before the call.
                sqlConnection.Close();
                da.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
        }

        /// <summary>
        /// Follows the same report branches and column lists as getRecordsFromSql, but through an
        /// OleDb connection, where the filter is written as a positional ? marker.
        /// </summary>
        private void getRecordsFromMdb(String tableName, System.Data.OleDb.OleDbConnection sqlConnection, string Username, string EmailAddr, ref DataTable recordsTable, string query)
        {
            try
            {
                string strQuery = string.Empty;
                string filterValue = null;
                if (Username != "")
                {
                    if (MailSuite.Support.Valuestore.ReportName == "OneDrive Non-Owner Permissions")
                    {
                        Username = string.Format("{0} ({1})", Username, EmailAddr);
                        filterValue = Username;
                        // OleDb commands mark parameters with ? rather than named markers.
                        query = " AND [User DisplayName] = ?";

                        if (!string.IsNullOrEmpty(ODexternaluserfilter))
                        {
                            if (ODexternaluserfilter == "External")
                            {
                                query = string.Format(" AND [User DisplayName] = ? AND [External] = '{0}'", "external");
                            }
                            else if (ODexternaluserfilter == "Internal")
                            {
                                query = string.Format(" AND [User DisplayName] = ? AND [External] = '{0}'", "internal");
                            }
                        }

                        strQuery = string.Format("SELECT [Folder or File Name], [Object Type], [Folder or File URL], [Account Name], [Email Address], [Account Type], [Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", tableName,  query);
                    }
                    else if (MailSuite.Support.Valuestore.ReportName == "OneDrive User Permissions")
                    {
                        filterValue = EmailAddr ?? string.Empty;
                        query = " AND [Email Address] = ?";
                        strQuery = string.Format("SELECT [Account Name], [Email Address], [Folder or File Name],[Object Type],[Folder or File URL],[Permission Type],[Permission Level],[Author],[Editor],[Size (in MB)] FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", tableName, query);
                    }
                    else if (MailSuite.Support.Valuestore.ReportName == "Security Impact Report for Users")
                    {
                        strQuery = string.Format("SELECT * FROM {0} where [SessionIndex] in (select MAX ([SessionIndex]) as 'SessionIndex' FROM {0}) {1}", tableName,  query);
                    }
                }
                System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(new System.Data.OleDb.OleDbCommand(strQuery, sqlConnection) { CommandTimeout = 0 });
                if (filterValue != null)
                {
                    // OleDb binds parameters by position, so the name "@FilterValue" is not
                    // matched against the text. The single parameter fills the single ? in the
                    // query.
                    da.SelectCommand.Parameters.AddWithValue("@FilterValue", filterValue);
                }
                da.Fill(recordsTable);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                // Failures, including an empty query, are logged under this method's name, and the
                // caller's table keeps whatever rows it already had.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
        }
    }
}
