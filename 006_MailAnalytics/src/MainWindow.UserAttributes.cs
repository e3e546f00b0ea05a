/*
 * Builds the user search result in this window from a table of user rows and narrows it by the
 * advanced attribute conditions. GetuserForAttributes reads each row by column position into the
 * shared UsersCollection, then hands that collection to GetAdvancedUserAttributes. That method
 * tests every condition in UserAttributeMain.itemmappingList.mappingDetails against the full list
 * and combines the per-condition matches with AND or OR. AssignUserstoListview then drops repeated
 * e-mail addresses and binds the rows to lvwSelectedUsers on the UI thread, or shows
 * lblNoDataFound when nothing is left. GetCountryCode serves the Usage Location condition, and
 * convertvaluetodbtype, which is separate from that path, turns a text value and a .NET type name
 * into a typed value, a SQL null or formatted SQL text.
 */
using UserAttributeMain = IxneVio.UserAttributeMain;
using ListviewCol = IxneVio.ListviewCol;
using Mail_Analytics;
using MailboxPermission;
using MailSuite.Support.Utility.WPF_UserControl.DateControl;
using MailSuite.Support.Utility.WPF_UserControl.UserPicker;
using Microsoft;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Win32;
using Newtonsoft.Json;
using SPOnlineReporter.RecipientPickers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using static Pelvera.Office.Application.Logging.ErrorLog;
using UsersInformation = IxneVio.UsersInformation;
using ServiceDetails = IxneVio.ServiceDetails;

