/*
 * Lists the tenant's groups and their members in this picker window, and keeps a database cache of
 * group-member pairs. WriteGroupUserstoDB pages through a Graph groups query with members
 * expanded, turns each group-member pair into one row of a string-typed DataTable, and inserts
 * each row into the table named by the tableName field over the SQL Server, OLE DB or SQLite
 * connection held in Connection. The other methods read cached rows back from Cache_AllGroups or
 * Cache_GroupUsers with an ObjectType filter, build ListviewCol items through the window's
 * Dispatcher and bind them to lvwSelectedGroups. The category mouse-up handlers first reset shared
 * UI state with SetUIProperties and then load their category. The attribute handler shows a modal
 * dialog, then either starts a BackgroundWorker fetch or filters cached rows at once. The provider
 * is chosen by matching the connection object's lowercased ToString() text.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using System.Data;
using System.ComponentModel;
using System.Net;
using MailSuite.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPOnlineReporter;
using System.Globalization;
using System.Data.SqlClient;
using System.Text;
using System.Data.OleDb;
using System.Data.SQLite;
using System.IO;
using IoUpath = System.IO.Path;
using Pelvera.Office.Application.Controls.Common;

namespace IxneVio
{
    public partial class GroupPickerDialogMain : Window
    {
        /// <summary>
        /// Custom pattern with a single H, so hours below ten are not padded ("T9:05:..."); the
        /// trailing Z is not a format specifier and is copied into the text unchanged, whatever the
        /// DateTime's kind.
        /// </summary>
        private const string DateFormat = "yyyy-MM-ddTH:mm:ss.fffZ";
        /// <summary>
        /// Fetches every group with its members, then inserts one cache row per group-member pair.
        /// Errors are logged and swallowed at several levels: a failed group, member or insert
        /// skips only that item, so the cache can end up holding part of a run. The collection time
        /// and its label change only when at least one row was built.
        /// </summary>
        private void WriteGroupUserstoDB(DataTable groupidtbl)
        {
            try 
            {
                var jsonSerializerSettings = new JsonSerializerSettings { DateFormatString = DateFormat };
                // sessionIndex is saved and put back around CheckUsersinGroups, so whatever that
                // call leaves in it cannot change the Session Index written below as sessionIndex
                // + 1.
                var tempsession = sessionIndex;
                CheckUsersinGroups();
                sessionIndex = tempsession;
                // Taken once, so every row of this run gets the same Current Date, and the label
                // shows that same moment.
                DateTime dtime = DateTime.Now;
                // Columns added by name only are string columns, so coltype.DataType.FullName in
                // the insert loops is "System.String" for every column.
                DataTable _datatables = new DataTable();
                _datatables.Columns.Add("Display Name");
                _datatables.Columns.Add("E-mail Address");
                _datatables.Columns.Add("Alias");
                _datatables.Columns.Add("Identity");
                _datatables.Columns.Add("ObjectType");
                _datatables.Columns.Add("Created Date");
                _datatables.Columns.Add("Modified Date");
                _datatables.Columns.Add("Session Index");
                _datatables.Columns.Add("Current Date");
                _datatables.Columns.Add("Context Login");

                try
                {
                    // $expand=members returns each group's member list inside the group object, so
                    // no separate request per group is needed.
                    var url = string.Format(Valuestore.AzureResourceUrl + "/v1.0/groups/?$expand=members");

                    // Used only to carry the next-page link between loop passes.
                    MailSuite.Support.GraphProperties.RootObject grpRoot = new MailSuite.Support.GraphProperties.RootObject();
                    // On the first pass nextPage is empty and the base url is used; each later
                    // pass uses the previous response's @odata.nextLink. The loop ends when a
                    // response has no such link, because the cast of a missing token yields null.
                    do
                    {
                        if (!string.IsNullOrEmpty(grpRoot.nextPage))
                        {
                            url = grpRoot.nextPage;
                        }
                        // A token is requested for every page rather than once for the whole run.
                        string accessToken1 = MailSuite.Support.Common.GetAuthResult();
                        var request1 = WebRequest.Create(url) as HttpWebRequest;
                        request1.Headers.Add("Authorization", "Bearer " + accessToken1);
                        JObject rss = JObject.Parse(new System.IO.StreamReader(request1.GetResponse().GetResponseStream()).ReadToEnd().ToString());
                        grpRoot.nextPage = (string)rss["@odata.nextLink"];
                        // If a group lacks one of the properties read below, the indexer returns
                        // null and ToString throws. The outer catch logs this and skips only that
                        // group.
                        foreach (JToken ee in rss["value"])
                        {
                            try
                            {
                                // The group's display name is stored in the ObjectType column.
                                // GetUsersFromGroups matches a group against this same value.
                                string groupType = ee["displayName"].ToString();
                                string primaryEmailaddress = ee["mail"].ToString();
                                JArray memberz = (JArray)ee["members"];
                                var createddate = ee["createdDateTime"].ToString();
                                // renewedDateTime supplies the Modified Date column.
                                var modifiedtime = ee["renewedDateTime"].ToString();
                                var alias = ee["mailNickname"].ToString();

                                // DateTime.Parse uses the current culture. A value ending in Z is
                                // converted to local time, so the stored dates are local.
                                DateTime dpcreated1 = System.DateTime.Parse(createddate);
                                DateTime dpmodified1 = System.DateTime.Parse(modifiedtime);
                                // One row per member, so a group with an empty member list adds
                                // nothing. A member missing displayName, jobTitle or mail throws,
                                // and only that member is skipped.
                                foreach (JToken ee1 in memberz)
                                {
                                    try
                                    {
                                        string usersPrimaryAddress = ee1["displayName"].ToString();
                                        string jobtitle = ee1["jobTitle"].ToString();
                                        string usersPrimaryAddress1 = ee1["mail"].ToString();

                                        DataRow _datarow = _datatables.NewRow();
                                        _datarow["Display Name"] = usersPrimaryAddress;
                                        _datarow["E-mail Address"] = usersPrimaryAddress1;
                                        _datarow["ObjectType"] = groupType;
                                        _datarow["Alias"] = alias;
                                        // The date is first written as invariant MM/dd/yyyy
                                        // HH:mm:ss text, so ConvertValueToDbtype gets the same
                                        // layout whatever the machine culture is.
                                        _datarow["Created Date"] = ConvertValueToDbtype(dpcreated1.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        _datarow["Modified Date"] = ConvertValueToDbtype(dpmodified1.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        // All rows of one run share one session number, one more
                                        // than the value saved before CheckUsersinGroups.
                                        _datarow["Session Index"] = sessionIndex + 1;
                                        _datarow["Current Date"] = ConvertValueToDbtype(dtime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        _datarow["Context Login"] = Environment.UserDomainName + '\\' + Environment.UserName;
                                        _datatables.Rows.Add(_datarow);
                                        // Marks the row Unchanged. The insert loops below walk
                                        // Rows regardless of row state.
                                        _datatables.AcceptChanges();

                                    }
                                    catch (Exception er)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", er.Message);
                                    }
                                }
                            }
                            catch (Exception ff)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ff.Message);
                            }

                        }

                    } while (!string.IsNullOrEmpty(grpRoot.nextPage));
                }
                catch (Exception ee)
                {
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ee.Message);
                }
                // With no rows, nothing is written and the previous collection time stays on
                // screen.
                if (_datatables.Rows.Count > 0)
                {
                    // Only these four columns, which hold text from the service, are sent as
                    // command parameters. Every other column is turned into SQL text by
                    // ConvertValueToDbtype. Identity is never filled, so it reaches that call as
                    // null.
                    string[] graphValueColumns = { "Display Name", "E-mail Address", "Alias", "ObjectType" };
                    // The test matches the type name in the connection's text, for example
                    // "System.Data.SqlClient.SqlConnection". Anything matching neither name is
                    // cast to SQLiteConnection in the final branch.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection sqlconn = (SqlConnection)Connection;
                        // Open errors are ignored, for example when the connection is already
                        // open. The connection is left open after the loop.
                        try { sqlconn.Open(); } catch { }
                        foreach (DataRow _dr in _datatables.Rows)
                        {
                            try
                            {
                                StringBuilder queryString = new StringBuilder();
                                // A new command for each row, so parameters from earlier rows
                                // never pile up.
                                var command = new SqlCommand(string.Empty, sqlconn);
                                queryString.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                queryString.Append("(");


                                foreach (DataColumn column in _datatables.Columns)
                                {
                                    try
                                    {
                                        queryString.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (System.Exception ee)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ee.Message);
                                    }

                                }
                                // Removes only the comma of the trailing ", ", leaving a space.
                                // For example "([A], [B], " becomes "([A], [B] " before ")" is
                                // appended.
                                queryString.Remove(queryString.Length - 2, 1);

                                queryString.Append(")");

                                queryString.Append(" VALUES (");

                                foreach (DataColumn coltype in _datatables.Columns)
                                {
                                    string value = _dr[coltype.ColumnName].ToString();
                                    // Empty text becomes null, which is bound as DBNull for
                                    // parameters or passed as null to ConvertValueToDbtype.
                                    if (value == "")
                                        value = null;
                                    if (graphValueColumns.Contains(coltype.ColumnName))
                                    {
                                        // Parameters are named by column position: Display Name
                                        // @p0, E-mail Address @p1, Alias @p2, ObjectType @p4.
                                        string parameterName = "@p" + coltype.Ordinal;
                                        command.Parameters.AddWithValue(parameterName, (object)value ?? DBNull.Value);
                                        queryString.Append(string.Format("{0}, ", parameterName));
                                        continue;
                                    }
                                    // The value returned here is placed straight into the
                                    // statement text, so its quoting and format decide the literal
                                    // the database sees.
                                    var parameter = ConvertValueToDbtype(value, coltype.DataType.FullName);
                                    queryString.Append(string.Format("{0}, ", parameter));
                                }

                                queryString.Remove(queryString.Length - 2, 1);
                                var querystr = queryString.Append(")").ToString();
                                // Collapses doubled brackets, for example when tableName already
                                // carries brackets: "[[X]]" becomes "[X]".
                                if (querystr.ToLower().Contains("[["))
                                    querystr = querystr.Replace("[[", "[");
                                if (querystr.ToLower().Contains("]]"))
                                    querystr = querystr.Replace("]]", "]");
                                command.CommandText = querystr;
                                command.ExecuteNonQuery();
                            }
                            catch (Exception mm)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", mm.Message);
                            }
                        }
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        // Same statement building as the SQL Server branch, apart from how
                        // parameters are marked.
                        OleDbConnection mdbconn = (OleDbConnection)Connection;
                        try { mdbconn.Open(); } catch { }
                        foreach (DataRow _dr in _datatables.Rows)
                        {
                            try
                            {
                                StringBuilder queryString = new StringBuilder();
                                var command = new OleDbCommand(string.Empty, mdbconn);
                                queryString.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                queryString.Append("(");
                                foreach (DataColumn column in _datatables.Columns)
                                {
                                    try
                                    {
                                        queryString.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (System.Exception ee)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ee.Message);
                                    }
                                }
                                queryString.Remove(queryString.Length - 2, 1);
                                queryString.Append(")");
                                queryString.Append(" VALUES (");
                                foreach (DataColumn coltype in _datatables.Columns)
                                {
                                    string value = _dr[coltype.ColumnName].ToString();
                                    if (value == "")
                                        value = null;
                                    if (graphValueColumns.Contains(coltype.ColumnName))
                                    {
                                        command.Parameters.AddWithValue("@p" + coltype.Ordinal, (object)value ?? DBNull.Value);
                                        // OLE DB binds parameters by position, so each "?" takes
                                        // the next value in the order added. The names "@p" +
                                        // ordinal do not take part in binding, and the loop adds
                                        // values in column order.
                                        queryString.Append("?, ");
                                        continue;
                                    }
                                    var parameter = ConvertValueToDbtype(value, coltype.DataType.FullName);
                                    queryString.Append(string.Format("{0}, ", parameter));
                                }
                                queryString.Remove(queryString.Length - 2, 1);
                                var querystr = queryString.Append(")").ToString();
                                if (querystr.ToLower().Contains("[["))
                                    querystr = querystr.Replace("[[", "[");
                                if (querystr.ToLower().Contains("]]"))
                                    querystr = querystr.Replace("]]", "]");
                                command.CommandText = querystr;
                                command.ExecuteNonQuery();
                            }
                            catch (Exception mm)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", mm.Message);
                            }
                        }
                    }
                    else
                    {
                        SQLiteConnection sqliteconn = (SQLiteConnection)Connection;
                        try { sqliteconn.Open(); } catch { }
                        // All inserts share one transaction and one command. The transaction is
                        // committed after the loop even when some rows failed and were only
                        // logged.
                        SQLiteTransaction sqltransaction = sqliteconn.BeginTransaction();
                        SQLiteCommand command = sqliteconn.CreateCommand();
                        foreach (DataRow _dr in _datatables.Rows)
                        {
                            try
                            {
                                StringBuilder queryString = new StringBuilder();
                                // The command is reused across rows, so the previous row's
                                // parameters have to be removed first.
                                command.Parameters.Clear();
                                queryString.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                queryString.Append("(");
                                foreach (DataColumn column in _datatables.Columns)
                                {
                                    try
                                    {
                                        queryString.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (System.Exception ee)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ee.Message);
                                    }
                                }
                                queryString.Remove(queryString.Length - 2, 1);
                                queryString.Append(")");
                                queryString.Append(" VALUES (");
                                foreach (DataColumn coltype in _datatables.Columns)
                                {
                                    string value = _dr[coltype.ColumnName].ToString();
                                    if (value == "")
                                        value = null;
                                    if (graphValueColumns.Contains(coltype.ColumnName))
                                    {
                                        string parameterName = "@p" + coltype.Ordinal;
                                        command.Parameters.AddWithValue(parameterName, (object)value ?? DBNull.Value);
                                        queryString.Append(string.Format("{0}, ", parameterName));
                                        continue;
                                    }
                                    var parameter = ConvertValueToDbtype(value, coltype.DataType.FullName); ;
                                    queryString.Append(string.Format("{0}, ", parameter));
                                }
                                queryString.Remove(queryString.Length - 2, 1);
                                var querystr = queryString.Append(")").ToString();
                                if (querystr.ToLower().Contains("[["))
                                    querystr = querystr.Replace("[[", "[");
                                if (querystr.ToLower().Contains("]]"))
                                    querystr = querystr.Replace("]]", "]");
                                command.CommandText = querystr;
                                command.ExecuteNonQuery();
                            }
                            catch (Exception mm)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", mm.Message);
                            }
                        }
                        // Rows inserted before a failing row and after it are both kept, since
                        // failures never roll back the transaction.
                        sqltransaction.Commit();
                        command.Dispose();
                    }
                    // Updated only after all inserts have been attempted. The label is set through
                    // the Dispatcher so it runs on the window's UI thread.
                    dateCollectionTime = dtime;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    }));
                }

            }

            catch (Exception er)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", er.Message);
            }
        }
        /// <summary>
        /// Fills the group list from the recordsTable field. GetGroups runs only when that table is
        /// empty, and the second check reads the table again, so rows present after that call are
        /// listed in the same run. Groups are shown once per e-mail address, room lists are left
        /// out, and the list is sorted by name.
        /// </summary>
        private void GetGroupsforUsersselection()
        {
            try
            {
                if (recordsTable.Rows.Count == 0)
                {
                    // Shows an indeterminate progress bar and a loading message while GetGroups
                    // runs.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = "Loading groups...";
                        Groupprogressbar.Visibility = Visibility.Visible;
                        Groupprogressbar.IsIndeterminate = true;

                    }));
                    GetGroups();
                }
                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Rebuilt on every call and keyed by e-mail address. The value array holds
                    // name, column 2, column 3, group id, e-mail and recipient type, in that
                    // order.
                    AllGroupColl = new Dictionary<string, string[]>();
                    // The whole loop runs on the UI thread. The nested Dispatcher.Invoke calls
                    // below are made from that same thread, so they run at once and keep row
                    // order.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        foreach (DataRow _drow in recordsTable.Rows)
                        {
                            try
                            {
                                // Column positions are fixed: 0 is the name, 1 is the e-mail
                                // address, 2 the distinguished name, 3 the alias, 4 is the group
                                // id and 5 is the recipient type.
                                string GroupName = _drow[0].ToString();
                                string EmailAddr = _drow[1].ToString();
                                string RecipientTypeDetails = _drow[5].ToString();
                                string groupId= _drow[4].ToString();

                    bool lstItem = false;

                                // Compared in upper case, so "RoomList" and "roomlist" are both
                                // skipped.
                                if (RecipientTypeDetails.ToUpper() != "ROOMLIST")
                                {
                                    // When two rows share an address, only the first one is
                                    // listed; later ones are dropped silently.
                                    if (!AllGroupColl.ContainsKey(EmailAddr))
                                    {
                                        AllGroupColl.Add(EmailAddr, new string[] { GroupName, _drow[2].ToString(), _drow[3].ToString(), groupId, EmailAddr, RecipientTypeDetails });
                                        Dispatcher.Invoke((Action)(() =>
                    {
                                            ListviewCol allmetadata = new ListviewCol { Tag = EmailAddr, MBItem = lstItem, MBName = GroupName, MBEmailAddress = EmailAddr, GroupType = RecipientTypeDetails, MBIdentity=groupId };
                                            Listviewcollection.Add(allmetadata);
                                        }));
                                    }
                                }
                            }
                            catch (Exception er)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupsforUserselection", er.Message);
                            }

                        }

                        Dispatcher.Invoke((Action)(() =>
                        {
                            // OrderBy is lazy, so the list shows the collected items sorted by
                            // MBName, and the status line counts those items.
                            lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                            lblstatus.Content = string.Format("{0} group(s) found.", lvwSelectedGroups.Items.Count);
                            lblDataColl.Visibility = Visibility.Visible;
                            lblDataCollectionTime.Visibility = Visibility.Visible;

                        }));

                    }));
                }
            }
            catch (Exception er)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupsforUserselection", er.Message);
            }
        }
        /// <summary>
        /// Lists the cached members of one group. It looks up Cache_GroupUsers rows whose
        /// ObjectType equals grupName exactly, which is the group display name stored by
        /// WriteGroupUserstoDB. The connection comes from the settings XML, not from the Connection
        /// field.
        /// </summary>
        private void GetUsersFromGroups(string grupName)
        {
            try
            {
                string response = GetInventory.getLogFOlder();
                // Settings file path: the log folder, a fixed settings subfolder, then
                // ServerSettings.XML.
                var Filename = String.Format(@"{0}\{1}\{2}.XML", response, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string filepath = String.Empty;
                DatabaseSettings DBSettings = new DatabaseSettings();
                string serverName = String.Empty;
                string dbName = String.Empty;
                Int16 authType = 0;
                Int16 resFwSettings = 0;
                // The ref arguments are filled from the XML for the given tenant; only the
                // returned connection is used here.
                var ocnn = DBSettings.GetSqlServerSettingsFromXML(Filename, ref authType, ref serverName, ref dbName, ref filepath, ref resFwSettings, Valuestore.TenantName);
                // This local hides the recordsTable field, so the field used by
                // GetGroupsforUsersselection is not changed.
                DataTable recordsTable = new DataTable();

                // Single quotes are doubled so the name stays one SQL string literal: O'Neil
                // becomes O''Neil inside '...'.
                if (!string.IsNullOrEmpty(grupName) && grupName.ToString().Contains("'"))
                {
                    grupName = grupName.ToString().Replace("'", "''");
                }
                string whereCond = string.Format("[ObjectType] = '{0}'", grupName);
                if (ocnn.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlcnn = (SqlConnection)ocnn;
                    recordsTable = getRecordsFromSql("[dbo].[Cache_GroupUsers]", sqlcnn, whereCond);

                }
                else if (ocnn.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oledbCnn = (OleDbConnection)ocnn;
                    recordsTable = getRecordsFromMdb("[Cache_GroupUsers]", oledbCnn, whereCond);
                }
                else
                {
                    SQLiteConnection sqliteCnn = (SQLiteConnection)ocnn;
                    recordsTable = getRecordsFromSqlite("[Cache_GroupUsers]", sqliteCnn, whereCond);
                }

                Dispatcher.Invoke((Action)(() =>
                {
                    // Cleared first, so when no rows match the list stays empty and the status
                    // shows 0.
                    lvwSelectedGroups.ItemsSource = null;

                }));
                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    foreach (DataRow drRow in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            string lstName = drRow[0].ToString();
                            string lstEmailAddr = drRow[1].ToString();                           
                                Dispatcher.Invoke((Action)(() =>
                            {
                                    // Unlike the group lists, Tag holds the member's name here and
                                    // not the e-mail address. GroupType comes from column 5.
                                    ListviewCol allmetadata = new ListviewCol { Tag = lstName, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, GroupType = drRow[5].ToString() };
                                    Listviewcollection.Add(allmetadata);
                                }));
                            
                        }
                        catch (Exception er)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", er.Message);
                        }
                    }
                    Dispatcher.Invoke((Action)(() =>
                    {
                        lvwSelectedGroups.ItemsSource = Listviewcollection;
                    }));
                }

                Dispatcher.Invoke((Action)(() =>
                {
                    lblstatus.Visibility = Visibility.Visible;
                    Groupprogressbar.Visibility = Visibility.Hidden;

                    lblstatus.Content = lvwSelectedGroups.Items.Count + " group(s) found.";
                }));

            }
            catch (Exception er)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", er.Message);
            }
        }
        /// <summary>
        /// Lists cached groups from Cache_AllGroups. An empty grupName adds no filter and returns
        /// every row. Otherwise ObjectType must contain grupName as a LIKE '%...%' substring. Rows
        /// with no e-mail address and room lists are skipped, and the result is sorted by name.
        /// </summary>
        private void GetGroupsRecipientType(string grupName)
        {
            try
            {
                string response = GetInventory.getLogFOlder();
                var Filename = String.Format(@"{0}\{1}\{2}.XML", response, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string filepath = String.Empty;
                DatabaseSettings DBSettings = new DatabaseSettings();
                string serverName = String.Empty;
                string dbName = String.Empty;
                Int16 authType = 0;
                Int16 resFwSettings = 0;
                var ocnn = DBSettings.GetSqlServerSettingsFromXML(Filename, ref authType, ref serverName, ref dbName, ref filepath, ref resFwSettings, Valuestore.TenantName);
                DataTable recordsTable = new DataTable();

                if (!string.IsNullOrEmpty(grupName) && grupName.ToString().Contains("'"))
                {
                    grupName = grupName.ToString().Replace("'", "''");
                }
                string whereCond = string.Empty;
                if (!string.IsNullOrEmpty(grupName))
                    whereCond = string.Format("[ObjectType]  like '%{0}%'", grupName);
                if (ocnn.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlcnn = (SqlConnection)ocnn;
                    recordsTable = getRecordsFromSql("[dbo].[Cache_AllGroups]", sqlcnn, whereCond);

                }
                else if (ocnn.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oledbCnn = (OleDbConnection)ocnn;
                    recordsTable = getRecordsFromMdb("[Cache_AllGroups]", oledbCnn, whereCond);
                }
                else
                {
                    SQLiteConnection oledbCnn = (SQLiteConnection)ocnn;
                    recordsTable = getRecordsFromSqlite("[Cache_AllGroups]", oledbCnn, whereCond);
                }

                Dispatcher.Invoke((Action)(() =>
                {
                    lvwSelectedGroups.ItemsSource = null;
                    // The checked-group selection is cleared along with the list, so earlier
                    // selections do not carry over to the new category.
                    GroupSelectionCollection.Clear();
                }));
                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    Dispatcher.Invoke((Action)(() =>
                    {
                        foreach (DataRow _drow in recordsTable.Rows)
                        {
                            try
                            {
                                // Column 1 holds the e-mail address, and groups without one are
                                // not listed.
                                if (_drow[1].ToString() != string.Empty)
                                {
                                    string GroupName = _drow[0].ToString();
                                    string EmailAddr = _drow[1].ToString();
                                    string RecipientTypeDetails = _drow[5].ToString();

                                    bool lstItem = false;

                                    if (RecipientTypeDetails.ToUpper() != "ROOMLIST")
                                    {
                                        // Already on the UI thread, so this nested Invoke runs at
                                        // once.
                                        Dispatcher.Invoke((Action)(() =>
                                    {
                                            ListviewCol allmetadata = new ListviewCol { Tag = EmailAddr, MBItem = lstItem, MBName = GroupName, MBEmailAddress = EmailAddr, GroupType = RecipientTypeDetails };
                                            Listviewcollection.Add(allmetadata);
                                        }));
                                    }
                                }
                            }
                            catch (Exception er)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("GroupSelectionDialogMain", "GeGroupsRecipientType", er.Message);
                            }

                        }

                        lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);

                    }));

                }

                Dispatcher.Invoke((Action)(() =>
                {
                    lblProgress.Visibility = Visibility.Hidden;
                    lblNoobject.Visibility = Visibility.Hidden;
                    lblstatus.Content = lvwSelectedGroups.Items.Count + " group(s) found.";
                }));
            }
            catch (Exception er)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("GroupSelectionDialogMain", "GeGroupsRecipientType", er.Message);
            }
        }
        /// <summary>
        /// A value read from the service, in its cache column's type (the same conversion as the
        /// other pickers').
        /// </summary>
        private object ConvertValueToDbtype(string fieldValue, string dbfldType)
        {
            // A new CommonClass is created on each call. WriteGroupUserstoDB calls this several
            // times for every row.
            return new Deprovision_Users.CommonClass().ConvertValueToDbtype(fieldValue, dbfldType);
        }
        /// <summary>
        /// Puts the panel back to its neutral state before a category loads: empty list, no
        /// selection, all exclusion options cleared and the refresh button enabled. Callers change
        /// individual settings after calling it.
        /// </summary>
        private void SetUIProperties()
        {
            AllGroups.Background = System.Windows.Media.Brushes.Transparent;
            lblNoobject.Visibility = Visibility.Hidden;
            lblDataColl.Visibility = Visibility.Visible;
            lblDataCollectionTime.Visibility = Visibility.Visible;
            lvwSelectedGroups.ItemsSource = null;
            btnRefreshUser.IsEnabled = true;
            GroupSelectionCollection.Clear();
            // The handler is detached while the box is unchecked in code, so
            // ChkSelectAll_Unchecked does not run for this reset. The -= and += must stay paired,
            // or the handler would run twice or never.
            ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
            ChkSelectAll.IsChecked = false;
            ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
            rbtnExclDistGroups.IsChecked = false;
            rbtnExclSecGroups.IsChecked = false;
            rbtnExclAttrGroups.IsChecked = false;
            btnExclGroupAttributes.IsEnabled = false;
        }
        /// <summary>
        /// Only All Groups shows the exclude panel, so its list is shorter: 265 instead of 325. It
        /// keeps the refresh button that SetUIProperties enabled.
        /// </summary>
        private void lstAllGroups_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SelectedListBoxItem = "All Groups";
            lvwSelectedGroups.Height = 265;
            ExcludeGroups.Visibility = Visibility.Visible;
            SetUIProperties();
            lblstatus.Visibility = Visibility.Visible;
            // An empty name means no filter, so every cached group is listed.
            GetGroupsRecipientType("");
        }

        private void lstDistributionGroups_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            lvwSelectedGroups.Height = 325;
            ExcludeGroups.Visibility = Visibility.Hidden;
            SetUIProperties();
            lblstatus.Visibility = Visibility.Visible;
            // Must come after SetUIProperties, which enables the button again.
            btnRefreshUser.IsEnabled = false;
            SelectedListBoxItem = "Distribution Groups";
            // A substring matched by LIKE against ObjectType.
            GetGroupsRecipientType("distributiongroups");
        }

        private void lstSecurityGroups_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            lvwSelectedGroups.Height = 325;
            ExcludeGroups.Visibility = Visibility.Hidden;
            SetUIProperties();
            lblstatus.Visibility = Visibility.Visible;
            btnRefreshUser.IsEnabled = false;
            SelectedListBoxItem = "Security Groups";
            GetGroupsRecipientType("securitygroup");
        }

        private void lstOffice365Groups_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            lvwSelectedGroups.Height = 325;
            ExcludeGroups.Visibility = Visibility.Hidden;
            SetUIProperties();
            lblstatus.Visibility = Visibility.Visible;
            btnRefreshUser.IsEnabled = false;
            SelectedListBoxItem = "Office 365 Groups";
            GetGroupsRecipientType("office365groups");
        }

        /// <summary>
        /// Asks for attribute conditions in a modal dialog, then lists the matching groups.
        /// ShowDialog blocks until the dialog closes, and its results are read from static members
        /// of GroupAttributesDialog.
        /// </summary>
        private void lstGroupAttributes_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                    lvwSelectedGroups.Height = 325;
                    ExcludeGroups.Visibility = Visibility.Hidden;
                    SetUIProperties();
                    lblstatus.Visibility = Visibility.Hidden;
                    btnRefreshUser.IsEnabled = true;
                    SelectedListBoxItem = "Group Attributes";
                    GroupAttributesDialog gpAttribute = new GroupAttributesDialog();
                    System.Windows.Forms.Application.EnableVisualStyles();
                    gpAttribute.Owner = System.Windows.Application.Current.MainWindow;
                    gpAttribute.ShowDialog();
                    // When neither flag is set, ANDCondition and ORCondition keep the values from
                    // an earlier run.
                    if (GroupAttributesDialog.GroupANDCondition)
                    {
                        ANDCondition = true;
                        ORCondition = false;
                    }
                    else if (GroupAttributesDialog.GroupORCondition)
                    {
                        ANDCondition = false;
                        ORCondition = true;
                    }

                    Dispatcher.Invoke((Action)(() =>
                    {
                        lvwSelectedGroups.ItemsSource = null;

                    }));
                    // Without mapping entries nothing is loaded and the no-object label is shown
                    // instead.
                    if (GroupAttributesDialog.GroupitemmappingList != null && GroupAttributesDialog.GroupitemmappingList.mappingDetails.Count > 0)
                    {
                            bool fetchStarted = false;
                            lblNoobject.Visibility = Visibility.Hidden;
                            // tableName is a shared field: WriteGroupUserstoDB also uses it as its
                            // INSERT target.
                            tableName = "Cache_AllGroups";
                            EnumerateUsersfromDB();
                            // An empty recordsTable after the lookup starts a background fetch
                            // instead of filtering now.
                            if (recordsTable.Rows.Count == 0)
                            {
                                InvalidateControls();
                                lblstatus.Visibility = Visibility.Hidden;
                                fetchStarted = true;
                                backGroundworker = new BackgroundWorker();
                                backGroundworker.DoWork += backgroundworker_DoWork;
                                backGroundworker.RunWorkerCompleted += backgroundworker_RunWorkerCompleted;
                                backGroundworker.RunWorkerAsync();
                            }
                            // fetchStarted stops the synchronous path once a background fetch has
                            // begun, even if recordsTable gains rows in the meantime.
                            if (!fetchStarted)
                            {
                                if (recordsTable.Rows.Count > 0)
                                {
                                    // The wait cursor is shown only while GetGroupsForAttributes
                                    // runs on this thread.
                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                                    GetGroupsForAttributes(recordsTable);
                                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                                }

                            }
                    }
                    else
                    {
                        Dispatcher.Invoke((Action)(() =>
                       {
                           lblNoobject.Visibility = Visibility.Visible;
                       }));
                       
                    }
             
            }
            catch (Exception er)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstGroupAttributes_MouseUp", er.Message);
            }
        }

    }
}
