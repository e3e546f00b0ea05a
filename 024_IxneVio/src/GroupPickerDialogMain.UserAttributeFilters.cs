/*
 * Builds the group picker's list from group-membership rows cached in a local database, and holds
 * related helper routines. AddFilteredUserstoListview walks the shared AllGroupColl. For each
 * group it asks GetUsersFromGroups for member rows, using whichever SQL Server, OLE DB or SQLite
 * connection the XML settings return. It then keeps the group or drops it depending on whether any
 * of the supplied users is a member. Because every control update goes through Dispatcher.Invoke,
 * the filtering can run away from the UI thread. The remaining methods read a user's creation and
 * last-logon dates through PowerShell, map an English country name to its ISO code, expand a
 * relative date phrase into concrete dates, and load group rows into GroupInfoColl.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Aduitlogsession;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.WindowsManagement.ResourceManagement;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Globalization;
using System.Collections.ObjectModel;
using Pelvera.Office.Application.WindowsManagement;
using Pelvera.Office.Application;
using Microsoft.Win32;
using Microsoft.Graph;
using Microsoft.Exchange.WebServices.Data;
using EWS = Microsoft.Exchange.WebServices.Data;

namespace IxneVio
{
    public partial class GroupPickerDialogMain : Window
    {
        #region Method

        /// <summary>
        /// Filters the groups against the given users. In include mode a group is kept when at
        /// least one user's email appears among its cached member rows. In exclude mode a group is
        /// kept when none of the users is a member. If neither flag is set, no group is added, but
        /// the list is still bound and reports 0 found. Every kept group is added unchecked, and
        /// the list is sorted by name. Errors are logged, not rethrown, so a failure part way
        /// leaves the controls as they were.
        /// </summary>
        private void AddFilteredUserstoListview(List<UsersInformation> filteredUsersColl)
        {
            try
            {
                // Only the emails matter from here on; both modes match members by email address,
                // not by display name.
                if (filteredUsersColl.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> filteredUserEmails = new List<string>();
                    // DisplayName and EmailAddress are read through ToString, so a user with a
                    // null email throws, and the whole run ends in the catch below.
                    foreach (var user in filteredUsersColl)
                    {
                        var filteredUserName = user.DisplayName.ToString();
                        var filteredUserEmail = user.EmailAddress.ToString();
                        filteredUserEmails.Add(filteredUserEmail);
                    }
                    string strQry = string.Empty;
                    List<string> CompletedMbox = new List<string>();
                    // The dictionary key is the group's email address, and the value array holds
                    // name, distinguished name, alias, identity and, at index 5, the recipient
                    // type; index 4 is not read.
                    foreach (KeyValuePair<string, string[]> kvp in AllGroupColl)
                    {
                        string GroupName = kvp.Value[0];
                        string EmailAddr = kvp.Key;
                        string DistName = kvp.Value[1];
                        string Alias = kvp.Value[2];
                        string Identity = kvp.Value[3];
                        string RecipientTypeDetails = kvp.Value[5];
                        bool lstItem = false;
                        // Single quotes are doubled so that a name such as O'Neil Team stays
                        // inside the quoted literal of the filter text built next, as O''Neil
                        // Team.
                        if (!string.IsNullOrEmpty(GroupName))
                        {
                            if (GroupName.ToString().Contains("'"))
                            {
                                GroupName = GroupName.ToString().Replace("'", "''");
                            }
                        }
                        strQry = string.Format("[ObjectType] = '{0}'", GroupName);
                        // The recordsTable field is overwritten for each group, so it holds only
                        // this group's member rows when the checks below run.
                        GetUsersFromGroups(strQry, ref recordsTable);
                        if (IncludeGroupAttributes)
                        {
                            if (recordsTable.Rows.Count > 0)
                            {
                                foreach (DataRow dr in recordsTable.Rows)
                                {
                                    var strGrpsName = dr[0].ToString();
                                    var strGrpsEmail = dr[1].ToString();
                                    var strGrpsDName = dr[5].ToString();
                                    // Column 1 of a member row is the member's email, compared
                                    // exactly (case-sensitive) with the users' emails.
                                    if (filteredUserEmails.Contains(strGrpsEmail))
                                    {
                                        // CompletedMbox ensures a group is listed at most once
                                        // even if several of its members match.
                                        if (!CompletedMbox.Contains(EmailAddr))
                                        {
                                            CompletedMbox.Add(EmailAddr);
                                            // Dispatcher.Invoke is synchronous, so the item is in
                                            // Listviewcollection before the next group is
                                            // examined. The loop-local variables give each closure
                                            // its own values.
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                ListviewCol listview = new ListviewCol
                                                {
                                                    Tag = EmailAddr,
                                                    MBItem = lstItem,
                                                    MBName = GroupName,
                                                    MBEmailAddress = EmailAddr,
                                                    MBDistingName = DistName,
                                                    MBAlias = Alias,
                                                    MBIdentity = Identity,
                                                    GroupType = RecipientTypeDetails
                                                };
                                                Listviewcollection.Add(listview);
                                            }));
                                            // One matching member is enough to keep the group, so
                                            // the remaining rows are skipped.
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                        else if (ExcludeGroupAttributes)
                        {
                            // Exclude mode first gathers every member email of the group, then
                            // checks all filtered users against that list.
                            List<string> groupUserEmails = new List<string>();
                            if (recordsTable.Rows.Count > 0)
                            {
                                foreach (DataRow dr in recordsTable.Rows)
                                {
                                    var strGrpsName = dr[0].ToString();
                                    var strGrpsEmail = dr[1].ToString();
                                    var strGrpsDName = dr[5].ToString();
                                    groupUserEmails.Add(strGrpsEmail);
                                }

                                // isContains becomes true as soon as any filtered user is a
                                // member. The loop keeps going, but the result cannot change back
                                // to false.
                                bool isContains = false;
                                foreach (var email in filteredUserEmails)
                                {
                                    if (groupUserEmails.Contains(email))
                                    {
                                        isContains = true;
                                    }
                                }
                                if (!isContains)
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        ListviewCol listview = new ListviewCol
                                        {
                                            Tag = EmailAddr,
                                            MBItem = lstItem,
                                            MBName = GroupName,
                                            MBEmailAddress = EmailAddr,
                                            MBDistingName = DistName,
                                            MBAlias = Alias,
                                            MBIdentity = Identity,
                                            GroupType = RecipientTypeDetails
                                        };
                                        Listviewcollection.Add(listview);
                                    }));
                                }
                            }
                            else
                            {
                                // A group with no cached member rows cannot contain any filtered
                                // user, so in exclude mode it is always listed.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol listview = new ListviewCol
                                    {
                                        Tag = EmailAddr,
                                        MBItem = lstItem,
                                        MBName = GroupName,
                                        MBEmailAddress = EmailAddr,
                                        MBDistingName = DistName,
                                        MBAlias = Alias,
                                        MBIdentity = Identity,
                                        GroupType = RecipientTypeDetails
                                    };
                                    Listviewcollection.Add(listview);
                                }));
                            }

                        }
                    }
                    // The final UI refresh re-enables the buttons that the search is expected to
                    // have disabled, and swaps the progress bar for the status labels.
                    Dispatcher.Invoke(new System.Action(() =>
                    {

                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchGroup.IsEnabled = true;
                        // ItemsSource gets a lazy OrderBy over the list, so the sort happens when
                        // WPF enumerates it; the list is complete by then because every Invoke
                        // above has finished.
                        lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Groupprogressbar.Visibility = Visibility.Hidden;
                        // The selected count comes from GroupSelectionCollection, which this
                        // method does not change. The found count is read back from the bound view
                        // after binding.
                        lblProgress.Content = string.Format("{0} group(s) selected.", GroupSelectionCollection.Count);
                        lblstatus.Content = lvwSelectedGroups.Items.Count + " group(s) found.";
                    }));
                }
                else if (filteredUsersColl.Count == 0 && ExcludeGroupAttributes)
                {
                    // This path reads indexes up to 5 from the value array, as does the branch
                    // above. Each array must therefore hold at least six entries
                    // here, or an IndexOutOfRangeException is caught and logged.
                    foreach (KeyValuePair<string, string[]> kvp in AllGroupColl)
                    {
                        string GrpName = kvp.Value[0];
                        string GrpEmail = kvp.Key;
                        string DistName = kvp.Value[1];
                        string Alias = kvp.Value[2];
                        string Identity = kvp.Value[3];
                        string GrpType = kvp.Value[5];
                        bool lstItem = false;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ListviewCol listview = new ListviewCol
                            {
                                Tag = GrpEmail,
                                MBItem = lstItem,
                                MBName = GrpName,
                                MBEmailAddress = GrpEmail,
                                MBDistingName = DistName,
                                MBAlias = Alias,
                                MBIdentity = Identity,
                                GroupType = GrpType
                            };
                            Listviewcollection.Add(listview);
                        }));
                    }
                    Dispatcher.Invoke(new System.Action(() =>
                    {

                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        btnSearchGroup.IsEnabled = true;
                        lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Groupprogressbar.Visibility = Visibility.Hidden;
                        lblProgress.Content = string.Format("{0} group(s) selected.", GroupSelectionCollection.Count);
                        lblstatus.Content = lvwSelectedGroups.Items.Count + " group(s) found.";
                    }));
                }
                else
                {
                    // With no filtered users outside exclude mode there is nothing to match. The
                    // no-object label and a found count of 0 are shown, and the buttons keep their
                    // current state.
                    Dispatcher.Invoke(new System.Action(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                        lblstatus.Content = "0 group(s) found.";
                    }));
                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }
        /// <summary>
        /// Loads cached member rows of the Cache_GroupUsers table that match queryText, a filter
        /// condition such as [ObjectType] = 'Sales', into recordsTable. The table is only replaced
        /// when the query helper returns; on any exception, the error is logged and the previous
        /// contents stay in place.
        /// </summary>
        private void GetUsersFromGroups(string queryText, ref DataTable recordsTable)
        {
            try
            {
                string performancepath = SPOnlineReporter.GetInventory.getLogFOlder();
                // The settings file is the ServerSettings.XML inside the suite's settings folder
                // beneath the log folder.
                string settingsFilename = string.Format("{0}\\{1}\\{2}.XML", performancepath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string TenantName = string.Empty;
                SPOnlineReporter.DatabaseSettings settings = new SPOnlineReporter.DatabaseSettings();
                string sqlusername = string.Empty;
                string sqlpassword = string.Empty;
                short mode = 0;
                short online = 0;
                // The settings call returns an open or ready connection object of the configured
                // database type, together with mode, credentials and tenant values through the ref
                // parameters. Only the connection is used here.
                var returnSetting = settings.GetSqlServerSettingsFromXML(settingsFilename, ref mode, ref sqlusername, ref sqlpassword, ref TenantName, ref online, Valuestore.TenantName);
                // The backend is chosen by looking for the connection type name in the returned
                // object's text. SQL Server is tested first, then OLE DB, and anything else is
                // treated as SQLite.
                if (returnSetting.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection con = (SqlConnection)returnSetting;
                    // Only the SQL Server table name carries the dbo schema; the OLE DB and SQLite
                    // branches use the bare bracketed name.
                    recordsTable = getRecordsFromSql("[dbo].[Cache_GroupUsers]", con, queryText);
                }
                else if(returnSetting.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection con = (OleDbConnection)returnSetting;
                    recordsTable = getRecordsFromMdb("[Cache_GroupUsers]", con, queryText);
                }
                else
                {
                    // If the returned object is none of the three connection types, this cast
                    // throws InvalidCastException, which is logged by the catch below.
                    SQLiteConnection con = (SQLiteConnection)returnSetting;
                    recordsTable = getRecordsFromSqlite("[Cache_GroupUsers]", con, queryText);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }
        /// <summary>
        /// Runs Get-User for the identity in the caller's runspace and returns its WhenCreated
        /// value. The runspace must already be open and able to run that cmdlet.
        /// </summary>
        private DateTime GetUserCreationDate(Object userName, Runspace runspace)
        {
            // DateTime.Now is the fallback when the cmdlet returns nothing or fails, so callers
            // cannot tell a failure from a user created at this moment.
            DateTime strUploadSize = DateTime.Now;
            try
            {
                Command getUserName = new Command("Get-User");
                getUserName.Parameters.Add("Identity", userName);
                getUserName.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipelineUserInfo = runspace.CreatePipeline();
                pipelineUserInfo.Commands.Add(getUserName);
                Collection<PSObject> PsUserInfo = pipelineUserInfo.Invoke();
                // If several objects come back, the last one's value wins.
                foreach (var result in PsUserInfo)
                {
                    // Convert.ToDateTime returns DateTime.MinValue when the property value is
                    // null. A string value is parsed with the current culture.
                    var dNow =Convert.ToDateTime(result.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                    strUploadSize = dNow;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return strUploadSize;
        }

        /// <summary>
        /// Runs Get-MailboxStatistics for the identity and returns its LastLogOnTime. The fallback
        /// rules are the same as for GetUserCreationDate: now on no result or error, last result
        /// wins.
        /// </summary>
        private DateTime GetUserLastLogonDate(Object userName, Runspace runspace)
        {
            DateTime strUploadSize = DateTime.Now;
            try
            {
                Command getUserName = new Command("Get-MailboxStatistics");
                getUserName.Parameters.Add("Identity", userName);
                Pipeline pipelineUserInfo = runspace.CreatePipeline();
                pipelineUserInfo.Commands.Add(getUserName);
                Collection<PSObject> PsUserInfo = pipelineUserInfo.Invoke();
                foreach (var result in PsUserInfo)
                {
                    // A mailbox that has never been logged on to typically reports no time; the
                    // null converts to DateTime.MinValue rather than keeping the DateTime.Now
                    // fallback.
                    var dNow = Convert.ToDateTime(result.Properties["LastLogOnTime"].Value, CultureInfo.CurrentCulture);
                    strUploadSize = dNow;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return strUploadSize;
        }

        /// <summary>
        /// Returns the two-letter ISO region code whose English region name equals fullName exactly
        /// and case-sensitively, for example France gives FR. An empty string comes back when
        /// nothing matches.
        /// </summary>
        private String GetCountryCode(String fullName)
        {
            string countryCode = string.Empty;
            try
            {
                // Specific cultures are scanned because neutral cultures carry no region. Several
                // cultures share a region, so the first match is taken and the loop stops.
                CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
                foreach (CultureInfo culture in cultures)
                {
                    try
                    {
                        // Building a RegionInfo from an LCID can throw for some cultures; the
                        // inner catch logs it and moves on to the next culture instead of ending
                        // the search.
                        RegionInfo region = new RegionInfo(culture.LCID);
                        if (region.EnglishName == fullName)
                        {
                            countryCode = region.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
            }
            return countryCode;
        }

        /// <summary>
        /// Expands a relative period phrase into a single date or a "start to end" text. Dates are
        /// written with DateTime.ToString in the current culture, so each includes a midnight time.
        /// Weeks run Sunday to Saturday. A null value throws at ToLower, which this method does not
        /// catch.
        /// </summary>
        public string GetDateRange(string value)
        {
            string strDateRange = string.Empty;
            // Matching ignores case, so Last Week and last week select the same branch.
            switch (value.ToLower())
            {
                case "yesterday":
                    var yesterday = DateTime.Now.AddDays(-1);
                    strDateRange = yesterday.Date.ToString();
                    break;
                case "today":
                    strDateRange = DateTime.Now.Date.ToString();
                    break;
                case "in the last 7 days":
                    // Going back six days, not seven, makes the range seven days counting today:
                    // on a Wednesday it starts on the previous Thursday.
                    var last7days = DateTime.Now.AddDays(-6);
                    strDateRange = string.Format("{0} to {1}", last7days.Date.ToString(), DateTime.Now.Date.ToString());
                    break;
                case "last week":
                    //Last Week Dates
                    const DayOfWeek weekday = DayOfWeek.Sunday;
                    // Steps back to the most recent Sunday, which is today itself when today is
                    // Sunday.
                    var lastday = DateTime.Today;
                    while (lastday.DayOfWeek != weekday)
                    {
                        lastday = lastday.AddDays(-1);
                    }
                    // From that Sunday, the previous week runs from the Sunday seven days earlier
                    // to the Saturday one day earlier. On a Wednesday that is ten days back to
                    // four days back.
                    DateTime sevenDaysAgo = lastday.AddDays(-7);
                    // Despite its name, this value is the Saturday that ends last week, used as
                    // the range's end.
                    DateTime lastWeekStart = lastday.AddDays(-1);
                    strDateRange = string.Format("{0} to {1}", sevenDaysAgo.Date.ToString(), lastWeekStart.Date.ToString());
                    break;
                case "this week":
                    //Current Week Dates
                    const DayOfWeek startOfWeek = DayOfWeek.Sunday;
                    // Same walk back to Sunday as above; the current week then runs to the
                    // Saturday six days later, so the end can lie in the future.
                    var today_weekstart = DateTime.Today;
                    while (today_weekstart.DayOfWeek != startOfWeek)
                    {
                        today_weekstart = today_weekstart.AddDays(-1);
                    }
                    DateTime lastWeekendDate = today_weekstart.AddDays(6);
                    strDateRange = string.Format("{0} to {1}", today_weekstart.Date.ToString(), lastWeekendDate.Date.ToString());
                    break;
                case "last month":
                    // AddMonths clamps the day, so on the 31st it lands on the last day of the
                    // previous month. Only its year and month are used, and January correctly
                    // yields December of the prior year.
                    DateTime lastMonth = DateTime.Now.AddMonths(-1);
                    DateTime firstDayLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                    // DaysInMonth gives the true last day, including 29 in a leap-year February.
                    DateTime lastDayLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                    strDateRange = string.Format("{0} to {1}", firstDayLastMonth.Date.ToString(), lastDayLastMonth.Date.ToString());
                    break;
                case "this month":
                    DateTime firstDayThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime lastDayThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                    strDateRange = string.Format("{0} to {1}", firstDayThisMonth.Date.ToString(), lastDayThisMonth.Date.ToString());
                    break;
                default:
                    // Any other text, including an explicit date, is returned unchanged, so
                    // callers can pass either a phrase or a value.
                    strDateRange = value;
                    break;
            }
            return strDateRange;
        }

        /// <summary>
        /// Rebuilds the shared GroupInfoColl from group rows and passes it to
        /// GetAdvancedGroupAttributes. The expected column layout is name 0, email 1, alias 3,
        /// identity 4, type 5, created 7 and modified 8.
        /// </summary>
        private void GetGroupsForAttributes(DataTable recordsTable)
        {
            try
            {
                GroupsInformation GInformation = new GroupsInformation();
                // Clearing first means the collection reflects only this table. Rows that fail to
                // convert are left out rather than kept from an earlier run.
                GroupInfoColl.Clear();
                foreach (DataRow dr in recordsTable.Rows)
                {
                    try
                    {
                        // A new object per row is required because the collection stores
                        // references; reusing one instance would leave every entry showing the
                        // last row.
                        GInformation = new GroupsInformation();
                        GInformation.DisplayName = dr[0].ToString();
                        GInformation.EmailAddress = dr[1].ToString();
                        GInformation.Alias = dr[3].ToString();
                        GInformation.Identity = dr[4].ToString();
                        GInformation.GroupsType = dr[5].ToString();
                        // A DBNull or unparseable date throws here, so that single row is logged
                        // and skipped while the rest still load.
                        GInformation.CreatedDate = Convert.ToDateTime(dr[7]);
                        GInformation.ModifiedDate = Convert.ToDateTime(dr[8]);
                        GroupInfoColl.Add(GInformation);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetgroupsForAttributes", ex.Message);
                    }
                }
                // Advanced attributes are only fetched when at least one row converted
                // successfully.
                if (GroupInfoColl.Count > 0)
                {
                    GetAdvancedGroupAttributes(GroupInfoColl);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupsForAttributes", ex.Message);
            }
        }
        #endregion
    }
}
