/*
 * Shows a WPF dialog that lists every user from the latest stored session with a check box each,
 * so that the members or owners of one group can be picked. The constructor loads the group's
 * "Members" or "Owners" column. Each comma-separated name in it is resolved to a mail address
 * through grdUserTable, shown checked, and recorded in lstAddedValues and lstCheckValues;
 * RemainingProperty then appends every other user unchecked. Ticking boxes edits lstAddedValues,
 * and both the search and the reset button rebuild the list against it. Every database read gets
 * its connection from a settings XML found through getLogFOlder and branches on a type code: 0 is
 * OleDb, 1 is SQL Server, 2 is SQLite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using MailSuite.Support;
using PelveraErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for MemberPicker.xaml
    /// </summary>
    /// 
    public partial class MemberPicker : Window
    {
        /// <summary>
        /// Module name passed to the error log by most handlers in this class.
        /// </summary>
        string ModuleNames = "MemberPicker";
        /// <summary>
        /// Set only by the constructor. With "Members" or "Owners" it picks the loader and later
        /// the reset path; any other value loads nothing and makes btnImage_Click do nothing.
        /// </summary>
        string PropertyName = string.Empty;
        public Dictionary<string, string> dicSeltValues = new Dictionary<string, string>();
        /// <summary>
        /// Mail addresses currently selected. The loaders seed it, CheckBox_Checked appends to it,
        /// and CheckBox_NotChecked removes the first equal entry. It is a List, so an address added
        /// twice stays present until removed twice.
        /// </summary>
        public List<string> lstAddedValues = new List<string>();
        /// <summary>
        /// Every row of the latest session, filled by LoadMembers or LoadOwners. All later name and
        /// address lookups read it, so if it was never filled they all resolve to empty strings.
        /// </summary>
        DataTable grdUserTable = new DataTable();
        /// <summary>
        /// Addresses selected when the dialog was loaded; nothing after the loaders changes it, so
        /// it keeps the starting selection next to lstAddedValues.
        /// </summary>
        public List<string> lstCheckValues = new List<string>();

        /// <summary>
        /// drRow must contain "Display Name" and the column named by PropName; indexing a missing
        /// column throws before any list is shown.
        /// </summary>
        public MemberPicker(DataRow drRow, string PropName)
        {
            // Must run first, because the loaders write to lblUserDynName and lvwUserDisplay,
            // which are created here.
            InitializeComponent();
            this.PropertyName = PropName;
            if (PropName == "Members")
            {
                LoadMembers(drRow);
            }
            else if (PropName == "Owners")
            {
                LoadOwners(drRow);
            }


        }
        /// <summary>
        /// Fills grdUserTable, lists the group's current members checked at the top, and then lets
        /// RemainingProperty append all other users unchecked. The resulting list is the view's
        /// ItemsSource.
        /// </summary>
        public void LoadMembers(DataRow drMem)
        {
            //Show Members based on Group
            lblUserDynName.Content = "Showing Members of " + drMem["Display Name"].ToString();
            List<ListViewProperties> lstFillValues = new List<ListViewProperties>();
            // For "Ann, Bob" this yields "Ann" and " Bob"; the lookup trims " Bob" but the row
            // keeps the untrimmed text as its DisplayName.
            string[] strSplitValueMem = drMem["Members"].ToString().Split(',');
            // Only rows are cleared, so a second load does not mix sessions; the column schema
            // stays in place for Fill to reuse.
            grdUserTable.Rows.Clear();
            string strNotUp = string.Empty;
            string strTbl = "GetManagedByUser_tbl";

            SPOnlineReporter.DatabaseSettings DbSettings = new SPOnlineReporter.DatabaseSettings();
            string strLogPath = MemberPicker.getLogFOlder();
            // ServerSettings.XML sits in a settings subfolder of whatever folder getLogFOlder
            // returns.
            string strServerSettingsPath = string.Format("{0}\\{1}\\{2}.XML", strLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string strDbServer = string.Empty, strDbDatabase = string.Empty, strDbUserName = string.Empty;
            short iAuthenticn = 0, iDbType = 0;
            // Returns the connection as object and reports its kind through iDbType by ref. If the
            // object's runtime type differs from the branch taken, the cast below throws; nothing
            // here catches it, so the exception leaves the constructor.
            object conn = DbSettings.GetSqlServerSettingsFromXML(strServerSettingsPath, ref iAuthenticn, ref strDbServer, ref strDbDatabase, ref strDbUserName, ref iDbType,Valuestore.TenantName);
            // A type code other than 0, 1 or 2 runs no query, leaving grdUserTable empty, so every
            // member shows with an empty address.
            if (iDbType == 0)
            {
                OleDbConnection oleDbConn = (OleDbConnection)conn;
                // Keeps only rows of the highest MSession IndexID. If stored ids are 3, 4 and 4,
                // just the two rows with 4 are read.
                using (OleDbCommand objSelect = new OleDbCommand("select * from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " )", oleDbConn))
                {
                    using (OleDbDataAdapter da = new OleDbDataAdapter(objSelect))
                    {
                        // Fill opens a closed connection for the duration of the read and closes
                        // it again, so the connection need not be opened beforehand.
                        da.Fill(grdUserTable);
                    }
                }
            }
            else if (iDbType == 1)
            {
                SqlConnection Connection = (SqlConnection)conn;
                using (SqlCommand objSelect = new SqlCommand("select * from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " )", Connection))
                {
                    using (SqlDataAdapter work = new SqlDataAdapter(objSelect))
                    {
                        work.Fill(grdUserTable);

                    }
                }
            }
            else if (iDbType == 2)
            {
                SQLiteConnection Connection = (SQLiteConnection)conn;
                using (SQLiteCommand objSelect = new SQLiteCommand("select * from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " )", Connection))
                {
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter(objSelect))
                    {
                        da.Fill(grdUserTable);
                    }
                }
            }

            // An empty column splits into a single empty string; this test skips the loop instead
            // of adding one blank row.
            if (strSplitValueMem[0].ToString() != "")
            {
                foreach (string strMgd in strSplitValueMem)
                {
                    try
                    {
                        string strGetEmailAddress = string.Empty;
                        // The query runs lazily when Count is called, inside the try, so a null
                        // display name throws there and only that member is skipped and logged.
                        var result = from row in grdUserTable.AsEnumerable()
                                     where row.Field<string>("Display Name") == strMgd.Trim()
                                     select row.Field<string>("Mail Address");
                        // An address is taken only for exactly one match. Zero matches, or two
                        // users sharing the display name, leave it empty.
                        if (result.Count() == 1)
                        {
                            strGetEmailAddress = result.ElementAt(0);

                        }
                        ListViewProperties dr = new ListViewProperties()
                        {
                            isNotify = true,
                            EmailAddress = strGetEmailAddress,
                            DisplayName = strMgd,
                        };
                        lstFillValues.Add(dr);
                        // Both lists receive the same address, including an empty one when the
                        // name did not resolve.
                        lstAddedValues.Add(strGetEmailAddress);
                        lstCheckValues.Add(strGetEmailAddress);
                        // Builds a SQL list of quoted addresses with inner quotes doubled: A and
                        // O'B give 'A','O''B', and the final comma is trimmed off at the call
                        // below.
                        strNotUp += "'" + strGetEmailAddress.Trim().Replace("'", "''") + "',";
                    }
                    catch (Exception e)
                    {
                        PelveraErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleNames, "LoadMembers", e.Message);
                    }
                }
            }
            // Appends everyone whose address is not in that list, so checked members come first
            // and unchecked users follow.
            RemainingProperty(strNotUp.TrimEnd(','), ref lstFillValues);
            lvwUserDisplay.ItemsSource = lstFillValues;
        }

        /// <summary>
        /// Rebuilds the view from lstAddedValues after a search, putting the current selection
        /// first and checked. It resolves display names from addresses instead of the reverse used
        /// at load time.
        /// </summary>
        public void LoadSearchMembers()
        {
            string strNotUp = string.Empty;
            // ItemsSource is cleared first, because WPF throws on Items.Clear while an ItemsSource
            // is in use.
            this.lvwUserDisplay.ItemsSource = null;
            this.lvwUserDisplay.Items.Clear();

            List<ListViewProperties> lstFillValues = new List<ListViewProperties>();
            // Iterates over a copy, so check events fired while the view rebinds cannot change the
            // collection being enumerated.
            string[] strUpdate = lstAddedValues.ToArray();
            foreach (string strMgd in strUpdate)
            {
                try
                {
                    string strDisplayName = string.Empty;
                    // Reverse lookup by mail address, again using the result only on exactly one
                    // match; otherwise the row shows an empty display name.
                    var result = from row in grdUserTable.AsEnumerable()
                                 where row.Field<string>("Mail Address") == strMgd.Trim()
                                 select row.Field<string>("Display Name");
                    if (result.Count() == 1)
                    {
                        strDisplayName = result.ElementAt(0);
                    }
                    ListViewProperties dr = new ListViewProperties()
                    {
                        isNotify = true,
                        EmailAddress = strMgd,
                        DisplayName = strDisplayName
                    };
                    lstFillValues.Add(dr);
                    // Uses the stored address itself, not a looked-up one, so the exclusion list
                    // matches exactly what is selected.
                    strNotUp += "'" + strMgd.Trim().Replace("'", "''") + "',";


                }
                catch (Exception e)
                {
                    PelveraErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleNames, "LoadSearchMembers", e.Message);
                }
            }
           
            RemainingProperty(strNotUp.TrimEnd(','), ref lstFillValues);
            lvwUserDisplay.ItemsSource = lstFillValues;


         
            // Restores the search controls that btnSearch_Click disabled and hides this reset
            // button until the next search.
            btnImage.Visibility = Visibility.Hidden;
            btnSearch.IsEnabled = true;
            txtSearchValue.IsEnabled = true;
            txtSearchValue.Clear();

        }

        /// <summary>
        /// Queries display names of the latest session whose address is outside strSelect. It
        /// appends each as an unchecked row to lstFillValues, resolving the address through
        /// grdUserTable, which the caller must have filled first.
        /// </summary>
        private void RemainingProperty(String strSelect, ref List<ListViewProperties> lstFillValues)
        {
            string strCommandText = string.Empty;
            string strTbl = "GetManagedByUser_tbl";
            DataTable grdTable = new DataTable();
            object objReturn = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
            SPOnlineReporter.DatabaseSettings DbSettings = new SPOnlineReporter.DatabaseSettings();
            string strLogPath = MemberPicker.getLogFOlder();
            string strServerSettingsPath = string.Format("{0}\\{1}\\{2}.XML", strLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string strDbServer = string.Empty, strDbDatabase = string.Empty, strDbUserName = string.Empty;
            short iAuthenticn = 0, iDbType = 0;
            object conn = DbSettings.GetSqlServerSettingsFromXML(strServerSettingsPath, ref iAuthenticn, ref strDbServer, ref strDbDatabase, ref strDbUserName, ref iDbType,Valuestore.TenantName);
           
            // No selection means no filter, since an empty NOT IN list is not valid SQL; every
            // user of the session is then listed unchecked.
            if (strSelect != "")
            {
                // By SQL rules a row whose Mail Address is NULL fails NOT IN against a non-empty
                // list, so such users appear only when nothing is selected.
                strCommandText = "select [Display Name] from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " ) and [Mail Address] NOT IN ( " + strSelect + " )";
            }
            else
            {
                strCommandText = "select [Display Name] from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " )";
            }
            // Same type-code dispatch as the loaders; an unknown code leaves grdTable empty and
            // adds no rows.
            if (iDbType == 0)
            {
                OleDbConnection oleDbConn = (OleDbConnection)conn;
                SqlConnection Connection = new SqlConnection();
                using (OleDbCommand objSelect = new OleDbCommand(strCommandText, oleDbConn))
                {
                    using (OleDbDataAdapter da = new OleDbDataAdapter(objSelect))
                    {
                        da.Fill(grdTable);
                    }
                }
            }
            else if (iDbType == 1)
            {
                SqlConnection Connection = (SqlConnection)conn;
                OleDbConnection oleDbConn = new OleDbConnection();
                using (SqlCommand objSelect = new SqlCommand(strCommandText, Connection))
                {
                    using (SqlDataAdapter work = new SqlDataAdapter(objSelect))
                    {
                        work.Fill(grdTable);

                    }
                }
            }
            else if (iDbType == 2)
            {
                SQLiteConnection Connection = (SQLiteConnection)conn;
                OleDbConnection oleDbConn = new OleDbConnection();
                using (SQLiteCommand objSelect = new SQLiteCommand(strCommandText, Connection))
                {
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter(objSelect))
                    {
                        da.Fill(grdTable);
                    }
                }
            }
            // Reads the Display Name column by name; a null value makes Trim throw inside the lazy
            // query, so that user is logged and skipped.
            foreach (string strMgd in grdTable.AsEnumerable().Select(row => row.Field<string>("Display Name")))
            {
                try
                {
                    string strGetEmailAddress = string.Empty;
                    var result = from row in grdUserTable.AsEnumerable()
                                 where row.Field<string>("Display Name") == strMgd.Trim()
                                 select row.Field<string>("Mail Address");
                    // Display names shared by several users resolve to an empty address here, even
                    // though the SQL filter already excluded or included them by address.
                    if (result.Count() == 1)
                    {
                        strGetEmailAddress = result.ElementAt(0);

                    }
                    ListViewProperties dr = new ListViewProperties()
                    {
                        isNotify = false,
                        EmailAddress = strGetEmailAddress,
                        DisplayName = strMgd,
                    };
                    lstFillValues.Add(dr);
                }
                catch (Exception e)
                {
                    PelveraErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleNames, "RemainingProperty", e.Message);
                }
            }
        }
        /// <summary>
        /// Same steps as LoadMembers, but reads the group's "Owners" column and trims addresses
        /// before storing them in the two lists.
        /// </summary>
        public void LoadOwners(DataRow drMngBy)
        {
            //Show Owners based on Group
            lblUserDynName.Content = "Showing Owners of " + drMngBy["Display Name"].ToString();
            string strNotUp = string.Empty;

            grdUserTable.Rows.Clear();
            List<ListViewProperties> lstFillValues = new List<ListViewProperties>();
            string strOwner = string.Empty;
            string strTbl = "GetManagedByUser_tbl";

            SPOnlineReporter.DatabaseSettings DbSettings = new SPOnlineReporter.DatabaseSettings();
            string strLogPath = MemberPicker.getLogFOlder();
            string strServerSettingsPath = string.Format("{0}\\{1}\\{2}.XML", strLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string strDbServer = string.Empty, strDbDatabase = string.Empty, strDbUserName = string.Empty;
            short iAuthenticn = 0, iDbType = 0;
            object conn = DbSettings.GetSqlServerSettingsFromXML(strServerSettingsPath, ref iAuthenticn, ref strDbServer, ref strDbDatabase, ref strDbUserName, ref iDbType,Valuestore.TenantName);
          
            if (iDbType == 0)
            {
                OleDbConnection oleDbConn = (OleDbConnection)conn;
                using (OleDbCommand objSelect = new OleDbCommand("select * from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " )", oleDbConn))
                {
                    using (OleDbDataAdapter da = new OleDbDataAdapter(objSelect))
                    {
                        da.Fill(grdUserTable);
                    }
                }
            }
            else if (iDbType == 1)
            {
                SqlConnection Connection = (SqlConnection)conn;
                using (SqlCommand objSelect = new SqlCommand("select * from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " )", Connection))
                {
                    using (SqlDataAdapter work = new SqlDataAdapter(objSelect))
                    {
                        work.Fill(grdUserTable);

                    }
                }
            }
            else if (iDbType == 2)
            {
                SQLiteConnection Connection = (SQLiteConnection)conn;
                using (SQLiteCommand objSelect = new SQLiteCommand("select * from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " )", Connection))
                {
                    using (SQLiteDataAdapter da = new SQLiteDataAdapter(objSelect))
                    {
                        da.Fill(grdUserTable);
                    }
                }
            }


            // Split on commas; the first element is empty only when the column is empty.
            string[] strOldSplitVal = drMngBy["Owners"].ToString().Split(',');
            if (strOldSplitVal[0].ToString() != "")
            {
                foreach (string strOwn in strOldSplitVal)
                {
                    try
                    {
                        string strEmailAddress = string.Empty;
                        var result = from row in grdUserTable.AsEnumerable()
                                     where row.Field<string>("Display Name") == strOwn.Trim()
                                     select row.Field<string>("Mail Address");
                        if (result.Count() == 1)
                        {
                            strEmailAddress = result.ElementAt(0);

                        }
                        ListViewProperties dr = new ListViewProperties()
                        {
                            isNotify = true,
                            EmailAddress = strEmailAddress,
                            DisplayName = strOwn,
                        };
                        lstFillValues.Add(dr);



                        // Trimmed here, which the members path does not do before storing.
                        lstAddedValues.Add(strEmailAddress.Trim());
                        lstCheckValues.Add(strEmailAddress.Trim());
                        strNotUp += "'" + strEmailAddress.Trim().Replace("'", "''") + "',";


                    }
                    catch (Exception e)
                    {
                        PelveraErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleNames, "LoadOwners", e.Message);
                    }
                }
            }
            RemainingProperty(strNotUp.TrimEnd(','), ref lstFillValues);
            lvwUserDisplay.ItemsSource = lstFillValues;
        }

        /// <summary>
        /// Owners counterpart of LoadSearchMembers, with identical rebuild, exclusion and
        /// control-reset steps.
        /// </summary>
        public void LoadSearchOwners()
        {
            string strNotUp = string.Empty;

            this.lvwUserDisplay.ItemsSource = null;
            this.lvwUserDisplay.Items.Clear();

            List<ListViewProperties> lstFillValues = new List<ListViewProperties>();
            string[] strUpdate = lstAddedValues.ToArray();
            foreach (string strOwn in strUpdate)
            {
                try
                {
                    string strDisplayName = string.Empty;
                    var result = from row in grdUserTable.AsEnumerable()
                                 where row.Field<string>("Mail Address") == strOwn.Trim()
                                 select row.Field<string>("Display Name");
                    if (result.Count() == 1)
                    {
                        strDisplayName = result.ElementAt(0);
                    }

                    ListViewProperties dr = new ListViewProperties()
                    {
                        isNotify = true,
                        DisplayName = strDisplayName,
                        EmailAddress = strOwn,
                    };
                    lstFillValues.Add(dr);
                    // The quoted exclusion list for RemainingProperty, built from the stored
                    // addresses.
                    strNotUp += "'" + strOwn.Trim().Replace("'", "''") + "',";

                }
                catch (Exception e)
                {
                   PelveraErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleNames, "LoadSearchOwners", e.Message);
                }
            }
    
            RemainingProperty(strNotUp.TrimEnd(','), ref lstFillValues);
            lvwUserDisplay.ItemsSource = lstFillValues;

            btnImage.Visibility = Visibility.Hidden;
            btnSearch.IsEnabled = true;
            txtSearchValue.IsEnabled = true;
            txtSearchValue.Clear();
        }

        /// <summary>
        /// Records the ticked row's address, read from the box's Tag. A null Tag throws, and the
        /// exception is ignored, leaving the list unchanged.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = (CheckBox)sender;
                // Appends without a duplicate check; a box raising Checked twice adds the address
                // twice.
                lstAddedValues.Add(chk.Tag.ToString().Trim());
            }

            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Removes one occurrence of the unticked row's address. For owners, the last selected
        /// owner cannot be removed.
        /// </summary>
        private void CheckBox_NotChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = (CheckBox)sender;
                lstAddedValues.Remove(chk.Tag.ToString().Trim());
                if (this.PropertyName == "Owners")
                {
                    // The count is checked after removal, so the warning fires exactly when the
                    // final owner is unticked.
                    if (lstAddedValues.Count == 0)
                    {
                        MessageBox.Show("Owners field cannot be Empty.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Sets the box back to checked so the view still shows one owner.
                        chk.IsChecked = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Shown as a dialog, a false result tells the caller to discard the selection held in
        /// lstAddedValues.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();

        }

        /// <summary>
        /// A true result tells the caller to read lstAddedValues as the new selection.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Lists latest-session users whose display name contains the typed text. Matches that are
        /// already selected come first and checked; the other matches follow unchecked. An empty
        /// box does nothing.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (txtSearchValue.Text != "")
            {
                // Shows the reset button and locks the search box until btnImage_Click restores
                // the full list.
                btnImage.Visibility = Visibility.Visible;
                btnSearch.IsEnabled = false;
                txtSearchValue.IsEnabled = false;
                // Clears the binding before the items, as WPF requires when an ItemsSource is set.
                this.lvwUserDisplay.ItemsSource = null;
                this.lvwUserDisplay.Items.Clear();

                List<ListViewProperties> lstFillValues = new List<ListViewProperties>();
                string strTbl = "GetManagedByUser_tbl";
                DataTable grdTable = new DataTable();
                object objReturn = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                SPOnlineReporter.DatabaseSettings DbSettings = new SPOnlineReporter.DatabaseSettings();
                string strLogPath = MemberPicker.getLogFOlder();
                string strServerSettingsPath = string.Format("{0}\\{1}\\{2}.XML", strLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string strDbServer = string.Empty, strDbDatabase = string.Empty, strDbUserName = string.Empty;
                short iAuthenticn = 0, iDbType = 0;
                object conn = DbSettings.GetSqlServerSettingsFromXML(strServerSettingsPath, ref iAuthenticn, ref strDbServer, ref strDbDatabase, ref strDbUserName, ref iDbType,Valuestore.TenantName);

                // Quotes in the text are doubled, but % and _ are passed through, so a % or _
                // typed by the user still acts as a LIKE wildcard.
                string strCommandText = "select [Display Name], [Mail Address] from " + strTbl + " where [MSession IndexID] IN ( select MAX([MSession IndexID]) from " + strTbl + " ) and [Display Name] LIKE '%" + txtSearchValue.Text.Trim().Replace("'", "''") + "%' ";
                if (iDbType == 0)
                {
                    OleDbConnection oleDbConn = (OleDbConnection)conn;
                    SqlConnection Connection = new SqlConnection();
                    using (OleDbCommand objSelect = new OleDbCommand(strCommandText, oleDbConn))
                    {
                        using (OleDbDataAdapter da = new OleDbDataAdapter(objSelect))
                        {
                            da.Fill(grdTable);
                        }
                    }
                }
                else if (iDbType == 1)
                {
                    SqlConnection Connection = (SqlConnection)conn;
                    OleDbConnection oleDbConn = new OleDbConnection();
                    using (SqlCommand objSelect = new SqlCommand(strCommandText, Connection))
                    {
                        using (SqlDataAdapter work = new SqlDataAdapter(objSelect))
                        {
                            work.Fill(grdTable);

                        }
                    }
                }
                else if (iDbType == 2)
                {
                    SQLiteConnection Connection = (SQLiteConnection)conn;
                    OleDbConnection oleDbConn = new OleDbConnection();
                    using (SQLiteCommand objSelect = new SQLiteCommand(strCommandText, Connection))
                    {
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(objSelect))
                        {
                            da.Fill(grdTable);
                        }
                    }
                }

                // Intersect yields each selected, matching address once, in the order of the query
                // results; for example, a search for "an" returning Ann (selected) and Dan puts
                // Ann here.
                foreach (string strVal in grdTable.AsEnumerable().Select(dr => dr.Field<string>("Mail Address")).ToList().Intersect(lstAddedValues))
                {
                    string strDisplayName = string.Empty;
                    var result = from row in grdUserTable.AsEnumerable()
                                 where row.Field<string>("Mail Address") == strVal.Trim()
                                 select row.Field<string>("Display Name");
                    // Display name comes from grdUserTable by address, so a name shared by several
                    // rows shows empty.
                    if (result.Count() == 1)
                    {
                        strDisplayName = result.ElementAt(0);

                    }
                    ListViewProperties dr = new ListViewProperties()
                    {
                        isNotify = true,
                        DisplayName = strDisplayName,
                        EmailAddress = strVal,
                    };
                    lstFillValues.Add(dr);
                }
                // Second pass over the same results adds only the unselected matches, so no user
                // is listed twice.
                foreach (DataRow dr in grdTable.Rows)
                {
                    try
                    {
                        // Compares the trimmed row address with stored addresses exactly; a stored
                        // address with surrounding spaces is not matched.
                        bool blnSelected = lstAddedValues.Exists(val => val == dr["Mail Address"].ToString().Trim());
                       
                            string strEmailAddress = string.Empty;
                            // The address for an unselected row is looked up by display name, with
                            // the exactly-one rule.
                            var result = from row in grdUserTable.AsEnumerable()
                                         where row.Field<string>("Display Name") == dr["Display Name"].ToString().Trim()
                                         select row.Field<string>("Mail Address");
                            if (result.Count() == 1)
                            {
                                strEmailAddress = result.ElementAt(0);

                            }

                            ListViewProperties dtNew = new ListViewProperties()
                            {
                                isNotify = blnSelected,
                                DisplayName = dr["Display Name"].ToString().Trim(),
                                EmailAddress = strEmailAddress,
                            };
                            if (!blnSelected)
                            {
                                lstFillValues.Add(dtNew);
                            }
                    }
                    catch (Exception ex)
                    {
                        PelveraErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleNames, "RemainingProperty", ex.Message);
                    }
                }
                lvwUserDisplay.ItemsSource = lstFillValues;
            }
        }
        /// <summary>
        /// Converts a value to the representation named by dbfldType. Integer, decimal, double and
        /// boolean types give typed values; the date, time, guid, byte, single and default types
        /// give formatted strings. A null value gives the matching SqlTypes null, except TimeSpan,
        /// which gives a zero TimeSpan.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            try
            {
                if (fieldValue != null)
                {
                    // Only the string type gets its single quotes doubled, before the conversion
                    // switch.
                    if (dbfldType == "System.String")
                    {
                        if (fieldValue.ToString().Contains("'"))
                        {
                            fieldValue = fieldValue.ToString().Replace("'", "''");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PelveraErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }

            // Captured before the switch, so when a parse throws, the caught path returns the
            // input as it stood after quote doubling.
            object objReturn = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    case "System.Int64":

                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlInt64.Null;
                        }

                        else
                        {
                            // Commas and periods are both removed: "1,234.56" becomes "123456" and
                            // parses to 123456.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            objReturn = long.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            System.Text.ASCIIEncoding encoding = new
                            System.Text.ASCIIEncoding();
                            objReturn = encoding.GetBytes(fieldValue.ToString());
                            // An existing byte array is returned as is; any other value becomes
                            // the ASCII bytes of its string form.
                            objReturn = fieldValue as byte[] ?? (byte[])objReturn;
                        }
                        break;

                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // yes, no, 1 and 0 are mapped case-insensitively to true or false
                            // before bool.Parse; any other text must already be true or false, or
                            // the parse throws.
                            if (fieldValue.ToString().ToLower() == "yes")
                            {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToString().ToLower() == "no")
                            {
                                fieldValue = "false";
                            }
                            if (fieldValue.ToString().ToLower() == "1")
                            {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToString().ToLower() == "0")
                            {
                                fieldValue = "false";
                            }
                            objReturn = bool.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.DateTime":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            // Parsed with invariant culture and returned as text in year-month-day
                            // hour:minute:second order, with a 24-hour clock.
                            objReturn = System.Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            objReturn = string.Format("{0}", objReturn);
                        }
                        break;

                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            objReturn = System.Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            objReturn = string.Format("{0}", objReturn);
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are stripped here, so "1,234.5" parses to 1234.5,
                            // keeping the decimal point.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            objReturn = decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            objReturn = double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;


                    case "System.Int32":

                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlInt32.Null;
                        }

                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            objReturn = int.Parse(fieldValue.ToString());
                        }
                        break;

                    case "System.Single":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Parsed with the current culture, then returned as its string form,
                            // not as a float.
                            objReturn = float.Parse(fieldValue.ToString());
                            objReturn = string.Format("{0}", objReturn);
                        }
                        break;

                    case "System.Int16":

                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlInt16.Null;
                        }

                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            objReturn = short.Parse(fieldValue.ToString());
                        }
                        break;


                    case "System.TimeSpan":
                        if (fieldValue == null)
                        {
                            objReturn = new TimeSpan();
                        }
                        else
                        {
                            // Returned as the TimeSpan's string form; a null input instead yields
                            // a zero TimeSpan object.
                            objReturn = System.TimeSpan.Parse(fieldValue.ToString());
                            objReturn = string.Format("{0}", objReturn);
                        }
                        break;

                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {

                            objReturn = byte.Parse(fieldValue.ToString());
                            objReturn = string.Format("{0}", objReturn);
                        }
                        break;

                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            Guid myGuid = Guid.Parse(fieldValue.ToString());
                            objReturn = myGuid;
                            objReturn = string.Format("{0}", objReturn);
                        }
                        break;
                    default:

                        // Any type name not listed, including System.String, returns the value's
                        // string form.
                        if (fieldValue == null)
                        {
                            objReturn = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            objReturn = fieldValue;
                            objReturn = string.Format("{0}", objReturn);
                        }
                        break;

                }

            }
            catch (Exception er)
            {
                PelveraErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", er.Message);
            }

            return objReturn;
        }

        /// <summary>
        /// Reports whether a table exists on the connection matching DBType: 0 uses OleDb, 1 uses
        /// SQL Server, and any other value uses SQLite. The connection must already be open; a null
        /// or closed one, or any exception, gives false.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Int16 DBType)
        {
            bool TableExists = false;
            object result = null;
            try
            {
                if (DBType == 0)
                {
                    if (oledbconn != null && oledbconn.State == System.Data.ConnectionState.Open)
                    {
                        DataTable TablesInDB = null;

                        // Scans the OleDb tables schema for a row whose type is TABLE and whose
                        // name equals TableName exactly.
                        TablesInDB = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int index = 0; index < TablesInDB.Rows.Count; index++)
                        {
                            if (TablesInDB.Rows[index].ItemArray[TablesInDB.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE" && TablesInDB.Rows[index].ItemArray[TablesInDB.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                            {
                                TableExists = true;
                            }

                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    {
                        // sys.tables returns the name when the table exists; ExecuteScalar gives
                        // null when there is no row.
                        SqlCommand cmd = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=" + Common.Quotes(TableName), connection);
                        result = cmd.ExecuteScalar();
                        cmd.Dispose();
                        if (result != null)
                        {
                            // The returned name must also compare equal to TableName; comparing
                            // against a non-string result throws, which the catch turns into
                            // false.
                            if (TableName.CompareTo(result) == 0)
                            {
                                TableExists = true;
                            }
                        }
                    }
                }
                else
                {
                    if (sqliteConn != null && sqliteConn.State == System.Data.ConnectionState.Open)
                    {
                        // sqlite_master lists each table with type 'table'; at most the first
                        // matching name is read.
                        SQLiteCommand command = new SQLiteCommand(string.Format("SELECT name FROM sqlite_master WHERE type = 'table' and name = {0} ORDER BY 1", Common.Quotes(TableName)), sqliteConn);
                        result = command.ExecuteScalar();
                        command.Dispose();
                        if (result != null)
                        {
                            if (TableName.CompareTo(result) == 0)
                            {
                                TableExists = true;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                PelveraErrorLog.ActiveErrorLogWriter.WriteToLog("MemberPicker", "DoesTableExistsInDatabase()", Ex.Message);
            }

            return TableExists;
        }

        /// <summary>
        /// Returns the folder in which the suite keeps its data and creates it if needed.
        /// settings.xml in the fixed config folder can override the default, which lies under the
        /// common documents folder. On any failure it logs and returns whatever path it had
        /// reached, possibly empty.
        /// </summary>
        public static string getLogFOlder()
        {
            string strLogFOlder = string.Empty;
            string strPath = string.Empty;
            string settingsPath = string.Empty;

            try
            {
                // The config folder lives under the machine-wide application data folder and is
                // created if absent, so the settings check below has a place to look.
                strPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");

                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                settingsPath = string.Format("{0}\\settings.xml", strPath);

                // Without settings.xml the default folder is used.
                if (!File.Exists(settingsPath))
                {
                    // If the file "settings.xml" doesn't exist, then take the default log folder
                    strLogFOlder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // If exist, then take the folder path in the file
                    foreach (XElement log in XDocument.Load(settingsPath).Descendants("AppdataFolder"))
                    {
                        // Every AppdataFolder element is read and the last one with a Location
                        // wins. An element without Location throws on Value, which is logged
                        // before moving to the next.
                        try
                        {
                            strLogFOlder = log.Element("Location").Value;
                        }
                        catch (Exception Ex)
                        {
                            PelveraErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", Ex.Message);
                        }
                    }
                }
                // If settings.xml exists but has no usable Location, the path is empty; creating
                // an empty path throws, which is logged, and the empty string is returned.
                if (!Directory.Exists(strLogFOlder))
                {
                    Directory.CreateDirectory(strLogFOlder);
                }
            }
            catch (Exception Ex)
            {
                PelveraErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", Ex.Message);

            }
            return strLogFOlder;
        }

        #region Quotes
        /// <summary>
        /// Wraps text in single quotes with inner quotes doubled, so O'Neil becomes 'O''Neil'; null
        /// or empty returns an empty string without quotes.
        /// </summary>
        public static string Quotes(string varData)
        {
            return string.IsNullOrEmpty(varData) ? "" : "'" + varData.Replace("'", "''") + "'";
        }
        #endregion

        /// <summary>
        /// Reset after a search: rebuilds the full list from the current selection for whichever
        /// column the dialog was opened on.
        /// </summary>
        private void btnImage_Click(object sender, RoutedEventArgs e)
        {
            if (this.PropertyName == "Members")
            {
                LoadSearchMembers();
            }
            else if (this.PropertyName == "Owners")
            {
                LoadSearchOwners();
            }

        }
        /// <summary>
        /// Depth-first search of the visual tree under obj, returning the first descendant of the
        /// given type whose Name matches. Each child's subtree is searched before its next sibling;
        /// null is returned when nothing matches.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem && (((childItem)child) as FrameworkElement).Name.Equals(name)) return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child,name);
                    if (childOfChild != null) return childOfChild;
                }
            }
            return null;
        }
        /// <summary>
        /// Space toggles the check box of the selected row, unless the sender is itself a CheckBox,
        /// so keyboard users can tick rows without clicking.
        /// </summary>
        void lvwUserDisplay_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    if (!(sender is CheckBox))
                    {
                        int Rowindex = this.lvwUserDisplay.SelectedIndex;
                        // No selection gives index -1, and an unrealized row gives no container;
                        // either makes the lookup below throw, which is logged and leaves all
                        // boxes unchanged.
                        ListViewItem myListItem = (ListViewItem)this.lvwUserDisplay.ItemContainerGenerator.ContainerFromIndex(Rowindex);
                        CheckBox myChkBox = (CheckBox)FindVisualChild<CheckBox>(myListItem, "chkGridBox");
                        // Changing IsChecked raises the box's Checked or Unchecked event, just as
                        // a click would.
                        if (myChkBox.IsChecked == true)
                        {
                            myChkBox.IsChecked = false;
                        }
                        else
                        {
                            myChkBox.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                PelveraErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleNames, "lvwUserDisplay_PreviewKeyDown", Ex.Message);
            }
        }
    }
}
