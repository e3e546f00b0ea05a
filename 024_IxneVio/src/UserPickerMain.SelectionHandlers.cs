/*
 * Backs a WPF dialog in which the user ticks mailbox users in the list view `lvwSelectedUsers` and
 * confirms the picked set. The per-row checkbox, select-all and search handlers keep each row's
 * `MBItem` flag and the shared `UserCollection` dictionary, keyed by email address, in step, and
 * update `lblProgress`. `LoadExistingRecipients` reads rows already present in the list view and
 * pre-ticks those found in `RecipientPickerDialog.UsersFromUI` or in an earlier
 * `Valuestore.RecipientCollection`. The OK handler trims the selection to the mailbox limit,
 * builds `Recipientcollection` and publishes it through `Valuestore`. Smaller helpers turn a
 * string into a typed or quoted SQL value, test for a default proxy and react to status-updater
 * events.
 */
using Pelvera.Office.Application.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MailSuite.Support;
using System.Globalization;
using System.Data;
using System.Windows.Input;
using Pelvera.Office.Application.EncryptDecrypt;
using Pelvera.Office.Application.UI;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;

namespace IxneVio
{
    public partial class UserPickerMain : Window
    {
        #region "ConvertValuetodbtype"
        /// <summary>
        ///Convert Valuetodbtype  
        /// </summary> 
        private object ConvertValueToDbtype(string fieldValue, string dbfldType)
        {
         
