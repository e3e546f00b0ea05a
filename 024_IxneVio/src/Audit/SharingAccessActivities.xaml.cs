/*
 * A WPF dialog where the user picks sharing and access audit event types, a date range and
 * optionally specific users, and hands them back through static fields. OK gathers the Tag of each
 * ticked event checkbox, turns the range combo and pickers into a start and end time via
 * GetDateRange, then closes; Cancel only clears dialogResult and closes. A master checkbox and
 * twenty event checkboxes are kept in step in both directions. The Add button opens a user picker
 * and merges its picks into the static MailboxUsers list, which therefore outlives each dialog
 * instance.
 */
using Microsoft.Graph;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for SharingAccessActivities.xaml
    /// </summary>
    public partial class SharingAccessActivities : Window
    {
        /// <summary>
        /// Static, so the event tags survive after the window closes; btnOK_Click clears and
        /// refills it on each OK.
        /// </summary>
        public static List<string> lstSelectedEvents = new List<string>();
        /// <summary>
        /// Both range fields start at the time the class is first used, and are overwritten on OK
        /// by the out arguments of GetDateRange.
        /// </summary>
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        public bool dialogResult;
        public string AccountType { get; set; }
        public Dictionary<string, string[]> RecipientCollection { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// Static, so users picked in one dialog remain when the dialog is opened again; only
        /// btnAdd_Click adds to or removes from it.
        /// </summary>
        public static List<SelectedUser> MailboxUsers = new List<SelectedUser>();
        /// <summary>
        /// Holds the raw range text last passed to GetDateRange, set even when the range
        /// calculation later fails.
        /// </summary>
        public static string sharingcmbname = "";

        string ModuleName = "IxneVio.Audit_SharingAccessActivities";

        public SharingAccessActivities()
        {
            InitializeComponent();
            // The combo starts on its first entry, which cmbDateRange_SelectionChanged treats
            // through its default case, leaving both date pickers disabled.
            cmbDateRange.SelectedIndex = 0;
        }



        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogResult = true;
                lstSelectedEvents.Clear();
                // Same twenty checkboxes, in the same order, as chkUserActivity and
                // ChkSharingAccess use.
                CheckBox[] chks = { chkAccessRequestCreated, chkAccessRequestAccepted, chkAccessRequestDenied, chkCompanyLinkCreated, chkCompanyLinkUsed, chkCompanyLinkRemoved, chkSharingSet, chkSharingRevoked, chkSharingInvitationCreated, chkSharingInvitationAccepted, chkAnonymousLinkCreated, chkAnonymousLinkUsed, chkAnonymousLinkUpdated, chkAnonymousLinkRemoved, chkSecurelinkcreated, chkSecurelinkdeleted, chkSecurelinkused, chkAddtosecurelink, chkRemovedfromsecurelink, chksitecollectionsp };
                foreach (var c in chks)
                {
                    // Each checkbox has its own try, so a box whose Tag is null is logged and
                    // skipped while the rest are still read.
                    try
                    {
                        if (c.IsChecked == true)
                            lstSelectedEvents.Add(c.Tag.ToString());
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);

                    }
                }
                // The To picker's date is passed only while it is enabled, so for ranges with only
                // a From date the end falls back to the start day inside GetDateRange.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null, out selectedStartTime, out selectedEndDateTime);
                // Close is reached only if nothing above threw; an exception leaves the window
                // open with dialogResult already true.
                Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);

            }
        }
        /// <summary>
        /// Maps a range name, compared case-insensitively, to a start and an end that is pushed to
        /// 23:59:59 of its last day; unknown names use the given picker values. Every path,
        /// including the catch, assigns both out values.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                sharingcmbname = condition;
                // A null condition throws here and falls into the catch, which hands back the raw
                // picker values.
                switch (condition.ToLower())
                {
                    case "yesterday":
                        // The start is midnight. For example, run at 14:30, the range is
                        // yesterday 00:00 to yesterday 23:59:59.
                        var utcyesterday = DateTime.Now.AddDays(-1);
                        startDate = utcyesterday.Date;
                        endDate = utcyesterday.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "today":
                        startDate = DateTime.Now.Date;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "in the last 7 days":
                        // Unlike the other fixed ranges, the start keeps the current time of day,
                        // so run at 14:30 the range starts 14:30 seven days back and ends tonight
                        // at 23:59:59.
                        var utclast7days = DateTime.Now.AddDays(-7);
                        startDate = utclast7days;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last week":
                        var cDay = DayOfWeek.Sunday;
                        var utclastsun = DateTime.Today;
                        // Walks back day by day to the most recent Sunday, or stays on today if it
                        // is Sunday. Run on a Wednesday, it steps back three days.
                        while (utclastsun.DayOfWeek != cDay)
                        {
                            utclastsun = utclastsun.AddDays(-1);
                        }
                        // From that Sunday, the previous week runs from the Sunday seven days
                        // earlier to the Saturday just before, at 23:59:59.
                        startDate = utclastsun.AddDays(-7);
                        endDate = utclastsun.AddDays(-1).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this week":
                        var currentday = DayOfWeek.Sunday;
                        var utclastweek = DateTime.Today;
                        while (utclastweek.DayOfWeek != currentday)
                        {
                            utclastweek = utclastweek.AddDays(-1);
                        }
                        // Weeks here run Sunday to Saturday, so the end is six days after the
                        // found Sunday, even when that Saturday is still ahead.
                        var utcweekenddate = utclastweek.AddDays(6);
                        startDate = utclastweek;
                        endDate = utcweekenddate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last month":
                        // Only the year and month of this value are used, so the day clamping of
                        // AddMonths does not matter; run in March, the range is the whole of
                        // February, ending on day 28 or 29 as DaysInMonth gives.
                        var previousMonth = DateTime.Now.AddMonths(-1);
                        var first = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                        var last = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                        startDate = first;
                        endDate = last.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this month":
                        var first1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        var last1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = first1;
                        endDate = last1.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    default:
                        startDate = startValue;
                        // With no end date, the range covers just the start day.
                        if (endValue != null)
                            endDate = endValue;
                        else
                            endDate = startValue;
                        // If both dates are null, reading Value throws and the catch returns null
                        // for both outputs.
                        endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Fallback is the unchanged inputs, without the end-of-day adjustment.
                startDate = startValue;
                endDate = endValue;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            dialogResult = false;
            this.Close();
        }

        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;
                // Indexes 7 to 9 need only a From date and index 10 needs both; any other entry is
                // a fixed range computed from the clock. This enabled state controls what
                // btnOK_Click passes on.
                switch (cmbDateRange.SelectedIndex)
                {
                    case 7:
                    case 8:
                    case 9:
                        dtFromPicker.IsEnabled = true;
                        break;
                    case 10:
                        dtFromPicker.IsEnabled = true;
                        dtToPicker.IsEnabled = true;
                        break;

                    default:
                        dtFromPicker.IsEnabled = false;
                        dtToPicker.IsEnabled = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        private void rdbAllUsers_Checked(object sender, RoutedEventArgs e)
        {
            // The null check covers the Checked event firing while the window is still being
            // built, before btnAdd has been assigned.
            if (btnAdd != null)
            {
                btnAdd.Visibility = Visibility.Hidden;
                // The Add button is shown only while the specific-user option is selected,
                // whichever button raised the event.
                if (rdbSpecificUser.IsChecked == true)
                {
                    btnAdd.Visibility = Visibility.Visible;
                }
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The picker runs modally, so everything after ShowDialog reads what the user
                // picked in it.
                var mailboxBrowse = new UserPickerMain(false);
                mailboxBrowse.Reports = 5;
                mailboxBrowse.blnExternal = true;
                System.Windows.Forms.Application.EnableVisualStyles();
                mailboxBrowse.Owner = System.Windows.Application.Current.MainWindow;
                mailboxBrowse.UserName = MailSuite.Support.Valuestore.UserName;
                mailboxBrowse.Password = MailSuite.Support.Valuestore.Password;
                mailboxBrowse.ShowDialog();
                // Set on every Add click, even when the picker comes back empty; it is also the
                // Name the removal pass matches below.
                AccountType = "Users";
                // An empty or null result leaves MailboxUsers exactly as it was.
                if (mailboxBrowse.Recipientcollection != null && mailboxBrowse.Recipientcollection.Count > 0)
                {
                    RecipientCollection = mailboxBrowse.Recipientcollection;
                    List<string> list = new List<string>();
                    // Collects the SMTP values of stored users whose Name equals AccountType, as
                    // the keys to remove before merging.
                    if (MailboxUsers.Count > 0)
                    {
                        var mailBox = MailboxUsers.Cast<SelectedUser>();
                        foreach (var userSelected in mailBox)
                        {
                            if (userSelected.Name == AccountType)
                                list.Add(userSelected.SMTP);
                        }
                    }
                    foreach (var userselect in list)
                    {
                        // Matches on Name or SMTP, but only the first match is removed for each
                        // key collected.
                        var foundMailBox = from SelectedUser userSelected in MailboxUsers where (userSelected.Name == userselect || userSelected.SMTP == userselect) select userSelected;
                        if (foundMailBox.ToList().Count > 0)
                        {
                            MailboxUsers.Remove(foundMailBox.ToList()[0]);
                        }
                    }
                    // Each picker entry becomes one SelectedUser, with the dictionary key as Name
                    // and the first string of its array as SMTP.
                    foreach (KeyValuePair<string, string[]> entry in mailboxBrowse.Recipientcollection)
                    {
                        try
                        {
                            // Entries whose array is empty or starts with a null or empty string
                            // are skipped; a null array throws and is logged per entry, so the
                            // remaining entries are still added.
                            if (!string.IsNullOrEmpty(entry.Value.FirstOrDefault()))
                                MailboxUsers.Add(new SelectedUser
                                {
                                    Name = entry.Key,
                                    SMTP = entry.Value.FirstOrDefault()
                                });
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);

                        }
                    }
                }

                mailboxBrowse = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);

            }
        }

        /// <summary>
        /// Copies the master checkbox's state onto all twenty event checkboxes.
        /// </summary>
        private void chkSharing_Click(object sender, RoutedEventArgs e)
        {
            if (chkSharing.IsChecked.Value == true)
            {
                chkUserActivity(true);
            }
            else
            {
                chkUserActivity(false);
            }
        }

        /// <summary>
        /// Sets every event checkbox to the given state; ChkSharingAccess uses the same twenty
        /// boxes to keep the master in step.
        /// </summary>
        private void chkUserActivity(bool chkbox)
        {
            CheckBox[] chks = { chkAccessRequestCreated, chkAccessRequestAccepted, chkAccessRequestDenied, chkCompanyLinkCreated, chkCompanyLinkUsed, chkCompanyLinkRemoved, chkSharingSet, chkSharingRevoked, chkSharingInvitationCreated, chkSharingInvitationAccepted, chkAnonymousLinkCreated, chkAnonymousLinkUsed, chkAnonymousLinkUpdated, chkAnonymousLinkRemoved, chkSecurelinkcreated, chkSecurelinkdeleted, chkSecurelinkused, chkAddtosecurelink, chkRemovedfromsecurelink, chksitecollectionsp };

            foreach (var v in chks)
            {
                if (chkbox == true)
                {
                    v.IsChecked = true;
                }
                else
                {
                    v.IsChecked = false;
                }
            }
        }
        private void chkAccessRequestCreated_Click(object sender, RoutedEventArgs e)
        {
            // Whatever the argument, ChkSharingAccess recomputes the master state from all twenty
            // boxes.
            if ((sender as CheckBox).IsChecked == false)
            {
                ChkSharingAccess(false);
                return;
            }
            ChkSharingAccess(true);
        }

        /// <summary>
        /// The master box ends up ticked only when every one of the twenty event boxes is ticked,
        /// and cleared otherwise, whatever chkshare holds. For example, clearing just
        /// chkSecurelinkused clears the master.
        /// </summary>
        private void ChkSharingAccess(bool chkshare)
        {
            if (chkAccessRequestCreated.IsChecked == true &&
                chkAccessRequestAccepted.IsChecked == true &&
                chkAccessRequestDenied.IsChecked == true &&
                 chkCompanyLinkCreated.IsChecked == true &&
                 chkCompanyLinkUsed.IsChecked == true &&
                chkCompanyLinkRemoved.IsChecked == true &&
                chkSharingSet.IsChecked == true &&
                chkSharingRevoked.IsChecked == true &&
                chkSharingInvitationCreated.IsChecked == true &&
                chkSharingInvitationAccepted.IsChecked == true &&
                chkAnonymousLinkCreated.IsChecked == true &&
                chkAnonymousLinkUsed.IsChecked == true &&
                chkAnonymousLinkUpdated.IsChecked == true &&
                chkAnonymousLinkRemoved.IsChecked == true &&
                chkSecurelinkcreated.IsChecked == true &&
                chkSecurelinkdeleted.IsChecked == true &&
                chkSecurelinkused.IsChecked == true &&
                chkAddtosecurelink.IsChecked == true &&
                chkRemovedfromsecurelink.IsChecked == true &&
                chksitecollectionsp.IsChecked == true)
            {
                chkSharing.IsChecked = true;
            }
            else
            {
                chkSharing.IsChecked = false;
            }
        }
    }
}
