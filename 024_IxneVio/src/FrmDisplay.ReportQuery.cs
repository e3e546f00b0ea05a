/*
 * Builds the SQL that reads a report's source tables, then either hands it to other loaders or
 * runs it itself and binds the rows to a WPF grid. BuildQuery picks a path from
 * Valuestore.ReportCategory. Mailbox, user, mail item, group, contact, public folder and security
 * categories join their tables through alias conditions, prepare a SELECT INTO for a consolidated
 * tblReport_ table and pass the query to LoadExistingData or FillGrid. License, statistics and
 * Teams categories open a reader on SQL Server, Access or SQLite, build grid columns and usually
 * show one session's rows, while any other category only clears the grid columns. The method
 * writes the form's ConsQuery, FilterQuery, IsFiltered and ConsolidateTable and reads report
 * identity, database type and recipients from Valuestore, writing ExportQuery and export flags
 * back to it, and it reaches grid controls through Invoke when called off the form's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using MailSuite.Support;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Logging.EventLog;
using System.Windows.Shapes;
using Microsoft.Exchange.WebServices.Data;
using System.Windows.Documents;
using System.Security.Principal;

namespace IxneVio
{
    public partial class FrmDisplay : System.Windows.Forms.Form
    {
        /// <summary>
        /// grd is only passed to FillGrid, while the license and Teams path writes straight to
        /// dgvExchangeReports. Any exception not caught by an inner block ends the method and is
        /// logged with its message, so a failed report leaves the grid as it was when the failure
        /// occurred.
        /// </summary>
        private void BuildQuery(System.Windows.Controls.DataGrid grd)
        {
            // Filled by FunctionsOfMA.GetTableNames through its out parameter. The list order
            // fixes the T0, T1, ... aliases, so the first table returned is the one every join
            // condition compares against.
            List<string> tableName; ;
            // objFields collects the select list, objTableNames the FROM list and wherequeryCol
            // the join and extra conditions. Each starts empty, and the code below tests for
            // emptiness to decide whether a leading comma or AND is needed.
            StringBuilder objFields = new StringBuilder("");
            StringBuilder objTableNames = new StringBuilder("");
            StringBuilder wherequeryCol = new StringBuilder("");
            int index;
            string[] fieldsOfRecipientTable;
            string[] names = null;
            string getReportQuery = string.Empty;
            string whereQuery = string.Empty;
            // These form fields are cleared before anything else, so a failure partway through
            // leaves them empty rather than holding the previous report's statements.
            ConsQuery = string.Empty;
            FilterQuery = string.Empty;
            try
            {
                // The report database name is derived from the tenant and is only used if the
                // connections must be opened below.
                string _strDataBaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // If any one of the three connection fields is null, all three are reopened
                // together, because the out parameters overwrite every one of them at once.
                if (connection == null || oledbconn == null || sqliteConn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, _strDataBaseName, out
                        connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }
                // Categories in this list take the join-building path, where the query is only
                // composed here and then run by LoadExistingData or FillGrid. The comparisons are
                // exact and case-sensitive, which is why lower-case variants such as mailbox1 are
                // listed separately.
                if (Valuestore.ReportCategory == "Mailbox" || Valuestore.ReportCategory == "mailbox1" || Valuestore.ReportCategory == "MailUser" || Valuestore.ReportCategory == "users1" ||
                    Valuestore.ReportCategory == "MailItem" || Valuestore.ReportCategory == "mailitem1" ||
                    Valuestore.ReportCategory == "DistributionGroup" || Valuestore.ReportCategory == "groups1" ||
                    Valuestore.ReportCategory == "MailContact" || Valuestore.ReportCategory == "contacts1" || Valuestore.ReportCategory == "PublicFolder" || Valuestore.ReportCategory == "publicfolders1" || Valuestore.ReportCategory == "SecurityImpactReport" || Valuestore.ReportCategory == "ExchangeSecurityReport" || Valuestore.ReportCategory == "SharepointOneDriveReport")
                {
                    // With a single table no join condition is ever written, because joins are
                    // only added for an index above zero.
                    FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tableName);
                    names = tableName.ToArray();
                    // Each pass adds one table as T<index>: its fields go to the select list and
                    // its name to the FROM list, and from the second table on one join condition
                    // ties it to T0.
                    for (index = 0; index <= (names.Length - 1); index++)
                    {
                        NormeBex.Sample.GetCurrentDate(names[index], connection, oledbconn, sqliteConn, Valuestore.DBType);
                        fieldsOfRecipientTable = GetFieldsForRecipientTableName(names[index], Valuestore.ReportId, Valuestore.ReportCategory);
                        // Every field gets this table's alias as a prefix, so equal column names
                        // from two tables stay apart. For index 1 and a field [Size] the list
                        // gains ,T1.[Size]. The field text is used exactly as
                        // GetFieldsForRecipientTableName returns it, brackets included.
                        for (int columnIndex = 0; columnIndex <= (fieldsOfRecipientTable.Length - 1); columnIndex++)
                        {
                            if (string.IsNullOrEmpty(objFields.ToString()))
                            {
                                objFields.Append("T" + index + "." + fieldsOfRecipientTable[columnIndex] + "");
                            }
                            else
                            {
                                objFields.Append(",T" + index + "." + fieldsOfRecipientTable[columnIndex] + "");
                            }
                        }
                        // Tables are listed comma separated with their alias, as in Mailbox
                        // T0,MailboxSize T1. This is an implicit join, and its rows are paired
                        // only by the conditions in wherequeryCol. Without those conditions every
                        // row of one table would combine with every row of the other.
                        if (string.IsNullOrEmpty(objTableNames.ToString()))
                        {
                            objTableNames.Append(names[index] + " T" + index + "");
                        }
                        else
                        {
                            objTableNames.Append("," + names[index] + " T" + index + "");
                        }
                        // Every report except MB20 takes the extra condition from GetWhereQuery on
                        // each pass, while MB20 takes it only on the InactiveMailboxes pass.
                        // whereQuery is not cleared between passes, so a value set on an earlier
                        // pass is still present on later ones.
                        if (Valuestore.ReportId != "MB20")
                        {
                            whereQuery = GetWhereQuery(Valuestore.ReportId);
                        }
                        else if (names[index] == "InactiveMailboxes")
                        {
                            whereQuery = GetWhereQuery(Valuestore.ReportId);
                        }

                        // The extra condition can make wherequeryCol non-empty before the first
                        // join is written, so the join code below tests for emptiness, not the
                        // index, when deciding whether to prefix AND.
                        if (!string.IsNullOrEmpty(whereQuery))
                        {
                            wherequeryCol.Append(whereQuery);
                        }

                        // T0 needs no join. Each later table is matched to T0 on a key column and
                        // on SessionIndex, so rows from different sessions are never paired.
                        if (index > 0)
                        {
                            // When nothing has been written yet, the condition starts without AND
                            // and ReportId picks the key. For MB10 at index 1 it is T0.[Object
                            // Name] = T1.[Object Name] AND T0.[SessionIndex] = T1.[SessionIndex].
                            // DG8 matches T0's E-mail to Object Path, the listed MI reports match
                            // E-mail to Email Address, MI8 matches it to From and MI7 to To, and
                            // every other report uses Object Path on both sides.
                            if (string.IsNullOrEmpty(wherequeryCol.ToString()))
                            {
                                if (Valuestore.ReportId == "MB10")
                                {
                                    wherequeryCol.Append("T0.[Object Name] = T" + index + ".[Object Name] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else if (Valuestore.ReportId == "DG8")
                                {
                                    wherequeryCol.Append("T0.[E-mail] = T" + index + ".[Object Path] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else if (Valuestore.ReportId == "MB14")
                                {
                                    wherequeryCol.Append("T0.[Object Path] = T" + index + ".[Object Path] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else if (Valuestore.ReportId == "MI1" || Valuestore.ReportId == "MI2" || Valuestore.ReportId == "MI3" || Valuestore.ReportId == "DMI3" || Valuestore.ReportId == "MI9" || Valuestore.ReportId == "MI6" || Valuestore.ReportId == "MI5" || Valuestore.ReportId == "MI4")
                                {
                                    wherequeryCol.Append("T0.[E-mail] = T" + index + ".[Email Address] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else if (Valuestore.ReportId == "MI8")
                                {
                                    wherequeryCol.Append("T0.[E-mail] = T" + index + ".[From] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else if (Valuestore.ReportId == "MI7")
                                {
                                    wherequeryCol.Append("T0.[E-mail] = T" + index + ".[To] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else
                                {
                                    wherequeryCol.Append("T0.[Object Path] = T" + index + ".[Object Path] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                            }
                            else
                            {
                                // Once conditions exist, each new join is prefixed with AND and
                                // chosen first by table name, then by ReportId. A MailboxSize
                                // table is matched by T0.[E-mail] against its Object Path whatever
                                // the report. For MB14 with three tables and no extra condition,
                                // the T1 join uses Object Path on both sides and the T2 join uses
                                // T0.[E-mail].
                                if (names[index] == "MailboxSize")
                                {
                                    wherequeryCol.Append(" AND T0.[E-mail] = T" + index + ".[Object Path] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else if (Valuestore.ReportId == "DG8")
                                {
                                    wherequeryCol.Append(" AND T0.[E-mail] = T" + index + ".[Object Path] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else if (Valuestore.ReportId == "MB14")
                                {
                                    wherequeryCol.Append(" AND T0.[E-mail] = T" + index + ".[Object Path] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                                else
                                {
                                    wherequeryCol.Append(" AND T0.[Object Path] = T" + index + ".[Object Path] AND T0.[SessionIndex] = T" + index + ".[SessionIndex]");
                                }
                            }
                        }
                    }
                    // The filter is fetched once, after all tables are added, and IsFiltered
                    // simply mirrors whether it is non-empty.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                    {
                        IsFiltered = false;
                    }
                    else
                    {
                        IsFiltered = true;
                    }


                    // With both join conditions and a filter, each is put in parentheses and the
                    // two are joined with AND, so an OR inside one cannot bind across to the
                    // other. For example: SELECT DISTINCT T0.[Name],T1.[Size] FROM Mailbox
                    // T0,MailboxSize T1 WHERE (T0.[Object Path] = T1.[Object Path] AND ...) AND
                    // (filter). DISTINCT drops repeated rows, which the joins produce when a key
                    // matches more than once.
                    if (wherequeryCol.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            getReportQuery = "SELECT DISTINCT " + objFields.ToString() + " FROM" + " " + objTableNames.ToString() + " WHERE" + " (" + wherequeryCol.ToString() + ") AND " +
                                              "(" + FilterQuery + ")";
                        }
                        else
                        {
                            getReportQuery = "SELECT DISTINCT " + objFields.ToString() + " FROM" + " " + objTableNames.ToString() + " WHERE" + " " + wherequeryCol.ToString();
                        }
                    }
                    else
                    {
                        // Without join conditions the filter, when present, becomes the whole
                        // WHERE clause.
                        getReportQuery = "SELECT DISTINCT " + objFields.ToString() + " FROM" + " " + objTableNames.ToString();
                        if (!string.IsNullOrEmpty(FilterQuery))
                        {
                            getReportQuery = getReportQuery + " WHERE " + FilterQuery;
                        }
                    }
                    if (string.IsNullOrEmpty(ConsQuery))
                    {
                        // The consolidated table name combines category and id, for example
                        // tblReport_Mailbox_MB10.
                        ConsolidateTable = "tblReport_" + Valuestore.ReportCategory + "_" + Valuestore.ReportId;
                        // The MI reports keep ConsQuery equal to the plain report query and leave
                        // strPreviousReportConsolidateTableName unchanged. Every other report
                        // records the consolidated name there and gets an INTO statement.
                        if (Valuestore.ReportId != "MI1" && Valuestore.ReportId != "MI2" && Valuestore.ReportId != "MI3" &&
                            Valuestore.ReportId != "DMI3" && Valuestore.ReportId != "MI9" && Valuestore.ReportId != "MI8"
                            && Valuestore.ReportId != "MI7" && Valuestore.ReportId != "MI6" && Valuestore.ReportId != "MI5" && Valuestore.ReportId != "MI4")
                        {
                            Valuestore.strPreviousReportConsolidateTableName = ConsolidateTable;
                            if (wherequeryCol.Length > 0)
                            {
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    // ConsQuery is the report query with INTO [tblReport_...]
                                    // placed after the select list. SELECT ... INTO creates a new
                                    // table holding the result, so it needs that table not to
                                    // exist yet.
                                    ConsQuery = "SELECT DISTINCT " + objFields.ToString() + " INTO " + " [" + ConsolidateTable + "] FROM" + " " + objTableNames.ToString() + " WHERE" + " (" + wherequeryCol.ToString() + ") AND " +
                                               "(" + FilterQuery + ")";
                                }
                                else
                                {
                                    ConsQuery = "SELECT DISTINCT " + objFields.ToString() + " INTO " + " [" + ConsolidateTable + "] FROM" + " " + objTableNames.ToString() + " WHERE" + " " + wherequeryCol.ToString();
                                }
                            }
                            else
                            {
                                ConsQuery = "SELECT DISTINCT " + objFields.ToString() + " INTO " + " [" + ConsolidateTable + "] FROM" + " " + objTableNames.ToString();
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    ConsQuery = ConsQuery + " WHERE " + FilterQuery;
                                }
                            }
                        }
                        else
                        {
                            // For the MI reports ConsQuery creates no table, because it is the
                            // same SELECT that is shown.
                            ConsQuery = getReportQuery;
                        }
                    }
                    // In this path ExportQuery reads the consolidated table, not the joined
                    // sources, and puts [Object Name] before every column, so that table needs an
                    // Object Name column for an export.
                    Valuestore.ExportQuery = "Select Distinct [Object Name]," + "*" + " From " + ConsolidateTable;
                    // For the two SharePoint and OneDrive permission reports, the selected
                    // recipients become conditions on T0.[Personal Site Email] before the query is
                    // loaded. The only exception is Access without a filter, which binds the
                    // unchanged query through FillGrid.
                    if (Valuestore.ReportName == "Site Collection Administrator Access" || Valuestore.ReportName == "OneDrive Permissions")
                    {
                        // SQL Server and SQLite share this branch, and the else below handles
                        // Access.
                        if (Valuestore.DBType == (int)DBType.SQLServer || Valuestore.DBType == (int)DBType.SQLite)
                        {
                            if (string.IsNullOrEmpty(FilterQuery))
                            {
                                bool i1 = true;
                                // An empty RecipientCollection adds no recipient condition and
                                // leaves the query as built.
                                if (Valuestore.RecipientCollection.Count > 0)
                                {
                                    foreach (KeyValuePair<string, string[]> Recipient in Valuestore.RecipientCollection)
                                    {
                                        // Single quotes in the address are doubled so it stays one
                                        // SQL string literal: a'b becomes 'a''b'.
                                        string email_address = Recipient.Key.Replace("'", "''");
                                        // i1 marks the first recipient. It opens the clause, or,
                                        // when the join conditions already make a WHERE clause,
                                        // is attached to them with AND. Later recipients are
                                        // joined with OR. With more than one recipient the OR list
                                        // is put in parentheses, for example WHERE (T0.[Personal
                                        // Site Email]='a' OR T0.[Personal Site Email]='b').
                                        if (i1)
                                        {
                                            string clause = getReportQuery.Contains("WHERE") ? " AND" : " WHERE";
                                            if (Valuestore.RecipientCollection.Count > 1)
                                            {
                                                getReportQuery = getReportQuery + (clause + " (T0.[Personal Site Email]='" + email_address + "'");
                                            }
                                            else
                                            {
                                                getReportQuery = getReportQuery + (clause + " T0.[Personal Site Email]='" + email_address + "'");
                                            }
                                            i1 = false;
                                        }
                                        else
                                        {
                                            getReportQuery = getReportQuery + (" OR T0.[Personal Site Email]='" + email_address + "'");
                                        }
                                    }
                                    // The closing parenthesis is added only when an opening one
                                    // was, which happens with more than one recipient, so the
                                    // parentheses always balance.
                                    if (Valuestore.RecipientCollection.Count > 1)
                                    {
                                        getReportQuery = getReportQuery + (")");
                                    }
                                }
                            }
                            else
                            {
                                // With a filter, the query already ends in a WHERE clause, so the
                                // first recipient is always joined with AND. The rest matches the
                                // block above, including the OR list in parentheses for several
                                // recipients.
                                bool i1 = true;
                                if (Valuestore.RecipientCollection.Count > 0)
                                {
                                    foreach (KeyValuePair<string, string[]> Recipient in Valuestore.RecipientCollection)
                                    {
                                        string email_address = Recipient.Key.Replace("'", "''");
                                        if (i1)
                                        {
                                            if (Valuestore.RecipientCollection.Count > 1)
                                            {
                                                getReportQuery = getReportQuery + (" AND (T0.[Personal Site Email]='" + email_address + "'");
                                            }
                                            else
                                            {
                                                getReportQuery = getReportQuery + (" AND T0.[Personal Site Email]='" + email_address + "'");
                                            }
                                            i1 = false;
                                        }
                                        else
                                        {
                                            getReportQuery = getReportQuery + (" OR T0.[Personal Site Email]='" + email_address + "'");
                                        }
                                    }
                                    if (Valuestore.RecipientCollection.Count > 1)
                                    {
                                        getReportQuery = getReportQuery + (")");
                                    }
                                }
                            }
                            // Only the exact values External and Internal add a condition,
                            // comparing T0.[External] with a lower-case literal. Any other
                            // non-empty value adds nothing. The condition is always joined with
                            // AND and relies on a WHERE clause from the steps above.
                            if (!string.IsNullOrEmpty(ODexternaluserfilter))
                            {
                                if (ODexternaluserfilter == "External")
                                {
                                    getReportQuery = getReportQuery + (" AND T0.[External] = 'external'");
                                }
                                else if (ODexternaluserfilter == "Internal")
                                {
                                    getReportQuery = getReportQuery + (" AND T0.[External] = 'internal'");
                                }

                            }

                            // On SQL Server and SQLite these two reports always load through
                            // LoadExistingData, whatever LoadExisting holds.
                            LoadExistingData(getReportQuery);
                        }
                        else
                        {
                            // On Access without a filter, neither recipient nor external-user
                            // conditions are added, and the plain query goes to FillGrid with the
                            // OLE DB connection.
                            if (string.IsNullOrEmpty(FilterQuery))
                            {
                                FillGrid(getReportQuery, connection, grd, oledbconn, Valuestore.DBType);
                            }
                            else
                            {
                                // With a filter, Access gets the same recipient and external-user
                                // conditions as the other engines, always joined with AND because
                                // the filter already supplied WHERE.
                                bool i1 = true;
                                if (Valuestore.RecipientCollection.Count > 0)
                                {
                                    foreach (KeyValuePair<string, string[]> Recipient in Valuestore.RecipientCollection)
                                    {
                                        string email_address = Recipient.Key.Replace("'", "''");
                                        if (i1)
                                        {
                                            if (Valuestore.RecipientCollection.Count > 1)
                                            {
                                                getReportQuery = getReportQuery + (" AND (T0.[Personal Site Email]='" + email_address + "'");
                                            }
                                            else
                                            {
                                                getReportQuery = getReportQuery + (" AND T0.[Personal Site Email]='" + email_address + "'");
                                            }
                                            i1 = false;
                                        }
                                        else
                                        {
                                            getReportQuery = getReportQuery + (" OR T0.[Personal Site Email]='" + email_address + "'");
                                        }
                                    }
                                    if (Valuestore.RecipientCollection.Count > 1)
                                    {
                                        getReportQuery = getReportQuery + (")");
                                    }
                                }
                                if (!string.IsNullOrEmpty(ODexternaluserfilter))
                                {
                                    if (ODexternaluserfilter == "External")
                                    {
                                        getReportQuery = getReportQuery + (" AND T0.[External] = 'external'");
                                    }
                                    else if (ODexternaluserfilter == "Internal")
                                    {
                                        getReportQuery = getReportQuery + (" AND T0.[External] = 'internal'");
                                    }

                                }

                                LoadExistingData(getReportQuery);
                            }
                        }
                    }
                    else
                    {
                        // For every other report, LoadExisting decides the loader. When it is
                        // false the query goes to FillGrid. When it is true, MailItem categories
                        // send non-MI reports to FillGrid and MI reports to LoadExistingData, and
                        // every other category uses LoadExistingData.
                        if (LoadExisting)
                        {
                            if (Valuestore.ReportCategory == "MailItem" || Valuestore.ReportCategory == "mailitem1")
                            {
                                if (Valuestore.ReportId != "MI1" && Valuestore.ReportId != "MI2" && Valuestore.ReportId != "MI3" &&
                                    Valuestore.ReportId != "DMI3" && Valuestore.ReportId != "MI9" && Valuestore.ReportId != "MI8" &&
                                    Valuestore.ReportId != "MI7" && Valuestore.ReportId != "MI6" && Valuestore.ReportId != "MI5" && Valuestore.ReportId != "MI4")
                                {
                                    FillGrid(getReportQuery, connection, grd, oledbconn, Valuestore.DBType);
                                }
                                else
                                {
                                    LoadExistingData(getReportQuery);
                                }
                            }
                            else
                            {
                                LoadExistingData(getReportQuery);
                            }
                        }
                        else
                        {
                            FillGrid(getReportQuery, connection, grd, oledbconn, Valuestore.DBType);
                        }
                    }
                }
                else
                {
                    // Categories outside the first list begin by clearing the grid's columns,
                    // through Invoke when on another thread. The column code below then sees a
                    // count of zero and rebuilds the columns from the reader.
                    if (InvokeRequired)
                    {
                        Invoke(new MethodInvoker(delegate
                        {
                            dgvExchangeReports.Columns.Clear();
                        }));
                    }
                    else
                    {
                        dgvExchangeReports.Columns.Clear();
                    }
                    // License, mailbox statistics and Teams categories run the query here instead
                    // of handing it to another loader.
                    if (Valuestore.ReportCategory == "Other" || Valuestore.ReportCategory == "mailboxstats1" || Valuestore.ReportCategory == "License" || Valuestore.ReportCategory == "license1" ||
                        Valuestore.ReportCategory == "license2" || Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity" || Valuestore.ReportCategory == "lstteamsanalytics")
                    {
                        FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tableName);
                        names = tableName.ToArray();
                        // Tables and fields are collected as in the join path, but no join
                        // conditions are written here, so rows from several tables are tied
                        // together only by conditions in the filter. The query is rebuilt on every
                        // pass, and only the text from the last pass is used afterwards.
                        for (index = 0; index <= (names.Length - 1); index++)
                        {
                            NormeBex.Sample.GetCurrentDate(names[index], connection, oledbconn, sqliteConn, Valuestore.DBType);
                            fieldsOfRecipientTable = GetFieldsForRecipientTableName(names[index], Valuestore.ReportId, Valuestore.ReportCategory);
                            for (int columnIndex = 0; columnIndex <= (fieldsOfRecipientTable.Length - 1); columnIndex++)
                            {
                                if (string.IsNullOrEmpty(objFields.ToString()))
                                {
                                    objFields.Append("T" + index + "." + fieldsOfRecipientTable[columnIndex] + "");
                                }
                                else
                                {
                                    objFields.Append(",T" + index + "." + fieldsOfRecipientTable[columnIndex] + "");
                                }
                            }
                            if (string.IsNullOrEmpty(objTableNames.ToString()))
                            {
                                objTableNames.Append(names[index] + " T" + index + "");
                            }
                            else
                            {
                                objTableNames.Append("," + names[index] + " T" + index + "");
                            }
                            // The filter is fetched again on each pass with the same ReportId.
                            // IsFiltered and Valuestore.ExportFilter both end up true exactly when
                            // the last call returned a non-empty filter.
                            FilterQuery = GetFilterQuery(Valuestore.ReportId);
                            if (string.IsNullOrEmpty(FilterQuery))
                            {
                                IsFiltered = false;
                            }
                            else
                            {
                                IsFiltered = true;
                            }

                            if (!string.IsNullOrEmpty(FilterQuery))
                            {
                                Valuestore.ExportFilter = true;
                            }
                            else
                            {
                                Valuestore.ExportFilter = false;
                            }
                            // wherequeryCol is only written in the join path, so here the query is
                            // the select list and FROM list, followed by WHERE and the filter when
                            // a filter exists.
                            if (wherequeryCol.Length > 0)
                            {
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    getReportQuery = "SELECT DISTINCT " + objFields.ToString() + " FROM" + " " + objTableNames.ToString() + " WHERE" + " (" + wherequeryCol.ToString() + ") AND " +
                                                      "(" + FilterQuery + ")";
                                }
                                else
                                {
                                    getReportQuery = "SELECT DISTINCT " + objFields.ToString() + " FROM" + " " + objTableNames.ToString() + " WHERE" + " " + wherequeryCol.ToString();
                                }
                            }
                            else
                            {
                                getReportQuery = "SELECT DISTINCT " + objFields.ToString() + " FROM" + " " + objTableNames.ToString();
                                if (!string.IsNullOrEmpty(FilterQuery))
                                {
                                    getReportQuery = getReportQuery + " WHERE " + FilterQuery;
                                }
                            }
                        }
                        // Here ExportQuery is the same query that is shown on screen, whereas the
                        // join path points it at the consolidated table.
                        Valuestore.ExportQuery = getReportQuery;
                        // Only the reader matching Valuestore.DBType is opened. If that reader is
                        // null, no columns are built and no rows are shown.
                        SqlDataReader getReportTable = null;
                        OleDbDataReader oledbReportTable = null;
                        SQLiteDataReader sqlliteReportTable = null;
                        if (Valuestore.DBType == (int)DBType.SQLServer)
                        {
                            getReportTable = Common.OpenDataReaderWithQuery(getReportQuery, connection, "");
                        }
                        else if (Valuestore.DBType == (int)DBType.Access)
                        {
                            oledbReportTable = Common.OpenOleDataReaderWithQuery(getReportQuery, oledbconn, true, "");
                        }
                        else if (Valuestore.DBType == (int)DBType.SQLite)
                        {
                            sqlliteReportTable = Common.OpenLiteDataReaderWithQuery(getReportQuery, sqliteConn, "");
                        }
                        // Each engine follows the same steps. It sets the progress bar to marquee
                        // and updates the status label, builds grid columns from the reader's
                        // field names when the grid has none, loads the rows into a DataTable,
                        // filters them to one session and binds the DefaultView.
                        if (Valuestore.DBType == (int)DBType.SQLServer)
                        {
                            if (getReportTable != null)
                            {
                                // Invoke waits for the delegate to finish, so the label and
                                // progress bar are updated before column building starts.
                                if (InvokeRequired)
                                {
                                    Invoke(new MethodInvoker(delegate
                                    {
                                        progressBar1.Style = ProgressBarStyle.Marquee;
                                        label1.Text = "Displaying" + " " + Valuestore.ReportName + " " + "information";
                                    }));
                                }
                                else
                                {
                                    progressBar1.Style = ProgressBarStyle.Marquee;
                                    label1.Text = "Displaying" + " " + Valuestore.ReportName + " " + "information";
                                }
                                if (InvokeRequired)
                                {
                                    Invoke(new MethodInvoker(delegate
                                    {
                                        // Columns are created only when the grid has none. A grid
                                        // that already carries columns keeps them, and the new
                                        // rows bind to those by name. Field names are read from
                                        // the open reader before any row is consumed.
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            for (int columnIndex = 0; columnIndex <= getReportTable.FieldCount - 1; columnIndex++)
                                            {
                                                string columnName = getReportTable.GetName(columnIndex);
                                                // For the Teams tabs report, a field whose name
                                                // contains Web Url or Content Url becomes a
                                                // hyperlink column. The same names in other reports
                                                // fall through to a plain text column.
                                                if (columnName.Contains("Web Url") || columnName.Contains("Content Url"))
                                                {
                                                    if (Valuestore.ReportCategory == "lstteams" && Valuestore.ReportId == "TeamsTabsLstBoxItem")
                                                    {
                                                        DataGridHyperlinkColumn hyperlinkColumn = new DataGridHyperlinkColumn();
                                                        // SizeToCells fits each column to its content,
                                                        // clamped between 100 and 300 units. Longer text
                                                        // wraps because of the TextBlock style.
                                                        hyperlinkColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                        hyperlinkColumn.MaxWidth = 300;
                                                        hyperlinkColumn.MinWidth = 100;
                                                        Style elementstyle = new Style(typeof(TextBlock));
                                                        elementstyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                        // The Hyperlink in each cell raises a bubbling Click
                                                        // event that reaches the styled TextBlock, and this
                                                        // setter hands it to EventSetter_OnHandler.
                                                        elementstyle.Setters.Add(new EventSetter(Hyperlink.ClickEvent, new RoutedEventHandler(EventSetter_OnHandler)));
                                                        hyperlinkColumn.ElementStyle = elementstyle;
                                                        // A session index field is skipped here, and
                                                        // continue moves to the next field without creating
                                                        // any column for it.
                                                        if (columnName.ToLower().Contains("sessionindex") || columnName.ToLower().Contains("t0.sessionindex") || columnName.ToLower().Contains("t1.sessionindex"))
                                                        {
                                                            continue;
                                                        }
                                                        hyperlinkColumn.Binding = new System.Windows.Data.Binding(columnName);
                                                        // The binding path keeps the raw field name while
                                                        // the header shows underscores as spaces, so
                                                        // Tab_Name is bound as Tab_Name and headed Tab Name.
                                                        hyperlinkColumn.Header = columnName.Replace('_', ' ');
                                                        dgvExchangeReports.Columns.Add(hyperlinkColumn);
                                                        continue;
                                                    }
                                                }
                                                // Text columns wrap their content both when
                                                // displayed, through the TextBlock style, and when
                                                // edited, through the TextBox style.
                                                var dc = new System.Windows.Controls.DataGridTextColumn();
                                                dc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                dc.MaxWidth = 300;
                                                dc.MinWidth = 100;
                                                Style s = new Style(typeof(System.Windows.Controls.TextBlock));
                                                s.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                dc.ElementStyle = s;
                                                Style dataGridTextColumnStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                dataGridTextColumnStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                dc.EditingElementStyle = dataGridTextColumnStyle;
                                                // A field whose lower-cased name contains
                                                // sessionindex gets no grid column, but it stays in
                                                // the DataTable so the session filter below can
                                                // still use it.
                                                if (!columnName.ToLower().Contains("sessionindex") && !columnName.ToLower().Contains("t0.sessionindex") && !columnName.ToLower().Contains("t1.sessionindex"))
                                                {
                                                    dc.Binding = new System.Windows.Data.Binding(columnName);
                                                    dc.Header = columnName.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(dc);
                                                }
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    // The same text-column setup runs directly when the call is
                                    // already on the form's thread.
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        for (int columnIndex = 0; columnIndex <= getReportTable.FieldCount - 1; columnIndex++)
                                        {
                                            System.Windows.Controls.DataGridTextColumn dc = new System.Windows.Controls.DataGridTextColumn();
                                            dc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            dc.MaxWidth = 300;
                                            dc.MinWidth = 100;
                                            Style s = new Style(typeof(System.Windows.Controls.TextBlock));
                                            s.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            dc.ElementStyle = s;
                                            Style dataGridTextColumnStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            dataGridTextColumnStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            dc.EditingElementStyle = dataGridTextColumnStyle;
                                            string columnName = getReportTable.GetName(columnIndex);
                                            if (!columnName.ToLower().Contains("sessionindex") && !columnName.ToLower().Contains("t0.sessionindex") && !columnName.ToLower().Contains("t1.sessionindex"))
                                            {
                                                dc.Binding = new System.Windows.Data.Binding(columnName);
                                                dc.Header = columnName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(dc);
                                            }
                                        }
                                    }
                                }
                                // When the query returned no rows, nothing is loaded or bound, and
                                // the grid keeps its columns and its current ItemsSource.
                                if (getReportTable.HasRows)
                                {
                                    var dtTable = new DataTable();

                                    // DataTable.Load reads the reader to its end, and the row
                                    // filter below works on this in-memory copy, not on the
                                    // database.
                                    dtTable.Load(getReportTable);
                                    int iMaxSessionIndex = 0;
                                    try
                                    {
                                        // The largest SessionIndex is found with Max over all
                                        // rows. If rows hold 1, 2 and 3, the view gets the filter
                                        // SessionIndex = 3. Field<int> throws on a null value or a
                                        // non-int column, and the catch below absorbs that and
                                        // leaves the grid unbound.
                                        if (dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            iMaxSessionIndex = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                            if (iMaxSessionIndex != 0)
                                            {
                                                // The two Teams categories filter to
                                                // Valuestore.MailItemReportSessionIndex instead of
                                                // the maximum. For every category, a maximum of 0
                                                // leaves the view unfiltered.
                                                if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", iMaxSessionIndex);
                                                }

                                            }
                                        }
                                        else
                                        {
                                            // When the column is named T0.SessionIndex instead,
                                            // the same filtering uses that name. If neither name
                                            // exists, Field throws and binding is skipped.
                                            iMaxSessionIndex = dtTable.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));
                                            if (iMaxSessionIndex != 0)
                                            {
                                                if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", iMaxSessionIndex);
                                                }

                                            }
                                        }
                                        // The grid shows the filtered DefaultView, which is set
                                        // through Invoke when on another thread.
                                        if (InvokeRequired)
                                        {
                                            Invoke(new MethodInvoker(delegate
                                            {
                                                dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                            }));
                                        }
                                        else
                                        {
                                            dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        // The finally block disposes the table and the reader
                                        // whether or not binding succeeded. Exceptions from
                                        // filtering or binding stop at the empty catch above and
                                        // never reach the outer log.
                                        dtTable.Dispose(); getReportTable.Dispose();
                                    }
                                }
                            }
                        }
                        else if (Valuestore.DBType == (int)DBType.SQLite)
                        {
                            // SQLite repeats the SQL Server steps with its own reader, including
                            // hyperlink columns for the Teams tabs report.
                            if (sqlliteReportTable != null)
                            {
                                if (InvokeRequired)
                                {
                                    Invoke(new MethodInvoker(delegate
                                    {
                                        progressBar1.Style = ProgressBarStyle.Marquee;
                                        label1.Text = "Displaying" + " " + Valuestore.ReportName + " " + "information";
                                    }));
                                }
                                else
                                {
                                    progressBar1.Style = ProgressBarStyle.Marquee;
                                    label1.Text = "Displaying" + " " + Valuestore.ReportName + " " + "information";
                                }
                                if (InvokeRequired)
                                {
                                    Invoke(new MethodInvoker(delegate
                                    {
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {

                                            for (int columnIndex = 0; columnIndex <= sqlliteReportTable.FieldCount - 1; columnIndex++)
                                            {
                                                string columnName = sqlliteReportTable.GetName(columnIndex);
                                                if (columnName.Contains("Web Url") || columnName.Contains("Content Url"))
                                                {
                                                    if (Valuestore.ReportCategory == "lstteams" && Valuestore.ReportId == "TeamsTabsLstBoxItem")
                                                    {
                                                        DataGridHyperlinkColumn hyperlinkColumn = new DataGridHyperlinkColumn();
                                                        hyperlinkColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                        hyperlinkColumn.MaxWidth = 300;
                                                        hyperlinkColumn.MinWidth = 100;
                                                        Style elementstyle = new Style(typeof(TextBlock));
                                                        elementstyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));

                                                        elementstyle.Setters.Add(new EventSetter(Hyperlink.ClickEvent, new RoutedEventHandler(EventSetter_OnHandler)));
                                                        hyperlinkColumn.ElementStyle = elementstyle;
                                                        if (columnName.ToLower().Contains("sessionindex") || columnName.ToLower().Contains("t0.sessionindex") || columnName.ToLower().Contains("t1.sessionindex"))
                                                        {
                                                            continue;
                                                        }
                                                        hyperlinkColumn.Binding = new System.Windows.Data.Binding(columnName);
                                                        hyperlinkColumn.Header = columnName.Replace('_', ' ');
                                                        dgvExchangeReports.Columns.Add(hyperlinkColumn);
                                                        continue;
                                                    }
                                                }
                                                var dc = new System.Windows.Controls.DataGridTextColumn();
                                                dc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                dc.MaxWidth = 300;
                                                dc.MinWidth = 100;
                                                Style s = new Style(typeof(System.Windows.Controls.TextBlock));
                                                s.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                dc.ElementStyle = s;
                                                Style dataGridTextColumnStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                dataGridTextColumnStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                dc.EditingElementStyle = dataGridTextColumnStyle;
                                                if (!columnName.ToLower().Contains("sessionindex") && !columnName.ToLower().Contains("t0.sessionindex") && !columnName.ToLower().Contains("t1.sessionindex"))
                                                {
                                                    dc.Binding = new System.Windows.Data.Binding(columnName);
                                                    dc.Header = columnName.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(dc);
                                                }
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        for (int columnIndex = 0; columnIndex <= sqlliteReportTable.FieldCount - 1; columnIndex++)
                                        {
                                            System.Windows.Controls.DataGridTextColumn dc = new System.Windows.Controls.DataGridTextColumn();
                                            dc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            dc.MaxWidth = 300;
                                            dc.MinWidth = 100;
                                            Style s = new Style(typeof(System.Windows.Controls.TextBlock));
                                            s.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            dc.ElementStyle = s;
                                            Style dataGridTextColumnStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            dataGridTextColumnStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            dc.EditingElementStyle = dataGridTextColumnStyle;
                                            string columnName = sqlliteReportTable.GetName(columnIndex);
                                            if (!columnName.ToLower().Contains("sessionindex") && !columnName.ToLower().Contains("t0.sessionindex") && !columnName.ToLower().Contains("t1.sessionindex"))
                                            {
                                                dc.Binding = new System.Windows.Data.Binding(columnName);
                                                dc.Header = columnName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(dc);
                                            }
                                        }
                                    }
                                }
                                // The SQLite rows are loaded and filtered as on SQL Server. The
                                // largest SessionIndex, or MailItemReportSessionIndex for the
                                // Teams categories, selects the rows shown.
                                if (sqlliteReportTable.HasRows)
                                {
                                    var dtTable = new DataTable();

                                    dtTable.Load(sqlliteReportTable);
                                    int iMaxSessionIndex = 0;
                                    try
                                    {
                                        if (dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            iMaxSessionIndex = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                            if (iMaxSessionIndex != 0)
                                            {
                                                if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", iMaxSessionIndex);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            iMaxSessionIndex = dtTable.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));
                                            if (iMaxSessionIndex != 0)
                                            {
                                                if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", iMaxSessionIndex);
                                                }

                                            }
                                        }
                                        if (InvokeRequired)
                                        {
                                            Invoke(new MethodInvoker(delegate
                                            {
                                                dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                            }));
                                        }
                                        else
                                        {
                                            dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        // The table and the SQLite reader are released here,
                                        // whether binding succeeded or an exception was swallowed.
                                        dtTable.Dispose(); sqlliteReportTable.Dispose();
                                    }
                                }
                            }
                        }
                        else if (Valuestore.DBType == (int)DBType.Access)
                        {
                            // On Access, the calling thread pauses for one second before display
                            // starts. If that is the form's thread, the form does not respond for
                            // that second.
                            if (oledbReportTable != null)
                            {
                                Thread.Sleep(1000);
                                if (InvokeRequired)
                                {
                                    Invoke(new MethodInvoker(delegate
                                    {
                                        progressBar1.Style = ProgressBarStyle.Marquee;
                                        label1.Text = "Displaying" + " " + Valuestore.ReportName + " " + "information";
                                    }));
                                }
                                else
                                {
                                    progressBar1.Style = ProgressBarStyle.Marquee;
                                    label1.Text = "Displaying" + " " + Valuestore.ReportName + " " + "information";
                                }
                                if (InvokeRequired)
                                {
                                    Invoke(new MethodInvoker(delegate
                                    {
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            // On Access every field becomes a plain text column,
                                            // and URL fields get no hyperlink column.
                                            for (int columnIndex = 0; columnIndex <= oledbReportTable.FieldCount - 1; columnIndex++)
                                            {
                                                System.Windows.Controls.DataGridTextColumn dc = new System.Windows.Controls.DataGridTextColumn();
                                                dc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                dc.MaxWidth = 300;
                                                dc.MinWidth = 100;
                                                Style s = new Style(typeof(System.Windows.Controls.TextBlock));
                                                s.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                dc.ElementStyle = s;
                                                Style dataGridTextColumnStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                dataGridTextColumnStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                dc.EditingElementStyle = dataGridTextColumnStyle;
                                                string columnName = oledbReportTable.GetName(columnIndex);
                                                if (!columnName.ToLower().Contains("sessionindex") && !columnName.ToLower().Contains("t0.sessionindex") && !columnName.ToLower().Contains("t1.sessionindex"))
                                                {
                                                    dc.Binding = new System.Windows.Data.Binding(columnName);
                                                    dc.Header = columnName.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(dc);
                                                }
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        for (int columnIndex = 0; columnIndex <= oledbReportTable.FieldCount - 1; columnIndex++)
                                        {
                                            System.Windows.Controls.DataGridTextColumn dc = new System.Windows.Controls.DataGridTextColumn();
                                            dc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            dc.MaxWidth = 300;
                                            dc.MinWidth = 100;
                                            Style s = new Style(typeof(System.Windows.Controls.TextBlock));
                                            s.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            dc.ElementStyle = s;
                                            Style dataGridTextColumnStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            dataGridTextColumnStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            dc.EditingElementStyle = dataGridTextColumnStyle;
                                            string columnName = oledbReportTable.GetName(columnIndex);
                                            if (!columnName.ToLower().Contains("sessionindex") && !columnName.ToLower().Contains("t0.sessionindex") && !columnName.ToLower().Contains("t1.sessionindex"))
                                            {
                                                dc.Binding = new System.Windows.Data.Binding(columnName);
                                                dc.Header = columnName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(dc);
                                            }
                                        }
                                    }
                                }
                                // Access rows go through the same session filtering as the other
                                // engines, including the Teams session override and the unfiltered
                                // case for a maximum of 0.
                                if (oledbReportTable.HasRows)
                                {
                                    var dtTable = new DataTable();

                                    dtTable.Load(oledbReportTable);
                                    int iMaxSessionIndex = 0;
                                    try
                                    {
                                        if (dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            iMaxSessionIndex = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                            if (iMaxSessionIndex != 0)
                                            {
                                                if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", iMaxSessionIndex);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            iMaxSessionIndex = dtTable.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));
                                            if (iMaxSessionIndex != 0)
                                            {
                                                if (Valuestore.ReportCategory == "lstteams" || Valuestore.ReportCategory == "lstteamsSecurity")
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", iMaxSessionIndex);
                                                }
                                            }
                                        }
                                        if (InvokeRequired)
                                        {
                                            Invoke(new MethodInvoker(delegate
                                            {
                                                dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                            }));
                                        }
                                        else
                                        {
                                            dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        // The reader and table are disposed in the opposite order
                                        // from the other engines, and both are released either
                                        // way.
                                        oledbReportTable.Dispose(); dtTable.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under ModuleName and BuildQuery. The stack
                // trace is not kept, and nothing else here tells the user that the report failed.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "BuildQuery", ex.Message);
            }
        }
    }
}
