/*
 * Builds the audit window's whole control tree in code and wires each control to handlers defined
 * in the other parts of the class. InitializeComponent creates the search row and AuditReportPanel
 * first, then calls AddAuditGroup once per activity category and AddAuditItem once per activity,
 * so expanders and items appear in call order. The date, user, run and button rows follow. The
 * layout ends in a DockPanel with the options along the bottom and the scrolling report filling
 * the rest. Many handlers are shared, so one handler receives events from every group, every item
 * or several buttons.
 */
using System.Data.SQLite;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Online.Administration.Automation;
using Microsoft.Online.Administration.Automation.PSModule;
using Microsoft.SharePoint.Client;
using System.Security;
using Pelvera.Office.Application;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Graph;
using System.Management.Automation.Runspaces;
using Microsoft.SharePoint.Client.UserProfiles;
using Pelvera.Office.Application.WindowsManagement;

namespace IxneVio.Audit
{
    public partial class AuditDataColletor : Window

    {
        /// <summary>
        /// Holds the report area, which is the search row stacked above AuditReportPanel; it fills
        /// whatever space the bottom options panel leaves.
        /// </summary>
        internal ScrollViewer scrollVisible;
        internal TextBox txtExchangeSearch;
        internal Button btnExchangeSearch;
        /// <summary>
        /// Receives one expander per activity category, appended by AddAuditGroup, so its child
        /// order is the order of the AddAuditGroup calls.
        /// </summary>
        internal StackPanel AuditReportPanel;

        internal Expander AuditFileActivities, AuditFolderActivities, AuditSharingActivities, AuditSyncActivities,
            AuditSPAdminActivities, AuditSitePermissionActivities, AuditMailboxActivities, AuditUserActivities,
            AuditGroupActivities, AuditAppActivities, AuditRoleActivities, AuditDirectoryActivities,
            AuditMicrosoftTeams, eDiscoveryActivities;

        internal ListBox lstAuditFile, lstAuditFolder, lstAuditSharing, lstAuditSync, lstAuditSPAdmin,
            lstAuditSitePermission, lstAuditMailbox, lstAuditUser, lstAuditGroup, lstAuditApplication,
            lstAuditRole, lstAuditDirectory, lstAuditMicrosoftTeam, lstAuditeDiscovery;

        /// <summary>
        /// Each item field keeps the reference returned by AddAuditItem; its place in its list
        /// follows the call order, not the number in its name.
        /// </summary>
        internal ListBoxItem AuditFile1, AuditFile2, AuditFile3, AuditFile4, AuditFile5, AuditFile6, AuditFile7,
            AuditFile8, AuditFile9, AuditFile10, AuditFile11, AuditFile12, AuditFile13, AuditFile14, AuditFile15,
            AuditFile16, AuditFile17, AuditFile18, AuditFile19;

        internal ListBoxItem AuditFolder1, AuditFolder2, AuditFolder3, AuditFolder4, AudiFolder5, AuditFolder6,
            AuditFolder7, AuditFolder8, AuditFolder9;

        internal ListBoxItem AuditSharing1, AuditSharing2, AuditSharing3, AuditSharing4, AuditSharing5, AuditSharing6,
            AuditSharing7, AuditSharing8, AuditSharing9, AuditSharing10, AuditSharing11, AuditSharing12,
            AuditSharing13, AuditSharing14, AuditSharing15, AuditSharing16, AuditSharing17, AuditSharing18,
            AuditSharing19, AuditSharing20, AuditSharing21, AuditSharing22, AuditSharing23, AuditSharing24;

        internal ListBoxItem AuditSync1, AuditSync2, AuditSync3, AuditSync4, AuditSync5, AuditSync6;

        internal ListBoxItem AuditSP1, AuditSP2, AuditSP3, AuditSP4, AuditSP5, AuditSP6, AuditSP7, AuditSP8, AuditSP9,
            AuditSP10, AuditSP11, AuditSP12, AuditSP13, AuditSP14, AuditSP17, AuditSP18, AuditSP19, AuditSP20,
            AuditSP21, AuditSP22;

        internal ListBoxItem AuditSitepermission1, AuditSitepermission2, AuditSitepermission3, AuditSitepermission4,
            AuditSitepermission5, AuditSitepermission6, AuditSitepermission7, AuditSitepermission8;

        internal ListBoxItem AuditMailbox1, AuditMailbox2, AuditMailbox3, AuditMailbox4, AuditMailbox5, AuditMailbox6,
            AuditMailbox7, AuditMailbox8, AuditMailbox9, AuditMailbox10, AuditMailbox11, AuditMailbox12, AuditMailbox13;

