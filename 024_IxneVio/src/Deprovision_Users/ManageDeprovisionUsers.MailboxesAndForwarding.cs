/*
 * Loads cached mailbox and group records from a database table and turns them into a checkable
 * list of forwarding targets for the user picked in a dropdown. It also handles searching and
 * highlighting that list, deleting entries from a list of selected e-mail addresses, and routing
 * long-running jobs through a cancellable progress dialog by process name. The handlers share
 * state on the control: `Connection`, `tableName`, `recordsTable`, `ForwardingType`,
 * `ForwardEmailUserCollection` and `objStatusUpdater`. `EnumerateRecipients` must run first so
 * that `recordsTable` exists; `LoadUsersAndGroups` then filters its rows by `ForwardingType`. The
 * checkbox handlers keep one forwarding choice per dropdown user in `ForwardEmailUserCollection`.
 */
using MailSuite.Support;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Scripting;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Helpers;
using System.Security.Cryptography;
using SPOnlineReporter;
using System.Windows.Threading;
using System.Data.SQLite;

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for ManageDeprovisionUsers.xaml
    /// </summary>
    public partial class ManageDeprovisionUsers : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs inside the progress dialog's start event and dispatches on the process name passed
        /// to `StartProcess`. A name that matches no case does nothing, and the dialog still shows.
        /// Any exception from the chosen job is logged under this handler's name rather than
        /// propagated.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            // The dialog is made cancellable and shown as an indeterminate marquee, because
            // neither job reports a percentage.
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            try
            {
                // The case labels must match, character for character, the names given to
                // `StartProcess` by `MailboxEnumeration` and `btnForwardRefreshUser_Click`.
                switch (e.ProcessName)
                {
                    case "GenerateEmailAddressData":
                        GenerateEmailAddressData();
                        break;
                    case "LoadOutlookUsers":
                        // This branch touches UI-bound data, so it is marshalled to the control's
                        // dispatcher thread. `Invoke` blocks the dialog's worker until all three
                        // steps finish.
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            // The update callback is assigned before the two loads run, so it is
                            // in place for any progress they report.
                            ProcssUpdater = new UpdateCallback(SqlFUpdate);
                            FillOutlookProfiles();
                            LoadOutlookUsers(adusers);
                        }));
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessStart", ex.Message);
            }
        }

        /// <summary>
        /// Cancelling only raises the `isProcessEnded` flag. Work already running stops only if it
        /// checks this flag.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens unless the list has items and at least one of them is selected.
                if (lvwSelectedEmailAddress.Items.Count > 0 && lvwSelectedEmailAddress.SelectedItems.Count > 0)
                {
                    int a = 0;
                    if (lvwSelectedEmailAddress.SelectedItems.Count > 0)
                    {
                        // The selection count is captured once, because every removal below
                        // shrinks `SelectedItems` as the loop runs.
                        int c = lvwSelectedEmailAddress.SelectedItems.Count;
                        for (int i = 0; i < c; i++)
                        {
                            // Each pass handles the first remaining selected item. Removing it
                            // from `Items` drops it from the selection, so the next pass sees the
                            // next selected item.
                            a = lvwSelectedEmailAddress.SelectedIndex;
                            string delSourItem = Convert.ToString(lvwSelectedEmailAddress.SelectedItem);
                            // The two backing collections are keyed differently: `lstEmailAddress`
                            // holds the lower-cased, trimmed address, while `lstEmailAddrCol`
                            // holds the text exactly as it is shown in the list.
                            lstEmailAddress.Remove(delSourItem.ToLower().Trim().ToString());
                            lvwSelectedEmailAddress.Items.RemoveAt(a);
                            lstEmailAddrCol.Remove(delSourItem.ToString());
                            // `iCount` is decremented once per removed entry so that it stays in
                            // step with the number of selected addresses.
                            iCount--;
                        }
                    }
                    else
                    {
                        a = lvwSelectedEmailAddress.SelectedIndex + 1;
                        lvwSelectedEmailAddress.SelectedItem = lvwSelectedEmailAddress.SelectedIndex.ToString();
                        string delSourItem = Convert.ToString(lvwSelectedEmailAddress.Items[a].ToString());
                        lstEmailAddress.Remove(delSourItem.ToLower().Trim().ToString());
                        lvwSelectedEmailAddress.Items.RemoveAt(a);
                        lstEmailAddrCol.Remove(delSourItem.ToString());
                        iCount--;

                    }
                    // The item that moved into the last removed slot is selected; if that slot is
                    // now past the end, the new last item is selected instead. Example: with 5
                    // items, deleting index 4 leaves 4 items, so 4 is not less than 4 and index 3
                    // is chosen. Emptying the list sets index -1, which clears the selection.
                    if (lvwSelectedEmailAddress.Items.Count > a)
                    {
                        lvwSelectedEmailAddress.SelectedIndex = a;
                    }
                    else
                    {
                        lvwSelectedEmailAddress.SelectedIndex = (a - 1);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDelete_Click", ex.Message);
            }
        }

        /// <summary>
        /// The checkbox state is mirrored into `blnForcePasswordChange` on both check and uncheck.
        /// </summary>
        void ChkForceChangePassword_Checked(object sender, RoutedEventArgs e)
        {
            this.blnForcePasswordChange = true;
        }

        void ChkForceChangePassword_Unchecked(object sender, RoutedEventArgs e)
        {
            this.blnForcePasswordChange = false;
        }

        private void lstAllMailbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void lstSharedMailbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void lstGroups_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

    
        private void UserSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Loads the cached recipient table, reveals the data-collection labels and the refresh
        /// button, and then starts the address-data job in a new progress dialog. Exceptions are
        /// logged under the "Forwarding Address" tag.
        /// </summary>
        public void MailboxEnumeration()
        {
            try
            {
                // Both fields are reset before loading, so `EnumerateRecipients` reads the
                // mailbox-and-group cache table and not whatever table was used last.
                Reports = 0;
                tableName = "Cache_Mailbox_Groups";
                // Fills `recordsTable` from the database. If that fails, the error is logged there
                // and this method still goes on to start the job.
                EnumerateRecipients();
               
                this.lblDataColl.Visibility = System.Windows.Visibility.Visible;
                this.lblDataCollectionTime.Visibility = System.Windows.Visibility.Visible;
                this.lblRefresh.Visibility = System.Windows.Visibility.Visible;
                this.btnForwardRefreshUser.Visibility = System.Windows.Visibility.Visible;
                // A fresh updater is built on each call, so the handlers are attached to that one
                // instance only and are not stacked on an old one.
                objStatusUpdater = new ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                // "GenerateEmailAddressData" is routed by `objStatusUpdater_ProcessStart` to
                // `GenerateEmailAddressData()`.
                objStatusUpdater.StartProcess(null, "GenerateEmailAddressData", null);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Forwarding Address - MailboxEnumeration", ex.Message);
            }

        }
       

        /// <summary>
        /// Runs the Get-DistributionGroup cmdlet with an unlimited result size on the open runspace
        /// it is given. Each returned group is added to `dbTable` as a row tagged with the object
        /// type "group". The credential, URL and connection-info parameters are not read here; the
        /// runspace alone carries the session.
        /// </summary>
        private void GetGroups(string UserName, string Password, string url, WSManConnectionInfo connInfo, ref DataTable dbTable, Runspace runspace)
        {
            try
            {
                // The timestamp is taken once before the cmdlet runs, so every row from a single
                // call gets the same "Current Date".
                DateTime dt = System.DateTime.Now;
                try
                {
                    PowerShell PowerShellInstance = PowerShell.Create().AddCommand("Get-DistributionGroup");

                    // Without an unlimited result size the cmdlet returns only its default page of
                    // groups.
                    PowerShellInstance.AddParameter("-ResultSize", "unlimited");
                    //Get the Distribution Group's List
                    PowerShellInstance.Runspace = runspace;
                    Collection<PSObject> Results = PowerShellInstance.Invoke();
                    if (Results != null && Results.Count > 0)
                    {
                        foreach (var RecRow in Results)
                        {

                            // Each property value is converted with `ToString()`. A group whose
                            // DisplayName, address or other listed property is null throws here,
                            // and the inner catch then logs it. Rows added before that group stay
                            // in `dbTable`, and the groups after it are skipped.
                            DataRow dRow = dbTable.NewRow();
                            dRow["Display Name"] = ((System.Management.Automation.PSMemberInfo)(RecRow).Properties["DisplayName"]).Value.ToString();
                            dRow["E-mail Address"] = ((System.Management.Automation.PSMemberInfo)(RecRow).Properties["primarysmtpaddress"]).Value.ToString();
                            dRow["Distinguished Name"] = ((System.Management.Automation.PSMemberInfo)(RecRow).Properties["DistinguishedName"]).Value.ToString();
                            dRow["Alias"] = ((System.Management.Automation.PSMemberInfo)(RecRow).Properties["Alias"]).Value.ToString();
                            dRow["Identity"] = ((System.Management.Automation.PSMemberInfo)(RecRow).Properties["Identity"]).Value.ToString();
                            dRow["ObjectType"] = "group";
                            dRow["Recipient Type"] = ((System.Management.Automation.PSMemberInfo)(RecRow).Properties["RecipientTypeDetails"]).Value.ToString();
                            // The row records one more than the current `sessionIndex`.
                            dRow["Session Index"] = sessionIndex + 1;
                            // The date is formatted with the invariant culture into a fixed
                            // month/day/year 24-hour pattern, then converted to the database's
                            // DateTime type through `objCommon`. This keeps the stored value
                            // independent of the machine's regional settings.
                            dRow["Current Date"] = objCommon.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                            dbTable.Rows.Add(dRow);
                            // Committing after each row leaves every row in the Unchanged state,
                            // so the table carries no pending Added rows.
                            dbTable.AcceptChanges();

                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getgroups", Convert.ToString(ex.Message));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getgroups", Convert.ToString(ex.Message));
            }
        }
        /// <summary>
        /// Rebuilds the forwarding-target list from `recordsTable`, keeping only rows that suit the
        /// current `ForwardingType`. Each kept row becomes an unchecked, unhighlighted list item.
        /// Items are built on the dispatcher thread, and the list is bound in one step at the end.
        /// </summary>
        private void LoadUsersAndGroups(DataTable recordsTable)
        {
            try
            {
                
                        int i = 1;
                        List<ForwardAddressListviewCol> Listviewcollection = new List<ForwardAddressListviewCol>();
                        List<string> Distinguishedname = new List<string>();
                        // The old binding is cleared on the UI thread first. If the table is
                        // empty, the list is left empty.
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            this.lvwSelectedMailboxtoAttachEmailId.ItemsSource = null;
                        }));
                        if (recordsTable.Rows.Count > 0)
                        {
                            foreach (DataRow objRows in recordsTable.Rows)
                            {
                                try
                                {
                                    bool lstItem = false;
                                    // Columns are read by position: 0–6 are display name, address,
                                    // distinguished name, alias, identity, object kind and
                                    // recipient type. The source table must keep that column
                                    // order.
                                    String lstName = objRows[0].ToString();
                                    string lstEmailAddr = objRows[1].ToString();
                                    string lstDistName = objRows[2].ToString();
                                    string lstAlias = objRows[3].ToString();
                                    string lstIdentity = objRows[4].ToString();
                                    string lstAccountType = objRows[5].ToString();
                                    String MailboxType = objRows[6].ToString();
                                    String lstColor = "No";
                                    // "OtherMailbox" keeps only user mailboxes. The recipient-type
                                    // comparison is case-sensitive, while the object kind below is
                                    // compared in upper case.
                                    if ((ForwardingType == "OtherMailbox") && (MailboxType == "UserMailbox"))
                                    {
                                        // `Distinguishedname` collects display names already
                                        // added. A second row with the same display name is
                                        // skipped even when its address or distinguished name
                                        // differs.
                                        if ((objRows[5].ToString().ToUpper() == "USER") && (!Distinguishedname.Contains(lstName)))
                                        {
                                            Distinguishedname.Add(lstName);
                                            // Each item is created through the dispatcher, so the
                                            // per-row work below runs on the UI thread.
                                            this.Dispatcher.Invoke((Action)(() =>
                                            {
                                                ForwardAddressListviewCol Template = new ForwardAddressListviewCol
                                                {
                                                    Tag = lstName,
                                                    MBItem = lstItem,
                                                    MBName = lstName,
                                                    MBEmailAddress = lstEmailAddr,
                                                    MBDistingName = lstDistName,
                                                    MBAlias = lstAlias,
                                                    MBIdentity = lstIdentity,
                                                    MBType = lstAccountType,
                                                    MBColor = lstColor,
                                                };
                                                Listviewcollection.Add(Template);
                                            }));
                                            i++;
                                        }

                                    }
                                    else if ((ForwardingType == "SharedMailbox") && (MailboxType == "SharedMailbox"))
                                    {

                                        // "SharedMailbox" applies the same user-kind and
                                        // duplicate-name rules, but keeps only recipients of type
                                        // SharedMailbox.
                                        if ((objRows[5].ToString().ToUpper() == "USER") && (!Distinguishedname.Contains(lstName)))
                                        {
                                            Distinguishedname.Add(lstName);
                                            this.Dispatcher.Invoke((Action)(() =>
                                            {
                                                ForwardAddressListviewCol Template = new ForwardAddressListviewCol
                                                {
                                                    Tag = lstName,
                                                    MBItem = lstItem,
                                                    MBName = lstName,
                                                    MBEmailAddress = lstEmailAddr,
                                                    MBDistingName = lstDistName,
                                                    MBAlias = lstAlias,
                                                    MBIdentity = lstIdentity,
                                                    MBType = lstAccountType,
                                                    MBColor = lstColor,
                                                };
                                                Listviewcollection.Add(Template);

                                            }));
                                            i++;
                                        }

                                    }
                                    else if ((ForwardingType == "DistributionGroups") && (objRows[5].ToString().ToUpper() == "GROUP") && (MailboxType == "MailUniversalDistributionGroup") && (!Distinguishedname.Contains(lstName)))
                                    {
                                        // "DistributionGroups" keeps only group rows whose
                                        // recipient type is MailUniversalDistributionGroup. Any
                                        // other `ForwardingType` value adds nothing, so the list
                                        // ends up bound to an empty collection.
                                        Distinguishedname.Add(lstName);
                                        this.Dispatcher.Invoke((Action)(() =>
                                        {
                                            ForwardAddressListviewCol Template = new ForwardAddressListviewCol
                                            {
                                                Tag = lstName,
                                                MBItem = lstItem,
                                                MBName = lstName,
                                                MBEmailAddress = lstEmailAddr,
                                                MBDistingName = lstDistName,
                                                MBAlias = lstAlias,
                                                MBIdentity = lstIdentity,
                                                MBType = lstAccountType,
                                                MBColor = lstColor,
                                            };
                                            Listviewcollection.Add(Template);

                                        }));
                                        i++;
                                    }


                                }
                                catch (Exception ex)
                                {
                                    // A failing row is logged and skipped, and the remaining rows
                                    // are still processed.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                }

                            }
                            // The finished list is bound only when the table had rows. Otherwise
                            // the list stays unbound from the clear above.
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                this.lvwSelectedMailboxtoAttachEmailId.ItemsSource = Listviewcollection;
                            }));

                        }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadUsersAndGroups", Convert.ToString(ex.Message));
            }
        }

        /// <summary>
        /// Acts as single selection. The list is rebuilt so that only items whose name matches the
        /// clicked checkbox's Tag are checked and all others are unchecked. The matching target is
        /// then stored as the forwarding choice for the user shown in the dropdown. Rebuilding also
        /// resets every `MBColor` to "No", which clears any search highlight.
        /// </summary>
        private void ForwardCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                String Tagvalue = (sender as CheckBox).Tag.ToString();
                List<ForwardAddressListviewCol> Listviewcollection = new List<ForwardAddressListviewCol>();
                string drpforwardusername = drpSelectForwardUsers.Text;
                foreach (ForwardAddressListviewCol listcol in lvwSelectedMailboxtoAttachEmailId.Items)
                {
                    try
                    {
                        // Names are compared case-insensitively with the invariant culture. If two
                        // items differ only in case, both are checked, and the later one becomes
                        // the stored choice.
                        if (string.Equals(listcol.MBName.ToString(), Tagvalue, StringComparison.InvariantCultureIgnoreCase))
                        {
                            ForwardAddressListviewCol Template = new ForwardAddressListviewCol
                            {
                                Tag = listcol.MBName,
                                MBItem = true,
                                MBName = listcol.MBName,
                                MBEmailAddress = listcol.MBEmailAddress,
                                MBDistingName = listcol.MBDistingName,
                                MBAlias = listcol.MBAlias,
                                MBIdentity = listcol.MBIdentity,
                                MBType = listcol.MBType,
                                MBColor = "No"
                            };
                            Listviewcollection.Add(Template);
                            // Only one entry exists per dropdown user. A previous choice is
                            // removed before the new array is added: name, address, distinguished
                            // name, alias, identity and the current `ForwardingType`.
                            if (!ForwardEmailUserCollection.Keys.Contains(drpforwardusername))
                            {
                                ForwardEmailUserCollection.Add(drpforwardusername, new[] { listcol.MBName, listcol.MBEmailAddress, listcol.MBDistingName, listcol.MBAlias, listcol.MBIdentity, ForwardingType });
                            }
                            else
                            {
                                ForwardEmailUserCollection.Remove(drpforwardusername);
                                ForwardEmailUserCollection.Add(drpforwardusername, new[] { listcol.MBName, listcol.MBEmailAddress, listcol.MBDistingName, listcol.MBAlias, listcol.MBIdentity, ForwardingType });
                            }
                        }
                        else
                        {
                            // Non-matching items are copied unchanged except that they are
                            // unchecked.
                            ForwardAddressListviewCol Template = new ForwardAddressListviewCol
                            {
                                Tag = listcol.MBName,
                                MBItem = false,
                                MBName = listcol.MBName,
                                MBEmailAddress = listcol.MBEmailAddress,
                                MBDistingName = listcol.MBDistingName,
                                MBAlias = listcol.MBAlias,
                                MBIdentity = listcol.MBIdentity,
                                MBType = listcol.MBType,
                                MBColor = "No"
                            };
                            Listviewcollection.Add(Template);
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                // An item whose copy threw is missing from this list, because the inner catch
                // discards it silently.
                lvwSelectedMailboxtoAttachEmailId.ItemsSource = Listviewcollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ForwardCheckbox_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Drops the stored forwarding choice for the user shown in the dropdown when a matching
        /// list item exists. The list itself is not rebuilt.
        /// </summary>
        private void ForwardCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox ChkBoxUsers = sender as CheckBox;
                String Tagval = ChkBoxUsers.Tag.ToString();
                string drpforwardusername = drpSelectForwardUsers.Text;
                // Here the Tag is matched exactly (ordinal, case-sensitive), unlike the
                // case-insensitive name match in `ForwardCheckbox_Checked`.
                IEnumerable<ForwardAddressListviewCol> selectedCol = lvwSelectedMailboxtoAttachEmailId.Items.Cast<ForwardAddressListviewCol>()
                        .Where(listcol => listcol.Tag.ToString() == Tagval);
                List<ForwardAddressListviewCol> xValues = selectedCol.ToList<ForwardAddressListviewCol>();
                if (xValues.Count > 0)
                {
                    foreach (ForwardAddressListviewCol lissItem in xValues.ToList<ForwardAddressListviewCol>())
                    {
                        // The removal is keyed only by the dropdown user, not by the item being
                        // unchecked. Repeating it for several matching items has the same effect
                        // as doing it once.
                        ForwardEmailUserCollection.Remove(drpforwardusername);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ForwardCheckbox_Unchecked", ex.Message);
            }
        }


        private void ChkForwardSelectAll_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ChkForwardSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Highlights every item whose name or address contains the trimmed search text, ignoring
        /// case. It rebuilds the list with `MBColor` set to "Yes" for each hit and "No" otherwise,
        /// and keeps each item's checked state. Example: "smi" highlights "John Smith" and also any
        /// address containing "smi".
        /// </summary>
        private void btnForwardSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool found = false;
                List<ForwardAddressListviewCol> Listviewcollection = new List<ForwardAddressListviewCol>();
                String ForwardFindStr = txtFindUser.Text.Trim();
                foreach (var colItem in lvwSelectedMailboxtoAttachEmailId.Items)
                {
                    try
                    {
                        ForwardAddressListviewCol Template = new ForwardAddressListviewCol
                        {
                            Tag = ((ForwardAddressListviewCol)(colItem)).MBName,
                            MBItem = ((ForwardAddressListviewCol)(colItem)).MBItem,
                            MBName = ((ForwardAddressListviewCol)(colItem)).MBName,
                            MBEmailAddress = ((ForwardAddressListviewCol)(colItem)).MBEmailAddress,
                            MBDistingName = ((ForwardAddressListviewCol)(colItem)).MBDistingName,
                            MBAlias = ((ForwardAddressListviewCol)(colItem)).MBAlias,
                            MBIdentity = ((ForwardAddressListviewCol)(colItem)).MBIdentity,
                            MBType = ((ForwardAddressListviewCol)(colItem)).MBType,
                        };
                        // An empty search clears every highlight. Because `found` then stays
                        // false, the "No object found" message is still shown.
                        if (ForwardFindStr != "")
                        {
                            // The name is tested first, and the address only when the name does
                            // not match; either one is enough for a highlight.
                            if ((((ForwardAddressListviewCol)(colItem)).MBName).ToLower().Contains(ForwardFindStr.ToLower()))
                            {
                                Template.MBColor = "Yes";
                                found = true;
                            }
                            else if ((((ForwardAddressListviewCol)(colItem)).MBEmailAddress).ToLower().Contains(ForwardFindStr.ToLower()))
                            {
                                Template.MBColor = "Yes";
                                found = true;
                            }
                            else
                            {
                                Template.MBColor = "No";
                            }
                        }
                        else
                        {
                            Template.MBColor = "No";
                        }
                        Listviewcollection.Add(Template);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnForwardSearchUser_Click", ex.Message);
                    }
                }
                // The rebuilt list is bound before the message box is shown, so the highlights are
                // visible even when nothing matched.
                lvwSelectedMailboxtoAttachEmailId.ItemsSource = Listviewcollection;
                if (!found)
                {
                    System.Windows.MessageBox.Show("No object found", "Find", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnForwardSearchUser_Click", ex.Message);
            }
        }

        /// <summary>
        /// Sets the hand cursor for the whole application, then shows the second child of the
        /// item's Grid as an image. This happens only for items that have a Tag.
        /// </summary>
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // The cursor changes before the Tag check, so even untagged items show the hand
                // cursor.
                Mouse.OverrideCursor = Cursors.Hand;
                ListBoxItem lbxItem = sender as ListBoxItem;
                if (lbxItem.Tag != null)
                {
                    // Content that is not a Grid yields null here. The resulting exception is
                    // logged, and the cursor stays overridden until `ListBoxItem_MouseLeave` runs.
                    Grid container = lbxItem.Content as Grid;
                    if (container.Children.Count > 1)
                    {
                        (container.Children[1] as Image).Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ListBoxItem_MouseEnter", ex.Message);
            }
        }

        /// <summary>
        /// Undoes `ListBoxItem_MouseEnter`: it clears the application-wide cursor override and
        /// hides the item's image. `Hidden` keeps the image's layout space, so the row does not
        /// shift.
        /// </summary>
        private void ListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                ListBoxItem lbxItem = sender as ListBoxItem;
                if (lbxItem.Tag != null)
                {
                    Grid container = lbxItem.Content as Grid;
                    if (container.Children.Count > 1)
                    {
                        (container.Children[1] as Image).Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ListBoxItem_MouseLeave", ex.Message);
            }
        }


        /// <summary>
        /// Restarts the address-data job against the mailbox-and-group cache table. Unlike
        /// `MailboxEnumeration`, it clears the in-memory rows instead of reloading them from the
        /// database.
        /// </summary>
        private void btnForwardRefreshUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Reports = 0;
                
                tableName = "Cache_Mailbox_Groups";
                // The cache table is created if needed before the job runs.
                TableCreate(tableName);
                // This depends on `recordsTable` already existing from an earlier
                // `EnumerateRecipients` call. If it is null, the exception is logged and no job
                // starts.
                recordsTable.Rows.Clear();
                lvwSelectedMailboxtoAttachEmailId.ItemsSource = null;
                objStatusUpdater = new ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                
                objStatusUpdater.StartProcess(null, "GenerateEmailAddressData", null);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnForwardRefreshUser_Click", ex.Message);
            }
        }

        /// <summary>
        /// Opens the database connection on first use, makes sure the table named by `tableName`
        /// exists, and loads all its rows into `recordsTable`. The provider-specific reader is
        /// chosen from the type of `Connection`.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                // The connection is built only once and then reused. Later calls skip reading the
                // settings file.
                if (Connection == null)
                {
                    DatabaseSettings objSettings = new DatabaseSettings();
                    string FilePath = objCommon.getLogFOlder();
                    // Server settings are read from a fixed XML file in a settings subfolder of
                    // the log folder, and are selected by the current tenant name. The values
                    // returned through the ref parameters are not used afterwards.
                    string XmlPath = string.Format(@"{0}\{1}\{2}.XML", FilePath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string FileDatafilepath = string.Empty;
                    string UserName = string.Empty;
                    string Password = string.Empty;
                    short serverOption = 0;
                    short useAuthentication = 0;
                    Connection = objSettings.GetSqlServerSettingsFromXML(XmlPath, ref serverOption, ref FileDatafilepath, ref UserName, ref Password, ref useAuthentication, MailSuite.Support.Valuestore.TenantName);
                }
                
                // The table is ensured before it is read, so a first run reads an empty table
                // instead of failing on a missing one.
                TableCreate(tableName);
                // `ToString()` on these connection objects returns their full type name.
                // "System.Data.SqlClient.SqlConnection" contains "sqlconnection", but
                // "System.Data.SQLite.SQLiteConnection" does not, because "sqlite" breaks the
                // substring. SQLite connections therefore reach the final branch.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection SqlCon = (SqlConnection)Connection;
                    // Only SQL Server qualifies the table with the dbo schema. The Access/OLE DB
                    // and SQLite readers use the bare bracketed name.
                    recordsTable = objCommon.getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), SqlCon, "");

                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection OleCon = (OleDbConnection)Connection;
                    recordsTable = objCommon.getRecordsFromMdb(string.Format("[{0}]", tableName), OleCon, "");

                }
                else
                {
                    // Any other connection type is cast to `SQLiteConnection`. If that cast fails,
                    // the error is logged and `recordsTable` keeps its previous contents.
                    SQLiteConnection sqleCon = (SQLiteConnection)Connection;
                    recordsTable = objCommon.getRecordsFromSqlite(string.Format("[{0}]", tableName), sqleCon, "");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }
    }
}
