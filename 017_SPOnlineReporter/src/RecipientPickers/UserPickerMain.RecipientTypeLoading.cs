/*
 * Runs the recipient-type handlers of the picker window. Each mouse handler first resets the
 * picker through refreshPickerUI and sets Reports and the cache name in owp0eZ. It then either
 * starts a BackgroundWorker or opens a modal dialog and fills the list FptNH from that dialog's
 * result. Three reader helpers fetch the rows of the newest [Session Index] from SQL Server,
 * SQLite or OLE DB tables, with an optional extra filter. ConvertValueToDbType turns a string into
 * a typed value or SQL literal text. The checkbox handlers keep UserCollection, keyed by email
 * address, in step with the list rows and the select-all box NmbxF.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using System.ComponentModel;
using System.Net;
using System.Data.SQLite;
using ListviewCol = IxneVio.ListviewCol;
using UserAttributeMain = IxneVio.UserAttributeMain;

namespace SPOnlineReporter.RecipientPickers
{
    /// <summary>
    /// Interaction logic for UserPickerMain.xaml
    /// </summary>
    public partial class UserPickerMain : System.Windows.Window
    {
        /// <summary>
        /// Reset the picker controls
        /// </summary>
        private void refreshPickerUI()
        {
            // Puts the picker back in its starting state before each recipient type is loaded: the
            // list is unbound, the selection is emptied and avf is disabled until a loader enables
            // it again.
            ZGlIo.Visibility = Visibility.Collapsed;
            avm.Visibility = Visibility.Collapsed;
            k3hrq.Visibility = Visibility.Collapsed;
            avd.Visibility = Visibility.Visible;
            MYQIOZ.Visibility = Visibility.Visible;
            vywucZ.IsEnabled = true;
            FptNH.ItemsSource = null;
            UserCollection.Clear();
            k3hrq.Visibility = Visibility.Collapsed;
            avf.IsEnabled = false;

            // The Unchecked handler is detached while the box is cleared in code. Otherwise
            // userdeselectAllUsers would run and rebuild FptNH.ItemsSource from a list that was
            // just unbound.
            NmbxF.Unchecked -= userdeselectAllUsers;
            NmbxF.IsChecked = false;
            NmbxF.Unchecked += userdeselectAllUsers;

            nQmR6Z.Visibility = Visibility.Collapsed;
            // Same detach-and-reattach pattern, so resetting the box does not raise
            // ExternalUserCheckBox_Unchecked.
            nQmR6Z.Unchecked -= ExternalUserCheckBox_Unchecked;
            nQmR6Z.IsChecked = false;
            nQmR6Z.Unchecked += ExternalUserCheckBox_Unchecked;
        }

        /// <summary>
        /// Load All Users
        /// </summary>
        private void MainLoad(object a, MouseButtonEventArgs b)
        {
            // Reports and the cache name depend on MailboxReport: true gives 0 and
            // "Cache_Mailbox", anything else (false) gives 5 and "Cache_User_Mailbox".
            try
            {
                refreshPickerUI();

                if (MailboxReport == true)
                {
                    Reports = 0;
                    owp0eZ = "Cache_Mailbox";
                }
                else
                {
                    Reports = 5;
                    owp0eZ = "Cache_User_Mailbox";
                }

                // The extra checkbox is shown only for this loader; refreshPickerUI has already
                // collapsed it for every other type.
                if (blnExternal == true)
                {
                    nQmR6Z.Visibility = Visibility.Visible;
                }
                else
                {
                    nQmR6Z.Visibility = Visibility.Collapsed;
                }

                CachingMailboxLastModStatus();

                // Both fields are set before RunWorkerAsync, so they already hold their new values
                // when worker_DoWork starts.
                RefreshAllUsers = true;
                SelectedListBoxItem = "All Users";

                // A new worker is made on every click. Its completion handler is raised back on
                // the UI thread, because RunWorkerAsync is called from this WPF event handler.
                auu = new BackgroundWorker();
                auu.DoWork += worker_DoWork;
                auu.RunWorkerCompleted += worker_RunWorkerCompleted;
                auu.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // On failure the error is logged under "AllUsers_MouseUp" and no worker is
                // started, so the picker stays in the reset state.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AllUsers_MouseUp", ex.Message);
                return;
            }
        }

        /// <summary>
        /// Load Admin Role Users
        /// </summary>
        private void AdminRoleMainLoad(object a, MouseButtonEventArgs b)
        {
            try
            {
                // Follows the MainLoad pattern with a fixed Reports of 5 and the admin-role cache
                // table, but leaves the extra checkbox collapsed.
                refreshPickerUI();

                Reports = 5;
                owp0eZ = "Cache_Admin1_RoleMembers";

                CachingLastModAttrStatus();

                RefreshAdminRoleUsers = true;
                SelectedListBoxItem = "Admin Role Users";

                auw = new BackgroundWorker();
                auw.DoWork += adminrolesworker_DoWork;
                auw.RunWorkerCompleted += adminrolesworker_RunWorkerCompleted;
                auw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AdminRoleUsers_MouseUp", ex.Message);
                return;
            }

        }

        /// <summary>
        /// Load Group Users
        /// </summary>
        private void GroupMainLoad(object a, MouseButtonEventArgs b)
        {
            try
            {
                // Unlike the worker-based loaders, this path runs on the UI thread from start to
                // end. It waits on a modal group dialog and then reads the cache directly.
                refreshPickerUI();

                Reports = 5;
                owp0eZ = "Cache_AllGroups";
                CachingLastModAttrStatus();

                vywucZ.IsEnabled = false;

                RefreshGroupUsers = true;
                SelectedListBoxItem = "Group Users";

                // The dialog is handed the stored credentials, the current GroupsCollection and
                // the refresh flag. ShowDialog blocks until the user closes it.
                UserGroupMain groupPicker = new UserGroupMain();
                System.Windows.Forms.Application.EnableVisualStyles();
                groupPicker.Owner = System.Windows.Application.Current.MainWindow;
                groupPicker.UserName = Valuestore.UserName;
                groupPicker.Password = Valuestore.Password;
                groupPicker.GroupColl = GroupsCollection;
                groupPicker.RefreshGroups = RefreshGroupUsers;
                groupPicker.ShowDialog();

                RefreshGroupUsers = true;
                avf.IsEnabled = true;

                // aus is replaced by an empty table. If no group was chosen, Rows.Count stays 0
                // and the else branch below shows avm.
                aus = new DataTable();

                // SelectedGroupColl is a static field on the dialog type, read after the dialog
                // closes. Only the first element of each value array is used, as an ObjectType
                // filter value; the key is ignored.
                if (UserGroupMain.SelectedGroupColl != null)
                {
                    if (UserGroupMain.SelectedGroupColl.Count > 0)
                    {
                        owp0eZ = "Cache_GroupUsers";

                        string qry = string.Empty;

                        GroupsCollection = UserGroupMain.SelectedGroupColl;

                        foreach (KeyValuePair<string, string[]> item in UserGroupMain.SelectedGroupColl)
                        {
                            string permissionlevel = item.Value[0];

                            if (!string.IsNullOrEmpty(permissionlevel))
                            {
                                // Single quotes are doubled so the value stays inside its quoted
                                // SQL literal, e.g. O'Neil becomes O''Neil.
                                if (permissionlevel.ToString().Contains("'"))
                                {
                                    permissionlevel = permissionlevel.ToString().Replace("'", "''");
                                }
                            }

                            // The filter is an OR chain. Two selected groups with values A and B
                            // give "[ObjectType] = 'A' OR [ObjectType] = 'B'".
                            if (string.IsNullOrEmpty(qry))
                            {
                                qry = string.Format("[ObjectType] = '{0}'", permissionlevel);
                            }
                            else
                            {
                                qry = qry + string.Format(" OR [ObjectType] = '{0}'", permissionlevel);
                            }
                        }

                        // owp0eZ was switched to "Cache_GroupUsers" just above. getCacheRecords
                        // receives the OR filter and fills aus through the ref argument.
                        getCacheRecords(qry, ref aus);
                    }
                }

                // Dispatched ItemSource as null
                this.Dispatcher.Invoke(new Action(() => { FptNH.ItemsSource = null; }));

                if (aus.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    avm.Visibility = System.Windows.Visibility.Collapsed;
                    List<string> dupuserlist = new List<string>();

                    // Columns are read by position: 0 name, 1 email, 2 distinguished name, 3
                    // alias, 4 identity and 5 type. The cache table must keep this order.
                    foreach (DataRow inDr in aus.Rows)
                    {
                        // Each row has its own try block, so a bad row is logged and skipped
                        // without dropping the rest of the list.
                        try
                        {
                            ListviewCol LstCol = new ListviewCol();
                            LstCol.MBItem = false;
                            LstCol.MBName = inDr[0].ToString();
                            LstCol.MBEmailAddress = inDr[1].ToString();
                            LstCol.Tag = LstCol.MBEmailAddress;
                            LstCol.MBDistingName = inDr[2].ToString();
                            LstCol.MBAlias = inDr[3].ToString();
                            LstCol.MBIdentity = inDr[4].ToString();
                            LstCol.MBType = inDr[5].ToString();
                            LstCol.MBColor = "No";

                            // A user who is in several selected groups is listed once, keyed by
                            // email address. The first row seen for that address wins.
                            if(!dupuserlist.Contains(LstCol.MBEmailAddress))
                            {
                                dupuserlist.Add(LstCol.MBEmailAddress);
                                this.Dispatcher.Invoke(new Action(() => { Listviewcollection.Add(LstCol); }));
                            }

                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke(new Action(() => { FptNH.ItemsSource = Listviewcollection; }));

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // ZGlIo shows UserCollection.Count, which is 0 after the reset. k3hrq
                        // shows FptNH.Items.Count, which is the number of rows after duplicates
                        // are removed.
                        MYQIOZ.Content = kqIef.ToString();
                        ff2ZC.IsEnabled = true;
                        NmbxF.IsEnabled = true;
                        AmSZo.IsEnabled = true;
                        ZGlIo.Visibility = System.Windows.Visibility.Visible;
                        k3hrq.Visibility = System.Windows.Visibility.Visible;
                        avo.Visibility = System.Windows.Visibility.Hidden;
                        ZGlIo.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        k3hrq.Content = FptNH.Items.Count.ToString() + " user(s) found." ;
                    }));
                }
                else
                {
                    avm.Visibility = System.Windows.Visibility.Visible;
                    avm.BringIntoView();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GroupUsers_MouseUp", ex.Message);
                return;
            }
        }

        /// <summary>
        /// Load Mobile Users
        /// </summary>
        private void MobileDeviceMainLoad(object a, MouseButtonEventArgs b)
        {
            try
            {
                refreshPickerUI();

                Reports = 5;
                owp0eZ = "Cache_MobileDevices";
                CachingLastModAttrStatus();

                RefreshMobileDeviceUsers = true;
                SelectedListBoxItem = "Mobile Devices";

                aux = new BackgroundWorker();
                aux.DoWork += typeworker_DoWork;
                aux.RunWorkerCompleted += typeworker_RunWorkerCompleted;
                aux.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MobileDeviceUsers_MouseUp", ex.Message);
                return;
            }
        }

        /// <summary>
        /// Lets the user build attribute conditions in a modal dialog and then loads matching
        /// users. It either queries on a worker or reuses rows already held in aus.
        /// </summary>
        private void AttributesMainLoad(object a, MouseButtonEventArgs b)
        {
            try
            {
                refreshPickerUI();

                SelectedListBoxItem = "User Attributes";
                vywucZ.IsEnabled = false;
                // avd and MYQIOZ stay hidden while the dialog is in use. They are shown again only
                // when at least one attribute mapping comes back.
                avd.Visibility = System.Windows.Visibility.Hidden;
                MYQIOZ.Visibility = System.Windows.Visibility.Hidden;

                avb = new UserAttributeMain();

                // The licence dialog aut is shown first when the static organisation list is
                // empty, so the combo below always receives whatever that dialog collected.
                if (FetchLicense.orgInfoColl.Count == 0)
                {
                    aut.featurename = "Fetch License";

                    aut.ShowDialog();
                }

                avb.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);

                // This inner try ensures that a failure while fetching users is only logged, and
                // the attribute dialog still opens.
                try
                {
                    FetchUsers allusers = new FetchUsers();
                    // A FetchUsers window is always created, but it is shown only when the static
                    // user list is empty.
                    if (FetchUsers.userInfoColl.Count == 0)
                    {
                        allusers.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributeUsers_MouseUp", ex.Message);
                }

                System.Windows.Forms.Application.EnableVisualStyles();
                avb.Owner = System.Windows.Application.Current.MainWindow;
                avb.IncludeAllUsers = true;
                avb.ShowDialog();


                avf.IsEnabled = true;

                // Copies the dialog's static AND/OR choice. If neither flag is set, the previous
                // ANDCondition and ORCondition values stay as they were.
                if (UserAttributeMain.ANDCondition == true)
                {
                    ANDCondition = true;
                    ORCondition = false;
                }
                else if (UserAttributeMain.ORCondition == true)
                {
                    ANDCondition = false;
                    ORCondition = true;
                }

                // Dispatched ItemSource as null
                this.Dispatcher.Invoke(new Action(() => { FptNH.ItemsSource = null; }));

                // A null mapping list and an empty one are treated alike: attributes are
                // re-enabled and avm is shown instead of results.
                if (UserAttributeMain.itemmappingList != null)
                {
                    if (UserAttributeMain.itemmappingList.mappingDetails.Count > 0)
                    {
                        bool QueryExecuted = false;

                        avm.Visibility = System.Windows.Visibility.Collapsed;
                        Reports = 5;
                        owp0eZ = "Cache_UserAttributeMailbox";
                        CachingLastModAttrStatus();

                        avd.Visibility = System.Windows.Visibility.Visible;
                        MYQIOZ.Visibility = System.Windows.Visibility.Visible;

                        // aus is shared with other loaders. Example: rows are present and
                        // RefreshUserAttributes is false, so the rows are cleared and the worker
                        // runs. Rows are present and the flag is already true, so no query runs
                        // and the rows are redrawn.
                        if (aus.Rows.Count > 0 && !Valuestore.RefreshUserAttributes)
                        {
                            aus.Rows.Clear();
                        }

                        // The flag stays true from here on. Later visits reuse aus unless it is
                        // empty or something else resets the flag.
                        Valuestore.RefreshUserAttributes = true;

                        if (aus.Rows.Count == 0)
                        {
                            QueryExecuted = true;
                            auy = new BackgroundWorker();
                            auy.DoWork += userattributesworker_DoWork;
                            auy.RunWorkerCompleted += userattributesworker_RunWorkerCompleted;
                            auy.RunWorkerAsync();
                        }

                        if (QueryExecuted == false)
                        {
                            if (aus.Rows.Count > 0)
                            {
                                // The WinForms wait cursor covers the synchronous redraw and is
                                // set back to Default after it.
                                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                                RewriteAttributesListView(aus);

                                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                                enableAttribute();
                            }
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            enableAttribute();
                            avm.Visibility = System.Windows.Visibility.Visible;
                            avm.BringIntoView();

                        }));
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        enableAttribute();
                        avm.Visibility = System.Windows.Visibility.Visible;
                        avm.BringIntoView();

                    }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributesUsers_MouseUp", ex.Message);
                return;
            }
        }

        /// <summary>
        /// Reads the records of the latest session from a SQL Server table
        /// </summary>
        private DataTable getRecordsFromSql(string inTableName, SqlConnection conn, string querystr)
        {
            // Selects every row whose [Session Index] equals the table's maximum, then ANDs the
            // optional filter onto it. Example: table T with filter "[ObjectType] = 'A'" gives
            // "... FROM T) AND [ObjectType] = 'A'". Only an empty string means no filter.
            DataTable outData = new DataTable();
            string filterqry = string.Empty;

            try
            {
                if (querystr != "")
                {
                    filterqry = string.Format(" AND {0}", querystr);
                }

                SqlCommand cmd1 = new SqlCommand(String.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", inTableName, filterqry), conn);
                // For SqlCommand, a timeout of 0 means the command waits with no time limit.
                cmd1.CommandTimeout = 0;
                SqlDataAdapter adp = new SqlDataAdapter(cmd1);
                // Fill opens a closed connection itself. The connection is closed afterwards, so a
                // caller that reuses it must open it again.
                adp.Fill(outData);
                conn.Close();
                adp.Dispose();
            }
            catch (Exception ex)
            {
                // Errors are logged and the method still returns a table, which is empty if Fill
                // did not complete.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }

            return outData;
        }
        /// <summary>
        /// SQLite version of getRecordsFromSql. It uses the same query text, filter rule and
        /// close-after-fill behaviour.
        /// </summary>
        private DataTable getRecordsFromSqlite(string inTableName, SQLiteConnection conn, string querystr)
        {
            DataTable outData = new DataTable();
            string filterqry = string.Empty;

            try
            {
                if (querystr != "")
                {
                    filterqry = string.Format(" AND {0}", querystr);
                }

                SQLiteCommand cmd1 = new SQLiteCommand(String.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", inTableName, filterqry), conn);
                cmd1.CommandTimeout = 0;
                SQLiteDataAdapter adp = new SQLiteDataAdapter(cmd1);
                adp.Fill(outData);
                conn.Close();
                adp.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSqlite", ex.Message);
            }

            return outData;
        }
        /// <summary>
        /// OLE DB version of the same latest-session query. It has the same empty-string filter
        /// rule and error handling.
        /// </summary>
        private DataTable getRecordsFromMdb(string inTableName, OleDbConnection conn, string querystr)
        {
            DataTable outData = new DataTable();
            string filterqry = string.Empty;

            try
            {
                if (querystr != "")
                {
                    filterqry = string.Format(" AND {0}", querystr);
                }

                OleDbCommand cmd1 = new OleDbCommand(String.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", inTableName, filterqry), conn);
                cmd1.CommandTimeout = 0;
                OleDbDataAdapter adp = new OleDbDataAdapter(cmd1);
                adp.Fill(outData);
                conn.Close();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }

            return outData;
        }
        /// <summary>
        /// Maps a string to a value for the .NET type name in inType. A null input becomes the
        /// matching SqlTypes Null, except for TimeSpan. Some results are quoted SQL literal text
        /// and others are parsed numbers or plain strings.
        /// </summary>
        private object ConvertValueToDbType(string inValue, string inType)
        {

            //replacing single quote with double single quote


            try
            {
                // Quote doubling applies only when inType is "System.String". That type has no
                // case of its own, so it reaches default and is wrapped, e.g. O'Neil becomes
                // 'O''Neil'.
                if (inValue != null)
                {
                    if (inType == "System.String")
                    {
                        if (inValue.ToString().Contains("'"))
                        {
                            inValue = inValue.ToString().Replace("'", "''");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }

            // outValue starts as the input string. If any parse below throws, the catch logs the
            // error and this string is returned unchanged.
            object outValue = inValue;

            try
            {
                switch (inType)
                {
                    case "System.Int64":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Commas and dots are both removed before parsing, so "1.234.567" and
                            // "1,234,567" both give 1234567.
                            if (inValue.Contains(','))
                            {
                                inValue = inValue.Replace(",", "");
                            }
                            if (inValue.Contains('.'))
                            {
                                inValue = inValue.Replace(".", "");
                            }
                            outValue = long.Parse(inValue);
                        }
                        break;

                    case "System.Byte[]":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // The text is turned into ASCII bytes and then into a quoted hex
                            // string, e.g. "AB" gives bytes 0x41 0x42 and the result '4142'.
                            outValue = System.Text.Encoding.ASCII.GetBytes(inValue);
                            outValue = string.Format("'{0}'", BitConverter.ToString((byte[])outValue).Replace("-", ""));
                        }
                        break;

                    case "System.Boolean":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // yes/no and 1/0 are mapped to true/false, ignoring case, before
                            // bool.Parse. Any other text other than true or false makes the parse
                            // throw, and the input string is returned.
                            if (inValue.ToLower() == "yes")
                            {
                                inValue = "true";
                            }
                            if (inValue.ToLower() == "no")
                            {
                                inValue = "false";
                            }
                            if (inValue.ToLower() == "1")
                            {
                                inValue = "true";
                            }
                            if (inValue.ToLower() == "0")
                            {
                                inValue = "false";
                            }
                            outValue = bool.Parse(inValue);
                        }
                        break;

                    case "System.DateTime":
                        if (inValue != null)
                        {
                            // The input is parsed with the invariant culture and returned as
                            // unquoted "yyyy-MM-dd HH:mm:ss" text. Unlike the Guid, TimeSpan and
                            // Byte results, no quotes are added.
                            outValue = Convert.ToDateTime(inValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            outValue = string.Format("{0}", outValue);
                        }
                        else
                        {
                            outValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;

                    case "System.DateTimeOffset":
                        // A null input breaks out early with SqlDateTime.Null. Otherwise this case
                        // formats the same way as DateTime.
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlDateTime.Null;
                            break;
                        }
                        outValue = Convert.ToDateTime(inValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                        outValue = string.Format("{0}", outValue);
                        break;

                    case "System.Decimal":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are removed here, and the decimal point is kept under
                            // the invariant culture, so "1,234.5" gives 1234.5.
                            if (inValue.Contains(','))
                            {
                                inValue = inValue.Replace(",", "");
                            }
                            outValue = decimal.Parse(inValue, CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (inValue.Contains(','))
                            {
                                inValue = inValue.Replace(",", "");
                            }
                            outValue = double.Parse(inValue, CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Int32":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            // Same clean-up as Int64, so "12,345" gives 12345 before int.Parse,
                            // which still throws on values outside the Int32 range.
                            if (inValue.Contains(','))
                            {
                                inValue = inValue.Replace(",", "");
                            }
                            if (inValue.Contains('.'))
                            {
                                inValue = inValue.Replace(".", "");
                            }
                            outValue = int.Parse(inValue);
                        }
                        break;

                    case "System.Single":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // The float is parsed with the current culture and turned back into
                            // unquoted text.
                            outValue = float.Parse(inValue);
                            outValue = string.Format("{0}", outValue);
                        }
                        break;

                    case "System.Int16":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (inValue.Contains(','))
                            {
                                inValue = inValue.Replace(",", "");
                            }
                            if (inValue.Contains('.'))
                            {
                                inValue = inValue.Replace(".", "");
                            }
                            outValue = short.Parse(inValue);
                        }
                        break;

                    case "System.TimeSpan":
                        if (inValue == null)
                        {
                            // A null TimeSpan gives TimeSpan.Zero rather than a SQL null. Other
                            // input is returned quoted, e.g. "01:30:00" gives '01:30:00'.
                            outValue = TimeSpan.Zero;
                        }
                        else
                        {
                            outValue = TimeSpan.Parse(inValue);
                            outValue = string.Format("'{0}'", outValue);
                        }
                        break;

                    case "System.Byte":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            outValue = byte.Parse(inValue);
                            outValue = string.Format("'{0}'", outValue);
                        }
                        break;

                    case "System.Guid":
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // The Guid is parsed and written back in its default hyphenated form
                            // inside single quotes.
                            outValue = Guid.Parse(inValue);
                            outValue = string.Format("'{0}'", outValue);
                        }
                        break;

                    default:
                        if (inValue == null)
                        {
                            outValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            outValue = inValue;
                            outValue = string.Format("'{0}'", outValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertValueToDbType", ex.Message);
            }

            return outValue;
        }

        /// <summary>
        /// For checking proxy credentials
        /// </summary>
        /// <returns></returns>
        private bool CheckProxyEnablement()
        {
            // Returns true only when a default proxy with an address exists. A missing address
            // makes the property access throw, and the catch turns that into false.
            bool proxyEnabled = false;
            try
            {
                string proxyAddr = WebProxy.GetDefaultProxy().Address.AbsoluteUri;

                if (proxyAddr != string.Empty)
                {
                    proxyEnabled = true;
                }
            }
            catch (Exception)
            {
                proxyEnabled = false;
            }
            return proxyEnabled;
        }
        private void ProcessStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            // The progress control is made cancellable and set to marquee style before the process
            // name is checked.
            NmMINZ.CanCancel = true;
            NmMINZ.MarqueeStyle = true;
            try
            {
                string processName = e.ProcessName;

                // Only the "Last Logon" process starts a fetch. Any exception from it is discarded
                // without logging.
                if (processName == "Last Logon")
                {
                    FetchLastLogonDetails();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ProcessStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
        }
        private void AllUsersListBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand cursor is set for the whole application while the pointer is over the list
            // box. Clearing OverrideCursor on leave restores the normal cursors.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void AllUsersListBox_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void OnlyUserMailbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }


        private void List_OnChecked(object sender, RoutedEventArgs e)
        {
            // The checkbox Tag holds the row's email address, because the loaders and bulk
            // handlers set Tag to MBEmailAddress. Matching rows are found by that Tag.
            CheckBox chkCurrent = sender as CheckBox;
            string Tagval = chkCurrent.Tag.ToString();

            var items = from Contact in FptNH.Items.Cast<ListviewCol>()
                        where Contact.Tag == Tagval
                        select Contact;

            if (items.ToList().Count > 0)
            {
                foreach (ListviewCol res in items.ToList())
                {
                    // UserCollection is keyed by email address and stores name, distinguished
                    // name, alias and identity in that order.
                    UserCollection.Add(res.MBEmailAddress, new string[] { res.MBName, res.MBDistingName, res.MBAlias, res.MBIdentity });
                }

            }
            // When every row is selected, NmbxF is ticked with its Checked handler detached.
            // Example: with 3 rows, checking the third gives a count of 3, so the box is ticked
            // without userselectAllUsers rebuilding the list.
            if (FptNH.Items.Count == UserCollection.ToList().Count)
            {
                NmbxF.Checked -= userselectAllUsers;
                NmbxF.IsChecked = true;
                NmbxF.Checked += userselectAllUsers;
            }

            ZGlIo.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }

        private void List_OnUnchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkCurrent = sender as CheckBox;
            string Tagval = chkCurrent.Tag.ToString();

            var items = from Contact in FptNH.Items.Cast<ListviewCol>()
                        where Contact.Tag == Tagval
                        select Contact;

            if (items.ToList().Count > 0)
            {
                foreach (ListviewCol res in items.ToList())
                {
                    UserCollection.Remove(res.MBEmailAddress);
                }

            }
            // Any mismatch unticks NmbxF with its handler detached. Otherwise userdeselectAllUsers
            // would clear the whole selection.
            if (FptNH.Items.Count != UserCollection.ToList().Count)
            {
                NmbxF.Unchecked -= userdeselectAllUsers;
                NmbxF.IsChecked = false;
                NmbxF.Unchecked += userdeselectAllUsers;
            }

            ZGlIo.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }

        private void userselectAllUsers(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guards against running unless the box is actually ticked. The selection is then
                // rebuilt from scratch, so entries made earlier are not added twice.
                if (NmbxF.IsChecked == true)
                {
                    UserCollection.Clear();

                    List<ListviewCol> items = new List<ListviewCol>();

                    // Each row is copied into a new ListviewCol with MBItem true, and every row is
                    // added to UserCollection.
                    foreach (ListviewCol item in FptNH.Items.Cast<ListviewCol>().Select(c => c).ToList())
                    {
                        ListviewCol LstCol = new ListviewCol();
                        LstCol.Tag = item.MBEmailAddress;
                        LstCol.MBItem = true;
                        LstCol.MBName = item.MBName;
                        LstCol.MBEmailAddress = item.MBEmailAddress;
                        LstCol.MBDistingName = item.MBDistingName;
                        LstCol.MBAlias = item.MBAlias;
                        LstCol.MBIdentity = item.MBIdentity;
                        LstCol.MBType = item.MBType;
                        LstCol.MBColor = "No";
                        items.Add(LstCol);
                        UserCollection.Add(item.MBEmailAddress, new string[] { item.MBName, item.MBDistingName, item.MBAlias, item.MBIdentity });
                    }

                    // The list is rebound to the copies sorted by MBName, so the display order can
                    // change after a bulk select.
                    FptNH.ItemsSource = items.OrderBy(obj => obj.MBName);
                    ZGlIo.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ex.Message);
                return;
            }
        }

        private void userdeselectAllUsers(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same rebuild as select-all, but with MBItem false. UserCollection is left empty,
                // so the label shows 0.
                if (NmbxF.IsChecked == false)
                {
                    UserCollection.Clear();

                    List<ListviewCol> items = new List<ListviewCol>();

                    foreach (ListviewCol item in FptNH.Items.Cast<ListviewCol>().Select(c => c).ToList())
                    {
                        ListviewCol LstCol = new ListviewCol();
                        LstCol.Tag = item.MBEmailAddress;
                        LstCol.MBItem = false;
                        LstCol.MBName = item.MBName;
                        LstCol.MBEmailAddress = item.MBEmailAddress;
                        LstCol.MBDistingName = item.MBDistingName;
                        LstCol.MBAlias = item.MBAlias;
                        LstCol.MBIdentity = item.MBIdentity;
                        LstCol.MBType = item.MBType;
                        LstCol.MBColor = "No";
                        items.Add(LstCol);
                    }

                    FptNH.ItemsSource = items.OrderBy(obj => obj.MBName);
                    ZGlIo.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", ex.Message);
                return;
            }
        }
    }
}
