/*
 * Loads the newest session of rows from a bounce-mail table and shows them in a WPF data grid. It
 * also holds helpers for the rest of the partial class: reading database settings from an XML file
 * in a configured data folder, writing DataTable rows by bulk copy or per-row INSERT text, turning
 * cell strings into typed values, checking whether a table exists, walking Exchange Web Services
 * folders and probing impersonation. GetDBConnection sets a short code (0 OLE DB, 1 SQL Server, 2
 * SQLite) that FillBounceMail and DoesTableExistInDatabase branch on, while WritetoDatabase picks
 * its branch from the connection's type name. Grid changes are queued on the control's Dispatcher.
 * The process start and cancel handlers share the isEnded flag. Most methods catch and log their
 * exceptions, so on failure a caller gets an empty or default result instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using Microsoft.Exchange.WebServices.Data;

using MailSuite.Support;

using Newtonsoft.Json.Linq;

using SPOnlineReporter;

using Pelvera.Office.Application.Support;
using Pelvera.Office.Application.PlanningCockpit.Common;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.UI;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DistributionGrpActivity.xaml
    /// </summary>
    public partial class DistributionGrpActivity : UserControl
    {

        /// <summary>
        /// Queries the latest session of bounce-mail rows into the shared grdTable field, then
        /// queues a rebuild of DtGrdAnalyticsReports on the Dispatcher. strQuery is an optional
        /// extra WHERE condition, not a full statement. Any failure is logged, and the grid keeps
        /// its old contents.
        /// </summary>
        public void FillBounceMail(string strQuery)
        {
            try
            {

                string TableName = "GetBounceMail_tbl";
                // grdTable is replaced on each call and read again later inside the queued
                // delegate, so another call that starts before the delegate runs changes the table
                // that delegate binds.
                grdTable = new DataTable();
                // Starts empty and is filled inside the delegate; the lambda captures it.
                string[] columnNames = new string[] { };
               
                                // Passed by ref; GetDBConnection overwrites it with the backend
                                // code read from the settings file.
                                short dbType = 0;
                object connection = GetDBConnection(ref dbType);

                // With no filter, only rows whose SessionID equals the table's highest SessionID
                // are read. A filter is ANDed after that condition, so a condition such as
                // [Col]='x' gives "... IN (select MAX([SessionID]) ...) and [Col]='x'".
                if (string.IsNullOrEmpty(strQuery))
                {
                    strQuery = "select * from " + TableName  +" where [SessionID] IN (select MAX([SessionID]) from " +  TableName + ")";
                }
                else
                {
                    strQuery = "select * from " + TableName +" where [SessionID] IN (select MAX([SessionID]) from " +  TableName + ") and " + strQuery;
                }

                // The cast in each branch has to match dbType. If reading the settings failed,
                // connection is still the empty string, the cast throws, and the outer catch logs
                // the error. A code other than 0, 1 or 2 fills nothing, so RecordNotAvailable is
                // called.
                if (dbType == 0)
                {

                    OleDbConnection oledbconn = (OleDbConnection)connection;

                    using (OleDbCommand cmd = new OleDbCommand(strQuery, oledbconn))
                    {
                        using (OleDbDataAdapter adpt = new OleDbDataAdapter(cmd))
                        {

                            // A DataAdapter opens a closed connection for the fill and then
                            // returns it to its earlier state, so this works whether or not the
                            // settings code left the connection open.
                            adpt.Fill(grdTable);
                        }
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection sqlconn = (SqlConnection)connection;

                    using (SqlCommand cmd = new SqlCommand(strQuery, sqlconn))
                    {

                        using (SqlDataAdapter adpt = new SqlDataAdapter(cmd))
                        {

                            adpt.Fill(grdTable);
                        }
                    }
                }
                else if (dbType == 2)
                {

                    SQLiteConnection sqliteConn = (SQLiteConnection)connection;
                    using (SQLiteCommand cmd = new SQLiteCommand(strQuery, sqliteConn))
                    {

                        using (SQLiteDataAdapter adpt = new SQLiteDataAdapter(cmd))
                        {
                            adpt.Fill(grdTable);
                        }
                    }

                }
                // Zero rows skips all grid work and shows the no-records state instead.
                if (grdTable.Rows.Count > 0)
                {
                    // RecordAvailable runs only when isErrorCode is set; the grid is rebuilt
                    // whenever rows exist.
                    if(isErrorCode)
                    {
                        RecordAvailable();
                    }
                    // BeginInvoke only queues the work, so FillBounceMail returns before the grid
                    // is rebuilt, and errors inside the delegate go to its own catch rather than
                    // the outer one.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                            delegate ()
                            {
                                try
                                {

                                    // SessionID, ConvID and Refreshed On are left out of the
                                    // visible columns; the rest keep the order they have in the
                                    // query result.
                                    columnNames = grdTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "SessionID" && x.ColumnName != "ConvID" && x.ColumnName != "Refreshed On").Select(x => x.ColumnName).ToArray();
                                    // Columns and ItemsSource are cleared first, so columns from
                                    // an earlier fill do not stay beside the new ones.
                                    DtGrdAnalyticsReports.Columns.Clear();
                                    DtGrdAnalyticsReports.ItemsSource = null;
                                    DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                                    lblNoobject.Visibility = Visibility.Collapsed;
                                    foreach (string colname in columnNames)
                                    {
                                        DataGridTextColumn Txtcmn = new DataGridTextColumn();
                                        Txtcmn.Header = colname;
                                        Txtcmn.Binding = new System.Windows.Data.Binding(colname);
                                        // Each column sizes to its cell content, kept between 150
                                        // and 300 pixels.
                                        Txtcmn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                        Txtcmn.MaxWidth = 300;
                                        Txtcmn.MinWidth = 150;

                                        // Wrapping is set both for display (TextBlock) and for
                                        // edit mode (TextBox), so long text grows downward instead
                                        // of past the 300-pixel cap.
                                        Style style = new Style(typeof(TextBlock));
                                        style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                        Txtcmn.ElementStyle = style;

                                        Style style2 = new Style(typeof(TextBox));
                                        style2.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                        Txtcmn.EditingElementStyle = style2;

                                        DtGrdAnalyticsReports.Columns.Add(Txtcmn);
                                        // selectedColumns is only added to here; it is not cleared
                                        // in this method.
                                        selectedColumns.Add(colname);
                                    }

                                    lblDataCollTimeText.Text = grdTable.Rows[grdTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                                    grdTable.Columns.RemoveColumns(new string[] { "ConvID", "SessionID", "Refreshed On" });

                                    // Binding the DefaultView rather than the table lets the
                                    // grid's sorting and filtering work through the view.
                                    DataView dv = grdTable.DefaultView;
                                    DtGrdAnalyticsReports.ItemsSource = dv;

                                }
                                catch (Exception ex)
                                {

                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "FillBounceMail - I", ex.Message);
                                }
                            }));
                }
                else
                {
                    RecordNotAvailable();
                }
                                        }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillBounceMail - End", ex.Message);
            }
        }

        /// <summary>
        /// Walks down from subFolder, adding each child before its own children (pre-order), and
        /// returns the same collection it was given. An error on one child is logged and the loop
        /// goes on to the next, so a partial tree can come back.
        /// </summary>
        private Collection<Folder> GetSubFolders(Folder subFolder, Collection<Folder> filteredCollection)
        {
            try
            {
                // A page size of Int32.MaxValue asks for all child folders in one call instead of
                // paging.
                FolderView view1 = new FolderView(Int32.MaxValue);
                FindFoldersResults subFoldersFldr = subFolder.FindFolders(view1);
                int cnt = 0;
                foreach (Folder subFldr in subFoldersFldr.Folders)
                {
                    try
                    {
                        // A child is added, and searched further, only while cnt is at most
                        // ExportSubFolderLimit.
                        if (cnt <= MailSuite.Support.Valuestore.ExportSubFolderLimit)
                        {
                            filteredCollection.Add(subFldr);
                            // The extra FindFolders call per folder decides whether to recurse. It
                            // costs one more server request for each folder, even a leaf.
                            if (subFldr.FindFolders(view1).TotalCount > 0)
                                GetSubFolders(subFldr, filteredCollection);

                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSubFOlders_foreach", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSubFOlders", ex.Message);
            }

            return filteredCollection;
        }

        /// <summary>
        /// Sets isEnded so running work can see the cancel, then queues the status text on the
        /// Dispatcher. The handler does not wait for the work to stop.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            
            isEnded = true;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                   delegate ()
                   {
                       try
                       {
                           objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                       }
                       catch (Exception ex)
                       {
                           ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessCancel", ex.Message);
                       }
                   }));
        }
        /// <summary>
        /// Before dispatching it turns on cancel support and the marquee progress style, and clears
        /// isEnded so a cancel from an earlier run does not stop this one.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            isEnded = false;
            try
            {
                switch (e.ProcessName)
                {
                // E1, E2 and E9 spin in an empty loop until IsRunning turns false, keeping the
                // thread that raised the event busy the whole time.
                case "E1":
                            while (IsRunning) { }
                                break;
                        case "E2":
                             while (IsRunning) { }
                               break;
                case "E3":
                    
                    // Passes the current time and an empty string; what they mean is decided in
                    // FillDistributionInbound.
                    FillDistributionInbound(DateTime.Now, "");
                    break;
               
                case "E4":
                    FillDLPUserPolicy(string.Empty);
                    break;
                // E5 and E6 make the same call with the stored user name and password.
                case "E5":
                    EnumerateDLPPolicy(Valuestore.UserName, Valuestore.Password);
                    break;
                case "E6":
                    EnumerateDLPPolicy(Valuestore.UserName, Valuestore.Password);
                    break;
                case "E7":
                    RecordNotAvailable();
                    break;
                case "E8":
                    EnumerateDLPUserPolicy(Valuestore.UserName, Valuestore.Password);
                    break;
                        case "E9":
                            while (IsRunning) { }
                            break;

                    }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessStart", ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the service can bind the target mailbox's Junk Email folder while
        /// impersonating smtpAddress, and false, after logging, on any error. The impersonation and
        /// header set here stay on the passed service after the method returns, whatever the
        /// result.
        /// </summary>
        private bool CheckImpersonation(ExchangeService exchgService, string smtpAddress)
        {
            try
            {
                

                exchgService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                // HttpHeaders is a dictionary, so the old value is removed before Add; otherwise a
                // second call for another mailbox would throw on the duplicate key. Errors here
                // are ignored, so the bind still runs.
                try{ exchgService.HttpHeaders.Remove("X-AnchorMailbox");
                    exchgService.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                }
                catch { }
                // The folder itself is not used; the bind is only a probe, and success means the
                // impersonated access works.
                Folder rootfolder = Folder.Bind(exchgService, WellKnownFolderName.JunkEmail);

                return true;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation - not set for user: " + smtpAddress, ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Gets the connection settings in XML
        /// </summary>
        /// <returns>Object contains connection settings</returns>
        private object GetDBConnection(ref short dbType)
        {
            // Stays the empty string if reading the settings throws. Callers that cast it to a
            // connection type then fail and log.
            object connection = "";
            try
            {

                DatabaseSettings ds = new DatabaseSettings();
                short DBAuth = 0;
                // getLogFOlder also creates the folder when it is missing, so the settings path
                // below always points into a folder that exists.
                string logFolder = getLogFOlder();
                string dbServer = string.Empty;
                string dbName = string.Empty;
                string dbUser = string.Empty;

                // Example: if the data folder is D:\Data, the file read is D:\Data\<settings
                // folder>\ServerSettings.XML.
                string strPath = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");


                // Only the returned connection and dbType are used; DBAuth, dbServer, dbName and
                // dbUser are filled by ref and then discarded. The tenant name is passed along to
                // the settings reader.
                connection = ds.GetSqlServerSettingsFromXML(strPath, ref DBAuth, ref dbServer, ref dbName, ref dbUser, ref dbType, MailSuite.Support.Valuestore.TenantName);


            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDBConnection", ex.Message);
            }
            return connection;
        }

        /// <summary>
        /// Writes the rows of a table to the database
        /// </summary>
        /// <param name="connection">database connection object</param>
        /// <param name="SiteTabl">Contains the rows for writing</param>
        /// <param name="tabName">name of the destination table</param>
        private void WritetoDatabase(object connection, DataTable SiteTabl, string tabName)
        {



            // The rows are written either with SqlBulkCopy or as one INSERT per row, and the
            // choice is made from the connection's type name. A connection that matches none of
            // the three names writes nothing and raises no error.
            try
            {

                // Compares the lower-cased text of connection.ToString(). "sqlconnection" is not a
                // substring of "sqliteconnection", so a SQLite connection does not land in this
                // branch.
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {

                    SqlConnection sqlconn = (SqlConnection)connection;

                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlconn))
                    {

                        // Rows go in batches of 100; a timeout of 0 lets the copy run without a
                        // time limit.
                        bulkCopy.BatchSize = 100;
                        bulkCopy.BulkCopyTimeout = 0;
                        bulkCopy.DestinationTableName = tabName;

                        // No ColumnMappings are set, so SqlBulkCopy matches source and destination
                        // columns by position; SiteTabl's column order must match the destination
                        // table's.
                        bulkCopy.WriteToServer(SiteTabl);


                    }
                }
                else if (connection.ToString().ToLower().Contains("oledbconnection"))
                {

                    OleDbConnection oledbconn = (OleDbConnection)connection;

                    // Each row becomes its own INSERT statement. A row that fails is logged and
                    // skipped, and the rows after it are still tried, so the table can end up
                    // partly written.
                    foreach (DataRow row in SiteTabl.Rows)
                    {
                        try
                        {


                            StringBuilder fldList = new StringBuilder();
                            fldList.Append(string.Format("INSERT INTO [{0}] ", tabName));
                            fldList.Append("(");
                            foreach (DataColumn column in SiteTabl.Columns)
                            {
                                try
                                {
                                    fldList.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - I", ex.Message);
                                }
                            }

                            // Deletes the comma of the trailing ", " and leaves the space. For two
                            // columns the text goes "([A], [B], " then "([A], [B] " then "([A],
                            // [B] )".
                            fldList.Remove(fldList.Length - 2, 1);
                            fldList.Append(")");
                            fldList.Append(" VALUES (");
                            foreach (DataColumn column in SiteTabl.Columns)
                            {
                                string fieldval = row[column.ColumnName].ToString();
                                // An empty cell, or one holding the text "Null", is written as SQL
                                // NULL.
                                if (fieldval == "" || fieldval == "Null")
                                {
                                    fieldval = null;
                                }
                                // Called with the cell's string form, so string values arrive with
                                // single quotes already doubled, and dates arrive as "yyyy-MM-dd
                                // HH:mm:ss".
                                object convertedValue = ConvertValueToDbtype(fieldval, column.DataType.FullName);
                                if (fieldval != null)
                                {
                                    // Only Int32 values go in unquoted; every other type, numbers
                                    // included, is quoted, e.g. a Decimal 12.5 becomes '12.5' and
                                    // a Boolean true becomes 'True'.
                                    if (column.DataType.FullName != "System.Int32")
                                    {
                                        fldList.Append(string.Format("'{0}', ", convertedValue));
                                    }
                                    else
                                    {
                                        fldList.Append(string.Format("{0}, ", convertedValue));
                                    }
                                }
                                else
                                {
                                    // The bare word Null, unquoted, makes the database store a
                                    // real NULL rather than a string.
                                    fldList.Append(string.Format("{0}, ", "Null"));
                                }
                            }
                            fldList.Remove(fldList.Length - 2, 1);
                            string finalval = fldList.Append(")").ToString();

                            // Folds doubled brackets back to one, for table or column names that
                            // already carry brackets, e.g. tabName "[Mail]" becomes "[[Mail]]"
                            // above and then "[Mail]" here. The replace covers the whole
                            // statement, including values.
                            if (finalval.ToLower().Contains("[["))
                            {
                                finalval = finalval.Replace("[[", "[");
                            }
                            if (finalval.ToLower().Contains("]]"))
                            {
                                finalval = finalval.Replace("]]", "]");
                            }

                            // ExecuteNonQuery needs the connection to be open already; a closed
                            // one makes each row's insert throw and be logged.
                            OleDbCommand result = new OleDbCommand(finalval, oledbconn);
                            result.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - II", ex.Message);
                        }

                    }
                }
                else if (connection.ToString().ToLower().Contains("sqliteconnection"))
                {

                    // Builds the same per-row statements as the OLE DB branch, with the same
                    // quoting, NULL and bracket rules, and runs them on the SQLite connection.
                    SQLiteConnection sqliteConn = (SQLiteConnection)connection;


                    foreach (DataRow row in SiteTabl.Rows)
                    {
                        try
                        {


                            StringBuilder fldList = new StringBuilder();
                            fldList.Append(string.Format("INSERT INTO [{0}] ", tabName));
                            fldList.Append("(");
                            foreach (DataColumn column in SiteTabl.Columns)
                            {
                                try
                                {
                                    fldList.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - I", ex.Message);
                                }
                            }

                            fldList.Remove(fldList.Length - 2, 1);
                            fldList.Append(")");
                            fldList.Append(" VALUES (");
                            foreach (DataColumn column in SiteTabl.Columns)
                            {
                                string fieldval = row[column.ColumnName].ToString();
                                if (fieldval == "" || fieldval == "Null")
                                {
                                    fieldval = null;
                                }
                                object convertedValue = ConvertValueToDbtype(fieldval, column.DataType.FullName);
                                if (fieldval != null)
                                {
                                    if (column.DataType.FullName != "System.Int32")
                                    {
                                        fldList.Append(string.Format("'{0}', ", convertedValue));
                                    }
                                    else
                                    {
                                        fldList.Append(string.Format("{0}, ", convertedValue));
                                    }
                                }
                                else
                                {
                                    fldList.Append(string.Format("{0}, ", "Null"));
                                }
                            }
                            fldList.Remove(fldList.Length - 2, 1);
                            string finalval = fldList.Append(")").ToString();

                            if (finalval.ToLower().Contains("[["))
                            {
                                finalval = finalval.Replace("[[", "[");
                            }
                            if (finalval.ToLower().Contains("]]"))
                            {
                                finalval = finalval.Replace("]]", "]");
                            }

                            // Same rule as the OLE DB branch: the SQLite connection must already
                            // be open, or each row's insert fails and is logged.
                            SQLiteCommand result = new SQLiteCommand(finalval, sqliteConn);
                            result.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - II", ex.Message);
                        }

                    }



                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase - III", ex.Message);
            }
        }

        /// <summary>
        /// True when the system default proxy has a non-empty address. When it has no address,
        /// reading AbsoluteUri throws and the catch turns that into false.
        /// </summary>
        private bool getproxy()
        {
            bool result = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Turns a cell's text into a value for the named .NET type. For strings, single quotes are
        /// doubled first. A null input gives the matching Sql*Null value for most types. If parsing
        /// throws, the error is logged and the input, after quote-doubling, is returned unchanged.
        /// Some cases return typed values and others strings; callers here format both with {0}.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            object value;

            try
            {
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
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }
            // Default result. It is kept when a parse below throws, because the later changes to
            // fieldValue are made to separate strings.
            value = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    // Commas and dots are both stripped before parsing, e.g. "1,234" becomes 1234
                    // as an Int64.
                    case "System.Int64":
                        if (fieldValue == null)
                        {
                            value = SqlInt64.Null;
                            break;
                        }
                        if (fieldValue.ToString().Contains(","))
                        {
                            fieldValue = fieldValue.ToString().Replace(",", "");
                        }
                        if (fieldValue.ToString().Contains("."))
                        {
                            fieldValue = fieldValue.ToString().Replace(".", "");
                        }
                        value = Int64.Parse(fieldValue.ToString());
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            value = SqlBytes.Null;
                            break;
                        }
                        value = Encoding.ASCII.GetBytes(fieldValue.ToString());
                        value = fieldValue as byte[] ?? (byte[])value;
                        break;
                    // yes/no and 1/0, in any case, are mapped to true/false before Boolean.Parse,
                    // e.g. "Yes" gives true. Other text Boolean.Parse rejects throws and is
                    // logged.
                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            value = SqlBoolean.Null;
                            break;
                        }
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
                        value = Boolean.Parse(fieldValue.ToString());
                        break;
                    // Null leaves value null, not a Sql null type. Otherwise the text is read with
                    // invariant culture and returned as a string, e.g. "03/15/2021 14:05" becomes
                    // "2021-03-15 14:05:00".
                    case "System.DateTime":
                        if (fieldValue == null)
                        {

                            break;
                        }
                        value = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        value = string.Format("{0}", value);
                        break;
                    // The value goes through Convert.ToDateTime, so offset text is read as a
                    // DateTime and comes back in the same "yyyy-MM-dd HH:mm:ss" form as the
                    // DateTime case.
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            value = SqlDateTime.Null;
                            break;
                        }
                        value = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        value = string.Format("{0}", value);
                        break;
                    // Commas are dropped and the text is parsed with invariant culture, so
                    // "1,234.5" gives 1234.5m.
                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            value = SqlDecimal.Null;
                            break;
                        }
                        if (fieldValue.ToString().Contains(","))
                        {
                            fieldValue = fieldValue.ToString().Replace(",", "");
                        }
                        value = Decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        break;
                    // Same handling as Decimal: commas dropped, invariant culture, so "2,500.75"
                    // gives 2500.75.
                    case "System.Double":
                        if (fieldValue == null)
                        {
                            value = SqlDouble.Null;
                            break;
                        }
                        if (fieldValue.ToString().Contains(","))
                        {
                            fieldValue = fieldValue.ToString().Replace(",", "");
                        }
                        value = Double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        break;
                    // Same stripping as Int64; this is also the only type WritetoDatabase writes
                    // without quotes.
                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            value = SqlInt32.Null;
                            break;
                        }
                        if (fieldValue.ToString().Contains(","))
                        {
                            fieldValue = fieldValue.ToString().Replace(",", "");
                        }
                        if (fieldValue.ToString().Contains("."))
                        {
                            fieldValue = fieldValue.ToString().Replace(".", "");
                        }
                        value = Int32.Parse(fieldValue.ToString());
                        break;
                    // Parsed with the current culture rather than invariant, then returned as
                    // text.
                    case "System.Single":
                        if (fieldValue == null)
                        {
                            value = SqlSingle.Null;
                            break;
                        }
                        value = float.Parse(fieldValue.ToString());
                        value = string.Format("{0}", value);
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            value = SqlInt16.Null;
                            break;
                        }
                        if (fieldValue.ToString().Contains(","))
                        {
                            fieldValue = fieldValue.ToString().Replace(",", "");
                        }
                        if (fieldValue.ToString().Contains("."))
                        {
                            fieldValue = fieldValue.ToString().Replace(".", "");
                        }
                        value = Int16.Parse(fieldValue.ToString());
                        break;
                    // Null gives TimeSpan.Zero rather than a Sql null; other text is parsed and
                    // returned in TimeSpan's standard form, e.g. "1:30" becomes "01:30:00".
                    case "System.TimeSpan":
                        if (fieldValue == null)
                        {
                            value = TimeSpan.Zero;
                            break;
                        }
                        value = TimeSpan.Parse(fieldValue.ToString());
                        value = string.Format("{0}", value);
                        break;
                    // The number is parsed to check its 0–255 range and then returned as text.
                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            value = SqlByte.Null;
                            break;
                        }
                        value = Byte.Parse(fieldValue.ToString());
                        value = string.Format("{0}", value);
                        break;
                    // A parsed Guid is returned in its standard hyphenated lower-case form.
                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            value = SqlGuid.Null;
                            break;
                        }
                        value = Guid.Parse(fieldValue.ToString());
                        value = string.Format("{0}", value);

                        break;
                    // Any type not listed above is returned as its text, or as SqlString.Null for
                    // null.
                    default:
                        if (fieldValue == null)
                        {
                            value = SqlString.Null;
                        }
                        else
                        {
                            value = fieldValue;
                            value = string.Format("{0}", value);
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return value;
        }

        /// <summary>
        /// If table is already exists for the view data checks
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="connection">sqlserver connection object</param>
        /// <returns>either true if table is available otherwise false</returns>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType)
        {
            // Returns true only when the backend chosen by DBType has an open connection and the
            // name matches exactly. A null or closed connection, or any error, gives false.
            bool result = false;
            Object tblName = null;
            try
            {
                // Reads the OLE DB schema, counting only entries whose TABLE_TYPE is "TABLE", so
                // views and system tables do not match.
                if (DBType == 0)
                {
                    if (oledbconn != null)
                        if (oledbconn.State == ConnectionState.Open)
                        {
                            DataTable tblSchema = null;
                            tblSchema = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                            for (int i = 0; i < tblSchema.Rows.Count; i++)
                            {
                                if (tblSchema.Rows[i].ItemArray[tblSchema.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE" && tblSchema.Rows[i].ItemArray[tblSchema.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                                {
                                    result = true;
                                }
                            }

                        }
                }
                else if (DBType == 1)
                {
                    // Looks the name up in sys.tables. Quotes wraps it in single quotes; for an
                    // empty name Quotes returns nothing, the query is malformed, and the error is
                    // logged with a result of false.
                    if (connection != null)
                        if (connection.State == ConnectionState.Open)
                        {
                            SqlCommand mysqlcmd = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=" + Quotes(TableName), connection);
                            tblName = mysqlcmd.ExecuteScalar();
                            mysqlcmd.Dispose();
                            // CompareTo is a case-sensitive string comparison, so the name stored
                            // must match TableName exactly.
                            if (tblName != null && TableName.CompareTo(tblName) == 0)
                            {
                                result = true;
                            }
                        }
                }
                else if (sqliteConn != null)
                {
                    if (sqliteConn.State == ConnectionState.Open)
                    {
                        SQLiteCommand mycmd = new SQLiteCommand(string.Format("SELECT name FROM sqlite_master WHERE type = 'table' and name = {0} ORDER BY 1", MailSuite.Support.Common.Quotes(TableName)), sqliteConn);
                        tblName = mycmd.ExecuteScalar();
                        mycmd.Dispose();
                        if (tblName != null && TableName.CompareTo(tblName) == 0)
                        {
                            result = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("SitePermissionUsrCtrl", "DoesTableExistsInDatabase()", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Accepts a server certificate when there are no policy errors, or when the only error is
        /// a chain problem and every chain status is NoError. Any self-signed certificate with an
        /// untrusted root is rejected.
        /// </summary>
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are not trusted.
                            return false;
                        }
                        else
                        {
                            if (status.Status != X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, no errors were reported in the certificate chain,
                // so return true.
                return true;
            }
            // Any other policy error, such as a host-name mismatch, alone or together with chain
            // errors, rejects the certificate.
            return false;
        }

        /// <summary>
        /// When a default proxy address exists, gives it the logged-on user's network credentials
        /// and installs a copy as the process-wide WebRequest.DefaultWebProxy. The default proxy
        /// object is returned either way.
        /// </summary>
        static WebProxy setProxy()
        {
            WebProxy proxyObject = WebProxy.GetDefaultProxy();
            if (proxyObject.Address != null)
            {
                proxyObject.Credentials = CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy = new WebProxy(proxyObject.Address, proxyObject.BypassProxyOnLocal, proxyObject.BypassList, proxyObject.Credentials);
            }

            return proxyObject;
        }

        /// <summary>
        /// Finds the data folder. It comes from the Location child of an AppdataFolder element in
        /// settings.xml under the common application-data config folder, or from a folder under
        /// Common Documents when that file is missing. The folder is created if absent, and an
        /// empty string comes back after a logged error.
        /// </summary>
        public static string getLogFOlder()
        {
            string result = string.Empty;
            try
            {
                string ConfigLogs = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");

                // The config folder is created even though only the settings file inside it is
                // read.
                if (!Directory.Exists(ConfigLogs))
                {
                    Directory.CreateDirectory(ConfigLogs);
                }

                string ConfigLogsPath = string.Format("{0}\\settings.xml", ConfigLogs);
                if (!File.Exists(ConfigLogsPath))
                {
                    result = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument config = XDocument.Load(ConfigLogsPath);
                    // With several AppdataFolder elements, the last one's Location wins. An
                    // element without Location throws on .Value, and that error is logged.
                    foreach (XElement el in config.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            result = el.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }

                }
                // If settings.xml has no usable Location, result is empty; CreateDirectory("")
                // throws and the outer catch logs it.
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Wraps text as a SQL string literal, doubling embedded quotes, e.g. it's becomes 'it''s'.
        /// Null or empty input returns an empty string with no quotes.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (!string.IsNullOrEmpty(varData))
                return "'" + varData.Replace("'", "''") + "'";
            else
                return "";
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, e.g. "0AFF" gives {0x0A, 0xFF}. An
        /// odd-length string throws on its last single digit.
        /// </summary>
        private static byte[] HexStringToByteArray(String HexString)
        {
            byte[] bytes = new byte[HexString.Length / 2];
            for (int i = 0; i < HexString.Length; i += 2)
                bytes[i / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
            return bytes;
        }

       /// <summary>
       /// Builds one column per public property of T, with nullable types unwrapped, and copies
       /// each item into a row, turning null values into DBNull. It then renames Key and Value, so
       /// T is expected to have both, as KeyValuePair does. Without them the rename throws, the
       /// error is logged, and the table comes back filled but with its columns not renamed.
       /// </summary>
       public DataTable ConvertToDataTable<T>(IList<T> data)
        {
            DataTable dtable = new DataTable();
            try {

                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
                foreach (PropertyDescriptor property in props)
                {
                    dtable.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                }
                foreach (T item in data)
                {
                    DataRow row = dtable.NewRow();
                    foreach (PropertyDescriptor property in props)
                    {
                        row[property.Name] = property.GetValue(item) ?? DBNull.Value;
                    }
                    dtable.Rows.Add(row);
                }

                // The renamed columns Name and ObjectID are what later lookups on this table use.
                dtable.Columns["Key"].ColumnName = "Name";
                dtable.Columns["Value"].ColumnName = "ObjectID";

                // Marks every row Unchanged, so the new rows do not show as pending inserts to an
                // adapter.
                dtable.AcceptChanges();

            } catch (Exception ex) {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertToDataTable", ex.Message);
            }

            return dtable;
        }
    }
}
