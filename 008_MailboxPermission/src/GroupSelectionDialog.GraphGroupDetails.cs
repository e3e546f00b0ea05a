/*
 * Builds the group list shown in the selection dialog. A worker thread connects to Microsoft Graph
 * with the app's client-secret credential and narrows a user list by the attribute rules in
 * lstAttMapping, and optionally by licence. It writes the users and every tenant group into the
 * SQLite database opened through OpenSqlConnection, then calls JoinGroup once per group inside a
 * transaction. It reads DistroGroupsBase back and binds the non-room-list rows, sorted by name, to
 * lstGroups through the dispatcher. Any failure is logged, and the finally block always commits
 * the connection and hides the busy panel.
 */
#pragma warning disable CS8600, CS8601, CS8602, CS8603, CS8604, CS8618, CS8625, CS8629
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Windows;
using SPOnlineReporter.RecipientPickers;
using Microsoft.Graph.Models;
using Microsoft.Graph.Groups.Item.Members;
using Microsoft.Graph.Groups;
using Azure.Identity;
using Pelvera.Office.Application.Logging;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for GroupSelectionDialog.xaml
    /// </summary>
    public partial class GroupSelectionDialog : Window
    {
        /// <summary>
        /// Starts a worker thread that runs GetGroupDetails, so the Graph calls and database work
        /// below run off the UI thread. Only the UI updates are posted to the dispatcher.
        /// </summary>
        private void WindChecker()
        {
            Thread thread = new Thread(GetGroupDetails);
            thread.Start();
        }

        /// <summary>
        /// Does the Graph calls, database writes and list filling for the dialog. It must run off
        /// the UI thread, because every Graph call blocks on .Result or .Wait().
        /// </summary>
        private void GetGroupDetails()
        {
            // When called on the UI thread, this starts the whole method on a worker thread
            // and returns at once, so the UI thread is not blocked.
            if (panel.Dispatcher.CheckAccess())
            {
                Action pars = new Action(GetGroupDetails);
                new Thread(new ThreadStart(pars)).Start();
                return;
            }
            else
            {

                try
                {
                    List<UsersInformation> objUsersList = new List<UsersInformation>();
                    // Uses the app-only client-secret flow with the tenant, client id and secret
                    // held in Valuestore, so no signed-in user is needed. GraphClient is then used
                    // for the licence lookup and for both group enumerations below.
                    var GraphClientCred = new ClientSecretCredential(MailSuite.Support.Valuestore.AppTenantId, MailSuite.Support.Valuestore.AppClientId, MailSuite.Support.Valuestore.AppClientSecret);
                    GraphServiceClient GraphClient = new GraphServiceClient(GraphClientCred,Util.GraphConnectionStrings.Scopes);

                    // Each mapping narrows objUsersList further, so all rules combine with AND.
                    // Attribute names that match no case leave the list unchanged, because the
                    // switch has no default.
                    foreach (UserAttributeMain.SearchAttributeMapping mapp in lstAttMapping)
                    {
                        switch (mapp.attribute)
                        {
                            case "Department":
                                // Both sides go through ToString().ToLower(), so the match is
                                // exact but case-insensitive. The Not_ variants keep every user
                                // whose value differs.
                                objUsersList = objUsersList.Where(o => o.Department.ToString().ToLower() == mapp.value.ToString().ToLower()).ToList();
                                break;
                            case "Not_Department":
                                objUsersList = objUsersList.Where(o => o.Department.ToString().ToLower() != mapp.value.ToString().ToLower()).ToList();
                                break;
                            case "JobTitle":
                                objUsersList = objUsersList.Where(o => o.Title.ToString().ToLower() == mapp.value.ToString().ToLower()).ToList();
                                break;
                            case "Not_JobTitle":
                                objUsersList = objUsersList.Where(o => o.Title.ToString().ToLower() != mapp.value.ToString().ToLower()).ToList();
                                break;
                            case "Country":
                                objUsersList = objUsersList.Where(o => o.Country.ToString().ToLower() == mapp.value.ToString().ToLower()).ToList();
                                break;
                            case "Not_Country":
                                objUsersList = objUsersList.Where(o => o.Country.ToString().ToLower() != mapp.value.ToString().ToLower()).ToList();
                                break;
                            case "State":
                                objUsersList = objUsersList.Where(o => o.State.ToString().ToLower() == mapp.value.ToString().ToLower()).ToList();
                                break;
                            case "Not_State":
                                objUsersList = objUsersList.Where(o => o.State.ToString().ToLower() != mapp.value.ToString().ToLower()).ToList();
                                break;

                            case "UsageLocation":
                                {
                                    // The value is split on ',' and only the first part is
                                    // compared. For example, "US,United States" gives the code
                                    // "US", which is matched against UsageLocation.
                                    string countryCode = mapp.value.Split(',')[0];
                                    objUsersList = objUsersList.Where(o => o.UsageLocation.ToString().ToLower() == countryCode.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Not_UsageLocation":
                                {
                                    string countryCode = mapp.value.Split(',')[0];
                                    objUsersList = objUsersList.Where(o => o.UsageLocation.ToString().ToLower() != countryCode.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Created":
                                {
                                    // The value holds two dates separated by ';', and new
                                    // DateTime(1, 1, 1) (DateTime.MinValue) marks an open bound.
                                    // If both bounds are set, the filter is an inclusive range. If
                                    // only the first is set, it keeps values on or after it. If
                                    // only the second is set, it keeps values on or before it. If
                                    // both are MinValue, nothing is filtered. A value with no ';'
                                    // throws at [1], and the outer catch abandons the whole run.
                                    DateTime startDate = Convert.ToDateTime(mapp.value.Split(';')[0]);
                                    DateTime endDate = Convert.ToDateTime(mapp.value.Split(';')[1]);

                                    if (startDate != new DateTime(1, 1, 1) && endDate != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.CreatedDate >= startDate && o.CreatedDate <= endDate).ToList();
                                    else if (startDate != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.CreatedDate >= startDate).ToList();
                                    else if (endDate != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.CreatedDate <= endDate).ToList();
                                }
                                break;
                            case "Not_Created":
                                {
                                    // The negated form only applies when both bounds are set. It
                                    // then removes users whose CreatedDate falls inside the
                                    // inclusive range. A one-sided value leaves the list
                                    // unchanged.
                                    DateTime startDate = Convert.ToDateTime(mapp.value.Split(';')[0]);
                                    DateTime endDate = Convert.ToDateTime(mapp.value.Split(';')[1]);

                                    if (startDate != new DateTime(1, 1, 1) && endDate != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => !(o.CreatedDate >= startDate && o.CreatedDate <= endDate)).ToList();
                                }
                                break;
                            case "LastPasswordChange":
                                {
                                    // Uses the same open-bound rules as Created, applied to
                                    // LastPasswordChange.
                                    DateTime startDatePassword = Convert.ToDateTime(mapp.value.Split(';')[0]);
                                    DateTime endDatePassword = Convert.ToDateTime(mapp.value.Split(';')[1]);

                                    if (startDatePassword != new DateTime(1, 1, 1) && endDatePassword != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.LastPasswordChange >= startDatePassword && o.LastPasswordChange <= endDatePassword).ToList();
                                    else if (startDatePassword != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.LastPasswordChange >= startDatePassword).ToList();
                                    else if (endDatePassword != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.LastPasswordChange <= endDatePassword).ToList();
                                }
                                break;
                            case "Not_LastPasswordChange":
                                {
                                    DateTime startDatePassword = Convert.ToDateTime(mapp.value.Split(';')[0]);
                                    DateTime endDatePassword = Convert.ToDateTime(mapp.value.Split(';')[1]);

                                    // Uses the same rule as Not_Created: the inclusive range is
                                    // excluded only when both bounds are set.
                                    if (startDatePassword != new DateTime(1, 1, 1) && endDatePassword != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => !(o.LastPasswordChange >= startDatePassword && o.LastPasswordChange <= endDatePassword)).ToList();
                                }
                                break;
                            case "LastLogonTime":
                                {
                                    // Uses the same open-bound rules as Created, applied to
                                    // LastLogonTime.
                                    DateTime LastlogonstartDate = Convert.ToDateTime(mapp.value.Split(';')[0]);
                                    DateTime LastlogonendDate = Convert.ToDateTime(mapp.value.Split(';')[1]);

                                    if (LastlogonstartDate != new DateTime(1, 1, 1) && LastlogonendDate != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.LastLogonTime >= LastlogonstartDate && o.LastLogonTime <= LastlogonendDate).ToList();
                                    else if (LastlogonstartDate != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.LastLogonTime >= LastlogonstartDate).ToList();
                                    else if (LastlogonendDate != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => o.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                break;
                            case "Not_LastLogonTime":
                                {
                                    DateTime LastlogonstartDate = Convert.ToDateTime(mapp.value.Split(';')[0]);
                                    DateTime LastlogonendDate = Convert.ToDateTime(mapp.value.Split(';')[1]);

                                    // Excludes the inclusive LastLogonTime range only when both
                                    // bounds are set.
                                    if (LastlogonstartDate != new DateTime(1, 1, 1) && LastlogonendDate != new DateTime(1, 1, 1))
                                        objUsersList = objUsersList.Where(o => !(o.LastLogonTime >= LastlogonstartDate && o.LastLogonTime <= LastlogonendDate)).ToList();
                                }
                                break;
                        }
                    }



                    List<UsersInformation> objLicUsersList = new List<UsersInformation>();
                    // An empty licSelectedUser skips licence filtering entirely, and the
                    // attribute-filtered list is used as is.
                    if (licSelectedUser != "")
                    {
                        // Reads the licence details of the chosen user and blocks this worker
                        // thread until Graph answers.
                        var usrLic = GraphClient.Users[licSelectedUser].LicenseDetails.GetAsync().Result;
                        var collUL = usrLic.Value;
                        // Filtering only happens when that user has at least one licence.
                        // Otherwise objUsersList is kept unchanged.
                        if (collUL.Select(i => i.SkuPartNumber).ToList().Count > 0)
                        {
                            foreach (var value in objUsersList)
                            {
                                // Users with an empty GUID are never checked, so they do not
                                // appear in the licensed result.
                                if (value.GUID != "")
                                {
                                    bool IsLicensed = IsUserLicensed(collUL, value.GUID, GraphClient);
                                    if (IsLicensed)
                                        objLicUsersList.Add(value);
                                }
                            }
                            // The licensed subset replaces the working list, and everything below
                            // works only with these users.
                            objUsersList = objLicUsersList;
                            objLicUsersList = null;
                        }
                    }

                    // recordsTable holds the final user set. It is written to the database here
                    // and is also passed to every JoinGroup call below.
                    DataTable recordsTable = ObjGroups.ConvertToDataTable<UsersInformation>(objUsersList);
                    dbConn = OpenSqlConnection();
                    SQLiteTransaction dbTrans = dbConn.BeginTransaction();
                    // The first call runs inside the transaction opened on the line above, which
                    // uses the same connection that all later steps share.
                    FillData(dbConn, dbTrans, recordsTable, "DomainUsers", "CREATE TABLE [Users] ([UPN] TEXT, [MailNickname] TEXT, [Id] TEXT, [Department] TEXT, [GUID] TEXT, [UsageLocation] TEXT, [Country] TEXT, [State] TEXT, [City] TEXT, [LastPasswordChange] DATETIME, [CreatedDate] DATETIME, [LastLogonTime] DATETIME)");
                    // lstGroupColl is re-created on each run, so groups from an earlier run do not
                    // build up.
                    lstGroupColl = new Collection<MyGroup>();
                    // Only the first page of groups is returned here; the PageIterator below
                    // fetches the following pages through GraphClient.
                    Microsoft.Graph.Models.GroupCollectionResponse DistributionGrps = GraphClient.Groups.GetAsync().Result;
                    var pageIterator = PageIterator<Microsoft.Graph.Models.Group, GroupCollectionResponse>
    .CreatePageIterator(
        GraphClient,
        DistributionGrps,
        (m) =>
        {
            MyGroup g = new MyGroup();
            g.Id = m.Id;
            g.DisplayName = m.DisplayName;
            g.Mail = m.Mail;
            // GroupTypes is reduced to its first entry, which is null for a group with no type
            // entries.
            g.ObjectType = m.GroupTypes.FirstOrDefault();
            g.MailNickName = m.MailNickname;

            lstGroupColl.Add(g);
            // Returning true tells the iterator to keep going, so every group on every page is
            // collected.
            return true;
        });
                    // Wait() blocks until all pages have been visited, so lstGroupColl is complete
                    // before it is converted.
                    pageIterator.IterateAsync().Wait();
                    DataTable Groupstable = ObjGroups.ConvertToDataTable<MyGroup>(lstGroupColl);
                    FillData(dbConn, dbTrans, Groupstable, "DistroGroupsBase", "CREATE TABLE [DistroGroupsBase] ([Id] TEXT, [DisplayName] TEXT, [Mail] TEXT, [ObjectType] TEXT, [MailNickName] TEXT)");
                    GroupCollection objGroupsColl = new GroupCollection();
                    Collection<MyGroup> DGroups = new Collection<MyGroup>();
                    // Runs the same group query a second time. Its results go into DGroups, which
                    // feed the JoinGroup pass instead of the DistroGroupsBase table.
                    var objRecGroup = GraphClient.Groups.GetAsync().Result;
                    var pageIterator1 = PageIterator<Microsoft.Graph.Models.Group, GroupCollectionResponse>
.CreatePageIterator(
    GraphClient,
    objRecGroup,
    (m) =>
    {
        MyGroup g = new MyGroup();
        g.Id = m.Id;
        g.DisplayName = m.DisplayName;
        g.Mail = m.Mail;
        g.ObjectType = m.GroupTypes.FirstOrDefault();
        g.MailNickName = m.MailNickname;

        DGroups.Add(g);
        return true;
    });
                    pageIterator1.IterateAsync().Wait();
                    objGroupsColl.myDistributionGroups = DGroups;
                    objGroupsColl.myUnifiedGroups = new Microsoft.Graph.Models.GroupCollectionResponse();
                    if (objGroupsColl != null)
                    {
                        if (objGroupsColl.myDistributionGroups != null)
                        {
                            // Opens a new transaction on the same connection. The using block
                            // disposes it once the loop has been committed.
                            using (dbTrans = dbConn.BeginTransaction())
                            {
                                foreach (MyGroup group in objGroupsColl.myDistributionGroups)
                                {
                                    try
                                    {
                                        // A group with a null Mail is passed as "ROOMLIST", and
                                        // the display step later drops rows carrying that marker.
                                        // Every group here is labelled "Distribution group".
                                        JoinGroup(group.DisplayName, group.Mail, group.MailNickName, "Distribution group", (group.Mail == null ? "ROOMLIST" : ""), group.Id, recordsTable, dbConn, dbTrans);
                                    }
                                    catch (Exception ex)
                                    {
                                        // The try sits around each group, so one failing group is
                                        // logged with its display name and the loop moves on to
                                        // the rest.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("SearchGroups", "GetGroupDetails.DistGroupsEnrich()", ex.Message + " -> " + group.DisplayName);
                                    }
                                }
                                // Commits once after the loop, so all successful JoinGroup writes
                                // for this pass are stored together.
                                dbTrans.Commit();
                            }
                        }
                        if (objGroupsColl.myUnifiedGroups != null
                            )
                        {
                            string grpType = "";
                            using (dbTrans = dbConn.BeginTransaction())
                            {
                                foreach (MyGroup group in objGroupsColl.myUnifiedGroups)
                                {
                                    try
                                    {
                                        if (group.GroupTypes.ToList().ToString() == "Unified")
                                            grpType = "Security";
                                        if (group.GroupTypes.ToList().ToString() == "Mail Enabled")
                                            grpType = "Mail Enabled";
                                        JoinGroup(group.DisplayName, group.Mail, group.MailNickName, grpType, "", group.Id, recordsTable, dbConn, dbTrans);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Failures are logged with the group name under the O365
                                        // label, and the remaining groups are still processed.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("SearchGroups", "GetGroupDetails.O365GroupsEnrich()", ex.Message + " -> " + group.DisplayName);
                                    }
                                }
                                dbTrans.Commit();
                            }
                        }
                    }
                    // recordsTable is cleared and replaced with a fresh table as the buffer for
                    // the query, so Fill gives it only the DistroGroupsBase columns.
                    recordsTable.Rows.Clear();
                    recordsTable = new DataTable();
                    // The list is only rebuilt when users remained after filtering. Otherwise
                    // lstGroups keeps its earlier contents, but the panel is still hidden below.
                    if (objUsersList.Count != 0)
                    {
                        SQLiteCommand dbCmd = dbConn.CreateCommand();
                        dbCmd.CommandText = "Select * from DistroGroupsBase";
                        SQLiteDataAdapter dbAdapt = new SQLiteDataAdapter(dbCmd);
                        dbAdapt.Fill(recordsTable);
                        dbCmd.Dispose();
                        dbCmd = null;
                        List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                        // Runs the loop on the UI thread. Any inner Dispatcher.Invoke issued from
                        // that same thread runs inline and synchronously.
                        this.Dispatcher.Invoke(() =>
                        {
                            foreach (DataRow row in recordsTable.Rows)
                            {
                                try
                                {
                                    // Columns are read by position: 0 as the name, 1 as the
                                    // address and 5 as the recipient type. If a row has no such
                                    // column, only that row is logged and skipped.
                                    string GroupName = row[0].ToString();
                                    string EmailAddr = row[1].ToString();
                                    string recipientType = row[5].ToString();
                                    bool lstItem = false;
                                    // The comparison is upper-cased, so any casing of "ROOMLIST"
                                    // excludes the row.
                                    if (recipientType.ToUpper() != "ROOMLIST")
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            ListviewCol lstCol = new ListviewCol
                                            {
                                                Tag = EmailAddr,
                                                MBItem = lstItem,
                                                MBName = GroupName,
                                                MBEmailAddress = EmailAddr
                                            };
                                            Listviewcollection.Add(lstCol);
                                        });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupSelectionDialog", "GeGroupsRecipientType", ex.Message);
                                }
                            }
                            // ItemsSource receives the sorted sequence. The status label then
                            // reports the count of bound items, not the count of rows read.
                            this.lstGroups.ItemsSource = Listviewcollection.OrderBy(i => i.MBName);
                            dbStatus.Content = lstGroups.Items.Count.ToString() + " group(s) found";
                        });
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("SearchGroups", "GetGroupDetails()", ex.Message);
                }
                finally
                {
                    // Runs after success and after failure alike, so the connection is always
                    // handed to CommitDatabaseConnection.
                    DatabaseHelper.CommitDatabaseConnection(dbConn);
                    // This code runs on the worker thread, so the panel can only be hidden through
                    // its dispatcher.
                    panel.Dispatcher.Invoke(() =>
                    {
                        panel.Visibility = Visibility.Hidden;
                    });
                }
            }
            
        }
    }
}
