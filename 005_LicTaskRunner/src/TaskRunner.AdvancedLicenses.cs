/*
 * Filters a list of user records through an ordered series of search rules and hands the surviving
 * users to PerformActions together with a remote PowerShell runspace. Each rule compares one
 * property with a value: licence state, licence SKU, name and contact fields, location, created or
 * password-change date, group membership, or one of fifteen custom attributes. The rule's matches
 * are collected into a fresh list. The first rule's list becomes the running set, and later lists
 * are intersected with it on ObjectId when the XML details' SearchRule is "and", or unioned with
 * it otherwise. A rule that throws is logged and skipped, leaving the running set unchanged, and
 * the loop goes on to the next rule. Group rules look up membership through LoadUsersInGroup with
 * stored credentials, and custom-attribute rules go through customAttColl and map back to users by
 * e-mail address.
 */
using LicenseManager;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Remoting.Messaging;
using ManagerbyRules;
using ZalvaVik;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Data.Common;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;
using SPOnlineReporter;
using System.Dynamic;
using System.Security.Principal;
using Microsoft.CSharp.RuntimeBinder;
using System.Xml.Serialization;
using Microsoft.VisualBasic.Devices;
namespace LicTaskRunner
{
    public partial class TaskRunner : Form
    {  
    //--------------------------Remote PowerShell Operations Methods-----------------------
        private void AssignAdvancedLicenses(LicenseManager.XmlDetails xmlDET, List<SearchAttributeMapping> searchAttColl, List<LicenseItemMapping> licenseColl, List<UsersInformation> listUsers, Runspace remoteRunspace)
        {
            // Anything that escapes the per-rule handler, including a null rule collection or a
            // failure inside PerformActions, is caught here and written to the error log instead
            // of propagating to the caller.
            try
            {
                // The running result starts as the full input list. With no rules at all, every
                // user reaches PerformActions. If the first rule throws, this full list stays as
                // the base that later rules are combined with, because the counter has already
                // moved past one.
                List<UsersInformation> userData = listUsers;
                // Holds only the current rule's matches. It is replaced at the start of every
                // iteration, so nothing from one rule leaks into the next.
                List<UsersInformation> dataCol = new List<UsersInformation>();
                // Receives the customAttColl records that satisfy a custom-attribute rule. Those
                // records are then mapped back to users by SMTP address.
                List<CustomAttributeInformation> customData = new List<CustomAttributeInformation>();
                // Takes the guid of each rule as it is reached. After the loop it holds the guid
                // of the last rule processed, or an empty string when there were no rules.
                string guid = string.Empty;
                // Counts the rules reached so far. Only a count of one is treated specially, which
                // marks the rule whose matches replace the running set instead of being combined
                // with it.
                int currentSearchAttribute = 0;
    
                // Rules are applied in collection order. With "and" the order mainly affects the
                // ordering of the result, while each rule always filters the complete input list
                // rather than the running set.
                foreach (var item in searchAttColl)
                {
                    // The LINQ queries below capture this rule. Each query is materialised with
                    // ToList inside the same iteration, so the capture always sees the current
                    // rule.
                    SearchAttributeMapping searchAtt = item;

                    // Exceptions from one rule, such as a date that cannot be parsed or a null
                    // collection in a user record, are caught here so the remaining rules still
                    // run.
                    try
                    {
                        // Incremented before the switch, so a rule that then throws still counts.
                        // The next successful rule is therefore combined with the running set
                        // rather than replacing it.
                        currentSearchAttribute = currentSearchAttribute + 1;
                        // Resetting here means a property name with no matching case yields an
                        // empty match list. Under "and" that empties the result; under "or" it
                        // adds nothing.
                        dataCol = new List<UsersInformation>();
                        guid = searchAtt.guid;
                        // These locals are declared outside the switch so that several case
                        // sections can assign them. Each section sets what it uses before reading
                        // it.
                        string countryCode;
                        DateTime startDate, endDate, startDatePass, endDatePass;
                        // Property names are compared exactly and case-sensitively, so any
                        // spelling other than the labels below falls through with no matches.
                        switch (searchAtt.property)
                        {
                            // The rule's condition is not consulted here. Only the value decides
                            // between licensed and unlicensed users.
                            case "Is Licensed":
                                // Only the exact text "Yes" selects licensed users. Any other
                                // value, including "yes" in lower case, selects every user whose
                                // Licensed field is not exactly "Yes".
                                if (searchAtt.value.ToString() == "Yes")
                                {
                                    // Cast over a List of UsersInformation only re-types the
                                    // elements; the Where filter does the real selection.
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.Licensed == "Yes").ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.Licensed != "Yes").ToList();
                                }
                                break;
                            case "Assigned License Name":
                                // Throughout this switch, any condition other than exactly "is
                                // equal to" is treated as the negated comparison. That includes a
                                // condition spelled in a different case.
                                if (searchAtt.condition == "is equal to")
                                {
                                    // A value containing a hyphen is compared part by part instead
                                    // of as a whole string. Lower-casing before the check does not
                                    // change whether a hyphen is present.
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        // Splitting drops empty pieces, so "a--b" and "a-b" both
                                        // give ["a","b"]. Adjacent or leading hyphens therefore do
                                        // not affect the match.
                                        string[] splitLicense = searchAtt.value.Split(new[]
                                        {
                                        '-'
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                        // Users are first narrowed to those with at least one
                                        // hyphenated SKU. Each user is then paired with each of
                                        // their service entries, and a pair is kept when the
                                        // entry's parts equal the value's parts
                                        // case-insensitively, in order and in count. For example,
                                        // "A-B" matches "a-b" but not "A-B-C". The user is emitted
                                        // once per matching entry.
                                        dataCol = listUsers.Cast<UsersInformation>().Where(a => a.ServiceInformation.Any(l => l.AccountSKUId.Contains('-'))).SelectMany(a => a.ServiceInformation, (dtcol, lname) => new
                                        {
                                            dtcol,
                                            lname
                                        }).Where(t => t.lname.AccountSKUId.ToString().ToLower().Contains('-') && t.lname.AccountSKUId.Split(new[]
                                        {
                                        '-'
                                    }, StringSplitOptions.RemoveEmptyEntries).SequenceEqual(splitLicense, StringComparer.InvariantCultureIgnoreCase)).Select(t => t.dtcol).ToList();
                                    }
                                    else
                                    {
                                        // Without a hyphen, the whole AccountSKUId is compared
                                        // with the value ignoring case. A user qualifies if any
                                        // one of their entries matches.
                                        dataCol = listUsers.Cast<UsersInformation>().Where(t => t.ServiceInformation.Any(l => string.Equals(l.AccountSKUId, searchAtt.value, StringComparison.InvariantCultureIgnoreCase))).ToList();
                                    }
                                }
                                else
                                {
                                    // This is the negated form of the same two-way split: values
                                    // with a hyphen are compared part by part, all others as whole
                                    // strings.
                                    if (searchAtt.value.ToString().ToLower().Contains('-'))
                                    {
                                        string[] splitLicense = searchAtt.value.Split(new[]
                                        {
                                        '-'
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                        // The negation applies per entry, not per user. A user is
                                        // emitted once for every hyphenated entry that differs
                                        // from the value, so someone holding both a matching and a
                                        // non-matching hyphenated SKU is still returned. Users
                                        // with no hyphenated SKU are never returned by this
                                        // branch.
                                        dataCol = listUsers.Cast<UsersInformation>().Where(a => a.ServiceInformation.Any(l => l.AccountSKUId.Contains('-'))).SelectMany(a => a.ServiceInformation, (dtcol, lname) => new
                                        {
                                            dtcol,
                                            lname
                                        }).Where(t => t.lname.AccountSKUId.ToString().ToLower().Contains('-') && !t.lname.AccountSKUId.Split(new[]
                                        {
                                        '-'
                                    }, StringSplitOptions.RemoveEmptyEntries).SequenceEqual(splitLicense, StringComparer.InvariantCultureIgnoreCase)).Select(t => t.dtcol).ToList();
                                    }
                                    else
                                    {
                                        // Unlike the hyphen branch, this keeps a user only when
                                        // none of their entries equals the value. It also includes
                                        // users with no service entries at all.
                                        dataCol = listUsers.Cast<UsersInformation>().Where(t => !t.ServiceInformation.Any(l => string.Equals(l.AccountSKUId, searchAtt.value, StringComparison.InvariantCultureIgnoreCase))).ToList();
                                    }
                                }
                                break;
                            // The static string.Equals treats two nulls as equal and null against
                            // text as unequal. Under the negated condition, users with no display
                            // name are therefore included.
                            case "Display Name":
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.DisplayName, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.DisplayName, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            // Follows the display-name pattern against FirstName: a
                            // case-insensitive whole-string match, or its negation.
                            case "First Name":
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.FirstName, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.FirstName, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            // Follows the same pattern against LastName. Partial text does not
                            // match, because only full equality is tested.
                            case "Last Name":
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.LastName, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.LastName, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            // The e-mail comparison ignores case only. Surrounding spaces or
                            // alternate addresses still make the strings unequal.
                            case "E-mail Address":
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.EmailAddress, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            // Department is compared in the same way as the name fields, with the
                            // same null handling under negation.
                            case "Department":
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.Department, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.Department, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            // Title is compared in the same way. Leaving the value empty matches
                            // only titles that are empty, not null ones.
                            case "Title":
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.Title, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.Title, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            case "Usage Location":
                                // The rule's value is passed through GetCountryCodeByName, and
                                // users' UsageLocation is compared with that result rather than
                                // with the raw value. If the lookup returns null, equality matches
                                // only users whose UsageLocation is also null.
                                countryCode = GetCountryCodeByName(searchAtt.value.ToString());
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.UsageLocation, countryCode, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.UsageLocation, countryCode, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            // Unlike Usage Location, Country is compared directly with the rule's
                            // value, with no name-to-code translation.
                            case "Country":
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.Country, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.Country, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            // State is compared directly with the rule's value, ignoring case,
                            // just like Country.
                            case "State":
                                if (searchAtt.condition == "is equal to")
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.State, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => !string.Equals(t.State, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                break;
                            case "Created Date":
                                // Holds the date text produced by GetDateRange for the rule's
                                // value. Every branch parses it with the current culture, so the
                                // text must be in that culture's format.
                                var str = string.Empty;
                                // These initial values only satisfy definite assignment. Every
                                // branch that reads a bound assigns it first.
                                startDate = DateTime.Now;
                                endDate = DateTime.Now;
                                // "today", "yesterday" (unless the condition is "is on or after"
                                // or "is on or before") and "is on" cover one whole day. The end
                                // bound is the start plus 23:59:59, so a start of 00:00:00 gives
                                // an end of 23:59:59 on the same day. Times within the final
                                // second after that bound fall outside.
                                if (((searchAtt.value.ToString().ToLower() == "yesterday" || searchAtt.value.ToString().ToLower() == "today") && !searchAtt.condition.ToString().ToLower().StartsWith("is on or")) || searchAtt.condition.ToString().ToLower() == "is on")
                                {
                                    // A parse failure on the next line throws a FormatException,
                                    // which the per-rule handler logs; that rule then contributes
                                    // nothing.
                                    str = GetDateRange(searchAtt.value.ToString());
                                    startDate = DateTime.Parse(str, CultureInfo.CurrentCulture);
                                    endDate = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    // Both bounds are inclusive, so a creation time of exactly
                                    // 23:59:59 on the chosen day is included.
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.CreatedDate >= startDate && t.CreatedDate <= endDate).ToList();
                                }
                                else if (searchAtt.condition.ToString().ToLower() == "is on or after")
                                {
                                    // This gives a lower bound only, not extended. When the value
                                    // names a day at midnight, the whole of that day and
                                    // everything after it qualify.
                                    str = GetDateRange(searchAtt.value.ToString());
                                    startDate = DateTime.Parse(str, CultureInfo.CurrentCulture);
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.CreatedDate >= startDate).ToList();
                                }
                                else if (searchAtt.condition.ToString().ToLower() == "is on or before")
                                {
                                    str = GetDateRange(searchAtt.value.ToString());
                                    startDate = DateTime.Parse(str, CultureInfo.CurrentCulture);
                                    // The parsed start is the upper bound. A picked date comes
                                    // already at 23:59:59; "yesterday" and "today" give midnight,
                                    // so 23:59:59 is added to take in that whole day.
                                    if (searchAtt.value.ToString().ToLower() == "yesterday" || searchAtt.value.ToString().ToLower() == "today")
                                    {
                                        startDate = startDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    // The bound is inclusive. A user created exactly at the
                                    // computed bound is included.
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.CreatedDate <= startDate).ToList();
                                }
                                else
                                {
                                    // Reached for any other condition. GetDateRange may return a
                                    // single date or two dates joined by "to", and the branch
                                    // below handles both.
                                    str = GetDateRange(searchAtt.value.ToString());
                                    if (str.Contains("to"))
                                    {
                                        // Splitting on "to" gives the start text in the first
                                        // piece and the end text in the second. Only these two
                                        // pieces are read.
                                        var strArr = str.Split(new[]
                                        {
                                        "to"
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                        // Convert.ToDateTime with a culture parses like
                                        // DateTime.Parse, except that null text yields
                                        // DateTime.MinValue instead of throwing.
                                        startDate = Convert.ToDateTime(strArr[0], CultureInfo.CurrentCulture);
                                        // The end date is pushed to 23:59:59 so that the whole
                                        // final day of the range is inside.
                                        endDate = Convert.ToDateTime(strArr[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    else
                                    {
                                        // A single date becomes a one-day window, from the parsed
                                        // time to 23:59:59 later the same day.
                                        startDate = Convert.ToDateTime(str, CultureInfo.CurrentCulture);
                                        endDate = Convert.ToDateTime(str, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    // Both ends are inclusive, the same as the single-day case
                                    // above.
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.CreatedDate >= startDate && t.CreatedDate <= endDate).ToList();
                                }
                                break;
                            // Mirrors the Created Date logic branch for branch, but tests
                            // LastPasswordChange and uses its own pair of bounds.
                            case "Last Password Change":
                                // Holds the GetDateRange text for the first three branches. The
                                // last branch uses str instead.
                                var prevVal = string.Empty;
                                startDatePass = DateTime.Now;
                                endDatePass = DateTime.Now;
                                if (((searchAtt.value.ToString().ToLower() == "yesterday" || searchAtt.value.ToString().ToLower() == "today") && !searchAtt.condition.ToString().ToLower().StartsWith("is on or")) || searchAtt.condition.ToString().ToLower() == "is on")
                                {
                                    prevVal = GetDateRange(searchAtt.value.ToString());
                                    startDatePass = Convert.ToDateTime(prevVal, CultureInfo.CurrentCulture);
                                    endDatePass = Convert.ToDateTime(prevVal, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                    // Inclusive on both ends, so the window covers the whole day
                                    // from midnight through 23:59:59.
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.LastPasswordChange >= startDatePass && t.LastPasswordChange <= endDatePass).ToList();
                                }
                                else if (searchAtt.condition.ToString().ToLower() == "is on or after")
                                {
                                    prevVal = GetDateRange(searchAtt.value.ToString());
                                    startDatePass = Convert.ToDateTime(prevVal, CultureInfo.CurrentCulture);
                                    // Lower bound only; every password change at or after the
                                    // parsed time qualifies.
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.LastPasswordChange >= startDatePass).ToList();
                                }
                                else if (searchAtt.condition.ToString().ToLower() == "is on or before")
                                {
                                    prevVal = GetDateRange(searchAtt.value.ToString());
                                    startDatePass = Convert.ToDateTime(prevVal, CultureInfo.CurrentCulture);
                                    // As with creation date, "is on or before" "yesterday" or
                                    // "today" takes in the end of that day.
                                    if (searchAtt.value.ToString().ToLower() == "yesterday" || searchAtt.value.ToString().ToLower() == "today")
                                    {
                                        startDatePass = startDatePass.AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    // Inclusive upper bound; passwords changed at any earlier time
                                    // also match.
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.LastPasswordChange <= startDatePass).ToList();
                                }
                                else
                                {
                                    // str was declared in the Created Date section. Switch
                                    // sections share one scope, so it is visible here and is
                                    // assigned before use.
                                    str = GetDateRange(searchAtt.value.ToString());
                                    if (str.Contains("to"))
                                    {
                                        var strArr = str.Split(new[]
                                        {
                                        "to"
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                        startDatePass = Convert.ToDateTime(strArr[0], CultureInfo.CurrentCulture);
                                        // As with creation dates, the end of a range is moved to
                                        // the last second of its day.
                                        endDatePass = Convert.ToDateTime(strArr[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    else
                                    {
                                        startDatePass = Convert.ToDateTime(str, CultureInfo.CurrentCulture);
                                        // A single date becomes a window from the parsed time to
                                        // 23:59:59 later that day.
                                        endDatePass = Convert.ToDateTime(str, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                    }
                                    // Both bounds are inclusive. A user whose LastPasswordChange
                                    // is exactly the start or the end is included.
                                    dataCol = listUsers.Cast<UsersInformation>().Where(t => t.LastPasswordChange >= startDatePass && t.LastPasswordChange <= endDatePass).ToList();
                                }
                                break;
                            case "Group Name":
                                // Group rules run only when a stored profile exists for the
                                // tenant's online user name. Without one, dataCol stays empty for
                                // this rule.
                                if (ProfileManagerBase.IsProfileExist(xmlDET.OnlineUserName))
                                {
                                    // The stored credential is cast to NetworkCredential, and its
                                    // user name and password are passed on for the group lookup
                                    // over the remote runspace.
                                    NetworkCredential cred = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(xmlDET.OnlineUserName);
                                    if (searchAtt.condition == "is equal to")
                                    {
                                        // LoadUsersInGroup receives the full user list and returns
                                        // this rule's match list directly. No filtering happens
                                        // here.
                                        dataCol = LoadUsersInGroup(cred.Password, cred.UserName, searchAtt.value.ToString(), remoteRunspace, listUsers, true);
                                    }
                                    else
                                    {
                                        // The same lookup with the flag set to false is used for
                                        // every condition other than "is equal to".
                                        dataCol = LoadUsersInGroup(cred.Password, cred.UserName, searchAtt.value.ToString(), remoteRunspace, listUsers, false);
                                    }
                                }
                                break;
                            // Custom-attribute rules filter customAttColl, not the users. Records
                            // whose first attribute matches, or does not match under negation, are
                            // collected first, and users are found afterwards through their
                            // addresses.
                            case "Custom Attribute 1":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes1, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes1, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                // Each selected record is joined to users whose EmailAddress
                                // equals its SmtpAddress, ignoring case. A user is added once per
                                // matching record. Users with no record in customAttColl never
                                // match, even under the negated condition.
                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    // AddRange appends to the empty list created at the top of
                                    // this iteration, so only this rule's matches accumulate.
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same two-step lookup using CustomAttributes2.
                            case "Custom Attribute 2":
                                if (searchAtt.condition == "is equal to")
                                {
                                    // A record with a null CustomAttributes2 matches only a null
                                    // value, following static string.Equals.
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes2, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes2, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes3, mapped back to users by SMTP
                            // address.
                            case "Custom Attribute 3":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes3, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes3, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes4.
                            case "Custom Attribute 4":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes4, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes4, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes5.
                            case "Custom Attribute 5":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes5, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes5, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes6.
                            case "Custom Attribute 6":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes6, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes6, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes7.
                            case "Custom Attribute 7":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes7, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes7, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes8.
                            case "Custom Attribute 8":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes8, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes8, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes9.
                            case "Custom Attribute 9":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes9, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes9, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes10. The label is matched as a
                            // whole, so "Custom Attribute 1" never captures it.
                            case "Custom Attribute 10":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes10, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes10, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes11.
                            case "Custom Attribute 11":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes11, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes11, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes12.
                            case "Custom Attribute 12":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes12, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes12, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }

                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes13.
                            case "Custom Attribute 13":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes13, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes13, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes14.
                            case "Custom Attribute 14":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes14, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes14, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                            // Same lookup using CustomAttributes15, the last attribute handled.
                            // Any higher number falls through with an empty result.
                            case "Custom Attribute 15":
                                if (searchAtt.condition == "is equal to")
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => string.Equals(c.CustomAttributes15, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                else
                                {
                                    customData = customAttColl.Cast<CustomAttributeInformation>().Where(c => !string.Equals(c.CustomAttributes15, searchAtt.value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                }
                                foreach (var customInfo in customData.ToList())
                                {
                                    var dataset = listUsers.Cast<UsersInformation>().Where(t => string.Equals(t.EmailAddress, customInfo.SmtpAddress, StringComparison.InvariantCultureIgnoreCase));
                                    dataCol.AddRange(dataset.ToArray());
                                }
                                break;
                        }

                        // The first rule reached replaces the running set outright. Each later
                        // rule's matches are merged into it according to SearchRule.
                        if (currentSearchAttribute > 1)
                        {
                            // Only the exact lower-case text "and" selects intersection. Any other
                            // value, including "And", produces a union.
                            if (xmlDET.SearchRule == "and")
                            {
                                // An inner join on ObjectId, with the keys boxed as objects and
                                // compared by their Equals. It keeps userData's elements in their
                                // order. For example, [A,B] joined with [B,C] gives [B], and B
                                // appears once per matching entry in dataCol.
                                userData = userData.Join(dataCol, t => (object)t.ObjectId, lname => (object)lname.ObjectId, (first, second) => first).ToList();
                            }
                            else
                                userData = userData.Union(dataCol).ToList();
                        }
                        else
                            userData = dataCol;
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged. userData keeps whatever it held
                        // before this rule, and the loop moves on to the next rule.
                        ActiveErrorLogWriter.WriteToLog("lictaskrunner_taskrunner", "AssignAdvancedLicenses", ex.Message);
                    }
                }
                // Runs once, after every rule has been applied, with the combined user set and the
                // guid of the last rule reached.
                PerformActions(remoteRunspace, userData, guid);
            }
            catch (Exception ex)
            {
                // Failures from PerformActions or from the loop setup end up here, under the same
                // log source and method name as per-rule errors.
                ActiveErrorLogWriter.WriteToLog("lictaskrunner_taskrunner", "AssignAdvancedLicenses", ex.Message);
            }
        }
    }
}
