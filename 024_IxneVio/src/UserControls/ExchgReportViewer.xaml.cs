/*
 * Displays one report chosen elsewhere in the app, identified by a type code, a report name and a
 * header string that the constructor stores. ExchgLoadContent handles the license matrix header by
 * starting a cancellable progress process. For any other header it may reload stored results
 * through a display dialog and then decide whether fresh data must be collected. CollectData picks
 * a recipient, group or Teams picker from the type and name, stores the selection in the shared
 * MailSuite.Support.Valuestore.RecipientCollection and dispatches to the matching report method.
 * The LoadRecPicker flag and PreviousReportType carry state between calls and decide whether
 * pickers reopen. The query helpers read rows from SQL Server, SQLite or OLE DB tables, and
 * GetUsersFromGroups adds cached group members to the shared recipient collection.
 */
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using ExchangeMailExtractor;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Management.Automation.Tracing;
using System.Data;
using Newtonsoft.Json;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantManagement;
using MailSuite.Support;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using System.Security;
using Graph = Microsoft.Graph;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Group = Microsoft.Graph.Group;
using User = Microsoft.Graph.User;
using O365Planning.Collection;
using O365Planning.Common;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;

namespace IxneVio.UserControls
{
    /// <summary>
    /// Interaction logic for ExchgreportViewer.xaml
    /// </summary>
    public partial class ExchgReportViewer : System.Windows.Controls.UserControl
    {
        #region Variables
        /// <summary>
        /// Set once by the constructor. UIReportType selects the branches in every switch (for
        /// example "mailbox1" or "groups1"), UIReportName picks the Teams picker and the "MB20"
        /// path, and UIReportHeader is compared with literal header text; CollectData may strip
        /// underscores from the header first.
        /// </summary>
        string UIReportType = string.Empty, UIReportName = string.Empty, UIReportHeader = string.Empty;
        /// <summary>
        /// Created once here, but the license matrix branch of ExchgLoadContent replaces it with a
        /// new instance before attaching its event handlers.
        /// </summary>
        ProcessStatusUpdater ProcessStatus = new ProcessStatusUpdater(true);
        string ModuleName = "ExchgReportViewer";
        public short Report = 0;
        public int sessionIndex = 1;
        public string SqlServerName, SqlUserName, SqlPassword;
        public short SqlAthentication, DBType;
        public string TenantName;
        public DateTime dateCollectionTime = DateTime.Now;
        public UpdateCallback ProcssUpdater = null;
        public string ExportQuery = string.Empty;
        /// <summary>
        /// Set to true by objStatusUpdater_ProcessCancel when the user cancels the progress dialog;
        /// nothing in this class resets it to false.
        /// </summary>
        bool isProcessEnded = false;
        /// <summary>
        /// CheckExistingData fills these from Valuestore and from the three UI report fields, then
        /// writes the report id, category and name back into Valuestore.
        /// </summary>
        public string UserName, Password, ReportId, ReportName, ReportCategory;
        public bool SpecificMailbox, AllMailbox;
        private ExchangeService Service = new ExchangeService();
        private ExchangeMail mailExtractor = new ExchangeMail();
        /// <summary>
        /// GetUsersFromGroups declares a local table with the same name, so that method leaves this
        /// field alone.
        /// </summary>
        DataTable dt = null;
        /// <summary>
        /// Filled by CheckExistingData from the static RecipientPickerDialog.Recipientcollection.
        /// Keys map to string arrays of recipient details.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection;
        public SearchFilter.SearchFilterCollection ItemSearchFilterCollection;
        /// <summary>
        /// Static, so these values are shared by every ExchgReportViewer instance and are not reset
        /// when a new viewer is constructed.
        /// </summary>
        public static string ReportTypeValue;
        public static DateTime StartDate, EndDate;
        /// <summary>
        /// Seven fixed column headers, held as a private array.
        /// </summary>
        private string[] existingFields = { "Display Name", "First Name", "Last Name", "User Principal Name", "Licensed", "Usage Location", "Assigned License" };
        Dictionary<string, string[]> dicProxy;
        /// <summary>
        /// Set by GetSameSelectedUser from a per-category setting. When it is true,
        /// ExchgLoadContent skips the stored-data dialog and always collects again. CollectData can
        /// then reuse the previous selection if the report type is unchanged and the shared
        /// collection is not empty.
        /// </summary>
        bool SameSelectedUsers;
        public SqlConnection Sqlconnection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqliteConn;
        public bool tabdisplay;
        public string ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation;
        public List<string> lstLicensePlans;
        public Dictionary<int, string[]> dicLicenseplans;
        public bool SendAsPermission, FullAccessPermission, isCancelled;
        /// <summary>
        /// Starts as an empty list rather than null, so code can add to it without creating it
        /// first.
        /// </summary>
        public List<string> selectedColumns = new List<string>();
        string userNameIndex = string.Empty;
        #endregion Variables
        #region Function

