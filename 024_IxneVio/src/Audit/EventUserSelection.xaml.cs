/*
 * A WPF dialog that collects audit event types, a date range and a choice between all users and
 * specific users. Its results are kept mostly in static fields, so they outlast the window and can
 * be read after it closes. Clicking OK rebuilds lstSelectedEvents from the Tags of the 19 event
 * checkboxes and computes the range with GetDateRange. The window closes only if at least one
 * event is selected and, for specific users, Valuestore.RecipientCollection is not empty. The
 * select-all and FileSelection boxes set all 19 event boxes at once, and userValues keeps
 * FileSelection in step when single boxes are clicked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using MailSuite.Support;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailboxPermission;
using System.Net.NetworkInformation;
using System.Windows.Documents;

namespace IxneVio.Audit
{
    /// <summary>
    /// One chosen mailbox: btnAdd_Click fills Name from the picker's recipient key and SMTP from
    /// that recipient's first address.
    /// </summary>
    public class SelectedUser
    {
        public string Name { get; set; }
        public string SMTP { get; set; }
    }

    /// <summary>
    /// Interaction logic for EventUserSelection.xaml
    /// </summary>
    public partial class EventUserSelection : Window
    {
        /// <summary>
        /// Static, so entries added by btnAdd_Click build up across openings of the dialog until
        /// they are removed there.
        /// </summary>
        public static List<SelectedUser> MailboxUsers = new List<SelectedUser>();
        /// <summary>
        /// btnOK_Click sets this to true, and Cancel or a missing user selection sets it back to
        /// false.
        /// </summary>
        public bool dialogResult = false;
        /// <summary>
        /// Holds the Tag text of each checked event box and is rebuilt from scratch on every OK
        /// click.
        /// </summary>
        public static List<string> lstSelectedEvents = new List<string>();
        /// <summary>
        /// The start and end bounds returned by GetDateRange; they hold the construction-time "now"
        /// until OK is first clicked.
        /// </summary>
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        public string AccountType { get; set; }
        /// <summary>
        /// The raw condition text last passed to GetDateRange.
        /// </summary>
        public static string cmbcondition = "";
        /// <summary>
        /// The picker's map from recipient key to address array, taken from the last add that
        /// returned at least one recipient.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection { get; set; }
        /// <summary>
        /// Name and EmailAddress are overwritten for each recipient added, so after an add they
        /// hold the last one.
        /// </summary>
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        string ModuleName = "IxneVio.Audit_EventUserSelection";

        /// <summary>
        /// Constructor of EventUserSelection class
        /// </summary>
        public EventUserSelection()
        {
            InitializeComponent();
            // Index 0 is not one of the custom indexes (7 to 10) in cmbDateRange_SelectionChanged,
            // so both date pickers stay disabled.
            cmbDateRange.SelectedIndex = 0;
        }

        /// <summary>
        /// Click event of btnAdd
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string MethodName = "btnAdd_Click";
            try
            {
                // The picker runs modally with the stored credentials, and its Recipientcollection
                // is read only after ShowDialog returns.
                UserPickerMain USER = new UserPickerMain(false);
                USER.Reports = 5;
                USER.blnExternal = true;
                System.Windows.Forms.Application.EnableVisualStyles();
                USER.Owner = System.Windows.Application.Current.MainWindow;
                USER.UserName = Valuestore.UserName;
                USER.Password = Valuestore.Password;
                USER.ShowDialog();
                AccountType = "Users";
                if (USER.Recipientcollection != null && USER.Recipientcollection.Count > 0)
                {
                    RecipientCollection = USER.Recipientcollection;
                    List<MailboxPermission.listItem> Mlistsource = new List<MailboxPermission.listItem>();
                    List<string> userList = new List<string>();
                    // Collects the SMTP of every existing entry whose Name equals AccountType
                    // ("Users"), so those entries can be removed before new picks are added.
                    if (MailboxUsers.Count > 0)
                    {
                        foreach (var userSelected in MailboxUsers)
                        {
                            if (userSelected.Name == AccountType)
                            {
                                userList.Add(userSelected.SMTP);
                            }
                        }
                    }

                    foreach (var userselect in userList)
                    {

                        // Each collected value removes at most the first entry whose Name or SMTP
                        // matches it. For example, an entry {Name "Users", SMTP "a@x"} gives
                        // userList ["a@x"], which matches that entry by SMTP and removes it.
                        var removelistsource = from userSelected in MailboxUsers.Cast<SelectedUser>()
                                               where userSelected.Name == userselect || userSelected.SMTP == userselect
                                               select userSelected;
                        if (removelistsource.ToList().Count > 0)
                        {
                            MailboxUsers.Remove(removelistsource.ToList()[0]);
                        }
                    }

                    // Each recipient with at least one address adds one entry using only its first
                    // address, and empty arrays add nothing. An exception on one recipient is
                    // logged and the loop goes on to the next.
                    foreach (var Recipient in USER.Recipientcollection)
                    {
                        try
                        {
                            var SMTPlist = Recipient.Value;
                            if (SMTPlist.Length > 0)
                            {
                                SelectedUser SU = new SelectedUser()
                                {
                                    Name = Recipient.Key,
                                    SMTP = SMTPlist.ElementAt(0)
                                };
                                Name = Recipient.Key;
                                EmailAddress = SMTPlist.ElementAt(0);
                                MailboxUsers.Add(SU);
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                        }
                    }
                }
                USER = null;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Click event of btnOK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogResult = true;
                // Cleared first so that boxes unchecked since a previous OK click do not stay in
                // the list.
                lstSelectedEvents.Clear();

                // The same 19 boxes used elsewhere in this class. A box whose Tag is null throws,
                // which is logged, and the remaining boxes are still checked.
                foreach (CheckBox chkEvent in new CheckBox[] { chkAccessed, chkCheckedOut, chkChekedIn, chkCopiedFile, chkDeleted, chkDiscardedFileCheckedOut, chkDownloaded, chkModified, chkMoved, chkRenamed, chkRestored, chkUploaded, chkRecycledversion, chkdeletedfilefrmrecycle ,chksecondstagerecycle,chkDetectedMalwarefile,chkPageViewed,chkRecycledminorversion,chkRecycledallversion })
                {
                    try
                    {
                        if (chkEvent.IsChecked == true)
                        {
                            lstSelectedEvents.Add(chkEvent.Tag.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
                    }
                }
                // The To date is passed only when its picker is enabled (index 10). Otherwise null
                // is passed, and GetDateRange uses the From date for both ends.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null, out selectedStartTime, out selectedEndDateTime);
                
                // Choosing all users empties the shared recipient collection, so no user filter
                // from an earlier selection is left in it.
                if (rdbAllUsers.IsChecked == true && Valuestore.RecipientCollection != null)
                {
                    Valuestore.RecipientCollection.Clear();
                }
                if (rdbAllUsers.IsChecked == true)
                {
                    if (lstSelectedEvents.Count > 0)
                    {
                        this.Close();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Select atleast one event to proceed", "Event Selection", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                }
                else
                {
                    if (lstSelectedEvents.Count==0)
                    {
                        System.Windows.MessageBox.Show("Select atleast one event to proceed", "Event Selection", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                    else if (Valuestore.RecipientCollection.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Select atleast one user to proceed", "User Selection", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        // Reset so the caller does not read the dialog as accepted while it stays
                        // open.
                        dialogResult = false;
                    }
                    else
                    {
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }
        /// <summary>
        ///  Get Date Range
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="startValue"></param>
        /// <param name="endValue"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                // Stored before the switch, so it keeps the text even when the date calculation
                // later fails.
                cmbcondition = condition;
                // Matched case-insensitively against the combo text, and any text not listed
                // below, such as the custom ranges, falls to default.
                switch (condition.ToLower())
                {
                    case "yesterday":
                        // Starts at midnight yesterday and ends at 23:59:59
                        // yesterday, so the range spans one calendar day.
                        startDate = DateTime.Now.Date.AddDays(-1);
                        endDate = DateTime.Now.Date.AddDays(-1).AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    // Midnight today through 23:59:59 today.
                    case "today":
                        startDate = DateTime.Now.Date;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    // A rolling window that keeps the time of day: at 14:30 on day D it runs from
                    // D−7 at 14:30 to D+1 at 14:30.
                    case "in the last 7 days":
                        DateTime boundTime = DateTime.Now.AddDays(-7);
                        startDate = boundTime;
                        endDate = DateTime.Now.AddDays(1);
                        break;
                    case "last week":
                        // Walks back from today to the most recent Sunday, which is today if today
                        // is Sunday, taking at most six steps.
                        DayOfWeek weekStart = DayOfWeek.Sunday;
                        DateTime startoftheWeek = System.DateTime.Today;
                        while (startoftheWeek.DayOfWeek != weekStart)
                        {
                            startoftheWeek = startoftheWeek.AddDays(-1);
                        }
                        // The full week before: the Sunday seven days before that Sunday at 00:00,
                        // through the Saturday just before it at 23:59:59. On a Wednesday, for
                        // example, the walk-back lands three days earlier, and the range ends the
                        // day before that.
                        startDate = startoftheWeek.AddDays(-7);
                        endDate = startoftheWeek.AddDays(-1).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this week":
                        weekStart = DayOfWeek.Sunday;
                        startoftheWeek = System.DateTime.Today;
                        while (startoftheWeek.DayOfWeek != weekStart)
                        {
                            startoftheWeek = startoftheWeek.AddDays(-1);
                        }
                        // DayOfWeek.Saturday converts to 6, so Sunday plus 6 days is the Saturday
                        // that closes this week.
                        DateTime endoftheWeek = startoftheWeek.AddDays((double)System.DayOfWeek.Saturday);
                        startDate = startoftheWeek;
                        endDate = endoftheWeek.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last month":
                        // Subtracting Day−1 days gives the 1st of this month, for example 16 days
                        // back from the 17th. The day before that is the last day of the previous
                        // month, and AddMonths(-1) gives its 1st.
                        DateTime firstDayofMonth = DateTime.Today.AddDays(-(DateTime.Today.Day - 1));
                        DateTime lastDayofLastMonth = firstDayofMonth.AddDays(-1);
                        DateTime firstDayofLastMonth = firstDayofMonth.AddMonths(-1);
                        startDate = firstDayofLastMonth;
                        endDate = lastDayofLastMonth.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this month":
                        firstDayofMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // DaysInMonth gives the real last day, for example 29 for February in a
                        // leap year.
                        DateTime lastDayofMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = firstDayofMonth;
                        endDate = lastDayofMonth.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    // Custom ranges: the start is the picked From date, and the end is the To date
                    // or else the From date, pushed to 23:59:59 of its day. If both are null,
                    // .Value throws and the catch below handles it.
                    default:
                        startDate = startValue;
                        if (endValue != null)
                        {
                            endDate = endValue;
                        }
                        else
                        {
                            endDate = startValue;
                        }
                        endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Out parameters must be assigned on every path, so a failure returns the raw
                // picker values unchanged.
                startDate = startValue;
                endDate = endValue;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }
        /// <summary>
        ///  Click event of btnCancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching the static selections, which keep their values from the last
            // OK.
            dialogResult = false;
            this.Close();
        }
        /// <summary>
        ///  Check event of All Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            string MethodName = "chkSelectAll_Checked";
            try
            {
                // Checks all 19 event boxes, which are the same set btnOK_Click reads.
                foreach (CheckBox chkEvent in new CheckBox[] { chkAccessed, chkCheckedOut, chkChekedIn, chkCopiedFile, chkDeleted, chkDiscardedFileCheckedOut, chkDownloaded, chkModified, chkMoved, chkRenamed, chkRestored, chkUploaded ,chkRecycledversion ,chkdeletedfilefrmrecycle ,chksecondstagerecycle,chkDetectedMalwarefile,chkPageViewed ,chkRecycledminorversion,chkRecycledallversion })
                    chkEvent.IsChecked = true;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }
        /// <summary>
        ///  Uncheck event of All Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            string MethodName = "chkSelectAll_Unchecked";
            try
            {
                // Clears all 19 event boxes.
                foreach (CheckBox chkEvent in new CheckBox[] { chkAccessed, chkCheckedOut, chkChekedIn, chkCopiedFile, chkDeleted, chkDiscardedFileCheckedOut, chkDownloaded, chkModified, chkMoved, chkRenamed, chkRestored, chkUploaded, chkRecycledversion, chkdeletedfilefrmrecycle, chksecondstagerecycle, chkDetectedMalwarefile, chkPageViewed, chkRecycledminorversion, chkRecycledallversion })
                    chkEvent.IsChecked = false;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }
        /// <summary>
        ///   Checked event of All Users
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbAllUsers_Checked(object sender, RoutedEventArgs e)
        {
            // btnAdd may still be null if this runs before the field is assigned, and then no
            // visibility change is made.
            if (btnAdd != null)
            {
                // Collapsed first, then shown only if rdbSpecificUser is checked, so the Add
                // button is visible exactly when specific users are chosen.
                btnAdd.Visibility = Visibility.Collapsed;
                if (rdbSpecificUser.IsChecked == true)
                {
                    btnAdd.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Selection changed event of cmbDateRange
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both pickers are disabled first. Indexes 7 to 9 then enable only the From
                // picker, for a single-date range, and index 10 enables both.
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;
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
                ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SelectionChanged", ex.Message);
            }
        }
        private void btnAddSite_Click(object sender, RoutedEventArgs e)
        {
            string MethodName = "btnAddSite_Click";
            try
            {
                // Opens the site picker modally; its result is not read here.
                SPOnlineReporter.SiteListDialogPicker Ospl = new SPOnlineReporter.SiteListDialogPicker("Sites", string.Empty, null);
                Ospl.Owner = System.Windows.Application.Current.MainWindow; ;
                Ospl.ShowDialog();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        private void FileSelection_Click(object sender, RoutedEventArgs e)
        {
            // Copies the FileSelection state onto all 19 event boxes.
            if(FileSelection.IsChecked.Value==true)
                fileCheck(true);
            else
                fileCheck(false);
        }

       /// <summary>
       /// Sets each of the 19 event boxes to the flag.
       /// </summary>
       private void fileCheck(bool chkfilename)
        {
            foreach (CheckBox chkEvent in new CheckBox[] { chkAccessed, chkCheckedOut, chkChekedIn, chkCopiedFile, chkDeleted, chkDiscardedFileCheckedOut, chkDownloaded, chkModified, chkMoved, chkRenamed, chkRestored, chkUploaded, chkRecycledversion, chkdeletedfilefrmrecycle, chksecondstagerecycle, chkDetectedMalwarefile, chkPageViewed, chkRecycledminorversion, chkRecycledallversion })
            {
                if (chkfilename)
                    chkEvent.IsChecked = true;
                else
                    chkEvent.IsChecked = false;
            }
        }

        private void chkChekedIn_Click(object sender, RoutedEventArgs e)
        {
            // After a click on an event box, FileSelection is brought back in line with the state
            // of all boxes.
            var chk = sender as CheckBox;
            if (chk.IsChecked == false)
            {
                userValues(false);
            }
            else
            {
                userValues(true);
            }
        }

        private void userValues(bool fileChecks)
        {
            // FileSelection is checked only when every one of the 19 boxes is checked, so one
            // unchecked or indeterminate box clears it. Setting IsChecked in code does not raise
            // Click, so FileSelection_Click does not run again and reset the boxes.
            if (chkAccessed.IsChecked == true && chkCheckedOut.IsChecked == true && chkChekedIn.IsChecked == true && chkCopiedFile.IsChecked == true && chkDeleted.IsChecked == true && chkDiscardedFileCheckedOut.IsChecked == true && chkDownloaded.IsChecked == true && chkModified.IsChecked == true && chkMoved.IsChecked == true && chkRenamed.IsChecked == true && chkRestored.IsChecked == true && chkUploaded.IsChecked == true && chkRecycledversion.IsChecked == true && chkdeletedfilefrmrecycle.IsChecked == true && chksecondstagerecycle.IsChecked == true && chkDetectedMalwarefile.IsChecked == true && chkPageViewed.IsChecked == true && chkRecycledminorversion.IsChecked == true && chkRecycledallversion.IsChecked == true)
            {
                FileSelection.IsChecked = true;
            }
            else
                FileSelection.IsChecked = false;
        }
    }
}
