/*
 * Collects Exchange Online mailbox and mobile-device listings over remote PowerShell and appends
 * them to a report table in Access, SQL Server or SQLite, whichever the settings XML selects. Both
 * public methods take the same path. They load the connection and engine flag from settings,
 * create the target table on first use or else read the highest session number, open a WSMan
 * runspace, run one cmdlet with unlimited result size, and write each returned object as one row
 * through InsertCollectedRow. Every row written in one call shares one session number, one above
 * the previous maximum, and one refresh timestamp, so a run can be told apart from earlier runs.
 * From building the credentials onward, failures are logged rather than thrown, and afterwards a
 * report is delivered unless the shared filledFromDatabase flag is set.
 */
using System;
using System.IO;
using System.Web;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using MailSuite.Support;
using System.Net.Mail;
using IxneVio;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Data.OleDb;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ComponentModel;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Collections.Generic;
using System.Linq.Expressions;
using TenantAdministration = Microsoft.Online.SharePoint.TenantAdministration;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using Task = System.Threading.Tasks.Task;
using System.Security;
using System.Reflection.Emit;
using System.Web.UI.WebControls;
using System.Threading;
using SPOnlineReporter;
using Pelvera.Office.Application;
using System.Data.SQLite;
using System.Data.SqlClient;
using Office365Reporting;

