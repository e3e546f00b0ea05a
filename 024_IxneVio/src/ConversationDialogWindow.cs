/*
 * Shows one dialog whose page and behaviour are chosen by the header text passed to the
 * constructor, and returns the user's choices through public fields or the shared Valuestore. The
 * constructor hosts one of four page types in Frame1, stores the header in strProperty and wires
 * the window's progress bar and labels into that page. btnOK_Click branches on strProperty. Report
 * and group modes turn the page's date controls into a ConversationFilterValue whose FieldDate is
 * one date or a "start & end" pair, using GetConversionDate1 for preset ranges. The two group
 * modes take two steps: the first OK click ("_Next") swaps the group list for the date options,
 * and btnBack_Click swaps them back. Summary mode resolves a from/to pair, using
 * DatetimeCalculation for presets, and writes it with the selected mailboxes into Valuestore.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;

using Exception = System.Exception;

namespace IxneVio
{
    public partial class ConversationDialogWindow : Window
    {
        /// <summary>
        /// Source name passed to the error log when btnOK_Click catches an exception.
        /// </summary>
        private string ModuleName = "ConversationDialogWindow";
        /// <summary>
        /// The constructor creates only the page for the chosen header, so the other three page
        /// fields stay null for the life of the window. pgCon serves the three "Response Time
        /// Report" headers.
        /// </summary>
        PgConversationInitial pgCon;
        PgConversationSearch pgSearch;
        PgDistributionGrpDialog pgDistGrp;
        PgTopDistributionGrp pgTopDist;



        /// <summary>
        /// In report mode this holds the page's number plus the lower-cased unit label, for example
        /// "15 hours", or "0 mins" when the page has no numeric box. In search mode it holds the
        /// user choice and the search text joined by the literal "[VSS]" marker.
        /// </summary>
        public string exdValue = string.Empty;
        /// <summary>
        /// Filled from the group page's strShowMe when a Distribution Group or Top Distribution
        /// Group dialog completes.
        /// </summary>
        public string strSummarise = string.Empty;
        /// <summary>
        /// Date filters handed back to the caller. Report and group modes add one entry per OK
        /// click that passes validation. Search mode replaces the list with the page's own list.
        /// </summary>
        public List<ConversationFilterValue> lstProp = new List<ConversationFilterValue>();
        /// <summary>
        /// Taken from pgCon.lstHollDays on every report-mode OK click that has a selected user,
        /// even when date validation then keeps the dialog open.
        /// </summary>
        public List<Holiday> lstHolidayDates = new List<Holiday>();
        /// <summary>
        /// Taken from pgCon.addnlFilter at the start of every report-mode OK click, before any
        /// validation.
        /// </summary>
        public List<AllRecordAccord> lstAllRec = new List<AllRecordAccord>();
        /// <summary>
        /// In the two group modes this is assigned the page's dicGroupSelection in the constructor.
        /// In other modes it stays the empty dictionary created here.
        /// </summary>
        public Dictionary<string, string> dicGrpSel = new Dictionary<string, string>();
         /// <summary>
         /// Set only for the mailbox, shared and distribution-group report headers. The summary
         /// branch of btnOK_Click copies it into each Valuestore entry, so in "Response Time
         /// Summary" mode it keeps its initial value.
         /// </summary>
         private string ReportObjectType = string.Empty;
        /// <summary>
        /// The header must match one of the literal strings below exactly. If none matches, no page
        /// is created, strProperty stays empty and btnOK_Click then takes no branch.
        /// </summary>
        public ConversationDialogWindow(string strHeaderValue)
        {
            InitializeComponent();
            // Publishes the header to shared state before the page is built, so the page
            // constructors can read it.
            Valuestore.conversationName = strHeaderValue;
           


            // Each mode test is a separate if rather than else-if. Because the literals differ, at
            // most one block runs.
            if (strHeaderValue == "Response Time Report for Mailbox")
            {
                ReportObjectType = "mailbox";
                pgCon = new PgConversationInitial("Mailbox");
                Frame1.Navigate(pgCon);
                strProperty = strHeaderValue;
                // The page drives the dialog's own progress bar and labels. The window does not
                // update them itself.
                pgCon.Userprogrssbar = userProgressBar;
                pgCon.lblProgress = lblProgress;
                pgCon.lblUserCount = lblLoadingText;
            }
            // Summary mode reuses the search page but hides the refine label and date picker stack
            // and shows the response-summary and inbox panels. Conversation Search mode sets the
            // reverse.
            if (strHeaderValue == "Response Time Summary")
            {
                pgSearch = new PgConversationSearch();
                Frame1.Navigate(pgSearch);
                strProperty = strHeaderValue;
                pgSearch.Userprogrssbar = userProgressBar;
                pgSearch.lblProgress = lblProgress;
                pgSearch.lblUserCount = lblLoadingText;
                // These visibility changes run after Navigate, so they depend on the page's
                // controls already existing once its constructor returns.
                pgSearch.lblrefine.Visibility = Visibility.Collapsed;
                pgSearch.stckPicker.Visibility = Visibility.Collapsed;
                pgSearch.ResponsesummaryPanel.Visibility = Visibility.Visible;
                pgSearch.ConversationInbox.Visibility = Visibility.Visible;

            }
            // The constructor argument of PgConversationInitial selects the object kind. Here it
            // is "Shared", paired with ReportObjectType "shared".
            if (strHeaderValue == "Response Time Report for Shared Mailbox")
            {
                ReportObjectType = "shared";
                pgCon = new PgConversationInitial("Shared");
                Frame1.Navigate(pgCon);
                strProperty = strHeaderValue;
                pgCon.Userprogrssbar = userProgressBar;
                pgCon.lblProgress = lblProgress;
                pgCon.lblUserCount = lblLoadingText;
            }
            // The Distribution Group report uses pgCon with "Distributed". The separate
            // "Distribution Group" header further down uses a different page.
            if (strHeaderValue == "Response Time Report for Distribution Group")
            {
                ReportObjectType = "group";
                pgCon = new PgConversationInitial("Distributed");
                Frame1.Navigate(pgCon);
                strProperty = strHeaderValue;
                pgCon.Userprogrssbar = userProgressBar;
                pgCon.lblProgress = lblProgress;
                pgCon.lblUserCount = lblLoadingText;
            }

            if (strHeaderValue == "Conversation Search")
            {
                pgSearch =  new PgConversationSearch();
                Frame1.Navigate(pgSearch);
                strProperty = strHeaderValue;
                pgSearch.Userprogrssbar = userProgressBar;
                pgSearch.lblProgress = lblProgress;
                pgSearch.lblUserCount = lblLoadingText;
                pgSearch.ResponsesummaryPanel.Visibility = Visibility.Collapsed;
                pgSearch.ConversationInbox.Visibility = Visibility.Collapsed;
            }

            // Group modes start at the selection step. The OK button's "_Next" label is the only
            // record of that step, and btnOK_Click and btnBack_Click both compare against this
            // exact text.
            if (strHeaderValue == "Distribution Group")
            {
                pgDistGrp = new PgDistributionGrpDialog();
                btnOK.Content = "_Next";
                Frame1.Navigate(pgDistGrp);
                strProperty = strHeaderValue;
                // The dictionary is read here, at construction. Group selections the page makes
                // later reach this field only if the page keeps updating the same dictionary
                // object.
                dicGrpSel = pgDistGrp.dicGroupSelection;
                pgDistGrp.Userprogrssbar = userProgressBar;
                pgDistGrp.lblProgress = lblProgress;
                pgDistGrp.lblUserCount = lblLoadingText;
            }
            
            // Same two-step setup as Distribution Group, using the top-group page. That page has
            // no select-all checkbox to toggle.
            if (strHeaderValue == "Top Distribution Group")
            {
                pgTopDist = new PgTopDistributionGrp();
                btnOK.Content = "_Next";
                Frame1.Navigate(pgTopDist);
                strProperty = strHeaderValue;
                dicGrpSel = pgTopDist.dicGroupSelection;
                pgTopDist.Userprogrssbar = userProgressBar;
                pgTopDist.lblProgress = lblProgress;
                pgTopDist.lblUserCount = lblLoadingText;
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so a modal caller receives false. Public fields
        /// keep whatever earlier OK clicks already wrote into them.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Every branch validates first and shows a message box on failure, leaving the dialog
        /// open. Any exception, such as a missing combo selection or an unparseable picker text, is
        /// only logged by the catch at the end.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Contains, not equality, so this one branch serves all three "Response Time
                // Report for ..." headers.
                if (strProperty.Contains("Response Time Report"))
                {
                    bool okReact = true;
                    // These two assignments run on every click, before the user-selection check,
                    // so the caller sees them even when the dialog stays open.
                    lstAllRec = pgCon.addnlFilter;
                    isInterInclude = pgCon.isInternalOmit;
                    // A user must be selected in the page's list. Otherwise only the "select a
                    // user" message is shown.
                    if (pgCon.lvwSelectedConversation.SelectedValue != null)
                    {
                        // cbStart must hold a selected ComboBoxItem. If it does not, comboItem is
                        // null and reading its Content below throws into the catch.
                        ComboBoxItem comboItem = pgCon.cbStart.SelectedItem as ComboBoxItem;
                        ConversationFilterValue filterVal = new ConversationFilterValue();
                        // Report mode decides the date shape from picker visibility: only
                        // StopTimeText visible means a single-date rule, both visible means a
                        // custom range, and neither means a preset label.
                        if (pgCon.StopTimeText.Visibility == System.Windows.Visibility.Visible && pgCon.StopTillText.Visibility == System.Windows.Visibility.Collapsed)
                        {
                            if (!pgCon.StopTimeText.SelectedDate.HasValue)

                            {
                                System.Windows.Forms.MessageBox.Show("Please select the date.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                okReact = false;
                            }
                            else
                            {
                                // The label picks which bound of the chosen day is stored. If the
                                // label is none of the three, FieldDate is left unassigned.
                                ComboBoxItem comboConverted = pgCon.cbStart.SelectedItem as ComboBoxItem;
                                if (comboConverted.Content.ToString() == "On")
                                {
                                    // For "On", the whole selected day becomes a range. A pick of
                                    // 5 March 00:00 gives "5 March 00:00:00 & 5 March 23:59:59" in
                                    // the current culture's DateTime text.
                                    filterVal.FieldDate = pgCon.StopTimeText.SelectedDate.Value.ToString() + " & " + pgCon.StopTimeText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                                }
                                else if (comboConverted.Content.ToString() == "On or before")
                                {
                                    // "On or before" stores only the last second of the chosen
                                    // day, as an upper bound. The caller reads FieldValue to tell
                                    // it apart from the lower bound stored for "On or after".
                                    filterVal.FieldDate = pgCon.StopTimeText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                                }
                                else if (comboConverted.Content.ToString() == "On or after")
                                {
                                    filterVal.FieldDate = pgCon.StopTimeText.SelectedDate.Value.ToString();
                                }
                            }
                        }
                        else if (pgCon.StopTimeText.Visibility == System.Windows.Visibility.Visible && pgCon.StopTillText.Visibility == System.Windows.Visibility.Visible)
                        {
                            // Both pickers must have a date. Only the end date is stretched to
                            // 23:59:59, so the range includes the whole final day.
                            if (pgCon.StopTimeText.SelectedDate.HasValue && pgCon.StopTillText.SelectedDate.HasValue)
                            {
                                filterVal.FieldDate = pgCon.StopTimeText.SelectedDate.Value.ToString() + " & " + pgCon.StopTillText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Please select the date(s).", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                okReact = false;
                            }
                        }
                        else
                        {
                            // A preset such as "Last Week" is turned into a "start & end" string
                            // by GetConversionDate1. Labels it does not know produce an empty
                            // string.
                            filterVal.FieldDate = GetConversionDate1(comboItem.Content.ToString());
                        }

                        // FieldName records the dialog header and FieldValue records the date-rule
                        // label. Together they tell the consumer how to read FieldDate.
                        filterVal.FieldName = strProperty;
                        filterVal.FieldValue = comboItem.Content.ToString();
                        lstHolidayDates = pgCon.lstHollDays;
                        // exdValue is built whether or not date validation passed. cbMonthly must
                        // have a selected ComboBoxItem, or the cast's Content access throws.
                        if (pgCon.txtNumeric != null)
                        {
                            ComboBoxItem dropDown = (ComboBoxItem)pgCon.cbMonthly.SelectedValue;
                            exdValue = pgCon.txtNumeric.Text + " " + dropDown.Content.ToString().ToLower();
                        }
                        else
                        {
                            exdValue = "0 mins";
                        }
                        // Only a fully valid click adds the filter and closes. A failed date check
                        // leaves lstProp unchanged but keeps the field updates above.
                        if (okReact == true)
                        {
                            lstProp.Add(filterVal);
                            // Setting DialogResult needs a window opened with ShowDialog. WPF
                            // closes such a window once it is set, so the following Close has
                            // nothing left to do.
                            this.DialogResult = true;
                            this.Close();
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Please select a user.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
                else if (strProperty == "Conversation Search")
                {
                    // Search mode needs at least one entry in the page's filter list, built by the
                    // page itself.
                    if (pgSearch.lstFilterVal.Count != 0)
                    {
                        exdValue = pgSearch.cbUserChoice.Text + "[VSS]" + pgSearch.txtSearchInput.Text;
                        // Replaces the list with the page's own list object instead of appending,
                        // so any earlier contents of lstProp are dropped.
                        lstProp = pgSearch.lstFilterVal;
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Please select a user.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
                else if (strProperty == "Distribution Group")
                {
                    // Both steps require at least one selected group, so clearing the selection on
                    // the date step blocks completion.
                    if (pgDistGrp.dicGroupSelection.Count != 0)
                    {
                        // Any label other than "_Next" means the user is already on the date step,
                        // so this click completes the dialog.
                        if (btnOK.Content.ToString() != "_Next")
                        {
                            bool okReact = true;
                            ComboBoxItem comboItem = pgDistGrp.cbStart.SelectedItem as ComboBoxItem;
                            ConversationFilterValue filterVal = new ConversationFilterValue();
                            // Group pages signal the date shape through IsEnabled, not Visibility
                            // as the report page does. Otherwise the three cases match the report
                            // branch.
                            if (pgDistGrp.StopTimeText.IsEnabled && pgDistGrp.StopTillText.IsEnabled == false)
                            {
                                if (!pgDistGrp.StopTimeText.SelectedDate.HasValue)
                                {
                                    System.Windows.Forms.MessageBox.Show("Please select the date.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    okReact = false;
                                }
                                else
                                {
                                    ComboBoxItem comboConverted = pgDistGrp.cbStart.SelectedItem as ComboBoxItem;
                                    if (comboConverted.Content.ToString() == "On")
                                    {
                                        filterVal.FieldDate = pgDistGrp.StopTimeText.SelectedDate.Value.ToString() + " & " + pgDistGrp.StopTimeText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                                    }
                                    else if (comboConverted.Content.ToString() == "On or before")
                                    {
                                        filterVal.FieldDate = pgDistGrp.StopTimeText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                                    }
                                    else if (comboConverted.Content.ToString() == "On or after")
                                    {
                                        filterVal.FieldDate = pgDistGrp.StopTimeText.SelectedDate.Value.ToString();
                                    }
                                }
                            }
                            else if (pgDistGrp.StopTimeText.IsEnabled && pgDistGrp.StopTillText.IsEnabled == true)
                            {
                                if (pgDistGrp.StopTimeText.SelectedDate.HasValue && pgDistGrp.StopTillText.SelectedDate.HasValue)
                                {
                                    filterVal.FieldDate = pgDistGrp.StopTimeText.SelectedDate.Value.ToString() + " & " + pgDistGrp.StopTillText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Please select the date(s).", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    okReact = false;
                                }
                            }
                            else
                            {
                                // Neither picker enabled means cbStart holds a preset label, which
                                // is turned into a range the same way as in report mode.
                                filterVal.FieldDate = GetConversionDate1(comboItem.Content.ToString());
                            }

                            filterVal.FieldName = strProperty;
                            filterVal.FieldValue = comboItem.Content.ToString();
                            if (okReact == true)
                            {
                                lstProp.Add(filterVal);
                                // Group modes return the page's summary text. Unlike report mode,
                                // exdValue and the holiday list are not touched.
                                strSummarise = pgDistGrp.strShowMe;
                                this.DialogResult = true;
                                this.Close();
                            }
                        }
                        else
                        {
                            // First click: move to the date step. The label change to "_OK" is
                            // what makes the next click complete instead of repeating this step.
                            btnOK.Content = "_OK";
                            stckProgress.Visibility = Visibility.Collapsed;
                            btnBack.Visibility = Visibility.Visible;
                            pgDistGrp.ChkSelectAll.Visibility = Visibility.Collapsed;
                            pgDistGrp.lvwSelectedGroups.Visibility = Visibility.Collapsed;
                            pgDistGrp.stckUpperRefresh.Visibility = Visibility.Collapsed;
                            pgDistGrp.stckDateOption.Visibility = Visibility.Visible;
                            
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Please select a group.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
                else if (strProperty == "Top Distribution Group")
                {
                    // Same two-step flow as Distribution Group, reading the top-group page's
                    // controls.
                    if (pgTopDist.dicGroupSelection.Count != 0)
                    {
                        // "_Next" marks the selection step. Any other label means the date step is
                        // showing and this click completes.
                        if (btnOK.Content.ToString() != "_Next")
                        {
                            bool okReact = true;
                            ComboBoxItem comboItem = pgTopDist.cbStart.SelectedItem as ComboBoxItem;
                            ConversationFilterValue filterVal = new ConversationFilterValue();
                            // Picker state is read through IsEnabled, as for the other group page.
                            if (pgTopDist.StopTimeText.IsEnabled && pgTopDist.StopTillText.IsEnabled == false)
                            {
                                if (!pgTopDist.StopTimeText.SelectedDate.HasValue)
                                {
                                    System.Windows.Forms.MessageBox.Show("Please select the date.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    okReact = false;
                                }
                                else
                                {
                                    ComboBoxItem comboConverted = pgTopDist.cbStart.SelectedItem as ComboBoxItem;
                                    if (comboConverted.Content.ToString() == "On")
                                    {
                                        filterVal.FieldDate = pgTopDist.StopTimeText.SelectedDate.Value.ToString() + " & " + pgTopDist.StopTimeText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                                    }
                                    else if (comboConverted.Content.ToString() == "On or before")
                                    {
                                        filterVal.FieldDate = pgTopDist.StopTimeText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                                    }
                                    else if (comboConverted.Content.ToString() == "On or after")
                                    {
                                        filterVal.FieldDate = pgTopDist.StopTimeText.SelectedDate.Value.ToString();
                                    }
                                }
                            }
                            else if (pgTopDist.StopTimeText.IsEnabled && pgTopDist.StopTillText.IsEnabled == true)
                            {
                                if (pgTopDist.StopTimeText.SelectedDate.HasValue && pgTopDist.StopTillText.SelectedDate.HasValue)
                                {
                                    filterVal.FieldDate = pgTopDist.StopTimeText.SelectedDate.Value.ToString() + " & " + pgTopDist.StopTillText.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Please select the date(s).", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    okReact = false;
                                }
                            }
                            else
                            {
                                filterVal.FieldDate = GetConversionDate1(comboItem.Content.ToString());
                            }

                            filterVal.FieldName = strProperty;
                            filterVal.FieldValue = comboItem.Content.ToString();
                            if (okReact == true)
                            {
                                lstProp.Add(filterVal);
                                strSummarise = pgTopDist.strShowMe;
                                this.DialogResult = true;
                                this.Close();
                            }
                        }
                        else
                        {
                            // Switches to the date step. Unlike the other group page there is no
                            // select-all checkbox to hide.
                            btnOK.Content = "_OK";
                            stckProgress.Visibility = Visibility.Collapsed;
                            btnBack.Visibility = Visibility.Visible;
                            pgTopDist.lvwSelectedGroups.Visibility = Visibility.Collapsed;
                            pgTopDist.stckUpperRefresh.Visibility = Visibility.Collapsed;
                            pgTopDist.stckDateOption.Visibility = Visibility.Visible;

                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Please select a group.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
                else if (strProperty == "Response Time Summary")
                {
                    // Summary mode needs at least one selected mailbox in the page's filter list.
                    if (pgSearch.lstFilterVal.Count != 0)
                    {
                        // The combo's displayed text is compared in lower case below, so "Custom"
                        // and "custom" both match.
                        string selectedDatetype = pgSearch.cbStart.Text;
                        // Both bounds start as the current time. They stay that way only when
                        // DatetimeCalculation does not recognise the label.
                        DateTime fromDate = DateTime.Now;
                        DateTime endDate = DateTime.Now;
                        string tValue = pgSearch.txtNumeric.Text;
                        string tFormat = pgSearch.cbMonthly.Text;
                        // Custom range: both pickers are parsed from their text with the current
                        // culture and cut to midnight. Empty or unparseable text throws
                        // FormatException before Valuestore is cleared, so the previous shared
                        // inputs survive.
                        if (selectedDatetype.ToLower().ToString() == "custom")
                        {
                            fromDate = Convert.ToDateTime(pgSearch.PickerFromDate.Text).Date;
                            endDate = Convert.ToDateTime(pgSearch.PickerTodate.Text).Date;
                        }
                        else if (selectedDatetype.ToLower().ToString() == "on or before" || selectedDatetype.ToLower().ToString() == "on or after" || selectedDatetype.ToLower().ToString() == "on")
                        {
                            // The three single-date rules store the same day as both bounds. The
                            // label kept in DateRange is what tells them apart.
                            fromDate = Convert.ToDateTime(pgSearch.PickerFromDate.Text).Date;
                            endDate = fromDate;
                        }
                        else
                        {
                            // Preset labels such as "last week" are resolved into concrete bounds
                            // through the ref arguments.
                            DatetimeCalculation(selectedDatetype, ref fromDate, ref endDate);
                        }
                       
                        // The shared lists are cleared and refilled, so each successful click
                        // replaces the previous summary inputs instead of adding to them.
                        Valuestore.Userinboxconversationsummary.Clear();

                        foreach (var filterVal in pgSearch.lstFilterVal)
                        {                            
                            // One entry per selected mailbox. EmailAddress comes from the filter's
                            // FieldValue and UserName from its FieldName.
                            Valuestore.Userinboxconversationsummary.Add(new Valuestore.UserSelectionInputs
                            {
                                 EmailAddress = filterVal.FieldValue,
                                  UserName = filterVal.FieldName,
                                   ObjectType = ReportObjectType
                                
                            });
                        }                       
                        Valuestore.UserinboxinputDetails.Clear();
                                           
                        // A single entry carries the date rule, the resolved bounds and the page's
                        // raw numeric and unit text.
                        Valuestore.ResponseTimeInputs inputObj = new Valuestore.ResponseTimeInputs();
                        inputObj.DateRange = selectedDatetype;
                        inputObj.FromDate = fromDate;
                        inputObj.ToDate = endDate;
                        inputObj.TimeValue = tValue;
                        inputObj.TimeFormat = tFormat;
                        Valuestore.UserinboxinputDetails.Add(inputObj);
                        // Success is reported as DialogResult false, which closes a modal window.
                        // Callers must read Valuestore rather than the dialog result to see the
                        // outcome.
                        this.DialogResult =false;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Please select a mailbox", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the dialog stays open with whatever
                // state was written before the failure.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }
        /// <summary>
        /// Sets the ref bounds from a preset label, matched in lower case. Labels that match no
        /// case leave both arguments exactly as the caller passed them.
        /// </summary>
        private void DatetimeCalculation(string selectedDatetype, ref DateTime FromDate, ref DateTime Todate)

        {
            // All bounds are built from today's midnight, so they are independent of the current
            // time of day.
            DateTime today = DateTime.Today;
            // One second before midnight, which is yesterday at 23:59:59. The "yesterday" case
            // takes its Date to get yesterday's midnight.
            DateTime yesterday = today.AddSeconds(-1);
            // Weeks start on Sunday because Sunday is 0 in DayOfWeek. On Wednesday the 10th this
            // subtracts 3 days, giving Sunday the 7th.
            DateTime startOfWeek = today.AddDays(-(int)today.DayOfWeek);
            DateTime lastSven = startOfWeek.AddDays(7);
            // Next Sunday minus one second, for example Saturday the 13th at 23:59:59 when the
            // week starts on the 7th.
            DateTime endOfWeek = lastSven.AddSeconds(-1);
            DateTime prevSWeek = startOfWeek.AddDays(-7);
            DateTime prevEWeek = startOfWeek.AddSeconds(-1);
            // Subtracting Day - 1 days lands on the 1st. On the 10th this is AddDays(-9).
            DateTime startOfMonth = today.AddDays(1 - today.Day);
            DateTime endOfMonthtemp = startOfMonth.AddMonths(1);
            // The month end is the next month's 1st minus one second, which handles 28- to 31-day
            // months without a lookup.
            DateTime endOfMonth = endOfMonthtemp.AddSeconds(-1);
            DateTime prevSMonth = startOfMonth.AddMonths(-1);
            // The previous month ends one second before this month's 1st.
            DateTime prevEMonth = startOfMonth.AddSeconds(-1);

            switch (selectedDatetype.ToLower())
            {
                case "yesterday":
                    FromDate = yesterday.Date;
                    // Yesterday runs from its midnight to 23:59:59.
                    Todate = today.AddSeconds(-1);                    
                    break;

                case "today":
                    FromDate = today.Date;
                    Todate = today.AddDays(1).AddSeconds(-1);                    
                    break;

                case "last 7 days":
                    // Seven calendar days including today: on the 10th this gives the 4th at 00:00
                    // up to the 10th at 00:00, since Todate is today's midnight.
                    FromDate = today.AddDays(-6).Date;
                    Todate = today.Date;                   

                    break;

                case "last week":
                    // Last week runs from the Sunday before startOfWeek to the Saturday 23:59:59
                    // just before startOfWeek.
                    FromDate = prevSWeek;
                    Todate = prevEWeek;                   
                    break;

                case "this week":
                    FromDate = startOfWeek;
                    Todate = endOfWeek;                   
                    break;

                case "last month":
                    // Previous month from its 1st to its last second.
                    FromDate = prevSMonth;
                    Todate = prevEMonth;                    
                    break;

                case "this month":
                    FromDate = startOfMonth;
                    Todate = endOfMonth;                                     
                    break;

                case "on":
                    // These cases read pgCon's pickers, so they need the report page to exist and
                    // have a selected date. Otherwise Value or the null page throws.
                    FromDate = pgCon.StopTimeText.SelectedDate.Value;
                    Todate = FromDate.AddDays(1).AddSeconds(-1);
                    break;

                // Only FromDate is set, so Todate keeps the value the caller passed in.
                case "on or before":
                    FromDate = pgCon.StopTimeText.SelectedDate.Value;
                    break;

                case "on or after":
                    FromDate = pgCon.StopTimeText.SelectedDate.Value;
                    break;

                // Custom uses both pickers as they are, without stretching the end date to
                // 23:59:59.
                case "custom":
                    FromDate = pgCon.StopTimeText.SelectedDate.Value;                    
                    Todate = pgCon.StopTillText.SelectedDate.Value;                
                    break;
            }
        }
        /// <summary>
        /// Gives the same preset ranges as GetConversionDate1 but as date-only "dd-MMM-yy" text
        /// joined by " to ". Unknown labels, matched case-sensitively, return an empty string.
        /// </summary>
        private string GetConversionDate(string strCode)
        {
            string strTagetDate = string.Empty;

            switch (strCode)
            {
                case "Yesterday":
                    // A single day, with no time part in the text.
                    strTagetDate = DateTime.Today.AddDays(-1).ToString("dd-MMM-yy");
                    break;

                case "Today":
                    strTagetDate = DateTime.Today.Date.ToString("dd-MMM-yy");
                    break;

                case "Last 7 days":
                    // Starts seven days back, so on the 10th the text covers the 3rd to the 10th.
                    strTagetDate = DateTime.Today.AddDays(-7).ToString("dd-MMM-yy") + " to " + DateTime.Today.ToString("dd-MMM-yy");
                    break;

                case "Last Week":
                    DayOfWeek startOfWeek;
                    DateTime dayofweek;
                    
                    startOfWeek = DayOfWeek.Sunday;
                    dayofweek = DateTime.Today;

                    // Walks back one day at a time to the most recent Sunday, which is today
                    // itself when today is Sunday. It runs at most six times.
                    while (dayofweek.DayOfWeek != startOfWeek)
                        dayofweek = dayofweek.AddDays(-1);

                    DateTime previousWeekStart = dayofweek.AddDays(-7);
                    // AddDays(-1) and AddDays(1) cancel out, so this is the current week's Sunday
                    // minus one second, the previous Saturday.
                    DateTime previousWeekEnd = dayofweek.AddDays(-1).AddDays(1).AddSeconds(-1);
                    
                    strTagetDate = previousWeekStart.ToString("dd-MMM-yy") + " to " + previousWeekEnd.ToString("dd-MMM-yy");

                    break;

                case "This Week":

                    DayOfWeek startOfWeek1;
                    DateTime dayofweek1;

                    startOfWeek1 = DayOfWeek.Sunday;
                    dayofweek1 = System.DateTime.Today;

                    while (dayofweek1.DayOfWeek != startOfWeek1)
                        dayofweek1 = dayofweek1.AddDays(-1);

                    // Next Sunday minus one second ends the week on Saturday.
                    DateTime nextWeekStart = dayofweek1.AddDays(7);
                    DateTime nextWeekEnd = nextWeekStart.AddSeconds(-1);
                    
                    strTagetDate = dayofweek1.ToString("dd-MMM-yy") + " to " + nextWeekEnd.ToString("dd-MMM-yy");


                    break;

                case "This Month":
                    DateTime endOfMonth;
                    // Uses DateTime.Now for the year and month, and day 1 forces the 1st.
                    DateTime currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    endOfMonth = currentMonth.AddMonths(1).AddSeconds(-1);

                    strTagetDate = currentMonth.ToString("dd-MMM-yy") + " to " + endOfMonth.ToString("dd-MMM-yy");


                    break;

                case "Last Month":
                    DateTime startOfMonth;
                    // AddMonths(-1) supplies only the previous month's year and month. On 31 March
                    // it gives late February, and day 1 then yields 1 February.
                    DateTime currentMonth1 = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                    DateTime previousMonthEnd;

                    startOfMonth = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                    previousMonthEnd = currentMonth1.AddMonths(1).AddSeconds(-1);

                    strTagetDate = startOfMonth.ToString("dd-MMM-yy") + " to " + previousMonthEnd.ToString("dd-MMM-yy");

                    break;

                default:
                    break;
            }
            return strTagetDate;

        }
        /// <summary>
        /// Turns a case-sensitive preset label into "start &amp; end" text using the current
        /// culture's full DateTime format with times. Report and group modes store it as FieldDate,
        /// and unknown labels return an empty string.
        /// </summary>
        private string GetConversionDate1(string strCode)
        {
            string strTagetDate = string.Empty;

            switch (strCode)
            {
                case "Yesterday":
                    // Covers yesterday from 00:00:00 to 23:59:59.
                    strTagetDate = DateTime.Today.AddDays(-1) + " & " + DateTime.Today.AddSeconds(-1);
                    break;

                case "Today":
                    strTagetDate = DateTime.Today + " & " + DateTime.Today.AddDays(1).AddSeconds(-1);
                    break;

                case "Last 7 days":
                    // Runs from midnight seven days ago to the last second of today, so on the
                    // 10th it spans the 3rd through the end of the 10th.
                    strTagetDate = DateTime.Today.AddDays(-7) + " & " + DateTime.Today.AddDays(1).AddSeconds(-1);
                    break;

                case "Last Week":
                    DayOfWeek startOfWeek;
                    DateTime dayofweek;
                    DateTime previousWeekEnd;
                    DateTime previousWeekStart;
                    startOfWeek = DayOfWeek.Sunday;
                    dayofweek = DateTime.Today;
                    // Finds the most recent Sunday, counting today when today is Sunday. Weeks
                    // here start on Sunday, as in DatetimeCalculation.
                    while (dayofweek.DayOfWeek != startOfWeek)
                        dayofweek = dayofweek.AddDays(-1);
                    previousWeekStart = dayofweek.AddDays(-7);

                    // Ends at this week's Sunday minus one second, the Saturday 23:59:59 that
                    // closes the previous week.
                    previousWeekEnd = dayofweek.AddDays(-1).AddDays(1).AddSeconds(-1);
                    strTagetDate = previousWeekStart + " & " + previousWeekEnd;

                    break;

                case "This Week":

                    DayOfWeek startOfWeek1;
                    DateTime dayofweek1;
                    DateTime nextWeekStart;
                    DateTime nextWeekEnd;
                    startOfWeek1 = DayOfWeek.Sunday;
                    dayofweek1 = System.DateTime.Today;
                    while (dayofweek1.DayOfWeek != startOfWeek1)
                        dayofweek1 = dayofweek1.AddDays(-1);
                    nextWeekStart = dayofweek1.AddDays(7);
                    nextWeekEnd = nextWeekStart.AddSeconds(-1);
                    // Runs from this week's Sunday midnight to the following Saturday at 23:59:59.
                    strTagetDate = dayofweek1 + " & " + nextWeekEnd;


                    break;

                case "This Month":
                    DateTime endOfMonth;
                    DateTime currentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    endOfMonth = currentMonth.AddMonths(1).AddSeconds(-1);

                    strTagetDate = currentMonth + " & " + endOfMonth;


                    break;

                case "Last Month":
                    DateTime startOfMonth;
                    DateTime currentMonth1 = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                    DateTime previousMonthEnd;

                    startOfMonth = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                    // Starts on the previous month's 1st and ends one second before the current
                    // month's 1st.
                    previousMonthEnd = currentMonth1.AddMonths(1).AddSeconds(-1);

                    strTagetDate = startOfMonth + " & " + previousMonthEnd;

                    break;

                // Labels such as "On" or "Custom" are not handled here, and callers reach this
                // method only when the date pickers are hidden or disabled.
                default:
                    break;
            }
            return strTagetDate;

        }

        /// <summary>
        /// Reverses the "_Next" step of the group modes. Restoring the "_Next" label is what makes
        /// the next OK click validate the group selection again instead of completing.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Back is shown only by the group modes, so other headers do nothing here.
            if (strProperty == "Distribution Group")
            {
                btnBack.Visibility = Visibility.Collapsed;
                btnOK.Content = "_Next";
                stckProgress.Visibility = Visibility.Visible;
                pgDistGrp.ChkSelectAll.Visibility = Visibility.Visible;
                pgDistGrp.lvwSelectedGroups.Visibility = Visibility.Visible;
                pgDistGrp.stckUpperRefresh.Visibility = Visibility.Visible;
                pgDistGrp.stckDateOption.Visibility = Visibility.Collapsed;
                
            }
            // Same reversal for the top-group page, without the select-all checkbox.
            if (strProperty == "Top Distribution Group")
            {
                btnBack.Visibility = Visibility.Collapsed;
                btnOK.Content = "_Next";
                stckProgress.Visibility = Visibility.Visible;
                pgTopDist.lvwSelectedGroups.Visibility = Visibility.Visible;
                pgTopDist.stckUpperRefresh.Visibility = Visibility.Visible;
                pgTopDist.stckDateOption.Visibility = Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Starts true and is overwritten from pgCon.isInternalOmit on each report-mode OK click.
        /// Other modes leave it true.
        /// </summary>
        public bool isInterInclude=true;
        /// <summary>
        /// Holds the exact header passed to the constructor, and every branch in btnOK_Click and
        /// btnBack_Click compares against it. It stays empty when the header matched no mode.
        /// </summary>
        private string strProperty = string.Empty;
    }
}
