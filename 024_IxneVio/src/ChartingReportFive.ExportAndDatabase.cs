/*
 * Backs a chart report control with three kinds of helpers. One group turns a list into a
 * DataTable. Another group exports or e-mails copies of the displayed and cached tables, each cut
 * down to the columns the user kept. The last group probes and formats data for OleDb, SQL Server
 * and SQLite stores. The export and e-mail handlers share the fields displayTable, cachedTable,
 * selectedColumns, secondaryKeptColumns, isMailboxReport and reportTitle, and only read them,
 * working on copies. Most methods catch every exception, write it to the error log and return
 * whatever value they had built so far.
 */
namespace IxneVio
{
    #region Namespaces
    using LicenseManager;
    using MailSuite.Support;
    using SPOnlineReporter;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Data.SQLite;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;
    using System.Net.Security;
    using MailArchiver;
    using ManagerbyRules;
    using MailboxPermission;
    using ExportFileDlg = O365Planning.Common.ExportFileDlg;

    #endregion

    #region Charting
    /// <summary>
    /// Interaction logic for ChartingReportFive.xaml
    /// </summary>
    public partial class ChartingReportFive : UserControl
    {
        #region  SharePoint Dashboard Export methods
        /// <summary>
        /// Builds one column per public property of T and one row per list item. It then renames
        /// the Key and Value columns to Name and ObjectID. For example, a list of
        /// KeyValuePair&lt;string,string&gt; gives columns Name and ObjectID.
        /// </summary>
        public DataTable ConvertToDataTable<T>(IList<T> data)
        {
            DataTable table = new DataTable();
            try
            {
                PropertyDescriptorCollection props =
                    TypeDescriptor.GetProperties(typeof(T));
                foreach (PropertyDescriptor prop in props)
                {
                    // DataColumn does not accept Nullable<T> as a column type, so a property of
                    // type int? becomes an int column.
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }
                foreach (T item in data)
                {
                    DataRow row = table.NewRow();
                    foreach (PropertyDescriptor prop in props)
                    {
                        // A null property value is stored as DBNull.Value, because DataRow cells
                        // do not hold a plain null.
                        row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                    }
                    table.Rows.Add(row);
                }
                // The rename needs T to expose properties called Key and Value. If either is
                // absent, the indexer returns null, the call throws, the exception is logged, and
                // the table is returned with its original column names.
                table.Columns["Key"].ColumnName = "Name";
                table.Columns["Value"].ColumnName = "ObjectID";
                // Marks all added rows as Unchanged so that later consumers see no pending edits.
                table.AcceptChanges();
            }
            catch (Exception ex)
            {
                // A null list also ends here: the table keeps whatever columns were already added
                // and has no rows.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ConvertToDataTable", ex.Message);
            }
            return table;
        }

        #region Export Methods