namespace Office365Reporting
{
    partial class AdminRoleReporter
    {
        /// <summary>
        /// Runs Get-Mailbox for the whole tenant and stores one GetMailbox_tbl row per mailbox
        /// returned, with its IsShared flag as a Yes/No column; the code does not filter out
        /// non-shared mailboxes. UserName and Password become the remote session credentials. Table
        /// setup happens before any remote call, and exceptions from that database part are not
        /// caught inside this method.
        /// </summary>
        public void EnumerateSharedFolder(string UserName, string Password, ManagerXmlDetails xmlData)
        {
            int SelectedID;
            // Starts as an empty string so that, when the table has just been created and no MAX
            // query runs, the session-number step below falls through to 1.
            Object Cell_Value = string.Empty;
            string DatabaseTable = "GetMailbox_tbl";
            // Taken once per call, so every row of this run gets the same Refreshed On value.
            // Formatting through MM/dd/yyyy HH:mm:ss with the invariant culture drops any fraction
            // of a second before conversion.
            Object DateTimevalue = ConvertObjectToDbValue(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

            DatabaseSettings OSettings = new DatabaseSettings();
            string lsAppDataPath = getLogFOlder();

            // Builds the ServerSettings.XML path under the folder returned by getLogFOlder; the
            // tenant name is passed along with it on the next call.
            string lszSettingsFilePath = string.Format("{0}\\{1}\\{2}.XML", lsAppDataPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string szSQLServerName = string.Empty;
            string szSQLUserName = string.Empty;
            string szSQLPassWord = string.Empty;

            short dwEncryptionKeyFlag = (short)0;
            short dwDatabaseFlag = (short)0;

            // Fills the server fields and the engine flag by ref and returns a connection whose
            // type the flag decides: the branches below cast it for flag 0 to OleDbConnection, 1
            // to SqlConnection and 2 to SQLiteConnection. For any other flag no branch runs,
            // Cell_Value stays empty, the session number becomes 1 and InsertCollectedRow writes
            // nothing.
            Object objConnection = OSettings.GetSqlServerSettingsFromXML(lszSettingsFilePath, ref dwEncryptionKeyFlag, ref szSQLServerName, ref szSQLUserName, ref szSQLPassWord, ref dwDatabaseFlag, Valuestore.TenantName);
            if (dwDatabaseFlag == (short)0)
            {
                OleDbConnection AccessConnection = (OleDbConnection)objConnection;
                SqlConnection SqlConn = new SqlConnection();
                SQLiteConnection SQLConn = new SQLiteConnection();
                // DoesTableExistInDatabase takes one connection of each kind plus the flag; only
                // the OleDb one here comes from the settings.
                if (!DoesTableExistInDatabase(DatabaseTable, SqlConn, AccessConnection, SQLConn, (short)0))
                {
                    // Column order here must match the order of values passed to
                    // InsertCollectedRow, because the insert names no columns. Access text columns
                    // are LONGTEXT, where the other engines use nvarchar.
                    using (OleDbCommand objcmd = new OleDbCommand("CREATE TABLE [" + DatabaseTable + "] " + "([User Name] LONGTEXT, [Display Name] LONGTEXT, [Identity] LONGTEXT, [Alias] LONGTEXT, [Location] LONGTEXT, [Mail Address] LONGTEXT, [Account Disabled] LONGTEXT, [Created Date] datetime, [Mailbox When Created] datetime, [Modified Date] datetime, [IsShared] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)", AccessConnection))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    // MAX returns one row even when the table is empty; then the value is DBNull,
                    // whose ToString is empty, so numbering restarts at 1.
                    using (OleDbCommand objcmd = new OleDbCommand("select MAX([MSession IndexID]) from " + DatabaseTable, AccessConnection))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }
            else if (dwDatabaseFlag == (short)1)
            {
                // SQL Server branch: the same create-or-read-maximum step, with nvarchar(max)
                // columns in the same order as the Access table.
                SqlConnection objconnection = (SqlConnection)objConnection;
                OleDbConnection SqlConn = null;
                SQLiteConnection SQLConn = new SQLiteConnection();
                if (!DoesTableExistInDatabase(DatabaseTable, objconnection, SqlConn, SQLConn, (short)1))
                {
                    using (SqlCommand objcmd = new SqlCommand("CREATE TABLE " + DatabaseTable + " " + "([User Name] [nvarchar](max) NULL, " + "[Display Name][nvarchar](max) NULL, " + "[Identity][nvarchar](max) NULL, " + "[Alias] [nvarchar](max)  NULL, " + "[Location] [nvarchar](max) NULL, " + "[Mail Address] [nvarchar](max) NULL, " + "[Account Disabled] [nvarchar](max) NULL, " + "[Created Date] [datetime] NULL, " + "[Mailbox When Created] [datetime] NULL, " + "[Modified Date] [datetime] NULL, " + "[IsShared] [nvarchar](max) NULL, " + "[MSession IndexID] [int] NULL, " + "[Refreshed On] [datetime] NULL" + ")", objconnection))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand objcmd = new SqlCommand("select MAX([MSession IndexID]) from " + DatabaseTable, objconnection))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }
            else if (dwDatabaseFlag == (short)2)
            {
                SqlConnection SqlConnection = new SqlConnection();
                OleDbConnection AccessConn = null;
                // SQLite branch: the same columns again, with nvarchar text and no length, checked
                // and created on the connection the settings returned.
                SQLiteConnection SQLiteConn = (SQLiteConnection)objConnection;
                if (!DoesTableExistInDatabase(DatabaseTable, SqlConnection, AccessConn, SQLiteConn, dwDatabaseFlag))
                {
                    using (SQLiteCommand objcmd = new SQLiteCommand("CREATE TABLE " + DatabaseTable + " " + "([User Name] [nvarchar] NULL, " + "[Display Name][nvarchar] NULL, " + "[Identity][nvarchar] NULL, " + "[Alias] [nvarchar]  NULL, " + "[Location] [nvarchar] NULL, " + "[Mail Address] [nvarchar] NULL, " + "[Account Disabled] [nvarchar] NULL, " + "[Created Date] [datetime] NULL, " + "[Mailbox When Created] [datetime] NULL, " + "[Modified Date] [datetime] NULL, " + "[IsShared] [nvarchar] NULL, " + "[MSession IndexID] [int] NULL, " + "[Refreshed On] [datetime] NULL" + ")", SQLiteConn))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand objcmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + DatabaseTable, SQLiteConn))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }

            // Example: an existing maximum of 7 makes this run write session 8. An empty table, a
            // freshly created table or an unknown engine flag gives 1. A value int.Parse cannot
            // read throws here, outside every try in this method.
            if (!string.IsNullOrEmpty(Cell_Value.ToString()))
            {
                SelectedID = int.Parse(Cell_Value.ToString());
                SelectedID++;
            }
            else
            {
                SelectedID = 1;
            }

            try
            {
                // PSCredential takes the password only as a SecureString, so it is copied in one
                // character at a time. A null Password throws here and is logged by the outer
                // catch under PsCredentials.
                SecureString pwdSecureString = new SecureString();
                foreach (char ch in Password)
                {
                    pwdSecureString.AppendChar(ch);
                }
                PSCredential creds = new PSCredential(UserName, pwdSecureString);
                // Targets the Exchange Online remote PowerShell endpoint with the
                // Microsoft.Exchange configuration name, using Basic authentication with these
                // credentials.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                // When HasDefaultProxy reports a proxy, WinRM takes its proxy settings from the
                // Internet Explorer configuration; otherwise the default proxy access type stays.
                if (HasDefaultProxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                connectionInfo.SkipRevocationCheck = true;
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipCNCheck = false;
                // Lets the service redirect the connection up to four times. Both timeouts are in
                // milliseconds, so opening and each operation get 50 seconds.
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                // Creating the runspace does not connect; Open below does, and its failures land
                // in the catch blocks that follow.
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powershell = null;
                try
                {
                    runspace.Open();
                    powershell = PowerShell.Create();

                    PSCommand Command = new PSCommand();
                    // ResultSize Unlimited lifts the cmdlet's default result cap, so one Invoke
                    // returns every mailbox.
                    Command.AddCommand("Get-Mailbox");
                    Command.AddParameter("ResultSize", "Unlimited");
                    powershell.Commands = Command;
                    powershell.Runspace = runspace;
                    // Invoke runs synchronously in the remote runspace and returns the whole
                    // result set at once.
                    Collection<PSObject> result = powershell.Invoke();
                    if (result.Count > 0)
                    {
                        // One list is reused for every object and cleared at the start of each
                        // pass; indexes 0 to 10 follow the Add order below.
                        List<object> MailboxValues = new List<object>();
                        foreach (PSObject psobject in result)
                        {
                            // Per-row try: a missing property or a bad date on one mailbox is
                            // logged under foreach and the loop moves on, so rows already inserted
                            // stay.
                            try
                            {
                                MailboxValues.Clear();
                                MailboxValues.Add(ConvertObjectToDbValue(psobject.Properties["Name"].Value, "System.String"));
                                MailboxValues.Add(ConvertObjectToDbValue(psobject.Properties["DisplayName"].Value, "System.String"));
                                MailboxValues.Add(ConvertObjectToDbValue(psobject.Properties["Identity"].Value, "System.String"));
                                MailboxValues.Add(ConvertObjectToDbValue(psobject.Properties["Alias"].Value, "System.String"));
                                MailboxValues.Add(ConvertObjectToDbValue(psobject.Properties["UsageLocation"].Value, "System.String"));
                                MailboxValues.Add(ConvertObjectToDbValue(psobject.Properties["PrimarySmtpAddress"].Value, "System.String"));
                                MailboxValues.Add(ConvertObjectToDbValue(psobject.Properties["AccountDisabled"].Value, "System.String"));
                                // The three timestamps are added raw, not through
                                // ConvertObjectToDbValue, and are converted separately below.
                                MailboxValues.Add(psobject.Properties["WhenMailboxCreated"].Value);
                                MailboxValues.Add(psobject.Properties["WhenCreated"].Value);
                                MailboxValues.Add(psobject.Properties["WhenChanged"].Value);
                                MailboxValues.Add(ConvertObjectToDbValue(psobject.Properties["IsShared"].Value, "System.String"));
                                // Each date goes through Convert.ToDateTime, a fixed invariant
                                // MM/dd/yyyy HH:mm:ss string and ConvertObjectToDbValue. Because
                                // the insert is positional, index 7 (WhenMailboxCreated) fills
                                // Created Date, index 8 (WhenCreated) fills Mailbox When Created
                                // and index 9 (WhenChanged) fills Modified Date.
                                Object CreatedDate = ConvertObjectToDbValue(Convert.ToDateTime(MailboxValues[7], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                Object ModifiedDate = ConvertObjectToDbValue(Convert.ToDateTime(MailboxValues[8], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                Object MailboxWhenCreated = ConvertObjectToDbValue(Convert.ToDateTime(MailboxValues[9], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                // Compares the converted text with exactly True, so True becomes
                                // Yes and any other text, False included, becomes No.
                                if (MailboxValues[6].ToString() == "True")
                                {
                                    MailboxValues[6] = "Yes";
                                }
                                else
                                {
                                    MailboxValues[6] = "No";
                                }
                                // IsShared is mapped the same way, and this column is what marks
                                // shared mailboxes among the stored rows.
                                if (MailboxValues[10].ToString() == "True")
                                {
                                    MailboxValues[10] = "Yes";
                                }
                                else
                                {
                                    MailboxValues[10] = "No";
                                }
                                // Thirteen values in table-column order: seven texts, three dates,
                                // IsShared, the session number and the run timestamp.
                                // Convert.ToString turns null into an empty string, so the text
                                // columns never receive null from here.
                                InsertCollectedRow(objConnection, dwDatabaseFlag, DatabaseTable, new List<object> { Convert.ToString(MailboxValues[0]), Convert.ToString(MailboxValues[1]), Convert.ToString(MailboxValues[2]), Convert.ToString(MailboxValues[3]), Convert.ToString(MailboxValues[4]), Convert.ToString(MailboxValues[5]), Convert.ToString(MailboxValues[6]), CreatedDate, ModifiedDate, MailboxWhenCreated, Convert.ToString(MailboxValues[10]), (int)SelectedID, DateTimevalue });
                            }
                            catch (Exception ex1)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSharedFolder - foreach", ex1.Message);
                            }
                        }
                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    // Connection-level WSMan failures, such as an unreachable endpoint or a
                    // timeout, are logged apart from other errors; this catch has to stay ahead of
                    // the general one.
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSharedFolder - ConnectionNotAvailable ", ex.Message);
                }
                catch (Exception ex)
                {
                    // Any other failure from Open, Invoke or the cmdlet lands here, and rows
                    // inserted before it are kept.
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSharedFolder - RunSpaceOpen", ex.Message);
                }
                finally
                {
                    try
                    {
                        // The runspace is closed here whether or not MFA is in use. The
                        // PowerShell instance is disposed in both cases.
                        if (runspace != null)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        powershell.Dispose();
                        powershell = null;
                        creds = null;
                    }
                    catch (Exception ex)
                    {
                        // Cleanup errors are logged here, so they never escape the method or stop
                        // the report delivery below.
                        ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSharedFolder - RunSpaceClose", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached by errors outside the inner try, such as building the SecureString, the
                // credential or the connection info.
                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSharedFolder - PsCredentials", ex.Message);
            }

            // filledFromDatabase and reportTable are shared instance state. This check runs after
            // collection whether or not the cmdlet succeeded.
            if (filledFromDatabase == false)
            {
                DeliverReport(xmlData, "List of Shared Mailboxes", reportTable);
            }
        }

        /// <summary>
        /// Runs Get-MobileDevice for the tenant and stores one GetMobileDevice_tbl row per device.
        /// It follows the same settings, table, session-number and remote-session steps as the
        /// mailbox collector, and after a non-empty result it also calls FillMobileDeviceGrid with
        /// the session number just written.
        /// </summary>
        public void EnumerateMobileDevice(string UserName, string Password, ManagerXmlDetails xmlData)
        {
            int SelectedID;
            Object Cell_Value = string.Empty;
            string DatabaseTable = "GetMobileDevice_tbl";
            Object DateTimevalue = ConvertObjectToDbValue(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

            DatabaseSettings OSettings = new DatabaseSettings();
            string lsAppDataPath = getLogFOlder();
            string lszSettingsFilePath = string.Format("{0}\\{1}\\{2}.XML", lsAppDataPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string szSQLServerName = string.Empty;
            string szSQLUserName = string.Empty;
            string szSQLPassWord = string.Empty;

            short dwEncryptionKeyFlag = (short)0;
            short dwDatabaseFlag = (short)0;
            Object objConnection = OSettings.GetSqlServerSettingsFromXML(lszSettingsFilePath, ref dwEncryptionKeyFlag, ref szSQLServerName, ref szSQLUserName, ref szSQLPassWord, ref dwDatabaseFlag, Valuestore.TenantName);
            if (dwDatabaseFlag == (short)0)
            {
                OleDbConnection AccessConnection = (OleDbConnection)objConnection;
                SqlConnection SqlConn = new SqlConnection();
                SQLiteConnection SQLConn = new SQLiteConnection();
                // Pauses half a second, on the Access path only, before checking for the table.
                Thread.Sleep(500);
                if (!DoesTableExistInDatabase(DatabaseTable, SqlConn, AccessConnection, SQLConn, (short)0))
                {
                    // Twenty-one columns; the insert below supplies values by position in exactly
                    // this order.
                    using (OleDbCommand objcmd = new OleDbCommand("CREATE TABLE [" + DatabaseTable + "] ([User Name] LONGTEXT, [Mobile Name] LONGTEXT, [IMEI Number] LONGTEXT, [Device OS] LONGTEXT, [Mobile Operator] LONGTEXT, [OS Language] LONGTEXT, [Mobile Number] LONGTEXT, [Device Type] LONGTEXT, [DeviceUserAgent] LONGTEXT, [Device Model] LONGTEXT, [First Time Sync] datetime, [Device Access State] LONGTEXT, [Device Access State Reason] LONGTEXT, [Client Version] LONGTEXT, [Client Type] LONGTEXT, [IsDisabled] LONGTEXT, [Identity] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [MSession IndexID] integer, [Refreshed On] datetime)", AccessConnection))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (OleDbCommand objcmd = new OleDbCommand("select MAX([MSession IndexID]) from " + DatabaseTable, AccessConnection))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }
            else if (dwDatabaseFlag == (short)1)
            {
                SqlConnection objconnection = (SqlConnection)objConnection;
                OleDbConnection SqlConn = new OleDbConnection();
                SQLiteConnection SQLConn = new SQLiteConnection();
                // SQL Server: create the table with nvarchar(max) text and datetime columns, or
                // read the current maximum session number.
                if (!DoesTableExistInDatabase(DatabaseTable, objconnection, SqlConn, SQLConn, (short)1))
                {
                    using (SqlCommand objcmd = new SqlCommand("CREATE TABLE " + DatabaseTable + " " + "([User Name] [nvarchar](max) NULL, " + "[Mobile Name][nvarchar](max) NULL, " + "[IMEI Number][nvarchar](max) NULL, " + "[Device OS] [nvarchar](max)  NULL, " + "[Mobile Operator] [nvarchar](max) NULL,  " + "[OS Language] [nvarchar](max) NULL, " + "[Mobile Number][nvarchar](max) NULL, " + "[Device Type] [nvarchar](max)  NULL, " + "[DeviceUserAgent] [nvarchar](max) NULL, " + "[Device Model] [nvarchar](max) NULL, " + "[First Time Sync][datetime] NULL, " + "[Device Access State] [nvarchar](max)  NULL, " + "[Device Access State Reason] [nvarchar](max) NULL, " + "[Client Version] [nvarchar](max) NULL, " + "[Client Type][nvarchar](max) NULL, " + "[IsDisabled] [nvarchar](max) NULL, " + "[Identity] [nvarchar](max) NULL, " + "[Created Date] [datetime] NULL, " + "[Modified Date] [datetime] NULL, " + "[MSession IndexID] [int] NULL, " + "[Refreshed On] [datetime] NULL" + ")", objconnection))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand objcmd = new SqlCommand("select MAX([MSession IndexID]) from " + DatabaseTable, objconnection))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }
            else if (dwDatabaseFlag == (short)2)
            {
                SqlConnection SqlConnection = new SqlConnection();
                OleDbConnection AccessConn = null;
                SQLiteConnection SQLiteConn = (SQLiteConnection)objConnection;
                // SQLite: the same columns with unsized nvarchar text, created or queried on the
                // connection from the settings.
                if (!DoesTableExistInDatabase(DatabaseTable, SqlConnection, AccessConn, SQLiteConn, dwDatabaseFlag))
                {
                    using (SQLiteCommand objcmd = new SQLiteCommand("CREATE TABLE " + DatabaseTable + " " + "([User Name] [nvarchar] NULL, " + "[Mobile Name][nvarchar] NULL, " + "[IMEI Number][nvarchar] NULL, " + "[Device OS] [nvarchar]  NULL, " + "[Mobile Operator] [nvarchar] NULL,  " + "[OS Language] [nvarchar] NULL, " + "[Mobile Number][nvarchar] NULL, " + "[Device Type] [nvarchar]  NULL, " + "[DeviceUserAgent] [nvarchar] NULL, " + "[Device Model] [nvarchar] NULL, " + "[First Time Sync][datetime] NULL, " + "[Device Access State] [nvarchar]  NULL, " + "[Device Access State Reason] [nvarchar] NULL, " + "[Client Version] [nvarchar] NULL, " + "[Client Type][nvarchar] NULL, " + "[IsDisabled] [nvarchar] NULL, " + "[Identity] [nvarchar] NULL, " + "[Created Date] [datetime] NULL, " + "[Modified Date] [datetime] NULL, " + "[MSession IndexID] [int] NULL, " + "[Refreshed On] [datetime] NULL" + ")", SQLiteConn))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand objcmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + DatabaseTable, SQLiteConn))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }

            // Same numbering, maximum plus one or else 1: a maximum of 3 gives 4 for every device
            // row of this run.
            if (!string.IsNullOrEmpty(Cell_Value.ToString()))
            {
                SelectedID = int.Parse(Cell_Value.ToString());
                SelectedID++;
            }
            else
            {
                SelectedID = 1;
            }

            try
            {
                // The password is copied into a SecureString for PSCredential; a failure here is
                // logged under PsCredentials.
                SecureString pwdSecureString = new SecureString();
                foreach (char ch in Password)
                {
                    pwdSecureString.AppendChar(ch);
                }
                PSCredential creds = new PSCredential(UserName, pwdSecureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (HasDefaultProxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                connectionInfo.SkipRevocationCheck = true;
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipCNCheck = false;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powershell = null;
                try
                {
                    runspace.Open();
                    powershell = PowerShell.Create();

                    PSCommand Command = new PSCommand();
                    // Lists mobile devices across the organisation; ResultSize Unlimited avoids
                    // the cmdlet's default result cap.
                    Command.AddCommand("Get-MobileDevice");
                    Command.AddParameter("ResultSize", "Unlimited");
                    powershell.Commands = Command;
                    powershell.Runspace = runspace;
                    Collection<PSObject> result = powershell.Invoke();
                    if (result.Count > 0)
                    {
                        // Indexes 0 to 18 follow the Add order below. 10 is FirstSyncTime, 17
                        // WhenCreated and 18 WhenChanged, the three values kept raw for date
                        // conversion.
                        List<object> MobileDeviceValues = new List<object>();
                        foreach (PSObject psobject in result)
                        {
                            try
                            {
                                MobileDeviceValues.Clear();
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["UserDisplayName"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["FriendlyName"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceImei"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceOS"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceMobileOperator"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceOSLanguage"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceTelephoneNumber"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceType"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceUserAgent"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceModel"].Value, "System.String"));
                                MobileDeviceValues.Add(psobject.Properties["FirstSyncTime"].Value);
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceAccessState"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["DeviceAccessStateReason"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["ClientVersion"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["ClientType"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["IsDisabled"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertObjectToDbValue(psobject.Properties["Identity"].Value, "System.String"));
                                MobileDeviceValues.Add(psobject.Properties["WhenCreated"].Value);
                                MobileDeviceValues.Add(psobject.Properties["WhenChanged"].Value);
                                // Each date is normalised through Convert.ToDateTime and the
                                // invariant MM/dd/yyyy HH:mm:ss format before
                                // ConvertObjectToDbValue. A value Convert.ToDateTime cannot handle
                                // throws and skips only this device.
                                Object FirstTimeSync = ConvertObjectToDbValue(Convert.ToDateTime(MobileDeviceValues[10], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                Object CreatedDate = ConvertObjectToDbValue(Convert.ToDateTime(MobileDeviceValues[17], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                Object ModifiedDate = ConvertObjectToDbValue(Convert.ToDateTime(MobileDeviceValues[18], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                // Twenty-one values matching the table order. Text fields go
                                // through Convert.ToString, so a null becomes an empty string, and
                                // the session number and timestamp are the same for every row of
                                // this run.
                                InsertCollectedRow(objConnection, dwDatabaseFlag, DatabaseTable, new List<object> { Convert.ToString(MobileDeviceValues[0]), Convert.ToString(MobileDeviceValues[1]), Convert.ToString(MobileDeviceValues[2]), Convert.ToString(MobileDeviceValues[3]), Convert.ToString(MobileDeviceValues[4]), Convert.ToString(MobileDeviceValues[5]), Convert.ToString(MobileDeviceValues[6]), Convert.ToString(MobileDeviceValues[7]), Convert.ToString(MobileDeviceValues[8]), Convert.ToString(MobileDeviceValues[9]), FirstTimeSync, Convert.ToString(MobileDeviceValues[11]), Convert.ToString(MobileDeviceValues[12]), Convert.ToString(MobileDeviceValues[13]), Convert.ToString(MobileDeviceValues[14]), Convert.ToString(MobileDeviceValues[15]), Convert.ToString(MobileDeviceValues[16]), CreatedDate, ModifiedDate, (int)SelectedID, DateTimevalue });
                            }
                            catch (Exception ex1)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - foreach", ex1.Message);
                            }
                        }
                        // Runs once after the loop, even when some rows failed, and receives this
                        // run's session number.
                        FillMobileDeviceGrid(xmlData, SelectedID);
                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    // WSMan transport failures are logged under ConnectionNotAvailable, and the
                    // general catch handles the rest.
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - ConnectionNotAvailable ", ex.Message);
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - RunSpaceOpen", ex.Message);
                }
                finally
                {
                    try
                    {
                        // The runspace is closed here whether or not MFA is in use. The
                        // PowerShell instance is disposed in both cases.
                        if (runspace != null)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        powershell.Dispose();
                        powershell = null;
                        creds = null;
                    }
                    catch (Exception ex)
                    {
                        // Cleanup errors stay inside the method, so report delivery below still
                        // runs.
                        ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - RunSpaceClose", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - PsCredentials", ex.Message);
            }
            // Delivery is skipped when filledFromDatabase is already set; otherwise reportTable is
            // sent as the mobile device report.
            if (filledFromDatabase == false)
            {
                DeliverReport(xmlData, "List of Mobile Devices", reportTable);
            }
        }

        private static void InsertCollectedRow(object objConnection, short dwDatabaseFlag, string DatabaseTable, IList<object> values)
        {
            string[] markers = new string[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // OLE DB commands bind by position with ? markers, while SqlClient and SQLite bind
                // by name, so the marker depends on the flag.
                markers[i] = dwDatabaseFlag == (short)0 ? "?" : "@p" + i;
            }
            string query = "Insert into " + DatabaseTable + " Values(" + string.Join(",", markers) + ")";
            System.Data.IDbCommand objcmd = null;
            if (dwDatabaseFlag == (short)0)
            {
                objcmd = new OleDbCommand(query, (OleDbConnection)objConnection);
            }
            else if (dwDatabaseFlag == (short)1)
            {
                objcmd = new SqlCommand(query, (SqlConnection)objConnection);
            }
            else if (dwDatabaseFlag == (short)2)
            {
                objcmd = new SQLiteCommand(query, (SQLiteConnection)objConnection);
            }
            // An unknown engine flag inserts nothing and raises no error.
            if (objcmd == null)
            {
                return;
            }
            // IDbCommand is IDisposable, so the command is released after execution even if it
            // throws.
            using (objcmd)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    System.Data.IDbDataParameter parameter = objcmd.CreateParameter();
                    // The @p name is set for every engine. OLE DB ignores names and binds in the
                    // order parameters are added, and this loop keeps that order equal to the
                    // marker order.
                    parameter.ParameterName = "@p" + i;
                    // ADO.NET needs DBNull.Value rather than null to send a database NULL, so
                    // missing values are stored as NULL.
                    parameter.Value = values[i] ?? DBNull.Value;
                    objcmd.Parameters.Add(parameter);
                }
                // Runs once per row; any failure propagates to the caller's per-row catch.
                objcmd.ExecuteNonQuery();
            }
        }
    }
}
