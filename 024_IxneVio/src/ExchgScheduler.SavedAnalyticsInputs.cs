/*
 * Restores saved analytics report inputs onto the scheduler form and checks them before
 * scheduling. The Load methods read XML files or saved strings and set lists, grids, combos,
 * pickers and checkboxes. Saved labels are turned into fixed combo indexes through switch tables.
 * LoadAnalyticsGroupBox hides every input group, and LoadTreeViewAnalytics and LoadResourceMBPanel
 * then show the groups that the selected report node needs. ValidateMailAnalytics gathers the
 * chosen values in a fixed order and stops at the first check that returns false. Each method
 * catches its own exceptions and logs them through ActiveErrorLogWriter, so a bad entry never
 * reaches the caller as an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Pelvera.Office.Application;
using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    public partial class ExchgScheduler : System.Windows.Forms.Form
    {
        /// <summary>
        /// Reads each MailsNwHrsInputs element and adds its time range and other holidays to the
        /// two lists, then ticks the weekday boxes named in it. Nothing is cleared first, so list
        /// items build up across elements and across calls, and a box that was already ticked stays
        /// ticked. If the file does not exist, nothing changes.
        /// </summary>
        private void LoadSelectedNwHrsInputs(string datapathnwHrInputs)
        {
            try
            {
                if (File.Exists(datapathnwHrInputs))
                {
                    // Descendants matches elements at any depth, so a file holding several
                    // MailsNwHrsInputs entries adds the values of all of them, in document order.
                    foreach (XElement appointment in XDocument.Load(datapathnwHrInputs).Descendants("MailsNwHrsInputs"))
                    {
                        // This try covers one element. A missing child makes Element return null
                        // and .Value throw. The error is logged and the loop goes on to the next
                        // element, and anything this element already added stays in place.
                        try
                        {
                            string timerange = appointment.Element("TimeRange").Value;
                            lstResponseWorkingHrs.Items.Add(timerange);
                            // Split keeps empty parts, so an empty OtherHolidays value still adds
                            // one blank item, and "a,,b" adds three items with a blank one in the
                            // middle.
                            string[] otherholidaylist = appointment.Element("OtherHolidays").Value.Split(',');
                            foreach (string otherholiday in otherholidaylist)
                            {                              
                                lstOtherResponse.Items.Add(otherholiday);                                
                            }
                            string[] Weeklyholidaylist = appointment.Element("WeeklyHolidays").Value.Split(',');
                            foreach (string weekholiday in Weeklyholidaylist)
                            {
                                // Matching is exact and case-sensitive, with no trimming.
                                // "sunday", or " Monday" after a comma and a space, falls to
                                // default and ticks nothing.
                                switch (weekholiday)
                                {
                                    case "Sunday":
                                        chkResponseSunday.Checked = true;
                                        break;
                                    case "Monday":
                                        chkResponseMonday.Checked = true;
                                        break;
                                    case "Tuesday":
                                        chkResponseTuesday.Checked = true;
                                        break;
                                    case "Wednesday":
                                        chkWednessday.Checked = true;
                                        break;
                                    case "Thursday":
                                        chkResponseThursday.Checked = true;
                                        break;
                                    case "Friday":
                                        chkFriday.Checked = true;
                                        break;
                                    case "Saturday":
                                        chkResponseSaturday.Checked = true;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedNwHrsInputs", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures of XDocument.Load itself, such as malformed XML or an
                // unreadable file. These are logged under a different tag from the per-element
                // failures above.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedNwHrsInputs1", ex.Message);
            }
        }


        /// <summary>
        /// Reads each ResponseTimeSummaryInputs element and sets, in order, the date range combo,
        /// the From and To pickers, the exceed limit, the exclusion checkboxes and the automated
        /// mail list. Fields are applied one after another, so an element that throws partway keeps
        /// the fields set before the failure. A later element overwrites the values of an earlier
        /// one.
        /// </summary>
        private void LoadSelectedRespTimeSummaryInputs(string datapathRespTimeSumInput)
        {
            try
            {
                if (File.Exists(datapathRespTimeSumInput))
                {
                    // Each matching element restores the whole set of controls, so when the file
                    // holds several elements the last one that gets through wins.
                    foreach (XElement appointment in XDocument.Load(datapathRespTimeSumInput).Descendants("ResponseTimeSummaryInputs"))
                    {
                        try
                        {
                            // The saved type is lowercased before matching, so "Last Month" and
                            // "last month" both give index 5. An unknown type leaves the combo on
                            // its current index and processing continues.
                            string daterange = appointment.Element("DateRangeType").Value.ToLower();
                            switch (daterange)
                            {
                                case "yesterday":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 0;
                                    break;
                                case "today":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 1;
                                    break;
                                case "last 7 days":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 2;
                                    break;
                                case "last week":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 3;
                                    break;
                                case "this week":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 4;
                                    break;
                                case "last month":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 5;
                                    break;
                                case "this month":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 6;
                                    break;
                                case "on":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 7;
                                    break;
                                case "on or after":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 8;
                                    break;
                                case "on or before":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 9;
                                    break;
                                case "custom":
                                    ComboBoxRespTimeSummaryDateRange.SelectedIndex = 10;
                                    break;
                                default:
                                    break;
                            }
                            // To starts as the current time, formatted in the current culture.
                            // Only the else branch below replaces it with the saved ToDate.
                            string daterangeFromdate = string.Empty;
                            string daterangeTodate = DateTime.Now.ToString();
                            // The test reads the responseTimeDaterangeValue field rather than the
                            // local daterange, so the branch depends on that field's value at call
                            // time. For a single-date option, only FromDate is read and To keeps
                            // the current time. Otherwise both FromDate and ToDate must exist, and
                            // a missing ToDate throws, which ends this element.
                            if (responseTimeDaterangeValue.ToLower() == "on" || responseTimeDaterangeValue.ToLower() == "on or before" || responseTimeDaterangeValue.ToLower() == "on or after" || responseTimeDaterangeValue.ToLower() == "on or after" || responseTimeDaterangeValue.ToLower() == "on or after")
                            {
                                daterangeFromdate = appointment.Element("FromDate").Value;
                            }
                            else
                            {
                                daterangeFromdate = appointment.Element("FromDate").Value;
                                daterangeTodate = appointment.Element("ToDate").Value;
                            }
                            // Three parse attempts run in turn: Convert.ToDateTime with the
                            // invariant culture, then exact "dd-MM-yyyy HH:mm:ss", then exact
                            // "dd/MM/yyyy HH:mm:ss". Each attempt sets From and then To. If From
                            // succeeds and To fails, From has already changed, and the next
                            // attempt reassigns both. A DateTimePicker throws when a value is
                            // outside its MinDate and MaxDate, and that also moves on to the next
                            // attempt.
                            try
                            {
                                try
                                {
                                    DatePIckerFromRespTimeSummary.Value = Convert.ToDateTime(daterangeFromdate,
                                    System.Globalization.CultureInfo.InvariantCulture);
                                    DatetimePickerResponseTimeToTime.Value = Convert.ToDateTime(daterangeTodate,
                                    System.Globalization.CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    try
                                    {

                                        DatePIckerFromRespTimeSummary.Value = DateTime.ParseExact(daterangeFromdate, "dd-MM-yyyy HH:mm:ss",
                                        System.Globalization.CultureInfo.InvariantCulture);
                                        DatetimePickerResponseTimeToTime.Value = DateTime.ParseExact(daterangeTodate, "dd-MM-yyyy HH:mm:ss",
                                        System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch
                                    {
                                        try
                                        {

                                            DatePIckerFromRespTimeSummary.Value = DateTime.ParseExact(daterangeFromdate, "dd/MM/yyyy HH:mm:ss",
                                            System.Globalization.CultureInfo.InvariantCulture);
                                            DatetimePickerResponseTimeToTime.Value = DateTime.ParseExact(daterangeTodate, "dd/MM/yyyy HH:mm:ss",
                                            System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        catch (Exception ex)
                                        {
                                            // When all three attempts fail, the raw From and To
                                            // strings are logged. The pickers keep whatever
                                            // earlier attempts set, and processing goes on to the
                                            // exceed limit fields because the failure is caught
                                            // here.
                                            ActiveErrorLogWriter.WriteToLog("loadselectRespTimeSummaryInputs", "Start&End Date", ex.Message, daterangeFromdate, daterangeTodate);
                                        }
                                    }
                                }
                            }
                            catch { }
                            // The exceed value is copied into the text box as stored, with no
                            // numeric check. Its unit is matched case-sensitively against "mins",
                            // "hrs", "days" and "weeks", and any other unit leaves the combo
                            // unchanged.
                            TextBoxResponseTimeLimtvalue.Text = appointment.Element("ExceedTimeValue").Value;
                            switch (appointment.Element("ExceedTimeValueType").Value)
                            {
                                case "mins":
                                    ComboBoxResponseTimeExceedValueLimit.SelectedIndex = 0;
                                    break;
                                case "hrs":
                                    ComboBoxResponseTimeExceedValueLimit.SelectedIndex = 1;
                                    break;
                                case "days":
                                    ComboBoxResponseTimeExceedValueLimit.SelectedIndex = 2;
                                    break;
                                case "weeks":
                                    ComboBoxResponseTimeExceedValueLimit.SelectedIndex = 3;
                                    break;
                                default:
                                    break;
                            }
                            // bool.Parse accepts only "True" or "False", in any case and with
                            // surrounding whitespace. Anything else, or a missing element, throws
                            // and skips every field after it for this element. The order of these
                            // lines therefore decides which options still get applied.
                            chkCcRecipient.Checked = bool.Parse(appointment.Element("ExcludeCcRecipient").Value);
                            chkInternalConversation.Checked = bool.Parse(appointment.Element("ExcludeInternalConversations").Value);
                            chkSubFoldersResponse.Checked = bool.Parse(appointment.Element("IncludeSubFolders").Value);
                            chkCustomFoldersResponse.Checked = bool.Parse(appointment.Element("IncludeCustomFolders").Value);
                            CheckboxResponseTimeExcludeAutoReply.Checked = bool.Parse(appointment.Element("IsAutoMailsAdd").Value);
                            // The automated mail list is replaced only when this box ends up
                            // ticked. When it is unticked, Valuestore.TaskAutomatedMailsItems
                            // keeps whatever it held before.
                            if (CheckboxResponseTimeExcludeAutoReply.Checked)
                            {
                                // A new list is made before filling, so entries from an earlier
                                // element or call are dropped rather than added to. An empty
                                // AutoMailsList gives a list holding one empty string.
                                Valuestore.TaskAutomatedMailsItems = new List<string>();
                                string[] autoMailList = appointment.Element("AutoMailsList").Value.Split(',');
                                foreach (string mailitem in autoMailList)
                                {
                                    Valuestore.TaskAutomatedMailsItems.Add(mailitem);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedRespTimeSummryInputs()", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedRespTimeSummryInputs()", ex.Message);
            }
        }

        /// <summary>
        /// Adds one RecipientsGrid row for each AnalyticsRecipients element. Elements whose key
        /// already matches a row's Tag are skipped, so loading the same file twice adds no
        /// duplicate rows.
        /// </summary>
        private void LoadSelectedAnalyticsRecipients(string dataPathRecipients)
        {
            try
            {
                if (File.Exists(dataPathRecipients))
                {
                    foreach (XElement appointment in XDocument.Load(dataPathRecipients).Descendants("AnalyticsRecipients"))
                    {
                        try
                        {
                            string rectype = appointment.Element("Recipient_x0020_Type").Value;
                            string condType = appointment.Element("Condition").Value;
                            string recName = appointment.Element("Recipient_x0020_Name").Value;
                            // The key joins type, condition and name with no separator. For
                            // example, "To", "Contains" and "sales" give "ToContainssales".
                            string lvItemKey = string.Format("{0}{1}{2}", rectype, condType, recName);
                            // Every existing row is scanned and its Tag string is compared
                            // exactly, so keys that differ only in case count as different rows.
                            if (RecipientsGrid.Rows.Cast<DataGridViewRow>().Where(dgRowVal => dgRowVal.Tag.ToString() == lvItemKey).ToList().Count == 0)
                            {
                                // Rows.Add returns the new row's index. The Tag is set straight
                                // after it, so later elements and later loads can detect the row.
                                // The fourth cell gets the image at index 11 of imageList1.
                                int recgridrowid = RecipientsGrid.Rows.Add(rectype, condType, recName, imageList1.Images[11]);
                                RecipientsGrid.Rows[recgridrowid].Tag = lvItemKey;
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedAnalyticsRecipients-AnalyticsRecipients.xml", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedAnalyticsRecipients-AnalyticsRecipients.xml", ex.Message);
            }
        }

        /// <summary>
        /// Adds one AttachmentGrid row for each AttachmentFileName element, keyed on condition and
        /// file name, and skips keys that are already present. It follows the same pattern as the
        /// recipients loader, with two text columns instead of three.
        /// </summary>
        private void LoadSelectedAttachmentFileName(string datapathattchfilename)
        {
            try
            {
                if (File.Exists(datapathattchfilename))
                {
                    foreach (XElement appointment in XDocument.Load(datapathattchfilename).Descendants("AttachmentFileName"))
                    {
                        try
                        {
                            string condType = appointment.Element("Condition").Value;
                            string filenm = appointment.Element("File_x0020_Name").Value;
                            // For example, condition "Contains" and file name "report.pdf" give
                            // the key "Containsreport.pdf", which is matched exactly against
                            // existing row Tags.
                            string lvItemKey = string.Format("{0}{1}", condType, filenm);
                            if (AttachmentGrid.Rows.Cast<DataGridViewRow>().Where(dgRowVal => dgRowVal.Tag.ToString() == lvItemKey).ToList().Count == 0)
                            {
                                int attachgrdrwid = AttachmentGrid.Rows.Add(condType, filenm, imageList1.Images[11]);
                                AttachmentGrid.Rows[attachgrdrwid].Tag = lvItemKey;
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedAttachmentFileName-AttachmentFileName.xml", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedAttachmentFileName-AttachmentFileName.xml", ex.Message);
            }
        }

        /// <summary>
        /// Maps a saved date-range label to cboDateRangeselection and fills the received-date
        /// pickers for the dated options. For mail volume reports, it also restores the
        /// summarize-by choice. The indexes here differ from the response time combo: "last 7 days"
        /// is 0 and "yesterday" is 2.
        /// </summary>
        private void LoadSelectedDateOption(string selecteddate, string selectedtime, string selecteddatevalue)
        {
            try
            {
                // A null or empty label skips the date part and leaves the combo as it is. A
                // non-empty label that matches no case falls to index 0.
                if (!string.IsNullOrEmpty(selecteddate))
                {
                    switch (selecteddate.ToLower())
                    {
                        case "last 7 days":
                            this.cboDateRangeselection.SelectedIndex = 0;
                            break;
                        case "today":
                            this.cboDateRangeselection.SelectedIndex = 1;
                            break;
                        case "yesterday":
                            this.cboDateRangeselection.SelectedIndex = 2;
                            break;
                        case "last week":
                            this.cboDateRangeselection.SelectedIndex = 3;
                            break;
                        case "this week":
                            this.cboDateRangeselection.SelectedIndex = 4;
                            break;
                        case "last month":
                            this.cboDateRangeselection.SelectedIndex = 5;
                            break;
                        case "this month":
                            this.cboDateRangeselection.SelectedIndex = 6;
                            break;
                        case "on":
                            this.cboDateRangeselection.SelectedIndex = 7;
                            // Convert.ToDateTime(string) parses with the current culture, so the
                            // saved value must be in a form that culture reads. If it fails, the
                            // combo index is already set, and the outer catch logs the error and
                            // skips the summarize step below.
                            this.dtPickerReceived1.Value = Convert.ToDateTime(selecteddatevalue);
                            break;
                        case "on or after":
                            this.cboDateRangeselection.SelectedIndex = 8;
                            this.dtPickerReceived1.Value = Convert.ToDateTime(selecteddatevalue);
                            break;
                        case "on or before":
                            this.cboDateRangeselection.SelectedIndex = 9;
                            this.dtPickerReceived1.Value = Convert.ToDateTime(selecteddatevalue);
                            break;
                        case "between":
                            this.cboDateRangeselection.SelectedIndex = 10;
                            // A "between" value holds two dates joined by "to", as in "A to B".
                            // Splitting on "to" and removing empty parts gives "A " and " B", and
                            // the date parse accepts surrounding spaces. A value without "to"
                            // leaves one part, so sdate[1] throws and the outer catch logs it.
                            string[] sdate = selecteddatevalue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                            this.dtPickerReceived1.Value = Convert.ToDateTime(sdate[0]);
                            this.dtPickerReceived2.Value = Convert.ToDateTime(sdate[1]);
                            break;
                        default:
                            this.cboDateRangeselection.SelectedIndex = 0;
                            break;
                    }
                }
                // The summarize controls apply only to children of lstMailVolumeReport, and only
                // when a time value was saved. The selected node must have a parent, or the
                // exception is logged after the date part has already been applied.
                if (treeScheduleReports.SelectedNode.Parent.Name == "lstMailVolumeReport" && (!string.IsNullOrEmpty(selectedtime)))
                {
                    this.chksummarizeby.Visible = true;
                    this.cbosummarize.Visible = true;
                    this.chksummarizeby.Checked = true;
                    // The box is shown and ticked before the switch, so an unmatched label such as
                    // "month" leaves cbosummarize visible on its previous index.
                    switch (selectedtime.ToLower())
                    {
                        case "hour of day":
                            this.cbosummarize.SelectedIndex = 0;
                            break;
                        case "day of week":
                            this.cbosummarize.SelectedIndex = 1;
                            break;
                        case "day":
                            this.cbosummarize.SelectedIndex = 2;
                            break;
                        case "week":
                            this.cbosummarize.SelectedIndex = 3;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedDateOption", ex.Message);
            }
        }
        /// <summary>
        /// Restores the summary report's date range into cboDaterangesummary and its From and To
        /// pickers, and the grouping into one of six radio buttons. It works like
        /// LoadSelectedDateOption but uses its own index table.
        /// </summary>
        private void LoadSelectedSummaryDateOption(string selecteddate, string selectedtime, string selecteddatevalue)
        {
            try
            {
                if (!string.IsNullOrEmpty(selecteddate))
                {
                    switch (selecteddate.ToLower())
                    {
                        case "last 7 days":
                            this.cboDaterangesummary.SelectedIndex = 0;
                            break;
                        case "last week":
                            this.cboDaterangesummary.SelectedIndex = 1;
                            break;
                        case "this week":
                            this.cboDaterangesummary.SelectedIndex = 2;
                            break;
                        case "last month":
                            this.cboDaterangesummary.SelectedIndex = 3;
                            break;
                        case "this month":
                            this.cboDaterangesummary.SelectedIndex = 4;
                            break;
                        case "last 3 months":
                            this.cboDaterangesummary.SelectedIndex = 5;
                            break;
                        case "last 6 months":
                            this.cboDaterangesummary.SelectedIndex = 6;
                            break;
                        case "between":
                            this.cboDaterangesummary.SelectedIndex = 7;
                            // Uses the same "A to B" split as the detailed date option and fills
                            // dtFromSummary and dtToSummary. A value with one part throws at
                            // sdate[1], and the outer catch logs it.
                            string[] sdate = selecteddatevalue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                            this.dtFromSummary.Value = Convert.ToDateTime(sdate[0]);
                            this.dtToSummary.Value = Convert.ToDateTime(sdate[1]);
                            break;
                        default:
                            // An unknown non-empty label selects index 5, the "last 3 months"
                            // entry, rather than the first entry.
                            this.cboDaterangesummary.SelectedIndex = 5;
                            break;
                    }
                }
                // Labels are compared lowercased, one after another. A match ticks one radio
                // button. With AutoCheck on, which is the default, that clears the others in the
                // same container. An unmatched or empty label leaves the current choice alone.
                if (!string.IsNullOrEmpty(selectedtime))
                {
                    if (selectedtime.ToLower() == "day")
                    {
                        this.rbtnday.Checked = true;
                    }
                    else if (selectedtime.ToLower() == "week")
                    {
                        this.rbtnweek.Checked = true;
                    }
                    else if (selectedtime.ToLower() == "day of week")
                    {
                        this.rbtndayofweek.Checked = true;
                    }
                    else if (selectedtime.ToLower() == "month")
                    {
                        this.rbtnmonth.Checked = true;
                    }
                    else if (selectedtime.ToLower() == "year")
                    {
                        this.rbtnyear.Checked = true;
                    }
                    else if (selectedtime.ToLower() == "month of year")
                    {
                        this.rbtnmonthofyear.Checked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedSummaryDateOption", ex.Message);
            }
        }

        /// <summary>
        /// Splits a saved "condition: words" string into the condition combo and the words text
        /// box. For example, "Any of these words: Budget Report" selects index 1 and sets the text
        /// "budget report". The words are lowercased, so their original casing is not restored. An
        /// unknown condition selects index 0.
        /// </summary>
        private void LoadSelectedSearchFilterCriteria(string FilterValue, ComboBox comboboxvalue, TextBox textboxvalue)
        {
            try
            {
                if (!String.IsNullOrEmpty(FilterValue))
                {
                    // Only the part between the first and second colon is used as the value, so
                    // "The exact phrase: a:b" restores just "a". A string with no colon throws at
                    // criteriaValues[1] before any control changes, and the catch below logs it.
                    string[] criteriaValues = FilterValue.Split(':');
                    string selectedCondition = criteriaValues[0].Trim().ToLower();
                    string selectedValue = criteriaValues[1].Trim().ToLower();
                    switch (selectedCondition.ToLower())
                    {
                        case "all of these words":
                            comboboxvalue.SelectedIndex = 0;
                            break;
                        case "any of these words":
                            comboboxvalue.SelectedIndex = 1;
                            break;
                        case "the exact phrase":
                            comboboxvalue.SelectedIndex = 2;
                            break;
                        case "none of these words":
                            comboboxvalue.SelectedIndex = 3;
                            break;
                        default:
                            comboboxvalue.SelectedIndex = 0;
                            break;
                    }
                    textboxvalue.Text = selectedValue;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedSearchFilterCriteria()", ex.Message);
            }
        }

        /// <summary>
        /// Parses a saved size filter of the form "condition: size unit", or "between: size unit to
        /// size unit", into the condition combo, the two NumericUpDown bounds and the two unit
        /// combos. The whole string is lowercased first, and both sizes must be whole numbers.
        /// </summary>
        private void LoadSelectedSizeFilteredCriteria(string FilteredValue, ComboBox comboboxCondition, NumericUpDown FromValue, NumericUpDown ToValue, ComboBox FromSize, ComboBox ToSize)
        {
            try
            {
                if (!String.IsNullOrEmpty(FilteredValue))
                {
                    string[] SizeValues = FilteredValue.Split(':');
                    string Condition = SizeValues[0].Trim().ToLower();
                    string FilterValue = SizeValues[1].Trim().ToLower();
                    int selectedSize = 0;
                    int selectedSize1 = 0;
                    string unit = string.Empty;
                    string unit1 = string.Empty;
                    // For example, "Less than: 300 KB" becomes the condition "less than" and the
                    // value "300 kb". Splitting on spaces gives 300 and "kb", and unit1 stays
                    // empty. A value with no unit, or a decimal such as "1.5", throws before any
                    // control changes.
                    if (Condition.ToLower() != "between")
                    {
                        string[] FilterValues = FilterValue.Trim().Split(' ');
                        selectedSize = int.Parse(FilterValues[0].Trim());
                        unit = FilterValues[1].Trim();
                    }
                    else
                    {
                        // For example, "Between: 2 MB to 5 MB" lowercases to "2 mb to 5 mb".
                        // Splitting on "to" gives "2 mb " and " 5 mb", so selectedSize is 2, unit
                        // is "mb", selectedSize1 is 5 and unit1 is "mb".
                        string[] FilterValues = FilterValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        string[] FirstValues = FilterValues[0].Trim().Split(' ');
                        selectedSize = int.Parse(FirstValues[0].Trim());
                        unit = FirstValues[1].Trim();
                        string[] SecondValues = FilterValues[1].Trim().Split(' ');
                        selectedSize1 = int.Parse(SecondValues[0].Trim());
                        unit1 = SecondValues[1].Trim();
                    }
                    // For report MAA5, the combo has an extra first entry, "doesn't matter", which
                    // moves every other condition up one index. For example, "less than" is 3 here
                    // and 2 in the other list. Parsing runs before this check, so even "doesn't
                    // matter" needs a size and a unit after the colon.
                    if (xmlDetails.ReportName == "MAA5")
                    {
                        switch (Condition.ToLower())
                        {
                            case "doesn't matter":
                                comboboxCondition.SelectedIndex = 0;
                                break;
                            case "equals (approximately)":
                                comboboxCondition.SelectedIndex = 1;
                                // NumericUpDown.Value throws when the number is outside its
                                // Minimum and Maximum. The catch then logs it, and the unit combos
                                // below keep their old indexes.
                                FromValue.Value = selectedSize;
                                break;
                            case "between":
                                comboboxCondition.SelectedIndex = 2;
                                FromValue.Value = selectedSize;
                                ToValue.Value = selectedSize1;
                                break;
                            case "less than":
                                comboboxCondition.SelectedIndex = 3;
                                FromValue.Value = selectedSize;
                                break;
                            case "less than or equal to":
                                comboboxCondition.SelectedIndex = 4;
                                FromValue.Value = selectedSize;
                                break;
                            case "greater than":
                                comboboxCondition.SelectedIndex = 5;
                                FromValue.Value = selectedSize;
                                break;
                            case "greater than or equal to":
                                comboboxCondition.SelectedIndex = 6;
                                FromValue.Value = selectedSize;
                                break;
                            default:
                                comboboxCondition.SelectedIndex = 0;
                                break;
                        }
                    }
                    else
                    {
                        switch (Condition.ToLower())
                        {
                            case "equals (approximately)":
                                comboboxCondition.SelectedIndex = 0;
                                FromValue.Value = selectedSize;
                                break;
                            case "between":
                                comboboxCondition.SelectedIndex = 1;
                                FromValue.Value = selectedSize;
                                ToValue.Value = selectedSize1;
                                break;
                            case "less than":
                                comboboxCondition.SelectedIndex = 2;
                                FromValue.Value = selectedSize;
                                break;
                            case "less than or equal to":
                                comboboxCondition.SelectedIndex = 3;
                                FromValue.Value = selectedSize;
                                break;
                            case "greater than":
                                comboboxCondition.SelectedIndex = 4;
                                FromValue.Value = selectedSize;
                                break;
                            case "greater than or equal to":
                                comboboxCondition.SelectedIndex = 5;
                                FromValue.Value = selectedSize;
                                break;
                            default:
                                comboboxCondition.SelectedIndex = 0;
                                break;
                        }
                    }
                    // "MB" in any case selects index 1. Anything else, including "kb" or an empty
                    // string, selects 0. For filters other than "between", unit1 is empty, so
                    // ToSize is always reset to 0.
                    if (unit.ToUpper() == "MB")
                    {
                        FromSize.SelectedIndex = 1;
                    }
                    else
                    {
                        FromSize.SelectedIndex = 0;
                    }
                    if (unit1.ToUpper() == "MB")
                    {
                        ToSize.SelectedIndex = 1;
                    }
                    else
                    {
                        ToSize.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedSizeFilteredCriteria()", ex.Message);
            }
        }

        /// <summary>
        /// Restores the attachment type checkboxes from a comma-separated list. All six boxes are
        /// cleared first, so exactly the listed types end up ticked. For example, "PdfFile,ZipFile"
        /// ticks only the pdf and zip boxes. A null or empty value leaves the boxes as they were.
        /// </summary>
        private void LoadSelectedAttachmentFileExtension(string strAttachmentType)
        {
            try
            {
                if (!string.IsNullOrEmpty(strAttachmentType))
                {
                    this.chkallfiletypes.Checked = false;
                    this.chkpdffiles.Checked = false;
                    this.chkimagefiles.Checked = false;
                    this.chkofficefiles.Checked = false;
                    this.chkzipfiles.Checked = false;
                    this.chkothertypes.Checked = false;
                    // Entries are lowercased but not trimmed, so " zipfile" after a comma and a
                    // space matches nothing. Unknown entries are ignored.
                    string[] selectedvalues = strAttachmentType.Split(',');
                    foreach (string strExtType in selectedvalues)
                    {
                        try
                        {
                            switch (strExtType.ToLower())
                            {
                                case "allfiletypes":
                                    this.chkallfiletypes.Checked = true;
                                    break;
                                case "pdffile":
                                    this.chkpdffiles.Checked = true;
                                    break;
                                case "imagefile":
                                    this.chkimagefiles.Checked = true;
                                    break;
                                case "officefile":
                                    this.chkofficefiles.Checked = true;
                                    break;
                                case "zipfile":
                                    this.chkzipfiles.Checked = true;
                                    break;
                                case "othertype":
                                    this.chkothertypes.Checked = true;
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedAttachmentFileExtension()", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedAttachmentFileExtension()", ex.Message);
            }
        }

        /// <summary>
        /// Hides every analytics input group and panel and disables the first received-date picker.
        /// LoadTreeViewAnalytics mostly turns groups on, hiding only a few, so without a reset like
        /// this the groups shown for an earlier node would stay visible.
        /// </summary>
        private void LoadAnalyticsGroupBox()
        {
            this.grpDateRange.Visible = false;
            this.chksummarizeby.Visible = false;
            this.cbosummarize.Visible = false;
            this.grpSubjectCriteria.Visible = false;
            this.grpBodyKeywords.Visible = false;
            this.grpMailItemSize.Visible = false;
            this.dtPickerReceived1.Enabled = false;
            this.grpRecipients.Visible = false;
            this.grpattachfilename.Visible = false;
            this.grpattchfileext.Visible = false;
            this.grpattchfilesize.Visible = false;
            this.grpProvisionSummary.Visible = false;
            this.grpconversation.Visible = false;
            ResMBallInputsPanel.Visible = false;
            NwHrsPanel.Visible = false;
            ResponseTimeSummaryPanel.Visible = false;
        }

        /// <summary>
        /// Chooses which input groups to show from the names of the selected tree node and its
        /// parent. The date range group and ResponseTimeSummaryGroupBox are shown first for every
        /// node, and branches that use their own panel hide the date range again. Most groups are
        /// placed at the fixed location (13, 180). ConR3 uses (13, 20), because the date range is
        /// hidden there.
        /// </summary>
        private void LoadTreeViewAnalytics()
        {
            try
            {
                this.grpDateRange.Visible = true;
                ResponseTimeSummaryGroupBox.Visible = true;
                string curNode = treeScheduleReports.SelectedNode.Name;
                // The parent's name is trimmed but the node's name is not. A root node has no
                // parent, so the exception is logged, and the date range and summary group box
                // stay visible as set above.
                string curParent = treeScheduleReports.SelectedNode.Parent.Name.Trim();
                if (curParent == "lstMailVolumeReport")
                {
                    // A parent name or node name that matches no branch shows nothing beyond the
                    // two controls made visible at the top.
                    if (curNode == "mailinbound" || curNode == "mailoutbound" || curNode == "mailinoutbound")
                    {
                        this.grpDateRange.Visible = true;
                    }
                    else if (curNode == "MA1")
                    {
                        this.grpSubjectCriteria.Visible = true;
                        this.grpSubjectCriteria.Location = new System.Drawing.Point(13, 180);
                    }
                    else if (curNode == "MA2")
                    {
                        this.grpMailItemSize.Visible = true;
                        this.grpMailItemSize.Location = new System.Drawing.Point(13, 180);
                    }
                    else if (curNode == "MA3")
                    {
                        this.grpBodyKeywords.Visible = true;
                        this.grpBodyKeywords.Location = new System.Drawing.Point(13, 180);
                    }

                    else if (curNode == "MA5" || curNode == "MA6")
                    {
                        this.grpDateRange.Visible = true;
                    }
                    else if (curNode == "MailsON-NWHrs")
                    {
                        // The outside-hours report uses NwHrsPanel in place of the shared date
                        // range.
                        this.grpDateRange.Visible = false;
                        NwHrsPanel.Visible = true;
                    }
                    else if (curNode == "RespTimeSummary" || curNode == "Resp_Time_Summary" || curNode == "Response_Time_Shared_Mailbox_Summary" || curNode == "ResponseTimeformailsfromExternalusers")
                    {
                        this.grpDateRange.Visible = false;
                        ResponseTimeSummaryPanel.Visible = true;
                    }
                }
                else if (curParent == "mailitem1")
                {
                    // For mailitem1 children, only MI13 adds the attachment file name group. Every
                    // other child hides it, so the group does not carry over from an earlier node.
                    this.grpDateRange.Visible = true;
                    if (curNode == "MI13")
                    {
                        this.grpattachfilename.Visible = true;
                        this.grpattachfilename.Location = new System.Drawing.Point(13, 180);
                    }
                    else
                    {
                        this.grpattachfilename.Visible = false;
                    }
                }
                else if (curParent == "ResMBReports")
                {
                    // Resource mailbox nodes set up their own panel, and the date range stays
                    // visible as set at the top.
                    LoadResourceMBPanel();
                }
                else if (curParent == "lstMailSizeReport")
                {
                    if (curNode == "MAS1")
                    {
                        this.grpSubjectCriteria.Visible = true;
                        this.grpSubjectCriteria.Location = new System.Drawing.Point(13, 180);
                    }
                }
                else if (curParent == "lstMailAttachmentReports")
                {
                    // Each attachment report shows one group. MAA1 keeps only the date range, and
                    // the MAA2 to MAA5 groups all go at the same location.
                    if (curNode == "MAA1")
                    {
                        this.grpDateRange.Visible = true;
                    }
                    else if (curNode == "MAA2")
                    {
                        this.grpSubjectCriteria.Visible = true;
                        this.grpSubjectCriteria.Location = new System.Drawing.Point(13, 180);
                    }
                    else if (curNode == "MAA3")
                    {
                        this.grpattachfilename.Visible = true;
                        this.grpattachfilename.Location = new System.Drawing.Point(13, 180);
                    }
                    else if (curNode == "MAA4")
                    {
                        this.grpattchfileext.Visible = true;
                        this.grpattchfileext.Location = new System.Drawing.Point(13, 180);
                    }
                    else if (curNode == "MAA5")
                    {
                        this.grpattchfilesize.Visible = true;
                        this.grpattchfilesize.Location = new System.Drawing.Point(13, 180);
                    }
                }
                else if (curParent == "ConvRep")
                {
                    this.grpDateRange.Visible = false;
                    // Under ConvRep, the internal-conversation option is disabled only for the
                    // external-users node. Every other node enables it again, so the state from an
                    // earlier selection does not stay.
                    if (curNode == "ResponseTimeformailsfromExternalusers")
                    {
                        chkInternalConversation.Enabled = false;
                    }
                    else
                    {
                        chkInternalConversation.Enabled = true;
                    }
                    // Every ConvRep node except ConR3 uses the response time panel. ConR3 shows
                    // the subject criteria at the top of the page instead.
                    if (curNode != "ConR3")
                    {
                        this.grpDateRange.Visible = false;
                        ResponseTimeSummaryPanel.Visible = true;
                    }
                    else
                    {
                        this.grpSubjectCriteria.Visible = true;
                        this.grpSubjectCriteria.Location = new System.Drawing.Point(13, 20);
                    }
                }
                else if (curParent == "lstMailGrowthReport")
                {
                    // Growth reports use the provision summary group without the date range.
                    // ChkIncludeShared is shown only for mailboxgrowth and hidden for its sibling
                    // nodes.
                    this.grpDateRange.Visible = false;
                    this.grpProvisionSummary.Visible = true;
                    if (curNode == "mailboxgrowth")
                    {
                        ChkIncludeShared.Visible = true;
                    }
                    else
                    {
                        ChkIncludeShared.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadTreeViewAnalytics()", ex.Message);
            }
        }

        /// <summary>
        /// Both resource nodes show the resource panel, tick EventCreatedDate, select date range
        /// index 0 and disable the From and To pickers. ResMBUsage enables the summarize checkbox
        /// unticked, with its combo disabled at index 0. Top10UsersResMB disables summarize
        /// entirely and does not reset the combo index. Other node names change nothing. The method
        /// has no try, so a missing selected node throws to the caller, which is logged when called
        /// from LoadTreeViewAnalytics.
        /// </summary>
        private void LoadResourceMBPanel()
        {
            string curNode = treeScheduleReports.SelectedNode.Name;
            if (curNode == "ResMBUsage")
            {
                ResMBallInputsPanel.Visible = true;
                EventCreatedDate.Checked = true;
                ResourceMailboxDTRangecombo.SelectedIndex = 0;
                ResSummarizeChkBx.Enabled = true;
                ResSummarizeChkBx.Checked = false;
                BoxResMBSummarizeCboBox.Enabled = false;
                ResMBFromPicker.Enabled = false;
                ResMBToPicker.Enabled = false;
                BoxResMBSummarizeCboBox.SelectedIndex = 0;
                NwHrsPanel.Visible = false;
            }
            else if (curNode == "Top10UsersResMB")
            {
                NwHrsPanel.Visible = false;
                ResMBallInputsPanel.Visible = true;
                EventCreatedDate.Checked = true;
                ResourceMailboxDTRangecombo.SelectedIndex = 0;
                ResMBFromPicker.Enabled = false;
                ResMBToPicker.Enabled = false;
                ResSummarizeChkBx.Enabled = false;
                BoxResMBSummarizeCboBox.Enabled = false;
            }
        }

        /// <summary>
        /// Gathers the chosen report inputs in a fixed order and returns false at the first check
        /// that fails. selectedFolderTypes runs first. The date range check then gates everything
        /// else, so when it returns false none of the later values are collected.
        /// </summary>
        private bool ValidateMailAnalytics()
        {
            bool isValidate = true;
            try
            {
                selectedFolderTypes();
                string curParent = treeScheduleReports.SelectedNode.Parent.Name.Trim();
                isValidate = GetSelectedDateValueRange();
                if (isValidate)
                {
                    // The time range, subject and body keyword values are collected here, and
                    // their results do not affect the return value.
                    GetSelectedTimeRangeValues();
                    GetSelectedSubjectValues();
                    GetSelectedBodyKeywordValues();
                    if (treeScheduleReports.SelectedNode.Name == "MailsON-NWHrs")
                    {
                        // For the outside-hours report, these two calls run before the
                        // calenderbool check.
                        checkboxchecked();
                        NwHFolders_CheckChanged();
                        // calenderbool is set by the checks above when From comes after To. The
                        // message shows, the wizard jumps to tab 4 and the validation fails; the
                        // flag stays set until the dates change, so a second Next fails too.
                        if (calenderbool == true)
                        {
                            MessageBox.Show("From Date should be smaller than To Date");
                            this.tabScheduleWizard.SelectedIndex = 4;
                            return false;
                        }
                        calenderbool = false;
                    }
                    // Mail item size is checked first. Attachment file size is checked only if the
                    // mail item size passed.
                    isValidate = GetMailItemSelectedSizeRangeandValues();
                    if (isValidate)
                    {
                        isValidate = GetAttachmentFileSizeRangeandValues();
                    }
                    if (isValidate)
                    {
                        // lstAttchFileExtension is reset to an empty list for every report that
                        // reaches this point. Only the attachment report at child index 3 refills
                        // it through GetSelectedfiletypes, and every other report leaves it empty.
                        lstAttchFileExtension = new List<string>();
                        if (curParent == "lstMailAttachmentReports")
                        {
                            // Index is the node's position among its parent's children, so the
                            // check follows tree order rather than a node name. Reordering the
                            // children changes which report runs the file type check.
                            if(treeScheduleReports.SelectedNode.Index == 3)
                                isValidate = GetSelectedfiletypes();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and the method returns the value isValidate held at
                // that point. That is true if the exception came before the first check assigned
                // it, and the last check's result otherwise.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateMailAnalytics()", ex.Message);
            }
            return isValidate;
        }
    }
}
