/*
 * Helpers behind a user-editing control for tenant accounts read through PowerShell. They
 * normalise raw values, check whether a table exists in an OLE DB, SQL Server or SQLite store,
 * find the settings-driven log folder, and move edits between grid rows, SQL text and a
 * Set-MsolUser command. Values from PSObject results pass through ConvertValueToDbtype for string
 * escaping, and GetPreviousRow then joins them into a SQL SET-and-WHERE fragment. Edits held as
 * Key/Value objects become an UpdatedColumn/UpdatedValue table through ConvertToDataTable, which
 * SetCommandParameter turns into cmdlet parameters while counting them in the shared cmdCount
 * field. Most methods catch their own exceptions, log them, and return a partial or default result
 * instead of throwing.
 */
using System;
using Microsoft.Online.Administration;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Controls;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Globalization;

namespace IxneVio
{
    public partial class EditUserTenant : UserControl
    {
        /// <summary>
        /// Converts a raw value into the form named by dbfldType, a .NET type name such as
        /// "System.Int32", for use in SQL text or parameters. For most types a null becomes the
        /// matching SqlTypes null, but for TimeSpan it becomes TimeSpan.Zero. Several types come
        /// back as strings rather than typed values: DateTime, DateTimeOffset, Single, TimeSpan,
        /// Byte, Guid, and every unlisted type including "System.String".
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            object convertedValue;
            try
            {
                // Only values declared as "System.String" get their single quotes doubled, so
                // "O'Neil" becomes "O''Neil". The result is not wrapped in quotes, so callers that
                // splice it into SQL text must add the surrounding quotes themselves.
                if (fieldValue != null)
                {
                    if (dbfldType == "System.String")
                    {
                        if (fieldValue.ToString().Contains("'"))
                        {
                            fieldValue = fieldValue.ToString().Replace("'", "''");
                        }
                        else if (fieldValue.ToString().Contains(@"'"))
                        {
                            fieldValue = string.Format("'{0}'", fieldValue);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }
            // Preset to the input (already escaped, if it was a string) so that a parse failure in
            // the switch leaves this value in place. For example, "abc" with "System.Int32"
            // throws, is logged, and comes back unchanged as "abc".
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
                            // Commas and dots are both removed as separators, so "1,234" and
                            // "1.234" each parse to 1234. Int64.Parse then uses the current
                            // culture and throws on anything left over, such as letters.
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains("."))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            convertedValue = Int64.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // The ASCII encoding is computed first as a fallback, with non-ASCII
                            // characters becoming '?'. If the input already is a byte array, that
                            // array is passed through instead, so only non-array values are
                            // encoded.
                            convertedValue = System.Text.Encoding.ASCII.GetBytes(fieldValue.ToString());
                            convertedValue = fieldValue as byte[] ?? (byte[])convertedValue;
                        }
                        break;

                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // Maps yes/no (in any case) and 1/0 onto the words bool.Parse accepts.
                            // bool.Parse itself takes "true" or "false" in any case, and any other
                            // text, such as "Y", throws and is logged.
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
                            convertedValue = bool.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            // Parsed with the invariant culture and returned as text in the
                            // yyyy-MM-dd HH:mm:ss form on a 24-hour clock, so fractional seconds
                            // are dropped.
                            convertedValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            convertedValue = string.Format("{0}", convertedValue);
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
                            // Handled exactly like DateTime: the value goes through
                            // Convert.ToDateTime and comes back in the same text form. A null maps
                            // to SqlDateTime.Null rather than an offset-aware null.
                            convertedValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are stripped here, unlike the integer cases, because the
                            // dot is the decimal point in the invariant culture. For example,
                            // "1,234.50" parses to 1234.50.
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            convertedValue = decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            // Same comma stripping as Decimal, so "1,234.5" becomes 1234.5 under
                            // the invariant culture.
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            convertedValue = double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            // Same separator stripping as Int64, then parsed into the 32-bit
                            // range. Values beyond int.MaxValue throw and are logged, and the raw
                            // input is returned.
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains("."))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            convertedValue = int.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.Single":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Parsed with the current culture, unlike Decimal and Double, then
                            // converted back to text, so the caller receives a normalised string
                            // rather than a float.
                            convertedValue = float.Parse(fieldValue.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            // Same stripping as Int32, and anything outside -32768 to 32767
                            // throws.
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains("."))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            convertedValue = short.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.TimeSpan":
                        if (fieldValue == null)
                        {
                            // A null TimeSpan becomes TimeSpan.Zero, which is a real value rather
                            // than a SQL null.
                            convertedValue = TimeSpan.Zero;
                        }
                        else
                        {
                            // TimeSpan.Parse accepts forms such as "1.02:03:04", and the parsed
                            // value is returned in TimeSpan's standard text form.
                            convertedValue = TimeSpan.Parse(fieldValue.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            // Only 0 to 255 parse; the number is returned as text.
                            convertedValue = byte.Parse(fieldValue.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // Guid.Parse accepts the usual formats, with or without braces or
                            // hyphens, and the value is returned as hyphenated lowercase text.
                            convertedValue = Guid.Parse(fieldValue.ToString());
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;

                    default:
                        // Covers "System.String" and any unlisted type: a non-null value becomes
                        // its ToString text, so a string escaped above stays escaped.
                        if (fieldValue == null)
                        {
                            convertedValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            convertedValue = fieldValue;
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", exc.Message);
            }
            return convertedValue;
        }
        /// <summary>
        /// Reports whether a table named TableName exists, picking the provider by DBType: 0 uses
        /// the OLE DB connection, 1 the SQL Server connection, and any other value the SQLite
        /// connection. The two unused connections are ignored and may be null. A null or closed
        /// connection, or any exception, yields false.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType)
        {
            bool blnTableExists = false;
            object objTableName = null;
            try
            {
                if (DBType == 0)
                {
                    if (oledbconn != null && oledbconn.State == ConnectionState.Open)
                    {
                        System.Data.DataTable dtSchema = null;
                        // The schema table lists both tables and views, so only rows whose
                        // TABLE_TYPE is exactly "TABLE" count. The name match is an exact,
                        // case-sensitive comparison, and the loop keeps scanning after a match
                        // without changing the result.
                        dtSchema = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int tblCount = 0; tblCount < dtSchema.Rows.Count; tblCount++)
                        {
                            if (dtSchema.Rows[tblCount].ItemArray[dtSchema.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE" && dtSchema.Rows[tblCount].ItemArray[dtSchema.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                            {
                                blnTableExists = true;
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        // The name is passed as a parameter, and ExecuteScalar returns the first
                        // column of the first row, or null when nothing matches.
                        SqlCommand sqlComm = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=@tableName", connection);
                        sqlComm.Parameters.AddWithValue("@tableName", TableName);
                        objTableName = sqlComm.ExecuteScalar();
                        sqlComm.Dispose();
                        // string.CompareTo is culture-sensitive and case-sensitive. A name the
                        // server matched under a case-insensitive collation, but spelt with
                        // different case, still yields false.
                        if (objTableName != null && TableName.CompareTo(objTableName) == 0)
                        {
                            blnTableExists = true;
                        }
                    }
                }
                else
                {
                    if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                    {
                        // sqlite_master has one row per schema object, so filtering on type
                        // 'table' excludes indexes, views and triggers.
                        SQLiteCommand sqlComm = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' and name = @tableName ORDER BY 1", sqliteConn);
                        sqlComm.Parameters.AddWithValue("@tableName", TableName);
                        objTableName = sqlComm.ExecuteScalar();
                        sqlComm.Dispose();
                        if (objTableName != null && TableName.CompareTo(objTableName) == 0)
                        {
                            blnTableExists = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportFour", "DoesTableExistsInDatabase()", ex.Message);
            }
            return blnTableExists;
        }
        /// <summary>
        /// Finds the folder used for log output. If the config folder holds settings.xml, the
        /// Location child of each AppdataFolder element is read and the last one wins; otherwise a
        /// fixed folder under Common Documents is used. The chosen folder is created before the
        /// method returns.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFOlderLoc = string.Empty;
            try
            {
                // The config folder is created under the common application data path whether or
                // not settings.xml exists.
                string folderlocation = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!Directory.Exists(folderlocation))
                {
                    Directory.CreateDirectory(folderlocation);
                }
                string fileLocation = string.Format("{0}\\settings.xml", folderlocation);
                // Without settings.xml, the default documents folder is used and no XML is read.
                if (!File.Exists(fileLocation))
                {
                    logFOlderLoc = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xdoc = XDocument.Load(fileLocation);
                    IEnumerable<XElement> stats = xdoc.Descendants("AppdataFolder");
                    foreach (XElement el in stats)
                    {
                        // An AppdataFolder element without a Location child makes Element return
                        // null, so .Value throws. That element is logged and skipped, and the loop
                        // carries on.
                        try
                        {
                            logFOlderLoc = el.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // If settings.xml has no usable Location, logFOlderLoc is still empty here.
                // Directory.CreateDirectory throws on an empty path, the outer catch logs it, and
                // the empty string is returned.
                if (!Directory.Exists(logFOlderLoc))
                {
                    Directory.CreateDirectory(logFOlderLoc);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return logFOlderLoc;
        }

        /// <summary>
        /// Builds a SQL string literal, so "O'Neil" becomes "'O''Neil'". Null or empty input
        /// returns an empty string, not a pair of quotes.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (!string.IsNullOrEmpty(varData))
            {
                return "'" + varData.Replace("'", "''") + "'";
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Builds a table with one column per public property of T, unwrapping nullable types, with
        /// a column named Key as the primary key; T must expose Key and Value properties for the
        /// renames at the end. Items with the same Key replace earlier ones, so the last one wins.
        /// For example, (City, Oslo) then (City, Bergen) leave one row, City/Bergen. Key and Value
        /// are renamed to UpdatedColumn and UpdatedValue, the names SetCommandParameter reads.
        /// </summary>
        public DataTable ConvertToDataTable<T>(System.Collections.Generic.IList<T> data)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();

            foreach (PropertyDescriptor prop in properties)
            {
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);


            }
            //Add PrimaryKey To Datatable
            table.PrimaryKey = new DataColumn[] { table.Columns["Key"] };
            foreach (T item in data)
            {
                try
                {
                    DataRow row = table.NewRow();
                    foreach (PropertyDescriptor prop in properties)
                    {
                        // Null property values become DBNull. A null Key breaks the primary key,
                        // so adding that row throws, and the message is shown in a message box
                        // rather than logged.
                        row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                    }
                    // The existing row is found with row[0], the value in the first column, which
                    // is the key only when Key is T's first property. The old row is removed and
                    // the new one appended, so it moves to the end.
                    if (table.Rows.Contains(row["Key"]))
                    {
                        DataRow tblRow = table.Rows.Find(row[0]);
                        table.Rows.Remove(tblRow);
                        table.Rows.Add(row);
                    }
                    else
                    {
                        table.Rows.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }

            table.Columns["Key"].ColumnName = "UpdatedColumn";
            table.Columns["Value"].ColumnName = "UpdatedValue";
            // AcceptChanges marks every row as Unchanged, so the returned table carries no pending
            // added-row state.
            table.AcceptChanges();
            return table;

        }
        /// <summary>
        /// Cancelling from the status updater only sets the shared isProcessEnded flag; nothing is
        /// stopped here.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;
        }
        /// <summary>
        /// Runs the work for the process code the status updater starts, with cancel enabled and
        /// marquee progress. E1 calls FillTenantUser(false), first calling GetCountryFullName if
        /// CountryNames is empty. E3 and E6 handle distribution lists, E4 and E7 call the two apply
        /// methods, and E5 enumerates users with the stored credentials. Unknown codes, including
        /// E2, do nothing.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            try
            {
                switch (e.ProcessName)
                {
                    case "E1":
                        // refshText is set only for E1 and E3; other codes leave its earlier
                        // value.
                        refshText = "User";
                        if (CountryNames.Count == 0)
                        {
                            GetCountryFullName();
                        }
                        FillTenantUser(false);
                        break;
                    case "E3":
                        refshText = "Distribution Group";
                        FillDistribution(true);
                        break;
                    case "E4":
                        ApplyDirectOffice365();
                        break;
                    case "E5":
                        // E5 passes the stored user name and password from Valuestore, converted
                        // to strings.
                        EnumerateTenantUser(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), true, false);
                        break;
                    case "E6":
                        EnumerateFillDistribution(true, false);
                        break;
                    case "E7":
                        ApplyGroupOffice365();
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessStart", ex.Message);
            }
        }

        /// <summary>
        /// Builds a SQL assignment fragment from user objects returned by PowerShell: sixteen
        /// profile fields plus a license summary become "[Column] = 'value'" pairs, followed by a
        /// WHERE on EmailID. The fragment ends with " and ", so the caller must append a further
        /// condition. It is rebuilt for every user, so only the last user in the collection
        /// survives. The method also replaces the usrCorrect field with a new UserCorrection.
        /// </summary>
        public string GetPreviousRow(Collection<PSObject> UserCollection)
        {

            string strPreviousRow = string.Empty;
            usrCorrect = new UserCorrection();

            List<object> lstUserElem = new List<object>();

            foreach (PSObject psUserObj in UserCollection)
            {
                try
                {
                    lstUserElem.Clear();

                    string licNames = string.Empty;
                    string eachLicName = string.Empty;
                    // Licenses is cast directly to List<UserLicense>. A missing, null or
                    // differently typed value throws, and the outer catch skips the whole user.
                    List<UserLicense> objLicense = (List<UserLicense>)psUserObj.Properties["Licenses"].Value;


                    if (objLicense.Count > 0)
                    {
                        foreach (var item in objLicense)
                        {
                            try
                            {
                                var objServiceStatus = item.ServiceStatus;

                                // A license counts only when it has service statuses and the
                                // user's IsLicensed property reads exactly "True".
                                if (objServiceStatus.Count > 0 && psUserObj.Properties["IsLicensed"].Value.ToString() == "True")
                                {
                                    // The license text is a ';'-joined list. Each SKU adds
                                    // "AccountSkuId||parent", then one "ServiceName$SkuPartNumber"
                                    // entry per qualifying plan. For example, AccountSkuId
                                    // "org:PACK" with SkuPartNumber "PACK" and one qualifying plan
                                    // "PLAN_A" gives "org:PACK||parent;PLAN_A$PACK".
                                    licNames = licNames + ";" + item.AccountSkuId + "||" + "parent";

                                    foreach (var servstatus in objServiceStatus)
                                    {
                                        // A plan qualifies when its provisioning status is success
                                        // or pendinginput (compared case-insensitively) and its
                                        // target class is not tenant.
                                        if (servstatus.ProvisioningStatus.ToString().ToLower() == "success" || servstatus.ProvisioningStatus.ToString().ToLower() == "pendinginput")
                                        {
                                            if (servstatus.ServicePlan.TargetClass.ToString().ToLower() != "tenant")
                                            {
                                                licNames = licNames + ";" + servstatus.ServicePlan.ServiceName + "$" + item.AccountSku.SkuPartNumber;

                                            }

                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateTenantUser - Intermediate1", ex.Message);
                            }
                        }
                        // Only leading separators are trimmed, and eachLicName stays empty for a
                        // user with no licenses.
                        eachLicName = licNames.TrimStart(new char[] { ';' });
                    }

                    // Every field goes through ConvertValueToDbtype as a string, so embedded
                    // single quotes are doubled before being placed between quotes in the SQL
                    // text. Index 0 (ObjectId) is collected but not used in the fragment; indices
                    // 1 to 16 below match these Add calls in order.
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["ObjectId"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["DisplayName"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["FirstName"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["LastName"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["UserPrincipalName"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["Title"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["Department"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["Office"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["MobilePhone"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["PhoneNumber"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["Fax"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["StreetAddress"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["City"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["State"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["PostalCode"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["Country"].Value, "System.String"));
                    lstUserElem.Add(ConvertValueToDbtype(psUserObj.Properties["UsageLocation"].Value, "System.String"));


                    // The license text is escaped here separately because eachLicName never passes
                    // through ConvertValueToDbtype.
                    strPreviousRow = "[Display Name] = '" + lstUserElem[1] +
                    "', [First Name] = '" + lstUserElem[2] +
                    "', [Last Name] = '" + lstUserElem[3] +
                    "', [EmailID] = '" + lstUserElem[4] +
                    "', [Licenses] = '" + eachLicName.Replace("'", "''") + "'" +
                    ", [Designation] = '" + lstUserElem[5] +
                    "', [Department] = '" + lstUserElem[6] +
                    "', [Office] = '" + lstUserElem[7] +
                    "', [Mobile Phone] = '" + lstUserElem[8] +
                    "', [Office Phone] = '" + lstUserElem[9] +
                    "', [FAX] = '" + lstUserElem[10] +
                    "', [Street Address] = '" + lstUserElem[11] +
                    "', [City] = '" + lstUserElem[12] +
                    "', [State] = '" + lstUserElem[13] +
                    "', [Zip] = '" + lstUserElem[14] +
                    "', [Country] = '" + lstUserElem[15] +
                    "', [Location] = '" + lstUserElem[16] +
                    "'";

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPreviousRow", ex.Message);
                }
            }

            // lstUserElem holds the last user's values. The Count check covers an empty
            // collection, or a last user that failed before UserPrincipalName was added; in either
            // case EmailID is compared with an empty string.
            strPreviousRow = strPreviousRow + " where [EmailID] = '" + (lstUserElem.Count > 4 ? lstUserElem[4] : string.Empty) + "' and ";
            return strPreviousRow;
        }

        /// <summary>
        /// Turns an UpdatedColumn/UpdatedValue table, as built by ConvertToDataTable, into one
        /// Set-MsolUser command. Each recognised column name maps to the matching cmdlet parameter,
        /// with its value passed as a string, and rows with other names, such as Licenses, add
        /// nothing. Each added parameter increments the cmdCount field, which this method never
        /// resets, so repeated calls keep adding to it.
        /// </summary>
        public Command SetCommandParameter(DataTable dtCmdParam)
        {
            Command setMsolUser = new Command("Set-MsolUser");

            foreach (DataRow dr in dtCmdParam.Rows)
            {
                try
                {
                    switch (dr["UpdatedColumn"].ToString())
                    {
                        // GUID supplies ObjectId, the parameter that identifies which user the
                        // cmdlet changes.
                        case "GUID":
                            setMsolUser.Parameters.Add(new CommandParameter("ObjectId", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "Display Name":
                            setMsolUser.Parameters.Add(new CommandParameter("DisplayName", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "First Name":
                            setMsolUser.Parameters.Add(new CommandParameter("FirstName", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "Last Name":
                            setMsolUser.Parameters.Add(new CommandParameter("LastName", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        // The grid's EmailID column maps to UserPrincipalName, the same property
                        // GetPreviousRow reads into [EmailID].
                        case "EmailID":
                            setMsolUser.Parameters.Add(new CommandParameter("UserPrincipalName", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "Designation":
                            setMsolUser.Parameters.Add(new CommandParameter("Title", dr["UpdatedValue"].ToString()));

                            cmdCount = cmdCount + 1;
                            break;

                        case "Department":
                            setMsolUser.Parameters.Add(new CommandParameter("Department", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "Office":
                            setMsolUser.Parameters.Add(new CommandParameter("Office", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        // Grid column names differ from the cmdlet's here: Office Phone maps to
                        // PhoneNumber, as Zip maps to PostalCode and Location to UsageLocation
                        // below.
                        case "Office Phone":
                            setMsolUser.Parameters.Add(new CommandParameter("PhoneNumber", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "Mobile Phone":
                            setMsolUser.Parameters.Add(new CommandParameter("MobilePhone", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "FAX":
                            setMsolUser.Parameters.Add(new CommandParameter("Fax", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "Street Address":
                            setMsolUser.Parameters.Add(new CommandParameter("StreetAddress", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "City":
                            setMsolUser.Parameters.Add(new CommandParameter("City", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "Country":
                            setMsolUser.Parameters.Add(new CommandParameter("Country", dr["UpdatedValue"].ToString()));

                            cmdCount = cmdCount + 1;
                            break;

                        case "State":
                            setMsolUser.Parameters.Add(new CommandParameter("State", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        case "Zip":
                            setMsolUser.Parameters.Add(new CommandParameter("PostalCode", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;

                        // Location feeds UsageLocation, matching the [Location] column that
                        // GetPreviousRow fills from UsageLocation.
                        case "Location":
                            setMsolUser.Parameters.Add(new CommandParameter("UsageLocation", dr["UpdatedValue"].ToString()));
                            cmdCount = cmdCount + 1;
                            break;
                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCommandParameter", ex.Message);
                }
            }
            return setMsolUser;
        }

        /// <summary>
        /// Copies each row of the grid table into a DataRowValues item for binding, taking only the
        /// identity, name, email, job, city, state, country and usage-location columns. DBNull
        /// cells become empty strings through ToString. A row missing one of these columns throws,
        /// is logged and is left out, so the list can be shorter than the table.
        /// </summary>
        List<DataRowValues> MainGridSource(DataTable dtGridTable)
        {
            List<DataRowValues> gridSource = new List<DataRowValues>();
            foreach (DataRow dr in dtGridTable.Rows)
            {
                try
                {
                    DataRowValues userValue = new DataRowValues();
                    userValue.Guid = dr["Identity"].ToString();
                    userValue.DisplayName = dr["Display Name"].ToString();
                    userValue.FirstName = dr["First Name"].ToString();
                    userValue.LastName = dr["Last Name"].ToString();
                    userValue.EmailID = dr["EmailID"].ToString();
                    userValue.Designation = dr["Designation"].ToString();
                    userValue.Department = dr["Department"].ToString();
                    userValue.City = dr["City"].ToString();
                    userValue.State = dr["State"].ToString();
                    userValue.Country = dr["Country"].ToString();
                    // Reads "Usage location", a different column name from the "Location" used by
                    // GetPreviousRow and SetCommandParameter.
                    userValue.Location = dr["Usage location"].ToString();
                    gridSource.Add(userValue);

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadingRow - Third", ex.Message);
                }
            }
            return gridSource;
        }
    }
}
