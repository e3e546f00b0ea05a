/*
 * Converts field text into typed database values or SQL literal text, reads the newest-session
 * rows of a table from SQL Server, SQLite or OLE DB sources, detects a system proxy and resolves a
 * data folder from a settings file. The methods share no state. Each one catches its own
 * exceptions, logs the message under ModuleName and returns a fallback instead of throwing: false,
 * the unconverted input, an empty or partly filled DataTable, or an empty path. After a successful
 * read, the record readers leave the connection they were given closed.
 */
using System;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Data.SqlClient;
using System.Data.SqlTypes;


namespace IxneVio.Deprovision_Users
{
    public class CommonClass
    {
        /// <summary>
        /// Passed as the source tag on every error-log entry written by this class.
        /// </summary>
        public const string ModuleName = "IxneVio.Deprovision_Users-CommonClass";
        #region getproxyvalue
        /// <summary>
        /// Returns true only when the default proxy reports a non-empty absolute URI. When no proxy
        /// address is set, Address is null, so reading AbsoluteUri throws and the catch returns
        /// false.
        /// </summary>
        public bool getproxy()
        {
            bool proxy = false;
            try
            {
                if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != String.Empty)
                {
                    proxy = true;
                }
                else 
                {
                    proxy = false;
                }
            }
            catch (Exception ex)
            {
                proxy = false;
            }

            return proxy;
        }
#endregion
        /// <summary>
        /// dbfldType is a .NET type full name such as "System.Int32". Int16/32/64, Decimal, Double
        /// and Boolean come back as typed values. DateTime, DateTimeOffset, Single, TimeSpan, Byte,
        /// Guid, Byte[] and any other name come back as strings, several of them already wrapped in
        /// single quotes. Null input maps to the matching Sql* null, or TimeSpan.Zero for TimeSpan.
        /// When parsing fails, param keeps the original input string and the error is logged.
        /// </summary>
        public object ConvertValueToDbtype(string fieldValue, string dbfldType)
        {
            object param = fieldValue;
            try
            {
                if (fieldValue != null)
                {
                    // Only "System.String" gets quotes doubled; it then reaches the default case
                    // and is wrapped, so O'Neil becomes 'O''Neil'.
                    if (dbfldType == "System.String")
                    {
                        if (fieldValue.ToString().Contains("'"))
                            fieldValue = fieldValue.ToString().Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }
            try
            {
                switch (dbfldType)
                {
                    case "System.Int64":
                        if (fieldValue == null)
                        {
                            param = SqlInt64.Null;
                            break;
                        }

                        // Commas and dots are both removed before parsing, so "1,234" gives 1234
                        // and "12.5" gives 125.
                        if (fieldValue.Contains(','))
                        {
                            fieldValue = fieldValue.Replace(",", "");
                        }
                        if (fieldValue.Contains('.'))
                        {
                            fieldValue = fieldValue.Replace(".", "");
                        }
                        // Int64.Parse uses the current culture. Overflowing or non-numeric text
                        // throws into the outer catch.
                        param = Int64.Parse(fieldValue);
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            param = SqlBytes.Null;
                            break;
                        }

                        // Hex-encodes the ASCII bytes of the text, so "AB" gives bytes 0x41 0x42
                        // and the result "'4142'". Encoding.ASCII turns non-ASCII characters into
                        // '?' (0x3F).
                        byte[] byteRowGuid = Encoding.ASCII.GetBytes(fieldValue);
                        param = string.Format("'{0}'", BitConverter.ToString(byteRowGuid).Replace("-", ""));
                        break;
                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            param = SqlBoolean.Null;
                            break;
                        }
                        // Maps yes/no/1/0 to true/false without regard to case, so "Yes" gives
                        // true. Any other text must satisfy Boolean.Parse, which accepts "true" or
                        // "false" in any case.
                        if (fieldValue.ToLower() == "yes")
                        {
                            fieldValue = "true";
                        }
                        if (fieldValue.ToLower() == "no")
                        {
                            fieldValue = "false";
                        }
                        if (fieldValue.ToLower() == "1")
                        {
                            fieldValue = "true";
                        }
                        if (fieldValue.ToLower() == "0")
                        {
                            fieldValue = "false";
                        }
                        param = Boolean.Parse(fieldValue);
                        break;
                    case "System.DateTime":
                        if (fieldValue == null)
                        {
                            param = SqlDateTime.Null;
                            break;
                        }
                        // Parses with the invariant culture and rewrites the value as unquoted
                        // 24-hour text, so "03/15/2021 2:05 PM" becomes "2021-03-15 14:05:00".
                        // Fractions of a second are dropped.
                        param = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        param = string.Format("{0}", param);
                        break;
                    // Uses the same conversion as DateTime, so the result is plain date-time text
                    // with no offset part.
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            param = SqlDateTime.Null;
                            break;
                        }
                        param = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        param = string.Format("{0}", param);
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            param = SqlDecimal.Null;
                            break;
                        }

                        // Only commas are removed, and the invariant culture treats the dot as the
                        // decimal point, so "1,234.50" gives 1234.50m.
                        if (fieldValue.Contains(','))
                        {
                            fieldValue = fieldValue.Replace(",", "");
                        }
                        param = Decimal.Parse(fieldValue, CultureInfo.InvariantCulture);
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                        {
                            param = SqlDouble.Null;
                            break;
                        }

                        if (fieldValue.Contains(','))
                        {
                            fieldValue = fieldValue.Replace(",", "");
                        }
                        // Same handling as Decimal: "1,234.5" gives 1234.5 as a double.
                        param = Double.Parse(fieldValue, CultureInfo.InvariantCulture);
                        break;
                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            param = SqlInt32.Null;
                            break;
                        }

