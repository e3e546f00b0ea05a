/*
 * Builds the list of audit events that a named report asks for. Each method switches on
 * SelectedNameReportName and, for the names it recognises, appends SelectedCategories entries to
 * selectedEvents, each holding a category list name, an event tag and a readable label. Most cases
 * add a fixed set of entries. A few copy the tags already held in FileSelectedEvents and label
 * them through one of the three lookup methods near the end. SelectedNameReportName must be set
 * before any method is called, and FileSelectedEvents too for the copying cases; a name with no
 * case adds nothing, and exceptions are logged rather than rethrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for NamedReports.xaml
    /// </summary>
    public partial class NamedReports : UserControl
    {
        /// <summary>
        /// selects Sharing Activities
        /// </summary>
        /// <remarks></remarks>
        private void SharingActivities()
        {
            // Fills selectedEvents for the sharing reports; every entry it adds uses the
            // lstAuditSharing category. Each report name has a twin ending in SP that falls
            // through to the same case, so both spellings yield identical entries. ProcedureName
            // is only the tag that the catch block passes to the error log.
            string ProcedureName = "SharingActivities";

            // The try wraps the whole switch. If an Add throws part way through a case, the
            // entries already appended stay in selectedEvents, the rest of that case is skipped,
            // and the catch only logs.
            try
            {
                // Matching is ordinal and case sensitive, as for any C# string switch. A null
                // name, or one with no case here, leaves the switch without a default and so adds
                // nothing and logs nothing.
                switch (SelectedNameReportName)
                {
                    // Access request report: three fixed entries, appended in the order created,
                    // accepted, denied.
                    case "AuditSharing1":
                    case "AuditSharing1SP":
                        // Event holds the tag and EventDisplayName its label. These labels are the
                        // same text that GetSharingEventDisplayName returns for the same tags, so
                        // fixed and copied sharing entries read alike.
                        SelectedCategories SharingEventCreated = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "AccessRequestCreated",
                            EventDisplayName = "Created access request"
                        };
                        SelectedCategories SharingEventAccepted = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "AccessRequestAccepted",
                            EventDisplayName = "Accepted access request"
                        };
                        SelectedCategories SharingEventDenied = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "AccessRequestDenied",
                            EventDisplayName = "Denied access request"
                        };
                        // This method does not clear selectedEvents first, so whatever earlier
                        // calls put there is kept alongside these entries, in the order of these
                        // Add calls.
                        selectedEvents.Add(SharingEventCreated);
                        selectedEvents.Add(SharingEventAccepted);
                        selectedEvents.Add(SharingEventDenied);
                        break;
                    // Company shareable link report: created, used and removed, appended in that
                    // order.
                    case "AuditSharing2":
                    case "AuditSharing2SP":
                        SelectedCategories CompanyLinkCreated = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "CompanyLinkCreated",
                            EventDisplayName = "Created a company shareable link"
                        };
                        SelectedCategories CompanyLinkUsed = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "CompanyLinkUsed",
                            EventDisplayName = "Used a company shareable link"
                        };
                        SelectedCategories CompanyLinkRemoved = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "CompanyLinkRemoved",
                            EventDisplayName = "Removed a company shareable link"
                        };
                        selectedEvents.Add(CompanyLinkCreated);
                        selectedEvents.Add(CompanyLinkUsed);
                        selectedEvents.Add(CompanyLinkRemoved);
                        break;
                    // Sharing invitation report adds two entries. The withdrawn invitation is a
                    // separate report, AuditSharing7.
                    case "AuditSharing3":
                    case "AuditSharing3SP":
                        SelectedCategories SharingInvitationCreated = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "SharingInvitationCreated",
                            EventDisplayName = "Created sharing invitation"
                        };
                        SelectedCategories SharingInvitationAccepted = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "SharingInvitationAccepted",
                            EventDisplayName = "Accepted sharing invitation"
                        };
                        selectedEvents.Add(SharingInvitationCreated);
                        selectedEvents.Add(SharingInvitationAccepted);
                        break;
                    // Anonymous link report has the largest fixed set in this method: four
                    // entries, appended as created, used, updated, removed.
                    case "AuditSharing4":
                    case "AuditSharing4SP":
                        SelectedCategories AnonymousLinkCreated = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "AnonymousLinkCreated",
                            EventDisplayName = "Created an anonymous link"
                        };
                        SelectedCategories AnonymousLinkUsed = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "AnonymousLinkUsed",
                            EventDisplayName = "Used an anonymous link"
                        };
                        SelectedCategories AnonymousLinkUpdated = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "AnonymousLinkUpdated",
                            EventDisplayName = "Updated an anonymous link"
                        };
                        SelectedCategories AnonymousLinkRemoved = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "AnonymousLinkRemoved",
                            EventDisplayName = "Removed an anonymous link"
                        };
                        selectedEvents.Add(AnonymousLinkCreated);
                        selectedEvents.Add(AnonymousLinkUsed);
                        selectedEvents.Add(AnonymousLinkUpdated);
                        selectedEvents.Add(AnonymousLinkRemoved);
                        break;
                    // Share and unshare report. GetEventDisplayName and GetSharingEventDisplayName
                    // both map these two tags to the same labels used here.
                    case "AuditSharing5":
                    case "AuditSharing5SP":
                        SelectedCategories SharingSet = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "SharingSet",
                            EventDisplayName = "Shared file, folder, or site"
                        };
                        SelectedCategories SharingRevoked = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "SharingRevoked",
                            EventDisplayName = "Unshared file, folder, or site"
                        };
                        selectedEvents.Add(SharingSet);
                        selectedEvents.Add(SharingRevoked);
                        break;
                    // This report takes its tags from FileSelectedEvents instead of fixed values
                    // and adds one entry per tag, in the collection's order.
                    case "AuditSharing6":
                    case "AuditSharing6SP":
                        // An empty collection adds nothing. A null one makes the foreach throw,
                        // and the catch below logs the message.
                        foreach (string Tagstring in FileSelectedEvents)
                        {
                            // The label comes from GetSharingEventDisplayName, so a tag that
                            // method does not list is labelled by its default branch. For example,
                            // FileAccessed would get Added permission level to site collection.
                            SelectedCategories FileSelectedCollection = new SelectedCategories
                            {
                                Category = "lstAuditSharing",
                                Event = Tagstring,
                                EventDisplayName = GetSharingEventDisplayName(Tagstring)
                            };
                            // No check is made for tags already in selectedEvents. A tag listed
                            // twice in FileSelectedEvents yields two entries.
                            this.selectedEvents.Add(FileSelectedCollection);
                        }
                        break;
                    // Withdrawn invitation report: a single entry.
                    case "AuditSharing7":
                    case "AuditSharing7SP":
                        SelectedCategories SharingInvitationRevoked = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "SharingInvitationRevoked",
                            EventDisplayName = "Withdrew sharing invitation"
                        };
                        selectedEvents.Add(SharingInvitationRevoked);
                        break;
                    // Permission level report: a single entry. Its label is also what
                    // GetSharingEventDisplayName returns for any tag it does not recognise.
                    case "AuditSharing8":
                    case "AuditSharing8SP":
                        SelectedCategories PermissionLevelAdded = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "PermissionLevelAdded",
                            EventDisplayName = "Added permission level to site collection"
                        };
                        selectedEvents.Add(PermissionLevelAdded);
                        break;                   
                    // Secure link report: created, deleted and used, appended in that order.
                    case "AuditSharing9":
                    case "AuditSharing9SP":
                        SelectedCategories SecureLinkCreated = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "SecureLinkCreated",
                            EventDisplayName = "Created secure link"
                        };
                        SelectedCategories SecureLinkDeleted = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "SecureLinkDeleted",
                            EventDisplayName = "Deleted secure link"
                        };
                        SelectedCategories SecureLinkUsed = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "SecureLinkUsed",
                            EventDisplayName = "Used secure link"
                        };
                        selectedEvents.Add(SecureLinkCreated);
                        selectedEvents.Add(SecureLinkDeleted);
                        selectedEvents.Add(SecureLinkUsed);
                        break;
                    // Report on users added to or removed from secure links: two entries, added
                    // then removed.
                    case "AuditSharing10":
                    case "AuditSharing10SP":
                        SelectedCategories AddedToSecureLink = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "AddedToSecureLink",
                            EventDisplayName = "User added to secure link"
                        };
                        SelectedCategories RemovedFromSecureLink = new SelectedCategories
                        {
                            Category = "lstAuditSharing",
                            Event = "RemovedFromSecureLink",
                            EventDisplayName = "User removed from secure link"
                        };
                        selectedEvents.Add(AddedToSecureLink);
                        selectedEvents.Add(RemovedFromSecureLink);
                        break;
                }
            }
            catch (Exception error)
            {
                // Only the exception message is written, together with ModuleName from elsewhere
                // in the class and this method's ProcedureName. Nothing is rethrown, so the method
                // returns normally after logging.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, ProcedureName, error.Message);
            }
        }



        /// <summary>
        /// selects microsoft teams activities
        /// </summary>
        /// <remarks></remarks>
        private void MicrosoftTeamsActivities()
        {
            // Fills selectedEvents for the team collaboration reports, all under
            // lstAuditMicrosoftTeam. Unlike the sharing, file and folder methods, these report
            // names have no SP twins, so only the exact names below are recognised.
            string ProcedureName = "microsoftteamsactivities";

            try
            {
                // No case here reads FileSelectedEvents, so the entries added depend only on the
                // report name.
                switch (SelectedNameReportName)
                {
                    // Team lifecycle report: created, then deleted.
                    case "AuditMicrosoftTeamActivity1":
                        SelectedCategories TeamCreated = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "TeamCreated",
                            EventDisplayName = "Created team"
                        };
                        // The Event text is passed on exactly as written. Anything that
                        // compares it must match character for character.
                        SelectedCategories TeamDeleted = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "TeamDeleted",
                            EventDisplayName = "Deleted team"
                        };
                        selectedEvents.Add(TeamCreated);
                        selectedEvents.Add(TeamDeleted);
                        break;
                    // Channel report: added, then deleted.
                    case "AuditMicrosoftTeamActivity2":
                        SelectedCategories ChannelAdded = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "ChannelAdded",
                            EventDisplayName = "Added channel"
                        };
                        SelectedCategories ChannelDeleted = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "ChannelDeleted",
                            EventDisplayName = "Deleted channel"
                        };
                        selectedEvents.Add(ChannelAdded);
                        selectedEvents.Add(ChannelDeleted);
                        break;
                    // Settings report covers three scopes, appended in the order organization,
                    // team, channel.
                    case "AuditMicrosoftTeamActivity3":
                        SelectedCategories OrganizationSettingChanged = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "OrganizationSettingChanged",
                            EventDisplayName = "Changed organization setting"
                        };
                        SelectedCategories TeamSettingChanged = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "TeamSettingChanged",
                            EventDisplayName = "Changed team setting"
                        };
                        SelectedCategories ChannelSettingChanged = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "ChannelSettingChanged",
                            EventDisplayName = "Changed channel setting"
                        };
                        selectedEvents.Add(OrganizationSettingChanged);
                        selectedEvents.Add(TeamSettingChanged);
                        selectedEvents.Add(ChannelSettingChanged);
                        break;
                    // Sign-in report: one entry.
                    case "AuditMicrosoftTeamActivity4":
                        SelectedCategories TeamsSessionStarted = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "TeamsSessionStarted",
                            EventDisplayName = "User signed in to Teams"
                        };
                        selectedEvents.Add(TeamsSessionStarted);
                        break;
                    // Membership report: members added, then removed. Role changes within a team
                    // are the separate report AuditMicrosoftTeamActivity6.
                    case "AuditMicrosoftTeamActivity5":
                        SelectedCategories MemberAdded = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "MemberAdded",
                            EventDisplayName = "Added members to team"
                        };
                        SelectedCategories MemberRemoved = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "MemberRemoved",
                            EventDisplayName = "Removed members from team"
                        };
                        selectedEvents.Add(MemberAdded);
                        selectedEvents.Add(MemberRemoved);
                        break;
                    // Role change report: a single entry.
                    case "AuditMicrosoftTeamActivity6":
                        SelectedCategories MemberRoleChanged = new SelectedCategories
                        {
                            Category = "lstAuditMicrosoftTeam",
                            Event = "MemberRoleChanged",
                            EventDisplayName = "Changed role of members in team"
                        };
                        selectedEvents.Add(MemberRoleChanged);
                        break;
                }
            }
            catch (Exception error)
            {
                // Handled as in the other methods: the message is logged under this method's tag,
                // nothing is rethrown, and entries added before the failure stay.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, ProcedureName, error.Message);
            }
        }

        /// <summary>
        /// selects eDiscovery Activities
        /// </summary>
        /// <remarks></remarks>
        private void eDiscoveryActivities()
        {
            // Fills selectedEvents for the content search and case reports, with every entry under
            // lstAuditeDiscovery. Seven report names are handled, none of them has an SP twin, and
            // none reads FileSelectedEvents.
            string ProcedureName = "ediscoveryactivities";

            try
            {
                // The names begin Auditediscovery with a lower-case e after Audit. Because the
                // switch is case sensitive, a differently cased name matches nothing.
                switch (SelectedNameReportName)
                {
                    // Search lifecycle report: created, then removed.
                    case "Auditediscovery1":
                        SelectedCategories SearchCreated = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchCreated",
                            EventDisplayName = "Created content search"
                        };
                        SelectedCategories SearchRemoved = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchRemoved",
                            EventDisplayName = "Deleted content search"
                        };
                        selectedEvents.Add(SearchCreated);
                        selectedEvents.Add(SearchRemoved);
                        break;
                    // Search run report: updated, started and stopped, in that order.
                    case "Auditediscovery2":
                        SelectedCategories SearchUpdated = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchUpdated",
                            EventDisplayName = "Changed content search"
                        };
                        SelectedCategories SearchStarted = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchStarted",
                            EventDisplayName = "Started content search"
                        };
                        SelectedCategories SearchStopped = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchStopped",
                            EventDisplayName = "Stopped content search"
                        };

                        selectedEvents.Add(SearchUpdated);
                        selectedEvents.Add(SearchStarted);
                        selectedEvents.Add(SearchStopped);
                        break;
                    // Export report: export started, then export removed.
                    case "Auditediscovery3":
                        SelectedCategories SearchExported = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchExported",
                            EventDisplayName = "Started export of content search"
                        };
                        SelectedCategories RemovedSearchExported = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "RemovedSearchExported",
                            EventDisplayName = "Removed export of content search"
                        };
                        selectedEvents.Add(SearchExported);
                        selectedEvents.Add(RemovedSearchExported);
                        break;
                    // Download of exported search results: one entry.
                    case "Auditediscovery4":
                        SelectedCategories SearchResultDownloaded = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchResultDownloaded",
                            EventDisplayName = "Downloaded export of content search"
                        };
                        selectedEvents.Add(SearchResultDownloaded);
                        break;
                    // Permission filter report: created, removed and updated, appended in that
                    // order.
                    case "Auditediscovery5":
                        SelectedCategories SearchPermissionCreated = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchPermissionCreated",
                            EventDisplayName = "Created search permissions filter"
                        };
                        SelectedCategories SearchPermissionRemoved = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchPermissionRemoved",
                            EventDisplayName = "Deleted search permissions filter"
                        };
                        SelectedCategories SearchPermissionUpdated = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "SearchPermissionUpdated",
                            EventDisplayName = "Changed search permissions filter"
                        };
                        selectedEvents.Add(SearchPermissionCreated);
                        selectedEvents.Add(SearchPermissionRemoved);
                        selectedEvents.Add(SearchPermissionUpdated);
                        break;
                    // Membership change report, for case members and for case administrators.
                    case "Auditediscovery6":
                        SelectedCategories CaseMemberUpdated = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "CaseMemberUpdated",
                            EventDisplayName = "Changed eDiscovery case membership"
                        };
                        SelectedCategories CaseAdminUpdated = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "CaseAdminUpdated",
                            EventDisplayName = "Changed eDiscovery administrator membership"
                        };
                        selectedEvents.Add(CaseMemberUpdated);
                        selectedEvents.Add(CaseAdminUpdated);
                        break;
                    // Administrator report: added, then removed. Changes to existing administrator
                    // membership are in Auditediscovery6 instead.
                    case "Auditediscovery7":
                        SelectedCategories CaseAdminAdded = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "CaseAdminAdded",
                            EventDisplayName = "Created eDiscovery administrator"
                        };
                        SelectedCategories CaseAdminRemoved = new SelectedCategories
                        {
                            Category = "lstAuditeDiscovery",
                            Event = "CaseAdminRemoved",
                            EventDisplayName = "Deleted eDiscovery administrator"
                        };
                        selectedEvents.Add(CaseAdminAdded);
                        selectedEvents.Add(CaseAdminRemoved);
                        break;
                }
            }
            catch (Exception error)
            {
                // Logged with this method's tag, after which the method returns normally.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, ProcedureName,
                    error.Message);
            }
        }

        /// <summary>
        /// selects synchronization activities
        /// </summary>
        /// <remarks></remarks>
        private void SynchronizationActivities()
        {
            // Fills selectedEvents for the sync client reports under lstAuditSync. Three report
            // names are handled, each adding a fixed pair of entries, and none has an SP twin.
            string ProcedureName = "SynchronizationActivities";

            try
            {
                // A name outside the three cases leaves selectedEvents as it was.
                switch (SelectedNameReportName)
                {
                    // Client permission report: one allowed tag and one blocked tag.
                    case "AuditSynchronization1":
                        SelectedCategories ManagedSyncClientAllowed = new SelectedCategories
                        {
                            Category = "lstAuditSync",
                            Event = "ManagedSyncClientAllowed",
                            EventDisplayName = "Allowed computer to sync files"
                        };
                        SelectedCategories UnmanagedSyncClientBlocked = new SelectedCategories
                        {
                            Category = "lstAuditSync",
                            Event = "UnmanagedSyncClientBlocked",
                            EventDisplayName = "Blocked computer from syncing files"
                        };
                        this.selectedEvents.Add(ManagedSyncClientAllowed);
                        this.selectedEvents.Add(UnmanagedSyncClientBlocked);
                        break;
                    // Download report: full and partial downloads are separate tags, and this
                    // report lists both.
                    case "AuditSynchronization2":
                        SelectedCategories FileSyncDownloadedFull = new SelectedCategories
                        {
                            Category = "lstAuditSync",
                            Event = "FileSyncDownloadedFull",
                            EventDisplayName = "Downloaded files to computer"
                        };
                        SelectedCategories FileSyncDownloadedPartial = new SelectedCategories
                        {
                            Category = "lstAuditSync",
                            Event = "FileSyncDownloadedPartial",
                            EventDisplayName = "Downloaded file changes to computer"
                        };
                        this.selectedEvents.Add(FileSyncDownloadedFull);
                        this.selectedEvents.Add(FileSyncDownloadedPartial);
                        break;
                    // Upload report, built like the download one: the full tag, then the partial
                    // tag.
                    case "AuditSynchronization3":
                        SelectedCategories FileSyncUploadedFull = new SelectedCategories
                        {
                            Category = "lstAuditSync",
                            Event = "FileSyncUploadedFull",
                            EventDisplayName = "Uploaded files to document library"
                        };
                        SelectedCategories FileSyncUploadedPartial = new SelectedCategories
                        {
                            Category = "lstAuditSync",
                            Event = "FileSyncUploadedPartial",
                            EventDisplayName = "Uploaded file changes to document library"
                        };
                        this.selectedEvents.Add(FileSyncUploadedFull);
                        this.selectedEvents.Add(FileSyncUploadedPartial);
                        break;
                }
            }
            catch (Exception error)
            {
                // As elsewhere, only the message is logged and the exception goes no further.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, ProcedureName,
                    error.Message);
            }
        }

        /// <summary>
        /// selects file activities
        /// </summary>
        /// <remarks></remarks>
        private void FolderActivities()
        {
            // Every entry added here uses lstAuditFile and file tags. The folder tags under
            // lstAuditFolder come from FoldersInteractiveModeActivity. Each report name has an SP
            // twin that falls through to the same case.
            string ProcedureName = "FolderActivities";

            try
            {
                // Thirteen report numbers are handled. AuditFolder8 and AuditFolder9 copy
                // FileSelectedEvents; the rest add fixed entries.
                switch (SelectedNameReportName)
                {
                    // Check-in report: checked in, checked out and check-out discarded, in that
                    // order.
                    case "AuditFolder1":
                    case "AuditFolder1SP":
                        SelectedCategories FileCheckedIn = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileCheckedIn",
                            EventDisplayName = "Checked in file"
                        };
                        SelectedCategories FileCheckedOut = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileCheckedOut",
                            EventDisplayName = "Checked out file"
                        };
                        SelectedCategories FileCheckOutDiscarded = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileCheckOutDiscarded",
                            EventDisplayName = "Discarded file Check out"
                        };
                        this.selectedEvents.Add(FileCheckedIn);
                        this.selectedEvents.Add(FileCheckedOut);
                        this.selectedEvents.Add(FileCheckOutDiscarded);
                        break;
                    // Copy and move report: two entries.
                    case "AuditFolder2":
                    case "AuditFolder2SP":
                        SelectedCategories FileCopied = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileCopied",
                            EventDisplayName = "Copied file"
                        };

                        SelectedCategories FileMoved = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileMoved",
                            EventDisplayName = "Moved file"
                        };
                        this.selectedEvents.Add(FileCopied);
                        this.selectedEvents.Add(FileMoved);

                        break;
                    // Download and upload report: two entries, download first.
                    case "AuditFolder3":
                    case "AuditFolder3SP":
                        SelectedCategories FileDownloaded = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDownloaded",
                            EventDisplayName = "Downloaded file"
                        };
                        SelectedCategories FileUploaded = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileUploaded",
                            EventDisplayName = "Uploaded file"
                        };
                        this.selectedEvents.Add(FileDownloaded);
                        this.selectedEvents.Add(FileUploaded);
                        break;
                    // Access report: accessed, modified and renamed.
                    case "AuditFolder4":
                    case "AuditFolder4SP":
                        SelectedCategories FileAccessed = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileAccessed",
                            EventDisplayName = "Accessed file"
                        };
                        SelectedCategories FileModified = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileModified",
                            EventDisplayName = "Modified file"
                        };
                        SelectedCategories FileRenamed = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileRenamed",
                            EventDisplayName = "Renamed file"
                        };
                        this.selectedEvents.Add(FileAccessed);
                        this.selectedEvents.Add(FileModified);
                        this.selectedEvents.Add(FileRenamed);
                        break;
                    // Delete and restore report: two entries.
                    case "AuditFolder5":
                    case "AuditFolder5SP":
                        SelectedCategories FileDeleted = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDeleted",
                            EventDisplayName = "Deleted file"
                        };
                        SelectedCategories FileRestored = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileRestored",
                            EventDisplayName = "Restored file"
                        };
                        this.selectedEvents.Add(FileDeleted);
                        this.selectedEvents.Add(FileRestored);
                        break;
                    // Access-only report: the FileAccessed entry from AuditFolder4, on its own.
                    case "AuditFolder6":
                    case "AuditFolder6SP":
                        // The local name has a suffix because all case sections of a C# switch
                        // share one declaration space, so a second local called FileAccessed would
                        // not compile.
                        SelectedCategories FileAccessed1 = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileAccessed",
                            EventDisplayName = "Accessed file"
                        };
                        this.selectedEvents.Add(FileAccessed1);
                        break;
                    // Download-only report: one entry, with the same tag and label as in
                    // AuditFolder3.
                    case "AuditFolder7":
                    case "AuditFolder7SP":
                        // Suffixed for the same reason as FileAccessed1.
                        SelectedCategories FileDownloaded1 = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDownloaded",
                            EventDisplayName = "Downloaded file"
                        };
                        this.selectedEvents.Add(FileDownloaded1);
                        break;
                    // Copies every tag in FileSelectedEvents under lstAuditFile, with labels from
                    // GetEventDisplayName.
                    case "AuditFolder8":
                    case "AuditFolder8SP":
                        foreach (string Tagstring in FileSelectedEvents)
                        {
                            // Worked example: tags FileMoved and FileUploaded give the labels
                            // Moved file and, through the default branch, Uploaded file.
                            SelectedCategories FileSelectedCollection = new SelectedCategories
                            {
                                Category = "lstAuditFile",
                                Event = Tagstring,
                                EventDisplayName = GetEventDisplayName(Tagstring)
                            };
                            this.selectedEvents.Add(FileSelectedCollection);
                        }
                        break;
                    // Copies FileSelectedEvents like AuditFolder8, but takes labels from
                    // GetListTopNEventDisplayName, whose text differs for most tags. Listing the
                    // SP name first makes no difference to matching.
                    case "AuditFolder9SP":
                    case "AuditFolder9":
                        foreach (string Tagstring in FileSelectedEvents)
                        {
                            // Example: tag FileCheckedIn gets the label fileCheckedin, and an
                            // unlisted tag such as FileUploaded gets fileUploaded.
                            SelectedCategories EventListTopN = new SelectedCategories
                            {
                                Category = "lstAuditFile",
                                Event = Tagstring,
                                EventDisplayName = GetListTopNEventDisplayName(Tagstring)
                            };
                            selectedEvents.Add(EventListTopN);
                        }
                        break;
                    // Recycle bin report: first-stage deletions, then second-stage deletions.
                    case "AuditFolder10":
                    case "AuditFolder10SP":
                        SelectedCategories FileDeletedFirstStageRecycleBin = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDeletedFirstStageRecycleBin",
                            EventDisplayName = "Deleted file from recycle bin"
                        };
                        SelectedCategories FileDeletedSecondStageRecycleBin = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileDeletedSecondStageRecycleBin",
                            EventDisplayName = "Deleted file from Second Stage recycle bin"
                        };
                        this.selectedEvents.Add(FileDeletedFirstStageRecycleBin);
                        this.selectedEvents.Add(FileDeletedSecondStageRecycleBin);
                        break;
                    // Version recycling report: all versions, all minor versions, then a single
                    // version.
                    case "AuditFolder11":
                    case "AuditFolder11SP":
                        SelectedCategories FileVersionsAllRecycled = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileVersionsAllRecycled",
                            EventDisplayName = "Recycled all versions of file"
                        };
                        SelectedCategories FileVersionsAllMinorsRecycled = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileVersionsAllMinorsRecycled",
                            EventDisplayName = "Recycled all minor versions of file"
                        };
                        SelectedCategories FileVersionRecycled = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileVersionRecycled",
                            EventDisplayName = "Recycled version of file"
                        };
                        this.selectedEvents.Add(FileVersionsAllRecycled);
                        this.selectedEvents.Add(FileVersionsAllMinorsRecycled);
                        this.selectedEvents.Add(FileVersionRecycled);
                        break;
                    // Malware detection report: one entry.
                    case "AuditFolder12":
                    case "AuditFolder12SP":
                        SelectedCategories FileMalwareDetected = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "FileMalwareDetected",
                            EventDisplayName = "Detected malware in file"
                        };
                        this.selectedEvents.Add(FileMalwareDetected);
                        break;
                    // Page view report: one entry.
                    case "AuditFolder13":
                    case "AuditFolder13SP":
                        SelectedCategories PageViewed = new SelectedCategories
                        {
                            Category = "lstAuditFile",
                            Event = "PageViewed",
                            EventDisplayName = "Viewed page"
                        };
                        this.selectedEvents.Add(PageViewed);
                        break;
                }
            }
            catch (Exception error)
            {
                // Logged under the FolderActivities tag; the method then returns normally.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, ProcedureName,
                    error.Message);

            }
        }

        /// <summary>
        /// selects folder activities
        /// </summary>
        /// <remarks></remarks>
        private void FoldersInteractiveModeActivity()
        {
            // Fills selectedEvents for the folder reports, using lstAuditFolder and Folder tags.
            // The log tag is FoldersActivities. Each case is reached by two names that differ by
            // more than a suffix, such as AuditFoldersin1 and AuditFolders1SP, and each needs an
            // exact match.
            string ProcedureName = "FoldersActivities";

            try
            {
                switch (SelectedNameReportName)
                {
                    // Copy and move report. The locals are named File... but hold the folder tags
                    // FolderCopied and FolderMoved. Their names only need to be unique within this
                    // switch.
                    case "AuditFoldersin1":
                    case "AuditFolders1SP":
                        SelectedCategories FileCopied = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderCopied",
                            EventDisplayName = "Copied folder"
                        };
                        SelectedCategories FileMoved = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderMoved",
                            EventDisplayName = "Moved folder"
                        };
                        selectedEvents.Add(FileCopied);
                        selectedEvents.Add(FileMoved);
                        break;
                    // Modify and rename report: two entries.
                    case "AuditFoldersin2":
                    case "AuditFolders2SP":
                        SelectedCategories FileModified = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderModified",
                            EventDisplayName = "Modified folder"
                        };
                        SelectedCategories FileRenamed = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderRenamed",
                            EventDisplayName = "Renamed folder"
                        };
                        selectedEvents.Add(FileModified);
                        selectedEvents.Add(FileRenamed);
                        break;
                    // Create, delete and restore report: three entries, in that order.
                    case "AuditFoldersin3":
                    case "AuditFolders3SP":
                        SelectedCategories FileCreated = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderCreated",
                            EventDisplayName = "Created folder"
                        };
                        SelectedCategories FileDeleted = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderDeleted",
                            EventDisplayName = "Deleted folder"
                        };
                        SelectedCategories FileRestored = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderRestored",
                            EventDisplayName = "Restored folder"
                        };
                        selectedEvents.Add(FileCreated);
                        selectedEvents.Add(FileDeleted);
                        selectedEvents.Add(FileRestored);
                        break;
                    // Folder recycle bin report: first-stage, then second-stage.
                    case "AuditFoldersin4":
                    case "AuditFolders4SP":
                        SelectedCategories FolderDeletedFirstStageRecycleBin = new SelectedCategories
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderDeletedFirstStageRecycleBin",
                            EventDisplayName = "Deleted folder from recycle bin"
                        };
                        // The empty parentheses and the trailing comma in this initializer are
                        // optional C# syntax and change nothing.
                        SelectedCategories FolderDeletedSecondStageRecycleBin = new SelectedCategories()
                        {
                            Category = "lstAuditFolder",
                            Event = "FolderDeletedSecondStageRecycleBin",
                            EventDisplayName = "Deleted folder from second-stage recycle bin",
                        };
                        selectedEvents.Add(FolderDeletedFirstStageRecycleBin);
                        selectedEvents.Add(FolderDeletedSecondStageRecycleBin);
                        break;
                }
            }
            catch (Exception error)
            {
                // Logged under the FoldersActivities tag; nothing is rethrown.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, ProcedureName,
                    error.Message);

            }

        }

        /// <summary>
        /// Maps an event tag to its readable label with an ordinal, case-sensitive switch. Tags
        /// come in two shapes: single words such as FileMoved, and phrases with spaces such as Add
        /// member to group. Both are matched exactly. Any unlisted tag, including a null string,
        /// takes the default branch, so FileUploaded returns Uploaded file, and so does fileMoved
        /// in lower case.
        /// </summary>
        private string GetEventDisplayName(string tagString)
        {
            // Called by the AuditFolder8 and AuditGroup3 copying cases. The fixed cases in this
            // file set their labels directly instead of calling this method.
            switch (tagString)
            {
                case "FileCheckedIn":
                    return "Checked in file";
                case "FileCheckedOut":
                    return "Checked out file";
                case "FileCheckOutDiscarded":
                    return "Discarded file checkout";
                case "FileCopied":
                    return "Copied file";
                case "FileDeleted":
                    return "Deleted file";
                case "FileDownloaded":
                    return "Downloaded file";
                case "FileAccessed":
                    return "Accessed file";
                case "FileModified":
                    return "Modified file";
                case "FileMoved":
                    return "Moved file";
                case "FileRenamed":
                    return "Renamed file";
                case "FileRestored":
                    return "Restored file";
                // Group, site and sharing tags sit beside the file tags, so this one lookup labels
                // the group report's tags as well as the file report's.
                case "GroupAdded":
                    return "Created group";
                case "GroupRemoved":
                    return "Deleted group";
                case "GroupUpdated":
                    return "Updated group";
                case "SiteCollectionAdminAdded":
                    return "Added site collection admin";
                case "SiteCollectionCreated":
                    return "Created site collection";
                case "SitePermissionsModified":
                    return "Modified site permissions";
                case "AddedToGroup":
                    return "Added user or group to SharePoint group";
                case "RemovedFromGroup":
                    return "Removed user or group from SharePoint group";
                case "SharingSet":
                    return "Shared file, folder, or site";
                case "SharingRevoked":
                    return "Unshared file, folder, or site";
                case "MailboxLogin":
                    return "User signed in to mailbox";
                case "SendAs":
                    return "Sent message using Send As permissions";
                case "SendOnBehalf":
                    return "Sent message using Send On Behalf permissions";
                // From here the tags contain spaces and are matched exactly, spaces and case
                // included. For example, Add user and add user are different keys.
                case "Add user":
                    return "Added user";
                case "Delete user":
                    return "Deleted user";
                case "Reset user password":
                    return "Reset user password";
                case "Change user password":
                    return "Changed user password";
                case "Update user":
                    return "Updated user";
                case "Add group":
                    return "Added group";
                case "Add member to group":
                    return "Added member to group";
                case "Update group":
                    return "Updated group";
                case "Remove member from group":
                    return "Removed member from group";
                case "Delete group":
                    return "Deleted group";
                case "Add member to role":
                    return "Added member to role";
                case "Remove member from role":
                    return "Removed a user from a directory role";
                // Sign-in tags map to activity labels; PasswordLogonInitialAuthUsingPassword maps
                // to Accounts locked activity.
                case "UserLoggedIn":
                    return "User login activity";
                case "UserLoginFailed":
                    return "Failed login activity";
                case "PasswordLogonInitialAuthUsingPassword":
                    return "Accounts locked activity";
                case "FileDeletedFirstStageRecycleBin":
                    return "Deleted file from recycle bin";
                case "FileDeletedSecondStageRecycleBin":
                    return "Deleted file from Second Stage recycle bin";
                case "FileVersionsAllRecycled":
                    return "Recycled all versions of file";
                case "FileVersionsAllMinorsRecycled":
                    return "Recycled all minor versions of file";
                case "FileVersionRecycled":
                    return "Recycled version of file";
                case "FileMalwareDetected":
                    return "Detected malware in file";
                case "PageViewed":
                    return "Viewed page";
                // Every unlisted tag reaches this branch, so a misspelt tag is labelled Uploaded
                // file instead of causing an error.
                default:
                    return "Uploaded file";
            }
        }

        /// <summary>
        /// A second tag-to-text map, used by AuditFolder9 and AuditRole3. Its values are shaped
        /// differently from GetEventDisplayName: some tags map to a form starting in lower case,
        /// some map to themselves, and group and member tags map to phrases such as Add group.
        /// Unlisted tags, and null, fall to the default and return fileUploaded.
        /// </summary>
        private string GetListTopNEventDisplayName(string tagstring)
        {
            // Values are returned exactly as written, letter case and spacing included, so any
            // code comparing them must use the same text.
            switch (tagstring)
            {
                case "FileCheckedIn":
                    return "fileCheckedin";
                case "FileCheckedOut":
                    return "fileCheckedout";
                case "FileCheckOutDiscarded":
                    return "FileCheckOutDiscarded";
                case "FileCopied":
                    return "fileCopied";
                case "FileDeleted":
                    return "fileDeleted";
                case "FileDownloaded":
                    return "fileDownloaded";
                case "FileAccessed":
                    return "fileAccessed";
                case "FileModified":
                    return "fileModified";
                case "FileMoved":
                    return "fileMoved";
                case "FileRenamed":
                    return "fileRenamed";
                case "FileRestored":
                    return "fileRestored";
                // Example: GroupAdded returns Add group, which is the text GroupActivities uses as
                // the Event tag for AuditGroup1.
                case "GroupAdded":
                    return "Add group";
                case "GroupRemoved":
                    return "Delete group";
                case "GroupUpdated":
                    return "Update group";
                case "SiteCollectionAdminAdded":
                    return "SiteCollectionAdminAdded";
                case "SiteCollectionCreated":
                    return "SiteCollectionCreated ";
                case "SitePermissionsModified":
                    return "SitePermissionsModified";
                // AddedToGroup and RemovedFromGroup map to Add member to group and Remove member
                // from group, the Event tags that AuditGroup2 uses.
                case "AddedToGroup":
                    return "Add member to group";
                case "RemovedFromGroup":
                    return "Remove member from group";
                case "SharingSet":
                    return "SharingSet";
                case "SharingRevoked":
                    return "SharingRevoked";
                case "MailboxLogin":
                    return "MailboxLogin";
                case "SendAs":
                    return "SendAs";
                case "SendOnBehalf":
                    return "SendOnBehalf";
                // Phrase tags mostly map to themselves, as Add user returns Add user. A few change
                // form: Change user password returns Changed user password.
                case "Add user":
                    return "Add user";
                case "Delete user":
                    return "Delete user";
                case "Reset user password":
                    return "Reset user password";
                case "Change user password":
                    return "Changed user password";
                case "Update user":
                    return "Update user";
                case "Add group":
                    return "Add group";
                case "Add member to group":
                    return "Added member to group";
                case "Update group":
                    return "Update group ";
                case "Remove member from group":
                    return "Removed member from group";
                case "Delete group":
                    return "Delete group";
                case "Add member to role":
                    return "Add member to role";
                case "Remove member from role":
                    return "Remove role member from role";
                case "FileDeletedFirstStageRecycleBin":
                    return "FileDeletedFirstStageRecycleBin";
                case "FileDeletedSecondStageRecycleBin":
                    return "FileDeletedSecondStageRecycleBin";
                case "FileVersionsAllRecycled":
                    return "FileVersionsAllRecycled";
                case "FileVersionsAllMinorsRecycled":
                    return "FileVersionsAllMinorsRecycled";
                case "FileVersionRecycled":
                    return "FileVersionRecycled";
                case "FileMalwareDetected":
                    return "FileMalwareDetected";
                case "PageViewed":
                    return "PageViewed";
                // Unlisted tags, FileUploaded among them, return fileUploaded here.
                default:
                    return "fileUploaded";
            }
        }

        /// <summary>
        /// Label lookup for the sharing tags, used only by the AuditSharing6 copying case. Every
        /// tag that SharingActivities adds by hand has a case here with the same label text.
        /// </summary>
        private string GetSharingEventDisplayName(string tagString)
        {
            switch (tagString)
            {
                case "AccessRequestCreated":
                    return "Created access request";
                case "AccessRequestAccepted":
                    return "Accepted access request";
                case "AccessRequestDenied":
                    return "Denied access request";
                case "CompanyLinkCreated":
                    return "Created a company shareable link";
                case "CompanyLinkRemoved":
                    return "Removed a company shareable link";
                case "CompanyLinkUsed":
                    return "Used a company shareable link";
                case "SharingInvitationCreated":
                    return "Created sharing invitation";
                case "SharingInvitationAccepted":
                    return "Accepted sharing invitation";
                case "SharingInvitationRevoked":
                    return "Withdrew sharing invitation";
                case "AnonymousLinkUsed":
                    return "Used an anonymous link";
                case "AnonymousLinkUpdated":
                    return "Updated an anonymous link";
                case "AnonymousLinkRemoved":
                    return "Removed an anonymous link";
                case "AnonymousLinkCreated":
                    return "Created an anonymous link";
                case "SharingSet":
                    return "Shared file, folder, or site";
                case "SharingRevoked":
                    return "Unshared file, folder, or site";
                case "PermissionLevelAdded":
                    return "Added permission level to site collection";
                case "SecureLinkCreated":
                    return "Created secure link";
                case "SecureLinkDeleted":
                    return "Deleted secure link";
                case "SecureLinkUsed":
                    return "Used secure link";
                case "AddedToSecureLink":
                    return "User added to secure link";
                case "RemovedFromSecureLink":
                    return "User removed from secure link";
                // Any other tag, or null, gets the PermissionLevelAdded label, so an unknown tag
                // cannot be told apart from that event by its label alone.
                default:
                    return "Added permission level to site collection";
            }
        }


        private void RoleActivities()
        {
            // Fills selectedEvents for the directory role reports under lstAuditRole. Only
            // AuditRole1 and AuditRole3 are handled; any other role report name adds nothing.
            string ProcedureName = "RoleActivities";

            try
            {
                switch (SelectedNameReportName)
                {
                    // Fixed pair: add member and remove member. Both tags are phrases containing
                    // spaces.
                    case "AuditRole1":
                        SelectedCategories RoleMemberAdded = new SelectedCategories
                        {
                            Category = "lstAuditRole",
                            Event = "Add member to role",
                            EventDisplayName = "Added member to role"
                        };
                        SelectedCategories RoleMemberRemoved = new SelectedCategories
                        {
                            Category = "lstAuditRole",
                            Event = "Remove member from role",
                            EventDisplayName = "Removed a user from a directory role"
                        };
                        this.selectedEvents.Add(RoleMemberAdded);
                        this.selectedEvents.Add(RoleMemberRemoved);
                        break;
                    // Copies FileSelectedEvents under lstAuditRole, with labels from
                    // GetListTopNEventDisplayName. So Add member to role keeps its own text, while
                    // Remove member from role is labelled Remove role member from role.
                    case "AuditRole3":
                        foreach (string Tagstring in this.FileSelectedEvents)
                        {
                            SelectedCategories FileSelectedCollection = new SelectedCategories
                            {
                                Category = "lstAuditRole",
                                Event = Tagstring,
                                EventDisplayName = GetListTopNEventDisplayName(Tagstring)
                            };
                            this.selectedEvents.Add(FileSelectedCollection);
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                // Logged under the RoleActivities tag, and the method then returns normally.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, ProcedureName,
                    error.Message);
            }
        }

        /// <summary>
        /// selects group activities
        /// </summary>
        /// <remarks></remarks>
        private void GroupActivities()
        {
            // Fills selectedEvents for the group reports under lstAuditGroup, using phrase tags
            // such as Add group rather than single-word tags like GroupAdded.
            string ProcedureName = "GroupActivities";

            try
            {
                switch (this.SelectedNameReportName)
                {
                    // Group lifecycle report: added, updated and deleted, in that order.
                    case "AuditGroup1":
                        SelectedCategories GroupAdded = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Add group",
                            EventDisplayName = "Added group"
                        };
                        SelectedCategories GroupUpdated = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Update group",
                            EventDisplayName = "Updated group"
                        };
                        SelectedCategories GroupRemoved = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Delete group",
                            EventDisplayName = "Deleted group"
                        };
                        this.selectedEvents.Add(GroupAdded);
                        this.selectedEvents.Add(GroupUpdated);
                        this.selectedEvents.Add(GroupRemoved);
                        break;
                    // Membership report: member added, then removed. The trailing comma in the
                    // second initializer is optional syntax.
                    case "AuditGroup2":
                        SelectedCategories AddedToGroup = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Add member to group",
                            EventDisplayName = "Added member to group"
                        };
                        SelectedCategories RemovedFromGroup = new SelectedCategories
                        {
                            Category = "lstAuditGroup",
                            Event = "Remove member from group",
                            EventDisplayName = "Removed member from group",
                        };
                        this.selectedEvents.Add(AddedToGroup);
                        this.selectedEvents.Add(RemovedFromGroup);
                        break;
                    // Copies FileSelectedEvents under lstAuditGroup, labelled by
                    // GetEventDisplayName, unlike AuditRole3, which uses
                    // GetListTopNEventDisplayName. Example: the tag Update group is labelled
                    // Updated group, and GroupUpdated also gives Updated group.
                    case "AuditGroup3":
                        foreach (string Tagstring in this.FileSelectedEvents)
                        {
                            SelectedCategories FileSelectedCollection = new SelectedCategories
                            {
                                Category = "lstAuditGroup",
                                Event = Tagstring,
                                EventDisplayName = GetEventDisplayName(Tagstring)
                            };
                            this.selectedEvents.Add(FileSelectedCollection);
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                // Logged and not rethrown, like the other methods; entries added before the
                // failure remain.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, ProcedureName,
                    error.Message);
            }
        }
    }
}