        internal ListBoxItem AuditUser1, AuditUser2, AuditUser3, AuditUser4, AuditUser5, AuditUser6, AuditUser7, AuditUser8;

        internal ListBoxItem AuditGroup1, AuditGroup2, AuditGroup3, AuditGroup4, AuditGroup5;

        internal ListBoxItem AuditApp1, AuditApp2, AuditApp3, AuditApp4, AuditApp5, AuditApp6, AuditApp7;

        internal ListBoxItem AuditRole1, AuditRole2, AuditRole3;

        internal ListBoxItem AuditDIrectory1, AuditDirectory2, AuditDirectory3, AuditDirectory4, AuditDirectory5,
            AuditDirectory6, AuditDirectory7, AuditDirectory8, AuditDirectory9, AuditDirectory10, AuditDirectory11,
            AuditDirectory12;

        internal ListBoxItem AuditMicrosoftTeamActivity1, AuditMicrosoftTeamActivity2, AuditMicrosoftTeamActivity3,
            AuditMicrosoftTeamActivity4, AuditMicrosoftTeamActivity5, AuditMicrosoftTeamActivity6,
            AuditMicrosoftTeamActivity7, AuditMicrosoftTeamActivity8, AuditMicrosoftTeamActivity9,
            AuditMicrosoftTeamActivity10, AuditMicrosoftTeamActivity11, AuditMicrosoftTeamActivity12,
            AuditMicrosoftTeamActivity13, AuditMicrosoftTeamActivity14, AuditMicrosoftTeamActivity15,
            AuditMicrosoftTeamActivity16, AuditMicrosoftTeamActivity17, AuditMicrosoftTeamActivity18,
            AuditMicrosoftTeamActivity19;

        internal ListBoxItem AuditeDiscoveryactivity1, AuditeDiscoveryactivity2, AuditeDiscoveryactivity3,
            AuditeDiscoveryactivity4, AuditeDiscoveryactivity5, AuditeDiscoveryactivity6, AuditeDiscoveryactivity7,
            AuditeDiscoveryactivity8, AuditeDiscoveryactivity9, AuditeDiscoveryactivity10, AuditeDiscoveryactivity11,
            AuditeDiscoveryactivity12, AuditeDiscoveryactivity13, AuditeDiscoveryactivity14, AuditeDiscoveryactivity15,
            AuditeDiscoveryactivity16, AuditeDiscoveryactivity17, AuditeDiscoveryactivity18, AuditeDiscoveryactivity19,
            AuditeDiscoveryactivity20, AuditeDiscoveryactivity21, AuditeDiscoveryactivity22, AuditeDiscoveryactivity23,
            AuditeDiscoveryactivity24, AuditeDiscoveryactivity25, AuditeDiscoveryactivity26, AuditeDiscoveryactivity27,
            AuditeDiscoveryactivity28, AuditeDiscoveryactivity29, AuditeDiscoveryactivity30, AuditeDiscoveryactivity31,
            AuditeDiscoveryactivity32, AuditeDiscoveryactivity33, AuditeDiscoveryactivity34;

        internal TextBlock txtDateRange;
        internal ComboBox cmbDateRange;
        internal TextBlock txtFromDate;
        internal DatePicker dtFromPicker;
        internal TextBlock txtToDate;
        internal DatePicker dtToPicker;
        /// <summary>
        /// rdbAllUsers and rdbSpecificUsers share userPanel as parent, so WPF makes them one
        /// exclusive group; rdbSearchNow and rdbSchedule form another in runPanel.
        /// </summary>
        internal RadioButton rdbAllUsers;
        internal RadioButton rdbSpecificUsers;
        internal Button btnRefine;
        internal RadioButton rdbSearchNow;
        internal RadioButton rdbSchedule;
        internal Button btnSearchNow;
        internal Button btnSchedule;
        /// <summary>
        /// Hosts a Windows Forms control inside the WPF layout, between the run options and the OK
        /// and Cancel buttons; no child is assigned to it here.
        /// </summary>
        internal System.Windows.Forms.Integration.WindowsFormsHost wfHost;
        internal Button btnOK;
        internal Button btnCancel;