namespace Mail_Analytics
{
    partial class MainWindow : Window
    {
        // Method for iterating data into search result
        private void GetuserForAttributes(DataTable dtUser)
        {
            // Failures outside the per-row handler, such as a null table, are logged here and
            // nothing is displayed. When that happens, UsersCollection may already have been
            // cleared.
            try
            {
                UsersInformation userInfo = new UsersInformation();
                userInfo.ServiceInformation = new List<ServiceDetails>();
                // The shared UsersCollection is emptied first, so it holds only this table's rows
                // and an earlier search cannot carry into the filter.
                UsersCollection.Clear();

                // Cells are read by position, so the column order is a precondition. Columns 0 to
                // 2, 4, 7 to 19 and 20 to 22 are read, and columns 3, 5 and 6 are not.
                foreach (DataRow Item in dtUser.Rows)
                {
                    // Reading index 22 needs at least 23 columns. With a narrower table, every row
                    // throws here and is logged, and no users are collected.
                    try
                    {
                        // A fresh object is needed for each row because UsersCollection keeps the
                        // reference. Reusing one instance would make every entry show the last
                        // row.
                        userInfo = new UsersInformation();
                        // A DBNull cell turns into an empty string through ToString, so these text
                        // fields are never null. The filters' ToLower and Contains calls depend on
                        // that.
                        userInfo.DisplayName = Item[0].ToString();
                        userInfo.EmailAddress = Item[1].ToString();
                        userInfo.DistingName = Item[2].ToString();
                        userInfo.ObjectId = Item[4].ToString();
                        userInfo.FirstName = Item[7].ToString();
                        userInfo.LastName = Item[8].ToString();
                        userInfo.Department = Item[9].ToString();
                        userInfo.Title = Item[10].ToString();
                        userInfo.City = Item[16].ToString();
                        userInfo.State = Item[17].ToString();
                        userInfo.Country = Item[18].ToString();
                        userInfo.UsageLocation = Item[19].ToString();
                        // Licensed keeps the text form of the cell ("Yes" or "No"), and the "Is
                        // Licensed" filter compares it with those.
                        userInfo.Licensed = Item[11].ToString();
                        userInfo.AccountSKUId = Item[12].ToString();
                        userInfo.ServiceName = Item[13].ToString();
                        userInfo.ServiceType = Item[14].ToString();
                        userInfo.ServiceStatus = Item[15].ToString();
                        // A row whose date cell cannot be converted throws here. That row is
                        // logged and skipped, and the remaining rows are still read. An empty
                        // (DBNull) date cell, such as a user who never logged on, is left unset.
                        if (Item[20] != DBNull.Value)
                            userInfo.CreatedDate = Convert.ToDateTime(Item[20]);
                        if (Item[21] != DBNull.Value)
                            userInfo.LastPasswordChange = Convert.ToDateTime(Item[21]);
                        if (Item[22] != DBNull.Value)
                            userInfo.LastLogonTime = Convert.ToDateTime(Item[22]);
                        UsersCollection.Add(userInfo);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetuserForAttributes", ex.Message);
                    }
                }

                // check if user found or not
                if (UsersCollection.Count > 0)
                {
                    // With no readable rows the filter is not run at all. Neither the list view
                    // nor lblNoDataFound changes in that case.
                    GetAdvancedUserAttributes(UsersCollection);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        //method for getting the user according to advanced attributes
        private void GetAdvancedUserAttributes(List<UsersInformation> userInformation)
        {
            // Each condition filters the full input list, not the running result. The running
            // result, filteredUsers, is only narrowed or widened in the ADD USER TO LIST step.
            try
            {
                // Because the result starts as the whole input, an empty mapping list displays
                // every user unfiltered.
                List<UsersInformation> filteredUsers = userInformation;
                // This list is declared outside the loop. A property name matched by no case below
                // therefore leaves it holding the previous condition's matches, or the empty list
                // on the first pass.
                List<UsersInformation> userInformationAttributes = new List<UsersInformation>();

                int mappingcount = 0;
                // The conditions come from the static UserAttributeMain.itemmappingList. Each one
                // carries a property, a condition and a value, and they are applied in list order.
                foreach (UserAttributeMain.SearchAttributeMapping searchAtt in UserAttributeMain.itemmappingList.mappingDetails)
                {
                    try
                    {
                        // The counter is raised before anything can throw, so the first condition
                        // counts as number 1 even when it fails. The catch below relies on that.
                        mappingcount++;
                        // The date bounds of the current condition.
                        DateTime startDate = DateTime.MinValue, endDate = DateTime.MinValue, startDatePassword = DateTime.MinValue, endDatePassword = DateTime.MinValue, LastlogonstartDate = DateTime.MinValue, LastlogonendDate = DateTime.MinValue;
                        // Property names and conditions are matched as exact, case-sensitive
                        // strings unless a branch says otherwise. A null value throws on ToString
                        // and is treated as a failed condition by the catch.
                        switch (searchAtt.property)
                        {
                            case "Is Licensed":
                                if (searchAtt.value.ToString() == "Yes")
                                {
                                    // Only the exact strings "Yes" and "No" match, and any other
                                    // search value counts as "No".
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(o => o.Licensed == "Yes").ToList();
                                }
                                else
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(o => o.Licensed == "No").ToList();
                                }
                                break;
                            case "Assigned License Name":

                                // Any condition other than "equals" is treated as a substring
                                // match. Both sides are lowercased first, so case is ignored.
                                if (searchAtt.condition == "equals")
                                {
                                    // If search text has a hypenat, then use this below type of search else normal search
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        // With a hyphen in the value, the whole id is compared.
                                        // For an id "abc:x-1", only the value "abc:x-1" matches,
                                        // in any case.
                                        userInformationAttributes = userInformation.Cast<UsersInformation>().Where(o => o.AccountSKUId.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();
                                    }
                                    else
                                    {
                                        // Without a hyphen, only the text before the first colon
                                        // is compared. For an id "abc:xyz", Split(':')[0] is
                                        // "abc", so "ABC" matches; an id with no colon is compared
                                        // whole.
                                        userInformationAttributes = userInformation.Cast<UsersInformation>().Where(o => o.AccountSKUId.ToLower().Split(':')[0] == (searchAtt.value.ToString().ToLower())).ToList();
                                    }

                                }
                                else
                                {
                                    // If search text has a hypenat, then use this below type of search else normal search
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        userInformationAttributes = userInformation.Cast<UsersInformation>().Where(o => o.AccountSKUId.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }
                                    else
                                    {
                                        // This is a substring search on the part before the first
                                        // colon. For an id "abc:xyz", "ab" matches but "xy" does
                                        // not.
                                        userInformationAttributes = userInformation.Cast<UsersInformation>().Where(o => o.AccountSKUId.ToLower().Split(':')[0].Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }
                                }

                                break;
                            case "Display Name":

                                if (searchAtt.condition == "equals")
                                {
                                    // Lowercasing both sides with the current culture makes the
                                    // equality case-insensitive.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.DisplayName.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();
                                }
                                else
                                {
                                    // An empty search value matches every user, since every string
                                    // contains the empty string. The same holds for every
                                    // "contains" branch below.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.DisplayName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "First Name":

                                if (searchAtt.condition == "equals")
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.FirstName.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();

                                }
                                else
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.FirstName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "Last Name":

                                if (searchAtt.condition == "equals")
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.LastName.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();
                                }
                                else
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.LastName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }

                                break;
                            case "E-mail Address":

                                if (searchAtt.condition == "equals")
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.EmailAddress.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();
                                }
                                else
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.EmailAddress.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }

                                break;
                            case "Department":

                                if (searchAtt.condition == "equals")
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.Department.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();
                                }
                                else
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.Department.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }

                                break;
                            case "Title":

                                if (searchAtt.condition == "equals")
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.Title.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();
                                }
                                else
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.Title.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }

                                break;
                            case "Usage Location":
                                // The value is looked up as an English country name and replaced
                                // by its two-letter region code, and that code is what is compared
                                // with UsageLocation. An unknown name gives an empty code.
                                string countrycode = GetCountryCode(searchAtt.value.ToString());
                                if (searchAtt.condition == "equals")
                                {
                                    // Unlike the text filters, this comparison is case-sensitive.
                                    // If no code was found, countrycode is empty, so "equals"
                                    // keeps only users whose UsageLocation is empty.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.UsageLocation== countrycode).ToList();
                                }
                                else
                                {
                                    // With an empty code every user matches, because every string
                                    // contains the empty string.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.UsageLocation.Contains(countrycode)).ToList();
                                }

                                break;
                            case "Country":

                                if (searchAtt.condition == "equals")
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.Country.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();
                                }
                                else
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.Country.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }

                                break;
                            case "State":

                                if (searchAtt.condition == "equals")
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.State.ToLower() == (searchAtt.value.ToString().ToLower())).ToList();
                                }
                                else
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(i => i.State.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }

                                break;
                            case "Created Date":

                                // The text from GetDateRange is read either as a single date or as
                                // two dates joined by "to". The same scheme is repeated for the
                                // two date properties that follow.
                                string formateddate = GetDateRange(searchAtt.value.ToString());

                                // The test lowercases the text, but the split below is
                                // case-sensitive. Only a lowercase "to" actually separates the two
                                // ends.
                                if (formateddate.ToLower().Contains("to"))
                                {
                                    // RemoveEmptyEntries drops empty pieces. The spaces left
                                    // around "to" stay on the pieces, and DateTime.Parse ignores
                                    // them.
                                    string[] values = formateddate.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

                                    // Range ends, like a single date below, are parsed with the
                                    // current culture that GetDateRange writes them in.
                                    startDate = DateTime.Parse(values[0], CultureInfo.CurrentCulture);
                                    // The end is pushed to 23:59:59 of its day so the whole last
                                    // day is inside the range. A range of days A to B covers A
                                    // 00:00:00 through B 23:59:59.
                                    endDate = DateTime.Parse(values[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    // A single date gives a one-day window, from 00:00:00 to
                                    // 23:59:59 of that day.
                                    startDate = Convert.ToDateTime(formateddate, CultureInfo.CurrentCulture);
                                    endDate = Convert.ToDateTime(formateddate, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }

                                // For Created Date, "On or after" and "On or before" are compared
                                // exactly as written. Any other spelling, or any other condition,
                                // falls to the last branch.
                                if (searchAtt.condition == "is")
                                {
                                    // "is" keeps dates inside the window, with both ends included.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.CreatedDate >= startDate && s.CreatedDate <= endDate).ToList();
                                }
                                else if (searchAtt.condition == "On or after")
                                {
                                    // For a range value, "On or after" uses the range's first day.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.CreatedDate >= startDate).ToList();
                                }
                                else if (searchAtt.condition == "On or before")
                                {
                                    // "On or before" uses the window end, so the whole chosen day,
                                    // or the range's last day, counts.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.CreatedDate <= endDate).ToList();
                                }
                                else
                                {
                                    // Every remaining condition keeps dates at or before the
                                    // window start, that is, up to 00:00:00 of the first day. A
                                    // date later on that same day is excluded.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.CreatedDate <= startDate).ToList();
                                }

                                break;
                            case "Last Password Change":

                                // The same window is built as for Created Date, using separate
                                // start and end variables.
                                string formatedpassworddate = GetDateRange(searchAtt.value.ToString());

                                if (formatedpassworddate.ToLower().Contains("to"))
                                {
                                    string[] values = formatedpassworddate.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

                                    startDatePassword = DateTime.Parse(values[0], CultureInfo.CurrentCulture);
                                    endDatePassword = DateTime.Parse(values[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    startDatePassword = Convert.ToDateTime(formatedpassworddate, CultureInfo.CurrentCulture);
                                    endDatePassword = Convert.ToDateTime(formatedpassworddate, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }

                                // "is" is compared exactly; the two range conditions ignore case,
                                // so the dialog's "On or after" and "On or before" match.
                                if (searchAtt.condition == "is")
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.LastPasswordChange >= startDatePassword && s.LastPasswordChange <= endDatePassword).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.LastPasswordChange >= startDatePassword).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.LastPasswordChange <= endDatePassword).ToList();
                                }
                                else
                                {
                                    // As with Created Date, the fallback compares with the window
                                    // start rather than its end.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.LastPasswordChange <= startDatePassword).ToList();
                                }

                                break;
                            case "Last Logon":

                                // The same window is built again, here for the last logon time.
                                string formatedlastlogondate = GetDateRange(searchAtt.value.ToString());

                                if (formatedlastlogondate.ToLower().Contains("to"))
                                {
                                    string[] values = formatedlastlogondate.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

                                    LastlogonstartDate = DateTime.Parse(values[0], CultureInfo.CurrentCulture);
                                    LastlogonendDate = DateTime.Parse(values[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    LastlogonstartDate = Convert.ToDateTime(formatedlastlogondate, CultureInfo.CurrentCulture);
                                    LastlogonendDate = Convert.ToDateTime(formatedlastlogondate, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }

                                if (searchAtt.condition == "is")
                                {
                                    // Like the other date filters, "is" is inclusive at both ends:
                                    // 00:00:00 of the first day through 23:59:59 of the last.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.LastLogonTime >= LastlogonstartDate && s.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.LastLogonTime >= LastlogonstartDate).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                else
                                {
                                    // Any condition not recognised above keeps logons at or before
                                    // 00:00:00 of the first day.
                                    userInformationAttributes = userInformation.Cast<UsersInformation>().Where(s => s.LastLogonTime <= LastlogonstartDate).ToList();
                                }

                                break;
                        }

                        #region ADD USER TO LIST

                        // The first condition's matches become the result as they are. Each later
                        // condition is combined with the running result.
                        if (mappingcount > 1)
                        {
                            // When neither ANDCondition nor ORCondition is set, later conditions
                            // leave the running result unchanged.
                            if (ANDCondition)
                            {
                                // AND is an inner join on DisplayName. A running user stays when
                                // some match shares its display name, and it is emitted once per
                                // such match. Those repeats carry the same e-mail and are removed
                                // in AssignUserstoListview.
                                filteredUsers = filteredUsers.Join(userInformationAttributes, a => a.DisplayName, b => b.DisplayName, (a, b) => a).ToList();
                            }
                            else if (ORCondition)
                            {
                                // OR appends the matches that Union does not find already present
                                // under the type's equality. Both lists hold objects taken from
                                // the same input list.
                                filteredUsers = filteredUsers.Union(userInformationAttributes).ToList();
                            }
                        }
                        else
                        {
                            // The first result is used by reference, not copied. Later steps
                            // assign new lists instead of changing it.
                            filteredUsers = userInformationAttributes;
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // A failing condition is logged and matches no users, and the loop goes on
                        // with the next mapping.
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                        // For the first condition, or under AND, a failure empties the running
                        // result. Under OR, the result built so far is kept.
                        if (mappingcount == 1 || ANDCondition)
                        {
                            filteredUsers = new List<UsersInformation>();
                        }
                    }
                }

                // display filtered users
                AssignUserstoListview(filteredUsers);
            }
            catch (Exception ex)
            {
                // This is reached only if something escapes the per-condition handler. The list
                // view is then not updated.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }

        }

        // Assigns the filtered users in advanced attribute list to the list view
        private void AssignUserstoListview(List<UsersInformation> userInfo)
        {
            // Users are copied into ListviewCol rows in input order, keeping only the first user
            // for each e-mail address.
            try
            {
                // An empty result shows the lblNoDataFound element instead of filling the list.
                if (userInfo.Count > 0)
                {
                    // This list is local and replaces ItemsSource whole at the end, so earlier
                    // results are never merged with new ones.
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // These are the e-mail addresses already added. List.Contains compares
                    // ordinally and case-sensitively, so two addresses that differ only in case
                    // both appear.
                    List<string> users = new List<string>();
                    foreach (var dataRow in userInfo)
                    {
                        try
                        {
                            // Only the name, e-mail and distinguished name come from the user.
                            // Alias, identity and type are left as empty strings, and a failure
                            // while building a row skips only that user.
                            ListviewCol lstviewInfo = new ListviewCol
                            {
                                Tag = dataRow.EmailAddress.ToString(),
                                MBItem = false,
                                MBName = dataRow.DisplayName.ToString(),
                                MBEmailAddress = dataRow.EmailAddress.ToString(),
                                MBDistingName = dataRow.DistingName.ToString(),
                                MBAlias = "",
                                MBIdentity = "",
                                MBType = "",
                                MBColor = "No"
                            };

                            // Check for duplicate users
                            if (!users.Contains(lstviewInfo.MBEmailAddress))
                            {
                                users.Add(lstviewInfo.MBEmailAddress);
                                // Dispatcher.Invoke runs synchronously, so the row is in the list
                                // before the next user is examined.
                                Dispatcher.Invoke(() =>
                                {
                                    Listviewcollection.Add(lstviewInfo);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }
                    }

                    // The binding, the count and the checkbox reset run on the UI thread because
                    // they touch window state.
                    Dispatcher.Invoke(() =>
                    {
                        // Binding a new list object makes the view reload. clntcnt counts rows
                        // after duplicates are removed: five users with two sharing an e-mail give
                        // 4.
                        lvwSelectedUsers.ItemsSource = Listviewcollection;
                        // Gets the total count of user
                        clntcnt = Listviewcollection.Count;
                        // ChkSelectAll is cleared whenever a new list is bound.
                        ChkSelectAll.IsChecked = false;
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // Only the label is changed here. ItemsSource is not cleared, and the
                        // non-empty branch does not hide the label again.
                        lblNoDataFound.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }

        // To get the code of a country 
        private string GetCountryCode(string countryName)
        {
            // The result stays empty when no region matches or when the whole lookup fails.
            string countryCode = string.Empty;
            try
            {
                // Each specific or installed culture gives a region. The first one whose English
                // name equals countryName exactly, with case, supplies the code.
                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        // Building a RegionInfo from an LCID can throw for some cultures. That
                        // culture is logged and skipped, and the search goes on with the next one.
                        RegionInfo region = new RegionInfo(culture.LCID);

                        if (region.EnglishName == countryName)
                        {
                            // The two-letter code of the first matching region is taken, and the
                            // break ends the scan there.
                            countryCode = region.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
            }
            return countryCode;
        }

        //Convert the value into its data type
        private object convertvaluetodbtype(string str, string type)
        {
            // The result is one of three kinds: a parsed CLR value, a System.Data.SqlTypes null,
            // or a string already formatted as SQL text.
            object value;
            // update value for single quote handling
            try
            {
                // Single quotes are doubled only when type is exactly "System.String". For
                // example, "O'Brien" becomes "O''Brien", and the default branch then gives
                // "'O''Brien'".
                if (str != null && type == "System.String" && str.ToString().Contains("'"))
                {
                    str = str.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }


            // value starts as the text itself, so when a parse below throws, the catch leaves this
            // text as the result.
            value = str;
            try
            {
                // type is compared with full .NET type names exactly. Any other name, including
                // "System.String", takes the default branch.
                switch (type)
                {
                    case "System.Int64":
                        // A null input becomes the SQL null of the matching type. An empty string
                        // is not null and still goes to the parser, which throws.
                        if (str == null)
                        {
                            value = SqlInt64.Null;
                        }
                        else
                        {
                            // Both commas and dots are stripped before parsing. "1,234" gives 1234
                            // and "12.5" gives 125.
                            if (str.Contains(","))
                            {
                                str = str.Replace(",", "");
                            }

                            if (str.Contains("."))
                            {
                                str = str.Replace(".", "");
                            }

                            // long.Parse uses the current culture. Text that still fails throws,
                            // and the original text is returned.
                            value = long.Parse(str);
                        }
                        break;
                    case "System.Byte[]":
                        if (str == null)
                        {
                            value = SqlBytes.Null;
                        }
                        else
                        {
                            // Each character becomes one ASCII byte, and characters outside ASCII
                            // become '?' bytes.
                            value = Encoding.ASCII.GetBytes(str);
                        }
                        break;
                    case "System.Boolean":
                        if (str == null)
                        {
                            value = SqlBoolean.Null;
                        }
                        else
                        {
                            // "yes" and "no", and "1" and "0", are mapped, ignoring case, to words
                            // bool.Parse accepts. bool.Parse also takes "true" or "false" in any
                            // case, and anything else throws.
                            if (str.ToLower() == "yes")
                            {
                                str = "true";
                            }
                            if (str.ToLower() == "no")
                            {
                                str = "false";
                            }
                            if (str.ToLower() == "1")
                            {
                                str = "true";
                            }
                            if (str.ToLower() == "0")
                            {
                                str = "false";
                            }
                            value = bool.Parse(str);
                        }
                        break;
                    case "System.DateTime":
                        if (str != null)
                        {
                            // The text is read with the invariant culture and written back as
                            // year-month-day, 24-hour text without quotes.
                            value = Convert.ToDateTime(str, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            value = $"{value}";
                        }
                        else
                        {
                            value = SqlDateTime.Null;
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (str == null)
                        {
                            // DateTimeOffset input is handled exactly like DateTime, and its null
                            // is also SqlDateTime.Null.
                            value = SqlDateTime.Null;
                        }
                        else
                        {
                            value = Convert.ToDateTime(str, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            value = $"{value}";
                        }
                        break;
                    case "System.Decimal":
                        if (str == null)
                        {
                            value = SqlDecimal.Null;
                        }
                        else
                        {
                            if (str.Contains(","))
                            {
                                str = str.Replace(",", "");
                            }

                            // Thousands separators are removed, and the dot is kept as the decimal
                            // point. For example, "3.50" parses as 3.50.
                            value = decimal.Parse(str, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (str == null)
                        {
                            // As with the other numeric types, only null gives the SQL null. Empty
                            // text throws in the parser.
                            value = SqlDouble.Null;
                        }
                        else
                        {
                            if (str.Contains(","))
                            {
                                str = str.Replace(",", "");
                            }

                            // Thousands separators are removed, and the dot is kept, so "2.5"
                            // parses as 2.5.
                            value = double.Parse(str, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (str == null)
                        {
                            value = SqlInt32.Null;
                        }
                        else
                        {
                            if (str.Contains(","))
                            {
                                str = str.Replace(",", "");
                            }

                            if (str.Contains("."))
                            {
                                str = str.Replace(".", "");
                            }

                            // The stripping is the same as for Int64. "1,000" gives 1000, and
                            // anything past 2147483647 throws, so the original text is returned.
                            value = int.Parse(str);
                        }
                        break;
                    case "System.Single":
                        if (str == null)
                        {
                            value = SqlSingle.Null;
                        }
                        else
                        {
                            // float.Parse and the string conversion both use the current culture.
                            // The result is unquoted text, not a float.
                            value = float.Parse(str);
                            value = $"{value}";
                        }
                        break;
                    case "System.Int16":
                        if (str == null)
                        {
                            value = SqlInt16.Null;
                        }
                        else
                        {
                            if (str.Contains(","))
                            {
                                str = str.Replace(",", "");
                            }

                            if (str.Contains("."))
                            {
                                str = str.Replace(".", "");
                            }

                            // Int16 accepts -32768 to 32767 after stripping. "40,000" becomes
                            // 40000, which throws, so the original text is returned.
                            value = short.Parse(str);
                        }
                        break;
                    case "System.TimeSpan":
                        if (str == null)
                        {
                            // A null TimeSpan becomes TimeSpan.Zero, not a SQL null.
                            value = TimeSpan.Zero;
                        }
                        else
                        {
                            // The parsed span is written back in its standard format and wrapped
                            // in single quotes, so "1:30" becomes "'01:30:00'".
                            value = TimeSpan.Parse(str);
                            value = $"'{value}'";
                        }
                        break;
                    case "System.Byte":
                        if (str == null)
                        {
                            value = SqlByte.Null;
                        }
                        else
                        {
                            // A byte must be 0 to 255 and is returned as quoted text, such as
                            // "'7'".
                            value = byte.Parse(str);
                            value = $"'{value}'";
                        }
                        break;
                    case "System.Guid":
                        if (str == null)
                        {
                            value = SqlGuid.Null;
                        }
                        else
                        {
                            // The parsed Guid is written in lowercase hyphenated form inside
                            // single quotes.
                            value = Guid.Parse(str);
                            value = $"'{value}'";
                        }
                        break;
                    default:
                        if (str == null)
                        {
                            // The default branch covers System.String and any unlisted type name.
                            // Non-null text is wrapped in single quotes.
                            value = SqlString.Null;
                        }
                        else
                        {
                            value = str;
                            value = $"'{value}'";
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failed parse is logged. value still holds the text assigned before the switch,
                // because each parse throws before its assignment.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", ex.Message);
            }

            return value;
        }
    }
}
