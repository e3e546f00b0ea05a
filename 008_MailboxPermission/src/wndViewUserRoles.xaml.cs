/*
 * Shows, in a WPF window, the Exchange Online role groups that one selected user belongs to. On
 * load the window makes sure a shared static table has its five columns and starts a background
 * worker. Only when that table is empty, the worker connects to Exchange Online PowerShell, lists
 * the role groups with Get-RoleGroup and adds one row per group member from Get-RoleGroupMember.
 * It then filters the table to the rows whose member address matches the selected user and binds
 * the sorted group names to the list. Because the table is static, later windows reuse rows
 * already loaded instead of querying again, and the completion handler hides the progress
 * indicators and shows the no-roles label when the list stays empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Input;

using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace MailboxPermission
{
    public partial class WndViewUserRoles : Window
    {      
      
        /// <summary>
        /// Sign-in name and password for the PowerShell credential; the background worker reads
        /// them only when the shared table is empty.
        /// </summary>
        public string UserName = string.Empty;
        public string Password = string.Empty;
        public BackgroundWorker backgroundAdminRole = new BackgroundWorker();
        public DataTable recordsTable = new DataTable();
        /// <summary>
        /// Address compared, with both sides lowered, against each row's Member Email Address to
        /// pick this user's roles.
        /// </summary>
        public string SelectedUserName = string.Empty;
        /// <summary>
        /// Item bound to the roles list; MBName holds the display name of one role group.
        /// </summary>
        public class RolesOfSelectedUsers
        {
            public RolesOfSelectedUsers()
            {

            }
            public RolesOfSelectedUsers(string lstName)
            {

                MBName = lstName;
            }
            public string MBName { get; set; }
        }
        /// <summary>
        /// Module tag written with each error log entry from this window.
        /// </summary>
        public static string ModuleName = "WndViewUserRoles";
        /// <summary>
        /// Shared by every instance of the window, so role memberships fetched once serve later
        /// windows for as long as the table keeps rows.
        /// </summary>
        public static DataTable dtRolestable = new DataTable();
        /// <summary>
        /// Serializes the empty-check and fill of dtRolestable, so a second worker waits instead of
        /// loading the table again.
        /// </summary>
        private static readonly object rolesTableLock = new object();

        public WndViewUserRoles()
        {
            InitializeComponent();
        }
        private void mbAdminRoles_Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {   
                textUserName.Text = string.Format("User : {0}", SelectedUserName);
                textUserName.ToolTip = SelectedUserName;
                // Columns are created only when the table is missing or empty; their names are the
                // keys that WriteRoleMemberstoDB writes and the filter in DoAdminRoleWork reads,
                // so they have to exist before the worker starts.
                if (dtRolestable == null || dtRolestable.Rows.Count == 0)
                {
                    dtRolestable = new DataTable();
                    dtRolestable.Columns.Add("Display Name");
                    dtRolestable.Columns.Add("Role Identity");
                    dtRolestable.Columns.Add("Member Name");
                    dtRolestable.Columns.Add("Member Email Address");
                    dtRolestable.Columns.Add("Type");
                }             
                // A new worker per load; its completion handler runs after DoAdminRoleWork has
                // bound the list.
                backgroundAdminRole = new BackgroundWorker();
                backgroundAdminRole.DoWork += new DoWorkEventHandler(backgroundAdminRole_DoWork);
                backgroundAdminRole.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundAdminRole_RunWorkerCompleted);
                backgroundAdminRole.RunWorkerAsync();
            }
            catch (Exception)
            {
                // A setup failure leaves the window open without starting the worker, and nothing
                // is logged.
                return;
            }
        }

        #region backgroundAdminRole WORKER EVENTS

        void backgroundAdminRole_DoWork(object sender, DoWorkEventArgs e)
        {
            DoAdminRoleWork();
        }
        private void backgroundAdminRole_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void backgroundAdminRole_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WNDViewUserRolesCompleted();
        }

        #endregion

        #region WNDViewUserRoles UTILITIES
        /// <summary>
        /// Runs on the UI thread when the worker ends, so it touches controls directly; the item
        /// count is whatever DoAdminRoleWork bound, and a list left unbound counts zero.
        /// </summary>
        private void WNDViewUserRolesCompleted()
        {
            lProgressBar.Visibility = Visibility.Hidden;
            lLoadingPlease.Visibility = Visibility.Hidden;
            if (listRoles.Items.Count == 0)
            {
                labelNoRolesAssigned.Visibility = Visibility.Visible;
            }
            else
                labelNoRolesAssigned.Visibility = Visibility.Hidden;
        }
        private void DoAdminRoleWork()
        {
            try
            {
                // The lock covers only the following if block, so the fill is exclusive while the
                // filtering below reads the table outside it.
                lock (rolesTableLock)
                if (dtRolestable.Rows.Count == 0)
                {
                    // Controls belong to the UI thread, so the worker routes every change through
                    // the dispatcher; Invoke waits until the change is made.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lProgressBar.Visibility = Visibility.Visible;
                        lLoadingPlease.Visibility = Visibility.Visible;
                        lLoadingPlease.Content = "Loading roles...";
                    }));
                    // The plain-text password is copied character by character into a SecureString
                    // because PSCredential takes one.
                    SecureString pwd = new SecureString();
                    foreach (Char c in Password)
                    {
                        pwd.AppendChar(c);
                    }
                    PSCredential credentials = new PSCredential(UserName, pwd);
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(@"https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);
                    DateTime time = DateTime.Now;
                    string powershellURL = @"https://outlook.office365.com/powershell-liveid/";
                    Runspace runspace = null;
                    // Without MFA a runspace is opened for this call and disposed again in
                    // RetrieveAdminRoles; with MFA a single runspace is kept in
                    // Valuestore.RegularRunspace and reused across calls.
                    if (!Valuestore.UseMFA)
                    {
                        Common.OpenRunspace(UserName, Password, powershellURL, out runspace, connectionInfo, string.Empty);

                        // A runspace handed back in Disconnected state is opened before use.
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Disconnected)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string url = string.Empty;
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref url, out runspace, string.Empty);
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State != RunspaceState.Opened)
                            {
                                // A runspace that is no longer open cannot be reopened, so a new
                                // MFA session replaces the stored one.
                                try
                                {
                                    runspace.Dispose();
                                }
                                catch
                                {

                                }
                                Common.ConnectToMFA(ref url, out runspace, string.Empty);
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                    // Fills dtRolestable with one row per role group member.
                    RetrieveAdminRoles(UserName, Password, powershellURL, connectionInfo, runspace);
                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Clears the previous binding so that a user with no matching rows ends with
                    // an empty list.
                    listRoles.ItemsSource = null;
                }));
                if (dtRolestable.Rows.Count > 0)
                {
                    var results = from table in dtRolestable.Rows.Cast<DataRow>()
                                  where table["Member Email Address"].ToString().ToLower() == SelectedUserName.ToLower()
                                  select table;

                    //iterate row-by-row
                    List<RolesOfSelectedUsers> SelectedRoles = new List<RolesOfSelectedUsers>();
                    if (results.ToList().Count > 0)
                    {
                        foreach (DataRow drrow in results)
                        {
                            // Column 0 is Display Name, which WriteRoleMemberstoDB sets to the
                            // role group name.
                            string role = drrow.ItemArray[0].ToString();
                            RolesOfSelectedUsers rData = new RolesOfSelectedUsers()
                            {
                                MBName = role
                            };
                            SelectedRoles.Add(rData);
                        }
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            labelNoRolesAssigned.Visibility = Visibility.Hidden;
                            // Sorted by group name; each matching row gives one entry, so a user
                            // in three groups sees three names.
                            listRoles.ItemsSource = SelectedRoles.OrderBy(p => p.MBName);
                        }));
                    }
                    
                }
                else
                {
                    // Reached only when the table is still empty after the load, for example after
                    // a failed connection.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        labelNoRolesAssigned.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception exc)
            {
                // Errors are logged by message only; the completion handler still runs afterwards
                // and updates the labels.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "DoAdminRoleWork", exc.Message);
            }
        }

        /// <summary>
        /// Runs Get-RoleGroup with an unlimited result size on the given runspace and, for each
        /// group returned, passes its Name and Identity to WriteRoleMemberstoDB, which queries on
        /// the same runspace.
        /// </summary>
        private void RetrieveAdminRoles(string UserName, string Password, string url, WSManConnectionInfo connectionInfo, Runspace runspace)
        {
            try
            {
                PowerShell PowerShellInstance = null;
                try
                {
                    PowerShellInstance = PowerShell.Create().AddCommand("Get-RoleGroup");
                    PowerShellInstance.AddParameter("-ResultSize", "unlimited");
                    PowerShellInstance.Runspace = runspace;
                    Collection<PSObject> psObject1 = PowerShellInstance.Invoke();
                    if (psObject1 != null && psObject1.Count > 0)
                    {
                        foreach (var groupObj in psObject1)
                        {
                            var groupName = ((groupObj.Properties["Name"].Value)).ToString();
                            var groupIdentity = ((groupObj.Properties["Identity"].Value)).ToString();
                            WriteRoleMemberstoDB(groupName, groupIdentity, url, connectionInfo, runspace);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A failure stops the remaining groups, leaving the rows already added in the
                    // table, where they count as a finished load.
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeAdminRoles", exc.Message);
                }
                finally
                {
                    // Only a non-MFA runspace is released here; the MFA runspace stays stored for
                    // the next window.
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }
                    PowerShellInstance.Dispose();
                    PowerShellInstance = null;
                }
            }
            catch (Exception exc)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeAdminRoles", exc.Message);
            }
        }

        /// <summary>
        /// Runs Get-RoleGroupMember for one group identity and adds one row per member to the
        /// shared table, with Type set to Exchange Admin Roles.
        /// </summary>
        private void WriteRoleMemberstoDB(string groupName, string groupIdentity, string UserName, WSManConnectionInfo connectionInfo, Runspace runspace)
        {
            try
            {
                try
                {
                    PowerShell PowerShellInstance = PowerShell.Create().AddCommand("Get-RoleGroupMember");
                    PowerShellInstance.AddParameter("-Identity", groupIdentity);
                    PowerShellInstance.AddParameter("-ResultSize", "unlimited");
                    PowerShellInstance.Runspace = runspace;
                    Collection<PSObject> psObject1 = PowerShellInstance.Invoke();

                    if (psObject1 != null && psObject1.Count > 0)
                    {
                        foreach (var member in psObject1)
                        {
                            // A failure while building one row skips only that member; the others
                            // are still added.
                            try
                            {
                                DataRow drow = dtRolestable.NewRow();
                                drow["Display Name"] = groupName;
                                drow["Role Identity"] = groupIdentity;
                                drow["Member Name"] = ((member.Properties["DisplayName"].Value)).ToString();
                                var emailAddress = ((member.Properties["primarysmtpaddress"].Value)).ToString();
                                // Members with an empty primary SMTP address fall back to
                                // WindowsLiveId, so the row still holds an address the selected
                                // user can match.
                                if (String.IsNullOrEmpty(emailAddress))
                                {
                                    drow["Member Email Address"] = ((member.Properties["WindowsLiveId"].Value)).ToString();
                                }
                                else
                                {
                                    drow["Member Email Address"] = emailAddress;
                                }
                                drow["Type"] = "Exchange Admin Roles";

                                dtRolestable.Rows.Add(drow);
                                // Commits each row as soon as it is added, leaving its row state
                                // Unchanged.
                                dtRolestable.AcceptChanges();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteRoleMemberstoDB", exc.Message);
                }
            }
            catch (Exception exc)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteRoleMemberstoDB", exc.Message);
            }
        }

        #endregion

        private void btnCloase_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Escape closes the window in the same way as the close button.
        /// </summary>
        private void WndViewUserRoles_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        
    }
}