        //start of export button
        private void OnExportClick(object sender, RoutedEventArgs e)
        {

            List<string> lstDelColumn = new List<string>();
            List<string> lstSecDelColumn = new List<string>();

            DataTable MainDatatable = new DataTable();
            DataTable SecondaryDatatable = new DataTable();

            // The handler works on copies, so removing columns below never changes displayTable or
            // cachedTable, which the control keeps showing.
            if (displayTable != null)
            {
                MainDatatable = displayTable.Copy();
            }
            if (cachedTable != null)
            {
                SecondaryDatatable = cachedTable.Copy();
            }

            string iconFile = string.Empty;
            string logpath = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";

            try
            {
                iconFile = Product.CurrentPath(ref iconFile);
                // The relative log path is passed through Product.CurrentPath, and its result
                // replaces the relative value before any dialog is given it.
                logpath = MailSuite.Support.Product.CurrentPath(ref logpath);

                // An empty selectedColumns list means no choice was made, so every column is kept.
                // Otherwise each column whose name is not in the list is collected and then
                // removed in one call.
                if (selectedColumns.Count > 0)
                {
                    foreach (DataColumn col in MainDatatable.Columns)
                    {
                        if (!selectedColumns.Contains(col.ToString()))
                        {
                            lstDelColumn.Add(col.ToString());
                        }
                    }
                    MainDatatable.Columns.RemoveColumns(lstDelColumn.ToArray());
                }

                // Applies the same trimming rule to the secondary table, using
                // secondaryKeptColumns.
                if (secondaryKeptColumns.Count > 0)
                {
                    foreach (DataColumn col in SecondaryDatatable.Columns)
                    {
                        if (!secondaryKeptColumns.Contains(col.ToString()))
                        {
                            lstSecDelColumn.Add(col.ToString());
                        }
                    }
                    SecondaryDatatable.Columns.RemoveColumns(lstSecDelColumn.ToArray());
                }

                // Non-mailbox reports go to the grid export dialog with both tables. Mailbox
                // reports go through a file dialog and export only the primary table.
                if (!isMailboxReport)
                {
                    ExportGridDlg chartFiveExp = new ExportGridDlg(MainDatatable, SecondaryDatatable, null, reportTitle, pendingStatus, logpath);
                    // ControlAccessStart is called before ShowDialog, so the dialog is set up
                    // before it becomes modal. Setting Owner keeps it on top of this control's
                    // window.
                    chartFiveExp.ControlAccessStart();
                    chartFiveExp.Owner = Window.GetWindow(this);
                    chartFiveExp.ShowDialog();

                }
                else
                {
                    // Only the part of the title before the first '@' is used as the file name.
                    // For example, "Usage@2" gives "Usage", and a title without '@' is used whole.
                    ExportFileDlg exportFile = new ExportFileDlg(reportTitle.Split('@')[0], logpath);
                    if (exportFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        bool isTrial;
                        // The export is flagged as trial for every evaluation type except
                        // InternalBuild.
                        if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.InternalBuild)
                            isTrial = false;
                        else
                            isTrial = true;
                        // The export runs only when a folder was chosen, and it overwrites an
                        // existing file at that path.
                        if (!string.IsNullOrEmpty(exportFile.folderPathValue))
                        {
                            ExportExchg exportExcel = new ExportExchg();
                            exportExcel.ExporttoLocal(MainDatatable, exportFile.filePath, OverwriteCondition.overwrite, reportTitle, isTrial, null, "");
                        }
                        // Success is judged only by whether the target file exists afterwards. If
                        // no folder was chosen, the message therefore depends on a file that may
                        // already have been there.
                        if (File.Exists(exportFile.filePath))
                        {
                            MessageBox.Show("Report  '" + reportTitle.Split('@')[0] + "'  Exported Successfully", "Summary", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("Operation un-Successful. \n Check the log files for details.", "Summary", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from this handler are logged under the name btnExport_Click.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnExport_Click", ex.Message);
            }
        }
        //end of export button


        //start of e_mail button
        private void OnEmailClick(object sender, RoutedEventArgs e)
        {
            List<string> lstDelColumn = new List<string>();
            List<string> lstSecDelColumn = new List<string>();

            DataTable dt = new DataTable();
            DataTable dt1 = new DataTable();

            // Copies keep the shared tables intact while columns are dropped. DataTable.Copy also
            // returns a table that belongs to no DataSet, so it can be added to ds below.
            if (displayTable != null)
            {
                dt = displayTable.Copy();
            }
            if (cachedTable != null)
            {
                dt1 = cachedTable.Copy();
            }
            try
            {
                // Same trimming rule as in the export handler: an empty selection keeps all
                // columns.
                if (selectedColumns.Count > 0)
                {
                    foreach (DataColumn col in dt.Columns)
                    {
                        if (!selectedColumns.Contains(col.ToString()))
                        {
                            lstDelColumn.Add(col.ToString());
                        }
                    }
                    dt.Columns.RemoveColumns(lstDelColumn.ToArray());
                }

                if (secondaryKeptColumns.Count > 0)
                {
                    foreach (DataColumn col in dt1.Columns)
                    {
                        if (!secondaryKeptColumns.Contains(col.ToString()))
                        {
                            lstSecDelColumn.Add(col.ToString());
                        }
                    }
                    dt1.Columns.RemoveColumns(lstSecDelColumn.ToArray());
                }

                // The primary table is always sent. The secondary table is added only when it has
                // rows, so an empty cached table does not appear in the mail.
                DataSet ds = new DataSet();
                ds.Tables.Add(dt);
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    ds.Tables.Add(dt1);
                }
                {
                    if (!isMailboxReport)
                    {
                        // The trailing true and the call to MailControlAccess configure the
                        // dashboard mail dialog before it is shown modally over this control's
                        // window.
                        DashboardSendMail sendMail = new DashboardSendMail(ds, null, reportTitle, pendingStatus, true);
                        sendMail.MailControlAccess();
                        sendMail.Owner = Window.GetWindow(this);
                        sendMail.ShowDialog();
                    }
                    else
                    {
                        // The mailbox path sends only the primary table, titled by the text before
                        // the first '@', and it disposes the form once the dialog closes.
                        FrmE_Mail sendMail = new FrmE_Mail(dt, reportTitle.Split('@')[0], "");
                        sendMail.ShowDialog();
                        sendMail.Dispose();
                        sendMail = null;
                    }
                    // Removing the tables detaches the copies from ds, which is discarded after
                    // this point. The same row-count test decides whether the secondary table is
                    // removed, matching how it was added.
                    ds.Tables.Remove(dt);
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        ds.Tables.Remove(dt1);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from this handler are logged under the name btnEmail_Click.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnEmail_Click", ex.Message);
            }
        }
        //end of e_mail button
        #endregion  
        #endregion

        #region  DB Connection additional methods

        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType)
        {
            // Reports whether TableName exists in the store selected by DBType: 0 means OleDb, 1
            // means SQL Server, and any other value means SQLite. Only the connection matching
            // DBType is used. A null or unopened connection, or any exception, gives false.
            bool result = false;
            SqlCommand sqlcmd = null;
            SQLiteCommand sqlliteCmd = null;
            object tablename = null;
            try
            {
                if (DBType == 0)
                {
                    if (oledbconn != null)
                    {
                        if (oledbconn.State == System.Data.ConnectionState.Open)
                        {
                            DataTable tbls = null;

                            // For OleDb, the provider's table schema is read and each row is
                            // scanned. Views and system tables are skipped because TABLE_TYPE must
                            // be exactly "TABLE".
                            tbls = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                            for (int i = 0; i < tbls.Rows.Count; i++)
                            {
                                if (tbls.Rows[i].ItemArray[tbls.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE")
                                {
                                    // The comparison is ordinal and case-sensitive, and the loop
                                    // continues after a match, so the last matching row leaves
                                    // result true.
                                    if (tbls.Rows[i].ItemArray[tbls.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                                    {
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null)
                    {
                        if (connection.State == System.Data.ConnectionState.Open)
                        {
                            // The name is passed as a parameter rather than joined into the SQL
                            // text. ExecuteScalar returns the first name found, or null when no
                            // row matches.
                            sqlcmd = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=@name", connection);
                            sqlcmd.Parameters.AddWithValue("@name", TableName);
                            tablename = sqlcmd.ExecuteScalar();
                            sqlcmd.Dispose();
                            if (tablename != null)
                            {
                                // string.CompareTo is case-sensitive. If the server's collation
                                // matches "orders" to a table named "Orders", the returned name
                                // differs in case and the result stays false.
                                if (TableName.CompareTo(tablename) == 0)
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (sqliteConn != null)
                    {
                        if (sqliteConn.State == System.Data.ConnectionState.Open)
                        {
                            // SQLite keeps its schema in sqlite_master. Restricting type to
                            // 'table' excludes indexes, views and triggers of the same name.
                            string strsql = "SELECT name FROM sqlite_master WHERE type = 'table' and name = @name ORDER BY 1";
                            sqlliteCmd = new SQLiteCommand(strsql, sqliteConn);
                            sqlliteCmd.Parameters.AddWithValue("@name", TableName);
                            tablename = sqlliteCmd.ExecuteScalar();
                            sqlliteCmd.Dispose();
                            if (tablename != null)
                            {
                                if (TableName.CompareTo(tablename) == 0)
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportFive", "DoesTableExistsInDatabase()", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Turns a cell value into a form for storage, chosen by the .NET type name in dataType. A
        /// null value becomes the default (null) SqlTypes value of the matching kind, except for
        /// TimeSpan, which becomes TimeSpan.Zero. Several branches parse the value and then return
        /// it as text.
        /// </summary>
        private object ConvertValueToDbType(object colData, string dataType)
        {
            try
            {
                // Only for System.String, single quotes are doubled for SQL literals. For example,
                // it's becomes it''s. Other types are not escaped.
                if (colData != null && dataType == "System.String")
                {
                    if (colData.ToString().Contains("'"))
                    {
                        colData = colData.ToString().Replace("'", "''");
                    }
                }
            }
            catch (Exception e)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", e.Message);
            }
            // This value is what a failed parse returns. For example, "abc" under System.Int64
            // throws in long.Parse, is logged, and "abc" comes back unchanged.
            object convertedValue = colData;
            try
            {
                switch (dataType)
                {
                    case "System.Int64":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlInt64();                               
                        }
                        else
                        {
                            // Both commas and dots are stripped before parsing. "1,234" gives
                            // 1234, but "12.5" becomes "125" and gives 125, not 12.
                            if (colData.ToString().Contains(","))
                            {
                                colData = colData.ToString().Replace(",", "");
                            }
                            if (colData.ToString().Contains("."))
                            {
                                colData = colData.ToString().Replace(".", "");
                            }
                            convertedValue = long.Parse(colData.ToString());
                        }
                        break;

                    case "System.Byte[]":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlBytes();
                        }
                        else
                        {
                            convertedValue = System.Text.Encoding.ASCII.GetBytes(colData.ToString());
                            // A value that is already a byte array is returned as it is. Any other
                            // value becomes the ASCII bytes of its text.
                            convertedValue = colData as byte[] ?? (byte[])convertedValue;
                        }
                        break;

                    case "System.Boolean":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlBoolean();
                        }
                        else
                        {
                            // The checks are case-insensitive: yes and 1 map to true, and no and 0
                            // map to false. Any other text must be accepted by bool.Parse, such as
                            // "True", or the branch throws and the value comes back unchanged.
                            if (colData.ToString().ToLower() == "yes")
                            {
                                colData = "true";
                            }
                            if (colData.ToString().ToLower() == "no")
                            {
                                colData = "false";
                            }

                            if (colData.ToString().ToLower() == "1")
                            {
                                colData = "true";
                            }
                            if (colData.ToString().ToLower() == "0")
                            {
                                colData = "false";
                            }
                            convertedValue = bool.Parse(colData.ToString());
                        }
                        break;

                    case "System.DateTime":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlDateTime();
                        }
                        else
                        {

                            // Parsed with the invariant culture and returned as the string
                            // "yyyy-MM-dd HH:mm:ss", so fractions of a second and any offset are
                            // dropped. For example, 5 March 2021 14:07:09.500 gives "2021-03-05
                            // 14:07:09".
                            DateTime myDateTime = Convert.ToDateTime(colData, System.Globalization.CultureInfo.InvariantCulture);
                            convertedValue = myDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.DateTimeOffset":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlDateTime();
                        }
                        else
                        {
                            DateTime myDateTime = Convert.ToDateTime(colData, System.Globalization.CultureInfo.InvariantCulture);
                            convertedValue = myDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.Decimal":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlDecimal();
                        }
                        else
                        {
                            // Only commas are stripped, and parsing uses the invariant culture, so
                            // the dot stays the decimal point: "1,234.5" gives 1234.5.
                            if (colData.ToString().Contains(","))
                            {
                                colData = colData.ToString().Replace(",", "");
                            }
                            convertedValue = decimal.Parse(colData.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlDouble();
                        }
                        else
                        {
                            if (colData.ToString().Contains(","))
                            {
                                colData = colData.ToString().Replace(",", "");
                            }
                            convertedValue = double.Parse(colData.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Int32":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlInt32();
                        }
                        else
                        {
                            if (colData.ToString().Contains(","))
                            {
                                colData = colData.ToString().Replace(",", "");
                            }
                            if (colData.ToString().Contains("."))
                            {
                                colData = colData.ToString().Replace(".", "");
                            }
                            // Uses the same comma and dot stripping as Int64. Parsing uses the
                            // current culture, and a value outside the Int32 range throws and is
                            // returned unchanged.
                            convertedValue = int.Parse(colData.ToString());
                        }
                        break;

                    case "System.Single":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlSingle();
                        }
                        else
                        {
                            // Parsing uses the current culture. The parsed number is turned back
                            // into text, so the result is a normalized string, not a float.
                            convertedValue = float.Parse(colData.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.Int16":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlInt16();
                        }
                        else
                        {
                            if (colData.ToString().Contains(","))
                            {
                                colData = colData.ToString().Replace(",", "");
                            }
                            if (colData.ToString().Contains("."))
                            {
                                colData = colData.ToString().Replace(".", "");
                            }
                            convertedValue = short.Parse(colData.ToString());
                        }
                        break;

                    case "System.TimeSpan":
                        if (colData == null)
                        {
                            convertedValue = new TimeSpan();
                        }
                        else
                        {
                            // Parsing rejects malformed text. The result is the TimeSpan's
                            // standard text form, so "1:2:3" becomes "01:02:03".
                            convertedValue = TimeSpan.Parse(colData.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.Byte":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlByte();
                        }
                        else
                        {
                            convertedValue = byte.Parse(colData.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.Guid":
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlGuid();
                        }
                        else
                        {
                            // Parsing checks the format, and the value is returned in the standard
                            // lowercase hyphenated form.
                            convertedValue = Guid.Parse(colData.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    // System.String and any unlisted type name end up here. Their text form,
                    // already quote-escaped in the string case, is returned.
                    default:
                        if (colData == null)
                        {
                            convertedValue = new System.Data.SqlTypes.SqlString();
                        }
                        else
                        {
                            convertedValue = colData;
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return convertedValue;
        }


        /// <summary>
        /// Has the RemoteCertificateValidationCallback signature. It accepts an error-free
        /// certificate, and it accepts one whose only reported problem class is chain errors when
        /// every chain status entry is NoError. Errors that include no chain errors, such as a name
        /// mismatch alone, lead to false.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (error == SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((error & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        // Self-signed is detected by Subject equalling Issuer. Statuses are
                        // checked in order, and the first non-NoError entry decides the result.
                        if ((cert.Subject == cert.Issuer) && (status.Status == X509ChainStatusFlags.UntrustedRoot))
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
            else
            {
                // In all other cases, return false.
                return false;
            }
        }

        /// <summary>
        /// Reads the system default proxy. When it has an address, it attaches the current user's
        /// network credentials and installs a new WebProxy with the same address, bypass settings
        /// and credentials as the process-wide default for WebRequest. The detected proxy is
        /// returned either way, and WebRequest.DefaultWebProxy is left unchanged when it has no
        /// address.
        /// </summary>
        private static System.Net.WebProxy ConfigureDefaultProxy()
        {
            WebProxy proxy = System.Net.WebProxy.GetDefaultProxy();
            if (proxy.Address != null)
            {
                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                System.Net.WebRequest.DefaultWebProxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
            }
            return proxy;
        }
        #endregion

        #region log file folder locations
        public static string getLogFOlder()
        {
            string folderLocation = string.Empty;
            try
            {

                // Builds a fixed Config path under CommonApplicationData and creates that folder
                // if needed, so a settings.xml can later be placed there.
                string appDataFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!Directory.Exists(appDataFolder))
                    Directory.CreateDirectory(appDataFolder);

                string settingsFile = string.Format("{0}\\settings.xml", appDataFolder);
                // With no settings file, the log folder is the suite's folder under Common
                // Documents.
                if (!File.Exists(settingsFile))
                {
                    folderLocation = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xdoc = XDocument.Load(settingsFile);
                    // Each AppdataFolder element overwrites folderLocation, so the last one with a
                    // Location child wins. An element without Location throws inside the inner
                    // try, is logged, and keeps the previous value.
                    IEnumerable<XElement> primaryEvalSites = xdoc.Descendants("AppdataFolder");
                    foreach (XElement alternateEvalSite in primaryEvalSites)
                    {
                        try
                        {
                            folderLocation = alternateEvalSite.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // If the settings file has no usable Location, folderLocation is empty.
                // CreateDirectory then throws on the empty path, the error is logged, and an empty
                // string is returned.
                if (!Directory.Exists(folderLocation))
                    Directory.CreateDirectory(folderLocation);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return folderLocation;
        }
        #endregion

        #region add single quote in SQLite DB Table
        /// <summary>
        /// Wraps text as a SQL string literal with inner quotes doubled, so it's becomes 'it''s'.
        /// Null or empty input returns an empty string, not two quote marks.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (!string.IsNullOrEmpty(varData))
                return "'" + varData.Replace("'", "''") + "'";
            else
                return "";
        }
        #endregion

        #region Reports
        /// <summary>
        /// Returns txtDateTime from the static chartFive reference, so it gives whatever that
        /// instance last stored there. A null chartFive throws here.
        /// </summary>
        public static string dateTransfer()
        {
            return chartFive.txtDateTime;
        }
        #endregion
    }
    #endregion
}
