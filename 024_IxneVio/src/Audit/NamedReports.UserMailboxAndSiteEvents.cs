/*
 * Builds the list of audit events for the named report picked in this control, and supplies the
 * date, value-conversion and proxy helpers the report screen uses. Each of the five activity
 * methods switches on SelectedNameReportName and appends SelectedCategories entries to the shared
 * selectedEvents list, each tagged with one fixed category string per method. Fixed reports use
 * hard-coded event/display pairs; file-driven reports take their event names from
 * FileSelectedEvents and look up display text through GetEventDisplayName. A change in lstOfEvents
 * turns the chosen day count into start and end date strings and then starts the "LoadTable"
 * process, while GetDateRange turns range phrases into nullable dates. ConvertValueToDbtype
 * reshapes a value by its .NET type name into a parsed value, a string or a SQL null, logging
 * failures instead of throwing them.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Net;
using System.Text;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio.Audit
{
    public partial class NamedReports : UserControl
    {
        /// <summary>
        /// Appends user-account audit events to selectedEvents, all under the "lstAuditUser"
        /// category, for the report named in SelectedNameReportName. It only adds and never clears
        /// the list, so entries from an earlier call stay unless the caller empties the list first.
        /// A report name that no case matches adds nothing.
        /// </summary>
        void UserActivities()
        {
            // Used only as the method label written to the error log by the catch block below.
            string MethodName = "UserActivities";
            try
            {
                // String switch matching is ordinal and case-sensitive, so "audituser1" would
                // match no case and add no events.
                switch (SelectedNameReportName)
                {

                    // Account lifecycle report: three entries in add, delete, update order, each
                    // with a past-tense display name.
                    case "AuditUser1":
                        SelectedCategories c11 = new SelectedCategories();
                        c11.Category = "lstAuditUser";
                        c11.Event = "Add user";
                        c11.EventDisplayName= "Added user";

                        SelectedCategories c12 = new SelectedCategories();
                        c12.Category = "lstAuditUser";
                        c12.Event = "Delete user";
                        c12.EventDisplayName = "Deleted user";

                        SelectedCategories c13 = new SelectedCategories();
                        c13.Category = "lstAuditUser";
                        c13.Event = "Update user";
                        c13.EventDisplayName = "Updated user";

                        selectedEvents.Add(c11);
                        selectedEvents.Add(c12);
                        selectedEvents.Add(c13);
                        break;

                    // Password report: reset, change and forced-change events. AuditUser10 below
                    // uses the same three events with a different display name.
                    case "AuditUser2":
                        SelectedCategories c1 = new SelectedCategories();
                        c1.Category = "lstAuditUser";
                        c1.Event = "Reset user password";
                        c1.EventDisplayName = "Reset user password";

                        SelectedCategories c2 = new SelectedCategories();
                        c2.Category = "lstAuditUser";
                        c2.Event = "Change user password";
                        c2.EventDisplayName = "Changed user password";

                        SelectedCategories c3 = new SelectedCategories();
                        c3.Category = "lstAuditUser";
                        c3.Event = "Set force change user password";
                        c3.EventDisplayName = "Set property that forces user to change password";

                        selectedEvents.Add(c1);
                        selectedEvents.Add(c2);
                        selectedEvents.Add(c3);
                        break;

                    // License report: two entries, one of which keeps its event name as its
                    // display name.
                    case "AuditUser3":
                        SelectedCategories c4 = new SelectedCategories();
                        c4.Category = "lstAuditUser";
                        c4.Event = "Set license properties";
                        c4.EventDisplayName = "Set license properties";

                        SelectedCategories c5 = new SelectedCategories();
                        c5.Category = "lstAuditUser";
                        c5.Event = "Change user license";
                        c5.EventDisplayName = "Changed user license";

                        selectedEvents.Add(c4);
                        selectedEvents.Add(c5);
                        break;
                    // File-driven report: one entry per string in FileSelectedEvents, in the order
                    // they are listed. An empty list adds nothing. If GetEventDisplayName throws
                    // partway through, the entries added before the failure stay in selectedEvents
                    // and the catch logs the error.
                    case "AuditUser5":
                        foreach (string _event in FileSelectedEvents)
                        {
                            SelectedCategories c18 = new SelectedCategories();
                            c18.Category = "lstAuditUser";
                            c18.Event = _event;
                            c18.EventDisplayName = GetEventDisplayName(_event);
                            selectedEvents.Add(c18);
                        }
                        break;
                    // Two report names share one case, so both produce the same single sign-in
                    // event entry.
                    case "AuditUser6":
                    case "AuditUser7":
                        SelectedCategories c6 = new SelectedCategories();
                        c6.Category = "lstAuditUser";
                        c6.Event = "UserLoggedIn";
                        c6.EventDisplayName = "User login activity";

                        selectedEvents.Add(c6);
                        break;
                    // Single failed-sign-in entry. Its display text is written out by hand here
                    // rather than taken from the event name.
                    case "AuditUser8":
                        SelectedCategories c7 = new SelectedCategories();
                        c7.Category = "lstAuditUser";
                        c7.Event = "UserLoginFailed";
                        c7.EventDisplayName = "Failed login activity";

                        selectedEvents.Add(c7);
                        break;
                    // Single entry whose display text and event name differ. Any lookup or
                    // filtering has to use Event, not EventDisplayName.
                    case "AuditUser9":
                        SelectedCategories c8 = new SelectedCategories();
                        c8.Category = "lstAuditUser";
                        c8.Event = "PasswordLogonInitialAuthUsingPassword";
                        c8.EventDisplayName = "Accounts locked activity";

                        selectedEvents.Add(c8);
                        break;

                    // The same three password events as AuditUser2, but all three get the
                    // identical display name "Recent Password Changes", so only the Event field
                    // tells them apart.
                    case "AuditUser10":
                        SelectedCategories c9 = new SelectedCategories();
                        c9.Category = "lstAuditUser";
                        c9.Event = "Reset user password";
                        c9.EventDisplayName = "Recent Password Changes";

                        SelectedCategories c10 = new SelectedCategories();
                        c10.Category = "lstAuditUser";
                        c10.Event = "Change user password";
                        c10.EventDisplayName = "Recent Password Changes";

                        SelectedCategories c17 = new SelectedCategories();
                        c17.Category = "lstAuditUser";
                        c17.Event = "Set force change user password";
                        c17.EventDisplayName = "Recent Password Changes";

                        selectedEvents.Add(c9);
                        selectedEvents.Add(c10);
                        selectedEvents.Add(c17);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the module and method label and then swallowed;
                // selectedEvents keeps whatever was added before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends mailbox audit events under the "lstAuditMailbox" category for the selected
        /// report name. The report names here use a lowercase "m" ("Auditmailbox"), and because
        /// matching is case-sensitive they must be spelled exactly that way.
        /// </summary>
        void MailboxActivities()
        {
            string MethodName = "MailboxActivities";
            try
            {
                // Cases are keyed by the report name, not by the order they appear in, so
                // Auditmailbox5 coming before Auditmailbox4 changes nothing.
                switch (SelectedNameReportName)
                {
                    // Single mailbox sign-in event.
                    case "Auditmailbox1":
                        SelectedCategories c1 = new SelectedCategories();
                        c1.Category = "lstAuditMailbox";
                        c1.Event = "MailboxLogin";
                        c1.EventDisplayName = "User signed in to mailbox";

                        selectedEvents.Add(c1);
                        break;

                    // The two send-permission reports each add exactly one event, so each report
                    // lists only its own permission kind.
                    case "Auditmailbox2":
                        SelectedCategories c2 = new SelectedCategories();
                        c2.Category = "lstAuditMailbox";
                        c2.Event = "SendOnBehalf";
                        c2.EventDisplayName = "Sent message using Send On Behalf permissions";
                        selectedEvents.Add(c2);
                        break;
                    case "Auditmailbox3":
                        SelectedCategories c3 = new SelectedCategories();
                        c3.Category = "lstAuditMailbox";
                        c3.Event = "SendAs";
                        c3.EventDisplayName = "Sent message using Send As permissions";
                        selectedEvents.Add(c3);
                        break;
                    // Item creation and message update are grouped into one report as two separate
                    // entries.
                    case "Auditmailbox5":
                        SelectedCategories c4 = new SelectedCategories();
                        c4.Category = "lstAuditMailbox";
                        c4.Event = "Create";
                        c4.EventDisplayName = "Created mailbox item";

                        SelectedCategories c5 = new SelectedCategories();
                        c5.Category = "lstAuditMailbox";
                        c5.Event = "Update";
                        c5.EventDisplayName = "Updated message";

                        selectedEvents.Add(c4);
                        selectedEvents.Add(c5);
                        break;
                    // Delegate permission grants and removals. The event names are the
                    // cmdlet-style strings "Add-MailboxPermission" and "Remove-MailboxPermission",
                    // which must match the stored event text exactly.
                    case "Auditmailbox4":
                        SelectedCategories c6 = new SelectedCategories();
                        c6.Category = "lstAuditMailbox";
                        c6.Event = "Add-MailboxPermission";
                        c6.EventDisplayName = "Added delegate mailbox permissions";

                        SelectedCategories c7 = new SelectedCategories();
                        c7.Category = "lstAuditMailbox";
                        c7.Event = "Remove-MailboxPermission";
                        c7.EventDisplayName = "Removed delegate mailbox permissions";

                        selectedEvents.Add(c6);
                        selectedEvents.Add(c7);
                        break;
                    // Both move variants are included, so moves into Deleted Items and moves to
                    // any other folder show up together.
                    case "Auditmailbox7":
                        SelectedCategories c8 = new SelectedCategories();
                        c8.Category = "lstAuditMailbox";
                        c8.Event = "MoveToDeletedItems";
                        c8.EventDisplayName = "Moved messages to Deleted Items folder";

                        SelectedCategories c9 = new SelectedCategories();
                        c9.Category = "lstAuditMailbox";
                        c9.Event = "Move";
                        c9.EventDisplayName = "Moved messages to another folder";

                        selectedEvents.Add(c8);
                        selectedEvents.Add(c9);
                        break;
                    // Pairs copy events with soft deletes under one report, as two entries.
                    case "Auditmailbox8":
                        SelectedCategories c10 = new SelectedCategories();
                        c10.Category = "lstAuditMailbox";
                        c10.Event = "Copy";
                        c10.EventDisplayName = "Copied messages to another folder";

                        SelectedCategories c11 = new SelectedCategories();
                        c11.Category = "lstAuditMailbox";
                        c11.Event = "SoftDelete";
                        c11.EventDisplayName = "Deleted messages from Deleted Items folder";

                        selectedEvents.Add(c10);
                        selectedEvents.Add(c11);
                        break;
                    case "Auditmailbox9":
                        SelectedCategories c12 = new SelectedCategories();
                        c12.Category = "lstAuditMailbox";
                        c12.Event = "ModifyFolderPermissions";
                        c12.EventDisplayName = "Modified folder permissions";

                        selectedEvents.Add(c12);
                        break;
                    // File-driven mailbox report: one entry per name in FileSelectedEvents, with
                    // display text from GetEventDisplayName. It behaves like the user-report loop,
                    // including keeping the earlier entries if a later lookup throws.
                    case "Auditmailbox6":
                        foreach (string _event in FileSelectedEvents)
                        {
                            SelectedCategories c13 = new SelectedCategories();
                            c13.Category = "lstAuditMailbox";
                            c13.Event = _event;
                            c13.EventDisplayName = GetEventDisplayName(_event);
                            selectedEvents.Add(c13);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the failure; entries already appended stay in selectedEvents.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends site permission events under "lstAuditSitePermission". Each report has a plain
        /// name and an "SP" variant that fall into the same case, so both spellings give identical
        /// entries.
        /// </summary>
        void SiteActivities()
        {
            string MethodName = "SiteActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                   
                    // Group create, delete and update, added in that order.
                    case "AuditSite1":
                    case "AuditSite1SP":
                        SelectedCategories c1 = new SelectedCategories();
                        c1.Category = "lstAuditSitePermission";
                        c1.Event = "GroupAdded";
                        c1.EventDisplayName= "Created group";

                        SelectedCategories c2 = new SelectedCategories();
                        c2.Category = "lstAuditSitePermission";
                        c2.Event = "GroupRemoved";
                        c2.EventDisplayName = "Deleted group";

                        SelectedCategories c3 = new SelectedCategories();
                        c3.Category = "lstAuditSitePermission";
                        c3.Event = "GroupUpdated";
                        c3.EventDisplayName = "Updated group";

                        selectedEvents.Add(c1);
                        selectedEvents.Add(c2);
                        selectedEvents.Add(c3);
                        break;

                    // Single site-collection-admin event; AuditSite5 adds this same event again as
                    // part of its wider set.
                    case "AuditSite2":
                    case "AuditSite2SP":                       
                        SelectedCategories c4 = new SelectedCategories();
                        c4.Category = "lstAuditSitePermission";
                        c4.Event = "SiteCollectionAdminAdded";
                        c4.EventDisplayName= "Added site collection admin";

                        selectedEvents.Add(c4);
                        break;
                    // Single admin-request event.
                    case "AuditSite3":
                    case "AuditSite3SP":
                        SelectedCategories c5 = new SelectedCategories();
                        c5.Category = "lstAuditSitePermission";
                        c5.Event = "SiteAdminChangeRequest";
                        c5.EventDisplayName = "Requested site admin permissions";

                        selectedEvents.Add(c5);
                        break;
                    // Group membership additions and removals, the same two events that AuditSite5
                    // also includes.
                    case "AuditSite4":
                    case "AuditSite4SP":
                        SelectedCategories c6 = new SelectedCategories();
                        c6.Category = "lstAuditSitePermission";
                        c6.Event = "AddedToGroup";
                        c6.EventDisplayName = "Added user or group to SharePoint group";

                        SelectedCategories c7 = new SelectedCategories();
                        c7.Category = "lstAuditSitePermission";
                        c7.Event = "RemovedFromGroup";
                        c7.EventDisplayName = "Removed user or group from SharePoint group";

                        selectedEvents.Add(c6);
                        selectedEvents.Add(c7);
                        break;
                    // Broadest permission report: six entries covering the events of AuditSite2
                    // and AuditSite4 plus permission modification and sharing set/revoke. Entries
                    // are added in c8 to c13 order.
                    case "AuditSite5":
                    case "AuditSite5SP":
                        SelectedCategories c8 = new SelectedCategories();
                        c8.Category = "lstAuditSitePermission";
                        c8.Event = "SitePermissionsModified";
                        c8.EventDisplayName = "Modified site permissions";

                        SelectedCategories c9 = new SelectedCategories();
                        c9.Category = "lstAuditSitePermission";
                        c9.Event = "AddedToGroup";
                        c9.EventDisplayName = "Added user or group to SharePoint group";

                        SelectedCategories c10 = new SelectedCategories();
                        c10.Category = "lstAuditSitePermission";
                        c10.Event = "RemovedFromGroup";
                        c10.EventDisplayName = "Removed user or group from SharePoint group";

                        SelectedCategories c11 = new SelectedCategories();
                        c11.Category = "lstAuditSitePermission";
                        c11.Event = "SiteCollectionAdminAdded";
                        c11.EventDisplayName= "Added site collection admin";

                        SelectedCategories c12 = new SelectedCategories();
                        c12.Category = "lstAuditSitePermission";
                        c12.Event = "SharingSet";
                        c12.EventDisplayName = "Shared file, folder, or site";

                        SelectedCategories c13 = new SelectedCategories();
                        c13.Category = "lstAuditSitePermission";
                        c13.Event = "SharingRevoked";
                        c13.EventDisplayName = "Unshared file, folder, or site";


                        selectedEvents.Add(c8);
                        selectedEvents.Add(c9);
                        selectedEvents.Add(c10);
                        selectedEvents.Add(c11);
                        selectedEvents.Add(c12);
                        selectedEvents.Add(c13);
                        break;
                    // File-driven site report: one entry per name in FileSelectedEvents. The name
                    // "AuditSite6" is also matched in AuditSiteAdministarionActivities, where it
                    // adds the same names under "lstAuditSPAdmin".
                    case "AuditSite6":
                    case "AuditSite6SP":
                        foreach (string _event in FileSelectedEvents)
                        {
                            SelectedCategories c18 = new SelectedCategories();
                            c18.Category = "lstAuditSitePermission";
                            c18.Event = _event;
                            c18.EventDisplayName = GetEventDisplayName(_event);
                            selectedEvents.Add(c18);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the failure; any entries already added remain.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends site administration events under "lstAuditSPAdmin" for the selected report. The
        /// logged method label is "SiteAdministrationActivities", so log entries from this method
        /// carry that label rather than the method's own name.
        /// </summary>
        void AuditSiteAdministarionActivities()
        {
            string MethodName = "SiteAdministrationActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Both spellings add only the group-creation permission event.
                    case "AuditsiteAdministration1":
                    case "AuditsiteAdministrationSP1":
                        SelectedCategories c1 = new SelectedCategories();
                        c1.Category = "lstAuditSPAdmin";
                        c1.Event = "AllowGroupCreationSet";
                        c1.EventDisplayName = "Allowed user to create groups";

                        selectedEvents.Add(c1);
                        break;
                    // Site collection creation, rename and delete, as three entries.
                    case "AuditsiteAdministration2":
                    case "AuditsiteAdministrationSP2":                        
                        SelectedCategories c2 = new SelectedCategories();
                        c2.Category = "lstAuditSPAdmin";
                        c2.Event = "SiteCollectionCreated";
                        c2.EventDisplayName = "Created site collection";

                        SelectedCategories c3 = new SelectedCategories();
                        c3.Category = "lstAuditSPAdmin";
                        c3.Event = "SiteRenamed";
                        c3.EventDisplayName = "Renamed site";

                        SelectedCategories c4 = new SelectedCategories();
                        c4.Category = "lstAuditSPAdmin";
                        c4.Event = "SiteDeleted";
                        c4.EventDisplayName = "Deleted site";

                        selectedEvents.Add(c2);
                        selectedEvents.Add(c3);
                        selectedEvents.Add(c4);
                        break;
                    // Single sharing-policy change event.
                    case "AuditsiteAdministration3":
                    case "AuditsiteAdministrationSP3":
                        SelectedCategories c5 = new SelectedCategories();
                        c5.Category = "lstAuditSPAdmin";
                        c5.Event = "SharingPolicyChanged";
                        c5.EventDisplayName = "Changed a sharing policy";
                        selectedEvents.Add(c5);
                        break;
                    // Six report names share this case and get all five administration events from
                    // the three reports above combined. EventDisplayName is not assigned for these
                    // entries, so they carry whatever default SelectedCategories gives that
                    // property.
                    case "AuditsiteAdministration4":
                    case "AuditsiteAdministrationSP4":
                    case "AuditsiteAdministration5":
                    case "AuditsiteAdministrationSP5":
                    case "AuditsiteAdministration7":
                    case "AuditsiteAdministrationSP6":
                        SelectedCategories c6 = new SelectedCategories();
                        c6.Category = "lstAuditSPAdmin";
                        c6.Event = "AllowGroupCreationSet";

                        SelectedCategories c7 = new SelectedCategories();
                        c7.Category = "lstAuditSPAdmin";
                        c7.Event = "SiteCollectionCreated";

                        SelectedCategories c8 = new SelectedCategories();
                        c8.Category = "lstAuditSPAdmin";
                        c8.Event = "SiteRenamed";

                        SelectedCategories c9 = new SelectedCategories();
                        c9.Category = "lstAuditSPAdmin";
                        c9.Event = "SiteDeleted";

                        SelectedCategories c10 = new SelectedCategories();
                        c10.Category = "lstAuditSPAdmin";
                        c10.Event = "SharingPolicyChanged";

                        selectedEvents.Add(c6);
                        selectedEvents.Add(c7);
                        selectedEvents.Add(c8);
                        selectedEvents.Add(c9);
                        selectedEvents.Add(c10);

                        break;
                    // "AuditSite6" without an "SP" variant: each file-listed event name is added
                    // under "lstAuditSPAdmin" with its looked-up display name.
                    case "AuditSite6":
                        foreach (string _event in FileSelectedEvents)
                        {
                            SelectedCategories c18 = new SelectedCategories();
                            c18.Category = "lstAuditSPAdmin";
                            c18.Event = _event;
                            c18.EventDisplayName= GetEventDisplayName(_event);
                            selectedEvents.Add(c18);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the failure; entries added before it remain.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends directory application events under "lstAuditApplication" for three report names.
        /// Each report adds a matched set of add/remove (and, for delegation, set) events.
        /// </summary>
        void UserAdminActivities()
        {
            string MethodName = "UserAdminActivities";
            try
            {
                // Unmatched report names, including any file-driven name, add nothing here because
                // there is no default case.
                switch (SelectedNameReportName)
                {                   
                    case "AuditUserAdmin1":
                        SelectedCategories c1 = new SelectedCategories();
                        c1.Category = "lstAuditApplication";
                        c1.Event = "Add service principal";
                        c1.EventDisplayName = "Added service principal";

                        SelectedCategories c2 = new SelectedCategories();
                        c2.Category = "lstAuditApplication";
                        c2.Event = "Remove service principal";
                        c2.EventDisplayName = "Removed a service principal from the directory";

                        selectedEvents.Add(c1);
                        selectedEvents.Add(c2);
                        break;
                    // Delegation report: set, add and remove entries in that order.
                    case "AuditUserAdmin2":
                        SelectedCategories c3 = new SelectedCategories();
                        c3.Category = "lstAuditApplication";
                        c3.Event = "Set delegation entry";
                        c3.EventDisplayName = "Set delegation entry";

                        SelectedCategories c4 = new SelectedCategories();
                        c4.Category = "lstAuditApplication";
                        c4.Event = "Add delegation entry";
                        c4.EventDisplayName = "Added delegation entry";

                        SelectedCategories c5 = new SelectedCategories();
                        c5.Category = "lstAuditApplication";
                        c5.Event = "Remove delegation entry";
                        c5.EventDisplayName = "Removed delegation entry";

                        selectedEvents.Add(c3);
                        selectedEvents.Add(c4);
                        selectedEvents.Add(c5);
                        break;
                    // Service principal credential additions and removals, as two entries.
                    case "AuditUserAdmin3":
                        SelectedCategories c6 = new SelectedCategories();
                        c6.Category = "lstAuditApplication";
                        c6.Event = "Add service principal credentials";
                        c6.EventDisplayName = "Added credentials to a service principal";

                        SelectedCategories c7 = new SelectedCategories();
                        c7.Category = "lstAuditApplication";
                        c7.Event = "Remove service principal credentials";
                        c7.EventDisplayName = "Removed credentials from a service principal";

                        selectedEvents.Add(c6);
                        selectedEvents.Add(c7);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs and swallows the failure, leaving earlier entries in selectedEvents.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Handles a new choice in the day-count list. It stores the count in countdays, sets the
        /// start and end date strings, then starts the "LoadTable" process with a progress bar.
        /// </summary>
        private void lstOfEvents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string MethodName = "lstOfEvents_SelectionChanged";
            try
            {
                // Skips the work when nothing is selected (index -1) or the text is empty, so
                // clearing the list does not trigger a load.
                if (lstOfEvents.Text!="" && lstOfEvents.SelectedIndex != -1)
                {
                    // The item's content must be a plain integer. Anything else makes int.Parse
                    // throw, and the catch logs it before countdays or either date string has been
                    // changed.
                    var days = int.Parse((lstOfEvents.SelectedItem as ComboBoxItem).Content.ToString());
                    countdays = days;
                    // The start is today minus the day count, kept as a date-only string. For
                    // example, a count of 7 gives the date seven days before today.
                    selectedStartTime = DateTime.Now.AddDays(-(days)).ToString("yyyy-MM-dd");
                    // The 23:59:59 time is dropped by the date-only format, so this string is just
                    // today's date.
                    selectedEndDateTime = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59).ToString("yyyy-MM-dd");
                    // For the listed counts the end moves to tomorrow's date, so a 7-day choice
                    // spans from seven days ago up to tomorrow. Any other count leaves the end at
                    // today.
                    switch (days)
                    {
                        case 1:
                        case 7:
                        case 15:
                        case 30:
                        case 60:
                        case 90:
                        case 180:
                            selectedEndDateTime = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
                            break;
                    }

                    // A new updater is created on every selection change. Its ProcessStart handler
                    // is attached before StartProcess so that objStatusUpdaterloaddb_ProcessStart
                    // receives the "LoadTable" start.
                    objStatusUpdaterloaddb = new ProcessStatusUpdater(false);
                    objStatusUpdaterloaddb.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdaterloaddb_ProcessStart);
                    objStatusUpdaterloaddb.ShowProgressBar = true;
                    objStatusUpdaterloaddb.StartProcess(null, "LoadTable", null);
                    objStatusUpdaterloaddb.CanCancel = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Turns a range phrase, matched case-insensitively, into start and end dates. Both out
        /// values are always assigned, never null. Unknown phrases, and a null condition (whose
        /// ToLower call throws into the catch), give the current time for both. Ranges built from
        /// Now keep the current time of day, while the week and month ranges start at midnight.
        /// </summary>
        public void GetDateRange(string condition, out DateTime? startDate, out DateTime? endDate)
        {
            // These two values are the fallback for the default case and the catch block. C#
            // requires both out parameters to be assigned on every path, including the catch.
            DateTime tempStartTime = DateTime.Now;
            DateTime tempEndTime = DateTime.Now;
            try
            {
                switch (condition.ToLower())
                {
                    // Start and end are the same moment, exactly 24 hours before now, with the
                    // time of day kept.
                    case "last 1 day":
                        var oneDay = DateTime.Now.AddDays(-1);
                        startDate = oneDay;
                        endDate = oneDay;
                        break;
                    // Start and end are both the current moment.
                    case "today":
                        startDate = DateTime.Now;
                        endDate = DateTime.Now;
                        break;

                    // Start is seven days before now with the current time kept; the end is today
                    // at midnight.
                    case "last 7 days":
                        var ld7Date = DateTime.Now.AddDays(-7);
                        startDate = ld7Date;
                        endDate = DateTime.Now.Date;
                        break;
                    // Previous Sunday-to-Saturday week. If today is Wednesday the loop steps back
                    // three days to this week's Sunday; the start is the Sunday before that and
                    // the end is the Saturday just gone.
                    case "last week":
                        DayOfWeek fdlw = DayOfWeek.Sunday;

                        DateTime firstDay = DateTime.Today;

                        // Ends at once on a Sunday, so run on a Sunday the range is the seven days
                        // ending yesterday.
                        while (firstDay.DayOfWeek != fdlw)
                            firstDay = firstDay.AddDays(-1);

                        startDate = (firstDay.AddDays(-7));
                        endDate = (firstDay.AddDays(-1));
                        break;

                    // Current Sunday-to-Saturday week. The end date can lie in the future, for
                    // example four days ahead when run on a Tuesday.
                    case "this week":
                        DayOfWeek fdtw = DayOfWeek.Sunday;

                        var firstDayofWeek = DateTime.Today;

                        while (firstDayofWeek.DayOfWeek != fdtw)
                            firstDayofWeek = firstDayofWeek.AddDays(-1);

                        DateTime lastDayofWeek = firstDayofWeek.AddDays(6);

                        startDate = (firstDayofWeek);
                        endDate = (lastDayofWeek);
                        break;

                    // Whole previous month, first day to last day at midnight. AddMonths(-1) keeps
                    // the year right across January, and on a 31st it is clamped to the previous
                    // month's last day, so the month is still correct.
                    case "last month":
                        DateTime lastMonth = DateTime.Now.AddMonths(-1);
                        DateTime firstOfLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                        // DaysInMonth handles leap years, so a leap-year February ends on the
                        // 29th.
                        DateTime lastOfLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                        var CustomCulture = CultureInfo.InvariantCulture;
                        startDate = (firstOfLastMonth);
                        endDate = (lastOfLastMonth);
                        break;

                    // Whole current month, so the end date is usually in the future.
                    case "this month":
                        DateTime firstOfCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime lastOfCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                        startDate = (firstOfCurrentMonth);
                        endDate = (lastOfCurrentMonth);
                        break;

                    // Spans two whole previous months. Run in the fifth month, the range goes from
                    // the first day of the third month to the last day of the fourth.
                    case "last 2 months":
                        DateTime twoMonthsAgo = DateTime.Now.AddMonths(-2);
                        DateTime oneMonthAgo = DateTime.Now.AddMonths(-1);
                        DateTime firstOf2LastMonthLastMonth = new DateTime(twoMonthsAgo.Year, twoMonthsAgo.Month, 1);
                        DateTime lastOfLastMonthLastMonth = new DateTime(oneMonthAgo.Year, oneMonthAgo.Month, DateTime.DaysInMonth(oneMonthAgo.Year, oneMonthAgo.Month));
                        var CustomCulture2 = CultureInfo.InvariantCulture;
                        startDate = (firstOf2LastMonthLastMonth);
                        endDate = (lastOfLastMonthLastMonth);
                        break;
                    // A rolling 90 days back from now, ending now, both with the current time of
                    // day.
                    case "all data":
                        DateTime AClastOf1stMonth = DateTime.Now.AddDays(-90);
                        DateTime AClastOf2ndMonth = DateTime.Now;
                        var AllDataCustomCulture2 = CultureInfo.InvariantCulture;
                        startDate = (AClastOf1stMonth);
                        endDate = (AClastOf2ndMonth);
                        break;
                    default:
                        startDate = tempStartTime;
                        endDate = tempEndTime;
                        break;
                }
            }
            catch (Exception)
            {
                // Falls back to the current moment for both ends on any failure, such as a null
                // condition.
                startDate = tempStartTime;
                endDate = tempEndTime;
            }
        }


        /// <summary>
        /// Normalizes a field value by a .NET type name for database use. Numbers, booleans and
        /// bytes arrays come back parsed, while dates, singles, bytes, guids, time spans and
        /// unknown types come back as strings. Nulls become the matching SqlTypes Null, except
        /// TimeSpan, which becomes TimeSpan.Zero. If parsing fails, the error is logged and the
        /// value captured before the switch is returned unchanged.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            try
            {
                // For string fields, each single quote is doubled, so "O'Neil" becomes "O''Neil".
                // This is the value the default case later returns.
                if (fieldValue != null && dbfldType == "System.String")
                {
                    if (fieldValue.ToString().Contains("'"))
                    {
                        fieldValue = fieldValue.ToString().Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }
            // Captured before any per-type edits. Later reassignments of fieldValue in the switch
            // do not change this, so a failed parse returns the original input.
            object vObject = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    // Commas and periods are both removed before parsing, so "1,234" parses as
                    // 1234. Text that is still not an integer, or is outside the Int64 range,
                    // throws into the catch.
                    case "System.Int64":
                        if (fieldValue == null)
                            vObject = SqlInt64.Null;
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            if (fieldValue.ToString().Contains("."))
                                fieldValue = fieldValue.ToString().Replace(".", "");

                            vObject = Int64.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null)
                            vObject = SqlBytes.Null;
                        else
                        {
                            // A byte array is kept as it is; any other value gives its ASCII bytes.
                            vObject = Encoding.ASCII.GetBytes(fieldValue.ToString());
                            vObject = fieldValue as byte[] ?? (byte[])vObject;
                        }
                        break;
                    // "yes"/"no" and "1"/"0" are mapped to "true"/"false" first. Boolean.Parse
                    // then accepts "true" or "false" in any case, and any other text throws and is
                    // logged.
                    case "System.Boolean":
                        if (fieldValue == null)
                            vObject = SqlBoolean.Null;
                        else
                        {
                            if (fieldValue.ToString().ToLower() == "yes")
                                fieldValue = "true";
                            if (fieldValue.ToString().ToLower() == "no")
                                fieldValue = "false";
                            if (fieldValue.ToString().ToLower() == "1")
                                fieldValue = "true";
                            if (fieldValue.ToString().ToLower() == "0")
                                fieldValue = "false";
                            vObject = Boolean.Parse(fieldValue.ToString());
                        }
                        break;
                    // Parsed with the invariant culture and returned as a "yyyy-MM-dd HH:mm:ss"
                    // string, not as a DateTime, so any fraction of a second is dropped.
                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            vObject = Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture)
                           .ToString("yyyy-MM-dd HH:mm:ss");
                            vObject = string.Format("{0}", vObject);
                        }
                        else
                            vObject = SqlDateTime.Null;
                        break;
                    // Handled like DateTime. The value goes through Convert.ToDateTime, the result
                    // is the same string form, and a null gives SqlDateTime.Null.
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                            vObject = SqlDateTime.Null;
                        else
                        {
                            vObject = Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            vObject = string.Format("{0}", vObject);
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                            vObject = SqlDecimal.Null;
                        else
                        {
                            // Commas are removed and "." is read as the decimal point, so "3.75"
                            // parses as 3.75.
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            vObject = Decimal.Parse(fieldValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                            vObject = SqlDouble.Null;
                        else
                        {
                            // Commas are removed and "." is read as the decimal point, so "2.5"
                            // stays 2.5.
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            vObject = Double.Parse(fieldValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    // Same comma and period stripping as Int64. For example, "2,048" becomes 2048,
                    // and values beyond the Int32 range throw into the catch.
                    case "System.Int32":
                        if (fieldValue == null)
                            vObject = SqlInt32.Null;
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            if (fieldValue.ToString().Contains("."))
                                fieldValue = fieldValue.ToString().Replace(".", "");

                            vObject = Int32.Parse(fieldValue.ToString());
                        }
                        break;
                    // Parsed with the current culture, unlike Decimal and Double, and then
                    // returned as its string form.
                    case "System.Single":
                        if (fieldValue == null)
                            vObject = SqlSingle.Null;
                        else
                        {
                            vObject = Single.Parse(fieldValue.ToString());
                            vObject = string.Format("{0}", vObject);
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                            vObject = SqlInt16.Null;
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            if (fieldValue.ToString().Contains("."))
                                fieldValue = fieldValue.ToString().Replace(".", "");

                            vObject = Int16.Parse(fieldValue.ToString());
                        }
                        break;
                    // A null gives TimeSpan.Zero instead of a SQL null. Otherwise the parsed span
                    // is returned as a string, for example "01:30:00".
                    case "System.TimeSpan":
                        if (fieldValue == null)
                            vObject = TimeSpan.Zero;
                        else
                        {
                            vObject = TimeSpan.Parse(fieldValue.ToString());
                            vObject = string.Format("{0}", vObject);
                        }
                        break;
                    // Must parse within 0 to 255. The parsed byte is returned as a string.
                    case "System.Byte":
                        if (fieldValue == null)
                            vObject = SqlByte.Null;
                        else
                        {
                            vObject = Byte.Parse(fieldValue.ToString());
                            vObject = string.Format("{0}", vObject);
                        }
                        break;
                    // Parsed to check the format, then returned as the standard hyphenated string.
                    case "System.Guid":
                        if (fieldValue == null)
                            vObject = SqlGuid.Null;
                        else
                        {
                            vObject = Guid.Parse(fieldValue.ToString());
                            vObject = string.Format("{0}", vObject);
                        }
                        break;
                    // Covers "System.String" and any unrecognized type name, returning the value's
                    // string form, which for strings already has its quotes doubled.
                    default:
                        if (fieldValue == null)
                            vObject = SqlString.Null;
                        else
                        {
                            vObject = fieldValue;
                            vObject = string.Format("{0}", vObject);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Failures are logged under fixed labels, and vObject keeps the value captured
                // before the switch.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", e.Message);
            }
            return vObject;
        }

        /// <summary>
        /// Reports whether a default proxy with an address is configured. Any exception, including
        /// one from a missing address, yields false.
        /// </summary>
        private bool getproxy()
        {
            bool hasProxy = false;
            try
            {
                // True whenever the default proxy's absolute URI is non-empty.
                if (!WebProxy.GetDefaultProxy().Address.AbsoluteUri.Equals(string.Empty))
                {
                    hasProxy = true;
                }
            }
            catch (Exception)
            {
                hasProxy = false;
            }
            return hasProxy;
        }

        /// <summary>
        /// Maps the day-count list's index to a number of days, 1, 7, 15, 30, 60, 90 or 180. These
        /// are the same counts the selection handler extends to tomorrow's date, so the list items
        /// are expected in this order.
        /// </summary>
        private int GetTimeInterval()
        {
            switch (lstOfEvents.SelectedIndex)
            {
                case 0:
                    return 1;

                case 1:
                    return 7;

                case 2:
                    return 15;

                case 3:
                    return 30;

                case 4:
                    return 60;

                case 5:
                    return 90;

                case 6:
                    return 180;

                // No selection (-1) or an index past the seventh item falls back to one day.
                default:
                    return 1;
            }
        }
    }
}
