/*
 * A WPF page where the user builds a list of response filter rules from a field combo box, a
 * condition combo box and a value entered in one of three panels: date pickers, a free-text box,
 * or a number with a unit. Choosing a field rebuilds the condition list and shows the matching
 * panel, and choosing a condition enables or hides the date pickers and limits which dates they
 * offer. The add button reads whichever panel is visible and appends one entry to the on-screen
 * list and one to the public list, unless the value is empty or the same entry is already shown.
 * Both lists stay index-aligned so a row's remove button can delete the same position from each.
 * Date presets become text ranges, either as short day strings for display or as full date-time
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Pelvera.Office.Application.Logging;


namespace IxneVio
{
    public partial class PgResponseFilter : Page
    {
        /// <summary>
        /// Module name written to the error log when the date handler fails.
        /// </summary>
        string ModuleName = "PgResponseFilter";
        /// <summary>
        /// Entries shown in lvwConversation, with dates as short "dd-MMM-yy" text. Each item has a
        /// counterpart at the same index in lstGlbObj, and row removal relies on that pairing.
        /// </summary>
        List<ConversationPreProperty> lstCon = new List<ConversationPreProperty>();
        /// <summary>
        /// Public counterpart of lstCon. For date fields it holds separate objects whose FieldDate
        /// carries full date-time bounds. For text and number fields the very same object is added
        /// to both lists.
        /// </summary>
        public List<ConversationPreProperty> lstGlbObj = new List<ConversationPreProperty>();

        public PgResponseFilter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reacts to a new condition by enabling the start picker for single-date conditions, also
        /// showing the end picker and its labels for "Between", and disabling both for presets. The
        /// pickers are cleared afterwards in every branch.
        /// </summary>
        void cbStart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox emp = (ComboBox)sender;
                ComboBoxItem selectedItem = emp.SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                {
                    string userInput = emp.Text;
                    string CurrentItem = selectedItem.Content.ToString();

                    // While the combo box text is still empty the panel state is left unchanged,
                    // but the pickers are still cleared below.
                    if (!string.IsNullOrEmpty(userInput))
                    {
                        // "On", "On or before" and "On or after" all contain "On", so they share
                        // this single-picker branch. The check is case-sensitive, so "Last Month"
                        // and "This Month" do not match.
                        if (CurrentItem.Contains("On"))
                        {
                            this.StopTimeText.IsEnabled = true;
                            this.StopTillText.Visibility = System.Windows.Visibility.Collapsed;
                            lblAND.Visibility = System.Windows.Visibility.Collapsed;
                            lblFrom.Visibility = System.Windows.Visibility.Collapsed;

                            // The calendar ends at the last day of the current month, and tomorrow
                            // through that day is blacked out, so only today or earlier can be
                            // picked. For example, on 10 June, 11 to 30 June is blocked.
                            int i = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                            DateTime todayDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, i);
                            StopTimeText.DisplayDateEnd = todayDate;
                            StopTimeText.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), todayDate));
                        }
                        else if (CurrentItem.Contains("Between"))
                        {
                            this.StopTimeText.IsEnabled = true;
                            this.StopTillText.Visibility = System.Windows.Visibility.Visible;
                            lblAND.Visibility = System.Windows.Visibility.Visible;
                            lblFrom.Visibility = System.Windows.Visibility.Visible;

                            // The same month-end limit and future-date blackout apply to both
                            // pickers, so neither end of a range can lie after today.
                            int i = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                            DateTime todayDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, i);
                            StopTimeText.DisplayDateEnd = todayDate;
                            StopTimeText.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), todayDate));

                            StopTillText.DisplayDateEnd = todayDate;
                            StopTillText.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), todayDate));
                        }
                        else
                        {
                            // Preset conditions such as "Today" or "Last Week" need no picked
                            // date, because their range comes from GetConversionDate and
                            // GetConversionDate1.
                            this.StopTimeText.IsEnabled = false;
                            this.StopTillText.Visibility = System.Windows.Visibility.Collapsed;
                            lblAND.Visibility = System.Windows.Visibility.Collapsed;
                            lblFrom.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    this.StopTimeText.IsEnabled = false;
                    this.StopTillText.Visibility = System.Windows.Visibility.Collapsed;
                    lblAND.Visibility = System.Windows.Visibility.Collapsed;
                    lblFrom.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The handler is detached while the pickers are reset. This keeps setting
                // SelectedDate to null from running the handler's "Between" branch against an
                // empty date. It is reattached straight after.
                StopTimeText.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(StopTimeText_SelectedDateChanged);
                StopTimeText.SelectedDate = null;
                StopTimeText.Text = string.Empty;
                StopTillText.SelectedDate = null;
                StopTillText.Text = string.Empty;
                StopTimeText.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(StopTimeText_SelectedDateChanged);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds one rule from whichever panel is visible. The panels are checked in order: date
        /// pickers, then free text, then number. ItemsSource is detached first so that assigning
        /// the same List again makes the ListView redraw, because List&lt;T&gt; raises no change
        /// notifications.
        /// </summary>
        void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            lvwConversation.ItemsSource = null;
            bool IsEmpty = false ;
            // The date panel builds two objects: a display entry with "dd-MMM-yy" text for lstCon
            // and an entry with full DateTime.ToString() bounds for lstGlbObj.
            if (stckPicker.Visibility == Visibility.Visible)
            {
                ConversationPreProperty conProperty = new ConversationPreProperty();
                ConversationPreProperty conPropertyObj = new ConversationPreProperty();
                ComboBoxItem selItem = cbFieldName.SelectedItem as ComboBoxItem;
                conProperty.FieldName = selItem.Content.ToString();
                conPropertyObj.FieldName = selItem.Content.ToString();
                ComboBoxItem selItem1 = cbStart.SelectedItem as ComboBoxItem;
                conProperty.FieldValue = selItem1.Content.ToString();
                conPropertyObj.FieldValue = selItem1.Content.ToString();

                // Single-picker case, where the start picker is enabled and the end picker hidden;
                // it covers "On", "On or before" and "On or after".
                if (this.StopTimeText.IsEnabled == true && this.StopTillText.Visibility == System.Windows.Visibility.Collapsed)
                {
                    if (StopTimeText.SelectedDate != null)
                    {
                        conProperty.FieldDate = StopTimeText.SelectedDate.Value.ToString("dd-MMM-yy");
                        ComboBoxItem selItemfrmFieldName = cbStart.SelectedItem as ComboBoxItem;
                        if (selItemfrmFieldName.Content.ToString() == "On")
                        {
                            // "On" widens the picked day to its whole span. Picking 5 March gives
                            // midnight 5 March to 23:59:59 5 March, formatted by the current
                            // culture.
                            conPropertyObj.FieldDate = StopTimeText.SelectedDate.Value.ToString() +
                                                  " to " + (StopTimeText.SelectedDate.Value.AddDays(1).AddSeconds(-1)).ToString();

                        }
                        else if (selItemfrmFieldName.Content.ToString() == "On or before")
                        {
                            // "On or before" keeps only the upper bound, the last second of the
                            // picked day.
                            conPropertyObj.FieldDate = (this.StopTimeText.SelectedDate.Value.AddDays(1).AddSeconds(-1)).ToString();
                        }
                        else if (selItemfrmFieldName.Content.ToString() == "On or after")
                        {
                            // "On or after" keeps only the lower bound, midnight at the start of
                            // the picked day.
                            conPropertyObj.FieldDate = this.StopTimeText.SelectedDate.Value.ToString();

                        }
                    }
                    else
                    {
                        // With no date picked, IsEmpty stops the add below, but the list is still
                        // rebound and the pickers are still cleared.
                        IsEmpty = true;
                    }
                }
                else if (this.StopTimeText.IsEnabled == true && this.StopTillText.Visibility == System.Windows.Visibility.Visible)
                {
                    if (StopTimeText.SelectedDate != null)
                    {
                        if (StopTillText.SelectedDate != null)
                        {
                            // "Between" needs both dates. For 1 March and 5 March the display text
                            // is "01-Mar-24 to 05-Mar-24", and the full form runs to 23:59:59 on 5
                            // March.
                            conProperty.FieldDate = StopTimeText.SelectedDate.Value.ToString("dd-MMM-yy") +
                                                    " to " + StopTillText.SelectedDate.Value.ToString("dd-MMM-yy");

                            conPropertyObj.FieldDate = StopTimeText.SelectedDate.Value.ToString() +
                              " to " + (StopTillText.SelectedDate.Value.AddDays(1).AddSeconds(-1)).ToString(); ;
                        }
                        else
                        {
                            IsEmpty = true;
                        }
                    }
                    else
                    {
                        IsEmpty = true;
                    }
                }
                else
                {
                    // Preset conditions get both strings from the condition text alone. A text
                    // with no matching case in either converter yields an empty string.
                    conProperty.FieldDate = this.GetConversionDate(selItem1.Content.ToString());
                    conPropertyObj.FieldDate = this.GetConversionDate1(selItem1.Content.ToString());
                }

                // Duplicates are found by comparing all three fields of the display entry against
                // lstCon only. Appending to both lists in the same step keeps their indexes
                // aligned for btnProperty_Click.
                if (!lstCon.Exists(c => c.FieldDate == conProperty.FieldDate
                    && c.FieldName == conProperty.FieldName && c.FieldValue == conProperty.FieldValue) && IsEmpty == false)
                {

                    lstCon.Add(conProperty);
                    lstGlbObj.Add(conPropertyObj);
                }
                lvwConversation.ItemsSource = lstCon;
                // The pickers are cleared after every add attempt, whether or not an entry was
                // appended.
                StopTimeText.SelectedDate = null;
                StopTimeText.Text = string.Empty;
                StopTillText.SelectedDate = null;
                StopTillText.Text = string.Empty;

            }
            else if (stckInitialResponse.Visibility == Visibility.Visible)
            {
                // The free-text panel builds one object and adds that same instance to both lists.
                ConversationPreProperty conProperty = new ConversationPreProperty();
                ComboBoxItem selItem = cbFieldName.SelectedItem as ComboBoxItem;
                conProperty.FieldName = selItem.Content.ToString();
                ComboBoxItem selItem1 = cbStart.SelectedItem as ComboBoxItem;
                conProperty.FieldValue = selItem1.Content.ToString();
                // An empty text box marks the entry as empty, so nothing is appended.
                if (txtInitialResponse.Text != string.Empty)
                {
                    conProperty.FieldDate = this.txtInitialResponse.Text;
                }
                else
                {
                    IsEmpty = true;
                }
                if (!lstCon.Exists(c => c.FieldDate == conProperty.FieldDate
                   && c.FieldName == conProperty.FieldName && c.FieldValue == conProperty.FieldValue) && IsEmpty == false)
                {
                    lstCon.Add(conProperty);
                    lstGlbObj.Add(conProperty);
                }
                lvwConversation.ItemsSource = lstCon;
                // The text box is cleared after each attempt, whether or not an entry was
                // appended.
                this.txtInitialResponse.Clear();
            }
            else if (stckDaysHours.Visibility == Visibility.Visible)
            {
                ConversationPreProperty conProperty = new ConversationPreProperty();
                ComboBoxItem selItem = cbFieldName.SelectedItem as ComboBoxItem;
                conProperty.FieldName = selItem.Content.ToString();
                ComboBoxItem selItem1 = cbStart.SelectedItem as ComboBoxItem;
                conProperty.FieldValue = selItem1.Content.ToString();
                // The number panel stores the number followed by the unit chosen in cbTopFields.
                // For example, text "3" and unit item "X" give "3 X".
                ComboBoxItem selItem2 = cbTopFields.SelectedItem as ComboBoxItem;
                if (txtNumeric.Text != string.Empty)
                {
                    conProperty.FieldDate = this.txtNumeric.Text + " " + selItem2.Content.ToString();
                }
                else
                {
                    IsEmpty = true;
                }
                if (!lstCon.Exists(c => c.FieldDate == conProperty.FieldDate
                   && c.FieldName == conProperty.FieldName && c.FieldValue == conProperty.FieldValue) && IsEmpty == false)
                {
                    lstCon.Add(conProperty);
                    lstGlbObj.Add(conProperty);
                }
                lvwConversation.ItemsSource = lstCon;
            }
            // IsEmpty is a local, so resetting it here has no effect outside this call.
            IsEmpty = false;
        }

        /// <summary>
        /// Marks typed input as handled, which discards it, when it holds any non-digit character.
        /// A typed "7" passes, while "a" or "-" is dropped.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Removes the row whose delete button was clicked. The button's Tag must hold the row's
        /// ListViewItem, whose Content is the entry. The index is found in lstCon by matching all
        /// three fields, and the same index is then removed from lstGlbObj.
        /// </summary>
        void btnProperty_Click(object sender, RoutedEventArgs e)
        {
            ListViewItem row = ((Button)sender).Tag as ListViewItem;
            ConversationPreProperty currItem = row.Content as ConversationPreProperty;
            if (currItem != null)
            {
                int iCurrItem = lstCon.FindIndex(a => a.FieldDate == currItem.FieldDate &&
                    a.FieldName == currItem.FieldName && a.FieldValue == currItem.FieldValue );
                lstCon.RemoveAt(iCurrItem);
                lstGlbObj.RemoveAt(iCurrItem);
            }
            // Setting ItemsSource to null and back forces the ListView to redraw after the
            // in-place removal.
            lvwConversation.ItemsSource = null;
            lvwConversation.ItemsSource = lstCon;
        }

        /// <summary>
        /// Switches the visible panel to match the chosen field and refills cbStart with that
        /// field's conditions. The first condition is pre-selected while cbStart_SelectionChanged
        /// is detached, so the handler does not run during the refill.
        /// </summary>
        void cbFieldName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox emp = (ComboBox)sender;
                ComboBoxItem selItem = emp.SelectedItem as ComboBoxItem;
                string ContentItem = selItem.Content.ToString();
                // Counts the items as they are added, so that only the first one (i == 0) is
                // marked selected.
                int i = 0;

                if (ContentItem.Contains("Top Response"))
                {
                    stckPicker.Visibility = System.Windows.Visibility.Collapsed;
                    stckInitialResponse.Visibility = System.Windows.Visibility.Collapsed;
                    stckDaysHours.Visibility = System.Windows.Visibility.Visible;
                    // Old conditions and any typed text are removed before the new set is added.
                    cbStart.Items.Clear();
                    cbStart.Text = "";

                    foreach (string s in new string[] { "Greater than", "Equal to","Lesser than" })
                    {
                        ComboBoxItem cb = new ComboBoxItem();
                        cb.Content = s;
                        if (i == 0)
                        {
                            // Detaching around IsSelected keeps the pre-selection of the first
                            // item from running the condition handler.
                            cbStart.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cbStart_SelectionChanged);
                            cb.IsSelected = true;
                            cbStart.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cbStart_SelectionChanged);
                        }
                        cbStart.Items.Add(cb);
                        i++;
                    }
                }
                else if (ContentItem.Contains("Initial Response"))
                {
                    stckInitialResponse.Visibility = System.Windows.Visibility.Visible;
                    stckPicker.Visibility = System.Windows.Visibility.Collapsed;
                    stckDaysHours.Visibility = System.Windows.Visibility.Collapsed;
                    cbStart.Items.Clear();
                    cbStart.Text = "";

                    foreach (string s in new string[] { "Equals", "Not Equals", "Contains" })
                    {
                        ComboBoxItem cb = new ComboBoxItem();
                        cb.Content = s;
                        if (i == 0)
                        {
                            cbStart.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cbStart_SelectionChanged);
                            cb.IsSelected = true;
                            cbStart.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cbStart_SelectionChanged);
                        }
                        cbStart.Items.Add(cb);
                        i++;
                    }
                }
                else if (ContentItem.Contains("First Response") || ContentItem.Contains("Last Response"))
                {   
                    // "First Response" and "Last Response" show the date panel and offer the date
                    // presets and the picker-based conditions.
                    stckPicker.Visibility = System.Windows.Visibility.Visible;
                    stckInitialResponse.Visibility = System.Windows.Visibility.Collapsed;
                    stckDaysHours.Visibility = System.Windows.Visibility.Collapsed;
                    cbStart.Items.Clear();
                    cbStart.Text = "";

                    foreach (string s in new string[] { "Yesterday", "Today", "Last 7 days", "Last Week",
                "This Week", "Last Month", "This Month", "On", "On or before","On or after","Between" })
                    {
                        ComboBoxItem cb = new ComboBoxItem();
                        cb.Content = s;
                        if (i == 0)
                        {
                            cbStart.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cbStart_SelectionChanged);
                            cb.IsSelected = true;
                            cbStart.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cbStart_SelectionChanged);
                        }
                        cbStart.Items.Add(cb);
                        i++;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Turns a preset condition into display text: one "dd-MMM-yy" day, or "start to end".
        /// Unmatched texts, including the picker conditions, return an empty string.
        /// </summary>
        string GetConversionDate(string strCode)
        {
            string strQuery = string.Empty;
            switch (strCode)
            {
                case "Yesterday":
                    strQuery = DateTime.Today.AddDays(-1).ToString("dd-MMM-yy");
                    break;
                case "Today":
                    strQuery = DateTime.Today.Date.ToString("dd-MMM-yy");
                    break;
                case "Last 7 days":
                    // "Last 7 days" counts back seven days and includes today: on 10 June 2024 it
                    // gives "03-Jun-24 to 10-Jun-24".
                    strQuery = DateTime.Today.AddDays(-7).ToString("dd-MMM-yy") +
                                " to " + DateTime.Today.ToString("dd-MMM-yy");
                    break;
                case "Last Week":
                    // Weeks start on Sunday. The loop walks back to the latest Sunday, which is
                    // today if today is a Sunday. On Wednesday 12 June 2024 it reaches Sunday 9
                    // June, so last week is 2 June to 8 June 23:59:59.
                    DayOfWeek weekStart = System.DayOfWeek.Sunday;
                    DateTime startingDate = DateTime.Today;
                    while (startingDate.DayOfWeek != weekStart)
                        startingDate = startingDate.AddDays(-1);
                    DateTime previousWeekStart = startingDate.AddDays(-7);
                    DateTime previousWeekEnd = startingDate.AddDays(-1).AddDays(1).AddSeconds(-1);

                    strQuery = previousWeekStart.ToString("dd-MMM-yy") +
                                " to " + previousWeekEnd.ToString("dd-MMM-yy");
                    break;
                case "This Week":
                    DayOfWeek thisWeekStart = System.DayOfWeek.Sunday;
                    DateTime ThisWeekstartingDate = DateTime.Today;
                    while (ThisWeekstartingDate.DayOfWeek != thisWeekStart)
                        ThisWeekstartingDate = ThisWeekstartingDate.AddDays(-1);
                    // This week runs from that Sunday plus seven days minus one second: from 9
                    // June it reaches 15 June 23:59:59, which displays as "09-Jun-24 to
                    // 15-Jun-24".
                    DateTime ThisWeekEnd = ThisWeekstartingDate.AddDays(7).AddSeconds(-1);

                    strQuery = ThisWeekstartingDate.ToString("dd-MMM-yy") +
                                " to " + ThisWeekEnd.ToString("dd-MMM-yy");
                    break;
                case "This Month":
                    // Only the year and month of Now are used. The end is the first of next month
                    // minus one second, so June ends on 30 June 23:59:59.
                    DateTime dtstartmonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime dtLast = dtstartmonth.AddMonths(1).AddSeconds(-1);
                    strQuery = dtstartmonth.ToString("dd-MMM-yy") + " to " +
                                dtLast.ToString("dd-MMM-yy");
                    break;
                case "Last Month":
                    // AddMonths(-1) carries the year across January: in January 2024 this gives
                    // "01-Dec-23 to 31-Dec-23".
                    DateTime dtstartmonthce = new DateTime(DateTime.Now.AddMonths(-1).Year,
                        DateTime.Now.AddMonths(-1).Month, 1);
                    DateTime dtLastce = dtstartmonthce.AddMonths(1).AddSeconds(-1);
                    strQuery = dtstartmonthce.ToString("dd-MMM-yy") + " to " +
                                dtLastce.ToString("dd-MMM-yy");
                    break;
                default:
                    break;
            }
            return strQuery;
        }

        /// <summary>
        /// Same presets as GetConversionDate, but both ends use full DateTime.ToString() in the
        /// current culture. End bounds are the last second of the final day, so ranges are
        /// inclusive down to the second. Unmatched texts return an empty string.
        /// </summary>
        string GetConversionDate1(string strCode)
        {
            string strQuery = string.Empty;
            switch (strCode)
            {
                case "Yesterday":
                    // Yesterday runs from midnight yesterday to one second before midnight today.
                    strQuery = DateTime.Today.AddDays(-1).ToString() +
                                " to " + (DateTime.Today.AddSeconds(-1)).ToString();
                    break;
                case "Today":
                    strQuery = DateTime.Today.ToString() + " to " + (DateTime.Today.AddDays(1).AddSeconds(-1)).ToString();
                    break;
                case "Last 7 days":
                    // Unlike the display form, this range stops at 23:59:59 yesterday, covering
                    // the seven whole days before today.
                    strQuery = (DateTime.Today.AddDays(-7)).ToString() + " to " + (DateTime.Today.AddSeconds(-1)).ToString();
                    break;
                case "Last Week":
                    DayOfWeek weekStart = System.DayOfWeek.Sunday;
                    DateTime startingDate = DateTime.Today;
                    while (startingDate.DayOfWeek != weekStart)
                        startingDate = startingDate.AddDays(-1);
                    DateTime previousWeekStart = startingDate.AddDays(-7);
                    DateTime previousWeekEnd = startingDate.AddDays(-1).AddDays(1).AddSeconds(-1);

                    strQuery = previousWeekStart.ToString() +
                                " to " + previousWeekEnd.ToString();
                    break;
                case "This Week":
                    DayOfWeek thisWeekStart = System.DayOfWeek.Sunday;
                    DateTime ThisWeekstartingDate = DateTime.Today;
                    while (ThisWeekstartingDate.DayOfWeek != thisWeekStart)
                        ThisWeekstartingDate = ThisWeekstartingDate.AddDays(-1);
                    DateTime ThisWeekEnd = ThisWeekstartingDate.AddDays(7).AddSeconds(-1);

                    strQuery = ThisWeekstartingDate.ToString() +
                                " to " + ThisWeekEnd.ToString();
                    break;
                case "This Month":
                    DateTime dtstartmonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime dtLast = dtstartmonth.AddMonths(1).AddSeconds(-1);
                    strQuery = dtstartmonth.ToString() + " to " +
                                dtLast.ToString();
                    break;
                case "Last Month":
                    DateTime dtstartmonthce = new DateTime(DateTime.Now.AddMonths(-1).Year,
                        DateTime.Now.AddMonths(-1).Month, 1);
                    DateTime dtLastce = dtstartmonthce.AddMonths(1).AddSeconds(-1);
                    strQuery = dtstartmonthce.ToString() + " to " +
                                dtLastce.ToString();
                    break;
                default:
                    break;
            }
            return strQuery;
        }

        /// <summary>
        /// When the condition is "Between", a new start date resets the end picker: its date and
        /// blackouts are cleared, the earlier future-date blackout goes with them, and new limits
        /// are derived from the start date. Failures are logged rather than thrown.
        /// </summary>
        void StopTimeText_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedValue here is the selected ComboBoxItem. Its ToString includes the item
                // content, so the text check finds "Between".
                if (cbStart.SelectedValue.ToString().Contains("Between"))
                {
                    DateTime stopTime = this.StopTimeText.SelectedDate.Value;

                    int day = stopTime.Day;
                    int ij = DateTime.DaysInMonth(stopTime.Year, stopTime.Month);
                    DateTime prevMonthEnd = new DateTime(stopTime.Year, stopTime.Month, ij);
                    this.StopTillText.SelectedDate = null;
                    this.StopTillText.BlackoutDates.Clear();
                    // The end calendar opens at the first of the start date's month: a start of 15
                    // May gives 1 May.
                    this.StopTillText.DisplayDateStart = stopTime.AddDays(-(day - 1));
                    int i = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                    DateTime todayDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, i);
                    StopTillText.DisplayDateEnd = todayDate;
                    // One month before the start date through the start date itself is blacked
                    // out, so with a start of 15 May the earliest selectable end date is 16 May.
                    StopTillText.BlackoutDates.Add(new CalendarDateRange(stopTime.AddMonths(-1), stopTime));
                }
            }
            catch (Exception ex)
            {
                // Only the module, the method name and the exception message are logged. The end
                // picker may be left partly reset.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "StopTimeText_SelectedDateChanged", ex.Message);
            }
        }
    }

    /// <summary>
    /// One filter rule: the field name, the condition text, and the value text. Despite its name,
    /// FieldDate also holds free text, or a number with its unit, for the non-date fields.
    /// </summary>
    public class ConversationPreProperty
    {
        public string FieldName { get; set; }

        public string FieldValue { get; set; }

        public string FieldDate { get; set; }
    }
}
