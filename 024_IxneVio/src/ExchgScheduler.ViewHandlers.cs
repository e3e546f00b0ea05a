using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MailSuite.Support;
using Microsoft.VisualBasic;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// The wizard's members that its view wires: the date range, summary and holiday inputs of the analytics
    /// reports, the recipient and attachment filters, the e-mail options and the single-recipient pick.
    /// </summary>
    public partial class ExchgScheduler : System.Windows.Forms.Form
    {
        private const string TimeRangeFormat = "HH:mm";

        private bool getproxy()
        {
            return Mail_Analytics.AnalyticsDataCollection.getproxy();
        }

        /// <summary>
        /// The summarize-by choices that fit the chosen date range: one day is summarized by hour (1),
        /// a week also by day of week and day (2), longer ranges also by week (3).
        /// </summary>
        private void AddSummarizedByValue(int rangeLength)
        {
            cbosummarize.Items.Clear();
            cbosummarize.Items.Add("Hour of day");
            if (rangeLength >= 2)
            {
                cbosummarize.Items.Add("Day of week");
                cbosummarize.Items.Add("Day");
            }
            if (rangeLength >= 3)
                cbosummarize.Items.Add("Week");
            cbosummarize.SelectedIndex = 0;
        }

        /// <summary>
        /// Sets the two pickers of a date range combo: a named range fills them and leaves them off;
        /// "On", "On or after" and "On or before" take the first picker, "Between" and "Custom" both.
        /// </summary>
        private static void SetDateRangePickers(string range, DateTimePicker fromPicker, DateTimePicker toPicker)
        {
            string option = range.Trim().ToLower();
            if (option == "on" || option == "on or after" || option == "on or before")
            {
                fromPicker.Enabled = true;
                toPicker.Enabled = false;
            }
            else if (option == "between" || option == "custom")
            {
                fromPicker.Enabled = true;
                toPicker.Enabled = true;
            }
            else
            {
                fromPicker.Enabled = false;
                toPicker.Enabled = false;
                foreach (KeyValuePair<string, string[]> dates in Mail_Analytics.AnalyticsDataCollection.GetRequiredDate(range.Trim()))
                {
                    fromPicker.Value = Convert.ToDateTime(dates.Key);
                    toPicker.Value = Convert.ToDateTime(dates.Value[0]);
                }
            }
        }

        #region Non-working hours

        private void checkboxchecked()
        {
            SelectedDaysNwHrs.Clear();
            foreach (CheckBox day in new[] { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday })
            {
                if (day.Checked)
                    SelectedDaysNwHrs.Add(day.Name);
            }
        }

        /// <summary>The report counts the mails received (Inbox) or sent (Sent Items) out of hours.</summary>
        private void NwHFolders_CheckChanged()
        {
            MailsonNwHrs_Folder = NWHrsSentItems.Checked ? "sentitems" : "inbox";
            folderTypesSelected = new List<string> { MailsonNwHrs_Folder };
        }

        private void FromPickerNwhrs_Valuechanged(object sender, EventArgs e)
        {
            Fromdatetime = FromDatePicker.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");
            todatetime = ToDatePicker.Value.Date.AddDays(1).AddSeconds(-1).ToString("MM/dd/yyyy HH:mm:ss");
            calenderbool = FromDatePicker.Value.Date > ToDatePicker.Value.Date;
        }

        private void DateRangeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                customComboboxValue_Nwhrs = DateRangeCombo.Text == "On" || DateRangeCombo.Text == "Between";
                SetDateRangePickers(DateRangeCombo.Text, FromDatePicker, ToDatePicker);
                if (DateRangeCombo.Text == "On")
                    ToDatePicker.Value = FromDatePicker.Value;
                FromPickerNwhrs_Valuechanged(sender, e);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DateRangeCombo_SelectedIndexChanged", ex.Message);
            }
        }

        private void NwhrsChk_Box_CheckedChanged(object sender, EventArgs e)
        {
            NWhrsSummarizeCboBox.Enabled = NwhrsChk_Box.Checked;
            NwhrsSummarizeby = NwhrsChk_Box.Checked ? NWhrsSummarizeCboBox.Text : string.Empty;
        }

        private void NWhrsSummarizeCboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (NwhrsChk_Box.Checked)
                NwhrsSummarizeby = NWhrsSummarizeCboBox.Text;
        }

        /// <summary>Adds the working-time range of the two time pickers, e.g. "09:00-17:00".</summary>
        private void AddNwHrs_click(object sender, EventArgs e)
        {
            string range = StartTimePicker.Value.ToString(TimeRangeFormat) + "-" + EndTimePicker.Value.ToString(TimeRangeFormat);
            if (StartTimePicker.Value.TimeOfDay >= EndTimePicker.Value.TimeOfDay)
            {
                MessageBox.Show("Start time should be earlier than End time", "Working Hours", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!MailsNwHours_TimeRangeColl.Contains(range))
            {
                MailsNwHours_TimeRangeColl.Add(range);
                TimeRangeCollListBox.Items.Add(range);
            }
        }

        private void RemoveNwHrs_Click(object sender, EventArgs e)
        {
            if (TimeRangeCollListBox.SelectedItem != null)
            {
                MailsNwHours_TimeRangeColl.Remove(TimeRangeCollListBox.SelectedItem.ToString());
                TimeRangeCollListBox.Items.Remove(TimeRangeCollListBox.SelectedItem);
            }
        }

        private void AddDate_Click(object sender, EventArgs e)
        {
            DateTime holiday = OtherHolidaysPicker.SelectionStart.Date;
            if (!Valuestore.DateListMailsOnNonWorkingHours.Contains(holiday))
            {
                Valuestore.DateListMailsOnNonWorkingHours.Add(holiday);
                MailsNwHours_HolidaysDateColl.Add(holiday.ToShortDateString());
                OtherHolidaysListBox.Items.Add(holiday.ToShortDateString());
            }
        }

        private void RemoveDate_Click(object sender, EventArgs e)
        {
            if (OtherHolidaysListBox.SelectedItem != null)
            {
                string holiday = OtherHolidaysListBox.SelectedItem.ToString();
                Valuestore.DateListMailsOnNonWorkingHours.RemoveAll(d => d.ToShortDateString() == holiday);
                MailsNwHours_HolidaysDateColl.Remove(holiday);
                OtherHolidaysListBox.Items.Remove(OtherHolidaysListBox.SelectedItem);
            }
        }

        private void NwHrsPanel_Paint(object sender, PaintEventArgs e)
        {
        }

        #endregion

        #region Resource mailboxes

        private void SelectedDateType_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton option = (RadioButton)sender;
            if (option.Checked)
                selectedDatetype = option.Text;
        }

        private void ChkBoxResMBSummarize_CheckChanged(object sender, EventArgs e)
        {
            BoxResMBSummarizeCboBox.Enabled = ResSummarizeChkBx.Checked;
        }

        private void ResMBDtRangeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                SetDateRangePickers(ResourceMailboxDTRangecombo.Text, ResMBFromPicker, ResMBToPicker);
                ResMbFromdate = ResMBFromPicker.Value.Date;
                ResMbTodate = ResourceMailboxDTRangecombo.Text.Trim().ToLower() == "on" ? ResMbFromdate : ResMBToPicker.Value;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResMBDtRangeCombo_SelectedIndexChanged", ex.Message);
            }
        }

        #endregion

        #region Provisioning summary and conversations

        private void cboDaterangesummary_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool between = cboDaterangesummary.Text.Trim().ToLower() == "between";
            dtFromSummary.Enabled = between;
            dtToSummary.Enabled = between;
            lblfromsum.Enabled = between;
            lbltosum.Enabled = between;
        }

        private void dtFromSummary_ValueChanged(object sender, EventArgs e)
        {
            if (dtFromSummary.Value.Date > dtToSummary.Value.Date)
                dtToSummary.Value = dtFromSummary.Value;
        }

        private void CustomDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            string option = cbBoxCustomDate.Text.Trim().ToLower();
            StopTimeText.Enabled = option == "on" || option == "on or after" || option == "on or before" || option == "custom";
            StopTillText.Enabled = option == "custom";
        }

        /// <summary>The conversation filters (names and dates), as the conversation settings window gives them.</summary>
        private void btnAdditionalFilter_Click(object sender, EventArgs e)
        {
            try
            {
                ConversationSettings settings = new ConversationSettings();
                settings.prnlContext.AddRange(addnlgrdFltr);
                settings.allContext.AddRange(addnlFilter);
                if (settings.ShowDialog() == true)
                {
                    addnlFilter = settings.allContext.ToList();
                    addnlgrdFltr = settings.prnlContext.ToList();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAdditionalFilter_Click", ex.Message);
            }
        }

        /// <summary>The working hours, weekly days off and holidays that conversations leave out.</summary>
        private void btnExcludeTime_Click(object sender, EventArgs e)
        {
            try
            {
                DateConversation dates = new DateConversation(lstHollDays);
                if (dates.ShowDialog() == true)
                    lstHollDays = dates.lstHoliday.ToList();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnExcludeTime_Click", ex.Message);
            }
        }

        #endregion

        #region Attachments and recipients

        private void chkallfiletypes_CheckedChanged(object sender, EventArgs e)
        {
            foreach (CheckBox fileType in new[] { chkpdffiles, chkofficefiles, chkzipfiles, chkimagefiles, chkothertypes })
            {
                fileType.Enabled = !chkallfiletypes.Checked;
                if (chkallfiletypes.Checked)
                    fileType.Checked = false;
            }
        }

        private void chkpdffiles_CheckedChanged(object sender, EventArgs e)
        {
            FileTypeChecked(chkpdffiles);
        }

        private void chkofficefiles_CheckedChanged(object sender, EventArgs e)
        {
            FileTypeChecked(chkofficefiles);
        }

        private void chkzipfiles_CheckedChanged(object sender, EventArgs e)
        {
            FileTypeChecked(chkzipfiles);
        }

        private void chkimagefiles_CheckedChanged(object sender, EventArgs e)
        {
            FileTypeChecked(chkimagefiles);
        }

        private void chkothertypes_CheckedChanged(object sender, EventArgs e)
        {
            FileTypeChecked(chkothertypes);
        }

        /// <summary>A single file type chosen means not all of them.</summary>
        private void FileTypeChecked(CheckBox fileType)
        {
            if (fileType.Checked)
                chkallfiletypes.Checked = false;
        }

        private void cboattchcondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            txtattchfilename.Focus();
        }

        /// <summary>"doesn't matter" needs no size, "between" needs both.</summary>
        private void cboattchsizecondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            string condition = cboattchsizecondition.Text.Trim();
            nupattchfromsize.Enabled = condition != "doesn't matter";
            cboattchfromsize.Enabled = condition != "doesn't matter";
            nupattchtosize.Enabled = condition == "between";
            cboattchtosize.Enabled = condition == "between";
            label11.Enabled = condition == "between";
        }

        private void btnAddAttach_Click(object sender, EventArgs e)
        {
            string condition = cboattchcondition.Text.Trim();
            string fileName = txtattchfilename.Text.Trim();
            if (string.IsNullOrEmpty(fileName))
            {
                MessageBox.Show("Enter Filename to proceed", "Filename", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string key = string.Format("{0}{1}", condition, fileName);
            if (AttachmentGrid.Rows.Cast<DataGridViewRow>().All(row => row.Tag.ToString() != key))
            {
                int rowId = AttachmentGrid.Rows.Add(condition, fileName, imageList1.Images[11]);
                AttachmentGrid.Rows[rowId].Tag = key;
            }
            txtattchfilename.Clear();
            txtattchfilename.Focus();
        }

        /// <summary>The delete image of a row (its last column) removes the row.</summary>
        private void AttachmentGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == AttachmentGrid.Columns.Count - 1)
                AttachmentGrid.Rows.RemoveAt(e.RowIndex);
        }

        private void RecipientsGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == RecipientsGrid.Columns.Count - 1)
                RecipientsGrid.Rows.RemoveAt(e.RowIndex);
        }

        /// <summary>The tenant's mailboxes, read once, that recipient conditions pick from.</summary>
        private void UserDetailsList()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                adusers = new MailExport.ADUserDetails().EnumerateOnlineRecipients(Common.ToSecureString(Valuestore.Password), Valuestore.UserName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "UserDetailsList", ex.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The recipient conditions (field, condition, recipient) picked in the recipient filter, one
        /// row each; the tag joins the three as the saved task's rows do (LoadSelectedAnalyticsRecipients).
        /// </summary>
        private void btnAddRecipt_Click(object sender, EventArgs e)
        {
            try
            {
                if (adusers.Count == 0)
                    UserDetailsList();
                MailExport.RecipientFilter recipientFilter = new MailExport.RecipientFilter(adusers);
                if (recipientFilter.ShowDialog() == DialogResult.OK)
                {
                    foreach (MailExport.RecipientFilter.RowMapping row in MailExport.RecipientFilter.dgRowCollection)
                    {
                        string key = string.Format("{0}{1}{2}", row.itemFieldValue, row.itemoperatorValue, row.advValue);
                        if (RecipientsGrid.Rows.Cast<DataGridViewRow>().All(gridRow => gridRow.Tag.ToString() != key))
                        {
                            int rowId = RecipientsGrid.Rows.Add(row.itemFieldValue, row.itemoperatorValue, row.advValue, imageList1.Images[11]);
                            RecipientsGrid.Rows[rowId].Tag = key;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddRecipt_Click", ex.Message);
            }
        }

        /// <summary>Shows only the listed recipients whose name or address contains the text asked for.</summary>
        private void btnApplyFilter_Click(object sender, EventArgs e)
        {
            string filterText = Interaction.InputBox("Show the recipients whose name or address contains:", "Filter", string.Empty).Trim().ToLower();
            RecipientsListview.BeginUpdate();
            foreach (ListViewItem item in RecipientsListview.Items.Cast<ListViewItem>().ToList())
            {
                if (filterText.Length > 0 && !item.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(sub => sub.Text.ToLower().Contains(filterText)))
                    RecipientsListview.Items.Remove(item);
            }
            RecipientsListview.EndUpdate();
        }

        /// <summary>Reports of one recipient (DIG3, ConR1, ConR2) take the address of the item clicked.</summary>
        private void RecipientsListview_Click(object sender, EventArgs e)
        {
            if (RecipientsListview.SelectedItems.Count > 0)
                strView = RecipientsListview.SelectedItems[0].SubItems[1].Text.ToLower().Trim();
        }

        #endregion

        #region Response time

        private void btnResponseAdd_Click(object sender, EventArgs e)
        {
            string range = dtResponseFromPicker.Value.ToString(TimeRangeFormat) + "-" + dtResponseToPicker.Value.ToString(TimeRangeFormat);
            if (dtResponseFromPicker.Value.TimeOfDay >= dtResponseToPicker.Value.TimeOfDay)
            {
                MessageBox.Show("Start time should be earlier than End time", "Working Hours", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!lstResponseWorkingHrs.Items.Contains(range))
                lstResponseWorkingHrs.Items.Add(range);
        }

        private void btnResponseRemove_Click(object sender, EventArgs e)
        {
            if (lstResponseWorkingHrs.SelectedItem != null)
                lstResponseWorkingHrs.Items.Remove(lstResponseWorkingHrs.SelectedItem);
        }

        private void btnAddOtherResponse_Click(object sender, EventArgs e)
        {
            string holiday = dtResponseOtherHolidays.SelectionStart.ToShortDateString();
            if (!lstOtherResponse.Items.Contains(holiday))
                lstOtherResponse.Items.Add(holiday);
        }

        private void btnRemoveOtherResponse_Click(object sender, EventArgs e)
        {
            if (lstOtherResponse.SelectedItem != null)
                lstOtherResponse.Items.Remove(lstOtherResponse.SelectedItem);
        }

        private void CheckboxResponseTimeExcludeAutoReply_CheckChanged(object sender, EventArgs e)
        {
            resptimereport_autoreply = CheckboxResponseTimeExcludeAutoReply.Checked;
            AutomatedMailBtn.Enabled = resptimereport_autoreply;
        }

        /// <summary>The automated senders (addresses, comma separated) whose mails the report leaves out.</summary>
        private void AutomatedMailBtn_Click(object sender, EventArgs e)
        {
            string list = Interaction.InputBox("Automated mail addresses, separated by commas:", "Automated Mails", string.Join(",", Valuestore.TaskAutomatedMailsItems));
            Valuestore.TaskAutomatedMailsItems = list.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
        }

        private void ComboBoxResponseTimeExceedValue_SelectedIndexchanged(object sender, EventArgs e)
        {
            responseTimeExceedValueType = ComboBoxResponseTimeExceedValueLimit.Text.Trim();
        }

        private void ComboBoxResponseTimeDateRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                responseTimeDaterangeValue = ComboBoxRespTimeSummaryDateRange.Text.Trim();
                SetDateRangePickers(responseTimeDaterangeValue, DatePIckerFromRespTimeSummary, DatetimePickerResponseTimeToTime);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ComboBoxResponseTimeDateRange_SelectedIndexChanged", ex.Message);
            }
        }

        #endregion

        #region E-mail options

        /// <summary>
        /// The delivery page of a newly chosen report: e-mailing each owner is offered only where the
        /// report has owners (SetEmailOwnerInputLocation), so it starts hidden and the manual e-mail on.
        /// </summary>
        private void LoadEmailOptions()
        {
            pnlEmailreport.Visible = false;
            rbtnSendEmailtoOwner.Checked = false;
            rbtnManualEmail.Location = new System.Drawing.Point(pnlEmailreport.Left, pnlEmailreport.Top);
            pnlEmail.Top = rbtnManualEmail.Bottom + 3;
            if (!isEditMode)
                rbtnManualEmail.Checked = true;
        }

        /// <summary>Offers e-mailing each owner (mailbox, group and licence reports), above the manual e-mail.</summary>
        private void SetEmailOwnerInputLocation()
        {
            pnlEmailreport.Visible = true;
            rbtnManualEmail.Top = pnlEmailreport.Bottom + 4;
            pnlEmail.Top = rbtnManualEmail.Bottom + 3;
        }

        #endregion
    }
}
