/*
 * A WPF user control that reports Exchange Online administrator role groups, management roles and
 * Office 365 admin-role members. Each collection run is cached in an Access, SQL Server or SQLite
 * database chosen by GetDBConnection, and the control browses that cached data. Work starts
 * through a ProcessStatusUpdater: process "E1" (from the constructor) runs FillExchangeAdminRoles,
 * which prepares the tables and then either shows stored data or collects it, and process "E2"
 * (from the refresh button) runs EnumerateExchangeAdminRoles directly. Collection stamps rows with
 * a session number one above the stored maximum, and every display query reads only the newest
 * session. The radio-button handler loads a master list of role groups, roles or users, and the
 * selection handler fills two detail lists, swapping in red labels when they are empty.
 */
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Text = System.Windows.Documents;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.GeneralFunctions;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGridViewCellEventArgs = System.Windows.Forms.DataGridViewCellEventArgs;
using DateTimePicker = System.Windows.Forms.DateTimePicker;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using NotifyEventArgs = Pelvera.Office.Application.UI.NotifyEventArgs;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;
using ToolBar = System.Windows.Controls.ToolBar;
using Application = System.Windows.Application;
using ProgressBar = System.Windows.Controls.ProgressBar;
using ErrorLogWriter = Pelvera.Office.Application.Logging.ErrorLog;
using Microsoft.VisualBasic.FileIO;
using System.Windows.Markup;
using System.Xaml;
using System.Web.Util;
using Pelvera.Office.Application.ShellManagement;
using Window = System.Windows.Window;
using System.Security.Policy;
using System.Management;
using System.Management.Automation;
using System.Net.Mime;
using UserControl = System.Windows.Controls.UserControl;
using Pelvera.Office.Application.Logging.UsageLog;
using MessageBox = System.Windows.Forms.MessageBox;
using ListView = System.Windows.Controls.ListView;
using Button_Click = System.Windows.Controls.Button;
using DataTable = System.Data.DataTable;
using System.Diagnostics.Contracts;
using DataRowView = System.Data.DataRowView;
using System.Windows.Interop;
using Pelvera.Office.Application.ExcelFunctions;
using System.Text.RegularExpressions;
using Binding = System.Windows.Data.Binding;
using SPOnlineReporter;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ExchangeAdminUsers.xaml
    /// </summary>
    public partial class ExchangeAdminUsers : UserControl
    {
        /// <summary>
        /// Cancellation flag shared by the collection loops and FillExchangeAdminRoles. Only
        /// objStatusUpdater_ProcessCancel sets it to true, while objStatusUpdater_ProcessStart and
        /// FillExchangeAdminRoles reset it to false. The loops test it right after asking the
        /// updater to cancel, so a run stops at the first check made after the cancel event has
        /// fired.
        /// </summary>
        bool isProcessEnded = false;
        /// <summary>
        /// Set by MemberNotAvailable when a red placeholder label has replaced a list view.
        /// RoleChange_Checked and the Role branch of the selection handler use it to put both list
        /// views back once, then clear it.
        /// </summary>
        bool isNoMember = false;
        /// <summary>
        /// True after DataNotAvailable has swapped the report grid for the cancellation notice.
        /// FillExchangeAdminRoles checks it and calls ControlRearrange to restore the report grid
        /// before it shows data again.
        /// </summary>
        bool noData = false;
        /// <summary>
        /// Module label passed to the error log by most entries written from this class.
        /// </summary>
        string ModuleName = "ExchangeAdminUsers";
        /// <summary>
        /// Content text of the last checked radio button, expected to be "Role Group", "Role" or
        /// "User". It chooses the master query in RoleChange_Checked and also which branch of
        /// lstViewRoleGroup_SelectionChanged runs, so both methods must use these exact strings.
        /// </summary>
        string strContent = string.Empty;
        /// <summary>
        /// Guid column of the current master table, in row order. The Role Group branch of the
        /// selection handler indexes it with the list view's SelectedIndex, so it only matches
        /// while the list shows that table in its original order.
        /// </summary>
        List<string> lstGuid = new List<string>();
          /// <summary>
          /// Progress dialog driver. The constructor (when x is 1) and btnRefresh_Click replace
          /// this instance with a new one that has the start and cancel handlers attached. An
          /// instance created only by this initializer has no handlers, so starting a process on it
          /// would not reach objStatusUpdater_ProcessStart.
          /// </summary>
          ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);
        
        /// <summary>
        /// Passing 1 opens the progress dialog at once and starts process "E1", which
        /// objStatusUpdater_ProcessStart routes to FillExchangeAdminRoles. Any other value only
        /// builds the UI and leaves loading to the refresh button or the radio buttons.
        /// </summary>
        public ExchangeAdminUsers(int x)
        {
            InitializeComponent();
            if (x == 1)
            {
                // A fresh updater is created so that the handlers attached below belong to the
                // same instance that StartProcess then runs.
                objStatusUpdater =
                  new ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart +=
                  new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel +=
                  new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, "E1", null);
            }
        }
        /// <summary>
        /// Collects a fresh snapshot from Exchange Online remote PowerShell and the MSOnline module
        /// and stores it under new session numbers. Role groups, their members and regular role
        /// assignments, plus non-end-user management roles, are buffered in three in-memory tables
        /// and written by WriteIntoTable only at the end. Admin-role members and users are inserted
        /// row by row as they arrive. The method ends by calling FillExchangeAdminRoles to show the
        /// data, or DataNotAvailable when the run was cancelled.
        /// </summary>
        private void EnumerateExchangeAdminRoles(string UserName, string Password)
        {
            // One above the largest SessionID in GetExchgAdminRoles_tbl. It is stamped on the role
            // groups, members, management roles and users of this run.
            int SessionID;
            // One above the largest [MSession IndexID] in GetAdminRole_tbl. It is counted
            // separately because admin-role rows are inserted straight into that table instead of
            // going through the buffered tables.
            int RoleSessionID;
            #region Progress
            try
            {
                // Progress text is posted through the control's Dispatcher because this method can
                // run off the UI thread. BeginInvoke returns at once, so this catch only sees
                // failures to queue the update, not failures inside it.
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate ()
                    {
                        objStatusUpdater.OnProcessStatusUpdate
                          ("Collecting report data...");
                    }
                   ));
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles - Collecting Data ", ex.Message);

            }
            #endregion
            // One row per role group. Its column order matches the CREATE TABLE statements in
            // FillExchangeAdminRoles. This matters because SqlBulkCopy in WriteIntoTable maps
            // columns by position when no mappings are given.
            DataTable tbl = new DataTable();
            tbl.Columns.Add("Guid");
            tbl.Columns.Add("Identity");
            tbl.Columns.Add("Display Name");
            tbl.Columns.Add("ManagedBy");
            tbl.Columns.Add("Created Date");
            // Typed as DateTime, so the yyyy-MM-dd HH:mm:ss strings that ConvertValueToDbtype
            // returns are converted when they are assigned to these cells.
            tbl.Columns["Created Date"].DataType = typeof(DateTime);
            tbl.Columns.Add("Modified Date");
            tbl.Columns["Modified Date"].DataType = typeof(DateTime);
            tbl.Columns.Add("SessionID");
            tbl.Columns["SessionID"].DataType = typeof(int);
            tbl.Columns.Add("Refreshed On");

            // Rows for GetMemberRole_tbl. Each role group contributes member rows (Members set,
            // Roles null) and role rows (Roles set, Members null). Every display query tells the
            // two kinds apart by which of these columns is null.
            DataTable tblMain = new DataTable();
            tblMain.Columns.Add("Guid");
            tblMain.Columns.Add("RoleGroup");
            tblMain.Columns.Add("SessionID");
            tblMain.Columns["SessionID"].DataType = typeof(int);
            tblMain.Columns.Add("Members");
            tblMain.Columns.Add("MemberMail");
            tblMain.Columns.Add("IsShow");
            tblMain.Columns.Add("Roles");

            // Administrative management roles destined for GetManagementRoles_tbl, stamped with
            // SessionID and the run's timestamp.
            DataTable tblAllRoles = new DataTable();
            tblAllRoles.Columns.Add("Guid");
            tblAllRoles.Columns.Add("Identity");
            tblAllRoles.Columns.Add("SessionID");
            tblAllRoles.Columns["SessionID"].DataType = typeof(int);
            tblAllRoles.Columns.Add("Refreshed On");

            // Both start as empty strings, so the parse below falls back to 1 when dbType matches
            // none of the three provider branches.
            object lastSession = "";
            object lastRoleSession = "";
            // These table names are repeated in FillExchangeAdminRoles, DiplayMail_Click and the
            // list handlers, and appear as literal SQL in RoleChange_Checked. A rename has to be
            // made in every one of those places.
            string tbl_ExchangeRoles = "GetExchgAdminRoles_tbl";
            string tbl_Members = "GetMemberRole_tbl";
            string tbl_AllRoles = "GetManagementRoles_tbl";
            string tbl_AdminRoles = "GetAdminRole_tbl";
            string tbl_AllUsers = "GetAllUser_tbl";

            object refreshDateTime;
            short dbType = 0;
            // One timestamp shared by every row of this run. ConvertValueToDbtype parses the
            // MM/dd/yyyy text with the invariant culture and returns it as a yyyy-MM-dd HH:mm:ss
            // string. That form is what the inserts and the Refreshed On columns receive.
            refreshDateTime = ConvertValueToDbtype(
                    DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"
                                                , CultureInfo.InvariantCulture), "System.DateTime");
            // dbType comes back as 0 for Access through OleDb, 1 for SQL Server or 2 for SQLite,
            // and selects the provider's command class below. The connection must already be open,
            // because ExecuteScalar is called on it without opening it.
            object DBConnection = GetDBConnection(ref dbType);
            if (dbType == 0)
            {
                OleDbConnection dbconn = (OleDbConnection)DBConnection;
                // These reads run outside any try block, so a database failure here, including a
                // missing table, leaves the method as an exception. Both callers,
                // objStatusUpdater_ProcessStart and FillExchangeAdminRoles, catch and log it.
                using (OleDbCommand cmd = new OleDbCommand("select MAX([SessionID]) from " + tbl_ExchangeRoles, dbconn))
                {
                    lastSession = cmd.ExecuteScalar();
                }
                using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + tbl_AdminRoles, dbconn))
                {
                    lastRoleSession = cmd.ExecuteScalar();
                }
            }
            else if (dbType == 1)
            {
                SqlConnection dbconn = (SqlConnection)DBConnection;
                using (SqlCommand cmd = new SqlCommand("select MAX([SessionID]) from " + tbl_ExchangeRoles, dbconn))
                {
                    lastSession = cmd.ExecuteScalar();
                }
                using (SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + tbl_AdminRoles, dbconn))
                {
                    lastRoleSession = cmd.ExecuteScalar();
                }
            }
            else if (dbType == 2)
            {
                SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                using (SQLiteCommand cmd = new SQLiteCommand("select MAX([SessionID]) from " + tbl_ExchangeRoles, dbconn))
                {
                    lastSession = cmd.ExecuteScalar();
                }
                using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + tbl_AdminRoles, dbconn))
                {
                    lastRoleSession = cmd.ExecuteScalar();
                }
            }
            // MAX over an empty table returns DBNull, whose ToString is empty, so the first run
            // gets 1. With a stored maximum of 7, this run uses 8.
            if (!string.IsNullOrEmpty(lastSession.ToString()))
            {
                SessionID = int.Parse(lastSession.ToString());
                SessionID++;
            }
            else
                SessionID = 1;

            // Same rule for the admin-role counter: an empty GetAdminRole_tbl starts it at 1, and
            // a stored maximum of 3 makes it 4.
            if (!string.IsNullOrEmpty(lastRoleSession.ToString()))
            {
                RoleSessionID = int.Parse(lastRoleSession.ToString());
                RoleSessionID++;
            }
            else
                RoleSessionID = 1;


            try
            {
                // The plain password is copied one character at a time into a SecureString,
                // because PSCredential takes the secret in that form.
                System.Security.SecureString secString = new System.Security.SecureString();
                string userPassword = Password;
                foreach (char c in userPassword)
                {
                    secString.AppendChar(c);
                }
                PSCredential creds = new PSCredential(UserName, secString);
                #region SPOnline Connection  

                // Remote session to the Exchange Online PowerShell endpoint, authenticated with
                // Basic authentication using the supplied user name and password.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);

                connectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                
                // getproxy returns true only when a default proxy address is configured. In that
                // case the remote session uses the Internet Explorer proxy settings, and otherwise
                // it keeps the library's default.
                if (getproxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }

                // Redirects are followed up to four times. Both the open timeout and the operation
                // timeout are 50000 milliseconds.
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                // RunSpaceOpen carries the Exchange commands. RunSpaceClose is built from the same
                // settings but is not opened with them. It is replaced later by a local runspace
                // that loads the MSOnline module.
                Runspace RunSpaceOpen = RunspaceFactory.CreateRunspace(connectionInfo);
                Runspace RunSpaceClose = RunspaceFactory.CreateRunspace(connectionInfo);

                // One PowerShell object is reused. Each step replaces its Commands and Runspace
                // before Invoke, so earlier commands are not run again.
                PowerShell objPowerShell = null;
                #endregion
                #region SPOnlineOperation
                try
                {
                    // Opening the remote runspace connects and authenticates. A failure here skips
                    // all collection and is handled by the catches at the end of this try.
                    RunSpaceOpen.Open();

                    objPowerShell = PowerShell.Create();
                    PSCommand roleGroupCmd = new PSCommand();

                    // Get-RoleGroup with ResultSize Unlimited returns every role group. When it
                    // returns none, nothing else in this block runs: no management roles, admin
                    // roles or users are read, nothing is written and FillExchangeAdminRoles is
                    // not called.
                    roleGroupCmd.AddCommand("Get-RoleGroup");
                    roleGroupCmd.AddParameter("ResultSize", "Unlimited");
                    objPowerShell.Commands = roleGroupCmd;
                    objPowerShell.Runspace = RunSpaceOpen;
                    // Invoke returns the whole result collection at once. The loop below iterates
                    // that collection while the same PowerShell object runs other commands, so
                    // replacing the command does not disturb it.
                    var Result = objPowerShell.Invoke();
                    if (Result.Count > 0)
                    {
                        foreach (var item in Result)
                        {

                            // Identity is read first because it keys every later command for this
                            // group and labels the progress message.
                            string RoleIdentity = Convert.ToString(item.Properties[("Identity")].Value);
                            DataRow dr = tbl.NewRow();
                            #region Progress
                            try
                            {
                                // ApplicationIdle priority lets these per-group messages yield to
                                // input and rendering on the UI thread.
                                this.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                new Action(
                                    delegate ()
                                    {
                                        objStatusUpdater.OnProcessStatusUpdate
                                          ("Processing data for " + RoleIdentity);
                                    }
                                   ));
                            }
                            catch (Exception Pex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles - Progress Bar Name ", Pex.Message);

                            }
                            #endregion
                            try
                            {
                                #region CancelEvent
                                // CancelProcess is only a request here. The loop stops once the
                                // cancel event has run objStatusUpdater_ProcessCancel and set
                                // isProcessEnded, which the next line reads.
                                if (objStatusUpdater.IsCancelRequested)
                                {
                                    objStatusUpdater.CancelProcess();
                                }
                                #endregion
                                #region CancelEvent1
                                if (!isProcessEnded)
                                {
                                    // Per-group scratch tables: tbl1 receives one row per member
                                    // and tbl2 one row per regular role assignment. They are
                                    // rebuilt for each group, so only this group's rows are copied
                                    // into tblMain.
                                    DataTable tbl1 = new DataTable();
                                    tbl1.Columns.Add("Guid");
                                    tbl1.Columns.Add("RoleGroup");
                                    tbl1.Columns.Add("SessionID");
                                    tbl1.Columns["SessionID"].DataType = typeof(int);
                                    tbl1.Columns.Add("MemberObj");
                                    tbl1.Columns.Add("MemberMail");
                                    tbl1.Columns.Add("IsShow");

                                    DataTable tbl2 = new DataTable();
                                    tbl2.Columns.Add("Guid");
                                    tbl2.Columns.Add("RoleGroup");
                                    tbl2.Columns.Add("SessionID");
                                    tbl2.Columns["SessionID"].DataType = typeof(int);
                                    tbl2.Columns.Add("RoleObj");

                                    // Get-RoleGroupMember, with the group's identity, lists the
                                    // members of this group.
                                    PSCommand cmd1 = new PSCommand();
                                    cmd1.AddCommand("Get-RoleGroupMember");
                                    cmd1.AddParameter("Identity", RoleIdentity);
                                    objPowerShell.Commands = cmd1;
                                    objPowerShell.Runspace = RunSpaceOpen;
                                    // Each member row carries the group's Guid, the group identity
                                    // and the session number. A failure on one member is logged
                                    // and the loop continues with the next member.
                                    foreach (var member in objPowerShell.Invoke())
                                    {
                                        try
                                        {

                                            DataRow dr1 = tbl1.NewRow();

                                            // The Guid passes through ConvertValueToDbtype as
                                            // text, which also doubles any single quote it
                                            // contains.
                                            dr1["Guid"] = ConvertValueToDbtype(item.Properties[("Guid")].Value, "System.String");
                                            dr1["MemberObj"] = Convert.ToString(member.Properties[("DisplayName")].Value);
                                            dr1["RoleGroup"] = RoleIdentity;
                                            dr1["SessionID"] = SessionID;



                                            // Mail is chosen in this order. A non-empty
                                            // PrimarySmtpAddress is used with IsShow Hidden.
                                            // Otherwise the mail is "None" with IsShow Visible,
                                            // unless RecipientType is User, in which case Get-User
                                            // supplies the UserPrincipalName (or "None" when it is
                                            // empty) and IsShow becomes Hidden. Rows left with
                                            // "None" are filtered out by the member queries in
                                            // lstViewRoleGroup_SelectionChanged.
                                            if (member.Properties[("PrimarySmtpAddress")].Value.ToString() != "")
                                            {
                                                dr1["MemberMail"] = ConvertValueToDbtype(member.Properties[("PrimarySmtpAddress")].Value, "System.String");
                                                dr1["IsShow"] = "Hidden";
                                            }
                                            else
                                            {
                                                string MemberIdentity = Convert.ToString(member.Properties[("Identity")].Value);
                                                dr1["MemberMail"] = "None";
                                                dr1["IsShow"] = "Visible";

                                                if (member.Properties[("RecipientType")].Value.ToString() == "User")
                                                {
                                                    // Get-User runs on the same PowerShell object and
                                                    // replaces Get-RoleGroupMember as its command. The
                                                    // member loop is unaffected because it iterates the
                                                    // collection returned earlier.
                                                    PSCommand cmdUser = new PSCommand();
                                                    cmdUser.AddCommand("Get-User");
                                                    cmdUser.AddParameter("Identity", MemberIdentity);
                                                    objPowerShell.Commands = cmdUser;
                                                    objPowerShell.Runspace = RunSpaceOpen;
                                                    var ResultUser = objPowerShell.Invoke();
                                                    // Only the first returned user is read. An empty
                                                    // result makes ResultUser[0] throw, and the catch
                                                    // below then drops that member's row.
                                                    if (ResultUser[0].Properties["UserPrincipalName"].Value.ToString() != "")
                                                    {
                                                        dr1["MemberMail"] = ConvertValueToDbtype(ResultUser[0].Properties["UserPrincipalName"].Value, "System.String");
                                                    }
                                                    else
                                                    {
                                                        dr1["MemberMail"] = "None";
                                                    }
                                                    dr1["IsShow"] = "Hidden";
                                                }
                                            }
                                            tbl1.Rows.Add(dr1);
                                        }
                                        catch (Exception pex1)
                                        {
                                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles - objPS1", pex1.Message);
                                        }
                                    }

                                    PSCommand cmd2 = new PSCommand();
                                    // Get-ManagementRoleAssignment, with the group as
                                    // RoleAssignee, lists the roles granted to this group.
                                    cmd2.AddCommand("Get-ManagementRoleAssignment");
                                    cmd2.AddParameter("RoleAssignee", RoleIdentity);
                                    objPowerShell.Commands = cmd2;
                                    objPowerShell.Runspace = RunSpaceOpen;

                                    foreach (var roleAssignment in objPowerShell.Invoke())
                                    {
                                        try
                                        {


                                            // Only assignments whose RoleAssignmentDelegationType
                                            // is Regular become role rows, and other delegation
                                            // types are skipped. A failure on one assignment is
                                            // logged and the next one is read.
                                            if (roleAssignment.Properties[("RoleAssignmentDelegationType")].Value.ToString() == "Regular")
                                            {
                                                DataRow dr2 = tbl2.NewRow();

                                                dr2["Guid"] = ConvertValueToDbtype(item.Properties[("Guid")].Value, "System.String");
                                                dr2["RoleGroup"] = RoleIdentity;
                                                dr2["SessionID"] = SessionID;
                                                dr2["RoleObj"] = ConvertValueToDbtype(roleAssignment.Properties[("Role")].Value, "System.String");
                                                tbl2.Rows.Add(dr2);
                                            }

                                        }
                                        catch (Exception pex2)
                                        {
                                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles - objPS2", pex2.Message);
                                        }
                                    }

                                    // Merge appends tbl2's rows to tbl1 and adds its RoleObj
                                    // column as tbl1's seventh column. CopyToDataTable then loads
                                    // each row into tblMain by column position, so MemberObj lands
                                    // in Members and RoleObj in Roles. Because tblMain has no
                                    // primary key, Upsert simply adds every row.
                                    tbl1.Merge(tbl2);
                                    tbl1.Select().CopyToDataTable(tblMain, LoadOption.Upsert);
                                }
                                else
                                {
                                    // A cancelled run leaves the group loop here, before this
                                    // group's summary row is added.
                                    break;
                                }
                                #endregion
                                // The summary row is filled only after the members and roles were
                                // read. A group whose member or role command threw into the catch
                                // below therefore has no row in tbl, although rows already copied
                                // into tblMain remain.
                                dr["Guid"] = ConvertValueToDbtype(item.Properties[("Guid")].Value, "System.String");
                                dr["Identity"] = RoleIdentity;
                                // An empty DisplayName is stored as "None". The Role Group list in
                                // RoleChange_Checked selects only groups stored with "None".
                                if (!string.IsNullOrEmpty(item.Properties[("DisplayName")].Value.ToString()))
                                {
                                    dr["Display Name"] = Convert.ToString(item.Properties[("DisplayName")].Value);
                                }
                                else
                                {
                                    dr["Display Name"] = "None";
                                }
                                // ManagedBy is stored as text. The two dates become yyyy-MM-dd
                                // HH:mm:ss strings that the DateTime columns convert back when
                                // assigned.
                                dr["ManagedBy"] = ConvertValueToDbtype(item.Properties[("ManagedBy")].Value, "System.String");
                                dr["Created Date"] = ConvertValueToDbtype(item.Properties[("WhenCreated")].Value, "System.DateTime");
                                dr["Modified Date"] =  ConvertValueToDbtype(item.Properties[("WhenChanged")].Value, "System.DateTime");
                                dr["SessionID"] = SessionID;
                                dr["Refreshed On"] = refreshDateTime;                                
                                tbl.Rows.Add(dr);
                            }
                            catch (Exception pex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles - Foreach", pex.Message);
                            }
                        }
                        #region ManagementRoles
                        #region cancelEvent3

                        // A cancel requested during the last role group is still seen here, before
                        // the management-role step starts.
                        if (objStatusUpdater.IsCancelRequested)
                        {
                            objStatusUpdater.CancelProcess();
                        }
                        #endregion
                        #region cancelEvent4
                        if (!isProcessEnded)
                        {
                            PSCommand cmd3 = new PSCommand();
                            cmd3.AddCommand("Get-ManagementRole");
                            objPowerShell.Commands = cmd3;
                            objPowerShell.Runspace = RunSpaceOpen;
                            foreach (var item in objPowerShell.Invoke())
                            {
                                try
                                {

                                    // Only roles whose IsEndUserRole reads "false", compared
                                    // case-insensitively as text, are kept. A failure on one role
                                    // is ignored without a log entry.
                                    if (item.Properties["IsEndUserRole"].Value.ToString().ToLower() == "false")
                                    {

                                        // The role's Name, not its identity, goes into the
                                        // Identity column. RoleChange_Checked lists these names in
                                        // Role mode, and the selection handler matches them
                                        // against the Roles column of the member data.
                                        string RoleIdentity = (string)ConvertValueToDbtype(item.Properties[("Name")].Value, "System.String");
                                        DataRow dr = tblAllRoles.NewRow();
                                        dr["Guid"] = ConvertValueToDbtype(item.Properties[("Guid")].Value, "System.String");
                                        dr["Identity"] = RoleIdentity;
                                        dr["SessionID"] = SessionID;
                                        dr["Refreshed On"] = refreshDateTime;                                       
                                        tblAllRoles.Rows.Add(dr);

                                    }


                                }
                                catch (Exception pex)
                                {
                                }
                            }
                            #endregion


                            #region MSolUser

                            #region MsolUser - Msol Connection
                            // The MSOnline steps need a local runspace with that module imported.
                            // Connect-MsolService has to run first in it, since Get-MsolRole and
                            // the later Msol commands use the session it opens.
                            InitialSessionState state = InitialSessionState.CreateDefault();
                            state.ImportPSModule(new string[] { "MSOnline" });
                            RunSpaceClose = RunspaceFactory.CreateRunspace(state);
                            RunSpaceClose.Open();

                            // A new PowerShell object takes over the variable for the MSOnline
                            // steps. The finally block disposes whichever object the variable
                            // holds at that point.
                            objPowerShell = PowerShell.Create();
                            PSCommand cmd4 = new PSCommand();
                            cmd4.AddCommand("Connect-MsolService");
                            cmd4.AddParameter("Credential", creds);
                            objPowerShell.Commands = cmd4;
                            objPowerShell.Runspace = RunSpaceClose;
                            objPowerShell.Invoke();

                            PSCommand cmd5 = new PSCommand();
                            cmd5.AddCommand("Get-MsolRole");
                            objPowerShell.Commands = cmd5;
                            objPowerShell.Runspace = RunSpaceClose;
                            foreach (var item in objPowerShell.Invoke())
                            {

                                // Roles without an ObjectId are skipped, since that id is the key
                                // Get-MsolRoleMember needs.
                                if (item.Properties[("ObjectId")].Value != null)
                                {
                                    #region cancelEvent
                                    if (objStatusUpdater.IsCancelRequested)
                                    {
                                        objStatusUpdater.CancelProcess();
                                    }
                                    #endregion
                                    #region cancelEvent

                                    // Checked once per admin role, so a cancel stops the role loop
                                    // before its next member query.
                                    if (isProcessEnded)
                                    {
                                        break;
                                    }
                                    #endregion
                                    PSCommand cmd6 = new PSCommand();
                                    cmd6.AddCommand("Get-MsolRoleMember");
                                    // All is added as a switch with no value, so every member of
                                    // the role is returned.
                                    cmd6.AddParameter("All");
                                    cmd6.AddParameter("RoleObjectId", item.Properties["ObjectId"].Value.ToString());
                                    objPowerShell.Commands = cmd6;
                                    objPowerShell.Runspace = RunSpaceClose;
                                    var resultRoleMember = objPowerShell.Invoke();

                                    if (resultRoleMember.Count > 0)
                                    {
                                        // Computed once per role with single quotes doubled,
                                        // because it is concatenated into every insert below.
                                        string AdminRoleName = Convert.ToString(ConvertValueToDbtype(item.Properties[("Name")].Value, "System.String"));
                                        foreach (var roleMember in resultRoleMember)
                                        {
                                            try
                                            {
                                                #region cancelEvent3
                                                // Checked for each member as well. The break below
                                                // leaves only the member loop, and the role loop
                                                // then sees the same flag at its own check and stops
                                                // too.
                                                if (objStatusUpdater.IsCancelRequested)
                                                {
                                                    objStatusUpdater.CancelProcess();
                                                }
                                                #endregion
                                                #region CancelEvent4
                                                if (!isProcessEnded)
                                                {
                                                    // Service principals are left out, and every other
                                                    // member type is stored.
                                                    if (roleMember.Properties["RoleMemberType"].Value.ToString() != "ServicePrincipal")
                                                    {
                                                        List<object> MemberData = new List<object>();
                                                        MemberData.Add(ConvertValueToDbtype(roleMember.Properties["DisplayName"].Value, "System.String"));
                                                        MemberData.Add(ConvertValueToDbtype(roleMember.Properties["EmailAddress"].Value, "System.String"));
                                                        MemberData.Add(ConvertValueToDbtype(roleMember.Properties["RoleMemberType"].Value, "System.String"));
                                                        // IsLicensed becomes "Yes" when it reads True and
                                                        // "No" otherwise. When it is null it stays null and
                                                        // concatenates as an empty string, so the row
                                                        // receives ''.
                                                        MemberData.Add(roleMember.Properties["IsLicensed"].Value);
                                                        if (roleMember.Properties["IsLicensed"].Value != null)
                                                        {
                                                            if (MemberData[3].ToString() == "True")
                                                            {
                                                                MemberData[3] = "Yes";
                                                            }
                                                            else
                                                            {
                                                                MemberData[3] = "No";
                                                            }
                                                        }
                                                        // Values go in by column position, matching the
                                                        // CREATE TABLE order in FillExchangeAdminRoles: user
                                                        // name, role name, mail, member type, licence flag,
                                                        // RoleSessionID without quotes, then the refresh
                                                        // timestamp. Quoted text relies on
                                                        // ConvertValueToDbtype having doubled single quotes,
                                                        // so a role named Help Desk's Team is written as
                                                        // 'Help Desk''s Team'.
                                                        string sqlCmd = "Insert into " + tbl_AdminRoles + " Values('" + MemberData[0] + "','" + AdminRoleName + "','" + MemberData[1] + "','" + MemberData[2] + "','" + MemberData[3] + "'," + RoleSessionID + ",'" + refreshDateTime + "')";
                                                        // The statement runs through whichever provider
                                                        // dbType names. With a dbType outside 0 to 2, the
                                                        // statement is built but nothing runs.
                                                        if (dbType == 0)
                                                        {
                                                            OleDbConnection conn = (OleDbConnection)DBConnection;
                                                            using (OleDbCommand cmd = new OleDbCommand(sqlCmd, conn))
                                                            {
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                        }
                                                        else if (dbType == 1)
                                                        {
                                                            SqlConnection conn = (SqlConnection)DBConnection;
                                                            using (SqlCommand cmd = new SqlCommand(sqlCmd, conn))
                                                            {
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                        }
                                                        else if (dbType == 2)
                                                        {

                                                            SQLiteConnection conn = (SQLiteConnection)DBConnection;
                                                            using (SQLiteCommand cmd = new SQLiteCommand(sqlCmd, conn))
                                                            {
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                                #endregion
                                            }
                                            catch (Exception msolex)
                                            {
                                                // A failed read or insert for one member is logged
                                                // and the next member is tried.
                                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "MsolRoleMember", msolex.Message);
                                            }
                                        }
                                    }
                                }
                            }


                            #endregion
                            #endregion
                            #region cancelEvent5
                            // Checked again before the user step, after all admin roles have been
                            // processed.
                            if (objStatusUpdater.IsCancelRequested)
                            {
                                objStatusUpdater.CancelProcess();
                            }
                            #endregion

                            #region cancelEvent6
                            if (!isProcessEnded)
                            {
                                // Get-MsolUser rows go straight into GetAllUser_tbl stamped with
                                // the run's SessionID, not RoleSessionID, which is the counter
                                // RoleChange_Checked filters that table by.
                                PSCommand msolCmd = new PSCommand();
                                msolCmd.AddCommand("Get-MsolUser");
                                objPowerShell.Commands = msolCmd;
                                objPowerShell.Runspace = RunSpaceClose;
                                foreach (var item in objPowerShell.Invoke())
                                {
                                    try
                                    {
                                        #region cancelEvent7
                                        if (objStatusUpdater.IsCancelRequested)
                                        {
                                            objStatusUpdater.CancelProcess();
                                        }
                                        #endregion
                                        #region CancelEvent8
                                        if (!isProcessEnded)
                                        {
                                            #region private Variables
                                            List<object> AdminUser = new List<object>();
                                            AdminUser.Add(ConvertValueToDbtype(item.Properties[("DisplayName")].Value, "System.String"));
                                            AdminUser.Add(ConvertValueToDbtype(item.Properties[("UserPrincipalName")].Value, "System.String"));


                                            #endregion
                                            // Column order is display name, user principal name
                                            // (stored in Mail Address), SessionID and refresh
                                            // time. Both text values had their quotes doubled by
                                            // ConvertValueToDbtype above.
                                            string sqlAllUsersCmd = "Insert into " + tbl_AllUsers + " Values('" + AdminUser[0] + "','" + AdminUser[1] + "'," + SessionID + ",'" + refreshDateTime + "')";
                                            if (dbType == 0)
                                            {
                                                OleDbConnection conn = (OleDbConnection)DBConnection;
                                                using (OleDbCommand cmd = new OleDbCommand(sqlAllUsersCmd, conn))
                                                {
                                                    cmd.ExecuteNonQuery();
                                                }
                                            }
                                            else if (dbType == 1)
                                            {
                                                SqlConnection conn = (SqlConnection)DBConnection;
                                                using (SqlCommand cmd = new SqlCommand(sqlAllUsersCmd, conn))
                                                {
                                                    cmd.ExecuteNonQuery();
                                                }
                                            }
                                            else if (dbType == 2)
                                            {

                                                SQLiteConnection conn = (SQLiteConnection)DBConnection;
                                                using (SQLiteCommand cmd = new SQLiteCommand(sqlAllUsersCmd, conn))
                                                {
                                                    cmd.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Breaking here leaves only the user loop. The
                                            // buffered tables below are still written and
                                            // FillExchangeAdminRoles is still called.
                                            break;
                                        }
                                        #endregion
                                    }
                                    catch (Exception msolEx)
                                    {
                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "MsolUser", msolEx.Message);
                                    }
                                }
                                // The buffered tables are written only when at least one
                                // role-group summary row exists. Without one, tblMain and
                                // tblAllRoles are dropped even if they hold rows.
                                if (tbl.Rows.Count > 0)
                                {
                                    WriteIntoTable(DBConnection, tbl, tblMain, tblAllRoles, tbl_ExchangeRoles, tbl_Members, tbl_AllRoles);
                                }
                                // When rows were written, FillExchangeAdminRoles finds the new
                                // session and selects the Role Group view instead of collecting
                                // again.
                                FillExchangeAdminRoles();
                                #endregion
                            }
                        }

                    }
                    #endregion
                    #endregion
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException pre)
                {
                    // Remoting transport failures are logged under their own label and other
                    // errors below. Either catch ends collection without writing the buffered
                    // role-group tables, although admin-role and user rows already inserted remain
                    // stored.
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateInactiveDistributionGroup - PSRemotingTransportException", pre.Message);

                }
                catch (Exception RO)
                {
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateInactiveDistributionGroup - RunSpaceOpen", RO.Message);
                }
                finally
                {
                    // Cleanup has its own catch. If RunSpaceOpen.Open failed, objPowerShell is
                    // still null, so the Dispose call throws and that failure is logged here
                    // instead of escaping.
                    try
                    {
                        if (RunSpaceOpen != null)
                        {
                            RunSpaceOpen.Close();
                            RunSpaceOpen.Dispose();
                            RunSpaceOpen = null;
                        }
                        objPowerShell.Dispose();
                        objPowerShell = null;
                        creds = null;

                    }
                    catch (Exception rc)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles - RunSpaceClose", rc.Message);

                    }
                }
                #region RoleNotAvailable
                // A cancelled run replaces the report with the cancellation notice, after the
                // runspace has been cleaned up.
                if (isProcessEnded)
                {
                    DataNotAvailable();
                }
                #endregion


            }
            catch (Exception Ex)
            {
                // Outer catch for failures while building the credential or connection settings,
                // and for anything the inner handlers let through.
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles - PsCredentials", Ex.Message);

            }
        }
        /// <summary>
        /// Prepares storage and then either shows stored data or collects new data.
        /// GetExchgAdminRoles_tbl and GetAdminRole_tbl are created when missing. When the first was
        /// just created, the member, management-role and user tables are also cleared or created,
        /// so they never hold rows older than GetExchgAdminRoles_tbl. If a stored session exists
        /// the Role Group radio button is selected, and otherwise EnumerateExchangeAdminRoles runs
        /// and calls back here when done.
        /// </summary>
        public void FillExchangeAdminRoles()
        {
            #region ControlFill
            try
            {
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                        delegate ()
                        {
                            // The message shows whether a cancellation is pending at the moment
                            // the UI thread runs it.
                            if (isProcessEnded == true)
                            {
                                objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                            }
                            else
                            {
                                objStatusUpdater.OnProcessStatusUpdate("Processing report data...");
                            }

                        }
                      ));
            }
            catch (Exception rex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillExchangeAdminRoles - Loading Report ", rex.Message);
            }
            #endregion

            try
            {
                string tbl_ExchangeRoles = "GetExchgAdminRoles_tbl";
                string tbl_Members = "GetMemberRole_tbl";
                string tbl_AllRoles = "GetManagementRoles_tbl";
                string tbl_AdminRoles = "GetAdminRole_tbl";
                string tbl_AllUsers = "GetAllUser_tbl";

                // Resets the cancel flag so a cancelled run does not stop the next one.
                isProcessEnded = false;
                // After a cancelled run, the report grid is restored before any data is shown.
                if (noData)
                {
                    ControlRearrange();
                }
                // True only when GetExchgAdminRoles_tbl is created during this call. It triggers
                // the clearing or creation of the three dependent tables.
                bool istblCreate = false;
                DataTable tblMain = new DataTable();
                string[] colArray = new string[] { };
                // Stays empty when the table was just created, which sends the end of this method
                // to EnumerateExchangeAdminRoles.
                object lastSession = "";
                short dbType = 0;
                // Same provider code as elsewhere: 0 Access, 1 SQL Server, 2 SQLite. A dbType
                // outside these leaves lastSession empty, so collection starts.
                object DBConnection = GetDBConnection(ref dbType);
                if (dbType == 0)
                {
                    OleDbConnection dbconn = (OleDbConnection)DBConnection;
                    // DoesTableExistInDatabase takes one connection per provider and only uses the
                    // one that matches dbType. These new, unopened connections fill the other two
                    // slots.
                    SqlConnection msconn = new SqlConnection();
                    SQLiteConnection liteconn = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tbl_ExchangeRoles, msconn, dbconn, liteconn, dbType))
                    {
                        #region Tables
                        // Access types LONGTEXT, datetime and integer, with columns in the same
                        // order as the in-memory table built in EnumerateExchangeAdminRoles.
                        using (OleDbCommand createCmd = new OleDbCommand("CREATE TABLE [" + tbl_ExchangeRoles + "] (" +
                                               "[Guid] LONGTEXT, " +
                                               "[Identity] LONGTEXT, " +
                                               "[Display Name] LONGTEXT, " +
                                               "[ManagedBy] LONGTEXT, " +
                                               "[Created Date] datetime, " +
                                               "[Modified Date] datetime, " +
                                               "[SessionID] integer, " +
                                               "[Refreshed On] datetime)", dbconn))
                        {
                            createCmd.ExecuteNonQuery();
                        }

                        #region Table
                        istblCreate = true;

                        #endregion
                        #endregion
                    }
                    else
                    {
                        // An existing table supplies its newest SessionID, which decides at the
                        // end whether stored data is shown.
                        using (OleDbCommand cmd = new OleDbCommand("select MAX([SessionID]) from " + tbl_ExchangeRoles, dbconn))
                        {
                            lastSession = cmd.ExecuteScalar();
                        }
                    }

                    // GetAdminRole_tbl is created independently of istblCreate, because the
                    // admin-role inserts go straight into it during collection.
                    if (!DoesTableExistInDatabase(tbl_AdminRoles, msconn, dbconn, liteconn, dbType))
                    {
                        using (OleDbCommand createCmd = new OleDbCommand("CREATE TABLE [" + tbl_AdminRoles + "] (" +
                                                  "[User Name] LONGTEXT, " +
                                                  "[Role Name] LONGTEXT, " +
                                                  "[Mail Address] LONGTEXT, " +
                                                  "[Role Member Type] LONGTEXT, " +
                                                  "[IsLicensed] LONGTEXT, " +
                                                  "[MSession IndexID] integer, " +
                                                  "[Refreshed On] datetime)", dbconn))
                        {
                            createCmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + tbl_AdminRoles, dbconn))
                        {
                            object lastRoleSession = cmd.ExecuteScalar();

                        }
                    }
                    #region Table Clear
                    // Only the member table's existence is checked. The management-role and user
                    // tables are emptied or created together with it.
                    if (istblCreate)
                    {
                        if (DoesTableExistInDatabase(tbl_Members, msconn, dbconn, liteconn, dbType))
                        {
                            // Access SQL has no TRUNCATE statement, so DELETE empties these three
                            // tables.
                            using (OleDbCommand createCmd = new OleDbCommand("Delete from " + tbl_Members, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                            using (OleDbCommand createCmd = new OleDbCommand("Delete from " + tbl_AllRoles, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                            using (OleDbCommand createCmd = new OleDbCommand("Delete from " + tbl_AllUsers, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // Member table schema, in the same column order as tblMain, including
                            // the Roles column that separates role rows from member rows.
                            using (OleDbCommand createCmd = new OleDbCommand("CREATE TABLE [" + tbl_Members + "] (" +
                                                   "[Guid] LONGTEXT, " +
                                                   "[RoleGroup] LONGTEXT, " +
                                                   "[SessionID] integer, " +
                                                   "[Members] LONGTEXT, " +
                                                   "[MemberMail] LONGTEXT, " +
                                                   "[IsShow] LONGTEXT, " +
                                                   "[Roles] LONGTEXT)", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                            using (OleDbCommand createCmd = new OleDbCommand("CREATE TABLE [" + tbl_AllRoles + "] (" +
                                                   "[Guid] LONGTEXT, " +
                                                   "[Identity] LONGTEXT, " +
                                                   "[SessionID] integer, " +
                                                   "[Refreshed On] datetime)", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                            using (OleDbCommand createCmd = new OleDbCommand("CREATE TABLE [" + tbl_AllUsers + "] (" +
                                               "[Display Name] LONGTEXT, " +
                                               "[Mail Address] LONGTEXT, " +
                                               "[SessionID] integer, " +
                                               "[Refreshed On] datetime)", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                        }
                    }
                    #endregion
                }
                else if (dbType == 1)
                {
                    SqlConnection dbconn = (SqlConnection)DBConnection;
                    OleDbConnection oledbconn = new OleDbConnection();
                    SQLiteConnection liteconn = new SQLiteConnection();
                    // Same sequence as the Access branch, with SQL Server types.
                    if (!DoesTableExistInDatabase(tbl_ExchangeRoles, dbconn, oledbconn, liteconn, dbType))
                    {
                        #region Tables
                        // nvarchar(max) text plus nullable int and datetime columns, in the same
                        // order as the in-memory tables so that SqlBulkCopy's positional mapping
                        // lines up.
                        using (SqlCommand createCmd = new SqlCommand("CREATE TABLE " + tbl_ExchangeRoles + " (" +
                                               "[Guid] [nvarchar](max) NULL, " +
                                               "[Identity] [nvarchar](max) NULL, " +
                                               "[Display Name] [nvarchar](max) NULL, " +
                                               "[ManagedBy] [nvarchar](max) NULL, " +
                                               "[Created Date] [datetime] NULL, " +
                                               "[Modified Date] [datetime] NULL, " +
                                               "[SessionID] [int] NULL, " +
                                               "[Refreshed On] [datetime] NULL) ", dbconn))
                        {
                            createCmd.ExecuteNonQuery();
                        }

                        #region Table
                        istblCreate = true;

                        #endregion
                        #endregion
                    }
                    else
                    {
                        using (SqlCommand cmd = new SqlCommand("select MAX([SessionID]) from " + tbl_ExchangeRoles, dbconn))
                        {
                            lastSession = cmd.ExecuteScalar();
                        }
                    }

                    if (!DoesTableExistInDatabase(tbl_AdminRoles, dbconn, oledbconn, liteconn, dbType))
                    {
                        using (SqlCommand createCmd = new SqlCommand("CREATE TABLE " + tbl_AdminRoles + " (" +
                                                  "[User Name] [nvarchar](max) NULL, " +
                                                  "[Role Name][nvarchar](max) NULL, " +
                                                  "[Mail Address][nvarchar](max) NULL, " +
                                                  "[Role Member Type] [nvarchar](max) NULL, " +
                                                  "[IsLicensed] [nvarchar](max) NULL, " +
                                                  "[MSession IndexID] [int] NULL, " +
                                                  "[Refreshed On] [datetime] NULL)", dbconn))
                        {
                            createCmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + tbl_AdminRoles, dbconn))
                        {
                            object lastRoleSession = cmd.ExecuteScalar();

                        }
                    }
                    #region Table Clear
                    if (istblCreate)
                    {
                        if (DoesTableExistInDatabase(tbl_Members, dbconn, oledbconn, liteconn, dbType))
                        {
                            // TRUNCATE empties the three dependent tables on SQL Server.
                            using (SqlCommand createCmd = new SqlCommand("Truncate " + tbl_Members, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                            using (SqlCommand createCmd = new SqlCommand("Truncate " + tbl_AllRoles, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                            using (SqlCommand createCmd = new SqlCommand("Truncate " + tbl_AllUsers, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (SqlCommand createCmd = new SqlCommand("CREATE TABLE " + tbl_Members + " (" +
                                                   "[Guid] [nvarchar](max) NULL, " +
                                                   "[RoleGroup] [nvarchar](max) NULL, " +
                                                   "[SessionID] [int] NULL, " +
                                                   "[Members] [nvarchar](max) NULL, " +
                                                   "[MemberMail] [nvarchar](max) NULL, " +
                                                   "[IsShow] [nvarchar](max) NULL, " +
                                                   "[Roles] [nvarchar](max) NULL)", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                            using (SqlCommand createCmd = new SqlCommand("CREATE TABLE " + tbl_AllRoles + " (" +
                                                   "[Guid] [nvarchar](max) NULL, " +
                                                   "[Identity] [nvarchar](max) NULL, " +
                                                   "[SessionID] [int] NULL, " +
                                                   "[Refreshed On] [datetime] NULL) ", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                            using (SqlCommand createCmd = new SqlCommand("CREATE TABLE " + tbl_AllUsers + " (" +
                                               "[Display Name] [nvarchar](max) NULL, " +
                                               "[Mail Address] [nvarchar](max) NULL, " +
                                               "[SessionID] [int] NULL, " +
                                               "[Refreshed On] [datetime] NULL) ", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                        }
                    }
                    #endregion
                }
                else if (dbType == 2)
                {
                    // Same sequence again for SQLite.
                    SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                    OleDbConnection oledbconn = new OleDbConnection();
                    SqlConnection msconn = new SqlConnection();
                    if (!DoesTableExistInDatabase(tbl_ExchangeRoles, msconn, oledbconn, dbconn, dbType))
                    {
                        #region Tables
                        // SQLite schema with the same column names and order, using the bracketed
                        // type names as declared column types.
                        using (SQLiteCommand createCmd = new SQLiteCommand("CREATE TABLE " + tbl_ExchangeRoles + " (" +
                                               "[Guid] [nvarchar] NULL, " +
                                               "[Identity] [nvarchar] NULL, " +
                                               "[Display Name] [nvarchar] NULL, " +
                                               "[ManagedBy] [nvarchar] NULL, " +
                                               "[Created Date] [datetime] NULL, " +
                                               "[Modified Date] [datetime] NULL, " +
                                               "[SessionID] [int] NULL, " +
                                               "[Refreshed On] [datetime] NULL) ", dbconn))
                        {
                            createCmd.ExecuteNonQuery();
                        }

                        #region Table
                        istblCreate = true;

                        #endregion
                        #endregion
                    }
                    else
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("select MAX([SessionID]) from " + tbl_ExchangeRoles, dbconn))
                        {
                            lastSession = cmd.ExecuteScalar();
                        }
                    }

                    if (!DoesTableExistInDatabase(tbl_AdminRoles, msconn, oledbconn, dbconn, dbType))
                    {
                        using (SQLiteCommand createCmd = new SQLiteCommand("CREATE TABLE " + tbl_AdminRoles + " (" +
                                                  "[User Name] [nvarchar] NULL, " +
                                                  "[Role Name][nvarchar] NULL, " +
                                                  "[Mail Address][nvarchar] NULL, " +
                                                  "[Role Member Type] [nvarchar] NULL, " +
                                                  "[IsLicensed] [nvarchar] NULL, " +
                                                  "[MSession IndexID] [int] NULL, " +
                                                  "[Refreshed On] [datetime] NULL)", dbconn))
                        {
                            createCmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + tbl_AdminRoles, dbconn))
                        {
                            object lastRoleSession = cmd.ExecuteScalar();

                        }
                    }
                    #region Table Clear
                    if (istblCreate)
                    {
                        if (DoesTableExistInDatabase(tbl_Members, msconn, oledbconn, dbconn, dbType))
                        {
                            // Same clearing statements as the SQL Server branch, issued through
                            // the SQLite provider.
                            using (SQLiteCommand createCmd = new SQLiteCommand("Truncate " + tbl_Members, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                            using (SQLiteCommand createCmd = new SQLiteCommand("Truncate " + tbl_AllRoles, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                            using (SQLiteCommand createCmd = new SQLiteCommand("Truncate " + tbl_AllUsers, dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (SQLiteCommand createCmd = new SQLiteCommand("CREATE TABLE " + tbl_Members + " (" +
                                                   "[Guid] [nvarchar] NULL, " +
                                                   "[RoleGroup] [nvarchar] NULL, " +
                                                   "[SessionID] [int] NULL, " +
                                                   "[Members] [nvarchar] NULL, " +
                                                   "[MemberMail] [nvarchar] NULL, " +
                                                   "[IsShow] [nvarchar] NULL, " +
                                                   "[Roles] [nvarchar] NULL)", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                            using (SQLiteCommand createCmd = new SQLiteCommand("CREATE TABLE " + tbl_AllRoles + " (" +
                                                   "[Guid] [nvarchar] NULL, " +
                                                   "[Identity] [nvarchar] NULL, " +
                                                   "[SessionID] [int] NULL, " +
                                                   "[Refreshed On] [datetime] NULL) ", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                            using (SQLiteCommand createCmd = new SQLiteCommand("CREATE TABLE " + tbl_AllUsers + " (" +
                                               "[Display Name] [nvarchar] NULL, " +
                                               "[Mail Address] [nvarchar] NULL, " +
                                               "[SessionID] [int] NULL, " +
                                               "[Refreshed On] [datetime] NULL) ", dbconn))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                        }
                    }
                    #endregion
                }
                // A stored session means data exists. Selecting rbRoleGrp on the UI thread
                // switches the view to role groups rather than collecting anew.
                if (!string.IsNullOrEmpty(lastSession.ToString()))
                {
                    this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                            delegate ()
                            {
                                rbRoleGrp.IsChecked = true;
                            }
                           ));
                }
                else
                {
                    // GetExchgAdminRoles_tbl has no session yet, so a first collection starts on
                    // the current thread using the credentials held in Valuestore.
                    EnumerateExchangeAdminRoles(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString());
                }
            }
            catch (Exception jex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillExchangeAdminRoles - End", jex.Message);
            }
        }

        /// <summary>
        /// Raised by the status updater on cancellation. The collection loops observe the flag at
        /// their next check.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;
        }
        /// <summary>
        /// Runs the work chosen by the process name: "E1" loads or initializes stored data, and
        /// "E2" forces a new collection. It first enables cancelling and a marquee progress bar and
        /// clears any earlier cancel flag. An unknown name does nothing.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender,
           ProcessStartEventArgs e)
        {
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            isProcessEnded = false;

            #region Temporary
            try
            {
                switch (e.ProcessName)
                {
                    case "E1":
                        FillExchangeAdminRoles();
                        break;
                    case "E2":
                        EnumerateExchangeAdminRoles(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString());
                        break;
                }

            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog
                    (ModuleName, "objStatusUpdater_ProcessStart", ex.Message);
            }
            #endregion
        }
        /// <summary>
        /// Returns true only when the default proxy has an address. With no proxy configured,
        /// Address is null, reading AbsoluteUri throws, and the catch returns false.
        /// </summary>
        private bool getproxy()
        {
            bool isProxy = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    isProxy = true;
                }
            }
            catch (Exception ex)
            {
                isProxy = false;
            }
            return isProxy;
        }
        /// <summary>
        /// Normalizes a value for SQL text or typed storage according to a .NET type name. For
        /// System.String, single quotes are doubled first. Each known type name then has its own
        /// case: integer types drop commas and dots and parse, decimal types drop commas, date
        /// types become yyyy-MM-dd HH:mm:ss strings, and null becomes the matching SqlTypes null. A
        /// parse failure is logged and the value as it stood after quote doubling is returned.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            #region SingleQuoteDB
            try
            {
                // Quote doubling applies only to the System.String type name, and only changes a
                // value that contains a quote: Help Desk's becomes Help Desk''s.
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
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }


            #endregion
            // fieldobj starts as the input, quote-doubled when that applied, so it is the result
            // whenever a case throws before assigning it.
            object fieldobj = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    // Both commas and dots are stripped before parsing, so "1,234" gives 1234 and
                    // "12.50" gives 1250.
                    case "System.Int64":
                        if (fieldValue == null)
                        { fieldobj = SqlInt64.Null; }
                        else
                        {
                            if (Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (Enumerable.Contains(fieldValue.ToString(), '.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            fieldobj = Int64.Parse(fieldValue.ToString());
                        }
                        break;
                    // A value that already is a byte array is returned as it is. Anything else
                    // becomes the ASCII bytes of its text.
                    case "System.Byte[]":
                        if (fieldValue == null)
                        { fieldobj = SqlBytes.Null; }
                        else
                        {
                            fieldobj = Encoding.ASCII.GetBytes(fieldValue.ToString());
                            fieldobj = fieldValue as byte[] ?? (byte[])fieldobj;
                        }
                        break;
                    // Yes/no and 1/0 map to true/false, compared case-insensitively, before
                    // Boolean.Parse. Text that Parse rejects throws, and the input is returned
                    // unchanged.
                    case "System.Boolean":
                        if (fieldValue == null)
                        { fieldobj = SqlBoolean.Null; }
                        else
                        {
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
                            fieldobj = Boolean.Parse(fieldValue.ToString());
                        }
                        break;
                    // A null date returns null rather than SqlDateTime.Null. Other values are
                    // parsed with the invariant culture and come back as yyyy-MM-dd HH:mm:ss text,
                    // not as a DateTime.
                    case "System.DateTime":
                        if (fieldValue == null)
                        { break; }
                        else
                        {
                            fieldobj = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            fieldobj = string.Format("{0}", fieldobj);
                        }
                        break;
                    // Same formatting as System.DateTime, except that null yields
                    // SqlDateTime.Null.
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        { fieldobj = SqlDateTime.Null; }
                        else
                        {
                            fieldobj = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            fieldobj = string.Format("{0}", fieldobj);
                        }
                        break;
                    // Decimal and Double remove only commas, so the dot stays the decimal point:
                    // "1,234.5" parses as 1234.5 with the invariant culture.
                    case "System.Decimal":
                        if (fieldValue == null)
                        { fieldobj = SqlDecimal.Null; }
                        else
                        {
                            if (Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            fieldobj = Decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                        { fieldobj = SqlDouble.Null; }
                        else
                        {
                            if (Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            fieldobj = Double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    // Same stripping as Int64, so "2,048" gives 2048. WriteIntoTable writes this
                    // type without quotes.
                    case "System.Int32":
                        if (fieldValue == null)
                        { fieldobj = SqlInt32.Null; }
                        else
                        {
                            if (Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (Enumerable.Contains(fieldValue.ToString(), '.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            fieldobj = Int32.Parse(fieldValue.ToString());
                        }
                        break;
                    // float.Parse uses the current culture here, unlike the decimal cases, and the
                    // result is handed back as text.
                    case "System.Single":
                        if (fieldValue == null)
                        { fieldobj = SqlSingle.Null; }
                        else
                        {
                            fieldobj = float.Parse(fieldValue.ToString());
                            fieldobj = string.Format("{0}", fieldobj);
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                        { fieldobj = SqlInt16.Null; }
                        else
                        {
                            if (Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (Enumerable.Contains(fieldValue.ToString(), '.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            fieldobj = Int16.Parse(fieldValue.ToString());
                        }
                        break;
                    // A null span becomes zero instead of a SqlTypes null. Other values are parsed
                    // and returned as text.
                    case "System.TimeSpan":
                        if (fieldValue == null)
                        { fieldobj = new TimeSpan(0); }
                        else
                        {
                            fieldobj = TimeSpan.Parse(fieldValue.ToString());
                            fieldobj = string.Format("{0}", fieldobj);
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                        { fieldobj = SqlByte.Null; }
                        else
                        {
                            fieldobj = byte.Parse(fieldValue.ToString());
                            fieldobj = string.Format("{0}", fieldobj);
                        }
                        break;
                    // Guid text is checked by parsing and returned in the standard hyphenated
                    // form.
                    case "System.Guid":
                        if (fieldValue == null)
                        { fieldobj = SqlGuid.Null; }
                        else
                        {
                            fieldobj = Guid.Parse(fieldValue.ToString());
                            fieldobj = string.Format("{0}", fieldobj);
                        }
                        break;
                    // Unknown type names, System.String among them, return the value as text, and
                    // null becomes SqlString.Null.
                    default:
                        if (fieldValue == null)
                        { fieldobj = SqlString.Null; break; }
                        else
                        {
                            fieldobj = fieldValue;
                            fieldobj = string.Format("{0}", fieldobj);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any parse failure lands here and is logged, and the method still returns
                // fieldobj.
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }

            return fieldobj;
        }

        #region DBFunc
        /// <summary>
        /// Reports whether a table with exactly this name exists. It uses the connection that
        /// matches DBType (0 Access, 1 SQL Server, 2 SQLite) and ignores the other two. A
        /// connection that is null or not open gives false, and any failure is logged and also
        /// gives false.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            bool isTableExists = false;
            object objTableName = null;
            try
            {
                if (DBType == 0)// Ms Access
                {
                    if (oledbconn != null && oledbconn.State == ConnectionState.Open)
                    {
                        DataTable dt = null;
                        // Access tables are listed through the OLE DB schema rowset. Only entries
                        // typed TABLE count, so a view or system table with the same name does not
                        // match.
                        dt = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            {
                                // The name comparison is an exact, case-sensitive string match.
                                if ((dt.Rows[i].ItemArray[dt.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE") && (dt.Rows[i].ItemArray[dt.Columns.IndexOf("TABLE_NAME")].ToString() == TableName))
                                {
                                    isTableExists = true;
                                }
                            }
                        }
                    }
                }
                if (DBType == 1)// SQL Server
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        // Quotes wraps and escapes the name. An empty name produces no literal at
                        // all, the statement fails, and the method returns false after logging.
                        SqlCommand command = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=" + Quotes(TableName), connection);
                        objTableName = command.ExecuteScalar();
                        command.Dispose();
                        // ExecuteScalar gives null when no row matches. A returned name is
                        // compared again with CompareTo before it counts as found.
                        if (objTableName != null && TableName.CompareTo(objTableName) == 0)
                        {
                            isTableExists = true;
                        }
                    }
                }

                if ((DBType == 2))//SQLite
                {
                    if (liteConn != null && liteConn.State == ConnectionState.Open)
                    {
                        // sqlite_master is filtered to entries of type table with this name.
                        SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT name FROM sqlite_master WHERE type = 'table' and name = {0} ORDER BY 1", Common.Quotes(TableName)), liteConn);
                        objTableName = cmd.ExecuteScalar();
                        cmd.Dispose();
                        if (objTableName != null && TableName.CompareTo(objTableName) == 0)
                        {
                            isTableExists = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("ConversationViewer", "DoesTableExistsInDatabase", ex.Message);
            }
            return isTableExists;
        }
        /// <summary>
        /// Certificate validation callback with the shape of a RemoteCertificateValidationCallback.
        /// Whenever the chain-errors flag is set, the verdict rests on the chain statuses alone,
        /// even if other flags are set as well. Without that flag, any reported error returns
        /// false.
        /// </summary>
        private static bool CertificateValidationCallBack(
      object sender,
      System.Security.Cryptography.X509Certificates.X509Certificate certificate,
      System.Security.Cryptography.X509Certificates.X509Chain chain,
      System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        // Self-signed certificates with an untrusted root are not trusted.
                        if ((certificate.Subject == certificate.Issuer) &&
                            (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            return false;
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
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
        /// Reads the system default proxy. When it has an address, it gets the default network
        /// credentials and a copy with the same address, bypass-local flag and bypass list is
        /// installed as WebRequest.DefaultWebProxy. The default-proxy object is returned in either
        /// case.
        /// </summary>
        private static System.Net.WebProxy setProxy()
        {
            System.Net.WebProxy objWebProxy = System.Net.WebProxy.GetDefaultProxy();

            // Address is null when no proxy is configured, and then nothing is changed.
            if (objWebProxy.Address != null)
            {
                objWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(objWebProxy.Address, objWebProxy.BypassProxyOnLocal, objWebProxy.BypassList, objWebProxy.Credentials);
            }
            return objWebProxy;
        }
        /// <summary>
        /// Returns the application's data folder and creates it when missing. The configuration
        /// folder under the common application data folder is created first. If its settings.xml is
        /// absent, a product folder under the common documents folder is used. Otherwise the
        /// Location of the AppdataFolder elements is used, and the last one read wins. Any failure
        /// is logged and returns the path found so far, which may be empty.
        /// </summary>
        public static string getLogFOlder()
        {
            string strLogPath = string.Empty;
            try
            {
                // Four nested folders below the common application data folder, ending in Config,
                // hold settings.xml.
                string Config = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!Directory.Exists(Config))
                {
                    Directory.CreateDirectory(Config);
                }
                // settings.xml decides whether the data folder comes from configuration or from
                // the fixed default below.
                string strXmlFilePath = string.Format("{0}\\settings.xml", Config);
                if (!System.IO.File.Exists(strXmlFilePath))
                {
                    // Default used when no settings file exists.
                    strLogPath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // An AppdataFolder element without a Location child throws on Value. That
                    // element is logged and skipped, keeping any path read earlier.
                    foreach (var elm in XDocument.Load(strXmlFilePath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            strLogPath = elm.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }

                }

                // If no Location was read the path is empty, so CreateDirectory throws, and the
                // outer catch logs it and returns the empty string.
                if (Directory.Exists(strLogPath) == false)
                {
                    Directory.CreateDirectory(strLogPath);
                }

            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return strLogPath;
        }
        /// <summary>
        /// Makes a SQL string literal, so it's becomes 'it''s'. Null or empty input returns an
        /// empty string, not ''.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (!string.IsNullOrEmpty(varData))
                return "'" + varData.Replace("'", "''") + "'";
            else
                return "";
        }


        #endregion
        /// <summary>
        /// Each refresh builds a new status updater and starts process "E2", which runs
        /// EnumerateExchangeAdminRoles without going through FillExchangeAdminRoles first. The
        /// tables must therefore already exist, since the MAX queries at its start read them.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            objStatusUpdater =
                new ProcessStatusUpdater(true);
            objStatusUpdater.ProcessStart +=
              new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
            objStatusUpdater.ProcessCancel +=
              new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
            objStatusUpdater.StartProcess(null, "E2", null);
        }
        /// <summary>
        /// Opens the member list of the role group behind a clicked hyperlink. The second column of
        /// the bound row is taken as the display name, its Guid is looked up in
        /// GetExchgAdminRoles_tbl, and the member rows for that Guid from the newest member session
        /// are shown in a GroupMoreUsers dialog, or in a message box when there are none.
        /// </summary>
        private void DiplayMail_Click(object sender, RoutedEventArgs e)
        {
            // The hyperlink's DataContext is the DataRowView of its list row, and index 1 is its
            // second column.
            string ItemName = (((Text.Hyperlink)sender).DataContext as DataRowView).Row[1].ToString();
            // Quotes are doubled for the SQL literal, while the unescaped name is kept for the
            // dialog and message titles.
            string ItemNameValue = ItemName.Replace("'", "''");
            object GroupIdentity = "";
            string tbl_ExchangeRoles = "GetExchgAdminRoles_tbl";
            string tbl_Members = "GetMemberRole_tbl";
            DataTable PopupStbl = new DataTable();
            short dbType = 0;
            object DBConnection = GetDBConnection(ref dbType);
            if (dbType == 0)
            {
                OleDbConnection dbconn = (OleDbConnection)DBConnection;

                // The lookup is not limited to a session, so ExecuteScalar returns the Guid from
                // the first matching row.
                using (OleDbCommand cmd = new OleDbCommand("select [Guid] from " + tbl_ExchangeRoles + " where [Display Name] = '" + ItemNameValue + "'", dbconn))
                {
                    GroupIdentity = cmd.ExecuteScalar();
                }

            }
            else if (dbType == 1)
            {
                SqlConnection dbconn = (SqlConnection)DBConnection;
                using (SqlCommand cmd = new SqlCommand("select [Guid] from " + tbl_ExchangeRoles + " where [Display Name] = '" + ItemNameValue + "'", dbconn))
                {
                    GroupIdentity = cmd.ExecuteScalar();
                }
            }
            else if (dbType == 2)
            {
                SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                using (SQLiteCommand cmd = new SQLiteCommand("select [Guid] from " + tbl_ExchangeRoles + " where [Display Name] = '" + ItemNameValue + "'", dbconn))
                {

                    GroupIdentity = cmd.ExecuteScalar();
                }
            }
            if (dbType == 0)
            {
                OleDbConnection dbconn = (OleDbConnection)DBConnection;
                // SessionID IN (MAX) keeps only the newest run, and Members IS NOT NULL keeps
                // member rows while dropping the same group's role rows.
                using (OleDbCommand cmd = new OleDbCommand("select [Members], [MemberMail] from " + tbl_Members + " where [Guid] = '" + GroupIdentity.ToString().Replace("'", "''") + "' and [SessionID] IN (select MAX([SessionID]) from "
                    + tbl_Members + " ) and [Members] IS NOT NULL", dbconn))
                {
                    using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                    {
                        sda.Fill(PopupStbl);
                    }
                }
            }
            else if (dbType == 1)
            {
                SqlConnection dbconn = (SqlConnection)DBConnection;
                using (SqlCommand cmd = new SqlCommand("select [Members], [MemberMail] from " + tbl_Members + " where [Guid] = '" + GroupIdentity.ToString().Replace("'", "''") + "' and [SessionID] IN (select MAX([SessionID]) from "
                    + tbl_Members + " ) and [Members] IS NOT NULL", dbconn))
                {
                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        sda.Fill(PopupStbl);
                    }
                }
            }
            else if (dbType == 2)
            {
                SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                using (SQLiteCommand cmd = new SQLiteCommand("select [Members], [MemberMail] from " + tbl_Members + " where [Guid] = '" + GroupIdentity.ToString().Replace("'", "''") + "' and [SessionID] IN (select MAX([SessionID]) from "
                    + tbl_Members + " ) and [Members] IS NOT NULL", dbconn))
                {
                    using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                    {
                        sda.Fill(PopupStbl);
                    }
                }
            }

            // An empty result, including an unknown Guid, shows the "no members" message instead
            // of the dialog.
            if (PopupStbl.Rows.Count != 0)
            {
                GroupMoreUsers users = new GroupMoreUsers(PopupStbl, ItemName);
                // The dialog is owned by the application's main window and shown modally.
                users.Owner = Application.Current.MainWindow;
                users.ShowDialog();
            }
            else
            {
                MessageBox.Show("no members", ItemName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
        }
        /// <summary>
        /// Writes the three buffered tables of a run to their database tables in the order role
        /// groups, members, then management roles. The provider is chosen from the connection's
        /// type name. SQL Server uses SqlBulkCopy, while Access and SQLite get one INSERT per row
        /// built from column names and values, with each failing row logged and skipped.
        /// </summary>
        private void WriteIntoTable(object DBConnection, DataTable ExchgRolestbl,
            DataTable tblMain, DataTable tblAllRoles, string tblName, string tabName, string tblMgmtName)
        {
            #region SQlexpress
            // Relies on ToString returning the connection's type name. The lower-cased names
            // sqlconnection, oledbconnection and sqliteconnection do not contain one another, so
            // the order of the tests does not matter.
            if (DBConnection.ToString().ToLower().Contains("sqlconnection"))
            {
                using (SqlBulkCopy objSQLBulkCopy =
                         new SqlBulkCopy((SqlConnection)DBConnection))
                {
                    // One SqlBulkCopy instance is reused by changing DestinationTableName.
                    // BulkCopyTimeout 0 means no time limit, and rows are sent in batches of 100.
                    // Without column mappings, columns match by position, so the DataTable column
                    // order must equal the table's.
                    objSQLBulkCopy.BatchSize = 100;
                    objSQLBulkCopy.BulkCopyTimeout = 0;

                    objSQLBulkCopy.DestinationTableName = tblName;
                    objSQLBulkCopy.WriteToServer(ExchgRolestbl);

                    objSQLBulkCopy.BatchSize = 100;
                    objSQLBulkCopy.BulkCopyTimeout = 0;

                    objSQLBulkCopy.DestinationTableName = tabName;
                    objSQLBulkCopy.WriteToServer(tblMain);

                    objSQLBulkCopy.BatchSize = 100;
                    objSQLBulkCopy.BulkCopyTimeout = 0;

                    objSQLBulkCopy.DestinationTableName = tblMgmtName;
                    objSQLBulkCopy.WriteToServer(tblAllRoles);

                }
            }
            #endregion
            #region OledbConn
            else if (DBConnection.ToString().ToLower().Contains("oledbconnection"))
            {
                OleDbConnection conn = (OleDbConnection)DBConnection;
                // The Access branch builds an INSERT for each row of each table, and all three
                // loops share the same statement-building steps.
                foreach (DataRow drMasterTbl in ExchgRolestbl.Rows)
                {
                    try
                    {
                        // The INSERT names every DataTable column in brackets, so here the column
                        // names, not their order, must match the stored table.
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("INSERT INTO [{0}] ", tblName));
                        sb.Append("(");
                        foreach (DataColumn dcMasterTblCol in ExchgRolestbl.Columns)
                        {
                            try
                            {
                                sb.Append(string.Format("[{0}], ", dcMasterTblCol.ColumnName));

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerationExchangeAdminRoles - GetUsersInList", ex.Message);
                            }
                        }
                        // Removes the comma of the trailing ", " and leaves the space: "[Guid],
                        // [Identity], " becomes "[Guid], [Identity] ".
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");
                        foreach (DataColumn dcMasterTblCol in ExchgRolestbl.Columns)
                        {
                            string MasterTblColValueToString = drMasterTbl[dcMasterTblCol.ColumnName].ToString();

                            // Empty cells and the text "Null" both become SQL NULL, and every
                            // other value is converted by its column type.
                            if (MasterTblColValueToString == "" || MasterTblColValueToString == "Null")
                            {
                                MasterTblColValueToString = null;
                            }
                            // Conversion follows the column's .NET type: text doubles quotes,
                            // DateTime becomes yyyy-MM-dd HH:mm:ss, and Int32 stays numeric. For a
                            // null input the returned value is not used, because the NULL keyword
                            // is written instead.
                            object dbValue = ConvertValueToDbtype(MasterTblColValueToString, dcMasterTblCol.DataType.FullName);

                            if (MasterTblColValueToString != null)
                            {
                                // Only Int32 columns, here SessionID, are written without quotes,
                                // and every other type, dates included, is wrapped in single
                                // quotes. A row with SessionID 8 and identity Admins therefore
                                // gives values such as 'Admins', 8.
                                if (dcMasterTblCol.DataType.FullName != "System.Int32")
                                {
                                    sb.Append(string.Format("'{0}', ", dbValue));
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}, ", dbValue));
                                }
                            }
                            else
                            {
                                sb.Append(string.Format("{0}, ", "Null"));
                            }
                        }
                        // Same trim for the value list, then the closing parenthesis is appended.
                        sb.Remove(sb.Length - 2, 1);
                        string strQueryMasterTbl = sb.Append(")").ToString();
                        // Collapses doubled brackets, so a column name that already carries
                        // brackets is not wrapped twice.
                        if (strQueryMasterTbl.ToLower().Contains("[["))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("[[", "[");
                        }
                        if (strQueryMasterTbl.ToLower().Contains("]]"))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("]]", "]");
                        }

                        // Each row runs as its own command. A failure is logged and the following
                        // rows are still written.
                        OleDbCommand cmdBtns = new OleDbCommand(strQueryMasterTbl, conn);
                        cmdBtns.ExecuteNonQuery();

                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles", ex.Message);

                    }
                }
                // Same statement building for the member table, one row per member or per role of
                // each group.
                foreach (DataRow drMasterTbl in tblMain.Rows)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("INSERT INTO [{0}] ", tabName));
                        sb.Append("(");
                        foreach (DataColumn dcMasterTblCol in tblMain.Columns)
                        {
                            try
                            {
                                sb.Append(string.Format("[{0}], ", dcMasterTblCol.ColumnName));

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerationExchangeAdminRoles - GetUsersInList", ex.Message);
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");
                        foreach (DataColumn dcMasterTblCol in tblMain.Columns)
                        {
                            string MasterTblColValueToString = drMasterTbl[dcMasterTblCol.ColumnName].ToString();

                            if (MasterTblColValueToString == "" || MasterTblColValueToString == "Null")
                            {
                                MasterTblColValueToString = null;
                            }
                            object dbValue = ConvertValueToDbtype(MasterTblColValueToString, dcMasterTblCol.DataType.FullName);

                            if (MasterTblColValueToString != null)
                            {
                                if (dcMasterTblCol.DataType.FullName != "System.Int32")
                                {
                                    sb.Append(string.Format("'{0}', ", dbValue));
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}, ", dbValue));
                                }
                            }
                            else
                            {
                                sb.Append(string.Format("{0}, ", "Null"));
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        string strQueryMasterTbl = sb.Append(")").ToString();

                        if (strQueryMasterTbl.ToLower().Contains("[["))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("[[", "[");
                        }
                        if (strQueryMasterTbl.ToLower().Contains("]]"))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("]]", "]");
                        }

                        OleDbCommand cmdBtns = new OleDbCommand(strQueryMasterTbl, conn);
                        cmdBtns.ExecuteNonQuery();

                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles", ex.Message);

                    }
                }
                // Same again for the management roles.
                foreach (DataRow drMasterTbl in tblAllRoles.Rows)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("INSERT INTO [{0}] ", tblMgmtName));
                        sb.Append("(");
                        foreach (DataColumn dcMasterTblCol in tblAllRoles.Columns)
                        {
                            try
                            {
                                sb.Append(string.Format("[{0}], ", dcMasterTblCol.ColumnName));

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerationExchangeAdminRoles - GetUsersInList", ex.Message);
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");
                        foreach (DataColumn dcMasterTblCol in tblAllRoles.Columns)
                        {
                            string MasterTblColValueToString = drMasterTbl[dcMasterTblCol.ColumnName].ToString();

                            if (MasterTblColValueToString == "" || MasterTblColValueToString == "Null")
                            {
                                MasterTblColValueToString = null;
                            }

                            object dbValue = ConvertValueToDbtype(MasterTblColValueToString, dcMasterTblCol.DataType.FullName);

                            if (MasterTblColValueToString != null)
                            {
                                if (dcMasterTblCol.DataType.FullName != "System.Int32")
                                {
                                    sb.Append(string.Format("'{0}', ", dbValue));
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}, ", dbValue));
                                }
                            }
                            else
                            {
                                sb.Append(string.Format("{0}, ", "Null"));
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        string strQueryMasterTbl = sb.Append(")").ToString();

                        if (strQueryMasterTbl.ToLower().Contains("[["))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("[[", "[");
                        }
                        if (strQueryMasterTbl.ToLower().Contains("]]"))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("]]", "]");
                        }

                        OleDbCommand cmdBtns = new OleDbCommand(strQueryMasterTbl, conn);
                        cmdBtns.ExecuteNonQuery();

                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles", ex.Message);

                    }
                }
            }
            #endregion
            #region SQLite
            else if (DBConnection.ToString().ToLower().Contains("sqliteconnection"))
            {
                // The SQLite branch repeats the Access statement building with SQLiteCommand.
                // SQLite accepts the bracketed identifiers.
                SQLiteConnection conn = (SQLiteConnection)DBConnection;
                foreach (DataRow drMasterTbl in ExchgRolestbl.Rows)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("INSERT INTO [{0}] ", tblName));
                        sb.Append("(");
                        foreach (DataColumn dcMasterTblCol in ExchgRolestbl.Columns)
                        {
                            try
                            {
                                sb.Append(string.Format("[{0}], ", dcMasterTblCol.ColumnName));

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerationExchangeAdminRoles - GetUsersInList", ex.Message);
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");
                        foreach (DataColumn dcMasterTblCol in ExchgRolestbl.Columns)
                        {
                            string MasterTblColValueToString = drMasterTbl[dcMasterTblCol.ColumnName].ToString();

                            if (MasterTblColValueToString == "" || MasterTblColValueToString == "Null")
                            {
                                MasterTblColValueToString = null;
                            }
                            object dbValue = ConvertValueToDbtype(MasterTblColValueToString, dcMasterTblCol.DataType.FullName);

                            if (MasterTblColValueToString != null)
                            {
                                if (dcMasterTblCol.DataType.FullName != "System.Int32")
                                {
                                    sb.Append(string.Format("'{0}', ", dbValue));
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}, ", dbValue));
                                }
                            }
                            else
                            {
                                sb.Append(string.Format("{0}, ", "Null"));
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        string strQueryMasterTbl = sb.Append(")").ToString();

                        if (strQueryMasterTbl.ToLower().Contains("[["))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("[[", "[");
                        }
                        if (strQueryMasterTbl.ToLower().Contains("]]"))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("]]", "]");
                        }

                        SQLiteCommand cmdBtns = new SQLiteCommand(strQueryMasterTbl, conn);
                        cmdBtns.ExecuteNonQuery();

                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles", ex.Message);

                    }
                }
                foreach (DataRow drMasterTbl in tblMain.Rows)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("INSERT INTO [{0}] ", tabName));
                        sb.Append("(");
                        foreach (DataColumn dcMasterTblCol in tblMain.Columns)
                        {
                            try
                            {
                                sb.Append(string.Format("[{0}], ", dcMasterTblCol.ColumnName));

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerationExchangeAdminRoles - GetUsersInList", ex.Message);
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");
                        foreach (DataColumn dcMasterTblCol in tblMain.Columns)
                        {
                            string MasterTblColValueToString = drMasterTbl[dcMasterTblCol.ColumnName].ToString();

                            if (MasterTblColValueToString == "" || MasterTblColValueToString == "Null")
                            {
                                MasterTblColValueToString = null;
                            }
                            object dbValue = ConvertValueToDbtype(MasterTblColValueToString, dcMasterTblCol.DataType.FullName);

                            if (MasterTblColValueToString != null)
                            {
                                if (dcMasterTblCol.DataType.FullName != "System.Int32")
                                {
                                    sb.Append(string.Format("'{0}', ", dbValue));
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}, ", dbValue));
                                }
                            }
                            else
                            {
                                sb.Append(string.Format("{0}, ", "Null"));
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        string strQueryMasterTbl = sb.Append(")").ToString();

                        if (strQueryMasterTbl.ToLower().Contains("[["))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("[[", "[");
                        }
                        if (strQueryMasterTbl.ToLower().Contains("]]"))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("]]", "]");
                        }

                        SQLiteCommand cmdBtns = new SQLiteCommand(strQueryMasterTbl, conn);
                        cmdBtns.ExecuteNonQuery();

                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles", ex.Message);

                    }
                }
                foreach (DataRow drMasterTbl in tblAllRoles.Rows)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("INSERT INTO [{0}] ", tblMgmtName));
                        sb.Append("(");
                        foreach (DataColumn dcMasterTblCol in tblAllRoles.Columns)
                        {
                            try
                            {
                                sb.Append(string.Format("[{0}], ", dcMasterTblCol.ColumnName));

                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerationExchangeAdminRoles - GetUsersInList", ex.Message);
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");
                        foreach (DataColumn dcMasterTblCol in tblAllRoles.Columns)
                        {
                            string MasterTblColValueToString = drMasterTbl[dcMasterTblCol.ColumnName].ToString();

                            if (MasterTblColValueToString == "" || MasterTblColValueToString == "Null")
                            {
                                MasterTblColValueToString = null;
                            }
                            object dbValue = ConvertValueToDbtype(MasterTblColValueToString, dcMasterTblCol.DataType.FullName);

                            if (MasterTblColValueToString != null)
                            {
                                if (dcMasterTblCol.DataType.FullName != "System.Int32")
                                {
                                    sb.Append(string.Format("'{0}', ", dbValue));
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}, ", dbValue));
                                }
                            }
                            else
                            {
                                sb.Append(string.Format("{0}, ", "Null"));
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        string strQueryMasterTbl = sb.Append(")").ToString();

                        if (strQueryMasterTbl.ToLower().Contains("[["))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("[[", "[");
                        }
                        if (strQueryMasterTbl.ToLower().Contains("]]"))
                        {
                            strQueryMasterTbl = strQueryMasterTbl.Replace("]]", "]");
                        }

                        SQLiteCommand cmdBtns = new SQLiteCommand(strQueryMasterTbl, conn);
                        cmdBtns.ExecuteNonQuery();

                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateExchangeAdminRoles", ex.Message);

                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Swaps the role list view for a red message label on the UI thread. The label is inserted
        /// only while grdRoleMember has at most three children.
        /// </summary>
        private void RoleNotAvailable(string strMessage)
        {
            try
            {
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate ()
                    {
                        #region lblNotAvailable
                        // The row is read before the list view is removed, since the label takes
                        // the same grid row.
                        int iRow = Grid.GetRow(lstViewRole);
                        if (grdRoleMember.Children.Contains(lstViewRole))
                        {
                            grdRoleMember.Children.Remove(lstViewRole);
                        }
                        Label lblRoleNotAvailable = new Label();
                        lblRoleNotAvailable.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                        lblRoleNotAvailable.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                        lblRoleNotAvailable.Content = strMessage;
                        lblRoleNotAvailable.FontSize = 14;
                        lblRoleNotAvailable.FontWeight = System.Windows.FontWeights.SemiBold;
                        lblRoleNotAvailable.Foreground = System.Windows.Media.Brushes.Red;
                        lblRoleNotAvailable.Name = "lblRoleNotAvailable";
                        lblRoleNotAvailable.Margin = new Thickness(50);
                        // The grid row number doubles as the index in the child collection, while
                        // Grid.SetRow decides where the label is drawn.
                        if (grdRoleMember.Children.Count <= 3)
                        {
                            Grid.SetRow(lblRoleNotAvailable, iRow);
                            grdRoleMember.Children.Insert(iRow, lblRoleNotAvailable);
                        }
                        #endregion

                    }
                   ));
            }
            catch (Exception lbNoEx)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "RoleNotAvailable", lbNoEx.Message);
            }

        }
        /// <summary>
        /// Member counterpart of RoleNotAvailable. It sets isNoMember immediately, before the UI
        /// change runs, so the next RoleChange_Checked restores the list views.
        /// </summary>
        private void MemberNotAvailable(string strContent)
        {
            try
            {
                isNoMember = true;
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    delegate ()
                    {
                        #region lblNotAvailable
                        // The member list's row is read before removal, so the label takes its
                        // place.
                        int iRow = Grid.GetRow(lstViewMember);
                        if (grdRoleMember.Children.Contains(lstViewMember))
                        {
                            grdRoleMember.Children.Remove(lstViewMember);
                        }
                        Label lblMemberNotAvailable = new Label();
                        lblMemberNotAvailable.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                        lblMemberNotAvailable.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                        lblMemberNotAvailable.Content = strContent;
                        lblMemberNotAvailable.FontSize = 14;
                        lblMemberNotAvailable.FontWeight = System.Windows.FontWeights.SemiBold;
                        lblMemberNotAvailable.Foreground = System.Windows.Media.Brushes.Red;
                        lblMemberNotAvailable.Name = "lblMemberNotAvailable";
                        lblMemberNotAvailable.Margin = new Thickness(50);
                        if (grdRoleMember.Children.Count <= 3)
                        {
                            Grid.SetRow(lblMemberNotAvailable, iRow);
                            grdRoleMember.Children.Insert(iRow, lblMemberNotAvailable);
                        }
                        #endregion

                    }
                   ));
            }
            catch (Exception lbNoEx)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "MemberNotAvailable", lbNoEx.Message);
            }

        }
        /// <summary>
        /// Reverses RoleNotAvailable on the UI thread. The child at the list view's row index is
        /// cast to Label and removed, then the list view is reinserted if it is missing. If that
        /// child is not a Label, the cast throws, the empty catch swallows it, and nothing changes.
        /// </summary>
        private void RoleAvailable()
        {
            try
            {
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate ()
                    {
                        try
                        {
                            int iRow = Grid.GetRow(lstViewRole);
                            // The label is found by child index, matching the index
                            // RoleNotAvailable inserted it at.
                            Label _lblRoleNotAvailable = (Label)VisualTreeHelper.GetChild(grdRoleMember, iRow);
                            grdRoleMember.Children.Remove(_lblRoleNotAvailable);
                            Grid.SetColumn(lstViewRole, iRow);
                            // The list view is inserted only when absent, so calling this while
                            // the list is shown adds nothing.
                            if (!grdRoleMember.Children.Contains(lstViewRole))
                            {
                                grdRoleMember.Children.Insert(iRow, lstViewRole);
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                   ));
            }
            catch (Exception lbR)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "RoleAvailable", lbR.Message);
            }

        }
        /// <summary>
        /// Member counterpart of RoleAvailable, with the same lookup by child index and the same
        /// silent handling of a child that is not a Label.
        /// </summary>
        private void MemberAvailable()
        {
            try
            {
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    delegate ()
                    {
                        try
                        {
                            int iRow = Grid.GetRow(lstViewMember);
                            Label _lblMemberNotAvailable = (Label)VisualTreeHelper.GetChild(grdRoleMember, iRow);
                            grdRoleMember.Children.Remove(_lblMemberNotAvailable);
                            Grid.SetColumn(lstViewMember, iRow);

                            if (!grdRoleMember.Children.Contains(lstViewMember))
                            {
                                grdRoleMember.Children.Insert(iRow, lstViewMember);
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                   ));
            }
            catch (Exception lbM)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "MemberAvailable", lbM.Message);
            }

        }
        /// <summary>
        /// Shows the cancellation notice in place of the report. It sets noData, then on the UI
        /// thread stamps the collection time, disables pnlWeekend, removes grdMainRoleMem and
        /// places a two-row grid holding the red message in row 2 of grdExchangeAdmin.
        /// </summary>
        private void DataNotAvailable()
        {
            try
            {
                noData = true;
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                   new Action(
                   delegate ()
                   {
                       object refreshDateTime;
                       // Same conversion as the collection timestamp, so the label reads in
                       // yyyy-MM-dd HH:mm:ss form.
                       refreshDateTime = ConvertValueToDbtype(
                         DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"
                                                     , CultureInfo.InvariantCulture), "System.DateTime");
                       lblRoleDateTime.Content = "Data Collection Time:  " + refreshDateTime.ToString();
                       // Disables pnlWeekend and takes the report grid out of the layout, so it
                       // can be re-added by ControlRearrange.
                       pnlWeekend.IsEnabled = false;
                       grdMainRoleMem.Visibility = Visibility.Collapsed;
                       grdExchangeAdmin.Children.Remove(grdMainRoleMem);
                       #region GridAllocation
                       // Two rows, 100 and 150 units high; the message sits in the lower one.
                       Grid grdRemarks = new Grid();
                       RowDefinition rowDef4 = new RowDefinition();
                       rowDef4.Height = new GridLength(100);
                       RowDefinition rowDef2 = new RowDefinition();
                       rowDef2.Height = new GridLength(150);
                       grdRemarks.RowDefinitions.Add(rowDef4);
                       grdRemarks.RowDefinitions.Add(rowDef2);

                       Label lblRemarks = new Label();
                       lblRemarks.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                       lblRemarks.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                       lblRemarks.Content = "Report generation cancelled";
                       lblRemarks.FontSize = 14;
                       lblRemarks.Foreground = System.Windows.Media.Brushes.Red;
                       Grid.SetRow(lblRemarks, 1);
                       grdRemarks.Children.Add(lblRemarks);
                       #endregion
                       // With fewer than three children the notice is appended. Otherwise the
                       // child at index 2 is removed first and the notice takes its place.
                       if (grdExchangeAdmin.Children.Count < 3)
                       {
                           Grid.SetRow(grdRemarks, 2);
                           grdExchangeAdmin.Children.Add(grdRemarks);
                       }
                       else
                       {
                           grdExchangeAdmin.Children.RemoveAt(2);
                           Grid.SetRow(grdRemarks, 2);
                           grdExchangeAdmin.Children.Add(grdRemarks);
                       }
                   }
                  ));
            }
            catch (Exception nda)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "DataNotAvailable", nda.Message);
            }
        }
        /// <summary>
        /// Undoes DataNotAvailable. It clears noData, removes the notice when grdExchangeAdmin has
        /// exactly three children, re-enables pnlWeekend and adds grdMainRoleMem back as visible.
        /// Errors here are ignored.
        /// </summary>
        private void ControlRearrange()
        {
            try
            {
                noData = false;
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                   new Action(
                   delegate ()
                   {
                       if (grdExchangeAdmin.Children.Count == 3)
                       {
                           grdExchangeAdmin.Children.RemoveAt(2);
                       }
                       pnlWeekend.IsEnabled = true;
                       grdMainRoleMem.Visibility = Visibility.Visible;
                       // Add appends grdMainRoleMem to the children, and its Grid.Row value set
                       // before removal still places it.
                       grdExchangeAdmin.Children.Add(grdMainRoleMem);
                   }
                  ));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the master list for the checked radio button from the newest session: role groups
        /// stored with Display Name "None", administrative management roles, or users. All three
        /// queries return Guid, Identity and Refreshed On, with the user query renaming Mail
        /// Address and Display Name, so one list layout serves every mode. Then, on the UI thread,
        /// it relabels the detail lists and selects the first row.
        /// </summary>
        private void RoleChange_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb1 = (RadioButton)sender;
                // The Content must read exactly "Role Group", "Role" or "User" for the branches
                // here and in the selection handler.
                strContent = rb1.Content.ToString();
                string sqlCmd = string.Empty;
                if (strContent == "Role Group")
                {
                    // Only groups whose DisplayName was empty, and therefore stored as "None",
                    // appear in this list.
                    sqlCmd = "select [Guid], [Identity], [Refreshed On] from " +
                  "GetExchgAdminRoles_tbl where [Display Name] = 'None' and [SessionID] IN (select MAX([SessionID]) from GetExchgAdminRoles_tbl) Order by [Identity] asc";
                }
                else if (strContent == "Role")
                {
                    // Management roles of the newest session, ordered by name.
                    sqlCmd = "select [Guid], [Identity], [Refreshed On] from " +
                 "GetManagementRoles_tbl where [SessionID] IN (select MAX([SessionID]) from GetManagementRoles_tbl) Order by [Identity] asc";
                }
                else
                {
                    // Any content other than "Role Group" or "Role" loads users, but the header
                    // changes below cover only "User".
                    sqlCmd = "select [Mail Address] as [Guid], [Display Name] as [Identity], [Refreshed On] from " +
         "GetAllUser_tbl where [SessionID] IN (select MAX([SessionID]) from GetAllUser_tbl) Order by [Display Name] asc";
                }
                DataTable grdExchgUserTable = new DataTable();
                short dbType = 0;
                // All three providers run the same SQL text and fill the same DataTable.
                object DBConnection = GetDBConnection(ref dbType);
                if (dbType == 0)
                {
                    OleDbConnection dbconn = (OleDbConnection)DBConnection;
                    using (OleDbCommand cmd = new OleDbCommand(sqlCmd, dbconn))
                    {
                        using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                        {
                            sda.Fill(grdExchgUserTable);
                        }
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection dbconn = (SqlConnection)DBConnection;
                    using (SqlCommand cmd = new SqlCommand(sqlCmd, dbconn))
                    {
                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            sda.Fill(grdExchgUserTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                    using (SQLiteCommand cmd = new SQLiteCommand(sqlCmd, dbconn))
                    {
                        using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                        {
                            sda.Fill(grdExchgUserTable);
                        }
                    }
                }

                // Guids are kept in row order for the Role Group branch of the selection handler;
                // for users they are mail addresses.
                lstGuid = grdExchgUserTable.AsEnumerable().Select(r => r.Field<string>("Guid")).ToList();
                // The collection time comes from the first row, shown as day, abbreviated month
                // name and year with the time. With no rows FirstOrDefault gives null, and the
                // label shows only its prefix.
                var RefreshDateTime = (from r in grdExchgUserTable.AsEnumerable() select r.Field<DateTime?>("Refreshed On").Value.ToString("dd-MMM-yyy HH:mm:ss")).ToList().FirstOrDefault();
                #region RefreshRemove

                // Restores list views that placeholder labels replaced during an earlier
                // selection.
                if (isNoMember)
                {
                    MemberAvailable();
                    RoleAvailable();
                    isNoMember = false;
                }
                #endregion
                // The list and label changes are queued on the UI thread after the database reads
                // finish.
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                   new Action(
                   delegate ()
                   {
                       try
                       {
                           // While the master list is cleared, its SelectionChanged handler is
                           // detached and attached again, so emptying the binding does not run a
                           // detail query against the old index.
                           if (lstViewRole.Items.Count != 0)
                           {
                               lstViewRole.DataContext = null;
                               lstViewMember.DataContext = null;

                               lstViewRoleGroup.SelectionChanged -= lstViewRoleGroup_SelectionChanged;
                               lstViewRoleGroup.DataContext = null;
                               lstViewRoleGroup.SelectionChanged += new SelectionChangedEventHandler(lstViewRoleGroup_SelectionChanged);
                           }
                           // A third column exists only after Role mode added it. It is removed
                           // first so switching modes never leaves two of them.
                           if (grdViewMember.Columns.Count() == 3)
                           {
                               grdViewMember.Columns.RemoveAt(2);
                           }
                           // Role mode adds a Role Group column bound to the RoleGroup field of
                           // the member rows returned by the selection handler.
                           if (strContent == "Role")
                           {

                               lblMember.Content = "Members:";
                               lblRole.Content = "Role Group:";
                               grdViewMember.Columns[0].Header = "Members";
                               grdViewMember.Columns[1].Header = "Mail Address";
                               grdViewMember.Columns.Insert(2, new GridViewColumn { Header = "Role Group", Width = 190, DisplayMemberBinding = new Binding("RoleGroup") });
                           }
                           else if (strContent == "Role Group")
                           {
                               lblMember.Content = "Members:";
                               lblRole.Content = "Assigned Roles:";
                               grdViewMember.Columns[0].Header = "Members";
                               grdViewMember.Columns[1].Header = "Mail Address";
                           }
                           else if (strContent == "User")
                           {
                               // In User mode, the member list shows roles and their groups,
                               // matching the column renaming in the User branch of the selection
                               // handler.
                               lblMember.Content = "Exchange Roles:";
                               lblRole.Content = "Admin Roles:";
                               grdViewMember.Columns[0].Header = "Role";
                               grdViewMember.Columns[1].Header = "Role Group";
                           }
                           // The header and time label reflect the new mode and the newest
                           // session's timestamp.
                           lblRoleHeader.Content = strContent;
                           lblRoleDateTime.Content = "Data Collection Time:  " + RefreshDateTime;
                           // The new table becomes the master list's binding.
                           lstViewRoleGroup.DataContext = grdExchgUserTable;

                           // Selecting the first row raises SelectionChanged, which
                           // lstViewRoleGroup_SelectionChanged handles when attached, to fill the
                           // detail lists for the new mode.
                           lstViewRoleGroup.SelectedIndex = 0;
                       }
                       catch (Exception dex)
                       {
                           ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "RoleChange_Checked - Dispatcher", dex.Message);
                       }
                   }));
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "RoleChange_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Fills the two detail lists for the selected master row according to strContent, reading
        /// only the newest session of each table. Role Group shows the group's assigned roles and
        /// its members. Role shows the groups that hold the role and their members. User shows the
        /// user's admin roles and the Exchange roles reached through group membership. Empty
        /// results replace a list with a red label.
        /// </summary>
        private void lstViewRoleGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int selectedIndex = ((ListView)sender).SelectedIndex;
                short dbType = 0;
                // The connection is fetched before the mode checks, so it is also requested when
                // nothing ends up being queried.
                object DBConnection = GetDBConnection(ref dbType);
                // SelectedIndex is -1 while the list is cleared, and then no query runs.
                if (selectedIndex != -1 && strContent == "Role Group")
                {

                    // The Guid is taken by position from lstGuid, so the list view and lstGuid
                    // must hold the same rows in the same order.
                    string selectedGuid = lstGuid[selectedIndex].ToString().Replace("'", "''");
                    string tbl_Members = "GetMemberRole_tbl";
                    DataTable grdRolestbl = new DataTable();
                    DataTable grdMemberstbl = new DataTable();
                    if (dbType == 0)
                    {
                        OleDbConnection dbconn = (OleDbConnection)DBConnection;
                        // Role rows of the group: Roles IS NOT NULL selects the rows that came
                        // from role assignments.
                        using (OleDbCommand cmd = new OleDbCommand("select [Guid], [Roles] from " + tbl_Members + " where [Guid] = '" + selectedGuid + "' and [SessionID] IN (select MAX([SessionID]) from "
                            + tbl_Members + " ) and [Roles] IS NOT NULL", dbconn))
                        {
                            using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                            {

                                sda.Fill(grdRolestbl);
                            }

                        }
                        // Member rows of the group, leaving out members whose mail was stored as
                        // "None".
                        using (OleDbCommand cmd = new OleDbCommand("select [Guid], [Members], [MemberMail], [IsShow] from " + tbl_Members + " where [Guid] = '" + selectedGuid + "' and [SessionID] IN (select MAX([SessionID]) from "
                          + tbl_Members + " ) and [Members] IS NOT NULL and [MemberMail] <> 'None'", dbconn))
                        {
                            using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                            {
                                sda.Fill(grdMemberstbl);
                            }

                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection dbconn = (SqlConnection)DBConnection;
                        using (SqlCommand cmd = new SqlCommand("select [Guid], [Roles] from " + tbl_Members + " where [Guid] = '" + selectedGuid + "' and [SessionID] IN (select MAX([SessionID]) from "
                            + tbl_Members + " ) and [Roles] IS NOT NULL", dbconn))
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {

                                sda.Fill(grdRolestbl);
                            }

                        }
                        using (SqlCommand cmd = new SqlCommand("select [Guid], [Members], [MemberMail], [IsShow] from " + tbl_Members + " where [Guid] = '" + selectedGuid + "' and [SessionID] IN (select MAX([SessionID]) from "
                          + tbl_Members + " ) and [Members] IS NOT NULL and [MemberMail] <> 'None'", dbconn))
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                sda.Fill(grdMemberstbl);
                            }

                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                        using (SQLiteCommand cmd = new SQLiteCommand("select [Guid], [Roles] from " + tbl_Members + " where [Guid] = '" + selectedGuid + "' and [SessionID] IN (select MAX([SessionID]) from "
                            + tbl_Members + " ) and [Roles] IS NOT NULL", dbconn))
                        {
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {

                                sda.Fill(grdRolestbl);
                            }

                        }
                        using (SQLiteCommand cmd = new SQLiteCommand("select [Guid], [Members], [MemberMail], [IsShow] from " + tbl_Members + " where [Guid] = '" + selectedGuid + "' and [SessionID] IN (select MAX([SessionID]) from "
                          + tbl_Members + " ) and [Members] IS NOT NULL and [MemberMail] <> 'None'", dbconn))
                        {
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                sda.Fill(grdMemberstbl);
                            }
                        }
                    }

                    // Members decide the layout. With none, only the role list is bound and the
                    // member list is replaced by the "no members" label.
                    if (grdMemberstbl.Rows.Count != 0)
                    {
                        this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                           new Action(
                           delegate ()
                           {
                               try
                               {
                                   // Both tables are bound on the UI thread, and MemberAvailable
                                   // restores the member list if a label had replaced it.
                                   lstViewMember.DataContext = grdMemberstbl;
                                   lstViewRole.DataContext = grdRolestbl;
                                   MemberAvailable();

                               }
                               catch (Exception dex)
                               {
                                   ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstViewRoleGroup_SelectionChanged - RoleGroup1", dex.Message);
                               }

                           }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                              new Action(
                              delegate ()
                              {
                                  try
                                  {
                                      // Roles are still shown when the group has no listed
                                      // members.
                                      lstViewRole.DataContext = grdRolestbl;
                                      MemberNotAvailable("   no members");
                                  }
                                  catch (Exception dex)
                                  {
                                      ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstViewRoleGroup_SelectionChanged - RoleGroup2", dex.Message);
                                  }

                              }));
                    }
                }
                else if (selectedIndex != -1 && strContent == "Role")
                {
                    // dtRole holds the groups that carry this role, and grdRoleMemberstbl holds
                    // their members.
                    DataTable dtRole = new DataTable();
                    DataTable grdRoleMemberstbl = new DataTable();

                    // The selected row is read through its DataView. Index 1 of the row is the
                    // Identity column, which holds the role name in this mode.
                    DataView lvSRCV_DV = ((ListView)sender).SelectedItem.GetType() == typeof(DataRowView) ? ((DataRowView)((ListView)sender).SelectedItem).DataView : null;
                    string tbl_Members = "GetMemberRole_tbl";
                    string selectedRole = lvSRCV_DV[selectedIndex].Row[1].ToString().Replace("'", "''");
                    if (dbType == 0)
                    {
                        OleDbConnection dbconn = (OleDbConnection)DBConnection;
                        // Finds every role group whose role rows name this role in the newest
                        // session, and the same Guid may come back more than once.
                        using (OleDbCommand cmd = new OleDbCommand("select [Guid] from " + tbl_Members + " where [Roles] = '" + selectedRole + "' and [SessionID] IN (select MAX([SessionID]) from "
                            + tbl_Members + " )", dbconn))
                        {
                            using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                            {
                                sda.Fill(dtRole);
                            }

                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection dbconn = (SqlConnection)DBConnection;
                        using (SqlCommand cmd = new SqlCommand("select [Guid] from " + tbl_Members + " where [Roles] = '" + selectedRole + "' and [SessionID] IN (select MAX([SessionID]) from "
                            + tbl_Members + " )", dbconn))
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                sda.Fill(dtRole);
                            }

                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                        using (SQLiteCommand cmd = new SQLiteCommand("select [Guid] from " + tbl_Members + " where [Roles] = '" + selectedRole + "' and [SessionID] IN (select MAX([SessionID]) from "
                            + tbl_Members + " )", dbconn))
                        {
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                sda.Fill(dtRole);
                            }

                        }

                    }


                    // With no matching groups, both lists are replaced by labels below.
                    if (dtRole.Rows.Count != 0)
                    {
                        string tblGuid = string.Empty;
                        foreach (DataRow dr in dtRole.Rows)
                        {
                            // Builds an IN list: Guids g1 and g2 become 'g1','g2' after the
                            // trailing comma is trimmed.
                            tblGuid = tblGuid + "'" + dr["Guid"].ToString().Replace("'", "''") + "',";
                        }
                        tblGuid = tblGuid.TrimEnd(',');

                        #region PopulateListView
                        if (dbType == 0)
                        {
                            OleDbConnection dbconn = (OleDbConnection)DBConnection;
                            // Roles IS NULL selects member rows of those groups, and members
                            // stored with mail "None" are excluded.
                            using (OleDbCommand cmd = new OleDbCommand("select [Guid], [Members], [MemberMail], [RoleGroup], [IsShow] from " + tbl_Members + " where [Guid] IN (" + tblGuid + ") and [SessionID] IN (select MAX([SessionID]) from "
                                + tbl_Members + " ) and [Roles] IS NULL and [MemberMail] <> 'None'", dbconn))
                            {
                                using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                                {
                                    sda.Fill(grdRoleMemberstbl);
                                }

                            }
                        }
                        else if (dbType == 1)
                        {
                            SqlConnection dbconn = (SqlConnection)DBConnection;
                            using (SqlCommand cmd = new SqlCommand("select [Guid], [Members], [MemberMail], [RoleGroup], [IsShow] from " + tbl_Members + " where [Guid] IN (" + tblGuid + ") and [SessionID] IN (select MAX([SessionID]) from "
                                + tbl_Members + " ) and [Roles] IS NULL and [MemberMail] <> 'None'", dbconn))
                            {
                                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                                {
                                    sda.Fill(grdRoleMemberstbl);
                                }

                            }

                        }
                        else if (dbType == 2)
                        {
                            SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                            using (SQLiteCommand cmd = new SQLiteCommand("select [Guid], [Members], [MemberMail], [RoleGroup], [IsShow] from " + tbl_Members + " where [Guid] IN (" + tblGuid + ") and [SessionID] IN (select MAX([SessionID]) from "
                                + tbl_Members + " ) and [Roles] IS NULL and [MemberMail] <> 'None'", dbconn))
                            {
                                using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                                {
                                    sda.Fill(grdRoleMemberstbl);
                                }

                            }
                        }
                        #endregion
                        // Distinct (Guid, RoleGroup) pairs give one entry per group. Groups whose
                        // members were all filtered out do not appear.
                        var dvRoleMember = new DataView(grdRoleMemberstbl);
                        var distinctRoleMember = dvRoleMember.ToTable(true, "Guid", "RoleGroup");
                        // After the rename, all three tables handed to lstViewRole in this method
                        // share the column names Roles and Guid.
                        distinctRoleMember.Columns[1].ColumnName = "Roles";

                        #region RefreshRemove

                        if (isNoMember)
                        {
                            MemberAvailable();
                            RoleAvailable();
                            isNoMember = false;
                        }
                        #endregion
                        // The member list gets one row per member and group, and the role list
                        // gets one row per group.
                        this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                              new Action(
                              delegate ()
                              {
                                  try
                                  {
                                      lstViewMember.DataContext = grdRoleMemberstbl;
                                      lstViewRole.DataContext = distinctRoleMember;

                                  }
                                  catch (Exception dex)
                                  {
                                      ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstViewRoleGroup_SelectionChanged - Role1", dex.Message);
                                  }

                              }));
                    }
                    else
                    {

                        // No group holds the role, so both lists are replaced by labels.
                        MemberNotAvailable("   no members");
                        RoleNotAvailable("   no role group");
                    }
                }
                else if (selectedIndex != -1 && strContent == "User")
                {
                    DataView lvSRCV_DV1 = ((ListView)sender).SelectedItem.GetType() == typeof(DataRowView) ? ((DataRowView)((ListView)sender).SelectedItem).DataView : null;
                    string tbl_Members = "GetMemberRole_tbl";
                    // In User mode index 0 of the row is the Guid column, which the user query
                    // filled from Mail Address.
                    string strMail = lvSRCV_DV1[selectedIndex].Row[0].ToString().Replace("'", "''");
                    DataTable grdAdminRoletbl = new DataTable();
                    DataTable grdExchgAdminRoletbl = new DataTable();
                    DataTable adjomemstbl = new DataTable();
                    if (dbType == 0)
                    {
                        OleDbConnection dbconn = (OleDbConnection)DBConnection;
                        // Admin roles of the user from the newest MSession IndexID, matched on
                        // mail. The aliases give this table the Roles and Guid column names used
                        // by the other role lists.
                        using (OleDbCommand cmd = new OleDbCommand("select [Role Name] as [Roles], [User Name] as [Guid]  from GetAdminRole_tbl where [Mail Address] = '" + strMail + "' and [MSession IndexID] IN (select MAX([MSession IndexID]) from "
                              + "GetAdminRole_tbl)", dbconn))
                        {
                            using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                            {
                                sda.Fill(grdAdminRoletbl);
                            }
                        }
                        // Guids of the role groups in which this mail appears as a member in the
                        // newest session.
                        using (OleDbCommand cmd = new OleDbCommand("select [Guid] from " + tbl_Members + " where [MemberMail] = '" + strMail + "' and [SessionID] IN (select MAX([SessionID]) from "
                               + tbl_Members + " )", dbconn))
                        {
                            using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                            {
                                sda.Fill(adjomemstbl);
                            }
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection dbconn = (SqlConnection)DBConnection;
                        using (SqlCommand cmd = new SqlCommand("select [Role Name] as [Roles], [User Name] as [Guid] from GetAdminRole_tbl where [Mail Address] = '" + strMail + "' and [MSession IndexID] IN (select MAX([MSession IndexID]) from "
                            + "GetAdminRole_tbl)", dbconn))
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                sda.Fill(grdAdminRoletbl);
                            }
                        }
                        using (SqlCommand cmd = new SqlCommand("select [Guid] from " + tbl_Members + " where [MemberMail] = '" + strMail + "' and [SessionID] IN (select MAX([SessionID]) from "
                               + tbl_Members + " )", dbconn))
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                sda.Fill(adjomemstbl);
                            }
                        }

                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                        using (SQLiteCommand cmd = new SQLiteCommand("select [Role Name] as [Roles], [User Name] as [Guid] from GetAdminRole_tbl where [Mail Address] = '" + strMail + "' and [MSession IndexID] IN (select MAX([MSession IndexID]) from "
                            + "GetAdminRole_tbl)", dbconn))
                        {
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                sda.Fill(grdAdminRoletbl);
                            }
                        }
                        using (SQLiteCommand cmd = new SQLiteCommand("select [Guid] from " + tbl_Members + " where [MemberMail] = '" + strMail + "' and [SessionID] IN (select MAX([SessionID]) from "
                               + tbl_Members + " )", dbconn))
                        {
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                sda.Fill(adjomemstbl);
                            }
                        }

                    }


                    // Without group memberships the Exchange query is skipped and
                    // grdExchgAdminRoletbl stays empty.
                    if (adjomemstbl.Rows.Count != 0)
                    {
                        string tblGuid = string.Empty;
                        foreach (DataRow dr in adjomemstbl.Rows)
                        {
                            tblGuid = tblGuid + "'" + dr["Guid"].ToString().Replace("'", "''") + "',";
                        }
                        // Same quoted IN list as in Role mode.
                        tblGuid = tblGuid.TrimEnd(',');

                        #region ExchangeQuery
                        if (dbType == 0)
                        {
                            OleDbConnection dbconn = (OleDbConnection)DBConnection;
                            // Role rows of those groups (Members IS NULL), renamed so that role
                            // and group names fill the Members and MemberMail columns that the
                            // member list displays.
                            using (OleDbCommand cmd = new OleDbCommand("select [Guid], [Roles] as [Members], [RoleGroup] as [MemberMail], [IsShow] from " + tbl_Members + " where [Guid] IN (" + tblGuid + ") and [SessionID] IN (select MAX([SessionID]) from "
                                + tbl_Members + " ) and [Members] IS NULL", dbconn))
                            {
                                using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                                {
                                    sda.Fill(grdExchgAdminRoletbl);
                                }

                            }
                        }
                        else if (dbType == 1)
                        {
                            SqlConnection dbconn = (SqlConnection)DBConnection;
                            using (SqlCommand cmd = new SqlCommand("select [Guid], [Roles] as [Members], [RoleGroup] as [MemberMail], [IsShow] from " + tbl_Members + " where [Guid] IN (" + tblGuid + ") and [SessionID] IN (select MAX([SessionID]) from "
                                + tbl_Members + " ) and [Members] IS NULL", dbconn))
                            {
                                using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                                {
                                    sda.Fill(grdExchgAdminRoletbl);
                                }

                            }

                        }
                        else if (dbType == 2)
                        {
                            SQLiteConnection dbconn = (SQLiteConnection)DBConnection;
                            using (SQLiteCommand cmd = new SQLiteCommand("select [Guid], [Roles] as [Members], [RoleGroup] as [MemberMail], [IsShow] from " + tbl_Members + " where [Guid] IN (" + tblGuid + ") and [SessionID] IN (select MAX([SessionID]) from "
                                + tbl_Members + " ) and [Members] IS NULL", dbconn))
                            {
                                using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                                {
                                    sda.Fill(grdExchgAdminRoletbl);
                                }
                            }
                        }
                        #endregion
                    }

                    // Four outcomes follow: both lists filled, only Exchange roles, only admin
                    // roles, or neither, and each empty side gets a red label.
                    if (grdExchgAdminRoletbl.Rows.Count != 0 && grdAdminRoletbl.Rows.Count != 0)
                    {
                        #region HideVisibility
                        // IsShow is set to Hidden on every Exchange role row before binding.
                        grdExchgAdminRoletbl.Select().ToList().ForEach(x =>
                       {
                           x["IsShow"] = "Hidden";
                       });
                        #endregion
                        this.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                               new Action(
                               delegate ()
                               {
                                   try
                                   {
                                       // Both lists are bound and both are restored if labels had
                                       // replaced them.
                                       lstViewMember.DataContext = grdExchgAdminRoletbl;
                                       lstViewRole.DataContext = grdAdminRoletbl;
                                       RoleAvailable();
                                       MemberAvailable();
                                   }
                                   catch (Exception dex)
                                   {
                                       ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstViewRoleGroup_SelectionChanged - Dispatcher1", dex.Message);
                                   }

                               }));
                    }
                    else if (grdExchgAdminRoletbl.Rows.Count != 0 && grdAdminRoletbl.Rows.Count == 0)
                    {
                        #region HideVisibility
                        // Same IsShow setting for the case with Exchange roles but no admin roles.
                        grdExchgAdminRoletbl.Select().ToList().ForEach(x =>
                        {
                            x["IsShow"] = "Hidden";
                        });
                        #endregion
                        this.Dispatcher.BeginInvoke(
                       System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                               new Action(
                               delegate ()
                               {
                                   try
                                   {
                                       lstViewMember.DataContext = grdExchgAdminRoletbl;
                                       MemberAvailable();
                                       RoleNotAvailable("   no admin roles");
                                   }
                                   catch (Exception dex)
                                   {
                                       ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstViewRoleGroup_SelectionChanged - Dispatcher2", dex.Message);
                                   }

                               }));

                    }
                    else if (grdExchgAdminRoletbl.Rows.Count == 0 && grdAdminRoletbl.Rows.Count != 0)
                    {
                        // Admin roles only: the role list is shown and the member list gets the
                        // "no exchange roles" label.
                        this.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                               new Action(
                               delegate ()
                               {
                                   try
                                   {
                                       lstViewRole.DataContext = grdAdminRoletbl;
                                       RoleAvailable();
                                       MemberNotAvailable("   no exchange roles");
                                   }
                                   catch (Exception dex)
                                   {
                                       ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstViewRoleGroup_SelectionChanged - Dispatcher3", dex.Message);
                                   }
                               }));
                    }
                    else
                    {
                        // Neither kind of role was found, so both lists are replaced by labels.
                        RoleNotAvailable("    no admin roles");
                        MemberNotAvailable("  no exchange roles");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstViewRoleGroup_SelectionChanged - End", ex.Message);
            }
        }

        /// <summary>
        /// Returns the database connection built from ServerSettings.XML and sets dbType (0 Access,
        /// 1 SQL Server, 2 SQLite) for the caller. On failure it logs and returns an empty string,
        /// which the callers' casts by dbType cannot turn into a connection.
        /// </summary>
        private object GetDBConnection(ref short dbType)
        {
            object DBConnection = "";
            try
            {
                DatabaseSettings dbSettings = new DatabaseSettings();               
                short connectionType = 0;
                // The settings file sits in a subfolder of the folder that getLogFOlder returns.
                string strLogFolder = getLogFOlder();             
                string strServerName = string.Empty;
                string strUsername = string.Empty;
                string strPassword = string.Empty;
                string strXmlFilePath = string.Format("{0}\\{1}\\{2}.XML", strLogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
              // The tenant name from Valuestore is passed along with the file path, and server
              // name, user name and password come back through the ref arguments.
              DBConnection = dbSettings.GetSqlServerSettingsFromXML(strXmlFilePath, ref connectionType, ref strServerName, ref strUsername, ref strPassword, ref dbType, MailSuite.Support.Valuestore.TenantName);
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDBConnection", ex.Message);
            }
            return DBConnection;
        }
    }
}
