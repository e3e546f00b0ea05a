/*
 * Keeps a database cache of directory records and runs the selection side of a WPF group picker.
 * StoreQueryResult creates the cache table when needed on an OLE DB, SQL Server or SQLite
 * connection and reads back the latest session index and fetch time, while the getRecords helpers
 * return only the rows of the newest session. The list lvwGroupNames shows ListviewCol rows, and
 * GroupCollection, keyed by e-mail address, holds the current selection; the per-row and
 * select-all checkbox handlers keep the two in step, and the search rebuilds rows to mark matches.
 * OK copies the selection into RecipientCollection and closes the window. Code that may run off
 * the UI thread touches controls through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Microsoft.Exchange.WebServices.Data;
using System.Management.Automation.Runspaces;
using System.Windows.Threading;
using System.Management.Automation;
using Microsoft.Graph;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using OleDb = System.Data.OleDb;
using SQLite = System.Data.SQLite;
using Support = MailSuite.Support;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using GroupAttributes = IxneVio.GroupAttributesDialog;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using ListviewCol = IxneVio.ListviewCol;
namespace MailboxPermission
{
    public partial class GroupPickerDialog : Window
    {
        /// <summary>
        /// Makes sure the cache table named tableName exists in the database behind
        /// DBConnectionString, then reads the highest Session Index into LoadCount and the latest
        /// Current Date into lastFetchTime, and finally shows that time in lblLastSync.
        /// Cache_UserAttributeMailbox is created with a wider layout holding name, licence,
        /// service, location and logon columns, and every other name with the shorter twelve-column
        /// layout. Failures are logged under "TableCreate" and not thrown, so a caller cannot tell
        /// whether the table was created.
        /// </summary>
        private void StoreQueryResult(string tableName)
        {
            try
            {
                // The provider is chosen from the text of DBConnectionString.ToString(). OLE DB is tested first,
                // then SQL Server, and anything else is cast to a SQLite connection.
                if (DBConnectionString.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDb.OleDbConnection conn = (OleDb.OleDbConnection)DBConnectionString;
                    // An exception from Open, such as the one thrown when the connection is
                    // already open, is swallowed so an open connection can be reused; a connection
                    // that really failed to open then fails at GetSchema and the outer catch logs
                    // it.
                    try
                    {
                        conn.Open();
                    }
                    catch
                    {
                    }

                    // The fourth restriction is the table type, so only user tables are listed and
                    // system tables and views are left out; catalog, schema and name are left
                    // open.
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> existingTables = new List<string>();
                    foreach (DataRow row in conn.GetSchema("Tables", restrictions).Rows)
                    {
                        try
                        {
                            // The third column of each schema row holds the table name. A row that
                            // cannot be read is logged and skipped, so one bad row does not stop
                            // the scan.
                            existingTables.Add(row.ItemArray[2].ToString());
                        }
                        catch (Exception objERX)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", objERX.Message);
                        }
                    }

                    // List.Contains is an exact, case-sensitive match on the listed names.
                    if (!existingTables.Contains(tableName))
                    {
                        // Only this exact name gets the user-attribute layout; text columns are
                        // LONGTEXT, the three date columns and Current Date are datetime, and
                        // Session Index is an integer.
                        if (tableName == "Cache_UserAttributeMailbox")
                        {
                            //update the cache table with 'created date' and 'last password change'
                            using (OleDb.OleDbCommand cmd = new OleDb.OleDbCommand(string.Format(
                        @"CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName), conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            //update the cache table with 'created date' and 'last modification date'
                            using (OleDb.OleDbCommand cmd = new OleDb.OleDbCommand(string.Format(
                        @"CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // On an empty table MAX returns DBNull, so the cast throws. The error is
                    // logged and LoadCount keeps whatever value it had before.
                    using (OleDb.OleDbCommand cmd = new OleDb.OleDbCommand(string.Format(@"SELECT Max([Session Index]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            //check the already existing session index                            
                            LoadCount = (int)cmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                    // Max([Current Date]) is the time of the most recent stored fetch, read back
                    // for the label shown at the end.
                    using (OleDb.OleDbCommand cmd = new OleDb.OleDbCommand(string.Format(@"SELECT Max([Current Date]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            // As above, an empty table leaves lastFetchTime unchanged.
                            lastFetchTime = (DateTime)cmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }

                }
                else if (DBConnectionString.ToString().ToLower().Contains("sqlconnection"))
                {
                    System.Data.SqlClient.SqlConnection conn = (System.Data.SqlClient.SqlConnection)DBConnectionString;

                    try
                    {
                        // As in the OLE DB branch, an Open failure is ignored here; a closed
                        // connection then fails at ExecuteNonQuery and the outer catch logs it,
                        // which also skips the label update.
                        conn.Open();
                    }
                    catch
                    {
                    }

                    string strTableQuery = string.Empty;
                    if (tableName == "Cache_UserAttributeMailbox")
                    {
                        // SQL Server tests for the table itself through sysobjects, so no schema
                        // list is read; tableName fills both the existence test and the CREATE
                        // TABLE, and text columns are nvarchar(max).
                        strTableQuery = string.Format(@"If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    else
                    {
                        strTableQuery = string.Format(@"If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }

                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(strTableQuery, conn))
                    {
                        // A failure here is not caught locally, so control jumps to the outer
                        // catch and neither MAX query nor the label update runs.
                        cmd.ExecuteNonQuery();
                    }
                    // Reads the highest stored Session Index into LoadCount; the record readers
                    // below select on that same maximum inside their own SQL.
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(string.Format(@"SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), conn))
                    {
                        // Errors from this branch's MAX queries are discarded without logging. An
                        // empty table leaves LoadCount and lastFetchTime unchanged.
                        try
                        {
                            //check the already existing session index
                            LoadCount = (int)cmd.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }

                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(string.Format(@"SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), conn))
                    {
                        try
                        {
                            lastFetchTime = (DateTime)cmd.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // A connection whose text matches neither earlier provider lands here and must
                    // be a SQLiteConnection, otherwise the cast throws and the outer catch logs
                    // it.
                    SQLite.SQLiteConnection conn = (SQLite.SQLiteConnection)DBConnectionString;
                    string strTableQuery = string.Empty;
                    try
                    {
                        conn.Open();
                    }
                    catch
                    {
                    }

                    // Same table listing as the OLE DB branch: only user tables, with the name
                    // taken from the third column of each schema row.
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> existingTables = new List<string>();
                    foreach (DataRow row in conn.GetSchema("Tables", restrictions).Rows)
                    {
                        try
                        {
                            existingTables.Add(row.ItemArray[2].ToString());
                        }
                        catch (Exception objERX)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", objERX.Message);
                        }
                    }

                    // The statement below also carries "If not exists", so a table missing from
                    // the listing but present in the database is left as it is.
                    if (!existingTables.Contains(tableName))
                    {
                        if (tableName == "Cache_UserAttributeMailbox")
                        {
                            // The format string uses only {1}, so the table name comes from the
                            // second argument. Columns are declared nvarchar without a length,
                            // which SQLite stores with text affinity.
                            strTableQuery = string.Format(
                            @"CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                        else
                        {
                            strTableQuery = string.Format(
                            @"CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                        }
                    }
                    using (SQLite.SQLiteCommand cmd = new SQLite.SQLiteCommand(strTableQuery, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SQLite.SQLiteCommand cmd = new SQLite.SQLiteCommand(string.Format(@"SELECT Max([Session Index]) FROM [{0}]", tableName), conn))
                    {
                        // SQLite hands the value back as an object, so it is turned into text and
                        // parsed; an empty table gives no number to parse, the error is logged and
                        // LoadCount keeps its earlier value.
                        try
                        {
                            //check the already existing session index                            
                            LoadCount = int.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }
                    using (SQLite.SQLiteCommand cmd = new SQLite.SQLiteCommand(string.Format(@"SELECT Max([Current Date]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            // The stored Current Date text must parse with DateTime.Parse under
                            // the current culture. Otherwise the error is logged and lastFetchTime is left
                            // as it was.
                            lastFetchTime = DateTime.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
                        }
                    }                   
                }

                // The label is updated on the UI thread because this method may run off it. Invoke
                // blocks until the update is done. If no date was read, lastFetchTime's existing value is
                // shown.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    lblLastSync.Content = lastFetchTime.ToString();
                }));
            }
            catch (Exception ex)
            {
                // Any exception not handled inside a branch, including failed casts, schema reads
                // or CREATE statements, ends here, is logged under "TableCreate" and leaves
                // lblLastSync unchanged.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }

        /// <summary>
        /// Returns every row of tableName whose Session Index equals the table's highest Session
        /// Index, so only the most recent cached load is read back. strMatch is appended after AND
        /// as raw SQL; for example "[Alias] = 'x'" gives "... FROM T) AND [Alias] = 'x'". On any
        /// error the message is logged and the empty or partly filled DataTable is returned, so a
        /// failure and an empty result look alike to the caller.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, System.Data.SqlClient.SqlConnection conn, string strMatch)
        {
            DataTable dt = new DataTable();
            string strFilter = string.Empty;
            try
            {
                // Only the empty string skips the filter; any other value, null included, is
                // placed after AND.
                if (strMatch != "")
                    strFilter = string.Format(" AND {0}", strMatch);

                // CommandTimeout 0 lets the query run without a time limit. The inner SELECT MAX
                // picks the session number, and the IN test keeps every row carrying that number.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(string.Format(@"SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, strFilter), conn) { CommandTimeout = 0 };
                System.Data.SqlClient.SqlDataAdapter ad = new System.Data.SqlClient.SqlDataAdapter(cmd);
                ad.Fill(dt);
                // The connection is closed after the fill, so a caller that reuses it has to open
                // it again; when Fill throws, Close is skipped and the connection keeps its state.
                conn.Close();
                ad.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// SQLite overload with the same query shape, filter rule and error handling as the SQL
        /// Server version; overload resolution picks it from the connection's type.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SQLite.SQLiteConnection conn, string strMatch)
        {
            DataTable dt = new DataTable();
            string strFilter = string.Empty;
            try
            {
                if (strMatch != "")
                    strFilter = string.Format(" AND {0}", strMatch);

                SQLite.SQLiteCommand cmd = new SQLite.SQLiteCommand(string.Format(@"SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, strFilter), conn) { CommandTimeout = 0 };
                SQLite.SQLiteDataAdapter ad = new SQLite.SQLiteDataAdapter(cmd);
                ad.Fill(dt);
                conn.Close();
                ad.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// OLE DB counterpart of getRecordsFromSql: the same newest-session query, the same AND
        /// filter rule, and the connection closed after filling. Errors are logged under
        /// "getRecordsFromMdb" and the table built so far is returned.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDb.OleDbConnection conn, string strMatch)
        {
            DataTable dt = new DataTable();
            string strFilter = string.Empty;
            try
            {
                if (strMatch != "")
                    strFilter = string.Format(" AND {0}", strMatch);

                OleDb.OleDbCommand cmd = new OleDb.OleDbCommand(string.Format(@"SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, strFilter), conn) { CommandTimeout = 0 };
                OleDb.OleDbDataAdapter ad = new OleDb.OleDbDataAdapter(cmd);
                ad.Fill(dt);
                conn.Close();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Reports whether the system default proxy has an address. When the default proxy has no
        /// address the resulting exception is caught and the answer is false, as it is when the URI
        /// text is empty.
        /// </summary>
        private bool ProxyAvailable()
        {
            bool ret = false;
            try
            {
                if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    ret = true;
                }
            }
            catch(Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds the list from GroupSelectionColl, sorted by key, with every row ticked. Each
        /// value array is read by position: 0 name, 1 e-mail, 2 distinguished name, 3 alias, 4
        /// identity, 5 type; entries a value lacks read as empty.
        /// </summary>
        private void LoadExistingGroups()
        {
            try
            {
                // cols1 is filled inside the second Invoke and assigned as ItemsSource once at the
                // end, so the list is replaced in a single step.
                List<ListviewCol> cols1 = new List<ListviewCol>();
                int intCount = 0;

                // Clear the items.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // Clearing ItemsSource first detaches the old rows, so nothing from an earlier
                    // load stays on screen if building the new list fails.
                    lvwGroupNames.ItemsSource = null;
                }));

                // Keys are copied out first and sorted with the default string comparer inside the
                // UI call; each key's array is then looked up in the dictionary again.
                List<string> strRecipients = new List<string>();
                foreach (var keyValue in GroupSelectionColl)
                {
                    strRecipients.Add(keyValue.Key.ToString());
                }

                this.Dispatcher.Invoke((Action)(() =>
                {
                    foreach (var type in strRecipients.OrderBy(i => i))
                    {
                        // An empty key is skipped, so a blank entry in GroupSelectionColl never
                        // shows as a row.
                        if (type ==
                        "")
                            continue;

                        // The pages hand back what OK gave them (four entries); missing ones
                        // read as empty.
                        string[] values = GroupSelectionColl[type];
                        // at(i) covers a null array and short arrays: with a four-entry array,
                        // at(4) and at(5) return empty, so MBIdentity and MBType are blank for
                        // that row.
                        Func<int, string> at = i => values != null && values.Length > i ? values[i] : string.Empty;
                        // Tag holds the e-mail address, the same value the checkbox handlers match
                        // against MBEmailAddress. MBItem true shows every restored group as
                        // ticked, and MBColor "None" differs from the "Yes" and "No" values the
                        // search sets.
                        ListviewCol col1 = new ListviewCol()
                        {
                            Tag = at(1),
                            MBItem = true,
                            MBName = at(0),
                            MBEmailAddress = at(1),
                            MBDistingName = at(2),
                            MBAlias = at(3),
                            MBIdentity = at(4),
                            MBType = at(5),
                            MBColor = "None"
                        };
                        cols1.Add(col1);
                        intCount++;

                    }

                    lvwGroupNames.ItemsSource = cols1;
                }));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadExistingGroups", ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing here leaves RecipientCollection untouched, so it keeps whatever value it
            // had.
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // RecipientCollection is replaced before the count check, so pressing OK with nothing
            // selected leaves it empty rather than holding an earlier selection.
            RecipientCollection = new Dictionary<string, string[]>();

            // IsChecked is a nullable bool; only true stores UseSameMailbox as true, and both
            // false and an indeterminate state store false.
            if(chkUseSameMailbox.IsChecked == true)
            { 
                Support.Valuestore.UseSameMailbox = true;
            }
            else
            {
                Support.Valuestore.UseSameMailbox = false;
            }

            if (GroupCollection.Count > 0)
            {
                foreach (var item in GroupCollection)
                {
                    // Each entry is copied into a new four-element array under the same key, so
                    // later adds or removals in GroupCollection do not change what the caller
                    // receives. The checkbox handlers store values in the order name, e-mail,
                    // type, identity.
                    RecipientCollection.Add(item.Key, new string[] { item.Value[0], item.Value[1], item.Value[2], item.Value[3] });
                }
                // The dialog closes only when at least one group is chosen; otherwise the warning
                // below keeps it open.
                Close();

            }
            else
            {
                MessageBox.Show("Select atleast one group to proceed", "Group Picker", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void img_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // The hand cursor is set application-wide through Mouse.OverrideCursor;
                // img_MouseLeave sets it back to null.
                Mouse.OverrideCursor = Cursors.Hand;
                ListBoxItem lb1 = sender as ListBoxItem;
                // Only items with a Tag show the icon, which is taken to be the second child of
                // the item's Grid. A sender that is not a ListBoxItem, or content that is not a
                // Grid, throws and is logged after the cursor has already changed.
                if (lb1.Tag != null)
                {
                    Grid g1 = lb1.Content as Grid;
                    if (g1.Children.Count > 1)
                    {
                        System.Windows.Controls.Image img1 = g1.Children[1] as System.Windows.Controls.Image;
                        img1.Visibility = Visibility.Visible;
                    }
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupPickerDialog", "ListBoxItem_MouseEnter", ex.Message);
            }
        }

        private void img_MouseLeave(object sender, MouseEventArgs e)
        {

            try
            {
                Mouse.OverrideCursor = null;
                ListBoxItem lb1 = sender as ListBoxItem;
                if (lb1.Tag != null)
                {
                    Grid g1 = lb1.Content as Grid;
                    if (g1.Children.Count > 1)
                    {
                        System.Windows.Controls.Image img1 = g1.Children[1] as System.Windows.Controls.Image;
                        // Hidden, unlike Collapsed, keeps the image's layout space, so the row
                        // does not shift when the icon disappears.
                        img1.Visibility = Visibility.Hidden;
                    }
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupPickerDialog", "ListBoxItem_MouseLeave", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the rows now shown, keeping every row and its tick state,
        /// and marks matches with MBColor "Yes" and the rest "No". The test is a case-insensitive
        /// substring match on the name first and then on the e-mail address; for example the search
        /// "sal" marks "Sales Team". An empty search box resets every row to "No" and, since
        /// nothing was found, also shows the "No object found" message.
        /// </summary>
        private void btnSearchGroups_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool foundobj = false;
                List<ListviewCol> cols1 = new List<ListviewCol>();

                string search = txtSearch.Text.Trim();

                foreach (ListviewCol item in lvwGroupNames.Items)
                {
                    try
                    {
                        if (search != "")
                        {
                            // Lower-casing both sides gives the case-insensitive test; a row whose
                            // name matches never has its e-mail checked.
                            if (item.MBName.ToLower().Contains(search.ToLower()))
                            {
                                ListviewCol col1 = new ListviewCol()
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
                                cols1.Add(col1);
                                foundobj = true;
                            }
                            else if (item.MBEmailAddress.ToLower().Contains(search.ToLower()))
                            {
                                ListviewCol col1 = new ListviewCol()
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
                                cols1.Add(col1);
                                foundobj = true;
                            }
                            else
                            {
                                ListviewCol col1 = new ListviewCol()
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
                                cols1.Add(col1);
                            }
                        }
                        else
                        {
                            ListviewCol col1 = new ListviewCol()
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
                            cols1.Add(col1);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A row that throws, for example one with a null MBName, is logged and
                        // left out of the rebuilt list, so it disappears from the view after this
                        // search.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchGroups_Click", ex.Message);
                    }
                }

                // The rows are new objects, but their e-mail addresses are unchanged, so
                // GroupCollection keys still match them.
                lvwGroupNames.ItemsSource = cols1;
                if (!foundobj)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchGroups_Click", ex.Message);
            }
        }

        /// <summary>
        /// Adds the ticked row to GroupCollection, keyed by its e-mail address, which the
        /// checkbox's Tag has to carry. When the number of selected groups reaches the number of
        /// rows, the select-all box is ticked as well.
        /// </summary>
        private void chkIndividual_Checked(object sender, RoutedEventArgs e)
        {
            lblSelectedCount.Visibility = Visibility.Visible;
            CheckBox chk = sender as CheckBox;
            string tagval = chk.Tag.ToString();
            // Every shown row whose e-mail equals the Tag is added, stored as name, e-mail, type,
            // identity, the order btnOk_Click later copies.
            var rows = lvwGroupNames.Items.Cast<ListviewCol>().Where(i => i.MBEmailAddress == tagval);

            if (rows.ToList().Count > 0)
            {
                foreach (var item in rows.ToList())
                {
                    GroupCollection.Add(item.MBEmailAddress, new string[] { item.MBName, item.MBEmailAddress, item.MBType, item.MBIdentity });
                }
            }

            if(lvwGroupNames.Items.Count == GroupCollection.ToList().Count)
            {
                // The select-all Checked handler is detached while the box is ticked; otherwise
                // ChkGroups_Checked would run, clear GroupCollection and rebuild the whole list.
                // Example: with three rows, ticking the third box makes the count 3 of 3 and ticks
                // select-all without that rebuild.
                chkSelectAll.Checked -= ChkGroups_Checked;
                chkSelectAll.IsChecked = true;
                chkSelectAll.Checked += ChkGroups_Checked;
            }

            lblSelectedCount.Content = string.Format("{0} group(s) selected.", GroupCollection.Count);
        }

        /// <summary>
        /// Removes the row's e-mail key from GroupCollection and, as soon as the selection is
        /// smaller than the row count, unticks select-all.
        /// </summary>
        private void ChkIndividual_Unchecked(object sender, RoutedEventArgs e)
        {
            lblSelectedCount.Visibility = Visibility.Visible;
            CheckBox chk = sender as CheckBox;
            string tagval = chk.Tag.ToString();
            var rows = lvwGroupNames.Items.Cast<ListviewCol>().Where(i => i.MBEmailAddress == tagval);
            if (rows.ToList().Count > 0)
            {
                foreach (var item in rows.ToList())
                {
                    GroupCollection.Remove(item.MBEmailAddress);
                }
            }
            if (lvwGroupNames.Items.Count != GroupCollection.ToList().Count)
            {
                // The Unchecked handler is detached for the same reason: ChkGroups_Unchecked would
                // otherwise clear every selection instead of dropping just this one.
                chkSelectAll.Unchecked -= ChkGroups_Unchecked;
                chkSelectAll.IsChecked = false;
                chkSelectAll.Unchecked += ChkGroups_Unchecked;
            }

            lblSelectedCount.Content = string.Format("{0} group(s) selected.", GroupCollection.Count);
        }

        /// <summary>
        /// Runs when select-all becomes ticked. It empties GroupCollection, then rebuilds every row
        /// ticked with MBColor "No", which also drops any search highlight, and adds each row to
        /// the selection.
        /// </summary>
        private void ChkGroups_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                lblSelectedCount.Visibility = Visibility.Visible;
                bool? res = chkSelectAll.IsChecked;
                if (res == true)
                {
                    // Clearing first means keys already added by individual ticks are not added a
                    // second time below.
                    GroupCollection.Clear();
                    List<ListviewCol> cols1 = new List<ListviewCol>();

                    // The rows are projected and fixed by ToList, then copied again into col1;
                    // each copy keeps the e-mail as Tag so the row checkboxes still map to
                    // GroupCollection keys.
                    foreach (var item in lvwGroupNames.Items.Cast<ListviewCol>().Select(i => new ListviewCol()
                    {
                        Tag = i.MBEmailAddress,
                        MBItem = true,
                        MBName = i.MBName,
                        MBEmailAddress = i.MBEmailAddress,
                        MBDistingName = i.MBDistingName,
                        MBAlias = i.MBAlias,
                        MBIdentity = i.MBIdentity,
                        MBType = i.MBType,
                        MBColor = "No"
                    }).ToList())
                    {
                        ListviewCol col1 = new ListviewCol()
                        {
                            Tag = item.MBEmailAddress,
                            MBItem = true,
                            MBName = item.MBName,
                            MBEmailAddress = item.MBEmailAddress,
                            MBDistingName = item.MBDistingName,
                            MBAlias = item.MBAlias,
                            MBIdentity = item.MBIdentity,
                            MBType = item.MBType,
                            MBColor = "No"
                        };
                        cols1.Add(col1);

                        // Stored in the same name, e-mail, type, identity order as
                        // chkIndividual_Checked, so btnOk_Click reads both the same way.
                        GroupCollection.Add(item.MBEmailAddress, new string[] { item.MBName, item.MBEmailAddress, item.MBType, item.MBIdentity });
                    }

                    lvwGroupNames.ItemsSource = cols1;

                    lblSelectedCount.Content = string.Format("{0} group(s) selected.", GroupCollection.Count);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ex.Message);
            }

        }

        /// <summary>
        /// Reverse of ChkGroups_Checked: when select-all is cleared, the selection is emptied and
        /// every row is rebuilt unticked, so the label then reads "0 group(s) selected.".
        /// </summary>
        private void ChkGroups_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                lblSelectedCount.Visibility = Visibility.Visible;
                bool? res = chkSelectAll.IsChecked;
                // IsChecked must be exactly false; an indeterminate state changes nothing here.
                if (res == false)
                {
                    GroupCollection.Clear();
                    List<ListviewCol> cols1 = new List<ListviewCol>();

                    foreach (var item in lvwGroupNames.Items.Cast<ListviewCol>().Select(i => new ListviewCol()
                    {
                        Tag = i.MBEmailAddress,
                        MBItem = false,
                        MBName = i.MBName,
                        MBEmailAddress = i.MBEmailAddress,
                        MBDistingName = i.MBDistingName,
                        MBAlias = i.MBAlias,
                        MBIdentity = i.MBIdentity,
                        MBType = i.MBType,
                        MBColor = "No"
                    }).ToList())
                    {
                        cols1.Add(item);
                    }

                    lvwGroupNames.ItemsSource = cols1;
                    lblSelectedCount.Content = string.Format("{0} group(s) selected.", GroupCollection.Count);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", ex.Message);
            }
        }

        /// <summary>
        /// Fixes the list height at 265 and shows the refresh box before GroupsLoading runs, then
        /// shows the found-count label and passes an empty string to lblRefreshStatusValue.
        /// </summary>
        private void chkRefreshAll_Checked(object sender, RoutedEventArgs e)
        {
            lvwGroupNames.Height = 265;
            chkRefreshAll.Visibility = Visibility.Visible;
            GroupsLoading();
            lblFoundCount.Visibility = Visibility.Visible;
            lblRefreshStatusValue("");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Empties the list on the UI thread, then decides where groups come from: cached rows in
        /// sourceRows are either shown again or discarded for a fresh load on a worker thread.
        /// </summary>
        private void FetchGroupsFromSource()
        {
            try
            {
                // Errors from clearing the list are swallowed so the decision below still runs.
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        lvwGroupNames.ItemsSource = null;
                    }));
            }
            catch { }

            // The question is only asked when sourceRows already holds rows. With no rows, nothing is
            // loaded here.
            if (sourceRows.Rows.Count > 0)
            {
                if (MessageBox.Show("Do you want to load groups from local database?", "Groups", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    // Choosing No discards the cached rows and reloads on reloadWorker. DynCallAll runs on a
                    // worker thread and RunDynCallAll runs when it finishes.
                    sourceRows.Clear();
                    RefreshAllGroups = false;
                    reloadWorker = new System.ComponentModel.BackgroundWorker();
                    reloadWorker.DoWork += new DoWorkEventHandler(DynCallAll);
                    reloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunDynCallAll);
                    reloadWorker.RunWorkerAsync();
                }
                else
                {
                    if (sourceRows.Rows.Count > 0)
                    {
                        List<ListviewCol> listviewcollection = new List<ListviewCol>();
                        // AllGroupColl is replaced by a new empty dictionary, so nothing from an
                        // earlier collection is in it when LoadGroupsFromTable is called.
                        AllGroupColl = new Dictionary<string, string[]>();

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            // LoadGroupsFromTable runs inside Invoke on the UI thread and receives
                            // the empty list created above.
                            LoadGroupsFromTable(listviewcollection);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Lets the Space key toggle the checkbox of the selected row while focus is on the list
        /// rather than on a checkbox.
        /// </summary>
        private void lvwGroupNames_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    // A CheckBox already toggles itself on Space, so acting here as well would
                    // flip it twice.
                    if (!(e.OriginalSource is CheckBox))
                    {
                        int index1 = lvwGroupNames.SelectedIndex;

                        ListViewItem lvitm = (ListViewItem)this.lvwGroupNames.ItemContainerGenerator.ContainerFromIndex(index1);
                        // The checkbox named chkGridBox is looked up in the selected row's visual
                        // tree; setting IsChecked raises its Checked or Unchecked event, as a
                        // mouse click would.
                        CheckBox chk1 = this.FindVisualChild<CheckBox>(lvitm, "chkGridBox");

                        if (chk1.IsChecked == true)
                            chk1.IsChecked = false;
                        else
                            chk1.IsChecked = true;
                    }
                }
            }
            catch(Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedGroups_PreviewKeyDown", ex.Message);
            }
        }
    }
}
