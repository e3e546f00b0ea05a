/*
 * A two-page WPF wizard that lets the user pick group policies and then the directory groups or
 * users to pair with them. Every list it fetches is cached in a per-server database, in a table
 * that is dropped and recreated before each write, so only the latest collection is kept. On load
 * it opens a remote PowerShell session to the configured directory server, lists the GPOs, stores
 * them in selectpolicies and binds them to the first list. On the second page, Fromdb shows the
 * cached Listofgroups or ListOfSamAccountUsers rows and falls back to an LDAP collection when the
 * table is empty, while refresh always re-collects for the checked radio button. Collect records
 * each ticked name with the type "Group" or "User" in getdvalues, next to the policy names
 * gathered in policyselection, and closes with a true dialog result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using O365Planning.Collection;
using O365Planning.Common;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Pelvera.Office.Application;
using System.Security;
using System.DirectoryServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace IxneVio.Migration_Planning_Utlities
{
    /// <summary>
    /// Interaction logic for policycategory.xaml
    /// </summary>
    public partial class PolicyCategory : Window
    {
        /// <summary>
        /// ReportName is read only by the three table-creation methods, which skip their CREATE
        /// statement when it equals "Outlook_Usage".
        /// </summary>
        public string ReportName { get; set; }
        public string ReportText { get; set; }
        /// <summary>
        /// The Selected* connection fields are passed by ref to GetServerDetails1 whenever a
        /// collection starts, so values set before the window loads are replaced whenever a
        /// matching settings row exists, and the password fields are replaced every time.
        /// </summary>
        public string SelectedExchangeServer = string.Empty;
        public string SelectedExchangeUserName = string.Empty;
        public string SelectedExchangeVersion = string.Empty;
        public string SelectedDirectoryServer = string.Empty;
        public string SelectedDirectoryUserName = string.Empty;
        /// <summary>
        /// SelectedServerFQDN has to be set before the window loads: it keys the settings lookup
        /// and, with its dots removed, names the database. A null value makes the first Replace
        /// call throw, and Window_Loaded logs that.
        /// </summary>
        public string SelectedServerFQDN { get; set; }
        public string CategoryName { get; set; }
        public string CategoryText { get; set; }
        /// <summary>
        /// DBName is recomputed from SelectedServerFQDN by several methods before they touch the
        /// database, by deleting every dot, e.g. "host.dom.lan" becomes "hostdomlan".
        /// </summary>
        public string DBName { get; set; }

        public string policyname = string.Empty;
        /// <summary>
        /// Holds "Group" or "User" for the current Collect, taken from the radio buttons; note the
        /// singular "User", while dBReportName uses "Users".
        /// </summary>
        string checktypes = string.Empty;

        /// <summary>
        /// Takes its columns from the freshly recreated selectpolicies table and is filled from row
        /// zero, so the row indexes used while filling always match the rows just added.
        /// </summary>
        DataTable ResultedTable = new DataTable();
        private string SelectedDirectoryPassword = string.Empty;
        private string SelectedExchangePassword = string.Empty;
        private int powershellnotusingSSL = 5985;
        private string Module_Name = "Policy_category";
        private string policycollect = string.Empty;
        string groupnameselection = string.Empty;
        string policytype = string.Empty;

        /// <summary>
        /// policyselection gathers ticked policy names on Next from the first page, and
        /// groupsusresselection gathers every name in the second list on Next from the second page;
        /// in this class both only grow, and duplicates are skipped.
        /// </summary>
        public List<string> policyselection = new List<string>();
        public List<string> groupsusresselection = new List<string>();

        /// <summary>
        /// Set by ReportCollectionCancelled. CollectPolicyIntialAsync checks it before connecting
        /// and lstusers checks it before its directory search, and each returns early when it is
        /// set.
        /// </summary>
        private Boolean _IsReportCollectionCancelled;
        int RowCount;
        int totalCount;
        private string Pbstatustext = string.Empty;
        private DateTime dt;
        string gptype;
        /// <summary>
        /// Maps each group or user name chosen on Collect to "Group" or "User"; being a public
        /// field, it still holds these pairs after the window closes.
        /// </summary>
        public Dictionary<string, string> getdvalues = new Dictionary<string, string>();
        /// <summary>
        /// Set to "Group" or "Users" by Fromdb_Click and used by UsersGroupsfrmdb to pick the
        /// cached table; with any other value that method does nothing.
        /// </summary>
        string dBReportName = string.Empty;
        public PolicyCategory()
        {
            InitializeComponent();
        }
        public string SelectedReportName;
        public string SelectedReportText;
        public string SelectedCategoryName;
        public string SelectedCategoryText;
        Active_Directory_Analysis ad = new Active_Directory_Analysis();
        DataBaseTables DbTables = new DataBaseTables();
        DelegateReportCollection CollObj = new DelegateReportCollection();
        DataBaseTables Dbobj = new DataBaseTables();

        /// <summary>
        /// Runs the policy collection on a thread-pool thread so the window stays responsive. Next
        /// stays disabled until the collection's dispatched UI update enables it, and it stays
        /// disabled if the collection throws, since only the success path enables it.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                btnNext.IsEnabled = false;
                btnCancel.IsEnabled = true;
                btnprevious.IsEnabled = false;
                await Task.Run(async () =>
                {
                    await CollectPolicyIntialAsync();
                });
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Collect_Policies_Load", ex.Message);
            }
        }
        /// <summary>
        /// Runs on a pool thread, so every control access goes through the dispatcher. Steps in
        /// order: recreate an empty selectpolicies table, resolve credentials, open a remote
        /// runspace on the directory server, run Get-GPO -All, store one row per policy, then bind
        /// the stored names to the first list. An exception in any step inside the try is logged
        /// and leaves the list unbound.
        /// </summary>
        private async Task CollectPolicyIntialAsync()
        {
            DataBaseTables db1 = new DataBaseTables();
            string tablename = "selectpolicies";
            string formattedString = SelectedServerFQDN.Replace(".", "");
            DBName = formattedString;
            Runspace remoteRunspace = null;
            // Drops and recreates the table, so the rows below replace the policies from an
            // earlier load instead of adding to them. This call and the Replace above sit outside
            // the try block, so their exceptions propagate to Window_Loaded.
            CheckandCreateDBandTable(tablename);
            try
            {
                // The flag is checked once, before any network work; a cancel after this point
                // does not stop the GPO query.
                if (_IsReportCollectionCancelled)
                {
                    return;
                }
                // Refreshes the Exchange and directory fields and both passwords from the server
                // settings and stored credentials; of these, only the directory server, username
                // and password are used for the runspace.
                GetServerDetails1(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);

                PSDataCollection<PSObject> returnCollection = new PSDataCollection<PSObject>();

                // The directory password is copied one character at a time into a SecureString,
                // because the PSCredential constructor used here takes its password in that form.
                SecureString password = new SecureString();
                string passSholizer = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";
                foreach (char c in SelectedDirectoryPassword)
                {
                    password.AppendChar(c);
                }
                PSCredential creds = new PSCredential(SelectedDirectoryUserName, password);
                // WSMan over plain HTTP on port 5985 with the standard Microsoft.PowerShell shell
                // URI. The remote host is the directory server, with the directory account's
                // credentials.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(false, SelectedDirectoryServer, powershellnotusingSSL, "/wsman", passSholizer, creds);
                remoteRunspace = RunspaceFactory.CreateRunspace(connectionInfo);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Negotiate;
                // Open blocks this pool thread until the remote session is up or an exception is
                // thrown; a failure goes to the catch below, and the runspace is released in
                // finally.
                remoteRunspace.Open();
                int rowcount = 0;
                // Reads the just-recreated, empty table so ResultedTable gets its columns.
                // UpdateDatatable later uses the same SELECT text to write the rows back.
                db1.GetResultedTable(DBName, "Select * from " + tablename, ref ResultedTable);
                using (PowerShell powershell = PowerShell.Create())
                {
                    powershell.Runspace = remoteRunspace;
                    PSCommand gp = new PSCommand();
                    // With the All switch, Get-GPO returns every group policy object in the
                    // directory server's domain; each result's DisplayName becomes one row.
                    gp.AddCommand("get-Gpo");
                    gp.AddParameter("all");
                    powershell.Commands = gp;
                    // Invoke runs the remote command to completion and returns all results at
                    // once, so rows are added only after the whole list has arrived.
                    foreach (PSObject result in powershell.Invoke())
                    {
                        // Each row gets its own timestamp, taken as the result is read, so rows
                        // from one load can differ by the time the enumeration takes. [Session
                        // Index] is left unset for policies.
                        dt = System.DateTime.Now;
                        // Rows.Add() with no values appends an empty row at index Count-1. Because
                        // the table started empty and rowcount starts at 0, Rows[rowcount] is that
                        // new row; with three policies the indexes go 0, 1, 2.
                        ResultedTable.Rows.Add();
                        ResultedTable.Rows[rowcount]["PolicyName"] = result.Members["DisplayName"].Value.ToString();
                        ResultedTable.Rows[rowcount]["CurrentDate"] = dt;
                        rowcount++;
                    }
                }
                // Writes all collected rows in one call. If Get-GPO returned nothing, the table
                // stays empty and the list is bound to an empty list.
                db1.UpdateDatatable(ResultedTable, tablename.ToString(), DBName, "Select * from " + tablename.ToString());
                db1 = null;

                List<policyuser> GetUsersInList = new List<policyuser>();
                for (int i = 0; i < ResultedTable.Rows.Count; i++)
                {
                    DataRow row = ResultedTable.Rows[i];
                    // ItemArray[0] is PolicyName, the first column in the CREATE statement, so the
                    // list entries carry names only.
                    GetUsersInList.Add(new policyuser() { name = row.ItemArray[0].ToString() });
                }
                // Awaiting the DispatcherOperation returned by BeginInvoke waits until the UI
                // update has run, so the runspace is released only after the list is bound.
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    progress.Visibility = Visibility.Collapsed;
                    listpolicyname.ItemsSource = GetUsersInList;
                    progress.Visibility = Visibility.Collapsed;
                    chkall.Visibility = Visibility.Visible;
                    btnNext.IsEnabled = true;
                    btnCancel.IsEnabled = true;
                    btnprevious.IsEnabled = (false);
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Collect_Group_Policies", "Cannot Enumerate Group Policies to list in policycategory", ex.Message);
            }
            finally
            {
                if (remoteRunspace != null)
                {
                    remoteRunspace.Dispose();
                    remoteRunspace.Close();
                }
            }
        }

        /// <summary>
        /// Only the first row of the settings table is examined, and only when its "Exchange Server
        /// FQDN" equals SelectedServerFQDN, ignoring case; otherwise the Exchange and directory
        /// values keep what they held. The ServerFQDN parameter feeds only the lookup, while the
        /// comparison uses the field.
        /// </summary>
        public void GetServerDetails1(string ServerFQDN, ref string ExchangeServer, ref string ServerUserName, ref string ServerPassword, ref string ServerVersion, ref string DirectorySeverName, ref string DirectoryUsername, ref string Directorypassword)
        {
            DataTable SourceTable = Common.GetServerSettingsFromXML("Exchange Server Settings", ServerFQDN);
            if (SourceTable != null && SourceTable.Rows.Count > 0 && SourceTable.Rows[0]["Exchange Server FQDN"].ToString().ToLower() == SelectedServerFQDN.ToLower())
            {
                ExchangeServer = SourceTable.Rows[0]["Exchange Server"].ToString();
                ServerUserName = SourceTable.Rows[0]["Exchange Username"].ToString();
                ServerVersion = SourceTable.Rows[0]["Exchange Version"].ToString();
                // The directory server and username are written to the fields rather than to the
                // matching ref parameters; the callers in this class pass those same fields by
                // ref, so for them the result is the same.
                SelectedDirectoryServer = SourceTable.Rows[0]["Directory Server"].ToString();
                SelectedDirectoryUserName = SourceTable.Rows[0]["Directory Username"].ToString();
            }
            // Both passwords come from stored credentials keyed by the username fields, so they
            // are looked up with the usernames just read. When no settings row matched, the lookup
            // uses whatever username the field already held.
            var decryptCredentials = ((System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(SelectedExchangeUserName));
            ServerPassword = decryptCredentials.Password;
            var DirectoryCredentials = ((System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(SelectedDirectoryUserName));
            Directorypassword = DirectoryCredentials.Password;
        }

        /// <summary>
        /// A cancel takes effect only at those methods' checkpoints; work that has already passed
        /// them runs to the end.
        /// </summary>
        private void ReportCollectionCancelled()
        {
            _IsReportCollectionCancelled = true;
        }

        /// <summary>
        /// Drops the named table if it exists and recreates it through the matching create method,
        /// so each call leaves an empty table with a known schema. Only selectpolicies,
        /// Listofgroups and ListOfSamAccountUsers have create methods; any other name gets an
        /// existing table dropped and nothing created. DBName is refreshed first, so it is current
        /// after the call. Errors are logged, not thrown.
        /// </summary>
        public void CheckandCreateDBandTable(string ReportName)
        {
            string formattedString = SelectedServerFQDN.Replace(".", "");
            DBName = formattedString;
            try
            {
                DataBaseTables Dbobj = new DataBaseTables();

                bool CheckTable = Dbobj.CheckTableExists(DBName, ReportName);

                if (CheckTable != true)
                {
                    if (ReportName == "selectpolicies")
                    {
                        CreateUserTable();
                    }
                    else if (ReportName == "Listofgroups")
                    {
                        creategrouptable();
                    }
                    else if (ReportName == "ListOfSamAccountUsers")
                    {
                        createsamaccountuserstbl();
                    }
                }

                else if (CheckTable == true)
                {
                    Dbobj.deleteTable(DBName, ReportName);
                    if (ReportName == "selectpolicies")
                    {
                        CreateUserTable();
                    }
                    else if (ReportName == "Listofgroups")
                    {
                        creategrouptable();
                    }
                    else if (ReportName == "ListOfSamAccountUsers")
                    {
                        createsamaccountuserstbl();
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "CheckandCreteDB", ex.Message);
            }
        }
        /// <summary>
        /// Picks the CREATE syntax by database type: "Application_Database" declares columns with
        /// only a NOCASE collation, so text comparisons on them ignore case, while "SQL" uses
        /// nvarchar(max). The statement runs against DBName unless ReportName is "Outlook_Usage".
        /// </summary>
        public void CreateUserTable()
        {
            try
            {
                DataBaseTables db = new DataBaseTables();
                String DBType = db.CheckDBType();
                string query = String.Empty;
                if (DBType == "Application_Database")
                {
                    query = "Create Table [selectpolicies] ([PolicyName] Collate NOCASE,[CurrentDate] DateTime,[Session Index] int)";
                }
                else if (DBType == "SQL")
                {
                    query = "Create Table [selectpolicies] ([PolicyName] nvarchar(max),[CurrentDate] DateTime,[Session Index] int)";
                }

                if (ReportName != "Outlook_Usage")
                {
                    db.ExecuteQuery(DBName, query);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "CheckandCreteTable", ex.Message);
            }
        }

        /// <summary>
        /// Same pattern for the group cache: the GroupName and Grouptype text columns plus [Session
        /// Index] and [Updated Date]. UsersGroupsfrmdb later takes the maximum [Updated Date] to
        /// show the last collection time.
        /// </summary>
        public void creategrouptable()
        {
            try
            {
                DataBaseTables db = new DataBaseTables();
                String DBType = db.CheckDBType();
                string query = String.Empty;
                if (DBType == "Application_Database")
                {
                    query = "Create Table [Listofgroups] ([GroupName] Collate NOCASE,[Grouptype] Collate NOCASE,[Session Index] int,[Updated Date] date)";
                }
                else if (DBType == "SQL")
                {
                    query = "Create Table [Listofgroups] ([GroupName] nvarchar(max),[Grouptype] nvarchar(max),[Session Index] int,[Updated Date] date)";
                }

                if (ReportName != "Outlook_Usage")
                {
                    db.ExecuteQuery(DBName, query);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "creategrouptable", ex.Message);
            }
        }

        /// <summary>
        /// Same pattern for the user cache, with a single text column, UsersName, placed first, so
        /// ItemArray[0] on its rows is the account name.
        /// </summary>
        public void createsamaccountuserstbl()
        {
            try
            {
                DataBaseTables db = new DataBaseTables();
                String DBType = db.CheckDBType();
                string query = String.Empty;
                if (DBType == "Application_Database")
                {
                    query = "Create Table [ListOfSamAccountUsers] ([UsersName] Collate NOCASE,[Session Index] int,[Updated Date] date)";
                }
                else if (DBType == "SQL")
                {
                    query = "Create Table [ListOfSamAccountUsers] ([UsersName] nvarchar(max),[Session Index] int,[Updated Date] date)";
                }

                if (ReportName != "Outlook_Usage")
                {
                    db.ExecuteQuery(DBName, query);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "createsamaccountuserstbl", ex.Message);
            }
        }

        /// <summary>
        /// Ticks select-all when the number of items whose checkbox flag is true equals the list's
        /// count, e.g. 4 of 4. This handler never unticks it; chkpolicy_Unchecked does that.
        /// </summary>
        private void chkpolicy_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            var Value = ck.IsChecked.Value;
            var Value1 = ck.IsChecked.Value.ToString();
            var usercollect = listpolicyname.ItemsSource as List<policyuser>;
            var selectClass = from i in (usercollect) where i.checkbox == true select i;
            if (usercollect.Count == selectClass.Count())
            {
                chkall.IsChecked = true;
            }
        }

        /// <summary>
        /// Unticking any row clears select-all; the list itself is left alone, so the other rows
        /// keep their ticks.
        /// </summary>
        private void chkpolicy_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            var Value = ck.IsChecked.Value;
            var Value1 = ck.IsChecked.Value.ToString();
            var usercollect = listpolicyname.ItemsSource as List<policyuser>;
            var selectClass = from i in (usercollect) where i.checkbox == true select i;
            if (Value == false)
            {
                chkall.IsChecked = false;
            }
        }

        private void chkall_Click(object sender, RoutedEventArgs e)
        {
            if (chkall.IsChecked.Value)
            {
                SelectAll(true);
            }
            else
            {
                SelectAll(false);
            }
        }

        /// <summary>
        /// Rebuilds the list as new policyuser objects with the same names and replaces
        /// ItemsSource, so every row's checkbox redraws with the new flag. When select is true,
        /// rows are added only while chkall is ticked; chkall_Click passes true only in that case,
        /// so all names are kept. E.g. three policies and a ticked chkall give three rows with
        /// checkbox true.
        /// </summary>
        private void SelectAll(bool select)
        {
            List<policyuser> list = new List<policyuser>();
            foreach (var item in listpolicyname.Items)
            {
                var getEventGroupType = (item as policyuser).name;
                if (select)
                {
                    if (chkall.IsChecked == true)
                    {
                        list.Add(new policyuser()
                        {
                            checkbox = true,
                            name = getEventGroupType,
                        });
                    }
                }
                else
                {
                    list.Add(new policyuser()
                    {
                        checkbox = false,
                        name = getEventGroupType,
                    });
                }
            }
            listpolicyname.ItemsSource = list;
        }

        /// <summary>
        /// Next serves both pages. When the second list already has items, it records every name in
        /// that list, ticked or not, into groupsusresselection. Otherwise it reads the ticked
        /// policies from the first list, switches to the second page and records them in
        /// policyselection. With no policy ticked, the loop body never runs, so the page does not
        /// change.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                if (listpolicygroupandusers.Items.Count >= 1)
                {                 
                    var changedvalue1 = listpolicygroupandusers.ItemsSource as List<policyuser>;
                    var selectclass1 = from i in (changedvalue1) where i.checkbox == true select i;
                    try
                    {
                        foreach (var item in changedvalue1)
                        {
                            spName2.Visibility = Visibility.Visible;
                            grdusersgrp.Visibility = Visibility.Visible;
                            stack1.Visibility = Visibility.Visible;
                            stack3.Visibility = Visibility.Visible;
                            spname1.Visibility = Visibility.Collapsed;
                            stack2.Visibility = Visibility.Collapsed;
                            pb1_LengthyTaskProgress.Visibility = Visibility.Collapsed;
                            lbl1_TaskStatus.Visibility = Visibility.Collapsed;
                            lastDateUpdated.Visibility = Visibility.Visible;
                            Policylbl.Content = string.Empty;
                            policytxt.Content = string.Empty;
                            Policylbl.Content = "Select Objects:";
                            policytxt.Content = "Select Groups/Users to get group policy permission report for selected policies.";
                            var Pname = item.name;
                            if (!groupsusresselection.Contains(Pname))
                            {
                                groupsusresselection.Add(Pname);
                            };
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Policies Groups/Users", ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        var changedvalue = listpolicyname.ItemsSource as List<policyuser>;
                        var selectclass = from i in (changedvalue) where i.checkbox == true select i;
                        try
                        {
                            foreach (var item in selectclass)
                            {
                                if (changedvalue.Count >= 1)
                                {
                                    spName2.Visibility = Visibility.Visible;
                                    grdusersgrp.Visibility = Visibility.Visible;
                                    stack1.Visibility = Visibility.Visible;
                                    stack3.Visibility = Visibility.Visible;
                                    spname1.Visibility = Visibility.Collapsed;
                                    stack2.Visibility = Visibility.Collapsed;
                                    pb1_LengthyTaskProgress.Visibility = Visibility.Hidden;
                                    lbl1_TaskStatus.Visibility = Visibility.Hidden;
                                    // Setting rdusers raises rdusers_Checked when it was not
                                    // already checked, which clears the second list and keeps
                                    // Collect disabled until users are loaded.
                                    rdusers.IsChecked = true;
                                    rdbcheck.IsEnabled = false;
                                    lastDateUpdated.Visibility = Visibility.Visible;
                                    btncollect.IsEnabled = false;
                                    Policylbl.Content = string.Empty;
                                    policytxt.Content = string.Empty;
                                    Policylbl.Content = "Select Objects:";
                                    policytxt.Content = "Select Groups/Users to get group policy permissions report for selected policies.";
                                }
                                else
                                {
                                    MessageBox.Show("Choose Policy Name");
                                    spname1.Visibility = Visibility.Visible;
                                    stack2.Visibility = Visibility.Visible;
                                }
                                var Pname = item.name;
                                // Names are added without duplicates, so pressing Next again after
                                // Back keeps the earlier policies and adds new ones; policies that
                                // were later unticked are not removed.
                                if (!policyselection.Contains(Pname))
                                {
                                    policyselection.Add(Pname);
                                };
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Policies Groups/Users", ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Policies Groups/Users", ex.Message);
                    }
                }               
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Policy users or groups", ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void transferpolicies(List<string> policyselect, Dictionary<string, string> type)
        {
        }

        /// <summary>
        /// Collects every directory group into the Listofgroups table. The method contains no
        /// await, so all its work, the LDAP search included, runs on the thread that calls it;
        /// Groupsfrommemory calls it inside Task.Run to keep it off the UI thread. Control updates
        /// are posted with BeginInvoke and not awaited, so they can run after this method returns.
        /// </summary>
        public async Task groups()
        {
            try
            {
                int rowcount = 0;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lbl1_TaskStatus.Text = "loading groups....";
                }));

                string tablename = "Listofgroups";
                // The table is recreated first, so the rows written below replace the previous
                // collection; if the search then fails, the table stays empty.
                CheckandCreateDBandTable(tablename);

                string formattedString = SelectedServerFQDN.Replace(".", "");
                DBName = formattedString;

                ad.ReportName = "Listofgroups";

                GetServerDetails1(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);

                ad.SelectedServerFQDN = SelectedServerFQDN;
                ad.SelectedExchangeServer = SelectedExchangeServer;
                ad.SelectedExchangeUserName = SelectedExchangeUserName;

                try
                {
                    DataTable dt = new DataTable();
                    DataTable writedt = new DataTable();
                    string SelectedDirectoryServer1 = string.Empty;
                    string SelectedDirectoryServerusername = string.Empty;
                    string Directorypassword = string.Empty;

                    // Reads the directory server and username again, into locals, from the same
                    // settings row that GetServerDetails1 uses; only these locals feed the LDAP
                    // bind.
                    DataTable SourceTable = Common.GetServerSettingsFromXML("Exchange Server Settings", SelectedServerFQDN);
                    if (SourceTable != null)
                    {
                        if (SourceTable.Rows.Count > 0)
                        {
                            if (SourceTable.Rows[0]["Exchange Server FQDN"].ToString().ToLower() == SelectedServerFQDN.ToLower())
                            {
                                SelectedDirectoryServerusername = SourceTable.Rows[0]["Directory Username"].ToString();
                                SelectedDirectoryServer1 = SourceTable.Rows[0]["Directory Server"].ToString();
                            }
                        }
                    }

                    string SelectedDirectoryServer2 = SelectedDirectoryServer1.Split('.')[0];

                    // The bind password comes from the stored credentials keyed by that username.
                    var DirectoryCredentials = ((System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(SelectedDirectoryServerusername));
                    Directorypassword = DirectoryCredentials.Password;
                    // Loads the empty, freshly created table only to get its columns for the rows
                    // added below.
                    DbTables.GetResultedTable(DBName, "Select * from " + tablename, ref dt);

                    // Binds over LDAP with explicit credentials, using the server named in
                    // settings as the search root.
                    DirectoryEntry domain = new DirectoryEntry("LDAP://" + SelectedDirectoryServer1, SelectedDirectoryServerusername, Directorypassword);
                    DirectorySearcher userSearch = new DirectorySearcher(domain);
                    userSearch.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                    userSearch.Filter = "(&(objectCategory=group)(objectClass=group))";
                    // Only objectClass and cn are requested, and these are the only attributes the
                    // loop below reads.
                    userSearch.PropertiesToLoad.Add("objectClass");
                    userSearch.PropertiesToLoad.Add("cn"); //GroupName
                    SearchResultCollection userAccounts = userSearch.FindAll();
                    this.totalCount = userAccounts.Count;

                    {
                        foreach (SearchResult accountObject in userAccounts)
                        {
                            DateTime dt1 = System.DateTime.Now;

                            dt.Rows.Add();
                            // cn[0] is the group's common name. ObjectClass holds several values
                            // and the second one is stored. DataTable column lookup falls back to
                            // a case-insensitive match, so "GroupType" reaches the Grouptype
                            // column.
                            dt.Rows[rowcount]["GroupName"] = accountObject.Properties["cn"][0];
                            dt.Rows[rowcount]["GroupType"] = accountObject.Properties["ObjectClass"][1];
                            // Session Index is the row's 0-based position in this run, e.g. the
                            // third group gets 2; numbering starts at 0 because the table was just
                            // recreated empty.
                            dt.Rows[rowcount]["Session Index"] = rowcount;
                            dt.Rows[rowcount]["Updated Date"] = dt1;
                            rowcount++;
                        }

                        // Writes all rows in one call after the search finishes; if the search or
                        // any row throws, the catch skips this line and nothing is stored.
                        DbTables.UpdateDatatable(dt, tablename.ToString(), DBName, "Select * from " + tablename.ToString());

                        // Re-enables the second page's controls but leaves Collect as it is;
                        // Groupsfrommemory enables Collect after it rereads the table.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {

                            pb1_LengthyTaskProgress.Visibility = Visibility.Collapsed;
                            lbl1_TaskStatus.Visibility = Visibility.Collapsed;
                            chkallusergrp.Visibility = Visibility.Visible;
                            btnback.IsEnabled = true;
                            btncancellation.IsEnabled = true;
                            rdusers.IsEnabled = true;
                            rdgroup.IsEnabled = true;

                        }));
                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "groups", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "servercredentials", ex.Message);
            }
        }

        /// <summary>
        /// Loads the list for whichever radio button is checked and locks the other button until
        /// loading finishes; refresh stays disabled meanwhile. With neither button checked,
        /// dBReportName keeps its previous value.
        /// </summary>
        private void Fromdb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                rdbcheck.IsEnabled = false;
                chkall.Visibility = Visibility.Collapsed;
                if (rdgroup.IsChecked == true)
                {
                    rdusers.IsEnabled = false;
                    dBReportName = "Group";


                }
                else if (rdusers.IsChecked == true)
                {
                    rdgroup.IsEnabled = false;
                    dBReportName = "Users";
                }

                UsersGroupsfrmdb();


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Collect_Group_Policies_permission", "Cannot Enumerate UGroupSelections", ex.Message);
            }
        }

        /// <summary>
        /// Shows the cached groups or users from the database and falls back to a live directory
        /// collection when the cached table has no rows. The method runs on the UI thread and has
        /// no await of its own, so the database read blocks the window; the control updates are
        /// posted through the dispatcher and run after the click handler returns.
        /// </summary>
        private async void UsersGroupsfrmdb()
        {

            try
            {
                DataTable getvaluesdatatable = new DataTable();
                if (dBReportName == "Group")
                {




                    string tblQuery = "select * from Listofgroups";
                    DbTables.GetResultedTable(DBName, tblQuery, ref getvaluesdatatable);

                    if (getvaluesdatatable.Rows.Count >= 1)
                    {
                        // The newest Updated Date across all rows is shown as the last collection
                        // time. The value is turned into a string, parsed with DateTime.Parse and
                        // formatted as "MM/dd/yyyy h:mm tt", so a time of 14:05 shows as 2:05 PM.
                        var Value = getvaluesdatatable.AsEnumerable().Max(row => row["Updated Date"]);

                        DateTime DT = DateTime.Parse(Value.ToString());

                        string L1 = DT.ToString("MM/dd/yyyy h:mm tt");


                        List<policyuser> collectclass = new List<policyuser>();
                        // ItemArray[0] is GroupName, the first column of Listofgroups, so only
                        // names are listed and the stored type is not shown.
                        for (int i = 0; i < getvaluesdatatable.Rows.Count; i++)
                        {
                            DataRow row = getvaluesdatatable.Rows[i];
                            collectclass.Add(new policyuser() { name = row.ItemArray[0].ToString() });
                        }
                        chkallusergrp.Visibility = Visibility.Visible;
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            {

                                listpolicygroupandusers.ItemsSource = collectclass;
                                lastDateUpdated.Visibility = Visibility.Visible;
                                lastDateUpdated.Text = "";
                                lastDateUpdated.Text = "Last data collection time: " + L1;
                                pb1_LengthyTaskProgress.Visibility = Visibility.Collapsed;
                                lbl1_TaskStatus.Visibility = Visibility.Collapsed;
                                chkallusergrp.Visibility = Visibility.Visible;
                                btnback.IsEnabled = true;
                                btncollect.IsEnabled = true;
                                btncancellation.IsEnabled = true;
                                rdbcheck.IsEnabled = true;
                                rdusers.IsEnabled = true;
                                rdgroup.IsEnabled = true;
                                rdbcheck.Visibility = Visibility.Visible;
                            };
                        }));



                    }

                    else
                    {

                        // An empty cache starts a directory collection; Groupsfrommemory then
                        // rereads the table with the same query.
                        Groupsfrommemory(tblQuery, getvaluesdatatable);
                    }
                }
                else if (dBReportName == "Users")
                {
                    string tblQuery = "select * from ListOfSamAccountUsers";
                    DbTables.GetResultedTable(DBName, tblQuery, ref getvaluesdatatable);

                    if (getvaluesdatatable.Rows.Count >= 1)
                    {
                        var Value = getvaluesdatatable.AsEnumerable().Max(row => row["Updated Date"]);

                        DateTime DT = DateTime.Parse(Value.ToString());

                        string L1 = DT.ToString("MM/dd/yyyy h:mm tt");

                        List<policyuser> collectclass = new List<policyuser>();
                        for (int i = 0; i < getvaluesdatatable.Rows.Count; i++)
                        {
                            // ItemArray[0] is UsersName here, the samAccountName stored by
                            // lstusers.
                            DataRow row = getvaluesdatatable.Rows[i];
                            collectclass.Add(new policyuser() { name = row.ItemArray[0].ToString() });
                        }
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            {
                                listpolicygroupandusers.ItemsSource = collectclass;
                                lastDateUpdated.Visibility = Visibility.Visible;
                                lastDateUpdated.Text = "";
                                lastDateUpdated.Text = "Last data collection time: " + L1;
                                pb1_LengthyTaskProgress.Visibility = Visibility.Collapsed;
                                lbl1_TaskStatus.Visibility = Visibility.Collapsed;
                                chkallusergrp.Visibility = Visibility.Visible;
                                btnback.IsEnabled = true;
                                btncollect.IsEnabled = true;
                                btncancellation.IsEnabled = true;
                                rdbcheck.IsEnabled = true;
                                rdusers.IsEnabled = true;
                                rdgroup.IsEnabled = true;
                                rdbcheck.Visibility = Visibility.Visible;


                            };
                        }));
                    }
                    else
                    {

                        // Same fallback for users: an empty ListOfSamAccountUsers table starts a
                        // directory collection.
                        UsersFromMemory(tblQuery, getvaluesdatatable);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "users/groups", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread. It disables the second page's controls and shows progress, awaits
        /// groups() on a pool thread, then rereads the table and rebinds the list. Collect, Fromdb
        /// and the other controls come back only when the reread returns at least one row. rdgroup
        /// is not re-enabled here; groups() posts its own update that enables it after a successful
        /// write.
        /// </summary>
        public async void Groupsfrommemory(string tblQuery, DataTable getvaluesdatatable)
        {
            stack3.Visibility = Visibility.Visible;
            lbl1_TaskStatus.Text = "";
            lbl1_TaskStatus.Text = "loading groups....";
            pb1_LengthyTaskProgress.Visibility = Visibility.Visible;
            lbl1_TaskStatus.Visibility = Visibility.Visible;
            chkallusergrp.Visibility = Visibility.Collapsed;
            btnback.IsEnabled = false;
            btncollect.IsEnabled = false;
            btncancellation.IsEnabled = true;
            rdusers.IsEnabled = false;
            rdgroup.IsEnabled = false;
            Fromdb.IsEnabled = false;
            // groups() catches and logs its own exceptions, so this await completes normally even
            // when the collection fails, and the reread below still runs.
            await Task.Run(async () =>
            {
                await groups();
            });
            btncollect.IsEnabled = false;
            listpolicygroupandusers.ItemsSource = null;
            DbTables.GetResultedTable(DBName, tblQuery, ref getvaluesdatatable);
            if (getvaluesdatatable.Rows.Count >= 1)
            {
                var Value = getvaluesdatatable.AsEnumerable().Max(row => row["Updated Date"]);

                DateTime DT = DateTime.Parse(Value.ToString());

                string L1 = DT.ToString("MM/dd/yyyy h:mm tt");

                List<policyuser> collectclass = new List<policyuser>();
                for (int i = 0; i < getvaluesdatatable.Rows.Count; i++)
                {
                    DataRow row = getvaluesdatatable.Rows[i];
                    collectclass.Add(new policyuser() { name = row.ItemArray[0].ToString() });
                }
                listpolicygroupandusers.ItemsSource = collectclass;
                lastDateUpdated.Visibility = Visibility.Visible;
                lastDateUpdated.Text = "";
                lastDateUpdated.Text = "Last data collection time: " + L1;
                pb1_LengthyTaskProgress.Visibility = Visibility.Collapsed;
                lbl1_TaskStatus.Visibility = Visibility.Collapsed;
                chkallusergrp.Visibility = Visibility.Visible;
                btnback.IsEnabled = true;
                btncollect.IsEnabled = true;
                btncancellation.IsEnabled = true;
                rdusers.IsEnabled = true;
                rdbcheck.IsEnabled = true;
                Fromdb.IsEnabled = true;
                rdbcheck.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Users counterpart of Groupsfrommemory. It clears the list before collecting and wraps
        /// everything in a try, so an exception such as a date that cannot be parsed is logged
        /// instead of leaving the async void method.
        /// </summary>
        public async void UsersFromMemory(string tblQuery, DataTable getvaluesdatatable)
        {
            try
            {
                stack3.Visibility = Visibility.Visible;
                lbl1_TaskStatus.Text = "";
                lbl1_TaskStatus.Text = "loading users....";
                pb1_LengthyTaskProgress.Visibility = Visibility.Visible;
                lbl1_TaskStatus.Visibility = Visibility.Visible;
                btnback.IsEnabled = false;
                btncollect.IsEnabled = false;
                btncancellation.IsEnabled = true;
                rdusers.IsEnabled = false;
                rdgroup.IsEnabled = false;
                Fromdb.IsEnabled = false;
                listpolicygroupandusers.ItemsSource = null;
                await Task.Run(async () =>
                {
                    await lstusers();
                });
                DbTables.GetResultedTable(DBName, tblQuery, ref getvaluesdatatable);
                if (getvaluesdatatable.Rows.Count >= 1)
                {
                    var Value = getvaluesdatatable.AsEnumerable().Max(row => row["Updated Date"]);

                    DateTime DT = DateTime.Parse(Value.ToString());

                    string L1 = DT.ToString("MM/dd/yyyy h:mm tt");

                    List<policyuser> collectclass = new List<policyuser>();
                    for (int i = 0; i < getvaluesdatatable.Rows.Count; i++)
                    {
                        DataRow row = getvaluesdatatable.Rows[i];
                        collectclass.Add(new policyuser() { name = row.ItemArray[0].ToString() });
                    }
                    listpolicygroupandusers.ItemsSource = collectclass;
                    lastDateUpdated.Visibility = Visibility.Visible;
                    lastDateUpdated.Text = "";
                    lastDateUpdated.Text = "Last data collection time: " + L1;
                    pb1_LengthyTaskProgress.Visibility = Visibility.Collapsed;
                    lbl1_TaskStatus.Visibility = Visibility.Collapsed;
                    chkallusergrp.Visibility = Visibility.Visible;
                    btnback.IsEnabled = true;
                    btncollect.IsEnabled = true;
                    btncancellation.IsEnabled = true;
                    rdbcheck.Visibility = Visibility.Visible;
                    rdgroup.IsEnabled = true;
                    rdusers.IsEnabled = true;
                    Fromdb.IsEnabled = true;
                    rdbcheck.IsEnabled = true;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "GetusersfromMemory", ex.Message);
            }
        }
        /// <summary>
        /// Collects the samAccountName of every directory user into ListOfSamAccountUsers. Like
        /// groups(), it has no await and does all its work on the calling thread. The table is
        /// recreated before the cancel check, so a cancelled run leaves the table empty, and
        /// UsersFromMemory then finds no rows.
        /// </summary>
        public async Task lstusers()
        {
            try
            {
                int rowcount = 0;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lbl1_TaskStatus.Text = "loading users....";
                }));

                string formattedString = SelectedServerFQDN.Replace(".", "");
                DBName = formattedString;

                string tablename = "ListOfSamAccountUsers";
                ad.ReportName = "ListOfSamAccountUsers";

                GetServerDetails1(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion, ref SelectedDirectoryServer, ref SelectedDirectoryUserName, ref SelectedDirectoryPassword);

                ad.SelectedServerFQDN = SelectedServerFQDN;
                ad.SelectedExchangeServer = SelectedExchangeServer;
                ad.SelectedExchangeUserName = SelectedExchangeUserName;

                CheckandCreateDBandTable(tablename);

                try
                {
                    DataTable dt = new DataTable();
                    DataTable writedt = new DataTable();
                    string SelectedDirectoryServer1 = string.Empty;
                    string SelectedDirectoryServerusername = string.Empty;
                    string Directorypassword = string.Empty;

                    DataTable SourceTable = Common.GetServerSettingsFromXML("Exchange Server Settings", SelectedServerFQDN);
                    if (SourceTable != null)
                    {
                        if (SourceTable.Rows.Count > 0)
                        {
                            if (SourceTable.Rows[0]["Exchange Server FQDN"].ToString().ToLower() == SelectedServerFQDN.ToLower())
                            {
                                SelectedDirectoryServerusername = SourceTable.Rows[0]["Directory Username"].ToString();
                                SelectedDirectoryServer1 = SourceTable.Rows[0]["Directory Server"].ToString();
                            }
                        }
                    }

                    string SelectedDirectoryServer2 = SelectedDirectoryServer1.Split('.')[0];

                    var DirectoryCredentials = ((System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(SelectedDirectoryServerusername));
                    Directorypassword = DirectoryCredentials.Password;

                    // Loads the empty table for its columns; the Rows.Clear below keeps the
                    // row-index arithmetic correct even if rows were returned.
                    DbTables.GetResultedTable(DBName, "Select * from " + tablename, ref dt);
                    if (_IsReportCollectionCancelled)
                    {
                        return;
                    }
                    else
                    {
                        DirectoryEntry domain = new DirectoryEntry("LDAP://" + SelectedDirectoryServer1, SelectedDirectoryServerusername, Directorypassword);
                        DirectorySearcher userSearch = new DirectorySearcher(domain);
                        userSearch.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                        // The filter keeps only user objects whose category is person, which
                        // separates people from computer accounts that also carry the user class.
                        userSearch.Filter = "(&(objectCategory=person)(objectClass=user))";

                        userSearch.PropertiesToLoad.Add("samAccountName");
                        SearchResultCollection userAccounts = userSearch.FindAll();
                        this.totalCount = userAccounts.Count;
                        dt.Rows.Clear();

                        foreach (SearchResult accountObject in userAccounts)
                        {
                            dt.Rows.Add();

                            DateTime dt1 = System.DateTime.Now;

                            // Only samAccountName was requested, and [0] takes its single value.
                            // Rows follow the same empty-table arithmetic as in groups(): the
                            // first account lands in row 0 with Session Index 0.
                            dt.Rows[rowcount]["UsersName"] = accountObject.Properties["samAccountName"][0];
                            dt.Rows[rowcount]["Session Index"] = rowcount;
                            dt.Rows[rowcount]["Updated Date"] = dt1;
                            rowcount++;

                        };


                        DbTables.UpdateDatatable(dt, tablename.ToString(), DBName, "Select * from " + tablename.ToString());
                        // Unlike the update in groups(), this posted update also enables Collect
                        // and shows the refresh button.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            pb1_LengthyTaskProgress.Visibility = Visibility.Collapsed;
                            lbl1_TaskStatus.Visibility = Visibility.Collapsed;
                            chkallusergrp.Visibility = Visibility.Visible;
                            rdbcheck.Visibility = Visibility.Visible;
                            btnback.IsEnabled = true;
                            btncancellation.IsEnabled = true;
                            rdgroup.IsEnabled = true;
                            rdusers.IsEnabled = true;
                            btncollect.IsEnabled = true;

                        }));
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Collect_Users_Gpo", "Cannot Enumerate users to list in GroupsandUsersPolicycategory", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "listofusers", ex.Message);
            }
        }

        /// <summary>
        /// Refresh re-collects from the directory for the checked radio button, whether or not the
        /// cache has rows. The posted action that blanks the status text and unticks select-all is
        /// queued, so it runs only after this handler returns, which is after the loading text
        /// below has been set.
        /// </summary>
        private void rdbcheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable getvaluesdatatable = new DataTable();
                string tblQuery = string.Empty;
                chkall.Visibility = Visibility.Collapsed;
                chkallusergrp.Visibility = Visibility.Collapsed;
                listpolicygroupandusers.ItemsSource = null;
                btncollect.IsEnabled = false;
                rdbcheck.IsEnabled = false;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lbl1_TaskStatus.Text = "";
                    chkallusergrp.IsChecked = false;
                }));

                if (rdgroup.IsChecked == true)
                {
                    pb1_LengthyTaskProgress.Visibility = Visibility.Visible;
                    lbl1_TaskStatus.Visibility = Visibility.Visible;
                    lbl1_TaskStatus.Text = "loading groups....";
                    tblQuery = "select * from Listofgroups";
                    btnback.IsEnabled = false;
                    btncancellation.IsEnabled = true;
                    Groupsfrommemory(tblQuery, getvaluesdatatable);
                }
                else if (rdusers.IsChecked == true)
                {
                    pb1_LengthyTaskProgress.Visibility = Visibility.Visible;
                    lbl1_TaskStatus.Visibility = Visibility.Visible;
                    lbl1_TaskStatus.Text = "loading users....";
                    tblQuery = "select * from ListOfSamAccountUsers";
                    btnback.IsEnabled = false;
                    btncancellation.IsEnabled = true;
                    UsersFromMemory(tblQuery, getvaluesdatatable);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Collect_Group_Policies_Permission", "Cannot Enumerate UserSelectionAsync Method", ex.Message);
            }
        }
        /// <summary>
        /// Awaits groups() or lstusers() directly, so their whole collection runs on the calling
        /// thread, which is the UI thread for a UI caller. It locks the other radio button and
        /// refresh, and relies on the posted update of the method it calls to re-enable them.
        /// </summary>
        private async void GroupUserSelection()
        {
            try
            {
                rdbcheck.IsEnabled = false;
                if (rdgroup.IsChecked == true)
                {
                    rdusers.IsEnabled = false;
                    await groups();
                }
                else if (rdusers.IsChecked == true)
                {
                    rdgroup.IsEnabled = false;
                    await lstusers();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Collect_Group_Policies_permission", "Cannot Enumerate UGroupSelections", ex.Message);
            }
        }

        /// <summary>
        /// Space toggles the checkbox of the selected row by finding the element named chkusergrp
        /// inside that row's container. With no row selected, or a row whose container has not been
        /// generated, no checkbox is found, the null access throws, and the catch logs it.
        /// </summary>
        private void listpolicygroupandusers_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    if (!(sender is CheckBox))
                    {
                        var item = listpolicygroupandusers.SelectedIndex;
                        ListViewItem line = (ListViewItem)listpolicygroupandusers.ItemContainerGenerator.ContainerFromIndex(item);
                        var myChildItem = FindVisualChild<CheckBox>(line, "chkusergrp");

                        if (myChildItem.IsChecked == true)
                        {
                            myChildItem.IsChecked = false;
                        }
                        else
                        {
                            myChildItem.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "listpolicygroupandusers_PreviewKeyDown", ex.Message);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree below obj that returns the first element of type
        /// childItem whose Name matches, checking each child before its descendants, and returns
        /// null when nothing matches. An exception is caught and logged at the level where it
        /// happens, and that level returns null, so its parent goes on to the next sibling.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)
            where childItem : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is childItem && (child as FrameworkElement).Name.Equals(name))
                        return (childItem)child;

                    childItem childOfChild = FindVisualChild<childItem>(child, name);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "FindVisualChild", ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Second-list counterpart of chkpolicy_Checked: select-all is ticked once every row's
        /// checkbox flag is true.
        /// </summary>
        private void chkusergrp_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            var Value = ck.IsChecked.Value;
            var Value1 = ck.IsChecked.Value.ToString();
            var usercollect = listpolicygroupandusers.ItemsSource as List<policyuser>;
            var selectClass = from i in (usercollect) where i.checkbox == true select i;
            if (usercollect.Count == selectClass.Count())
            {
                chkallusergrp.IsChecked = true;
            }
        }

        /// <summary>
        /// Unticking any row clears the second list's select-all and leaves the other rows
        /// unchanged.
        /// </summary>
        private void chkusergrp_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            var Value = ck.IsChecked.Value;
            var Value1 = ck.IsChecked.Value.ToString();
            var usercollect = listpolicygroupandusers.ItemsSource as List<policyuser>;

            var selectClass = from i in (usercollect) where i.checkbox == true select i;
            if (Value == false)
            {
                chkallusergrp.IsChecked = false;
            }
        }
        /// <summary>
        /// Collect takes the type from the radio buttons, "Group" or "User", and then records each
        /// ticked name with that type. With nothing ticked, getdvalues stays as it was and the
        /// window still closes with a true result.
        /// </summary>
        private void btncollect_Click(object sender, RoutedEventArgs e)
        {
            var changedvalue = listpolicygroupandusers.ItemsSource as List<policyuser>;
            var selectclass = from i in (changedvalue) where i.checkbox == true select i;
            foreach (var item in selectclass)
            {
                if (changedvalue.Count >= 1)
                {
                    if (rdgroup.IsChecked == true)
                    {
                        checktypes = "Group";
                    }
                    else if (rdusers.IsChecked == true)
                    {
                        checktypes = "User";
                    }
                }
                else
                {
                    MessageBox.Show("Ensure Groups/Users");
                    spName2.Visibility = Visibility.Visible;
                }
            }
            foreach (var item in selectclass)
            {
                var GroupUsersName = item.name;
                // The dictionary is keyed by name. A name already present, including one left
                // from an earlier Collect on this instance, takes the current type.
                getdvalues[GroupUsersName] = checktypes;

                {
                    transferpolicies(policyselection, getdvalues);
                }
            }
            // DialogResult can be set only on a window opened with ShowDialog; setting it to true
            // closes the window and makes ShowDialog return true, after which policyselection and
            // getdvalues hold the choices.
            this.DialogResult = true;
            this.Close();
        }


        /// <summary>
        /// Returns to the policy page but keeps the second list, its ticks and the recorded policy
        /// names. Because the second list keeps its items, a later Next takes the branch that
        /// records that list's names and does not reread the policy ticks.
        /// </summary>
        private void btnback_Click(object sender, RoutedEventArgs e)
        {
            chkall.Visibility = Visibility.Visible;
            stack1.Visibility = Visibility.Collapsed;
            grdusersgrp.Visibility = Visibility.Collapsed;
            stack3.Visibility = Visibility.Collapsed;
            spname1.Visibility = Visibility.Visible;
            stack2.Visibility = Visibility.Visible;
            spName2.Visibility = Visibility.Collapsed;
            Policylbl.Visibility = Visibility.Visible;
            Policylbl.Content = "";
            policytxt.Margin = new Thickness(0, 5, 5, 5);

            Policylbl.Content = "Policies Name:";
            policytxt.Content = "Select policies to generate group policy permissions report.";


        }

        /// <summary>
        /// Closes without setting DialogResult, so a ShowDialog caller gets false, as with
        /// btnCancel and Escape.
        /// </summary>
        private void btncancellation_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void chkallusergrp_Click(object sender, RoutedEventArgs e)
        {
            if (chkallusergrp.IsChecked.Value)
            {
                chktrueusergrp(true);
            }
            else
            {
                chktrueusergrp(false);
            }
        }
    
        /// <summary>
        /// Same rebuild as SelectAll, for the second list: new policyuser objects with the same
        /// names and the requested flag replace ItemsSource, and an error is logged.
        /// </summary>
        private void chktrueusergrp(bool checkedvalues)
        {
            List<policyuser> list = new List<policyuser>();
            try
            {
                foreach (var item in listpolicygroupandusers.Items)
                {
                    var usernme = (item as policyuser).name;
                    if (checkedvalues)
                    {
                        if (chkallusergrp.IsChecked == true)
                        {
                            list.Add(new policyuser()
                            {
                                checkbox = true,
                                name = usernme,
                            });
                        }
                    }
                    else
                    {
                        list.Add(new policyuser()
                        {
                            checkbox = false,
                            name = usernme,
                        });
                    }
                }
                listpolicygroupandusers.ItemsSource = list;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "Check users/group", ex.Message);
            }
        }

        /// <summary>
        /// Handled at window level while the event tunnels down, so Escape closes the window before
        /// any child control sees the key; exceptions here are swallowed without logging.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Switching to groups replaces the list with a new empty list, so Items.Count is 0 right
        /// afterwards: Collect is disabled and refresh hidden until Fromdb loads groups.
        /// </summary>
        private void rdgroup_Checked(object sender, RoutedEventArgs e)
        {
            lastDateUpdated.Visibility = Visibility.Collapsed;
            chkallusergrp.Visibility = Visibility.Collapsed;
            listpolicygroupandusers.ItemsSource = new List<policyuser>();
            if (listpolicygroupandusers.Items.Count == 0)
            {
                btncollect.IsEnabled = false;
                rdbcheck.Visibility = Visibility.Collapsed;
            }
            else
            {
                btncollect.IsEnabled = true;
            }
        }

        /// <summary>
        /// Users counterpart: the list is emptied, so Collect stays disabled and refresh hidden
        /// until Fromdb loads users.
        /// </summary>
        private void rdusers_Checked(object sender, RoutedEventArgs e)
        {
            lastDateUpdated.Visibility = Visibility.Collapsed;
            chkallusergrp.Visibility = Visibility.Collapsed;
            listpolicygroupandusers.ItemsSource = new List<policyuser>();
            if (listpolicygroupandusers.Items.Count == 0)
            {
                btncollect.IsEnabled = false;
                rdbcheck.Visibility = Visibility.Collapsed;
            }
            else
            {
                btncollect.IsEnabled = true;
            }         
        }

        /// <summary>
        /// Same space-key toggle for the policy list, looking for the element named chkpolicy
        /// inside the selected row.
        /// </summary>
        private void listpolicyname_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    if (!(sender is CheckBox))
                    {
                        var item = listpolicyname.SelectedIndex;
                        ListViewItem line = (ListViewItem)listpolicyname.ItemContainerGenerator.ContainerFromIndex(item);
                        var myChildItem = FindVisualChild<CheckBox>(line, "chkpolicy");

                        if (myChildItem.IsChecked == true)
                        {
                            myChildItem.IsChecked = false;
                        }
                        else
                        {
                            myChildItem.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "listpolicyname_PreviewKeyDown", ex.Message);
            }
        }
    }
}
