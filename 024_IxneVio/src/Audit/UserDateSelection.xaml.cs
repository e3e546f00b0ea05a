/*
 * Collects the filter for an audit report in a modal window: a date range and either all users or
 * a picked set of users. Search Now uses GetDateRange to turn the date-range combo text and the
 * two pickers into the static selectedStartTime and selectedEndDateTime. It then closes unless
 * specific users are chosen and Valuestore holds no recipients. Refine opens a user picker with
 * credentials from Valuestore and rebuilds the static MailboxUsers list from its result. Static
 * fields are shared by every instance and keep their values after the window closes, while
 * RecipientCollection, AccountType and EmailAddress belong to this instance. The radio buttons
 * decide whether Refine is available.
 */
using MailboxPermission;
using MailSuite.Support;
using MailSuite.Support.ComboProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Reporting;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for UserDateSelectionXaml.xaml
    /// </summary>
    public partial class UserDateSelection : Window
    {
        /// <summary>
        /// Set true by an OK click and reset when the user check keeps the window open.
        /// </summary>
        public bool dialogResult = false;
        /// <summary>
        /// Rebuilt from the picker's result by each Refine click that returns recipients; because
        /// it is static, it carries over to later windows.
        /// </summary>
        public static List<SelectedUser> MailboxUsers = new List<SelectedUser>();
        /// <summary>
        /// The picker's raw result, from key to value array, kept from the last Refine that
        /// returned recipients; it is left as it was when the picker returns none.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection { get; set; }
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        /// <summary>
        /// The combo text last passed to GetDateRange, kept in its original case.
        /// </summary>
        public static string cmbdatecondition = "";
        /// <summary>
        /// Set to the literal "Users" by every Refine click, which also compares MailboxUsers names
        /// against it.
        /// </summary>
        public string AccountType
        {
            get; set;
        }
        /// <summary>
        /// Holds the first address of the last recipient that Refine added.
        /// </summary>
        public string EmailAddress
        {
            get; set;
        }
        private string ModuleName = "IxneVio.Audit_UserDateSelection";
        /// <summary>
        /// Initializes a new instance of the <see cref="UserDateSelection"/> class.
        /// </summary>
        public UserDateSelection(string rpportNAme)
        {
            InitializeComponent();
            cmbDateRange.SelectedIndex = 0;
            // For these two report names the user selection is hidden, so Search Now's outcome
            // depends on whichever radio button is already checked.
            if (rpportNAme == "AuditsiteAdministrationSP6" || rpportNAme == "AuditsiteAdministration7")
            {
                userSelectionPanel.Visibility = Visibility.Collapsed;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            dialogResult = false;
            Close();
        }

        private void btnSearchNow_Click(object sender, RoutedEventArgs e)
        {
            string methodname = "btnSearchNow_Click";
            try
            {
                dialogResult = true;
                // The range is stored before the user check, so the static bounds change even when
                // the dialog stays open.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null,
                                              out selectedStartTime, out selectedEndDateTime);
                if (rdbAllUsers.IsChecked == true)
                {
                    Close();
                }
                else
                {
                    // The check reads Valuestore.RecipientCollection, not this window's
                    // RecipientCollection property that Refine fills; dialogResult is reset
                    // because the window stays open.
                    if (Valuestore.RecipientCollection.Count == 0)
                    {
                        MessageBox.Show("Select atleast one user to proceed", "User Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                        dialogResult = false;
                    }
                    else
                    {
                        Close();
                    }
                }
            }
            catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message); }
        }

        /// <summary>
        /// Uses the same mapping as the activity dialog's GetDateRange and records the label in
        /// cmbdatecondition. Fixed case-insensitive labels give ranges that end at 23:59:59, any
        /// other label uses the picker values, and any exception falls back to the raw values.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                cmbdatecondition = condition;
                switch (condition.ToLower())
                {
                    case "yesterday":
                        DateTime Yesterday = DateTime.Now.AddDays(-1);
                        startDate = Yesterday.Date;
                        endDate = Yesterday.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "today":
                        startDate = DateTime.Today;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "in the last 7 days":
                        // Start keeps the time of day, so it is not midnight seven days ago; the
                        // end is 23:59:59 tonight.
                        DateTime previousweek = DateTime.Now.AddDays(-7);
                        startDate = previousweek;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last week":
                        DayOfWeek reportDayOfWeek1 = DayOfWeek.Sunday;
                        DateTime nextBackup1 = DateTime.Today;

                        // Finds the latest Sunday, counting today; last week is the seven days
                        // before it, from Sunday 00:00 to Saturday 23:59:59.
                        while (nextBackup1.DayOfWeek != reportDayOfWeek1)
                            nextBackup1 = nextBackup1.AddDays(-1);
                        startDate = nextBackup1.AddDays(-7);
                        endDate = nextBackup1.AddDays(-1).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this week":
                        DayOfWeek reportDayOfWeek = DayOfWeek.Sunday;
                        DateTime nextBackup = DateTime.Today;

                        while (nextBackup.DayOfWeek != reportDayOfWeek)
                            nextBackup = nextBackup.AddDays(-1);
                        // This week runs from Sunday to Saturday around today, so its end may lie
                        // in the future.
                        DateTime adding = nextBackup.AddDays(6);
                        startDate = nextBackup;
                        endDate = adding.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last month":
                        // Only the year and month of the shifted date are used, so clamping by
                        // AddMonths cannot give an invalid day, and January rolls back to December
                        // of the prior year.
                        DateTime previousMonthDate = DateTime.Now.AddMonths(-1);
                        var firstDayLastMonth = new DateTime(previousMonthDate.Year, previousMonthDate.Month, 1);
                        var last = new DateTime(previousMonthDate.Year, previousMonthDate.Month, DateTime.DaysInMonth(previousMonthDate.Year, previousMonthDate.Month));
                        startDate = firstDayLastMonth;
                        endDate = last.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this month":
                        var firstDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        var lastDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = firstDay;
                        endDate = lastDay.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    default:
                        // With the To picker disabled, endValue is null and the end falls to the
                        // From day, extended to 23:59:59; a null From with no end throws on
                        // .Value, and the catch returns both nulls.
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
                startDate = startValue;
                endDate = endValue;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }

        private void btnRefine_Click(object sender, RoutedEventArgs e)
        {
            string methodname = "btnRefine_Click";
            try
            {

                // The picker opens modally, owned by the application's main window and given the
                // stored credentials; the code below runs only after it closes.
                UserPickerMain userpicker = new UserPickerMain(false);
                userpicker.blnExternal = true;
                userpicker.Reports = 5;
                System.Windows.Forms.Application.EnableVisualStyles();
                userpicker.Owner = System.Windows.Application.Current.MainWindow;
                userpicker.UserName = Valuestore.UserName;
                userpicker.Password = Valuestore.Password;
                userpicker.ShowDialog();
                AccountType = "Users";
                // Nothing changes when the picker returns no recipients, so an empty pick keeps
                // the previous selection.
                if (userpicker.Recipientcollection != null && userpicker.Recipientcollection.Count > 0)
                {
                    this.RecipientCollection = userpicker.Recipientcollection;
                    List<string> removedcollection = new List<string>();
                    // Collects the SMTP of entries whose Name equals AccountType, then removes the
                    // first entry that matches each one by Name or SMTP.
                    if (MailboxUsers.Count > 0)
                    {
                        foreach (SelectedUser item in MailboxUsers)
                        {
                            if (item.Name == AccountType)
                            {
                                removedcollection.Add(item.SMTP);
                            }
                        }
                    }
                    foreach (string userselect in removedcollection)
                    {
                        IEnumerable<SelectedUser> hasPiority = MailboxUsers.Cast<SelectedUser>().Where(userSelected => userSelected.Name == userselect || userSelected.SMTP == userselect);
                        if (hasPiority.ToList().Count > 0)
                        {
                            MailboxUsers.Remove(hasPiority.ToList()[0]);
                        }
                    }
                    // Empties the list so that it ends up holding only this pick.
                    MailboxUsers.Clear();
                    foreach (var user in userpicker.Recipientcollection)
                    {
                        try
                        {
                            // A recipient with an empty value array is skipped; a null array
                            // throws, which is logged, and the loop moves on to the next
                            // recipient.
                            string[] trusteeName = user.Value;
                            if (trusteeName.Length > 0)
                            {
                                SelectedUser selectedUser = new SelectedUser();
                                selectedUser.Name = user.Key;
                                selectedUser.SMTP = trusteeName[0];
                                MailboxUsers.Add(selectedUser);
                                // Name here is the window's own Name property; after the loop, it
                                // and EmailAddress hold the last recipient added.
                                this.Name = user.Key;
                                this.EmailAddress = trusteeName[0];
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
                        }
                    }
                }
                userpicker = null;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
            }
        }

        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both pickers start disabled so that only the matching index re-enables them;
                // btnSearchNow_Click passes the To date only while that picker is enabled.
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;
                switch (cmbDateRange.SelectedIndex)
                {
                    // Indexes 6 and 8 enable only the From picker and index 9 enables both, while
                    // index 7 keeps both disabled; these positions depend on the combo's item
                    // order.
                    case 6:
                    case 8:
                        dtFromPicker.IsEnabled = true;
                        break;
                    case 9:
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

        private void rdbAllUsers_Checked(object sender, RoutedEventArgs e)
        {
            string methodname = "rdbAllUsers_Checked";
            try
            {
                // Disabled first, so Refine is enabled only while the specific-users radio button
                // is checked.
                btnRefine.IsEnabled = false;
                if (rdbSpecificUsers.IsChecked == true)
                {
                    btnRefine.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
            }
        }
    }
}
