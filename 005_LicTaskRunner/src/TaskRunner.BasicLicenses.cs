/*
 * Runs a tenant's license-assignment rules one at a time over an in-memory list of users. For each
 * search rule it takes the whole user list and narrows it by one property and condition. Most
 * properties are matched against fields of UsersInformation. Dates are compared through day ranges
 * built from GetDateRange. Group membership is resolved through LoadUsersInGroup with the tenant's
 * stored credentials. Custom attributes are looked up in the class-level customAttColl collection.
 * The resulting list and the rule's guid go to PerformActions on the shared runspace, and each
 * rule's failure is logged without stopping the later rules.
 */
using LicenseManager;
using ManagerbyRules;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
using ZalvaVik;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using SPOnlineReporter;

namespace LicTaskRunner
{
    public partial class TaskRunner : Form
    {
        /// <summary>
        /// Each entry in searchAttCol is handled independently of the others, so rules are never
        /// combined into one AND filter. The tenant is read only by the "Group Name" rule, which
        /// uses its OnlineUserName to find a stored profile. The runspace is passed unchanged to
        /// LoadUsersInGroup and to PerformActions, so the caller must open it before this call and
        /// keep it open until the method returns.
        /// </summary>
        private void AssignBasicLicenses(XmlDetails tenant,List<SearchAttributeMapping> searchAttCol, List<LicenseItemMapping> licitemmap,List<UsersInformation> usercol,Runspace runspace)
        {
            // This outer handler catches failures that happen outside any single rule, for example
            // enumerating a null searchAttCol. Such a failure is logged, and no rule runs.
            try
            {

                // This list is declared once for the whole loop and is only reassigned by the
                // custom-attribute cases. A rule of another kind leaves whatever an earlier
                // custom-attribute rule put here, but no other case reads it.
                List<CustomAttributeInformation> selectedCustomAttColl = new List<CustomAttributeInformation>();


                // Rules run in list order, and PerformActions is called once per rule. A user who
                // matches two rules is therefore passed to PerformActions twice, once with each
                // guid.
                foreach(var searchAtt in searchAttCol)
                {
                    // The per-rule handler means an exception in one rule only skips that rule. An
                    // unparseable date or a null value is one example. The rule's PerformActions
                    // call is skipped with it, and the loop moves on to the next rule.
                    try
                    {
                    // Every rule starts again from the full user list, not from the result of the
                    // previous rule. The Where/ToList branches below build new lists and leave
                    // usercol itself untouched.
                    List<UsersInformation> filteredUsers = usercol;
                    // Property names are matched with exact, case-sensitive switch labels. A
                    // property that matches no label leaves filteredUsers as the full list, and
                    // that full list then reaches PerformActions.
                    switch (searchAtt.property)
                    {
                        // The value is compared with the literal "Yes". Any other value, including
                        // "yes", selects users whose Licensed field is exactly "No". A user whose
                        // Licensed holds some third value is kept by neither branch.
                        case "Is Licensed":
                            if (searchAtt.value.ToString() == "Yes")
                            {
                                filteredUsers = filteredUsers.Where(O => O.Licensed == "Yes").ToList();
                            }
                            else
                            {
                                filteredUsers = filteredUsers.Where(O => O.Licensed == "No").ToList();
                            }
                            break;
                        // This case filters usercol directly rather than filteredUsers. Both refer
                        // to the same full list at this point, so the result is the same.
                        case "Assigned License Name":
                            // Only the exact, case-sensitive text "is equal to" takes the positive
                            // branch. Every other condition string is treated as the negated form.
                            if (searchAtt.condition == "is equal to")
                            {
                                // A dash in the value marks a list of SKU identifiers rather than
                                // a single one. Lower-casing does not change whether a dash is
                                // present.
                                if (searchAtt.value.ToString().ToLower().Contains("-"))
                                {
                                    // For example, "SKU_A-SKU_B" splits into { "SKU_A", "SKU_B" }.
                                    // RemoveEmptyEntries drops the empty piece that a doubled or
                                    // trailing dash would leave.
                                    string[] splitLicense = searchAtt.value.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    // A user qualifies when at least one entry in
                                    // ServiceInformation has an AccountSKUId that is in the split
                                    // list. The comparison is exact and case-sensitive.
                                    filteredUsers = (from O in usercol
                                                     where O.ServiceInformation.Any(X => splitLicense.Contains(X.AccountSKUId))
                                                     from servicePlan in O.ServiceInformation
                                                     where splitLicense.Contains(servicePlan.AccountSKUId)
                                                     select O).ToList();
                                }
                                else
                                {
                                    // A single SKU must match AccountSKUId exactly. A user
                                    // qualifies if any one of their service entries carries that
                                    // SKU.
                                    filteredUsers = usercol.Where(O => O.ServiceInformation.Any(s => s.AccountSKUId == searchAtt.value.ToString())).ToList();
                                }
                            }
                            else
                            {
                                // This is the negated branch for both the listed form and the
                                // single form of the license value.
                                if (searchAtt.value.ToString().ToLower().Contains("-"))
                                {
                                    string[] splitLicense = searchAtt.value.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    filteredUsers = (from O in usercol
                                                     where O.ServiceInformation.Any(X => splitLicense.Contains(X.AccountSKUId))
                                                     from servicePlan in O.ServiceInformation
                                                     where !splitLicense.Contains(servicePlan.AccountSKUId)
                                                     select O).ToList();
                                }
                                else
                                {
                                    // This keeps every user with no service entry for the SKU. A
                                    // user whose ServiceInformation is empty has no entries to
                                    // match, so they are kept too.
                                    filteredUsers = usercol.Where(O => !O.ServiceInformation.Any(s => s.AccountSKUId == searchAtt.value.ToString())).ToList();
                                }
                            }
                            break;
                        // Text properties from here on use the C# string operators, which compare
                        // ordinally and case-sensitively. "Jane Doe" therefore does not equal
                        // "jane doe".
                        case "Display Name":
                            if (searchAtt.condition == "is equal to")
                            {
                                filteredUsers = filteredUsers.Where(O => O.DisplayName == searchAtt.value.ToString()).ToList();
                            }
                            else
                            {
                                // The "!=" form also keeps users whose DisplayName is null,
                                // because null differs from any non-null value.
                                filteredUsers = filteredUsers.Where(O => O.DisplayName != searchAtt.value.ToString()).ToList();
                            }

                            break;
                        // This follows the same pattern as Display Name, applied to FirstName,
                        // with the same case-sensitive comparison.
                        case "First Name":
                            if (searchAtt.condition == "is equal to")
                            {
                                filteredUsers = filteredUsers.Where(O => O.FirstName == searchAtt.value.ToString()).ToList();
                            }
                            else
                            {
                                // Users with a null FirstName pass this negated test.
                                filteredUsers = filteredUsers.Where(O => O.FirstName != searchAtt.value.ToString()).ToList();
                            }

                            break;
                        // This is the same equal or not-equal pattern, applied to LastName.
                        case "Last Name":
                            if (searchAtt.condition == "is equal to")
                            {
                                filteredUsers = filteredUsers.Where(O => O.LastName == searchAtt.value.ToString()).ToList();
                            }
                            else
                            {
                                filteredUsers = filteredUsers.Where(O => O.LastName != searchAtt.value.ToString()).ToList();
                            }
                            break;
                        // The address must match EmailAddress character for character, including
                        // letter case.
                        case "E-mail Address":
                            if (searchAtt.condition == "is equal to")
                            {
                                filteredUsers = filteredUsers.Where(O => O.EmailAddress == searchAtt.value.ToString()).ToList();
                            }
                            else
                            {
                                filteredUsers = filteredUsers.Where(O => O.EmailAddress != searchAtt.value.ToString()).ToList();
                            }
                            break;
                        // The department text is compared exactly. A trailing space in either the
                        // rule value or the user field stops a match.
                        case "Department":
                            if (searchAtt.condition == "is equal to")
                            {
                                filteredUsers = filteredUsers.Where(O => O.Department == searchAtt.value.ToString()).ToList();
                            }
                            else
                            {
                                filteredUsers = filteredUsers.Where(O => O.Department != searchAtt.value.ToString()).ToList();
                            }
                            break;
                        // This is the same equal or not-equal pattern, applied to Title.
                        case "Title":
                            if (searchAtt.condition == "is equal to")
                            {
                                filteredUsers = filteredUsers.Where(O => O.Title == searchAtt.value.ToString()).ToList();
                            }
                            else
                            {
                                filteredUsers = filteredUsers.Where(O => O.Title != searchAtt.value.ToString()).ToList();
                            }
                            break;
                        case "Usage Location":
                            // The rule stores a country name, but UsageLocation holds a code. The
                            // name is therefore converted once through GetCountryCodeByName before
                            // filtering, and every user is compared with that code.
                            string contryCode = GetCountryCodeByName(searchAtt.value.ToString());
                            if (searchAtt.condition == "is equal to")
                            {
                                // If GetCountryCodeByName returns a value that no user has, the
                                // equal branch yields an empty list. The negated branch then keeps
                                // every user.
                                filteredUsers = filteredUsers.Where(O => O.UsageLocation == contryCode).ToList();
                            }
                            else
                            {
                                filteredUsers = filteredUsers.Where(O => O.UsageLocation != contryCode).ToList();
                            }
                            break;
                        // Unlike Usage Location, Country is compared directly with the rule value,
                        // with no conversion.
                        case "Country":
                            if (searchAtt.condition == "is equal to")
                            {
                                filteredUsers = filteredUsers.Where(O => O.Country == searchAtt.value.ToString()).ToList();
                            }
                            else
                            {
                                filteredUsers = filteredUsers.Where(O => O.Country != searchAtt.value.ToString()).ToList();
                            }
                            break;
                        // This is the same equal or not-equal pattern, applied to State.
                        case "State":
                            if (searchAtt.condition == "is equal to")
                            {
                                filteredUsers = filteredUsers.Where(O => O.State == searchAtt.value.ToString()).ToList();
                            }
                            else
                            {
                                filteredUsers = filteredUsers.Where(O => O.State != searchAtt.value.ToString()).ToList();
                            }
                            break;
                        // A date rule becomes a window of time that the user's CreatedDate must
                        // fall in. The DateTime.Now defaults are always overwritten by whichever
                        // branch runs.
                        case "Created Date":
                            string createdDateRange = string.Empty;
                            DateTime startDateCreated = DateTime.Now;
                            DateTime endDateCreated = DateTime.Now;
                            // The words "yesterday" and "today" take the single-day path unless
                            // the condition is "is on or after" or "is on or before". The condition
                            // text is matched case-insensitively here, unlike the "is equal to"
                            // checks above.
                            if (((searchAtt.value.ToString().ToLower() == "yesterday" || searchAtt.value.ToString().ToLower() == "today") && !searchAtt.condition.ToString().ToLower().StartsWith("is on or")) || searchAtt.condition.ToString().ToLower() == "is on")
                            {
                                // The code expects GetDateRange to turn the rule value into text
                                // that parses under the current culture. "yesterday", "today" and
                                // picked dates all pass through it.
                                createdDateRange = GetDateRange(searchAtt.value.ToString());
                                startDateCreated = DateTime.Parse(createdDateRange, System.Globalization.CultureInfo.CurrentCulture);
                                // Adding 23 hours, 59 minutes and 59 seconds stretches a midnight
                                // start to the last whole second of the same day. A start of
                                // 00:00:00 therefore gives an end of 23:59:59, and times within
                                // that final second fall outside the window.
                                endDateCreated = startDateCreated.AddHours(23).AddMinutes(59).AddSeconds(59);
                                // Both ends of the window are inclusive. Each user's CreatedDate
                                // is parsed under the current culture, and a single value that
                                // cannot be parsed throws, which abandons this rule.
                                filteredUsers = filteredUsers.Where(O => Convert.ToDateTime(O.CreatedDate, System.Globalization.CultureInfo.CurrentCulture) >= startDateCreated && Convert.ToDateTime(O.CreatedDate, System.Globalization.CultureInfo.CurrentCulture) <= endDateCreated).ToList();
                            }
                            else if (searchAtt.condition.ToString().ToLower() == "is on or after")
                            {
                                createdDateRange = GetDateRange(searchAtt.value.ToString());
                                startDateCreated = DateTime.Parse(createdDateRange, System.Globalization.CultureInfo.CurrentCulture);

                                // There is no upper bound, so any CreatedDate from the start
                                // instant onward qualifies.
                                filteredUsers = filteredUsers.Where(O => Convert.ToDateTime(O.CreatedDate, System.Globalization.CultureInfo.CurrentCulture) >= startDateCreated).ToList();

                            }
                            else if (searchAtt.condition.ToString().ToLower() == "is on or before")
                            {
                                // GetDateRange is called the same way for this condition as for
                                // the single-day case. The code relies on it to supply the
                                // end-of-day time for a picked date.
                                createdDateRange = GetDateRange(searchAtt.value.ToString());
                                startDateCreated = DateTime.Parse(createdDateRange, System.Globalization.CultureInfo.CurrentCulture);
                                // This compares against the parsed instant itself. A picked date
                                // comes already at 23:59:59; "yesterday" and "today" give
                                // midnight, so the end of that day is added for them.
                                if (searchAtt.value.ToString().ToLower() == "yesterday" || searchAtt.value.ToString().ToLower() == "today")
                                {
                                    startDateCreated = startDateCreated.AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // The comparison is inclusive, so a CreatedDate equal to the
                                // computed instant still qualifies.
                                filteredUsers = filteredUsers.Where(O => Convert.ToDateTime(O.CreatedDate, System.Globalization.CultureInfo.CurrentCulture) <= startDateCreated).ToList();
                            }
                            else
                            {
                                // Every condition not handled above lands here, including
                                // conditions whose text is not recognised at all. GetDateRange's
                                // text is then read either as one day or as a span.
                                createdDateRange = GetDateRange(searchAtt.value.ToString());
                                // GetDateRange's result is treated as a span when it contains
                                // "to". The text before the first "to" becomes the start, and the
                                // text after it becomes the end.
                                if (createdDateRange.Contains("to"))
                                {
                                    // Only the first two pieces of the split are used. Any pieces
                                    // after those two are ignored.
                                    string[] splitDate = createdDateRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startDateCreated = Convert.ToDateTime(splitDate[0], System.Globalization.CultureInfo.CurrentCulture);
                                    // Only the end date is stretched to 23:59:59, so the span
                                    // covers every second from the start day's midnight through
                                    // the whole end day.
                                    endDateCreated = Convert.ToDateTime(splitDate[1], System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    // Without "to", the single date gives a one-day window, from
                                    // midnight to 23:59:59.
                                    startDateCreated = Convert.ToDateTime(createdDateRange, System.Globalization.CultureInfo.CurrentCulture);
                                    endDateCreated = Convert.ToDateTime(createdDateRange, System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // This is the same inclusive window test used by the single-day
                                // branch, applied to whichever window this branch built.
                                filteredUsers = filteredUsers.Where(O => Convert.ToDateTime(O.CreatedDate, System.Globalization.CultureInfo.CurrentCulture) >= startDateCreated && Convert.ToDateTime(O.CreatedDate, System.Globalization.CultureInfo.CurrentCulture) <= endDateCreated).ToList();

                            }
                            break;
                        // This mirrors the Created Date logic but tests LastPasswordChange. Here
                        // Convert.ToDateTime parses the rule text, where Created Date uses
                        // DateTime.Parse.
                        case "Last Password Change":
                            string lastPasswordChange = string.Empty;
                            DateTime startLastPassChanged = DateTime.Now;
                            DateTime endLastPassChanged = DateTime.Now;
                            // Branch selection is the same as in Created Date. "yesterday" or
                            // "today" without an "is on or ..." condition, or the condition "is
                            // on", gives a one-day window.
                            if (((searchAtt.value.ToString().ToLower() == "yesterday" || searchAtt.value.ToString().ToLower() == "today") && !searchAtt.condition.ToString().ToLower().StartsWith("is on or")) || searchAtt.condition.ToString().ToLower() == "is on")
                            {
                                lastPasswordChange = GetDateRange(searchAtt.value.ToString());
                                // The same text is parsed twice, once for each end of the window.
                                startLastPassChanged = Convert.ToDateTime(lastPasswordChange, System.Globalization.CultureInfo.CurrentCulture);
                                endLastPassChanged = Convert.ToDateTime(lastPasswordChange, System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                // A user is kept when LastPasswordChange falls between midnight
                                // and 23:59:59 of that day, with both ends inclusive.
                                filteredUsers = filteredUsers.Where(O => Convert.ToDateTime(O.LastPasswordChange, System.Globalization.CultureInfo.CurrentCulture) >= startLastPassChanged && Convert.ToDateTime(O.LastPasswordChange, System.Globalization.CultureInfo.CurrentCulture) <= endLastPassChanged).ToList();
                            }
                            else if (searchAtt.condition.ToString().ToLower() == "is on or after")
                            {
                                lastPasswordChange = GetDateRange(searchAtt.value.ToString());
                                startLastPassChanged = Convert.ToDateTime(lastPasswordChange, System.Globalization.CultureInfo.CurrentCulture);
                                // This keeps every user whose last password change is at or after
                                // the parsed start instant.
                                filteredUsers = filteredUsers.Where(O => Convert.ToDateTime(O.LastPasswordChange, System.Globalization.CultureInfo.CurrentCulture) >= startLastPassChanged).ToList();

                            }
                            else if (searchAtt.condition.ToString().ToLower() == "is on or before")
                            {
                                lastPasswordChange = GetDateRange(searchAtt.value.ToString());
                                startLastPassChanged = Convert.ToDateTime(lastPasswordChange, System.Globalization.CultureInfo.CurrentCulture);
                                // Relative words parse to midnight, so they are pushed to the end
                                // of their day here. Otherwise "is on or before today" would drop
                                // changes made earlier today.
                                if (searchAtt.value.ToString().ToLower() == "yesterday" || searchAtt.value.ToString().ToLower() == "today")
                                {
                                    startLastPassChanged = startLastPassChanged.AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // The user's LastPasswordChange must be at or before the adjusted
                                // instant.
                                filteredUsers = filteredUsers.Where(O => Convert.ToDateTime(O.LastPasswordChange, System.Globalization.CultureInfo.CurrentCulture) <= startLastPassChanged).ToList();
                            }
                            else
                            {
                                // This reuses createdDateRange, which is declared in the Created
                                // Date section. All switch sections share one scope, and the
                                // variable is assigned here before it is read.
                                createdDateRange = GetDateRange(searchAtt.value.ToString());
                                if (createdDateRange.Contains("to"))
                                {
                                    // As in Created Date, the first two pieces around "to" become
                                    // the start and the end.
                                    string[] splitDate = createdDateRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    startLastPassChanged = Convert.ToDateTime(splitDate[0], System.Globalization.CultureInfo.CurrentCulture);
                                    endLastPassChanged = Convert.ToDateTime(splitDate[1], System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    // A lone date again gives the window from midnight to 23:59:59
                                    // of that day.
                                    startLastPassChanged = Convert.ToDateTime(createdDateRange, System.Globalization.CultureInfo.CurrentCulture);
                                    endLastPassChanged = Convert.ToDateTime(createdDateRange, System.Globalization.CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // Both bounds are inclusive, and a LastPasswordChange value that
                                // cannot be parsed abandons the rule.
                                filteredUsers = filteredUsers.Where(O => Convert.ToDateTime(O.LastPasswordChange, System.Globalization.CultureInfo.CurrentCulture) >= startLastPassChanged && Convert.ToDateTime(O.LastPasswordChange, System.Globalization.CultureInfo.CurrentCulture) <= endLastPassChanged).ToList();

                            }
                            break;
                        // Group membership cannot be read from the user records, so it is looked
                        // up through the runspace. This needs the tenant's stored sign-in profile.
                        case "Group Name":
                            // If no profile exists for the tenant's OnlineUserName, nothing is
                            // filtered. The full list then goes to PerformActions.
                            if (ProfileManagerBase.IsProfileExist(tenant.OnlineUserName))
                            {
                                // The explicit cast throws if the stored credentials are not a
                                // NetworkCredential. The per-rule handler then logs the error and
                                // skips the rule.
                                NetworkCredential credential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(tenant.OnlineUserName);
                                if (searchAtt.condition == "is equal to")
                                {
                                    // The group name, the current list and true are passed to
                                    // LoadUsersInGroup for the "is equal to" condition. The
                                    // method's return value replaces filteredUsers.
                                    filteredUsers = LoadUsersInGroup(credential.Password, credential.UserName, searchAtt.value.ToString(), runspace, filteredUsers, true);
                                }
                                else
                                {
                                    // Any other condition passes false instead, with the same
                                    // password, user name, group name and list.
                                    filteredUsers = LoadUsersInGroup(credential.Password, credential.UserName, searchAtt.value.ToString(), runspace, filteredUsers, false);

                                }

                            }
                            break;
                        // Each custom-attribute case selects records from customAttColl by whether
                        // the rule value is a key in the record's customAttributeColl. Every one
                        // of the fifteen cases runs the same test, whatever number its label
                        // carries.
                        case "Custom Attribute 1":
                            if (searchAtt.condition == "is equal to")
                            {
                                // This keeps records whose dictionary has a key equal to the rule
                                // value.
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                // This keeps records that lack that key, including records with an
                                // empty dictionary.
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            // Users are linked to the selected records through email. A user
                            // counts as matching when EmailAddress equals the record's
                            // SmtpAddress.
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                // ToArray evaluates the match before AddRange runs, so the list
                                // being appended to is not enumerated while it changes.
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                // A record that matches two users adds both of them. A record that
                                // matches no user adds nothing.
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same key test and email match as Custom Attribute 1.
                        case "Custom Attribute 2":
                            if (searchAtt.condition == "is equal to")
                            {
                                // The positive branch keeps records that have the key.
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                // The negated branch keeps records without the key.
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                // Email matching is ordinal and case-sensitive, so an address that
                                // differs only in case finds no user.
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same logic as the other custom-attribute cases.
                        case "Custom Attribute 3":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            // Each selected record contributes every user whose EmailAddress
                            // equals its SmtpAddress.
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same key test and email join as above.
                        case "Custom Attribute 4":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            // selectedCustomAttColl.ToList() takes a copy before the loop starts.
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same logic as Custom Attribute 1.
                        case "Custom Attribute 5":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                // Users are again found by exact EmailAddress equality with
                                // SmtpAddress.
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same key test and email join.
                        case "Custom Attribute 6":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // The key test is again against the rule value alone.
                        case "Custom Attribute 7":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same logic as the earlier custom-attribute cases.
                        case "Custom Attribute 8":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same key test and email join as above.
                        case "Custom Attribute 9":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same logic as Custom Attribute 1.
                        case "Custom Attribute 10":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same key test and email join.
                        case "Custom Attribute 11":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same logic as Custom Attribute 1.
                        case "Custom Attribute 12":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same key test and email join.
                        case "Custom Attribute 13":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This has the same logic as the earlier custom-attribute cases.
                        case "Custom Attribute 14":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;
                        // This is the last custom-attribute case and applies the same key test and
                        // email join.
                        case "Custom Attribute 15":
                            if (searchAtt.condition == "is equal to")
                            {
                                selectedCustomAttColl = customAttColl.Where(O => O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            else
                            {
                                selectedCustomAttColl = customAttColl.Where(O => !O.customAttributeColl.ContainsKey(searchAtt.value.ToString())).ToList();
                            }
                            foreach (var customInfo in selectedCustomAttColl.ToList())
                            {
                                var customColl = usercol.Where(O => O.EmailAddress == customInfo.SmtpAddress).ToArray();
                                filteredUsers.AddRange(customColl);
                            }
                            break;

                    }
                    // This runs only if the rule's filtering finished without an exception. The
                    // list may be empty, the full list, or a filtered subset, and it is passed as
                    // it stands together with this rule's guid.
                    PerformActions(runspace, filteredUsers, searchAtt.guid);
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, so the stack trace and the guid of
                        // the rule that failed are not recorded. The loop then continues with the
                        // next rule.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("lictaskrunner_taskrunner", "AssignBasicLicenses", ex.Message);
                    }

                }


            }
            catch (Exception ex)
            {
                // This records failures outside the per-rule handler under the same log source and
                // method name.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("lictaskrunner_taskrunner", "AssignBasicLicenses", ex.Message);
            }
        }
    }
}
