/*
 * Fetches the tenant's users from the Graph directory client and stores a snapshot of them in the
 * database named by the server settings, then can reload the grid. EnumerateTenantUser reads a
 * settings XML to get a connection object and a backend selector: 0 is Access through OleDb, 1 is
 * SQL Server and 2 is SQLite. For that backend it creates the user snapshot table and an
 * edit-audit table when they are missing, and otherwise reads the highest stored session index. It
 * then pages through the directory users, maps each user into a row of the dbTableLicense staging
 * table, and writes those rows with the method that suits the connection type. Most failures are
 * logged per row or per stage rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Management.Automation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using PelveraTaskScheduler;
using MailSuite.Support;
using System.Security;
using Pelvera.Office.Application.Authentication;
using Pelvera.Office.Application.Trigger;
using MailSuite.Support.Authentication;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Visualization;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.Client;
using System.Windows.Documents;
using Pelvera.Office.Application.Reports.FileManager;
using LicenseManager;
using System.Windows.Controls.DataVisualization.Charting;
using Microsoft.Online.Administration;
using System.Threading.Tasks.Dataflow;
using Pelvera.Office.Application.Settings.ServerConfigurationManager;
using Pelvera.Office.Application.Menu;
using Pelvera.Office.Application.Reports;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for EditUserTenant.xaml
    /// </summary>
    public partial class EditUserTenant : UserControl
    {
        /// <summary>
        /// Kept as a field of the control. No code shown here reads or writes it.
        /// </summary>
        private UserCorrection usrCorrect;

        private DataTable grdUserTable;
        private int dRowUpdate;
        private int cmdCount;
        /// <summary>
        /// Base for the Session Index written on every staged row, which gets this value plus one.
        /// Example: with sessionIndex at 0, each row is stored with Session Index 1.
        /// </summary>
        private int sessionIndex;
        private bool isProcessEnded;
        /// <summary>
        /// Set by the constructor to the most recently created instance, so other code can reach
        /// the live control through the type. A second construction replaces the earlier reference.
        /// </summary>
        public static EditUserTenant editUser;

        /// <summary>
        /// Passed as the module name on every error-log entry written by this control.
        /// </summary>
        private string ModuleName = "EditUserTenant";

        private int rowPosition = -1;
        private int colPosition = -1;

        private System.Data.DataTable dtDisplayTable = new System.Data.DataTable();
        private System.Data.DataTable dtReserveGroup = new System.Data.DataTable();
        private System.Data.DataTable dtGrpDisplay = new System.Data.DataTable();
        private System.Collections.Generic.List<string> lstGetIT = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<string> lstPropDialog = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Staging table filled with one row per directory user before the rows are written to the
        /// database. Its column order matches the SQL Server table created in EnumerateTenantUser,
        /// because the bulk copy relies on that order.
        /// </summary>
        private System.Data.DataTable dbTableLicense = new System.Data.DataTable();
        /// <summary>
        /// Keep the source values in copy.
        /// </summary>
        private System.Collections.Generic.List<DataRowValues> lstCopy = new System.Collections.Generic.List<DataRowValues>();
        private System.Data.DataTable groupedTable = new System.Data.DataTable();
        private System.Data.DataTable dtDialog = new System.Data.DataTable();
        private System.Data.DataTable UsersTable = new System.Data.DataTable();

        /// <summary>
        /// Find a cell was modified or not.
        /// </summary>
        private bool isTextChanged;
        /// <summary>
        /// Set the check and uncheck
        /// </summary>
        private bool isAllClear;
        /// <summary>
        /// Set bool is row check status
        /// </summary>
        private bool isChecked;

        private bool isStarted;
        /// <summary>
        /// Set auto refresh status
        /// </summary>
        public bool isRetrieve = false;
        private string refshText = string.Empty;
        private string strGUID = string.Empty;
        /// <summary>
        /// To Store the Value Which is Modified
        /// </summary>
        private string strChangeVal = string.Empty;
        private string strHeaderVal = string.Empty;


        Pelvera.Office.Application.UI.ProcessStatusUpdater objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
        private string strErrorMsg = string.Empty;
        DataGridColumn dgridColumn;


        DataRowValues drVal;

        /// <summary>
        /// Publishes this instance through the static editUser field after the XAML components are
        /// built, so the field is never set to a half-initialised control.
        /// </summary>
        public EditUserTenant(int x)
        {
            InitializeComponent();
            editUser = this;
        }
        string strQueryValues = string.Empty;

        private static string LocationSet { get; set; }
        /// <summary>
        /// Creates the tables if needed, loads all directory users into dbTableLicense and saves
        /// them. When doCheck is true, the loading panel is shown and later hidden around the work.
        /// When doHide is false, the grid is refilled afterwards. The UserName and Password
        /// arguments are not read in the shown body.
        /// </summary>
        private void EnumerateTenantUser(string UserName, string Password, bool doCheck, bool doHide)
        {
            if (doCheck == true)
            { LoadingPanelStart(); }
            AdvancedUserPicker.isUsrEnumerate = false;
            // Starts as an empty string and keeps that value when a table is created in this call.
            // The later check then skips parsing, because no MAX query ran.
            object MaxSessionInfoID = "";
            // Target table for the user snapshot rows. commitTableName names the table that
            // records applied edits, and that table is only created here.
            string TableName = "GetTenantUserV12_tbl_2";
            string commitTableName = "GetUserEditDetails12_tbl_1";
            ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
            #region Identify  whether it is Access based
            short btype = 0;

            string serveraddress = string.Empty;
            string userName = string.Empty;
            string userPWD = string.Empty;
            short pBasic = 0;


            string folder = getLogFOlder();

            // Builds the settings file path from the log folder, a fixed settings folder name and
            // ServerSettings.XML.
            string p = string.Format(@"{0}\{1}\{2}.XML", folder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            // Returns the connection object and fills the ref values from the XML for the current
            // tenant. pBasic decides which backend branch runs and which connection type the
            // object is cast to.
            object connection = dbSettings.GetSqlServerSettingsFromXML(p, ref btype, ref serveraddress,
               ref userName, ref userPWD, ref pBasic, MailSuite.Support.Valuestore.TenantName);

            #endregion
            // Access backend: the returned object is used as an OleDbConnection. The SQL Server
            // and SQLite arguments are fresh instances that only fill their slots in the existence
            // check, whose last argument is 0.
            if (pBasic == 0)
            {

                OleDbConnection accesscon = (OleDbConnection)connection;
                SqlConnection sqlCon = new SqlConnection();
                SQLiteConnection sqliteCon = new SQLiteConnection();

                if (!DoesTableExistInDatabase(TableName, sqlCon, accesscon, sqliteCon, 0))
                {

                    // Access schema uses LONGTEXT columns and keeps the session number in
                    // [MSession IndexID]. The max-session query below reads that same column.
                    string createsql = "CREATE TABLE [" + TableName + "] ([GUID] LONGTEXT, " +
                       "[Display Name] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT,  " +
                                "[EmailID] LONGTEXT, [Designation] LONGTEXT, [Department] LONGTEXT, [Office] LONGTEXT, [Mobile Phone] LONGTEXT,  " +
                                "[Office Phone] LONGTEXT, [FAX] LONGTEXT, [Street Address] LONGTEXT, " +
                                "[City] LONGTEXT, [State] LONGTEXT, [Zip] LONGTEXT, [Country] LONGTEXT," +
                                " [MSession IndexID] integer, [Refreshed On] datetime, [Location] LONGTEXT)";
                    using (OleDbCommand cmd = new OleDbCommand(createsql,
                 (OleDbConnection)accesscon))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    // On an empty table MAX returns DBNull, whose ToString is empty, so the later
                    // parse is skipped.
                    using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + TableName, (OleDbConnection)accesscon))
                    {
                        MaxSessionInfoID = cmd.ExecuteScalar();
                    }
                }
                if (!DoesTableExistInDatabase(commitTableName, sqlCon, accesscon, sqliteCon, 0))
                {

                    // Edit-audit table with one row per applied change: who was changed, which
                    // column, the new value, who applied it, from where and when.
                    string createsql = "CREATE TABLE [" + commitTableName + "] ([Guid] LONGTEXT, " +
                       "[User Name] LONGTEXT, [Column Changed] LONGTEXT, [After Change] LONGTEXT,  " +
                                "[Applied By] LONGTEXT, [Applied From] LONGTEXT, [Applied On] datetime)";
                    using (OleDbCommand cmd = new OleDbCommand(createsql,
                 (OleDbConnection)accesscon))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }


            }
            else if (pBasic == 1)
            {

                SqlConnection accesscon = (SqlConnection)connection;

                OleDbConnection oledbCon = new OleDbConnection();
                SQLiteConnection sqliteCon = new SQLiteConnection();
                if (!DoesTableExistInDatabase(TableName, accesscon, oledbCon, sqliteCon, 1))
                {


                    // Column order here must match the order in which dbTableLicense columns are
                    // added, because SqlBulkCopy without column mappings pairs columns by
                    // position. Example: the 17th staged column, Session Index, lands in the 17th
                    // table column, [Session Index].
                    string createsql = "CREATE TABLE " + TableName + " ([Display name] [nvarchar](max) NULL, " +
                                "[EmailID] [nvarchar](max) NULL, [Distinguished Name] [nvarchar](max) NULL,[Alias] [nvarchar](max) NULL,[Identity] [nvarchar](max) NULL,[ObjectType] [nvarchar](max) NULL,[Recipient Type] [nvarchar](max) NULL," +
                                "[First name] [nvarchar](max) NULL ,[Last Name] [nvarchar](max) NULL," +
                                "[Department] [nvarchar](max) NULL,[Designation] [nvarchar](max) NULL, " +
                                "[City] [nvarchar](max) NULL, [State] [nvarchar](max) NULL," +
                                "[Country] [nvarchar](max) NULL,[Usage location][nvarchar](max) NULL,  " +
                                "[Created Date] [nvarchar](max) NULL, [Session Index] [int] NULL, [Refreshed On] [datetime] NULL )";
                    using (SqlCommand cmd = new SqlCommand(createsql,
                 (SqlConnection)accesscon))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + TableName, (SqlConnection)accesscon))
                    {
                        MaxSessionInfoID = cmd.ExecuteScalar();
                    }
                }
                if (!DoesTableExistInDatabase(commitTableName, accesscon, oledbCon, sqliteCon, 1))
                {


                    string createsql = "CREATE TABLE " + commitTableName + " ([GUID] [nvarchar](max) NULL, " +
                               "[User Name] [nvarchar](max) NULL, [Column Changed] [nvarchar](max) NULL, " +
                               "[After Change] [nvarchar](max) NULL, [Applied By] [nvarchar](max) NULL, " +
                               "[Applied From] [nvarchar](max) NULL, [Applied On] [datetime] NULL)";
                    using (SqlCommand cmd = new SqlCommand(createsql,
                 (SqlConnection)accesscon))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

            }
            else if (pBasic == 2)
            {
                SqlConnection sqlCon = new SqlConnection();
                OleDbConnection accesscon = new OleDbConnection();
                SQLiteConnection sqliteCon = (SQLiteConnection)connection;
                if (!DoesTableExistInDatabase(TableName, sqlCon, accesscon, sqliteCon, 2))
                {
                    // A failed SQLite table creation is logged and the method keeps going. The
                    // inserts that follow can then fail one row at a time, and each failure is
                    // logged.
                    try
                    {
                        string createsql = "CREATE TABLE " + TableName + " ([Display name] [nvarchar] NULL, " +
                                "[EmailID] [nvarchar] NULL, [Distinguished Name] [nvarchar] NULL,[Alias] [nvarchar] NULL,[Identity] [nvarchar] NULL,[ObjectType] [nvarchar] NULL,[Recipient Type] [nvarchar] NULL," +
                                "[First name] [nvarchar] NULL ,[Last Name] [nvarchar] NULL,[Department] [nvarchar] NULL," +
                                "[Designation] [nvarchar] NULL, " +
                                "[City] [nvarchar] NULL, [State] [nvarchar] NULL," +
                                "[Country] [nvarchar] NULL,[Usage location][nvarchar] NULL,  " +
                                "[Created Date] [nvarchar] NULL, [Session Index] [int] NULL, [Refreshed On] [datetime] NULL )";


                        using (SQLiteCommand cmd = new SQLiteCommand(createsql,
                     (SQLiteConnection)sqliteCon))
                        { cmd.ExecuteNonQuery(); }
                    }
                    catch (Exception ex)
                    { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message); }
                }
                else
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + TableName, (SQLiteConnection)sqliteCon))
                    {
                        MaxSessionInfoID = cmd.ExecuteScalar();
                    }
                }
                if (!DoesTableExistInDatabase(commitTableName, sqlCon, accesscon, sqliteCon, 2))
                {

                    string createsql = "CREATE TABLE " + commitTableName + " ([GUID] [nvarchar] NULL, " +
                               "[User Name] [nvarchar] NULL, [Column Changed] [nvarchar] NULL, " +
                               "[After Change] [nvarchar] NULL, [Applied By] [nvarchar] NULL, " +
                               "[Applied From] [nvarchar] NULL, [Applied On] [datetime] NULL)";
                    using (SQLiteCommand cmd = new SQLiteCommand(createsql,
                 (SQLiteConnection)sqliteCon))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }


            }
            // Runs only when a MAX query returned a value. A newly created table or an empty one
            // leaves an empty string here.
            if (!string.IsNullOrEmpty(MaxSessionInfoID.ToString()))
            {
                int Sessioncount = int.Parse(MaxSessionInfoID.ToString()) + 1;
            }
            try
            {
                // Column names and order define the staged row layout. The SQL Server bulk copy
                // maps by this order, while the OleDb and SQLite inserts name each column
                // explicitly.
                dbTableLicense.Columns.Add("Display name", typeof(string));
                dbTableLicense.Columns.Add("EmailID", typeof(string));
                dbTableLicense.Columns.Add("Distinguished Name", typeof(string));
                dbTableLicense.Columns.Add("Alias", typeof(string));
                dbTableLicense.Columns.Add("Identity", typeof(string));
                dbTableLicense.Columns.Add("ObjectType", typeof(string));
                dbTableLicense.Columns.Add("Recipient Type", typeof(string));
                dbTableLicense.Columns.Add("First name", typeof(string));
                dbTableLicense.Columns.Add("Last name", typeof(string));
                dbTableLicense.Columns.Add("Department", typeof(string));
                dbTableLicense.Columns.Add("Designation", typeof(string));
                dbTableLicense.Columns.Add("City", typeof(string));
                dbTableLicense.Columns.Add("State", typeof(string));
                dbTableLicense.Columns.Add("Country", typeof(string));
                dbTableLicense.Columns.Add("Usage location", typeof(string));
                dbTableLicense.Columns.Add("Created Date", typeof(string));
                dbTableLicense.Columns.Add("Session Index", typeof(int));
                // No type is given, so the column holds strings by the DataColumn default.
                dbTableLicense.Columns.Add("Refreshed On");


                // If the timestamp conversion throws, the error is logged and refresh stays null
                // for every row of this run.
                object refresh = null;
                try
                {
                    // Formats the current time with an invariant pattern before converting it. The
                    // stored value then does not depend on the user's regional date format.
                    refresh = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 2", ex.Message);
                }

                try
                {
                    // Blocks on .Result for each page request, so the caller waits until the
                    // directory call finishes or throws into the surrounding catch.
                    var activeDirectoryClient = MailSuite.Support.Common.GetActiveDirectoryClient();
                    List<Microsoft.Azure.ActiveDirectory.GraphClient.IUser> users = new List<Microsoft.Azure.ActiveDirectory.GraphClient.IUser>();

                    var usersCollection = activeDirectoryClient.Users.ExecuteAsync().Result;
                    bool connectFlag = false;
                    // Collects every page before any row is built. The flag is reset each pass and
                    // set again only when another page was fetched, so the loop ends after the
                    // last page.
                    do
                    {
                        connectFlag = false;
                        List<Microsoft.Azure.ActiveDirectory.GraphClient.IUser> usersList = usersCollection.CurrentPage.ToList();

                        foreach (Microsoft.Azure.ActiveDirectory.GraphClient.IUser user in usersList)
                        {
                            users.Add(user);
                        }
                        if (usersCollection.MorePagesAvailable)
                        {
                            usersCollection = usersCollection.GetNextPageAsync().Result;
                            connectFlag = true;
                        }
                    }
                    while (connectFlag);



                    // Each user is mapped inside its own try. A user whose mapping throws is
                    // logged and left out, and the rest are still staged.
                    foreach (Microsoft.Azure.ActiveDirectory.GraphClient.IUser cloudUserCollection in users)
                    {
                        try
                        {

                            System.Data.DataRow drDefault = dbTableLicense.NewRow();
                            var displayeName = cloudUserCollection.DisplayName;
                            // Display name and Alias both get the display name with all spaces
                            // removed. Example: "Ann Lee" becomes "AnnLee". A user with no display
                            // name makes Replace throw, and that user is skipped by the catch
                            // below.
                            drDefault["Display name"] = displayeName.Replace(" ", "");
                            drDefault["EmailID"] = cloudUserCollection.UserPrincipalName;
                            // Distinguished Name is always empty, and ObjectType receives the user
                            // principal name, the same value as EmailID.
                            drDefault["Distinguished Name"] = "";
                            drDefault["Alias"] = displayeName.Replace(" ", "");
                            drDefault["Identity"] = cloudUserCollection.ObjectId;
                            drDefault["ObjectType"] = cloudUserCollection.UserPrincipalName;
                            drDefault["Recipient Type"] = cloudUserCollection.UserType;
                            drDefault["First Name"] = cloudUserCollection.GivenName;
                            drDefault["Last Name"] = cloudUserCollection.Surname;
                            drDefault["Department"] = cloudUserCollection.Department;
                            drDefault["Designation"] = cloudUserCollection.JobTitle;
                            drDefault["City"] = cloudUserCollection.City;
                            drDefault["State"] = cloudUserCollection.State;
                            drDefault["Country"] = cloudUserCollection.Country;
                            drDefault["Usage Location"] = cloudUserCollection.UsageLocation;
                            // Records the local time of this run, formatted with the current
                            // culture. It is not the account's creation date in the directory.
                            drDefault["Created Date"] = DateTime.Now.ToString();
                            // Every row of one run shares the same index, taken from the
                            // sessionIndex field rather than the MAX value read earlier.
                            drDefault["Session Index"] = (sessionIndex + 1);
                            drDefault["Refreshed On"] = refresh;
                            dbTableLicense.Rows.Add(drDefault);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                        }
                    }
                    // Nothing is written when no users were staged. The grid refill below still
                    // runs when doHide is false.
                    if (dbTableLicense.Rows.Count > 0)
                    {
                        // Picks the write path from the connection's type name, which appears in
                        // its ToString text. Anything that is neither SqlConnection nor
                        // OleDbConnection falls to the SQLite branch.
                        if (connection.ToString().ToLower().Contains("sqlconnection"))
                        {
                            SqlConnection accessConnection = (SqlConnection)connection;
                            try
                            {
                                // Open throws when the connection is already open. The empty catch
                                // lets an already-open connection be used as it is.
                                accessConnection.Open();
                            }
                            catch { }
                            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(accessConnection))
                            {
                                // Sends rows in batches of 100, and a timeout of 0 lets the copy
                                // run with no time limit.
                                bulkCopy.BatchSize = 100;
                                bulkCopy.BulkCopyTimeout = 0;
                                bulkCopy.DestinationTableName = TableName;
                                bulkCopy.WriteToServer(dbTableLicense);
                            }
                        }
                        else if (connection.ToString().ToLower().Contains("oledbconnection"))
                        {
                            OleDbConnection objConnection = (OleDbConnection)connection;
                            try
                            {
                                objConnection.Open();
                            }
                            catch { }
                            // Each row is inserted by its own OleDbCommand with no transaction. A
                            // failed row is logged and skipped while the other rows are still
                            // written.
                            foreach (DataRow currRow in dbTableLicense.Rows)
                            {
                                try
                                {
                                    StringBuilder strSQL = new StringBuilder();
                                    strSQL.Append(string.Format("INSERT INTO [{0}] ", TableName));
                                    strSQL.Append("(");

                                    foreach (DataColumn col in dbTableLicense.Columns)
                                    {

                                        try
                                        {
                                            strSQL.Append(string.Format("[{0}], ", col.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                        }
                                    }
                                    // Removes the comma of the trailing ", " and leaves the space
                                    // in place. Example: "([Alias], [City], " becomes "([Alias],
                                    // [City] " before ")" is appended.
                                    strSQL.Remove(strSQL.Length - 2, 1);

                                    strSQL.Append(")");
                                    strSQL.Append(" VALUES (");
                                    List<object> paramValues = new List<object>();
                                    foreach (DataColumn col in dbTableLicense.Columns)
                                    {
                                        string currVal = currRow[col.ColumnName].ToString();
                                        // Empty strings are stored as DBNull. DBNull's own
                                        // ToString is also empty, so missing values stay null
                                        // rather than becoming empty text.
                                        paramValues.Add(currVal == "" ? (object)DBNull.Value : currRow[col.ColumnName]);
                                        // OleDb parameters are positional "?" markers. Values are
                                        // added in the same column loop as the markers, so each
                                        // value lines up with its column.
                                        strSQL.Append("?, ");
                                    }
                                    strSQL.Remove(strSQL.Length - 2, 1);

                                    string final = strSQL.Append(")").ToString();
                                    // Collapses doubled brackets into single ones, so a name that
                                    // already carried brackets is not wrapped twice.
                                    if (final.ToLower().Contains("[["))
                                    {
                                        final = final.Replace("[[", "[");
                                    }
                                    if (final.ToLower().Contains("]]"))
                                    {
                                        final = final.Replace("]]", "]");
                                    }
                                    OleDbCommand insertLicInfo = new OleDbCommand(final, objConnection);
                                    foreach (object paramValue in paramValues)
                                    {
                                        insertLicInfo.Parameters.AddWithValue("?", paramValue);
                                    }

                                    insertLicInfo.ExecuteNonQuery();

                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateTenantUser - foreach", ex.Message);
                                }


                            }
                        }
                        else
                        {
                            // SQLite path: one command object is reused for all rows, and every
                            // insert runs inside a single transaction.
                            SQLiteConnection objConnection = (SQLiteConnection)connection;
                            try
                            {
                                objConnection.Open();
                            }
                            catch { }
                            #region Execution data migration to licenseinfo table
                            using (SQLiteTransaction transaction = objConnection.BeginTransaction())
                            {
                                using (SQLiteCommand _cmd = objConnection.CreateCommand())
                                {
                                    foreach (DataRow currRow in dbTableLicense.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder strSQL = new StringBuilder();
                                            strSQL.Append(string.Format("INSERT INTO [{0}] ", TableName));
                                            strSQL.Append("(");

                                            foreach (DataColumn col in dbTableLicense.Columns)
                                            {
                                                try
                                                {

                                                    strSQL.Append(string.Format("[{0}], ", col.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                                }

                                            }
                                            strSQL.Remove(strSQL.Length - 2, 1);

                                            strSQL.Append(")");
                                            strSQL.Append(" VALUES (");
                                            // Clears the previous row's parameters. Without this,
                                            // the named parameters @p0, @p1 and so on would be
                                            // added again for each row.
                                            _cmd.Parameters.Clear();
                                            int paramIndex = 0;
                                            foreach (DataColumn col in dbTableLicense.Columns)
                                            {
                                                string currVal = currRow[col.ColumnName].ToString();
                                                // Parameter names follow the column position.
                                                // Example: the third column gets @p2, and its name
                                                // is written into the VALUES list at the same step.
                                                string paramName = "@p" + paramIndex.ToString(CultureInfo.InvariantCulture);
                                                paramIndex++;
                                                _cmd.Parameters.AddWithValue(paramName, currVal == "" ? (object)DBNull.Value : currRow[col.ColumnName]);
                                                strSQL.Append(paramName + ", ");
                                            }
                                            // Same trailing-separator removal as on the OleDb
                                            // path. The text "@p0, @p1, " ends as "@p0, @p1 ".
                                            strSQL.Remove(strSQL.Length - 2, 1);
                                            string re = strSQL.Append(")").ToString();
                                            if (re.ToLower().Contains("[["))
                                            {
                                                re = re.Replace("[[", "[");
                                            }
                                            if (re.ToLower().Contains("]]"))
                                            {
                                                re = re.Replace("]]", "]");
                                            }
                                            _cmd.CommandText = re;

                                            _cmd.ExecuteNonQuery();

                                        }
                                        catch (Exception ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateTenantUser - foreach", ex.Message);
                                        }


                                    }
                                    // Commits after the loop whatever the per-row results were.
                                    // Rows whose insert threw are logged and left out, while the
                                    // successful rows are saved together.
                                    transaction.Commit();
                                    _cmd.Dispose();
                                }
                            }
                            #endregion
                        }
                    }
                    // With doHide false the grid is refilled through FillTenantUser after the
                    // snapshot is stored. A caller that only wants the data saved passes true.
                    if (doHide == false)
                    {
                        FillTenantUser(false);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in the directory fetch or in the bulk write lands here. It is
                    // logged and ConnectionNotAvailable is called.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                    ConnectionNotAvailable();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
            }
            // Hides the loading panel only when doCheck started it, so the start and stop calls
            // stay paired for this run.
            if (doCheck == true)
            { LoadingPanelStop(true); }
        }
    }
}