        /// <summary>
        /// AuditReportPanel must exist before the first AddAuditGroup call, which adds each
        /// expander to it; moving that assignment lower throws a NullReferenceException. Switching
        /// the user radio buttons runs rdbAllUsers_Checked twice, once unchecking and once
        /// checking, while rdbSearchNow_Checked runs only on checking. btnOK and btnSearchNow both
        /// run btnSearchNow_Click. The DockPanel fills leftover space with its last child, so
        /// scrollVisible must stay after the docked optionsPanel.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += Window_Loaded;

            txtExchangeSearch = new TextBox();
            txtExchangeSearch.GotFocus += txtExchangeSearch_GotFocus;
            txtExchangeSearch.MouseLeftButtonDown += txtExchangeSearch_MouseDown;
            txtExchangeSearch.TextChanged += txtExchangeSearch_TextChanged;

            btnExchangeSearch = new Button();
            btnExchangeSearch.Click += btnExchangeSearch_Click;

            var searchPanel = new StackPanel { Orientation = Orientation.Horizontal };
            searchPanel.Children.Add(txtExchangeSearch);
            searchPanel.Children.Add(btnExchangeSearch);

            AuditReportPanel = new StackPanel();

            var reportArea = new StackPanel();
            reportArea.Children.Add(searchPanel);
            reportArea.Children.Add(AuditReportPanel);

            scrollVisible = new ScrollViewer { Content = reportArea };

            AuditFileActivities = new Expander();
            lstAuditFile = AddAuditGroup(AuditFileActivities);
            AuditFile1 = AddAuditItem(lstAuditFile);
            AuditFile2 = AddAuditItem(lstAuditFile);
            AuditFile3 = AddAuditItem(lstAuditFile);
            AuditFile4 = AddAuditItem(lstAuditFile);
            AuditFile5 = AddAuditItem(lstAuditFile);
            AuditFile6 = AddAuditItem(lstAuditFile);
            AuditFile7 = AddAuditItem(lstAuditFile);
            AuditFile8 = AddAuditItem(lstAuditFile);
            AuditFile9 = AddAuditItem(lstAuditFile);
            AuditFile10 = AddAuditItem(lstAuditFile);
            AuditFile11 = AddAuditItem(lstAuditFile);
            AuditFile12 = AddAuditItem(lstAuditFile);
            AuditFile13 = AddAuditItem(lstAuditFile);
            AuditFile14 = AddAuditItem(lstAuditFile);
            AuditFile15 = AddAuditItem(lstAuditFile);
            AuditFile16 = AddAuditItem(lstAuditFile);
            AuditFile17 = AddAuditItem(lstAuditFile);
            AuditFile18 = AddAuditItem(lstAuditFile);
            AuditFile19 = AddAuditItem(lstAuditFile);

            AuditFolderActivities = new Expander();
            lstAuditFolder = AddAuditGroup(AuditFolderActivities);
            AuditFolder1 = AddAuditItem(lstAuditFolder);
            AuditFolder2 = AddAuditItem(lstAuditFolder);
            AuditFolder3 = AddAuditItem(lstAuditFolder);
            AuditFolder4 = AddAuditItem(lstAuditFolder);
            AudiFolder5 = AddAuditItem(lstAuditFolder);
            AuditFolder6 = AddAuditItem(lstAuditFolder);
            AuditFolder7 = AddAuditItem(lstAuditFolder);
            AuditFolder8 = AddAuditItem(lstAuditFolder);
            AuditFolder9 = AddAuditItem(lstAuditFolder);

            AuditSharingActivities = new Expander();
            lstAuditSharing = AddAuditGroup(AuditSharingActivities);
            AuditSharing1 = AddAuditItem(lstAuditSharing);
            AuditSharing2 = AddAuditItem(lstAuditSharing);
            AuditSharing3 = AddAuditItem(lstAuditSharing);
            AuditSharing4 = AddAuditItem(lstAuditSharing);
            AuditSharing5 = AddAuditItem(lstAuditSharing);
            AuditSharing6 = AddAuditItem(lstAuditSharing);
            AuditSharing7 = AddAuditItem(lstAuditSharing);
            AuditSharing8 = AddAuditItem(lstAuditSharing);
            AuditSharing9 = AddAuditItem(lstAuditSharing);
            AuditSharing10 = AddAuditItem(lstAuditSharing);
            AuditSharing11 = AddAuditItem(lstAuditSharing);
            AuditSharing12 = AddAuditItem(lstAuditSharing);
            AuditSharing13 = AddAuditItem(lstAuditSharing);
            AuditSharing14 = AddAuditItem(lstAuditSharing);
            AuditSharing15 = AddAuditItem(lstAuditSharing);
            AuditSharing16 = AddAuditItem(lstAuditSharing);
            AuditSharing17 = AddAuditItem(lstAuditSharing);
            AuditSharing18 = AddAuditItem(lstAuditSharing);
            AuditSharing19 = AddAuditItem(lstAuditSharing);
            AuditSharing20 = AddAuditItem(lstAuditSharing);
            AuditSharing21 = AddAuditItem(lstAuditSharing);
            AuditSharing22 = AddAuditItem(lstAuditSharing);
            AuditSharing23 = AddAuditItem(lstAuditSharing);
            AuditSharing24 = AddAuditItem(lstAuditSharing);

