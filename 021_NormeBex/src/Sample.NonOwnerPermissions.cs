/*
 * Collects who, besides the owner, holds full access, send-as or send-on-behalf rights on the
 * mailboxes returned for a user, and builds an EWS search filter for mail in a date window sent by
 * a given sender or the admin. The permission scan runs PowerShell queries over one runspace,
 * visiting each mailbox's full access, send-as and send-on-behalf rights in that order. Each
 * trustee is resolved to a user or a group, and the results go into one list with no repeated SMTP
 * address. The runspace comes either from a fresh credential login or from an MFA connection
 * cached in Valuestore.RegularRunspace. Only the fresh one is closed afterwards. The filter
 * builder reads the date option and value from Valuestore and combines an optional received-date
 * window with a sender match.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Pelvera.Office.Application.Logging;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Builds a single list shared by all three permission kinds and every mailbox, so an
        /// address added by an earlier check or mailbox blocks the same address later.
        /// adminAddress, adminPassword and langResource are only passed on to ConnecttoServerPS.
        /// Exceptions from the body are logged by the outer catch, and the entries gathered up to
        /// that point are still returned.
        /// </summary>
        private List<NonOwnerPermissionsCollection> GetNonOwnerPermissions(string UserPrincipalName, string userSmtpAddress, string adminAddress, string adminPassword, Dictionary<Int16, string[]> langResource)
        {
            // Starts as null so the finally block can tell how far setup got; closing a null
            // runspace there throws, and that exception is logged.
            Runspace runspace = null;
            List<NonOwnerPermissionsCollection> nonOwnerPermissions = new List<NonOwnerPermissionsCollection>();

            try
            {
                WSManConnectionInfo connectionInfo = null;

                // Without MFA, each call opens its own runspace from the MailboxCategory
                // credentials and URL, with a null connectionInfo. The finally block closes and
                // disposes it.
                if (!Valuestore.UseMFA)
                {
                    Common.OpenRunspace(MailboxCategory.UserName, MailboxCategory.Password, MailboxCategory.Url, out runspace, connectionInfo, "");

                    // The runspace is opened here only if it comes back in the Closed state; any
                    // other state is used as it is.
                    if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        runspace.Open();
                }
                else
                {
                    String strPassword = String.Empty;

                    // With MFA, one runspace is kept in Valuestore.RegularRunspace and reused
                    // across calls. A new MFA connection is made only when none is cached yet or
                    // the cached one is Closed, and the new runspace replaces the cached one.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref strPassword, out runspace, "");
                        Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        runspace = Valuestore.RegularRunspace;
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref strPassword, out runspace, "");
                            Valuestore.RegularRunspace = runspace;
                        }
                    }
                }

                try
                {
                    // Formats the current time in invariant culture and hands it to
                    // ConvertValueToDbType without using the return value; the empty catch keeps
                    // any failure here from stopping the scan.
                    var time = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    ConvertValueToDbType(time, "System.DateTime");
                }
                catch { }

                // Query code 1 with the user's principal name gives the mailbox objects. Each
                // object's ToString form is the identity for the per-mailbox queries below, and
                // its GrantSendOnBehalfTo property is read after the send-as block.
                foreach (PSObject psObject in ConnecttoServerPS(adminAddress, adminPassword, 1, UserPrincipalName, "", runspace, langResource))
                {
                    // Query code 3 is run for full access entries on this mailbox; a null or empty
                    // result skips the whole full access block.
                    Collection<PSObject> fullAccessPermissions = ConnecttoServerPS(adminAddress, adminPassword, 3, psObject.ToString(), "", runspace, langResource, true);

                    if (fullAccessPermissions != null && fullAccessPermissions.Count > 0)
                    {
                        foreach (PSObject psObject2 in fullAccessPermissions)
                        {
                            // Reads properties by name and calls ToString on their values, so an
                            // entry lacking IsInherited or User throws out to the outer catch and
                            // ends the scan.
                            string isInherited = ((psObject2.Properties["IsInherited"].Value).ToString());
                            string user = ((psObject2.Properties["User"].Value).ToString());

                            // Only explicit grants count: inherited entries and the mailbox's own
                            // SELF principal are skipped, both compared case-insensitively.
                            if (string.Equals(isInherited, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", user, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // results starts empty, so if Invoke throws, the count stays 0 and
                                // nothing is added for this trustee. queryResult records which
                                // lookup produced the rows.
                                Collection<PSObject> results = new Collection<PSObject>();
                                string queryResult = "USER";
                                Pipeline pipeline = null;
                                Command command = new Command("Get-User");
                                command.Parameters.Add("Identity", user);
                                pipeline = runspace.CreatePipeline();
                                pipeline.Commands.Add(command);

                                try
                                {
                                    results = pipeline.Invoke();

                                    // When Get-User finds nothing, the trustee is treated as a
                                    // distribution group and expanded to its members. queryResult
                                    // is set to GROUP before the call, so it stays GROUP even if
                                    // that call throws.
                                    if (results.Count == 0)
                                    {
                                        queryResult = "GROUP";
                                        Command command1 = new Command("Get-DistributionGroupMember");
                                        command1.Parameters.Add("Identity", user);
                                        Pipeline pipeline1 = runspace.CreatePipeline();
                                        pipeline1.Commands.Add(command1);
                                        results = pipeline1.Invoke();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - FullAccess", ex.Message);
                                }


                                if (results.Count > 0)
                                {
                                    foreach (PSObject resultItem in results)
                                    {
                                        string DisplayName = ((resultItem.Properties["DisplayName"].Value).ToString());

                                        // A row is skipped when its DisplayName equals the queried
                                        // principal name, ignoring case.
                                        if (!string.Equals(UserPrincipalName, DisplayName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            NonOwnerPermissionsCollection nonColl = new NonOwnerPermissionsCollection();
                                            nonColl.DisplayName = ((resultItem.Properties["DisplayName"].Value).ToString());

                                            // For a user row, the address is the permission
                                            // entry's User value exactly as returned. For group
                                            // rows, it is each member's PrimarySmtpAddress, so a
                                            // group with three members can add three entries.
                                            if (queryResult.ToLower() == "user")
                                            {
                                                nonColl.SmtpAddress = ((psObject2.Properties["User"].Value).ToString());
                                            }
                                            else
                                            {
                                                nonColl.SmtpAddress = ((resultItem.Properties["PrimarySmtpAddress"].Value).ToString());
                                            }

                                            // Duplicates are found by ordinal, case-sensitive
                                            // equality on SmtpAddress, so addresses differing only
                                            // in case are both kept. When an address repeats, the
                                            // first entry added keeps its DisplayName.
                                            if (((nonOwnerPermissions.Cast<NonOwnerPermissionsCollection>().Where(x => x.SmtpAddress == nonColl.SmtpAddress).ToList()).Count) == 0)
                                            {
                                                nonOwnerPermissions.Add(nonColl);

                                                try
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", String.Format("Full access permissions smtp: {0}", nonColl.SmtpAddress));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - FullAccess", ex.Message);
                                                }
                                            }
                                        }
                                    }

                                    try
                                    {
                                        // The first count is only this trustee's lookup rows. The
                                        // second is the running total across all mailboxes and
                                        // permission kinds checked so far.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", string.Format("Full access permissions found count: {0}", results.Count));
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", string.Format("unique Full access permissions found count: {0}", nonOwnerPermissions.Count));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - FullAccess", ex.Message);
                                    }
                                }
                            }
                        }
                    }

                    // Query code 20 gives the send-as entries for the same mailbox identity. They
                    // follow the same filter, lookup and dedupe steps as full access, but read the
                    // Trustee property instead of User.
                    Collection<PSObject> sendAsPermissions = ConnecttoServerPS(adminAddress, adminPassword, 20, psObject.ToString(), "", runspace, langResource, true);

                    if (sendAsPermissions != null && sendAsPermissions.Count > 0)
                    {
                        foreach (PSObject psObject3 in sendAsPermissions)
                        {
                            string isInherited = ((psObject3.Properties["IsInherited"].Value).ToString());
                            string trustee = ((psObject3.Properties["Trustee"].Value).ToString());

                            if (string.Equals(isInherited, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", trustee, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Collection<PSObject> results = new Collection<PSObject>();
                                string queryResult = "USER";
                                Pipeline pipeline = null;
                                Command command = new Command("Get-User");
                                command.Parameters.Add("Identity", trustee);
                                pipeline = runspace.CreatePipeline();
                                pipeline.Commands.Add(command);

                                try
                                {
                                    results = pipeline.Invoke();

                                    // The same user-then-group-members fallback as for full
                                    // access, logged under the SendAs label on failure.
                                    if (results.Count == 0)
                                    {
                                        queryResult = "GROUP";
                                        Command command1 = new Command("Get-DistributionGroupMember");
                                        command1.Parameters.Add("Identity", trustee);
                                        Pipeline pipeline1 = runspace.CreatePipeline();
                                        pipeline1.Commands.Add(command1);
                                        results = pipeline1.Invoke();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - SendAs", ex.Message);
                                }

                                if (results.Count > 0)
                                {
                                    foreach (PSObject resultItem in results)
                                    {
                                        string DisplayName = ((resultItem.Properties["DisplayName"].Value).ToString());

                                        if (!string.Equals(UserPrincipalName, DisplayName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            NonOwnerPermissionsCollection nonColl = new NonOwnerPermissionsCollection();
                                            nonColl.DisplayName = ((resultItem.Properties["DisplayName"].Value).ToString());

                                            // A user trustee contributes the raw Trustee string as
                                            // its address; group members contribute their
                                            // PrimarySmtpAddress.
                                            if (queryResult.ToLower() == "user")
                                            {
                                                nonColl.SmtpAddress = ((psObject3.Properties["Trustee"].Value).ToString());
                                            }
                                            else
                                            {
                                                nonColl.SmtpAddress = ((resultItem.Properties["PrimarySmtpAddress"].Value).ToString());
                                            }

                                            // An address already collected from full access on any
                                            // mailbox is not added again here.
                                            if (((nonOwnerPermissions.Cast<NonOwnerPermissionsCollection>().Where(x => x.SmtpAddress == nonColl.SmtpAddress).ToList()).Count) == 0)
                                            {
                                                nonOwnerPermissions.Add(nonColl);

                                                try
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", String.Format("Send as permissions smtp: {0}", nonColl.SmtpAddress));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - SendAs", ex.Message);
                                                }
                                            }
                                        }
                                    }

                                    try
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", string.Format("Send As permissions found count: {0}", results.Count));
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", string.Format("unique Send As permissions found count: {0}", nonOwnerPermissions.Count));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - SendAs", ex.Message);
                                    }
                                }
                            }
                        }
                    }

                    // GrantSendOnBehalfTo comes from the mailbox object itself, not from a
                    // separate query. A missing property makes deliverToMailboxDelegate null, and
                    // then baseObject is null, so no send-on-behalf entries are added for this
                    // mailbox.
                    var deliverToMailboxDelegate = psObject.Properties["GrantSendOnBehalfTo"] != null ? psObject.Properties["GrantSendOnBehalfTo"].Value as PSObject : null;
                    // Holds the delegate identities as strings; it stays empty when the property
                    // is missing or its base object is not enumerable, and then the block below is
                    // skipped.
                    var delegateIdentities = new List<string>();
                    var baseObject = deliverToMailboxDelegate != null ? deliverToMailboxDelegate.BaseObject : null;

                    // Each enumerated item is turned into an identity through ToString. Every
                    // identity is then resolved separately by the loop below.
                    if (baseObject is System.Collections.IEnumerable)
                    {
                        var bases = new List<object>();
                        var iterator = (baseObject as System.Collections.IEnumerable).GetEnumerator();

                        while (iterator.MoveNext())
                        {
                            delegateIdentities.Add(iterator.Current.ToString());
                        }
                    }

                    if (delegateIdentities.Count > 0)
                    {
                        foreach (var identity in delegateIdentities)
                        {
                            Collection<PSObject> results = new Collection<PSObject>();
                            string queryResult = "USER";
                            Pipeline pipeline = null;
                            // Unlike the other two kinds, no inherited or SELF filter applies
                            // here; every listed delegate is looked up.
                            Command command = new Command("Get-User");
                            command.Parameters.Add("Identity", identity);
                            pipeline = runspace.CreatePipeline();
                            pipeline.Commands.Add(command);

                            try
                            {
                                results = pipeline.Invoke();

                                // The fallback runs Get-DistributionGroup rather than
                                // Get-DistributionGroupMember. A group delegate therefore yields
                                // the group itself as one entry with the group's
                                // PrimarySmtpAddress, not its members.
                                if (results.Count == 0)
                                {
                                    queryResult = "GROUP";
                                    Command command1 = new Command("Get-DistributionGroup");
                                    command1.Parameters.Add("Identity", identity);
                                    Pipeline pipeline1 = runspace.CreatePipeline();
                                    pipeline1.Commands.Add(command1);
                                    results = pipeline1.Invoke();
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - SendOnBehalf", ex.Message);
                            }

                            if (results.Count > 0)
                            {
                                foreach (PSObject resultItem in results)
                                {
                                    string DisplayName = ((resultItem.Properties["DisplayName"].Value).ToString());

                                    if (!string.Equals(UserPrincipalName, DisplayName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        NonOwnerPermissionsCollection nonColl = new NonOwnerPermissionsCollection();
                                        nonColl.DisplayName = ((resultItem.Properties["DisplayName"].Value).ToString());

                                        // For a user delegate, the address comes from the Get-User
                                        // row's UserPrincipalName. This differs from the full
                                        // access and send-as paths, which use the raw permission
                                        // value.
                                        if (queryResult.ToLower() == "user")
                                        {
                                            nonColl.SmtpAddress = ((resultItem.Properties["UserPrincipalName"].Value).ToString());
                                        }
                                        else
                                        {
                                            nonColl.SmtpAddress = ((resultItem.Properties["PrimarySmtpAddress"].Value).ToString());
                                        }

                                        // Deduplicated against everything already gathered from
                                        // full access and send-as, using the same case-sensitive
                                        // match.
                                        if (((nonOwnerPermissions.Cast<NonOwnerPermissionsCollection>().Where(x => x.SmtpAddress == nonColl.SmtpAddress).ToList()).Count) == 0)
                                        {
                                            nonOwnerPermissions.Add(nonColl);

                                            try
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", String.Format("Send on behalf permissions smtp: {0}", nonColl.SmtpAddress));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - SendOnBehalf", ex.Message);
                                            }
                                        }
                                    }
                                }

                                try
                                {
                                    // The count logged first is this delegate's lookup rows; the
                                    // second is the running total of unique entries.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", string.Format("Send as permissions found count: {0}", results.Count));
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getnonownerpermissions", string.Format("unique Send as permissions found count: {0}", nonOwnerPermissions.Count));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NonOwnerMailboxAccessReport - SendOnBehalf", ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached by runspace setup failures or by an unguarded property read on a null
                // value. The remaining mailboxes are not scanned, but the list built so far is
                // returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetNonOwnerPermissions", ex.Message);
            }
            finally
            {
                try
                {
                    // Only the runspace opened without MFA is closed and disposed. The MFA
                    // runspace stays open in Valuestore.RegularRunspace for the next call.
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetNonOwnerPermissions", ex.Message);
                }
            }



            // Each entry carries a DisplayName and an SmtpAddress, with no record of which
            // permission kind added it.
            return nonOwnerPermissions;
        }


        /// <summary>
        /// Returns an And filter: an optional received-date condition plus an Or over the sender
        /// being the trustee or the admin address. It returns null only when an exception escapes
        /// the date handling or the final combine.
        /// </summary>
        private SearchFilter BuildSearchFilter(List<NonOwnerPermissionsCollection> queryUserMailbox, string trustee, string adminAddress)
        {
            List<SearchFilter> LstFilters = new List<SearchFilter>();
            List<SearchFilter> LstFilters_1 = new List<SearchFilter>();
            List<SearchFilter> LstFilters_2 = new List<SearchFilter>();

            ExtendedPropertyDefinition PidTagSenderName = new ExtendedPropertyDefinition(3098, MapiPropertyType.String);

            // Set only by the single-bound options "on or after" and "on or before".
            SearchFilter endDate = null;
            // Both values come from shared settings. A null option makes ToLower throw, and the
            // outer catch then returns null.
            string dateOption = Valuestore.MailItemDateOption;
            string dateValue = Valuestore.MailItemDateValue;

            try
            {
                // For the whole-day options, GetDateRange turns the option into one date string.
                // The window runs from that date's parsed time to 23 hours, 59 minutes and 59
                // seconds later. A parsed midnight gives 00:00:00 through 23:59:59 of the same
                // day.
                if (dateOption.ToLower() == "yesterday" || dateOption.ToLower() == "today" || dateOption.ToLower() == "on")
                {
                    DateTime dt;
                    dateValue = GetDateRange(dateOption);
                    dt = DateTime.Parse(dateValue, System.Globalization.CultureInfo.InvariantCulture);
                    DateTime toDate = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                    SearchFilter ssfq = new SearchFilter.IsGreaterThanOrEqualTo(EmailMessageSchema.DateTimeReceived, dt);
                    SearchFilter sfq = new SearchFilter.IsLessThanOrEqualTo(EmailMessageSchema.DateTimeReceived, toDate);
                    LstFilters.Add(ssfq);
                    LstFilters.Add(sfq);
                    // The two bounds are wrapped in a nested And so they are added to the outer
                    // list as one condition.
                    SearchFilter searchFilterCollection1 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, LstFilters);
                    LstFilters_1.Add(searchFilterCollection1);
                }
                else if (dateOption.ToLower() == "on or after")
                {
                    // The "on or after" option uses the raw stored value with no widening. The
                    // "on or before" option widens the date to 23:59:59, so with "on or before
                    // 03/05/2024", mail received later on 5 March is included.
                    endDate = new SearchFilter.IsGreaterThanOrEqualTo(EmailMessageSchema.DateTimeReceived, DateTime.Parse(dateValue, System.Globalization.CultureInfo.InvariantCulture));
                    LstFilters_1.Add(endDate);
                }
                else if (dateOption.ToLower() == "on or before")
                {
                    endDate = new SearchFilter.IsLessThanOrEqualTo(EmailMessageSchema.DateTimeReceived, DateTime.Parse(dateValue, System.Globalization.CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                    LstFilters_1.Add(endDate);
                }
                else if (dateValue.ToLower().Contains("to"))
                {
                    // This branch is chosen when the stored value contains "to", but the value is
                    // then replaced by GetDateRange's result and split on "to". "A to B" yields "A
                    // " and " B". Fewer than two parts makes dValues[1] throw, and the method
                    // returns null. When no branch matches, no date condition is added and only
                    // senders are filtered.
                    dateValue = GetDateRange(dateOption);
                    string[] dValues = dateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime stDate = DateTime.Parse(dValues[0], System.Globalization.CultureInfo.InvariantCulture);
                    DateTime endDates = DateTime.Parse(dValues[1], System.Globalization.CultureInfo.InvariantCulture);
                    // The end date is widened to 23:59:59 like the single-day case; the start
                    // keeps its parsed time.
                    DateTime toDate = endDates.AddHours(23).AddMinutes(59).AddSeconds(59);
                    SearchFilter ssfq = new SearchFilter.IsGreaterThanOrEqualTo(EmailMessageSchema.DateTimeReceived, stDate);
                    SearchFilter sfq = new SearchFilter.IsLessThanOrEqualTo(EmailMessageSchema.DateTimeReceived, toDate);
                    LstFilters.Add(ssfq);
                    LstFilters.Add(sfq);
                    SearchFilter searchFilterCollection1 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, LstFilters);
                    LstFilters_1.Add(searchFilterCollection1);
                }

                try
                {
                    try
                    {
                        // Each sender condition is built in its own try, so a failure on one
                        // address only drops that alternative and is logged.
                        SearchFilter searchFilter1 = new SearchFilter.IsEqualTo(EmailMessageSchema.From, new EmailAddress(trustee));
                        LstFilters_2.Add(searchFilter1);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSearchFilter", ex.Message);
                    }

                    try
                    {
                        // Mail sent from the admin address matches as well as mail from the
                        // trustee.
                        SearchFilter searchFilter1 = new SearchFilter.IsEqualTo(EmailMessageSchema.From, new EmailAddress(adminAddress));
                        LstFilters_2.Add(searchFilter1);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSearchFilter", ex.Message);
                    }

                    // Or means a message from either address satisfies the sender part; if both
                    // conditions failed, this collection is added with no members.
                    SearchFilter searchFilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, LstFilters_2);
                    LstFilters_1.Add(searchFilterCollection);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSearchFilter", ex.Message);
                }

                // Combines at most one date condition with the sender Or. For "on or after", the
                // result is And(received on or after the date, Or(From trustee, From admin)).
                var searchFilterCollection_1 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, LstFilters_1);
                return searchFilterCollection_1;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSearchFilter", ex.Message);
            }

            // Reached only after an exception was logged by the catch above, so callers must
            // handle a null filter.
            return null;
        }
    }
}
