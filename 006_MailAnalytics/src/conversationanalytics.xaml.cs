/*
 * Hosts a search page in a dialog, configured by the header string passed to the constructor, and
 * turns the user's picks into results for the caller. Only the "Conversation Search" and "Response
 * Time Summary" headers create and show a PgConversationSearch page; the other report headers only
 * set the mailbox object type. On OK, the "Conversation Search" path copies the page's filter list
 * and text into public fields and closes with DialogResult true. The "Response Time Summary" path
 * works out a date range and writes the selections and inputs into static Valuestore lists that
 * other code reads. Cancel clears the shared selection list and raises a cancel flag instead.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for ConversationAnalytics.xaml
    /// </summary>
   
    public partial class ConversationDialogWindow : Window
    {
        #region Variables

        /// <summary>
        /// Class name used when writing to the error log.
        /// </summary>

        string strClassName = "ConversationDialogWindow";

        /// <summary>
        /// Set only for the two headers that show the search page; it stays null for the other
        /// headers.
        /// </summary>
        PgConversationSearch objConversationSearch;
        /// <summary>
        /// Filled on OK as the individual text and the selection text joined by the literal
        /// separator "[VSS]".
        /// </summary>
        public string exdValue = string.Empty;
        public string strSummarise = string.Empty;
        /// <value>
        /// Value contains the filter values from ConversationFilterValueAnalytics
        /// </value>
        public List<ConversationFilterValueAnalytics> lstProp = new List<ConversationFilterValueAnalytics>();
        public Dictionary<string, string> dicGrpSel = new Dictionary<string, string>();
        string strHeader = string.Empty;
        /// <summary>
        /// Object type for Response time Analytics.
        /// </summary>
        string strUserinboxObjecttype = string.Empty;
        public bool isInterInclude = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to initialize page
        /// </summary>
        public ConversationDialogWindow(string strHeaderValue)
        {
            InitializeComponent();
            // Stored for every header, including ones this constructor does not otherwise handle.
            Valuestore.conversationName = strHeaderValue;
            // Header matching is exact and case-sensitive, so a header that matches none of these
            // branches leaves the frame empty and all fields at their defaults.
            if (strHeaderValue == "Response Time Report for Mailbox")
            {
                strUserinboxObjecttype = "mailbox";
            }
            if (strHeaderValue == "Response Time Summary")
            {
                objConversationSearch = new PgConversationSearch();
                objFrame.Navigate(objConversationSearch);
                strHeader = strHeaderValue;
                // The page gets this window's progress bar and labels, so its progress output
                // appears in this dialog.
                objConversationSearch.Userprogrssbar = UserProgress;
                objConversationSearch.lblProgress = lblProgress;
                objConversationSearch.lblUserCount = lblUserCount;
                // The summary view hides both inter and intra mail check boxes and shows the mail
                // direction panel and sender box; the search view below does the reverse for
                // direction and sender and leaves the check boxes as the page set them.
                objConversationSearch.chkInterMailInclude.Visibility = Visibility.Collapsed;
                objConversationSearch.chkIntraMailInclude.Visibility = Visibility.Collapsed;
                objConversationSearch.spMailDirection.Visibility = Visibility.Visible;
                objConversationSearch.cmbSender.Visibility = Visibility.Visible;
            }
            if (strHeaderValue == "Response Time Report for Shared Mailbox")
            {
                strUserinboxObjecttype = "shared";
            }
            if (strHeaderValue == "Response Time Report for Distribution Group")
            {
                strUserinboxObjecttype = "group";
            }
            if (strHeaderValue == "Conversation Search")
            {
                objConversationSearch = new PgConversationSearch();
                objFrame.Navigate(objConversationSearch);
                strHeader = strHeaderValue;
                objConversationSearch.Userprogrssbar = UserProgress;
                objConversationSearch.lblProgress = lblProgress;
                objConversationSearch.lblUserCount = lblUserCount;
                
                objConversationSearch.spMailDirection.Visibility = Visibility.Collapsed;
                objConversationSearch.cmbSender.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// cancel button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared list and sets the flag, so code reading Valuestore after the
            // window closes finds no selections and the cancel flag true.
            Valuestore.Userinboxconversationsummary.Clear();
            Valuestore.ReportsummaryCancelbool = true;
            this.Close();
        }
        /// <summary>
        /// Get the selected filter values and message types
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // strHeader is set only for the two page headers, so under any other header
                // neither branch runs and OK does nothing.
                if (strHeader == "Conversation Search")
                {
                    // An empty filter list keeps the window open and shows a prompt instead.
                    if (objConversationSearch.lstFilterVal.Count != 0)
                    {
                        exdValue = objConversationSearch.txtIndividual.Text + "[VSS]" + objConversationSearch.txtSlection.Text;
                        lstProp = objConversationSearch.lstFilterVal;
                        DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Please select a user.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
                else if (strHeader == "Response Time Summary")
                {
                    if (objConversationSearch.lstFilterVal.Count != 0)
                    {
                        string strDaterange = objConversationSearch.cmbDayRangePicker.Text;
                        // Both dates start as the current time and keep that value if a range name
                        // matches no case in GetRangeDates.
                        DateTime strFromDatepicker = DateTime.Now;
                        DateTime strDatepicker = DateTime.Now;
                        string strTimeValue = objConversationSearch.cmbTimerange.Text;
                        string strTimeFormat = objConversationSearch.cmbtimeformat.Text.ToString();
                        // Range names are lowercased before comparing, so matching does not depend
                        // on case.
                        if (strDaterange.ToLower().ToString() == "custom")
                        {
                            // Convert.ToDateTime parses the picker text and .Date drops the time,
                            // so the to-date is midnight at the start of that day. A text that
                            // does not parse throws and ends in the catch below.
                            strFromDatepicker = Convert.ToDateTime(objConversationSearch.dtpFromDate.Text).Date;
                            strDatepicker = Convert.ToDateTime(objConversationSearch.dtpToDate.Text).Date;
                        }
                        else if (strDaterange.ToLower().ToString() == "on or before" || strDaterange.ToLower().ToString() == "on or after" || strDaterange.ToLower().ToString() == "on")
                        {
                            strFromDatepicker = Convert.ToDateTime(objConversationSearch.dtpFromDate.Text).Date;
                            // For the single-date choices both ends are set to the chosen
                            // midnight, so from and to are equal.
                            strDatepicker = strFromDatepicker;
                        }
                        else
                        {
                            GetRangeDates(strDaterange, ref strFromDatepicker, ref strDatepicker);
                        }
                        // Clearing first stops repeated OK clicks from adding the same users
                        // twice.
                        Valuestore.Userinboxconversationsummary.Clear();
                        foreach (ConversationFilterValueAnalytics objMailboxPermissionValueAnalyticsmv in objConversationSearch.lstFilterVal)
                        {
                            // ObjectType is whatever the constructor put in strUserinboxObjecttype
                            // for this header, which may be the empty string.
                            Valuestore.Userinboxconversationsummary.Add(new Valuestore.UserSelectionInputs
                            {
                                EmailAddress = objMailboxPermissionValueAnalyticsmv.FieldValue,
                                UserName = objMailboxPermissionValueAnalyticsmv.FieldName,
                                ObjectType = strUserinboxObjecttype
                            });
                        }
                        // After this block the list holds exactly one ResponseTimeInputs entry.
                        Valuestore.UserinboxinputDetails.Clear();
                        Valuestore.ResponseTimeInputs objResInputs = new Valuestore.ResponseTimeInputs();
                        objResInputs.DateRange = strDaterange;
                        objResInputs.FromDate = strFromDatepicker;
                        objResInputs.ToDate = strDatepicker;
                        objResInputs.TimeValue = strTimeValue;
                        objResInputs.TimeFormat = strTimeFormat;
                        Valuestore.UserinboxinputDetails.Add(objResInputs);
                        // With ShowDialog, setting DialogResult also closes the window. False
                        // here, against true on the search path, lets the caller tell the two
                        // outcomes apart.
                        DialogResult = false;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Please select a mailbox", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the window stays open.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(strClassName, "btnOK_Click", ex.Message);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Calculating the From date and To date based on range.
        /// </summary>
        /// <param name="strRange"></param>
        /// <param name="objFromDate"></param>
        /// <param name="objToDate"></param>
        private void GetRangeDates(string strRange, ref DateTime objFromDate, ref DateTime objToDate)
        {
            
            // DateTime.Today is midnight, so subtracting one second gives 23:59:59 of the previous
            // day.
            DateTime todaydt = DateTime.Today;
            DateTime yesterday = todaydt.AddSeconds(-1);
            // DayOfWeek counts Sunday as 0. On a Wednesday (3), start is the Sunday three days
            // earlier at midnight, and endWeek is the next Saturday at 23:59:59.
            DateTime start = todaydt.AddDays(-(int)todaydt.DayOfWeek);
            DateTime endWeek = start.AddDays(7).AddSeconds(-1);
            DateTime LastWeekstart = start.AddDays(-7);
            DateTime LastWeekEnd = start.AddSeconds(-1);
            // On the 15th, this subtracts 14 days and gives the 1st of the month at midnight.
            // endMonth is one second before the 1st of the next month.
            DateTime startMonth = todaydt.AddDays(1 - todaydt.Day);
            DateTime endMonth = startMonth.AddMonths(1).AddSeconds(-1);
            DateTime LastMonthStart = startMonth.AddMonths(-1);
            DateTime LastmonthEnd = startMonth.AddSeconds(-1);
            
            // Every range ends one second before the following midnight, so an end date includes
            // the whole of its last day.
            switch (strRange.ToLower())
            {
                    case "yesterday":
                    // yesterday is 23:59:59 of the previous day, so .Date gives that day's
                    // midnight. The range covers the previous day in full.
                    objFromDate = yesterday.Date;
                    objToDate = todaydt.AddSeconds(-1);
                    break;
                    case "today":
                    objFromDate = todaydt.Date;
                    objToDate = todaydt.AddDays(1).AddSeconds(-1);
                    break;
                case "last 7 days":
                    // Six days back plus today makes seven calendar days, ending at 23:59:59
                    // today.
                    objFromDate = todaydt.AddDays(-6).Date;
                    objToDate = todaydt.Date.AddDays(1).AddSeconds(-1);
                    break;
                case "last week":
                    objFromDate = LastWeekstart;
                    objToDate = LastWeekEnd;
                    break;
                case "this week":
                    objFromDate = start;
                    objToDate = endWeek;
                    break;
                case "last month":
                    objFromDate = LastMonthStart;
                    objToDate = LastmonthEnd;
                    break;
                case "this month":
                    objFromDate = startMonth;
                    objToDate = endMonth;
                    break;
                case "on":
                    // Reading SelectedDate.Value needs a picked date; if the picker has none,
                    // .Value throws InvalidOperationException.
                    objFromDate = objConversationSearch.dtpFromDate.SelectedDate.Value; ;
                    objToDate = objFromDate.AddDays(1).AddSeconds(-1);
                    break;
                case "on or before":
                    // The "on or before" and "on or after" cases set only the from-date; the
                    // to-date keeps whatever the caller passed in.
                    objFromDate = objConversationSearch.dtpFromDate.SelectedDate.Value;
                    break;
                case "on or after":
                    objFromDate = objConversationSearch.dtpFromDate.SelectedDate.Value;
                    break;
                case "custom":
                    // These are the raw picker values, with no end-of-day adjustment on the
                    // to-date.
                    objFromDate = objConversationSearch.dtpFromDate.SelectedDate.Value;
                    objToDate = objConversationSearch.dtpToDate.SelectedDate.Value;
                    break;

            }
           
        }
        #endregion

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