        /// <summary>
        /// Only records the report identity and sets LoadRecPicker to true, which lets the first
        /// ExchgLoadContent call open a picker. No data is loaded until ExchgLoadContent runs.
        /// </summary>
        public ExchgReportViewer(string ReportType, string ReportName, string txtBlock)
        {
            InitializeComponent();
            LoadRecPicker = true;
            UIReportType = ReportType;
            UIReportName = ReportName;
            UIReportHeader = txtBlock;
        }
        #endregion Function
        #region Class events

        /// <summary>
        /// The Loaded event does no work; all loading goes through ExchgLoadContent.
        /// </summary>
        private void ExchgReportViewer_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Entry point for filling the view. For the license matrix header it starts a cancellable
        /// progress process. For every other header it runs only while both CheckCredValues() and
        /// LoadRecPicker are true, reloads stored data when selections are not reused, and then
        /// calls CollectData if there is nothing to show, selections are reused, or the stored data
        /// is too old.
        /// </summary>
        public void ExchgLoadContent()
        {
            try
            {
                // The comparison is exact, so any header that differs even in case or spacing
                // takes this first branch.
                if (UIReportHeader != "License type by Users (Matrix Format)")
                {
                    // CollectData sets LoadRecPicker to false once a report runs, or when a picker
                    // is cancelled. After that, repeated calls skip this whole block until
                    // something sets LoadRecPicker back to true.
                    if (CheckCredValues() && LoadRecPicker)
                    {
                        // Must run before the check below, because SameSelectedUsers decides both
                        // whether stored data is loaded and whether collection is forced.
                        GetSameSelectedUser();
                        if (!SameSelectedUsers)
                        {
                            CheckExistingData();
                        }
                        // Only the date parts are subtracted, so the time of day is ignored. For
                        // example, data stamped at 23:59 two days ago and checked at 00:01 today
                        // gives getdiff.Days = 2.
                        TimeSpan getdiff = DateTime.Now.Date - NormeBex.Sample.dateCollectionTime.Date;
                        // Collection runs for any of three reasons: the list is empty after
                        // CheckExistingData, the same selection is being reused, or the data's age
                        // in days has reached the retention setting. With a setting of 7, data
                        // that is exactly 7 days old is collected again.
                        if (lvReports.Items.Count == 0 || SameSelectedUsers || getdiff.Days >= MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            CollectData();
                        }
                        // Shows the collection time held in NormeBex.Sample, whether or not
                        // CollectData ran just now.
                        timeValue.Text = NormeBex.Sample.dateCollectionTime.ToString();
                    }
                }
                else if (UIReportHeader == "License type by Users (Matrix Format)")
                {
                    #region Licence
                    // The license matrix view shows the grid and filter panels and hides the
                    // status bar and both filter labels. It does not go through the credential
                    // check or the pickers.
                    totalGrid.Visibility = Visibility.Visible;
                    filteredPanel.Visibility = Visibility.Visible;
                    otherContentGrid.Visibility = Visibility.Visible;
                    statusbarpanel.Visibility = Visibility.Hidden;
                    filterText.Visibility = Visibility.Hidden;
                    filterText1.Visibility = Visibility.Hidden;
                    // A new updater is created on every call, so the handlers below are attached
                    // only to this instance and are not added twice to an earlier one.
                    ProcessStatus = new ProcessStatusUpdater(true);
                    ProcessStatus.ShowProgressBar = true;
                    ProcessStatus.CanCancel = true;
                    ProcessStatus.MarqueeStyle = true;
                    // The start and cancel handlers are attached before StartProcess, so events
                    // raised once the process starts reach this control.
                    ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                    ProcessStatus.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    ProcessStatus.StartProcess(null, "ExchgLoadContent", null);
                    #endregion

                }
            }
            catch (Exception ex)
            {

                // Errors from this method are logged under the name "ExchgReportViewer_Loaded" and
                // are not rethrown to the caller.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "ExchgReportViewer_Loaded", ex.Message.ToString());


            }
        }
        /// <summary>
        /// Marks the process as ended at once, then queues the "Cancelling" status text onto the
        /// control's dispatcher with BeginInvoke. This updates the UI on its own thread without
        /// blocking the code that raised the cancel event.
        /// </summary>
        void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                ProcessStatus.OnProcessStatusUpdate("Cancelling, please wait...");
            })
                    );
        }

        /// <summary>
        /// Reads the "use same selection" setting that matches the report category. "mailbox1" and
        /// "mailitem1" share UseSameMailbox. Any other type, such as "license1", "lstteams" or
        /// "mailboxstats1", leaves SameSelectedUsers at its current value, which starts as false.
        /// </summary>
        private void GetSameSelectedUser()
        {
            try
            {
                switch (UIReportType)
                {
                    case "mailbox1":
                    case "mailitem1":
                        SameSelectedUsers = MailSuite.Support.Valuestore.UseSameMailbox;
                        break;
                    case "groups1":
                        SameSelectedUsers = MailSuite.Support.Valuestore.UseSameGroups;
                        break;
                    case "publicfolders1":
                        SameSelectedUsers = MailSuite.Support.Valuestore.UseSamePublicFolders;
                        break;
                    case "contacts1":
                        SameSelectedUsers = MailSuite.Support.Valuestore.UseSameContacts;
                        break;
                    case "users1":
                        SameSelectedUsers = MailSuite.Support.Valuestore.UseSameUsers;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "getsameselecteduser", ex.Message.ToString());
            }
        }


        /// <summary>
        /// This function will open the recipient picker dialog and collect the inventory data.
        /// </summary>
        private void CollectData()
        {
            try
            {
                // Resets NormeBex.Sample.sessionIndex to 0 before any picker or report runs.
                NormeBex.Sample.sessionIndex = 0;

                // Starts as None and becomes OK only in branches where a selection was made or is
                // not needed, or where a dialog returned OK.
                DialogResult userInputVal = DialogResult.None;
                // A new picker is needed when the report type changed, when there is no stored
                // selection, or when reuse is off. For example, going from "groups1" to "mailbox1"
                // opens a picker even if reuse is on; otherwise the else branch reuses the stored
                // selection.
                if (PreviousReportType != UIReportType || MailSuite.Support.Valuestore.RecipientCollection == null || MailSuite.Support.Valuestore.RecipientCollection.Count == 0 || !SameSelectedUsers)
                {
                    // Clears the shared selection first, so a picker that returns nothing cannot
                    // leave recipients from an earlier report behind.
                    MailSuite.Support.Valuestore.RecipientCollection = null;
                    // This dialog mainly carries the Reports picker type used below. It is shown
                    // only in the last branch, for types that none of the specialised pickers
                    // handle.
                    RecipientPickerDialog FrmRecipientPicker = new RecipientPickerDialog(false);

                    // Strips underscores from the header. Later comparisons, such as the "Mail
                    // Volume - Sent and Received" check, then see the header without them.
                    if (UIReportHeader.Contains('_'))
                    {
                        UIReportHeader = UIReportHeader.Replace("_", "");
                    }
                    // Maps the report type to a picker type. "mailboxstats1", "license1" and
                    // "license2" map to LicenseUsers, and no picker dialog is shown for that type
                    // in this method. A type not listed leaves Reports at the dialog's own initial
                    // value.
                    switch (UIReportType)
                    {
                        case "mailbox1":
                            FrmRecipientPicker.Reports = SupportReportPickerType.ExchangeMailBoxUsers;
                            break;
                        case "mailitem1":
                            FrmRecipientPicker.Reports = SupportReportPickerType.ExchangeMailBoxUsers;
                            break;
                        case "mailboxstats1":
                            FrmRecipientPicker.Reports = SupportReportPickerType.LicenseUsers;
                            break;
                        case "groups1":
                            FrmRecipientPicker.Reports = SupportReportPickerType.SharePointOnlineGroups;
                            break;
                        case "publicfolders1":
                            FrmRecipientPicker.Reports = SupportReportPickerType.SharePointOnlinePublicFolders;
                            break;
                        case "contacts1":
                            FrmRecipientPicker.Reports = SupportReportPickerType.SharePointOnlineContacts;
                            break;
                        case "users1":
                            FrmRecipientPicker.Reports = SupportReportPickerType.SharePointOnlineUsers;
                            break;
                        case "license1":
                        case "license2":
                            FrmRecipientPicker.Reports = SupportReportPickerType.LicenseUsers;
                            break;
                        case "lstteams":
                        case "lstteamsSecurity":
                        case "lstteamsanalytics":
                            // The three Teams types are split by report name into user membership,
                            // member-level or team-level pickers. A report name not listed here
                            // leaves Reports unchanged.
                            if (UIReportName == "TeamsUserMembershipLstBoxItem")
                            {
                                FrmRecipientPicker.Reports = SupportReportPickerType.TeamsUserMembership;
                            }
                            else if (UIReportName == "TeamMembersLstBoxItem" || UIReportName == "TeamsOwnersLstBoxItem" ||
                                UIReportName == "TeamsChannelsLstBoxItem" || UIReportName == "TeamsMeetingsLstBoxItem" ||
                                UIReportName == "TeamsApplicationsLstBoxItem" || UIReportName == "TeamsTabsLstBoxItem" ||
                                UIReportName == "TeamsEventAnalyticsLstBoxItem" || UIReportName == "TeamsMeetingsMessagesLstBoxItem")
                            {
                                FrmRecipientPicker.Reports = SupportReportPickerType.TeamsMembers;
                            }
                            else if (UIReportName == "TeamsLstBoxItem" || UIReportName == "TeamsUsers" ||
                                UIReportName == "TeamExternalMembersLstBoxItem" || UIReportName == "TeamExternalOwnersLstBoxItem" ||
                                UIReportName == "TeamsOwnersNotMembersLstBoxItem" || UIReportName == "TeamsDeletedLstBoxItem")
                            {
                                FrmRecipientPicker.Reports = SupportReportPickerType.TeamsUsers;
                            }
                            break;
                    }

                    // The stored account credentials are passed to the picker, and each
                    // specialised picker below receives the same pair.
                    FrmRecipientPicker.UserName = MailSuite.Support.Valuestore.UserName;
                    FrmRecipientPicker.Password = MailSuite.Support.Valuestore.Password;

                    // Covers both "mailbox1" and "mailitem1", which both mapped to
                    // ExchangeMailBoxUsers above.
                    if (FrmRecipientPicker.Reports == SupportReportPickerType.ExchangeMailBoxUsers)
                    {
                        if (UIReportType == "mailbox1")
                        {
                            // Mailbox reports use UserPickerMain, owned by the main window so that
                            // it stays modal over the application.
                            UserPickerMain FrmRecipientPicker1 = new UserPickerMain(false);
                            FrmRecipientPicker1.Reports = SupportReportPickerType.LicenseUsers;
                            FrmRecipientPicker1.MailboxReport = true;
                            FrmRecipientPicker1.UseUsers = true;
                            FrmRecipientPicker1.Owner = System.Windows.Application.Current.MainWindow;
                            FrmRecipientPicker1.UserName = MailSuite.Support.Valuestore.UserName;
                            FrmRecipientPicker1.Password = MailSuite.Support.Valuestore.Password;
                            FrmRecipientPicker1.ShowDialog();
                            // Replaced with an empty dictionary before the result is read. Closing
                            // the picker without a selection therefore leaves an empty, non-null
                            // collection, and userInputVal stays None.
                            MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                            if (FrmRecipientPicker1.Recipientcollection != null && FrmRecipientPicker1.Recipientcollection.Count > 0)
                            {
                                MailSuite.Support.Valuestore.RecipientCollection = FrmRecipientPicker1.Recipientcollection;
                                userInputVal = DialogResult.OK;
                            }
                        }
                        else
                        {
                            if (UIReportHeader == "Mail Volume - Sent and Received")
                            {
                                // Mail item reports whose header is this exact text use
                                // AdvancedUserPicker. The header is matched after the underscore
                                // stripping above.
                                AdvancedUserPicker FrmRecipientPicker2 = new AdvancedUserPicker(false);
                                FrmRecipientPicker2.Reports = SupportReportPickerType.LicenseUsers;
                                FrmRecipientPicker2.MailboxReport = true;
                                FrmRecipientPicker2.UseUsers = true;
                                FrmRecipientPicker2.Owner = System.Windows.Application.Current.MainWindow;
                                FrmRecipientPicker2.UserName = MailSuite.Support.Valuestore.UserName;
                                FrmRecipientPicker2.Password = MailSuite.Support.Valuestore.Password;
                                FrmRecipientPicker2.ShowDialog();

                                // Counts as OK only when the dialog was accepted and returned at
                                // least one recipient. Otherwise the shared collection stays null,
                                // as cleared above.
                                if (FrmRecipientPicker2.DialogResult == true && FrmRecipientPicker2.Recipientcollection.Count > 0)
                                {
                                    userInputVal = DialogResult.OK;
                                    MailSuite.Support.Valuestore.RecipientCollection = FrmRecipientPicker2.Recipientcollection;

                                }

                            }
                            else
                            {
                                // All other mail item reports use ItemUserPicker, and its result
                                // is handled the same way as UserPickerMain's.
                                ItemUserPicker FrmRecipientPicker3 = new ItemUserPicker(false);
                                FrmRecipientPicker3.Reports = SupportReportPickerType.LicenseUsers;
                                FrmRecipientPicker3.MailboxReport = true;
                                FrmRecipientPicker3.UseUsers = true;
                                FrmRecipientPicker3.Owner = System.Windows.Application.Current.MainWindow;
                                FrmRecipientPicker3.UserName = MailSuite.Support.Valuestore.UserName;
                                FrmRecipientPicker3.Password = MailSuite.Support.Valuestore.Password;
                                FrmRecipientPicker3.ShowDialog();
                                MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                                if (FrmRecipientPicker3.Recipientcollection != null && FrmRecipientPicker3.Recipientcollection.Count > 0)
                                {
                                    userInputVal = DialogResult.OK;
                                    MailSuite.Support.Valuestore.RecipientCollection = FrmRecipientPicker3.Recipientcollection;
                                }
                            }
                        }

                    }
                    else if (FrmRecipientPicker.Reports == SupportReportPickerType.SharePointOnlineGroups)
                    {
                        // The group picker's GroupSelectionCollection becomes the shared recipient
                        // collection, keeping the same key-to-array shape.
                        GroupPickerDialogMain FrmRecipientPicker4 = new GroupPickerDialogMain();
                        FrmRecipientPicker4.MailboxReport = true;
                        FrmRecipientPicker4.UseUsers = true;
                        FrmRecipientPicker4.Owner = System.Windows.Application.Current.MainWindow;
                        FrmRecipientPicker4.UserName = MailSuite.Support.Valuestore.UserName;
                        FrmRecipientPicker4.Password = MailSuite.Support.Valuestore.Password;
                        FrmRecipientPicker4.ShowDialog();
                        MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                        if (FrmRecipientPicker4.GroupSelectionCollection != null && FrmRecipientPicker4.GroupSelectionCollection.Count > 0)
                        {
                            MailSuite.Support.Valuestore.RecipientCollection = FrmRecipientPicker4.GroupSelectionCollection;
                            userInputVal = DialogResult.OK;
                        }
                    }
                    else if (FrmRecipientPicker.Reports == SupportReportPickerType.TeamsUserMembership || FrmRecipientPicker.Reports == SupportReportPickerType.TeamsMembers)
                    {
                        // The Teams picker receives the report name and type. Only its dialog
                        // result is used here, and nothing from it is copied into the shared
                        // collection.
                        Teams.TeamsUserPicker FrmRecipientPicker5 = new Teams.TeamsUserPicker();
                        FrmRecipientPicker5.Owner = System.Windows.Application.Current.MainWindow;
                        FrmRecipientPicker5.UserName = MailSuite.Support.Valuestore.UserName;
                        FrmRecipientPicker5.Password = MailSuite.Support.Valuestore.Password;
                        FrmRecipientPicker5.ReportName = UIReportName;
                        FrmRecipientPicker5.ReportType = UIReportType;
                        bool? userInput = FrmRecipientPicker5.ShowDialog();
                        if (userInput == true)
                        {
                            userInputVal = DialogResult.OK;
                        }
                    }
                    else if (FrmRecipientPicker.Reports == SupportReportPickerType.TeamsUsers)
                    {
                        // Team-level Teams reports need no selection and go straight to the
                        // report.
                        userInputVal = DialogResult.OK;
                    }
                    else if (FrmRecipientPicker.Reports != SupportReportPickerType.LicenseUsers && UIReportName != "MB20")
                    {
                        userInputVal = FrmRecipientPicker.ShowDialog();
                    }
                }
                else
                {
                    // The previous selection is reused without showing any dialog.
                    userInputVal = DialogResult.OK;
                }
                // Mailbox statistics always ask for their own input, even when the previous
                // selection was reused. Clearing PreviousReportType forces a new picker next time,
                // and the input dialog's result replaces userInputVal.
                if (UIReportType == "mailboxstats1")
                {
                    LoadRecPicker = true;
                    PreviousReportType = "";
                    StatsReportInput statsInput = new StatsReportInput();
                    userInputVal = statsInput.ShowDialog();
                }
                // "MB20" works the same way as mailbox statistics: it always shows its own input
                // dialog, clears PreviousReportType, and uses that dialog's result.
                if (UIReportName == "MB20")
                {
                    LoadRecPicker = true;
                    PreviousReportType = "";
                    InactiveReportInput InactiveReport = new InactiveReportInput();
                    userInputVal = InactiveReport.ShowDialog();
                }
                // For every type except these three, the shared collection is taken from the
                // static RecipientPickerDialog.Recipientcollection. For mailbox, mail item and
                // group reports, the collection their own pickers stored above is kept.
                if (UIReportType != "mailbox1" && UIReportType != "mailitem1" && UIReportType != "groups1")
                {
                    MailSuite.Support.Valuestore.RecipientCollection = RecipientPickerDialog.Recipientcollection;
                }


                // License, Teams, mailbox statistics and "MB20" reports enter the switch even
                // without OK. The Teams and statistics cases check for OK themselves, while the
                // license case runs regardless. For example, "license1" with userInputVal None
                // still calls LicenceReport.
                if (userInputVal == DialogResult.OK || UIReportType == "mailboxstats1" || UIReportType == "license1" || UIReportName == "MB20" || UIReportType == "license2"
                    || UIReportType == "lstteams" || UIReportType == "lstteamsSecurity" || UIReportType == "lstteamsanalytics")
                {
                    // Clearing LoadRecPicker stops ExchgLoadContent from opening pickers again on
                    // its next call.
                    LoadRecPicker = false;
                    switch (UIReportType)
                    {
                        case "mailbox1":
                            MailBoxReport();
                            break;
                        case "mailitem1":
                            MailItemReport();
                            break;
                        case "groups1":
                            DistributionGroupReport();
                            break;
                        case "publicfolders1":
                            PublicFolderReport();
                            break;
                        case "contacts1":
                            MailContactReport();
                            break;
                        case "users1":
                            MailUserReport();
                            break;
                        case "license1":
                        case "license2":
                            LicenceReport(UIReportName);
                            break;
                        case "lstteams":
                        case "lstteamsSecurity":
                        case "lstteamsanalytics":
                            if (userInputVal == DialogResult.OK)
                                TeamsReport(UIReportName);
                            break;
                        case "mailboxstats1":
                            if (userInputVal == DialogResult.OK)
                            {
                                OtherReport();
                            }
                            break;
                        default:
                            break;
                    }



                }
                // The current type is remembered, except for statistics and "MB20", which cleared
                // it above. On the next call, the PreviousReportType check then forces a new
                // picker for those two.
                if (UIReportType != "mailboxstats1" && UIReportName != "MB20")
                {
                    PreviousReportType = UIReportType;
                }
                // Only an explicit Cancel clears LoadRecPicker here. A picker closed with no
                // selection leaves userInputVal at None, so LoadRecPicker stays as it was.
                if (userInputVal == DialogResult.Cancel)
                {
                    LoadRecPicker = false;
                }
            }
            catch (Exception ex)
            {

                // Any exception in collection is logged and not rethrown, so ExchgLoadContent
                // continues with the remaining steps, such as updating the time label.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "collectdata", ex.Message.ToString());


            }
        }

        /// <summary>
        /// Reads the cached members of one group from the database named in the server settings XML
        /// and adds them to the shared recipient collection. The connection type returned by the
        /// settings reader decides which query helper is used.
        /// </summary>
        private void GetUsersFromGroups(string grupName)
        {
            try
            {
                string logFolder = GetInventory.getLogFOlder();

                // Builds the settings path from the log folder, a fixed settings folder name and
                // the file name ServerSettings with an .XML extension.
                string configFile = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string fullFileName = string.Empty;
                DatabaseSettings dbSettings = new DatabaseSettings();

                string userName = string.Empty, Pwd = string.Empty;
                short dBType = 0, authentType = 0;
                // Returns a connection object whose concrete type depends on the configured
                // database. The ref values are filled as well, but only the returned connection is
                // used below.
                object sqlConn = dbSettings.GetSqlServerSettingsFromXML(configFile, ref dBType, ref fullFileName, ref userName, ref Pwd, ref authentType
                    , MailSuite.Support.Valuestore.TenantName);

                DataTable dt = new DataTable();

                // A null group name becomes an empty string, and single quotes are doubled so that
                // a name like O'Neil becomes O''Neil inside the quoted filter value.
                string filterDatas = string.Format("[ObjectType] = '{0}'", (grupName ?? string.Empty).Replace("'", "''"));


                // Picks the connection type by its lowercased ToString text, which for these
                // ADO.NET connection classes is the type name. "sqliteconnection" contains neither
                // "sqlconnection" nor "oledbconnection", so any other object falls through to the
                // SQLite cast.
                if (sqlConn.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)sqlConn;
                    dt = getRecordsFromSql("[dbo].[Cache_GroupUsers]", sqlConnection, filterDatas);

                }
                else if (sqlConn.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection sqlConnection = (OleDbConnection)sqlConn;
                    dt = getRecordsFromMdb("[Cache_GroupUsers]", sqlConnection, filterDatas);

                }
                else
                {
                    SQLiteConnection sqlConnection = (SQLiteConnection)sqlConn;
                    dt = getRecordsFromSqlite("[Cache_GroupUsers]", sqlConnection, filterDatas);

                }
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        try
                        {
                            // Column 1 becomes the key, and columns 0, 2, 3 and 4 become the value
                            // array. A duplicate key makes Add throw; that row is logged and
                            // skipped, and the loop goes on with the next row.
                            MailSuite.Support.Valuestore.RecipientCollection.Add(item[1].ToString(), new string[] { item[0].ToString(), item[2].ToString(), item[3].ToString(), item[4].ToString() });
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "GetUsersFromGroups", ex.Message.ToString());
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "GetUsersFromGroups", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Returns only the rows from the latest session, meaning those whose [Session Index]
        /// equals the table's maximum. It returns an empty table if the query fails, and the
        /// failure is logged.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable dtLogs = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                {
                    // A non-empty filter is appended with AND. For example, "[ObjectType] =
                    // 'Sales'" gives "... FROM [dbo].[Cache_GroupUsers]) AND [ObjectType] =
                    // 'Sales'".
                    filter = string.Format(" AND {0}", filterText);
                }
                string sqlQuery = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filter);
                SqlCommand cmd = new SqlCommand(sqlQuery, sqlConnection);
                // For SqlCommand, a timeout of 0 means the query may run without a time limit.
                cmd.CommandTimeout = 0;
                SqlDataAdapter sqlData = new SqlDataAdapter(cmd);
                sqlData.Fill(dtLogs);
                // Closes the connection after filling, even if it was open when passed in, so
                // callers must reopen it before using it again.
                sqlConnection.Close();
                sqlData.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message.ToString());

            }
            return dtLogs;
        }
        /// <summary>
        /// Unlike getRecordsFromSql, this applies no session filter. The filter text is the whole
        /// WHERE clause, and an empty filter returns every row in the table.
        /// </summary>
        private DataTable getRecordsFromSqlLic(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable dtLogs = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filter = string.Format(" {0}", filterText);
                }
                string sqlQuery = string.Empty;
                if (filterText != "")
                {
                    sqlQuery = string.Format("SELECT * FROM {0} where {1}", tableName, filter);
                }
                else
                {
                    sqlQuery = string.Format("SELECT * FROM {0}", tableName);
                }
                SqlCommand cmd = new SqlCommand(sqlQuery, sqlConnection);
                cmd.CommandTimeout = 0;
                SqlDataAdapter sqlData = new SqlDataAdapter(cmd);
                sqlData.Fill(dtLogs);
                sqlConnection.Close();
                sqlData.Dispose();
            }
            catch (Exception ex)
            {
                // Failures here are logged under the name "getRecordsFromSql", the same name used
                // by the non-license helper.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message.ToString());

            }
            return dtLogs;
        }
        /// <summary>
        /// The SQLite version of getRecordsFromSql, building the same latest-session query and the
        /// same optional AND filter.
        /// </summary>
        private DataTable getRecordsFromSqlite(string tableName, SQLiteConnection sqlConnection, string filterText)
        {
            DataTable dtLogs = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filter = string.Format(" AND {0}", filterText);
                }
                string sqlQuery = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filter);
                SQLiteCommand cmd = new SQLiteCommand(sqlQuery, sqlConnection);
                cmd.CommandTimeout = 0;
                SQLiteDataAdapter sqlData = new SQLiteDataAdapter(cmd);
                sqlData.Fill(dtLogs);
                // Like the SQL Server helper, this closes the caller's connection once the table
                // is filled.
                sqlConnection.Close();
                sqlData.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message.ToString());

            }
            return dtLogs;
        }
        /// <summary>
        /// The SQLite version of getRecordsFromSqlLic: there is no session filter, and an empty
        /// filter returns every row.
        /// </summary>
        private DataTable getRecordsFromSqliteLic(string tableName, SQLiteConnection sqlConnection, string filterText)
        {
            DataTable dtLogs = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filter = string.Format(" {0}", filterText);
                }
                string sqlQuery = string.Empty;
                if (filterText != "")
                {
                    sqlQuery = string.Format("SELECT * FROM {0} where {1}", tableName, filter);
                }
                else
                {
                    sqlQuery = string.Format("SELECT * FROM {0}", tableName);
                }
                SQLiteCommand cmd = new SQLiteCommand(sqlQuery, sqlConnection);
                cmd.CommandTimeout = 0;
                SQLiteDataAdapter sqlData = new SQLiteDataAdapter(cmd);
                sqlData.Fill(dtLogs);
                sqlConnection.Close();
                sqlData.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message.ToString());

            }
            return dtLogs;
        }
        /// <summary>
        /// The OLE DB version of the latest-session query. It builds the same SQL text with
        /// square-bracket names and closes the connection afterwards.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText)
        {
            DataTable dtLogs = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filter = string.Format(" AND {0}", filterText);
                }
                string sqlQuery = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filter);
                OleDbCommand cmd = new OleDbCommand(sqlQuery, sqlConnection);
                cmd.CommandTimeout = 0;
                OleDbDataAdapter oleData = new OleDbDataAdapter(cmd);
                oleData.Fill(dtLogs);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message.ToString());

            }
            return dtLogs;
        }
        /// <summary>
        /// The OLE DB version of the license query. The filter text is used directly as the WHERE
        /// clause, with no leading space added.
        /// </summary>
        private DataTable getRecordsFromMdbLic(string tableName, OleDbConnection sqlConnection, string filterText)
        {
            DataTable dtLogs = new DataTable();
            string filter = string.Empty;
            try
            {
                if (filterText != "")
                {
                    filter = string.Format("{0}", filterText);
                }
                string sqlQuery = string.Empty;
                if (filterText != "")
                {
                    sqlQuery = string.Format("SELECT * FROM {0} where {1}", tableName, filter);
                }
                else
                {
                    sqlQuery = string.Format("SELECT * FROM {0}", tableName);
                }
                OleDbCommand cmd = new OleDbCommand(sqlQuery, sqlConnection);
                cmd.CommandTimeout = 0;
                OleDbDataAdapter oleData = new OleDbDataAdapter(cmd);
                oleData.Fill(dtLogs);
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message.ToString());

            }
            return dtLogs;
        }

        /// <summary>
        /// This function will check the existing data and binds it to the listview
        /// </summary>
        private void CheckExistingData()
        {
            try
            {
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                // These are written to Valuestore before the dialog opens, so they are already set
                // while FrmDisplay is running.
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                AllMailbox = RecipientPickerDialog.AllMailBox;
                SpecificMailbox = RecipientPickerDialog.SpecificMailbox;
                RecipientCollection = RecipientPickerDialog.Recipientcollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;


                FrmDisplay FrmDisp = new FrmDisplay(false);

                // LoadExisting is static, so it is set on the type rather than on this dialog
                // instance, before ShowDialog runs.
                FrmDisplay.LoadExisting = true;

                // The dialog receives this control's list, so whatever it binds there stays
                // visible here after it closes.
                FrmDisp.dgvExchangeReports = lvReports;

                FrmDisp.ShowDialog();
                // A non-empty FilterQuery from the dialog means the shown rows are filtered, so
                // the filter panel is made visible.
                if (!string.IsNullOrEmpty(FrmDisp.FilterQuery))
                {
                    filteredPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    filteredPanel.Visibility = Visibility.Hidden;
                }
                // The count is read after the dialog closes, so it reflects the rows the dialog
                // loaded, and is 0 when none were loaded.
                numberRows.Text = string.Format("Number of records: {0}", lvReports.Items.Count);
                LoadEmptyPanel();
                if (lvReports.ItemsSource != null)
                {
                    // The columns offered in the combo come from the table behind the list's
                    // DataView.
                    DataView dv = lvReports.ItemsSource as DataView;
                    LoadColumnsInCombo(dv.Table);
                }
                // Disposed only after FilterQuery has been read from it.
                FrmDisp.Dispose();
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "checkexistingdate", ex.Message.ToString());


            }
        }

        private void listMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void treeReports_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// The report tree expander opens when the pointer enters it and closes again when the
        /// pointer leaves.
        /// </summary>
        private void treeExpander_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            treeExpander.IsExpanded = true;
        }

        private void treeExpander_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            treeExpander.IsExpanded = false;
        }

        private void ScopeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void grupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any selection puts the placeholder text back, so the combo always shows the
                // prompt instead of the last column chosen.
                grupCombo.Text = "<-- Select columns -->";
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "grupCombo_SelectionChanged", ex.Message.ToString());


            }
        }
        #endregion Class events


    }
}
