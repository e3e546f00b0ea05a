/*
 * Turns a chosen preset report name into the audit event entries it stands for, and turns the
 * schedule controls into a scheduled task that the scheduler library saves. The six category
 * methods each switch on a report name and append fixed entries, each with a category key, an
 * internal event name and a display text, to the shared selectedEvents collection. Nothing here
 * clears that collection, so entries pile up until other code resets it.
 * GetSharingEventDisplayName maps sharing event names back to the same texts. CreateSchedule reads
 * the run type from GetScheduleTaskType, checks the weekly and monthly choices and then saves the
 * task. The last handlers switch controls on and off, pick an export path and release the form's
 * components.
 */
using System;
using System.Windows.Forms;
using PelveraTaskScheduler;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Collections.Generic;

namespace IxneVio.Audit
{
    public partial class AuditScheduler : Form
    {
        /// <summary>
        /// Appends the sharing entries for one preset name to selectedEvents, all under the
        /// "lstAuditSharing" category key. Presets 1 to 5 add fixed lists. Preset 6 copies whatever
        /// the user has ticked in chkSelectEventsSpecificReports. Each call only adds entries, so
        /// calling it twice with the same name puts each entry in twice.
        /// </summary>
        private void SharingActivities(string SelectedNameReportName)
        {
            // This name goes into the error log so a logged failure can be traced back to this
            // method.
            string MethodName = "SharingActivities";
            try
            {
                // A name that matches no case adds nothing and raises no error, so a misspelled
                // preset name gives an empty selection without any warning.
                switch (SelectedNameReportName)
                {
                    // For "SharingAccess1" three entries are appended, in the order created,
                    // accepted and denied. The display texts match what GetSharingEventDisplayName
                    // returns for the same event names.
                    case "SharingAccess1":
                        // Access Request
                        SelectedCategories AccessRequest1 = new SelectedCategories() { Category = "lstAuditSharing", Event = "AccessRequestCreated", EventDisplayName = "Created access request" };
                        SelectedCategories AccessRequest2 = new SelectedCategories() { Category = "lstAuditSharing", Event = "AccessRequestAccepted", EventDisplayName = "Accepted access request" };
                        SelectedCategories AccessRequest3 = new SelectedCategories() { Category = "lstAuditSharing", Event = "AccessRequestDenied", EventDisplayName = "Denied access request" };
                        // Entries are appended in the order they are built, so the report lists
                        // the events in this order.
                        selectedEvents.Add(AccessRequest1);
                        selectedEvents.Add(AccessRequest2);
                        selectedEvents.Add(AccessRequest3);
                        break;
                    case "SharingAccess2":
                        // Company Sharing
                        SelectedCategories CompanySharing1 = new SelectedCategories() { Category = "lstAuditSharing", Event = "CompanyLinkCreated", EventDisplayName = "Created a company shareable link" };
                        SelectedCategories CompanySharing2 = new SelectedCategories() { Category = "lstAuditSharing", Event = "CompanyLinkUsed", EventDisplayName = "Used a company shareable link" };
                        SelectedCategories CompanySharing3 = new SelectedCategories() { Category = "lstAuditSharing", Event = "CompanyLinkRemoved", EventDisplayName = "Removed a company shareable link" };
                        selectedEvents.Add(CompanySharing1);
                        selectedEvents.Add(CompanySharing2);
                        selectedEvents.Add(CompanySharing3);
                        break;
                    case "SharingAccess3":
                        // Sharing Invitation
                        SelectedCategories SharingInvitation1 = new SelectedCategories() { Category = "lstAuditSharing", Event = "SharingInvitationCreated", EventDisplayName = "Created sharing invitation" };
                        SelectedCategories SharingInvitation2 = new SelectedCategories() { Category = "lstAuditSharing", Event = "SharingInvitationAccepted", EventDisplayName = "Accepted sharing invitation" };
                        SelectedCategories SharingInvitation3 = new SelectedCategories() { Category = "lstAuditSharing", Event = "SharingInvitationRevoked", EventDisplayName = "Withdrew sharing invitation" };
                        selectedEvents.Add(SharingInvitation1);
                        selectedEvents.Add(SharingInvitation2);
                        selectedEvents.Add(SharingInvitation3);
                        break;
                    // "SharingAccess4" is the only sharing preset with four entries: created,
                    // used, updated and removed anonymous links.
                    case "SharingAccess4":
                        // Sharing with Anonymous
                        SelectedCategories SharingAnonymous1 = new SelectedCategories() { Category = "lstAuditSharing", Event = "AnonymousLinkCreated", EventDisplayName = "Created an anonymous link" };
                        SelectedCategories SharingAnonymous2 = new SelectedCategories() { Category = "lstAuditSharing", Event = "AnonymousLinkUsed", EventDisplayName = "Used an anonymous link" };
                        SelectedCategories SharingAnonymous3 = new SelectedCategories() { Category = "lstAuditSharing", Event = "AnonymousLinkUpdated", EventDisplayName = "Updated an anonymous link" };
                        SelectedCategories SharingAnonymous4 = new SelectedCategories() { Category = "lstAuditSharing", Event = "AnonymousLinkRemoved", EventDisplayName = "Removed an anonymous link" };
                        selectedEvents.Add(SharingAnonymous1);
                        selectedEvents.Add(SharingAnonymous2);
                        selectedEvents.Add(SharingAnonymous3);
                        selectedEvents.Add(SharingAnonymous4);
                        break;
                    // This preset covers general sharing and unsharing through two events that are
                    // not tied to a particular link type.
                    case "SharingAccess5":
                        // Sharing with Internal, Shared and Guest Users
                        SelectedCategories SharingInternal1 = new SelectedCategories() { Category = "lstAuditSharing", Event = "SharingSet", EventDisplayName = "Shared file, folder, or site" };
                        SelectedCategories SharingInternal2 = new SelectedCategories() { Category = "lstAuditSharing", Event = "SharingRevoked", EventDisplayName = "Unshared file, folder, or site" };
                        selectedEvents.Add(SharingInternal1);
                        selectedEvents.Add(SharingInternal2);
                        break;
                    // Preset 6 builds its entries from the user's current ticks instead of a fixed
                    // list, so with nothing ticked it adds nothing.
                    case "SharingAccess6":
                        // The foreach loop casts each checked item to ListBoxItems. Any other item
                        // type throws InvalidCastException, which the catch below logs. Entries
                        // added before that item stay in selectedEvents.
                        foreach (ListBoxItems list in chkSelectEventsSpecificReports.CheckedItems)
                        {
                            // The event name and display text come from the list item itself, so
                            // these events can include names that GetSharingEventDisplayName does
                            // not know and maps to an empty string.
                            SelectedCategories sharingSpecific = new SelectedCategories() { Category = "lstAuditSharing", Event = list.EventInternalName, EventDisplayName = list.EventDisplayName };
                            selectedEvents.Add(sharingSpecific);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and the exception goes no further. The
                // caller gets no sign of failure, and selectedEvents keeps whatever was added
                // before the throw.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends the synchronization entries, under the "lstAuditSync" category key, for one
        /// preset name. It follows the same append-only, unknown-name-adds-nothing pattern as
        /// SharingActivities.
        /// </summary>
        private void SynchronizationActivities(string SelectedNameReportName)
        {
            string MethodName = "SynchronizationActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Preset 1 adds the pair of events about allowing or blocking a computer from
                    // syncing, in that order.
                    case "AuditSynchronization1":
                        // Synchronize with Network Login
                        SelectedCategories SynchronizeSignIn1 = new SelectedCategories() { Category = "lstAuditSync", Event = "ManagedSyncClientAllowed", EventDisplayName = "Allowed computer to sync files" };
                        SelectedCategories SynchronizeSignIn2 = new SelectedCategories() { Category = "lstAuditSync", Event = "UnmanagedSyncClientBlocked", EventDisplayName = "Blocked computer from syncing files" };
                        selectedEvents.Add(SynchronizeSignIn1);
                        selectedEvents.Add(SynchronizeSignIn2);
                        break;
                    // Presets 2 and 3 split sync traffic by direction. Preset 2 adds the download
                    // events, for full files and for partial changes.
                    case "AuditSynchronization2":
                        // Synchronize Activity
                        SelectedCategories SynchronizeActivity1 = new SelectedCategories() { Category = "lstAuditSync", Event = "FileSyncDownloadedFull", EventDisplayName = "Downloaded files to computer" };
                        SelectedCategories SynchronizeActivity2 = new SelectedCategories() { Category = "lstAuditSync", Event = "FileSyncDownloadedPartial", EventDisplayName = "Downloaded file changes to computer" };
                        selectedEvents.Add(SynchronizeActivity1);
                        selectedEvents.Add(SynchronizeActivity2);
                        break;
                    // Preset 3 adds the matching upload events, so ticking both presets 2 and 3
                    // gives all four sync transfer events.
                    case "AuditSynchronization3":
                        // Synchronize Activity
                        SelectedCategories SynchronizeActivity3 = new SelectedCategories() { Category = "lstAuditSync", Event = "FileSyncUploadedFull", EventDisplayName = "Uploaded files to document library" };
                        SelectedCategories SynchronizeActivity4 = new SelectedCategories() { Category = "lstAuditSync", Event = "FileSyncUploadedPartial", EventDisplayName = "Uploaded file changes to document library" };
                        selectedEvents.Add(SynchronizeActivity3);
                        selectedEvents.Add(SynchronizeActivity4);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends the site administration entries, under the "lstAuditSPAdmin" category key, for
        /// one preset name. Presets 4 to 6 add entries whose event names describe summaries, such
        /// as active users or site visits, rather than single actions.
        /// </summary>
        private void SiteAdministrationActivities(string SelectedNameReportName)
        {
            string MethodName = "SiteAdministrationActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // The preset names here start with "Auditsite" in lower case, and the switch
                    // compares with exact case, so a caller must pass exactly this spelling.
                    case "AuditsiteAdministration1":
                        // Site Creation
                        SelectedCategories SiteCreation1 = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "AllowGroupCreationSet", EventDisplayName = "Allowed user to create groups" };
                        selectedEvents.Add(SiteCreation1);
                        break;
                    // Three site changes are appended together: collection created, site renamed
                    // and site deleted.
                    case "AuditsiteAdministration2":
                        // Site Modification
                        SelectedCategories SiteModification1 = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "SiteCollectionCreated", EventDisplayName = "Created site collection" };
                        SelectedCategories SiteModification2 = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "SiteRenamed", EventDisplayName = "Renamed site" };
                        SelectedCategories SiteModification3 = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "SiteDeleted", EventDisplayName = "Deleted site" };
                        selectedEvents.Add(SiteModification1);
                        selectedEvents.Add(SiteModification2);
                        selectedEvents.Add(SiteModification3);
                        break;
                    case "AuditsiteAdministration3":
                        // Settings Modification
                        SelectedCategories SharingPolicyModification = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "SharingPolicyChanged", EventDisplayName = "Changed a sharing policy" };
                        selectedEvents.Add(SharingPolicyModification);
                        break;
                    // Both the inactive and the active user entries are appended, so one preset
                    // yields two entries.
                    case "AuditsiteAdministration4":
                        // Inactive Users
                        SelectedCategories UserSessionInactive = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "InactiveUsers", EventDisplayName = "Inactive Users" };
                        SelectedCategories UserSessionActive = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "ActiveUsers", EventDisplayName = "Active Users" };
                        selectedEvents.Add(UserSessionInactive);
                        selectedEvents.Add(UserSessionActive);
                        break;
                    // Presets 5 and 6 each add exactly one entry.
                    case "AuditsiteAdministration5":
                        // Users Activity
                        SelectedCategories UserSessionActivity = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "UsersActivity", EventDisplayName = "Users Activity" };
                        selectedEvents.Add(UserSessionActivity);
                        break;
                    case "AuditsiteAdministration6":
                        // Site Visits
                        SelectedCategories SiteVisits = new SelectedCategories() { Category = "lstAuditSPAdmin", Event = "SiteVisits", EventDisplayName = "Site Visits" };
                        selectedEvents.Add(SiteVisits);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends the application and directory entries, under the "lstAuditApplication" category
        /// key, for one preset name. The log records failures here under the name
        /// "UserAdminActivities".
        /// </summary>
        private void AdminApplicationActivities(string SelectedNameReportName)
        {
            string MethodName = "UserAdminActivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Unlike the other methods, the event names here are phrases with spaces, such
                    // as "Add service principal". They are stored exactly as written, so anything
                    // that matches on them must use the same wording.
                    case "AuditUserAdmin1":
                        // Service Principal
                        SelectedCategories ServicePrincipal1 = new SelectedCategories() { Category = "lstAuditApplication", Event = "Add service principal", EventDisplayName = "Added service principal" };
                        SelectedCategories ServicePrincipal2 = new SelectedCategories() { Category = "lstAuditApplication", Event = "Remove service principal", EventDisplayName = "Removed a service principal from the directory" };
                        selectedEvents.Add(ServicePrincipal1);
                        selectedEvents.Add(ServicePrincipal2);
                        break;
                    // Three delegation entries are appended: set, added and removed.
                    case "AuditUserAdmin2":
                        // Delegation Entry
                        SelectedCategories DelegationEntry1 = new SelectedCategories() { Category = "lstAuditApplication", Event = "Set delegation entry", EventDisplayName = "Set delegation entry" };
                        SelectedCategories DelegationEntry2 = new SelectedCategories() { Category = "lstAuditApplication", Event = "Add delegation entry", EventDisplayName = "Added delegation entry" };
                        SelectedCategories DelegationEntry3 = new SelectedCategories() { Category = "lstAuditApplication", Event = "Remove delegation entry", EventDisplayName = "Removed delegation entry" };
                        selectedEvents.Add(DelegationEntry1);
                        selectedEvents.Add(DelegationEntry2);
                        selectedEvents.Add(DelegationEntry3);
                        break;
                    // Preset 3 covers adding credentials to a service principal and removing them,
                    // as opposed to adding or removing the principal itself in preset 1.
                    case "AuditUserAdmin3":
                        // Service Principal
                        SelectedCategories ServicePrincipalGoodCredentials = new SelectedCategories() { Category = "lstAuditApplication", Event = "Add service principal credentials", EventDisplayName = "Added credentials to a service principal" };
                        SelectedCategories ServicePrincipalBadCredentials = new SelectedCategories() { Category = "lstAuditApplication", Event = "Remove service principal credentials", EventDisplayName = "Removed credentials from a service principal" };
                        selectedEvents.Add(ServicePrincipalGoodCredentials);
                        selectedEvents.Add(ServicePrincipalBadCredentials);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends the team collaboration entries, under the "lstAuditMicrosoftTeam" category key,
        /// for one preset name. Failures are logged under the lower-case name
        /// "microsoftteamsactivities".
        /// </summary>
        private void MicrosoftTeam(string SelectedNameReportName)
        {
            string MethodName = "microsoftteamsactivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Preset 1 appends team creation and deletion, and preset 2 the matching pair
                    // for channels.
                    case "AuditMicrosoftTeamActivity1":
                        // Microsoft Team
                        SelectedCategories microsoftTeam = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "TeamCreated", EventDisplayName = "Created team" };
                        SelectedCategories microsoftTeam1 = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "TeamDeleted", EventDisplayName = "Deleted team" };
                        selectedEvents.Add(microsoftTeam);
                        selectedEvents.Add(microsoftTeam1);
                        break;
                    case "AuditMicrosoftTeamActivity2":
                        // Microsoft Teams Channel
                        SelectedCategories microsoftTeamsChannel = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "ChannelAdded", EventDisplayName = "Added channel" };
                        SelectedCategories microsoftTeamsChannel1 = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "ChannelDeleted", EventDisplayName = "Deleted channel" };
                        selectedEvents.Add(microsoftTeamsChannel);
                        selectedEvents.Add(microsoftTeamsChannel1);
                        break;
                    // Preset 3 adds the setting changes at three levels: organization, team and
                    // channel.
                    case "AuditMicrosoftTeamActivity3":
                        // Microsoft Settings Modifications
                        SelectedCategories microsoftTeamsSetting = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "OrganizationSettingChanged", EventDisplayName = "Changed organization setting" };
                        SelectedCategories microsoftTeamsSetting1 = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "TeamSettingChanged", EventDisplayName = "Changed team setting" };
                        SelectedCategories microsoftTeamsSetting2 = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "ChannelSettingChanged", EventDisplayName = "Changed channel setting" };
                        selectedEvents.Add(microsoftTeamsSetting);
                        selectedEvents.Add(microsoftTeamsSetting1);
                        selectedEvents.Add(microsoftTeamsSetting2);
                        break;
                    // Only the sign-in event is added, with no matching sign-out entry.
                    case "AuditMicrosoftTeamActivity4":
                        // User Sign
                        SelectedCategories teamsSessionStarted = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "TeamsSessionStarted", EventDisplayName = "User signed in to Teams" };
                        selectedEvents.Add(teamsSessionStarted);
                        break;
                    case "AuditMicrosoftTeamActivity5":
                        // Team Addition And Deletion
                        SelectedCategories teamAddition = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "MemberAdded", EventDisplayName = "Added members to team" };
                        SelectedCategories teamDeletion = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "MemberRemoved", EventDisplayName = "Removed members from team" };
                        selectedEvents.Add(teamAddition);
                        selectedEvents.Add(teamDeletion);
                        break;
                    // Preset 6 adds a single entry for role changes of members, separate from the
                    // add and remove entries of preset 5.
                    case "AuditMicrosoftTeamActivity6":
                        // Ownership Change
                        SelectedCategories teamsRoleChange = new SelectedCategories() { Category = "lstAuditMicrosoftTeam", Event = "MemberRoleChanged", EventDisplayName = "Changed role of members in team" };
                        selectedEvents.Add(teamsRoleChange);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Appends the content search and case entries, under the "lstAuditeDiscovery" category
        /// key, for one preset name. Presets 1 to 5 cover a search's life from creation through
        /// running, export and download, plus permission filters. Presets 6 and 7 cover case
        /// membership and administrators.
        /// </summary>
        private void eDiscoveryActivity(string SelectedNameReportName)
        {
            string MethodName = "ediscoveryactivities";
            try
            {
                switch (SelectedNameReportName)
                {
                    // Preset 1 covers creating and deleting a search. Starting, stopping and
                    // changing it belong to preset 2.
                    case "Auditediscovery1":
                        //Content Search
                        SelectedCategories Search1 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchCreated", EventDisplayName = "Created content search" };
                        SelectedCategories Search2 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchRemoved", EventDisplayName = "Deleted content search" };
                        selectedEvents.Add(Search1);
                        selectedEvents.Add(Search2);
                        break;
                    case "Auditediscovery2":
                        // Content Search Action
                        SelectedCategories SearchAction1 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchUpdated", EventDisplayName = "Changed content search" };
                        SelectedCategories SearchAction2 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchStarted", EventDisplayName = "Started content search" };
                        SelectedCategories SearchAction3 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchStopped", EventDisplayName = "Stopped content search" };
                        selectedEvents.Add(SearchAction1);
                        selectedEvents.Add(SearchAction2);
                        selectedEvents.Add(SearchAction3);
                        break;
                    // Preset 3 covers starting and removing an export, and preset 4 covers
                    // downloading the exported results.
                    case "Auditediscovery3":
                        // Content Search Export
                        SelectedCategories ExportContentSearch1 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchExported", EventDisplayName = "Started export of content search" };
                        SelectedCategories ExportContentSearch2 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "RemovedSearchExported", EventDisplayName = "Removed export of content search" };
                        selectedEvents.Add(ExportContentSearch1);
                        selectedEvents.Add(ExportContentSearch2);
                        break;
                    case "Auditediscovery4":
                        // Content Search Export Results
                        SelectedCategories ExportResults = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchResultDownloaded", EventDisplayName = "Downloaded export of content search" };
                        selectedEvents.Add(ExportResults);
                        break;
                    // Three filter entries are appended: created, deleted and changed. Note this
                    // order differs from the created, changed, deleted order a reader might
                    // expect.
                    case "Auditediscovery5":
                        // Content Search Filter
                        SelectedCategories contentSearchFilter1 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchPermissionCreated", EventDisplayName = "Created search permissions filter" };
                        SelectedCategories contentSearchFilter2 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchPermissionRemoved", EventDisplayName = "Deleted search permissions filter" };
                        SelectedCategories contentSearchFilter3 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "SearchPermissionUpdated", EventDisplayName = "Changed search permissions filter" };
                        selectedEvents.Add(contentSearchFilter1);
                        selectedEvents.Add(contentSearchFilter2);
                        selectedEvents.Add(contentSearchFilter3);
                        break;
                    // Preset 6 records membership changes, while preset 7 records administrators
                    // being created or deleted.
                    case "Auditediscovery6":
                        // Update Membership
                        SelectedCategories updateMemberShip1 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "CaseMemberUpdated", EventDisplayName = "Changed eDiscovery case membership" };
                        SelectedCategories updateMemberShip2 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "CaseAdminUpdated", EventDisplayName = "Changed eDiscovery administrator membership" };                    
                        selectedEvents.Add(updateMemberShip1);
                        selectedEvents.Add(updateMemberShip2);
                        break;
                    case "Auditediscovery7":
                        //Case Administration Activities
                        SelectedCategories caseAdministration1 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "CaseAdminAdded", EventDisplayName = "Created eDiscovery administrator" };
                        SelectedCategories caseAdministration2 = new SelectedCategories() { Category = "lstAuditeDiscovery", Event = "CaseAdminRemoved", EventDisplayName = "Deleted eDiscovery administrator" };
                        selectedEvents.Add(caseAdministration1);
                        selectedEvents.Add(caseAdministration2);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Returns the display text for a sharing event name. It covers the fifteen event names
        /// used by sharing presets 1 to 5. Any other name falls to the default case, and so does a
        /// null, because a switch on a null string matches no case.
        /// </summary>
        private string GetSharingEventDisplayName(string tagString)
        {
            switch (tagString)
            {
                case "AccessRequestCreated": // Event = "AccessRequestCreated", EventDisplayName = "Created access request"
                    return "Created access request";
                case "AccessRequestAccepted": // Event = "AccessRequestAccepted", EventDisplayName = "Accepted access request" 
                    return "Accepted access request";
                case "AccessRequestDenied": // Event = "AccessRequestDenied", EventDisplayName = "Denied access request"
                    return "Denied access request";
                case "CompanyLinkCreated": // Event = "CompanyLinkCreated", EventDisplayName = "Created a company shareable link" 
                    return "Created a company shareable link";
                case "CompanyLinkRemoved": // Event = "CompanyLinkRemoved", EventDisplayName = "Removed a company shareable link"
                    return "Removed a company shareable link";
                case "CompanyLinkUsed": // Event = "CompanyLinkUsed", EventDisplayName = "Used a company shareable link" 
                    return "Used a company shareable link";
                case "SharingInvitationCreated": // Event = "SharingInvitationCreated", EventDisplayName = "Created sharing invitation"
                    return "Created sharing invitation";
                case "SharingInvitationAccepted": // Event = "SharingInvitationAccepted", EventDisplayName = "Accepted sharing invitation"
                    return "Accepted sharing invitation";
                case "SharingInvitationRevoked": // Event = "SharingInvitationRevoked", EventDisplayName = "Withdrew sharing invitation" 
                    return "Withdrew sharing invitation";
                case "AnonymousLinkUsed": // Event = "AnonymousLinkUsed", EventDisplayName = "Used an anonymous link"
                    return "Used an anonymous link";
                case "AnonymousLinkUpdated": // Event = "AnonymousLinkUpdated", EventDisplayName = "Updated an anonymous link"
                    return "Updated an anonymous link";
                case "AnonymousLinkRemoved": // Event = "AnonymousLinkRemoved", EventDisplayName = "Removed an anonymous link",
                    return "Removed an anonymous link";
                case "AnonymousLinkCreated": // Event = "AnonymousLinkCreated", EventDisplayName = "Created an anonymous link"
                    return "Created an anonymous link";
                case "SharingSet": // Event = "SharingSet", EventDisplayName = "Shared file, folder, or site" 
                    return "Shared file, folder, or site";
                case "SharingRevoked": // Event = "SharingRevoked", EventDisplayName = "Unshared file, folder, or site"
                    return "Unshared file, folder, or site";

                // Unknown names give an empty string rather than an exception, so a caller cannot
                // tell an unknown name from a deliberately blank text.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reads the schedule type combo box and the monthly option buttons and returns the run
        /// type for CreateSchedule. Text that matches no case keeps the Daily default.
        /// </summary>
        private ScheduleTaskRunType GetScheduleTaskType()
        {
            // Daily is the starting value, so empty or unexpected combo text, or a failure inside
            // the try block, still returns a usable run type.
            ScheduleTaskRunType scheduleTaskRunType = ScheduleTaskRunType.Daily;

            try
            {
                // The match is on the shown text, case-sensitive, so renaming an entry in the
                // combo box means changing the matching case here.
                switch (drpScheduleType.Text)
                {
                    case "Daily":
                        scheduleTaskRunType = ScheduleTaskRunType.Daily;
                        break;
                    case "Once":
                        scheduleTaskRunType = ScheduleTaskRunType.Once;
                        break;
                    case "Weekly":
                        scheduleTaskRunType = ScheduleTaskRunType.Weekly;
                        break;
                    // "Monthly" covers two run types. With OptDay checked it returns
                    // MonthlyByDays. Otherwise, for example when the week-based option is chosen,
                    // it returns MonthlyByWeeks.
                    case "Monthly":
                        if (OptDay.Checked == true)
                        {
                            scheduleTaskRunType = ScheduleTaskRunType.MonthlyByDays;
                        }
                        else
                        {
                            scheduleTaskRunType = ScheduleTaskRunType.MonthlyByWeeks;
                        }
                        break;
                    case "At System startup":
                        scheduleTaskRunType = ScheduleTaskRunType.AtSystemstartup;
                        break;
                    case "At Logon":
                        scheduleTaskRunType = ScheduleTaskRunType.AtLogon;
                        break;
                    case "When idle":
                        scheduleTaskRunType = ScheduleTaskRunType.WhenIdle;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetScheduleTaskType", ex.Message);
            }

            // The value is returned outside the try block, so the caller gets a run type even
            // after a logged failure.
            return scheduleTaskRunType;
        }

        /// <summary>
        /// Builds a task definition from the form, checks the weekly and monthly choices, and saves
        /// it. When the form is in edit mode it first deletes the existing task of the same name.
        /// The action runs AuditTaskRunner.exe from the application's startup folder, with the task
        /// name in quotes as its argument. A failed check shows a warning and returns before
        /// anything is deleted or saved.
        /// </summary>
        private void CreateSchedule(string taskName, string userName, string password)
        {
            // This object gathers everything for the task: name, account, action list and trigger
            // list. It is created before the try block and is what finally gets saved.
            ScheduleTaskSettings SettigsArguments = new ScheduleTaskSettings();

            try
            {
                string selectedWeekDays = null;

                SettigsArguments.ScheduleTaskName = taskName;
                SettigsArguments.UserName = userName;
                SettigsArguments.Password = password;
                // The schedule is switched on both here and on the trigger built below.
                SettigsArguments.EnableSchedule = true;

                ScheduleTaskAction taskAction = new ScheduleTaskAction();

                // The quoted task name is the only argument the runner gets, so quoting keeps a
                // name with spaces together as one argument.
                string arg = Common.DoubleQuoted(taskName);
                taskAction.ScheduleTaskRunnerArguments = arg;
                // The runner's path is built from Application.StartupPath, so the runner must sit
                // in the same folder as this program.
                taskAction.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\AuditTaskRunner.exe";
                SettigsArguments.Actions = new List<ScheduleTaskAction>();
                SettigsArguments.Actions.Add(taskAction);

                // A single trigger is built from the schedule controls. It is added to the
                // settings only just before saving.
                ScheduleTrigger settings = new ScheduleTrigger();
                settings.EnableSchedule = true;

                // The type comes from GetScheduleTaskType, so the monthly split is decided there
                // by OptDay and not in this switch.
                ScheduleTaskRunType selectedScheduleType = GetScheduleTaskType();
                switch (selectedScheduleType)
                {
                    case ScheduleTaskRunType.Daily:
                        settings.ScheduleRunType = ScheduleTaskRunType.Daily;
                        // The NumericUpDown value is a decimal turned into text and then into an
                        // int. A value with a fractional part would make int.Parse throw. The
                        // outer catch logs that, and no task is saved.
                        settings.DaysInterval = int.Parse(this.UdDay.Value.ToString());
                        settings.StartDateTime = dtpStartTime.Value;
                        break;
                    case ScheduleTaskRunType.Weekly:
                        settings.ScheduleRunType = ScheduleTaskRunType.Weekly;
                        settings.StartDateTime = dtpStartTime.Value;
                        // The weeks interval comes from UDWeek in the same way as the days
                        // interval above.
                        settings.WeeksInterval = int.Parse(UDWeek.Value.ToString());
                        selectedWeekDays = string.Empty;
                        // The ticked days are joined in order from Sunday to Saturday. Each check
                        // for an empty string adds the " | " separator only after the first name.
                        // For example, ticking Monday and Friday gives "Monday | Friday".
                        selectedWeekDays = chkSunday.Checked ? "Sunday" : "";
                        selectedWeekDays += chkMonday.Checked ? (selectedWeekDays != string.Empty ? " | " : "") + "Monday" : "";
                        selectedWeekDays += chkTuesday.Checked ? (selectedWeekDays != string.Empty ? " | " : "") + "Tuesday" : "";
                        selectedWeekDays += chkWednessday.Checked ? (selectedWeekDays != string.Empty ? " | " : "") + "Wednesday" : "";
                        selectedWeekDays += chkThursday.Checked ? (selectedWeekDays != string.Empty ? " | " : "") + "Thursday" : "";
                        selectedWeekDays += chkFriday.Checked ? (selectedWeekDays != string.Empty ? " | " : "") + "Friday" : "";
                        selectedWeekDays += chkSaturday.Checked ? (selectedWeekDays != string.Empty ? " | " : "") + "Saturday" : "";
                        // With no day ticked the warning is shown and no schedule is registered.
                        if (string.IsNullOrEmpty(selectedWeekDays))
                        {
                            MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        else
                        {
                            // The joined days are upper-cased, so the example "Monday | Friday" is
                            // stored as "MONDAY | FRIDAY".
                            settings.SelectedWeekDays = selectedWeekDays.ToUpper();
                        }
                        break;
                    case ScheduleTaskRunType.MonthlyByDays:
                        settings.ScheduleRunType = ScheduleTaskRunType.MonthlyByDays;
                        // The day of the month is stored as text from UDMonthDay. It is not parsed
                        // here.
                        settings.DaysOfMonth = UDMonthDay.Value.ToString();
                        settings.StartDateTime = dtpStartTime.Value;
                        // _selectedMonths is filled outside this method. When it is null or empty
                        // the warning is shown and no schedule is registered.
                        if (string.IsNullOrEmpty(_selectedMonths))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        else
                        {
                            settings.SelectedMonths = _selectedMonths;
                        }
                        break;
                    case ScheduleTaskRunType.MonthlyByWeeks:
                        settings.ScheduleRunType = ScheduleTaskRunType.MonthlyByWeeks;
                        // Monthly by weeks stores the combo texts as shown, the week part and the
                        // day name, without checking them. Only the month list is checked below.
                        settings.SelectedWeekParts = cboWeek.Text;
                        settings.SelectedWeekDays = cboday.Text;
                        settings.StartDateTime = dtpStartTime.Value;
                        if (string.IsNullOrEmpty(_selectedMonths))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        else
                        {
                            settings.SelectedMonths = _selectedMonths;
                        }
                        break;
                    // A one-time run takes its date from DtpOnce and its time from dtpStartTime.
                    case ScheduleTaskRunType.Once:
                        settings.ScheduleRunType = ScheduleTaskRunType.Once;
                        string time = string.Empty;
                        // The date and time are joined as short-format strings. The time keeps
                        // only what the culture's short time format shows, so seconds are usually
                        // dropped.
                        time = DtpOnce.Value.ToShortDateString() + " " + dtpStartTime.Value.ToShortTimeString();
                        // The text is parsed with the same current culture that formatted it, so
                        // the date and time parts are read back in the same order.
                        settings.StartDateTime = Convert.ToDateTime(time, System.Globalization.CultureInfo.CurrentCulture);
                        break;
                    case ScheduleTaskRunType.AtSystemstartup:
                        settings.ScheduleRunType = ScheduleTaskRunType.AtSystemstartup;
                        break;
                    case ScheduleTaskRunType.AtLogon:
                        settings.ScheduleRunType = ScheduleTaskRunType.AtLogon;
                        break;
                    // An idle trigger gets the idle minutes twice: as an int on the trigger and as
                    // text ending in " Minutes" on the task settings. For example, 10 in UDMin
                    // becomes 10 and "10 Minutes". It is also marked to run only while the machine
                    // is idle.
                    case ScheduleTaskRunType.WhenIdle:
                        settings.ScheduleRunType = ScheduleTaskRunType.WhenIdle;
                        settings.StartDateTime = dtpStartTime.Value;
                        // This reads the control's Text, not its Value, so the text as typed must
                        // parse as a whole number.
                        settings.IdleInterval = int.Parse(UDMin.Text.ToString());
                        SettigsArguments.IsRunOnIdleOnly = true;
                        SettigsArguments.IdleInterval = UDMin.Text.ToString() + " Minutes";
                        break;
                }

                // In edit mode the old task is deleted by name before the new one is saved,
                // because both use the same task name.
                if (isEditMode == true)
                {
                    SettigsArguments.DeleteTask(SettigsArguments.ScheduleTaskName);
                }

                // This inner try block catches save failures on their own, so they can set
                // scheduleExists as well as being logged.
                try
                {
                    string result = string.Empty;
                    SettigsArguments.Triggers = new List<ScheduleTrigger>();
                    SettigsArguments.Triggers.Add(settings);
                    // The trigger list is attached just before saving, so the single trigger built
                    // above is the only one the task gets. Any message the save reports comes back
                    // in result, which is not read here.
                    SettigsArguments.SaveSettings(ref result);
                    // The XML copy is written only after SaveSettings returns. If the save throws,
                    // this step is skipped.
                    ScheduleSettingsXml(SettigsArguments);
                }
                catch (Exception ex)
                {
                    // A save failure sets scheduleExists to true and logs the message. The
                    // exception goes no further.
                    scheduleExists = true;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Failures outside the save, such as a parse error while reading the controls, are
                // logged here and no task is saved.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", ex.Message);
            }

        }

        /// <summary>
        /// Lets the user choose an export path in a save dialog and puts it in txtExportPath only
        /// when the dialog returns OK. Cancelling leaves the earlier path in place.
        /// </summary>
        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            SaveFileDialog objSaveDialog = new SaveFileDialog();
            // An existing file can be chosen without a confirmation prompt.
            objSaveDialog.OverwritePrompt = false;
            // Three export types are offered: CSV, Excel workbook and HTML page. The chosen filter
            // is not read here, so the format can only be told from the file name's extension.
            objSaveDialog.Filter = "Csv file (*.csv)|*.csv|Excel file (*.xlsx)|*.xlsx|Web page (*.html)|*.html";
            if (objSaveDialog.ShowDialog(this) == DialogResult.OK)
                txtExportPath.Text = objSaveDialog.FileName;
        }

        /// <summary>
        /// Turns the date pickers on or off to match the date range choice. Index 7 turns on only
        /// the "from" picker, index 8 turns on both pickers, and any other index leaves both off.
        /// </summary>
        private void cmbDateRangeNewUserReports_SelectedIndexChanged(object sender, EventArgs e)
        {
            string MethodName = "cmbDateRangeNewUserReports_SelectedIndexChanged";
            try
            {
                // Both pickers are turned off first so that leaving "Between" for another option
                // also turns off the pickers it had turned on.
                dtFromPickerNewUserReports.Enabled = false;
                dtToPickerNewUserReports.Enabled = false;
                if (cmbDateRangeNewUserReports.SelectedIndex == 7) // On
                {
                    dtFromPickerNewUserReports.Enabled = true;
                }
                else if (cmbDateRangeNewUserReports.SelectedIndex == 8) // Between
                {
                    dtFromPickerNewUserReports.Enabled = true;
                    dtToPickerNewUserReports.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Shows the user picker button only while the specific-users option is checked.
        /// </summary>
        private void rdbAllUsersNewUserReports_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // The button is hidden first and then shown again only if
                // rdbSpecificUsersNewUserReports is checked. The result depends on that option's
                // state, not on which control raised the event.
                btnSelectUserNewUserReports.Visible = false;

                if (rdbSpecificUsersNewUserReports.Checked == true)
                {
                    btnSelectUserNewUserReports.Visible = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rdbAllUsersNewUserReports_CheckedChanged", ex.Message);
            }
        }

        /// <summary>
        /// Opens the user picker as a modal dialog, with the stored account details and external
        /// lookup turned on.
        /// </summary>
        private void btnSelectUserNewUserReports_Click(object sender, EventArgs e)
        {
            string MethodName = "btnSelectUserNewUserReports_Click";
            try
            {
                // The picker is created with false passed to its constructor, and Reports is set
                // to 5 before it is shown.
                UserPickerMain pickerMain = new UserPickerMain(false);
                pickerMain.Reports = 5;
                pickerMain.blnExternal = true;
                pickerMain.UserName = Valuestore.UserName;
                pickerMain.Password = Valuestore.Password;          
                // ShowDialog blocks until the picker closes. Its result is not read here.
                pickerMain.ShowDialog();
                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// When disposing is true, releases the designer's component container, if one exists,
        /// before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base Dispose runs in both cases, so the form's own handles are released whether
            // or not components were disposed.
            base.Dispose(disposing);
        }
    }
}
