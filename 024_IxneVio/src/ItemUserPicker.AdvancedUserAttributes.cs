/*
 * Turns rows of a records table into user objects and narrows them to the users that match a list
 * of attribute criteria, such as licence, name, location or dates. GetUsersForAttributes reads
 * each row by column position into the shared userInfoColl list, then passes that list to
 * GetAdvancedUserAttributes. GetAdvancedUserAttributes tests each criterion against the full list
 * and combines the results by a join on ObjectId when ANDCondition is set, or by a union when
 * ORCondition is set. The combined list goes to AddFilteredUserstoListview. Errors are logged
 * through ActiveErrorLogWriter rather than thrown, so a bad row or criterion is skipped while the
 * rest still run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Data;

#region Export
using System.Reflection.Emit;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Management.Automation;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Windows.Media.Animation;
using System.Diagnostics.Eventing.Reader;
using System.ComponentModel;
#endregion

using Microsoft.Online.SharePoint.Client.Tenant;
using Microsoft.SharePoint.Client;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    public partial class ItemUserPicker : Window
    {
        /// <summary>
        /// Builds the user collection from the records table and applies the attribute filters.
        /// </summary>
        private void GetUsersForAttributes(DataTable recordsTable)
        {
            // The outer try catches failures outside the per-row handling, such as a null table,
            // and logs them.
            try
            {
                // This first instance is only a placeholder, because every row below gets its own
                // new object.
                UsersInformation userInfo = new UsersInformation();
                userInfo.ServiceInformation = new List<ServiceDetails>();
                // The list is a shared field, so it is cleared first. Without this, a second call
                // would add users on top of those from the first call.
                userInfoColl.Clear();
                // Each row is handled in its own try block, so one row that fails to convert is
                // logged and skipped without stopping the other rows.
                foreach (DataRow dr in recordsTable.Rows)
                {
                    try
                    {
                        // A new object for each row is needed because the list stores references.
                        // Reusing one object would leave every entry showing the last row's
                        // values.
                        userInfo = new UsersInformation();
                        // Cells are read by position, so the table's column order must match these
                        // indexes. A DBNull cell becomes an empty string through ToString, and not
                        // null, so the string comparisons in GetAdvancedUserAttributes do not fail
                        // on empty cells.
                        userInfo.DisplayName = dr[0].ToString();
                        userInfo.EmailAddress = dr[1].ToString();
                        userInfo.DistingName = dr[2].ToString();
                        userInfo.ObjectId = dr[4].ToString();
                        userInfo.FirstName = dr[7].ToString();
                        userInfo.LastName = dr[8].ToString();
                        userInfo.Department = dr[9].ToString();
                        userInfo.Title = dr[10].ToString();
                        userInfo.City = dr[16].ToString();
                        userInfo.State = dr[17].ToString();
                        userInfo.Country = dr[18].ToString();
                        userInfo.UsageLocation = dr[19].ToString();
                        // Licensed is kept as text. The "Is Licensed" filter lowercases it and
                        // compares it to "true" or "false", so a cell such as "True" matches,
                        // while any other text matches neither choice.
                        userInfo.Licensed = dr[11].ToString();
                        userInfo.AccountSKUId = dr[12].ToString();

                        // Columns 13 to 15 hold the service fields.
                        userInfo.ServiceName = dr[13].ToString();
                        userInfo.ServiceType = dr[14].ToString();
                        userInfo.ServiceStatus = dr[15].ToString();

                        // An unparseable date throws here, and the whole row is then dropped by
                        // the catch below. An empty (DBNull) date, such as a user who never
                        // logged on, is left unset.
                        if (dr[20] != DBNull.Value)
                            userInfo.CreatedDate = Convert.ToDateTime(dr[20]);
                        if (dr[21] != DBNull.Value)
                            userInfo.LastPasswordChange = Convert.ToDateTime(dr[21]);
                        if (dr[22] != DBNull.Value)
                            userInfo.LastLogonTime = Convert.ToDateTime(dr[22]);

                        // Only a row that converts completely is added. A row whose conversion
                        // throws never reaches this line.
                        userInfoColl.Add(userInfo);
                    }
                    catch (Exception e)
                    {
                        // The logged method name is written differently from the method's own
                        // name, so search the log for this exact spelling.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetuserForAttributes", e.Message);
                    }
                }

                // If no row survived, filtering is skipped entirely and AddFilteredUserstoListview
                // is not called from here, so the list view keeps whatever it showed before.
                if (userInfoColl.Count > 0)
                {
                    GetAdvancedUserAttributes(userInfoColl);
                }
            }
            catch (Exception ex)
            {
                // Logs failures outside the row loop, for example when the table itself is null.
                // The method then returns without filtering.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        /// <summary>
        /// This function is to perform refine search over username search
        /// </summary>
        /// <param name="usersInfoColl"></param>
        private void GetAdvancedUserAttributes(List<UsersInformation> usersInfoColl)
        {
            try
            {
                // The result starts as the very list it was given, not a copy. When the mapping
                // list has no criteria, that whole list is what gets displayed.
                List<UsersInformation> usersInfoCollFilterUser = usersInfoColl;
                // The result of the current criterion. It starts empty, and a criterion whose
                // property matches no case leaves it unchanged, so it still holds the previous
                // criterion's result, or nothing if it is the first.
                List<UsersInformation> usersInfoCollFilter = new List<UsersInformation>();
                // Counts the criteria seen so far, including ones that fail. The combining step
                // and the catch block use it to tell the first criterion apart from later ones.
                int andConition = 0;
                foreach (UserAttributeMain.SearchAttributeMapping searchAtt in UserAttributeMain.itemmappingList.mappingDetails)
                {

                    // An exception in one criterion, such as a date that cannot be parsed, is
                    // logged. That criterion then matches no users, and the remaining criteria
                    // still run.
                    try
                    {
                        // The count goes up before the switch runs, so a criterion that throws
                        // still counts as processed. The next criterion is then combined rather
                        // than treated as the first.
                        andConition = andConition + 1;
                        // Each case filters the full usersInfoColl and never the running result.
                        // Narrowing or widening happens only in the combining step after the
                        // switch.
                        switch (searchAtt.property)
                        {

                            // Property names and most condition words are matched exactly, with
                            // case, so a criterion with different casing falls through the switch.
                            case "Is Licensed":

                                // Only the exact text "Yes" selects licensed users. Any other
                                // value, such as "yes" or "No", selects the users whose Licensed
                                // text is "false".
                                if (searchAtt.value.ToString() == "Yes")
                                {
                                    // Example: Licensed values "True", "False" and "" give one
                                    // match here. The "No" branch would also give one match, and
                                    // the empty value matches neither.
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>()
                                                           where userInfo.Licensed.ToString().ToLower() == "true"
                                                           select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.Licensed.ToString().ToLower() == "false" select userInfo).ToList<UsersInformation>();
                                }

                                break;

                            case "Assigned License Name":
                                // Any condition other than "equals" selects the users that the
                                // "equals" filter would not select.
                                if (searchAtt.condition == "equals")
                                {
                                    // A hyphen in the value means it names both a SKU and a
                                    // service. For example, "a-b" matches a user whose
                                    // AccountSKUId is "A", whose ServiceName is "B" and whose
                                    // ServiceStatus is "Success", all compared in lowercase.
                                    if (searchAtt.value.ToString().ToLower().Contains('-') == true)
                                    {
                                        usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>()
                                                               where (userInfo.AccountSKUId.ToString().ToLower() + "-" + userInfo.ServiceName.ToString().ToLower() == searchAtt.value.ToString().ToLower() && userInfo.ServiceStatus.ToString().ToLower() == "success")
                                                               select userInfo).ToList<UsersInformation>();
                                    }
                                    else
                                    {
                                        // Without a hyphen, only the SKU id is compared, and
                                        // service name and status are ignored.
                                        usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>()
                                                               where userInfo.AccountSKUId.ToString().ToLower() == searchAtt.value.ToString().ToLower()
                                                               select userInfo).ToList<UsersInformation>();
                                    }

                                }
                                else
                                {
                                    if (searchAtt.value.ToString().ToLower().Contains('-') == true)
                                    {
                                        // The negation covers the whole pair of tests. A user is
                                        // kept if either the combined SKU and service text differs
                                        // or the status is not "success".
                                        usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>()
                                                               where !(userInfo.AccountSKUId.ToString().ToLower() + "-" + userInfo.ServiceName.ToString().ToLower() == searchAtt.value.ToString().ToLower() && userInfo.ServiceStatus.ToString().ToLower() == "success")
                                                               select userInfo).ToList<UsersInformation>();
                                    }
                                    else
                                    {
                                        // Keeps the users whose SKU id differs from the value,
                                        // ignoring case.
                                        usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>()
                                                               where userInfo.AccountSKUId.ToString().ToLower() != searchAtt.value.ToString().ToLower()
                                                               select userInfo).ToList<UsersInformation>();
                                    }
                                }
                                break;

                            case "Display Name":
                                // The condition "equals" is compared with case, so "Equals" or any
                                // other wording takes the not-equal branch. The same holds for
                                // each text property below.
                                if (searchAtt.condition == "equals")
                                {
                                    // Both sides are lowercased, so "Ann Lee" and "ann lee" count
                                    // as equal.
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>()
                                                           where userInfo.DisplayName.ToString().ToLower() == searchAtt.value.ToString().ToLower()
                                                           select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.DisplayName.ToString().ToLower() != searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                break;

                            // Works like Display Name, on the FirstName column.
                            case "First Name":
                                if (searchAtt.condition == "equals")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.FirstName.ToString().ToLower() == searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.FirstName.ToString().ToLower() != searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                break;
                            // Works like Display Name, on the LastName column.
                            case "Last Name":
                                if (searchAtt.condition == "equals")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastName.ToString().ToLower() == searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastName.ToString().ToLower() != searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                break;

                            // The full address is compared, ignoring case, and not just its domain
                            // or local part.
                            case "E-mail Address":
                                if (searchAtt.condition == "equals")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.EmailAddress.ToString().ToLower() == searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.EmailAddress.ToString().ToLower() != searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                break;
                            // Department and Title follow the same exact, case-ignoring match as
                            // the name fields.
                            case "Department":
                                if (searchAtt.condition == "equals")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.Department.ToString().ToLower() == searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.Department.ToString().ToLower() != searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                break;
                            case "Title":
                                if (searchAtt.condition == "equals")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.Title.ToString().ToLower() == searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.Title.ToString().ToLower() != searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                break;

                            case "Usage Location":
                                // The chosen value is turned into a code by GetCountryCode, and
                                // that code, not the chosen value, is compared with each user's
                                // UsageLocation. UsageLocation therefore needs to hold codes in
                                // the same form GetCountryCode returns.
                                string countryCode = GetCountryCode(searchAtt.value.ToString());
                                if (searchAtt.condition == "equals")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.UsageLocation.ToString().ToLower() == countryCode.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.UsageLocation.ToString().ToLower() != countryCode.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }

                                break;

                            // Country and State, unlike Usage Location, compare the chosen value
                            // directly with the stored text.
                            case "Country":
                                if (searchAtt.condition == "equals")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.Country.ToString().ToLower() == searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.Country.ToString().ToLower() != searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                break;

                            case "State":
                                if (searchAtt.condition == "equals")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.State.ToString().ToLower() == searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.State.ToString().ToLower() != searchAtt.value.ToString().ToLower() select userInfo).ToList<UsersInformation>();
                                }
                                break;
                            case "Created Date":
                                // The chosen value is first turned by GetDateRange into date text.
                                // The code below parses that text into an inclusive start and end.
                                string dateRange = GetDateRange(searchAtt.value.ToString());
                                DateTime startDate;
                                DateTime endDate;
                                // GetDateRange yields either one date or "start to end", both
                                // written and parsed in the current culture.
                                if (dateRange.ToLower().Contains("to") == true)
                                {
                                    // Split removes the separator and any empty parts, so the two
                                    // pieces are the start and end texts. Parsing allows the
                                    // spaces left around them.
                                    string[] arrDateRange = dateRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDate = DateTime.Parse(arrDateRange[0], CultureInfo.CurrentCulture);
                                    DateTime end = DateTime.Parse(arrDateRange[1], CultureInfo.CurrentCulture);
                                    // The end is moved from midnight to 23:59:59 of the same day,
                                    // so users created at any time on the end day are included. A
                                    // single day D gives start D 00:00:00 and end D 23:59:59.
                                    end = end.AddHours(23);
                                    end = end.AddMinutes(59);
                                    endDate = end.AddSeconds(59);
                                }
                                else
                                {
                                    // With a single date, start and end are the same day, and the
                                    // end is stretched to the day's last second as above.
                                    startDate = Convert.ToDateTime(dateRange, CultureInfo.CurrentCulture);
                                    DateTime end = Convert.ToDateTime(dateRange, CultureInfo.CurrentCulture);
                                    end = end.AddHours(23);
                                    end = end.AddMinutes(59);
                                    endDate = end.AddSeconds(59);
                                }

                                // "is" keeps users within the start and end. For a single date
                                // that means created on that day.
                                if (searchAtt.condition == "is")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.CreatedDate >= startDate && userInfo.CreatedDate <= endDate select userInfo).ToList<UsersInformation>();
                                }
                                else if (searchAtt.condition == "On or after")
                                {
                                    // Compares only against the start, so the end built above is
                                    // ignored here. The next branch likewise ignores the start.
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.CreatedDate >= startDate select userInfo).ToList<UsersInformation>();
                                }
                                else if (searchAtt.condition == "On or before")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.CreatedDate <= endDate select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    // Any condition other than the three named ones behaves like
                                    // "is".
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.CreatedDate >= startDate && userInfo.CreatedDate <= endDate select userInfo).ToList<UsersInformation>();
                                }
                                break;

                            case "Last Password Change":
                                // Builds its start and end in the same way as the Created Date
                                // case, applied to LastPasswordChange.
                                string dateRangePassword = GetDateRange(searchAtt.value.ToString());
                                DateTime startDatePassword;
                                DateTime endDatePassword;
                                if (dateRangePassword.ToLower().Contains("to") == true)
                                {
                                    string[] arrDateRange = dateRangePassword.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDatePassword = DateTime.Parse(arrDateRange[0], CultureInfo.CurrentCulture);
                                    DateTime end = DateTime.Parse(arrDateRange[1], CultureInfo.CurrentCulture);
                                    end = end.AddHours(23);
                                    end = end.AddMinutes(59);
                                    endDatePassword = end.AddSeconds(59);
                                }
                                else
                                {
                                    startDatePassword = Convert.ToDateTime(dateRangePassword, CultureInfo.CurrentCulture);
                                    DateTime end = Convert.ToDateTime(dateRangePassword, CultureInfo.CurrentCulture);
                                    end = end.AddHours(23);
                                    end = end.AddMinutes(59);
                                    endDatePassword = end.AddSeconds(59);
                                }

                                // The Last Password Change and Last Logon cases compare their
                                // range conditions ignoring case, while Created Date compares
                                // against capitalised text exactly.
                                if (searchAtt.condition == "is")
                                {
                                    // The "is" check here is still case-sensitive, so a
                                    // differently cased "Is" takes the final branch, which gives
                                    // the same range test.
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastPasswordChange >= startDatePassword && userInfo.LastPasswordChange <= endDatePassword select userInfo).ToList<UsersInformation>();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastPasswordChange >= startDatePassword select userInfo).ToList<UsersInformation>();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastPasswordChange <= endDatePassword select userInfo).ToList<UsersInformation>();
                                }
                                else
                                {
                                    // Unrecognised conditions fall back to the inclusive range, as
                                    // in the Created Date case.
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastPasswordChange >= startDatePassword && userInfo.LastPasswordChange <= endDatePassword select userInfo).ToList<UsersInformation>();
                                }
                                break;

                            case "Last Logon":
                                // Same parsing and end-of-day stretch as above, applied to
                                // LastLogonTime. For users whose logon date was left unset in
                                // GetUsersForAttributes, the property keeps whatever default it
                                // has.
                                string dateRangeLogon = GetDateRange(searchAtt.value.ToString());
                                DateTime LastlogonstartDate;
                                DateTime LastlogonendDate;
                                if (dateRangeLogon.ToLower().Contains("to") == true)
                                {
                                    string[] arrDateRange = dateRangeLogon.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    LastlogonstartDate = DateTime.Parse(arrDateRange[0], CultureInfo.CurrentCulture);
                                    DateTime end = DateTime.Parse(arrDateRange[1], CultureInfo.CurrentCulture);
                                    end = end.AddHours(23);
                                    end = end.AddMinutes(59);
                                    LastlogonendDate = end.AddSeconds(59);
                                }
                                else
                                {
                                    LastlogonstartDate = Convert.ToDateTime(dateRangeLogon, CultureInfo.CurrentCulture);
                                    DateTime end = Convert.ToDateTime(dateRangeLogon, CultureInfo.CurrentCulture);
                                    end = end.AddHours(23);
                                    end = end.AddMinutes(59);
                                    LastlogonendDate = end.AddSeconds(59);
                                }

                                // Same branching as Last Password Change: "is" and any unknown
                                // condition test the whole range, while "on or after" and "on or
                                // before" test one end.
                                if (searchAtt.condition == "is")
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastLogonTime >= LastlogonstartDate && userInfo.LastLogonTime <= LastlogonendDate select userInfo).ToList<UsersInformation>();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastLogonTime >= LastlogonstartDate select userInfo).ToList<UsersInformation>();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastLogonTime <= LastlogonendDate select userInfo).ToList<UsersInformation>();

                                }
                                else
                                {
                                    usersInfoCollFilter = (from userInfo in usersInfoColl.Cast<UsersInformation>() where userInfo.LastLogonTime >= LastlogonstartDate && userInfo.LastLogonTime <= LastlogonendDate select userInfo).ToList<UsersInformation>();
                                }
                                break;



                        }

                        // The first criterion's result becomes the starting result. Each later one
                        // is merged with it.
                        if (andConition > 1)
                        {

                            // AND takes priority when both flags are set. If neither flag is set,
                            // later criteria are computed but never merged, and the result stays
                            // as the first criterion's.
                            if (ANDCondition == true)
                            {
                                // Keeps the entries of the running result whose ObjectId also
                                // appears in this criterion's result. If an ObjectId occurs in
                                // several entries on both sides, the join yields one entry for
                                // each matching pair, so entries can repeat.
                                usersInfoCollFilterUser = usersInfoCollFilterUser.Join(usersInfoCollFilter, first => first.ObjectId, second => second.ObjectId, (first, second) => first).ToList<UsersInformation>();
                            }
                            else if (ORCondition == true)
                            {
                                // Both lists hold objects taken from the same usersInfoColl. A
                                // user matched by several criteria is therefore the same object
                                // each time, and Union drops the repeat under default equality.
                                usersInfoCollFilterUser = usersInfoCollFilterUser.Union(usersInfoCollFilter).ToList<UsersInformation>();
                            }
                        }
                        else
                        {
                            // This is reached only for the first criterion, replacing the whole
                            // input list with that criterion's matches.
                            usersInfoCollFilterUser = usersInfoCollFilter;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the failing criterion and continues with the next one.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                        // A failure in the first criterion, or any failure in AND mode, empties
                        // the result. In AND mode every later join then stays empty. In OR mode, a
                        // failure after the first criterion leaves the result as it was. For
                        // example, with OR set and criteria A failing and B matching two users,
                        // the final result is those two users.
                        if (andConition == 1 || ANDCondition == true)
                        {
                            usersInfoCollFilterUser = new List<UsersInformation>();
                        }
                    }
                }

                // This receives the combined result. It can be the caller's own list itself when
                // there were no criteria.
                AddFilteredUserstoListview(usersInfoCollFilterUser);
            }
            catch (Exception ex)
            {
                // Catches errors outside the per-criterion handling, such as one raised while
                // enumerating the mapping list or by AddFilteredUserstoListview, logs them and
                // returns.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }

        }
    }
}
