/*
 * Filters, resets and opens the report lists of the window's navigation panes. A search shows one
 * area's expanders and items, then collapses each item whose caption (the first AccessText of its
 * Grid) lacks the search text in any letter case. It also collapses the expander that
 * GetExpanderName gives for each list left with nothing visible. The button handler routes by Tag
 * to that area's reset, which closes the expanders and shows every item, and then restores the
 * "Search" placeholder that the searches skip. Selection handlers record the chosen item in
 * lstItemCollection around ClearSelection and open it with AddNewTabItem or, for conversation
 * reports, through a user picker. Caught exceptions are logged through ErrorLog, not rethrown.
 */
using Mail_Analytics;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.DataVisualization.Charting;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    public partial class MainUI : Window, IActions
    {
        /// <summary>
        /// Filters the two Teams lists by txtTeamsSearch. Nothing changes when the box holds the
        /// placeholder "Search" or only whitespace, so the lists keep whatever an earlier search or
        /// reset left. Otherwise it runs in three passes: open both expanders, show every list and
        /// item, then hide the items that don't match and the expander of any list that ends up
        /// with nothing visible. For example, the text "usage" keeps an item captioned "Channel
        /// Usage", because both are lowercased before the substring test.
        /// </summary>
        private void SearchTeamsReports()
        {
            var sourceFunctionName = "SearchTeamsReports";
            // Number of lists found with no visible item during this call. It starts at zero on
            // each search and is compared with 12 after every list to choose the panel width.
            int expandercount = 0;
            try
            {
                // The placeholder test is exact and case-sensitive: a typed lower-case "search" is
                // used as a filter, while "Search" is not.
                if (this.txtTeamsSearch.Text != "Search" && this.txtTeamsSearch.Text.Trim() != "")
                {
                    // Expanders are shown and opened before filtering, so ones collapsed by an
                    // earlier search come back and matching items are in view without further
                    // clicks.
                    foreach (var item in new Expander[] { this.TeamsReportsExpander, this.TeamsSecurityReportsExpander })
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsExpanded = true;
                    }
                    var lstBoxes = new ListBox[] { this.lstteams, this.lstteamsSecurity };

                    // This first pass makes every item visible. It matters for items the filter
                    // below can't read: their test throws, the catch logs it, and they stay
                    // visible from this pass instead of keeping a state left by a previous search.
                    foreach (var item in lstBoxes)
                    {
                        item.Visibility = Visibility.Visible;

                        foreach (ListBoxItem lbItem in item.Items)
                        {
                            lbItem.Visibility = Visibility.Visible;
                        }
                    }

                    foreach (var item in lstBoxes)
                    {
                        // Each list has its own try, so a failure in one list is logged and the
                        // remaining list is still filtered.
                        try
                        {
                            foreach (ListBoxItem lbItem in item.Items)
                            {

                                try
                                {
                                    // The caption is the first child of the item's Grid content
                                    // and must be an AccessText; any other shape yields null and a
                                    // NullReferenceException. Matching is a plain substring test
                                    // on lowercased text, so "sec" matches both "Security Summary"
                                    // and "Teams Security".
                                    if ((((lbItem.Content as Grid).Children[0] as AccessText).Text.ToLower().Contains(this.txtTeamsSearch.Text.ToLower()) || this.txtTeamsSearch.Text.Trim() == string.Empty))
                                    {
                                        lbItem.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        lbItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                                }
                            }
                            // Counts the items left visible after filtering. A list with no items
                            // at all also gives zero, so its expander is collapsed as well.
                            if ((from lbItem in item.Items.Cast<ListBoxItem>()
                                 where lbItem.Visibility == Visibility.Visible
                                 select lbItem).ToList().Count == 0)
                            {
                                // The expander is found by the list's Name, so renaming a list
                                // means updating the switch in GetExpanderName; a name it doesn't
                                // match collapses ExchangeFavourites.
                                this.GetExpanderName(item.Name).Visibility = Visibility.Collapsed;
                                expandercount = expandercount + 1;
                            }
                            // Width is set after every list, so the last list decides it: 302 when
                            // exactly 12 lists have been collapsed so far, otherwise the width is
                            // pinned to its current rendered ActualWidth.
                            if (expandercount == 12)
                            {
                                this.scrollVisible.Width = 302;
                            }
                            else
                            {
                                this.scrollVisible.Width = this.scrollVisible.ActualWidth;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
        }
        /// <summary>
        /// Same three-pass filter as SearchTeamsReports, applied to the audit area with
        /// txtAuditSearch: 14 expanders are opened and 17 lists filtered. The 17 lists are the same
        /// set that ResetAuditSearch restores, so a reset undoes everything this search can hide.
        /// </summary>
        private void SearchAuditReports()
        {
            var sourceFunctionName = "SearchAuditReports";
            int expandercount = 0;
            try
            {
                if (this.txtAuditSearch.Text != "Search" && this.txtAuditSearch.Text.Trim() != "")
                {
                    foreach (var item in new Expander[] { this.AuditFolderActivities, this.AuditFoldersinActivities, this.AuditSharingActivities, this.AuditSynchronizationActivities, this.AuditSitePermission, this.AuditMailbox, this.AuditUserAdmin, this.AuditGroupActivites, this.AuditRoleActivities,this.AuditSchedule, this.AuditsiteAdministration, this.AuditUserAdministrationActivites, this.AuditMicrosoftTeams, this.eDiscoveryActivities })
                    {
                        item.Visibility = Visibility.Visible;
                        item.IsExpanded = true;
                    }
                    var lstBoxes = new ListBox[] { this.lstAuditFile, this.lstAuditFolder, this.lstAuditSharing, this.lstAuditSync, this.lstAuditSPAdmin, this.lstAuditMailbox, this.lstAuditUser, this.lstAuditGroup, this.lstAuditRole, this.lstAuditSchedule, this.lstAuditSitePermission, this.lstAuditMicrosoftTeam, this.lstAuditeDiscovery, this.lstAuditApplication, this.lstEventQuery, this.lstEventQueryCollector, this.lstEventQueryCollectorSP };

                    foreach (var item in lstBoxes)
                    {
                        item.Visibility = Visibility.Visible;

                        foreach (ListBoxItem lbItem in item.Items)
                        {
                            lbItem.Visibility = Visibility.Visible;
                        }
                    }

                    foreach (var item in lstBoxes)
                    {
                        try
                        {
                            foreach (ListBoxItem lbItem in item.Items)
                            {
                                try
                                {
                                    // Same caption read and case-insensitive substring test as the
                                    // Teams search. An item whose content isn't a Grid with an
                                    // AccessText first child stays visible from the first pass,
                                    // and the error is logged.
                                    if ((((lbItem.Content as Grid).Children[0] as AccessText).Text.ToLower().Contains(this.txtAuditSearch.Text.ToLower()) || this.txtAuditSearch.Text.Trim() == string.Empty))
                                    {
                                        lbItem.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        lbItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                                }
                            }
                            if ((from lbItem in item.Items.Cast<ListBoxItem>()
                                 where lbItem.Visibility == Visibility.Visible
                                 select lbItem).ToList().Count == 0)
                            {
                                this.GetExpanderName(item.Name).Visibility = Visibility.Collapsed;
                                expandercount = expandercount + 1;
                            }
                            // This is an equality test, not a threshold: the width becomes 302
                            // only while the running count is exactly 7, and after an eighth
                            // collapsed list the else branch applies again.
                            if (expandercount == 7)
                            {
                                this.scrollVisible.Width = 302;
                            }
                            else
                            {
                                this.scrollVisible.Width = this.scrollVisible.ActualWidth;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
        }
        /// <summary>
        /// Handles the search buttons of all areas, told apart by the button's Tag. Each known Tag
        /// resets its area's expanders and items, then puts the "Search" placeholder back, which
        /// the search methods treat as no filter. An unknown Tag does nothing. A sender that isn't
        /// a Button, or a null Tag, throws a NullReferenceException, which is logged.
        /// </summary>
        private void btnExchangeSearch_Click(object sender, RoutedEventArgs e)
        {
            var sourceFunctionName = "btnExchangeSearch_Click";

            try
            {
                switch ((sender as Button).Tag.ToString())
                {
                    case "Exchg":
                        ResetExchangeSearch();
                        this.txtExchangeSearch.Text = "Search";
                        break;
                    case "SP":
                        ResetSharePointSearch();
                        this.txtSPSearch.Text = "Search";
                        break;
                    case "Audit":
                        ResetAuditSearch();
                        this.txtAuditSearch.Text = "Search";
                        break;
                    case "Manager":
                        ResetManagerSearch();
                        this.txtManagerSearch.Text = "Search";
                        break;
                    case "Migration_Planning":
                        ResetMigrationPlanningSearch();
                        this.txtMigrationSearch.Text = "Search";
                        break;
                    case "Teams":
                        ResetTeamsSearch();
                        this.txtTeamsSearch.Text = "Search";
                        break;
                    default:
                        break;
                }
            }            
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
        }
        /// <summary>
        /// Restores the five migration planning expanders to closed but visible, shows every item
        /// of their lists, then clears the selection. ClearSelection sits outside the try, so it
        /// still runs after a logged failure above, and an exception it throws reaches the caller.
        /// </summary>
        private void ResetMigrationPlanningSearch()
        {
            string methodname = "ResetMigrationPlanningSearch";
            try
            {
                foreach (var item in new Expander[] { Active_Directory_Analysis, Permission_Report, Exchange_Settings, Mailbox_Report, PublicFolder_Analysis })
                {
                    // Each expander and each list has its own try, so one failing control doesn't
                    // stop the rest from being restored.
                    try
                    {
                        item.IsExpanded = false;
                        item.Visibility = Visibility.Visible;
                    }
                    catch (Exception Exe)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, Exe.Message);
                    }
                }

                // Only the items' visibility is restored here; the lists' own Visibility is left
                // as it is.
                foreach (var item in new ListBox[] { tabActiveDirectoryCategory, tabPermissionAnalysisCategory, tabExhcangeSettingsCategory, tabMailboxAnalysisCategory, tabPublicFolderAnalysisCategory })
                {
                    try
                    {
                        foreach (ListBoxItem lbItems in item.Items)
                        {
                            lbItems.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception Exe)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, Exe.Message);
                    }
                }
            }
            catch (Exception Exe)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, Exe.Message);
            }
            ClearSelection();
        }
        /// <summary>
        /// Same restore as the migration planning reset, for the manager area: seven expanders and
        /// seven lists, followed by ClearSelection outside the try.
        /// </summary>
        private void ResetManagerSearch()
        {
            var sourceFunctionName = "ResetManagerSearch";
            try
            {
                foreach (var item in new Expander[] { this.ManageLicenses, this.ManageMailBoxes, this.ManageAdmin, this.UserReports, this.ManagerReports, this.DashBoardSummary1, this.ManagerSchedule })
                {
                    try
                    {
                        item.IsExpanded = false;
                        item.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
                foreach (var item in new ListBox[] { this.tabManager, this.tabMigratePerm, this.tabAdminManager, this.SecurityImpactReport, this.license2, this.lstvwIndividualChartDisplay1, this.Managerschedule1 })
                {
                    try
                    {
                        foreach (ListBoxItem lbItem in item.Items)
                        {
                            lbItem.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
            this.ClearSelection();
        }
        /// <summary>
        /// Restores the audit area after a search: the same 14 expanders become closed but visible,
        /// and every item of the same 17 lists is shown. Unlike the manager and migration planning
        /// resets, it leaves the current selection alone.
        /// </summary>
        private void ResetAuditSearch()
        {
            var sourceFunctionName = "ResetAuditSearch";
            try
            {
                foreach (var item in new Expander[] { this.AuditFolderActivities, this.AuditFoldersinActivities, this.AuditSharingActivities, this.AuditSynchronizationActivities, this.AuditSitePermission, this.AuditMailbox, this.AuditUserAdmin, this.AuditGroupActivites, this.AuditRoleActivities, this.AuditSchedule, this.AuditsiteAdministration, this.AuditUserAdministrationActivites, this.AuditMicrosoftTeams, this.eDiscoveryActivities })
                {
                    try
                    {
                        item.IsExpanded = false;
                        item.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
                foreach (var item in new ListBox[] { this.lstAuditFile, this.lstAuditFolder, this.lstAuditSharing, this.lstAuditSync, this.lstAuditSPAdmin, this.lstAuditMailbox, this.lstAuditUser, this.lstAuditGroup, this.lstAuditRole, this.lstAuditSchedule, this.lstAuditSitePermission, this.lstAuditMicrosoftTeam, this.lstAuditeDiscovery, this.lstAuditApplication, this.lstEventQuery, this.lstEventQueryCollector, this.lstEventQueryCollectorSP })
                {
                    try
                    {
                        foreach (ListBoxItem lbItem in item.Items)
                        {
                            lbItem.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
        }
        /// <summary>
        /// Restores the SharePoint area: ten expanders become closed and visible, and every item of
        /// ten lists is shown. The selection is left as it is.
        /// </summary>
        private void ResetSharePointSearch()
        {
            var sourceFunctionName = "ResetSharePointSearch";
            try
            {
                foreach (var item in new Expander[] { this.SharePointFavourites, this.SharePointConfigurationSettings, this.SecurityGroup, this.InventoryGroup, this.OneDriveReport, this.SharepointScheduleReport, this.AuditFolderActivitiesSP, this.AuditSiteAdminSP, this.AuditSharingActivitiesSP, this.ExternalSharingReport })
                {
                    try
                    {
                        item.IsExpanded = false;
                        item.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
                foreach (var item in new ListBox[] { this.spschedule1, this.SharepointOneDriveReport, this.inventory1, this.security1, this.configuration1, this.lstSharePointFavourites, this.lstAuditFileSP, this.lstAuditSPAdminSP, this.lstAuditSharingSP, this.SharepointExternalSharing })
                {
                    try
                    {
                        foreach (ListBoxItem lbItem in item.Items)
                        {
                            lbItem.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
        }
        /// <summary>
        /// Restores the Exchange area: 16 expanders become closed and visible, and every item of 16
        /// lists is shown. The selection is left as it is.
        /// </summary>
        private void ResetExchangeSearch()
        {
            var sourceFunctionName = "ResetExchangeSearch";
            try
            {
                foreach (var item in new Expander[] { this.ExchangeFavourites, this.DashBoardSummary, this.MailBoxGroup, this.MailItemGroup, this.groups, this.publicfolders, this.ExchangeLicenseGroups, this.ExchangeSecurityReports, this.AnalyticsReport, this.MailSizeReports, this.MailAttachmentsReports, this.MailVolumeGrowthReports, this.Schedule, this.Conversation,this.ResourceMailbox,this.TrafficLogs })
                {
                    try
                    {
                        item.IsExpanded = false;
                        item.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
                foreach (var item in new ListBox[] { this.schedule1, this.ExchangeSecurityReport, this.license1, this.publicfolders1, this.groups1, this.mailitem1, this.mailbox1, this.lstExchgFavourites, this.lstvwIndividualChartDisplay, this.lstMailVolumeReport, this.lstMailSizeReport, this.lstMailAttachmentReports, this.lstMailGrowthReport, this.conversation_reports,this.lstResourceMailbox,this.traffic_logs })
                {
                    try
                    {
                        foreach (ListBoxItem lbItem in item.Items)
                        {
                            lbItem.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
        }
        /// <summary>
        /// Undoes SearchTeamsReports: both Teams expanders become closed but visible, and every
        /// item of both Teams lists is shown again.
        /// </summary>
        private void ResetTeamsSearch()
        {
            var sourceFunctionName = "ResetTeamsSearch";
            try
            {
                foreach (var item in new Expander[] { this.TeamsReportsExpander, this.TeamsSecurityReportsExpander })
                {
                    try
                    {
                        item.IsExpanded = false;
                        item.Visibility = Visibility.Visible;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
                
                foreach (var item in new ListBox[] { this.lstteams, this.lstteamsSecurity })
                {
                    
                    try
                    {
                        foreach (ListBoxItem lbItem in item.Items)
                        {
                            lbItem.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
        }
        /// <summary>
        /// Maps a list's Name to the expander around it; the searches use it to collapse an
        /// expander once its list shows nothing. The string switch is exact and case-sensitive.
        /// lstAuditApplication and lstAuditUserAdministrationActivites both map to
        /// AuditUserAdministrationActivites.
        /// </summary>
        private Expander GetExpanderName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstMailVolumeReport":
                    return this.AnalyticsReport;
                case "lstMailSizeReport":
                    return this.MailSizeReports;
                case "lstMailAttachmentReports":
                    return this.MailAttachmentsReports;
                case "lstMailGrowthReport":
                    return this.MailVolumeGrowthReports;
                case "lstResourceMailbox":
                    return this.ResourceMailbox;
                case "schedule1":
                    return this.Schedule;
                case "ExchangeSecurityReport":
                    return this.ExchangeSecurityReports;
                case "license1":
                    return this.ExchangeLicenseGroups;
                case "publicfolders1":
                    return this.publicfolders;
                case "groups1":
                    return this.groups;
                case "mailitem1":
                    return this.MailItemGroup;
                case "conversation_reports":
                    return this.Conversation;
                case "SharepointExternalSharing":
                    return this.ExternalSharingReport;
                case "lstAuditSharing":
                    return this.AuditSharingActivities;
                case "lstAuditSync":
                    return this.AuditSynchronizationActivities;
                case "lstAuditSharingSP":
                    return this.AuditSharingActivitiesSP;
                case "mailbox1":
                    return this.MailBoxGroup;
                case "lstvwIndividualChartDisplay":
                    return this.DashBoardSummary;
                case "spschedule1":
                    return this.SharepointScheduleReport;
                case "SharepointOneDriveReport":
                    return this.OneDriveReport;
                case "inventory1":
                    return this.InventoryGroup;
                case "security1":
                    return this.SecurityGroup;
                case "configuration1":
                    return this.SharePointConfigurationSettings;
                case "lstSharePointFavourites":
                    return this.SharePointFavourites;
                case "lstAuditFile":
                    return this.AuditFolderActivities;
                case "lstAuditFolder":
                    return this.AuditFoldersinActivities;
                case "lstAuditSitePermission":
                    return this.AuditSitePermission;
                case "lstAuditSPAdmin":
                    return this.AuditsiteAdministration;
                case "lstAuditFileSP":
                    return this.AuditFolderActivitiesSP;
                case "lstAuditSPAdminSP":
                    return this.AuditSiteAdminSP;
                case "lstAuditMailbox":
                    return this.AuditMailbox;
                case "lstAuditUser":
                    return this.AuditUserAdmin;
                case "lstAuditGroup":
                    return this.AuditGroupActivites;
                case "lstAuditRole":
                    return this.AuditRoleActivities;
                case "lstAuditMicrosoftTeam":
                    return this.AuditMicrosoftTeams;
                case "lstAuditeDiscovery":
                    return this.eDiscoveryActivities;
                case "lstAuditApplication":
                    return this.AuditUserAdministrationActivites;
                case "lstAuditUserAdministrationActivites":
                    return this.AuditUserAdministrationActivites;
                case "lstAuditSchedule":
                    return this.AuditSchedule;
                case "tabManager":
                    return this.ManageLicenses;
                case "tabMigratePerm":
                    return this.ManageMailBoxes;
                case "tabAdminManager":
                    return this.ManageAdmin;
                case "SecurityImpactReport":
                    return this.UserReports;
                case "license2":
                    return this.ManagerReports;
                case "lstvwIndividualChartDisplay1":
                    return this.DashBoardSummary1;
                case "Managerschedule1":
                    return this.ManagerSchedule;
                case "traffic_logs":
                    return this.TrafficLogs;
                case "lstteams":
                    return this.TeamsReportsExpander;
                case "lstteamsSecurity":
                    return this.TeamsSecurityReportsExpander;
                default:
                    // Any name without a case, including null or an empty string, returns
                    // ExchangeFavourites. A list added to a search array needs its own case here;
                    // otherwise, when a search empties that list, ExchangeFavourites is collapsed
                    // instead.
                    return this.ExchangeFavourites;
            }
        }
        /// <summary>
        /// Opens a mail analytics item of a favourites list. The item's Tag holds two parts split
        /// on '|'. The second part must be "mailanalytics" for anything to open, and both parts go
        /// to GetTabControl and AddNewTabItem, with the item's Name as the id. Unlike the report
        /// lists, the caption here is the first AccessText of a StackPanel.
        /// </summary>
        private void lstAnalyticsFavourites_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var lstItem = (sender as ListBox).SelectedItem as ListBoxItem;
                // A Tag without '|' leaves one element, so tag[1] below throws an
                // IndexOutOfRangeException; it is logged and nothing opens.
                string[] tag = lstItem.Tag.ToString().Split('|');             
                // Removing the item first and adding it back after ClearSelection keeps it in
                // lstItemCollection once, not twice.
                if (lstItemCollection.Contains(lstItem))
                {
                    lstItemCollection.Remove(lstItem);
                }
                ClearSelection();               
                if (lstItem != null)
                {
                    lstItemCollection.Add(lstItem);
                }
                if (tag[1] == "mailanalytics")
                {
                    // Content that isn't a StackPanel, or a first child that isn't an AccessText,
                    // leaves header null, so reading header.Text throws and the catch logs it.
                    var header = (lstItem.Content as StackPanel).Children[0] as AccessText;
                    if (GetTabControl(tag[1], tag[0]).Items.Count == 0)
                    {
                        this.AddNewTabItem(lstItem.Name, tag[0], lstItem.Name, header.Text, tag[1]);
                    }
                    else
                    {
                        this.AddNewTabItem(lstItem.Name, tag[0], lstItem.Name, header.Text, tag[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "lstExchgFavourites_SelectionChanged", ex.Message);
            }
        }
        /// <summary>
        /// Opens an entry of the audit, event query, schedule, traffic log, Teams analytics and
        /// migration planning lists, whose areas the handlers above don't pass on. The item's Tag
        /// is "category|area"; its caption is the first AccessText of its Grid, as the searches
        /// read it.
        /// </summary>
        private void lstReports_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var lstItem = (sender as ListBox).SelectedItem as ListBoxItem;
                string[] tag = lstItem.Tag.ToString().Split('|');
                if (lstItemCollection.Contains(lstItem))
                {
                    lstItemCollection.Remove(lstItem);
                }
                // Same order as the favourites handler: drop the item, clear the selection, then
                // record the item again so it is held once.
                ClearSelection();
                if (lstItem != null)
                {
                    lstItemCollection.Add(lstItem);
                }
                var header = (lstItem.Content as Grid).Children[0] as AccessText;
                // Unlike the favourites handler there is no area filter: every Tag with two parts
                // opens a tab, with tag[1] passed as the area.
                this.AddNewTabItem(lstItem.Name, tag[0], lstItem.Name, header.Text, tag[1]);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "lstReports_SelectionChanged", ex.Message);
            }
        }
        /// <summary>
        /// Runs a conversation report chosen in conversation_reports. The item is read from that
        /// list rather than from sender and recorded in lstItemCollection. Its Name and a fixed
        /// category go into Valuestore before RunConversationReport, which branches on
        /// Valuestore.ReportName. RunConversationReport sets ReportSelected to true when it skips
        /// the report, and whenever the flag is true afterwards the sender's item is recorded and
        /// the selection is cleared once more.
        /// </summary>
        private void Conversation_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var lstItem = this.conversation_reports.SelectedItem as ListBoxItem;                
                if (lstItemCollection.Contains(lstItem))
                {
                    lstItemCollection.Remove(lstItem);
                }
                ClearSelection();
                if (lstItem != null)
                {
                    lstItemCollection.Add(lstItem);
                }
                // Must be set before the run: RunConversationReport picks the dialog's report, the
                // object type and the tab header from this name.
                Valuestore.ReportName = lstItem.Name;
                // The category is a constant because the item always comes from
                // conversation_reports.
                Valuestore.ReportCategory = "conversation_reports";                
                RunConversationReport();
                if (ReportSelected)
                {
                    // Uses sender here rather than conversation_reports; when the handler is
                    // attached to that list, both give the same item.
                    var lstOverallItem = (sender as ListBox).SelectedItem as ListBoxItem;
                    if (lstItemCollection.Contains(lstOverallItem))
                    {
                        lstItemCollection.Remove(lstOverallItem);
                    }
                    if (lstOverallItem != null)
                    {
                        lstItemCollection.Add(lstOverallItem);
                    }
                    ClearSelection();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "Conversation_SelectionChanged", ex.Message);
            }
        }
        /// <summary>
        /// Shows a conversation report in a new first tab of MainTabControl. It runs only when
        /// ReportSelected is true and CheckCredValues passes; because &amp;&amp; short-circuits,
        /// CheckCredValues isn't called when the flag is false. Each branch shows a
        /// ConversationUserPicker modally and loads the view only on an OK result. It inserts the
        /// tab whether or not data was loaded.
        /// </summary>
        private void RunConversationReport()
        {
            try
            {
                if (ReportSelected && CheckCredValues())
                {
                    // Only MainTabControl stays visible, so the new tab is in view once it is
                    // inserted.
                    MainTabControl.Visibility = Visibility.Visible;
                    ExportTabControl.Visibility = Visibility.Collapsed;
                    SPTabControl.Visibility = Visibility.Collapsed;
                    ManagerTabControl.Visibility = Visibility.Collapsed;                    
                    AuditTabControl.Visibility = Visibility.Collapsed;
                    TabItem tabitem = new TabItem();
                    tabitem.VerticalAlignment = VerticalAlignment.Stretch;
                    tabitem.HorizontalAlignment = HorizontalAlignment.Stretch;
                    tabitem.VerticalContentAlignment = VerticalAlignment.Stretch;
                    tabitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;

                    if (Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup")
                    {
                        // The picker is built with the report name. Making this window its owner
                        // keeps the modal dialog in front of it.
                        ConversationUserPicker userPicker = new ConversationUserPicker(Valuestore.ReportName);
                        userPicker.Owner = Window.GetWindow(this);
                        bool? reportConfirmation = userPicker.ShowDialog();
                        Mail_Analytics.Conversation_UserControl.ConversationReportDisplay conversationview = new Mail_Analytics.Conversation_UserControl.ConversationReportDisplay();
                        // ShowDialog returns true only on confirmation; on false or null the view
                        // stays empty, but the tab below is still added.
                        if (reportConfirmation == true)
                        {
                            conversationview.userconve = userPicker.SelecteduserList;
                            // ReportObjectType tells the view what kind of object the picked users
                            // are: "group" here, "shared" and "mailbox" in the other branches.
                            conversationview.ReportObjectType = "group";
                            conversationview.ConversationReportLoadData();
                        }                        
                        tabitem.IsSelected = true;
                        tabitem.Content = conversationview;
                        tabitem.Header = "Response Time Summary for Distribution Group          ";                        
                        // Inserted at index 0, so the newest report comes first in MainTabControl.
                        MainTabControl.Items.Insert(0, tabitem);
                    }
                    else if (Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary")
                    {
                        ConversationUserPicker userPicker = new ConversationUserPicker(Valuestore.ReportName);
                        userPicker.Owner = Window.GetWindow(this);
                        bool? reportConfirmation = userPicker.ShowDialog();
                        Mail_Analytics.Conversation_UserControl.ConversationReportDisplay conversationview = new Mail_Analytics.Conversation_UserControl.ConversationReportDisplay();
                        if (reportConfirmation == true)
                        {
                            conversationview.userconve = userPicker.SelecteduserList;
                            conversationview.ReportObjectType = "shared";
                            conversationview.ConversationReportLoadData();
                        }                        
                        tabitem.IsSelected = true;
                        tabitem.Content = conversationview;
                        tabitem.Header = "Response Time Summary for Shared Mailbox          ";                        
                        MainTabControl.Items.Insert(0, tabitem);
                    }
                    else
                    {
                        ConversationUserPicker userPicker = new ConversationUserPicker(Valuestore.ReportName);
                        userPicker.Owner = Window.GetWindow(this);
                        bool? reportConfirmation = userPicker.ShowDialog();
                        Mail_Analytics.Conversation_UserControl.ConversationReportDisplay conversationview = new Mail_Analytics.Conversation_UserControl.ConversationReportDisplay();
                        if (reportConfirmation == true)
                        {
                            conversationview.userconve = userPicker.SelecteduserList;
                            conversationview.ReportObjectType = "mailbox";
                            conversationview.ConversationReportLoadData();
                        }                        
                        tabitem.IsSelected = true;
                        tabitem.Content = conversationview;
                        // Every other report name uses the "mailbox" object type and differs only
                        // in the header: ResponseTimeformailsfromExternalusers gets its own
                        // header, and all other names get the mailbox summary header.
                        if (Valuestore.ReportName == "ResponseTimeformailsfromExternalusers")
                        {
                            tabitem.Header = "Response Time for mails from External users          ";
                        }
                        else
                        {
                            tabitem.Header = "Response Time Summary for Mailbox          ";
                        }
                        MainTabControl.Items.Insert(0, tabitem);
                    }
                }
                else
                {
                    // Reached when ReportSelected was false or the credential check failed; either
                    // way the flag is set to true.
                    ReportSelected = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "RunConversationReport", ex.Message);
            }
        }
        private void Category_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Puts the "Search" placeholder back into an area's box when the box loses focus empty;
        /// the box is picked by the sender's Tag, as in the button handler. Whitespace-only text
        /// isn't empty, so "  " stays in the box, and the search methods still treat it as no
        /// filter. Tags without a case leave the box as it is.
        /// </summary>
        private void txtExchangeSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            var sourceFunctionName = "btnExchangeSearch_LostFocus";

            try
            {
                switch ((sender as TextBox).Tag.ToString())
                {
                    case "Exchg":
                        if (String.IsNullOrEmpty(Convert.ToString(this.txtExchangeSearch.Text)))
                        {
                            this.txtExchangeSearch.Text = "Search";
                        }
                        break;
                    case "SP":
                        if (String.IsNullOrEmpty(Convert.ToString(this.txtSPSearch.Text)))
                        {
                            this.txtSPSearch.Text = "Search";
                        }
                        break;
                    case "Audit":
                        if (String.IsNullOrEmpty(Convert.ToString(this.txtAuditSearch.Text)))
                        {
                            this.txtAuditSearch.Text = "Search";
                        }
                        break;
                    case "Manager":
                        if (String.IsNullOrEmpty(Convert.ToString(this.txtManagerSearch.Text)))
                        {
                            this.txtManagerSearch.Text = "Search";
                        }
                        break;
                    case "Migration_Planning":
                        if (String.IsNullOrEmpty(Convert.ToString(this.txtMigrationSearch.Text)))
                        {
                            this.txtMigrationSearch.Text = "Search";
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, sourceFunctionName, ex.Message);
            }
        }
    }
}
