/*
 * Turns rows of cached user data into user records, filters them by the attribute conditions held
 * in UserAttributesDialog.itemmappingList, and then fills the group list view with the groups from
 * AllGroupColl that do, or do not, have a matching user as a member. Control runs in one line.
 * GetUserForAttributes fills attributeUsers and calls GetAdvancedUserAttributes, which combines
 * each condition's matches under the ANDCondition or ORCondition flag and hands the result to
 * AddFilteredUserstoListview. That method calls GetUsersFromGroups once per group, which loads the
 * group's members into the shared sourceRows table from whichever database the settings file
 * names. IncludeGroupAttributes and ExcludeGroupAttributes choose whether groups with matching
 * members are kept or dropped, and every method logs its exceptions through ActiveErrorLogWriter
 * rather than rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Windows.Controls;
using SPOnlineReporter;
using System.Data.SqlClient;
using System.Security;
using System.Text.RegularExpressions;
using System.Net.Mail;
using MailSuite.Support;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using GroupAttributes = IxneVio.GroupAttributesDialog;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for GroupPickerDialog.xaml
    /// </summary>
    public partial class GroupPickerDialog : Window
    {
        /// <summary>
        /// Builds one UsersInformation per row of dt by fixed column position, so the table must
        /// keep this column order: 0 display name, 1 e-mail, 2 distinguished name, 4 object id, 7
        /// to 10 names, department and title, 11 to 15 licence and service text, 16 to 19 location,
        /// and 20 to 22 the three dates. Columns 3, 5 and 6 are not read. The records go into the
        /// attributeUsers field, which is then passed to GetAdvancedUserAttributes as its input.
        /// </summary>
        private void GetUserForAttributes(DataTable dt)
        {
            try
            {
                UsersInformation userInforamtion = new UsersInformation();
                userInforamtion.ServiceInformation = new List<ServiceDetails>();
                // attributeUsers is cleared first so repeated runs do not pile up users from earlier tables.
                attributeUsers.Clear();
                // Each row has its own try block, so a row that fails, for instance on a date cell
                // that Convert.ToDateTime cannot turn into a DateTime, is logged and left out
                // while the rest of the table is still read.
                foreach (DataRow dataRow in dt.Rows)
                {
                    try
                    {
                        userInforamtion = new UsersInformation();
                        userInforamtion.DisplayName = dataRow[0].ToString();
                        userInforamtion.EmailAddress = dataRow[1].ToString();
                        userInforamtion.DistingName = dataRow[2].ToString();
                        userInforamtion.ObjectId = dataRow[4].ToString();
                        userInforamtion.FirstName = dataRow[7].ToString();
                        userInforamtion.LastName = dataRow[8].ToString();
                        userInforamtion.Department = dataRow[9].ToString();
                        userInforamtion.Title = dataRow[10].ToString();
                        userInforamtion.City = dataRow[16].ToString();
                        userInforamtion.State = dataRow[17].ToString();
                        userInforamtion.Country = dataRow[18].ToString();
                        userInforamtion.UsageLocation = dataRow[19].ToString();
                        // Licensed keeps the cell's text; the "Is Licensed" filter later compares
                        // it with "True" and "False", which is what a boolean cell's ToString
                        // gives.
                        userInforamtion.Licensed = dataRow[11].ToString();
                        userInforamtion.AccountSKUId = dataRow[12].ToString();
                        userInforamtion.ServiceName = dataRow[13].ToString();
                        userInforamtion.ServiceType = dataRow[14].ToString();
                        userInforamtion.ServiceStatus = dataRow[15].ToString();
                        // Each date comes from Convert.ToDateTime and so always holds a value for
                        // users built here, which the date filters rely on when they read .Value.
                        userInforamtion.CreatedDate = Convert.ToDateTime(dataRow[20]);
                        userInforamtion.LastPasswordChange = Convert.ToDateTime(dataRow[21]);
                        userInforamtion.LastLogonTime = Convert.ToDateTime(dataRow[22]);
                        attributeUsers.Add(userInforamtion);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserForAttributes", ex.Message);
                    }
                }

                // With no readable rows nothing further runs: the filtering and
                // AddFilteredUserstoListview are skipped, so neither the list view nor
                // txtNoGroupsFound is changed by this call.
                if (attributeUsers.Count > 0)
                {
                    GetAdvancedUserAttributes(attributeUsers);
                }
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the row loop, such as a null dt; nothing is
                // shown to the user in that case.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }
        /// <summary>
        /// Each entry in the mapping list is applied to the full UserInfo list, never to the
        /// narrowed result, giving userdetailsList1. That set is then merged into userdetailsList
        /// by an ObjectId join when ANDCondition is set, or by Union when ORCondition is set. For
        /// example, with Department equals Sales and Title equals Manager, AND keeps users matching
        /// both and OR keeps users matching either. The final list, possibly empty, goes to
        /// AddFilteredUserstoListview.
        /// </summary>
        private void GetAdvancedUserAttributes(List<UsersInformation> UserInfo)
        {
            try
            {

                // userdetailsList starts as the input list itself and the first condition replaces
                // it. If the mapping list has no entries, this input list is what gets passed on,
                // so every user counts as matching.
                List<UsersInformation> userdetailsList = UserInfo;
                // userdetailsList1 holds the current condition's matches; it starts empty, which
                // is what a first condition with an unrecognised property contributes.
                List<UsersInformation> userdetailsList1 = new List<UsersInformation>();

                // listCount numbers the conditions from 1, which tells the merge step and the
                // catch block whether the current condition is the first.
                int listCount = 0;
                foreach (UserAttributesDialog.SearchAttributeMapping eachItem in UserAttributesDialog.itemmappingList.mappingDetails)
                {
                    UserAttributesDialog.SearchAttributeMapping searchAtt = eachItem;
                    try
                    {
                        listCount = listCount + 1;
                        // The date bounds are reset for each condition; only the date case that
                        // matches the property fills its own pair.
                        DateTime startDate = DateTime.MinValue;
                        DateTime endDate = DateTime.MinValue;
                        DateTime startDatePassword = DateTime.MinValue;
                        DateTime endDatePassword = DateTime.MinValue;
                        DateTime LastlogonstartDate = DateTime.MinValue;
                        DateTime LastlogonendDate = DateTime.MinValue;
                        string countryCode = string.Empty;

                        // Property names are matched exactly, case included; a property with no
                        // case here falls to default.
                        switch (searchAtt.property)
                        {
                            case "Is Licensed":
                                // Only a value of exactly "Yes" selects licensed users. Any other
                                // value selects users whose Licensed text is "False", and users
                                // with any other Licensed text match neither.
                                if (searchAtt.value.ToString() == "Yes")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.Licensed == "True").ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.Licensed == "False").ToList();
                                }
                                break;
                            case "Assigned License Name":
                                // In this and every other text case, "equals" is the only
                                // condition text tested; any other condition text is handled as
                                // its negation.
                                if (searchAtt.condition == "equals")
                                {
                                    // A value containing a hyphen picks users whose AccountSKUId
                                    // is exactly "-", or, under the negated condition, users whose
                                    // AccountSKUId is anything else; ToLower has no effect on the
                                    // hyphen test.
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.AccountSKUId == "-").ToList();
                                    }
                                    else
                                    {
                                        // Otherwise the value is matched as a case-sensitive
                                        // substring of ServiceName, so a value "E3" matches any
                                        // ServiceName containing "E3", and the negated form keeps
                                        // users whose ServiceName does not contain it.
                                        userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.ServiceName.Contains(searchAtt.value.ToString())).ToList();
                                    }
                                }
                                else
                                {
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.AccountSKUId != "-").ToList();
                                    }
                                    else
                                    {
                                        userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => !a.ServiceName.Contains(searchAtt.value.ToString())).ToList();
                                    }
                                }
                                break;
                            case "Display Name":
                                if (searchAtt.condition == "equals")
                                {
                                    // Every "%%%" and "***" is removed from the entered value
                                    // before an exact, case-sensitive comparison, so "***Sales%%%"
                                    // is compared as "Sales". Every text field below uses the same
                                    // stripping except Usage Location.
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.DisplayName == (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.DisplayName != (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                break;
                            case "First Name":
                                if (searchAtt.condition == "equals")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.FirstName == (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();

                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.FirstName != (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                break;
                            case "Last Name":
                                if (searchAtt.condition == "equals")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastName == (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastName != (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                break;
                            case "E-mail Address":
                                if (searchAtt.condition == "equals")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.EmailAddress == (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.EmailAddress != (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                break;
                            case "Department":
                                if (searchAtt.condition == "equals")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.Department == (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.Department != (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                break;
                            case "Title":
                                if (searchAtt.condition == "equals")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.Title == (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.Title != (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                break;

                            case "Usage Location":
                                // Usage Location is the one text case without marker stripping.
                                // The value is passed to GetCountryCode, and users are compared
                                // exactly, case included, with the code it returns.
                                countryCode = GetCountryCode(searchAtt.value.ToString());
                                if (searchAtt.condition == "equals")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.UsageLocation == countryCode).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.UsageLocation != countryCode).ToList();
                                }
                                break;
                            case "Country":
                                if (searchAtt.condition == "equals")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.Country == (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.Country != (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                break;
                            case "State":
                                if (searchAtt.condition == "equals")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.State == (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.State != (searchAtt.value.Replace("%%%", "").Replace("***", ""))).ToList();
                                }
                                break;

                            case "Created Date":
                                // GetDateRange turns the stored value into text holding either one
                                // date or two dates joined by "to".
                                string filterDates = GetDateRange(searchAtt.value.ToString());

                                // The test lower-cases the text, but Split below cuts only on
                                // lower-case "to".
                                if (filterDates.ToLower().Contains("to"))
                                {
                                    // RemoveEmptyEntries drops empty pieces, and DateTime.Parse
                                    // accepts the spaces left around each date, so "D1 to D2"
                                    // yields a start of D1 and an end of D2.
                                    string[] dates = filterDates.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDate = DateTime.Parse(dates[0], CultureInfo.CurrentCulture);
                                    // Adding 23:59:59 moves the end bound to the last second of
                                    // its day, so a range ending on D2 still includes users whose
                                    // date falls on D2.
                                    endDate = DateTime.Parse(dates[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    // A single date, like both ends of a range, is parsed with
                                    // the current culture that GetDateRange writes it in.
                                    startDate = Convert.ToDateTime(filterDates, CultureInfo.CurrentCulture);
                                    endDate = Convert.ToDateTime(filterDates, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }

                                // Only the final range test uses endDate; "is", "on or after" and
                                // "on or before" compare the user's calendar day with startDate's
                                // day. "is" must match in case, the two "on or" conditions ignore
                                // case, and any other condition text falls through to the range
                                // test. When a single date without a time is given, both bounds
                                // lie on that day, so the range test then keeps the same users as
                                // "is".
                                if (searchAtt.condition == "is")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.CreatedDate.Value.Date == startDate.Date).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "On or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.CreatedDate.Value.Date >= startDate.Date).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "On or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.CreatedDate.Value.Date <= startDate.Date).ToList();
                                }
                                else
                                {
                                    // The user's date is cut to midnight but compared with the
                                    // full bounds. With a start of D1 00:00 and an end of D2
                                    // 23:59:59, a user created at 15:00 on D2 becomes D2 00:00 and
                                    // is kept.
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.CreatedDate.Value.Date >= startDate && a.CreatedDate.Value.Date <= endDate).ToList();
                                }
                                break;
                            // The same parsing and the same four conditions as Created Date,
                            // applied to LastPasswordChange with its own pair of bounds.
                            case "Last Password Change":
                                string lastpasswordchange = GetDateRange(searchAtt.value.ToString());


                                if (lastpasswordchange.ToLower().Contains("to"))
                                {
                                    string[] dates = lastpasswordchange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDatePassword = DateTime.Parse(dates[0], CultureInfo.CurrentCulture);
                                    endDatePassword = DateTime.Parse(dates[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    startDatePassword = Convert.ToDateTime(lastpasswordchange, CultureInfo.CurrentCulture);
                                    endDatePassword = Convert.ToDateTime(lastpasswordchange, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }

                                if (searchAtt.condition == "is")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastPasswordChange.Value.Date == startDatePassword.Date).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastPasswordChange.Value.Date >= startDatePassword.Date).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastPasswordChange.Value.Date <= startDatePassword.Date).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastPasswordChange.Value.Date >= startDatePassword && a.LastPasswordChange.Value.Date <= endDatePassword).ToList();
                                }
                                break;
                            // The same again for LastLogonTime.
                            case "Last Logon":
                                string lastlogontime = GetDateRange(searchAtt.value.ToString());
                                if (lastlogontime.ToLower().Contains("to"))
                                {
                                    string[] dates = lastlogontime.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    LastlogonstartDate = DateTime.Parse(dates[0], CultureInfo.CurrentCulture);
                                    LastlogonendDate = DateTime.Parse(dates[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    LastlogonstartDate = Convert.ToDateTime(lastlogontime, CultureInfo.CurrentCulture);
                                    LastlogonendDate = Convert.ToDateTime(lastlogontime, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                if (searchAtt.condition == "is")
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastLogonTime.Value.Date == LastlogonstartDate.Date).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastLogonTime.Value.Date >= LastlogonstartDate.Date).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastLogonTime.Value.Date <= LastlogonstartDate.Date).ToList();
                                }
                                else
                                {
                                    userdetailsList1 = UserInfo.Cast<UsersInformation>().Where(a => a.LastLogonTime.Value.Date >= LastlogonstartDate && a.LastLogonTime.Value.Date <= LastlogonendDate).ToList();
                                }
                                break;


                            // An unrecognised property leaves userdetailsList1 as it was, so the
                            // merge below reuses the previous condition's matches, or the empty
                            // starting list for the first condition.
                            default:
                                break;
                        }
                        // The first condition only seeds the result, and later conditions are
                        // combined with it. listCount goes up before the filtering runs, so a
                        // condition that throws still counts, and it matches no users.
                        if (listCount > 1)
                        {
                            // When neither flag is set, conditions after the first are still
                            // filtered but leave the result unchanged.
                            if (ANDCondition)
                            {
                                // Join keeps the current result's users whose ObjectId also
                                // appears in this condition's matches, and returns the matching
                                // instances from userdetailsList1. An ObjectId that occurs more
                                // than once in either list gives one item per matching pair.
                                userdetailsList = userdetailsList.Join
                                    (userdetailsList1,
                                    seconditem => seconditem.ObjectId,
                                    firstitem => firstitem.ObjectId,
                                    (seconditem, firstitem) => firstitem).ToList();
                            }
                            else if (ORCondition)
                            {
                                // Union keeps every user from both lists and drops repeats by the
                                // default equality of UsersInformation. Since every filter returns
                                // items taken from the same UserInfo list, a user matched by two
                                // conditions appears once.
                                userdetailsList = userdetailsList.Union(userdetailsList1).ToList();
                            }
                        }
                        else
                        {
                            userdetailsList = userdetailsList1;
                        }


                    }

                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                        // A failed first condition, or any failed condition under AND, empties the
                        // result, because intersecting with no matches leaves nothing. Under OR, a
                        // later failure keeps the users already gathered.
                        if (listCount == 1 || ANDCondition)
                        {
                            userdetailsList = new List<UsersInformation>();
                        }
                    }

                }
                // Called even when no user matched; AddFilteredUserstoListview decides what to
                // show from the count and the Include and Exclude flags.
                AddFilteredUserstoListview(userdetailsList);

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }
        }
        /// <summary>
        /// Builds the group rows for the list view from the filtered users. In include mode, a
        /// group from AllGroupColl is listed when at least one of its members has an e-mail address
        /// found among the filtered users; in exclude mode, it is listed when none does. Membership
        /// is compared only by e-mail address text, exactly and case-sensitively.
        /// </summary>
        private void AddFilteredUserstoListview(List<UsersInformation> lstUserdetails)
        {
            try
            {
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();

                // There are three branches: some users matched; no users matched in exclude mode,
                // where every group qualifies; and every other case, which shows txtNoGroupsFound.
                if (lstUserdetails.Count > 0)
                {
                    // Only e-mail addresses are collected, since they are the sole key later
                    // matched against each group's member rows.
                    List<string> emailadd = new List<string>();
                    foreach (UsersInformation item in lstUserdetails)
                    {
                        string dis = item.DisplayName.ToString();
                        string emailaddr = item.EmailAddress.ToString();
                        emailadd.Add(emailaddr);
                    }
                    string sFilter = string.Empty;
                    List<string> groupadded = new List<string>();

                    // Each entry is keyed by the group's e-mail address, and its value array holds
                    // the name, distinguished name, alias and identity at positions 0 to 3, so
                    // every array needs at least four items.
                    foreach (KeyValuePair<string, string[]> eachGrp in AllGroupColl)
                    {
                        string GroupName = eachGrp.Value[0], EmailAddr = eachGrp.Key, DistName = eachGrp.Value[1], Alias = eachGrp.Value[2], Identity = eachGrp.Value[3], RecipientType = eachGrp.Value[3];
                        // Doubling each single quote keeps the quoted text in the filter string
                        // intact: a name such as Admins' Team gives [ObjectType] = 'Admins''
                        // Team'.
                        if (!string.IsNullOrEmpty(GroupName) && GroupName.ToString().Contains("'"))
                        { GroupName = GroupName.ToString().Replace("'", "''"); }
                        // The filter selects member rows whose ObjectType column equals the group
                        // name, and GetUsersFromGroups passes it unchanged to the query helpers.
                        sFilter = string.Format("[ObjectType] = '{0}'", GroupName);
                        // sourceRows is replaced on each pass with the members of the current group.
                        GetUsersFromGroups(sFilter, ref sourceRows);

                        // When neither IncludeGroupAttributes nor ExcludeGroupAttributes is set,
                        // no group row is added and the list view receives an empty collection.
                        if (IncludeGroupAttributes)
                        {
                            if (sourceRows.Rows.Count > 0)
                            {
                                foreach (DataRow dr in sourceRows.Rows)
                                {
                                    string DisplayName = dr[0].ToString();
                                    string UserEmailAddr = dr[1].ToString();

                                    // Member rows carry the user's e-mail address in column 1. The
                                    // first member found among the filtered users decides the
                                    // group, and the break below skips the group's remaining
                                    // members.
                                    if (emailadd.Contains(UserEmailAddr))
                                    {
                                        // groupadded holds the e-mail keys of groups already
                                        // listed, so a key seen again adds no second row.
                                        if (!groupadded.Contains(EmailAddr))
                                        {
                                            groupadded.Add(EmailAddr);
                                            // Dispatcher.Invoke runs the block on the window's
                                            // thread and waits for it to finish, so each row is in
                                            // Listviewcollection before the next group is read.
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                ListviewCol collection = new ListviewCol();
                                                collection.GroupName = GroupName;
                                                collection.ObjectType = "Group";
                                                collection.GroupEmailAddress = EmailAddr;
                                                collection.DistinguishedName = DistName;
                                                collection.Alias = Alias;
                                                collection.Identity = Identity;
                                                collection.GroupObjectId = "-";
                                                Listviewcollection.Add(collection);
                                            });
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        else if (ExcludeGroupAttributes)
                        {
                            // Exclude mode first collects every member's e-mail address, then
                            // keeps the group only if none of the filtered users' addresses is
                            // among them.
                            List<string> inGroupusers = new List<string>();
                            if (sourceRows.Rows.Count > 0)
                            {
                                foreach (DataRow dr in sourceRows.Rows)
                                {
                                    string DisplayName = dr[0].ToString();
                                    string UserEmailAddr = dr[1].ToString();
                                    inGroupusers.Add(UserEmailAddr);
                                }

                                // The scan does not stop at the first hit, but one hit is enough
                                // to drop the group.
                                bool isinfilteredRecords = false;
                                foreach (string addr in emailadd)
                                {
                                    if (inGroupusers.Contains(addr))
                                    {
                                        isinfilteredRecords = true;
                                    }
                                }

                                if (!isinfilteredRecords)
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        ListviewCol collection = new ListviewCol();
                                        collection.GroupName = GroupName;
                                        collection.ObjectType = "Group";
                                        collection.GroupEmailAddress = EmailAddr;
                                        collection.DistinguishedName = DistName;
                                        collection.Alias = Alias;
                                        collection.Identity = Identity;
                                        collection.GroupObjectId = "-";
                                        Listviewcollection.Add(collection);
                                    });
                                }
                            }
                            else
                            {
                                // A group with no member rows in the cache holds none of the
                                // filtered users, so exclude mode lists it.
                                this.Dispatcher.Invoke(() =>
                                {
                                    ListviewCol collection = new ListviewCol();
                                    collection.GroupName = GroupName;
                                    collection.ObjectType = "Group";
                                    collection.GroupEmailAddress = EmailAddr;
                                    collection.DistinguishedName = DistName;
                                    collection.Alias = Alias;
                                    collection.Identity = Identity;
                                    collection.GroupObjectId = "-";
                                    Listviewcollection.Add(collection);
                                });
                            }
                        }
                    }

                    // The finished collection replaces ListViewItemCollection in one assignment on
                    // the window's thread, and closeBtn is enabled in the same step.
                    this.Dispatcher.Invoke(() =>
                    {
                        ListViewItemCollection = ListViewItemCollection = Listviewcollection;
                        closeBtn.IsEnabled = true;
                    });
                }
                else if (lstUserdetails.Count == 0 && ExcludeGroupAttributes)
                {
                    // With no filtered users, no group can hold one, so every group in
                    // AllGroupColl is listed without loading its members. These rows also set
                    // RecipientType to "-".
                    foreach (KeyValuePair<string, string[]> eachGrp in AllGroupColl)
                    {
                        string GroupName = eachGrp.Value[0], EmailAddr = eachGrp.Key, DistName = eachGrp.Value[1], Alias = eachGrp.Value[2], Identity = eachGrp.Value[3];

                        this.Dispatcher.Invoke(() =>
                        {
                            ListviewCol collection = new ListviewCol();
                            collection.GroupName = GroupName;
                            collection.GroupEmailAddress = EmailAddr;
                            collection.DistinguishedName = DistName;
                            collection.Alias = Alias;
                            collection.Identity = Identity;
                            collection.ObjectType = "Group";
                            collection.RecipientType = "-";
                            collection.GroupObjectId = "-";
                            Listviewcollection.Add(collection);
                        });
                    }

                    // As above, the list is swapped in and closeBtn is enabled in one call on the
                    // window's thread.
                    this.Dispatcher.Invoke(() =>
                        {
                            ListViewItemCollection = ListViewItemCollection = Listviewcollection;
                            closeBtn.IsEnabled = true;
                        });
                }
                else
                {
                    // Include mode with no matching users lists nothing and shows txtNoGroupsFound
                    // again so the search can be rerun.
                    this.Dispatcher.Invoke((Action)(() => { txtNoGroupsFound.Visibility = Visibility.Visible; }));
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }
        /// <summary>
        /// Loads the rows of the Cache_GroupUsers table that match condition into dt, from the SQL
        /// Server, OLE DB or SQLite database that the settings file configures for
        /// Valuestore.TenantName. On any failure the exception is logged and dt keeps whatever it
        /// held before.
        /// </summary>
        private void GetUsersFromGroups(string condition, ref DataTable dt)
        {
            try
            {
                // The settings path is built from the folder that GetInventory.getLogFOlder
                // returns, plus a fixed subfolder and file name.
                string appDataFolder = GetInventory.getLogFOlder();
                string xmlFilePath = $"{appDataFolder}\\Pelvera Office 365 Management Suite Settings\\ServerSettings.XML";
                string serverName = string.Empty;
                DatabaseSettings dts = new DatabaseSettings();
                string userName = string.Empty;
                string password = string.Empty;
                short dbType = 0;
                short authenticationMode = 0;
                // GetSqlServerSettingsFromXML fills the ref arguments and returns a connection
                // object; only that returned object is used below.
                object connectionDetails = dts.GetSqlServerSettingsFromXML(xmlFilePath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);
                // The branch is chosen from the lower-cased ToString text of the connection
                // object, which for these connection classes names their type.
                if (connectionDetails.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection conn1 = (SqlConnection)connectionDetails;

                    // SQL Server is queried with the dbo schema in the table name, while the OLE
                    // DB and SQLite branches use the bare table name.
                    dt = getRecordsFromSql("[dbo].[Cache_GroupUsers]", conn1, condition);
                }
                else if (connectionDetails.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection conn2 = (System.Data.OleDb.OleDbConnection)connectionDetails;

                    dt = getRecordsFromMdb("[Cache_GroupUsers]", conn2, condition);
                }
                else
                {
                    // Any object that is neither of the first two is cast to SQLiteConnection; if
                    // it is not one, the cast throws and the catch below logs it.
                    System.Data.SQLite.SQLiteConnection conn3 = (System.Data.SQLite.SQLiteConnection)connectionDetails;

                    dt = getRecordsFromSql("[Cache_GroupUsers]", conn3, condition);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }

    }
}
