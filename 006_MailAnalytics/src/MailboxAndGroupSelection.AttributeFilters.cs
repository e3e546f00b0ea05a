/*
 * Filters a table of user attributes into the recipient list view of the selection window.
 * GetUsersForAttributes reads each table row by column position into a UsersInformation record and
 * stores the records in the lstuserinformation field, then hands that list to GetFilteredUsers.
 * GetFilteredUsers tests every rule in UserAttributeMain.itemmappingList.mappingDetails against
 * the full list and merges each rule's matches, by e-mail address under ANDCondition or by union
 * under ORCondition. AddFilteredUserstoListview then turns the surviving records into ListviewCol
 * rows on the UI thread. GetCountryCode serves the usage location rule by turning a region's
 * English name into its two-letter code. Failures are written to the error log and not rethrown.
 */
using MailboxPermission;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using SPOnlineReporter.RecipientPickers;
using Microsoft.Win32.TaskScheduler;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Newtonsoft.Json.Linq;
using Microsoft.Graph;
using Newtonsoft.Json;
using System.Globalization;
using System.Management.Automation;
using PelveraTaskScheduler;
using System.Windows.Forms;
using ListviewCol = IxneVio.ListviewCol;
using UserAttributeMain = IxneVio.UserAttributeMain;
using UsersInformation = IxneVio.UsersInformation;
using ServiceDetails = IxneVio.ServiceDetails;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : Window
    {
        /// <summary>
        /// Turns each table row into a user record by fixed column position, then filters the
        /// collected records.
        /// </summary>
        void GetUsersForAttributes(DataTable dt)
        {
            try
            {
                UsersInformation userslist = new UsersInformation();
                userslist.ServiceInformation = new List<ServiceDetails>();
                // lstuserinformation is a field, so clearing it here drops the records of any
                // earlier call before this table is read.
                lstuserinformation.Clear();
                // A row that cannot be read is logged and skipped without stopping the rest. A bad
                // date in columns 20 to 22 makes Convert.ToDateTime throw, which drops the whole
                // row; an empty (DBNull) date is left unset.
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        userslist = new UsersInformation();
                        // Columns are read by fixed index: 0 to 2 give name, address and
                        // distinguished name, 4 the object id, and 7 to 19 the name, job, licence
                        // and location fields, while 3, 5 and 6 are not read. ToString on a DBNull
                        // cell returns an empty string, so every text field set here is non-null.
                        userslist.DisplayName = dr[0].ToString();
                        userslist.EmailAddress = dr[1].ToString();
                        userslist.DistingName = dr[2].ToString();
                        userslist.ObjectId = dr[4].ToString();
                        userslist.FirstName = dr[7].ToString();
                        userslist.LastName = dr[8].ToString();
                        userslist.Department = dr[9].ToString();
                        userslist.Title = dr[10].ToString();
                        userslist.City = dr[16].ToString();
                        userslist.State = dr[17].ToString();
                        userslist.Country = dr[18].ToString();
                        userslist.UsageLocation = dr[19].ToString();
                        // Each row carries a single AccountSKUId and ServiceName pair, which the
                        // Assigned License Name rule can match as a pair.
                        userslist.Licensed = dr[11].ToString();
                        userslist.AccountSKUId = dr[12].ToString();
                        userslist.ServiceName = dr[13].ToString();
                        userslist.ServiceType = dr[14].ToString();
                        userslist.ServiceStatus = dr[15].ToString();
                        if (dr[20] != DBNull.Value)
                            userslist.CreatedDate = Convert.ToDateTime(dr[20]);
                        if (dr[21] != DBNull.Value)
                            userslist.LastPasswordChange = Convert.ToDateTime(dr[21]);
                        if (dr[22] != DBNull.Value)
                            userslist.LastLogonTime = Convert.ToDateTime(dr[22]);
                        // A record is added only when every assignment above has succeeded.
                        lstuserinformation.Add(userslist);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetuserForAttributes", ex.Message);
                    }
                }
                // With no readable rows the filter never runs, so the list view keeps whatever it
                // showed before.
                if (lstuserinformation.Count > 0)
                {
                    // The list passed here is the field itself; GetFilteredUsers only reassigns
                    // its parameter and builds new lists, so the field's contents are not changed.
                    GetFilteredUsers(lstuserinformation);
                }
            }
            catch (Exception ex)
            {
                // Only a failure outside the row loop, such as a null table, is logged here.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Applies each attribute rule in turn, combines the per-rule matches, and hands the
        /// combined set to the list view. An empty rule list leaves user as the whole input, so
        /// every record is shown.
        /// </summary>
        void GetFilteredUsers(List<UsersInformation> user)
        {
            try
            {
                // existing keeps pointing to the original list while user is reassigned below, so
                // every rule is tested against all users and not against the matches of earlier
                // rules.
                List<UsersInformation> existing = user;
                // result is not reset between rules: a property with no case below leaves it empty
                // for the first rule, or holding the previous rule's matches afterwards.
                List<UsersInformation> result = new List<UsersInformation>();
                int count = 0;
                // Rules are applied in list order, and count marks whether this is the first one.
                // A rule that throws is logged and matches no users, and the next rule still runs.
                foreach (UserAttributeMain.SearchAttributeMapping singlepattern in UserAttributeMain.itemmappingList.mappingDetails)
                {
                    try
                    {
                        // count is raised before anything that can throw, so the catch block still
                        // sees 1 when the first rule fails.
                        count++;
                        DateTime startDate;
                        DateTime endDate;
                        string[] strarr;
                        // Property names are matched with exact case. For the text properties,
                        // "equals" is an ordinal, case-sensitive comparison and any other
                        // condition is a case-sensitive substring test, so "smith" matches neither
                        // "Smith" nor "J Smith". A null rule value makes ToString throw, and the
                        // rule is then treated as failed.
                        switch (singlepattern.property)
                        {
                            // Licensed holds the "Yes" or "No" that the user attribute table is
                            // filled with, so the comparison is against those exactly. Any rule
                            // value other than "Yes" selects the unlicensed users.
                            case "Is Licensed":
                                if (singlepattern.value.ToString() == "Yes")
                                {
                                    result = (from value in existing where value.Licensed.Equals("Yes") select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.Licensed.Equals("No") select value).ToList();
                                }
                                break;
                            case "Assigned License Name":
                                if (singlepattern.condition == "equals")
                                {
                                    // A value containing a hyphen is read as SKU and service:
                                    // "ABC-XYZ" gives value1 "ABC" and value2 "XYZ", and a user
                                    // matches only when its AccountSKUId equals the first and its
                                    // ServiceName equals the second. Text after a second hyphen is
                                    // ignored.
                                    if (singlepattern.value.ToString().ToLower().Contains("-"))
                                    {
                                        string[] arrstring = singlepattern.value.ToString().Split(new[] { "-" }, StringSplitOptions.None);
                                        string value1 = string.Empty;
                                        string value2 = string.Empty;
                                        value1 = arrstring[0];
                                        value2 = arrstring[1];
                                        result = (from value in existing where value.AccountSKUId == value1 && value.ServiceName == value2 select value).ToList();
                                    }
                                    else
                                    {
                                        // Without a hyphen only AccountSKUId is compared, so each
                                        // record of that SKU matches whatever its ServiceName.
                                        result = (from value in existing where value.AccountSKUId == singlepattern.value.ToString() select value).ToList();
                                    }
                                }
                                else
                                {
                                    // Same split as above, but each part only has to occur inside
                                    // the user's fields, so "ABC-XYZ" also matches an AccountSKUId
                                    // of "ABC2" paired with a ServiceName of "XYZ_1".
                                    if (singlepattern.value.ToString().ToLower().Contains("-"))
                                    {
                                        string[] arrstring = singlepattern.value.ToString().Split(new[] { "-" }, StringSplitOptions.None);
                                        string value1 = string.Empty;
                                        string value2 = string.Empty;
                                        value1 = arrstring[0];
                                        value2 = arrstring[1];
                                        result = (from value in existing where value.AccountSKUId.Contains(value1) && value.ServiceName.Contains(value2) select value).ToList();
                                    }
                                    else
                                    {
                                        result = (from value in existing where value.AccountSKUId.Contains(singlepattern.value.ToString()) select value).ToList();
                                    }
                                }
                                break;
                            case "Display Name":
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.DisplayName == singlepattern.value.ToString() select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.DisplayName.Contains(singlepattern.value.ToString()) select value).ToList();
                                }
                                break;
                            case "First Name":
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.FirstName == singlepattern.value.ToString() select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.FirstName.Contains(singlepattern.value.ToString()) select value).ToList();
                                }
                                break;
                            case "Last Name":
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.LastName == singlepattern.value.ToString() select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.LastName.Contains(singlepattern.value.ToString()) select value).ToList();
                                }
                                break;
                            case "E-mail Address":
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.EmailAddress == singlepattern.value.ToString() select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.EmailAddress.Contains(singlepattern.value.ToString()) select value).ToList();
                                }
                                break;
                            case "Department":
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.Department == singlepattern.value.ToString() select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.Department.Contains(singlepattern.value.ToString()) select value).ToList();
                                }
                                break;
                            case "Title":
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.Title == singlepattern.value.ToString() select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.Title.Contains(singlepattern.value.ToString()) select value).ToList();
                                }
                                break;
                            case "Usage Location":
                                // The rule value is a region's English name, and UsageLocation is
                                // compared with the two-letter code looked up for it. When no
                                // region matches, countrycode is empty. In that case "equals"
                                // keeps only users with an empty location, and any other condition
                                // keeps every user, since every string contains the empty string.
                                string countrycode = GetCountryCode(singlepattern.value.ToString());
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.UsageLocation == countrycode select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.UsageLocation.Contains(countrycode) select value).ToList();
                                }
                                break;
                            case "Country":
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.Country == singlepattern.value.ToString() select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.Country.Contains(singlepattern.value.ToString()) select value).ToList();
                                }
                                break;
                            case "State":
                                if (singlepattern.condition == "equals")
                                {
                                    result = (from value in existing where value.State == singlepattern.value.ToString() select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.State.Contains(singlepattern.value.ToString()) select value).ToList();
                                }
                                break;
                            case "Created Date":
                                string fpow = GetDateRange(singlepattern.value.ToString());
                                // Text from GetDateRange that contains "to" is read as a start day
                                // and an end day. Otherwise the whole text is a single day, used
                                // for both ends.
                                if (fpow.ToLower().Contains("to"))
                                {
                                    // RemoveEmptyEntries drops empty pieces, so "A to B" yields
                                    // the two parts used below, and any piece after a second "to"
                                    // is ignored.
                                    strarr = fpow.Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    // Both ends of a range, like a single day, are parsed with
                                    // the current culture that GetDateRange writes them in.
                                    startDate = DateTime.Parse(strarr[0],CultureInfo.CurrentCulture);
                                    endDate = DateTime.Parse(strarr[1], CultureInfo.CurrentCulture);
                                    // The end moves to the last second of its day, so "is" and "On
                                    // or before" include that whole day. An end at midnight
                                    // becomes 23:59:59 on the same date.
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);

                                }
                                else
                                {
                                    // Convert.ToDateTime with a format provider parses just as
                                    // DateTime.Parse does. Text that does not parse throws, and
                                    // the rule then matches nobody.
                                    startDate = Convert.ToDateTime(fpow, CultureInfo.CurrentCulture);
                                    endDate = Convert.ToDateTime(fpow, CultureInfo.CurrentCulture);
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);
                                }
                                // Here the condition text must match exactly, including case. "is"
                                // keeps dates inside the range, "On or after" compares with the
                                // start, and "On or before" compares with the end of the last day.
                                // Any other text keeps dates at or before startDate, not at or
                                // before the end of that day.
                                if (singlepattern.condition == "is")
                                {
                                    result = (from value in existing where value.CreatedDate >= startDate && value.CreatedDate <= endDate select value).ToList();
                                }
                                else if (singlepattern.condition == "On or after")
                                {
                                    result = (from value in existing where value.CreatedDate >= startDate select value).ToList();
                                }
                                else if (singlepattern.condition == "On or before")
                                {
                                    result = (from value in existing where value.CreatedDate <= endDate select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.CreatedDate <= startDate select value).ToList();
                                }
                                break;
                            case "Last Password Change":
                                // Same range parsing as Created Date, applied to
                                // LastPasswordChange.
                                string logstring1 = GetDateRange(singlepattern.value.ToString());
                                if (logstring1.ToLower().Contains("to"))
                                {
                                    string[] StringArray = logstring1.Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDate = DateTime.Parse(StringArray[0],CultureInfo.CurrentCulture);
                                    endDate = DateTime.Parse(StringArray[1],CultureInfo.CurrentCulture);
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);

                                }
                                else
                                {
                                    startDate = Convert.ToDateTime(logstring1, CultureInfo.CurrentCulture);
                                    endDate = Convert.ToDateTime(logstring1, CultureInfo.CurrentCulture);
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);
                                }
                                // "is" is compared exactly; the two range conditions ignore case,
                                // so the dialog's "On or after" and "On or before" match.
                                if (singlepattern.condition == "is")
                                {
                                    result = (from value in existing where value.LastPasswordChange >= startDate && value.LastPasswordChange <= endDate select value).ToList();
                                }
                                else if (string.Equals(singlepattern.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    result = (from value in existing where value.LastPasswordChange >= startDate select value).ToList();
                                }
                                else if (string.Equals(singlepattern.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    result = (from value in existing where value.LastPasswordChange <= endDate select value).ToList();
                                }
                                else
                                {
                                    // As with Created Date, any other condition compares with
                                    // startDate and not with the end of that day.
                                    result = (from value in existing where value.LastPasswordChange <= startDate select value).ToList();
                                }
                                break;
                            case "Last Logon":
                                // Same range parsing again, applied to LastLogonTime.
                                string logString = GetDateRange(singlepattern.value.ToString());
                                if (logString.ToLower().Contains("to"))
                                {
                                    string[] stringArray = logString.Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDate = DateTime.Parse(stringArray[0],CultureInfo.CurrentCulture);
                                    endDate = DateTime.Parse(stringArray[1],CultureInfo.CurrentCulture);
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);

                                }
                                else
                                {
                                    startDate = Convert.ToDateTime(logString, CultureInfo.CurrentCulture);
                                    endDate = Convert.ToDateTime(logString, CultureInfo.CurrentCulture);
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);
                                }
                                if (singlepattern.condition == "is")
                                {
                                    result = (from value in existing where value.LastLogonTime >= startDate && value.LastLogonTime <= endDate select value).ToList();
                                }
                                else if (string.Equals(singlepattern.condition, "on or after", StringComparison.OrdinalIgnoreCase))
                                {
                                    result = (from value in existing where value.LastLogonTime >= startDate select value).ToList();
                                }
                                else if (string.Equals(singlepattern.condition, "on or before", StringComparison.OrdinalIgnoreCase))
                                {
                                    result = (from value in existing where value.LastLogonTime <= endDate select value).ToList();
                                }
                                else
                                {
                                    result = (from value in existing where value.LastLogonTime <= startDate select value).ToList();
                                }
                                break;
                        }
                        // The first rule's matches become the working set; the matches of each
                        // later rule are merged into it.
                        if (count > 1)
                        {
                            // If neither ANDCondition nor ORCondition is set, rules after the
                            // first still run but leave user unchanged.
                            if (ANDCondition)
                            {
                                // AND keeps the entries of the working set whose e-mail address
                                // appears among this rule's matches. The join emits one entry per
                                // matching pair, so an address repeated in either list is repeated
                                // here; the list view step removes those repeats.
                                user = (from d in user join t in result on d.EmailAddress equals t.EmailAddress select d).ToList();
                            }
                            else if (ORCondition)
                            {
                                // OR appends this rule's matches, and Union drops the entries its
                                // equality check treats as the same. Any address still repeated is
                                // removed when the list view is built.
                                user = (user.Union(result)).ToList();
                            }
                        }
                        else
                        {
                            user = result;
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
                        // A failed rule counts as matching no one. As the first rule, or under
                        // AND, that empties the working set; under OR, after the first rule, the
                        // set is kept as it was.
                        if (count == 1 || ANDCondition)
                        {
                            user = new List<UsersInformation>();
                        }
                    }
                }
                // This runs even if every rule failed, so an empty set shows the no-data state.
                AddFilteredUserstoListview(user);
            }
            catch (Exception ex)
            {
                // Reached only when the rule loop itself cannot run, such as with a null rule
                // list, and then the list view is left untouched.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedUserAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Builds the list view rows, one per distinct e-mail address, keeping the first
        /// occurrence. The list and count are set together on the UI thread. An empty list clears
        /// them and shows the no-data label.
        /// </summary>
        void AddFilteredUserstoListview(List<UsersInformation> user)
        {
            try
            {
                if (user.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // lstviewCollection holds the addresses already added and is what removes
                    // duplicates. Its Contains is a linear scan for each user, so the work grows
                    // with the square of the user count.
                    List<string> lstviewCollection = new List<string>();
                    foreach (var member in user)
                    {
                        try
                        {
                            bool lstItem;
                            string DisplayName;
                            string EmailAddr;
                            string lstDistName;
                            string lstAlias;
                            string lstIdentity;
                            string lstAccountType;
                            string lstColor;
                            lstItem = false;
                            // If DisplayName, EmailAddress or DistingName is null, ToString
                            // throws, and that user is logged and skipped. Records built by
                            // GetUsersForAttributes come from DataRow ToString and are never null
                            // there.
                            DisplayName = member.DisplayName.ToString();
                            EmailAddr = member.EmailAddress.ToString();
                            lstDistName = member.DistingName.ToString();
                            lstAlias = "";
                            lstIdentity = "";
                            lstAccountType = "";
                            lstColor = "No";
                            if (!lstviewCollection.Contains(EmailAddr))
                            {
                                lstviewCollection.Add(EmailAddr);
                                // Each row is added inside a synchronous Dispatcher.Invoke, so
                                // this method can be called from a worker thread. The view
                                // receives the list only once, at the end.
                                this.Dispatcher.Invoke(() =>
                                {
                                    // Only name, address and distinguished name come from the
                                    // record, and the address also serves as the Tag. Alias,
                                    // identity and type are left empty, and MBColor is "No".
                                    Listviewcollection.Add(new ListviewCol()
                                    {
                                        Tag = EmailAddr.ToString(),
                                        MBItem = false,
                                        MBName = DisplayName.ToString(),
                                        MBEmailAddress = EmailAddr.ToString(),
                                        MBDistingName = lstDistName.ToString(),
                                        MBAlias = "",
                                        MBIdentity = "",
                                        MBType = "",
                                        MBColor = "No",
                                    });
                                });
                            }

                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        // The label shows the de-duplicated row count, not the number of records
                        // passed in.
                        lblrecipcount.Text = Listviewcollection.Count.ToString();
                        Selectedlvrecipients.ItemsSource = Listviewcollection;
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblrecipcount.Text = "0";
                        Selectedlvrecipients.ItemsSource = null;
                        lblNoDataFound.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredUserstoListview", ex.Message);
            }
        }

        /// <summary>
        /// Returns the two-letter ISO code of the first region whose English name equals Location
        /// exactly, with case. For example, "Germany" gives "DE". A name that matches no region
        /// returns an empty string.
        /// </summary>
        string GetCountryCode(string Location)
        {
            string temp = string.Empty;
            try
            {
                // Several specific cultures share one region, so the loop stops at the first match
                // instead of collecting them.
                var cultureList = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
                foreach (var culture in cultureList)
                {
                    try
                    {
                        // A culture whose LCID cannot build a RegionInfo throws here; that culture
                        // is logged and the search goes on with the next.
                        var region = new RegionInfo(culture.LCID);
                        if (region.EnglishName == Location)
                        {
                            temp = region.TwoLetterISORegionName;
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
            return temp;
        }
    }
}
