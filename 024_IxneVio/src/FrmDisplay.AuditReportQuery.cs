/*
 * Builds the audit report rows shown by this form by querying per-category audit tables in the
 * store chosen by Valuestore.DBType: one Access .mdb file per table, one SQL Server report
 * database, or one SQLite file per table. Selected recipients are gathered first as an optional
 * user filter. Then, for each list-box name, the UI-selected categories for that name are looked
 * up, the table's distinct operations are read, and those matching a selected event become an
 * operations filter combined with the date range, AuditFilterQuery and the user filter. Each
 * result goes into recordsTable, its columns are merged into mainDatatable by AddAuditColumns, and
 * ShapeAuditRecords either aggregates the rows for specific report ids or appends them unchanged
 * through CopyAuditRows. Errors are logged and swallowed at almost every step, so a failing table
 * leaves whatever rows were already gathered.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using IxneVio.Audit;

namespace IxneVio
{
  public partial class FrmDisplay : Form
  {
    /// <summary>
    /// Fills mainDatatable for the current report id, AuditLstBoxNames and date pickers; the outer
    /// catch logs any failure, so callers get no exception, only a possibly partial table.
    /// </summary>
    private void BuildAuditReportQuery()
    {
      // Holds recipient keys; when it stays empty, every query below is built without a user-id
      // condition.
      List<string> stringList = new List<string>();
      try
      {
        // Report database name used by the SQL Server connections and by the AuditQuery2 branches;
        // the per-file Access and SQLite paths ignore it.
        string reportDataBaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
        // mainDatatable is reset once per call and then accumulates columns and rows across all
        // list boxes, except where ShapeAuditRecords or ReplaceMainTable recreate it.
        this.mainDatatable = new DataTable();
        this.recordsTable = new DataTable();
        try
        {
          // A null collection simply leaves the list empty, which later selects the query forms
          // without a user filter.
          if (Valuestore.RecipientCollection != null)
          {
            foreach (KeyValuePair<string, string[]> recipient in Valuestore.RecipientCollection)
            {
              try
              {
                stringList.Add(recipient.Key);
              }
              catch (Exception ex)
              {
                ProjectData.SetProjectError(ex);
                Exception e = ex;
                ErrorLogWriter activeErrorLogWriter = Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter;
                string moduleName = ModuleName;
                Exception exception = e;
                string caption = "btnSearchNow_Click";
                string message = exception.Message;
                activeErrorLogWriter.WriteToLog(moduleName, caption, message);
                ProjectData.ClearProjectError();
              }
            }
          }
        }
        catch (Exception ex)
        {
          ProjectData.SetProjectError(ex);
          Exception e = ex;
          Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, nameof (BuildAuditReportQuery), e.Message);
          ProjectData.ClearProjectError();
        }
        // Access layout: each list-box name is both a table name and the prefix of its own .mdb
        // file, so a connection is opened per table.
        if (Valuestore.DBType == (int)DBType.Access)
        {
          SqlConnection auditSqlConnection = null;
          OleDbConnection auditOleDbConnection = null;
          foreach (string lstBoxName in this.AuditLstBoxNames)
          {
            // For any report other than AuditQuery2 the operation-filtered path runs; AuditQuery2
            // reads the combined table "getallreportstbl" by date and user only.
            if (this.reportNameAll != "AuditQuery2")
            {
              List<SelectedCategories> categories = this.GetSelectedCategories(lstBoxName);
              // A table with no selected category is skipped before any file is opened, so it
              // contributes neither columns nor rows.
              if (categories.Count > 0)
              {
                string logFolder = Common.getLogFOlder();
                // With log folder "C:\Logs", list box "Exchange" and tenant "t1", this yields
                // "C:\Logs\DB\AuditDB\Exchange_t1.mdb".
                string databasePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.mdb", logFolder, "DB", "AuditDB", lstBoxName, Valuestore.TenantName);
                // Empty server arguments plus a file path open the local file; the OleDb
                // connection comes back through the out parameter and is used by the commands
                // below.
                if (Common.OpenSQLConnection("", "", "", 0, "", out auditSqlConnection, out auditOleDbConnection, out this.sqliteConn, 0, nameof (BuildAuditReportQuery), databasePath))
                {
                  using (OleDbCommand categoryCommand = new OleDbCommand(string.Format("select top 1 [Category] from [{0}]", lstBoxName), auditOleDbConnection))
                  {
                    try
                    {
                      string category = (string) categoryCommand.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                      ProjectData.SetProjectError(ex);
                      Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                      ProjectData.ClearProjectError();
                    }
                  }
                  // Collects the distinct operation values actually present in this table; if Fill
                  // fails the table stays empty, no operation matches, and the report query is
                  // skipped.
                  DataTable operationsTable = new DataTable();
                  using (OleDbCommand operationsCommand = new OleDbCommand(string.Format("select distinct [Operations] from [{0}]", lstBoxName), auditOleDbConnection))
                  {
                    try
                    {
                      OleDbDataAdapter adapter = new OleDbDataAdapter(operationsCommand);
                      adapter.Fill(operationsTable);
                    }
                    catch (Exception ex)
                    {
                      ProjectData.SetProjectError(ex);
                      Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
                      ProjectData.ClearProjectError();
                    }
                  }
                  // Access values are compared untrimmed, so stored text must match an event name
                  // exactly.
                  List<string> operations = this.GetMatchingOperations(operationsTable, categories, false);
                  try
                  {
                    // When no stored operation matches a selected event, no report query runs for
                    // this table.
                    if (operations.Count > 0)
                    {
                      // A fresh recordsTable per table ensures ShapeAuditRecords sees only this
                      // table's rows.
                      this.recordsTable = new DataTable();
                      // The sortable "yyyy-MM-dd HH:mm:ss" form is wrapped in # delimiters below,
                      // which Access reads as date literals.
                      string startDate = this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                      string endDate = this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                      string operationsFilter = this.GetOperationsString(operations, Valuestore.DBType);
                      string query;
                      // Four query shapes arise from two choices: recipients present or not, and
                      // AuditFilterQuery empty or not; each adds its condition with AND after the
                      // date range.
                      if (stringList.Count == 0)
                      {
                        query = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= #{2}# and [Creation Date] <= #{3}#", lstBoxName, operationsFilter, startDate, endDate);
                        // AuditFilterQuery is inserted as raw SQL text, so it must already be a
                        // valid condition for this table's columns.
                        if (AuditFilterQuery != string.Empty)
                          query = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= #{2}# and [Creation Date] <= #{3}# and {4}", lstBoxName, operationsFilter, startDate, endDate, AuditFilterQuery);
                      }
                      else
                      {
                        string userFilter = this.GetUserIdString(stringList, Valuestore.DBType);
                        query = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= #{2}# and [Creation Date] <= #{3}# and ({4})", lstBoxName, operationsFilter, startDate, endDate, userFilter);
                        if (AuditFilterQuery != string.Empty)
                          query = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= #{2}# and [Creation Date] <= #{3}# and {4} and ({5})", lstBoxName, operationsFilter, startDate, endDate, AuditFilterQuery, userFilter);
                      }
                      // Columns are merged into mainDatatable before the rows load, because
                      // CopyAuditRows later writes by column position into that table.
                      OleDbDataReader reader = Common.OpenOleDataReaderWithQuery(query, auditOleDbConnection, false, nameof (BuildAuditReportQuery));
                      this.AddAuditColumns(reader);
                      this.recordsTable.Load(reader);
                      // Both flags are true: AuditUser7 and AuditUser8 get their special handling,
                      // and SharePoint folder reports are aggregated.
                      this.ShapeAuditRecords(true, true);
                    }
                  }
                  catch (Exception ex)
                  {
                    ProjectData.SetProjectError(ex);
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
                    ProjectData.ClearProjectError();
                  }
                }
              }
            }
            else
            {
              // The empty list fills the {1} slot that the date-range format does not reference,
              // so no operation condition reaches this query.
              List<string> noOperations = new List<string>();
              // Connects with the configured server credentials and stores the connections in the
              // form's fields.
              if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportDataBaseName, out this.connection, out this.oledbconn, out this.sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
              {
                using (SqlCommand operationCommand = new SqlCommand(string.Format("select top 1 [Operations] from [{0}]", lstBoxName), this.connection))
                {
                  try
                  {
                    string operation = (string) operationCommand.ExecuteScalar();
                  }
                  catch (Exception ex)
                  {
                    ProjectData.SetProjectError(ex);
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "gettablename", ex.Message);
                    ProjectData.ClearProjectError();
                  }
                }
                this.recordsTable = new DataTable();
                string query;
                // Without recipients only the date range applies; with recipients the user-id
                // condition is ANDed in.
                if (stringList.Count == 0)
                  query = string.Format("select * from [{0}] where  [Creation Date] >= #{2}# and [Creation Date] <= #{3}#", "getallreportstbl", this.GetOperationsString(noOperations, Valuestore.DBType), this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                else
                  query = string.Format("select * from [{0}] where [Creation Date] >= #{1}# and [Creation Date] <= #{2}# and ({3})", "getallreportstbl", this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.GetUserIdString(stringList, Valuestore.DBType));
                // When an extra filter is set, this assignment replaces the query built just
                // above.
                if (AuditFilterQuery != string.Empty)
                  query = string.Format("select * from [{0}] where [Creation Date] >= #{2}# and [Creation Date] <= #{3}# and {4}", "getallreportstbl", this.GetOperationsString(noOperations, Valuestore.DBType), this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), AuditFilterQuery);
                OleDbDataReader reader = Common.OpenOleDataReaderWithQuery(query, auditOleDbConnection, false, nameof (BuildAuditReportQuery));
                this.AddAuditColumns(reader);
                this.recordsTable.Load(reader);
                // AuditQuery2 rows are appended as read, with no report-specific shaping.
                this.CopyAuditRows(this.recordsTable);
              }
            }
          }
        }
        // SQL Server layout: every list-box table lives in the single report database, and dates
        // are compared as quoted strings.
        if (Valuestore.DBType == (int)DBType.SQLServer)
        {
          foreach (string lstBoxName in this.AuditLstBoxNames)
          {
            if (this.reportNameAll != "AuditQuery2")
            {
              List<SelectedCategories> categories = this.GetSelectedCategories(lstBoxName);
              // The && short-circuits, so no connection is opened for a table without selected
              // categories.
              if (categories.Count > 0 && Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportDataBaseName, out this.connection, out this.oledbconn, out this.sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
              {
                using (SqlCommand categoryCommand = new SqlCommand(string.Format("select top 1 [Category] from [{0}]", lstBoxName), this.connection))
                {
                  try
                  {
                    string category = (string) categoryCommand.ExecuteScalar();
                  }
                  catch (Exception ex)
                  {
                    ProjectData.SetProjectError(ex);
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                    ProjectData.ClearProjectError();
                  }
                }
                DataTable operationsTable = new DataTable();
                using (SqlCommand operationsCommand = new SqlCommand(string.Format("select distinct [Operations] from [{0}]", lstBoxName), this.connection))
                {
                  try
                  {
                    SqlDataAdapter adapter = new SqlDataAdapter(operationsCommand);
                    adapter.Fill(operationsTable);
                  }
                  catch (Exception ex)
                  {
                    ProjectData.SetProjectError(ex);
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
                    ProjectData.ClearProjectError();
                  }
                }
                // Passing true trims each stored operation before comparing, while the untrimmed
                // text is kept for the IN-style filter so it still equals the stored value.
                List<string> operations = this.GetMatchingOperations(operationsTable, categories, true);
                try
                {
                  if (operations.Count > 0)
                  {
                    this.recordsTable = new DataTable();
                    string startDate = this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    string endDate = this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    string operationsFilter = this.GetOperationsString(operations, Valuestore.DBType);
                    string query;
                    if (stringList.Count == 0)
                    {
                      // Dates use the same sortable format as in Access but in single quotes,
                      // which SQL Server converts for the comparison.
                      query = string.Format("select * from [{0}] where {1} and [Creation Date] >= '{2}' and [Creation Date] <= '{3}'", lstBoxName, operationsFilter, startDate, endDate);
                      if (AuditFilterQuery != string.Empty)
                        query = string.Format("select * from [{0}] where {1} and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and {4}", lstBoxName, operationsFilter, startDate, endDate, AuditFilterQuery);
                    }
                    else
                    {
                      string userFilter = this.GetUserIdString(stringList, Valuestore.DBType);
                      query = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and ({4})", lstBoxName, operationsFilter, startDate, endDate, userFilter);
                      if (AuditFilterQuery != string.Empty)
                        query = string.Format("select * from [{0}] where ({1}) and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and {4} and ({5})", lstBoxName, operationsFilter, startDate, endDate, AuditFilterQuery, userFilter);
                    }
                    SqlDataReader reader = Common.OpenDataReaderWithQuery(query, this.connection, nameof (BuildAuditReportQuery));
                    this.AddAuditColumns(reader);
                    this.recordsTable.Load(reader);
                    // includeUserActivityReports is false here, so AuditUser7 and AuditUser8 fall
                    // through to the plain row copy.
                    this.ShapeAuditRecords(false, true);
                  }
                }
                catch (Exception ex)
                {
                  ProjectData.SetProjectError(ex);
                  Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
                  ProjectData.ClearProjectError();
                }
              }
            }
            else if (this.reportNameAll == "AuditQuery2")
            {
              List<string> noOperations = new List<string>();
              // Same combined-table query as the Access AuditQuery2 path, but with quoted dates
              // and the SqlConnection.
              if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportDataBaseName, out this.connection, out this.oledbconn, out this.sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
              {
                using (SqlCommand operationCommand = new SqlCommand(string.Format("select top 1 [Operations] from [{0}]", lstBoxName), this.connection))
                {
                  try
                  {
                    string operation = (string) operationCommand.ExecuteScalar();
                  }
                  catch (Exception ex)
                  {
                    ProjectData.SetProjectError(ex);
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "gettablename", ex.Message);
                    ProjectData.ClearProjectError();
                  }
                }
                this.recordsTable = new DataTable();
                string query;
                if (stringList.Count == 0)
                  query = string.Format("select * from [{0}] where  [Creation Date] >= '{2}' and [Creation Date] <= '{3}'", "getallreportstbl", this.GetOperationsString(noOperations, Valuestore.DBType), this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                else
                  query = string.Format("select * from [{0}] where  [Creation Date] >= '{1}' and [Creation Date] <= '{2}' and ({3})", "getallreportstbl", this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.GetUserIdString(stringList, Valuestore.DBType));
                if (AuditFilterQuery != string.Empty)
                  query = string.Format("select * from [{0}] where [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and {4}", "getallreportstbl", this.GetOperationsString(noOperations, Valuestore.DBType), this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), AuditFilterQuery);
                SqlDataReader reader = Common.OpenDataReaderWithQuery(query, this.connection, nameof (BuildAuditReportQuery));
                this.AddAuditColumns(reader);
                this.recordsTable.Load(reader);
                this.CopyAuditRows(this.recordsTable);
              }
            }
          }
        }
        // The Access and SQL Server paths finish here; only SQLite continues.
        if (Valuestore.DBType != (int)DBType.SQLite)
          return;
        SqlConnection liteSqlConnection = null;
        OleDbConnection liteOleDbConnection = null;
        SQLiteConnection liteConnection = null;
        foreach (string lstBoxName in this.AuditLstBoxNames)
        {
          // Unlike the other stores, selected categories take priority here, and the AuditQuery2
          // path runs only for list boxes with no selected category.
          List<SelectedCategories> categories = this.GetSelectedCategories(lstBoxName);
          if (categories.Count > 0)
          {
            string logFolder = Common.getLogFOlder();
            // Same folder scheme as Access with a .sqlite extension; the literal 2 passed below
            // selects the SQLite connection type in OpenSQLConnection.
            string databasePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", logFolder, "DB", "AuditDB", lstBoxName, Valuestore.TenantName);
            if (Common.OpenSQLConnection("", "", "", 0, "", out liteSqlConnection, out liteOleDbConnection, out liteConnection, 2, nameof (BuildAuditReportQuery), databasePath))
            {
              // SQLite has no TOP keyword, so a single row is requested with LIMIT 1.
              using (SQLiteCommand categoryCommand = new SQLiteCommand(string.Format("select [Category] from [{0}] limit 1", lstBoxName), liteConnection))
              {
                try
                {
                  string category = (string) categoryCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                  ProjectData.SetProjectError(ex);
                  Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                  ProjectData.ClearProjectError();
                }
              }
              DataTable operationsTable = new DataTable();
              using (SQLiteCommand operationsCommand = new SQLiteCommand(string.Format("select distinct [Operations] from [{0}]", lstBoxName), liteConnection))
              {
                try
                {
                  SQLiteDataAdapter adapter = new SQLiteDataAdapter(operationsCommand);
                  adapter.Fill(operationsTable);
                }
                catch (Exception ex)
                {
                  ProjectData.SetProjectError(ex);
                  Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
                  ProjectData.ClearProjectError();
                }
              }
              // SQLite values are compared untrimmed, as in Access.
              List<string> operations = this.GetMatchingOperations(operationsTable, categories, false);
              try
              {
                if (operations.Count > 0)
                {
                  this.recordsTable = new DataTable();
                  string startDate = this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                  string endDate = this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                  string operationsFilter = this.GetOperationsString(operations, Valuestore.DBType);
                  string query;
                  if (stringList.Count == 0)
                  {
                    // In SQLite, COLLATE binds to the expression just before it, so NOCASE affects
                    // the final comparison term, here the end-date literal or the parenthesized
                    // condition.
                    query = string.Format("select * from [{0}] where {1} and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' COLLATE NOCASE", lstBoxName, operationsFilter, startDate, endDate);
                    if (AuditFilterQuery != string.Empty)
                      query = string.Format("select * from [{0}] where {1} and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and {4} COLLATE NOCASE", lstBoxName, operationsFilter, startDate, endDate, AuditFilterQuery);
                  }
                  else
                  {
                    string userFilter = this.GetUserIdString(stringList, Valuestore.DBType);
                    query = string.Format("select * from [{0}] where {1} and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and ({4}) COLLATE NOCASE", lstBoxName, operationsFilter, startDate, endDate, userFilter);
                    if (AuditFilterQuery != string.Empty)
                      query = string.Format("select * from [{0}] where {1} and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and {4} and ({5}) COLLATE NOCASE", lstBoxName, operationsFilter, startDate, endDate, AuditFilterQuery, userFilter);
                  }
                  SQLiteDataReader reader = Common.OpenLiteDataReaderWithQuery(query, liteConnection, nameof (BuildAuditReportQuery));
                  this.AddAuditColumns(reader);
                  this.recordsTable.Load(reader);
                  // aggregateSharePointFolders is false, so the SharePoint variants of folder
                  // reports 6 and 7 get the headers but no aggregated rows.
                  this.ShapeAuditRecords(true, false);
                }
              }
              catch (Exception ex)
              {
                ProjectData.SetProjectError(ex);
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
                ProjectData.ClearProjectError();
              }
            }
          }
          else if (this.reportNameAll == "AuditQuery2")
          {
            List<string> noOperations = new List<string>();
            // Opens the report-database connection with the configured settings before the
            // per-file SQLite connection used for the actual read below.
            if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, reportDataBaseName, out this.connection, out this.oledbconn, out this.sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
            {
              using (SqlCommand operationCommand = new SqlCommand(string.Format("select top 1 [Operations] from [{0}]", lstBoxName), this.connection))
              {
                try
                {
                  string operation = (string) operationCommand.ExecuteScalar();
                }
                catch (Exception ex)
                {
                  ProjectData.SetProjectError(ex);
                  Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "gettablename", ex.Message);
                  ProjectData.ClearProjectError();
                }
              }
              this.recordsTable = new DataTable();
              string query;
              // Without recipients the list box's own table is read; with recipients the combined
              // "getallreportstbl" table is read with the user condition.
              if (stringList.Count == 0)
                query = string.Format("select * from [{0}] where  [Creation Date] >= '{2}' and [Creation Date] <= '{3}' COLLATE NOCASE", lstBoxName, this.GetOperationsString(noOperations, Valuestore.DBType), this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
              else
                query = string.Format("select * from [{0}] where  [Creation Date] >= '{1}' and [Creation Date] <= '{2}' and ({3}) COLLATE NOCASE", "getallreportstbl", this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.GetUserIdString(stringList, Valuestore.DBType));
              if (AuditFilterQuery != string.Empty)
                query = string.Format("select * from [{0}] where {1} and [Creation Date] >= '{2}' and [Creation Date] <= '{3}' and {4} COLLATE NOCASE", lstBoxName, this.GetOperationsString(noOperations, Valuestore.DBType), this.AuditStartDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), this.AuditEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss"), AuditFilterQuery);
              // Builds the same per-table .sqlite path as above; the query is run on this file's
              // connection, not on the report-database connection.
              string logFolder = Common.getLogFOlder();
              string databasePath = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", logFolder, "DB", "AuditDB", lstBoxName, Valuestore.TenantName);
              Common.OpenSQLConnection("", "", "", 0, "", out liteSqlConnection, out liteOleDbConnection, out liteConnection, 2, nameof (BuildAuditReportQuery), databasePath);
              SQLiteDataReader reader = Common.OpenLiteDataReaderWithQuery(query, liteConnection, nameof (BuildAuditReportQuery));
              this.AddAuditColumns(reader);
              this.recordsTable.Load(reader);
              // As in the other AuditQuery2 paths, rows are appended without report-specific
              // shaping.
              this.CopyAuditRows(this.recordsTable);
            }
          }
        }
      }
      catch (Exception ex)
      {
        ProjectData.SetProjectError(ex);
        Exception e = ex;
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, nameof (BuildAuditReportQuery), e.Message);
        ProjectData.ClearProjectError();
      }
    }

    /// <summary>
    /// Returns the UI selections whose Category equals this list box's display name from
    /// GetListViewNameInString; an empty result makes the caller skip the table, and Cast throws if
    /// an element is not a SelectedCategories.
    /// </summary>
    private List<SelectedCategories> GetSelectedCategories(string lstBoxName)
    {
      return this.selectedEventsFromUI.Cast<SelectedCategories>().Where(category => category.Category == this.GetListViewNameInString(lstBoxName)).ToList();
    }

    /// <summary>
    /// Returns the stored operations that match any selected event, by Event or EventDisplayName.
    /// For example, a row " FileAccessed" with trimOperation true compares as "FileAccessed",
    /// matches an Event of that name, and is added as " FileAccessed". A row that fails to read is
    /// logged and skipped.
    /// </summary>
    private List<string> GetMatchingOperations(DataTable operationsTable, List<SelectedCategories> categories, bool trimOperation)
    {
      List<string> operations = new List<string>();
      foreach (DataRow dRow in operationsTable.Rows)
      {
        try
        {
          // Only the comparison uses the trimmed text; the list keeps the raw value so the
          // generated SQL filter matches stored data exactly.
          string operation = trimOperation ? dRow[0].ToString().Trim() : dRow[0].ToString();
          if (categories.Count > 0 && categories.Where(filteredcategoryName => filteredcategoryName.Event == operation || filteredcategoryName.EventDisplayName == operation).ToList().Count > 0)
            operations.Add(dRow[0].ToString());
        }
        catch (Exception ex)
        {
          ProjectData.SetProjectError(ex);
          Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
          ProjectData.ClearProjectError();
        }
      }
      return operations;
    }

    /// <summary>
    /// Adds to mainDatatable each reader column it lacks, typed by the reader's field type; a
    /// result with no rows adds nothing, and an existing column name keeps the type it was first
    /// given.
    /// </summary>
    private void AddAuditColumns(DbDataReader reader)
    {
      if (!reader.HasRows)
        return;
      // Across several tables this builds the union of column names in first-seen order, which is
      // the order CopyAuditRows writes into by position.
      for (int index = 0; index <= reader.FieldCount - 1; index++)
      {
        string columnName = reader.GetName(index);
        if (!this.mainDatatable.Columns.Contains(columnName))
          this.mainDatatable.Columns.Add(columnName, Type.GetType(reader.GetFieldType(index).FullName));
      }
    }

    /// <summary>
    /// Chooses how the current table's rows reach mainDatatable based on AuditReportId; the two
    /// flags let each store enable or disable the user-activity and SharePoint-folder cases.
    /// </summary>
    private void ShapeAuditRecords(bool includeUserActivityReports, bool aggregateSharePointFolders)
    {
      // Folder reports 6 and 7 are rebuilt as three columns: file name, URL, and an access or
      // download count.
      if (this.AuditReportId == "AuditFolder6" || this.AuditReportId == "AuditFolder7" || this.AuditReportId == "AuditFolder6SP" || this.AuditReportId == "AuditFolder7SP")
      {
        DataTable aggregatedTable = new DataTable();
        string auditReportId = this.AuditReportId;
        // aggregatedTable stays empty unless this condition holds, so SharePoint ids with
        // aggregation disabled produce only headers.
        if (auditReportId == "AuditFolder6" || auditReportId == "AuditFolder7" || aggregateSharePointFolders && (auditReportId == "AuditFolder6SP" || auditReportId == "AuditFolder7SP"))
          aggregatedTable = this.GetAggregatedTable(this.recordsTable.DefaultView.ToTable());
        // Recreating mainDatatable drops rows collected from earlier list boxes, so this report
        // holds only the last table's aggregation.
        this.mainDatatable = new DataTable();
        this.mainDatatable.Columns.Add("File Name");
        this.mainDatatable.Columns.Add("File Url");
        if (this.AuditReportId == "AuditFolder6" || this.AuditReportId == "AuditFolder6SP")
          this.mainDatatable.Columns.Add("File Accessed count");
        else if (this.AuditReportId == "AuditFolder7" || this.AuditReportId == "AuditFolder7SP")
          this.mainDatatable.Columns.Add("File Downloaded count");
        // Rows are copied by position, so the aggregated table's first three columns must be name,
        // URL and count in that order.
        this.CopyAuditRows(aggregatedTable);
      }
      else if (this.AuditReportId == "AuditFolder9" || this.AuditReportId == "AuditFolder9SP")
        this.ReplaceMainTable(this.GetAggregatedFileTable(this.recordsTable.DefaultView.ToTable()));
      else if (this.AuditReportId == "AuditSite6" || this.AuditReportId == "AuditSite6SP")
        this.ReplaceMainTable(this.GetAggregatedSiteTable(this.recordsTable.DefaultView.ToTable()));
      else if (this.AuditReportId == "Auditmailbox6")
        this.ReplaceMainTable(this.GetAggregatedMailboxTable(this.recordsTable.DefaultView.ToTable()));
      else if (this.AuditReportId == "AuditUser5")
        this.ReplaceMainTable(this.GetAggregatedUserTable(this.recordsTable.DefaultView.ToTable()));
      else if (includeUserActivityReports && this.AuditReportId == "AuditUser7")
        this.ReplaceMainTable(this.GetAggregatedLastLoginTable(this.recordsTable.DefaultView.ToTable()));
      else if (includeUserActivityReports && this.AuditReportId == "AuditUser8")
        this.ReplaceMainTable(this.recordsTable);
      else if (this.AuditReportId == "AuditGroup3")
        this.ReplaceMainTable(this.GetAggregatedGroupTable(this.recordsTable.DefaultView.ToTable()));
      else if (this.AuditReportId == "AuditRole3")
        this.ReplaceMainTable(this.GetAggregatedRoleTable(this.recordsTable.DefaultView.ToTable()));
      else
        this.CopyAuditRows(this.recordsTable);
    }

    /// <summary>
    /// Makes mainDatatable a copy of source: columns are added by name only, so all become untyped
    /// string columns, then the rows are copied by position.
    /// </summary>
    private void ReplaceMainTable(DataTable source)
    {
      this.mainDatatable = new DataTable();
      try
      {
        // A duplicate column name throws on Add; the catch stops further columns, and the rows are
        // still copied into whatever columns exist.
        foreach (DataColumn column in source.DefaultView.ToTable().Columns)
          this.mainDatatable.Columns.Add(column.ColumnName);
      }
      catch (Exception ex)
      {
        ProjectData.SetProjectError(ex);
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
        ProjectData.ClearProjectError();
      }
      this.CopyAuditRows(source);
    }

    /// <summary>
    /// Appends each row of source to mainDatatable by column index, using the view's rows so any
    /// DefaultView filter or sort applies.
    /// </summary>
    private void CopyAuditRows(DataTable source)
    {
      foreach (DataRow row in source.DefaultView.ToTable().Rows)
      {
        try
        {
          DataRow newRow = this.mainDatatable.NewRow();
          // Positional copy: if source has more columns than mainDatatable, or a value does not
          // fit the target column type, that row throws, is logged and skipped, and the loop
          // continues.
          for (int index = 0; index < source.Columns.Count; index++)
            newRow[index] = row.ItemArray[index];
          // A row is added only after all its values are set, so a failure never leaves a partly
          // filled row in mainDatatable.
          this.mainDatatable.Rows.Add(newRow);
        }
        catch (Exception ex)
        {
          ProjectData.SetProjectError(ex);
          Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "buildauditreportquery", ex.Message);
          ProjectData.ClearProjectError();
        }
      }
    }
  }
}
