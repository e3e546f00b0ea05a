/*
 * Reads the schedule wizard's analytics controls and turns them into the form's shared selection
 * fields: folder types, date and time ranges, subject and body keywords, item and attachment size
 * limits, attachment file types, and the filter entries in lstProp. Several readers branch on the
 * Name of treeScheduleReports.SelectedNode or of its parent. Validating readers show a MessageBox,
 * focus the offending control and return false. Other readers log exceptions through ErrorLog and
 * carry on. Report selections are stored as "MM/dd/yyyy HH:mm:ss" text, with ranges joined by " to
 * ". Filter values in lstProp are joined by " & ", and GetConversionDate1 supplies them for named
 * ranges. The combo handler keeps the date pickers and the summarize-by list in step with the
 * chosen range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    public partial class ExchgScheduler : Form
    {
        #region TimeConditions

        /// <summary>
        /// Gets the selected folder types
        /// </summary>
        private void selectedFolderTypes()
        {
            // Each call builds a new list, so folders chosen for a previously selected node never
            // carry over.
            folderTypesSelected = new List<string>();

            // The chain is tested in order. "MA5" takes the inbound path and gets only "inbox".
            // Any node not named in the chain, including "mailinoutbound", falls to the final else
            // and gets both "inbox" and "sentitems".
            if (treeScheduleReports.SelectedNode.Name == "mailinbound" || treeScheduleReports.SelectedNode.Name == "MA5")
                folderTypesSelected.Add("inbox");

            else if (treeScheduleReports.SelectedNode.Name == "mailoutbound")
                folderTypesSelected.Add("sentitems");

            else if (treeScheduleReports.SelectedNode.Name == "MI12" || treeScheduleReports.SelectedNode.Name == "MI13")
            {
                // If none of the three boxes is checked, the list stays empty; nothing in this
                // method rejects that.
                if (chkInbox.Checked == true)
                    folderTypesSelected.Add("inbox");

                if (chkSentItems.Checked == true)
                    folderTypesSelected.Add("sentitems");

                if (chkDeletedItems.Checked == true)
                    folderTypesSelected.Add("deleteditems");
            }

            else
            {
                folderTypesSelected.Add("inbox");
                folderTypesSelected.Add("sentitems");
            }

            // This test runs on its own, after the chain above, so the extra entries are appended
            // to the base folders. For example, "mailoutbound" with both boxes checked yields
            // "sentitems", "messagefoldersrecursive", "custom".
            if (treeScheduleReports.SelectedNode.Name == "mailinbound" || treeScheduleReports.SelectedNode.Name == "mailoutbound" || treeScheduleReports.SelectedNode.Name == "mailinoutbound")
            {
                if (chkSubFolders.Checked == true)
                    folderTypesSelected.Add("messagefoldersrecursive");

                if (chkCustomFolder.Checked == true)
                    folderTypesSelected.Add("custom");
            }
        }

        /// <summary>
        /// Gets the selected date range values
        /// </summary>
        private bool GetSelectedDateValueRange()
        {
            // No path sets this to false, so the method returns true. If no branch matches or an
            // exception is caught, SelectedDateValues keeps whatever it held before.
            bool isValid = true;

            try
            {
                string comboOptions = string.Empty;
                // Children of the growth report read the summary combo; all other nodes read the
                // range-selection combo. A node without a parent throws here, and the exception is
                // caught and logged below.
                if (treeScheduleReports.SelectedNode.Parent.Name == "lstMailGrowthReport")
                    comboOptions = cboDaterangesummary.Text.Trim();

                else
                    comboOptions = cboDateRangeselection.Text.Trim();

                // Each comparison lower-cases the trimmed combo text, so differences in
                // capitalisation between combo items do not change the branch taken.
                if (comboOptions.ToLower() == "yesterday")
                {
                    DateTime yesterday = DateTime.Now.AddDays(-1);
                    // Single-day choices store one date at midnight with no " to " part.
                    SelectedDateValues = yesterday.Date.ToString("MM/dd/yyyy HH:mm:ss");
                }

                else if (comboOptions.ToLower() == "today")
                    SelectedDateValues = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");

                else if (comboOptions.ToLower() == "last 7 days")
                {
                    // AddDays(-6) through today covers seven calendar days, today included.
                    SelectedDateValues = (String.Format("{0} to {1}", DateTime.Now.AddDays(-6).Date.ToString("MM/dd/yyyy HH:mm:ss"), DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss")));
                }

                else if (comboOptions.ToLower() == "last week")
                {
                    // The loop walks back to the most recent Sunday, which is today itself on a
                    // Sunday. The range is the Sunday-to-Saturday week before it. For example, run
                    // on a Wednesday: day lands three days back, the start is seven days before
                    // that, and the end is the Saturday just before day.
                    var lastSunday = DayOfWeek.Sunday;
                    var day = DateTime.Today;
                    while (day.DayOfWeek != lastSunday)
                    {
                        day = day.AddDays(-1);
                    }
                    DateTime lastWeekStart = day.AddDays(-7);
                    DateTime lastWeekEnd = day.AddDays(-1);
                    SelectedDateValues = (String.Format("{0} to {1}", lastWeekStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), lastWeekEnd.Date.ToString("MM/dd/yyyy HH:mm:ss")));
                }

                else if (comboOptions.ToLower() == "this week")
                {
                    // The current week runs from its Sunday up to today. On a Sunday, both ends
                    // are today.
                    var firstDayOfWeek = DayOfWeek.Sunday;
                    var day = DateTime.Today;
                    while (day.DayOfWeek != firstDayOfWeek)
                    {
                        day = day.AddDays(-1);
                    }
                    DateTime thisWeekStart = day;
                    DateTime thisWeekEnd = DateTime.Today;
                    SelectedDateValues = (String.Format("{0} to {1}", thisWeekStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), thisWeekEnd.Date.ToString("MM/dd/yyyy HH:mm:ss")));
                }

                else if (comboOptions.ToLower() == "last month")
                {
                    // AddDays(-1) from the first of this month always gives the last day of the
                    // previous month, whether that month has 28, 29, 30 or 31 days.
                    DateTime today = DateTime.Today;
                    DateTime thisMonthStart = new DateTime(today.Year, today.Month, 1);
                    DateTime lastMonthStart = thisMonthStart.AddMonths(-1);
                    DateTime lastMonthEnd = thisMonthStart.AddDays(-1);
                    SelectedDateValues = (String.Format("{0} to {1}", lastMonthStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), lastMonthEnd.Date.ToString("MM/dd/yyyy HH:mm:ss")));

                }

                else if (comboOptions.ToLower() == "this month")
                {

                    // Start is the first of the current month and end is today. The year and month
                    // come from DateTime.Now, which has the same date as DateTime.Today.
                    var thisMonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    var thisMonthEnd = DateTime.Today;
                    SelectedDateValues = String.Format("{0} to {1}", thisMonthStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), thisMonthEnd.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                }

                else if (comboOptions.ToLower() == "on" || comboOptions.ToLower() == "on or before" || comboOptions.Trim().ToLower() == "on or after")
                    SelectedDateValues = dtPickerReceived1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");

                else if (comboOptions.ToLower() == "last 3 months")
                {
                    // Covers three whole months before the current one. Run anywhere in month M,
                    // the range is the first of M-3 through the last day of M-1. The current month
                    // is excluded.
                    DateTime today = DateTime.Today;
                    DateTime thisMonthStart = new DateTime(today.Year, today.Month, 1);
                    DateTime lastTrendStart = thisMonthStart.AddMonths(-3);
                    DateTime lastTrendEnd = thisMonthStart.AddDays(-1);
                    SelectedDateValues = (String.Format("{0} to {1}", lastTrendStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), lastTrendEnd.Date.ToString("MM/dd/yyyy HH:mm:ss")));

                }

                else if (comboOptions.ToLower() == "last 6 months")
                {
                    // Same pattern as the three-month case, six whole months back: the first of
                    // M-6 through the last day of M-1.
                    DateTime today = DateTime.Today;
                    DateTime thisMonthStart = new DateTime(today.Year, today.Month, 1);
                    DateTime lastMonthStart = thisMonthStart.AddMonths(-6);
                    DateTime lastMonthEnd = thisMonthStart.AddDays(-1);
                    SelectedDateValues = (String.Format("{0} to {1}", lastMonthStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), lastMonthEnd.Date.ToString("MM/dd/yyyy HH:mm:ss")));
                }
                else if (comboOptions.ToLower() == "between" && treeScheduleReports.SelectedNode.Parent.Name != "lstMailGrowthReport")
                    SelectedDateValues = (String.Format("{0} to {1}", dtPickerReceived1.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"), dtPickerReceived2.Value.Date.ToString("MM/dd/yyyy HH:mm:ss")));


                else if (comboOptions.ToLower() == "between" && treeScheduleReports.SelectedNode.Parent.Name == "lstMailGrowthReport")
                    SelectedDateValues = (String.Format("{0} to {1}", dtFromSummary.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"), dtToSummary.Value.Date.ToString("MM/dd/yyyy HH:mm:ss")));

            }
            catch (Exception ex)
            {
                // Only the message is logged. No dialog is shown, and the method still returns
                // true.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetSelectedDateValueRange()", ex.Message);
            }
            return isValid;
        }

        /// <summary>
        /// Gets the Selected Time Range Values
        /// </summary>
        private void GetSelectedTimeRangeValues()
        {
            try
            {
                // For growth reports, the first checked radio button in this order wins. If none
                // is checked, "day" is used.
                if (treeScheduleReports.SelectedNode.Parent.Name == "lstMailGrowthReport")
                {
                    if (rbtnday.Checked == true)
                        SelectedTimeOption = "day";

                    else if (rbtnweek.Checked == true)
                        SelectedTimeOption = "week";

                    else if (rbtndayofweek.Checked == true)
                        SelectedTimeOption = "day of week";

                    else if (rbtnmonth.Checked == true)
                        SelectedTimeOption = "month";

                    else if (rbtnyear.Checked == true)
                        SelectedTimeOption = "year";

                    else if (rbtnmonthofyear.Checked == true)
                        SelectedTimeOption = "month of year";

                    else
                        SelectedTimeOption = "day";
                }
                else
                {
                    // For other reports, the summarize combo's text is used only while its
                    // checkbox is ticked; otherwise an empty string is stored.
                    if (chksummarizeby.Checked == true)
                        SelectedTimeOption = cbosummarize.Text.Trim();
                    else
                        SelectedTimeOption = "";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetSelectedTimeRangeValues", ex.Message);
            }
        }
        #endregion

        #region SubjectKeyword

        /// <summary>
        /// Gets the Selected Subject Values
        /// </summary>
        private void GetSelectedSubjectValues()
        {
            try
            {
                // A new list is created on every call and holds at most one "operator: value"
                // entry.
                SelectedSubjectText = new List<string>();

                // An entry is added only when the trimmed criteria text is non-empty; the operator
                // combo is not checked. For example, operator text X and criteria text Y give "X:
                // Y".
                if (!string.IsNullOrEmpty(txtSubjectCriteria.Text.Trim()))
                {
                    string generatedString = string.Empty;
                    string Operator = this.CboSubjectCriteria.Text.Trim();
                    string Value = this.txtSubjectCriteria.Text.Trim();

                    generatedString = String.Format("{0}: {1}", Operator, Value);
                    SelectedSubjectText.Add(generatedString);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetSelectedSubjectValues()", ex.Message);
            }
        }

        /// <summary>
        /// Gets the Selected Body Keyword Values
        /// </summary>
        private void GetSelectedBodyKeywordValues()
        {
            try
            {
                // Works like the subject reader: a fresh list, with one "operator: value" entry
                // only when the trimmed body text is non-empty.
                SelectedBodyKeywordText = new List<string>();

                if (!string.IsNullOrEmpty(txtBodyCriteria.Text.Trim()))
                {
                    string generatedString = string.Empty;

                    string Operator = this.cboBodyCriteria.Text.Trim();
                    string Value = this.txtBodyCriteria.Text.Trim();

                    generatedString = String.Format("{0}: {1}", Operator, Value);
                    SelectedBodyKeywordText.Add(generatedString);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetSelectedBodyKeywordValues()", ex.Message);
            }
        }
        #endregion

        #region MailItemSize

        /// <summary>
        /// Gets the Selected Size Range and Values to proceed
        /// </summary>
        private bool GetMailItemSelectedSizeRangeandValues()
        {
            // Starts true and becomes false only in the validation branches. Those branches show a
            // message first, so false always reaches the caller after the user has been told.
            bool isValid = true;

            try
            {
                bool IsToValid = true;
                // Validation happens only when the specified-range radio is checked. Otherwise the
                // method returns true and leaves SelectedSizeLimits unchanged.
                if (rbtnspecifiedsizerange.Checked == true)
                {
                    // Either box having text is enough to continue. If both are empty, an
                    // information message is shown and the method returns false.
                    if (!string.IsNullOrEmpty(nudfromsize.Text.Trim()) || !string.IsNullOrEmpty(nudtosize.Text.Trim()))
                    {
                        // "between" needs both boxes to parse as Int32. The from box is tested
                        // first, so only one warning appears and focus goes to the first bad box.
                        // The parsed numbers are not compared, and the trimmed text is stored as
                        // typed. For example, 10 and 50 give "between: 10 <from unit> to 50 <to
                        // unit>".
                        if (cboItemSizeCriteria.Text.Trim() == "between")
                        {
                            int valueFrom = 0, valueTo = 0;
                            bool IsFromValid = Int32.TryParse(nudfromsize.Text.Trim(), out valueFrom);
                            IsToValid = Int32.TryParse(nudtosize.Text.Trim(), out valueTo);

                            if (IsFromValid == false)
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                nudfromsize.Focus();
                                isValid = false;
                            }
                            else if (IsToValid == false)
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                nudtosize.Focus();
                                isValid = false;
                            }
                            else
                                SelectedSizeLimits = String.Format("{0}: {1} {2} to {3} {4}", cboItemSizeCriteria.Text.Trim(), nudfromsize.Text.Trim(), cbofromsize.Text.Trim(), nudtosize.Text.Trim(), cbotosize.Text.Trim());
                        }
                        else
                        {
                            // Any other criterion uses only the from box and its unit, and the to
                            // box is ignored. If only the to box has text, the check above passes
                            // but this parse fails with a warning.
                            int valueFrom = 0;
                            if (Int32.TryParse(nudfromsize.Text.Trim(), out valueFrom) == false)
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                nudfromsize.Focus();
                                isValid = false;
                            }
                            else
                                SelectedSizeLimits = String.Format("{0}: {1} {2}", cboItemSizeCriteria.Text.Trim(), nudfromsize.Text.Trim(), cbofromsize.Text.Trim());
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please enter size value to proceed", "Size Criteria", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        isValid = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged, and isValid keeps the value it had when the exception
                // occurred.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetMailItemSelectedSizeRangeandValues()", ex.Message);
            }
            return isValid;
        }
        #endregion

        #region AttachmentFile

        /// <summary>
        /// Gets the attachment file Size Range and Values to proceed
        /// </summary>
        private bool GetAttachmentFileSizeRangeandValues()
        {
            bool isValid = true;

            try
            {
                bool IsToValid = true;
                // "doesn't matter" clears the limits to an empty string. Every other condition
                // text goes through the same validation as the mail item size.
                if (cboattchsizecondition.Text.Trim() != "doesn't matter")
                {
                    // With both boxes empty there is no message and no else branch. The method
                    // returns true and leaves SelectedAttachmentSizeLimits as it was.
                    if (!string.IsNullOrEmpty(nupattchfromsize.Text.Trim()) || !string.IsNullOrEmpty(nupattchtosize.Text.Trim()))
                    {
                        if (cboattchsizecondition.Text.Trim() == "between")
                        {
                            int valueFrom = 0, valueTo = 0;
                            // Both values are parsed before either is checked, but the from box is
                            // reported first, as in the item size reader.
                            bool IsFromValid = Int32.TryParse(nupattchfromsize.Text.Trim(), out valueFrom);
                            IsToValid = Int32.TryParse(nupattchtosize.Text.Trim(), out valueTo);

                            if (IsFromValid == false)
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                nupattchfromsize.Focus();
                                isValid = false;
                            }
                            else if (IsToValid == false)
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                nupattchtosize.Focus();
                                isValid = false;
                            }
                            else
                                SelectedAttachmentSizeLimits = String.Format("{0}: {1} {2} to {3} {4}", cboattchsizecondition.Text.Trim(), nupattchfromsize.Text.Trim(), cboattchfromsize.Text.Trim(), nupattchtosize.Text.Trim(), cboattchtosize.Text.Trim());
                        }
                        else
                        {
                            int valueFrom = 0;
                            // Single-value conditions read only the from box and its unit, and
                            // ignore the to box.
                            if (Int32.TryParse(nupattchfromsize.Text.Trim(), out valueFrom) == false)
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                nupattchfromsize.Focus();
                                isValid = false;
                            }
                            else
                                SelectedAttachmentSizeLimits = String.Format("{0}: {1} {2}", cboattchsizecondition.Text.Trim(), nupattchfromsize.Text.Trim(), cboattchfromsize.Text.Trim());
                        }
                    }
                }
                else
                {
                    SelectedAttachmentSizeLimits = "";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetAttachmentFileSizeRangeandValues()", ex.Message);
            }
            return isValid;
        }

        /// <summary>
        /// Gets the all selected file Types
        /// </summary>
        private bool GetSelectedfiletypes()
        {
            // filecount counts each entry added, so it always equals the list's count.
            bool isValid = true;
            int filecount = 0;

            // A new list is created on every call, so an earlier selection never leaks into this
            // one.
            lstAttchFileExtension = new List<string>();

            // When "all file types" is checked, only its Tag is added and every other checkbox is
            // skipped, so the list holds exactly one entry. Each added box's Tag is read through
            // ToString(). A null Tag would throw here, and this method has no try block.
            if (chkallfiletypes.Checked == true)
            {
                filecount++;
                lstAttchFileExtension.Add(chkallfiletypes.Tag.ToString());
            }
            if (chkpdffiles.Checked == true && chkallfiletypes.Checked == false)
            {
                filecount++;
                lstAttchFileExtension.Add(chkpdffiles.Tag.ToString());
            }
            if (chkimagefiles.Checked == true && chkallfiletypes.Checked == false)
            {
                filecount++;
                lstAttchFileExtension.Add(chkimagefiles.Tag.ToString());
            }
            if (chkofficefiles.Checked == true && chkallfiletypes.Checked == false)
            {
                filecount++;
                lstAttchFileExtension.Add(chkofficefiles.Tag.ToString());
            }
            if (chkzipfiles.Checked == true && chkallfiletypes.Checked == false)
            {
                filecount++;
                lstAttchFileExtension.Add(chkzipfiles.Tag.ToString());
            }

            if (chkothertypes.Checked == true && chkallfiletypes.Checked == false)
            {
                filecount++;
                lstAttchFileExtension.Add(chkothertypes.Tag.ToString());
            }

            // If no box is checked, the user is warned, the method returns false and the list is
            // left empty.
            if (filecount == 0)
            {
                MessageBox.Show("Select atleast one file type to proceed", "File Type", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                isValid = false;
            }

            return isValid;
        }

        #endregion

        #region SetEmailExportType

        /// <summary>
        /// Sets the Item List ot be exported within the Attachment/Mail
        /// </summary>
        private void SetEmailExportTypeforAnalytics()
        {
            // Nothing happens unless the wizard is on tab index 4.
            if (tabScheduleWizard.SelectedIndex == 4)
            {
                // Both combos are cleared first, so repeated visits to the tab do not duplicate
                // items.
                cmbAttachmentFormat.Items.Clear();
                cmbownerAttachment.Items.Clear();

                // Growth reports offer only .xlsx and leave the owner list empty, so no owner
                // format is selected for them.
                if(treeScheduleReports.SelectedNode.Parent.Name == "lstMailGrowthReport")
                    cmbAttachmentFormat.Items.Add(".xlsx");

                else
                {
                    // Non-growth reports offer the same three formats in both the attachment combo
                    // and the owner combo.
                    cmbAttachmentFormat.Items.Add(".csv");
                    cmbAttachmentFormat.Items.Add(".xlsx");
                    cmbAttachmentFormat.Items.Add(".html");

                    cmbownerAttachment.Items.Add(".csv");
                    cmbownerAttachment.Items.Add(".xlsx");
                    cmbownerAttachment.Items.Add(".html");
                }
                // The first item becomes the default: ".xlsx" for growth reports and ".csv"
                // otherwise.
                cmbAttachmentFormat.SelectedIndex = 0;
                // The guard is needed because setting SelectedIndex to 0 on an empty ComboBox
                // throws ArgumentOutOfRangeException, and the owner combo is empty for growth
                // reports.
                if (cmbownerAttachment.Items.Count > 0)
                    cmbownerAttachment.SelectedIndex = 0;

                // In edit mode, when the saved details have email enabled, the saved attachment
                // format overrides the default chosen just above.
                if (isEditMode == true)
                {
                    if (xmlDetails.EmailChecked == true)
                        cmbAttachmentFormat.Text = xmlDetails.EmailAttachmentFormat;
                }
            }
        }
        #endregion

        #region ConversationDateRange

        /// <summary>
        /// Builds exactly one ConversationFilterValue in lstProp from the custom-date controls, and
        /// also sets isInclInternal and exdSchedulerValue. Any exception, such as unparsable date
        /// text in Convert.ToDateTime, is logged and the method returns false.
        /// </summary>
        private bool GetConversationDateRangeValue(string strProperty)
        {
            try
            {
                isInclInternal = chkBoxExternalAllow.Checked;
                // The string is the numeric text, a space, the lower-cased period combo text,
                // "[VSS]", then strProperty. For example, "3" and "Weeks" give "3 weeks[VSS]"
                // followed by the property name.
                exdSchedulerValue = numUserNumeric.Text + " " + cbWeekingly.Text.ToLower() + "[VSS]" + strProperty;
                ConversationFilterValue objConversationFilterValue = new ConversationFilterValue();
                // lstProp is cleared first, so it ends up holding only the single entry added
                // below.
                lstProp.Clear();
                // Which controls are enabled decides the mode. Only the start box enabled means a
                // single-date operator, both enabled means an explicit range, and any other state
                // means a named range.
                if (StopTimeText.Enabled == true && StopTillText.Enabled == false)
                {
                    if (cbBoxCustomDate.Text == "On")
                    {
                        // "On" spans the whole day. The start is formatted explicitly, while the
                        // end is the next day minus one second, 23:59:59 for date-only text, in
                        // the current culture's default format.
                        objConversationFilterValue.FieldDate = Convert.ToDateTime(StopTimeText.Text).ToString("MM/dd/yyyy HH:mm:ss") + " & " + Convert.ToDateTime(StopTimeText.Text).AddDays(1).AddSeconds(-1).ToString();
                    }
                    else if (cbBoxCustomDate.Text == "On or before")
                    {
                        // The single-bound forms store one date with no " & ". Any other combo
                        // text in this branch leaves FieldDate at its default.
                        objConversationFilterValue.FieldDate = Convert.ToDateTime(StopTimeText.Text).AddDays(1).AddSeconds(-1).ToString();
                    }
                    else if (cbBoxCustomDate.Text == "On or after")
                    {
                        objConversationFilterValue.FieldDate = Convert.ToDateTime(StopTimeText.Text).ToString("MM/dd/yyyy HH:mm:ss");
                    }
                }
                else if (StopTimeText.Enabled == true && StopTillText.Enabled == true)
                {
                    // The explicit range runs from the start date to the last second of the till
                    // date.
                    objConversationFilterValue.FieldDate = Convert.ToDateTime(StopTimeText.Text).ToString("MM/dd/yyyy HH:mm:ss") + " & " + Convert.ToDateTime(StopTillText.Text).AddDays(1).AddSeconds(-1).ToString();
                }
                else
                {
                    // Named ranges come from GetConversionDate1, which returns an empty string for
                    // names it does not match.
                    objConversationFilterValue.FieldDate = GetConversionDate1(cbBoxCustomDate.Text);
                }
                objConversationFilterValue.FieldName = strProperty;
                // FieldValue keeps the combo text. Because "On or before" and "On or after" each
                // store a single date, this text is the only thing in the entry that tells them
                // apart.
                objConversationFilterValue.FieldValue = cbBoxCustomDate.Text;
                lstProp.Add(objConversationFilterValue);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetConversationDateRangeValue()", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a range name to "start &amp; end", with both parts from DateTime.ToString() in the
        /// current culture and each end at 23:59:59 of its last day. Matching is case-sensitive.
        /// Some names accept two capitalisations, "Yesterday", "Today" and "Last 7 days" accept
        /// one, and any other text returns an empty string.
        /// </summary>
        private string GetConversionDate1(string strCode)
        {
            string strPropValue = string.Empty;
            switch (strCode)
            {
                case "Yesterday":
                    // Runs from midnight yesterday to one second before midnight today.
                    strPropValue = DateTime.Today.AddDays(-1).ToString() + " & " + DateTime.Today.AddSeconds(-1).ToString();
                    break;
                case "Today":
                    strPropValue = DateTime.Today.ToString() + " & " + DateTime.Today.AddDays(1).AddSeconds(-1).ToString();
                    break;
                case "Last 7 days":
                    // Starts at midnight seven days before today and ends at 23:59:59 today.
                    strPropValue = DateTime.Today.AddDays(-7).ToString() + " & " + DateTime.Today.AddDays(1).AddSeconds(-1).ToString();
                    break;
                case "Last week":
                case "Last Week":
                    {
                        // After the walk back to the latest Sunday, the range is the full week
                        // before it. The end is that Sunday minus one day, plus one day, minus one
                        // second: Saturday 23:59:59.
                        var dateofSunday = DayOfWeek.Sunday;
                        var lastSunday = DateTime.Today;
                        while (lastSunday.DayOfWeek != dateofSunday)
                        {
                            lastSunday = lastSunday.AddDays(-1);
                        }

                        DateTime LWeekStart = lastSunday.AddDays(-7);
                        DateTime LWeekEnd = lastSunday.AddDays(-1).AddDays(1).AddSeconds(-1);
                        strPropValue = LWeekStart.ToString() + " & " + LWeekEnd.ToString();
                        break;
                    }
                case "This week":
                case "This Week":
                    {
                        var dateofSunday = DayOfWeek.Sunday;
                        var currsunday = DateTime.Today;
                        while (currsunday.DayOfWeek != dateofSunday)
                        {
                            currsunday = currsunday.AddDays(-1);
                        }

                        // Here the whole current week is used, from Sunday midnight to the
                        // following Saturday 23:59:59, including days still ahead.
                        DateTime LWeekStart = currsunday.AddDays(7);
                        strPropValue = currsunday.ToString() + " & " + LWeekStart.AddSeconds(-1).ToString();
                        break;
                    }
                case "This month":
                case "This Month":
                    {
                        // The end is one second before the first of next month. In a 30-day month,
                        // for example, that is the 30th at 23:59:59.
                        DateTime firstDayThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime firstDayNextMonth = firstDayThisMonth.AddMonths(1).AddSeconds(-1);
                        strPropValue = firstDayThisMonth.ToString() + " & " + firstDayNextMonth.ToString();
                        break;
                    }
                case "Last month":
                case "Last Month":
                    {
                        // Taking AddMonths(-1) from now gives the previous month's year as well,
                        // so January rolls back to December of the prior year. The end is the last
                        // second of that month.
                        DateTime firstDayLastMonth = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                        DateTime firstDayThisMonth = firstDayLastMonth.AddMonths(1).AddSeconds(-1);
                        strPropValue = firstDayLastMonth.ToString() + " & " + firstDayThisMonth.ToString();
                        break;
                    }
            }
            return strPropValue;
        }

        #endregion

        #region DistributionDateRange

        /// <summary>
        /// Builds one lstProp entry the same way as GetConversationDateRangeValue, but from the
        /// range-selection combo and the received-date pickers. It does not touch isInclInternal or
        /// exdSchedulerValue. Exceptions are swallowed without logging, and the method returns
        /// true; since Add comes last, a failure leaves lstProp empty.
        /// </summary>
        private bool GetDistributionRangeValue(string strProperty)
        {
            try
            {
                ConversationFilterValue objConversationFilterValue = new ConversationFilterValue();
                lstProp.Clear();
                if (dtPickerReceived1.Enabled == true && dtPickerReceived2.Enabled == false)
                {
                    if (cboDateRangeselection.Text == "On")
                    {
                        // The pickers' Text is parsed back into a DateTime rather than using
                        // Value, so parsing depends on the displayed format being readable in the
                        // current culture.
                        objConversationFilterValue.FieldDate = Convert.ToDateTime(dtPickerReceived1.Text).ToString("MM/dd/yyyy HH:mm:ss") + " & " + Convert.ToDateTime(dtPickerReceived1.Text).AddDays(1).AddSeconds(-1).ToString();
                    }
                    else if (cboDateRangeselection.Text == "On or before")
                    {
                        objConversationFilterValue.FieldDate = Convert.ToDateTime(dtPickerReceived1.Text).AddDays(1).AddSeconds(-1).ToString();
                    }
                    else if (cboDateRangeselection.Text == "On or after")
                    {
                        objConversationFilterValue.FieldDate = Convert.ToDateTime(dtPickerReceived1.Text).ToString("MM/dd/yyyy HH:mm:ss");
                    }
                }
                else if (dtPickerReceived1.Enabled == true && dtPickerReceived2.Enabled == true)
                {
                    // As in the conversation reader, both pickers enabled means an explicit range
                    // that ends at the last second of the second picker's day.
                    objConversationFilterValue.FieldDate = Convert.ToDateTime(dtPickerReceived1.Text).ToString("MM/dd/yyyy HH:mm:ss") + " & " + Convert.ToDateTime(dtPickerReceived2.Text).AddDays(1).AddSeconds(-1).ToString();
                }
                else
                {
                    // A named-range label that GetConversionDate1 does not match produces an empty
                    // FieldDate.
                    objConversationFilterValue.FieldDate = GetConversionDate1(cboDateRangeselection.Text);
                }
                objConversationFilterValue.FieldName = strProperty;
                objConversationFilterValue.FieldValue = cboDateRangeselection.Text;
                lstProp.Add(objConversationFilterValue);
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Resets both pickers and their labels to visible but disabled, then re-enables them
        /// according to the selected index, so no state from the previous choice survives.
        /// </summary>
        private void cboDateRangeselection_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                lblValue.Enabled = false;
                lblDateTimeTo.Enabled = false;
                dtPickerReceived1.Enabled = false;
                dtPickerReceived2.Enabled = false;

                lblValue.Visible = true;
                lblDateTimeTo.Visible = true;
                dtPickerReceived1.Visible = true;
                dtPickerReceived2.Visible = true;

                // Summarize-by controls are hidden, then shown again only for the three mail
                // volume nodes. A node without a parent throws and is logged below.
                if (treeScheduleReports.SelectedNode != null)
                {
                    chksummarizeby.Visible = false;
                    cbosummarize.Visible = false;
                    if (treeScheduleReports.SelectedNode.Parent.Name == "lstMailVolumeReport")
                    {
                        if (this.treeScheduleReports.SelectedNode.Name == "mailinbound" ||
                            this.treeScheduleReports.SelectedNode.Name == "mailoutbound" ||
                            this.treeScheduleReports.SelectedNode.Name == "mailinoutbound")
                        {
                            chksummarizeby.Visible = true;
                            cbosummarize.Visible = true;
                        }
                    }
                }
                // If there is no selected item, for example when the index becomes -1, this throws
                // and is logged, so the rest of the handler does not run.
                string strDateRange = cboDateRangeselection.SelectedItem.ToString();
                // Only the last key/value pair survives the loop: the key parses as the start and
                // the first array element as the end, both in the current culture. An empty
                // dictionary leaves both values at the current moment.
                Dictionary<string, string[]> dicPreliminary = Mail_Analytics.AnalyticsDataCollection.GetRequiredDate(strDateRange);
                DateTime minValue = DateTime.Now;
                DateTime maxValue = DateTime.Now;
                if (dicPreliminary.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> kvp in dicPreliminary)
                    {
                        minValue = Convert.ToDateTime(kvp.Key, System.Globalization.CultureInfo.CurrentCulture);
                        maxValue = Convert.ToDateTime(kvp.Value[0], System.Globalization.CultureInfo.CurrentCulture);
                    }
                }
                // Round-tripping through ToShortDateString drops the time of day, so each picker
                // is set to midnight of its date.
                dtPickerReceived1.Value = DateTime.Parse(minValue.ToShortDateString());
                dtPickerReceived2.Value = DateTime.Parse(maxValue.ToShortDateString());
                lblValue.Text = "From";
                // The summarize list is cleared, so it holds only what the matching case adds, and
                // stays empty for indices not listed.
                cbosummarize.Items.Clear();

                // The switch uses the index rather than the text, so this mapping depends on the
                // order of the combo items. Indices 0 to 6 leave both pickers disabled and just
                // show the computed range. 7, 8 and 9 enable the first picker with the label
                // "Value", and 10 enables both.
                switch (cboDateRangeselection.SelectedIndex)
                {
                    case 0:
                        AddSummarizedByValue(2);
                        break;
                    case 1:
                    case 2:
                        AddSummarizedByValue(1);
                        break;
                    case 3:
                    case 4:
                        AddSummarizedByValue(2);
                        break;
                    case 5:
                    case 6:
                        AddSummarizedByValue(3);
                        break;
                    case 7:
                        {
                            lblValue.Enabled = true;
                            lblDateTimeTo.Enabled = false;
                            dtPickerReceived1.Enabled = true;
                            dtPickerReceived2.Enabled = false;
                            lblValue.Text = "Value";
                            AddSummarizedByValue(1);
                            break;
                        }
                    case 8:
                    case 9:
                        {
                            lblValue.Enabled = true;
                            lblDateTimeTo.Enabled = false;
                            dtPickerReceived1.Enabled = true;
                            dtPickerReceived2.Enabled = false;
                            lblValue.Text = "Value";
                            AddSummarizedByValue(3);
                            break;
                        }
                    case 10:
                        {
                            lblValue.Enabled = true;
                            lblDateTimeTo.Enabled = true;
                            dtPickerReceived1.Enabled = true;
                            dtPickerReceived2.Enabled = true;
                            AddSummarizedByValue(3);
                            break;
                        }
                }
            }
            catch (Exception ee)
            {
                // Any failure in the handler is logged, leaving the controls in whatever state
                // they had reached.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cboDateRangeSelection_SelectedIndexChanged", ee.Message);
            }
        }
        #endregion
    }
}
