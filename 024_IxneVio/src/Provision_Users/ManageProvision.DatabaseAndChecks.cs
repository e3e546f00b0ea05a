/*
 * Backs the user-provisioning screen with storage, directory checks, input validation and mail.
 * CreateDBTable gets a connection and type code from GetDBConnection. It uses
 * DoesTableExistInDatabase to create any missing session tables for OleDb, SQL Server or SQLite,
 * then moves the shared sesID past the highest stored session. CheckUserCreation polls Microsoft
 * Graph and CheckMailboxCreation polls Exchange through a caller-supplied PowerShell runspace;
 * both block the calling thread and sleep before returning on their normal paths. The mail-address
 * box is checked on each keystroke through IsValidEmail, which shares the invalid flag with
 * DomainMapper, and SendEmail sends the new account's user name and temporary password over SMTP.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Graph;
using PowerShell = System.Management.Automation.PowerShell;
using System.Linq;
using Runspace = System.Management.Automation.Runspaces.Runspace;
using System.Threading;
using MailSuite.Support;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data;
using SPOnlineReporter;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Logging.InfoLog;
using Pelvera.Office.Application.Security.Authentication;
using System.Data.SqlTypes;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Globalization;
using System.Text.RegularExpressions;


namespace IxneVio.Provision_Users
{
    public partial class ManageProvision
    {
        private void CreateDBTable()
        {
            // The three table names are used by every database branch, but only the first table's
            // SessID is read back to set the next session number.
            string Datatable1Name = "GetGeneral_tbl";
            string Datatable2Name = "GetAdditionalDetails_tbl";
            string Datatable3Name = "GetCollaboration_tbl";
            // Starts as an empty string so that, when the general table has just been created, the
            // final check leaves sesID at its current value.
            object maxSessID = "";
            short dbType = 0;
            // GetDBConnection sets dbType through the ref argument. The casts below treat 0 as
            // OleDb, 1 as SqlConnection and 2 as SQLiteConnection; any other value creates no
            // tables.
            object DBConnection = GetDBConnection(ref dbType);
            try
            {
                if (dbType == 0)
                {
                    OleDbConnection conn = (OleDbConnection)DBConnection;

                    // These unopened placeholder connections only fill the other parameters of
                    // DoesTableExistInDatabase, which reads just the connection matching dbType.
                    SqlConnection connection = new SqlConnection();
                    SQLiteConnection sqliteConn = new SQLiteConnection();

                    if (!DoesTableExistInDatabase(Datatable1Name, connection, conn, sqliteConn, dbType))
                    {
                        // Access-style DDL with LONGTEXT text columns. Like the other two tables,
                        // it ends with an integer SessID and a datetime Refreshed On column.
                        using (OleDbCommand userActivityDetailsCommand = new OleDbCommand("CREATE TABLE [" + Datatable1Name +
                                                                                   "] ([First Name] LONGTEXT, [Last Name] LONGTEXT, [Mail Address] LONGTEXT, [Display Name] LONGTEXT, [Sign-In] LONGTEXT, [Pass Code] LONGTEXT, [Change Status] LONGTEXT, [Transfer Status] LONGTEXT, [Transfer Mail] LONGTEXT, [SessID] integer, [Refreshed On] datetime)", conn))
                        {
                            userActivityDetailsCommand.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // Runs only when the general table already exists. If the table holds no
                        // rows, MAX returns DBNull, whose ToString is empty, so sesID is not
                        // changed.
                        using (OleDbCommand cmdMax = new OleDbCommand("select MAX([SessID]) from " + Datatable1Name, conn))
                        {
                            maxSessID = cmdMax.ExecuteScalar();
                        }
                    }


                    if (!DoesTableExistInDatabase(Datatable2Name, connection, conn, sqliteConn, dbType))
                    {
                        using (OleDbCommand addtnalDetailsCommand = new OleDbCommand("CREATE TABLE [" + Datatable2Name +
                                                                            "] ([Job Title] LONGTEXT, [Department] LONGTEXT, [Office] LONGTEXT, [Office Phone] LONGTEXT, [Mobile Phone] LONGTEXT, [Fax number] LONGTEXT, [Street address] LONGTEXT, [City] LONGTEXT, [State or province] LONGTEXT, [Zip or postal] LONGTEXT, [Country or region] LONGTEXT, [SessID] integer, [Refreshed On] datetime)", conn))
                        {
                            addtnalDetailsCommand.ExecuteNonQuery();
                        }
                    }

                    if (!DoesTableExistInDatabase(Datatable3Name, connection, conn, sqliteConn, dbType))
                    {
                        using (OleDbCommand collabCommand = new OleDbCommand("CREATE TABLE [" + Datatable3Name +
                                                                            "] ([State] LONGTEXT, [Domain] LONGTEXT, [Activity] LONGTEXT, [Selection] LONGTEXT, [SessID] integer, [Refreshed On] datetime)", conn))
                        {
                            collabCommand.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection connection = (SqlConnection)DBConnection;
                    OleDbConnection conn = new OleDbConnection();

                    SQLiteConnection sqliteConn = new SQLiteConnection();

                    if (!DoesTableExistInDatabase(Datatable1Name, connection, conn, sqliteConn, dbType))
                    {
                        // The SQL Server form of the same column list uses nullable nvarchar(max)
                        // columns.
                        using (SqlCommand userActivityDetailsCommand = new SqlCommand("CREATE TABLE " + Datatable1Name +
                                                                                   " ( [First Name] [nvarchar](max) NULL, [Last Name] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [Display Name] [nvarchar](max) NULL, [Sign-In] [nvarchar](max) NULL, [Pass Code] [nvarchar](max) NULL, [Change Status] [nvarchar](max) NULL, [Transfer Status] [nvarchar](max) NULL, [Transfer Mail] [nvarchar](max) NULL, [SessID] [int] NULL, [Refreshed On] [datetime] NULL)", connection))
                        {
                            userActivityDetailsCommand.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand cmdMax = new SqlCommand("select MAX([SessID]) from " + Datatable1Name, connection))
                        {
                            maxSessID = cmdMax.ExecuteScalar();
                        }
                    }

                    if (!DoesTableExistInDatabase(Datatable2Name, connection, conn, sqliteConn, dbType))
                    {
                        using (SqlCommand addtnalDetailsCommand = new SqlCommand("CREATE TABLE " + Datatable2Name +
                                                                          " ( [Job Title] [nvarchar](max) NULL, [Department] [nvarchar](max) NULL, [Office] [nvarchar](max) NULL, [Office Phone] [nvarchar](max) NULL, [Mobile Phone] [nvarchar](max) NULL," +
                                                                          " [Fax number] [nvarchar](max) NULL, [Street address] [nvarchar](max) NULL,  [City] [nvarchar](max) NULL, [State or province] [nvarchar](max) NULL, [Zip or postal] [nvarchar](max) NULL, [Country or region] [nvarchar](max) NULL, " +
                                                                          " [SessID] [int] NULL, [Refreshed On] [datetime] NULL)", connection))
                        {
                            addtnalDetailsCommand.ExecuteNonQuery();
                        }
                    }

                    if (!DoesTableExistInDatabase(Datatable3Name, connection, conn, sqliteConn, dbType))
                    {
                        using (SqlCommand collabCommand = new SqlCommand("CREATE TABLE " + Datatable3Name +
                                                                          " ( [State] [nvarchar](max) NULL, [Domain] [nvarchar](max) NULL, [Activity] [nvarchar](max) NULL, [Selection] [nvarchar](max) NULL, [SessID] [int] NULL, [Refreshed On] [datetime] NULL)", connection))
                        {
                            collabCommand.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection connection = new SqlConnection();
                    OleDbConnection conn = new OleDbConnection();

                    SQLiteConnection sqliteConn = (SQLiteConnection)DBConnection;

                    if (!DoesTableExistInDatabase(Datatable1Name, connection, conn, sqliteConn, dbType))
                    {
                        // The SQLite form keeps the bracketed names and nvarchar type names, which
                        // SQLite accepts as declared column types.
                        using (SQLiteCommand userActivityDetailsCommand = new SQLiteCommand("CREATE TABLE " + Datatable1Name +
                                       " ([First Name] [nvarchar] NULL, [Last Name] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [Display Name] [nvarchar] NULL, [Sign-In] [nvarchar] NULL, [Pass Code] [nvarchar] NULL, [Change Status] [nvarchar] NULL, [Transfer Status] [nvarchar] NULL, [Transfer Mail] [nvarchar] NULL, [SessID] [int] NULL, [Refreshed On] [datetime] NULL)", sqliteConn))
                        {
                            userActivityDetailsCommand.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand cmdMax = new SQLiteCommand("select MAX([SessID]) from " + Datatable1Name, sqliteConn))
                        {
                            maxSessID = cmdMax.ExecuteScalar();
                        }
                    }

                    if (!DoesTableExistInDatabase(Datatable2Name, connection, conn, sqliteConn, dbType))
                    {
                        using (SQLiteCommand addtnalDetailsCommand = new SQLiteCommand("CREATE TABLE " + Datatable2Name +
                                                                          " ([Job Title] [nvarchar] NULL, [Department] [nvarchar] NULL, [Office] [nvarchar] NULL, [Office Phone] [nvarchar] NULL, [Mobile Phone] [nvarchar] NULL, [Fax number] [nvarchar] NULL, [Street address] [nvarchar] NULL, [City] [nvarchar] NULL, [State or province] [nvarchar] NULL, [Zip or postal] [nvarchar] NULL, [Country or region] [nvarchar] NULL, " +
                                                                          "[SessID] [int] NULL, [Refreshed On] [datetime] NULL)", sqliteConn))
                        {
                            addtnalDetailsCommand.ExecuteNonQuery();
                        }
                    }

                    if (!DoesTableExistInDatabase(Datatable3Name, connection, conn, sqliteConn, dbType))
                    {
                        using (SQLiteCommand collabCommand = new SQLiteCommand("CREATE TABLE " + Datatable3Name +
                                                                          " ([State] [nvarchar] NULL, [Domain] [nvarchar] NULL, [Activity] [nvarchar] NULL, [Selection] [nvarchar] NULL, [SessID] [int] NULL, [Refreshed On] [datetime] NULL)", sqliteConn))
                        {
                            collabCommand.ExecuteNonQuery();
                        }
                    }
                }
                // Example: a stored maximum SessID of 7 makes sesID 8. A value that int.Parse
                // rejects throws here, and the catch below logs it.
                if (!string.IsNullOrEmpty(maxSessID.ToString()))
                {
                    sesID = int.Parse(maxSessID.ToString());
                    sesID++;
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from a CREATE, the MAX query or the parse, is logged here.
                // It also stops the steps after it, so later tables in that branch are not
                // created.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateDBTable", ex.Message);
            }
        }

        /// <summary>
        /// Returns true when a directory user whose principal name equals UserID, ignoring case, is
        /// found. After the lookup it always waits one minute, so each call takes at least that
        /// long unless it throws.
        /// </summary>
        private bool CheckUserCreation(string UserID, GraphServiceClient graphAzureClient)
        {
            bool UserCreated = false;
            try
            {
                List<User> po = new List<User>();

                // Result blocks the calling thread until Graph answers. Only the first page is
                // returned here; the loop below follows NextPageRequest until it is null,
                // collecting every user.
                var usersPagePage1 = graphAzureClient.Users.Request().GetAsync().Result;
                bool morePages = false;


                do
                {
                    morePages = false;

                    foreach (var page in usersPagePage1.CurrentPage.ToList())
                    {
                        po.Add(page);
                    }
                    if (usersPagePage1.NextPageRequest != null)
                    {
                        usersPagePage1 = usersPagePage1.NextPageRequest.GetAsync().Result;
                        morePages = true;
                    }

                } while (morePages);

                // This is an exact match, not a prefix or contains test: both sides are lowercased
                // and compared whole.
                var li = po.Cast<User>().Where(userName => userName.UserPrincipalName.ToLower() == UserID.ToLower());

                if (li.ToList().Count == 0)
                    Thread.Sleep(60000);
                else
                {

                    // The flag is set before the wait and the log call, so a failure after this
                    // point is logged but the method still returns true.
                    UserCreated = true;
                    Thread.Sleep(60000);
                    string strNewUser = li.ToList().FirstOrDefault().UserPrincipalName;
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "User created : " + strNewUser);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckUserCreation - IA", ex.Message);
                // The message is written twice, the second time with the inner exception's message
                // when there is one.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckUserCreation - IA", ex.Message, (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
            return UserCreated;
        }

        /// <summary>
        /// Returns true when Get-Mailbox finds the identity. The runspace belongs to the caller and
        /// is never disposed here; only the PowerShell instance created inside is released.
        /// </summary>
        private bool CheckMailboxCreation(string UserID, Runspace runspace)
        {
            PowerShell PowerShellInstance = null;
            bool MailBoxCreated = true;
            try
            {
                PowerShellInstance = PowerShell.Create();

                System.Management.Automation.PSCommand Command = new System.Management.Automation.PSCommand();

                // Same as running Get-Mailbox -Identity UserID in the supplied runspace.
                Command.AddCommand("Get-Mailbox");
                Command.AddParameter("Identity", UserID);

                PowerShellInstance.Commands = Command;
                PowerShellInstance.Runspace = runspace;

                // An empty result means no mailbox: the method returns false after a one-minute
                // wait. A found mailbox returns true after a 30-second wait.
                if (PowerShellInstance.Invoke().Count == 0)
                {
                    MailBoxCreated = false;
                    Thread.Sleep(60000);
                }
                else
                {
                    Thread.Sleep(30000);
                }
            }
            catch (System.Management.Automation.Remoting.PSRemotingTransportException rt)
            {
                // A remoting transport failure is logged and counted as created, so it returns
                // true without waiting.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckMailboxCreation - I", rt.Message);
                MailBoxCreated = true;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckMailboxCreation - IA", ex.Message);
                // Any other exception returns false without waiting.
                MailBoxCreated = false;
            }
            finally
            {
                // The inner try stops a disposal failure from escaping and only logs it. One such
                // case is an instance that is still null because PowerShell.Create threw.
                try
                {
                    PowerShellInstance.Dispose();
                    PowerShellInstance = null;
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckMailboxCreation - II", ex.Message);
                }
            }
            return MailBoxCreated;
        }

        /// <summary>
        /// Returns true only when the system default proxy has an address whose absolute URI is
        /// non-empty. A null address throws inside the try, and so does any other failure; both
        /// give false.
        /// </summary>
        private bool getproxy()
        {
            bool b = false;
            try
            {
                WebProxy p = WebProxy.GetDefaultProxy();
                if (p.Address.AbsoluteUri != string.Empty)
                    b = true;
            }
            catch (Exception)
            {
                b = false;
            }
            return b;
        }

        /// <summary>
        /// Checks the table list of whichever connection DBType selects. It returns false when that
        /// connection is null or not open, and when a query throws, which is logged here.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType)
        {
            bool returnValue = false;
            object tblName = null;
            try
            {
                if (DBType == 0)
                {
                    // The OleDb branch scans every schema row and keeps only rows typed TABLE, so
                    // views and system tables never match. Names are compared ignoring case, and
                    // the scan continues after a match.
                    if (oledbconn != null && oledbconn.State == ConnectionState.Open)
                    {
                        DataTable schemaTable = null;
                        schemaTable = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int i = 0; i < schemaTable.Rows.Count; i++)
                        {
                            if (schemaTable.Rows[i].ItemArray[schemaTable.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE")
                            {
                                if (string.Equals(schemaTable.Rows[i].ItemArray[schemaTable.Columns.IndexOf("TABLE_NAME")].ToString(), TableName, StringComparison.InvariantCultureIgnoreCase) == true)
                                {
                                    returnValue = true;
                                }
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        // The name is passed as a parameter rather than concatenated. The returned
                        // name must also compare equal to TableName through CompareTo before true
                        // is returned.
                        SqlCommand command = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=@TableName", connection);
                        command.Parameters.AddWithValue("@TableName", (object)TableName ?? DBNull.Value);
                        tblName = command.ExecuteScalar();
                        command.Dispose();
                        if (tblName != null)
                        {
                            if (TableName.CompareTo(tblName) == 0)
                            {
                                returnValue = true;
                            }
                        }
                    }
                }
                else if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                {
                    // sqlite_master lists every schema object; type = 'table' limits the lookup to
                    // tables, and the returned name is compared again as in the SQL Server branch.
                    string sql = "SELECT name FROM sqlite_master WHERE type = 'table' and name = @TableName ORDER BY 1";
                    SQLiteCommand command = new SQLiteCommand(sql, sqliteConn);
                    command.Parameters.AddWithValue("@TableName", (object)TableName ?? DBNull.Value);
                    tblName = command.ExecuteScalar();
                    command.Dispose();
                    if (tblName != null)
                    {
                        if (TableName.CompareTo(tblName) == 0)
                        {
                            returnValue = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("SitePermissionUsrCtrl", "DoesTableExistsInDatabase()", ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Strings get their single quotes doubled. Numeric types have every comma removed before
        /// parsing; integer types lose every dot too, while decimal and double read the dot as the
        /// decimal point. If parsing throws, the error is logged and the value after quote
        /// doubling is returned unchanged. A null input returns the typed SQL null for the matching
        /// case.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            object returnvalue;

            try
            {
                // Quote doubling applies only when the type name is System.String; for example
                // O'Neil becomes O''Neil.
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
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbtype", ex.Message);
            }
            // returnvalue is fixed here, before the switch. A case that then fails to parse
            // returns this value, not the comma- or dot-stripped copy held in fieldValue.
            returnvalue = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    case "System.Int64":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlInt64.Null;
                        }
                        else
                        {
                            // Example: "1,234.5" becomes "1234.5" and then "12345", so Int64.Parse
                            // returns 12345.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            returnvalue = Int64.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlBytes.Null;
                        }
                        else
                        {
                            // Strings become their ASCII bytes, and Encoding.ASCII turns
                            // characters outside ASCII into '?'. The next line keeps an input that
                            // is already a byte array as it is.
                            returnvalue = System.Text.Encoding.ASCII.GetBytes(fieldValue.ToString());
                            returnvalue = fieldValue as byte[] ?? (byte[])returnvalue;
                        }
                        break;

                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlBoolean.Null;
                        }
                        else
                        {
                            // yes, no, 1 and 0 are mapped to true or false ignoring case; for
                            // example "YES" gives true. Any other text goes to Boolean.Parse,
                            // which accepts only true or false.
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
                            returnvalue = Boolean.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.DateTime":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlDateTime.Null;
                        }
                        else
                        {
                            {
                                // The result is a string, not a DateTime. Example: "03/04/2021
                                // 17:06" read with invariant culture as month/day gives
                                // "2021-03-04 17:06:00".
                                returnvalue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                                returnvalue = string.Format("{0}", returnvalue);
                            }
                        }
                        break;

                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlDateTime.Null;
                        }
                        else
                        {
                            {
                                // Follows the same conversion and string format as the DateTime
                                // case; a null input gives SqlDateTime.Null.
                                returnvalue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                                returnvalue = string.Format("{0}", returnvalue);
                            }
                        }
                        break;

                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlDecimal.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            // Invariant culture makes the dot the decimal point; for example
                            // "1,234.56" loses its comma and parses to 1234.56.
                            returnvalue = decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlDouble.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            // Same steps as the decimal case, giving a double; for example
                            // "2,500.75" parses to 2500.75.
                            returnvalue = double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlInt32.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            // Example: "12.000" loses its dot and parses to 12000. A value outside
                            // the Int32 range throws OverflowException, which the catch logs.
                            returnvalue = Int32.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.Single":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlSingle.Null;
                        }
                        else
                        {
                            {
                                // Unlike decimal and double, this parse uses the current culture
                                // and does not strip commas. The parsed number is returned as its
                                // string form.
                                returnvalue = float.Parse(fieldValue.ToString());
                                returnvalue = string.Format("{0}", returnvalue);
                            }
                        }
                        break;

                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlInt16.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            // Values outside the Int16 range after stripping, such as "40,000"
                            // giving 40000, throw OverflowException, which is logged.
                            returnvalue = Int16.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.TimeSpan":
                        if (fieldValue == null)
                        {
                            // Here a null input gives TimeSpan.Zero rather than a SQL null value.
                            returnvalue = TimeSpan.Zero;
                        }
                        else
                        {
                            // The parsed span is returned as a string; for example "1:30" parses
                            // to one hour thirty minutes and is returned as "01:30:00".
                            returnvalue = TimeSpan.Parse(fieldValue.ToString());
                            returnvalue = string.Format("{0}", returnvalue);
                        }
                        break;

                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlByte.Null;
                        }
                        else
                        {
                            // Only 0 to 255 parse; the byte is returned as its decimal string.
                            returnvalue = Byte.Parse(fieldValue.ToString());
                            returnvalue = string.Format("{0}", returnvalue);
                        }
                        break;

                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            returnvalue = SqlGuid.Null;
                        }
                        else
                        {
                            // The parsed Guid is returned in its default string form: lowercase
                            // with hyphens, whatever case or braces the input used.
                            returnvalue = Guid.Parse(fieldValue.ToString());
                            returnvalue = string.Format("{0}", returnvalue);
                        }
                        break;

                    // Every other type name, System.String included, comes here; the value is
                    // returned as its string form, or SqlString.Null when null.
                    default:
                        if (fieldValue == null)
                        {
                            returnvalue = SqlString.Null;
                        }
                        else
                        {
                            returnvalue = fieldValue;
                            returnvalue = string.Format("{0}", returnvalue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return returnvalue;
        }

        /// <summary>
        /// Fills the display name from the first word of the first name and the last word of the
        /// last name, but only when the first name is not empty. Example: "Mary Ann" and "van Dyke"
        /// give "Mary Dyke".
        /// </summary>
        private void LastName_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtFirst.Text != string.Empty)
                {
                    // The field is cleared first so that, if building the new text throws, the box
                    // is left empty instead of holding a stale name.
                    txtDisplay.Text = "";
                    txtDisplay.Text = txtFirst.Text.Split(' ').FirstOrDefault() + " " + txtLast.Text.Split(' ').LastOrDefault();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LastName_LostFocus", ex.Message);
            }
        }

        private void MailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = (TextBox)sender;
                string input = tb.Text;
                // The typed local part is joined to the domain chosen in the combo box. A null
                // selection makes this line throw, which is logged, and the error display is left
                // as it was.
                string domain = ((DetailNotion)cboDomainAddress.SelectedItem).ItemVal;

                string TestEmail = string.Format("{0}@{1}", tb.Text.Trim(), domain);
                if (!IsValidEmail(TestEmail))
                {
                    txtError.Visibility = Visibility.Visible;
                    lblError.Visibility = Visibility.Visible;
                    btnCreate.IsEnabled = false;
                }
                else if (txtError.Visibility == Visibility.Visible)
                {
                    txtError.Visibility = Visibility.Collapsed;
                    lblError.Visibility = Visibility.Collapsed;
                    btnCreate.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAddress_TextChanged - I", ex.Message);
            }
        }

        /// <summary>
        /// Returns false for null or empty input, for a regex timeout, or for a domain that cannot
        /// be converted to ASCII. Otherwise it returns whether the rewritten address matches the
        /// pattern below.
        /// </summary>
        public bool IsValidEmail(string strIn)
        {
            // invalid is an instance field that DomainMapper sets during the Replace call, so it
            // must be cleared at the start of every call.
            invalid = false;
            if (string.IsNullOrEmpty(strIn))
                return false;

            // Use IdnMapping class to convert Unicode domain names.
            try
            {
                // Group 1 is the first '@' and group 2 everything after it. DomainMapper replaces
                // that domain with its ASCII form, so non-ASCII domains can pass the ASCII-only
                // pattern.
                strIn = Regex.Replace(strIn, @"(@)(.+)$", this.DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }

            if (invalid)
                return false;

            // Return true if strIn is in valid e-mail format.
            try
            {
                // The local part must be either a quoted string, or start and end with a letter or
                // digit with no two dots in a row. The domain must be either a bracketed
                // dotted-quad literal, or labels ending in a final label of 2 to 24 characters.
                // Case is ignored.
                return Regex.IsMatch(strIn,
                       @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                       @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                       RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Match evaluator for IsValidEmail. It returns '@' followed by the domain converted with
        /// IdnMapping.GetAscii; when the domain cannot be converted, the original text is kept and
        /// invalid is set.
        /// </summary>
        private string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                invalid = true;
            }
            return match.Groups[1].Value + domainName;
        }

        /// <summary>
        /// Mails one user's name and temporary password to every address in strToAddress. Errors
        /// are only logged, so the returned task finishes without throwing and the caller is not
        /// told whether delivery worked.
        /// </summary>
        private async Task SendEmail(string ResetUserName, string ResetPassword, string strToAddress)
        {
            try
            {
                char ch = ';';
                string errorMessage = string.Empty;
                // The stored account is both the SMTP login and the sender address. From is set
                // only when that name is non-empty.
                string username = Valuestore.UserName;
                string password = Valuestore.Password;

                string smtpServer = "smtp.office365.com";
                int port = 587;
                string strfromAddress = Valuestore.UserName;

                MailMessage mailMessage = new MailMessage();
                if (!string.IsNullOrEmpty(strfromAddress))
                {
                    mailMessage.From = new MailAddress(strfromAddress);
                }
                foreach (string mailaddress in strToAddress.Split(ch))
                {
                    if (!string.IsNullOrEmpty(mailaddress))
                    {
                        mailMessage.To.Add(mailaddress);
                    }
                }

                mailMessage.Subject = "User account information";
                string addString = "<br /><br /><br /><hr color=\"#0000ff\" style=\"font-size: 12pt; font-family: Times New Roman\" /><span style=\"font-size: 10pt; font-family: Tahoma\">This is automatically" +
                       " generated mail from Pelvera Office 365 Management Suite v6.3 Please visit </span><a href=\"http://www.pelvera.com/\"><span style=\"font-size: 10pt; font-family: Tahoma\">" +
                       "www.pelvera.com</span></a><span style=\"font-size: 10pt; font-family: Tahoma\"> for updates and more products.</span>";
                string addString1 = Environment.NewLine + Environment.NewLine + Environment.NewLine + "This is automatically" +
                       " generated mail from Pelvera Office 365 Management Suite v6.3 Please visit www.pelvera.com for updates and more products.";

                // The user name and temporary password are placed in the body as plain text.
                string addtext = "The following list contains temporary passwords for newly created or modified user accounts." + Environment.NewLine +
                    Environment.NewLine + "User Name:" + ResetUserName + Environment.NewLine + "Temporary Password:" + ResetPassword
                    + Environment.NewLine + Environment.NewLine + "Once your end users have successfully signed in with their temporary passwords, they can create a new passwords.";
                mailMessage.IsBodyHtml = true;

                // Two alternate views are attached: plain text, and HTML in which every line break
                // becomes <br />. Each view has a footer matching its format.
                AlternateView plainView = AlternateView.CreateAlternateViewFromString
                   (addtext + addString1, null, "text/plain");
                AlternateView htmlView = AlternateView.CreateAlternateViewFromString
                    (addtext.Replace(Environment.NewLine, "<br />").Replace("\n", "<br />") + addString, null, "text/html");
                mailMessage.AlternateViews.Add(plainView);
                mailMessage.AlternateViews.Add(htmlView);

                mailMessage.Body = addtext;


                // Port 587 with EnableSsl set uses STARTTLS on the submission port. The stored
                // user name and password are the credentials.
                SmtpClient smtpClient = new SmtpClient(smtpServer);
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new NetworkCredential(username, password);
                smtpClient.Port = port;
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.EnableSsl = true;

                try
                {
                    await smtpClient.SendMailAsync(mailMessage);
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail()", ResetUserName + " - E-mail Sent Succesfully");

                }
                catch (SmtpFailedRecipientsException ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", ResetUserName + " - " + ex.Message);

                    errorMessage = "Failed to deliver message to following recipients.";
                    // One log entry is written per failed recipient, each naming that recipient's
                    // address.
                    for (int i = 0; i < ex.InnerExceptions.Length; i++)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - Failed to deliver message to " + ex.InnerExceptions[i].FailedRecipient, ex.Message);
                        errorMessage += Environment.NewLine + ex.InnerExceptions[i].FailedRecipient;
                    }
                    return;
                }
                catch (SmtpException ex)
                {
                    errorMessage += ex.Message;
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail - SMTPException", ResetUserName + " - " + ex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    errorMessage += ex.Message;
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail", ResetUserName + " - " + ex.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "SendEmail()", ex.Message);
            }
        }
    }
}
