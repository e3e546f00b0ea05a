/*
 * Shows, for each user picked for deprovisioning, the group or role names recorded against that
 * user's address, for the category named by Selectedlink. On load the window lists the selected
 * user keys and starts one BackgroundWorker, which fills the static dtRolesandGroupstable with one
 * row per member. Groups and directory administrator roles come from Microsoft Graph, and Exchange
 * admin role groups come from a remote PowerShell session. The worker skips fetching when rows of
 * that category are already cached. Work off the UI thread reaches controls only through the
 * Dispatcher. When the worker completes, the user list is enabled and its first entry selected,
 * and each selection filters the shared table by address and category.
 */
using Microsoft.Graph;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application.WindowsManagement;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Deprovision_Users
{

  public partial class WndDeprovisionDetails : System.Windows.Window
    {
        /// <summary>
        /// Passed as the module argument of every ErrorLog entry written from this window.
        /// </summary>
        public static string ModuleName = "WndDeprovisionDetails";
        /// <summary>
        /// Static, so it is shared by every instance of this window and keeps its rows after a
        /// window closes. A later window opened for the same category then finds cached rows and
        /// skips the fetch.
        /// </summary>
        public static DataTable dtRolesandGroupstable = new DataTable();

        CommonClass ObjCommon = new CommonClass();
        /// <summary>
        /// Used only to build the PowerShell credential for the Exchange admin role query.
        /// </summary>
        public string UserName = string.Empty;
        public string Password = string.Empty;
        /// <summary>
        /// Only the keys are read here; each key becomes one list entry and is later compared with
        /// the Member Email Address column.
        /// </summary>
        public Dictionary<string, string[]> dctSelectedDeprovisionUser = new Dictionary<string, string[]>();
        public BackgroundWorker backgroundDistribution = new System.ComponentModel.BackgroundWorker();
        public BackgroundWorker backgroundAdminRole = new System.ComponentModel.BackgroundWorker();
        public BackgroundWorker backgroundAdministrationRole = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Must be set before the window loads: it picks the loading branch, the title and labels,
        /// and the Type value that rows are filtered by.
        /// </summary>
        public string Selectedlink = string.Empty;
        public string tableName = string.Empty;
        /// <summary>
        /// Copy of the cached rows whose Type equals Selectedlink. An empty copy is what makes each
        /// Get method fetch from the service.
        /// </summary>
        public DataTable recordsTable = new DataTable();
        DateTime dateCollectionTime = DateTime.Now;


        public WndDeprovisionDetails()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
               
                // The list stays disabled until a worker completes, so the user cannot select an
                // entry while the worker is still adding rows to the shared table.
                lbxSelectedUser.IsEnabled = false;
                ListBoxItem items = null;
                lbxSelectedUser.Items.Clear();

                foreach (KeyValuePair<string, string[]> pair in dctSelectedDeprovisionUser)
                {
                    items = new ListBoxItem { Content = pair.Key };
                    lbxSelectedUser.Items.Add(items);
                }

                // An empty or missing table is rebuilt with the four columns in this order. The
                // selection handler relies on column 0 being Display Name.
                if (dtRolesandGroupstable == null || dtRolesandGroupstable.Rows.Count == 0)
                {
                    dtRolesandGroupstable = new DataTable();
                    dtRolesandGroupstable.Columns.Add("Display Name");
                    dtRolesandGroupstable.Columns.Add("Member Name");
                    dtRolesandGroupstable.Columns.Add("Member Email Address");
                    dtRolesandGroupstable.Columns.Add("Type");
                }
                else
                {
                    // The filter text embeds Selectedlink in quotes: "Administration Roles" gives
                    // "Type = 'Administration Roles'". If recordsTable ends up with rows, the
                    // worker started below skips its fetch and only hides the progress text.
                    dtRolesandGroupstable.DefaultView.RowFilter = string.Format("Type = '{0}'", Selectedlink);
                    recordsTable = dtRolesandGroupstable.DefaultView.ToTable();
                }

                // A Selectedlink value matching none of the three branches starts no worker, so
                // the list is never enabled.
                if (Selectedlink == "Distribution Groups")
                {
                    this.WndDeprovision.Title = "Groups";
                    this.lblDescription.Content = "Select users to view membership information of groups.";
                    this.lblNoObjects.Content = "No Groups assigned";

                    DistributionGroups();

                }
                else if (Selectedlink == "Exchange Admin Roles")
                {
                    this.WndDeprovision.Title = "Exchange Admin Roles";
                    this.lblDescription.Content = "Select users to view membership information of exchange admin roles.";
                    this.lblNoObjects.Content = "No Roles assigned";
                    AdminRoles();
                }
                else if (Selectedlink == "Administration Roles")
                {
                    this.WndDeprovision.Title = "Administrator Roles";
                    this.lblDescription.Content = "Select users to view membership information of administrator roles.";
                    this.lblNoObjects.Content = "No Roles assigned";
                    AdministrationRoles();
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", Excep.Message);
            }
        }

        private void DistributionGroups()
        {
            try
            {
                // A new worker is built on each call, so handlers are attached to a fresh instance
                // and never twice to the same one.
                backgroundDistribution = new BackgroundWorker();
                backgroundDistribution.DoWork += new DoWorkEventHandler(backgroundDistribution_DoWork);
                backgroundDistribution.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundDistribution_RunWorkerCompleted);
                // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
                // thread, where HideProgressText can touch controls directly.
                backgroundDistribution.RunWorkerAsync();
            }
            catch (Exception Exce)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DistributionGroups()", Exce.Message);
            }
        }

        private void backgroundDistribution_DoWork(object sender, DoWorkEventArgs e)
        {
            GetDistributionGroup();
        }

        void backgroundDistribution_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        void backgroundDistribution_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressText();
        }

        void HideProgressText()
        {
            // Called after each worker finishes. Setting SelectedIndex to 0 raises
            // SelectionChanged, so the first user's results appear without a click.
            ProgressText.Visibility = Visibility.Hidden;
            lblLoadingText.Visibility = Visibility.Hidden;
            lbxSelectedUser.IsEnabled = true;
            this.lbxSelectedUser.SelectedIndex = 0;
        }

        void GetDistributionGroup()
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Only when no rows of this category are cached are the progress label shown and
                // groups fetched.
                if (recordsTable.Rows.Count == 0)
                {
                    // This runs on the worker thread, so the visibility changes are marshalled to
                    // the UI thread through the Dispatcher.
                    base.Dispatcher.Invoke((Action)(() =>
                    {
                        ProgressText.Visibility = Visibility.Visible;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = "Loading groups...";
                    }));

                    GetGroups();
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroup()", ex.Message);
            }
        }

        private void GetGroups()
        {
            try
            {
                // Blocking on .Result is done on the worker thread, so the window stays responsive
                // while Graph calls complete.
                GraphServiceClient graphClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                List<Group> groupColl = new List<Group>();
                // The first page of tenant groups, which the loop below walks to the end.
                var groups = graphClient.Groups.Request().GetAsync().Result;

                bool NextPage = false;
                // Each pass copies the current page and follows NextPageRequest when present. With
                // three pages the body runs three times; the third page has no next request,
                // NextPage stays false and the loop ends.
                do
                {
                    NextPage = false;
                    foreach (var groupObj in groups.CurrentPage.ToList())
                    {
                        groupColl.Add(groupObj);
                    }

                    if (groups.NextPageRequest != null)
                    {
                        groups = groups.NextPageRequest.GetAsync().Result;
                        NextPage = true;
                    }
                }
                while (NextPage);

                if (groupColl != null && groupColl.Count > 0)
                {
                    foreach (Group group in groupColl)
                    {
                        string grupName = group.DisplayName;
                        string grupid = group.Id;

                        string groupType = string.Empty;
                        // Kind of group, for example: GroupTypes containing "Unified" gives
                        // "Office 365 Group". Otherwise SecurityEnabled true gives "Security
                        // Group", and false or null gives "Distribution List". This kind, not
                        // Selectedlink, is stored as the row Type.
                        if (group.GroupTypes.ToList().Count > 0 && group.GroupTypes.Contains("Unified"))
                        {
                            groupType = "Office 365 Group";
                        }
                        else
                        {
                            if (group.SecurityEnabled == true)
                            {
                                groupType = "Security Group";
                            }
                            else
                            {
                                groupType = "Distribution List";
                            }
                        }
                        // Members of every group are fetched in turn, so the number of Graph
                        // requests grows with the group count.
                        WriteGroupUserstoDB(grupName, grupid, groupColl, groupType, graphClient);
                    }
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Excep.Message);
                // .Result wraps failures in an AggregateException, so the inner exception's
                // message, logged here too, carries the underlying service error.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Collects the group's users, including those reached through nested groups, into one
        /// list. It then writes one table row per user under the top-level group's name.
        /// </summary>
        private void WriteGroupUserstoDB(string strGroupName, string strgrupid, List<Group> groupColl, string groupType, GraphServiceClient graphClient)
        {
            try
            {
                List<User> userslist = new List<User>();

                // Member loading has its own try, so if paging or a nested lookup fails, the users
                // gathered up to that point are still written below.
                try
                {
                    string authToken = Common.GetAuthResult();
                    var httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);

                    List<DirectoryObject> groupMembers = new List<DirectoryObject>();

                    // Members are read per group id; the Group objects from the listing do not
                    // already carry them.
                    var memberGrp = graphClient.Groups[strgrupid].Members.Request().GetAsync().Result;

                    bool NextPage = false;
                    do
                    {
                        NextPage = false;
                        foreach (var memberGrpObj in memberGrp.CurrentPage.ToList())
                        {
                            groupMembers.Add(memberGrpObj);
                        }

                        if (memberGrp.NextPageRequest != null)
                        {
                            memberGrp = memberGrp.NextPageRequest.GetAsync().Result;
                            NextPage = true;
                        }
                    }
                    while (NextPage);

                    if (groupMembers != null && groupMembers.Count > 0)
                    {
                        foreach (var objGroupMemberUser in groupMembers)
                        {
                            // Graph returns members as DirectoryObject. Users are kept directly,
                            // groups are expanded recursively, and any other member type is
                            // ignored.
                            if (objGroupMemberUser is Microsoft.Graph.User)
                            {
                                Microsoft.Graph.User userObj = (objGroupMemberUser as Microsoft.Graph.User);
                                userslist.Add(userObj);
                            }
                            else if (objGroupMemberUser is Microsoft.Graph.Group)
                            {
                                Microsoft.Graph.Group groupObj = (objGroupMemberUser as Microsoft.Graph.Group);
                                // Users found inside the nested group are added to this same list,
                                // so they are recorded under the outer group's name.
                                LoadUsersFromSubGroup(ref userslist, graphClient, groupColl, groupObj.DisplayName, groupObj.Id);
                            }
                        }
                    }
                }
                catch (Exception Excep)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Excep.Message);
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
                }

                // A user reached both directly and through a nested group is present twice in the
                // list and gets two rows.
                if (userslist != null && userslist.Count > 0)
                {
                    string strParentGrupName = strGroupName;
                    foreach (var memberObj in userslist)
                    {
                        try
                        {
                            DataRow drow = dtRolesandGroupstable.NewRow();

                            drow["Display Name"] = strGroupName;
                            drow["Member Name"] = memberObj.DisplayName;

                            string Email = memberObj.Mail;
                            // An empty or null Mail is stored as an empty string, so the cell
                            // always holds a string.
                            if (!string.IsNullOrEmpty(Email))
                            {
                                drow["Member Email Address"] = Email;
                            }
                            else
                            {
                                drow["Member Email Address"] = "";
                            }

                            drow["Type"] = groupType;

                            dtRolesandGroupstable.Rows.Add(drow);
                            // AcceptChanges after each add marks the row unchanged. A row that
                            // fails to build is logged and skipped, and the loop goes on with the
                            // next user.
                            dtRolesandGroupstable.AcceptChanges();
                        }
                        catch (Exception Excep)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Excep.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
                        }
                    }
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Excep.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Recursive expansion of one group. Users are appended to the caller's list through the
        /// ref parameter, and subgroups recurse with their own id. A failure is logged and only
        /// ends that group's expansion; the caller continues with its remaining members.
        /// </summary>
        void LoadUsersFromSubGroup(ref List<User> finalUserColl, GraphServiceClient graphClient, List<Group> groupColl, string grupName, string grupId)
        {
            string mName = "LoadUsersFromSubGroup";
            try
            {
                List<DirectoryObject> groupMembers = new List<DirectoryObject>();

                var memberGrp = graphClient.Groups[grupId].Members.Request().GetAsync().Result;
                bool NextPage = false;
                do
                {
                    NextPage = false;
                    // Same paging pattern as the group listing: copy the current page, then fetch
                    // the next while NextPageRequest is set.
                    foreach (var memberGrpObj in memberGrp.CurrentPage.ToList())
                    {
                        groupMembers.Add(memberGrpObj);
                    }

                    if (memberGrp.NextPageRequest != null)
                    {
                        memberGrp = memberGrp.NextPageRequest.GetAsync().Result;
                        NextPage = true;
                    }
                }
                while (NextPage);

                if (groupMembers != null && groupMembers.Count > 0)
                {
                    foreach (var objGroupMemberUser in groupMembers)
                    {
                        if (objGroupMemberUser is Microsoft.Graph.User)
                        {
                            Microsoft.Graph.User userObj = (objGroupMemberUser as Microsoft.Graph.User);
                            {
                                finalUserColl.Add(userObj);
                            }
                        }
                        else if (objGroupMemberUser is Microsoft.Graph.Group)
                        {
                            Microsoft.Graph.Group groupObj1 = (objGroupMemberUser as Microsoft.Graph.Group);
                            LoadUsersFromSubGroup(ref finalUserColl, graphClient, groupColl, groupObj1.DisplayName, groupObj1.Id);

                        }
                    }
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, mName, Excep.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, mName, Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
            }
        }

        private void AdminRoles()
        {
            try
            {
                // Same worker setup as for groups, but DoWork queries Exchange admin role groups.
                backgroundAdminRole = new BackgroundWorker();
                backgroundAdminRole.DoWork += new DoWorkEventHandler(backgroundAdminRole_DoWork);
                backgroundAdminRole.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundAdminRole_RunWorkerCompleted);
                backgroundAdminRole.RunWorkerAsync();
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AdminRoles", Excep.Message);
            }
        }

        private void backgroundAdminRole_DoWork(object sender, DoWorkEventArgs e)
        {
            GetAdminRole();
        }

        void backgroundAdminRole_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        void backgroundAdminRole_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressText();
        }

        void GetAdminRole()
        {
            try
            {
                // When cached rows of this category exist, no connection is made at all.
                if (recordsTable.Rows.Count == 0)
                {
                    base.Dispatcher.Invoke((Action)(() =>
                    {
                        ProgressText.Visibility = Visibility.Visible;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = "Loading admin roles...";
                    }));
                    #region ConnectionString

                    // The plain-text password is copied one character at a time into a
                    // SecureString, because PSCredential takes its password in that form.
                    SecureString secstrpwd = new SecureString();
                    foreach (char c in Password)
                    {
                        secstrpwd.AppendChar(c);
                    }

                    PSCredential Credentials = new PSCredential(UserName, secstrpwd);
                    // Connection info for the Exchange remote PowerShell endpoint. It is passed on
                    // to the query methods along with the runspace.
                    WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", Credentials);
                    DateTime Expires = DateTime.Now;
                    string url = "https://outlook.office365.com/powershell-liveid/";

                    Runspace runspace = null;

                    // Without MFA, a fresh runspace is opened here and disposed after the query.
                    // With MFA, one runspace is created once, stored in
                    // Valuestore.RegularRunspace, and reused by later openings; a closed
                    // one cannot reopen, so it is replaced by a new connection.
                    if (!Valuestore.UseMFA)                   
                    {

                        // Open is called only while the runspace is still BeforeOpen, so a
                        // runspace already opened by Common.OpenRunspace is not opened twice.
                        Common.OpenRunspace(UserName, Password, url, out runspace, connInfo, ParentWindowCopy.TenantConstants.ExchangeAdminApi.Resource);                       
                      
                        if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                        {                            
                            runspace.Open();
                        }                        
                    }
                    else
                    {
                        string error = string.Empty;
             
                        // A null or Closed shared runspace is replaced by a new MFA connection,
                        // which is then stored for later windows.
                        if (Valuestore.RegularRunspace == null || Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                           Common.ConnectToMFA(ref error, out runspace, ParentWindowCopy.TenantConstants.ExchangeAdminApi.OfficeO365);
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                            {
                                try
                                {
                                    // A failure to open the reused runspace is swallowed, and the
                                    // query below then runs against it in whatever state it is in.
                                    runspace.Open();
                                }
                                catch { }
                            }
                        }
                    }

                    #endregion

                    // The category label is shown on the UI thread; the role query itself stays on
                    // this worker thread.
                    GetExchangeAdminRoles(UserName, Password, url, connInfo, runspace);
                }
            }
            catch (Exception ex)
            {
            }
        }

        void GetExchangeAdminRoles(String UserName, String Password, String url, WSManConnectionInfo connInfo, Runspace runspace)
        {
            try
            {
                PowerShell powerShell = null;
                try
                {
                    // Lists every role group; ResultSize unlimited keeps the cmdlet from stopping
                    // at its default result cap.
                    powerShell = PowerShell.Create().AddCommand("Get-RoleGroup");
                    powerShell.AddParameter("-ResultSize", "unlimited");
                    powerShell.Runspace = runspace;
                    Collection<PSObject> query = powerShell.Invoke();

                    if (query != null && query.Count > 0)
                    {
                        foreach (PSObject obj in query)
                        {
                            // The Name becomes the row's Display Name, and the Identity is what
                            // Get-RoleGroupMember is queried with.
                            string roleName = ((PSPropertyInfo)obj.Properties["Name"]).Value.ToString();
                            string grpIdentity = ((PSPropertyInfo)obj.Properties["Identity"]).Value.ToString();

                            // Each role group's members are queried one after another on the same
                            // runspace, which must stay open until the loop ends.
                            WriteRoleMemberstoDB(roleName, grpIdentity, url, connInfo, runspace);
                        }
                    }

                }
                catch (Exception Excep)
                {
                    // A failure in the listing stops further role groups, while rows already
                    // written stay in the table.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRoles", Excep.Message);
                }
                finally
                {
                    // The shared MFA runspace is kept open for reuse
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }
                    powerShell.Dispose();
                    powerShell = null;
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRoles", Excep.Message);
            }
        }

        void WriteRoleMemberstoDB(string strRoleName, string strIdentity, String url, WSManConnectionInfo connInfo, Runspace runspace)
        {
            try
            {
                try
                {
                    // A new PowerShell instance per role group, bound to the same runspace passed
                    // in by the caller.
                    PowerShell powerShell = PowerShell.Create().AddCommand("Get-RoleGroupMember");
                    powerShell.AddParameter("-Identity", strIdentity);
                    powerShell.AddParameter("-ResultSize", "unlimited");
                    powerShell.Runspace = runspace;

                    Collection<PSObject> query = powerShell.Invoke();

                    if (query != null && query.Count > 0)
                    {
                        foreach (PSObject groupObj in query)
                        {
                            try
                            {
                                DataRow drow = dtRolesandGroupstable.NewRow();

                                drow["Display Name"] = strRoleName;
                                string memName = ((PSPropertyInfo)groupObj.Properties["DisplayName"]).Value.ToString();

                                drow["Member Name"] = memName;

                                // The PSObject property lookup ignores case, so the lower-case
                                // name matches the cmdlet's property.
                                string Email = ((PSPropertyInfo)groupObj.Properties["primarysmtpaddress"]).Value.ToString();

                                // A member with an empty primary SMTP address falls back to its
                                // WindowsLiveId as the address. Example: an empty address with a
                                // WindowsLiveId of "x@y" stores "x@y".
                                if (string.IsNullOrEmpty(Email))
                                    drow["Member Email Address"] = ((PSPropertyInfo)groupObj.Properties["WindowsLiveId"]).Value.ToString();
                                else
                                    drow["Member Email Address"] = Email;

                                // Exchange rows carry the same Type text as Selectedlink for this
                                // branch, so the cache filter and the selection filter find them.
                                drow["Type"] = "Exchange Admin Roles";

                                dtRolesandGroupstable.Rows.Add(drow);
                                dtRolesandGroupstable.AcceptChanges();
                            }
                            catch { }
                        }
                    }

                }

                catch (Exception Excep)
                {
                    // A failed query for one role group is logged, and the caller carries on with
                    // the next role group.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteRoleMemberstoDB", Excep.Message);
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteRoleMemberstoDB", Excep.Message);
            }
        }

        private void AdministrationRoles()
        {
            try
            {
                // Same worker setup, with DoWork reading directory administrator roles from Graph.
                backgroundAdministrationRole = new BackgroundWorker();
                backgroundAdministrationRole.DoWork += new DoWorkEventHandler(backgroundAdministrationRole_DoWork);
                backgroundAdministrationRole.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundAdministrationRole_RunWorkerCompleted);
                backgroundAdministrationRole.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }

        private void backgroundAdministrationRole_DoWork(object sender, DoWorkEventArgs e)
        {
            GetAdministrationRole();
        }

        void backgroundAdministrationRole_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        void backgroundAdministrationRole_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressText();
        }

        void GetAdministrationRole()
        {
            try
            {
                if (recordsTable.Rows.Count == 0)
                {
                    base.Dispatcher.Invoke((Action)(() =>
                    {
                        ProgressText.Visibility = Visibility.Visible;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = "Loading administrator roles...";
                    }));
                    
                    // The Graph client is built from the tenant and application ids in Valuestore,
                    // the same way as for groups.
                    GraphServiceClient graphClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                    List<DirectoryRole> role = new List<DirectoryRole>();

                    // Graph's directoryRoles endpoint lists only roles that are activated in the
                    // tenant, so roles never assigned are not returned.
                    var directoryRoles = graphClient.DirectoryRoles.Request().GetAsync().Result;

                    bool NextPage = false;
                    // Collects every page of roles before any members are read.
                    do
                    {
                        NextPage = false;
                        foreach (var dirRoleObj in directoryRoles.CurrentPage.ToList())
                        {
                            role.Add(dirRoleObj);
                        }

                        if (directoryRoles.NextPageRequest != null)
                        {
                            directoryRoles = directoryRoles.NextPageRequest.GetAsync().Result;
                            NextPage = true;
                        }
                    }
                    while (NextPage);

                    try
                    {
                        if (role != null && role.Count > 0)
                        {
                            foreach (var dirRole in role)
                            {
                                try
                                {
                                    string strRoleName = dirRole.DisplayName;
                                    string strRoleId = dirRole.Id;
                                    // Each role is handled in its own try with an empty catch, so
                                    // one failing role is skipped silently and the rest still
                                    // load.
                                    WriteAdministrationRoleMemberstoDatatable(dirRole, graphClient);
                                }
                                catch { }
                            }
                        }
                    }
                    catch (Exception Excep)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getadministrationroles", Excep.Message);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getadministrationroles", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
                    }
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getadministrationroles", Excep.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getadministrationroles", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Writes one row per user who holds the role, under the role's display name. A group
        /// holding the role is expanded into user rows under the group's own name.
        /// </summary>
        void WriteAdministrationRoleMemberstoDatatable(DirectoryRole dirRole, GraphServiceClient graphClient)
        {
            try
            {
                List<DirectoryObject> roleMembers = new List<DirectoryObject>();

                // Paging is done by reassigning dirRole.Members, so the role object ends up
                // holding only the last page it fetched. The first page of members is requested
                // for the role before the loop reads them.
                dirRole.Members = graphClient.DirectoryRoles[dirRole.Id].Members.Request().GetAsync().Result;
                // Same paging loop as the others, except the current page is kept in
                // dirRole.Members.
                bool NextPage = false;
                do
                {
                    NextPage = false;
                    foreach (var roleMembersObj in dirRole.Members.CurrentPage.ToList())
                    {
                        roleMembers.Add(roleMembersObj);
                    }

                    if (dirRole.Members.NextPageRequest != null)
                    {
                        dirRole.Members = dirRole.Members.NextPageRequest.GetAsync().Result;
                        NextPage = true;
                    }
                }
                while (NextPage);

                // Members are gathered across all pages before any rows are written; a paging
                // failure goes to the outer catch and writes nothing for this role.
                if (roleMembers != null && roleMembers.Count > 0)
                {

                    foreach (var objRoleMember in roleMembers)
                    {
                        try
                        {
                            if (objRoleMember is Microsoft.Graph.User)
                            {
                                Microsoft.Graph.User userObj = (objRoleMember as Microsoft.Graph.User);
                                DataRow drow = dtRolesandGroupstable.NewRow();

                                drow["Display Name"] = dirRole.DisplayName;
                                drow["Member Name"] = userObj.DisplayName;
                                // Mail is stored as returned, without the empty-string
                                // substitution used for group rows.
                                drow["Member Email Address"] = userObj.Mail;
                                drow["Type"] = "Administration Roles";

                                dtRolesandGroupstable.Rows.Add(drow);
                                dtRolesandGroupstable.AcceptChanges();
                            }
                            else if (objRoleMember is Microsoft.Graph.Group)
                            {
                                Microsoft.Graph.Group grpObj = (objRoleMember as Microsoft.Graph.Group);
                                // The static table is passed by ref, so rows added inside the
                                // expansion land in the same shared table.
                                LoadUsersinGroupsforRoles(ref dtRolesandGroupstable, graphClient, grpObj);
                            }
                        }
                        catch (Exception Excep)
                        {
                            // A member that fails is logged, and the remaining members of the role
                            // are still written.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteAdministrationRoleMemberstoDatatable", Excep.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteAdministrationRoleMemberstoDatatable", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
                        }
                    }
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteAdministrationRoleMemberstoDatatable", Excep.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteAdministrationRoleMemberstoDatatable", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
            }
        }

        /// <summary>
        /// A group that is a member of a role is expanded here and written with the group's own
        /// display name, not the role's name. The group's members are requested before they are
        /// read.
        /// </summary>
        void LoadUsersinGroupsforRoles(ref DataTable dtRolesandGroupstable, GraphServiceClient graphClient, Microsoft.Graph.Group dirRole)
        {
            try
            {
                // Unlike the role method, rows are written page by page as they arrive. A later
                // paging failure keeps the rows already added.
                dirRole.Members = graphClient.Groups[dirRole.Id].Members.Request().GetAsync().Result;
                bool NextPage = false;
                do
                {
                    NextPage = false;
                    foreach (var roleMemberObj in dirRole.Members.CurrentPage.ToList())
                    {
                        try
                        {
                            if (roleMemberObj is Microsoft.Graph.User)
                            {
                                Microsoft.Graph.User userObj = (roleMemberObj as Microsoft.Graph.User);
                                DataRow drow = dtRolesandGroupstable.NewRow();

                                // The name of the group being expanded, so a user in a nested
                                // group is recorded under that nested group's name.
                                drow["Display Name"] = dirRole.DisplayName;
                                drow["Member Name"] = userObj.DisplayName;
                                drow["Member Email Address"] = userObj.Mail;
                                drow["Type"] = "Administration Roles";

                                dtRolesandGroupstable.Rows.Add(drow);
                                dtRolesandGroupstable.AcceptChanges();
                            }
                            else if (roleMemberObj is Microsoft.Graph.Group)
                            {
                                Microsoft.Graph.Group grpObj = (roleMemberObj as Microsoft.Graph.Group);
                                // Recursion uses the nested group's id and name, going one level
                                // deeper for each group found among the members.
                                LoadUsersinGroupsforRoles(ref dtRolesandGroupstable, graphClient, grpObj);
                            }
                        }
                        catch (Exception Excep)
                        {
                            // A failing member is logged and the loop moves on to the next member
                            // on the page.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadUsersinGroupsforRoles", Excep.Message);
                        }
                    }

                    if (dirRole.Members.NextPageRequest != null)
                    {
                        dirRole.Members = dirRole.Members.NextPageRequest.GetAsync().Result;
                        NextPage = true;
                    }
                }
                while (NextPage);
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadUsersinGroupsforRoles", Excep.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadUsersinGroupsforRoles", Excep.Message, Excep.InnerException != null ? Excep.InnerException.Message : "");
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void lbxSelectedUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selected entry's text is a key of dctSelectedDeprovisionUser.
                ListBoxItem myListBoxItem = (ListBoxItem)(this.lbxSelectedUser.SelectedItem);
                string UserDisplayName = myListBoxItem.Content.ToString();

                // Clearing the source first means a failure below leaves the view empty rather
                // than showing the previous user's names.
                lvwGroupsOfSelectedUsers.ItemsSource = null;
               
                // Rows match when Member Email Address equals the selected key and Type equals
                // Selectedlink, both ignoring case. Example: key "A@B" matches a row holding "a@b"
                // whose Type is "Administration Roles" when that is Selectedlink. A DBNull cell
                // converts to an empty string.
                var result = dtRolesandGroupstable.Rows.Cast<DataRow>().Where(dtrow => dtrow["Member Email Address"].ToString().ToLower() == UserDisplayName.ToString().ToLower() && dtrow["Type"].ToString().ToLower() == Selectedlink.ToLower());
                
                if (result.ToList().Count > 0)
                {
                    List<GroupsOfSelectedUsers> GroupsOfSelectedUsersColl = new List<GroupsOfSelectedUsers>();
                    foreach (DataRow drow in result)
                    {
                        // Column 0 is Display Name, the group or role name, given the column order
                        // set when the table was created.
                        string grpName = drow.ItemArray[0].ToString();

                        GroupsOfSelectedUsers groupUserDeleteObj = new GroupsOfSelectedUsers
                        {
                            MBName = grpName
                        };

                        GroupsOfSelectedUsersColl.Add(groupUserDeleteObj);
                    }

                    this.lblNoObjects.Visibility = Visibility.Hidden;

                    // Names are shown in ascending order. Rows recorded twice for the same user
                    // show their name twice.
                    this.lvwGroupsOfSelectedUsers.ItemsSource = GroupsOfSelectedUsersColl.OrderBy(Name => Name.MBName);


                }
                else
                {
                    // The empty-state label is shown instead of the list when no row matches the
                    // selected key.
                    this.lblNoObjects.Visibility = Visibility.Visible;
                }
            }
            catch (Exception Excep)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lbxSelectedUser_SelectionChanged", Excep.Message);
            }
        }

        /// <summary>
        /// Holds one group or role name for display in the list view, in the MBName property.
        /// </summary>
        public class GroupsOfSelectedUsers
        {
            public GroupsOfSelectedUsers()
            {
            }

            public GroupsOfSelectedUsers(string lstName)
            {
                MBName = lstName;
            }

            public string MBName { get; set; }
        }

        /// <summary>
        /// PreviewKeyDown tunnels down from the window, so Escape closes it even when a child
        /// control has focus.
        /// </summary>
        private void WndDeprovision_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                    this.Close();
            }
            catch (Exception ex)
            { }
        }
    }
}
