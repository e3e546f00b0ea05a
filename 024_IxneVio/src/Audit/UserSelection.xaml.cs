/*
 * Lets the user choose which mailbox users an audit covers: either all users or a specific list.
 * btnAdd_Click shows a modal user picker with the credentials held in Valuestore. It copies each
 * picked name and its first SMTP address into the static MailboxUsers list, which outlives this
 * window and is shared by every instance. btnOK_Click and btnCancel_Click set the public
 * dialogResult field before closing. OK stays open with a warning when specific users are chosen
 * but Valuestore.RecipientCollection is empty. btnAdd_Click, btnOK_Click and btnAddSite_Click log
 * exceptions through ActiveErrorLogWriter instead of letting them escape.
 */
namespace IxneVio.Audit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Windows = System.Windows;
    using MailSuite.Support;
    
    /// <summary>
    /// Pairs a display name with an SMTP address; btnAdd_Click fills Name from a picker entry's key
    /// and SMTP from the first element of that entry's string array.
    /// </summary>
    public class SelectedEventUser
    {
        public string Name { get; set; }
        public string SMTP { get; set; }
    }
    public class XmlDetails
    {
        public string ReportName { get; set; }
        public string ReportHeader { get; set; }
        public string ReportCategory { get; set; }
        public string ReportCategoryHeader { get; set; }
        public string OtherReportsDateRangeOption { get; set; }
        public DateTime OtherReportsStartDate { get; set; }
        public DateTime OtherReportsEndDate { get; set; }
        public string OtherReportsUserType { get; set; }
        public int OtherReportsRecentDays { get; set; }
        public string SpecificReportsDateRangeOption { get; set; }
        public DateTime SpecificReportsStartDate { get; set; }
        public DateTime SpecificReportsEndDate { get; set; }
        public string SpecificReportsUserType { get; set; }
        public string TopReportsDateRangeOption { get; set; }
        public DateTime TopReportsStartDate { get; set; }
        public DateTime TopReportsEndDate { get; set; }
        public int TopReportsTopUsers { get; set; }
        public string NewUserReportsDateRangeOption { get; set; }
        public DateTime NewUserReportsStartDate { get; set; }
        public DateTime NewUserReportsEndDate { get; set; }
        public string UserName { get; set; }
        public bool ExportChecked { get; set; }
        public string ExportPath { get; set; }
        public string OverwriteConditions { get; set; }
        public bool EmailChecked { get; set; }
        public string SmtpServer { get; set; }
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string EmailAttachmentFormat { get; set; }
        public bool EmailCompressChecked { get; set; }

        public string EmailBodyText { get; set; }

        public string Description { get; set; }
        public string TenantName { get; set; }
        public string ScheduleReportType { get; set; }
    }
    public partial class UserSelection : Window
    {
        /// <summary>
        /// Static, so the picked users stay across openings of the window and are shared by every
        /// UserSelection; btnAdd_Click appends to it without clearing it first.
        /// </summary>
        public static List<SelectedEventUser> MailboxUsers = new List<SelectedEventUser>();
        public static List<string> lstSelectedEvents = new List<string>();
        /// <summary>
        /// Both are set once, to the time the class is first used, not to the time a window opens.
        /// </summary>
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        string ModuleName = "IxneVio.Audit_UserSelection";

        public string AccountType { get; set; }
        public Dictionary<string, string[]> RecipientCollection { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }

        /// <summary>
        /// The caller reads this after the window closes. OK sets it to true when its checks pass.
        /// Cancel and the empty-selection warning set it to false. It also stays false, its
        /// default, if the window is closed any other way.
        /// </summary>
        public bool dialogResult;
        public UserSelection(string reportName)
        {
            this.InitializeComponent();
            
            
        }
        
        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string strFunctionName = "btnAdd_Click";
            try
            {
                short Reports = 5;
                bool blnExternal = true;
                UserPickerMain MailBoxPicker = new UserPickerMain(false);
                MailBoxPicker.Reports = Reports;
                MailBoxPicker.blnExternal = blnExternal;
                System.Windows.Forms.Application.EnableVisualStyles();
                MailBoxPicker.Owner = System.Windows.Application.Current.MainWindow;
                MailBoxPicker.UserName = MailSuite.Support.Valuestore.UserName;
                MailBoxPicker.Password = MailSuite.Support.Valuestore.Password;
                // Blocks until the picker closes, so Recipientcollection below holds the final
                // choice.
                MailBoxPicker.ShowDialog();
                // This string is the Name value whose entries are dropped from MailboxUsers below.
                AccountType = "Users";
                if (MailBoxPicker.Recipientcollection != null && MailBoxPicker.Recipientcollection.Count > 0)
                {
                    RecipientCollection = MailBoxPicker.Recipientcollection;
                    List<string> removedList = new List<string>();
                    if (MailboxUsers.Count > 0)
                    {
                        
                        // Example: with an entry {Name "Users", SMTP "a@x"}, removedList gets
                        // "a@x". The next loop then removes the first entry whose Name or SMTP is
                        // "a@x", which is that same entry. Collecting first keeps MailboxUsers
                        // unchanged while it is enumerated; removing inside this loop would throw.
                        foreach (SelectedEventUser user in MailboxUsers)
                        {
                            if (user.Name == AccountType)
                            {
                                removedList.Add(user.SMTP);
                            }
                        }

                        foreach (string userselect in removedList)
                        {
                            var ResultSet= from userSelected in MailboxUsers.Cast<SelectedEventUser>()
                                           where userSelected.Name == userselect || userSelected.SMTP == userselect
                                           select userSelected;
                            if (ResultSet.ToList().Count>0)
                            {
                              // Only the first matching entry is removed for each collected value.
                              MailboxUsers.Remove(ResultSet.ToList()[0]);
                            }
                        }
                    }
                    
                    // The loop variable hides the RecipientCollection property. Key is the display
                    // name and Value[0] the SMTP address, and entries with an empty array are
                    // skipped. The inner try logs a failing entry, such as one whose array is
                    // null, and goes on with the rest. Name and EmailAddress end up holding the
                    // last entry added.
                    foreach(KeyValuePair<string, string[]> RecipientCollection in MailBoxPicker.Recipientcollection)
                    {
                        try
                        {
                            string[] recipientdetails = RecipientCollection.Value;
                            if (recipientdetails.Length > 0)
                            {  
                                SelectedEventUser newevent = new SelectedEventUser { Name = RecipientCollection.Key, SMTP= recipientdetails[0] };
                                Name = RecipientCollection.Key;
                                EmailAddress = recipientdetails[0];
                                MailboxUsers.Add(newevent);
                            }
                        }
                        catch(Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                        }
                    }
                }
                
                MailBoxPicker = null;
            }
            catch(Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName,ex.Message);
            }
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.dialogResult = true;
                // The checks read Valuestore.RecipientCollection, not this window's
                // RecipientCollection property. With all users chosen, that stored selection is
                // emptied before the window closes.
                if(rdbAllUsers.IsChecked == true && Valuestore.RecipientCollection != null)
                {
                    Valuestore.RecipientCollection.Clear();
                }
                if(rdbAllUsers.IsChecked == true)
                {
                    Close();
                }
                
                else if (Valuestore.RecipientCollection == null || Valuestore.RecipientCollection.Count == 0)
                { 
                    // Specific users were chosen but nothing is stored, so the window stays open
                    // and the true set above is reset.
                    MessageBox.Show("Select atleast one user to proceed", "User Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.dialogResult = false;
                }
                else
                {
                    Close();
                }
            }
            catch(Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.dialogResult = false;
            Close();
        }

        private void rdbAllUsers_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The null check is needed because Checked can fire while InitializeComponent is still
            // building the controls, before btnAdd is assigned.
            if(btnAdd != null)
            {
                btnAdd.Visibility = Visibility.Collapsed;
                // btnAdd is hidden first and shown again only when rdbSpecificUser is the checked
                // option.
                if(rdbSpecificUser.IsChecked == true)
                {
                    btnAdd.Visibility = Visibility.Visible;
                }
            }
        }

        private void btnAddSite_Click(object sender, RoutedEventArgs e)
        {
            string strFunctionName = "btnAddSite_Click";
            try
            {
                // Shows a modal site picker over the main window; any failure to build or show it
                // is logged.
                SPOnlineReporter.SiteListDialogPicker siteListPicker = new SPOnlineReporter.SiteListDialogPicker("Sites", string.Empty, null);
                
                siteListPicker.Owner =  System.Windows.Application.Current.MainWindow;
                siteListPicker.ShowDialog();
            }
            catch(Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName,ex.Message);
            }
        }
    }
}
