/*
 * Loads directory user rows from a DataTable into UsersInformation objects, filters them by the
 * criteria in the static UserAttributeMain.itemmappingList, and fills the window's FptNH list with
 * the result. Control runs GetuserForAttributes, then GetAdvancedUserAttributes, then
 * AddFilteredUserstoListview, then fn_process_complete. Each criterion is tested against the full
 * loaded list, and its matches are merged into a running result by the ANDCondition or ORCondition
 * flags. GetDateRange and GetCountryCode turn a criterion's value into the form the stored fields
 * use. List and control updates go through Dispatcher.Invoke, so the chain can start on a worker
 * thread while the UI changes still happen on the window's thread.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using Microsoft.Win32;
using Pelvera.Office.Application.Logging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Net.Http.Headers;
using System.Net.Http;
using Newtonsoft.Json;
using SPOReportBuilderO365;
using System.Net.Http.Headers;
using ListviewCol = IxneVio.ListviewCol;
using UsersInformation = IxneVio.UsersInformation;
using ServiceDetails = IxneVio.ServiceDetails;
using UserAttributeMain = IxneVio.UserAttributeMain;


namespace SPOnlineReporter.RecipientPickers
{
    public partial class UserPickerMain : System.Windows.Window
    {
        #region GetUsersBasedOnAttributes

        /// <summary>
        /// Builds one UsersInformation per row of Users, collects them in the shared auz field, and
        /// passes auz on for filtering. The table must hold at least 23 columns in the order read
        /// below. A row whose read or conversion throws is logged and left out, and the other rows
        /// still load.
        /// </summary>
        private void GetuserForAttributes(DataTable Users)
        {
            try
            {
                UsersInformation objUserInformation = new UsersInformation();
                objUserInformation.ServiceInformation = new List<ServiceDetails>();
                // auz is a window field that is reused across runs, so it is emptied first.
                // Otherwise users from an earlier search would be filtered again along with the
                // new ones.
                auz.Clear();
                // Columns are read by fixed position, not by name. Columns 3, 5 and 6 are not read
                // here.
                foreach (DataRow dr in Users.Rows)
                {
                    try
                    {
                        // A fresh object is made for each row because auz keeps references.
                        // Reusing one instance would fill the list with copies of the last row.
                        objUserInformation = new UsersInformation();

                        objUserInformation.DisplayName = dr[0].ToString();
                        objUserInformation.EmailAddress = dr[1].ToString();
                        objUserInformation.DistingName = dr[2].ToString();

                        objUserInformation.ObjectId = dr[4].ToString();
                        objUserInformation.FirstName = dr[7].ToString();
                        objUserInformation.LastName = dr[8].ToString();
                        objUserInformation.Department = dr[9].ToString();
                        objUserInformation.Title = dr[10].ToString();
                        // The location fields are columns 16 to 19, after the service fields
                        // in columns 13 to 15 below.
                        objUserInformation.City = dr[16].ToString();
                        objUserInformation.State = dr[17].ToString();
                        objUserInformation.Country = dr[18].ToString();
                        objUserInformation.UsageLocation = dr[19].ToString();
                        // Licensed and AccountSKUId sit in columns 11 and 12, before the location
                        // block in the table, though they are read after it here.
                        objUserInformation.Licensed = dr[11].ToString();
                        objUserInformation.AccountSKUId = dr[12].ToString();
                        objUserInformation.ServiceName = dr[13].ToString();
                        objUserInformation.ServiceType = dr[14].ToString();
                        objUserInformation.ServiceStatus = dr[15].ToString();
                       
                      // Convert.ToDateTime throws on DBNull or on text it cannot parse, so a row
                      // missing any of these three dates goes to the catch below and is not added.
                      objUserInformation.CreatedDate = Convert.ToDateTime(dr[20]);
                       objUserInformation.LastPasswordChange = Convert.ToDateTime(dr[21]);
                       objUserInformation.LastLogonTime = Convert.ToDateTime(dr[22]);

                        auz.Add(objUserInformation);

                    }
                    catch (Exception ex)
                    {
                        // This per-row catch keeps one bad row from stopping the load. Only the
                        // message is logged, and the row is dropped without notice in the UI.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetuserForAttributes", ex.Message);
                    }
                }
                // When no row loaded, filtering and the list update are skipped entirely, so
                // fn_process_complete is not reached from this path.
                if (auz.Count > 0)
                    GetAdvancedUserAttributes(auz); // Getting the particular user attributes...
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        #endregion

        #region Advanced Search

        /// <summary>
        /// Applies every criterion in UserAttributeMain.itemmappingList.mappingDetails in list
        /// order and hands the combined result to AddFilteredUserstoListview once at the end. Each
        /// criterion filters the full Users list into LastcurrentUsers. The first criterion seeds
        /// the running result, and each later one is joined (AND) or unioned (OR) with it.
        /// </summary>
        private void GetAdvancedUserAttributes(List<UsersInformation> Users)
        {
            try
            {
                // The running result starts as the same list object as Users. Every later step
                // assigns a new list from ToList, Join or Union, so Users itself is not changed by
                // filtering.
                List<UsersInformation> objUsersInformation = Users;
                // Holds only the current criterion's matches. It is reassigned inside each case
                // rather than being cleared per criterion.
                List<UsersInformation> LastcurrentUsers = new List<UsersInformation>();
                string searchValue = string.Empty;
                // Counts criteria reached, including ones whose filtering throws. That is why the
                // first criterion, even a failing one, decides the seeding step at the bottom of
                // the loop.
                int ObjectCount = 0;
                // Each mapping entry supplies property, condition and value. The filter always
                // runs against Users, not against the running result, so combining happens only
                // after the switch.
                foreach (var searchAtt in UserAttributeMain.itemmappingList.mappingDetails)
                {
                    try
                    {
                        ObjectCount = ObjectCount + 1;

                        DateTime startDate;
                        DateTime endDate;
                        DateTime startDatePassword;
                        DateTime endDatePassword;
                        DateTime LastlogonstartDate;
                        DateTime LastlogonendDate;
                        // Property names are matched exactly and case-sensitively against these
                        // labels.
                        switch (searchAtt.property)
                        {
                            #region Is Licensed

                            case "Is Licensed":
                                {
                                    // Only the exact text "Yes" picks licensed users. Any other
                                    // value, including "yes", selects the unlicensed side.
                                    if (searchAtt.value.ToString() == "Yes")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.Licensed == true).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.Licensed == false).ToList();
                                    }
                                    break;
                                }

                            #endregion

                            #region Assigned License Name

                            case "Assigned License Name":
                                {
                                    // Only "equals" keeps matching SKUs. Every other condition is
                                    // treated as "not equal", and users with an empty AccountSKUId
                                    // are excluded either way.
                                    if (searchAtt.condition == "equals")
                                    {

                                        // Only the segment after the first separator is compared,
                                        // and the separator is chosen from the searched value.
                                        // Example: value "a-b-c" gives "b", so a user SKU "x-b" or
                                        // "y-b-z" matches. A SKU without that separator makes the
                                        // [1] index throw, and the criterion is then logged and
                                        // skipped.
                                        if (searchAtt.value.ToString().ToLower().Contains("-"))
                                        {
                                            LastcurrentUsers = Users.Cast<UsersInformation>().Where(u => (!string.IsNullOrEmpty(u.AccountSKUId)) && (((u.AccountSKUId.ToString().Trim().ToLower().Split('-')[1]) == (searchAtt.value.ToString().Trim().ToLower().Split('-')[1])))).ToList();
                                        }

                                        else
                                        {
                                            // Same comparison as above, using the underscore as
                                            // separator because the value has no hyphen. Example:
                                            // "p_q" compares against the user SKU's "q" segment.
                                            LastcurrentUsers = Users.Cast<UsersInformation>().Where(u => (!string.IsNullOrEmpty(u.AccountSKUId)) && (((u.AccountSKUId.ToString().Trim().ToLower().Split('_')[1]) == (searchAtt.value.ToString().Trim().ToLower().Split('_')[1])))).ToList();
                                        }
                                    }
                                    else
                                    {
                                        if (searchAtt.value.ToString().ToLower().Contains("-"))
                                        {
                                            // Negated form of the hyphen comparison. Users whose
                                            // second segment differs are kept, and users with an
                                            // empty SKU are still left out.
                                            LastcurrentUsers = Users.Cast<UsersInformation>().Where(u => (!string.IsNullOrEmpty(u.AccountSKUId)) && (!(((u.AccountSKUId.ToString().Trim().ToLower().Split('-')[1]) == (searchAtt.value.ToString().Trim().ToLower().Split('-')[1]))))).ToList();
                                        }

                                        else
                                        {
                                            LastcurrentUsers = Users.Cast<UsersInformation>().Where(u => (!string.IsNullOrEmpty(u.AccountSKUId)) && (!(((u.AccountSKUId.ToString().Trim().ToLower().Split('_')[1]) == (searchAtt.value.ToString().Trim().ToLower().Split('_')[1]))))).ToList();
                                        }
                                    }

                                    break;
                                }

                            #endregion

                            #region Display Name

                            case "Display Name":
                                {
                                    // "equals" compares the whole name case-insensitively. Any
                                    // other condition is a case-insensitive substring test, so
                                    // "ann" matches "Joanne".
                                    if (searchAtt.condition == "equals")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.DisplayName.ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.DisplayName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }
                                    break;
                                }

                            #endregion

                            #region First Name

                            case "First Name":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // The null check drops users without a first name instead
                                        // of letting ToLower throw. The same pattern is used for
                                        // last names below.
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => (x.FirstName != null && x.FirstName.ToLower() == (searchAtt.value.ToString().ToLower()))).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => (x.FirstName != null && x.FirstName.ToLower().Contains(searchAtt.value.ToString().ToLower()))).ToList();
                                    }

                                    break;
                                }

                            #endregion

                            #region Last Name

                            case "Last Name":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastName != null && x.LastName.ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastName != null && x.LastName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }

                                    break;
                                }

                            #endregion 

                            #region E-mail Address

                            case "E-mail Address":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // Same equals-or-contains rule as Display Name, applied to
                                        // the e-mail address.
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.EmailAddress.ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.EmailAddress.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }

                                    break;
                                }

                            #endregion

                            #region Department

                            case "Department":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // Equals-or-contains test on Department, case-insensitive.
                                        // The same shape is repeated for Title, Country and State.
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.Department.ToLower() != null && x.Department.ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.Department.ToLower() != null && x.Department.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }

                                    break;
                                }

                            #endregion

                            #region Title

                            case "Title":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.Title.ToLower() != null && x.Title.ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.Title.ToLower() != null && x.Title.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }

                                    break;
                                }

                            #endregion

                            #region UsageLocation

                            case "Usage Location":
                                {
                                    // The criterion value is an English country name, but
                                    // UsageLocation holds a two-letter region code, so the name is
                                    // converted first. Example: "United States" becomes "US", then
                                    // "us" is compared with each user's lowercased UsageLocation.
                                    string countryCode = GetCountryCode(searchAtt.value.ToString());
                                    if (searchAtt.condition == "equals")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.UsageLocation.ToLower() != null && x.UsageLocation.ToLower() == countryCode.ToLower()).ToList();
                                    }
                                    else
                                    {
                                        // Non-"equals" conditions test whether the user's code
                                        // contains the converted code.
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.UsageLocation.ToLower() != null && x.UsageLocation.ToLower().Contains(countryCode.ToLower())).ToList();
                                    }
                                    break;
                                }

                            #endregion

                            #region Country

                            case "Country":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.Country.ToLower() != null && x.Country.ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.Country.ToLower() != null && x.Country.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }
                                    break;
                                }

                            #endregion

                            #region State

                            case "State":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.State.ToLower() != null && x.State.ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.State.ToLower() != null && x.State.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }
                                    break;
                                }

                            #endregion

                            #region Created Date

                            case "Created Date":
                                {

                                    // Keywords such as "today" or "last month" become either one
                                    // date string or a "start to end" string. Any other value
                                    // passes through and is parsed as a literal date.
                                    searchValue = GetDateRange(searchAtt.value.ToString());
                                    // The presence of "to" marks a range, because that is how
                                    // GetDateRange formats its ranges.
                                    if (searchValue.ToLower().Contains("to"))
                                    {

                                        // Splitting on "to" leaves the spaces around each part.
                                        // DateTime.Parse accepts leading and trailing white space
                                        // by default.
                                        string[] Dates = searchValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        // Range parts, like a single date, are parsed with the
                                        // current culture that GetDateRange writes them in.
                                        startDate = DateTime.Parse(Dates[0], System.Globalization.CultureInfo.CurrentCulture);
                                        endDate = DateTime.Parse(Dates[1], System.Globalization.CultureInfo.CurrentCulture);
                                        // The end is moved to 23:59:59 so the whole last day
                                        // counts. Example: "in the last 7 days" gives start at
                                        // midnight seven days ago and end at 23:59:59 today.
                                        endDate = endDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    else
                                    {
                                        // A single date becomes a one-day window, from midnight of
                                        // that date to 23:59:59 of the same date.
                                        startDate = Convert.ToDateTime(searchValue, System.Globalization.CultureInfo.CurrentCulture);
                                        endDate = Convert.ToDateTime(searchValue, System.Globalization.CultureInfo.CurrentCulture);
                                        endDate = endDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    // "is" keeps dates inside the window. "On or after" uses the
                                    // window start and "On or before" uses the window end. These
                                    // labels are compared case-sensitively here, unlike the two
                                    // date cases below.
                                    if (searchAtt.condition == "is")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.CreatedDate >= (startDate) && x.CreatedDate <= endDate).ToList();

                                    }
                                    else if (searchAtt.condition == "On or after")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.CreatedDate >= (startDate)).ToList();
                                    }
                                    else if (searchAtt.condition == "On or before")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.CreatedDate <= endDate).ToList();
                                    }
                                    else
                                    {
                                        // Any other condition requires the created date to equal
                                        // exactly 23:59:59 on the end day.
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.CreatedDate == Convert.ToDateTime(endDate, System.Globalization.CultureInfo.CurrentCulture)).ToList();
                                    }
                                    break;
                                }

                            #endregion

                            #region Last Password Change

                            case "Last Password Change":
                                {
                                    // Same parsing as Created Date, with its own variables so each
                                    // case assigns the dates it uses before filtering.
                                    searchValue = GetDateRange(searchAtt.value.ToString());
                                    string[] datesList;
                                    if (searchValue.ToLower().Contains("to"))
                                    {
                                        datesList = searchValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        startDatePassword = DateTime.Parse(datesList[0], System.Globalization.CultureInfo.CurrentCulture);
                                        endDatePassword = DateTime.Parse(datesList[1], System.Globalization.CultureInfo.CurrentCulture);
                                        endDatePassword = endDatePassword.AddHours(23).AddMinutes(59).AddSeconds(59);

                                    }
                                    else
                                    {
                                        startDatePassword = Convert.ToDateTime(searchValue, System.Globalization.CultureInfo.CurrentCulture);
                                        endDatePassword = Convert.ToDateTime(searchValue, System.Globalization.CultureInfo.CurrentCulture);
                                        endDatePassword = endDatePassword.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }


                                    // "is" is compared exactly, while "on or after" and "on or
                                    // before" are matched ignoring case, so "On or after" also
                                    // lands here.
                                    if (searchAtt.condition == "is")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastPasswordChange != null && x.LastPasswordChange >= startDatePassword && x.LastPasswordChange <= endDatePassword).ToList();


                                    }
                                    else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastPasswordChange != null && x.LastPasswordChange >= startDatePassword).ToList();

                                    }
                                    else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastPasswordChange != null && x.LastPasswordChange <= endDatePassword).ToList();


                                    }
                                    else
                                    {
                                        // Any other condition keeps only a password change at
                                        // exactly 23:59:59 on the end day.
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastPasswordChange != null && x.LastPasswordChange == Convert.ToDateTime(endDatePassword, System.Globalization.CultureInfo.CurrentCulture)).ToList();

                                    }
                                    break;
                                }

                            #endregion

                            #region Last Logon

                            case "Last Logon":
                                {
                                    // Same window building as the other date cases, applied to
                                    // LastLogonTime.
                                    searchValue = GetDateRange(searchAtt.value.ToString());
                                    if (searchValue.ToLower().Contains("to"))
                                    {
                                        string[] LastlogonlastDates = searchValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        LastlogonstartDate = DateTime.Parse(LastlogonlastDates[0], System.Globalization.CultureInfo.CurrentCulture);
                                        LastlogonendDate = DateTime.Parse(LastlogonlastDates[1], System.Globalization.CultureInfo.CurrentCulture);
                                        LastlogonendDate = LastlogonendDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    else
                                    {
                                        LastlogonstartDate = Convert.ToDateTime(searchValue, System.Globalization.CultureInfo.CurrentCulture);
                                        LastlogonendDate = Convert.ToDateTime(searchValue, System.Globalization.CultureInfo.CurrentCulture);
                                        LastlogonendDate = LastlogonendDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }

                                    // Condition handling matches Last Password Change: "is" is
                                    // exact, and the two bound conditions ignore case.
                                    if (searchAtt.condition == "is")
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastLogonTime >= LastlogonstartDate && x.LastLogonTime <= LastlogonendDate).ToList();


                                    }
                                    else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastLogonTime >= LastlogonstartDate).ToList();


                                    }
                                    else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                    {
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastLogonTime <= LastlogonendDate).ToList();

                                    }
                                    else
                                    {
                                        // Any other condition keeps only a last logon at exactly
                                        // 23:59:59 on the end day.
                                        LastcurrentUsers = Users.Cast<UsersInformation>().Where(x => x.LastLogonTime != null && x.LastLogonTime == Convert.ToDateTime(LastlogonendDate, System.Globalization.CultureInfo.CurrentCulture)).ToList();

                                    }
                                    break;
                                }

                                #endregion
                        }
                        // From the second criterion on, the current matches are merged into the
                        // running result instead of replacing it.
                        if (ObjectCount > 1)
                        {
                            #region Color Condition

                            // If neither flag is set, later criteria leave the running result as
                            // the first criterion made it.
                            if (ANDCondition)
                            {
                                // AND is an inner join on DistingName that keeps the running
                                // list's objects. Example: running {A,B,C} with matches {B,C,D}
                                // gives {B,C}. A DistingName that appears twice in the matches
                                // would repeat that user.
                                objUsersInformation = objUsersInformation.Join(LastcurrentUsers, u => u.DistingName, d => d.DistingName, (s, d) => s).ToList();
                            }
                            else if (ORCondition)
                            {
                                // OR adds the current matches to the running result. Union drops
                                // repeats using UsersInformation's default equality.
                                objUsersInformation = objUsersInformation.Union(LastcurrentUsers).ToList();
                            }

                            #endregion
                        }
                        else
                        {
                            // The first criterion seeds the running result directly with its
                            // matches.
                            objUsersInformation = LastcurrentUsers;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing criterion is only logged. ObjectCount has already advanced, so
                        // the running result is left as it was. If the very first criterion fails,
                        // the running result stays the full Users list.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                    }
                }
                // Called once, after all criteria, even when the result is empty. The empty case
                // is handled inside the callee.
                AddFilteredUserstoListview(objUsersInformation);
            }



            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }
        }
        /// <summary>
        /// Adds one list row per filtered user to FptNH and then finalises the UI. An empty input
        /// only makes avm visible.
        /// </summary>
        private void AddFilteredUserstoListview(List<UsersInformation> filteredUsers)
        {
            try
            {
                if (filteredUsers.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // E-mail addresses already added. A user is shown once per address, so two
                    // users with the same address collapse to the first one listed.
                    List<string> addedCols = new List<string>();
                    foreach (UsersInformation user in filteredUsers)
                    {
                        try
                        {
                            ListviewCol lstcol = new ListviewCol();
                            // Fields this path cannot fill get fixed defaults. Alias, identity and
                            // account type stay empty, and lstColor is "No".
                            lstcol.lstItem = false;
                            lstcol.DisplayName = user.DisplayName.ToString();
                            lstcol.EmailAddr = user.EmailAddress.ToString();
                            lstcol.lstDistName = user.DistingName.ToString();
                            lstcol.lstAlias = "";
                            lstcol.lstIdentity = "";
                            lstcol.lstAccountType = "";
                            lstcol.lstColor = "No";
                            if (!addedCols.Contains(lstcol.EmailAddr))
                            {
                                addedCols.Add(lstcol.EmailAddr);
                                // Dispatcher.Invoke runs the add on the window's UI thread and
                                // waits for it, so this method can be called from a worker thread.
                                // lstcol is declared inside the loop, so each queued action adds
                                // its own row.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    FptNH.Items.Add(lstcol);
                                    ZGlIo.Content = Listviewcollection.Count;
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }
                    }
                    // Runs only after every row has been added, so the counts fn_process_complete
                    // shows include all of them.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        fn_process_complete();
                    }));
                }
                else
                {
                    // With no matches, only avm is shown. fn_process_complete is not run, so the
                    // controls it re-enables and the count label keep their previous state.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        avm.Visibility = Visibility.Visible;
                    }));

                }

            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }
       
       

       
        /// <summary>
        /// Converts an English country name into its two-letter ISO region code by scanning the
        /// cultures known to the system. Returns an empty string when no region's English name
        /// matches.
        /// </summary>
        private string GetCountryCode(string englishName)
        {
            string code = string.Empty;
            try
            {
                // Several cultures share one region, for example en-US and es-US, so the loop
                // stops at the first culture whose region matches.
                foreach (var culture in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures | System.Globalization.CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        // Building a RegionInfo from an LCID can throw for some cultures. The
                        // inner catch logs that one culture and goes on to the next.
                        var region = new System.Globalization.RegionInfo(culture.LCID);
                        // The comparison is exact and case-sensitive, so "united states" would not
                        // match "United States".
                        if (region.EnglishName == englishName)
                        {
                            code = region.TwoLetterISORegionName;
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
            // Empty when nothing matched or the culture scan failed.
            return code;
        }

        /// <summary>
        /// Turns a relative keyword into a date or a "start to end" string, written with DateTime's
        /// default current-culture format. The callers parse these strings back with
        /// CurrentCulture, so the two sides must use the same culture.
        /// </summary>
        public string GetDateRange(string value)
        {
            string filterdate = string.Empty;
            // Lower-casing makes the keywords case-insensitive. Any other text is returned
            // unchanged and treated by callers as a literal date.
            switch (value.ToLower())
            {
                case "yesterday":
                    {
                        // Midnight of yesterday, written with its 00:00:00 time. Callers stretch
                        // it to a one-day window.
                        filterdate = DateTime.Now.AddDays(-1).Date.ToString();
                        break;
                    }
                case "today":
                    {
                        filterdate = DateTime.Now.Date.ToString();
                        break;
                    }
                case "in the last 7 days":
                    {
                        // Runs from midnight seven days ago to today, covering eight calendar days
                        // once the caller stretches the end to 23:59:59.
                        filterdate = string.Format("{0} to {1}", DateTime.Now.AddDays(-7).Date, DateTime.Now.Date);
                        break;
                    }

                case "last week":
                    {
                        // Weeks are taken to start on Sunday, both here and in "this week".
                        DayOfWeek startOfWeek = DayOfWeek.Sunday;

                        DateTime today = DateTime.Today;

                        // Move to the closest week start
                        while (today.DayOfWeek != startOfWeek)
                            today = today.AddDays(-1);

                        // Example: on a Wednesday, today steps back three days to Sunday. Last
                        // week then runs from the Sunday seven days before that through the
                        // Saturday just before it. On a Sunday, no step is taken and the previous
                        // Sunday to Saturday is used.
                        DateTime lastWeekStart = today.AddDays(-7);
                        DateTime lastWeekEnd = today.AddDays(-1);

                        filterdate = string.Format("{0} to {1}", lastWeekStart.Date, lastWeekEnd.Date);
                        break;
                    }
                case "this week":
                    {
                        DayOfWeek startOfWeek = DayOfWeek.Sunday;

                        DateTime today = DateTime.Today;

                        // Move to the closest week start
                        while (today.DayOfWeek != startOfWeek)
                            today = today.AddDays(-1);

                        // This week runs from the current Sunday to the coming Saturday, so it
                        // includes days that have not happened yet.
                        DateTime weekEnd = today.AddDays(6);

                        filterdate = string.Format("{0} to {1}", today.Date, weekEnd.Date);
                        break;
                    }
                case "last month":
                    {
                        // Starts from the first of the current month and steps back one month,
                        // which also crosses the year in January, giving the first of December of
                        // the prior year.
                        var startdate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
                        // One month forward and one day back gives the last day of that month,
                        // whatever its length, including leap-year February.
                        var lastdate = startdate.AddMonths(1).AddDays(-1);
                        filterdate = string.Format("{0} to {1}", startdate.Date, lastdate.Date);
                        break;
                    }
                case "this month":
                    {
                        var startdate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // DaysInMonth gives the true last day of the current month, such as 30,
                        // 31, 28 or 29.
                        var lastdate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        filterdate = string.Format("{0} to {1}", startdate.Date, lastdate.Date);
                        break;
                    }
                default:
                    {
                        // Unknown text is returned as given, to be parsed by the caller as a date.
                        filterdate = value;
                        break;
                    }
            }
            return filterdate;
        }


        #endregion

        #region Post Process
        /// <summary>
        /// Restores the window after a search: it stops the progress display, re-enables controls
        /// and shows the found count. It touches WPF controls, so it must run on the UI thread,
        /// which is why callers use Dispatcher.Invoke.
        /// </summary>
        private void fn_process_complete()
        {
            avo.Visibility = Visibility.Hidden;
            avp.Visibility = System.Windows.Visibility.Collapsed;
            vywucZ.IsEnabled = true;

            // When auq is set, the count text is written and auq is cleared. The same text is
            // written again unconditionally at the end of this method.
            if (auq != null) { k3hrq.Content = FptNH.Items.Count.ToString() + " user(s) found."; auq = null; }
            // With no rows in FptNH, avm is shown and scrolled into view, ZGlIo is blanked, and
            // NmbxF and AmSZo stay disabled.
            if (FptNH.Items.Count == 0)
            {
                avm.Visibility = Visibility.Visible;
                avm.BringIntoView();
                ZGlIo.Content = String.Empty;
                NmbxF.IsEnabled = false;
                AmSZo.IsEnabled = false;
            }
            else
            {
                avm.Visibility = Visibility.Collapsed;
                // ff2ZC is enabled only when rows exist. This method never disables it.
                ff2ZC.IsEnabled = true;
                NmbxF.IsEnabled = true;
                AmSZo.IsEnabled = true;
            }

            avf.IsEnabled = true;
            peLjMZ.IsEnabled = true;
            // Turns the progress bar's indeterminate animation off along with hiding it above.
            avo.IsIndeterminate = false;
            k3hrq.Visibility = Visibility.Visible;
            // Shows the final number of rows in FptNH. This counts rows after the e-mail
            // de-duplication, not the filtered users.
            k3hrq.Content = FptNH.Items.Count.ToString() + " user(s) found.";




        }
        #endregion
    }
}
