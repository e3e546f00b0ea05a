/*
 * Stores and reads folder-permission data and drives part of the permission form. TableCreate
 * picks OLE DB, SQL Server or SQLite by testing the shared Connection. It creates the results
 * table in one of two layouts chosen by ManagerModuleSelectedFeatureText. It then reads the
 * highest Session Index and latest Current Date into the sessionIndex and dateCollectionTime
 * fields and shows the date on lblDataCollectionTime. The three getRecordsFrom* readers return
 * only rows of that highest session, with an optional extra SQL condition, and close the
 * connection after reading. ConvertValueToDbtype shapes values for SQL text by .NET type name, the
 * refresh button starts a background worker, and the permission combo box sets role presets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using System.Data.OleDb;
using System.Data.SQLite;

namespace IxneVio.UserControls
{
    /// <summary>
    /// Interaction logic for ManageMailboxFolderPermissions.xaml
    /// </summary>
    public partial class ManageMailboxFolderPermissions
    {
        #region Create Table in Database

        /// <summary>
        /// Ensures tableName exists, then loads the newest session number and collection date from
        /// it into the sessionIndex and dateCollectionTime fields. Every failure is logged or
        /// swallowed, so callers get no signal that creation failed. On a table with no rows both
        /// fields keep whatever values they held before the call.
        /// </summary>
        private void TableCreate(string tableName)
        {
            try
            {
                // The provider is chosen by searching the lower-cased ToString text of the
                // connection. A connection matching neither the OLE DB nor the SQL Server text
                // falls through to the final branch and is cast to SQLiteConnection.
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection objOleConnection = (OleDbConnection)Connection;
                    // This is the only branch that opens a closed connection. GetSchema and the
                    // commands below need it open.
                    if (objOleConnection.State == ConnectionState.Closed)
                    {
                        objOleConnection.Open();
                    }
                    // OLE DB Tables restrictions are ordered catalog, schema, table name, table
                    // type. Only the fourth slot is set, so the listing holds user tables and
                    // leaves out views and system tables.
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> tableNameList = new List<string>();

                    foreach (DataRow row in objOleConnection.GetSchema("Tables", restrictions).Rows)
                    {
                        try
                        {
                            // Index 2 of a Tables schema row is TABLE_NAME. A row that fails here
                            // is logged and skipped, so its table would look missing and the
                            // CREATE below would be attempted.
                            tableNameList.Add(row.ItemArray[2].ToString());
                        }
                        catch (Exception errorEx)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", errorEx.Message);
                        }
                    }
                    // List.Contains compares case-sensitively, so a stored name that differs from
                    // tableName only in letter case does not count as a match.
                    if (!tableNameList.Contains(tableName))
                    {
                        string query = string.Empty;
                        // In the Public Folder Permissions layout each session stores a folder
                        // name and folder id. Every other feature stores recipient columns. Both
                        // layouts share Session Index, Current Date and Context Login, which the
                        // MAX queries and the latest-session readers depend on.
                        if (ManagerModuleSelectedFeatureText != "Public Folder Permissions")
                            query = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                        else
                            query = string.Format("CREATE TABLE[{0}] ([Folder Name] LONGTEXT,[Session Index] integer,[Current Date] DateTime,[Context Login] LONGTEXT,[Folder Id] LONGTEXT)", tableName);
                        using (OleDbCommand cmd = new OleDbCommand(query, objOleConnection))
                        {
                            // Runs only when the schema listing lacked tableName.
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // On an empty table MAX returns DBNull, the int cast throws, and the error is
                    // logged while sessionIndex keeps its earlier value.
                    using (OleDbCommand cmdSessionIndexcount = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), objOleConnection))
                    {
                        try
                        {
                            sessionIndex = (int)cmdSessionIndexcount.ExecuteScalar();
                        }
                        catch (Exception errorEx)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", errorEx.Message);
                        }
                    }
                    using (OleDbCommand cmdDatecollectioncount = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), objOleConnection))
                    {
                        try
                        {
                            // As with the session index, an empty table yields DBNull and the
                            // failed cast leaves dateCollectionTime unchanged after logging.
                            dateCollectionTime = (DateTime)cmdDatecollectioncount.ExecuteScalar();
                        }
                        catch (Exception errorEx)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", errorEx.Message);
                        }
                    }
                }
                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    // Nothing in this branch opens the connection, so it has to be open on entry.
                    SqlConnection objSQLConnection = (SqlConnection)Connection;
                    string query = string.Empty;
                    // The sysobjects name check runs the CREATE only when no object of that name
                    // exists, so repeat calls keep the existing table and its rows. tableName
                    // fills both placeholders.
                    if (ManagerModuleSelectedFeatureText != "Public Folder Permissions")
                        query = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    else
                        query = string.Format("If not exists(Select name from sysobjects where name = '{0}') CREATE TABLE {1}([Folder Name] nvarchar(max),[Session Index]Int, [Current Date] dateTime, [Context Login] nvarchar(max), [Folder Id] nvarchar(max))", tableName, tableName);
                    using (SqlCommand cmd = new SqlCommand(query, objSQLConnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // Here and for the date below, failures, including DBNull from an empty table,
                    // are swallowed without logging.
                    using (SqlCommand cmdSessionIndexcount = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), objSQLConnection))
                    {
                        try
                        {
                            sessionIndex = (int)cmdSessionIndexcount.ExecuteScalar();
                        }
                        catch { }
                    }
                    using (SqlCommand cmdDatecollectioncount = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), objSQLConnection))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)cmdDatecollectioncount.ExecuteScalar();
                        }
                        catch { }
                    }
                }
                else
                {
                    // SQLite's CREATE TABLE IF NOT EXISTS makes the existence check part of the
                    // statement itself, so no schema listing is needed.
                    SQLiteConnection objSQLConnection = (SQLiteConnection)Connection;
                    string query = string.Empty;
                    if (ManagerModuleSelectedFeatureText != "Public Folder Permissions")
                        query = string.Format("CREATE TABLE If not exists {0}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName);
                    else
                        query = string.Format("CREATE TABLE If not exists {0}([Folder Name] nvarchar,[Session Index] Int,[Current Date] dateTime,[Context Login] nvarchar,[Folder Id] nvarchar)", tableName);
                    using (SQLiteCommand cmd = new SQLiteCommand(query, objSQLConnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand cmdSessionIndexcount = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), objSQLConnection))
                    {
                        try
                        {
                            // SQLite returns integer results as 64-bit values, so the result goes
                            // through its string form and int.Parse instead of a direct int cast.
                            // For an empty table DBNull becomes an empty string, the parse throws,
                            // and sessionIndex is left unchanged.
                            sessionIndex = int.Parse(cmdSessionIndexcount.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                    using (SQLiteCommand cmdDatecollectioncount = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), objSQLConnection))
                    {
                        try
                        {
                            // The scalar is turned into text and parsed with the current culture.
                            // A DBNull or unparseable result leaves dateCollectionTime unchanged.
                            dateCollectionTime = DateTime.Parse(cmdDatecollectioncount.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                }

                // Dispatcher.Invoke runs the label update on the control's UI thread and blocks
                // until it finishes, so TableCreate may be called from a worker thread. The label
                // shows dateCollectionTime even when nothing was read.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lblDataCollectionTime.Text = dateCollectionTime.ToString();
                }));
            }
            catch (Exception errorEx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", errorEx.Message);
            }
        }
        #endregion Create Table in Database

        #region Get Records To Data Table As Per Filter Query
        /// <summary>
        /// Returns the rows of tableName whose Session Index equals the table's maximum, i.e. the
        /// latest collection run. filterText is raw SQL joined with AND: "[Alias] = 'abc'" yields
        /// "... FROM t) AND [Alias] = 'abc'". An empty string adds no condition.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable recordsTable = new DataTable();
            string filterString = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filterString = string.Format(" AND {0}", filterText);
                }

                // A CommandTimeout of 0 removes the time limit so large tables can finish. The
                // connection is closed after Fill, so a caller reusing it must reopen it. If Fill
                // throws, the close is skipped, the error is logged, and recordsTable is returned
                // as it stands.
                SqlDataAdapter adapter = new SqlDataAdapter(new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterString), sqlConnection) { CommandTimeout = 0 });
                adapter.Fill(recordsTable);
                sqlConnection.Close();
                adapter.Dispose();
            }
            catch (Exception errorEx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", errorEx.Message);
            }
            return recordsTable;
        }

        /// <summary>
        /// Same latest-session query as the SQL Server reader, run through SQLite, with COLLATE
        /// NOCASE added at the very end.
        /// </summary>
        private DataTable getRecordsFromSqlite(string tableName, SQLiteConnection sqlConnection, string filterText)
        {
            DataTable recordsTable = new DataTable();
            string filterString = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filterString = string.Format(" AND {0}", filterText);
                }

                // With a filter, COLLATE NOCASE binds to the filter's last operand, so a trailing
                // comparison like [Alias] = 'ABC' also matches 'abc'. Without a filter it attaches
                // to the numeric session subquery and changes nothing.
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1} COLLATE NOCASE", tableName, filterString), sqlConnection) { CommandTimeout = 0 });

                adapter.Fill(recordsTable);
                sqlConnection.Close();
                adapter.Dispose();
            }
            catch (Exception errorEx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSqlite", errorEx.Message);
            }
            return recordsTable;
        }

        /// <summary>
        /// OLE DB form of the same latest-session read, used against the LONGTEXT table layout that
        /// TableCreate builds on OLE DB connections.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText)
        {
            DataTable recordsTable = new DataTable();
            string filterString = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filterString = string.Format(" AND {0}", filterText);
                }
                OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterString), sqlConnection) { CommandTimeout = 0 });

                // On success the connection is closed here, so the next TableCreate call on OLE DB
                // reopens it through its Closed check.
                adapter.Fill(recordsTable);
                sqlConnection.Close();

            }
            catch (Exception errorEx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", errorEx.Message);
            }
            return recordsTable;
        }
        #endregion Get Records To Data Table As Per Filter Query

        #region ConvertValueToDbtype
        /// <summary>
        /// Converts the dataset value to database type.
        /// </summary>
        /// <param name="fieldValue">The field value.</param>
        /// <param name="dbfldType">Type of the DBFLD.</param>
        /// <returns>Object.</returns>
        private Object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            // Return types differ by case. Integers, decimals, doubles and booleans come back as
            // typed values. DateTime and Single come back as unquoted text. Strings and unknown
            // types, byte arrays, bytes, GUIDs and TimeSpans come back wrapped in single quotes
            // for direct use in SQL text. Nulls mostly become the matching SqlTypes Null.
            Object dbValue;

            try
            {
                // Only values tagged System.String get apostrophes doubled for SQL literals.
                // "it's" becomes "it''s", which the default case then returns as 'it''s'.
                if (fieldValue != null && dbfldType == "System.String" && fieldValue.ToString().Contains("'"))
                    fieldValue = fieldValue.ToString().Replace("'", "''");
            }
            catch (Exception expErr)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", expErr.Message);

            }

            // dbValue starts as the possibly quote-doubled input. If any parse in the switch
            // throws, this raw value is what the method returns after logging.
            dbValue = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    case ("System.Int64"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Both commas and dots are stripped before parsing. "1,234" gives
                            // 1234, but "12.5" gives 125, not a rounded 12 or 13. The same
                            // stripping applies to the Int32 and Int16 cases.
                            if (fieldValue.ToString().Contains(','))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            if (fieldValue.ToString().Contains('.'))
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            dbValue = Int64.Parse(fieldValue.ToString());

                        }
                        break;

                    case ("System.Byte[]"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // Each character becomes one ASCII byte, and the bytes are written as
                            // quoted hex. "AB" becomes bytes 0x41 0x42, then the text '4142'.
                            // Characters outside ASCII become '?' before encoding.
                            dbValue = System.Text.Encoding.ASCII.GetBytes(fieldValue.ToString());
                            dbValue = string.Format("'{0}'", BitConverter.ToString((byte[])dbValue).Replace("-", ""));

                        }
                        break;

                    case ("System.Boolean"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // yes/no and 1/0 are mapped to true/false first, because Boolean.Parse
                            // accepts only true or false text in any letter case. Any other word
                            // makes it throw, and the raw value is returned.
                            if (fieldValue.ToString().ToLower() == "yes")
                                fieldValue = "true";
                            if (fieldValue.ToString().ToLower() == "no")
                                fieldValue = "false";
                            if (fieldValue.ToString().ToLower() == "1")
                                fieldValue = "true";
                            if (fieldValue.ToString().ToLower() == "0")
                                fieldValue = "false";
                            dbValue = Boolean.Parse(fieldValue.ToString());

                        }
                        break;

                    case ("System.DateTime"):
                        if (fieldValue != null)
                        {
                            // Read with the invariant culture and written as yyyy-MM-dd HH:mm:ss
                            // with no surrounding quotes. A caller building SQL text must add
                            // quotes itself.
                            dbValue = (Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture)).ToString("yyyy-MM-dd HH:mm:ss");
                            dbValue = string.Format("{0}", dbValue);

                        }
                        else
                        {
                            dbValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;

                    case ("System.DateTimeOffset"):
                        if (fieldValue == null)
                        {
                            // Handled the same way as DateTime. A null maps to SqlDateTime.Null,
                            // and any other value is read through Convert.ToDateTime into the same
                            // text form.
                            dbValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            dbValue = (Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture)).ToString("yyyy-MM-dd HH:mm:ss");
                            dbValue = string.Format("{0}", dbValue);
                        }
                        break;

                    case ("System.Decimal"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Commas are dropped as thousands separators and the dot kept as the
                            // decimal point under the invariant culture, so "1,234.5" parses to
                            // 1234.5. The Double case works the same way.
                            if (fieldValue.ToString().Contains(','))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            dbValue = Decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);

                        }
                        break;

                    case ("System.Double"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            dbValue = Double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);

                        }
                        break;

                    case ("System.Int32"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            if (fieldValue.ToString().Contains('.'))
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            dbValue = Int32.Parse(fieldValue.ToString());
                        }
                        break;

                    case ("System.Single"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Unlike Decimal and Double, float.Parse and the string formatting
                            // here use the current culture, and commas are not removed first.
                            Single value = float.Parse(fieldValue.ToString());
                            dbValue = string.Format("{0}", value);

                        }
                        break;

                    case ("System.Int16"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            if (fieldValue.ToString().Contains('.'))
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            dbValue = Int16.Parse(fieldValue.ToString());

                        }
                        break;

                    case ("System.TimeSpan"):
                        if (fieldValue == null)
                        {
                            // A null TimeSpan becomes TimeSpan.Zero rather than a null marker. A
                            // value such as "01:30:00" is parsed and returned as '01:30:00'.
                            dbValue = TimeSpan.Zero;
                        }
                        else
                        {

                            TimeSpan tSpan = TimeSpan.Parse(fieldValue.ToString());
                            dbValue = string.Format("'{0}'", tSpan);

                        }
                        break;

                    case ("System.Byte"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            // Parsing limits the value to 0 through 255, so "7" returns '7' and
                            // "300" throws and falls back to the raw value.
                            Byte byt = byte.Parse(fieldValue.ToString());
                            dbValue = string.Format("'{0}'", byt);
                        }
                        break;

                    case ("System.Guid"):
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // Parsing checks the format and rewrites the GUID in the standard
                            // lowercase hyphenated form before quoting it.
                            Guid tGuid = Guid.Parse(fieldValue.ToString());
                            dbValue = string.Format("'{0}'", tGuid);
                        }
                        break;

                    default:
                        // Covers System.String and every type name not listed above. A null
                        // becomes SqlString.Null, and anything else is quoted as text.
                        if (fieldValue == null)
                        {
                            dbValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            dbValue = fieldValue;
                            dbValue = string.Format("'{0}'", dbValue);
                        }
                        break;
                }
            }
            catch (Exception expErr)
            {
                // Parse failures land here. dbValue still holds whatever was last assigned to it:
                // the raw value, or a byte array when only the hex step failed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", expErr.Message);

            }
            return dbValue;
        }
        #endregion ConvertValueToDbtype
        /// <summary>
        /// Reports whether the system default proxy has an address. With no proxy configured,
        /// Address is null, reading AbsoluteUri throws, and the catch returns false.
        /// </summary>
        private static bool getproxy()
        {
            bool isProxy = false;
            try
            {

                string proxy = System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri;
                if (proxy != string.Empty)
                {
                    isProxy = true;
                }
            }
            catch (Exception)
            {
                isProxy = false;
            }
            return isProxy;
        }

        #region GetLogFolder
        /// <summary>
        /// Returns the folder where output is saved. It uses the Location value from AppdataFolder
        /// entries in settings.xml in a fixed config folder under CommonApplicationData. When that
        /// file is absent it uses a fixed folder under the common Documents folder. Whichever
        /// folder is chosen is created if missing.
        /// </summary>
        public static string getLogFOlder()
        {
            string saveLocation = string.Empty;
            try
            {
                string appdata = string.Format(@"{0}\{1}\{2}\{3}\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)
                                   , "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                // The config folder is created up front, even though only the settings file inside
                // it is read.
                if (!System.IO.Directory.Exists(appdata))
                {
                    System.IO.Directory.CreateDirectory(appdata);
                }
                string appdatsfile = string.Format(@"{0}\settings.xml",
                                            appdata);
                if (!System.IO.File.Exists(appdatsfile))
                {
                    saveLocation = string.Format(@"{0}\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    var isitem = from itemsxml in XDocument.Load(appdatsfile).Descendants("AppdataFolder") select itemsxml;
                    // Each AppdataFolder element overwrites saveLocation, so the last one with a
                    // Location wins. An element without Location throws on Value and is logged and
                    // skipped.
                    foreach (var xeitem in isitem)
                    {
                        try
                        {
                            saveLocation = xeitem.Element("Location").Value;
                        }
                        catch (Exception expErr)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", expErr.Message);
                        }
                    }
                }
                // If the file had no usable entry, saveLocation is still empty. CreateDirectory
                // then throws on the empty path, and the method logs and returns an empty string.
                if (!System.IO.Directory.Exists(saveLocation))
                {
                    System.IO.Directory.CreateDirectory(saveLocation);
                }
            }
            catch (Exception errorEx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", errorEx.Message);
            }
            return saveLocation;
        }
        #endregion GetLogFolder

      

        #region Control events
        /// <summary>
        /// Reverses the loading state set by btnRefreshMailbox_Click by hiding the panel and
        /// re-enabling the button. GrdPermissions stays collapsed.
        /// </summary>
        private void HideProgressEx()
        {
            PnlLoading.Visibility = Visibility.Hidden;

            btnRefreshMailbox.IsEnabled = true;
        }

       
        /// <summary>
        /// Handles the Click event of the btnRefreshMailbox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btnRefreshMailbox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A click while the current worker is still running is ignored.
                if (!backGroundWorker.IsBusy)
                {

                    PnlLoading.Visibility = Visibility.Visible;
                    btnRefreshMailbox.IsEnabled = false;
                    GrdPermissions.Visibility = Visibility.Collapsed;
                    MailboxPermission.UserControlLoading uloader = new MailboxPermission.UserControlLoading();
                    // The panel is cleared before a new loading control is inserted, so repeated
                    // refreshes do not stack loading controls.
                    PnlLoading.Children.Clear();

                    PnlLoading.Children.Insert(0, uloader);
                    // LoadExistingData runs on the UI thread before recordsTable is emptied and
                    // before the worker starts.
                    LoadExistingData();
                    recordsTable.Rows.Clear();
                    // A new worker is created per refresh and gets its own handler subscriptions,
                    // so handlers attached to earlier workers do not fire for this run.
                    backGroundWorker = new BackgroundWorker();
                    backGroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                    backGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                    backGroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception errorEx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshMailbox_Click", errorEx.Message);
            }
        }



        private void btnSearchMailbox_Click(object sender, RoutedEventArgs e)
        {

        }

        #region Local Privileges

        /// <summary>
        /// Sets the preset checkboxes and radio buttons for the chosen permission role and writes
        /// the role text onto the selected user in lvwSelectedUsers. checkbox_Check_Uncheck_Disable
        /// is set true while the controls change and reset at the end. When
        /// disable_coboBox_selectionchanged is true, the presets are skipped but the role is still
        /// recorded.
        /// </summary>
        private void CboPermission_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            checkbox_Check_Uncheck_Disable = true;
            ComboBoxItem cbiSelection = (ComboBoxItem)CboPermission.SelectedItem;
            btnCustom.Visibility = Visibility.Collapsed;

            if (!disable_coboBox_selectionchanged)
            {
                try
                {
                    if (CboPermission.SelectedIndex != -1)
                    {
                        // Role names are matched case-insensitively against the item text. Each
                        // branch calls SetAllPermissionsDisabled first and then checks only what
                        // that role grants.
                        if (String.Compare("None", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {

                            SetAllPermissionsDisabled();
                            rdobtnReadNone.IsChecked = true;
                            rdobtnDeleteNone.IsChecked = true;
                            ChkbtnEditown.IsEnabled = true;
                            ChkbtnFoldContact.IsEnabled = false;
                        }
                        else if (String.Compare("Free/Busy time", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            SetAllPermissionsDisabled();
                            rdobtnReadFreeBusy.IsChecked = true;
                            rdobtnDeleteNone.IsChecked = true;
                            ChkbtnEditown.IsEnabled = true;
                            ChkbtnFoldContact.IsEnabled = false;
                        }


                        else if (String.Compare("Free/Busy time, subject, location", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            SetAllPermissionsDisabled();
                            rdobtnReadFreeBusySubject.IsChecked = true;
                            rdobtnDeleteNone.IsChecked = true;
                            ChkbtnEditown.IsEnabled = true;
                            ChkbtnFoldContact.IsEnabled = false;
                        }

                        else if (String.Compare("Owner", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Owner turns on every option, including folder owner and folder
                            // contact. The second pair of Read/Delete assignments repeats the
                            // first.
                            SetAllPermissionsDisabled();
                            rdobtnReadFulldetails.IsChecked = true;
                            rdobtnDeleteAll.IsChecked = true;
                            rdobtnReadFulldetails.IsChecked = true;
                            rdobtnDeleteAll.IsChecked = true;
                            ChkbtnCreateItem.IsChecked = true;
                            ChkbtnCreateSubFold.IsChecked = true;
                            ChkbtnEditown.IsChecked = true;
                            ChkbtnEditall.IsChecked = true;
                            ChkbtnFoldOwner.IsChecked = true;
                            ChkbtnFoldContact.IsChecked = true;
                            ChkbtnFoldVisible.IsChecked = true;
                            ChkbtnFoldContact.IsEnabled = false;
                            ChkbtnEditown.IsEnabled = false;
                        }

                        else if (String.Compare("Publishing Editor", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Same as Owner except that folder owner and folder contact are not
                            // checked.
                            SetAllPermissionsDisabled();
                            rdobtnReadFulldetails.IsChecked = true;
                            rdobtnDeleteAll.IsChecked = true;

                            ChkbtnCreateItem.IsChecked = true;
                            ChkbtnCreateSubFold.IsChecked = true;
                            ChkbtnEditown.IsChecked = true;
                            ChkbtnEditall.IsChecked = true;

                            ChkbtnFoldVisible.IsChecked = true;
                            ChkbtnFoldContact.IsEnabled = false;
                            ChkbtnEditown.IsEnabled = false;
                        }

                        else if (String.Compare("Editor", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Publishing Editor without create-subfolders.
                            SetAllPermissionsDisabled();
                            rdobtnReadFulldetails.IsChecked = true;
                            rdobtnDeleteAll.IsChecked = true;

                            ChkbtnCreateItem.IsChecked = true;

                            ChkbtnEditown.IsChecked = true;
                            ChkbtnEditall.IsChecked = true;

                            ChkbtnFoldVisible.IsChecked = true;
                            ChkbtnFoldContact.IsEnabled = false;
                            ChkbtnEditown.IsEnabled = false;
                        }

                        else if (String.Compare("Publishing Author", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Differs from Publishing Editor in deleting only own items and not
                            // editing all items.
                            SetAllPermissionsDisabled();
                            rdobtnReadFulldetails.IsChecked = true;
                            rdobtnDeleteown.IsChecked = true;

                            ChkbtnCreateItem.IsChecked = true;
                            ChkbtnCreateSubFold.IsChecked = true;
                            ChkbtnEditown.IsChecked = true;

                            ChkbtnFoldVisible.IsChecked = true;
                            ChkbtnFoldContact.IsEnabled = false;
                        }

                        else if (String.Compare("Author", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Publishing Author without create-subfolders.
                            SetAllPermissionsDisabled();
                            rdobtnReadFulldetails.IsChecked = true;
                            rdobtnDeleteown.IsChecked = true;
                            ChkbtnCreateItem.IsChecked = true;

                            ChkbtnEditown.IsChecked = true;

                            ChkbtnFoldVisible.IsChecked = true;
                            ChkbtnFoldContact.IsEnabled = false;
                        }

                        else if (String.Compare("Nonediting Author", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Author without edit-own: the user can create and read items and
                            // delete only their own.
                            SetAllPermissionsDisabled();
                            rdobtnReadFulldetails.IsChecked = true;
                            rdobtnDeleteown.IsChecked = true;

                            ChkbtnCreateItem.IsChecked = true;



                            ChkbtnFoldVisible.IsChecked = true;
                            ChkbtnFoldContact.IsEnabled = false;
                        }

                        else if (String.Compare("Reviewer", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Read-only: full read, no deletes, no create or edit, folder visible.
                            SetAllPermissionsDisabled();
                            rdobtnReadFulldetails.IsChecked = true;
                            rdobtnDeleteNone.IsChecked = true;


                            ChkbtnFoldVisible.IsChecked = true;
                            ChkbtnFoldContact.IsEnabled = false;
                        }

                        else if (String.Compare("Contributor", cbiSelection.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Can create items and see the folder but read nothing.
                            SetAllPermissionsDisabled();
                            rdobtnReadNone.IsChecked = true;
                            rdobtnDeleteNone.IsChecked = true;

                            ChkbtnCreateItem.IsChecked = true;



                            ChkbtnFoldVisible.IsChecked = true;
                            ChkbtnFoldContact.IsEnabled = false;
                        }
                    }
                    else
                    {
                        // With no selection the handler returns here, which skips the reset at the
                        // end and leaves checkbox_Check_Uncheck_Disable true.
                        return;
                    }


                    // Runs after the role presets and overrides their folder-contact setting. The
                    // Default and Anonymous entries keep it disabled, and any other non-empty name
                    // enables it. An empty name leaves the role's setting.
                    if (CurrentSelectedName == "Default"||CurrentSelectedName == "Anonymous")
                    {
                        
                        ChkbtnFoldContact.IsEnabled = false;
                    }
                    else if(CurrentSelectedName != string.Empty)
                    {
                        ChkbtnFoldContact.IsEnabled = true;
                    }
                }
                catch
                {
                }
            }
            // Runs whether or not presets were applied. It copies the role text onto the selected
            // list entry and sets blnIsApplyChanges to record a pending change.
            string preameabltext = cbiSelection.Content.ToString();

            if (lvwSelectedUsers.SelectedItems.Count > 0)
            {
                (lvwSelectedUsers.SelectedItem as ListViewPermission).MBPermissionLevel = preameabltext;

                blnIsApplyChanges = true;
            }
            checkbox_Check_Uncheck_Disable = false;

        }
        #endregion Local Privileges
        #endregion Control events
    }
}
