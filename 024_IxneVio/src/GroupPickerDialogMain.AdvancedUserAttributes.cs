/*
 * Filters a list of user records against the advanced-search criteria in
 * UserAttributeMain.itemmappingList.mappingDetails and shows the matching users in the dialog's
 * list view. Each criterion is run against the whole input list through a switch on its property
 * and condition, which builds a candidate list. When ANDCondition is set, the candidates are
 * combined with the running result by an ObjectId join; when ORCondition is set, they are combined
 * by a set union. The first criterion seeds the result. Date criteria pass their value through
 * GetDateRange and the Usage Location criterion through GetCountryCode before comparing. Errors
 * are written to ActiveErrorLogWriter under ModuleName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Management.Automation;   
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.SPOnlineReporter;
using Pelvera.Office.Application.MSGraph;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Data.SQLite;
using Pelvera.Office.Application;
using static IxneVio.UserAttributeMain;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for GroupPickerDialogMain.xaml
    /// </summary>
    public partial class GroupPickerDialogMain : System.Windows.Window
    {
        #region Methods
        /// <summary>
        /// Takes the users already loaded, applies every configured criterion in list order, and
        /// calls AddFilteredUserstoListview once at the end with the combined result. The input
        /// list itself is never modified: every step builds a new list with Where, Join or Union.
        /// </summary>
        private void GetAdvancedUserAttributes(List<UsersInformation> usersInfoColl)
        {
            try
            {
                // The result starts as the input list itself, so an empty criteria list shows
                // every user unchanged.
                List<UsersInformation> filteredUserInfo = usersInfoColl;
                // Stays empty until a criterion whose property matches a case assigns it.
                List<UsersInformation> tempfilteredUserInfo = new List<UsersInformation>();
                // Counts the criteria seen so far, so the combine step can tell the first
                // criterion, which seeds the result, from later ones that are joined or unioned
                // into it.
                int count = 0;
                // Each criterion is tested against the full usersInfoColl, not against the result
                // so far. Narrowing or widening happens only in the combine step after the switch.
                foreach (var searchAtt in UserAttributeMain.itemmappingList.mappingDetails)
                {
                    try
                    {
                        // The counter is bumped before the switch runs. If a criterion throws, it
                        // matches no users: it empties the result when it is the first criterion
                        // or the criteria are joined by AND.
                        count++;
                        // Property names are matched exactly and with case. Each case leaves the
                        // candidate list in tempfilteredUserInfo.
                        switch (searchAtt.property)
                        {
                            case "Is Licensed":
                                {
                                    // The chosen value is compared with "Yes" exactly and with
                                    // case, so any other value, such as "yes" or "No", takes the
                                    // "no" branch.
                                    if (searchAtt.value.ToString() == "Yes")
                                    {
                                        // The stored Licensed value is lowercased before it is
                                        // compared, so stored "Yes" or "YES" both match. A user
                                        // whose value is neither yes nor no is left out by both
                                        // branches.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Licensed.ToString().ToLower() == "yes").ToList();
                                    }

                                    else
                                    {
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Licensed.ToString().ToLower() == "no").ToList();
                                    }

                                    break;
                                }
                            case "Assigned License Name":
                                {


                                    // Only the exact condition text "equals" selects a positive
                                    // match. Every other condition takes the else branch.
                                    if (searchAtt.condition == "equals")
                                    {

                                        // A dash in the chosen value switches the match from SKU
                                        // id alone to the combined form SKU-service.
                                        if (searchAtt.value.ToString().ToLower().Contains("-"))
                                        {
                                            // Example: AccountSKUId "Sku1", ServiceName "SvcA" and
                                            // ServiceStatus "Success" give "sku1-svca" and
                                            // "success", so the value "SKU1-SvcA" keeps that user.
                                            // The same user with any other status is dropped.
                                            tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.AccountSKUId.ToString().ToLower() + "-" + userInfo.ServiceName.ToString().ToLower() == searchAtt.value.ToString().ToLower() && userInfo.ServiceStatus.ToString().ToLower() == "success").ToList();
                                        }
                                        else
                                        {
                                            // Without a dash, only the SKU id is compared, and the
                                            // service status plays no part.
                                            tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.AccountSKUId.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();

                                        }
                                    }

                                    else
                                    {

                                        // This branch runs for every condition other than
                                        // "equals", and keeps the users that the "equals" branch
                                        // would not match.
                                        if (searchAtt.value.ToString().ToLower().Contains("-"))
                                        {
                                            // The whole conjunction is negated, so a user whose
                                            // SKU-service pair matches but whose status is not
                                            // "success" is kept here.
                                            tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => !(userInfo.AccountSKUId.ToString().ToLower() + "-" + userInfo.ServiceName.ToString().ToLower() == searchAtt.value.ToString().ToLower() && userInfo.ServiceStatus.ToString().ToLower() == "success")).ToList();
                                        }

                                        else
                                        {
                                            // Keeps every user whose SKU id differs from the
                                            // chosen value, lowercased on both sides.
                                            tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.AccountSKUId.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                        }
                                    }
                                    break;
                                }
                            case "Display Name":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // Both sides are lowercased, so the match ignores case but
                                        // needs the whole name. A null field throws inside the
                                        // lambda when ToList runs, and the catch below then treats
                                        // the criterion as failing.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.DisplayName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        // Any condition other than "equals" is treated as "not
                                        // equal".
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.DisplayName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                    }

                                    break;
                                }
                            case "First Name":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // Same whole-value, case-ignoring comparison as Display
                                        // Name, on FirstName.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.FirstName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.FirstName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                    }

                                    break;
                                }
                            case "Last Name":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // Compares LastName the same way. A partial name does not
                                        // match.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                    }

                                    break;
                                }
                            case "E-mail Address":
                                {

                                    if (searchAtt.condition == "equals")
                                    {
                                        // The whole address must match. A domain or a fragment
                                        // alone selects nobody under "equals".
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.EmailAddress.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        // Under "not equal", every user with a different address
                                        // is kept, including users that differ only by more than
                                        // case.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.EmailAddress.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                    }

                                    break;
                                }
                            case "Department":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // Department is compared as a whole value, ignoring case.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Department.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Department.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    break;
                                }
                            case "Title":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // Title is compared the same way. With "not equal", users
                                        // with an empty title are kept unless the chosen value is
                                        // empty too.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Title.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Title.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    break;
                                }

                            case "Usage Location":
                                {
                                    // The chosen value is converted once per criterion, and users
                                    // are compared with the converted code rather than the
                                    // displayed text.
                                    string countryCode = GetCountryCode(searchAtt.value.ToString());

                                    if (searchAtt.condition == "equals")
                                    {
                                        // If countryCode is null, the ToString call throws for the
                                        // first user evaluated, and the criterion is handled as
                                        // failing by the catch below.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.UsageLocation.ToString().ToLower() == countryCode.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        // Keeps users whose usage location differs from the
                                        // converted code, ignoring case.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.UsageLocation.ToString().ToLower() != countryCode.ToString().ToLower()).ToList();
                                    }
                                    break;
                                }
                            case "Country":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // Country is compared with the raw chosen value. Unlike
                                        // Usage Location, no code conversion is applied.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Country.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Country.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    break;
                                }

                            case "State":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // State is matched on the whole value, ignoring case.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.State.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                    else
                                    {
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.State.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                    }

                                    break;
                                }
                            case "Created Date":
                                {
                                    // The chosen value is turned into either one date or a "start
                                    // to end" text. The branch below tells the two apart.
                                    string dateValue = GetDateRange(searchAtt.value.ToString());
                                    DateTime startDate, endDate;
                                    // The test for "to" is run on a lowercased copy, but the split
                                    // below uses lowercase "to" only.
                                    if (dateValue.ToLower().Contains("to"))
                                    {
                                        // RemoveEmptyEntries drops empty pieces, so index 0 is the
                                        // start and index 1 the end. If no second piece is
                                        // present, the index throws and the catch handles it.
                                        string[] fromToDateValue = dateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        // Both halves of the range are parsed with
                                        // CurrentCulture, in which GetDateRange writes them.
                                        // Surrounding spaces left by the split are tolerated by
                                        // DateTime.Parse.
                                        startDate = DateTime.Parse(fromToDateValue[0], CultureInfo.CurrentCulture);
                                        // The end date is moved to the last whole second of its
                                        // day, so the whole end day is included.
                                        endDate = DateTime.Parse(fromToDateValue[1], CultureInfo.CurrentCulture);
                                        // Example: an end day parsed as 00:00:00 becomes 23:00:00,
                                        // then 23:59:00 after the next line, then 23:59:59.
                                        endDate = endDate.AddHours(23);
                                        endDate = endDate.AddMinutes(59);
                                        endDate = endDate.AddSeconds(59);
                                    }
                                    else
                                    {
                                        // A single date is parsed with CurrentCulture, like the
                                        // range halves. The same day is then used as both the
                                        // start and the end, giving a one-day window.
                                        startDate = Convert.ToDateTime(dateValue, CultureInfo.CurrentCulture);
                                        // The same text is parsed a second time as the end of the
                                        // one-day window.
                                        endDate = Convert.ToDateTime(dateValue, CultureInfo.CurrentCulture);
                                        // Moves the one-day end from midnight to 23:59:59 of the
                                        // same day.
                                        endDate = endDate.AddHours(23);
                                        endDate = endDate.AddMinutes(59);
                                        endDate = endDate.AddSeconds(59);
                                    }

                                    // Created Date compares its conditions as "On or after" and
                                    // "On or before" with capital O, as the attribute dialog
                                    // offers them. The password and logon cases compare them
                                    // without regard to case.
                                    if (searchAtt.condition == "is")
                                    {
                                        // "is" keeps users created within the window, both ends
                                        // inclusive. Example: a range from day A to day B keeps
                                        // records from day A 00:00:00 through day B 23:59:59.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate >= startDate && userInfo.CreatedDate <= endDate).ToList();
                                    }
                                    else if (searchAtt.condition == "On or after")
                                    {
                                        // Only the start bound is used, so for a range the end
                                        // date is ignored.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate >= startDate).ToList();
                                    }
                                    else if (searchAtt.condition == "On or before")
                                    {
                                        // Only the end bound is used. It includes the whole end
                                        // day because of the 23:59:59 extension.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate <= endDate).ToList();
                                    }
                                    else
                                    {
                                        // Any unrecognised condition, including a lowercase "on or
                                        // after", falls back to the same inclusive window as "is".
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate >= startDate && userInfo.CreatedDate <= endDate).ToList();
                                    }
                                    break;
                                }

                            case "Last Password Change":
                                {
                                    // Same date parsing as Created Date, applied to
                                    // LastPasswordChange.
                                    string dateValue = GetDateRange(searchAtt.value.ToString());
                                    DateTime startDatePassword, endDatePassword;
                                    // A value containing "to" is read as a range, and anything
                                    // else as a single day.
                                    if (dateValue.ToLower().Contains("to"))
                                    {
                                        string[] fromToDateValue = dateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        // The two range halves are parsed with CurrentCulture, the
                                        // same as in the Created Date case.
                                        startDatePassword = DateTime.Parse(fromToDateValue[0], CultureInfo.CurrentCulture);
                                        endDatePassword = DateTime.Parse(fromToDateValue[1], CultureInfo.CurrentCulture);
                                        // Extends the range end to 23:59:59 so the last day is
                                        // included in full.
                                        endDatePassword = endDatePassword.AddHours(23);
                                        endDatePassword = endDatePassword.AddMinutes(59);
                                        endDatePassword = endDatePassword.AddSeconds(59);
                                    }
                                    else
                                    {
                                        // A single day gives a window from midnight to 23:59:59 of
                                        // that day.
                                        startDatePassword = Convert.ToDateTime(dateValue, CultureInfo.CurrentCulture);
                                        endDatePassword = Convert.ToDateTime(dateValue, CultureInfo.CurrentCulture);
                                        endDatePassword = endDatePassword.AddHours(23);
                                        endDatePassword = endDatePassword.AddMinutes(59);
                                        endDatePassword = endDatePassword.AddSeconds(59);
                                    }

                                    // "is" is matched with case here, while the two conditions
                                    // below ignore case.
                                    if (searchAtt.condition == "is")
                                    {
                                        // Keeps users whose last password change falls within the
                                        // window, inclusive at both ends.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange >= startDatePassword && userInfo.LastPasswordChange <= endDatePassword).ToList();
                                    }
                                    else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Keeps changes from the start of the first day onward,
                                        // with no upper bound.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange >= startDatePassword).ToList();
                                    }
                                    else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Keeps changes up to 23:59:59 of the end day, with no
                                        // lower bound.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange <= endDatePassword).ToList();
                                    }
                                    else
                                    {
                                        // Unrecognised conditions are treated as "is".
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange >= startDatePassword && userInfo.LastPasswordChange <= endDatePassword).ToList();
                                    }
                                    break;
                                }

                            case "Last Logon":
                                {
                                    // Same range handling again, applied to LastLogonTime.
                                    string dateValue = GetDateRange(searchAtt.value.ToString());
                                    DateTime LastlogonstartDate, LastlogonendDate;
                                    if (dateValue.ToLower().Contains("to"))
                                    {
                                        // Splits "start to end" into the two date texts, which are
                                        // parsed on the following lines.
                                        string[] fromToDateValue = dateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        LastlogonstartDate = DateTime.Parse(fromToDateValue[0], CultureInfo.CurrentCulture);
                                        LastlogonendDate = DateTime.Parse(fromToDateValue[1], CultureInfo.CurrentCulture);
                                        // The logon window end is pushed to 23:59:59 so the last
                                        // day counts in full.
                                        LastlogonendDate = LastlogonendDate.AddHours(23);
                                        LastlogonendDate = LastlogonendDate.AddMinutes(59);
                                        LastlogonendDate = LastlogonendDate.AddSeconds(59);
                                    }
                                    else
                                    {
                                        // The single-day case uses the same day for both bounds
                                        // before extending the end.
                                        LastlogonstartDate = Convert.ToDateTime(dateValue, CultureInfo.CurrentCulture);
                                        LastlogonendDate = Convert.ToDateTime(dateValue, CultureInfo.CurrentCulture);
                                        LastlogonendDate = LastlogonendDate.AddHours(23);
                                        LastlogonendDate = LastlogonendDate.AddMinutes(59);
                                        LastlogonendDate = LastlogonendDate.AddSeconds(59);
                                    }

                                    // "is" keeps logons inside the inclusive window.
                                    if (searchAtt.condition == "is")
                                    {
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime >= LastlogonstartDate && userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                    }
                                    else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Compares "on or after" without regard to case and uses
                                        // only the start bound.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime >= LastlogonstartDate).ToList();
                                    }
                                    else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Compares "on or before" without regard to case and uses
                                        // only the end bound.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                    }
                                    else
                                    {
                                        // Any other condition keeps logons within the full window.
                                        tempfilteredUserInfo = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime >= LastlogonstartDate && userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                    }
                                    break;
                                }
                        }

                        // The combine step runs only after a criterion has produced its candidates
                        // without throwing. If neither flag is set, criteria after the first leave
                        // the result unchanged. If both are set, AND takes precedence.
                        if (count > 1)
                        {
                            if (ANDCondition)
                            {
                                // The join on ObjectId keeps the users already in the result whose
                                // id is among the candidates, in the result's order. Example:
                                // result {A,B,C} joined with candidates {B,C,D} gives {B,C}. A
                                // duplicate ObjectId among the candidates would repeat that user.
                                filteredUserInfo = filteredUserInfo.Join(tempfilteredUserInfo, first => first.ObjectId, second => second.ObjectId, (first, second) => { return first; }).ToList();
                            }
                            else if (ORCondition)
                            {
                                // Union appends the candidates not already present, keeping
                                // first-seen order. Example: {A,B,C} with {B,C,D} gives {A,B,C,D}.
                                // Both lists hold objects taken from usersInfoColl, so a user
                                // picked by two criteria appears once.
                                filteredUserInfo = filteredUserInfo.Union(tempfilteredUserInfo).ToList();
                            }
                        }
                        else if (count == 1)
                        {
                            // The first criterion replaces the initial full list with its own
                            // candidates, whether or not a flag is set.
                            filteredUserInfo = tempfilteredUserInfo;
                        }

                    }
                    catch (Exception e)
                    {
                        // A failing criterion is logged and matches no users, and the loop goes on
                        // with the next one. The message text is the only detail recorded.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", e.Message);
                        // With ORCondition, a failing later criterion leaves the union built so
                        // far unchanged, and the next criteria can still add users.
                        if (count == 1 || ANDCondition)
                        {
                            filteredUserInfo = new List<UsersInformation>();
                        }
                    }

                }
                // The list view is filled only after every criterion has been applied. An error
                // outside the loop skips this call.
                AddFilteredUserstoListview(filteredUserInfo);
            }
            catch (Exception ex)
            {
                // Catches errors outside the per-criterion handling, such as a failure while
                // enumerating the criteria or while filling the list view. They are logged, and
                // the list view is not updated.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }
        }
        #endregion

    }
}