            // Declared as object because the result can be a parsed CLR value, a
            // System.Data.SqlTypes null, a TimeSpan or a formatted string, depending on the branch
            // taken below.
            object sqlType;
            try
            {
                // Doubles single quotes only when the target type is "System.String". That name
                // has no case in the switch, so it falls to the default branch, which then wraps
                // the value in quotes: O'Brien becomes 'O''Brien'.
                if (fieldValue != null && dbfldType == "System.String" && fieldValue.ToString().Contains("'"))
                {
                    fieldValue = fieldValue.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            {
                // If escaping throws, the failure is logged and the unescaped value carries on
                // into the switch.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }
            // Seeds the result with the possibly escaped input. Each parse below either overwrites
            // it or throws, and on a throw this string is what gets returned.
            sqlType = fieldValue;
            try
            {
                // Matches full CLR type names as strings. Any name without a case, including
                // "System.String", uses the default branch.
                switch (dbfldType)
                {
                    case "System.Int64":
                        // A null input gives the SqlTypes null of the matching type rather than a
                        // parsed value.
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Both commas and dots are stripped before parsing, so "1,234.56"
                            // becomes "123456" and parses to 123456.
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", string.Empty);
                            }

                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", string.Empty);
                            }

                            // long.Parse uses the current culture and throws on empty or
                            // non-numeric text. The catch then returns the string stored in
                            // sqlType before the commas and dots were stripped.
                            sqlType = long.Parse(fieldValue);
                        }
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // ASCIIEncoding turns each character outside the ASCII range into '?'
                            // (0x3F) before the hex conversion.
                            sqlType = System.Text.ASCIIEncoding.ASCII.GetBytes(fieldValue);
                            // Renders the bytes as quoted hex with no separators: "AB" gives bytes
                            // 0x41 0x42, and BitConverter output "41-42" becomes '4142'.
                            sqlType = string.Format("'{0}'", BitConverter.ToString((byte[])sqlType).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // Maps yes/no and 1/0 case-insensitively onto "true"/"false", the only
                            // words bool.Parse accepts. "YES" therefore yields true, while "y"
                            // throws and is returned unchanged as a string.
                            if (fieldValue.ToLower() == "yes")
                                fieldValue = "true";
                            if (fieldValue.ToLower() == "no")
                                fieldValue = "false";
                            if (fieldValue.ToLower() == "1")
                                fieldValue = "true";
                            if (fieldValue.ToLower() == "0")
                                fieldValue = "false";
                            sqlType = bool.Parse(fieldValue);
                        }
                        break;
                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            // Parses with the invariant culture and returns an unquoted
                            // "yyyy-MM-dd HH:mm:ss" string rather than a DateTime. Unparseable
                            // text throws and falls back to the raw input.
                            sqlType = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            sqlType = string.Format("{0}", sqlType);
                        }
                        else
                        {
                            sqlType = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;
                    // Takes the same path as DateTime through Convert.ToDateTime, so the result
                    // carries no offset. Its null case also uses SqlDateTime.Null.
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            sqlType = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            sqlType = string.Format("{0}", sqlType);
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are removed here, so the decimal point survives:
                            // "1,234.50" parses to 1234.50.
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", string.Empty);

                            }
                            sqlType = decimal.Parse(fieldValue);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            // Follows the decimal rule: "2,500.75" becomes "2500.75" and parses to
                            // 2500.75 as a double.
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", string.Empty);

                            }
                            sqlType = double.Parse(fieldValue);
                        }
                        break;
                    // Follows the Int64 rule: commas and dots are both removed, so "12.0" becomes
                    // "120" and parses to 120.
                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", string.Empty);

                            }
                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", string.Empty);

                            }
                            sqlType = int.Parse(fieldValue);
                        }
                        break;
                    case "System.Single":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Parsed and then turned back into an unquoted string, so the caller
                            // gets text, not a float. There is no comma stripping, so "1,5" parses
                            // or throws according to the current culture.
                            sqlType = float.Parse(fieldValue);
                            sqlType = string.Format("{0}", sqlType);
                        }
                        break;
                    // Int16 holds -32768 to 32767. "40,000" becomes "40000", Int16.Parse throws
                    // OverflowException, and the catch returns "40,000" as a string.
                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (fieldValue.Contains(','))
                            {
                                fieldValue = fieldValue.Replace(",", string.Empty);

                            }
                            if (fieldValue.Contains('.'))
                            {
                                fieldValue = fieldValue.Replace(".", string.Empty);

                            }
                            sqlType = Int16.Parse(fieldValue);
                        }
                        break;
                    case "System.TimeSpan":
                        if (fieldValue == null)
                        {
                            // Unlike the other cases, null gives TimeSpan.Zero rather than a
                            // SqlTypes null.
                            sqlType = TimeSpan.Zero;
                        }
                        else
                        {
                            // "01:30:00" parses and is returned quoted as '01:30:00'.
                            sqlType = TimeSpan.Parse(fieldValue);
                            sqlType = string.Format("'{0}'", sqlType);
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            // byte.Parse accepts 0 to 255. "300" throws and the raw string is
                            // returned.
                            sqlType = byte.Parse(fieldValue);
                            sqlType = string.Format("'{0}'", sqlType);
                        }
                        break;
                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // The parsed Guid is formatted in its default hyphenated form and
                            // wrapped in single quotes.
                            sqlType = System.Guid.Parse(fieldValue);
                            sqlType = string.Format("'{0}'", sqlType);
                        }
                        break;
                    default:
                        // Null gives SqlString.Null. Any other text is returned wrapped in single
                        // quotes, with quotes already doubled for "System.String".
                        if (fieldValue == null)
                        {
                            sqlType = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            sqlType = fieldValue;
                            sqlType = string.Format("'{0}'", sqlType);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failed parse is only logged. The method still returns the value stored in
                // sqlType before the failing call.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", ex.Message);
            }
            return sqlType;
        } 
        #endregion "ConvertValuetodbtype"

        #region "GetProxyStatus"
        /// <summary>
        /// Get proxy status
        /// </summary> 
        private bool getproxy()
        {
            bool Status = false;
            try
            {
                // If no proxy address is set, reading AbsoluteUri throws, and the catch turns that
                // into false.
                if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != String.Empty)
                {
                    Status = true;
                }
            }
            catch (Exception)
            {
                Status = false;
            }
            return Status;
        } 
        #endregion "GetProxyStatus"

        #region "StatusUpdater"
        /// <summary>
        /// objStatusUpdater task
        /// </summary> 
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            // Enables cancel and the marquee style before any work starts, so they are set even
            // when the process name matches nothing.
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;

            try
            {
                string processName = e.ProcessName;
                // Only the process named "Last Logon" starts GenerateData. Any other name does
                // nothing.
                if (processName == "Last Logon")
                    GenerateData();
            }
            catch (Exception)
            {
                // Exceptions from GenerateData are swallowed here without being logged.
                return;
            }
        }

        /// <summary>
        /// Handles the cancel event by returning at once, with no other action.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            return;
        } 
        #endregion "StatusUpdater"

        #region "TextBlock_Cursor_Events"
        /// <summary>
        /// Text Block hand cursor
        /// </summary>
        private void TextBlock_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application until it is reset, which is why
            // MouseLeave must clear it.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Text Block normal cursor
        /// </summary>
        private void TextBlock_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Setting null removes the override, so each element's own cursor applies again.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
        #endregion "TextBlock_Cursor_Events"

        #region "GroupDropdown"
        /// <summary>
        /// Group dropdown box select changed
        /// </summary>
        private void drpGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion "GroupDropdown"

        #region "ChkBox_Checked_Unchecked"
        /// <summary>
        /// Checkbox Checked Event
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The row checkbox's Tag is bound per row. Rebuilt rows set Tag to the email address,
            // which the query below matches on.
            CheckBox chkbx = sender as CheckBox;
            string Tagval = chkbx.Tag.ToString();

            // Finds the list rows whose Tag equals the clicked checkbox's tag, one row when
            // addresses are unique.
            var query = from ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>().Where(listcol => listcol.Tag.ToString() == Tagval) select listcol;
            if (query.ToList().Count > 0)
            {
                foreach (ListviewCol changed in query.ToList())
                {
                    // Dictionary.Add throws if the address is already a key. This handler has no
                    // catch of its own.
                    UserCollection.Add(changed.MBEmailAddress, new string[] { changed.MBName, changed.MBDistingName, changed.MBAlias, changed.MBIdentity });
                }
            }

            // Once every row is in UserCollection, the select-all box is ticked to match.
            if (lvwSelectedUsers.Items.Count == UserCollection.ToList().Count)
            {
                // The select-all Checked handler is detached while IsChecked is set, so it does
                // not clear and rebuild every row, then reattached.
                ChkSelectAll.Checked -= new RoutedEventHandler(ChkSelectAll_Checked);
                ChkSelectAll.IsChecked = true;
                ChkSelectAll.Checked += new RoutedEventHandler(ChkSelectAll_Checked);
            }
            // Reports how many users are currently held in UserCollection.
            lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count); 
        }

        /// <summary>
        /// Checkbox Unchecked Event
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkbx1 = sender as CheckBox;
            string Tagval = chkbx1.Tag.ToString();

            var query = from ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>().Where(listcol => listcol.Tag.ToString() == Tagval) select listcol;
            if (query.ToList().Count > 0)
            {
                foreach (ListviewCol changed in query.ToList())
                {
                    // Dictionary.Remove returns false for a missing key rather than throwing, so
                    // unticking an unknown row is harmless.
                    UserCollection.Remove(changed.MBEmailAddress);
                }
            }

            // Any gap between the row count and the selection count unticks the select-all box.
            if (lvwSelectedUsers.Items.Count != UserCollection.ToList().Count)
            {
                // The Unchecked handler is detached for this update, because running it would
                // clear UserCollection and untick every row.
                ChkSelectAll.Unchecked -= new RoutedEventHandler(ChkSelectAll_Unchecked);
                ChkSelectAll.IsChecked = false;
                ChkSelectAll.Unchecked += new RoutedEventHandler(ChkSelectAll_Unchecked);
            }
            lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count); 
        }
        #endregion "ChkBox_Checked_Unchecked"

        #region "Select_Unselect_all"
        /// <summary>
        /// Select checkbox checked event
        /// </summary>
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only when the box is actually ticked. The handler-swap code elsewhere sets
                // IsChecked without raising this event.
                if (ChkSelectAll.IsChecked == true)
                {
                    // The selection is rebuilt from scratch so that it ends up holding exactly the
                    // rows in the list.
                    UserCollection.Clear();
                    List<ListviewCol> listItems = new List<ListviewCol>();

                    foreach (ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                    {

                        // Each row is copied with MBItem set to true, so the bound checkboxes show
                        // ticked. MBColor is reset to "No", which clears any search highlight.
                        ListviewCol col = new ListviewCol() { Tag = listcol.MBEmailAddress, MBItem = true, MBName = listcol.MBName, MBEmailAddress = listcol.MBEmailAddress, MBDistingName = listcol.MBDistingName, MBAlias = listcol.MBAlias, MBIdentity = listcol.MBIdentity, MBType = listcol.MBType, MBColor = "No" };
                        listItems.Add(col);

                        // If two rows share an address, Add throws, the catch logs it, and the
                        // list keeps its previous ItemsSource.
                        UserCollection.Add(listcol.MBEmailAddress, new string[] { listcol.MBName, listcol.MBDistingName, listcol.MBAlias, listcol.MBIdentity });    //For validating group items addition
                    }

                    // Replaces ItemsSource with the copies ordered by name. Later handlers read
                    // these copies through lvwSelectedUsers.Items.
                    lvwSelectedUsers.ItemsSource = listItems.OrderBy((ListviewCol User) => User.MBName);
                    lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Select checkbox unchecked event
        /// </summary>
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ChkSelectAll.IsChecked == false)
                {
                    // Unticking select-all empties the selection, so the label shows 0 user(s)
                    // selected.
                    UserCollection.Clear();
                    List<ListviewCol> listItems = new List<ListviewCol>();

                    foreach (ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                    {

                        // Row copies with MBItem false, so every bound checkbox shows unticked.
                        ListviewCol col = new ListviewCol() { Tag = listcol.MBEmailAddress, MBItem = false, MBName = listcol.MBName, MBEmailAddress = listcol.MBEmailAddress, MBDistingName = listcol.MBDistingName, MBAlias = listcol.MBAlias, MBIdentity = listcol.MBIdentity, MBType = listcol.MBType, MBColor = "No" };
                        listItems.Add(col);
                    }

                    lvwSelectedUsers.ItemsSource = listItems.OrderBy((ListviewCol User) => User.MBName);
                    lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", ex.Message);
            }
        }
        #endregion "Select_Unselect_all"
        #region "SearchUser"
        /// <summary>
        /// Search user button click event
        /// </summary>
        private void btnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool SearchFlag = false;
                List<ListviewCol> list = new List<ListviewCol>();

                // The search text is trimmed and compared in lower case against names and
                // addresses below.
                string strCompare = txtFindUser.Text.Trim();

                // Every row is rebuilt, keeping its MBItem tick state, so searching never changes
                // the selection.
                foreach (ListviewCol listview in (IEnumerable)lvwSelectedUsers.Items)
                {
                    try
                    {
                        // An empty search marks no row, so SearchFlag stays false and the "No
                        // object found" box still appears.
                        if (strCompare != "")
                        {
                            // Name is checked before address. Searching "smi" marks a row named
                            // "John Smith" with MBColor "Yes" even if its address has no match.
                            if (listview.MBName.ToLower().Contains(strCompare.ToLower()))
                            {
                                ListviewCol col = new ListviewCol() { Tag = listview.MBEmailAddress, MBItem = listview.MBItem, MBName = listview.MBName, MBEmailAddress = listview.MBEmailAddress, MBDistingName = listview.MBDistingName, MBAlias = listview.MBAlias, MBIdentity = listview.MBIdentity, MBType = listview.MBType, MBColor = "Yes" };
                                list.Add(col);
                                SearchFlag = true;
                            }
                            else if (listview.MBEmailAddress.ToLower().Contains(strCompare.ToLower()))
                            {
                                ListviewCol col = new ListviewCol() { Tag = listview.MBEmailAddress, MBItem = listview.MBItem, MBName = listview.MBName, MBEmailAddress = listview.MBEmailAddress, MBDistingName = listview.MBDistingName, MBAlias = listview.MBAlias, MBIdentity = listview.MBIdentity, MBType = listview.MBType, MBColor = "Yes" };
                                list.Add(col);
                                SearchFlag = true;
                            }
                            else
                            {
                                ListviewCol col = new ListviewCol() { Tag = listview.MBEmailAddress, MBItem = listview.MBItem, MBName = listview.MBName, MBEmailAddress = listview.MBEmailAddress, MBDistingName = listview.MBDistingName, MBAlias = listview.MBAlias, MBIdentity = listview.MBIdentity, MBType = listview.MBType, MBColor = "No" };
                                list.Add(col);
                            }
                        }
                        else
                        {
                            ListviewCol col = new ListviewCol() { Tag = listview.MBEmailAddress, MBItem = listview.MBItem, MBName = listview.MBName, MBEmailAddress = listview.MBEmailAddress, MBDistingName = listview.MBDistingName, MBAlias = listview.MBAlias, MBIdentity = listview.MBIdentity, MBType = listview.MBType, MBColor = "No" };
                            list.Add(col);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A row that throws is logged and left out of the rebuilt list, so it
                        // disappears from view.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
                    }
                }
                // The rebuilt rows replace the list, sorted by name.
                lvwSelectedUsers.ItemsSource = list.OrderBy((ListviewCol User) => User.MBName);

                if (SearchFlag == false)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
            }
        }
        #endregion "SearchUser"

        #region "OkCancel"
        /// <summary>
        /// Ok Button Click event
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A fresh dictionary is built on each click, so entries from an earlier click do
                // not carry over.
                Recipientcollection = new Dictionary<string, string[]>();

                if (chkUseUsers.IsChecked == true)
                {
                    Valuestore.UseSameMailbox = true;
                }
                else
                {
                    Valuestore.UseSameMailbox = false;
                }

                // This dialog always sets specific-mailbox mode and clears all-mailbox mode.
                Valuestore.SpecificMailbox = true;
                Valuestore.AllMailbox = false;

                if (ChkincludeODfiles.IsChecked == true)
                {
                    Valuestore.Onedrivefiles = true;
                    IncludeOneDriveFiles = true;
                }
                else
                {
                    Valuestore.Onedrivefiles = false;
                    IncludeOneDriveFiles = false;
                }

                bool continueprocess = true;
                // The mailbox-limit check runs only when featurename is true. Otherwise
                // UserCollection is used as it stands.
                if (featurename)
                {
                    bool eval = false;

                    // CheckEval is called just before Valuestore.gVssEvalType is read on the next
                    // line.
                    CheckEval(false, "Office 365 Manager", "6.2");

                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_EVAL_TYPE_BUSINESS)
                    {
                        eval = true;
                    }
                    else
                    {
                        eval = false;
                    }
                    Dictionary<string, string[]> pickeduserscollection = new Dictionary<string, string[]>();
                    int count = 0;
                    foreach (KeyValuePair<string, string[]> kpvalue in UserCollection)
                    {
                        // A cap applies when the evaluation type is business or MgrMailboxLimit is
                        // non-zero. With a limit of 3 and 5 picks, the first 3 are copied, the
                        // fourth shows the limit message, and the loop stops with continueprocess
                        // false.
                        if (eval || Valuestore.MgrMailboxLimit != 0)
                        {
                            if (count < Valuestore.MgrMailboxLimit)
                            {
                                // Copies the first four values, so every UserCollection entry must
                                // hold at least four strings, as the handlers in this class build
                                // them.
                                pickeduserscollection.Add(kpvalue.Key, new string[] { kpvalue.Value[0], kpvalue.Value[1], kpvalue.Value[2],kpvalue.Value[3] });
                                count = count + 1;
                            }
                            else
                            {
                                // With eval true and a limit of 0, count < 0 is never true, so
                                // every user is skipped here and the trimmed set stays empty.
                                if (Valuestore.MgrMailboxLimit == 0)
                                {
                                    continue;
                                }
                                // Stopping here leaves UserCollection unchanged and the dialog
                                // open, so the user can untick rows and press OK again.
                                continueprocess = false;
                                MessageBox.Show(string.Format("This {0} version allows you to manage {1} users.", Valuestore.gstrLicenseType, Valuestore.MgrMailboxLimit), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            }

                        }
                        else
                        {
                            pickeduserscollection.Add(kpvalue.Key, new string[] { kpvalue.Value[0], kpvalue.Value[1], kpvalue.Value[2], kpvalue.Value[3] });
                        }
                    }

                    if (continueprocess)
                    {
                        // The trimmed set replaces the selection only when no limit message was
                        // shown.
                        UserCollection = new Dictionary<string, string[]>();
                        UserCollection = pickeduserscollection;
                    }
                }
                if (continueprocess)
                {
                    foreach (KeyValuePair<string, string[]> kpvalue in UserCollection)
                    {
                        try
                        {
                            // Entries built here hold the address and the display name, in that
                            // order.
                            Recipientcollection.Add(kpvalue.Key, new string[] { kpvalue.Key, kpvalue.Value[0] });
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
                        }
                    }

                    // Valuestore gets the same dictionary object, so rows added to
                    // Recipientcollection below also appear through
                    // Valuestore.RecipientCollection.
                    Valuestore.RecipientCollection = Recipientcollection;

                    //Added vaidations to fetch only selected users
                    //(Diff in UI items and UserCollection i.e some items checked as false)
                    if (!SecurityImpactfromUI)
                    {
                        // Selects the list rows whose MBItem is true, whatever state
                        // UserCollection is in.
                        var queryitemunchecked = from ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>().Where(listcol => listcol.MBItem) select listcol;
                        foreach (var itemchecked in queryitemunchecked.ToList())
                        {
                            // Adds ticked rows missing from the collection. These entries use a
                            // different layout: name, distinguished name, alias, address.
                            if (Recipientcollection.Where((System.Collections.Generic.KeyValuePair<string, string[]> pairVal) => pairVal.Key == itemchecked.MBEmailAddress).ToList().Count == 0)
                            {
                                Recipientcollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBEmailAddress });
                            }
                        }
                    }


                    // With nothing picked, the message is shown and the dialog stays open.
                    // DialogResult is set only when at least one recipient exists.
                    if (Recipientcollection.Count == 0)
                    {
                        MessageBox.Show("Select atleast one user to proceed", "User Picker", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        DialogResult = true;
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
            }
        }

        /// <summary>
        /// Cancel Button click event
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false reports the cancel to the caller before the window is
            // closed.
            DialogResult = false;
            this.Close();
        }
        #endregion "OkCancel"

        /// <summary>
        /// Load existing recipients into listbox.
        /// </summary>
        private void LoadExistingRecipients()
        {
            try
            {
                // Collects rebuilt rows. It stays empty if neither rebuild branch below runs.
                System.Collections.Generic.List<ListviewCol> lstUsers = new List<ListviewCol>();

                // The selection is reset, so only the matches found below end up selected.
                UserCollection = new Dictionary<string, string[]>();
                int  MBSelectedCount = 0;

                // Names from RecipientPickerDialog.UsersFromUI take precedence. The earlier
                // Valuestore.RecipientCollection is used only when that list is empty.
                if (RecipientPickerDialog.UsersFromUI.Count > 0)
                {

                    // When SecurityImpactfromUI is true, rows are not rebuilt and UserCollection
                    // stays empty.
                    if (!SecurityImpactfromUI)
                    {
                        // Reads rows already present in the list view, so the list must be filled
                        // before this method runs.
                        foreach (ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                        {
                            ListviewCol newListView = new ListviewCol() { Tag = listcol.MBEmailAddress, MBName = listcol.MBName, MBEmailAddress = listcol.MBEmailAddress, MBDistingName = listcol.MBDistingName, MBAlias = listcol.MBAlias, MBIdentity = listcol.MBIdentity, MBType = listcol.MBType, MBColor = "No" };
                            // Compares addresses case-insensitively against the names in
                            // UsersFromUI.
                            if (RecipientPickerDialog.UsersFromUI.Cast<string>().Where(UserName => UserName.ToLower() == listcol.MBEmailAddress.ToLower()).ToList().Count > 0)
                            {
                                UserCollection.Add(listcol.MBEmailAddress, new string[] { listcol.MBName, listcol.MBDistingName, listcol.MBAlias, listcol.MBIdentity });
                                newListView.MBItem = true;
                            }
                            else
                            {
                                newListView.MBItem = false;
                            }

                            lstUsers.Add(newListView);
                        }
                        lvwSelectedUsers.ItemsSource = lstUsers.OrderBy((ListviewCol User) => User.MBName);
                    }

                }
                else
                {
                    if (!SecurityImpactfromUI && Valuestore.RecipientCollection != null)     //Added vaidations to fetch only selected users
                    {
                        foreach (ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                        {
                            ListviewCol newListView = new ListviewCol() { Tag = listcol.MBEmailAddress, MBName = listcol.MBName, MBEmailAddress = listcol.MBEmailAddress, MBDistingName = listcol.MBDistingName, MBAlias = listcol.MBAlias, MBIdentity = listcol.MBIdentity, MBType = listcol.MBType, MBColor = "No" };
                            // Matches keys exactly, so unlike the branch above, case differences
                            // in an address stop a row from being ticked.
                            if (Valuestore.RecipientCollection.Cast<KeyValuePair<string, string[]>>().Where(recep => recep.Key == listcol.MBEmailAddress).ToList().Count > 0)
                            {
                                UserCollection.Add(listcol.MBEmailAddress, new string[] { listcol.MBName, listcol.MBDistingName, listcol.MBAlias, listcol.MBIdentity });
                                newListView.MBItem = true;
                            }
                            else
                            {
                                newListView.MBItem = false;

                            }

                            lstUsers.Add(newListView);
                        }
                        lvwSelectedUsers.ItemsSource = lstUsers.OrderBy((ListviewCol User) => User.MBName);
                    }

                }

                // Restores the use-same-mailbox box from the stored value.
                chkUseUsers.IsChecked = Valuestore.UseSameMailbox;


                // Counts ticked rows in lstUsers. If no rebuild ran, this is 0 and the label reads
                // "0 selected of N".
                IEnumerable<ListviewCol> query = lstUsers.Cast<ListviewCol>().Where(lvItem => lvItem.MBItem);


                MBSelectedCount = 0;

                MBSelectedCount = query.ToList().Count;

                lblProgress.Visibility = System.Windows.Visibility.Visible;

                // Unlike the other handlers, this label shows both the selected count and the
                // total row count.
                lblProgress.Content = string.Format("{0} selected of {1}.",MBSelectedCount ,lvwSelectedUsers.Items.Count);


            }
            catch (Exception ex)
            {
                // Errors here are logged under a literal module name rather than ModuleName.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadExistingRecipients", ex.Message);
            }
        }

        private void lvwSelectedUsers_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    // When the focused element is the checkbox itself, WPF already toggles it on
                    // Space. Skipping that case avoids toggling it twice.
                    if (!(e.OriginalSource is CheckBox))
                    {
                        // With no selected row, the index is -1 and ContainerFromIndex returns
                        // null. Any exception from that point on is logged by the catch.
                        int index = lvwSelectedUsers.SelectedIndex;
                        ListViewItem item = (ListViewItem)lvwSelectedUsers.ItemContainerGenerator.ContainerFromIndex(index);
                        CheckBox checkbox = FindVisualChild<CheckBox>(item, "chkGridBox");

                        // Flips the row's chkGridBox. Setting IsChecked raises that checkbox's
                        // Checked or Unchecked event.
                        if (checkbox.IsChecked == true)
                        {
                            checkbox.IsChecked = false;
                        }
                        else
                        {
                            checkbox.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedUsers_PreviewKeyDown", ex.Message);
            }
        }
    }
}
