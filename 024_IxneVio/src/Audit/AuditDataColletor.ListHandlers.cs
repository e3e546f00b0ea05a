using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Audit
{
    /// <summary>
    /// The state of the audit event picker that its other pieces share, and the handlers its
    /// built-in-code view (AuditDataColletor.View.cs) wires: the lists' check boxes, the category headers and the users
    /// refine button.
    /// </summary>
    public partial class AuditDataColletor : Window
    {
        private string ModuleName = "IxneVio.Audit_AuditDataColletor";
        private DateTime currentDate = DateTime.Now;
        private short dbType = 0;

        // Schedule settings shown in the window's WindowsFormsHost, and the task being edited.
        public ScheduleSettings scheduleSettUI = new ScheduleSettings();
        public XmlDetails xmlDetails = new XmlDetails();
        public bool isEditMode;
        private bool scheduleExists = false;
        public string EditTaskName = string.Empty;
        public List<SelectedCategories> editSelectedEvents = new List<SelectedCategories>();
        public List<MailExport.RecipientDetails> editReceientDetails = new List<MailExport.RecipientDetails>();
        private string _selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";

        // The events and users picked, and the date range searched.
        private List<SelectedCategories> selectedEvents = new List<SelectedCategories>();
        public List<string> selectedCategories = new List<string>();
        private List<string> selectedUserids = new List<string>();
        private List<string> sqlTableListGetEvents = new List<string>();
        public DateTime? selectedStartTime = DateTime.Now;
        public DateTime? selectedEndDateTime = DateTime.Now;
        public string sdformatstart = string.Empty;
        public string sdformatend = string.Empty;
        public string DateRangeText = string.Empty;

        // What the search found, read by AuditViewer after the dialog closes.
        public DataTable virtualOutput = new DataTable();
        public DataTable dtdateValue = new DataTable();
        private int totalCount = 0;
        private int currentCount = 0;

        /// <summary>
        /// Checks every row of the list, or clears them all when every row is already checked.
        /// </summary>
        private void chkAllListBoxItems(ListBox lstBox)
        {
            try
            {
                int checkCount = 0;
                foreach (ListBoxItem item in lstBox.Items)
                {
                    if ((((item.Content as Panel).Children[1]) as CheckBox).IsChecked == true)
                    {
                        checkCount = checkCount + 1;
                    }
                }
                bool check = checkCount != lstBox.Items.Count;
                foreach (ListBoxItem item in lstBox.Items)
                {
                    (((item.Content as Panel).Children[1]) as CheckBox).IsChecked = check;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "chkAllListBoxItems", ex.Message);
            }
        }

        private void chkSubItems(object sender, RoutedEventArgs e)
        {
        }

        private void uncheckSubItems(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A click on a row's label toggles the row's check box.
        /// </summary>
        private void lstAuditFile_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CheckBox chkBox = ((((sender as AccessText).Parent) as Panel).Children[1]) as CheckBox;
                chkBox.IsChecked = chkBox.IsChecked != true;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstAuditFile_LeftButtonDown", ex.Message);
            }
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// A click on a category's title opens or closes its expander.
        /// </summary>
        private void MailBoxGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Expander expndr = ((sender as TextBlock).Parent as FrameworkElement).Parent as Expander;
                if (expndr != null)
                {
                    expndr.IsExpanded = !expndr.IsExpanded;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "MailBoxGroup_MouseLeftButtonDown", ex.Message);
            }
        }

        private void lstMailSize_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void lstMailSize_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void listMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void txtExchangeSearch_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Lets the admin pick the users to search for; the picked users become the recipient
        /// collection the search reads. Closing the picker with nothing picked keeps the earlier
        /// choice.
        /// </summary>
        private void btnRefine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UserPickerMain uMain = new UserPickerMain(false);
                uMain.blnExternal = true;
                uMain.Reports = 5;
                System.Windows.Forms.Application.EnableVisualStyles();
                uMain.Owner = System.Windows.Application.Current.MainWindow;
                uMain.UserName = Valuestore.UserName;
                uMain.Password = Valuestore.Password;
                uMain.ShowDialog();
                if (uMain.Recipientcollection != null && uMain.Recipientcollection.Count > 0)
                {
                    Valuestore.RecipientCollection = uMain.Recipientcollection;
                    selectedUserids.Clear();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefine_Click", ex.Message);
            }
        }
    }
}
