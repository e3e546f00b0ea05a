/*
 * Drives the report filter pane of the main window: it shows or hides option panels for the
 * selected report, sets date pickers and the calendar for the chosen date range, and enables
 * search and attachment value fields to match the chosen condition. It also keeps the badge and
 * option checkboxes in step with their select-all boxes. Attachment and recipient filters are
 * added to list boxes and to static lists on ReportDisplay. The shared lstSelectedAttchFiles list
 * of tag strings stops duplicates from being added and is cleared of entries on delete. Recipients
 * come from a list of mailbox users, which is filled once by a remote PowerShell call and then
 * reused.
 */
using MailExport;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
using Window = System.Windows.Window;

namespace Mail_Analytics
{
    public partial class MainWindow : Window
    {
        #region Admin Console and FilterPane events

        /// <summary>
        /// Report Control events on Load Content based on Date Selection Control event
        /// </summary>
        ///
        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			
			try
            {
                // The three sub-panels start hidden, so only the cases below decide which show
                // again; every case handled shows spDateSelection again, while an index outside
                // 0–10 leaves it hidden.
                spDateSelection.Visibility = Visibility.Hidden;
                spTimeOptions.Visibility = Visibility.Hidden;
                spIntervalOptions.Visibility = Visibility.Hidden;
                cmbDateRange.SelectedItem = cmbDateRange.Items[cmbDateRange.SelectedIndex];

                DateTime dttoDate = DateTime.Today;
                // Moves back to the first day of the current month: on day 17, AddDays(1 - 17) =
                // AddDays(-16) gives day 1 at midnight.
                DateTime dtmonth = dttoDate.AddDays((1 - dttoDate.Day));
                // Last second of the current month: day 1 plus one month minus one second, so for
                // a 30-day month this is day 30 at 23:59:59; only the "Last Months" case uses it.
                DateTime dtVal = dtmonth.AddMonths(1).AddSeconds(-1);

                // The mail flow options show only for these four report ids; for all other reports
                // the panel is hidden each time the range changes.
                if (strReportId == "mailinbound" || strReportId == "mailoutbound" || strReportId == "mailinoutbound" || strReportId == "Mails_ON_Nw_Hours")
                {
					spMailFlowOptions.Visibility = Visibility.Visible;
				}

                else
				{
					spMailFlowOptions.Visibility = Visibility.Hidden;
				}

				// The range text shown in the combo box is the lookup key; the returned dictionary
				// maps a start date string to an array whose first element is the end date string.
				Dictionary<string, string[]> dateRange = AnalyticsDataCollection.GetRequiredDate(((ComboBoxItem)cmbDateRange.SelectedItem).Content.ToString());
                DateTime from = DateTime.Now;
                DateTime to = DateTime.Now;
                // If the dictionary is empty, from and to both stay at DateTime.Now; if it has
                // several entries, the loop leaves the last one in place.
                if (dateRange.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> getData in dateRange)
                    {
                        // The strings are parsed with the current culture, so they must be in the
                        // same short format the user's culture uses.
                        from = Convert.ToDateTime(getData.Key, CultureInfo.CurrentCulture);
                        to = Convert.ToDateTime(getData.Value[0], CultureInfo.CurrentCulture);
                    }
                }
                // Earlier filter items and the From/To controls are reset before each case, so a
                // case that hides the To picker does not carry over into the next selection.
                lstFilterItems.Items.Clear(); 
				lblFrom.Visibility = Visibility.Visible;
                lblTo.Visibility = Visibility.Visible;
                dtpFrom.Visibility = Visibility.Visible;
                dtpTo.Visibility = Visibility.Visible;
                lblFrom.Text = "From:";
                // Formatting to a short date and parsing it back drops the time of day, so the
                // pickers hold midnight values.
                dtpFrom.SelectedDate = DateTime.Parse(from.ToShortDateString());
                dtpTo.SelectedDate = DateTime.Parse(to.ToShortDateString());
                // The visible range text is stored for use elsewhere, after the pickers have been
                // set.
                Valuestore.SelectedComboBoxTimeRange = cmbDateRange.Text;
                // Holiday checkboxes are enabled here first; only the Yesterday, Last Week and
                // index 7 cases disable them again.
                HolidaysCheckboxEnable();

