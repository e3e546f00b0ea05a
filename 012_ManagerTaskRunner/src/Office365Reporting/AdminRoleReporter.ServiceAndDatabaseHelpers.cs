/*
 * Helpers for the report runner. They cover TLS certificate checks and default proxy setup, and
 * they check whether a table exists through OLE DB, SQL Server or SQLite. They convert text or
 * objects into database-ready values by CLR type name, find the log folder from a settings XML
 * file, and hand finished report tables to email or local export. They also decode hex and collect
 * Exchange folders recursively. Several methods catch exceptions, write the message through
 * ActiveErrorLogWriter and return a default or partial result instead of throwing, so callers must
 * check the results rather than rely on exceptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;
using IxneVio;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;
using FolderView = Microsoft.Exchange.WebServices.Data.FolderView;

namespace Office365Reporting
{
    internal partial class AdminRoleReporter
    {
        private string statusMessage = string.Empty;
        private string defaultSettingsPath = string.Empty;
        private string reportTitle = string.Empty;
        private string mailboxName = string.Empty;
        private DataTable reportTable = new DataTable();
        private string logSource = "ManagerDashboard";
        /// <summary>
        /// Unit names in ascending order, from bytes at index 0 up to YB at index 8.
        /// </summary>
        private string[] sizeUnits = new string[] { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        /// <summary>
        /// Public and static, so every instance and any outside reader share one status string,
        /// which starts as "Processing...".
        /// </summary>
        public static string strScheduler = "Processing...";

        /// <summary>
        /// Has the RemoteCertificateValidationCallback signature. It returns true when there are no
        /// policy errors. When the error value is exactly RemoteCertificateChainErrors, it accepts
        /// only if every chain status is NoError. Any other value returns false.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // This is an equality test, not a flag test. If a name mismatch is reported together
            // with chain errors, this branch is skipped and the final return false applies.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                if (certificate == null || chain == null || chain.ChainStatus == null)
                {
                    return false;
                }

                // An empty ChainStatus array never enters the loop, so the method reaches return
                // true.
                foreach (X509ChainStatus status in chain.ChainStatus)
                {
                    // A self-signed certificate with an untrusted root is not trusted
                    if (certificate.Subject == certificate.Issuer && status.Status == X509ChainStatusFlags.UntrustedRoot)
                    {
                        return false;
                    }

                    // Any status other than NoError rejects the certificate. For example, statuses
                    // [NoError, RevocationStatusUnknown] return false at the second entry.
                    if (status.Status != X509ChainStatusFlags.NoError)
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Instance-method form of the same callback; it passes its arguments through unchanged and
        /// returns the static result.
        /// </summary>
        private bool AcceptAnyCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return ValidateServerCertificate(sender, certificate, chain, sslPolicyErrors);
        }

        /// <summary>
        /// Reads the system default proxy. When it has an address, the method gives it the default
        /// network credentials and installs a copy with the same address, bypass settings and
        /// credentials as the process-wide WebRequest.DefaultWebProxy. With no address, no global
        /// state changes. In both cases the object read from the system is returned.
        /// </summary>
        private static WebProxy ConfigureDefaultProxy()
        {
            WebProxy proxy = WebProxy.GetDefaultProxy();
            if (proxy.Address != null)
            {
                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
            }
            return proxy;
        }

        /// <summary>
        /// DBType selects the provider: 0 reads the OLE DB table schema, 1 queries SYS.TABLES on
        /// SQL Server, 2 queries sqlite_master. Any other value returns false. Only the connection
        /// that matches DBType is used, and it must already be open; otherwise the result is false
        /// and no query runs. Errors are logged and also give false.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            bool tableExists = false;
            object result = null;
            try
            {
                if (DBType == 0)
                {
                    if (oledbconn != null && oledbconn.State == ConnectionState.Open)
                    {
                        // The schema table lists tables, views and system tables together, so each
                        // row is filtered by its TABLE_TYPE column below.
                        DataTable schema = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int rowIndex = 0; rowIndex < schema.Rows.Count; rowIndex++)
                        {
                            object[] values = schema.Rows[rowIndex].ItemArray;
                            // Only rows typed exactly TABLE count, and == compares names ordinally
                            // and case-sensitively. The loop keeps scanning after a match, which
                            // leaves the result unchanged.
                            if (values[schema.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE"
                                && values[schema.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                            {
                                tableExists = true;
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        using (SqlCommand command = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=@name", connection))
                        {
                            // A null name is sent as DBNull. Comparing a column with NULL matches
                            // no row, so ExecuteScalar returns null and the result stays false.
                            command.Parameters.AddWithValue("@name", (object)TableName ?? DBNull.Value);
                            result = command.ExecuteScalar();
                        }
                        // ExecuteScalar gives the first column of the first row, or null if there
                        // are no rows. CompareTo then needs an exact, case-sensitive match. For
                        // example, if the server collation returns the stored name Users for the
                        // argument users, this is not counted as existing.
                        if (result != null && TableName.CompareTo(result) == 0)
                        {
                            tableExists = true;
                        }
                    }
                }
                else if (DBType == 2 && liteConn != null && liteConn.State == ConnectionState.Open)
                {
                    // Only the first row matters because ExecuteScalar reads just that one; ORDER
                    // BY 1 sorts on the name column.
                    using (SQLiteCommand command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' and name = @name ORDER BY 1", liteConn))
                    {
                        command.Parameters.AddWithValue("@name", (object)TableName ?? DBNull.Value);
                        result = command.ExecuteScalar();
                    }
                    if (result != null && TableName.CompareTo(result) == 0)
                    {
                        tableExists = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "DoesTableExistsInDatabase", ex.Message);
            }
            return tableExists;
        }

        /// <summary>
        /// Makes a SQL string literal by doubling each single quote and wrapping the result in
        /// quotes, so O'Brien becomes 'O''Brien'. Null or empty input returns an empty string with
        /// no quotes at all.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (string.IsNullOrEmpty(varData))
            {
                return "";
            }
            return "'" + varData.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Maps yes or 1 to true and no or 0 to false, ignoring case through ToLower. Other text is
        /// returned unchanged, so bool.Parse either accepts True or False or throws. Both callers
        /// check for null before calling.
        /// </summary>
        private static string NormalizeBooleanText(string text)
        {
            string lower = text.ToLower();
            if (lower == "yes" || lower == "1")
            {
                return "true";
            }
            if (lower == "no" || lower == "0")
            {
                return "false";
            }
            return text;
        }

        /// <summary>
        /// Converts text into a value for a column of the given CLR type name. Null input gives the
        /// matching SqlTypes Null for most types, TimeSpan.Zero for TimeSpan, and stays null for
        /// DateTime. Numeric types come back parsed. Byte[], TimeSpan, Byte, Guid and the default
        /// case come back as text wrapped in single quotes for use inside SQL text.
        /// </summary>
        private object ConvertStringToDbValue(string value, string typeName)
        {
            object dbValue = value;
            try
            {
                switch (typeName)
                {
                    case "System.Int64":
                        if (value == null)
                            dbValue = SqlInt64.Null;
                        else
                            dbValue = long.Parse(value.Replace(",", "").Replace(".", ""));
                        break;
                    case "System.Byte[]":
                        if (value == null)
                            dbValue = SqlBytes.Null;
                        else
                            dbValue = string.Format("'{0}'", BitConverter.ToString(Encoding.ASCII.GetBytes(value)).Replace("-", ""));
                        break;
                    case "System.Boolean":
                        if (value == null)
                            dbValue = SqlBoolean.Null;
                        else
                            dbValue = bool.Parse(NormalizeBooleanText(value));
                        break;
                    case "System.DateTime":
                        if (value != null)
                            dbValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                    case "System.DateTimeOffset":
                        if (value == null)
                            dbValue = SqlDateTime.Null;
                        else
                            dbValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                    case "System.Decimal":
                        if (value == null)
                            dbValue = SqlDecimal.Null;
                        else
                            dbValue = decimal.Parse(value.Replace(",", ""), CultureInfo.InvariantCulture);
                        break;
                    case "System.Double":
                        if (value == null)
                            dbValue = SqlDouble.Null;
                        else
                            dbValue = double.Parse(value.Replace(",", ""), CultureInfo.InvariantCulture);
                        break;
                    case "System.Int32":
                        if (value == null)
                            dbValue = SqlInt32.Null;
                        else
                            dbValue = int.Parse(value.Replace(",", "").Replace(".", ""));
                        break;
                    case "System.Single":
                        if (value == null)
                            dbValue = SqlSingle.Null;
                        else
                            dbValue = string.Format("{0}", float.Parse(value));
                        break;
                    case "System.Int16":
                        if (value == null)
                            dbValue = SqlInt16.Null;
                        else
                            dbValue = short.Parse(value.Replace(",", "").Replace(".", ""));
                        break;
                    case "System.TimeSpan":
                        if (value == null)
                            dbValue = TimeSpan.Zero;
                        else
                            dbValue = string.Format("'{0}'", TimeSpan.Parse(value));
                        break;
                    case "System.Byte":
                        if (value == null)
                            dbValue = SqlByte.Null;
                        else
                            dbValue = string.Format("'{0}'", byte.Parse(value));
                        break;
                    case "System.Guid":
                        if (value == null)
                            dbValue = SqlGuid.Null;
                        else
                            dbValue = string.Format("'{0}'", Guid.Parse(value));
                        break;
                    default:
                        if (value == null)
                            dbValue = SqlString.Null;
                        else
                            dbValue = string.Format("'{0}'", value);
                        break;
                }
            }
            catch (Exception ex)
            {
                // After a parse failure, dbValue still holds the original input, so the caller
                // gets the raw text instead of an exception.
                ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return dbValue;
        }

        /// <summary>
        /// Same switch as ConvertStringToDbValue but for object input, with some differences.
        /// Strings get their single quotes doubled first, and results are not wrapped in quotes.
        /// Byte[] passes an existing array through or ASCII-encodes text. DateTime falls back to
        /// the current culture. Null gives a SqlTypes Null for every listed type except TimeSpan,
        /// which gives Zero.
        /// </summary>
        private object ConvertObjectToDbValue(object value, string typeName)
        {
            try
            {
                // Runs before the switch so that the default branch returns escaped text, for
                // example it's becomes it''s. It also means a failed conversion later returns the
                // escaped form.
                if (value != null && typeName == "System.String" && value.ToString().Contains("'"))
                {
                    value = value.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }

            object dbValue = value;
            try
            {
                // This is null only when value is null, and every branch that uses it checks value
                // first.
                string text = value == null ? null : value.ToString();
                switch (typeName)
                {
                    case "System.Int64":
                        if (value == null)
                            dbValue = SqlInt64.Null;
                        else
                            dbValue = long.Parse(text.Replace(",", "").Replace(".", ""));
                        break;
                    case "System.Byte[]":
                        if (value == null)
                            dbValue = SqlBytes.Null;
                        else
                            dbValue = value as byte[] ?? Encoding.ASCII.GetBytes(text);
                        break;
                    case "System.Boolean":
                        if (value == null)
                            dbValue = SqlBoolean.Null;
                        else
                            dbValue = bool.Parse(NormalizeBooleanText(text));
                        break;
                    case "System.DateTime":
                        if (value == null)
                        {
                            dbValue = SqlDateTime.Null;
                            break;
                        }
                        try
                        {
                            // A DateTime object passes straight through Convert.ToDateTime, while
                            // strings are parsed with the invariant culture. If that fails the
                            // current culture is tried, and a second failure is logged by the
                            // outer catch.
                            dbValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        catch
                        {
                            dbValue = Convert.ToDateTime(value, CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (value == null)
                            dbValue = SqlDateTime.Null;
                        else
                            dbValue = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                    case "System.Decimal":
                        if (value == null)
                            dbValue = SqlDecimal.Null;
                        else
                            dbValue = decimal.Parse(text.Replace(",", ""), CultureInfo.InvariantCulture);
                        break;
                    case "System.Double":
                        if (value == null)
                            dbValue = SqlDouble.Null;
                        else
                            dbValue = double.Parse(text.Replace(",", ""), CultureInfo.InvariantCulture);
                        break;
                    case "System.Int32":
                        if (value == null)
                            dbValue = SqlInt32.Null;
                        else
                            dbValue = int.Parse(text.Replace(",", "").Replace(".", ""));
                        break;
                    case "System.Single":
                        if (value == null)
                            dbValue = SqlSingle.Null;
                        else
                            dbValue = string.Format("{0}", float.Parse(text));
                        break;
                    case "System.Int16":
                        if (value == null)
                            dbValue = SqlInt16.Null;
                        else
                            dbValue = short.Parse(text.Replace(",", "").Replace(".", ""));
                        break;
                    case "System.TimeSpan":
                        if (value == null)
                            dbValue = TimeSpan.Zero;
                        else
                            dbValue = string.Format("{0}", TimeSpan.Parse(text));
                        break;
                    case "System.Byte":
                        if (value == null)
                            dbValue = SqlByte.Null;
                        else
                            dbValue = string.Format("{0}", byte.Parse(text));
                        break;
                    case "System.Guid":
                        if (value == null)
                            dbValue = SqlGuid.Null;
                        else
                            dbValue = string.Format("{0}", Guid.Parse(text));
                        break;
                    default:
                        if (value == null)
                            dbValue = SqlString.Null;
                        else
                            dbValue = string.Format("{0}", value);
                        break;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return dbValue;
        }

        /// <summary>
        /// Finds the log folder. It first makes sure a fixed Config folder exists under
        /// CommonApplicationData. If settings.xml is missing there, it uses a folder under
        /// CommonDocuments. If the file exists, the last AppdataFolder element that has a Location
        /// child sets the folder. The chosen folder is created if missing, and on failure the value
        /// found so far, possibly empty, is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFolder = string.Empty;
            try
            {
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }

                string settingsFile = string.Format("{0}\\settings.xml", configFolder);
                if (!File.Exists(settingsFile))
                {
                    logFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    foreach (XElement appdataFolder in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An element with no Location child makes Element return null, and
                            // .Value then throws. That is logged here, and the value from earlier
                            // elements is kept.
                            logFolder = appdataFolder.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }

                // If settings.xml has no usable AppdataFolder, logFolder is empty and
                // CreateDirectory throws. The outer catch logs this, and the empty string is
                // returned.
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return logFolder;
        }

        /// <summary>
        /// Returns true when the system default proxy has an address. With none, Address is null,
        /// and the NullReferenceException is caught so the result is false.
        /// </summary>
        private bool HasDefaultProxy()
        {
            bool hasProxy = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    hasProxy = true;
                }
            }
            catch (Exception)
            {
                hasProxy = false;
            }
            return hasProxy;
        }

        /// <summary>
        /// Passes the report table to ExporttoScheduler together with a flag that is true when
        /// Valuestore's evaluation type equals EVAL. Failures are logged and not rethrown.
        /// </summary>
        private void ExportEmailToScheduler(ManagerXmlDetails details, DataTable reportData, string reportName)
        {
            try
            {
                ManagerTaskRunner.ManagerEmailFile emailFile = new ManagerTaskRunner.ManagerEmailFile();
                bool isEvaluation = MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.EVAL;
                emailFile.ExporttoScheduler(details, reportData, reportName, isEvaluation);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "ProcessSendMail", ex.Message);
            }
        }

        /// <summary>
        /// Exports only when an export path is set and there is data, and only when
        /// OverwriteConditions is exactly overwrite or rename; any other value does nothing. The
        /// evaluation flag here comes from SPProduct.
        /// </summary>
        private void ExportReportToLocalPath(ManagerXmlDetails details, DataTable reportData, string reportName)
        {
            try
            {
                ManagerTaskRunner.ManagerExport export = new ManagerTaskRunner.ManagerExport();
                bool isEvaluation = SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.EVAL;
                if (!string.IsNullOrEmpty(details.ExportPath) && reportData != null)
                {
                    if (details.OverwriteConditions == "overwrite")
                    {
                        export.ExporttoLocal(reportData, details.ExportPath, ManagerTaskRunner.OverwriteCondition.overwrite, reportName, isEvaluation, "");
                    }
                    else if (details.OverwriteConditions == "rename")
                    {
                        export.ExporttoLocal(reportData, details.ExportPath, ManagerTaskRunner.OverwriteCondition.rename, reportName, isEvaluation, "");
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "ProcessExport", ex.Message);
            }
        }

        /// <summary>
        /// Decodes pairs of hex digits, so 0AFF gives bytes 0x0A and 0xFF. With an odd length, the
        /// last Substring runs past the end and throws ArgumentOutOfRangeException. A non-hex digit
        /// throws FormatException.
        /// </summary>
        private static byte[] HexStringToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int index = 0; index < hex.Length; index += 2)
            {
                bytes[index / 2] = Convert.ToByte(hex.Substring(index, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Walks all folders below parentFolder depth-first and adds them to the supplied
        /// collection, which is both changed and returned. Each folder is added before its
        /// children. A failure on one subfolder is logged and its siblings are still processed. A
        /// failure listing the parent returns the collection as filled so far.
        /// </summary>
        private Collection<Folder> GetSubFolders(Folder parentFolder, Collection<Folder> folders)
        {
            try
            {
                // A page size of int.MaxValue asks for all children in one call. The same view is
                // reused for the child-count probe and for the recursion.
                FolderView view = new FolderView(int.MaxValue);
                foreach (Folder subFolder in parentFolder.FindFolders(view).Folders)
                {
                    try
                    {
                        folders.Add(subFolder);
                        // A separate FindFolders call checks for children, and the method recurses
                        // only when TotalCount is above zero; the recursive call then lists them
                        // again.
                        if (subFolder.FindFolders(view).TotalCount > 0)
                        {
                            GetSubFolders(subFolder, folders);
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "GetSubFOlders_foreach", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "GetSubFOlders", ex.Message);
            }
            return folders;
        }
    }
}