            AuditSyncActivities = new Expander();
            lstAuditSync = AddAuditGroup(AuditSyncActivities);
            AuditSync1 = AddAuditItem(lstAuditSync);
            AuditSync2 = AddAuditItem(lstAuditSync);
            AuditSync3 = AddAuditItem(lstAuditSync);
            AuditSync4 = AddAuditItem(lstAuditSync);
            AuditSync5 = AddAuditItem(lstAuditSync);
            AuditSync6 = AddAuditItem(lstAuditSync);

            AuditSPAdminActivities = new Expander();
            lstAuditSPAdmin = AddAuditGroup(AuditSPAdminActivities);
            AuditSP1 = AddAuditItem(lstAuditSPAdmin);
            AuditSP2 = AddAuditItem(lstAuditSPAdmin);
            AuditSP3 = AddAuditItem(lstAuditSPAdmin);
            AuditSP4 = AddAuditItem(lstAuditSPAdmin);
            AuditSP5 = AddAuditItem(lstAuditSPAdmin);
            AuditSP6 = AddAuditItem(lstAuditSPAdmin);
            AuditSP7 = AddAuditItem(lstAuditSPAdmin);
            AuditSP8 = AddAuditItem(lstAuditSPAdmin);
            AuditSP9 = AddAuditItem(lstAuditSPAdmin);
            AuditSP10 = AddAuditItem(lstAuditSPAdmin);
            AuditSP11 = AddAuditItem(lstAuditSPAdmin);
            AuditSP12 = AddAuditItem(lstAuditSPAdmin);
            AuditSP13 = AddAuditItem(lstAuditSPAdmin);
            AuditSP14 = AddAuditItem(lstAuditSPAdmin);
            AuditSP17 = AddAuditItem(lstAuditSPAdmin);
            AuditSP18 = AddAuditItem(lstAuditSPAdmin);
            AuditSP19 = AddAuditItem(lstAuditSPAdmin);
            AuditSP20 = AddAuditItem(lstAuditSPAdmin);
            AuditSP21 = AddAuditItem(lstAuditSPAdmin);
            AuditSP22 = AddAuditItem(lstAuditSPAdmin);

            AuditSitePermissionActivities = new Expander();
            lstAuditSitePermission = AddAuditGroup(AuditSitePermissionActivities);
            AuditSitepermission1 = AddAuditItem(lstAuditSitePermission);
            AuditSitepermission2 = AddAuditItem(lstAuditSitePermission);
            AuditSitepermission3 = AddAuditItem(lstAuditSitePermission);
            AuditSitepermission4 = AddAuditItem(lstAuditSitePermission);
            AuditSitepermission5 = AddAuditItem(lstAuditSitePermission);
            AuditSitepermission6 = AddAuditItem(lstAuditSitePermission);
            AuditSitepermission7 = AddAuditItem(lstAuditSitePermission);
            AuditSitepermission8 = AddAuditItem(lstAuditSitePermission);

            AuditMailboxActivities = new Expander();
            lstAuditMailbox = AddAuditGroup(AuditMailboxActivities);
            AuditMailbox1 = AddAuditItem(lstAuditMailbox);
            AuditMailbox2 = AddAuditItem(lstAuditMailbox);
            AuditMailbox3 = AddAuditItem(lstAuditMailbox);
            AuditMailbox4 = AddAuditItem(lstAuditMailbox);
            AuditMailbox5 = AddAuditItem(lstAuditMailbox);
            AuditMailbox6 = AddAuditItem(lstAuditMailbox);
            AuditMailbox7 = AddAuditItem(lstAuditMailbox);
            AuditMailbox8 = AddAuditItem(lstAuditMailbox);
            AuditMailbox9 = AddAuditItem(lstAuditMailbox);
            AuditMailbox10 = AddAuditItem(lstAuditMailbox);
            AuditMailbox11 = AddAuditItem(lstAuditMailbox);
            AuditMailbox12 = AddAuditItem(lstAuditMailbox);
            AuditMailbox13 = AddAuditItem(lstAuditMailbox);

