/*
 * Filters a set of user rows against attribute conditions and shows the matching users in a list
 * view. GetuserForAttributes turns each DataTable row into a UsersInformation held in the shared
 * attributeUsers list. GetAdvancedUserAttributes then runs every condition from
 * UserAttributesDialog.itemmappingList against that list and merges the results with AND or OR,
 * depending on the ANDCondition and ORCondition flags. AddFilteredUserstoListview drops repeated
 * e-mail addresses, adds the rest to lstfiltereduser on the UI thread and swaps the attribute
 * panel for the members panel. GetUsersFromGroups fills a DataTable from a Cache_GroupUsers table,
 * and two helpers read a user's creation date and last logon through a PowerShell runspace; each
 * method catches and logs its exceptions instead of throwing.
 */
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    public partial class GroupSelectionDialog : Window
    {
        /// <summary>
        /// Starts the filter chain: converts the table's rows into UsersInformation objects and, if
        /// any survive, hands them to GetAdvancedUserAttributes. A null dt throws at dt.Rows after
        /// attributeUsers has already been cleared, so the outer handler logs it and the shared
        /// list is left empty.
        /// </summary>
        void GetuserForAttributes(DataTable dt)
        {
            try
            {
                // This instance, with its empty ServiceInformation list, is replaced on the first
                // row, so entries stored in attributeUsers get no ServiceInformation list from
                // this method.
                UsersInformation usersInformation = new UsersInformation();
                usersInformation.ServiceInformation = new List<ServiceDetails>();
                // attributeUsers is reused across calls, so it is emptied first; otherwise rows from an
                // earlier search would be filtered again alongside the new ones.
                attributeUsers.Clear();
                // Each row is copied into a fresh UsersInformation. A row whose date columns
                // cannot be converted throws inside the inner try, is logged and is left out of
                // attributeUsers, so one bad row never stops the rest from loading.
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        // A new instance per row is required: attributeUsers holds references, and reusing one
                        // object would leave every entry pointing at the last row read.
                        usersInformation = new UsersInformation();
                        // Columns 3, 5 and 6 are never read, but every other index from 0 to 22
                        // is. The table therefore needs at least 23 columns, or each row throws
                        // IndexOutOfRangeException and is skipped. A DBNull text column becomes an
                        // empty string through ToString, so the text fields filled here are never
                        // null.
                        usersInformation.DisplayName = row[0].ToString();
                        usersInformation.EmailAddress = row[1].ToString();
                        usersInformation.DistingName = row[2].ToString();                        
                        // ObjectId is the key that the AND combination in
                        // GetAdvancedUserAttributes joins on.
                        usersInformation.ObjectId = row[4].ToString();
                        usersInformation.FirstName = row[7].ToString();
                        usersInformation.LastName = row[8].ToString();
                        usersInformation.Department = row[9].ToString();
                        usersInformation.Title = row[10].ToString();                        
                        usersInformation.City = row[16].ToString();
                        usersInformation.State = row[17].ToString();
                        usersInformation.Country = row[18].ToString();
                        usersInformation.UsageLocation = row[19].ToString();
                        // The column indexes are positional, so they must match the column order
                        // of the DataTable passed in.
                        usersInformation.Licensed = row[11].ToString();                        
                        // AccountSKUId and ServiceName are the two fields that the "Assigned
                        // License Name" condition chooses between.
                        usersInformation.AccountSKUId = row[12].ToString();
                        usersInformation.ServiceName = row[13].ToString();
                        usersInformation.ServiceType = row[14].ToString();
                        usersInformation.ServiceStatus = row[15].ToString();                                               
                        // Convert.ToDateTime throws InvalidCastException on DBNull, so a user
                        // missing any of the three dates is not added.
                        usersInformation.CreatedDate = Convert.ToDateTime(row[20]);
                        usersInformation.LastPasswordChange = Convert.ToDateTime(row[21]);
                        usersInformation.LastLogonTime = Convert.ToDateTime(row[22]);
                        attributeUsers.Add(usersInformation);
                    }
                    catch (Exception ex)
                    {
                        // The log entry carries only the exception message, not which row failed.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetuserForAttributes", ex.Message);
                    }
                }
                // With no usable rows the filter step is skipped, so the list view and panels are
                // left unchanged.
                if (attributeUsers.Count > 0)
                {
                    // The filter only reads this list and builds new lists from it, so
                    // attributeUsers itself is not altered.
                    GetAdvancedUserAttributes(attributeUsers);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Applies each condition to the full lstfilteredUsers list, not to the previous result,
        /// and combines the per-condition results in lstexclusionList. The first condition's result
        /// replaces the starting list, and later ones are intersected or merged. Example with AND:
        /// "Department contains sales" keeps users A and B, and "Title contains lead" keeps B and
        /// C. The join on ObjectId leaves B, which is what gets displayed.
        /// </summary>
        void GetAdvancedUserAttributes(List<UsersInformation> lstfilteredUsers)
        {
            try
            {
                // Starts as the input list itself, so when mappingDetails is empty every input
                // user is displayed.
                List<UsersInformation> lstexclusionList = lstfilteredUsers;
                // finalList is not reset for each condition. A property that matches no case
                // leaves the previous condition's result in place, and that result is combined
                // again. If the first property is unrecognized, finalList is still empty, and so
                // the result becomes empty.
                var finalList = new List<UsersInformation>();
                string lccode = string.Empty;
                int andcount = 0;
                foreach (var item in UserAttributesDialog.itemmappingList.mappingDetails)
                {
                    var searchAtt = item;
                    try
                    {
                        // The counter is incremented before anything that can throw, so the first
                        // condition always has andcount 1, even when it fails.
                        andcount++;
                        DateTime startDate;
                        DateTime endDate;
                        DateTime startDatePassword;
                        DateTime endDatePassword;
                        DateTime LastlogonstartDate;
                        DateTime LastlogonendDate;
                        // Property names must match these labels exactly, because a switch on a
                        // string compares case-sensitively.
                        switch (searchAtt.property)
                        {
                            case "Is Licensed":
                                // Licensed holds the text of column 11, so this expects exactly
                                // "True" or "False". Any value other than "Yes" selects the
                                // "False" branch.
                                if (searchAtt.value.ToString() == "Yes")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.Licensed == "True").ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.Licensed == "False").ToList();
                                }
                                break;
                            case "Assigned License Name":
                                // Any condition other than "equals" is treated as a substring
                                // match.
                                if (searchAtt.condition == "equals")
                                {
                                    // A hyphen in the value selects AccountSKUId, otherwise
                                    // ServiceName. A value such as "abc-def" is compared with
                                    // AccountSKUId, while "abc" is compared with ServiceName.
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        // In this and the other "equals" branches, only the user's
                                        // field is lowered and the search value is compared as
                                        // stored, so a match needs the stored value already in
                                        // lowercase.
                                        finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.AccountSKUId.ToLower() == searchAtt.value.ToString()).ToList();
                                    }
                                    else
                                    {
                                        finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.ServiceName.ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                    }
                                }
                                else
                                {
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        // The value is not lowered here either, unlike the
                                        // ServiceName branch below, where both sides are lowered.
                                        finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.AccountSKUId.ToLower().Contains(searchAtt.value.ToString())).ToList();
                                    }
                                    else
                                    {
                                        finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.ServiceName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                    }
                                }
                                break;
                            case "Display Name":
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.DisplayName.ToLower() == searchAtt.value.ToString()).ToList();
                                }
                                else
                                {
                                    // Both sides are lowered, so the substring match ignores case.
                                    // An empty value matches every user, because every string
                                    // contains the empty string.
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.DisplayName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "First Name":
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.FirstName.ToLower() == searchAtt.value.ToString()).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.FirstName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "Last Name":
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastName.ToLower() == searchAtt.value.ToString()).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastName.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "E-mail Address":
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.EmailAddress.ToLower() == searchAtt.value.ToString()).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.EmailAddress.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "Department":
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.Department.ToLower() == searchAtt.value.ToString()).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.Department.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "Title":
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.Title.ToLower() == searchAtt.value.ToString()).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.Title.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "Usage Location":
                                // The value is mapped to a code by UserPickerWindow.GetCountryCode
                                // and then compared with UsageLocation without lowering either
                                // side.
                                lccode = UserPickerWindow.GetCountryCode(searchAtt.value.ToString());
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.UsageLocation == lccode).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.UsageLocation.Contains(lccode)).ToList();
                                }
                                break;
                            case "Country":
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.Country.ToLower() == searchAtt.value.ToString()).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.Country.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "State":
                                if (searchAtt.condition == "equals")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.State.ToLower() == searchAtt.value.ToString()).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.State.ToLower().Contains(searchAtt.value.ToString().ToLower())).ToList();
                                }
                                break;
                            case "Created Date":
                                // The text from GetDateRange is handled in two shapes: a single
                                // date, or two dates joined by "to".
                                var createdDate = UserPickerWindow.GetDateRange(searchAtt.value.ToString());
                                if (createdDate.ToLower().Contains("to"))
                                {
                                    // The split is on the literal "to", so any other "to" in the
                                    // text would produce more than two parts, and only the first
                                    // two are used. Range dates, like single dates, are parsed
                                    // with the current culture that GetDateRange writes them in.
                                    var createdDateArray = createdDate.Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDate = DateTime.Parse(createdDateArray[0], CultureInfo.CurrentCulture);
                                    // The end bound is moved to 23:59:59 of its day so that users
                                    // created at any time on the last day are included. For a
                                    // range ending on day D, a time of D at 18:30 passes, while
                                    // D+1 at 00:00 does not.
                                    endDate = DateTime.Parse(createdDateArray[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    // When the text is a bare date, parsing gives its midnight, so
                                    // start and end together cover exactly that one day.
                                    startDate = Convert.ToDateTime(createdDate, CultureInfo.CurrentCulture);
                                    endDate = Convert.ToDateTime(createdDate, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // "is" is compared case-sensitively while the other two ignore
                                // case. Any unrecognized condition falls to the last branch, which
                                // behaves the same as "is".
                                if (searchAtt.condition == "is")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.CreatedDate >= startDate && x.CreatedDate <= endDate).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.CreatedDate >= startDate).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Comparing with the moved end bound means "on or before"
                                    // includes the whole of its day.
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.CreatedDate <= endDate).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.CreatedDate >= startDate && x.CreatedDate <= endDate).ToList();
                                }
                                break;
                            case "Last Password Change":
                                // Uses the same parsing and bounds as Created Date; only the
                                // compared field, LastPasswordChange, and the variable names
                                // differ.
                                var lastpasswordchange = UserPickerWindow.GetDateRange(searchAtt.value.ToString());
                                if (lastpasswordchange.ToLower().Contains("to"))
                                {
                                    var lastpasswordchangeArray = lastpasswordchange.Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDatePassword = DateTime.Parse(lastpasswordchangeArray[0], CultureInfo.CurrentCulture);
                                    endDatePassword = DateTime.Parse(lastpasswordchangeArray[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    startDatePassword = Convert.ToDateTime(lastpasswordchange, CultureInfo.CurrentCulture);
                                    endDatePassword = Convert.ToDateTime(lastpasswordchange, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                if (searchAtt.condition == "is")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastPasswordChange >= startDatePassword && x.LastPasswordChange <= endDatePassword).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastPasswordChange >= startDatePassword).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastPasswordChange <= endDatePassword).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastPasswordChange >= startDatePassword && x.LastPasswordChange <= endDatePassword).ToList();
                                }
                                break;
                            case "Last Logon":
                                // Uses the same parsing and bounds as Created Date, applied to
                                // LastLogonTime.
                                var lastlogon = UserPickerWindow.GetDateRange(searchAtt.value.ToString());
                                if (lastlogon.ToLower().Contains("to"))
                                {
                                    var lastlogonArray = lastlogon.Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    LastlogonstartDate = DateTime.Parse(lastlogonArray[0], CultureInfo.CurrentCulture);
                                    LastlogonendDate = DateTime.Parse(lastlogonArray[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    LastlogonstartDate = Convert.ToDateTime(lastlogon, CultureInfo.CurrentCulture);
                                    LastlogonendDate = Convert.ToDateTime(lastlogon, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                if (searchAtt.condition == "is")
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastLogonTime >= LastlogonstartDate && x.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastLogonTime >= LastlogonstartDate).ToList();
                                }
                                else if (string.Equals(searchAtt.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                else
                                {
                                    finalList = lstfilteredUsers.Cast<UsersInformation>().Where(x => x.LastLogonTime >= LastlogonstartDate && x.LastLogonTime <= LastlogonendDate).ToList();
                                }
                                break;
                        }
                        // ANDCondition is checked first, so when both flags are true the results
                        // are intersected. When neither is true, later conditions change nothing
                        // and only the first condition's result is shown.
                        if (andcount > 1)
                        {
                            if (ANDCondition == true)
                            {
                                // Join yields the left entry once for each right entry with the
                                // same ObjectId, so repeated ObjectIds can multiply entries;
                                // AddFilteredUserstoListview later collapses them by e-mail
                                // address. Because the keys are cast to object, the default object
                                // equality is used, which for strings compares their values.
                                lstexclusionList = lstexclusionList.Join(finalList, left => (object)left.ObjectId, right => (object)right.ObjectId, (left, right) => left).ToList();
                            }
                            else if (ORCondition == true)
                            {
                                // Union keeps the first occurrence of each entry under
                                // UsersInformation's equality. Both lists hold objects taken from
                                // lstfilteredUsers, so an object that is already present is not
                                // added twice.
                                lstexclusionList = lstexclusionList.Union(finalList).ToList();
                            }
                        }
                        else
                        {
                            lstexclusionList = finalList;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                        // A failed condition empties the result when it is the first one, or when
                        // combining with AND, where the intersection would be empty. Under OR with
                        // earlier results, the result so far is kept.
                        if (andcount == 1 || ANDCondition == true)
                        {
                            lstexclusionList = new List<UsersInformation>();
                        }
                    }
                }
                // This runs even when a condition threw; such a condition is treated as matching
                // no users.
                AddFilteredUserstoListview(lstexclusionList);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }
        }
        /// <summary>
        /// Adds each user to lstfiltereduser once per e-mail address, then shows the members panel.
        /// The loop runs on the calling thread, and each UI change goes through Dispatcher.Invoke,
        /// which blocks until the UI thread has run it. This lets the method be called from a
        /// background thread; on the UI thread, Invoke runs the delegate directly.
        /// </summary>
        void AddFilteredUserstoListview(List<UsersInformation> lstfilteredUsers)
        {
            try
            {
                if (lstfilteredUsers.Count > 0)
                {
                    var Listviewcollection = new List<ListviewCol>();
                    // Holds the addresses already seen. The comparison is exact and
                    // case-sensitive, so two addresses that differ only in case are both added.
                    // Each lookup scans the list, so the total cost grows with the square of the
                    // user count.
                    var emailduplicates = new List<string>();
                    foreach (var userinfo in lstfilteredUsers)
                    {
                        try
                        {
                            bool lstItem = false;
                            // A null field throws NullReferenceException here, and that user is
                            // logged and skipped by the catch below.
                            string DisplayName = userinfo.DisplayName.ToString();
                            string EmailAddr = userinfo.EmailAddress.ToString();
                            string lstDistName = userinfo.DistingName.ToString();
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";
                            if (!emailduplicates.Contains(EmailAddr))
                            {
                                // The address is recorded before the UI call, so even if adding
                                // the item fails, the same address is not tried again.
                                emailduplicates.Add(EmailAddr);
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    // Checks whether the empty lstAccountType string is itself an
                                    // item. If so, the view is only refreshed and this user is not
                                    // added.
                                    if (lstfiltereduser.Items.Contains(lstAccountType))
                                    {                                        
                                        lstfiltereduser.Items.Refresh();
                                    }
                                    else
                                    {
                                        Listviewcollection.Add(new ListviewCol()
                                        {
                                            lstItem = lstItem,
                                            lstAccount = EmailAddr
                                        });
                                        // Items are anonymous objects, so anything that reads
                                        // them, such as column bindings, must use these property
                                        // names. lstName carries the e-mail address.
                                        lstfiltereduser.Items.Add(new
                                        {
                                            DisplayName = DisplayName,
                                            lstName = EmailAddr,
                                            lstDistName = lstDistName,
                                            lstAlias = lstAlias,
                                            lstIdentity = lstIdentity,
                                            lstAccountType = lstAccountType,
                                            lstColor = lstColor
                                        });

                                    }

                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }

                    }
                    // The panels switch whenever at least one user was passed in, even if every
                    // item failed to add.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        grpattri.Visibility = Visibility.Collapsed;
                        grpmembers.Visibility = Visibility.Visible;
                    }));

                }
                else
                {
                    // With an empty list the dispatched delegate does nothing, so the panels stay
                    // as they are.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }
        /// <summary>
        /// Fills groupusers with the rows for selectedGroup from a Cache_GroupUsers table, using
        /// the connection that the settings XML provides. groupusers is passed by ref, so the
        /// caller's variable is replaced. If anything throws, it keeps whatever table the caller
        /// passed in.
        /// </summary>
        void GetUsersFromGroups(string selectedGroup, ref DataTable groupusers)
        {
            try
            {
                string logFOlder = GetInventory.getLogFOlder();
                // The settings file path is built from the log folder, a fixed settings subfolder
                // and the file name ServerSettings.XML.
                string ServerSettingsFilePath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Contoso Office 365 Management Suite Settings", "ServerSettings");
                string serverName = String.Empty;
                DatabaseSettings dbsettings = new DatabaseSettings();
                string userName = String.Empty;
                string password = String.Empty;
                short authenticationMode = 0;
                short dbType = 0;
                // The connection details come back through the ref parameters, and the returned
                // connection object decides the branch below. The values written back are not read
                // here.
                object obj = dbsettings.GetSqlServerSettingsFromXML(ServerSettingsFilePath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, MailSuite.Support.Valuestore.TenantName);
                // The type is recognized from the text of ToString, which for these connection
                // classes contains their full type name, such as
                // System.Data.SqlClient.SqlConnection. A null obj throws here and is logged.
                if (obj.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)obj;
                    // SQL Server gets the schema-qualified table name, while the OLE DB and SQLite
                    // paths use the bare name.
                    groupusers = SelectDataTable("[dbo].[Cache_GroupUsers]", sqlConnection, selectedGroup);
                }
                else if (obj.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection oleConnection = (System.Data.OleDb.OleDbConnection)obj;
                    groupusers = SelectDataTable("[Cache_GroupUsers]", oleConnection, selectedGroup);
                }
                else
                {
                    // Any other connection type lands here. A failed cast is caught and logged,
                    // leaving groupusers unchanged.
                    SQLiteConnection sqliteconn = (SQLiteConnection)obj;
                    groupusers = SelectDataTable("[Cache_GroupUsers]", sqliteconn, selectedGroup);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }

        }
        /// <summary>
        /// Runs Get-User for one identity in the given runspace and returns the WhenCreated value
        /// of the last result. DateTime.Now is the fallback when nothing is returned or the call
        /// fails, so such a user reads as created at the moment of the call.
        /// </summary>
        DateTime GetUserCreationDate(object UserDistName, Runspace runspace)
        {
            DateTime createdDate = DateTime.Now;
            try
            {
                Command baseCmd = new Command("Get-User");
                baseCmd.Parameters.Add("Identity", UserDistName);
                baseCmd.Parameters.Add("-ResultSize", "unlimited");
                // The runspace must already be open and able to run the cmdlet. A new pipeline is
                // created on every call.
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(baseCmd);
                Collection<PSObject> results = pipeline.Invoke();
                foreach (PSObject DbitemProperties in results)
                {
                    // Convert.ToDateTime returns DateTime.MinValue for a null value, so an empty
                    // WhenCreated gives MinValue rather than the fallback. An absent property
                    // throws NullReferenceException at .Value, and the fallback is kept.
                    createdDate = Convert.ToDateTime(DbitemProperties.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return createdDate;
        }
        /// <summary>
        /// Follows the same pattern as GetUserCreationDate, using Get-MailboxStatistics. It returns
        /// LastLogOnTime from the last result, or DateTime.Now when nothing comes back or the call
        /// fails.
        /// </summary>
        DateTime GetLastLogonTime(object UserDistName, Runspace runspace)
        {
            DateTime lastLogon = DateTime.Now;
            try
            {
                Command baseCmd = new Command("Get-MailboxStatistics");
                baseCmd.Parameters.Add("Identity", UserDistName);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(baseCmd);
                Collection<PSObject> results = pipeline.Invoke();
                foreach (PSObject DbitemProperties in results)
                {
                    // A null LastLogOnTime converts to DateTime.MinValue, which callers can tell
                    // apart from the DateTime.Now fallback.
                    lastLogon = Convert.ToDateTime(DbitemProperties.Properties["LastLogOnTime"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return lastLogon;
        }
    }
}
