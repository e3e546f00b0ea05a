/*
 * Drives the optional filter pane of the mailbox and group selection window. LoadReportUIContent
 * picks which panels a report key shows, and the event handlers keep the size, attachment,
 * recipient, file-type and non-working-hours inputs consistent as the user edits them. Attachment
 * and recipient rows are added both to a list box here and to the matching collection on
 * ReportDisplay. Their Tag strings go into lstSelectedAttchFiles, which both lists share for
 * duplicate checks and which the delete handlers clean up. Non-working dates, time ranges and the
 * chosen size mode are written to Valuestore for later use. Handlers catch their own exceptions,
 * either logging the message through ErrorLog or dropping it.
 */
using MailExport;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
namespace Mail_Analytics
{
	public partial class MailboxAndGroupSelection : Window
	{
		
		/// <summary>
		/// Collapses every optional filter panel first, then shows only the panels the report key
		/// in reoprId needs. The key comparisons are case-sensitive, so an unmatched key falls
		/// through to the last else branch.
		/// </summary>
		public void LoadReportUIContent()
		{
			try
			{
				// The pane itself always becomes visible. The lines below reset each optional
				// panel to collapsed so that panels shown for a previous report key do not linger.
				spFilterPane.Visibility = Visibility.Visible;

				//Date range 
				spDateRange.Visibility = Visibility.Collapsed;

				//Internal, External, Shared, Group, Distribution List
				spMailboxType.Visibility = Visibility.Collapsed;
				spSenderOptions.Visibility = Visibility.Collapsed;
				spConversationOptions.Visibility = Visibility.Collapsed;
				spRecipientOptions.Visibility = Visibility.Collapsed;
				// tabFilterSelection is collapsed here and no branch below shows it again.
				tabFilterSelection.Visibility = Visibility.Collapsed;
				spAttachmentOptions.Visibility = Visibility.Collapsed;
				spTrendOptions.Visibility = Visibility.Collapsed;
				spNonWorkingHoursOptions.Visibility = Visibility.Collapsed;


				// Inbound and outbound mail reports show only the mailbox type panel, and cmbTimeGrouping
				// stays disabled until the schedule check box turns it on.
				if (reoprId == "mailinbound" || reoprId== "mailoutbound" || reoprId == "mailinoutbound")
				{
					spMailboxType.Visibility= Visibility.Visible;
					cmbTimeGrouping.IsEnabled = false;
				}
				else if (reoprId == "Mails_ON_Nw_Hours")
				{
					spMailboxType.Visibility = Visibility.Visible;
					spNonWorkingHoursOptions.Visibility = Visibility.Visible;
					// For the non-working-hours report the additional folder option is also
					// hidden, on top of showing the mailbox type and non-working-hours panels.
					chkAdditionalFolder.Visibility= Visibility.Collapsed;
					cmbTimeGrouping.IsEnabled = false;
                }
				else if (reoprId == "MA1" || reoprId == "MAS1" || reoprId == "MAA2")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
					spSenderOptions.Visibility = Visibility.Visible;
					
				}
				else if (reoprId == "MA3")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
					spConversationOptions.Visibility= Visibility.Visible;
				}
				else if (reoprId == "MA2")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
					spRecipientOptions.Visibility= Visibility.Visible;
				}
				else if (reoprId == "MA7")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
					cmbTimeGrouping.IsEnabled = false;
				}
				else if (reoprId == "MA4")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
					spTrendOptions.Visibility = Visibility.Visible;
				}
				else if (reoprId == "MA5" || reoprId == "MA6")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
				}
				else if (reoprId == "MA15")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility= Visibility.Visible;
					spAttachmentOptions.Visibility = Visibility.Visible;
				}
				else if (reoprId == "MAA1")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
				}
				else if (reoprId == "MAA3")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
					spAttachmentOptions.Visibility = Visibility.Visible;
					// MAA3, MAA4 and MAA5 each show exactly one of the three attachment
					// sub-filters: 3, 2 and 1 respectively. MA15 shows spAttachmentOptions without
					// touching the sub-filters, so they keep whatever visibility they last had.
					spAttachmentFilter1.Visibility= Visibility.Collapsed;
					spAttachmentFilter2.Visibility = Visibility.Collapsed;
					spAttachmentFilter3.Visibility = Visibility.Visible;
				}
				else if (reoprId == "MAA4")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
					spAttachmentOptions.Visibility = Visibility.Visible;
					spAttachmentFilter1.Visibility = Visibility.Collapsed;
					spAttachmentFilter2.Visibility = Visibility.Visible;
					spAttachmentFilter3.Visibility = Visibility.Collapsed;
				}
				else if (reoprId == "MAA5")
				{
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
					spAttachmentOptions.Visibility = Visibility.Visible;
					spAttachmentFilter1.Visibility = Visibility.Visible;
					spAttachmentFilter2.Visibility = Visibility.Collapsed;
					spAttachmentFilter3.Visibility = Visibility.Collapsed;
				}
				else
				{
					// Any key not matched above gets only the date range and mailbox type panels.
					spDateRange.Visibility = Visibility.Visible;
					spMailboxType.Visibility = Visibility.Visible;
				}
				spDateRange.Visibility = Visibility.Collapsed;

				
			}
			catch (Exception Ex)
			{
				// Only the exception message is logged, and any panels already changed before the
				// failure keep their new visibility.
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadReportUIContent()", Ex.Message);
			}
		}

		private void AllCheckboxes_Checked(object sender, RoutedEventArgs e)
		{
		}

		private void AllCheckboxesEnabled_Checked(object sender, RoutedEventArgs e)
		{
		}
		
		private void CmbCondition_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Both size boxes are cleared on every change of condition, so a value typed for
				// one condition never carries over to another.
				txtSizeFromValue.Clear();
				txtSizeToValue.Clear();
				// Index 1 is the range condition, the only one needing both a lower and an upper
				// bound. Indexes 0 and 2 to 5 take a single value, so the To box and its unit are
				// disabled. Any other index, such as -1 when nothing is selected, leaves the
				// enabled states as they were.
				switch (cmbSizeCondition.SelectedIndex)
				{
					//User entered some value for condition : greater than/ lesser than/ equal/blank
					case 0:
					case 2:
					case 3:
					case 4:
					case 5:
						txtSizeFromValue.IsEnabled = true;
						txtSizeToValue.IsEnabled = false;
						cmbSizeFromUnit.IsEnabled = true;
						cmbSizeToUnit.IsEnabled = false;
						break;
					// range was checked, so enable the txfields and combofields
					case 1:
						txtSizeFromValue.IsEnabled = true;
						txtSizeToValue.IsEnabled = true;
						cmbSizeFromUnit.IsEnabled = true;
						cmbSizeToUnit.IsEnabled = true;
						break;
				}
			}

			catch (Exception)
			{ }

		}

		private void tabControlSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// Only two tabs are handled. Index 0 shows the folder selection and index 1 shows
				// the date-range content, and TabFolder and TabDateRange are set to mirror
				// whichever is shown, with exactly one of them true. Any other index changes
				// nothing.
				if (tabFilterSelection.SelectedIndex == 0)
				{
					spFolderSelection.Visibility = Visibility.Visible;
					spDateRangeContent.Visibility = Visibility.Collapsed;
					TabDateRange = false;
					TabFolder = true;
				}
				else if (tabFilterSelection.SelectedIndex == 1)
				{
					spDateRangeContent.Visibility = Visibility.Visible;
					spFolderSelection.Visibility = Visibility.Collapsed;
					TabDateRange = true;
					TabFolder = false;
				}
			}
			catch (Exception Ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TabControlSelection_SelectionChanged", Ex.Message);
			}
			}

		private void CmbAttachmentSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				txtAttachmentSizeFromValue.Clear();
				txtAttachmentSizeToValue.Clear();
				// Unlike the mail size combo, index 0 here disables all four inputs. Index 2 is
				// the range that enables both bounds, and indexes 1 and 3 to 6 take a single From
				// value.
				switch (cmbAttachmentSizeCondition.SelectedIndex)
				{
					case 0:
						txtAttachmentSizeFromValue.IsEnabled = false;
						txtAttachmentSizeToValue.IsEnabled = false;
						cmbAttachSizeFromUnit.IsEnabled = false;
						cmbAttachmentSizeToUnit.IsEnabled = false;
						break;
					case 1:
					case 3:
					case 4:
					case 5:
					case 6:
						txtAttachmentSizeFromValue.IsEnabled = true;
						txtAttachmentSizeToValue.IsEnabled = false;
						cmbAttachSizeFromUnit.IsEnabled = true;
						cmbAttachmentSizeToUnit.IsEnabled = false;
						break;
					// range was checked, so enable the txfields and combofields
					case 2:
						txtAttachmentSizeFromValue.IsEnabled = true;
						txtAttachmentSizeToValue.IsEnabled = true;
						cmbAttachSizeFromUnit.IsEnabled = true;
						cmbAttachmentSizeToUnit.IsEnabled = true;
						break;
				}
			}

			catch (Exception)
			{ }
		}
		private void AllCheckboxUnchecked_Unchecked(object sender, RoutedEventArgs e)
		{
			try
			{
				// Checks all five file-type boxes at once. Any box that was unchecked raises its
				// own Checked event as it changes, which runs whatever handlers are wired to it.
				chkFileType1.IsChecked = true;
				chkFileType2.IsChecked = true;
				chkFileType3.IsChecked = true;
				chkFileType4.IsChecked = true;
				chkFileType5.IsChecked = true;
			}
			catch
			{ }
		}

		/// <summary>
		/// Clears all five child check boxes when the "all" box chkAllFileTypes is unchecked.
		/// </summary>
		private void AllCheckBoxes_UnCheckedAll(object sender, RoutedEventArgs e)
		{
			try
			{
				// Each child that was checked raises its own Unchecked event as it is cleared
				// here.
				chkFileType1.IsChecked = false;
				chkFileType2.IsChecked = false;
				chkFileType3.IsChecked = false;
				chkFileType4.IsChecked = false;
				chkFileType5.IsChecked = false;
			}
			catch
			{}
		}

		/// <summary>
		/// Ticks chkAllFileTypes once every child box is checked, so it follows the children.
		/// </summary>
		private void AllCheckboxes_UnChecked(object sender, RoutedEventArgs e)
		{
			try
			{
				// IsChecked is a nullable bool, so comparing with true treats both false and the
				// indeterminate null state as not checked. If any child is not checked,
				// chkAllFileTypes is left unchanged.
				if (chkFileType1.IsChecked == true
					&& chkFileType2.IsChecked == true
					&& chkFileType3.IsChecked == true
					&& chkFileType4.IsChecked == true
					&& chkFileType5.IsChecked == true)
				{
					chkAllFileTypes.IsChecked = true;
				}

			}
			catch
			{ }
		}

		/// <summary>
		/// The Unchecked handler is detached while chkAllFileTypes is cleared. Without this, clearing it
		/// would run AllCheckBoxes_UnCheckedAll and uncheck every child, including the one that
		/// raised this event.
		/// </summary>
		private void chkAllOptionUnCheck_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				chkAllFileTypes.Unchecked -= AllCheckBoxes_UnCheckedAll;
				chkAllFileTypes.IsChecked = false;
				// Reattaching right after the assignment restores the normal behaviour, in which a
				// user who clears the all box clears every child.
				chkAllFileTypes.Unchecked += AllCheckBoxes_UnCheckedAll;
			}
			catch
			{ }
		}

		private void btnAddFile_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Inputs are trimmed before use, so a name made only of spaces counts as empty.
				string Filename = txtAttachmentFileName.Text.Trim();
				string Condn = cmbAttachmentFileCondition.Text.Trim();
				string AtchDelImage = @"..\Images\Delete.png";
				// Condition and name are joined with no separator to form the row's key. For
				// example, a condition "Starts with" and a name "inv" give "Starts withinv". This
				// key is the Tag checked against lstSelectedAttchFiles and later matched by
				// DeleteImage_MouseDown.
				string FinalValue = $"{Condn}{Filename}";

				if (!string.IsNullOrEmpty(Condn))
				{
					if (!string.IsNullOrEmpty(Filename))
					{
						MailSuite.Support.AttachmentFileName itemAttachmentFileName = new MailSuite.Support.AttachmentFileName
						{
							Tag = FinalValue,
							AtchCondition = Condn,
							AtchFileName = Filename,
							AtchDeleteImage = AtchDelImage
						};
						// A key already in lstSelectedAttchFiles is skipped silently, with no
						// message. Otherwise the row goes to the list box, the ReportDisplay
						// collection and the key list together, so all three stay in step.
						if (!lstSelectedAttchFiles.Contains(FinalValue))
						{
							lstAttachmentFiles.Items.Add(itemAttachmentFileName);
							User_Control.ReportDisplay.lstAttachmentfileDetails.Add(itemAttachmentFileName);
							lstSelectedAttchFiles.Add(FinalValue); 
						}
					}
					else
					{
						MessageBox.Show("Enter Filename to proceed", "Filename", MessageBoxButton.OK, MessageBoxImage.Information);
					}
					// The name box is cleared and refocused after an added row, a skipped
					// duplicate or the empty-name message, but not when the condition is missing.
					txtAttachmentFileName.Clear(); txtAttachmentFileName.Focus();
				}
				else
				{
					MessageBox.Show("Select attachment condition to proceed", "condition", MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			catch (Exception Ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddFile_Click", Ex.Message);
			}
		}

        private void btnAddRecipt_Click(object sender, RoutedEventArgs e)
		{
			try
            {
				
				// The recipient list is fetched only when ADUserColl exists and is still empty, so
				// later clicks reuse the first result. A null collection skips the fetch and is
				// passed on as it is.
				if (ADUserColl != null && ADUserColl.Count == 0)
                {
					// The Windows Forms wait cursor is shown around the recipient enumeration and
					// set back to the default after it returns.
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					ADUserColl = new List<ADUserDetails>();
					SecureString strSecurePwd = new SecureString();
					// The stored password is copied character by character into a SecureString,
					// which EnumerateOnlineRecipients takes together with the stored user name.
					foreach (char c in Valuestore.Password)
						strSecurePwd.AppendChar(c);
					ADUserDetails objADUser = new ADUserDetails();
					ADUserColl = objADUser.EnumerateOnlineRecipients(strSecurePwd, Valuestore.UserName);
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
				
				MailExport.RecipientFilter frm = new RecipientFilter(ADUserColl);
				
				// Rows are read from RecipientFilter.dgRowCollection, a static member reached
				// through the type, and only when the dialog returns OK. Cancelling adds nothing.
				if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					foreach (var item in RecipientFilter.dgRowCollection)
					{
						// A failure on one row is logged and the loop moves on to the next row.
						try
						{
							// Field, operator and value are joined without separators into the row
							// key. That key shares lstSelectedAttchFiles with the attachment keys,
							// so a recipient key equal to an attachment key is skipped as a
							// duplicate.
							string dgRowCollection = $"{item.itemFieldValue}{item.itemoperatorValue}{item.advValue}";
							string AtchDelImage = @"..\Images\Delete.png";
							RecipientsName itemRecipientsName = new RecipientsName
							{
								Tag = dgRowCollection,
								RecipientType = item.itemFieldValue,
								Condition = item.itemoperatorValue,
								RecipientName = item.advValue,
								AtchDelImage = AtchDelImage
							}; 
							
							if (!lstSelectedAttchFiles.Contains(dgRowCollection))
							{
								lstRecipients.Items.Add(itemRecipientsName);
								User_Control.ReportDisplay.lstRecipientsCollDetails.Add(itemRecipientsName);
								lstSelectedAttchFiles.Add(dgRowCollection);
							}

						}
						catch (Exception Ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddRecipt_Click", Ex.Message); }
					}
				}
			}
			catch(Exception Ex)
            {
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddRecipt_Click", Ex.Message);
            }
		}

		private void DeleteImageReceipt_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				string FindtxtScroll_Value;

				Image img = sender as Image;
				// The key to remove is read from the clicked image's Tag.
				FindtxtScroll_Value = img.Tag.ToString();

				// Rows are matched with string Contains, so every recipient row whose key contains
				// the image's key as a substring is selected, not only the row with an equal key.
				var iItemSelectedCollection1 = (from RecipientsName iItem in User_Control.ReportDisplay.lstRecipientsCollDetails
												where iItem.Tag.Contains(FindtxtScroll_Value)
												select iItem);

				// Removal runs only when at least one row matched. Each match is taken out of the
				// list box, the ReportDisplay collection and the shared key list.
				if(iItemSelectedCollection1.ToList().Count > 0)
                {
					foreach (var item in iItemSelectedCollection1)
					{
						this.lstRecipients.Items.Remove(item);
						User_Control.ReportDisplay.lstRecipientsCollDetails.Remove(item);
						lstSelectedAttchFiles.Remove(item.Tag);
					}
				}

			}
			catch (Exception)
			{ }
		}
		

		private void DeleteImage_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				string FindtxtScroll_Value;

				Image img = sender as Image;
				FindtxtScroll_Value = img.Tag.ToString();

				// Uses the same substring matching as DeleteImageReceipt_MouseDown, applied to the
				// attachment rows.
				var iItemSelectedCollection = (from MailSuite.Support.AttachmentFileName iItem in User_Control.ReportDisplay.lstAttachmentfileDetails
											   where iItem.Tag.Contains(FindtxtScroll_Value)
											   select iItem);

				if (iItemSelectedCollection.ToList().Count > 0)
				{
					foreach (var item in iItemSelectedCollection)
					{
						this.lstAttachmentFiles.Items.Remove(item);
						User_Control.ReportDisplay.lstAttachmentfileDetails.Remove(item);
						lstSelectedAttchFiles.Remove(item.Tag);
					}
				}
			}
			catch (Exception)
			{ }
		}


        #region MA7
        /// <summary>
        /// The three radio handlers keep exactly one of the three size-mode flags true. Only the
        /// size-range mode, rbMA8, shows and enables stkpnlsize.
        /// </summary>
        private void rbMA7_Checked(object sender, RoutedEventArgs e)
        {
            blnShowWithoutSizeRange = true;
            blnShowWithSizeRange = false;
            blnShowDistributionSizeRange = false;
            // The chosen radio button's caption text is stored in Valuestore as the selected size
            // mode, so changing a caption changes the stored value.
            Valuestore.strAnalyticsVolumeDistSize = rbtnAnalyticsMailDistByWithoutRange.Content.ToString();
            stkpnlsize.IsEnabled = false;
            stkpnlsize.Visibility = Visibility.Collapsed;
        }

        private void rbMA4_Checked(object sender, RoutedEventArgs e)
        {
            blnShowWithoutSizeRange = false;
            blnShowWithSizeRange = false;
            blnShowDistributionSizeRange = true;
            Valuestore.strAnalyticsVolumeDistSize = rbtnAnalyticsSizeRange.Content.ToString();
            stkpnlsize.IsEnabled = false;
            stkpnlsize.Visibility = Visibility.Collapsed;
        }

        private void rbMA8_Checked(object sender, RoutedEventArgs e)
        {
            blnShowWithoutSizeRange = false;
            blnShowWithSizeRange = true;
            blnShowDistributionSizeRange = false;
            Valuestore.strAnalyticsVolumeDistSize = rbtnAnalyticsMailDistByRange.Content.ToString();
            stkpnlsize.IsEnabled = true;
            stkpnlsize.Visibility = Visibility.Visible;
        }
        #endregion

        #region Time grouping for scheduled reports
        /// <summary>
        /// cmbTimeGrouping can only be used while report scheduling is checked.
        /// </summary>
        private void chkbxScheduleReport_Checked(object sender, RoutedEventArgs e)
        {
            cmbTimeGrouping.IsEnabled = true;
        }

        private void chkbxScheduleReport_UnChecked(object sender, RoutedEventArgs e)
        {
            cmbTimeGrouping.IsEnabled = false;
        }
        #endregion
        #region Mails on Non-Working Hours

        /// <summary>
        /// Adds date for the non working day
        /// </summary>
        /// <param name="sender">represents object from where the event got triggered</param>
        /// <param name="e">contains data of the routed event</param>
        private void AddOtherHolidays_Click(object sender, RoutedEventArgs e)
        {
            string strProcedure = "AddOtherHolidays_Click";
            try
            {
                // SelectedDate is only checked for null. The date actually added is parsed again
                // from the picker's Text with Convert.ToDateTime, which uses the current culture.
                if (dtSelectOtherHolidays.SelectedDate is null)
                {
                    MessageBox.Show("Please select a date", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    DateTime selectedDate = Convert.ToDateTime(dtSelectOtherHolidays.Text);
                    // Duplicates are found by comparing the picker's text with the strings already
                    // in lstOtherHolidays. The list box and
                    // Valuestore.DateListMailsOnNonWorkingHours grow together, and the list box
                    // never gains the same text twice.
                    if (lstOtherHolidays.Items.Contains(dtSelectOtherHolidays.Text))
                    {
                        MessageBox.Show("Selected date already added in the list", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    else
                    {
                        Valuestore.DateListMailsOnNonWorkingHours.Add(selectedDate);
                        lstOtherHolidays.Items.Add(dtSelectOtherHolidays.Text);
                    }
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strProcedure, Ex.Message);
            }
        }



        private void BtnAddTime_click(object sender, RoutedEventArgs e)
        {
            string strProcedure = "BtnAddTime_click";
            try
            {
                DateTime FromTime = dateandtime.startpicker.Value;
                DateTime ToTime = dateandtime.endpicker.Value;
                // Only the time of day is compared, and strictly. A range whose start equals its
                // end, or one that wraps past midnight such as 22:00 to 06:00, is rejected with
                // the message at the end.
                if (FromTime.TimeOfDay < ToTime.TimeOfDay)
                {
                    string Condition = string.Empty;

                    // The range is stored as text such as "09:00 To 12:30". The loop below splits
                    // on " To " to read it back, so the format must match in both places.
                    Condition = $"{FromTime.ToString("HH:mm")}{" To "}{ToTime.ToString("HH:mm")}";
                    string AddedTime = string.Empty;
                    // At most two ranges are allowed, and the first one is added without any
                    // overlap check.
                    if (lstNonworkingTime.Items.Count >= 2)
                    {
                        MessageBox.Show("You cannot add more than 2 time range for non-working hours", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (lstNonworkingTime.Items.Count == 0)
                    {
                        lstNonworkingTime.IsEnabled = true;
                        lstNonworkingTime.Items.Add(Condition);
                        Valuestore.ListofMailsOnNonWorkingHourscollection.Add(Condition);
                        return;
                    }
                    else
                    {
                        bool IsTrue = true;
                        int invalidtimeCount = 0;
                        // Each stored range is compared with the new one, and the three tests
                        // reject a new start inside it, a new end inside it, or a new range
                        // covering it. For example, with 09:00 To 11:00 stored, 10:00 To 12:00
                        // fails the first test because 09:00 <= 10:00 and 11:00 >= 10:00, while
                        // 11:30 To 12:00 passes all three. Touching ends count as overlap because
                        // the tests use <= and >=.
                        foreach (string item in Valuestore.ListofMailsOnNonWorkingHourscollection)
                        {
                            invalidtimeCount++;

                            string[] dateTime = item.Split(new string[] { " To " }, StringSplitOptions.None);
                            DateTime selectedFromTime = Convert.ToDateTime(dateTime[0]);
                            DateTime SelectedToTime = Convert.ToDateTime(dateTime[1]);
                            if (selectedFromTime.TimeOfDay <= FromTime.TimeOfDay && SelectedToTime.TimeOfDay >= FromTime.TimeOfDay)
                            {
                                MessageBox.Show("Please select a different time range", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                                IsTrue = false;
                            }
                            else if (selectedFromTime.TimeOfDay <= ToTime.TimeOfDay && SelectedToTime.TimeOfDay >= ToTime.TimeOfDay)
                            {
                                MessageBox.Show("Please select a different time range", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                                IsTrue = false;
                            }
                            else if (FromTime.TimeOfDay <= selectedFromTime.TimeOfDay && ToTime.TimeOfDay >= SelectedToTime.TimeOfDay)
                            {
                                MessageBox.Show("Please select a different time range", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                                IsTrue = false;

                            }
                            else
                            {
                                // AddedTime is set only while checking the last stored range and
                                // only if no earlier range failed. IsTrue therefore stays true
                                // with AddedTime filled only when every stored range passed, and a
                                // message is shown for each range that fails.
                                if (invalidtimeCount == Valuestore.ListofMailsOnNonWorkingHourscollection.Count()
                                    && IsTrue)
                                {
                                    AddedTime = Condition;
                                    IsTrue = true;
                                }
                            }
                        }

                        if (IsTrue)
                        {
                            // The same text is added to the list box and to Valuestore, so the two
                            // stay matched.
                            lstNonworkingTime.Items.Add(AddedTime);
                            Valuestore.ListofMailsOnNonWorkingHourscollection.Add(AddedTime);
                            IsTrue = false;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("From Time should be smaller than To Time", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strProcedure, Ex.Message);

            }
        }
        #endregion
		 
	}
}
