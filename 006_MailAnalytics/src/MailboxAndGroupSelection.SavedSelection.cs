/*
 * Restores a previously saved mailbox selection and its filter settings into this dialog's
 * controls. LoadExistingRecipients rebuilds the selected-users list view, marks each entry whose
 * email address appears in UserSelectionColl, and refills TrafficUserCollection with those
 * entries. It then updates the count label, ticks folder checkboxes whose Tag is listed in
 * lstSelectedMailbox, and hands the saved date, time and keyword strings to the two helper
 * methods. All results go straight into fields and controls, and exceptions are either logged or
 * swallowed, so a failure part-way leaves earlier steps applied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MailSuite.Support;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Collections.ObjectModel;
using Pelvera.Office.Application.Exchange.ExchangeHelper;
using Pelvera.Office.Application.Logging;
using System.Windows.Threading;
using ListviewCol = IxneVio.ListviewCol;


namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : Window
    {
        private void LoadExistingRecipients()
        {
            try
            {
                List<ListviewCol> LVC = new List<ListviewCol>();
                // The collection is replaced on every call, so reloading the selection does not
                // keep entries from a previous load.
                TrafficUserCollection = new Collection<MailSuite.Support.Valuestore.TrafficLogUserSelection>();
                // When UserSelectionColl is null the list view keeps its current items, LVC stays
                // empty and the label reports 0 selected.
                if (UserSelectionColl != null)
                {
                    // The current items are copied into a list first, so the loop reads a fixed
                    // set while ItemsSource is reassigned after it.
                    foreach (var item in lvwSelectedUsers.Items.Cast<ListviewCol>().ToList())
                    {
                        var itemchecked = (ListviewCol)item;
                        // Each row is rebuilt as a new object with Tag set to the email address;
                        // MBItem is decided just below.
                        var MBoxObj = new ListviewCol
                        {
                            Tag = itemchecked.MBEmailAddress,
                            MBName = itemchecked.MBName,
                            MBEmailAddress = itemchecked.MBEmailAddress,
                            MBDistingName = itemchecked.MBDistingName,
                            MBAlias = itemchecked.MBAlias,
                            MBIdentity = itemchecked.MBIdentity,
                            MBType = itemchecked.MBType,
                            MBColor = ("No")
                        };
                        // An item matches when the fourth element of any value array equals its
                        // email address exactly (case-sensitive); a value array with fewer than
                        // four elements throws and ends the whole load in the catch.
                        if (UserSelectionColl.Cast<KeyValuePair<string, string[]>>().ToList().Where(es => es.Value[3] == itemchecked.MBEmailAddress).ToList().Count > 0)
                        {
                            var MAnalytics = new MailSuite.Support.Valuestore.TrafficLogUserSelection
                            {
                                EmailAddress = itemchecked.MBEmailAddress,
                                Username = itemchecked.MBName,
                                ObjectType = UserObjectType
                            };
                            TrafficUserCollection.Add(MAnalytics);
                            MBoxObj.MBItem = true;
                        }
                        else { MBoxObj.MBItem = false; }
                        LVC.Add(MBoxObj);
                    }
                    // Rows are shown sorted by MBName, so the list order can differ from the order
                    // before the load.
                    lvwSelectedUsers.ItemsSource = LVC.OrderBy(dateandtime => dateandtime.MBName);
                }

                chkUseSameMailbox.IsChecked = MailSuite.Support.Valuestore.UseSameMailbox;

                // Example: with 10 rows of which 3 matched, the label reads "3 selected of 10.".
                var K = LVC.Cast<ListviewCol>().Where(x => x.MBItem == true);
                int mailboxCount = 0;
                mailboxCount = K.ToList().Count;
                lblSelectionCount.Visibility = Visibility.Visible;
                lblSelectionCount.Content = string.Format("{0} selected of {1}.", mailboxCount, lvwSelectedUsers.Items.Count);

                // A null Tag on either checkbox throws here; the checkboxes are only ever set to
                // true, never cleared.
                if (lstSelectedMailbox.Count > 0)
                {
                    if (lstSelectedMailbox.Contains(chkAdditionalFolder.Tag.ToString()))
                    {
                        chkAdditionalFolder.IsChecked = true;
                    }
                    if (lstSelectedMailbox.Contains(chkArchiveFolder.Tag.ToString()))
                    {
                        chkArchiveFolder.IsChecked = true;
                    }
                }
                LoadSelectedFilterCriteria(strSelectedDateRange, strSelectedDateValue, strSelectedTimeValue);
                LoadSelectedSearchFilterCriteria(lstSelectedSubject, cmbSubject, txtSubject);
                LoadSelectedSearchFilterCriteria(lstSelectedBody, cmbBodyKeyword, txtBodyKeyword);
            }
            catch (Exception ex)
            {
                // Only the message is logged, and controls already set before the exception keep
                // their new values.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadExistingRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Indexes assume the fixed order of items in the date range and time grouping combo boxes.
        /// An unknown range leaves cmbDateRange unchanged. Parse failures, including fewer than two parts for
        /// "between", are swallowed silently, keeping whatever was set before the failure.
        /// </summary>
        private void LoadSelectedFilterCriteria(string strRange, string strValue, string strTime)
        {
            try
            {
                // Lower-casing makes the match case-insensitive; a null strRange throws and the
                // catch below ignores it.
                switch (strRange.ToLower())
                {
                    default:
                        break;
                    case ("last 7 days"):
                    case ("in the last 7 days"):
                        cmbDateRange.SelectedIndex = 0;
                        break;
                    case ("today"):
                        cmbDateRange.SelectedIndex = 1;
                        break;
                    case ("yesterday"):
                        cmbDateRange.SelectedIndex = 2;
                        break;
                    case ("last week"):
                        cmbDateRange.SelectedIndex = 3;
                        break;
                    case ("this week"):
                        cmbDateRange.SelectedIndex = 4;
                        break;
                    case ("last month"):
                        cmbDateRange.SelectedIndex = 5;
                        break;
                    case ("this month"):
                        cmbDateRange.SelectedIndex = 6;
                        break;
                    case ("on"):
                        cmbDateRange.SelectedIndex = 7;
                        // DateTime.Parse uses the current culture, so the saved text must be in a
                        // format that culture accepts.
                        dpFromDate.SelectedDate = DateTime.Parse(strValue);
                        break;
                    case ("on or after"):
                        cmbDateRange.SelectedIndex = 8;
                        dpFromDate.SelectedDate = DateTime.Parse(strValue);
                        break;
                    case ("on or before"):
                        cmbDateRange.SelectedIndex = 9;
                        dpFromDate.SelectedDate = DateTime.Parse(strValue);
                        break;
                    case ("between"):
                        cmbDateRange.SelectedIndex = 10;

                        // Example: "X to Y" splits into "X " and " Y", and Parse tolerates the
                        // surrounding spaces; the split applies to every occurrence of "to" in the
                        // text.
                        string[] splitDate = strValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        dpFromDate.SelectedDate = DateTime.Parse(splitDate[0]);
                        dpToDate.SelectedDate = DateTime.Parse(splitDate[1]);
                        break;
                }

                // A null or empty time value leaves the summarise checkbox and grouping combo box
                // exactly as they were.
                if (!string.IsNullOrEmpty(strTime))
                {
                    chkSummarize.IsChecked = true;
                    cmbTimeGrouping.IsEnabled = true;
                    switch (strTime.ToLower())
                    {
                        // Any text not recognised below turns summarising off and resets the
                        // grouping to its first item.
                        default:
                            chkSummarize.IsChecked = false;
                            cmbTimeGrouping.IsEnabled = false;
                            cmbTimeGrouping.SelectedIndex = 0;
                            break;
                        case ("hour of day"):
                            cmbTimeGrouping.SelectedIndex = 0;
                            break;
                        case ("day of week"):
                            cmbTimeGrouping.SelectedIndex = 1;
                            break;
                        case ("day"):
                            cmbTimeGrouping.SelectedIndex = 2;
                            break;
                        case ("week"):
                            cmbTimeGrouping.SelectedIndex = 3;
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Entries are applied in order, so with several non-empty entries the last one decides
        /// both controls; an entry without ':' throws at spl[1], is logged, and later entries are
        /// skipped.
        /// </summary>
        private void LoadSelectedSearchFilterCriteria(List<string> lstSearchFilterCriteria, ComboBox comboBox, TextBox textBox)
        {
            try
            {
                foreach (string item in lstSearchFilterCriteria)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        // Only the first two parts are used, so "any of these words: a:b" loads
                        // the value "a" and drops the rest.
                        string[] spl = item.Split(':');
                        string strCondition = spl[0].Trim().ToLower();
                        string strValue = spl[1].Trim().ToLower();
                        switch (strCondition.ToLower())
                        {
                            case ("all of these words"):
                                comboBox.SelectedIndex = 0;
                                break;
                            case ("any of these words"):
                                comboBox.SelectedIndex = 1;
                                break;
                            case ("the exact phrase"):
                                comboBox.SelectedIndex = 2;
                                break;
                            case ("none of these words"):
                                comboBox.SelectedIndex = 3;
                                break;
                            default:
                                // An unknown condition selects index 0, the same as "all of these
                                // words".
                                comboBox.SelectedIndex = 0;
                                break;
                        }
                        // The value was lower-cased above, so the text box shows the saved
                        // keywords without their original casing.
                        textBox.Text = strValue;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedSearchFilterCriteria()", ex.Message);
            }
        }
    }
}
