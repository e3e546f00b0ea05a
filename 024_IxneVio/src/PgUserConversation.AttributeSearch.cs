/*
 * Turns the rows of a user records table into UsersInformation objects and narrows them by the
 * search criteria held in UserAttributeMain.itemmappingList.mappingDetails. GetUsersForAttributes
 * refills the shared userInfoColl field from the table by column position and, when at least one
 * row loads, hands it to GetAdvancedUserAttributes. That method tests each criterion against the
 * whole loaded list, then folds the per-criterion results together using the ANDCondition and
 * ORCondition flags. It passes the final list to AddFilteredUserstoListview. Failures are written
 * through ErrorLog and caught inside both methods rather than thrown to the caller.
 */
#region NameSpaces

using System;
using System.Windows;
using System.Windows.Controls;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Windows.Threading;
using Pelvera.Office.Application.WindowsManagement.Exchange_Online.UserMailboxes.UserConversation;
using Pelvera.Office.Application.UITheme;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;

#endregion

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for PgUserConversation.xaml
    /// </summary>
    public partial class PgUserConversation
    {

        /// <summary>
        /// Builds userInfoColl from the rows of recordsTable by column position. It then runs the
        /// attribute filter on the result. The table must have at least 23 columns, and columns 20
        /// to 22 must be empty or convert to DateTime.
        /// </summary>
        private void GetUsersForAttributes(DataTable recordsTable)
        {
            try
            {
                UsersInformation user = new UsersInformation();
                user.ServiceInformation = new List<ServiceDetails>();
                // userInfoColl is a field that the filter step reads. Clearing it first means a
                // table with no loadable rows leaves it empty rather than still holding the users
                // of an earlier search.
                userInfoColl.Clear();
                foreach (DataRow mailbox in recordsTable.Rows)
                {
                    // Each row has its own try. A bad row, such as one from a table with too few
                    // columns or one with a date that won't convert, is logged and skipped while
                    // the remaining rows still load.
                    try
                    {
                        user = new UsersInformation();

                        // Columns are read by fixed index, and ToString on a DBNull cell gives an
                        // empty string, so a missing text value becomes "" rather than null.
                        // DisplayName is set from column 0 and then again from column 2, so column
                        // 2's value is the one that remains. Columns 3, 5 and 6 are not read.
                        user.DisplayName = mailbox[0].ToString();
                        user.EmailAddress = mailbox[1].ToString();
                        user.DisplayName = mailbox[2].ToString();
                        user.ObjectId = mailbox[4].ToString();
                        user.FirstName = mailbox[7].ToString();
                        user.LastName = mailbox[8].ToString();
                        user.Department = mailbox[9].ToString();
                        user.Title = mailbox[10].ToString();
                        user.City = mailbox[16].ToString();
                        user.State = mailbox[17].ToString();
                        user.Country = mailbox[18].ToString();
                        user.UsageLocation = mailbox[19].ToString();
                        // Licensed keeps the cell's text as is. The filter later lowercases it and
                        // compares it with "true" or "false", so a boolean cell whose text is True
                        // or False fits that test.
                        user.Licensed = mailbox[11].ToString();
                        user.AccountSKUId = mailbox[12].ToString();
                        user.ServiceName = mailbox[13].ToString();
                        user.ServiceType = mailbox[14].ToString();
                        user.ServiceStatus = mailbox[15].ToString();
                        // An empty (DBNull) date, such as a user who never logged on, is left
                        // unset; a date that can't be converted skips the row through the catch
                        // below.
                        if (mailbox[20] != DBNull.Value)
                            user.CreatedDate = Convert.ToDateTime(mailbox[20]);
                        if (mailbox[21] != DBNull.Value)
                            user.LastPasswordChange = Convert.ToDateTime(mailbox[21]);
                        if (mailbox[22] != DBNull.Value)
                            user.LastLogonTime = Convert.ToDateTime(mailbox[22]);

                        // A row is added only when every assignment above has succeeded.
                        userInfoColl.Add(user);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetuserForAttributes", ex.Message);
                    }
                }
                // With no loaded users the filter is not run, so AddFilteredUserstoListview is not
                // called and the list view is not updated by this call.
                if (userInfoColl.Count > 0)
                {
                    GetAdvancedUserAttributes(userInfoColl);
                }
            }
            catch (Exception ex)
            {
                // Handles failures outside the per-row handling, such as a null recordsTable.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Applies each configured search criterion to the full usersInfoColl and combines the
        /// per-criterion matches into usersInfoMainColl, which is then passed to
        /// AddFilteredUserstoListview. Every case computes its matches from the whole input, not
        /// from the running result, so only the combining step after the switch decides AND or OR
        /// behaviour. With an empty criteria list, every input user is shown.
        /// </summary>
        private void GetAdvancedUserAttributes(List<UsersInformation> usersInfoColl)
        {
            try
            {
                // Starts as the full input list. It also stays the full input if the first
                // criterion throws, because the replacement for the first criterion is then
                // skipped.
                List<UsersInformation> usersInfoMainColl = usersInfoColl;
                // Holds the current criterion's matches. It is not reset between criteria, so a
                // property name that matches no case reuses the previous criterion's matches, or
                // an empty list if there was none.
                List<UsersInformation> userInfoLocalCollColl = new List<UsersInformation>();

                // Tells the first criterion, whose matches replace the main list, apart from the
                // later ones, which are merged into it.
                int count = 0;

                foreach (UserAttributeMain.SearchAttributeMapping searchAtt in UserAttributeMain.itemmappingList.mappingDetails)
                {
                    try
                    {

                        // Incremented before the switch, so a criterion that throws still counts
                        // as seen.
                        count = count + 1;
                        switch (searchAtt.property)
                        {
                            // Only the exact value "Yes" selects users whose Licensed text is
                            // "true". Any other value selects users whose Licensed text is
                            // "false". A user whose text is neither is matched by neither branch.
                            case "Is Licensed":
                                if (searchAtt.value.ToString() == "Yes")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Licensed.ToString().ToLower() == "true").ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Licensed.ToString().ToLower() == "false").ToList();
                                }
                                break;
                            case "Assigned License Name":
                                if (searchAtt.condition == "equals")
                                {
                                    // A value that contains a dash is read as SKU-service. For the
                                    // value "abc-xyz", a user matches when AccountSKUId is "abc",
                                    // ServiceName is "xyz" and ServiceStatus is "success", all
                                    // ignoring case. Without a dash, only AccountSKUId is
                                    // compared, whatever the service status.
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.AccountSKUId.ToString().ToLower() + "-" + userInfo.ServiceName.ToString().ToLower() == searchAtt.value.ToString().ToLower() && userInfo.ServiceStatus.ToString().ToLower() == "success").ToList();
                                    }
                                    else
                                    {
                                        userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.AccountSKUId.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                }
                                else
                                {
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.AccountSKUId.ToString().ToLower() + "-" + userInfo.ServiceName.ToString().ToLower() == searchAtt.value.ToString().ToLower() && userInfo.ServiceStatus.ToString().ToLower() == "success").ToList();
                                    }
                                    else
                                    {
                                        userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.AccountSKUId.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                }
                                break;
                            // Text attributes compare lowercased values on both sides, so matching
                            // ignores case. A condition of exactly "equals" keeps the equal users;
                            // any other condition text keeps the users that differ. The name,
                            // e-mail, department, title, country and state cases below follow the
                            // same pattern.
                            case "Display Name":
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.DisplayName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.DisplayName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "First Name":
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.FirstName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.FirstName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Last Name":
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "E-mail Address":
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.EmailAddress.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.EmailAddress.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Department":
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Department.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Department.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Title":
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Title.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Title.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Usage Location":
                                // Usage Location compares the stored value with what
                                // GetCountryCode returns for the entered value, not with the
                                // entered value itself. Country, further down, compares the
                                // entered value directly.
                                string countryCode = GetCountryCode(searchAtt.value.ToString());
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.UsageLocation.ToString().ToLower() == countryCode.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.UsageLocation.ToString().ToLower() != countryCode.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Country":
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Country.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.Country.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "State":
                                if (searchAtt.condition == "equals")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.State.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.State.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Created Date":
                                // GetDateRange turns the entered value into text. If that text
                                // can't be parsed, the exception is caught after the switch and
                                // only this criterion is skipped.
                                string dateInStringFormat = GetDateRange(searchAtt.value.ToString());
                                DateTime startDate;
                                DateTime endDate;
                                // A value containing "to" is read as a range, such as "01/01/2020
                                // to 01/31/2020". It is split on "to", and each part is parsed
                                // with the current culture that GetDateRange writes it in. Any
                                // other value is one day, parsed the same way. In both cases the
                                // end is pushed to 23:59:59 of its day so that the whole last day
                                // is included.
                                if (dateInStringFormat.ToLower().Contains("to"))
                                {
                                    // The split parts keep the spaces that stood next to "to".
                                    // DateTime.Parse allows leading and trailing white space, so
                                    // the parts parse without trimming.
                                    string[] dateInArr = dateInStringFormat.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDate = DateTime.Parse(dateInArr[0], System.Globalization.CultureInfo.CurrentCulture);
                                    DateTime dateTo = DateTime.Parse(dateInArr[1], System.Globalization.CultureInfo.CurrentCulture);
                                    dateTo = dateTo.AddHours(23);
                                    dateTo = dateTo.AddMinutes(59);
                                    endDate = dateTo.AddSeconds(59);
                                }
                                else
                                {
                                    // If the text parses to midnight of some day D, startDate is D
                                    // 00:00:00 and endDate is D 23:59:59, so "is" keeps just that
                                    // day.
                                    startDate = Convert.ToDateTime(dateInStringFormat, System.Globalization.CultureInfo.CurrentCulture);
                                    DateTime dateTo = Convert.ToDateTime(dateInStringFormat, System.Globalization.CultureInfo.CurrentCulture);
                                    dateTo = dateTo.AddHours(23);
                                    dateTo = dateTo.AddMinutes(59);
                                    endDate = dateTo.AddSeconds(59);
                                }
                                // Condition "is" and any unrecognised condition both keep dates
                                // inside the inclusive start-to-end span. Here "On or after" and
                                // "On or before" must match in exact case, unlike the password and
                                // logon cases, which ignore case.
                                if (searchAtt.condition == "is")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate >= startDate && userInfo.CreatedDate <= endDate).ToList();
                                }
                                else if (searchAtt.condition == "On or after")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate >= startDate).ToList();
                                }
                                else if (searchAtt.condition == "On or before")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate <= endDate).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate >= startDate && userInfo.CreatedDate <= endDate).ToList();
                                }
                                break;
                            case "Last Password Change":
                                string dateInStringFormatPassword = GetDateRange(searchAtt.value.ToString());
                                DateTime startDatePassword;
                                DateTime endDatePassword;
                                // The span is built the same way as the created-date span above,
                                // from the text GetDateRange returns for this criterion.
                                if (dateInStringFormatPassword.ToLower().Contains("to"))
                                {
                                    string[] dateInArr = dateInStringFormatPassword.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDatePassword = DateTime.Parse(dateInArr[0], System.Globalization.CultureInfo.CurrentCulture);
                                    DateTime dateTo = DateTime.Parse(dateInArr[1], System.Globalization.CultureInfo.CurrentCulture);
                                    dateTo = dateTo.AddHours(23);
                                    dateTo = dateTo.AddMinutes(59);
                                    endDatePassword = dateTo.AddSeconds(59);
                                }
                                else
                                {
                                    startDatePassword = Convert.ToDateTime(dateInStringFormatPassword, System.Globalization.CultureInfo.CurrentCulture);
                                    DateTime dateTo = Convert.ToDateTime(dateInStringFormatPassword, System.Globalization.CultureInfo.CurrentCulture);
                                    dateTo = dateTo.AddHours(23);
                                    dateTo = dateTo.AddMinutes(59);
                                    endDatePassword = dateTo.AddSeconds(59);
                                }
                                // Apart from "is", which must match in exact case, the conditions
                                // here ignore case. Any other condition falls back to the
                                // inclusive span.
                                if (searchAtt.condition == "is")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange >= startDatePassword && userInfo.LastPasswordChange <= endDatePassword).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange >= startDatePassword).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange <= endDatePassword).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange >= startDatePassword && userInfo.LastPasswordChange <= endDatePassword).ToList();
                                }
                                break;
                            case "Last Logon":
                                string dateInStringFormatLastlogon = GetDateRange(searchAtt.value.ToString());
                                DateTime LastlogonstartDate;
                                DateTime LastlogonendDate;
                                // Same span building as the created-date case, applied to
                                // LastLogonTime.
                                if (dateInStringFormatLastlogon.ToLower().Contains("to"))
                                {
                                    string[] dateInArr = dateInStringFormatLastlogon.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    LastlogonstartDate = DateTime.Parse(dateInArr[0], System.Globalization.CultureInfo.CurrentCulture);
                                    DateTime dateTo = DateTime.Parse(dateInArr[1], System.Globalization.CultureInfo.CurrentCulture);
                                    dateTo = dateTo.AddHours(23);
                                    dateTo = dateTo.AddMinutes(59);
                                    LastlogonendDate = dateTo.AddSeconds(59);
                                }
                                else
                                {
                                    LastlogonstartDate = Convert.ToDateTime(dateInStringFormatLastlogon, System.Globalization.CultureInfo.CurrentCulture);
                                    DateTime dateTo = Convert.ToDateTime(dateInStringFormatLastlogon, System.Globalization.CultureInfo.CurrentCulture);
                                    dateTo = dateTo.AddHours(23);
                                    dateTo = dateTo.AddMinutes(59);
                                    LastlogonendDate = dateTo.AddSeconds(59);
                                }
                                // The condition handling matches the password case: "is" is
                                // case-sensitive, the "on or" conditions ignore case, and anything
                                // else uses the inclusive span.
                                if (searchAtt.condition == "is")
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime >= LastlogonstartDate && userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime >= LastlogonstartDate).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                else
                                {
                                    userInfoLocalCollColl = usersInfoColl.Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime >= LastlogonstartDate && userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                break;
                        }

                        // The first criterion's matches replace the main list, and each later one
                        // is merged into it. ANDCondition is tested first, so it wins when both
                        // flags are set. With neither flag set, later criteria leave the main list
                        // unchanged.
                        if (count > 1)
                        {
                            if (ANDCondition)
                            {
                                // The inner join on ObjectId keeps the main list's entries whose
                                // ObjectId appears among the current matches, which gives the
                                // intersection. If an ObjectId appears twice among the matches,
                                // that user is yielded twice.
                                usersInfoMainColl = usersInfoMainColl.Join(userInfoLocalCollColl, first => first.ObjectId, second => second.ObjectId, (first, second) => first).ToList();
                            }
                            else if (ORCondition)
                            {
                                // Union drops duplicates using UsersInformation's equality. Both
                                // lists hold instances taken from the same input list, so under
                                // default reference equality a user matched by both criteria
                                // appears once.
                                usersInfoMainColl = usersInfoMainColl.Union(userInfoLocalCollColl).ToList();
                            }
                        }
                        else
                        {
                            usersInfoMainColl = userInfoLocalCollColl;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A criterion that throws, such as one with an unparsable date, is logged
                        // and skipped, and the loop continues with the next criterion.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                    }

                }
                // Called once, after all criteria, with whatever list the folding produced, which
                // may be empty.
                AddFilteredUserstoListview(usersInfoMainColl);
            }
            catch (Exception ex)
            {
                // Handles failures outside the per-criterion try, such as a null mapping list or
                // an exception from AddFilteredUserstoListview.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }
        }


    }
}