            AuditUserActivities = new Expander();
            lstAuditUser = AddAuditGroup(AuditUserActivities);
            AuditUser1 = AddAuditItem(lstAuditUser);
            AuditUser2 = AddAuditItem(lstAuditUser);
            AuditUser3 = AddAuditItem(lstAuditUser);
            AuditUser4 = AddAuditItem(lstAuditUser);
            AuditUser5 = AddAuditItem(lstAuditUser);
            AuditUser6 = AddAuditItem(lstAuditUser);
            AuditUser7 = AddAuditItem(lstAuditUser);
            AuditUser8 = AddAuditItem(lstAuditUser);

            AuditGroupActivities = new Expander();
            lstAuditGroup = AddAuditGroup(AuditGroupActivities);
            AuditGroup1 = AddAuditItem(lstAuditGroup);
            AuditGroup2 = AddAuditItem(lstAuditGroup);
            AuditGroup3 = AddAuditItem(lstAuditGroup);
            AuditGroup4 = AddAuditItem(lstAuditGroup);
            AuditGroup5 = AddAuditItem(lstAuditGroup);

            AuditAppActivities = new Expander();
            lstAuditApplication = AddAuditGroup(AuditAppActivities);
            AuditApp1 = AddAuditItem(lstAuditApplication);
            AuditApp2 = AddAuditItem(lstAuditApplication);
            AuditApp3 = AddAuditItem(lstAuditApplication);
            AuditApp4 = AddAuditItem(lstAuditApplication);
            AuditApp5 = AddAuditItem(lstAuditApplication);
            AuditApp6 = AddAuditItem(lstAuditApplication);
            AuditApp7 = AddAuditItem(lstAuditApplication);

            AuditRoleActivities = new Expander();
            lstAuditRole = AddAuditGroup(AuditRoleActivities);
            AuditRole1 = AddAuditItem(lstAuditRole);
            AuditRole2 = AddAuditItem(lstAuditRole);
            AuditRole3 = AddAuditItem(lstAuditRole);

            AuditDirectoryActivities = new Expander();
            lstAuditDirectory = AddAuditGroup(AuditDirectoryActivities);
            AuditDIrectory1 = AddAuditItem(lstAuditDirectory);
            AuditDirectory2 = AddAuditItem(lstAuditDirectory);
            AuditDirectory3 = AddAuditItem(lstAuditDirectory);
            AuditDirectory4 = AddAuditItem(lstAuditDirectory);
            AuditDirectory5 = AddAuditItem(lstAuditDirectory);
            AuditDirectory6 = AddAuditItem(lstAuditDirectory);
            AuditDirectory7 = AddAuditItem(lstAuditDirectory);
            AuditDirectory8 = AddAuditItem(lstAuditDirectory);
            AuditDirectory9 = AddAuditItem(lstAuditDirectory);
            AuditDirectory10 = AddAuditItem(lstAuditDirectory);
            AuditDirectory11 = AddAuditItem(lstAuditDirectory);
            AuditDirectory12 = AddAuditItem(lstAuditDirectory);

            AuditMicrosoftTeams = new Expander();
            lstAuditMicrosoftTeam = AddAuditGroup(AuditMicrosoftTeams);
            AuditMicrosoftTeamActivity1 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity2 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity3 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity4 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity5 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity6 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity7 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity8 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity9 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity10 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity11 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity12 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity13 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity14 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity15 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity16 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity17 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity18 = AddAuditItem(lstAuditMicrosoftTeam);
            AuditMicrosoftTeamActivity19 = AddAuditItem(lstAuditMicrosoftTeam);

            eDiscoveryActivities = new Expander();
            lstAuditeDiscovery = AddAuditGroup(eDiscoveryActivities);
            AuditeDiscoveryactivity1 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity2 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity3 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity4 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity5 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity6 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity7 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity8 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity9 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity10 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity11 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity12 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity13 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity14 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity15 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity16 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity17 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity18 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity19 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity20 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity21 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity22 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity23 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity24 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity25 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity26 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity27 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity28 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity29 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity30 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity31 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity32 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity33 = AddAuditItem(lstAuditeDiscovery);
            AuditeDiscoveryactivity34 = AddAuditItem(lstAuditeDiscovery);

