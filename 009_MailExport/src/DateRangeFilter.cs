/*
 * Turns the four tabs of the dialog into filter rows kept in the shared static list
 * dgRowCollection. Each tab's SelectedIndexChanged handler enables only the date pickers that its
 * chosen condition reads. Pressing OK clears the list and then runs the four Add...DateRange
 * methods in the order Received, Sent, Created, Modified. Each adds at most one RowMapping, so the
 * list ends with zero to four rows in that order. Cancel closes without building rows. Every value
 * is built at midnight with the pattern MM/dd/yyyy HH:mm:ss, either as one date or as two dates
 * joined by " to ".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace MailExport
{
    public partial class DateRangeFilter : Form
    {
        /// <summary>
        /// Because the list is static, every instance of the form shares it, as does any code that
        /// reads it after the dialog closes. Opening a new dialog or pressing OK discards whatever
        /// rows were already there.
        /// </summary>
        public static List<RowMapping> dgRowCollection = new List<RowMapping>();

        public DateRangeFilter()
        {
            InitializeComponent();
            // Emptying the shared list here keeps rows from an earlier dialog out of this one. A
            // cancelled dialog leaves the list as emptied here.
            dgRowCollection.Clear();
        }

        #region Controlevents
        #region Received DateTime Controls

        /// <summary>
        /// In the designer's item list, indices 7 to 10 are "On", "On or after", "On or before" and
        /// "Between". The relative conditions at indices 0 to 6 need no picker. This handler only
        /// changes controls on the Received tab.
        /// </summary>
        void drpReceivedDateRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Resetting first means that switching from a fixed-date condition back to a relative
            // one disables both pickers and restores the caption. Without the reset, a picker
            // enabled by an earlier choice would stay enabled.
            dtPickerReceived1.Enabled = false;
            dtPickerReceived2.Enabled = false;
            lblValue.Text = "Value";

            // Every fixed-date condition needs one date, including Between, which reads the first
            // picker as its start.
            if (drpReceivedDateRange.SelectedIndex == 7
                || drpReceivedDateRange.SelectedIndex == 8
                || drpReceivedDateRange.SelectedIndex == 9
                || drpReceivedDateRange.SelectedIndex == 10)
            {
                dtPickerReceived1.Enabled = true;
            }

            // Only Between reads the second picker. The first caption becomes "From" so the two
            // pickers read as From and To, with the existing "To" label sitting above the second
            // picker.
            if (drpReceivedDateRange.SelectedIndex == 10)
            {
                dtPickerReceived2.Enabled = true;
                lblValue.Text = "From";
            }
        }

        #endregion

        #region Sent DateTime Contorls

        /// <summary>
        /// Same rules as the Received handler, applied to the Sent tab. Here label1 is the caption
        /// above the first picker.
        /// </summary>
        void drpSentDateRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            dtPickerSent1.Enabled = false;
            dtPickerSent2.Enabled = false;
            label1.Text = "Value";


            if (drpSentDateRange.SelectedIndex == 7
                || drpSentDateRange.SelectedIndex == 8
                || drpSentDateRange.SelectedIndex == 9
                || drpSentDateRange.SelectedIndex == 10)
            {
                dtPickerSent1.Enabled = true;
            }

            if (drpSentDateRange.SelectedIndex == 10)
            {
                dtPickerSent2.Enabled = true;
                label1.Text = "From";
            }
        }

        #endregion

        #region Created DateTime Controls

        /// <summary>
        /// Same rules applied to the Created tab, with label4 as the caption above the first
        /// picker.
        /// </summary>
        void drpCreatedDateRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            dtPickerCreated1.Enabled = false;
            dtPickerCreated2.Enabled = false;
            label4.Text = "Value";

            if (drpCreatedDateRange.SelectedIndex == 7
                || drpCreatedDateRange.SelectedIndex == 8
                || drpCreatedDateRange.SelectedIndex == 9
                || drpCreatedDateRange.SelectedIndex == 10)
            {
                dtPickerCreated1.Enabled = true;
            }

            if (drpCreatedDateRange.SelectedIndex == 10)
            {
                dtPickerCreated2.Enabled = true;
                label4.Text = "From";
            }
        }

        #endregion

        #region Modified DateTime Controls

        /// <summary>
        /// Same rules applied to the Modified tab, with label7 as the caption above the first
        /// picker.
        /// </summary>
        void drpDateRangeModified_SelectedIndexChanged(object sender, EventArgs e)
        {
            dtPickerModified1.Enabled = false;
            dtPickerModified2.Enabled = false;
            label7.Text = "Value";

            if (drpDateRangeModified.SelectedIndex == 7
                || drpDateRangeModified.SelectedIndex == 8
                || drpDateRangeModified.SelectedIndex == 9
                || drpDateRangeModified.SelectedIndex == 10)
            {
                dtPickerModified1.Enabled = true;
            }

            if (drpDateRangeModified.SelectedIndex == 10)
            {
                dtPickerModified2.Enabled = true;
                label7.Text = "From";
            }
        }
        #endregion

        /// <summary>
        /// The button also carries DialogResult.Cancel. No rows are built, so dgRowCollection keeps
        /// what it held, which after the constructor is an empty list.
        /// </summary>
        void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region btnOkButton_Click
        /// <summary>
        /// The rows are built before Close. The list is therefore complete by the time the dialog
        /// ends with the OK result set on this button.
        /// </summary>
        void btnOkButton_Click(object sender, EventArgs e)
        {
            // Passes false. The overload below does all of the work.
            btnOkButton_Click(false);
            this.Close();
            
        }
        #endregion
        #endregion

        #region Function declaration
        /// <summary>
        /// Builds the filter rows for all date fields.
        /// </summary>
        /// <param name="isExcluded"></param>
        void btnOkButton_Click(bool isExcluded)
        {
            try
            {
                // Clearing first means a second press of OK rebuilds the rows instead of adding
                // duplicates.
                dgRowCollection.Clear();
                // The call order fixes the row order: Received, Sent, Created, Modified. Each
                // method catches exceptions inside its own try block, so a failure there still
                // lets the later tabs add their rows.
                AddReceivedDateRange();
                AddSentDateRange();
                AddCreatedDateRange();
                AddModifiedDateRange();
            }
            catch (Exception ex)
            {
                // Catches anything the four calls let escape, such as a throw while reading a
                // combo box's text before a method's own try block. In that case the later tabs
                // are skipped, the message is logged and the dialog still closes.
                ActiveErrorLogWriter.WriteToLog("Daterangefilter", "adddaterange", ex.Message);
            }
        }

        /// <summary>
        /// Method Added for Modified datetime options
        /// </summary>
        void AddModifiedDateRange()
        {
            // The condition is the combo box's visible text, so every comparison below depends on
            // the item strings in the designer. With the DropDownList style the text stays empty
            // until an item is picked.
            string timeStampCondition = this.drpDateRangeModified.Text.Trim();
            string timeStampValue = string.Empty;
            string itemField = "Modified";
            try
            {
                // itemField is a constant, so in practice the row is added only when a condition
                // has been chosen. A tab left unchosen contributes no row.
                if (itemField != string.Empty && timeStampCondition != string.Empty)
                {
                    if (timeStampCondition.ToLower() == "yesterday")
                    {
                        // .Date drops the time of day, so every value built below ends in
                        // 00:00:00.
                        timeStampValue = DateTime.Now.AddDays(-1).Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "today")
                    {
                        // In a .NET custom format, "/" stands for the current culture's date
                        // separator, so the printed separator follows the machine's culture.
                        timeStampValue = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "in the last 7 days")
                    {
                        // AddDays(-6) is used rather than -7 because today counts as one of the
                        // seven days. On a Wednesday, for example, the range runs from the
                        // previous Thursday to this Wednesday.
                        string a = DateTime.Now.AddDays(-6).Date.ToString("MM/dd/yyyy HH:mm:ss");
                        string b = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");

                        timeStampValue = string.Format("{0} to {1}", a, b);
                    }
                    else if (timeStampCondition.ToLower() == "last week")
                    {
                        // Weeks here start on Sunday. The loop walks back from today to the most
                        // recent Sunday, which is today itself when today is a Sunday, so it runs
                        // at most six times.
                        DayOfWeek today = DayOfWeek.Sunday;
                        DateTime lastWeek = DateTime.Today;
                        while (lastWeek.DayOfWeek != today)
                            lastWeek = lastWeek.AddDays(-1);
                        // From that Sunday, a is the Sunday one week earlier and b is the Saturday
                        // just before it. Example: on a Wednesday the loop stops three days back,
                        // so last week runs from ten days ago to four days ago.
                        DateTime a = lastWeek.AddDays(-7);
                        DateTime b = lastWeek.AddDays(-1);
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "this week")
                    {
                        // Same walk back to the most recent Sunday as in the last week branch.
                        DayOfWeek today = DayOfWeek.Sunday;
                        DateTime thisWeek = DateTime.Today;
                        while (thisWeek.DayOfWeek != today)
                            thisWeek = thisWeek.AddDays(-1);
                        // The range runs from that Sunday to the following Saturday, so it can end
                        // after today. On a Wednesday, for example, it runs from three days ago to
                        // three days ahead.
                        DateTime a = thisWeek.AddDays(6);
                        timeStampValue = string.Format("{0} to {1}", thisWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"), a.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "last month")
                    {
                        DateTime today = DateTime.Today;
                        DateTime monthStart = new DateTime(today.Year, today.Month, 1);
                        // Example: in March, monthStart is 1 March, a is 1 February and b is the
                        // day before 1 March, the last day of February. In January, AddMonths(-1)
                        // moves the range back into December of the previous year.
                        DateTime a = monthStart.AddMonths(-1);
                        DateTime b = monthStart.AddDays(-1);
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "this month")
                    {
                        DateTime a = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // DaysInMonth supplies the last day of the month, so in April the range
                        // runs from 1 April to 30 April.
                        DateTime b = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "on" || timeStampCondition.ToLower() == "on or before" || timeStampCondition.Trim().ToLower() == "on or after")
                    {
                        // The three one-date conditions produce the same value from the first
                        // picker. Only the operator text stored in the row tells them apart.
                        timeStampValue = this.dtPickerModified1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "between")
                    {
                        // The start comes from the first picker and the end from the second,
                        // joined by " to " in the same shape the relative ranges use.
                        timeStampValue = string.Format("{0} to {1}", this.dtPickerModified1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"), this.dtPickerModified2.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    // The field name, the condition exactly as displayed and the built value go
                    // into one row. The exclude flag is always false when set by this form.
                    var rowmapping = new RowMapping();
                    rowmapping.itemFieldValue = itemField;
                    rowmapping.itemoperatorValue = timeStampCondition;
                    rowmapping.advValue = timeStampValue;
                    rowmapping.exclude = false;

                    // Appended to the shared list. Because the OK handler calls Modified last,
                    // this row comes after any Received, Sent and Created rows.
                    dgRowCollection.Add(rowmapping);
                }
            }
            catch (Exception ex)
            {
                // A throw inside the try skips only this tab's row. The message is passed to the
                // log under this method's label.
                ActiveErrorLogWriter.WriteToLog("daterangefilter", "addmodifieddaterange()", ex.Message);
            }
        }

        /// <summary>
        /// Method Added for Created datetime options
        /// </summary>
        void AddCreatedDateRange()
        {
            // Same logic as AddModifiedDateRange, but it reads the Created tab's combo box and
            // pickers and labels the row "Created".
            string timeStampCondition = this.drpCreatedDateRange.Text.Trim();
            string timeStampValue = string.Empty;
            string itemField = "Created";
            try
            {
                if (itemField != string.Empty && timeStampCondition != string.Empty)
                {
                    if (timeStampCondition.ToLower() == "yesterday")
                    {
                        // Whatever the current time of day, the value is the previous day at
                        // midnight.
                        timeStampValue = DateTime.Now.AddDays(-1).Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "today")
                    {
                        timeStampValue = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "in the last 7 days")
                    {
                        string a = DateTime.Now.AddDays(-6).Date.ToString("MM/dd/yyyy HH:mm:ss");
                        string b = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");

                        timeStampValue = string.Format("{0} to {1}", a, b);
                    }
                    else if (timeStampCondition.ToLower() == "last week")
                    {
                        DayOfWeek today = DayOfWeek.Sunday;
                        DateTime lastWeek = DateTime.Today;
                        // Same Sunday-based week as in the Modified branch, so both tabs give
                        // identical ranges for the same day.
                        while (lastWeek.DayOfWeek != today)
                            lastWeek = lastWeek.AddDays(-1);
                        DateTime a = lastWeek.AddDays(-7);
                        DateTime b = lastWeek.AddDays(-1);
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "this week")
                    {
                        DayOfWeek today = DayOfWeek.Sunday;
                        DateTime thisWeek = DateTime.Today;
                        while (thisWeek.DayOfWeek != today)
                            thisWeek = thisWeek.AddDays(-1);
                        DateTime a = thisWeek.AddDays(6);
                        timeStampValue = string.Format("{0} to {1}", thisWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"), a.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "last month")
                    {
                        DateTime today = DateTime.Today;
                        DateTime monthStart = new DateTime(today.Year, today.Month, 1);
                        DateTime a = monthStart.AddMonths(-1);
                        DateTime b = monthStart.AddDays(-1);
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "this month")
                    {
                        DateTime a = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime b = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "on" || timeStampCondition.ToLower() == "on or before" || timeStampCondition.Trim().ToLower() == "on or after")
                    {
                        // The first Created picker supplies the single date for On, On or before
                        // and On or after.
                        timeStampValue = this.dtPickerCreated1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "between")
                    {
                        // Between on the Created tab reads both Created pickers, in the order
                        // first then second.
                        timeStampValue = string.Format("{0} to {1}", this.dtPickerCreated1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"), this.dtPickerCreated2.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    var rowmapping = new RowMapping();
                    rowmapping.itemFieldValue = itemField;
                    rowmapping.itemoperatorValue = timeStampCondition;
                    rowmapping.advValue = timeStampValue;
                    rowmapping.exclude = false;

                    // Lands after the Received and Sent rows when those tabs have a condition
                    // chosen.
                    dgRowCollection.Add(rowmapping);
                }
            }
            catch (Exception ex)
            {
                // Only the Created row is lost on failure. Rows already added by earlier tabs
                // remain in the list.
                ActiveErrorLogWriter.WriteToLog("daterangefilter", "addcreateddaterange()", ex.Message);
            }
        }

        /// <summary>
        /// Method Added for sent datetime option
        /// </summary>
        void AddSentDateRange()
        {
            // Same logic again for the Sent tab; the row's field is "Sent".
            string timeStampCondition = this.drpSentDateRange.Text.Trim();
            string timeStampValue = string.Empty;
            string itemField = "Sent";
            try
            {
                if (itemField != string.Empty && timeStampCondition != string.Empty)
                {
                    if (timeStampCondition.ToLower() == "yesterday")
                    {
                        timeStampValue = DateTime.Now.AddDays(-1).Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "today")
                    {
                        timeStampValue = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "in the last 7 days")
                    {
                        // Together with b this covers seven calendar days, today included.
                        string a = DateTime.Now.AddDays(-6).Date.ToString("MM/dd/yyyy HH:mm:ss");
                        string b = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");

                        timeStampValue = string.Format("{0} to {1}", a, b);
                    }
                    else if (timeStampCondition.ToLower() == "last week")
                    {
                        DayOfWeek today = DayOfWeek.Sunday;
                        DateTime lastWeek = DateTime.Today;
                        while (lastWeek.DayOfWeek != today)
                            lastWeek = lastWeek.AddDays(-1);
                        DateTime a = lastWeek.AddDays(-7);
                        DateTime b = lastWeek.AddDays(-1);
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "this week")
                    {
                        DayOfWeek today = DayOfWeek.Sunday;
                        DateTime thisWeek = DateTime.Today;
                        while (thisWeek.DayOfWeek != today)
                            thisWeek = thisWeek.AddDays(-1);
                        DateTime a = thisWeek.AddDays(6);
                        timeStampValue = string.Format("{0} to {1}", thisWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"), a.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "last month")
                    {
                        DateTime today = DateTime.Today;
                        DateTime monthStart = new DateTime(today.Year, today.Month, 1);
                        DateTime a = monthStart.AddMonths(-1);
                        DateTime b = monthStart.AddDays(-1);
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "this month")
                    {
                        DateTime a = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime b = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "on" || timeStampCondition.ToLower() == "on or before" || timeStampCondition.Trim().ToLower() == "on or after")
                    {
                        // Uses the first Sent picker, which the Sent handler enables for indices 7
                        // to 10.
                        timeStampValue = this.dtPickerSent1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "between")
                    {
                        // Uses both Sent pickers, which are both enabled only when Between is
                        // selected.
                        timeStampValue = string.Format("{0} to {1}", this.dtPickerSent1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"), this.dtPickerSent2.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    var rowmapping = new RowMapping();
                    rowmapping.itemFieldValue = itemField;
                    rowmapping.itemoperatorValue = timeStampCondition;
                    rowmapping.advValue = timeStampValue;
                    rowmapping.exclude = false;

                    // Lands second in the list when the Received tab also has a condition chosen.
                    dgRowCollection.Add(rowmapping);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("daterangefilter", "addsentdaterange()", ex.Message);
            }
        }

        /// <summary>
        /// Method Added for received datetime options
        /// </summary>
        void AddReceivedDateRange()
        {
            // The Received tab is processed first, so when it has a condition chosen its row is
            // always the first in the list.
            string timeStampCondition = this.drpReceivedDateRange.Text.Trim();
            string timeStampValue = string.Empty;
            string itemField = "Received";
            try
            {
                if (itemField != string.Empty && timeStampCondition != string.Empty)
                {
                    if (timeStampCondition.ToLower() == "yesterday")
                    {
                        timeStampValue = DateTime.Now.AddDays(-1).Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "today")
                    {
                        timeStampValue = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "in the last 7 days")
                    {
                        string a = DateTime.Now.AddDays(-6).Date.ToString("MM/dd/yyyy HH:mm:ss");
                        string b = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");

                        timeStampValue = string.Format("{0} to {1}", a, b);
                    }
                    else if (timeStampCondition.ToLower() == "last week")
                    {
                        DayOfWeek today = DayOfWeek.Sunday;
                        DateTime lastWeek = DateTime.Today;
                        while (lastWeek.DayOfWeek != today)
                            lastWeek = lastWeek.AddDays(-1);
                        DateTime a = lastWeek.AddDays(-7);
                        DateTime b = lastWeek.AddDays(-1);
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "this week")
                    {
                        DayOfWeek today = DayOfWeek.Sunday;
                        DateTime thisWeek = DateTime.Today;
                        while (thisWeek.DayOfWeek != today)
                            thisWeek = thisWeek.AddDays(-1);
                        DateTime a = thisWeek.AddDays(6);
                        timeStampValue = string.Format("{0} to {1}", thisWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"), a.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "last month")
                    {
                        DateTime today = DateTime.Today;
                        DateTime monthStart = new DateTime(today.Year, today.Month, 1);
                        DateTime a = monthStart.AddMonths(-1);
                        DateTime b = monthStart.AddDays(-1);
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "this month")
                    {
                        DateTime a = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime b = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        timeStampValue = string.Format("{0} to {1}", a.Date.ToString("MM/dd/yyyy HH:mm:ss"), b.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else if (timeStampCondition.ToLower() == "on" || timeStampCondition.ToLower() == "on or before" || timeStampCondition.Trim().ToLower() == "on or after")
                    {
                        // Uses the first Received picker, the one the Received handler enables for
                        // all fixed-date conditions.
                        timeStampValue = this.dtPickerReceived1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    else if (timeStampCondition.ToLower() == "between")
                    {
                        timeStampValue = string.Format("{0} to {1}", this.dtPickerReceived1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"), this.dtPickerReceived2.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    var rowmapping = new RowMapping();
                    rowmapping.itemFieldValue = itemField;
                    rowmapping.itemoperatorValue = timeStampCondition;
                    rowmapping.advValue = timeStampValue;
                    rowmapping.exclude = false;

                    // Added before any other tab's row, since the OK handler calls this method
                    // first.
                    dgRowCollection.Add(rowmapping);
                }
            }
            catch (Exception ex)
            {
                // On failure no Received row is added, but the Sent, Created and Modified methods
                // still run afterwards.
                ActiveErrorLogWriter.WriteToLog("daterangefilter", "addreceiveddaterange()", ex.Message);
            }
        }



        #endregion

        /// <summary>
        /// One filter row, holding a field name, the operator text and a value string. In this form
        /// it is created only by the four Add...DateRange methods.
        /// </summary>
        public class RowMapping
        {
            /// <summary>
            /// One of "Received", "Sent", "Created" or "Modified" when set by this form.
            /// </summary>
            public string itemFieldValue{get; set;}
            /// <summary>
            /// The condition text as shown in the combo box, trimmed, for example "On or after".
            /// </summary>
            public string itemoperatorValue { get; set; }
            /// <summary>
            /// Either one date such as 03/14/2024 00:00:00, or two such dates joined by " to ".
            /// </summary>
            public string advValue { get; set; }
            /// <summary>
            /// Always false when the row is built by this form.
            /// </summary>
            public bool exclude { get; set; }

            public RowMapping(){}
        }
    }
}