                        if (fieldValue.Contains(','))
                        {
                            fieldValue = fieldValue.Replace(",", "");
                        }
                        if (fieldValue.Contains('.'))
                        {
                            fieldValue = fieldValue.Replace(".", "");
                        }
                        param = Int32.Parse(fieldValue);
                        break;
                    case "System.Single":
                        if (fieldValue == null)
                        {
                            param = SqlSingle.Null;
                            break;
                        }
                        // Both parsing and formatting use the current culture, and the result is
                        // returned unquoted.
                        float ft = float.Parse(fieldValue);
                        param = string.Format("{0}", ft);
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            param = SqlInt16.Null;
                            break;
                        }

                        if (fieldValue.Contains(','))
                        {
                            fieldValue = fieldValue.Replace(",", "");
                        }
                        if (fieldValue.Contains('.'))
                        {
                            fieldValue = fieldValue.Replace(".", "");
                        }
                        param = Int16.Parse(fieldValue);
                        break;
                    case "System.TimeSpan":
                        if (fieldValue == null)
                        {
                            param = TimeSpan.Zero;
                            break;
                        }
                        // The parsed span is written in its standard form and quoted, so "01:30"
                        // gives "'01:30:00'".
                        TimeSpan time = TimeSpan.Parse(fieldValue);
                        param = string.Format("'{0}'", time);
                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            param = SqlByte.Null;
                            break;
                        }
                        // Byte.Parse accepts only 0 to 255. "300" throws an overflow, which is
                        // logged, and param stays "300".
                        byte bt = Byte.Parse(fieldValue);
                        param = string.Format("'{0}'", bt);
                        break;
                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            param = SqlGuid.Null;
                            break;
                        }
                        // Normalizes any accepted Guid layout to quoted, lowercase, hyphenated
                        // form.
                        Guid guid_field = Guid.Parse(fieldValue);
                        param = string.Format("'{0}'", guid_field);
                        break;
                    default:
                        // Covers "System.String" and every unrecognized type name. Null gives
                        // SqlString.Null; otherwise the value is wrapped in single quotes.
                        if (fieldValue == null)
                        {
                            param = SqlString.Null;
                            break;
                        }

                        param = fieldValue;
                        param = string.Format("'{0}'", param);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", ex.Message);
            }
            return param;
        }


        /// <summary>
        /// Selects every row whose [Session Index] equals the table's maximum, so only the newest
        /// session's rows come back. A non-empty filterText is appended after AND as a raw SQL
        /// condition. If anything fails, the error is logged and the empty or partly filled table
        /// is returned.
        /// </summary>
        public DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable dt = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                    filter = string.Format(" AND {0}", filterText);
                string strsql = string.Empty;

                // For SqlCommand, CommandTimeout = 0 means the query may run with no time limit.
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand("SELECT * FROM " + tableName + " where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM " + tableName + ") " + filter, sqlConnection) { CommandTimeout = 0 });

                // Fill opens the connection if it is closed. The Close that follows leaves it
                // closed either way. If Fill throws, Close and Dispose are skipped.
                da.Fill(dt);
                sqlConnection.Close();
                da.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// SQLite version of getRecordsFromSql: the same newest-session query, filter handling and
        /// connection closing.
        /// </summary>
        public DataTable getRecordsFromSqlite(string tableName, SQLiteConnection sqlConnection, string filterText)
        {
            DataTable dt = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                    filter = string.Format(" AND {0}", filterText);
                string strsql = string.Empty;

                SQLiteDataAdapter da = new SQLiteDataAdapter(new SQLiteCommand("SELECT * FROM " + tableName + " where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM " + tableName + ") " + filter, sqlConnection) { CommandTimeout = 0 });

                da.Fill(dt);
                sqlConnection.Close();
                da.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// OLE DB version of the same newest-session query. It closes the connection after Fill.
        /// </summary>
        public DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText)
        {
            DataTable dt = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                    filter = string.Format(" AND {0}", filterText);
                string strsql = string.Empty;

                OleDbDataAdapter da = new OleDbDataAdapter(new OleDbCommand("SELECT * FROM " + tableName + " where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM " + tableName + ") " + filter, sqlConnection) { CommandTimeout = 0 });

                da.Fill(dt);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Makes sure a config folder under CommonApplicationData exists and reads settings.xml
        /// from it. The Location child of each AppdataFolder element becomes the result, so the
        /// last element wins. Without the file, a folder under CommonDocuments is used instead. The
        /// chosen folder is created if it is missing.
        /// </summary>
        public string getLogFOlder()
        {
            string drive = string.Empty;
            try
            {
                string configFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "2x", "Config");
                if (!System.IO.Directory.Exists(configFolder))
                    System.IO.Directory.CreateDirectory(configFolder);
                string setIOFileName = string.Format(@"{0}\settings.xml", configFolder);
                if (File.Exists(setIOFileName))
                {
                    var doc = System.Xml.Linq.XDocument.Load(setIOFileName).Descendants("AppdataFolder");
                    foreach (var item in doc)
                    {
                        try
                        {
                            // An AppdataFolder with no Location child makes Element return null,
                            // so .Value throws. That entry is logged and skipped, and the previous
                            // value is kept.
                            drive = item.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", ex.Message);
                        }
                    }
                }
                else
                {
                    drive = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                // If no Location was found, drive is still empty; CreateDirectory then throws, the
                // error is logged, and an empty path is returned.
                if (!System.IO.Directory.Exists(drive))
                    System.IO.Directory.CreateDirectory(drive);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }

            return drive;
        }
    }
}