                switch (cmbDateRange.SelectedIndex)
                {
                    // The pickers only show the computed range; choosing specific dates is limited
                    // to the calendar, whose visible span is fixed to from..to.
                    case 0://Today
                        spDateSelection.Visibility = Visibility.Visible;
                        dtpFrom.IsEnabled = false;
                        dtpTo.IsEnabled = false;
                        AddSummarizedbyValue(2);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.IsEnabled = true;
                        calSpecificDate.SelectedDate = null;
						calSpecificDate.DisplayDateStart = new DateTime(from.Year, from.Month, from.Day);
						calSpecificDate.DisplayDateEnd = new DateTime(to.Year, to.Month, to.Day);
						break;

                    // The calendar is disabled for Yesterday, and unlike the other cases its
                    // selected date and display span are left as they were.
                    case 1://Yesterday
                        spDateSelection.Visibility = Visibility.Visible;
                        dtpFrom.IsEnabled = false;
                        dtpTo.IsEnabled = false;
                        AddSummarizedbyValue(1);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.IsEnabled = false;
                        HolidaysCheckBoxDisable();
						break;

                    // The calendar span is set to the week, but the calendar is disabled, so dates
                    // cannot be picked from it.
                    case 2://Last Week
                        spDateSelection.Visibility = Visibility.Visible;
                        dtpFrom.IsEnabled = false;
                        dtpTo.IsEnabled = false;
                        AddSummarizedbyValue(1);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.IsEnabled = false;
                        calSpecificDate.SelectedDate = null;
						calSpecificDate.DisplayDateStart = new DateTime(from.Year, from.Month, from.Day);
						calSpecificDate.DisplayDateEnd = new DateTime(to.Year, to.Month, to.Day);
						HolidaysCheckBoxDisable();
						break;

                    case 3://Last 7 days
                        spDateSelection.Visibility = Visibility.Visible;
                        dtpFrom.IsEnabled = false;
                        dtpTo.IsEnabled = false;
                        AddSummarizedbyValue(2);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.IsEnabled = true;
                        calSpecificDate.SelectedDate = null;
						calSpecificDate.DisplayDateStart = new DateTime(from.Year, from.Month, from.Day);
						calSpecificDate.DisplayDateEnd = new DateTime(to.Year, to.Month, to.Day);
						break;

                    case 4://Last 30 days
                        spDateSelection.Visibility = Visibility.Visible;
                        dtpFrom.IsEnabled = false;
                        dtpTo.IsEnabled = false;
                        AddSummarizedbyValue(2);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.IsEnabled = true;
                        calSpecificDate.SelectedDate = null;
						calSpecificDate.DisplayDateStart = new DateTime(from.Year, from.Month, from.Day);
						calSpecificDate.DisplayDateEnd = new DateTime(to.Year, to.Month, to.Day);
						break;

                    case 5://This Month
                        spDateSelection.Visibility = Visibility.Visible;
                        dtpFrom.IsEnabled = false;
                        dtpTo.IsEnabled = false;
                        AddSummarizedbyValue(3);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.SelectedDate = null;
						calSpecificDate.IsEnabled = true;
						calSpecificDate.DisplayDateStart = new DateTime(from.Year, from.Month, from.Day);
						calSpecificDate.DisplayDateEnd = new DateTime(to.Year, to.Month, to.Day);
						break;

                    // Unlike This Month, the calendar end is the last day of the current month
                    // (dtVal), not the range end returned for the selection.
                    case 6://Last Months
                        spDateSelection.Visibility = Visibility.Visible;
                        dtpFrom.IsEnabled = false;
                        dtpTo.IsEnabled = false;
                        AddSummarizedbyValue(3);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.SelectedDate = null;
						calSpecificDate.IsEnabled = true;
						calSpecificDate.DisplayDateStart = new DateTime(from.Year, from.Month, from.Day);
						calSpecificDate.DisplayDateEnd = new DateTime(dtVal.Year, dtVal.Month, dtVal.Day);
						break;

                    // Indices 7 to 9 turn the From picker into a single editable "Value:" field
                    // and hide the To picker and label; these cases set no calendar span.
                    case 7:
                        spDateSelection.Visibility = Visibility.Visible;
                        lblFrom.Text = "Value:";
                        dtpFrom.IsEnabled = true;
                        dtpTo.IsEnabled = false;
                        dtpTo.Visibility = Visibility.Hidden;
                        lblTo.Visibility = Visibility.Hidden;
                        AddSummarizedbyValue(1);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.SelectedDate = null;
						// In index 7 the calendar is disabled and holidays are turned off, while
						// indices 8 and 9 keep the calendar on.
						calSpecificDate.IsEnabled = false;
						HolidaysCheckBoxDisable();
						break;

                    case 8:
						spDateSelection.Visibility = Visibility.Visible;
						lblFrom.Text = "Value:";
						dtpFrom.IsEnabled = true;
						dtpTo.IsEnabled = false;
						dtpTo.Visibility = Visibility.Hidden;
						lblTo.Visibility = Visibility.Hidden;
						AddSummarizedbyValue(3);
						lstSelectedDates.Items.Clear();
						calSpecificDate.SelectedDate = null;
                        calSpecificDate.IsEnabled = true;
						break;

                    case 9:
                        spDateSelection.Visibility = Visibility.Visible;
                        lblFrom.Text = "Value:";
                        dtpFrom.IsEnabled = true;
                        dtpTo.IsEnabled = false;
                        dtpTo.Visibility = Visibility.Hidden;
                        lblTo.Visibility = Visibility.Hidden;
                        AddSummarizedbyValue(3);
                        lstSelectedDates.Items.Clear();
                        calSpecificDate.SelectedDate = null;
						calSpecificDate.IsEnabled = true;
						break;

                    // Custom Range is the only case where both pickers can be edited; the calendar
                    // span is left as it was.
                    case 10://Custom Range
                        spDateSelection.Visibility = Visibility.Visible;
                        dtpFrom.IsEnabled = true;
                        dtpTo.IsEnabled = true;
                        AddSummarizedbyValue(3);
                        calSpecificDate.IsEnabled = true;
                        calSpecificDate.SelectedDate = null;
						lstSelectedDates.Items.Clear();
						break;
				}
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed parse leaves the pane partly updated with no
                // message to the user.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SeletionChanged", ex.Message);
            }
		}

        /// <summary>
        /// Load Control based on Report
        /// </summary>
        public void LoadReportUIContent()
        {
			try
            {
                // Every option panel is hidden first, so panels from a report shown earlier do not
                // stay visible when the report changes.
                spFilterPane.Visibility = Visibility.Visible;
                spFolderOptions.Visibility = Visibility.Hidden;
                spDateRangeOptions.Visibility = Visibility.Hidden;
                spSenderOptions.Visibility = Visibility.Hidden;
                spConversationOptions.Visibility = Visibility.Hidden;
                spRecipientOptions.Visibility = Visibility.Hidden;
                spMailFlowOptions.Visibility = Visibility.Hidden;
                tabFilterSelection.Visibility = Visibility.Hidden;
                spAttachmentOptions.Visibility = Visibility.Hidden;
                spTrendOptions.Visibility = Visibility.Hidden;
                spNonWorkingHoursOptions.Visibility = Visibility.Hidden;

                // For the three mail flow reports the filter item list is disabled; no branch in
                // this method turns it back on.
                if (strReportId == "mailinbound" || strReportId == "mailoutbound" || strReportId == "mailinoutbound")
				{
					spDateRangeOptions.Visibility = Visibility.Visible;
					lstFilterItems.IsEnabled = false;
				}

				else if (strReportId == "Mails_ON_Nw_Hours")
				{
					spDateRangeOptions.Visibility = Visibility.Visible;
					spNonWorkingHoursOptions.Visibility = Visibility.Visible;
					// For this report the option panel is shown with its ninth checkbox hidden.
					chkOption9.Visibility = Visibility.Hidden;
					lstFilterItems.IsEnabled = false;
				}

				else if (strReportId == "MA1" || strReportId == "MAS1" || strReportId == "MAA2")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spSenderOptions.Visibility = Visibility.Visible;
				}

				else if (strReportId == "MA3")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spConversationOptions.Visibility = Visibility.Visible;
				}

				else if (strReportId == "MA2")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spRecipientOptions.Visibility = Visibility.Visible;
				}

				else if (strReportId == "MA7")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spMailFlowOptions.Visibility = Visibility.Visible;
					lstFilterItems.IsEnabled = false;
				}

				else if (strReportId == "MA4")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spTrendOptions.Visibility = Visibility.Visible;
				}

				else if (strReportId == "MA5" || strReportId == "MA6")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
				}

				else if (strReportId == "MA15")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spAttachmentOptions.Visibility = Visibility.Visible;
				}

				else if (strReportId == "MAA1")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
				}

				else if (strReportId == "MAA3")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spAttachmentOptions.Visibility = Visibility.Visible;
					// Only the MAA3, MAA4 and MAA5 branches set the three attachment sub-filters,
					// each showing one of them; other reports leave the sub-filters as the last of
					// these set them.
					spAttachmentFilter1.Visibility = Visibility.Hidden;
					spAttachmentFilter2.Visibility = Visibility.Hidden;
					spAttachmentFilter3.Visibility = Visibility.Visible;
				}

				else if (strReportId == "MAA4")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spAttachmentOptions.Visibility = Visibility.Visible;
					spAttachmentFilter1.Visibility = Visibility.Hidden;
					spAttachmentFilter2.Visibility = Visibility.Visible;
					spAttachmentFilter3.Visibility = Visibility.Hidden;
				}

				else if (strReportId == "MAA5")
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spAttachmentOptions.Visibility = Visibility.Visible;
					spAttachmentFilter1.Visibility = Visibility.Visible;
					spAttachmentFilter2.Visibility = Visibility.Hidden;
					spAttachmentFilter3.Visibility = Visibility.Hidden;
				}
				else
				{
					spFolderOptions.Visibility = Visibility.Visible;
					spDateRangeOptions.Visibility = Visibility.Visible;
					spMailFlowOptions.Visibility = Visibility.Visible;
				}
				spFolderOptions.Visibility = Visibility.Hidden;
			}
			catch (Exception ex)
            {
                // Failures are logged under this method name and the panels stay in whatever state
                // they had reached.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadReportUIContent()", ex.Message);
            }
		}
        #endregion Admin Console and FilterPane events

        #region Tab Change events

        /// <summary>
        /// Before load of Content capture Root for reset
        /// </summary>
        ///
        private void RootFolders_Loaded(object sender, RoutedEventArgs e)
        {
			// Records that the root folders control has finished loading; nothing else happens
			// here.
			blnRootFolders = true;
		}

        private void chkSelectAllOptions_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets all ten option checkboxes; options hidden by LoadReportUIContent, such as
                // chkOption9, are checked as well.
                chkOption1.IsChecked = true;
                chkOption2.IsChecked = true;
                chkOption3.IsChecked = true;
                chkOption4.IsChecked = true;
                chkOption5.IsChecked = true;
                chkOption6.IsChecked = true;
                chkOption7.IsChecked = true;
                chkOption8.IsChecked = true;
                chkOption9.IsChecked = true;
                chkOption10.IsChecked = true;
            }
            catch
            {
            }
		}

		private void chkSelectAllOptions_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears all ten option checkboxes, the exact reverse of the checked handler.
                chkOption1.IsChecked = false;
                chkOption2.IsChecked = false;
                chkOption3.IsChecked = false;
                chkOption4.IsChecked = false;
                chkOption5.IsChecked = false;
                chkOption6.IsChecked = false;
                chkOption7.IsChecked = false;
                chkOption8.IsChecked = false;
                chkOption9.IsChecked = false;
                chkOption10.IsChecked = false;
            }
            catch
            {
            }
		}

		private void chkOption_Checked(object sender, RoutedEventArgs e)
        {
		}
        #endregion

        private void FilterOption_Click(object sender, RoutedEventArgs e)
        {
		}

        private void cmbSearchType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both search fields are emptied on every change, so a value typed for one search
                // type never carries over to another.
                txtSearchValue1.Clear();
                txtSearchValue2.Clear();

				// Only the Group type (index 1) takes a second value; the other listed types
				// enable just the first field and its label.
				switch (cmbSearchType.SelectedIndex)
                {
                    case 0://Single
                        txtSearchValue1.IsEnabled = true;
                        txtSearchValue2.IsEnabled = false;
                        lblSearchValue1.IsEnabled = true;
                        lblSearchValue2.IsEnabled = false;
                        break;

                    case 1://Group
                        txtSearchValue1.IsEnabled = true;
                        txtSearchValue2.IsEnabled = true;
                        lblSearchValue1.IsEnabled = true;
                        lblSearchValue2.IsEnabled = true;
                        break;

                    case 2://Distribution
                        txtSearchValue1.IsEnabled = true;
                        txtSearchValue2.IsEnabled = false;
                        lblSearchValue1.IsEnabled = true;
                        lblSearchValue2.IsEnabled = false;
                        break;

                    case 3://Subject
                        txtSearchValue1.IsEnabled = true;
                        txtSearchValue2.IsEnabled = false;
                        lblSearchValue1.IsEnabled = true;
                        lblSearchValue2.IsEnabled = false;
                        break;

                    case 4://Subject KeyWord
                        txtSearchValue1.IsEnabled = true;
                        txtSearchValue2.IsEnabled = false;
                        lblSearchValue1.IsEnabled = true;
                        lblSearchValue2.IsEnabled = false;
                        break;

                    case 5://All Attachment
                        txtSearchValue1.IsEnabled = true;
                        txtSearchValue2.IsEnabled = false;
                        lblSearchValue1.IsEnabled = true;
                        lblSearchValue2.IsEnabled = false;
                        break;
                }
            }
            catch (Exception)
            {
            }
		}

        private void tabFilterSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			try
            {
                // TabDateRange and TabFolder always change together, so exactly one is true after
                // the first or second tab is chosen; other tab indices leave both flags and panels
                // unchanged.
                if (tabFilterSelection.SelectedIndex == 0)
                {
                    spFolderContent.Visibility = Visibility.Visible;
                    spDateRangeContent.Visibility = Visibility.Hidden;

                    TabDateRange = false;
                    TabFolder = true;
                }
                else if (tabFilterSelection.SelectedIndex == 1)
                {
                    spDateRangeContent.Visibility = Visibility.Visible;
                    spFolderContent.Visibility = Visibility.Hidden;

                    TabDateRange = true;
                    TabFolder = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TabControlSelection_SelectionChanged", ex.Message);
            }
		}
        #region  Attachments Tab events

        /// <summary>
        /// Attachments tab - Attachments View Events
        /// </summary>

        private void cmbAttachmentCondition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both value fields are cleared before enabling, so switching conditions never
                // keeps a value typed for another condition.
                txtAttachmentValue1.Clear();
                txtAttachmentValue2.Clear();

				switch (cmbAttachmentCondition.SelectedIndex)
                {
                    // Index 0 takes no value at all, so both fields and labels are disabled.
                    case 0://Attachment Name
                        txtAttachmentValue1.IsEnabled = false;
                        txtAttachmentValue2.IsEnabled = false;
                        lblAttachmentValue1.IsEnabled = false;
                        lblAttachmentValue2.IsEnabled = false;
                        break;

                    // These conditions take a single value; case 2 is the only one that enables
                    // the second field.
                    case 1://Equals
                    case 3://Contains
                    case 4://Begins With
                    case 5://Ends With
                    case 6://Ext
                        txtAttachmentValue1.IsEnabled = true;
                        txtAttachmentValue2.IsEnabled = false;
                        lblAttachmentValue1.IsEnabled = true;
                        lblAttachmentValue2.IsEnabled = false;
                        break;

                    case 2://Ext Wth Depth
                        txtAttachmentValue1.IsEnabled = true;
                        txtAttachmentValue2.IsEnabled = true;
                        lblAttachmentValue1.IsEnabled = true;
                        lblAttachmentValue2.IsEnabled = true;
						break;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Attachments Tab events

        #region Conversation Tab events

        private void cmbConversation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #endregion Conversation Tab events

        #region Trends Tab events

        private void cmbTrends_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }


        #endregion Trends Tab events

        #region BadgeOptions events

        private void chkBadgeAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checking the select-all box sets all five badges; their own Checked handlers
                // then run, and chkBadge_Checked sets chkBadgeAll to true, which is already its
                // value.
                chkBadge1.IsChecked = true;
                chkBadge2.IsChecked = true;
                chkBadge3.IsChecked = true;
                chkBadge4.IsChecked = true;
                chkBadge5.IsChecked = true;
            }
            catch
            {
            }
		}

		private void chkBadgeAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears all five badges; each fires chkBadge_Unchecked, which unhooks this
                // handler before touching chkBadgeAll, so the loop does not recurse.
                chkBadge1.IsChecked = false;
                chkBadge2.IsChecked = false;
                chkBadge3.IsChecked = false;
                chkBadge4.IsChecked = false;
                chkBadge5.IsChecked = false;
            }
            catch
            {
            }
        }

        private void chkBadge_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The select-all box is checked only once all five badges are checked; checking
                // any single badge otherwise leaves it alone.
                if (chkBadge1.IsChecked == true && chkBadge2.IsChecked == true && chkBadge3.IsChecked == true && chkBadge4.IsChecked == true && chkBadge5.IsChecked == true)
                {
                    chkBadgeAll.IsChecked = true;
                }
            }
            catch
            {
            }
        }

        private void chkBadge_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The handler is removed before the select-all box is cleared, because otherwise
                // chkBadgeAll_Unchecked would run and clear the other four badges; it is added
                // back right after.
                chkBadgeAll.Unchecked -= chkBadgeAll_Unchecked;
                chkBadgeAll.IsChecked = false;
                chkBadgeAll.Unchecked += chkBadgeAll_Unchecked;
            }
            catch
            {
            }
        }

		#endregion BadgeOptions events

        #region Filter condition events
        private void btnAddFile_Click(object sender, RoutedEventArgs e)
        {//Add attachment file
            try
            {
				// The static detail list on ReportDisplay is created on first use, so later
				// additions and deletes can assume it exists.
				if (Mail_Analytics.User_Control.ReportDisplay.lstAttachmentfileDetails == null)
					Mail_Analytics.User_Control.ReportDisplay.lstAttachmentfileDetails = new List<AttachmentFileName>();
				string strFileName = txtAttachmentFileName.Text.Trim();
                string strFileCondition = cmbAttachmentFileCondition.Text.Trim();
                string strAtchDeleteImage = @"..\Images\Delete.png";
                // The tag is the condition text followed directly by the file name, for example
                // "Contains" and "report" give "Containsreport"; it is the key used for duplicate
                // checks and for deletion.
                string TagValue = string.Format("{0}{1}", strFileCondition, strFileName);
                if (!string.IsNullOrEmpty(strFileCondition))
                {
                    if (!string.IsNullOrEmpty(strFileName))
                    {
						AttachmentFileName item = new AttachmentFileName { Tag = TagValue, AtchCondition = strFileCondition, AtchFileName = strFileName, AtchDeleteImage=strAtchDeleteImage };
                        // A condition and file name pair already in the tag list is skipped
                        // silently, so adding the same pair twice shows it once.
                        if (!lstSelectedAttchFiles.Contains(TagValue))
						{
							lstAttachmentFiles.Items.Add(item);
							Mail_Analytics.User_Control.ReportDisplay.lstAttachmentfileDetails.Add(item);
                            lstSelectedAttchFiles.Add(TagValue);
						}
                    }
                    else
                        System.Windows.MessageBox.Show("Enter Filename to proceed", "Filename", MessageBoxButton.OK, MessageBoxImage.Information);

                    // The name box is cleared and focused whenever a condition is selected,
                    // including after the empty-name message.
                    txtAttachmentFileName.Clear();
                    txtAttachmentFileName.Focus();
                }
                else
                    System.Windows.MessageBox.Show("Select attachment condition to proceed", "condition", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddFile_Click", exception.Message);
            }
        }

        private void btnAddRecipt_Click(object sender, RoutedEventArgs e)
        {
			try
			{
                // Recipients are loaded only when the list exists and is empty; once filled, later
                // clicks reuse it without another remote call.
                if (ADUserColl != null && ADUserColl.Count == 0)
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					ADUserColl = new List<ADUserDetails>();
					System.Security.SecureString securePassword = new System.Security.SecureString();
					// The stored password is copied char by char into a SecureString, because the
					// enumeration takes the password in that form.
					foreach (char passwordChar in Valuestore.Password)
						securePassword.AppendChar(passwordChar);
					ADUserDetails userDetails = new ADUserDetails();
					// The recipient list comes from ADUserDetails.EnumerateOnlineRecipients, not
					// the method of the same name on this window.
					ADUserColl = userDetails.EnumerateOnlineRecipients(securePassword, Valuestore.UserName);
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
				RecipientFilter recipientFilter = new RecipientFilter(ADUserColl);
				// Rows are read from the static RecipientFilter.dgRowCollection only after the
				// dialog returns OK; any other result adds nothing.
				if (recipientFilter.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					foreach (RecipientFilter.RowMapping row in RecipientFilter.dgRowCollection)
					{
						try
						{
							// The tag joins field, operator and value with no separator, for
							// example "To", "Equals", "name" give "ToEqualsname".
							string TagValue = string.Format("{0}{1}{2}", row.itemFieldValue, row.itemoperatorValue, row.advValue);
							string strAtchDeleteImage = @"..\Images\Delete.png";
                            RecipientsName item = new RecipientsName
                            {
                                Tag = TagValue,
                                RecipientType = row.itemFieldValue,
                                Condition = row.itemoperatorValue,
                                RecipientName = row.advValue,
                                AtchDelImage=strAtchDeleteImage
							};
                            // Recipient tags are checked against the same list used for attachment
                            // tags, so both kinds of entries share one set of tag strings.
                            if (!lstSelectedAttchFiles.Contains(TagValue))
                            {
								lstRecipients.Items.Add(item);
								Mail_Analytics.User_Control.ReportDisplay.lstRecipientsCollDetails.Add(item);
								lstSelectedAttchFiles.Add(TagValue);
                            }		
						}
						catch (Exception ex)
						{
							// Each row has its own try block, so a row that fails is logged and
							// the remaining rows are still added.
							ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddRecipt_Click", ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddRecipt_Click", ex.Message);
			}
		}
        
        public List<ADUserDetails> EnumerateOnlineRecipients(System.Security.SecureString securePassword, string UserName)
        {
            List<ADUserDetails> recipients = new List<ADUserDetails>();
            try
            {
                // The user name and secure password become a credential for a remote runspace
                // opened over WS-Management.
                PSCredential credential = new PSCredential(UserName, securePassword);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                // The proxy comes from the Internet Explorer settings, and up to four connection
                // redirects are followed.
                connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powerShell = null;
                try
                {
                    runspace.Open();
                    powerShell = PowerShell.Create();
                    // Get-Mailbox with ResultSize unlimited returns every mailbox, not only the
                    // first page of results.
                    powerShell.AddCommand("Get-Mailbox");
                    powerShell.AddParameter("-ResultSize", "unlimited");
                    powerShell.Runspace = runspace;
                    var results = powerShell.Invoke();
                    foreach (var result in results)
                    {
                        ADUserDetails userDetails = new ADUserDetails();
                        // Each result gives DisplayName as the name and PrimarySmtpAddress as the
                        // email for one recipient entry.
                        userDetails._name = result.Properties["DisplayName"].Value.ToString();
                        userDetails._email = result.Properties["PrimarySmtpAddress"].Value.ToString();
                        recipients.Add(userDetails);
                    }
                }
                catch (Exception ex)
                {
                    // On a failure here the error is logged and the list holds only the recipients
                    // read so far, which may be none.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ActiveDirectoryDetail", "EnumerateRecipients", ex.Message);
                }
                finally
                {
                    try
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here, as is the PowerShell object.
                        if (runspace != null)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        // The PowerShell object and credential are released after the runspace,
                        // inside the same try, so an error here is logged and not rethrown.
                        powerShell.Dispose();
                        powerShell = null;
                        credential = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ActiveDirectoryDetail", "EnumerateRecipients", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ActiveDirectoryDetail", "EnumerateRecipients", ex.Message);
            }
            // The method never throws to the caller; it always returns a list, empty when the
            // connection or command failed.
            return recipients;
        }

        private void imgDeleteRecipient_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The clicked image's Tag holds the tag string of its recipient, the same string
                // built when the row was added.
                Image deleteImage = sender as Image;
                //Capture the removed item
                string selectedFile = deleteImage.Tag.ToString();
                // Matching is by exact tag string against the static recipient details list, not
                // against the list box items.
                var removedItems = from recipient in Mail_Analytics.User_Control.ReportDisplay.lstRecipientsCollDetails.Cast<RecipientsName>()
                                   where recipient.Tag == selectedFile
                                   select recipient;

                if (removedItems.ToList().Count > 0)
                {
                    //Remove items
                    foreach (RecipientsName recipient in removedItems)
                    {
                        // A matched recipient is removed from the list box, the static details
                        // list and the tag list, so the same filter can be added again later.
                        lstRecipients.Items.Remove(recipient);
						Mail_Analytics.User_Control.ReportDisplay.lstRecipientsCollDetails.Remove(recipient);
                        lstSelectedAttchFiles.Remove(recipient.Tag);
                    }
                }
            }
            catch (Exception)
            {
            }
		}

        private void imgDeleteAttachment_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag holds the condition-plus-file-name tag built in
                // btnAddFile_Click.
                Image deleteImage = sender as Image;
                //Capture the removed item
                string selectedFile = deleteImage.Tag.ToString();
                // Matches are found by exact tag in the static attachment details list on
                // ReportDisplay.
                var removedItems = from attachment in Mail_Analytics.User_Control.ReportDisplay.lstAttachmentfileDetails.Cast<AttachmentFileName>()
                                   where attachment.Tag == selectedFile
                                   select attachment;

                if (removedItems.ToList().Count > 0)
                {
                    //Remove items
                    foreach (AttachmentFileName attachment in removedItems)
                    {
                        // A matched attachment is removed from the list box, the static details
                        // list and the tag list, which lets the same condition and name be added
                        // again.
                        lstAttachmentFiles.Items.Remove(attachment);
						Mail_Analytics.User_Control.ReportDisplay.lstAttachmentfileDetails.Remove(attachment);
                        lstSelectedAttchFiles.Remove(attachment.Tag);
                    }
                }
            }
            catch (Exception)
            {
            }
		}
		#endregion
	}
}
