/*
 * Collects directory, mailbox and desktop data for one named report and writes it into tables of a
 * local report database. CollectReport picks a collector by ReportName. Most collectors first call
 * GetServerDetails to fill the shared Selected* server, user and password fields. They then query
 * Active Directory over LDAP, Exchange through remote PowerShell, or each domain computer over
 * WMI, and reshape the results into DataTables stored through DataBaseTables. A cancel flag set
 * from the status dialog is polled inside the loops, and progress goes to the status updater
 * unless IsSchedule is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using O365Planning.Common;
using Microsoft.VisualBasic;
using System.IO;
using System.Net;
using O365Planning;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace O365Planning.Collection
{
    using Common = O365Planning.Common.Common;

    /// <summary>
    /// Holds the settings and intermediate state of one report run. Callers set ReportName,
    /// ReportText, SelectedServerFQDN, DBName and IsSchedule before CollectData or CollectReport,
    /// because every collector reads these from the instance rather than from parameters.
    /// </summary>
    public class Active_Directory_Analysis
    {
        /// <summary>
        /// Exchange endpoint host used in the remote PowerShell URI. GetServerDetails fills it from
        /// the settings row through its ref parameter.
        /// </summary>
        public string SelectedExchangeServer = string.Empty;
        /// <summary>
        /// Exchange account name. GetServerDetails sets it and then looks up the stored password by
        /// this name. The WMI desktop collectors also log on to each computer with this account.
        /// </summary>
        public string SelectedExchangeUserName = string.Empty;
        public string SelectedExchangeVersion = string.Empty;
        /// <summary>
        /// Host of the directory server used to build the LDAP bind path. GetServerDetails assigns
        /// it directly on the field as well as through the ref parameter the callers pass.
        /// </summary>
        public string SelectedDirectoryServer = string.Empty;
        public string SelectedDirectoryUserName = string.Empty;
        /// <summary>
        /// Passwords are private and held only for the run. GetServerDetails resolves them from the
        /// stored credential profile, keyed by the matching user name field.
        /// </summary>
        string SelectedDirectoryPassword = string.Empty;
        string SelectedExchangePassword = string.Empty;
        /// <summary>
        /// Target table for CollectListofUsers. That method replaces it with a fresh table and
        /// loads the report table's schema into it before appending rows.
        /// </summary>
        DataTable ExchangeMailboxes = new DataTable();
        /// <summary>
        /// Scratch list shared by the PowerShell helpers. Each helper resets it to a single empty
        /// table, passes it to ConnectionPowershell, and reads the filled table back. Two of these
        /// helpers therefore cannot share one instance at the same time.
        /// </summary>
        List<DataTable> ResultedMultipleDataTable = new List<DataTable>();
        /// <summary>
        /// Raised by the dialog's cancel handler and polled by every long loop. Nothing in the
        /// class clears it, so once set, later collections on the same instance return at their
        /// first check.
        /// </summary>
        bool IsCancelled;
        /// <summary>
        /// Progress dialog. CollectData replaces it with a new one, and CollectReport closes it and
        /// sets it to null when the run ends. Calls made with IsSchedule false therefore need the
        /// live updater that CollectData creates.
        /// </summary>
        public StatusUpdater objStatusUpdater = new StatusUpdater();
        public string ReportName { get; set; }
        public string ReportText { get; set; }
        public string SelectedServerFQDN { get; set; }
        public string CategoryName { get; set; }
        public string CategoryText { get; set; }
        public string DBName { get; set; }
        /// <summary>
        /// When true, every progress call is skipped and the updater is created in synchronous
        /// mode.
        /// </summary>
        public bool IsSchedule { get; set; }
        /// <summary>
        /// Prefix of the progress headline. CollectListofUsers appends to it, so a second call on
        /// the same instance repeats the appended text.
        /// </summary>
        public String strOverAllDesc = "Processing ";
        /// <summary>
        /// Folder holding the SQLite files; WritetoDatabase opens
        /// &lt;folder&gt;\&lt;DBName&gt;.sqlite.
        /// </summary>
        public string ApplicationDBPath = Product.DocumentPathFolder + @"\DB";

        /// <summary>
        /// Builds a status dialog with a cancel button and wires its cancel event to the
        /// IsCancelled flag. It names CollectReport on this object as the callback and shows the
        /// dialog, whose synchronous mode follows IsSchedule.
        /// </summary>
        public void CollectData()
        {
            // A new updater is made on each call, so a previous CollectReport that set the field
            // to null does not affect this run.
            objStatusUpdater = new StatusUpdater();
            objStatusUpdater.OnCancelClicked += StatusUpdater_OnCancelClicked;
            StatusUpdaterInfo statusUpdaterinfo = new StatusUpdaterInfo();
            statusUpdaterinfo.DataCollectorObject = this;
            // The callback is passed as a name string, not as a delegate, so the compiler does not
            // link it to the CollectReport method.
            statusUpdaterinfo.CallBackProcedureName = "CollectReport";
            statusUpdaterinfo.StatusUpdaterType = Common.StatusUpdaterTypeEnum.DynamicProgressBarAndActivity;
            statusUpdaterinfo.IsCancelButtonNeeded = true;
            statusUpdaterinfo.ISSynchronousMode = IsSchedule;
            objStatusUpdater.StatusUpdaterInfo = statusUpdaterinfo;
            objStatusUpdater.ShowDialog();
        }

        /// <summary>
        /// Runs the collector matching ReportName. Names are compared exactly and case-sensitively,
        /// and an unknown name runs nothing. An exception that escapes a collector is logged under
        /// this method's name. The dialog is closed and the field cleared whatever happens.
        /// </summary>
        public void CollectReport()
        {
            try
            {
                if (ReportName == "List_of_Recipients")
                {
                    CollectListofUsers();
                }
                else if (ReportName == "Lst_Group_With_No_Members")
                {
                    CollectGroupWithNoMembers();
                }
                else if (ReportName == "Lst_Client_Summary")
                {
                    CollectClientSummaryReport();
                }
                else if (ReportName == "Lst_Mailbox_that_can_be_moved_to_Distribution_Groups")
                {
                    // The three names are used by position below. Index 0 receives the
                    // distribution groups, index 1 the mailbox users, and index 2 is passed on as
                    // the result table name.
                    List<string> ListofTableNames = new List<string>();
                    ListofTableNames.Add("List_of_Distribution_Group");
                    ListofTableNames.Add("List_of_Mailbox_Users");
                    ListofTableNames.Add("Mailbox_that_can_be_Moved_to_Distribution_Group");
                    if (!IsSchedule)
                    {
                        // Four steps are shown for this report: groups, mailboxes, matching and
                        // display.
                        objStatusUpdater.TotalItemsCount = 4;
                    }
                    if (!IsSchedule)
                    {
                        objStatusUpdater.ReportProgress(this.strOverAllDesc + this.ReportText, "Enumerating Distribution Group properties...", 1);
                    }
                    // Each stage runs only when the previous one stored rows. An empty or failed
                    // group query skips the mailbox query and the matching entirely.
                    if (ListofDistributionGroup(ListofTableNames[0]))
                    {
                        if (!IsSchedule)
                        {
                            objStatusUpdater.ReportProgress(this.strOverAllDesc + this.ReportText, "Enumerating Mailbox properties...", 2);
                        }
                        // A false result here skips the matching, but step 4 below is still
                        // reported because it sits inside the group branch only.
                        if (CollectLisofMailboxandProperties(ListofTableNames[1]))
                        {
                            if (!IsSchedule)
                            {
                                objStatusUpdater.ReportProgress(this.strOverAllDesc + this.ReportText, "Matching the list of Distribution Groups with the Mailboxes.", 3);
                            }
                            // Reads both stored tables back from the database by name, so it must
                            // run after both stores above have completed.
                            Collect_List_of_Mailbox_can_be_Moved_to_Distribution_Group(ListofTableNames[1], ListofTableNames[0], ListofTableNames[2]);
                        }
                        if (!IsSchedule)
                        {
                            objStatusUpdater.ReportProgress(this.strOverAllDesc + this.ReportText, "Preparing to display Mailbox that can be moved to the distribution group.", 4);
                        }
                    }
                }
                else if (ReportName == "AD_Summary")
                {
                    CollectADSummaryReport();
                }
                else if (ReportName == "Desktop_Inventory")
                {
                    Get_DesktopInventory();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectReport", ex.Message);
            }
            finally
            {
                // Runs even after an exception. Setting the field to null means the next run needs
                // CollectData to create a new updater before any progress call is made.
                if (objStatusUpdater != null)
                {
                    objStatusUpdater.CloseDialog();
                    objStatusUpdater = null;
                }
            }
        }

        /// <summary>
        /// Fills the recipient list report. It reads the directory server and user from the
        /// settings row matching SelectedServerFQDN and looks up the password. It then searches all
        /// user objects over LDAP, maps selected attributes into the report table and stores it.
        /// Progress continues the LDAP pass's count: with 10 users, CollectAllPropertyLDAP sets a
        /// total of 22 and reports 0 to 9, this loop reports 10 to 19, and the final store reports
        /// 20 and 21.
        /// </summary>
        private void CollectListofUsers()
        {
            // Appends to the shared prefix instead of setting it, so the headline reads
            // "Processing List of Users" on the first call.
            strOverAllDesc += "List of Users";
            DataBaseTables objDBTables = new DataBaseTables();
            try
            {
                // A fresh table drops rows left from an earlier run on this instance before the
                // report schema is loaded into it.
                ExchangeMailboxes = new DataTable();
                DataTable UsersTable = new DataTable();
                string DirectoryServer = string.Empty;
                string DirectoryUserName = string.Empty;
                string DirectoryPassword = string.Empty;
                DataTable ServerSettings = Common.GetServerSettingsFromXML("Exchange Server Settings", SelectedServerFQDN);
                // Settings are taken only when the first row's FQDN equals SelectedServerFQDN,
                // ignoring case. Otherwise the server and user stay empty strings for the lookups
                // that follow.
                if (ServerSettings != null && ServerSettings.Rows.Count > 0 && ServerSettings.Rows[0]["Exchange Server FQDN"].ToString().ToLower() == SelectedServerFQDN.ToLower())
                {
                    DirectoryUserName = ServerSettings.Rows[0]["Directory Username"].ToString();
                    DirectoryServer = ServerSettings.Rows[0]["Directory Server"].ToString();
                }
                if (IsCancelled)
                {
                    return;
                }
                // The stored credential is looked up by the directory user name, and the cast
                // expects the profile to return a NetworkCredential.
                DirectoryPassword = ((NetworkCredential)ProfileManagerBase.GetNetworkCredentials(DirectoryUserName)).Password;
                int iRowCounter = 0;
                // Loads the existing report table so new rows take its schema. Rows are then
                // addressed by iRowCounter starting at 0, which requires the table to come back
                // without rows.
                objDBTables.GetResultedTable(DBName, "Select * from " + ReportName, ref ExchangeMailboxes);
                // The filter requires both category and class to be user, so contacts and computer
                // accounts are left out.
                CollectAllPropertyLDAP(DirectoryServer, DirectoryUserName, DirectoryPassword, "(&(objectCategory=user)(objectclass=user))", ref UsersTable);
                if (UsersTable != null && UsersTable.Rows.Count > 0)
                {
                    // name, givenname, sn, userprincipalname and the other plain reads assume the
                    // column exists. A column exists only if at least one returned object had that
                    // attribute. If one is absent the indexer throws, the catch logs it, and the
                    // rows mapped so far are still stored by the finally block.
                    for (int iCounter = 0; UsersTable.Rows.Count > iCounter; iCounter++)
                    {
                        if (IsCancelled)
                        {
                            return;
                        }
                        if (!IsSchedule)
                        {
                            objStatusUpdater.ReportProgress(strOverAllDesc, Convert.ToString(UsersTable.Rows[iCounter]["name"]), UsersTable.Rows.Count + iCounter);
                        }
                        // Rows.Add() appends an empty row, which is then filled cell by cell at
                        // iRowCounter.
                        ExchangeMailboxes.Rows.Add();
                        ExchangeMailboxes.Rows[iRowCounter]["Name"] = UsersTable.Rows[iCounter]["name"];
                        ExchangeMailboxes.Rows[iRowCounter]["First Name"] = UsersTable.Rows[iCounter]["givenname"];
                        ExchangeMailboxes.Rows[iRowCounter]["Last Name"] = UsersTable.Rows[iCounter]["sn"];
                        ExchangeMailboxes.Rows[iRowCounter]["User name"] = UsersTable.Rows[iCounter]["userprincipalname"];
                        ExchangeMailboxes.Rows[iRowCounter]["Description"] = UsersTable.Rows[iCounter]["description"];
                        ExchangeMailboxes.Rows[iRowCounter]["Last Logon"] = UsersTable.Rows[iCounter]["lastlogon"];
                        ExchangeMailboxes.Rows[iRowCounter]["Last Logoff"] = UsersTable.Rows[iCounter]["lastlogoff"];
                        // These optional attributes are checked with Columns.Contains and become
                        // DBNull when no returned user carried them.
                        ExchangeMailboxes.Rows[iRowCounter]["Location"] = UsersTable.Columns.Contains("l") ? UsersTable.Rows[iCounter]["l"] : DBNull.Value;
                        ExchangeMailboxes.Rows[iRowCounter]["Home Phone"] = UsersTable.Columns.Contains("homephone") ? UsersTable.Rows[iCounter]["homephone"] : DBNull.Value;
                        ExchangeMailboxes.Rows[iRowCounter]["Mobile Phone"] = UsersTable.Columns.Contains("mobile") ? UsersTable.Rows[iCounter]["mobile"] : DBNull.Value;
                        ExchangeMailboxes.Rows[iRowCounter]["Street Address"] = UsersTable.Columns.Contains("streetaddress") ? UsersTable.Rows[iCounter]["streetaddress"] : DBNull.Value;
                        ExchangeMailboxes.Rows[iRowCounter]["State"] = UsersTable.Columns.Contains("st") ? UsersTable.Rows[iCounter]["st"] : DBNull.Value;
                        // whencreated is already a DateTime from CollectAllPropertyLDAP. Here its
                        // text form goes through Common.ConvertvaluetoDateTimeFormat for the
                        // report column, and a DBNull becomes an empty string before the call.
                        ExchangeMailboxes.Rows[iRowCounter]["When Created"] = Common.ConvertvaluetoDateTimeFormat(UsersTable.Rows[iCounter]["whencreated"].ToString());
                        ExchangeMailboxes.Rows[iRowCounter]["When Changed"] = Common.ConvertvaluetoDateTimeFormat(UsersTable.Rows[iCounter]["whenchanged"].ToString());
                        iRowCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "List of Users", ex.Message);
            }
            finally
            {
                // The finally block stores whatever rows exist, even after a cancel or an
                // exception, so a partial list can be saved.
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Storing Values into Database", objStatusUpdater.TotalItemsCount - 2);
                }
                if (ExchangeMailboxes != null && ExchangeMailboxes.Rows.Count > 0)
                {
                    // Written back under the report name with the same SELECT used to load it.
                    objDBTables.UpdateDatatable(ExchangeMailboxes, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString());
                }
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Storing Values into Database", objStatusUpdater.TotalItemsCount - 1);
                }
            }
        }

        /// <summary>
        /// Fills the report of groups without members. It resolves server details, runs an LDAP
        /// search for groups lacking any member value, and maps each hit to a row with a readable
        /// group type. The rows are stored in the finally block.
        /// </summary>
        public void CollectGroupWithNoMembers()
        {
            DataBaseTables objDBTables = new DataBaseTables();
            DataTable ListofGroupsAndValues = new DataTable();
            try
            {
                //Get Directory Server, Directory Username, Directory Password from the Application Database
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);
                //Enumerate the list of groups with no members
                DataTable TempTable = new DataTable();
                // (!(member=*)) matches groups where the member attribute is absent, which is how
                // a group with no members appears in the directory.
                string strLDAPQuery = "(&(objectCategory=group)(!(member=*)))";
                // Uses the directory fields that GetServerDetails has just filled.
                CollectAllPropertyLDAP(SelectedDirectoryServer, SelectedDirectoryUserName, SelectedDirectoryPassword, strLDAPQuery, ref TempTable);
                if (IsCancelled)
                {
                    return;
                }
                if (TempTable != null && TempTable.Rows.Count > 0)
                {

                    // Loaded only when the search found something. Rows are then written at the
                    // loop index, which requires the loaded table to have no rows.
                    objDBTables.GetResultedTable(DBName, "Select * from " + ReportName.ToString(), ref ListofGroupsAndValues);
                    for (int iCounter = 0; TempTable.Rows.Count > iCounter; iCounter++)
                    {
                        if (IsCancelled)
                        {
                            return;
                        }
                        if (!IsSchedule)
                        {
                            // The item number is the loop index, measured against the total
                            // CollectAllPropertyLDAP set: twice the hit count plus two.
                            objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, TempTable.Rows[iCounter]["Name"].ToString(), iCounter);
                        }
                        ListofGroupsAndValues.Rows.Add();
                        ListofGroupsAndValues.Rows[iCounter]["Name"] = TempTable.Rows[iCounter]["Name"];
                        // Group type codes are compared as text, and a code not listed here leaves
                        // Group Type empty. These labels are worded and cased differently from
                        // those CollectLDAPResult writes, so the two sets do not compare equal.
                        if (TempTable.Rows[iCounter]["GroupType"].ToString() == "-2147483646")
                        {
                            ListofGroupsAndValues.Rows[iCounter]["Group Type"] = "Global security group";
                        }
                        else if (TempTable.Rows[iCounter]["GroupType"].ToString() == "-2147483643")
                        {
                            ListofGroupsAndValues.Rows[iCounter]["Group Type"] = "BuiltIn Group";
                        }
                        else if (TempTable.Rows[iCounter]["GroupType"].ToString() == "-2147483644")
                        {
                            ListofGroupsAndValues.Rows[iCounter]["Group Type"] = "Domain local security group";
                        }
                        else if (TempTable.Rows[iCounter]["GroupType"].ToString() == "-2147483640")
                        {
                            ListofGroupsAndValues.Rows[iCounter]["Group Type"] = "Universal security group";
                        }
                        else if (TempTable.Rows[iCounter]["GroupType"].ToString() == "2")
                        {
                            ListofGroupsAndValues.Rows[iCounter]["Group Type"] = "Global distribution group";
                        }
                        else if (TempTable.Rows[iCounter]["GroupType"].ToString() == "4")
                        {
                            ListofGroupsAndValues.Rows[iCounter]["Group Type"] = "Domain local distribution group";
                        }
                        else if (TempTable.Rows[iCounter]["GroupType"].ToString() == "8")
                        {
                            ListofGroupsAndValues.Rows[iCounter]["Group Type"] = "Universal distribution group";
                        }
                        // ADsPath is returned with each search result, so unlike Memberof it is
                        // read without a Contains check.
                        ListofGroupsAndValues.Rows[iCounter]["ADS Path"] = TempTable.Rows[iCounter]["ADsPath"];
                        // Holds only the first memberOf value, because CollectAllPropertyLDAP
                        // keeps element 0 of each attribute.
                        ListofGroupsAndValues.Rows[iCounter]["Member of"] = TempTable.Columns.Contains("Memberof") ? TempTable.Rows[iCounter]["Memberof"] : DBNull.Value;
                        // A missing or null ManagedBy is stored as DBNull. Otherwise each "||"
                        // separator is turned into a newline so several managers show on separate
                        // lines.
                        if (!TempTable.Columns.Contains("ManagedBy") || Information.IsDBNull(TempTable.Rows[iCounter]["ManagedBy"]))
                        {
                            ListofGroupsAndValues.Rows[iCounter]["Managed By"] = DBNull.Value;
                        }
                        else
                        {
                            string strManagedBy = TempTable.Rows[iCounter]["ManagedBy"].ToString().Replace("||", "\n");
                            ListofGroupsAndValues.Rows[iCounter]["Managed By"] = strManagedBy;
                        }
                        // Same conversion as in CollectListofUsers; a DBNull value becomes an
                        // empty string before it is passed in.
                        ListofGroupsAndValues.Rows[iCounter]["When Created"] = Common.ConvertvaluetoDateTimeFormat(TempTable.Rows[iCounter]["WhenCreated"].ToString());
                        ListofGroupsAndValues.Rows[iCounter]["When Changed"] = Common.ConvertvaluetoDateTimeFormat(TempTable.Rows[iCounter]["WhenChanged"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectMXRecord", ex.Message);
            }
            finally
            {
                // Saved in finally, so rows gathered before a cancel or exception are still
                // stored.
                if (ListofGroupsAndValues.Rows.Count > 0)
                {
                    objDBTables.UpdateDatatable(ListofGroupsAndValues, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString());
                }
            }
        }

        /// <summary>
        /// Lists every domain computer that has an operating system value. It gathers login
        /// profiles, local user accounts and OS data from each computer over WMI, and stores the
        /// merged table. The WMI logons use the Exchange account and password, not the directory
        /// ones.
        /// </summary>
        public void CollectClientSummaryReport()
        {
            List<string> ListofComputers = new List<string>();
            // Must run before the computer lookup, because it fills the directory fields that the
            // lookup reads.
            GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);

            CollectAllMachinesfromtheDomain(SelectedDirectoryServer, SelectedDirectoryUserName, SelectedDirectoryPassword, ref ListofComputers);

            string ComputersUserName = SelectedExchangeUserName;
            string ComputersPassword = SelectedExchangePassword;
            DataTable ResultedTablevalues = new DataTable();
            CollectListofDesktopDetails(ListofComputers, ComputersUserName, ComputersPassword, ref ResultedTablevalues);
            // Nothing is written when no computer answered, or when a cancel returned before the
            // merge, since the result table then stays empty.
            if (ResultedTablevalues != null && ResultedTablevalues.Rows.Count > 0)
            {
                DataBaseTables objDBTables = new DataBaseTables();
                objDBTables.UpdateDatatable(ResultedTablevalues, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString());
            }
        }

        /// <summary>
        /// Queries three WMI classes on each computer into three staging tables, then merges them
        /// into the report table as header rows and value rows. The first two columns of every
        /// staging table carry the computer name and a section label. The remaining columns are
        /// copied by position into header2, header3 and onward, so the report table needs columns
        /// up to header12 for the 13-column user table. A cancel at any check returns before the
        /// merge and leaves ClientSummaryResultTable empty.
        /// </summary>
        public void CollectListofDesktopDetails(List<string> ListofComputer, string UserName, string Password, ref DataTable ClientSummaryResultTable)
        {
            // Index of the next row in the report table. The merge helpers return it advanced by
            // one for each row they add.
            int iCounter = 0;
            if (ListofComputer.Count > 0)
            {
                DataTable ClientNetworkLoginProfileTableResults = new DataTable();
                // Column captions double as WMI property names once spaces are removed, compared
                // ignoring case. For example, 'Full Name' matches FullName and 'Number of Logons'
                // matches NumberOfLogons.
                ClientNetworkLoginProfileTableResults.Columns.Add("ParentExpanderName");
                ClientNetworkLoginProfileTableResults.Columns.Add("ChildExpanderName");
                ClientNetworkLoginProfileTableResults.Columns.Add("Account Type");
                ClientNetworkLoginProfileTableResults.Columns.Add("Caption");
                ClientNetworkLoginProfileTableResults.Columns.Add("Comment");
                ClientNetworkLoginProfileTableResults.Columns.Add("Full Name");
                ClientNetworkLoginProfileTableResults.Columns.Add("Last Logon");
                ClientNetworkLoginProfileTableResults.Columns.Add("Name");
                ClientNetworkLoginProfileTableResults.Columns.Add("Number of Logons");

                DataTable ClientUsersDetailsTableResults = new DataTable();
                ClientUsersDetailsTableResults.Columns.Add("ParentExpanderName");
                ClientUsersDetailsTableResults.Columns.Add("ChildExpanderName");
                ClientUsersDetailsTableResults.Columns.Add("Account Type");
                ClientUsersDetailsTableResults.Columns.Add("Caption");
                ClientUsersDetailsTableResults.Columns.Add("Description");
                ClientUsersDetailsTableResults.Columns.Add("Disabled");
                ClientUsersDetailsTableResults.Columns.Add("Domain");
                ClientUsersDetailsTableResults.Columns.Add("Full Name");
                ClientUsersDetailsTableResults.Columns.Add("Local Account");
                ClientUsersDetailsTableResults.Columns.Add("Name");
                ClientUsersDetailsTableResults.Columns.Add("Password Changeable");
                ClientUsersDetailsTableResults.Columns.Add("Password Expires");
                ClientUsersDetailsTableResults.Columns.Add("Status");

                // 'Free Physical Memory (KB)' strips to 'FreePhysicalMemory(KB)', which no
                // property name equals. That is why the memory columns have their own branches
                // further down.
                DataTable ClientrOSDetailsTableResults = new DataTable();
                ClientrOSDetailsTableResults.Columns.Add("ParentExpanderName");
                ClientrOSDetailsTableResults.Columns.Add("ChildExpanderName");
                ClientrOSDetailsTableResults.Columns.Add("Caption");
                ClientrOSDetailsTableResults.Columns.Add("Description");
                ClientrOSDetailsTableResults.Columns.Add("Number of Users");
                ClientrOSDetailsTableResults.Columns.Add("Registered User");
                ClientrOSDetailsTableResults.Columns.Add("OS Architecture");
                ClientrOSDetailsTableResults.Columns.Add("Free Physical Memory (KB)");
                ClientrOSDetailsTableResults.Columns.Add("Free Virtual Memory (KB)");
                ClientrOSDetailsTableResults.Columns.Add("Manufacturer");


                ClientNetworkLoginProfileTableResults.Rows.Clear();
                ClientUsersDetailsTableResults.Rows.Clear();
                ClientrOSDetailsTableResults.Rows.Clear();


                // A failed connection to one computer is caught by the outer catch and the loop
                // moves on to the next computer. A failure inside one query skips only that query
                // for this computer.
                foreach (string Computers in ListofComputer)
                {
                    string ComputerName = Computers;
                    ManagementScope _remoteScope1 = null;
                    string PropertyName = string.Empty;
                    ObjectQuery _remoteQuery1 = null;

                    if (!IsSchedule)
                    {
                        // The total is reset to four for every computer, so the bar restarts for
                        // each machine.
                        objStatusUpdater.TotalItemsCount = 4;
                    }
                    if (!IsSchedule)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Network Login Profiles", 1);
                    }

                    // Profiles are queried first. The same scope is reused below for the user
                    // accounts and the OS data.
                    _remoteQuery1 = new ObjectQuery("SELECT * FROM Win32_NetworkLoginProfile");
                    try
                    {
                        ConnectionOptions oConn = new ConnectionOptions();
                        oConn.Authentication = AuthenticationLevel.Default;
                        oConn.Impersonation = ImpersonationLevel.Impersonate;
                        oConn.EnablePrivileges = true;
                        oConn.Username = UserName;
                        oConn.Password = Password;
                        // Each computer gets its own scope on the root\cimv2 namespace,
                        // authenticated with the supplied account and impersonation.
                        _remoteScope1 = new ManagementScope(string.Format(@"\\{0}\root\cimv2", ComputerName), oConn);
                        // A failed Connect throws into the outer catch, skipping all three queries
                        // for this computer.
                        _remoteScope1.Connect();
                        if (IsCancelled)
                        {
                            return;
                        }

                        try
                        {
                            using (ManagementObjectSearcher _remoteSearcher1 = new ManagementObjectSearcher(_remoteScope1, _remoteQuery1))
                            {
                                foreach (ManagementObject obj in _remoteSearcher1.Get())
                                {
                                    if (IsCancelled)
                                    {
                                        return;
                                    }
                                    // Every staging row starts with the computer name and section
                                    // label, which the merge step uses for grouping and headers.
                                    DataRow Rows = ClientNetworkLoginProfileTableResults.NewRow();
                                    Rows["ParentExpanderName"] = Computers;
                                    Rows["ChildExpanderName"] = "Network Login Profile";
                                    // Nested loops pair each WMI property with each staging
                                    // column. UserType is written only to Account Type and
                                    // LastLogon only to Last Logon, and these two branches do not
                                    // break. Any other property stops at its first matching
                                    // column.
                                    foreach (PropertyData myData in obj.Properties)
                                    {
                                        for (int iNumbercolumns = 0; ClientNetworkLoginProfileTableResults.Columns.Count > iNumbercolumns; iNumbercolumns++)
                                        {
                                            PropertyName = ClientNetworkLoginProfileTableResults.Columns[iNumbercolumns].ToString().Replace(" ", "");
                                            if (myData.Name.ToLower() == "usertype")
                                            {
                                                if (myData.Value != null && PropertyName.ToLower() == "accounttype")
                                                {
                                                    Rows[ClientNetworkLoginProfileTableResults.Columns[iNumbercolumns].ToString()] = myData.Value;
                                                }
                                            }
                                            else if (myData.Name.ToLower() == "lastlogon")
                                            {
                                                if (myData.Value != null && PropertyName.ToLower() == "lastlogon")
                                                {
                                                    // LastLogon arrives as CIM datetime text.
                                                    // CIMToUTCDateTime returns null for text that is not
                                                    // 25 characters long or not parseable, and a
                                                    // non-null result is shifted to local time.
                                                    DateTime? ConvertTime = CIMToUTCDateTime(myData.Value.ToString());
                                                    if (ConvertTime.HasValue)
                                                    {
                                                        ConvertTime = ConvertTime.Value.ToLocalTime();
                                                    }
                                                    // A null result is still assigned, which leaves the
                                                    // cell empty; the removal step after the loop relies
                                                    // on this.
                                                    Rows[ClientNetworkLoginProfileTableResults.Columns[iNumbercolumns].ToString()] = ConvertTime;
                                                }
                                            }
                                            else
                                            {
                                                if (PropertyName.ToLower() == myData.Name.ToLower())
                                                {
                                                    Rows[ClientNetworkLoginProfileTableResults.Columns[iNumbercolumns].ToString()] = myData.Value;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    ClientNetworkLoginProfileTableResults.Rows.Add(Rows);
                                }
                                if (IsCancelled)
                                {
                                    return;
                                }
                                // Drops profiles without a last logon. Select returns an array, so
                                // removing rows while looping over it is allowed. The scan covers
                                // the whole table, but rows from earlier computers have already
                                // had their empty ones removed.
                                foreach (DataRow dr in ClientNetworkLoginProfileTableResults.Select("[Last Logon] is null"))
                                {
                                    ClientNetworkLoginProfileTableResults.Rows.Remove(dr);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofDesktopDetails-Win32_OperatingSystem", ex.Message);
                        }

                        if (IsCancelled)
                        {
                            return;
                        }

                        try
                        {
                            if (!IsSchedule)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "User Accounts", 2);
                            }

                            _remoteQuery1 = new ObjectQuery("SELECT * FROM Win32_UserAccount");
                            using (ManagementObjectSearcher _remoteSearcher1 = new ManagementObjectSearcher(_remoteScope1, _remoteQuery1))
                            {
                                foreach (ManagementObject obj in _remoteSearcher1.Get())
                                {
                                    if (IsCancelled)
                                    {
                                        return;
                                    }
                                    DataRow Rows = ClientUsersDetailsTableResults.NewRow();
                                    Rows["ParentExpanderName"] = Computers;
                                    Rows["ChildExpanderName"] = "User Account";
                                    foreach (PropertyData myData in obj.Properties)
                                    {
                                        for (int iNumbercolumns = 0; ClientUsersDetailsTableResults.Columns.Count > iNumbercolumns; iNumbercolumns++)
                                        {
                                            PropertyName = ClientUsersDetailsTableResults.Columns[iNumbercolumns].ToString().Replace(" ", "");

                                            // AccountType is turned into a label for the listed
                                            // codes, and any other code leaves the cell empty.
                                            // int.Parse throws on a null value; the catch then
                                            // skips the rest of this computer's accounts, but the
                                            // OS query still runs.
                                            if (myData.Name.ToLower() == "accounttype" && PropertyName.ToLower() == "accounttype")
                                            {
                                                switch (int.Parse(myData.Value.ToString()))
                                                {
                                                    case 256:
                                                        Rows[ClientUsersDetailsTableResults.Columns[iNumbercolumns].ToString()] = "Duplicate Account";
                                                        break;
                                                    case 512:
                                                        Rows[ClientUsersDetailsTableResults.Columns[iNumbercolumns].ToString()] = "Normal Account";
                                                        break;
                                                    case 2048:
                                                        Rows[ClientUsersDetailsTableResults.Columns[iNumbercolumns].ToString()] = "Inter Domain Trust account";
                                                        break;
                                                    case 4096:
                                                        Rows[ClientUsersDetailsTableResults.Columns[iNumbercolumns].ToString()] = "Workstation Trust Account";
                                                        break;
                                                    case 8192:
                                                        Rows[ClientUsersDetailsTableResults.Columns[iNumbercolumns].ToString()] = "Server Trust Account";
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                if (PropertyName.ToLower() == myData.Name.ToLower())
                                                {
                                                    Rows[ClientUsersDetailsTableResults.Columns[iNumbercolumns].ToString()] = myData.Value;
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                    ClientUsersDetailsTableResults.Rows.Add(Rows);
                                }
                                if (IsCancelled)
                                {
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofDesktopDetails", ex.Message);
                        }


                        if (IsCancelled)
                        {
                            return;
                        }

                        try
                        {
                            if (!IsSchedule)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Operating System Accounts", 3);
                            }
                            _remoteQuery1 = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                            using (ManagementObjectSearcher _remoteSearcher1 = new ManagementObjectSearcher(_remoteScope1, _remoteQuery1))
                            {
                                foreach (ManagementObject obj in _remoteSearcher1.Get())
                                {
                                    if (IsCancelled)
                                    {
                                        return;
                                    }
                                    DataRow Rows = ClientrOSDetailsTableResults.NewRow();
                                    Rows["ParentExpanderName"] = Computers;
                                    Rows["ChildExpanderName"] = "Operating System";
                                    foreach (PropertyData myData in obj.Properties)
                                    {
                                        for (int iNumbercolumns = 0; ClientrOSDetailsTableResults.Columns.Count > iNumbercolumns; iNumbercolumns++)
                                        {
                                            PropertyName = ClientrOSDetailsTableResults.Columns[iNumbercolumns].ToString().Replace(" ", "");
                                            // Exact, case-sensitive comparisons on both the
                                            // property name and the stripped caption. The value
                                            // goes through Common.ConvertFolderSizeToKB with an
                                            // empty second argument before it is stored.
                                            if (myData.Name == "FreeVirtualMemory" && PropertyName == "FreeVirtualMemory(KB)")
                                            {
                                                Rows[ClientrOSDetailsTableResults.Columns[iNumbercolumns].ToString()] = Common.ConvertFolderSizeToKB(myData.Value.ToString(), "");
                                                break;
                                            }
                                            else if (myData.Name == "FreePhysicalMemory" && PropertyName == "FreePhysicalMemory(KB)")
                                            {
                                                Rows[ClientrOSDetailsTableResults.Columns[iNumbercolumns].ToString()] = Common.ConvertFolderSizeToKB(myData.Value.ToString(), "");
                                                break;
                                            }
                                            else if (myData.Name.ToLower() == PropertyName.ToLower())
                                            {
                                                Rows[ClientrOSDetailsTableResults.Columns[iNumbercolumns].ToString()] = myData.Value;
                                                break;
                                            }
                                        }
                                    }
                                    ClientrOSDetailsTableResults.Rows.Add(Rows);
                                }
                                if (IsCancelled)
                                {
                                    return;
                                }
                            }
                            if (!IsSchedule)
                            {
                                // Step 4 is reported for each computer inside the loop, not once
                                // after the merge.
                                objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Preparing to display the report...", 4);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofDesktopDetails", ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofDesktopDetails-Connection", ex.Message);
                    }
                }
                try
                {
                    DataBaseTables objDBTables = new DataBaseTables();
                    // The report table is loaded only after all computers have been queried. Its
                    // rows are addressed from iCounter 0, which requires it to come back empty.
                    objDBTables.GetResultedTable(DBName, "Select * from [" + ReportName.ToString() + "]", ref ClientSummaryResultTable);

                    //Updating the Network Login Profile
                    if (ClientNetworkLoginProfileTableResults != null && ClientNetworkLoginProfileTableResults.Rows.Count > 0)
                    {
                        // For each staging row, a header row is added first when the computer
                        // changes, and then the value row. Each computer's section therefore reads
                        // as one header followed by its values.
                        for (int iTableLoopcounter = 0; ClientNetworkLoginProfileTableResults.Rows.Count > iTableLoopcounter; iTableLoopcounter++)
                        {
                            iCounter = Updateheadervalues(ClientSummaryResultTable, iCounter, ClientNetworkLoginProfileTableResults, iTableLoopcounter);
                            if (IsCancelled)
                            {
                                return;
                            }
                            iCounter = Updatevalues(ClientSummaryResultTable, iCounter, ClientNetworkLoginProfileTableResults, iTableLoopcounter);
                        }
                    }
                    // Sections are merged in a fixed order: all login profiles, then all user
                    // accounts, then all OS rows. Each section has its own header rows per
                    // computer.
                    if (IsCancelled)
                    {
                        return;
                    }
                    //Updating the Users Account
                    if (ClientUsersDetailsTableResults != null && ClientUsersDetailsTableResults.Rows.Count > 0)
                    {
                        for (int iTableLoopcounter = 0; ClientUsersDetailsTableResults.Rows.Count > iTableLoopcounter; iTableLoopcounter++)
                        {
                            iCounter = Updateheadervalues(ClientSummaryResultTable, iCounter, ClientUsersDetailsTableResults, iTableLoopcounter);
                            if (IsCancelled)
                            {
                                return;
                            }
                            iCounter = Updatevalues(ClientSummaryResultTable, iCounter, ClientUsersDetailsTableResults, iTableLoopcounter);
                        }
                    }

                    if (IsCancelled)
                    {
                        return;
                    }
                    //Updating the OS Details
                    if (ClientrOSDetailsTableResults != null && ClientrOSDetailsTableResults.Rows.Count > 0)
                    {
                        for (int iTableLoopcounter = 0; ClientrOSDetailsTableResults.Rows.Count > iTableLoopcounter; iTableLoopcounter++)
                        {
                            iCounter = Updateheadervalues(ClientSummaryResultTable, iCounter, ClientrOSDetailsTableResults, iTableLoopcounter);
                            if (IsCancelled)
                            {
                                return;
                            }
                            iCounter = Updatevalues(ClientSummaryResultTable, iCounter, ClientrOSDetailsTableResults, iTableLoopcounter);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofDesktopDetails", ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds one value row to the report table. Walking all staging columns, the first pass
        /// fills ParentExpanderName, the second fills ChildExpanderName, and each later index i
        /// copies staging column i into header&lt;i&gt;. With the 10-column OS table, header2 to
        /// header9 receive Caption through Manufacturer. Returns the row index plus one.
        /// </summary>
        private static int Updatevalues(DataTable ClientSummaryResultTable, int iCounter, DataTable ClientTable,
            int iTableLoopcounter)
        {
            // The new row's index must equal iCounter. This holds while the report table started
            // empty and only these two helpers add rows to it.
            ClientSummaryResultTable.Rows.Add();

            //move value to result table
            for (int iColumnCounter = 0; ClientTable.Columns.Count > iColumnCounter; iColumnCounter++)
            {
                // The DBNull tests depend on the new row starting empty. Index 0 always fills the
                // parent column and index 1 the child column, because every staging row carries a
                // computer name and a section label.
                if (Information.IsDBNull(ClientSummaryResultTable.Rows[iCounter]["ParentExpanderName"]))
                {
                    ClientSummaryResultTable.Rows[iCounter]["ParentExpanderName"] = ClientTable.Rows[iTableLoopcounter]["ParentExpanderName"];
                }
                else if (Information.IsDBNull(ClientSummaryResultTable.Rows[iCounter]["ChildExpanderName"]))
                {
                    ClientSummaryResultTable.Rows[iCounter]["ChildExpanderName"] = ClientTable.Rows[iTableLoopcounter]["ChildExpanderName"];
                }
                else
                {
                    //move the value to result table
                    ClientSummaryResultTable.Rows[iCounter]["header" + iColumnCounter] = ClientTable.Rows[iTableLoopcounter][iColumnCounter];
                }
            }

            iCounter = iCounter + 1;
            return iCounter;
        }

        /// <summary>
        /// Adds a header row before the first staging row, and before any row whose column 0
        /// differs from the previous row's; otherwise it returns iCounter unchanged. The header
        /// uses the same walk as Updatevalues but writes column captions. So header2 holds 'Account
        /// Type' for the profile and user sections and 'Caption' for the OS section.
        /// </summary>
        private static int Updateheadervalues(DataTable ClientSummaryResultTable, int iCounter, DataTable ClientTable, int iTableLoopcounter)
        {
            // The != is applied to object, so it compares references. Rows filled in one pass of
            // the computer loop hold the same computer-name string, so they count as equal.
            if (iTableLoopcounter == 0 || ClientTable.Rows[iTableLoopcounter][0] != ClientTable.Rows[iTableLoopcounter - 1][0])
            {
                //add header in result table
                ClientSummaryResultTable.Rows.Add();

                //		i.e displaying the header
                for (int iColumnCounter = 0; ClientTable.Columns.Count > iColumnCounter; iColumnCounter++)
                {
                    if (Information.IsDBNull(ClientSummaryResultTable.Rows[iCounter]["ParentExpanderName"]))
                    {
                        ClientSummaryResultTable.Rows[iCounter]["ParentExpanderName"] = ClientTable.Rows[iTableLoopcounter][0];
                    }
                    else if (Information.IsDBNull(ClientSummaryResultTable.Rows[iCounter]["ChildExpanderName"]))
                    {
                        ClientSummaryResultTable.Rows[iCounter]["ChildExpanderName"] = ClientTable.Rows[iTableLoopcounter][1];
                    }
                    else
                    {
                        // The caption of staging column i becomes the header text. For example,
                        // column 4 of the user table gives header4 = 'Description'.
                        ClientSummaryResultTable.Rows[iCounter]["header" + iColumnCounter] = ClientTable.Columns[iColumnCounter].Caption;
                    }
                }
                iCounter = iCounter + 1;
            }
            return iCounter;
        }

        /// <summary>
        /// Searches the whole domain for computer objects that have any operatingSystem value and
        /// returns their names, in search order, through ListofComputers.
        /// </summary>
        public void CollectAllMachinesfromtheDomain(string DirectoryServer, string UserName, string password, ref List<string> ListofComputers)
        {
            // The doubled (&(&...)) wrapping means the same as a single AND of the two terms.
            string strLDAPFilter = "(&(&(objectCategory=computer)(OperatingSystem=*)))";
            GetPropertiesandValuesUsingLDAP(DirectoryServer, UserName, password, strLDAPFilter, ref ListofComputers);
        }

        /// <summary>
        /// Resolves the domain's default naming context, searches it with the given filter, and
        /// appends the first 'name' value of each hit to the list; hits without a name are skipped.
        /// Errors are logged, and names already added stay in the list.
        /// </summary>
        public void GetPropertiesandValuesUsingLDAP(string strHostName, string strUserName, string strPassowrd, string strLDAPFilter, ref List<string> ResultedGridview)
        {
            // Created up front so the finally block has objects to release even when setup fails
            // early.
            DirectoryEntry objDirectoryEntry = new DirectoryEntry();
            DirectorySearcher objDirectorySearcher = new DirectorySearcher();
            SearchResultCollection objSearchResultCollection = null;
            try
            {
                string strDefaultNamingContext = "";
                // An empty context means the RootDSE read failed, and the method then returns
                // without adding anything.
                GetDefaultNamingContext(strHostName, strUserName, strPassowrd, ref strDefaultNamingContext);
                if (!string.IsNullOrEmpty(strDefaultNamingContext))
                {
                    // Secure authentication is requested for the bind. With an empty user name,
                    // OpenDirectoryEntryObject binds with the current credentials instead.
                    if (OpenDirectoryEntryObject(strDefaultNamingContext, strUserName, strPassowrd, AuthenticationTypes.Secure, ref objDirectoryEntry))
                    {
                        if (OpenDirectorySearcher(objDirectoryEntry, SearchScope.Subtree, null, strLDAPFilter, ref objDirectorySearcher))
                        {
                            // The PageSize set in OpenDirectorySearcher makes FindAll page through
                            // large result sets instead of stopping at the server's size limit.
                            objSearchResultCollection = objDirectorySearcher.FindAll();
                            if (objSearchResultCollection != null)
                            {

                                foreach (SearchResult oResult in objSearchResultCollection)
                                {
                                    if (oResult.Properties.Contains("name"))
                                    {
                                        ResultedGridview.Add(oResult.Properties["name"][0].ToString());
                                    }
                                    // A cancel returns partway through the list; the finally block
                                    // still releases the search objects.
                                    if (IsCancelled)
                                    {
                                        return;
                                    }
                                }
                                objSearchResultCollection.Dispose();
                            }
                        }

                        objDirectoryEntry.Close();
                        objDirectoryEntry.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "Create SQL Lite Database", ex.Message);
            }
            finally
            {
                // finally repeats these releases, so every exit path, including an early return or
                // an exception, frees the search objects.
                if (objSearchResultCollection != null)
                {
                    objSearchResultCollection.Dispose();
                    objSearchResultCollection = null;
                }

                if (objDirectoryEntry != null)
                {
                    objDirectoryEntry.Close();
                    objDirectoryEntry.Dispose();
                    objDirectoryEntry = null;
                }
                if (objDirectorySearcher != null)
                {
                    objDirectorySearcher.Dispose();
                    objDirectorySearcher = null;
                }
            }
        }

        #region Collect AD Summary
        /// <summary>
        /// Builds the AD summary. One LDAP search covers users, groups, computers and OUs, and the
        /// raw rows are saved to a rebuilt ADInformation table. The four summary helpers then
        /// append (category, label, count) rows to the report table, which is stored last. The OU
        /// helper queries ADInformation, so the raw table must be stored before CollectOUSummary
        /// runs.
        /// </summary>
        public void CollectADSummaryReport()
        {
            try
            {
                int iReportProgress = 0;
                string TableName = "ADInformation";
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);
                DataTable CollectLDAPResults = new DataTable();
                DataTable ResultedTable = new DataTable();
                if (!IsSchedule)
                {
                    // Seven is the displayed total. The counter below ends at five, and each
                    // helper reports its own steps at the counter value it is handed.
                    objStatusUpdater.TotalItemsCount = 7;
                }

                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Users report...", 1);
                }
                DataBaseTables objDBTables = new DataBaseTables();
                // The nested ORs reduce to: objectCategory is user, group, computer or
                // organizationalUnit.
                string strLDAPFilter = "(|(|(&(objectcategory=user))(objectcategory=group)(objectCategory=Computer)(objectCategory=organizationalUnit)))";
                CollectLDAPResult(SelectedDirectoryServer, SelectedDirectoryUserName, SelectedDirectoryPassword, strLDAPFilter, ref CollectLDAPResults);
                // iReportProgress becomes 1 after the search and rises by one after each helper,
                // ending at 5.
                iReportProgress++;
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Users report...", iReportProgress);
                }
                // Drops and recreates ADInformation with exactly the columns this search produced,
                // so the table's shape follows each run's data.
                CreateTableUsingDatatable(CollectLDAPResults, TableName);
                // The raw rows go into ADInformation, not the report table; only
                // EnumerateOUInformation reads them back.
                objDBTables.UpdateDatatable(CollectLDAPResults, TableName.ToString(), DBName, "Select * from " + TableName.ToString());
                if (IsCancelled)
                {
                    return;
                }
                DataBaseTables objDBTables1 = new DataBaseTables();
                // The report table is loaded with its existing schema. The helpers add rows with
                // Rows.Add(values), which fills the first three columns in order.
                objDBTables1.GetResultedTable(DBName, "Select * from [" + ReportName + "]", ref ResultedTable);
                // With no LDAP rows the helpers are skipped and an empty report table is stored.
                if (CollectLDAPResults != null && CollectLDAPResults.Rows.Count > 0)
                {
                    CollectUserSummary(CollectLDAPResults, ref ResultedTable, iReportProgress);
                    iReportProgress++;
                    if (!IsSchedule)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Groups report...", iReportProgress);
                    }

                    CollectGroupSummary(CollectLDAPResults, ref ResultedTable, iReportProgress);
                    iReportProgress++;
                    if (!IsSchedule)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Computers report...", iReportProgress);
                    }

                    CollectComputerSummary(CollectLDAPResults, ref ResultedTable, iReportProgress);
                    iReportProgress++;
                    if (!IsSchedule)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting OU report...", iReportProgress);
                    }

                    CollectOUSummary(CollectLDAPResults, ref ResultedTable, iReportProgress);
                    iReportProgress++;
                    if (!IsSchedule)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Displaying AD Summary report...", iReportProgress);
                    }
                }

                objDBTables.UpdateDatatable(ResultedTable, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString());
                objDBTables = null;
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Preparing to display AD summary report...", iReportProgress);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectADSummaryReport", ex.Message);
            }
        }


        /// <summary>
        /// Appends user counts to the report table, each as ("User", label, count). Each count is a
        /// LINQ query over the raw LDAP rows in its own try, so one failing count is logged and the
        /// next still runs. Field&lt;string&gt; throws when the named column is absent, for example
        /// when no returned object had a grouptype attribute.
        /// </summary>
        public void CollectUserSummary(DataTable TempResultTable, ref DataTable ResultedTable, int ReportProgress)
        {
            try
            {
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Number of Users", ReportProgress);
                }
                int iCounter;
                try
                {
                    iCounter = 0;
                    // A user row is one whose stored objectclass is "user" and whose grouptype is
                    // null. CollectLDAPResult keeps only the last objectclass value, and a
                    // computer's last class is computer, so computers are not counted here.
                    iCounter = (from _results in TempResultTable.AsEnumerable() where _results.Field<string>("grouptype") == null && _results.Field<string>("objectclass") == "user" select _results).Count();
                    // Rows.Add takes the three values in column order: category, label and count.
                    ResultedTable.Rows.Add("User", "Total number of users: ", iCounter);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
                }
                try
                {
                    iCounter = 0;
                    // The cutoff is midnight seven days before today. Run at 15:00 on any day, an
                    // account created at 09:00 seven days earlier still counts. A null whencreated
                    // compares as false and is not counted.
                    iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<DateTime?>("whencreated") > DateTime.Now.AddDays(-7).Date) && _results.Field<string>("grouptype") == null && _results.Field<string>("objectclass") == "user" select _results).Count();
                    ResultedTable.Rows.Add("User", "Number of recently created users: ", iCounter);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
                }
                try
                {
                    iCounter = 0;
                    // This catch is empty, so a failing query here adds no row and writes nothing
                    // to the log.
                    iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<DateTime?>("whenchanged") > DateTime.Now.AddDays(-7).Date) && _results.Field<string>("grouptype") == null && _results.Field<string>("objectclass") == "user" select _results).Count();
                    ResultedTable.Rows.Add("User", "Number of recently modified users: ", iCounter);
                }
                catch (Exception)
                {
                }
                if (IsCancelled)
                {
                    return;
                }

                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Password Details", ReportProgress);
                }
                try
                {
                    iCounter = 0;
                    // PasswordExpires is the text flag CollectLDAPResult derives from
                    // useraccountcontrol. "False" there means the account's value is in
                    // Common.PasswordExpires.
                    iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("PasswordExpires") == "False") && (_results.Field<string>("objectclass") == "user") select _results).Count();
                    ResultedTable.Rows.Add("User", "Number of users whose password never expires: ", iCounter);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
                }
                try
                {
                    iCounter = 0;
                    iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("AccountDisabled") == "True") && (_results.Field<string>("objectclass") == "user") select _results).Count();
                    ResultedTable.Rows.Add("User", "Number of disabled user accounts: ", iCounter);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
                }
                try
                {
                    iCounter = 0;
                    iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("LockedAccount") == "True") && (_results.Field<string>("objectclass") == "user") select _results).Count();
                    ResultedTable.Rows.Add("User", "Number of locked-out user accounts: ", iCounter);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
                }
                try
                {
                    iCounter = 0;
                    // accountexpires holds "True" only when the raw value was neither 0 nor
                    // long.MaxValue, that is, when some expiry time was stored.
                    iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("accountexpires") == "True") && (_results.Field<string>("objectclass") == "user") select _results).Count();
                    ResultedTable.Rows.Add("User", "Number of user accounts that expires: ", iCounter);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
                }
                try
                {
                    iCounter = 0;
                    // Counts users whose lastlogon is older than the cutoff. An empty lastlogon is
                    // null, the lifted comparison is false, so those users are not included.
                    iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<DateTime?>("lastlogon") < DateTime.Now.AddDays(-7).Date) && _results.Field<string>("objectclass") == "user" select _results).Count();
                    ResultedTable.Rows.Add("User", "Number of users who have not logged on recently: ", iCounter);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
            }
        }

        /// <summary>
        /// Appends group counts as ("Group", label, count). Unlike the user helper, one try
        /// surrounds all the queries, so the first failure stops the remaining counts. The type
        /// counts compare grouptype against the labels CollectLDAPResult writes, so those strings
        /// must stay identical.
        /// </summary>
        public void CollectGroupSummary(DataTable TempResultTable, ref DataTable ResultedTable, int ReportProgress)
        {
            try
            {
                int iCounter;
                int iRowCounter = 0;
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Number of Groups", ReportProgress);
                }
                iCounter = 0;
                // Counts objects with a non-empty grouptype label and objectclass group. A group
                // whose type code is outside the mapped list has no label and is left out.
                iCounter = (from _results in TempResultTable.AsEnumerable() where !string.IsNullOrEmpty(_results.Field<string>("grouptype")) && _results.Field<string>("objectclass") == "group" select _results).Count();
                ResultedTable.Rows.Add("Group", "Total number of groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<DateTime?>("whencreated") > DateTime.Now.AddDays(-7).Date) && _results.Field<string>("grouptype") != null && _results.Field<string>("objectclass") == "group" select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of recently created Groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<DateTime?>("whenchanged") > DateTime.Now.AddDays(-7).Date) && _results.Field<string>("grouptype") != null && _results.Field<string>("objectclass") == "group" select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of recently modified Groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                if (IsCancelled)
                {
                    return;
                }
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Group Type Details", ReportProgress);
                }

                iCounter = 0;
                // The literal must match CollectLDAPResult's label exactly, including case, as
                // must the others below, for example 'Built-in Group'.
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("grouptype") == "Universal Distribution Group") && (_results.Field<string>("objectclass") == "group") select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of universal distribution groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("grouptype") == "Global Distribution Group") && (_results.Field<string>("objectclass") == "group") select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of global distribution groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("grouptype") == "Domain Local Distribution Group") && (_results.Field<string>("objectclass") == "group") select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of domain-local distribution groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("grouptype") == "Domain Local Security Group") && (_results.Field<string>("objectclass") == "group") select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of domain-local security groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("grouptype") == "Universal Security Group") && (_results.Field<string>("objectclass") == "group") select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of universal security groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("grouptype") == "Global Security Group") && (_results.Field<string>("objectclass") == "group") select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of global security groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("grouptype") == "Built-in Group") && (_results.Field<string>("objectclass") == "group") select _results).Count();
                ResultedTable.Rows.Add("Group", "Number of built-in groups: ", iCounter);
                iRowCounter = iRowCounter + 1;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectGroupSummary", ex.Message);
            }
        }

        /// <summary>
        /// Appends computer counts as ("Computer", label, count): the total, recent creations and
        /// recent changes, then one row for each distinct operatingsystem text. With three
        /// computers reporting OS A and one reporting OS B, two rows follow with counts 3 and 1.
        /// </summary>
        public void CollectComputerSummary(DataTable TempResultTable, ref DataTable ResultedTable, int ReportProgress)
        {
            try
            {
                int iCounter;
                List<string> ListofProductsInstalled = new List<string>();
                int iRowCounter = 0;
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Number of Computer", ReportProgress);
                }
                iCounter = 0;
                // Counts every computer-class object, whether or not it has an operatingsystem
                // value.
                iCounter = (from _results in TempResultTable.AsEnumerable() where _results.Field<string>("objectclass") == "computer" select _results).Count();
                ResultedTable.Rows.Add("Computer", "Total number of computer accounts: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<DateTime?>("whencreated") > DateTime.Now.AddDays(-7).Date) && _results.Field<string>("objectclass") == "computer" select _results).Count();
                ResultedTable.Rows.Add("Computer", "Number of recently created computer accounts: ", iCounter);
                iRowCounter = iRowCounter + 1;
                iCounter = 0;
                iCounter = (from _results in TempResultTable.AsEnumerable() where (_results.Field<DateTime?>("whenchanged") > DateTime.Now.AddDays(-7).Date) && _results.Field<string>("objectclass") == "computer" select _results).Count();
                ResultedTable.Rows.Add("Computer", "Number of recently modified computer accounts: ", iCounter);
                iRowCounter = iRowCounter + 1;

                if (IsCancelled)
                {
                    return;
                }

                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Group Type Details", ReportProgress);
                }

                // Computers with an empty or absent operatingsystem are left out of the per-OS
                // rows but are still counted in the total above.
                ListofProductsInstalled = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("objectclass") == "computer") && !string.IsNullOrEmpty(_results.Field<string>("operatingsystem")) select _results.Field<string>("operatingsystem")).Distinct().ToList();
                if (ListofProductsInstalled != null && ListofProductsInstalled.Count > 0)
                {
                    foreach (string Values in ListofProductsInstalled)
                    {
                        iCounter = 0;
                        iCounter = TempResultTable.AsEnumerable().Where((row) => (row.Field<string>("operatingsystem") == Values) && (row.Field<string>("objectclass") == "computer")).Count();
                        ResultedTable.Rows.Add("Computer", "Total number of Operating System running " + Values + ": ", iCounter);
                        iRowCounter = iRowCounter + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectGroupSummary", ex.Message);
            }
        }

        /// <summary>
        /// Appends the OU count, then three rows for each OU giving the number of users, groups and
        /// computers beneath it. These are counted with SQL against the ADInformation table.
        /// ListofOUs and ListofOUName come from identical filters over the same rows, so index
        /// DNCount refers to the same OU in both lists.
        /// </summary>
        public void CollectOUSummary(DataTable TempResultTable, ref DataTable ResultedTable, int ReportProgress)
        {
            try
            {
                DataBaseTables objDBTable = new DataBaseTables();
                if (!IsSchedule)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Number of OU", ReportProgress);
                }
                List<string> ListofOUs = new List<string>();
                List<string> ListofOUName = new List<string>();

                List<int> CountValues = new List<int>();
                string[] ListofCategories = { "user", "group", "computer" };

                ListofOUs = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("Name") != null) && (_results.Field<string>("objectclass") == "organizationalUnit") select _results.Field<string>("distinguishedname")).ToList();
                ListofOUName = (from _results in TempResultTable.AsEnumerable() where (_results.Field<string>("Name") != null) && (_results.Field<string>("objectclass") == "organizationalUnit") select _results.Field<string>("Name")).ToList();
                // The count row comes first, and the per-OU rows follow in search order.
                ResultedTable.Rows.Add("Organizational Unit", "Total number of Organizational Units:", ListofOUs.Count);
                int DNCount = 0;

                // Each iteration runs three SQL queries, so the cost grows with the number of OUs.
                while (ListofOUs.Count > DNCount)
                {
                    if (!IsSchedule)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting information in OU", ReportProgress);
                    }
                    // Returns counts in user, group, computer order, matching ListofCategories by
                    // index. If the query helper failed and returned fewer values, the indexing
                    // below throws and the catch ends the OU loop.
                    CountValues = EnumerateOUInformation(objDBTable, ListofOUs[DNCount]);
                    // Counts OU names that contain the current name as a substring, itself
                    // included. For OUs named Sales and Sales East, Sales gets 2 and its labels
                    // include the distinguished name, while Sales East gets 1 and its labels carry
                    // the name only.
                    int iCount = ListofOUName.FindAll(delegate (string strValue) { return strValue.Contains(ListofOUName[DNCount]); }).Count;
                    for (int i = 0; ListofCategories.Length > i; i++)
                    {
                        if (iCount == 1)
                        {
                            UpdateResultedTable(ResultedTable, ListofOUName, CountValues, ListofCategories, DNCount, i);
                        }
                        else
                        {
                            UpdateResultedTable(ResultedTable, ListofOUName, CountValues, ListofCategories, DNCount, i, ListofOUs);
                        }
                    }
                    DNCount = DNCount + 1;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectUserSummary", ex.Message);
            }
        }

        /// <summary>
        /// Adds one OU count row. The label includes the distinguished name in parentheses when
        /// ListofOUs is passed, which CollectOUSummary does when the OU name is not unique. The
        /// computer label, the last of the three for each OU, also ends in a newline.
        /// </summary>
        private static void UpdateResultedTable(DataTable ResultedTable, List<string> ListofOUName, List<int> CountValues, string[] ListofCategories, int DNCount, int CategoryCountValue, List<string> ListofOUs = null)
        {
            if (ListofCategories[CategoryCountValue] == "computer")
            {
                if (ListofOUs != null)
                {
                    ResultedTable.Rows.Add("Organizational Unit", "Number of " + ListofCategories[CategoryCountValue] + "(s) in '" + ListofOUName[DNCount] + "' Organizational Unit" + "\n (" + ListofOUs[DNCount] + "):\n", CountValues[CategoryCountValue]);
                }
                else
                {
                    ResultedTable.Rows.Add("Organizational Unit", "Number of " + ListofCategories[CategoryCountValue] + "(s) in '" + ListofOUName[DNCount] + "' Organizational Unit:\n", CountValues[CategoryCountValue]);
                }
            }
            else
            {
                if (ListofOUs != null)
                {
                    ResultedTable.Rows.Add("Organizational Unit", "Number of " + ListofCategories[CategoryCountValue] + "(s) in '" + ListofOUName[DNCount] + "' Organizational Unit" + "\n (" + ListofOUs[DNCount] + "):", CountValues[CategoryCountValue]);
                }
                else
                {
                    ResultedTable.Rows.Add("Organizational Unit", "Number of " + ListofCategories[CategoryCountValue] + "(s) in '" + ListofOUName[DNCount] + "' Organizational Unit:", CountValues[CategoryCountValue]);
                }
            }
        }

        /// <summary>
        /// Builds three COUNT queries over ADInformation, one per object class in user, group,
        /// computer order, and returns their results in a list. LIKE '%&lt;dn&gt;' matches every
        /// stored distinguished name ending in the OU's own name, which covers objects at any depth
        /// below it, and the != test removes the OU itself. Single quotes are doubled so that an OU
        /// name containing an apostrophe stays inside the SQL literal.
        /// </summary>
        private List<int> EnumerateOUInformation(DataBaseTables objDBTable, string oUCounter)
        {
            string[] ObjectclassValues = { "user", "group", "computer" };
            List<int> CountValues = new List<int>();

            try
            {
                string EscapedOU = (oUCounter ?? string.Empty).Replace("'", "''");
                List<string> QueryasaList = new List<string>();
                foreach (string ObjectValue in ObjectclassValues)
                {
                    QueryasaList.Add("Select Count([distinguishedName]) from [ADInformation] where [distinguishedName] Like '%" + EscapedOU + "' and [distinguishedname] != '" + EscapedOU + "' and [objectclass] = '" + ObjectValue + "'");
                }

                // ExecuteListQuery fills CountValues from the query list, and the values are taken
                // to follow the order of QueryasaList.
                objDBTable.ExecuteListQuery(DBName, QueryasaList, ref CountValues);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "EnumerateOUInformation", ex.Message);
            }
            // After an exception the list may be empty or partial, and callers index it by
            // category position.
            return CountValues;
        }

        #endregion

        /// <summary>
        /// Drops TableName if present and creates it again from SourceTable's column captions.
        /// whencreated, lastlogon and whenchanged become DateTime, and all other columns text. For
        /// columns name and whencreated the query is Create Table [T] ([name]
        /// nvarchar,[whencreated] DateTime). The text type is nvarchar for the Application_Database
        /// type and nvarchar(max) otherwise.
        /// </summary>
        public void CreateTableUsingDatatable(DataTable SourceTable, string TableName)
        {
            try
            {
                DataBaseTables DBTables = new DataBaseTables();
                if (DBTables.CheckTableExists(DBName, TableName))
                {
                    // The drop lets the new column set replace any set left by an earlier run.
                    DBTables.deleteTable(DBName, TableName);
                }
                StringBuilder HeaderDetails = new StringBuilder();

                string Query = string.Empty;

                string Data_columns;

                if (DBTables.CheckDBType() == "Application_Database")
                {
                    for (int iCounter = 0; SourceTable.Columns.Count > iCounter; iCounter++)
                    {
                        if (SourceTable.Columns[iCounter].Caption.ToString().ToLower() == "whencreated" || SourceTable.Columns[iCounter].Caption.ToString().ToLower() == "lastlogon" || SourceTable.Columns[iCounter].Caption.ToString().ToLower() == "whenchanged")
                        {
                            HeaderDetails.Append("[" + SourceTable.Columns[iCounter].Caption + "] DateTime,");
                        }
                        else
                        {
                            HeaderDetails.Append("[" + SourceTable.Columns[iCounter].Caption + "] nvarchar,");
                        }
                    }
                }
                else
                {
                    for (int iCounter = 0; SourceTable.Columns.Count > iCounter; iCounter++)
                    {
                        if (SourceTable.Columns[iCounter].Caption.ToString().ToLower() == "whencreated" || SourceTable.Columns[iCounter].Caption.ToString().ToLower() == "lastlogon" || SourceTable.Columns[iCounter].Caption.ToString().ToLower() == "whenchanged")
                        {
                            HeaderDetails.Append("[" + SourceTable.Columns[iCounter].Caption + "] DateTime,");
                        }
                        else
                        {
                            HeaderDetails.Append("[" + SourceTable.Columns[iCounter].Caption + "] nvarchar(max),");
                        }
                    }
                }
                // TrimEnd removes the comma after the last column; with no columns, the statement
                // ends in empty parentheses.
                Data_columns = HeaderDetails.ToString().TrimEnd(',');
                Query = "Create Table [" + TableName + "] (" + Data_columns + ")";
                // Only creates the table; callers fill it separately, as CollectADSummaryReport
                // does with UpdateDatatable.
                DBTables.ExecuteQuery(DBName, Query);


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CreateTableUsingDatatable", ex.Message);
            }
        }

        /// <summary>
        /// Builds the mailbox-to-group report. It loads the stored distribution groups and mailbox
        /// users and maps each group name to the names of its managers. It then passes both, with
        /// the loaded report table, to CollectManagerforEveryUser. Each ManagedBy entry is split on
        /// '/' and only the last segment kept, so an entry a/b/c yields c. This is the same
        /// reduction GetMailboxProperty applies to each user's Manager.
        /// </summary>
        public void Collect_List_of_Mailbox_can_be_Moved_to_Distribution_Group(string MailboxUserstableName, string DistributionGroupTablename, string ResultedTableName)
        {
            DataTable DistributionGroupTables = new DataTable();
            DataTable MailboxUsersTables = new DataTable();
            DataTable ResultTable = new DataTable();
            Dictionary<string, List<string>> GroupsandManagers = new Dictionary<string, List<string>>();
            List<string> Managers = new List<string>();
            DataBaseTables objDBTables = new DataBaseTables();
            // Both loads run before the try, so a failure here propagates to CollectReport's
            // handler.
            objDBTables.GetResultedTable(DBName, "Select * from [" + DistributionGroupTablename + "]", ref DistributionGroupTables);
            objDBTables.GetResultedTable(DBName, "Select * from [" + MailboxUserstableName + "]", ref MailboxUsersTables);
            try
            {
                if (DistributionGroupTables.Rows.Count > 0)
                {
                    for (int iCounter = 0; DistributionGroupTables.Rows.Count > iCounter; iCounter++)
                    {
                        if (IsCancelled)
                        {
                            return;
                        }
                        Managers = new List<string>();
                        // A group without ManagedBy maps to an empty list and can match no user.
                        if (Information.IsDBNull(DistributionGroupTables.Rows[iCounter]["ManagedBy"]))
                        {
                            // Dictionary.Add throws on a repeated group name; the catch then logs
                            // the error and the report is not built.
                            GroupsandManagers.Add(DistributionGroupTables.Rows[iCounter]["Name"].ToString(), Managers);
                        }
                        else
                        {
                            // The "||" separator is the one ConnectionPowershell uses when it
                            // flattens the ManagedBy list.
                            string[] ManagerDetails = DistributionGroupTables.Rows[iCounter]["ManagedBy"].ToString().Split(new string[] { "||" }, StringSplitOptions.None);
                            int ManagersCount = 0;
                            foreach (string ManagerOf in ManagerDetails)
                            {
                                string[] ManagerDetail = ManagerOf.Split('/');
                                ManagersCount = ManagerDetail.Count();
                                string ManagerName = ManagerDetail[ManagersCount - 1];
                                Managers.Add(ManagerName);
                            }
                            GroupsandManagers.Add(DistributionGroupTables.Rows[iCounter]["Name"].ToString(), Managers);
                        }
                    }
                }
                DataBaseTables objDBtables1 = new DataBaseTables();
                // The report table is loaded here and passed on; CollectManagerforEveryUser fills
                // and stores it.
                objDBtables1.GetResultedTable(DBName, "Select * from " + ReportName.ToString(), ref ResultTable);
                CollectManagerforEveryUser(MailboxUsersTables, GroupsandManagers, ref ResultTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "Collect_List_of_Mailbox_can_be_Moved_to_Distribution_Group", ex.Message);
            }
        }



        /// <summary>
        /// For every group and every mailbox row, adds a result row when the mailbox's Manager text
        /// is in the group's manager list, so a user appears once for each matching group. Matching
        /// uses List.Contains, an exact, case-sensitive string comparison. Rows are written at
        /// iEachRow starting from 0, which requires the report table to be loaded without rows.
        /// They are stored in the finally block even after a cancel.
        /// </summary>
        public void CollectManagerforEveryUser(DataTable ListofMailboxTable, Dictionary<string, List<string>> ListofGroupsandManagers, ref DataTable ResultedTable)
        {
            try
            {
                int iCounter = 0;
                int iEachRow = 0;
                if (ListofGroupsandManagers.Count > 0)
                {
                    if (!IsSchedule)
                    {
                        // For this phase, the bar's total becomes the number of groups.
                        objStatusUpdater.TotalItemsCount = ListofGroupsandManagers.Count;
                    }
                    foreach (KeyValuePair<string, List<string>> GroupandManager in ListofGroupsandManagers)
                    {
                        iCounter = iCounter + 1;
                        if (IsCancelled)
                        {
                            return;
                        }
                        if (!IsSchedule)
                        {
                            objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting information for " + GroupandManager.Key, iCounter);
                        }

                        // The mailbox table is scanned in full for each group, so the work is the
                        // number of groups times the number of mailboxes.
                        for (int iLooper = 0; ListofMailboxTable.Rows.Count > iLooper; iLooper++)
                        {
                            // Users without a Manager value never match.
                            if (!Information.IsDBNull(ListofMailboxTable.Rows[iLooper]["Manager"]))
                            {
                                if (GroupandManager.Value.Contains(ListofMailboxTable.Rows[iLooper]["Manager"].ToString()))
                                {
                                    ResultedTable.Rows.Add();
                                    ResultedTable.Rows[iEachRow]["Distribution Group Name"] = GroupandManager.Key;
                                    ResultedTable.Rows[iEachRow]["User That Can be Moved to the Distribution Group"] = ListofMailboxTable.Rows[iLooper]["DisplayName"].ToString();
                                    ResultedTable.Rows[iEachRow]["User Principal Name"] = ListofMailboxTable.Rows[iLooper]["UserPrincipalName"].ToString();
                                    ResultedTable.Rows[iEachRow]["Title"] = ListofMailboxTable.Rows[iLooper]["Title"].ToString();
                                    // These fields are read by the Get-User property names that
                                    // became columns in GetMailboxProperty. An absent column
                                    // throws and ends the loop through the catch.
                                    ResultedTable.Rows[iEachRow]["Account Disabled"] = ListofMailboxTable.Rows[iLooper]["AccountDisabled"].ToString();
                                    ResultedTable.Rows[iEachRow]["Company"] = ListofMailboxTable.Rows[iLooper]["Company"].ToString();
                                    ResultedTable.Rows[iEachRow]["Department"] = ListofMailboxTable.Rows[iLooper]["Department"].ToString();
                                    ResultedTable.Rows[iEachRow]["First Name"] = ListofMailboxTable.Rows[iLooper]["FirstName"].ToString();
                                    ResultedTable.Rows[iEachRow]["Last Name"] = ListofMailboxTable.Rows[iLooper]["LastName"].ToString();

                                    // Reason names the manager text that the user and the group
                                    // share.
                                    ResultedTable.Rows[iEachRow]["Reason"] = "This Group is managed by " + ListofMailboxTable.Rows[iLooper]["Manager"].ToString();
                                    iEachRow = iEachRow + 1;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectManagerforEveryUser", ex.Message);
            }
            finally
            {
                if (ResultedTable != null && ResultedTable.Rows.Count > 0)
                {
                    DataBaseTables objDBTables = new DataBaseTables();
                    objDBTables.UpdateDatatable(ResultedTable, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString());
                }
            }
        }

        /// <summary>
        /// Runs Get-DistributionGroup on the Exchange server and returns the last non-empty result
        /// table through ResourceTable. Returns false when nothing came back.
        /// </summary>
        private bool ListofDistributionGrouptoManager(string ExchangeServer, string ExchangeUser, string ExchangePassword, ref DataTable ResourceTable)
        {
            bool isResult = false;
            try
            {
                // Resets the shared list to a single empty table, which ConnectionPowershell fills
                // at index 0.
                ResultedMultipleDataTable = new List<DataTable>();
                DataTable FirstTable = new DataTable();
                ResultedMultipleDataTable.Add(FirstTable);
                List<PowerShell> cmdLets = new List<PowerShell>();
                // -Resultsize unlimited asks the cmdlet for every group rather than its default
                // limit.
                cmdLets.Add(PowerShell.Create().AddCommand("Get-DistributionGroup").AddParameter("-Resultsize", "unlimited"));
                ConnectionPowershell(ExchangeServer, ExchangeUser, ExchangePassword, cmdLets, ref ResultedMultipleDataTable);
                if (ResultedMultipleDataTable != null && ResultedMultipleDataTable.Count > 0)
                {
                    for (int iTablesCounter = 0; ResultedMultipleDataTable.Count > iTablesCounter; iTablesCounter++)
                    {
                        // When several tables have rows the last one is kept; with the single
                        // table used here, that is table 0.
                        if (ResultedMultipleDataTable[iTablesCounter].Rows.Count > 0)
                        {
                            ResourceTable = ResultedMultipleDataTable[iTablesCounter];
                            isResult = true;
                        }
                    }
                }
                cmdLets.Clear();
                cmdLets = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofMailbox", ex.Message);
            }
            return isResult;
        }




        /// <summary>
        /// Opens a remote PowerShell runspace on the Exchange endpoint, runs each queued command in
        /// turn, and turns its output objects into rows. Every property name seen across the output
        /// becomes a column, and each object becomes a row. Errors at any level are logged, and
        /// rows already added remain. When AdditionalValues is given, a UniqueDisplayName column is
        /// added holding the value at the same index as the command.
        /// </summary>
        public void ConnectionPowershell(string strExServerName, string strExUserName, string strExPassword, List<PowerShell> cmdLet, ref List<DataTable> ResultedTableValue, List<string> AdditionalValues = null)
        {
            try
            {
                List<string> PropertyNames = new List<string>();
                Runspace MyRunSpace = null;
                PSDataCollection<PSObject> _outputCollection = new PSDataCollection<PSObject>();
                // The password is copied character by character into a SecureString, the form
                // PSCredential takes.
                SecureString spwd = new SecureString();
                foreach (char c in strExPassword)
                {
                    spwd.AppendChar(c);
                }

                PSCredential credObject = null;

                string ConnectionURI;
                string schemaURI;
                // serializationLevel=Full is passed in the query string of the connection URI, and
                // the schema URI selects the Exchange configuration on the endpoint.
                ConnectionURI = "http://" + strExServerName + "/powershell?serializationLevel=Full";
                schemaURI = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                credObject = new PSCredential(strExUserName, spwd);
                // The runspace is created with the WSMan connection info but is not opened until
                // below.
                MyRunSpace = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(ConnectionURI), schemaURI, credObject));
                try
                {
                    MyRunSpace.Open();
                    try
                    {
                        try
                        {
                            int iLoopCounter = 0;
                            int iRowCounter = 0;
                            // Each command is bound to the shared runspace and run with
                            // BeginInvoke, followed at once by EndInvoke, which waits for it to
                            // finish. Commands therefore run one after another.
                            for (int iUserCount = 0; cmdLet.Count > iUserCount; iUserCount++)
                            {
                                if (cmdLet != null)
                                {
                                    cmdLet[iUserCount].Runspace = MyRunSpace;
                                }
                                else
                                {
                                    return;
                                }
                                IAsyncResult asyncResult = cmdLet[iUserCount].BeginInvoke();
                                _outputCollection = cmdLet[iUserCount].EndInvoke(asyncResult);
                                // The first pass over the output collects the union of property
                                // names, so an object lacking a property still gets that column,
                                // with an empty cell.
                                foreach (PSObject outputItem in _outputCollection)
                                {
                                    PSMemberInfoCollection<PSPropertyInfo> Values = outputItem.Properties;
                                    // The extra column name is queued only when AdditionalValues
                                    // is non-empty and the object has at least one property.
                                    if (AdditionalValues != null && AdditionalValues.Count > 0 && Values.Count() > 0)
                                    {
                                        PropertyNames.Add("UniqueDisplayName");
                                    }

                                    foreach (PSPropertyInfo PSM in Values)
                                    {
                                        if (!PropertyNames.Contains(PSM.Name))
                                        {
                                            PropertyNames.Add(PSM.Name);
                                        }
                                    }
                                }
                                // Columns are added only if absent, so repeated names, including
                                // UniqueDisplayName queued once per object, create one column
                                // each.
                                foreach (string values in PropertyNames)
                                {
                                    if (!ResultedTableValue[iLoopCounter].Columns.Contains(values))
                                    {
                                        ResultedTableValue[iLoopCounter].Columns.Add(values);
                                    }
                                }

                                foreach (PSObject outputItem in _outputCollection)
                                {
                                    // A new empty row is appended and addressed by iRowCounter,
                                    // which counts the rows added to this table.
                                    ResultedTableValue[iLoopCounter].Rows.Add();
                                    if (AdditionalValues != null && AdditionalValues.Count > 0)
                                    {
                                        // The value comes from AdditionalValues at the command's
                                        // index, so that list must be at least as long as the
                                        // command list.
                                        ResultedTableValue[iLoopCounter].Rows[iRowCounter]["UniqueDisplayName"] = AdditionalValues[iUserCount];
                                    }
                                    for (int i = 0; ResultedTableValue[iLoopCounter].Columns.Count > i; i++)
                                    {
                                        if (!(ResultedTableValue[iLoopCounter].Columns[i].Caption == "UniqueDisplayName"))
                                        {
                                            // ManagedBy arrives wrapped in a PSObject. Its items
                                            // are joined with "||" and the trailing separator is
                                            // cut: two managers A and B give "A||B||" and then
                                            // "A||B". A base object that is not IEnumerable gives
                                            // an empty string.
                                            if (ResultedTableValue[iLoopCounter].Columns[i].Caption == "ManagedBy")
                                            {
                                                PSObject managedBy = (outputItem.Properties[ResultedTableValue[iLoopCounter].Columns[i].Caption].Value as PSObject);
                                                StringBuilder builder = new StringBuilder();
                                                string managedByList = string.Empty;

                                                object obj = managedBy.BaseObject;

                                                if (obj is IEnumerable)
                                                {
                                                    IEnumerator listEnumerator = ((IEnumerable)obj).GetEnumerator();

                                                    while (listEnumerator.MoveNext())
                                                        builder.Append(listEnumerator.Current.ToString() + "||");
                                                }
                                                managedByList = builder.ToString();
                                                if (managedByList.Length >= 2)
                                                {
                                                    managedByList = managedByList.Substring(0, managedByList.Length - 2);
                                                }
                                                ResultedTableValue[iLoopCounter].Rows[iRowCounter][i] = managedByList;
                                            }
                                            else
                                            {
                                                // Other properties are copied as their value objects
                                                // into the columns created above by name.
                                                ResultedTableValue[iLoopCounter].Rows[iRowCounter][i] = outputItem.Properties[ResultedTableValue[iLoopCounter].Columns[i].Caption].Value;
                                            }
                                        }
                                    }
                                    iRowCounter++;
                                }
                                // This test reads the class field, not the parameter. Every caller
                                // passes that field holding one table, so the indexes stay at 0
                                // and rows from later commands continue in the same table. With
                                // more tables, each command moves on to the next table and
                                // restarts its columns and rows.
                                if (ResultedMultipleDataTable.Count != 1)
                                {
                                    PropertyNames = new List<string>();
                                    iRowCounter = 0;
                                    iLoopCounter = iLoopCounter + 1;
                                }
                            }
                        }
                        catch (System.Management.Automation.RemoteException remoteException)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ConnectionPowershell", remoteException.Message);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ConnectionPowershell", ex.Message);
                        }
                    }
                    finally
                    {
                        // Runs for every outcome once Open has succeeded, closing and disposing
                        // the runspace.
                        PropertyNames = null;
                        MyRunSpace.Close();
                        MyRunSpace.Dispose();
                        credObject = null;
                    }
                }
                catch (System.Management.Automation.Runspaces.PSSnapInException psSnapException)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ConnectionPowershell", psSnapException.Message);
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException psexception)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ConnectionPowershell", psexception.Message);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ConnectionPowershell", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ConnectionPowershell", ex.Message);
            }
        }

        #region Desktop Inventory
        /// <summary>
        /// Desktop inventory. Lists domain computers that have an OS, queries each one over WMI
        /// with the Exchange account, and stores name/label/value rows in the report table.
        /// </summary>
        public void Get_DesktopInventory()
        {
            if (!IsSchedule)
            {
                objStatusUpdater.TotalItemsCount = 4;
            }
            List<string> ListofComputers = new List<string>();
            GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);
            if (!IsSchedule)
            {
                objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting the list of machines available in the Domain", 1);
            }
            CollectAllMachinesfromtheDomain(SelectedDirectoryServer, SelectedDirectoryUserName, SelectedDirectoryPassword, ref ListofComputers);
            if (!IsSchedule)
            {
                objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Desktop Details", 2);
            }
            // The WMI logon uses the Exchange account, as CollectClientSummaryReport does.
            string ComputersUserName = SelectedExchangeUserName;
            string ComputersPassword = SelectedExchangePassword;
            DataTable ListofTablesValues = new DataTable();
            // The last argument is the fixed progress step shown for every computer.
            DesktopInventory_CollectListofDesktopDetails(ListofComputers, ComputersUserName, ComputersPassword, ref ListofTablesValues, 2);
            if (!IsSchedule)
            {
                objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting the list of machines available in the Domain", 3);
            }
            // Stored even after a cancel, as long as some rows were gathered.
            if (ListofTablesValues != null && ListofTablesValues.Rows.Count > 0)
            {
                DataBaseTables objDBTables = new DataBaseTables();
                objDBTables.UpdateDatatable(ListofTablesValues, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString());
            }

        }


        /// <summary>
        /// For each computer, connects to root\cimv2 and writes five rows describing the operating
        /// system, then three rows per installed product. All rows are (Name, Column, Value)
        /// triples keyed by the computer name. itableRowsCount runs on across computers and indexes
        /// rows directly, so it requires the table to hold only rows added here.
        /// </summary>
        public void DesktopInventory_CollectListofDesktopDetails(List<string> ListofComputer, string UserName, string Password, ref DataTable ListofProductsInstalled, int CountValues)
        {
            if (ListofComputer.Count > 0)
            {
                int itableRowsCount = 0;
                foreach (string Computers in ListofComputer)
                {
                    // Cancel is checked for each computer and each product. A return leaves the
                    // rows added so far in the table, and the caller stores them.
                    if (IsCancelled)
                    {
                        return;
                    }
                    if (!IsSchedule)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Desktop Details", CountValues);
                    }
                    string ComputerName = Computers;
                    ManagementScope _remoteScope1 = null;
                    ObjectQuery _remoteQuery1 = null;
                    // The OS query is prepared before connecting; the product query replaces it
                    // later on the same scope.
                    _remoteQuery1 = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                    try
                    {
                        ConnectionOptions oConn = new ConnectionOptions();
                        oConn.Authentication = AuthenticationLevel.Default;
                        oConn.Impersonation = ImpersonationLevel.Impersonate;
                        oConn.EnablePrivileges = true;
                        oConn.Username = UserName;
                        oConn.Password = Password;
                        _remoteScope1 = new ManagementScope(string.Format(@"\\{0}\root\cimv2", ComputerName), oConn);
                        _remoteScope1.Connect();
                        if (!IsSchedule)
                        {
                            objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Operating System Details", CountValues);
                        }
                        DataBaseTables objDBTable = new DataBaseTables();
                        // Reloaded for every computer into the same ref table, before any rows for
                        // this computer are added.
                        objDBTable.GetResultedTable(DBName, "Select * from " + ReportName, ref ListofProductsInstalled);
                        try
                        {
                            using (ManagementObjectSearcher _remoteSearcher1 = new ManagementObjectSearcher(_remoteScope1, _remoteQuery1))
                            {
                                foreach (ManagementObject obj in _remoteSearcher1.Get())
                                {
                                    // Five rows per OS object: caption, version, users with stored
                                    // state, licensed users, and architecture.
                                    ListofProductsInstalled.Rows.Add();
                                    ListofProductsInstalled.Rows[itableRowsCount]["Name"] = Computers;
                                    ListofProductsInstalled.Rows[itableRowsCount]["Column"] = "Server Name";
                                    ListofProductsInstalled.Rows[itableRowsCount]["Value"] = obj.Properties["Caption"].Value;
                                    itableRowsCount = itableRowsCount + 1;
                                    ListofProductsInstalled.Rows.Add();
                                    ListofProductsInstalled.Rows[itableRowsCount]["Name"] = Computers;
                                    ListofProductsInstalled.Rows[itableRowsCount]["Column"] = "Version";
                                    ListofProductsInstalled.Rows[itableRowsCount]["Value"] = obj.Properties["Version"].Value;
                                    itableRowsCount = itableRowsCount + 1;
                                    ListofProductsInstalled.Rows.Add();
                                    ListofProductsInstalled.Rows[itableRowsCount]["Name"] = Computers;
                                    ListofProductsInstalled.Rows[itableRowsCount]["Column"] = "Number of Users for which the operating system" + "\n" + "is currently storing state information";
                                    ListofProductsInstalled.Rows[itableRowsCount]["Value"] = obj.Properties["NumberOfUsers"].Value;
                                    itableRowsCount = itableRowsCount + 1;
                                    ListofProductsInstalled.Rows.Add();
                                    ListofProductsInstalled.Rows[itableRowsCount]["Name"] = Computers;
                                    ListofProductsInstalled.Rows[itableRowsCount]["Column"] = "Number of Licensed Users for the operating system";
                                    // A licensed-user count of "0" is shown as 'Unlimited'; any
                                    // other value, including null, is copied as it is.
                                    if (obj.Properties["NumberOfLicensedUsers"].Value != null && obj.Properties["NumberOfLicensedUsers"].Value.ToString() == "0")
                                    {
                                        ListofProductsInstalled.Rows[itableRowsCount]["Value"] = "Unlimited";
                                    }
                                    else
                                    {
                                        ListofProductsInstalled.Rows[itableRowsCount]["Value"] = obj.Properties["NumberOfLicensedUsers"].Value;
                                    }
                                    itableRowsCount = itableRowsCount + 1;
                                    ListofProductsInstalled.Rows.Add();
                                    ListofProductsInstalled.Rows[itableRowsCount]["Name"] = Computers;
                                    ListofProductsInstalled.Rows[itableRowsCount]["Column"] = "OS Architecture";
                                    ListofProductsInstalled.Rows[itableRowsCount]["Value"] = obj.Properties["OSArchitecture"].Value;
                                    itableRowsCount = itableRowsCount + 1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofDesktopDetails-Win32_OperatingSystem", ex.Message);
                        }
                        try
                        {
                            if (!IsSchedule)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Product Details", CountValues);
                            }
                            // Win32_Product goes through the same scope. An error here is logged,
                            // and only the product rows for this computer are lost.
                            _remoteQuery1 = new ObjectQuery("SELECT * FROM Win32_Product");
                            using (ManagementObjectSearcher _remoteSearcher1 = new ManagementObjectSearcher(_remoteScope1, _remoteQuery1))
                            {
                                foreach (ManagementObject obj in _remoteSearcher1.Get())
                                {
                                    if (!IsSchedule)
                                    {
                                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, "Collecting Product Details", CountValues);
                                    }
                                    if (IsCancelled)
                                    {
                                        return;
                                    }
                                    // Products with no caption, or whose caption contains
                                    // 'Language', produce no rows.
                                    if (obj.Properties["Caption"].Value != null && !(obj.Properties["Caption"].Value.ToString().Contains("Language")))
                                    {
                                        ListofProductsInstalled.Rows.Add();
                                        ListofProductsInstalled.Rows[itableRowsCount]["Name"] = Computers;
                                        // The label and the value of the product name row begin
                                        // with a newline; the Version and Vendor rows do not.
                                        ListofProductsInstalled.Rows[itableRowsCount]["Column"] = "\n" + " Product Name";
                                        ListofProductsInstalled.Rows[itableRowsCount]["Value"] = "\n" + obj.Properties["Caption"].Value;
                                        itableRowsCount = itableRowsCount + 1;
                                        ListofProductsInstalled.Rows.Add();
                                        ListofProductsInstalled.Rows[itableRowsCount]["Name"] = Computers;
                                        ListofProductsInstalled.Rows[itableRowsCount]["Column"] = "Version";
                                        ListofProductsInstalled.Rows[itableRowsCount]["Value"] = obj.Properties["Version"].Value;
                                        itableRowsCount = itableRowsCount + 1;
                                        ListofProductsInstalled.Rows.Add();
                                        ListofProductsInstalled.Rows[itableRowsCount]["Name"] = Computers;
                                        ListofProductsInstalled.Rows[itableRowsCount]["Column"] = "Vendor";
                                        ListofProductsInstalled.Rows[itableRowsCount]["Value"] = obj.Properties["Vendor"].Value;
                                        itableRowsCount = itableRowsCount + 1;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofDesktopDetails", ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofDesktopDetails-Connection", ex.Message);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns true when the system default proxy has a non-empty address. Any exception,
        /// including one from reading an absent Address, returns false.
        /// </summary>
        public static bool getproxy()
        {
            bool b = false;
            try
            {
                string url = System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri;
                if (url != string.Empty)
                {
                    b = true;
                }
                return b;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets all mailboxes and keeps their WindowsEmailAddress values in lower case. It then
        /// fetches all users and stores into TableName only those whose address is in that list.
        /// Returns true only when at least one user row was stored.
        /// </summary>
        public bool CollectLisofMailboxandProperties(string TableName)
        {
            bool isResultCame = false;

            try
            {
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);
                DataTable ListofMailboxesTamp = new DataTable();
                List<string> ListofExchangeUsers = new List<string>();
                // If the mailbox query returns nothing, the list stays empty and no user can
                // match.
                if (ListofMailboxes(SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, ref ListofMailboxesTamp))
                {
                    for (int iCounter = 0; ListofMailboxesTamp.Rows.Count > iCounter; iCounter++)
                    {
                        // Lower-cased here and again in GetMailboxProperty, so the match ignores
                        // case.
                        ListofExchangeUsers.Add(ListofMailboxesTamp.Rows[iCounter]["WindowsEmailAddress"].ToString().ToLower());
                    }
                }
                DataTable ResourceTable = new DataTable();
                if (GetMailboxProperty(ListofExchangeUsers, SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, ref ResourceTable))
                {
                    if (ResourceTable != null && ResourceTable.Rows.Count > 0)
                    {
                        // Recreates TableName and stores the filtered users, which the matching
                        // step later reads back by that name.
                        CreateandStoreTable(TableName, ResourceTable);
                        isResultCame = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectLisofMailboxandProperties", ex.Message);
                isResultCame = false;
            }
            return isResultCame;
        }

        /// <summary>
        /// Runs Get-User, copies the output's columns into ResourceTable, and adds a row for each
        /// user whose lower-cased WindowsEmailAddress is in ListofMailboxUsers. Manager values are
        /// cut to the text after the last '/', so a/b/c becomes c. Returns true when any output
        /// table had rows, even if none matched.
        /// </summary>
        public bool GetMailboxProperty(List<string> ListofMailboxUsers, string ExchangeServer, string ExchangeUser, string ExchangePassword, ref DataTable ResourceTable)
        {
            bool isResult = false;
            try
            {
                ResultedMultipleDataTable = new List<DataTable>();
                DataTable FirstTable = new DataTable();
                ResultedMultipleDataTable.Add(FirstTable);
                List<PowerShell> cmdLets = new List<PowerShell>();
                cmdLets.Add(PowerShell.Create().AddCommand("Get-user").AddParameter("-Resultsize", "unlimited"));
                ConnectionPowershell(ExchangeServer, ExchangeUser, ExchangePassword, cmdLets, ref ResultedMultipleDataTable);
                if (ExchangeMailboxes != null && ResultedMultipleDataTable.Count > 0)
                {
                    for (int iTablesCounter = 0; ResultedMultipleDataTable.Count > iTablesCounter; iTablesCounter++)
                    {
                        if (ResultedMultipleDataTable[iTablesCounter].Rows.Count > 0)
                        {
                            for (int iColumncounter = 0; ResultedMultipleDataTable[iTablesCounter].Columns.Count > iColumncounter; iColumncounter++)
                            {
                                // Columns are added by caption without an existence check, so
                                // ResourceTable must arrive without those columns.
                                ResourceTable.Columns.Add(ResultedMultipleDataTable[iTablesCounter].Columns[iColumncounter].Caption);
                            }
                            int iEachRow = 0;
                            for (int iLooper = 0; ResultedMultipleDataTable[iTablesCounter].Rows.Count > iLooper; iLooper++)
                            {
                                // Users with no WindowsEmailAddress are skipped before the lookup.
                                if (!Information.IsDBNull(ResultedMultipleDataTable[iTablesCounter].Rows[iLooper]["WindowsEmailAddress"]) && ListofMailboxUsers.Contains(ResultedMultipleDataTable[iTablesCounter].Rows[iLooper]["WindowsEmailAddress"].ToString().ToLower()))
                                {
                                    ResourceTable.Rows.Add();
                                    for (int iNumberRows = 0; ResultedMultipleDataTable[iTablesCounter].Columns.Count > iNumberRows; iNumberRows++)
                                    {
                                        if (ResultedMultipleDataTable[iTablesCounter].Columns[iNumberRows].Caption == "Manager")
                                        {
                                            // A DBNull manager leaves the cell empty.
                                            if (!Information.IsDBNull(ResultedMultipleDataTable[iTablesCounter].Rows[iLooper][ResultedMultipleDataTable[iTablesCounter].Columns[iNumberRows].Caption]))
                                            {
                                                string Values = null;
                                                Values = ResultedMultipleDataTable[iTablesCounter].Rows[iLooper][ResultedMultipleDataTable[iTablesCounter].Columns[iNumberRows].Caption].ToString();
                                                string[] FilterLastValue = Values.Split('/');
                                                Values = FilterLastValue[FilterLastValue.Length - 1];
                                                ResourceTable.Rows[iEachRow][ResultedMultipleDataTable[iTablesCounter].Columns[iNumberRows].Caption] = Values;
                                            }
                                        }
                                        else
                                        {
                                            ResourceTable.Rows[iEachRow][ResultedMultipleDataTable[iTablesCounter].Columns[iNumberRows].Caption] = ResultedMultipleDataTable[iTablesCounter].Rows[iLooper][ResultedMultipleDataTable[iTablesCounter].Columns[iNumberRows].Caption];
                                        }
                                    }
                                    // iEachRow counts the rows added, which differs from iLooper
                                    // because non-matching users are skipped.
                                    iEachRow = iEachRow + 1;
                                }
                            }
                            isResult = true;
                        }
                    }
                }
                cmdLets.Clear();
                cmdLets = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "getListofItemsfromPSobject", ex.Message);
            }
            return isResult;
        }

        /// <summary>
        /// Runs Get-Mailbox and returns the last non-empty table through ListofMailboxesValues;
        /// returns false when no table had rows.
        /// </summary>
        private bool ListofMailboxes(string strExServerName, string strExUserName, string strExPassword, ref DataTable ListofMailboxesValues)
        {
            bool isResult = false;
            try
            {
                ResultedMultipleDataTable = new List<DataTable>();
                DataTable FirstTable = new DataTable();
                ResultedMultipleDataTable.Add(FirstTable);
                List<PowerShell> cmdLets = new List<PowerShell>();
                cmdLets.Add(PowerShell.Create().AddCommand("Get-Mailbox").AddParameter("-Resultsize", "unlimited"));
                ConnectionPowershell(strExServerName, strExUserName, strExPassword, cmdLets, ref ResultedMultipleDataTable);
                if (ExchangeMailboxes != null && ResultedMultipleDataTable.Count > 0)
                {
                    for (int iTablesCounter = 0; ResultedMultipleDataTable.Count > iTablesCounter; iTablesCounter++)
                    {
                        if (ResultedMultipleDataTable[iTablesCounter].Rows.Count > 0)
                        {
                            ListofMailboxesValues = ResultedMultipleDataTable[iTablesCounter];
                            isResult = true;
                        }
                    }
                }
                cmdLets.Clear();
                cmdLets = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectListofMailbox", ex.Message);
            }
            return isResult;
        }

        /// <summary>
        /// Resolves server details, fetches distribution groups, and stores them into a freshly
        /// recreated TableName. Returns true only when rows were stored.
        /// </summary>
        public bool ListofDistributionGroup(string TableName)
        {
            bool isResultCame = false;
            try
            {
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);
                DataTable ListofDistributionGroupTable = new DataTable();
                if (ListofDistributionGrouptoManager(SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, ref ListofDistributionGroupTable))
                {
                    if (ListofDistributionGroupTable != null && ListofDistributionGroupTable.Rows.Count > 0)
                    {
                        CreateandStoreTable(TableName, ListofDistributionGroupTable);
                        isResultCame = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "Mailbox_Size_Reports", ex.Message);
            }
            return isResultCame;
        }

        /// <summary>
        /// Drops TableName if it exists, recreates it with one text column per ResultedTable
        /// column, and writes all rows. A null or empty table does nothing, so an older table of
        /// that name is kept.
        /// </summary>
        public void CreateandStoreTable(string TableName, DataTable ResultedTable)
        {
            try
            {
                StringBuilder HeaderColumns = new StringBuilder();
                if (ResultedTable != null && ResultedTable.Rows.Count > 0)
                {
                    string Query = string.Empty;
                    string strValues = string.Empty;
                    DataBaseTables objDBTable = new DataBaseTables();
                    strValues = objDBTable.CheckDBType();
                    if (strValues == "Application_Database")
                    {
                        foreach (DataColumn Column in ResultedTable.Columns)
                        {
                            // A DataColumn renders as its name, so the DDL takes the column names
                            // exactly as they came from PowerShell.
                            HeaderColumns.Append("[" + Column + "] nvarchar,");
                        }
                    }
                    else
                    {
                        foreach (DataColumn Column in ResultedTable.Columns)
                        {
                            HeaderColumns.Append("[" + Column + "] nvarchar(max),");
                        }
                    }
                    strValues = HeaderColumns.ToString();
                    strValues = strValues.TrimEnd(',');
                    Query = "create table [" + TableName + "] (" + strValues + ")";
                    // The existence check and the drop come after the CREATE text is built but
                    // before it runs.
                    if (objDBTable.CheckTableExists(DBName, TableName))
                    {
                        objDBTable.deleteTable(DBName, TableName.ToString());
                    }
                    // The rows are written to the table just created under the same name.
                    objDBTable.ExecuteQuery(DBName, Query);
                    objDBTable.UpdateDatatable(ResultedTable, TableName.ToString(), DBName, "Select * from " + TableName.ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CreateandStoreTable", ex.Message);
            }
        }
        #region "Active $Directory"
        /// <summary>
        /// Binds to the server's RootDSE with the given account and reads one naming-context
        /// attribute, such as defaultNamingContext, into the ref string. On failure the string is
        /// null and the result is false.
        /// </summary>
        public bool GetNamingContextDistinguishedName(string strServerName, string strUserName, string strPassword, string strNamingContextName, ref string strNamingContextDistinguishedName)
        {
            bool isResult = false;
            ActiveDs.IADs objIADs = null;
            string strADsPath = null;
            bool blnStatus = false;
            try
            {
                blnStatus = false;
                strNamingContextDistinguishedName = null;
                // RootDSE is the server's root entry that publishes its naming contexts.
                strADsPath = "LDAP://" + strServerName + "/RootDSE";
                if (ADsOpenObjectEx(strADsPath, strUserName, strPassword, ref objIADs))
                {
                    strNamingContextDistinguishedName = objIADs.Get(strNamingContextName);
                    blnStatus = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "GetNamingContextDistinguishedName", ex.Message);
                blnStatus = false;
                strNamingContextDistinguishedName = null;
            }
            finally
            {
                isResult = blnStatus;
            }
            return isResult;
        }


        /// <summary>
        /// Gets the ADSI LDAP provider object and opens the path with explicit credentials. Returns
        /// false and leaves objIADs null when either step throws.
        /// </summary>
        public bool ADsOpenObjectEx(string strAdsPath, string strUserName, string strPassword, ref ActiveDs.IADs objIADs)
        {
            bool isResult = false;

            objIADs = null;
            ActiveDs.IADsOpenDSObject objIADsOpenDSObject = null;
            try
            {
                int dwReserved = 1;

                // GetObject with "LDAP:" returns the ADSI LDAP namespace object that provides
                // OpenDSObject.
                objIADsOpenDSObject = Interaction.GetObject("LDAP:", null) as ActiveDs.IADsOpenDSObject;

                objIADs = objIADsOpenDSObject.OpenDSObject(strAdsPath, strUserName, strPassword, dwReserved);
                isResult = true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ADsOpenObjectEx", ex.Message);
            }
            finally
            {
                objIADsOpenDSObject = null;
            }

            return isResult;
        }

        public bool GetDefaultNamingContext(string strServerName, string strUserName, string strPassword, ref string strDefaultNamingContext)
        {
            bool isResult = false;
            bool blnStatus = false;
            try
            {
                string strNamingContextDistinguishedName = "";
                strDefaultNamingContext = string.Empty;
                if (GetNamingContextDistinguishedName(strServerName, strUserName, strPassword, "defaultNamingContext", ref strNamingContextDistinguishedName))
                {
                    strDefaultNamingContext = "LDAP://" + strServerName + "/" + strNamingContextDistinguishedName;
                    blnStatus = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "GetDefaultNamingContext", ex.Message);
                blnStatus = false;
                strDefaultNamingContext = string.Empty;
            }
            finally
            {
                isResult = blnStatus;
            }
            return isResult;
        }

        /// <summary>
        /// Creates a DirectoryEntry for the path. With no user name it binds as the current user;
        /// otherwise it uses the given credentials and mode. Construction does not contact the
        /// server, so a bad password surfaces only when the search runs.
        /// </summary>
        public bool OpenDirectoryEntryObject(string ADsPath, string strUserName, string strPassword, AuthenticationTypes AuthenticationMode, ref DirectoryEntry objDirectoryEntry)
        {
            bool isResult = false;
            try
            {
                if (!string.IsNullOrEmpty(ADsPath))
                {
                    if (string.IsNullOrEmpty(strUserName))
                    {
                        objDirectoryEntry = new DirectoryEntry(ADsPath);
                    }
                    else
                    {
                        objDirectoryEntry = new DirectoryEntry(ADsPath, strUserName, strPassword, AuthenticationMode);
                    }
                    isResult = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "OpenDirectoryEntryObject", ex.Message);
                isResult = false;
            }
            return isResult;
        }
        /// <summary>
        /// Configures a searcher on the entry with the scope and filter. PageSize 1000 turns on
        /// paged search, so results beyond the server's size limit are returned.
        /// ServerPageTimeLimit caps each page at ten seconds. A null PropertiesToLoad, which every
        /// caller here passes, loads all attributes.
        /// </summary>
        public bool OpenDirectorySearcher(DirectoryEntry objDirectoryEntry, SearchScope SearchScopeMode, string[] PropertiesToLoad, string FilterString, ref DirectorySearcher objDirectorySearcher)
        {
            try
            {
                objDirectorySearcher = new DirectorySearcher(objDirectoryEntry);
                objDirectorySearcher.SearchScope = SearchScopeMode;
                if (PropertiesToLoad != null)
                {
                    objDirectorySearcher.PropertiesToLoad.AddRange(PropertiesToLoad);
                }
                objDirectorySearcher.PageSize = 1000;
                objDirectorySearcher.Filter = FilterString;
                objDirectorySearcher.ServerPageTimeLimit = TimeSpan.FromSeconds(10);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "OpenDirectorySearcher", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Searches the default naming context and flattens every hit into ResultedGridview for the
        /// AD summary. A first pass creates a column for every attribute name seen, typing
        /// whencreated, whenchanged and lastlogon as DateTime, and then adds three derived text
        /// columns. A second pass fills one row per object, skipping system and discovery mailbox
        /// accounts, and turns selected attributes into labels or dates.
        /// </summary>
        public void CollectLDAPResult(string strHostName, string strUserName, string strPassowrd, string strLDAPFilter, ref DataTable ResultedGridview)
        {
            DirectoryEntry objDirectoryEntry = new DirectoryEntry();
            DirectorySearcher objDirectorySearcher = new DirectorySearcher();
            SearchResultCollection objSearchResultCollection = null;
            try
            {
                string strDefaultNamingContext = "";
                GetDefaultNamingContext(strHostName, strUserName, strPassowrd, ref strDefaultNamingContext);
                if (!string.IsNullOrEmpty(strDefaultNamingContext))
                {
                    if (OpenDirectoryEntryObject(strDefaultNamingContext, strUserName, strPassowrd, AuthenticationTypes.Secure, ref objDirectoryEntry))
                    {
                        if (OpenDirectorySearcher(objDirectoryEntry, SearchScope.Subtree, null, strLDAPFilter, ref objDirectorySearcher))
                        {
                            objSearchResultCollection = objDirectorySearcher.FindAll();
                            if (objSearchResultCollection != null)
                            {
                                int iEachRow = 0;
                                if (!IsSchedule)
                                {
                                    // The total is the raw hit count, although skipped accounts
                                    // add no row.
                                    objStatusUpdater.TotalItemsCount = objSearchResultCollection.Count;
                                }
                                foreach (object _tempobject in objSearchResultCollection)
                                {
                                    foreach (string _strHeaderValues in ((SearchResult)_tempobject).Properties.PropertyNames)
                                    {
                                        if (!ResultedGridview.Columns.Contains(_strHeaderValues))
                                        {
                                            if (_strHeaderValues.ToLower() == "whencreated" || _strHeaderValues.ToLower() == "whenchanged" || _strHeaderValues.ToLower() == "lastlogon")
                                            {
                                                // Typed DateTime so the summary helpers can read
                                                // these columns with Field<DateTime?>.
                                                DataColumn dataTimeTyp = new DataColumn(_strHeaderValues, typeof(DateTime));
                                                ResultedGridview.Columns.Add(dataTimeTyp);
                                            }
                                            else
                                            {
                                                ResultedGridview.Columns.Add(_strHeaderValues);
                                            }
                                        }
                                    }
                                }
                                // The derived columns are added only when the search produced
                                // columns, so an empty search leaves the table with no columns.
                                if (ResultedGridview.Columns.Count > 0)
                                {
                                    // These three columns are filled from useraccountcontrol below
                                    // and come after all attribute columns.
                                    ResultedGridview.Columns.Add("PasswordExpires");
                                    ResultedGridview.Columns.Add("AccountDisabled");
                                    ResultedGridview.Columns.Add("LockedAccount");
                                }
                                foreach (SearchResult singleobject in objSearchResultCollection)
                                {
                                    // These names are skipped before a row is added, so iEachRow
                                    // stays aligned with the rows actually added.
                                    if (singleobject.Properties["name"][0].ToString().Contains("SystemMailbox") || singleobject.Properties["name"][0].ToString().Contains("DiscoverySearchMailbox"))
                                    {
                                        continue;
                                    }
                                    ResultedGridview.Rows.Add();
                                    if (!IsSchedule)
                                    {
                                        // Progress shows each object's name with its row index.
                                        objStatusUpdater.ReportProgress(strOverAllDesc + this.ReportText, singleobject.Properties["name"][0].ToString(), iEachRow);
                                    }
                                    foreach (string _strHeaderValues in singleobject.Properties.PropertyNames)
                                    {
                                        if (_strHeaderValues == "objectclass")
                                        {
                                            // objectclass is multi-valued, and the last value is
                                            // the one kept. It is stored only when it is one of
                                            // the five listed classes, compared ignoring case. An
                                            // object whose last class is something else keeps an
                                            // empty objectclass and is left out of every summary
                                            // count.
                                            ResultPropertyValueCollection objResultpropertyvalues = singleobject.Properties[_strHeaderValues];
                                            if (singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString().ToLower() == "user")
                                            {
                                                if (string.Equals(singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString(), "user", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    ResultedGridview.Rows[iEachRow][_strHeaderValues] = singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString();
                                                }
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString().ToLower() == "contact")
                                            {
                                                if (string.Equals(singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString(), "contact", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    ResultedGridview.Rows[iEachRow][_strHeaderValues] = singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString();
                                                }
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString().ToLower() == "computer")
                                            {
                                                if (string.Equals(singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString(), "computer", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    ResultedGridview.Rows[iEachRow][_strHeaderValues] = singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString();
                                                }
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString().ToLower() == "group")
                                            {
                                                if (string.Equals(singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString(), "group", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    ResultedGridview.Rows[iEachRow][_strHeaderValues] = singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString();
                                                }
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString().ToLower() == "organizationalunit")
                                            {
                                                if (string.Equals(singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString(), "organizationalunit", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    ResultedGridview.Rows[iEachRow][_strHeaderValues] = singleobject.Properties[_strHeaderValues][objResultpropertyvalues.Count - 1].ToString();
                                                }
                                            }
                                        }
                                        else if (_strHeaderValues == "member" || _strHeaderValues == "memberof")
                                        {
                                            // Every member or memberof value is added with a
                                            // trailing newline, so three values give three lines,
                                            // each ending in a newline.
                                            if (singleobject.Properties[_strHeaderValues].Count > 0)
                                            {
                                                IEnumerator objValueCollectionEnuImutable = singleobject.Properties[_strHeaderValues].GetEnumerator();
                                                StringBuilder objStringbuilder = new StringBuilder();
                                                while (objValueCollectionEnuImutable.MoveNext())
                                                    objStringbuilder.Append(objValueCollectionEnuImutable.Current + "\n");
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = objStringbuilder.ToString();
                                            }
                                        }
                                        else if (_strHeaderValues == "grouptype")
                                        {
                                            // The code is read as text and mapped to the labels
                                            // the summary helpers compare against; an unmapped
                                            // code leaves the cell empty.
                                            if (singleobject.Properties[_strHeaderValues][0].ToString() == "-2147483643")
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "Built-in Group";
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][0].ToString() == "-2147483646")
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "Global Security Group";
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][0].ToString() == "-2147483644")
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "Domain Local Security Group";
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][0].ToString() == "-2147483640")
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "Universal Security Group";
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][0].ToString() == "2")
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "Global Distribution Group";
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][0].ToString() == "4")
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "Domain Local Distribution Group";
                                            }
                                            else if (singleobject.Properties[_strHeaderValues][0].ToString() == "8")
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "Universal Distribution Group";
                                            }
                                        }
                                        else if (_strHeaderValues == "accountexpires")
                                        {
                                            // The raw value is cast to long. 0 and long.MaxValue
                                            // both give "False", any other value "True". The
                                            // FromFileTimeUtc call stores nothing; a value outside
                                            // its range throws, and the outer catch then ends the
                                            // whole search.
                                            long ExpireDate = (long)singleobject.Properties[_strHeaderValues][0];
                                            if (ExpireDate == 0)
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "False";
                                            }
                                            else if (ExpireDate == long.MaxValue)
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "False";
                                            }
                                            else
                                            {
                                                DateTime.FromFileTimeUtc(ExpireDate);
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = "True";
                                            }
                                        }
                                        else if (_strHeaderValues == "useraccountcontrol")
                                        {
                                            // The password and disabled flags are membership tests
                                            // against the shared value lists. Locked is true when
                                            // the lockout bit (16) is set.
                                            int UserController = (int)singleobject.Properties[_strHeaderValues][0];
                                            if (Common.PasswordExpires.Contains(UserController))
                                            {
                                                ResultedGridview.Rows[iEachRow]["PasswordExpires"] = "False";
                                            }
                                            else
                                            {
                                                ResultedGridview.Rows[iEachRow]["PasswordExpires"] = "True";
                                            }
                                            if (Common.AccountDisabled.Contains(UserController))
                                            {
                                                ResultedGridview.Rows[iEachRow]["AccountDisabled"] = "True";
                                            }
                                            else
                                            {
                                                ResultedGridview.Rows[iEachRow]["AccountDisabled"] = "False";
                                            }
                                            // With a value of 528, 528 & 16 is 16, so
                                            // LockedAccount is "True"; with 512 the result is 0,
                                            // giving "False".
                                            if ((UserController & 16) == 16)
                                            {
                                                ResultedGridview.Rows[iEachRow]["LockedAccount"] = "True";
                                            }
                                            else
                                            {
                                                ResultedGridview.Rows[iEachRow]["LockedAccount"] = "False";
                                            }
                                        }
                                        else if (_strHeaderValues.ToLower() == "lastlogon")
                                        {
                                            if (System.DBNull.Value != singleobject.Properties[_strHeaderValues][0])
                                            {

                                                // FromFileTime returns local time. A result later
                                                // than the cutoff is stored, while a raw 0 converts
                                                // to the start of the file-time epoch, falls before
                                                // the cutoff, and leaves the cell empty.
                                                DateTime lastlogon = DateTime.FromFileTime((long)singleobject.Properties[_strHeaderValues][0]);
                                                if (lastlogon > new DateTime(1800, 1, 1, 0, 0, 1))
                                                {
                                                    ResultedGridview.Rows[iEachRow][_strHeaderValues] = lastlogon;
                                                }
                                            }
                                            else
                                            {
                                                // This branch stores the epoch start itself, unlike
                                                // the zero case above, which leaves the cell empty.
                                                DateTime lastlogon = DateTime.FromFileTime(0);
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = lastlogon;
                                            }
                                        }
                                        else if (_strHeaderValues.ToLower() == "whencreated" || _strHeaderValues.ToLower() == "whenchanged")
                                        {

                                            if (System.DBNull.Value != singleobject.Properties[_strHeaderValues][0])
                                            {
                                                // The generalized-time text is converted by
                                                // Common.ConvertGivenvaluetoDateTimeFormat before
                                                // going into the DateTime column.
                                                DateTime timeconvert = Common.ConvertGivenvaluetoDateTimeFormat(singleobject.Properties[_strHeaderValues][0].ToString());
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = timeconvert;
                                            }
                                            else
                                            {
                                                ResultedGridview.Rows[iEachRow][_strHeaderValues] = System.Data.SqlTypes.SqlDateTime.Null;
                                            }
                                        }
                                        else
                                        {
                                            // Any other attribute keeps only its first value,
                                            // stored in its text column.
                                            ResultedGridview.Rows[iEachRow][_strHeaderValues] = singleobject.Properties[_strHeaderValues][0];
                                        }
                                    }
                                    // Advanced only for rows actually added.
                                    iEachRow = iEachRow + 1;
                                }
                                objSearchResultCollection.Dispose();
                            }
                        }
                        objDirectoryEntry.Close();
                        objDirectoryEntry.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "Create SQL Lite Database", ex.Message);
            }
            finally
            {
                if (objSearchResultCollection != null)
                {
                    objSearchResultCollection.Dispose();
                    objSearchResultCollection = null;
                }

                if (objDirectoryEntry != null)
                {
                    objDirectoryEntry.Close();
                    objDirectoryEntry.Dispose();
                    objDirectoryEntry = null;
                }
                if (objDirectorySearcher != null)
                {
                    objDirectorySearcher.Dispose();
                    objDirectorySearcher = null;
                }
            }
        }

        /// <summary>
        /// Searches the default naming context like CollectLDAPResult, but stores attributes more
        /// plainly for the user and group list reports. Every column gets the first value as text,
        /// except objectclass, the logon times, and the creation and change times. The progress
        /// total is twice the hit count plus two, leaving room for callers to report a second pass
        /// and two storing steps.
        /// </summary>
        public void CollectAllPropertyLDAP(string strHostName, string strUserName, string strPassowrd, string strLDAPFilter, ref DataTable ResultedGridview)
        {
            DirectoryEntry objDirectoryEntry = new DirectoryEntry();
            DirectorySearcher objDirectorySearcher = new DirectorySearcher();
            SearchResultCollection objSearchResultCollection = null;
            try
            {
                string strDefaultNamingContext = "";
                GetDefaultNamingContext(strHostName, strUserName, strPassowrd, ref strDefaultNamingContext);
                // Row index for the writes and also the progress number.
                int iEachRow = 0;
                if (!string.IsNullOrEmpty(strDefaultNamingContext))
                {
                    if (OpenDirectoryEntryObject(strDefaultNamingContext, strUserName, strPassowrd, AuthenticationTypes.Secure, ref objDirectoryEntry))
                    {
                        if (OpenDirectorySearcher(objDirectoryEntry, SearchScope.Subtree, null, strLDAPFilter, ref objDirectorySearcher))
                        {
                            objSearchResultCollection = objDirectorySearcher.FindAll();
                            if (objSearchResultCollection != null)
                            {
                                if (!IsSchedule)
                                {
                                    objStatusUpdater.TotalItemsCount = (objSearchResultCollection.Count * 2) + 2;
                                }
                                foreach (object _tempobject in objSearchResultCollection)
                                {
                                    foreach (string strHeaderValues in ((SearchResult)_tempobject).Properties.PropertyNames)
                                    {
                                        if (!ResultedGridview.Columns.Contains(strHeaderValues))
                                        {
                                            // lastlogoff is typed DateTime here as well as the
                                            // three columns CollectLDAPResult types.
                                            if (strHeaderValues.ToLower() == "whencreated" || strHeaderValues.ToLower() == "whenchanged" || strHeaderValues.ToLower() == "lastlogon" || strHeaderValues.ToLower() == "lastlogoff")
                                            {
                                                DataColumn dataTimeTyp = new DataColumn(strHeaderValues, typeof(DateTime));
                                                ResultedGridview.Columns.Add(dataTimeTyp);
                                            }
                                            else
                                            {
                                                ResultedGridview.Columns.Add(strHeaderValues);
                                            }
                                        }
                                    }
                                }
                                foreach (SearchResult singleobject in objSearchResultCollection)
                                {
                                    // No accounts are skipped here, unlike in CollectLDAPResult.
                                    ResultedGridview.Rows.Add();
                                    if (!IsSchedule)
                                    {
                                        objStatusUpdater.ReportProgress(strOverAllDesc, Convert.ToString(singleobject.Properties["Name"][0]), iEachRow);
                                    }
                                    // Walks the table's columns rather than the object's
                                    // attributes, so cells for attributes this object lacks stay
                                    // empty.
                                    for (int i = 0; ResultedGridview.Columns.Count > i; i++)
                                    {
                                        string strcolumns = ResultedGridview.Columns[i].Caption;
                                        if (singleobject.Properties.Contains(strcolumns) && !Information.IsDBNull(singleobject.Properties[strcolumns]))
                                        {
                                            if (strcolumns == "objectclass")
                                            {
                                                ResultPropertyValueCollection objResultpropertyvalues = singleobject.Properties[strcolumns];
                                                // objectclass is stored only when its last value is
                                                // user; other classes leave the cell empty.
                                                if (singleobject.Properties[strcolumns][objResultpropertyvalues.Count - 1].ToString().ToLower() == "user" && string.Equals(singleobject.Properties[strcolumns][objResultpropertyvalues.Count - 1].ToString(), "user", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    ResultedGridview.Rows[iEachRow][i] = singleobject.Properties[strcolumns][objResultpropertyvalues.Count - 1].ToString();
                                                }

                                            }
                                            else if (strcolumns.ToLower() == "lastlogon" || strcolumns.ToLower() == "lastlogoff")
                                            {
                                                if (System.DBNull.Value != singleobject.Properties[strcolumns][0])
                                                {
                                                    // A zero logon time is left empty rather than
                                                    // converted.
                                                    if ((long)singleobject.Properties[strcolumns][0] != 0)
                                                    {
                                                        DateTime lastlogon = DateTime.FromFileTime((long)singleobject.Properties[strcolumns][0]);
                                                        ResultedGridview.Rows[iEachRow][i] = lastlogon;
                                                    }
                                                }
                                            }
                                            else if (strcolumns.ToLower() == "whencreated" || strcolumns.ToLower() == "whenchanged")
                                            {
                                                if (System.DBNull.Value != singleobject.Properties[strcolumns][0])
                                                {
                                                    DateTime timeconvert = Common.ConvertGivenvaluetoDateTimeFormat(singleobject.Properties[strcolumns][0].ToString());

                                                    ResultedGridview.Rows[iEachRow][i] = timeconvert;
                                                }

                                            }
                                            else
                                            {
                                                // Convert.ToString keeps only the first value, so
                                                // multi-valued attributes such as memberOf or
                                                // several ManagedBy entries come through as one
                                                // entry.
                                                ResultedGridview.Rows[iEachRow][i] = Convert.ToString(singleobject.Properties[strcolumns][0]);
                                            }
                                        }
                                    }
                                    iEachRow = iEachRow + 1;
                                }
                                objSearchResultCollection.Dispose();
                            }
                        }
                        objDirectoryEntry.Close();
                        objDirectoryEntry.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "Create SQL Lite Database", ex.Message);
            }
            finally
            {
                if (objSearchResultCollection != null)
                {
                    objSearchResultCollection.Dispose();
                    objSearchResultCollection = null;
                }

                if (objDirectoryEntry != null)
                {
                    objDirectoryEntry.Close();
                    objDirectoryEntry.Dispose();
                    objDirectoryEntry = null;
                }
                if (objDirectorySearcher != null)
                {
                    objDirectorySearcher.Dispose();
                    objDirectorySearcher = null;
                }
            }
        }

        #endregion
        /// <summary>
        /// Opens &lt;ApplicationDBPath&gt;\&lt;DBName&gt;.sqlite with the current culture's
        /// datetime format and pushes ResultedTable's pending changes into the report table. The
        /// command builder derives INSERT, UPDATE and DELETE statements from the SELECT. The
        /// bracket quote settings let column names containing spaces be used.
        /// </summary>
        public void WritetoDatabase(DataTable ResultedTable)
        {
            try
            {
                DataBaseTables objDB = new DataBaseTables();
                string strachFile = ApplicationDBPath + "\\" + DBName + ".sqlite";
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + strachFile + ";Version=3;datetimeformat=CurrentCulture"))
                {
                    conn.Open();
                    // The SELECT names the report table, and its schema drives the generated
                    // commands.
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter("SELECT * FROM [" + ReportName + "]", conn);
                    DbCommandBuilder commandBuilder = new SQLiteCommandBuilder(adapter);
                    commandBuilder.QuotePrefix = "[";
                    commandBuilder.QuoteSuffix = "]";
                    // Update writes rows by RowState: Added rows are inserted, Modified rows
                    // updated and Deleted rows removed.
                    adapter.Update(ResultedTable);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "WritetoDataBase", ex.Message);
            }
        }
        /// <summary>
        /// Class name written into every error log entry.
        /// </summary>
        string ClassName = "Active_Directory_Analysis";

        #region "Common Task"
        /// <summary>
        /// Reads the Exchange settings row for ServerFQDN. If its FQDN matches SelectedServerFQDN,
        /// ignoring case, it sets the Exchange server, user and version through the ref parameters,
        /// and the directory server and user directly on the fields. Passwords are then looked up
        /// by the SelectedExchangeUserName and SelectedDirectoryUserName fields. Every caller
        /// passes those same fields by ref, so the lookups see the names just assigned.
        /// </summary>
        public void GetServerDetails(string ServerFQDN, ref string ExchangeServer, ref string ServerUserName, ref string ServerPassword, ref string ServerVersion, ref string DirectorySeverName, ref string DirectoryUsername, ref string Directorypassword)
        {
            DataTable ServerSettings = Common.GetServerSettingsFromXML("Exchange Server Settings", ServerFQDN);
            if (ServerSettings != null && ServerSettings.Rows.Count > 0)
            {
                if (ServerSettings.Rows[0]["Exchange Server FQDN"].ToString().ToLower() == SelectedServerFQDN.ToLower())
                {
                    ExchangeServer = ServerSettings.Rows[0]["Exchange Server"].ToString();
                    ServerUserName = ServerSettings.Rows[0]["Exchange Username"].ToString();
                    ServerVersion = ServerSettings.Rows[0]["Exchange Version"].ToString();
                    SelectedDirectoryServer = ServerSettings.Rows[0]["Directory Server"].ToString();
                    SelectedDirectoryUserName = ServerSettings.Rows[0]["Directory Username"].ToString();
                }
            }
            // Runs even when no matching settings row exists, using whatever names the fields
            // already hold.
            NetworkCredential NetworkServiceCredentials = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(SelectedExchangeUserName);
            string passwordServer = NetworkServiceCredentials.Password;
            ServerPassword = passwordServer;
            NetworkCredential NetworkDirectoryCredentials = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(SelectedDirectoryUserName);
            string passwordDirectory = NetworkDirectoryCredentials.Password;
            Directorypassword = passwordDirectory;
        }



        /// <summary>
        /// Parses a 25-character WMI CIM datetime: 21 characters of yyyyMMddHHmmss.ffffff followed
        /// by a signed offset in minutes. The first part is read as UTC and then the offset is
        /// subtracted. A suffix of +060 parses as 60, so 60 minutes are taken off, while -300 adds
        /// 300 minutes. Any other length, or an unparseable part, returns null.
        /// </summary>
        public DateTime? CIMToUTCDateTime(string CIM_DATETIME)
        {
            if (string.IsNullOrEmpty(CIM_DATETIME) || CIM_DATETIME.Length != 25)
                return null;

            DateTime _datePart;
            if (!DateTime.TryParseExact(CIM_DATETIME.Substring(0, 21), "yyyyMMddHHmmss.ffffff", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out _datePart))
                return null;

            int _UTCOffsetMinutes; //UTC offset in minutes
            if (!int.TryParse(CIM_DATETIME.Substring(21), out _UTCOffsetMinutes))
                return null;

            _datePart = _datePart.AddMinutes(-_UTCOffsetMinutes);

            return _datePart;
        }
        #endregion
        /// <summary>
        /// Cancel handler wired in CollectData; it only raises the flag that the loops poll.
        /// </summary>
        void StatusUpdater_OnCancelClicked()
        {
            IsCancelled = true;
        }
    }
}