            txtDateRange = new TextBlock();
            cmbDateRange = new ComboBox();
            cmbDateRange.SelectionChanged += cmbDateRange_SelectionChanged;
            txtFromDate = new TextBlock();
            dtFromPicker = new DatePicker();
            txtToDate = new TextBlock();
            dtToPicker = new DatePicker();

            rdbAllUsers = new RadioButton();
            rdbAllUsers.Checked += rdbAllUsers_Checked;
            rdbAllUsers.Unchecked += rdbAllUsers_Checked;
            rdbSpecificUsers = new RadioButton();
            rdbSpecificUsers.Checked += rdbAllUsers_Checked;
            rdbSpecificUsers.Unchecked += rdbAllUsers_Checked;
            btnRefine = new Button();
            btnRefine.Click += btnRefine_Click;

            rdbSearchNow = new RadioButton();
            rdbSearchNow.Checked += rdbSearchNow_Checked;
            rdbSchedule = new RadioButton();
            rdbSchedule.Checked += rdbSearchNow_Checked;
            btnSearchNow = new Button();
            btnSearchNow.Click += btnSearchNow_Click;
            btnSchedule = new Button();
            btnSchedule.Click += btnSchedule_Click;

            wfHost = new System.Windows.Forms.Integration.WindowsFormsHost();

            btnOK = new Button();
            btnOK.Click += btnSearchNow_Click;
            btnCancel = new Button();
            btnCancel.Click += btnCancel_Click;

            var datePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { txtDateRange, cmbDateRange, txtFromDate, dtFromPicker, txtToDate, dtToPicker }
            };
            var userPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { rdbAllUsers, rdbSpecificUsers, btnRefine }
            };
            var runPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { rdbSearchNow, rdbSchedule, btnSearchNow, btnSchedule }
            };
            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { btnOK, btnCancel }
            };
            var optionsPanel = new StackPanel
            {
                Children = { datePanel, userPanel, runPanel, wfHost, buttonPanel }
            };

            var root = new DockPanel();
            DockPanel.SetDock(optionsPanel, Dock.Bottom);
            root.Children.Add(optionsPanel);
            root.Children.Add(scrollVisible);
            Content = root;
        }

        /// <summary>
        /// Gives the expander a header and a ListBox, adds it to AuditReportPanel and returns the
        /// list for AddAuditItem; every group's title, image and selection events go to the same
        /// handlers.
        /// </summary>
        private ListBox AddAuditGroup(Expander expander)
        {
            var title = new TextBlock();
            title.MouseLeftButtonDown += MailBoxGroup_MouseLeftButtonDown;
            title.MouseEnter += TextBlock_MouseEnter;
            title.MouseLeave += TextBlock_MouseLeave;

            // Clicking this image runs chkAllItems, while clicking the title runs
            // MailBoxGroup_MouseLeftButtonDown; both share the hover handlers.
            var selectAll = new System.Windows.Controls.Image();
            selectAll.MouseEnter += TextBlock_MouseEnter;
            selectAll.MouseLeave += TextBlock_MouseLeave;
            selectAll.MouseLeftButtonDown += chkAllItems;

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(selectAll);
            expander.Header = header;

            var list = new ListBox();
            list.SelectionChanged += listMenu_SelectionChanged;
            expander.Content = list;

            AuditReportPanel.Children.Add(expander);
            return list;
        }

        /// <summary>
        /// Builds one label-and-check-box row, appends it to the given list and returns it; ticking
        /// or clearing any item's box runs chkSubItems or uncheckSubItems, whatever its group.
        /// </summary>
        private ListBoxItem AddAuditItem(ListBox list)
        {
            var label = new AccessText();
            label.MouseLeftButtonDown += lstAuditFile_LeftButtonDown;

            var check = new CheckBox();
            check.Checked += chkSubItems;
            check.Unchecked += uncheckSubItems;

            // A grid, as the other pieces read a row: label in the first column, check box in the
            // second.
            var content = new Grid();
            // The first column keeps the default star width and takes the free space, while the
            // Auto column fits the check box; the label stays in column 0 by default.
            content.ColumnDefinitions.Add(new ColumnDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(check, 1);
            content.Children.Add(label);
            content.Children.Add(check);

            var item = new ListBoxItem { Content = content };
            item.MouseEnter += lstMailSize_MouseEnter;
            item.MouseLeave += lstMailSize_MouseLeave;

            list.Items.Add(item);
            return item;
        }
    }
}
