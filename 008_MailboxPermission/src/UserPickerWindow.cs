/*
 * Turns rows of a user audit table into user records, filters them by a list of attribute
 * conditions, and fills the window's user list with the users that remain, working on the UI
 * thread. GetUsersForAttributes reads each row by column position into the shared attributeUsers
 * list. If any row was read, it passes that list to GetAdvancedUserAttributes. That method tests
 * each mapping from UserAttributesDialog.itemmappingList, in order, against the full user list,
 * and merges each result into a running result according to the ANDCondition and ORCondition
 * fields. FilteredUsersUpdate then adds one list item per distinct e-mail address, or shows the
 * no-users text when nothing is left, and GetCountryCode turns an English country name into a
 * two-letter region code for the usage-location test.
 */
using System.Linq;
using UserAttributesDialog = IxneVio.UserAttributeMain;

namespace MailboxPermission
{
    public partial class UserPickerWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Rebuilds attributeUsers from the table, one record per row, by fixed column position: 0
        /// display name, 1 e-mail, 2 distinguished name, 4 object id, 7 and 8 first and last name,
        /// 9 department, 10 title, 11 and 12 licence flag and SKU id, 16 to 19 city, state, country
        /// and usage location, and 20 to 22 the created, password-change and last-logon dates.
        /// Columns 3, 5 and 6 are not read.
        /// </summary>
        private void GetUsersForAttributes(System.Data.DataTable audittable)
        {
            try
            {
                MailboxPermission.UserPickerWindow.UsersInformation uInfo = new MailboxPermission.UserPickerWindow.UsersInformation();
                uInfo.ServiceInformation = new System.Collections.Generic.List<MailboxPermission.UserPickerWindow.ServiceDetails>();
                // attributeUsers is a field, so it is emptied first; otherwise records from an
                // earlier call would be filtered again alongside the new ones.
                attributeUsers.Clear();
                foreach (System.Data.DataRow rows in audittable.Rows)
                {
                    // Each row has its own try, so a row that fails is logged and skipped while
                    // the remaining rows are still read. A row fails, for example, when it has
                    // fewer than 23 columns or when a date cell holds DBNull, which
                    // Convert.ToDateTime cannot convert.
                    try
                    {
                        // A new object is needed for every row; reusing one instance would leave
                        // every list entry pointing at the last row's values.
                        uInfo = new MailboxPermission.UserPickerWindow.UsersInformation();
                        uInfo.DisplayName = rows[0].ToString();
                        uInfo.EmailAddress = rows[1].ToString();
                        uInfo.DistingName = rows[2].ToString();
                        uInfo.ObjectId = rows[4].ToString();
                        uInfo.FirstName = rows[7].ToString();
                        uInfo.LastName = rows[8].ToString();
                        uInfo.Department = rows[9].ToString();
                        uInfo.Title = rows[10].ToString();
                        uInfo.City = rows[16].ToString();
                        uInfo.State = rows[17].ToString();
                        uInfo.Country = rows[18].ToString();
                        uInfo.UsageLocation = rows[19].ToString();
                        uInfo.Licensed = rows[11].ToString();
                        uInfo.AccountSKUId = rows[12].ToString();
                        // Service name, type and status read columns 13 to 15.
                        uInfo.ServiceName = rows[13].ToString();
                        uInfo.ServiceType = rows[14].ToString();
                        uInfo.ServiceStatus = rows[15].ToString();
                        // The three dates are kept as DateTime values so that the date conditions
                        // in GetAdvancedUserAttributes can compare them against parsed bounds.
                        uInfo.CreatedDate = System.Convert.ToDateTime(rows[20]);
                        uInfo.LastPasswordChange = System.Convert.ToDateTime(rows[21]);
                        uInfo.LastLogonTime = System.Convert.ToDateTime(rows[22]);
                        attributeUsers.Add(uInfo);
                    }
                    catch (System.Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserForAttributes", ex.Message);
                    }
                }
                // With no readable rows the filter is not run, so FilteredUsersUpdate is never
                // reached and this path does not show the no-users text.
                if (attributeUsers.Count > 0)
                {
                    GetAdvancedUserAttributes(attributeUsers);
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Applies each search mapping in list order. Every condition is tested against the full
        /// input list, giving rslt1. The first condition processed replaces rslt outright, and each
        /// later one is merged into rslt: by a join on object id and service type when ANDCondition
        /// is set, or by a union when ORCondition is set. If neither flag is set, conditions after
        /// the first leave rslt unchanged. With no mappings at all, rslt stays the full input and
        /// every user is shown.
        /// </summary>
        private void GetAdvancedUserAttributes(System.Collections.Generic.List<UserPickerWindow.UsersInformation> userInformation)
        {
            try
            {
                // rslt starts out as the input list itself; it is only ever reassigned, never
                // added to, so attributeUsers is not altered here.
                System.Collections.Generic.List<UserPickerWindow.UsersInformation> rslt = userInformation;
                // rslt1 holds the current condition's result. A property that matches no case
                // leaves it as it was, so an unknown property as the first condition gives an
                // empty result, and an unknown property later on reuses the previous condition's
                // list.
                System.Collections.Generic.List<UserPickerWindow.UsersInformation> rslt1 = new System.Collections.Generic.List<UserPickerWindow.UsersInformation>();
                int rowsCount = 0;
                foreach (UserAttributesDialog.SearchAttributeMapping searchAtt in UserAttributesDialog.itemmappingList.mappingDetails)
                {
                    try
                    {
                        // This is counted before the switch, so a condition that throws still
                        // counts; the catch uses the count to tell the first condition from later
                        // ones.
                        rowsCount += 1;
                        string countryCode;
                        System.DateTime startDate, endDate, startDatePassword, endDatePassword, LastlogonstartDate, LastlogonendDate;
                        switch (searchAtt.property)
                        {
                            case "Is Licensed":
                                // Only a value of exactly "Yes", case included, takes the first
                                // query; any other value takes the second.
                                if (searchAtt.value.ToString() == "Yes")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.Licensed.ToString() == ("Yes") select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.Licensed.ToString() != ("No") select r).ToList();
                                break;
                            case "Assigned License Name":
                                if (searchAtt.condition == "equals")
                                {
                                    // The value is split on '-', and the SKU id is compared with
                                    // the second piece if a dash is present, otherwise with the
                                    // whole value. For example "abc-xyz" is compared as "xyz",
                                    // "xyz" as "xyz", and "a-b-c" as "b". Any condition other than
                                    // "equals" keeps users whose SKU id differs.
                                    string[] splitsku = searchAtt.value.ToString().Split('-');
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                        rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.AccountSKUId == (splitsku[1].ToString()) select r).ToList();
                                    else
                                        rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.AccountSKUId == (splitsku[0].ToString()) select r).ToList();
                                }
                                else
                                {
                                    string[] splitsku = searchAtt.value.ToString().Split('-');
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                        rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.AccountSKUId != (splitsku[1].ToString()) select r).ToList();
                                    else
                                        rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.AccountSKUId != (splitsku[0].ToString()) select r).ToList();
                                }
                                break;
                            case "Display Name":
                                // Text conditions are either "equals", an exact case-sensitive
                                // match, or any other value, which is treated as a case-sensitive
                                // substring test with string.Contains. For example the value "an"
                                // with a non-equals condition matches "Plan" but not "Answer".
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.DisplayName == searchAtt.value.ToString() select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.DisplayName.Contains(searchAtt.value.ToString()) select r).ToList();
                                break;
                            case "First Name":
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.FirstName == searchAtt.value.ToString() select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.FirstName.Contains(searchAtt.value.ToString()) select r).ToList();
                                break;
                            case "Last Name":
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastName == searchAtt.value.ToString() select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastName.Contains(searchAtt.value.ToString()) select r).ToList();
                                break;
                            case "E-mail Address":
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.EmailAddress == searchAtt.value.ToString() select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.EmailAddress.Contains(searchAtt.value.ToString()) select r).ToList();
                                break;
                            case "Department":
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.Department == searchAtt.value.ToString() select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.Department.Contains(searchAtt.value.ToString()) select r).ToList();
                                break;
                            case "Title":
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.Title == searchAtt.value.ToString() select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.Title.Contains(searchAtt.value.ToString()) select r).ToList();
                                break;
                            case "Usage Location":
                                // The chosen country name is turned into a two-letter code before
                                // comparing. If no region matches, the code is empty: "equals"
                                // then keeps only users with an empty usage location, and the
                                // substring test keeps every user, because any string contains the
                                // empty string.
                                countryCode = GetCountryCode(searchAtt.value.ToString());
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.UsageLocation == countryCode select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.UsageLocation.Contains(countryCode) select r).ToList();
                                break;
                            case "Country":
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.Country == searchAtt.value.ToString() select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.Country.Contains(searchAtt.value.ToString()) select r).ToList();
                                break;
                            case "State":
                                if (searchAtt.condition == "equals")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.State == searchAtt.value.ToString() select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.State.Contains(searchAtt.value.ToString()) select r).ToList();
                                break;
                            case "Created Date":
                                // The value is turned into either a single date or a range written
                                // as "start to end". Both are parsed with the current culture,
                                // in which GetDateRange writes them.
                                string cDate = GetDateRange(searchAtt.value.ToString());
                                if (cDate.ToLower().Contains("to"))
                                {
                                    // Split drops empty pieces. The spaces left around each date
                                    // are accepted by DateTime.Parse.
                                    string[] dt = cDate.Split(new[] { "to" }, System.StringSplitOptions.RemoveEmptyEntries);
                                    startDate = System.DateTime.Parse(dt[0], System.Globalization.CultureInfo.CurrentCulture);
                                    // A parsed date falls at midnight, so the end bound is moved
                                    // to 23:59:59 of its day. Without this, a user created at
                                    // 18:30 on the end day would fall outside the range.
                                    endDate = System.DateTime.Parse(dt[1], System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    // A single date gives a one-day window from midnight to
                                    // 23:59:59 of that day.
                                    startDate = System.Convert.ToDateTime(cDate, System.Globalization.CultureInfo.CurrentCulture);
                                    endDate = System.Convert.ToDateTime(cDate, System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // Here the conditions "on or after" and "on or before" are
                                // compared without regard to case. A condition that does not
                                // match falls back to the whole-day or whole-range test.
                                if (searchAtt.condition == "is")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.CreatedDate >= startDate && r.CreatedDate <= endDate select r).ToList();
                                else if (string.Equals(searchAtt.condition, "On or after", System.StringComparison.OrdinalIgnoreCase))
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.CreatedDate >= startDate select r).ToList();
                                else if (string.Equals(searchAtt.condition, "On or before", System.StringComparison.OrdinalIgnoreCase))
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.CreatedDate <= endDate select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.CreatedDate >= startDate && r.CreatedDate <= endDate select r).ToList();
                                break;
                            case "Last Password Change":
                                // Bounds are built the same way as for the created date: either a
                                // range or a single day, each ending at 23:59:59 of its last day.
                                string lstPDate = GetDateRange(searchAtt.value.ToString());
                                if (lstPDate.ToLower().Contains("to"))
                                {
                                    string[] dt = lstPDate.Split(new[] { "to" }, System.StringSplitOptions.RemoveEmptyEntries);
                                    startDatePassword = System.DateTime.Parse(dt[0], System.Globalization.CultureInfo.CurrentCulture);
                                    endDatePassword = System.DateTime.Parse(dt[1], System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    startDatePassword = System.Convert.ToDateTime(lstPDate, System.Globalization.CultureInfo.CurrentCulture);
                                    endDatePassword = System.Convert.ToDateTime(lstPDate, System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // With "on or before", only the end bound is used, so a single
                                // date keeps users whose password changed at any time up to the
                                // end of that day.
                                if (searchAtt.condition == "is")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastPasswordChange >= startDatePassword && r.LastPasswordChange <= endDatePassword select r).ToList();
                                else if (string.Equals(searchAtt.condition, "on or after", System.StringComparison.OrdinalIgnoreCase))
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastPasswordChange >= startDatePassword select r).ToList();
                                else if (string.Equals(searchAtt.condition, "on or before", System.StringComparison.OrdinalIgnoreCase))
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastPasswordChange <= endDatePassword select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastPasswordChange >= startDatePassword && r.LastPasswordChange <= endDatePassword select r).ToList();
                                break;
                            case "Last Logon":
                                // The last-logon bounds follow the same pattern, held in their own
                                // pair of variables.
                                string lstDate = GetDateRange(searchAtt.value.ToString());
                                if (lstDate.ToLower().Contains("to"))
                                {
                                    string[] dt = lstDate.Split(new[] { "to" }, System.StringSplitOptions.RemoveEmptyEntries);
                                    LastlogonstartDate = System.DateTime.Parse(dt[0], System.Globalization.CultureInfo.CurrentCulture);
                                    LastlogonendDate = System.DateTime.Parse(dt[1], System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    LastlogonstartDate = System.Convert.ToDateTime(lstDate, System.Globalization.CultureInfo.CurrentCulture);
                                    LastlogonendDate = System.Convert.ToDateTime(lstDate, System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // With "on or after", only the start bound is used, so every logon
                                // from midnight of the start day onward passes.
                                if (searchAtt.condition == "is")
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastLogonTime >= LastlogonstartDate && r.LastLogonTime <= LastlogonendDate select r).ToList();
                                else if (string.Equals(searchAtt.condition, "on or after", System.StringComparison.OrdinalIgnoreCase))
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastLogonTime >= LastlogonstartDate select r).ToList();
                                else if (string.Equals(searchAtt.condition, "on or before", System.StringComparison.OrdinalIgnoreCase))
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastLogonTime <= LastlogonendDate select r).ToList();
                                else
                                    rslt1 = (from r in userInformation.Cast<UserPickerWindow.UsersInformation>() where r.LastLogonTime >= LastlogonstartDate && r.LastLogonTime <= LastlogonendDate select r).ToList();
                                break;
                        }
                        // Merging starts only from the second condition, because the first one has
                        // nothing to combine with and simply becomes the running result.
                        if (rowsCount > 1)
                        {
                            if (ANDCondition)
                            {
                                // The join keeps the rslt records whose object id and service type
                                // pair also appears in rslt1, so a user with several service rows
                                // can keep some of them and lose others. A pair that occurs more
                                // than once in rslt1 yields the matching rslt record once per
                                // occurrence.
                                rslt = (from A in rslt
                                        join B in rslt1
                                        on new { A.ObjectId, A.ServiceType } equals new { B.ObjectId, B.ServiceType }
                                        select A).ToList();
                            }
                            else if (ORCondition)
                            {
                                // Union appends rslt1's records to rslt and drops duplicates
                                // according to the default equality of UsersInformation; both
                                // lists hold records taken from the same input list.
                                rslt = (from r in rslt select r).Union(rslt1).ToList();
                            }
                        }
                        else
                            rslt = rslt1;
                    }
                    catch (System.Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                        // On a failure the running result is cleared if this was the first
                        // condition or AND mode is set, since nothing can match after that. In OR
                        // mode a failing later condition adds nothing and the earlier results
                        // stand.
                        if (rowsCount == 1 || ANDCondition)
                            rslt = new System.Collections.Generic.List<UserPickerWindow.UsersInformation>();
                    }
                }
                // This runs after every condition, including ones that failed and were logged, and
                // it uses whatever result has built up by then; a failed one matches no users.
                FilteredUsersUpdate(rslt);
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Turns each record into a FilteredUserItem owned by one FilteredUserList and adds it to
        /// the list view through the window's Dispatcher, then shows the list; an empty input
        /// instead makes txtNoUsersFound visible. Dispatcher.Invoke runs each call on the window's
        /// thread and waits for it to finish, so items are added in input order and ShowUserList
        /// runs only after all of them.
        /// </summary>
        private void FilteredUsersUpdate(System.Collections.Generic.List<UserPickerWindow.UsersInformation> filteredUsers)
        {
            try
            {
                if (filteredUsers.Count > 0)
                {
                    MailboxPermission.UserPickerWindow.FilteredUserList inputParameters = new MailboxPermission.UserPickerWindow.FilteredUserList();
                    inputParameters.app = this;
                    inputParameters.Listviewcollection = new System.Collections.Generic.List<IxneVio.ListviewCol>();
                    System.Collections.Generic.List<string> distributionEmailAddress = new System.Collections.Generic.List<string>();
                    foreach (MailboxPermission.UserPickerWindow.UsersInformation user in filteredUsers)
                    {
                        // A record that fails here is logged and skipped, and the remaining
                        // records are still added.
                        try
                        {
                            MailboxPermission.UserPickerWindow.FilteredUserItem parameters = new MailboxPermission.UserPickerWindow.FilteredUserItem();
                            parameters.owner = inputParameters;
                            // Every item built here has an empty alias, identity and account type,
                            // and its colour flag set to "No".
                            parameters.lstItem = false;
                            parameters.DisplayName = user.DisplayName.ToString();
                            parameters.EmailAddr = user.EmailAddress.ToString();
                            parameters.lstDistName = user.DistingName.ToString();
                            parameters.lstAlias = "";
                            parameters.lstIdentity = "";
                            parameters.lstAccountType = "";
                            parameters.lstColor = "No";
                            // Records are deduplicated by e-mail address, so a user with several
                            // service rows is listed once, using the first record met. Users whose
                            // address is empty all share the key "", so only the first of them is
                            // added.
                            if (!distributionEmailAddress.Contains(parameters.EmailAddr))
                            {
                                distributionEmailAddress.Add(parameters.EmailAddr);
                                this.Dispatcher.Invoke((System.Action)(parameters.AddUserToListview));
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }
                    }
                    // This is called once, after the loop, so the list is shown with all items
                    // already in place.
                    this.Dispatcher.Invoke((System.Action)(inputParameters.ShowUserList));
                }
                else
                {
                    // The label is a window control, so it is changed through the dispatcher like
                    // the list items.
                    this.Dispatcher.Invoke((System.Action)(() =>
                    {
                        txtNoUsersFound.Visibility = System.Windows.Visibility.Visible;
                    }));
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }
        /// <summary>
        /// Scans specific and installed Win32 cultures, builds a RegionInfo from each one's LCID,
        /// and returns the two-letter ISO code of the first region whose English name equals
        /// countryName exactly, case included; for example "Germany" gives "DE". Returns an empty
        /// string when nothing matches or the scan itself fails.
        /// </summary>
        internal static string GetCountryCode(string countryName)
        {
            string countryCode = string.Empty;
            try
            {
                foreach (System.Globalization.CultureInfo culture in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures | System.Globalization.CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        // Building a region from a culture's LCID can throw for some cultures.
                        // Each such failure is logged and the scan moves on to the next culture.
                        System.Globalization.RegionInfo region = new System.Globalization.RegionInfo(culture.LCID);
                        if (region.EnglishName == countryName)
                        {
                            countryCode = region.TwoLetterISORegionName;
                            // The scan stops at the first match, so when several cultures share a
                            // region the code comes from the first one listed.
                            break;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
            }
            return countryCode;
        }
    }
}
