/*
 * Filters user records from a DataTable by the criteria in
 * UserAttributeMain.itemmappingList.mappingDetails and hands the result to
 * AddFilteredUserstoListview. GetUsersForAttributes maps each row by column position into a
 * UsersInformation, refills the shared userInfoColl field with these objects, and passes that list
 * to GetAdvancedUserAttributes. There each criterion is tested against the whole list on its own,
 * and the matches are merged in order. The first criterion's matches seed the result, and later
 * ones are joined on ObjectId when ANDCondition is set or unioned when ORCondition is set. A
 * failing row or criterion is logged through ErrorLog, and the loop goes on.
 */
using LicenseManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Pelvera.ReportServices;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.Graph;

using Microsoft.Online.SharePoint.TenantManagement;
using DataTable = System.Data.DataTable;
using ZalvaVik;
using Pelvera.Office.Application.Logging;
using MailSuite.Support.Security;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Environment = System.Environment;
using Group = Microsoft.Graph.Group;
using User = Microsoft.Graph.User;
using Task = System.Threading.Tasks.Task;
using User_Group = Microsoft.Graph.Group;
using User_User = Microsoft.Graph.User;
using Directory = System.IO.Directory;
using System.Threading.Tasks.Dataflow;
using Microsoft.Online.Administration.Automation;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for UserPickerMain.xaml
    /// </summary>
    public partial class UserPickerMain : Window
    {
        /// <summary>
        /// Rebuilds userInfoColl from recordsTable, then starts the filtering. Columns are read by
        /// position, not by name, so every row must have at least 23 columns because index 22 is
        /// read. Columns 3, 5 and 6 are never read. A row with too few columns throws inside the
        /// row's try block and is logged and skipped, so a table with the wrong shape produces an
        /// empty list and no filtering.
        /// </summary>
        private void GetUsersForAttributes(DataTable recordsTable)
        {
            try
            {
                UsersInformation usersInfoDetails = new UsersInformation();
                usersInfoDetails.ServiceInformation = new List<ServiceDetails>();
                // Clearing first means the field holds only this table's rows.
                // GetAdvancedUserAttributes receives this same list and filters it as a whole.
                userInfoColl.Clear();
                // Rows are not grouped. Rows that share an ObjectId become separate entries, each
                // with its own SKU, service and status values, and the later filters and the
                // ObjectId join see every one of them.
                foreach (DataRow row in recordsTable.Rows)
                {
                    try
                    {
                        // A fresh object is needed for every row because each one is added to the
                        // list. Reusing a single instance would make every entry in userInfoColl
                        // the same object, holding the last row's values.
                        usersInfoDetails = new UsersInformation();
                        // ToString on a DBNull cell gives an empty string, so these text fields
                        // are never null. The ToLower comparisons in GetAdvancedUserAttributes
                        // rely on that.
                        usersInfoDetails.DisplayName = row[0].ToString();
                        usersInfoDetails.EmailAddress = row[1].ToString();
                        usersInfoDetails.DistingName = row[2].ToString();
                        usersInfoDetails.ObjectId = row[4].ToString();
                        usersInfoDetails.FirstName = row[7].ToString();
                        usersInfoDetails.LastName = row[8].ToString();
                        usersInfoDetails.Department = row[9].ToString();
                        usersInfoDetails.Title = row[10].ToString();
                        usersInfoDetails.City = row[16].ToString();
                        usersInfoDetails.State = row[17].ToString();
                        usersInfoDetails.Country = row[18].ToString();
                        usersInfoDetails.UsageLocation = row[19].ToString();
                        // Licensed is kept as text. If the cell holds a bool, it becomes "True" or
                        // "False", which the Is Licensed filter lowercases before comparing.
                        usersInfoDetails.Licensed = row[11].ToString();
                        usersInfoDetails.AccountSKUId = row[12].ToString();
                        usersInfoDetails.ServiceName = row[13].ToString();
                        usersInfoDetails.ServiceType = row[14].ToString();
                        usersInfoDetails.ServiceStatus = row[15].ToString();
                        // Convert.ToDateTime throws for a DBNull cell or for text it cannot parse.
                        // The row then goes to the catch below, where it is logged and left out,
                        // while the rows already added stay in the list.
                        usersInfoDetails.CreatedDate = Convert.ToDateTime(row[20]);
                        usersInfoDetails.LastPasswordChange = Convert.ToDateTime(row[21]);
                        usersInfoDetails.LastLogonTime = Convert.ToDateTime(row[22]);
                        // This is reached only after every field has converted, so a half-filled
                        // object is never added.
                        userInfoColl.Add(usersInfoDetails);

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetuserForAttributes", ex.Message);
                    }
                }

                // If no row survived, the filter is not run and nothing here updates the list
                // view.
                if (userInfoColl.Count > 0)
                {
                    // The field itself is passed in. GetAdvancedUserAttributes builds new lists
                    // for its results, so userInfoColl keeps every row unless no criteria exist.
                    // In that case the field itself is handed on for display.
                    GetAdvancedUserAttributes(userInfoColl);
                }
            }
            catch (Exception ex)
            {
                // This handles failures outside a single row, such as a null table. Because the
                // clear has already run, userInfoColl is left empty in that case.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Applies every criterion in the static mapping list in order and then shows the merged
        /// result. Each filter reads the full usersInfoColl rather than the running result, so
        /// criteria do not narrow each other by themselves; only the merge step combines them. With
        /// no criteria the loop never runs, and UserDetails is still the input list, so every row
        /// is shown.
        /// </summary>
        private void GetAdvancedUserAttributes(List<UsersInformation> usersInfoColl)
        {
            try
            {
                // UserDetails starts as the input list itself. Every later assignment replaces it
                // with a new list, so the input is never changed.
                var UserDetails = usersInfoColl;
                // The counter separates the first criterion, which seeds the result, from the
                // later ones, which merge into it. It is incremented before the try, so a
                // criterion that fails still counts as processed.
                int attributecount = 0;
                // This keeps its value from one criterion to the next. Every recognised property
                // overwrites it, but the default case does not.
                List<UsersInformation> filteredUserDetaills = new List<UsersInformation>();
                string countryCode = string.Empty;
                foreach (var searchAtt in UserAttributeMain.itemmappingList.mappingDetails)
                {
                    try
                    {
                        attributecount++;
                        // Property names must match exactly, including case. A name that matches
                        // no case goes to the default.
                        switch (searchAtt.property)
                        {
                            // The condition is not consulted here. Only the exact value "Yes"
                            // selects licensed users. Any other value, such as "yes" or "No",
                            // selects users whose Licensed text lowercases to "false". An entry
                            // with an empty Licensed field matches neither choice.
                            case "Is Licensed":
                                if (searchAtt.value.ToString() == "Yes")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.Licensed.ToString().ToLower() == "true").ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.Licensed.ToString().ToLower() == "false").ToList();
                                }
                                break;

                            case "Assigned License Name":
                                {
                                    if (searchAtt.condition == "equals")
                                    {
                                        // The value is split on hyphens. The text before the first
                                        // hyphen is compared with AccountSKUId, and the text
                                        // between the first and second hyphens is compared with
                                        // ServiceName, both ignoring case. For example, "ABC-XYZ"
                                        // matches SKU "abc" with service "xyz", and also requires
                                        // ServiceStatus to be exactly "Success", case included. In
                                        // "ABC-XYZ-Q" the third piece is ignored.
                                        var skuid = searchAtt.value.ToString();
                                        var splitsku = skuid.Split('-');
                                        // A value ending in a hyphen, such as "ABC-", still takes
                                        // this branch. Its second piece is empty, so only entries
                                        // with an empty ServiceName match. Without any hyphen,
                                        // only the SKU is compared and the status is not checked.
                                        if (searchAtt.value.ToString().ToLower().Contains('-'))
                                        {
                                            filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                            userInfo => userInfo.AccountSKUId.ToString().ToLower() == splitsku[0].ToString().ToLower() 
                                            && userInfo.ServiceName.ToString().ToLower() == splitsku[1].ToString().ToLower()
                                            && userInfo.ServiceStatus.ToString() == "Success").ToList();
                                        }
                                        else
                                        {
                                            filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                            userInfo => userInfo.AccountSKUId.ToString().ToLower() == splitsku[0].ToString().ToLower()).ToList();
                                        }

                                    }
                                    else
                                    {
                                        var skuid = searchAtt.value.ToString();
                                        var splitsku = skuid.Split('-');
                                        if (searchAtt.value.ToString().ToLower().Contains('-'))
                                        {
                                            filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                     userInfo => userInfo.AccountSKUId.ToString().ToLower() == splitsku[0].ToString().ToLower() 
                                     && userInfo.ServiceName.ToString().ToLower() == splitsku[1].ToString().ToLower()
                                     && userInfo.ServiceStatus.ToString() == "Success").ToList();
                                        }
                                        else
                                        {
                                            filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                     userInfo => userInfo.AccountSKUId.ToString().ToLower() == splitsku[0].ToString().ToLower()).ToList();
                                        }
 
                                    }
                                    break;
                                }
                            // Text criteria share one rule. The condition "equals", spelled
                            // exactly, keeps entries whose whole field equals the value, ignoring
                            // case under the current culture. Any other condition text keeps the
                            // entries that are not equal. Nothing matches on part of a string.
                            case "Display Name":
                                // An empty value with "equals" matches entries whose field came
                                // from an empty or DBNull cell.
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.DisplayName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                       userInfo => userInfo.DisplayName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            // This is the same rule applied to FirstName, which comes from column
                            // 7.
                            case "First Name":
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.FirstName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                              userInfo => userInfo.FirstName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            // This is the same rule applied to LastName, which comes from column
                            // 8.
                            case "Last Name":
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.LastName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                              userInfo => userInfo.LastName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            // The whole address is compared, so a domain alone never matches with
                            // "equals" and always matches with any other condition.
                            case "E-mail Address":
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.EmailAddress.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                              userInfo => userInfo.EmailAddress.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            // For example, "sales" with "equals" matches Department "Sales" but
                            // not "Sales East", and with any other condition it keeps "Sales
                            // East".
                            case "Department":
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.Department.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                              userInfo => userInfo.Department.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            // Title follows the same whole-string rule, using column 10.
                            case "Title":
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.Title.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                              userInfo => userInfo.Title.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            // The entered value is first passed through GetCountryCode. Its
                            // result, not the entered text, is compared with UsageLocation from
                            // column 19.
                            case "Usage Location":
                                countryCode = GetCountryCode(searchAtt.value.ToString());
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.UsageLocation.ToString().ToLower() == countryCode.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                              userInfo => userInfo.UsageLocation.ToString().ToLower() != countryCode.ToString().ToLower()).ToList();
                                }
                                break;
                            // Unlike Usage Location, the value is compared as entered with the
                            // Country text from column 18, so "equals" needs the same wording as
                            // the stored value.
                            case "Country":
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.Country.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                              userInfo => userInfo.Country.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            // State is compared as entered with column 17, under the same rule as
                            // the other text criteria.
                            case "State":
                                if (searchAtt.condition == "equals")
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.State.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                }
                                else
                                {
                                    filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                              userInfo => userInfo.State.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                }
                                break;
                            case "Created Date":
                                {
                                    // GetDateRange turns the value into text. The text holds
                                    // either a single date or two dates joined by "to", and its
                                    // content decides which branch below builds the range.
                                    var inputdatestartend = GetDateRange(searchAtt.value.ToString());
                                    DateTime startDate;
                                    DateTime endDate;
                                    if (inputdatestartend.ToLower().Contains("to"))
                                    {
                                        // Both sides of the range, like a single date below, are
                                        // parsed with the current culture that GetDateRange
                                        // writes them in.
                                        var splitDate = inputdatestartend.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        // The start keeps whatever time the first part parses to,
                                        // which is midnight for a date without a time.
                                        startDate = DateTime.Parse(splitDate[0], CultureInfo.CurrentCulture);
                                        DateTime endtime = DateTime.Parse(splitDate[1], CultureInfo.CurrentCulture);
                                        // Adding 23 hours, 59 minutes and 59 seconds moves a
                                        // midnight end date to 23:59:59 of that day, so the whole
                                        // last day falls inside the range. A range from day A to
                                        // day B runs from A at 00:00:00 to B at 23:59:59.
                                        endtime = endtime.AddHours(23);
                                        endtime = endtime.AddMinutes(59);
                                        endDate = endtime.AddSeconds(59);
                                    }
                                    else
                                    {
                                        // For a single date, start and end fall on the same day:
                                        // start at the parsed time and end 23:59:59 later. A plain
                                        // day D therefore covers D from 00:00:00 to 23:59:59.
                                        startDate = Convert.ToDateTime(inputdatestartend, CultureInfo.CurrentCulture);
                                        DateTime endtime = Convert.ToDateTime(inputdatestartend, CultureInfo.CurrentCulture);
                                        endtime = endtime.AddHours(23);
                                        endtime = endtime.AddMinutes(59);
                                        endDate = endtime.AddSeconds(59);
                                    }
                                    // Conditions are compared case-sensitively. Here they are "On
                                    // or after" and "On or before", with a capital O. The other
                                    // two date criteria ignore case. Any text that does not
                                    // match falls through to the inclusive range.
                                    if (searchAtt.condition == "is")
                                    {
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                            userInfo => userInfo.CreatedDate >= startDate && userInfo.CreatedDate <= endDate).ToList();
                                    }
                                    else if (searchAtt.condition == "On or after")
                                    {
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate >= startDate).ToList();
                                    }
                                    else if (searchAtt.condition == "On or before")
                                    {
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(userInfo => userInfo.CreatedDate <= endDate).ToList();
                                    }
                                    else
                                    {
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                        userInfo => userInfo.CreatedDate >= startDate && userInfo.CreatedDate <= endDate).ToList();
                                    }

                                    break;
                                }
                            // This builds its range the same way as Created Date, but tests
                            // LastPasswordChange, which comes from column 21.
                            case "Last Password Change":
                                {
                                    var inputdatestartend = GetDateRange(searchAtt.value.ToString());
                                    DateTime startDatePassword;
                                    DateTime endDatePassword;

                                    if (inputdatestartend.ToLower().Contains("to"))
                                    {
                                        var splitDate = inputdatestartend.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        startDatePassword = DateTime.Parse(splitDate[0], CultureInfo.CurrentCulture);
                                        DateTime endtime = DateTime.Parse(splitDate[1], CultureInfo.CurrentCulture);
                                        endtime = endtime.AddHours(23);
                                        endtime = endtime.AddMinutes(59);
                                        endDatePassword = endtime.AddSeconds(59);
                                    }
                                    else
                                    {
                                        startDatePassword = Convert.ToDateTime(inputdatestartend, CultureInfo.CurrentCulture);
                                        DateTime endtime = Convert.ToDateTime(inputdatestartend, CultureInfo.CurrentCulture);
                                        endtime = endtime.AddHours(23);
                                        endtime = endtime.AddMinutes(59);
                                        endDatePassword = endtime.AddSeconds(59);
                                    }
                                    // "on or after" and "on or before" are compared ignoring case,
                                    // so the dialog's "On or after" and "On or before" match.
                                    if (searchAtt.condition == "is")
                                    {
                                        // "is" keeps entries whose password change falls inside
                                        // the inclusive range, ends included.
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                                 userInfo => userInfo.LastPasswordChange >= startDatePassword && userInfo.LastPasswordChange <= endDatePassword).ToList();
                                    }
                                    else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Only the start bound is tested here, so entries later
                                        // than the range's end still match.
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange >= startDatePassword).ToList();
                                    }
                                    else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Only the end bound is tested here, so every earlier
                                        // change up to 23:59:59 of the last day matches.
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(userInfo => userInfo.LastPasswordChange <= endDatePassword).ToList();
                                    }
                                    else
                                    {
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                                 userInfo => userInfo.LastPasswordChange >= startDatePassword && userInfo.LastPasswordChange <= endDatePassword).ToList();
                                    }

                                    break;
                                }
                            // This builds the same range again and tests LastLogonTime, which
                            // comes from column 22.
                            case "Last Logon":
                                {
                                    var inputdatestartend = GetDateRange(searchAtt.value.ToString());
                                    DateTime LastlogonstartDate;
                                    DateTime LastlogonendDate;

                                    if (inputdatestartend.ToLower().Contains("to"))
                                    {
                                        var splitDate = inputdatestartend.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        LastlogonstartDate = DateTime.Parse(splitDate[0], CultureInfo.CurrentCulture);
                                        DateTime endtime = DateTime.Parse(splitDate[1], CultureInfo.CurrentCulture);
                                        endtime = endtime.AddHours(23);
                                        endtime = endtime.AddMinutes(59);
                                        LastlogonendDate = endtime.AddSeconds(59);
                                    }
                                    else
                                    {
                                        LastlogonstartDate = Convert.ToDateTime(inputdatestartend, CultureInfo.CurrentCulture);
                                        DateTime endtime = Convert.ToDateTime(inputdatestartend, CultureInfo.CurrentCulture);
                                        endtime = endtime.AddHours(23);
                                        endtime = endtime.AddMinutes(59);
                                        LastlogonendDate = endtime.AddSeconds(59);
                                    }

                                    // Case is ignored, as for Last Password Change. Unmatched
                                    // text falls through to the inclusive range.
                                    if (searchAtt.condition == "is")
                                    {
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                     userInfo => userInfo.LastLogonTime >= LastlogonstartDate && userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                    }
                                    else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Only the start bound is tested here: any logon from the
                                        // first day's start onward matches.
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime >= LastlogonstartDate).ToList();
                                    }
                                    else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Only the end bound is tested here: any logon up to
                                        // 23:59:59 of the last day matches.
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(userInfo => userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                    }
                                    else
                                    {
                                        filteredUserDetaills = ((IEnumerable<UsersInformation>)usersInfoColl).Cast<UsersInformation>().Where(
                                              userInfo => userInfo.LastLogonTime >= LastlogonstartDate && userInfo.LastLogonTime <= LastlogonendDate).ToList();
                                    }

                                    break;
                                }
                            // An unknown property leaves the previous criterion's matches in
                            // filteredUserDetaills, and the merge below runs on them again. With
                            // OR this adds nothing new. As the first criterion, the list is still
                            // the initial empty one, so the result becomes empty.
                            default:
                                break;

                        }


                        // Every criterion after the first is merged into the running result. The
                        // first one replaces the result outright.
                        if (attributecount > 1)
                        {
                            // ANDCondition is checked first, so AND wins if both flags are set. If
                            // neither flag is set, later criteria are still evaluated but never
                            // merged, and only the first criterion's matches remain.
                            if (ANDCondition)
                            {
                                // The join pairs entries by ObjectId, not by row, and keeps the
                                // running result's entry. A user whose SKU A row passed an earlier
                                // criterion and whose SKU B row passes this one keeps the SKU A
                                // row. Each matching pair yields one entry, so an ObjectId with
                                // two entries on each side gives four.
                                UserDetails = UserDetails.Join(filteredUserDetaills, first => first.ObjectId,
                                                                                    second => second.ObjectId,
                                                                                    (first, second) => first).ToList();
                            }
                            else if (ORCondition)
                            {
                                // Both lists hold objects taken from usersInfoColl, so a row
                                // object already in the result is not added a second time.
                                UserDetails = UserDetails.Union(filteredUserDetaills).ToList();
                            }
                        }
                        else
                        {
                            // The first criterion's matches replace the input list. From here on,
                            // UserDetails never refers to usersInfoColl.
                            UserDetails = filteredUserDetaills;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failing criterion, such as an unparsable date, is logged and matches
                        // no users.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                        // As the first criterion, or under AND, a failure empties the result.
                        // Under OR after the first, earlier matches stay. The failure has already
                        // been counted, so the next criterion merges with the empty list: AND
                        // stays empty, while OR yields only that criterion's matches.
                        if (attributecount == 1 || ANDCondition)
                        {
                            UserDetails = new List<UsersInformation>();
                        }
                    }
                }

                // This is called once after all criteria, even with an empty list. If the outer
                // catch below fires, it is not called.
                AddFilteredUserstoListview(UserDetails);

            }
            catch (Exception ex)
            {
                // This catches failures outside any single criterion, such as reading the mapping
                // list. The list view is then not updated by this call.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }
        }
    }
}
