/*
 * Holds the selection, search, proxy-check and confirm logic of the user-picker window. It also
 * has a helper that turns a text value into a typed or quoted SQL-ready value based on a .NET type
 * name. Row check boxes, the select-all box and the search button all rebuild or read the rows of
 * lvwSelectedUsers, a list of ListviewCol items. They keep UserCollection in step with those rows,
 * keyed by mailbox email address. btnOk_Click copies that selection into Valuestore along with the
 * date-range, folder and OneDrive options. It moves the window from the user page to the date
 * page, and a later click closes it with a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Calendar;
using Pelvera.Office.Application.GlobalVariable;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.SharePoint;
using Pelvera.Office.Application.UI;
using MailSuite.Support;
using MailSuite.Support.Views;
using Pelvera.Office.Application.UI.MessageBox;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for AdvancedUserPicker.xaml
    /// </summary>
    public partial class AdvancedUserPicker : Window
    {
        /// <summary>
        /// Maps fieldValue to a value chosen by dbfldType, a .NET type name such as "System.Int32".
        /// Numeric and Boolean types come back as parsed values, while Guid, Byte, TimeSpan and
        /// unlisted types come back as text wrapped in single quotes. A null input returns the
        /// matching Sql*.Null value, except for TimeSpan, which returns TimeSpan.Zero. If parsing
        /// throws, the error is logged and the caller gets back the input string as it stood after
        /// the quote step.
        /// </summary>
        private object ConvertValueToDbtype(string fieldValue, string dbfldType)
        {
            object ivalue;
            try
            {
                // The quote-doubling step runs before the type switch. "System.String" has no case
                // of its own, so it reaches the default branch and is quoted there. For example,
                // O'Neil becomes O''Neil here and 'O''Neil' at the end.
                if (fieldValue != null)
                {
                    if (dbfldType == "System.String")
                    {
                        if (fieldValue.ToString().Contains("'"))
                        {
                            fieldValue = fieldValue.ToString().Replace("'", "''");
                        }
                    }
                }
            }
            catch (Exception ConvertValueexp)
            {
                // Only the quote step is covered by this catch, so processing goes on to the type
                // switch with fieldValue unchanged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", ConvertValueexp.Message);
            }
            // ivalue is set here, before any case strips characters from fieldValue. If a Parse
            // call below throws, this is the value that gets returned.
            ivalue = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    // Thousands separators are dropped before parsing, so "1,234" becomes "1234"
                    // and parses as 1234. The Int32 and Int16 cases follow the same steps.
                    case "System.Int64":
                        if (fieldValue != null)
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains("."))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            // Int64.Parse uses the current culture and throws on text that is
                            // empty or not numeric, which sends control to the catch at the end.
                            ivalue = Int64.Parse(fieldValue);
                        }
                        else
                        {
                            // The null cases return typed SQL null objects rather than a C# null,
                            // so callers can tell a missing value from a conversion that failed.
                            ivalue = SqlInt64.Null;
                        }
                        break;
                    case "System.Byte[]":
                        if (fieldValue != null)
                        {
                            // Encoding.ASCII turns any character outside ASCII into '?' before the
                            // hex step. For example, "AB" gives bytes 0x41 and 0x42, which become
                            // '4142'.
                            ivalue = System.Text.Encoding.ASCII.GetBytes(fieldValue);
                            // The bytes are written as hex text in quotes.
                            ivalue = string.Format("'{0}'", BitConverter.ToString((byte[])ivalue).Replace("-", ""));
                        }
                        else
                        {
                            ivalue = SqlBytes.Null;
                        }
                        break;
                    case "System.Boolean":
                        if (fieldValue != null)
                        {
                            // Each comparison uses ToLower, so "Yes", "YES" and "yes" all become
                            // "true", and "1" and "0" map to true and false. Text such as "True"
                            // passes through unchanged because Boolean.Parse ignores case. Any
                            // other word, such as "y", makes Parse throw.
                            if (fieldValue.ToLower() == "yes")
                            { fieldValue = "true"; }
                            if (fieldValue.ToLower() == "no")
                            { fieldValue = "false"; }
                            if (fieldValue.ToLower() == "1")
                            { fieldValue = "true"; }
                            if (fieldValue.ToLower() == "0")
                            { fieldValue = "false"; }
                            ivalue = Boolean.Parse(fieldValue);
                        }
                        else
                        {
                            ivalue = SqlBoolean.Null;
                        }
                        break;

                    // The text is read with the invariant culture and written back in the fixed
                    // 24-hour form yyyy-MM-dd HH:mm:ss, with no quotes. The string.Format that
                    // follows leaves that string as it is.
                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            ivalue = Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            ivalue = string.Format("{0}", ivalue);
                        }
                        else
                        {
                            ivalue = SqlDateTime.Null;
                        }
                        break;
                    // DateTimeOffset goes through the same DateTime conversion, so an offset in
                    // the input is not kept in the output text, and a null input returns
                    // SqlDateTime.Null.
                    case "System.DateTimeOffset":
                        if (fieldValue != null)
                        {
                            ivalue = Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            ivalue = string.Format("{0}", ivalue);
                        }
                        else
                        {
                            ivalue = SqlDateTime.Null;
                        }
                        break;

                    // Commas are stripped and "." is read as the decimal point, so "3.50" parses as
                    // 3.50. The same applies to Double; Int32 and Int16 still drop the ".".
                    case "System.Decimal":
                        if (fieldValue != null)
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            ivalue = Decimal.Parse(fieldValue, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            ivalue = SqlDecimal.Null;
                        }
                        break;
                    case "System.Double":
                        if (fieldValue != null)
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            ivalue = Double.Parse(fieldValue, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            ivalue = SqlDouble.Null;
                        }
                        break;
                    case "System.Int32":
                        if (fieldValue != null)
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains("."))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            ivalue = Int32.Parse(fieldValue);
                        }
                        else
                        {
                            ivalue = SqlInt32.Null;
                        }
                        break;
                    // Single.Parse uses the current culture, unlike Decimal and Double above, and
                    // commas are not removed first. The parsed number is turned back into text
                    // without quotes.
                    case "System.Single":
                        if (fieldValue != null)
                        {
                            ivalue = Single.Parse(fieldValue);
                            ivalue = string.Format("{0}", ivalue);
                        }
                        else
                        {
                            ivalue = SqlSingle.Null;
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue != null)
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains("."))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            ivalue = Int16.Parse(fieldValue);
                        }
                        else
                        {
                            ivalue = SqlInt16.Null;
                        }
                        break;
                    // TimeSpan.Parse accepts forms such as "01:30:00", and the result is returned
                    // as '01:30:00' in quotes.
                    case "System.TimeSpan":
                        if (fieldValue != null)
                        {
                            ivalue = TimeSpan.Parse(fieldValue);
                            ivalue = string.Format("'{0}'", ivalue);
                        }
                        else
                        {
                            ivalue = TimeSpan.Zero;
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue != null)
                        {
                            ivalue = Byte.Parse(fieldValue);
                            ivalue = string.Format("'{0}'", ivalue);
                        }
                        else
                        {
                            ivalue = SqlByte.Null;
                        }
                        break;
                    // Guid.Parse takes the usual hyphenated or braced forms. The result is written
                    // out in quotes in the default lowercase hyphenated form.
                    case "System.Guid":
                        if (fieldValue != null)
                        {
                            ivalue = Guid.Parse(fieldValue);
                            ivalue = string.Format("'{0}'", ivalue);
                        }
                        else
                        {
                            ivalue = SqlGuid.Null;
                        }
                        break;
                    // Every type name not listed above, including "System.String", ends up here
                    // and is wrapped in single quotes. Any embedded quote was already doubled for
                    // "System.String".
                    default:
                        if (fieldValue != null)
                        {
                            ivalue = fieldValue;
                            ivalue = string.Format("'{0}'", ivalue);
                        }
                        else
                        {
                            ivalue = SqlString.Null;
                        }
                        break;
                }
            }
            catch (Exception convertexp)
            {
                // A parse failure is logged under the method name, and ivalue keeps whatever it
                // held at that point.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", convertexp.Message);
            }
            return ivalue;
        }

        /// <summary>
        /// Returns true only when the system default proxy has a non-empty absolute URI. Any
        /// exception, for example when reading the proxy address fails, makes the result false.
        /// </summary>
        private bool getproxy()
        {
            bool Isproxy = false;
            try
            {
                if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    Isproxy = true;
                }

            }
            catch (Exception)
            {
                Isproxy = false;
            }
            return Isproxy;
        }

        /// <summary>
        /// Handles the status updater's start event. It turns on cancel support and the
        /// marquee-style progress display before starting the work.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            try
            {
                string value = e.ProcessName;
                // Only the process name "Last Logon" starts work, by calling GenerateData. Any
                // other name does nothing, and exceptions from GenerateData are caught and ignored
                // with no log entry.
                switch(value)

                {
                    case "Last Logon":
                        GenerateData();
                        break;
                }
            }
            catch
            {

            }
        }

        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
        }

        /// <summary>
        /// OverrideCursor applies to the whole application, not just the TextBlock. The leave
        /// handler below must set it back to null to bring back normal cursors.
        /// </summary>
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void drpGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Runs when a row check box is ticked. The box's Tag is matched as text against each row's
        /// Tag, and every matching row is added to UserCollection under its email address. The
        /// value array is always in the order name, distinguished name, alias, identity, and
        /// btnOk_Click reads it back in that order.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            string Tagval = checkBox.Tag.ToString();
            var Uncheckeditems = (from ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>() where listcol.Tag.ToString() == Tagval select listcol);
            if (Uncheckeditems.ToList().Count > 0)
            {
                foreach (ListviewCol items in Uncheckeditems.ToList())
                {
                    UserCollection.Add(items.MBEmailAddress,
                        new string[4] { items.MBName, items.MBDistingName, items.MBAlias, items.MBIdentity });
                }
            }
            // When every row is selected, the select-all box is ticked to match. Its Checked
            // handler is detached first, because that handler would clear UserCollection and
            // rebuild every row.
            if (lvwSelectedUsers.Items.Count == UserCollection.ToList().Count)
            {
                ChkSelectAll.Checked -= ChkSelectAll_Checked;
                ChkSelectAll.IsChecked = true;
                ChkSelectAll.Checked += ChkSelectAll_Checked;
            }
            // The label shows the size of UserCollection, so it counts selected users rather than
            // visible rows.
            lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }

        /// <summary>
        /// Undoes CheckBox_Checked by removing each row whose Tag matches the sender's Tag from
        /// UserCollection, again by email address.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            string Tagval = checkBox.Tag.ToString();
            var Uncheckeditems = (from ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>() where listcol.Tag.ToString() == Tagval select listcol);
            if (Uncheckeditems.ToList().Count > 0)
            {
                foreach (ListviewCol items in Uncheckeditems.ToList())
                {
                    UserCollection.Remove(items.MBEmailAddress);
                }
            }
            // If fewer users are selected than there are rows, the select-all box is unticked. Its
            // Unchecked handler is detached first so that unticking it does not run
            // ChkSelectAll_Unchecked, which would clear the whole selection.
            if (lvwSelectedUsers.Items.Count != UserCollection.ToList().Count)
            {
                ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
                ChkSelectAll.IsChecked=false;
                ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
            }
            lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }
        /// <summary>
        /// Selects every row. UserCollection is emptied, and then each row is copied into a new
        /// ListviewCol with MBItem set to true and also added to UserCollection, so the collection
        /// and the list end up with the same members.
        /// </summary>
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ChkSelectAll.IsChecked == true)
                {
                    UserCollection.Clear();

                    var lvselecteditems = (from ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>() select listcol);
                    List<ListviewCol> selecteditems = new List<ListviewCol>();
                    foreach (ListviewCol item in lvselecteditems.ToList())
                    {
                        // MBColor "No" clears any highlight from an earlier search, and Tag is set
                        // again to the email address, which the row check box handlers match on.
                        ListviewCol lvitem = new ListviewCol
                        { 
                            Tag = item.MBEmailAddress,
                            MBItem = true,
                            MBName = item.MBName,
                            MBEmailAddress = item.MBEmailAddress,
                            MBDistingName = item.MBDistingName,
                            MBAlias = item.MBAlias,
                            MBIdentity = item.MBIdentity,
                            MBType = item.MBType,
                            MBColor="No"
                        };
                        selecteditems.Add(lvitem);

                        UserCollection.Add(item.MBEmailAddress,
                            new string[4] { item.MBName, item.MBDistingName, item.MBAlias, item.MBIdentity });
                    }

                    // The old rows are replaced by a new list sorted by MBName. Row order after
                    // select-all is therefore alphabetical, whatever the earlier order was.
                    lvwSelectedUsers.ItemsSource = selecteditems.ToList().OrderBy(User => User.MBName);
                    lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }
            }
            catch (Exception ChkSelAllex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ChkSelAllex.Message);
            }
        }

        /// <summary>
        /// Clears the selection. UserCollection is emptied and every row is rebuilt with MBItem set
        /// to false, so the label reads 0 user(s) selected.
        /// </summary>
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked must be exactly false here. A null third state does not pass this
                // check, and nothing changes.
                if (ChkSelectAll.IsChecked == false)
                {
                    UserCollection.Clear();

                    var lvselecteditems = (from ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>() select listcol);
                    List<ListviewCol> selecteditems = new List<ListviewCol>();
                    foreach (ListviewCol item in lvselecteditems.ToList())
                    {
                        ListviewCol lvitem = new ListviewCol
                        {
                            Tag = item.MBEmailAddress,
                            MBItem = false,
                            MBName = item.MBName,
                            MBEmailAddress = item.MBEmailAddress,
                            MBDistingName = item.MBDistingName,
                            MBAlias = item.MBAlias,
                            MBIdentity = item.MBIdentity,
                            MBType = item.MBType,
                            MBColor = "No"
                        };
                        selecteditems.Add(lvitem);
                    }
                    lvwSelectedUsers.ItemsSource = selecteditems.ToList().OrderBy(User => User.MBName);
                    lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }
            }
            catch (Exception ChkSelAllex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", ChkSelAllex.Message);
            }
        }

        /// <summary>
        /// Highlights rows whose name or email address contains the trimmed search text, ignoring
        /// case. Every row is rebuilt, so rows that do not match stay in the list with MBColor
        /// "No". Each row keeps its MBItem value, so ticked boxes stay ticked.
        /// </summary>
        private void btnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool hasfound = false;
                List<ListviewCol> lvitems = new List<ListviewCol>();
                string Searchtex = txtFindUser.Text.Trim();
                foreach (ListviewCol item in lvwSelectedUsers.Items)
                {
                    try
                    {
                        // An empty search text takes the final branch, which sets MBColor "No" on
                        // every row and so clears all highlights.
                        if (Searchtex != "")
                        {
                            // The name is checked before the email address. For example, searching
                            // "ann" marks a row named "Anna" and also a row whose name does not
                            // match but whose address holds "ann". Both get MBColor "Yes".
                            if (item.MBName.ToLower().Contains(Searchtex.ToLower()))
                            {
                                ListviewCol lvitem = new ListviewCol
                                {
                                    Tag = item.MBEmailAddress,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "Yes"
                                };
                                lvitems.Add(lvitem);
                                hasfound = true;
                            }
                            else if (item.MBEmailAddress.ToLower().Contains(Searchtex.ToLower()))
                            {
                                ListviewCol lvitem = new ListviewCol
                                {
                                    Tag = item.MBEmailAddress,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "Yes"
                                };
                                lvitems.Add(lvitem);
                                hasfound = true;
                            }
                            else
                            {
                                ListviewCol lvitem = new ListviewCol
                                {
                                    Tag = item.MBEmailAddress,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "No"
                                };
                                lvitems.Add(lvitem);
                            }
                        }
                        else
                        {
                            ListviewCol lvitem = new ListviewCol
                            {
                                Tag = item.MBEmailAddress,
                                MBItem = item.MBItem,
                                MBName = item.MBName,
                                MBEmailAddress = item.MBEmailAddress,
                                MBDistingName = item.MBDistingName,
                                MBAlias = item.MBAlias,
                                MBIdentity = item.MBIdentity,
                                MBType = item.MBType,
                                MBColor = "No"
                            };
                            lvitems.Add(lvitem);
                        }
                    }
                    catch (Exception loopex)
                    {
                        // If a row throws, for example because its name or address is null, the
                        // error is logged and that row is left out of the rebuilt list.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", loopex.Message);
                    }
                }
                // The rebuilt list is sorted by MBName, as in the select-all handlers.
                lvwSelectedUsers.ItemsSource = lvitems.ToList().OrderBy(User => User.MBName);
                if (!hasfound)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

            }
            catch (Exception searchex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", searchex.Message);
            }
        }

        /// <summary>
        /// Runs as a two-step confirm button. Each click rebuilds Recipientcollection from
        /// UserCollection, writes the mailbox options to Valuestore and switches the window to the
        /// date-range and folder page. Only a click made while pnlNousers is already collapsed sets
        /// DialogResult to true. One case of this is the click after an earlier click here
        /// collapsed it.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Recipientcollection = new Dictionary<string, string[]>();
                if (chkUseUsers.IsChecked == true)
                {
                    Valuestore.UseSameMailbox = true;
                }
                else
                {
                    Valuestore.UseSameMailbox = false;
                }

                // Picking users always means specific mailboxes, so the all-mailboxes flag is
                // cleared.
                Valuestore.SpecificMailbox = true;
                Valuestore.AllMailbox = false;

                if (ChkincludeODfiles.IsChecked==true)
                {
                    Valuestore.Onedrivefiles = true;
                    IncludeOneDriveFiles = true;
                }
                else
                {
                    Valuestore.Onedrivefiles = false;
                    IncludeOneDriveFiles = false;
                } 

                foreach (var item in UserCollection)
                {
                    try
                    {
                        // Each entry is copied into a new four-element array. If one entry fails,
                        // the error is logged and the loop goes on with the rest.
                        Recipientcollection.Add(item.Key,
                            new string[4] { item.Value[0], item.Value[1], item.Value[2], item.Value[3] });
                    }
                    catch (Exception loopex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", loopex.Message);
                    }
                }
                // Valuestore receives the reference to Recipientcollection before the extra rows
                // below are added. Those later additions therefore show through Valuestore as
                // well.
                Valuestore.RecipientCollection = Recipientcollection;
                if(!SecurityImpactfromUI)
                { 
                    // Unless SecurityImpactfromUI is set, any row whose MBItem is true but whose
                    // email address is not yet a key is added. This catches rows shown as ticked
                    // that never reached UserCollection.
                    foreach (ListviewCol itemchecked in (from ListviewCol listcol in lvwSelectedUsers.Items.Cast<ListviewCol>() where listcol.MBItem == true select listcol).ToList())
                    {
                        if ((from KeyValuePair<string, string[]> pairVal in Recipientcollection.Cast<KeyValuePair<string, string[]>>() where pairVal.Key == itemchecked.MBEmailAddress select pairVal).ToList().Count == 0)
                        {
                            Recipientcollection.Add(itemchecked.MBEmailAddress,
                                new string[4] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                        }
                    }
                }
                // With no recipients, the warning is shown and the method returns before any panel
                // changes, so the window stays on the user page.
                if (Recipientcollection.Count == 0)
                {
                    MessageBox.Show("Select atleast one user to proceed", "User Picker", MessageBoxButton.OK,MessageBoxImage.Warning);
                    return;
                }

                bool isnousers = false;
                // This reads the panel state before the next lines collapse it. On the first pass
                // the panel may still be visible, and on a later pass it has already been
                // collapsed here.
                if (pnlNousers.Visibility == Visibility.Collapsed)
                {
                    isnousers = true;
                }
                pnlRefresh.Visibility = Visibility.Collapsed;
                pnlDateQuery.Visibility = Visibility.Visible;
                pnlNousers.Visibility = Visibility.Collapsed;
                sepNoUser.Visibility = Visibility.Collapsed;
                lblTitle.Content = "Select Date Range and Folders";
                lblDescription.Content = "Select date range and folders to view mail volume count for selected mailbox(es).";

                // The combo box's displayed text is stored as the date option. The From and To
                // dates below depend on its index instead.
                Valuestore.MailItemDateOption = cmbDateRange.Text;
                // The index values are tied to the order of the combo box items. Index 8 and above
                // stores a From date, and only index 11 also stores a To date. SelectedDate is
                // used, and DisplayDate only when no date is selected.
                if (cmbDateRange.SelectedIndex >= 8)
                {
                    Valuestore.MailItemFromDate = dtFromPicker.SelectedDate ?? dtFromPicker.DisplayDate;
                    if(cmbDateRange.SelectedIndex==11)
                        Valuestore.MailItemToDate = dtToPicker.SelectedDate ?? dtToPicker.DisplayDate;
                }

                // The stored folder value is the radio button's displayed Content text, so
                // renaming a button changes the value saved. When no other button is checked, the
                // Inbox and Sent Items choice is used.
                if (rbtnInbox.IsChecked == true)
                {
                    Valuestore.MailVolumeFolders = rbtnInbox.Content.ToString();
                }
                else if (rbtnSentItems.IsChecked == true)
                {
                    Valuestore.MailVolumeFolders = rbtnSentItems.Content.ToString();
                }
                else if (rbtnAllCustomFolders.IsChecked == true)
                {
                    Valuestore.MailVolumeFolders = rbtnAllCustomFolders.Content.ToString();
                }
                else
                {
                    Valuestore.MailVolumeFolders = rbtnInboxSentItems.Content.ToString();
                }

                if (ChkIncludeMailboxSubfolders.IsChecked == true)
                {
                    Valuestore.IncludeMailVolumeSubfolders = true;
                }
                else
                {
                    Valuestore.IncludeMailVolumeSubfolders = false;
                }
             
                // This assumes the button's content is a StackPanel whose first child is an
                // AccessText. If that layout differs, the cast fails, the error is logged and the
                // rest of the method still runs.
                try
                {
                    ((btnOk.Content as StackPanel).Children[0] as AccessText).Text = "_Finish";
                }
                catch(Exception btnokchangeex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", btnokchangeex.Message);
                }


                // Only here is the dialog closed with success. On the first pass the method ends
                // with the window left open on the date page, ready for the Finish click.
                if (isnousers)
                {
                    this.DialogResult = true;
                    return;
                }
            }
            catch (Exception okex)
            {
                // Any other failure is logged, and the window stays open in whatever state it
                // reached.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", okex.Message);
            }
        }

        /// <summary>
        /// Sets a false DialogResult so the caller can tell a cancel from the success path in
        /// btnOk_Click, and then closes the window.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    } 
}
