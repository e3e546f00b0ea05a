/*
 * Lets the user pick mail-enabled groups from a database cache, and fills that cache from a remote
 * Exchange Online PowerShell session when it holds no rows. On load, backgroundWorker1 reads the
 * connection settings into ds, makes sure the cache table exists, and reads its newest session
 * number and collection time. It then loads the rows of the latest session, and if there are none
 * it runs Get-DistributionGroup, stores the results as a new session and reloads them into the
 * checkable list. The group combo box re-filters the cached rows by recipient type, Refresh forces
 * a new collection through backgroundWorker2, and OK copies the checked rows into
 * Recipientcollection before closing.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Windows.Forms;


namespace MailboxPermission
{
    public partial class GroupPicker : Form
    {

        /// <summary>
        /// Rows of the latest cached session, read back from the database. The list is filled by
        /// column position 0 to 4, so the cache table's column order (Display Name, E-mail Address,
        /// Distinguished Name, Alias, Identity) must hold. Refresh clears its rows, and that is
        /// what makes EnumerateValues collect again.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// Connection object returned by the settings reader. Every method picks its provider by
        /// searching the lower-cased ToString text: first for "sqlconnection" (SQL Server), then
        /// for "oledbconnection" (Access), and treats anything else as SQLite. The record readers
        /// close it after each fill.
        /// </summary>
        dynamic ds;
        /// <summary>
        /// Static, so every instance of the dialog shares it. SetMailboxListsettings sets it to
        /// Cache_Groups when Reports is 0, and both the readers and the inserts use it as the
        /// target table.
        /// </summary>
        static string table = string.Empty;
        /// <summary>
        /// Highest session number found in the cache. New rows are stored with this value plus one,
        /// so the "latest session" queries pick them up. On an empty table MAX returns null, the
        /// cast throws and the error is caught, so the value stays at 0 and the first batch is
        /// stored as session 1.
        /// </summary>
        int SESSION_INDEXx;
        public string Password;
        public string UserName;
        /// <summary>
        /// Starts at the time the form is built. It is replaced by MAX(Current Date) from the cache
        /// and by the start time of each collection, and lblDataCollectionTime shows it.
        /// </summary>
        DateTime LASTCOLLECTIONTIMEx = DateTime.Now;
        string sModuleName = "GroupPicker";
        /// <summary>
        /// Chooses the data source. Only 0 sets the cache table name and builds the
        /// Get-DistributionGroup command.
        /// </summary>
        public short Reports;
        public string Description = string.Empty;
        public string Type = string.Empty;
        /// <summary>
        /// Last list item that was built. The delegates passed to Invoke read this field. Invoke
        /// waits for the UI thread to run them, so the item added is the one just built.
        /// SetLoadingStatus reads a non-null value as "at least one row was loaded", then clears
        /// it.
        /// </summary>
        ListViewItem litmdata;
        System.Threading.Thread threadMain;
        /// <summary>
        /// Rebuilt on OK. The key is the e-mail text; the value holds display name, distinguished
        /// name, alias and identity, in that order.
        /// </summary>
        public Dictionary<string, string[]> Recipientcollection;
        /// <summary>
        /// Earlier selection, set by the caller before the dialog is shown. PopulateExistingValue
        /// checks the items whose display text equals one of its keys.
        /// </summary>
        public Dictionary<string, string[]> Reciptcoll;
        /// <summary>
        /// Static result of the last OK, shared by all instances. After OK exactly one of
        /// AllMailBox and SpecificMailbox is true, depending on the Select All box.
        /// </summary>
        public static bool AllMailBox = false;
        public static bool SpecificMailbox = false;
        public GroupPicker()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Collects the checked rows, records the Select All state, stops any running collection
        /// and closes. Because the designer gives this button DialogResult.OK, ShowDialog returns
        /// OK.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // A new dictionary is made on each click, so no earlier selection carries over.
            Recipientcollection = new Dictionary<string, string[]>();
            if (lstReceipients.CheckedItems.Count > 0)
            {
                foreach (ListViewItem li in lstReceipients.CheckedItems)
                {
                    // Subitems 2 to 4 hold data that has no visible column. If two checked rows
                    // carry the same e-mail text, Add throws ArgumentException, and nothing in
                    // this handler catches it.
                    Recipientcollection.Add(li.SubItems[1].Text, new string[] { li.Text, li.SubItems[2].Text, li.SubItems[3].Text, li.SubItems[4].Text });
                }
            }
            AllMailBox = chkSelectAll.Checked;
            SpecificMailbox = !chkSelectAll.Checked;
            // Sets the cancellation flag on backgroundWorker1. EnumerateValues checks that flag
            // for each result it receives.
            CancelOperation();
            this.Close();
        }
        /// <summary>
        /// Loads the latest cached session for table into dt, then hands over to EnumerateValues,
        /// which collects live data if dt is empty and then fills the list. It runs on
        /// backgroundWorker1 at load, and on the UI thread when "All Groups" is chosen.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                // Chooses the provider from the connection's ToString text, which for these
                // connection types holds the type name.
                if (ds.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlcon = (SqlConnection)ds;

                    // For SQL Server the table name is schema-qualified with dbo; the Access and
                    // SQLite paths only bracket it.
                    dt = GetRecordsFromSql(string.Format("[dbo].[{0}]", table), sqlcon, "");
                }
                else if (ds.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection sqlcon = (System.Data.OleDb.OleDbConnection)ds;

                    dt = GetRecordsFromMdb(string.Format("[{0}]", table), sqlcon, "");
                }
                else
                {
                    System.Data.SQLite.SQLiteConnection sqlcon = (System.Data.SQLite.SQLiteConnection)ds;

                    dt = GetRecordsFromSqlite(string.Format("[{0}]", table), sqlcon, "");
                }
                EnumerateValues();
            }
            catch (Exception ex)
            {
                // Any failure, including a failed cast of ds, is only logged. dt then keeps its
                // earlier contents and the list is not filled.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, "EnumerateRecipients", ex.Message);
            }

        }
        private void EnumerateValues()
        {
            try
            {
                // Counts items for the progress label as they are added.
                int ObjCount = 0;
                // An empty dt means the cache had no rows for this table, or Refresh cleared them.
                // Only then is data collected live; otherwise the cached rows are shown as they
                // are.
                if (dt.Rows.Count == 0)
                {

                    // Checks the table again so that SESSION_INDEXx and the collection time are
                    // current before the new session is written.
                    listinventorytablecreate(table);
                    DataTable dtAllData = new System.Data.DataTable();

                    // PSCredential takes a SecureString, so the plain password is copied into one
                    // a character at a time.
                    SecureString secureString = new SecureString();
                    foreach (char c in Password)
                        secureString.AppendChar(c);
                    PSCredential cred = new PSCredential(UserName, secureString);
                    Uri connectionUri = new Uri("https://outlook.office365.com/powershell-liveid/");
                    // Connects to the Exchange Online remote PowerShell endpoint with Basic
                    // authentication, using the user name and password that the caller set.
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(connectionUri, "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    // When the system's default proxy has an address, the session uses the
                    // Internet Explorer proxy settings.
                    if (ProxyEnabled_witCred())
                    {
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }
                    // Lets the session follow up to four redirections.
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                    // Taken once, so every row of this run gets the same Current Date, and the
                    // same value later becomes LASTCOLLECTIONTIMEx.
                    DateTime CURRENTTIME = DateTime.Now;
                    System.Management.Automation.PowerShell powerShell = null;
                    try
                    {
                        runspace.Open();
                        if (Reports == 0)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-DistributionGroup");
                            // Asks for all groups instead of the cmdlet's default result limit.
                            powerShell.AddParameter("-ResultSize", "unlimited");
                        }

                        powerShell.Runspace = runspace;
                        var result = powerShell.Invoke();
                        // These ten names and their order match the CREATE TABLE statements in
                        // listinventorytablecreate. SqlBulkCopy below has no column mappings and
                        // so maps columns by position, and the INSERT paths build their column
                        // lists from these names.
                        dtAllData.Columns.Add("Display Name");
                        dtAllData.Columns.Add("E-mail Address");
                        dtAllData.Columns.Add("Distinguished Name");
                        dtAllData.Columns.Add("Alias");
                        dtAllData.Columns.Add("Identity");
                        dtAllData.Columns.Add("ObjectType");
                        dtAllData.Columns.Add("Recipient Type");
                        dtAllData.Columns.Add("Session Index");
                        dtAllData.Columns.Add("Current Date");
                        dtAllData.Columns.Add("Context Login");
                        foreach (var mailbox in result)
                        {

                            // Once cancellation is requested, the remaining results are skipped,
                            // but the loop runs to its end and the rows already built are still
                            // stored.
                            if (!backgroundWorker1.CancellationPending)
                            {
                                // Leaves out the object whose display name is "Discovery Search
                                // Mailbox".
                                if (mailbox.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                                {
                                    DataRow r = dtAllData.NewRow();

                                    // If a result lacks any of these properties, the indexer gives
                                    // null and the Value access throws. The outer catch then ends
                                    // the run before anything is stored.
                                    r["Display Name"] = mailbox.Properties["DisplayName"].Value.ToString();
                                    r["E-mail Address"] = mailbox.Properties["primarysmtpaddress"].Value.ToString();
                                    r["Distinguished Name"] = mailbox.Properties["DistinguishedName"].Value.ToString();
                                    r["Alias"] = mailbox.Properties["Alias"].Value.ToString();

                                    r["Identity"] = mailbox.Properties["Identity"].Value.ToString();
                                    r["ObjectType"] = "";
                                    r["Recipient Type"] = mailbox.Properties["RecipientType"].Value.ToString();

                                    // Next session number. An empty cache gives session 1.
                                    r["Session Index"] = SESSION_INDEXx + 1;
                                    // The start time is written as invariant MM/dd/yyyy text, then
                                    // parsed back and re-emitted as "yyyy-MM-dd HH:mm:ss". It
                                    // stays text in this string column, and the database converts
                                    // it when the row is stored.
                                    r["Current Date"] = ConvertValueToDBType(CURRENTTIME.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    r["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                                    dtAllData.Rows.Add(r);
                                    dtAllData.AcceptChanges();
                                }
                            }
                        }
                        // Rows are stored and read back only when at least one was collected.
                        // Either way the collection time label is updated.
                        if (dtAllData.Rows.Count > 0)
                        {
                            if (ds.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection sqlcon = (SqlConnection)ds;
                                // Opening an already open connection throws, so the empty catch
                                // lets this run whether or not the connection was left open.
                                try
                                {
                                    sqlcon.Open();
                                }
                                catch
                                {

                                }
                                // Writes all collected rows in one bulk operation, matching
                                // columns by position.
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlcon))
                                {
                                    // Sends rows in batches of 100. A timeout of 0 removes the
                                    // time limit.
                                    bulkCopy.BatchSize = 100;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    bulkCopy.DestinationTableName = table;

                                    bulkCopy.WriteToServer(dtAllData);
                                }

                                // Reads back the latest session, which is now the one just
                                // written. GetRecordsFromSql closes the connection afterwards.
                                dt = GetRecordsFromSql(string.Format("[dbo].[{0}]", table), sqlcon, "");
                            }
                            else if (ds.ToString().ToLower().Contains("oledbconnection"))
                            {
                                // Access gets one INSERT statement per row, built as text.
                                System.Data.OleDb.OleDbConnection sqlcon = (System.Data.OleDb.OleDbConnection)ds;
                                try
                                {
                                    sqlcon.Open();
                                }
                                catch
                                {

                                }
                                foreach (DataRow dr in dtAllData.Rows)
                                {
                                    try
                                    {
                                        // Builds a statement of the form INSERT INTO
                                        // [Cache_Groups] ([Display Name], ..., [Context Login] )
                                        // VALUES ('...', ..., '...' ).
                                        StringBuilder cmdInsert = new StringBuilder();
                                        cmdInsert.Append(string.Format("INSERT INTO [{0}] ", table));
                                        cmdInsert.Append("(");
                                        foreach (DataColumn dc in dtAllData.Columns)
                                        {
                                            try
                                            {
                                                cmdInsert.Append(string.Format("[{0}], ", dc.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "PerformSelectedOperation_Update", ex.Message);
                                            }
                                        }
                                        // Removes the comma of the trailing ", " and leaves the
                                        // space. For example "[A], [B], " becomes "[A], [B] ", and
                                        // then ")" is appended.
                                        cmdInsert.Remove(cmdInsert.Length - 2, 1);
                                        cmdInsert.Append(")");
                                        cmdInsert.Append(" VALUES (");
                                        foreach (DataColumn dc in dtAllData.Columns)
                                        {
                                            // Every dtAllData column is a string column. An empty
                                            // value becomes null so that the converter emits a SQL
                                            // null instead of a pair of quotes.
                                            string vals = dr[dc.ColumnName].ToString();
                                            if (vals == "")
                                            {
                                                vals = null;
                                            }
                                            // With System.String as the type, the converter
                                            // doubles single quotes and wraps the value in quotes.
                                            // For example Sales' Team becomes 'Sales'' Team'. Null
                                            // becomes SqlString.Null, which is formatted into the
                                            // statement as its text.
                                            var cval1 = ConvertValueToDBType(vals, dc.DataType.FullName);
                                            cmdInsert.Append(string.Format("{0}, ", cval1));
                                        }
                                        cmdInsert.Remove(cmdInsert.Length - 2, 1);
                                        string query = cmdInsert.Append(")").ToString();
                                        // Collapses doubled brackets, which appear when a name
                                        // already carried brackets.
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        // Each row runs on its own. A failing row is logged and
                                        // the loop goes on with the next one.
                                        new System.Data.OleDb.OleDbCommand(query, sqlcon).ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "PerformSelectedOperation_Update", ex.Message);
                                    }
                                }
                                // Here the table name has no brackets, and GetRecordsFromMdb puts
                                // it into the FROM clause as given.
                                dt = GetRecordsFromMdb(table, sqlcon, "");
                            }
                            else
                            {
                                // SQLite follows the same per-row INSERT path as Access.
                                System.Data.SQLite.SQLiteConnection sqlcon = (System.Data.SQLite.SQLiteConnection)ds;
                                try
                                {
                                    sqlcon.Open();
                                }
                                catch
                                {

                                }
                                foreach (DataRow dr in dtAllData.Rows)
                                {
                                    try
                                    {
                                        StringBuilder cmdInsert = new StringBuilder();
                                        cmdInsert.Append(string.Format("INSERT INTO [{0}] ", table));
                                        cmdInsert.Append("(");
                                        foreach (DataColumn dc in dtAllData.Columns)
                                        {
                                            try
                                            {
                                                cmdInsert.Append(string.Format("[{0}], ", dc.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "PerformSelectedOperation_Update", ex.Message);
                                            }
                                        }
                                        cmdInsert.Remove(cmdInsert.Length - 2, 1);
                                        cmdInsert.Append(")");
                                        cmdInsert.Append(" VALUES (");
                                        foreach (DataColumn dc in dtAllData.Columns)
                                        {
                                            string vals = dr[dc.ColumnName].ToString();
                                            if (vals == "")
                                            {
                                                vals = null;
                                            }
                                            var cval1 = ConvertValueToDBType(vals, dc.DataType.FullName);
                                            cmdInsert.Append(string.Format("{0}, ", cval1));
                                        }
                                        cmdInsert.Remove(cmdInsert.Length - 2, 1);
                                        string query = cmdInsert.Append(")").ToString();
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        new System.Data.SQLite.SQLiteCommand(query, sqlcon).ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "PerformSelectedOperation_Update", ex.Message);
                                    }
                                }
                                // Reads back the newest session from SQLite. The reader closes the
                                // connection afterwards.
                                dt = GetRecordsFromSqlite(table, sqlcon, "");
                            }


                            // The time shown is the start of this run. Invoke is used when this
                            // runs on a worker thread, because the label belongs to the UI thread.
                            LASTCOLLECTIONTIMEx = CURRENTTIME;
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() =>
                                {
                                    lblDataCollectionTime.Text = LASTCOLLECTIONTIMEx.ToString();
                                }));
                            }
                            else
                            {
                                lblDataCollectionTime.Text = LASTCOLLECTIONTIMEx.ToString();
                            }
                        }
                        else
                        {
                            // The label is updated even when nothing was collected, so it shows
                            // when the attempt was made.
                            LASTCOLLECTIONTIMEx = CURRENTTIME;
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() =>
                                {
                                    lblDataCollectionTime.Text = LASTCOLLECTIONTIMEx.ToString();
                                }));
                            }
                            else
                            {
                                lblDataCollectionTime.Text = LASTCOLLECTIONTIMEx.ToString();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, "EnumerateRecipients", ex.Message);
                    }
                    finally
                    {
                        // Clean-up has its own try, so an error while closing the runspace is
                        // logged and does not replace an earlier result.
                        try
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                            powerShell.Dispose();
                            powerShell = null;
                            cred = null;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, "EnumerateRecipients", ex.Message);
                        }
                    }

                }
                // Starts at 1, so the first label reads 1 followed by Type and a period.
                ObjCount = 1;
                // Only on a worker thread is the list cleared and the combo refilled: index 0 All
                // Groups, index 1 the separator, index 2 Distribution Groups, index 3 Security
                // Groups. The selection and drawing handlers rely on these indices. On the UI
                // thread the caller has already cleared the list, and the combo keeps its items.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        lstReceipients.Items.Clear();
                        drpGroups.Items.Clear();
                        drpGroups.Items.Add("All Groups");
                        drpGroups.Items.Add("-----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------");
                        drpGroups.Items.Add("Distribution Groups");
                        drpGroups.Items.Add("Security Groups");

                    }));
                }
                // Each cached row becomes one list item. A row that fails is logged and skipped,
                // and the count goes up only for rows that were added.
                foreach (DataRow r in dt.Rows)
                {
                    try
                    {
                        // The item text is the display name, and subitem 1 (the e-mail address)
                        // fills the second column. Subitems 2 to 4 hold distinguished name, alias
                        // and identity; no column shows them, but OK reads them.
                        litmdata = new ListViewItem(r[0].ToString());
                        litmdata.SubItems.Add(r[1].ToString());
                        litmdata.SubItems.Add(r[2].ToString());
                        litmdata.SubItems.Add(r[3].ToString());
                        litmdata.SubItems.Add(r[4].ToString());

                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                lstReceipients.Items.Add(litmdata);
                                // For example, with ObjCount 3 and Type set to " groups" the label
                                // reads "3 groups.".
                                lblProgress.Text = string.Concat(ObjCount, Type, ".");
                            }));
                        }
                        else
                        {
                            lstReceipients.Items.Add(litmdata);
                            lblProgress.Text = string.Concat(ObjCount, Type, ".");
                        }
                        ObjCount = ObjCount + 1;
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker()", "enumeraterecipients", ex.Message);
                    }

                }
                // Selects the first item and resets the combo to All Groups.
                try
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            if (lstReceipients.Items.Count > 0)
                            {
                                lstReceipients.Items[0].Selected = true;
                                lstReceipients.Select();
                            }
                            if (drpGroups.Items.Count > 0)
                            {
                                // The handler is detached while the index is set. Otherwise
                                // setting index 0 would run drpGroups_SelectedIndexChanged, which
                                // reloads through EnumerateRecipients.
                                drpGroups.SelectedIndexChanged -= (drpGroups_SelectedIndexChanged);
                                drpGroups.SelectedIndex = 0;
                                drpGroups.SelectedIndexChanged += (drpGroups_SelectedIndexChanged);
                            }
                        }));
                    }
                    else
                    {
                        if (lstReceipients.Items.Count > 0)
                        {
                            lstReceipients.Items[0].Selected = true;
                            lstReceipients.Select();
                        }
                        if (drpGroups.Items.Count > 0)
                        {
                            drpGroups.SelectedIndexChanged -= (drpGroups_SelectedIndexChanged);
                            drpGroups.SelectedIndex = 0;
                            drpGroups.SelectedIndexChanged += (drpGroups_SelectedIndexChanged);
                        }
                    }
                }
                catch
                {

                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "generatedata", ex.Message);
            }
        }

        /// <summary>
        /// Copies the caller's Description into the header and disables OK until loading ends. It
        /// then starts backgroundWorker1, whose completion handler runs on the UI thread.
        /// </summary>
        private void EnumerateRecipientsDialog_Load(object sender, EventArgs e)
        {
            lblDescription.Text = Description;
            prgPorcess.Style = ProgressBarStyle.Marquee;
            Ic_LoadingStatus();
            lblStatus.Text = string.Empty;
            btnOk.Enabled = false;
            templateButtons(false);
            backgroundWorker1.RunWorkerAsync();
        }
        /// <summary>
        /// Reads the database settings file to get the connection object for the current tenant,
        /// and prepares the cache table when Reports is 0. It must run before EnumerateRecipients,
        /// which uses ds and table.
        /// </summary>
        private void GetMailboxList()
        {
            SPOnlineReporter.DatabaseSettings ds_settings = new SPOnlineReporter.DatabaseSettings();
            string folderPath = getLogFOlder();
            // Builds the path of the server settings XML file inside the settings subfolder of the
            // data folder.
            string FilePath = string.Format(@"{0}\{1}\{2}.XML", folderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string serverName = string.Empty; string userName = string.Empty; string password = string.Empty; short authenticationMode = 0; short dbType = 0;
            // The ref arguments are filled by the call, but this method keeps only the returned
            // connection.
            ds = ds_settings.GetSqlServerSettingsFromXML(FilePath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, MailSuite.Support.Valuestore.TenantName);
            if (Reports == 0)
            {

                SetMailboxListsettings();
            }

        }
        /// <summary>
        /// Finds the data folder: either the location read from a settings.xml file under the
        /// shared application data config folder, or a default folder under the shared documents
        /// folder. The folder is created if needed, and the path is returned; on failure the path
        /// may be empty.
        /// </summary>
        public static string getLogFOlder()

        {

            string folderPath = string.Empty;



            try
            {

                // Creates the config folder under the common application data folder if it is
                // missing.
                string xmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!System.IO.Directory.Exists(xmlPath))

                {

                    System.IO.Directory.CreateDirectory(xmlPath);

                }

                string xmlLogFolder = xmlPath + @"\settings.xml";



                // Without settings.xml the data folder falls back to a subfolder of the common
                // documents folder.
                if (!System.IO.File.Exists(xmlLogFolder))

                {

                    folderPath = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");

                }

                else

                {

                    // Reads the Location of every AppdataFolder element, so the last one wins. An
                    // element without Location throws a NullReferenceException, which is logged,
                    // and the loop moves on.
                    foreach (System.Xml.Linq.XElement xelement in System.Xml.Linq.XDocument.Load(xmlLogFolder).Descendants("AppdataFolder"))

                    {

                        try

                        {

                            folderPath = xelement.Element("Location").Value;

                        }

                        catch (Exception ex)

                        {

                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "EvalSiteRead", ex.Message);

                        }

                    }

                }



                // When the settings file has no usable AppdataFolder element, folderPath is still
                // empty. CreateDirectory then throws ArgumentException, the outer catch logs it,
                // and an empty string is returned.
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }

            }

            catch (Exception ex)

            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "getlogfolder()", ex.Message);



            }



            return (folderPath);

        }


        /// <summary>
        /// Points the shared table name at Cache_Groups and makes sure that table exists before it
        /// is read.
        /// </summary>
        private void SetMailboxListsettings()
        {
            table = "Cache_Groups";
            listinventorytablecreate("Cache_Groups");
        }
        /// <summary>
        /// Same pattern for the Cache_GroupType table.
        /// </summary>
        private void SetGroupListSettings()
        {
            table = "Cache_GroupType";
            listinventorytablecreate("Cache_GroupType");
        }
        private void SetUserListSettings()
        {
            table = "Cache_Mailbox";
            listinventorytablecreate("Cache_Mailbox");
        }
        /// <summary>
        /// Makes sure the named cache table exists with the ten columns in the same order as
        /// dtAllData. It then reads the highest session number and the latest Current Date into the
        /// fields and shows that date. Each provider needs its own SQL and its own way of reading
        /// the scalar results.
        /// </summary>
        private void listinventorytablecreate(string name)
        {
            try
            {

                if (ds.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection con = (System.Data.OleDb.OleDbConnection)ds;
                    // Each path opens the connection itself here if it is closed, since the
                    // readers close it after every read.
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    // The restriction of the fourth value to "TABLE" limits the schema rows to
                    // user tables. Item 2 of each row is the table name.
                    var restrictions = new string[4] { null, null, null, "TABLE" };
                    List<string> tableNames = new List<string>();
                    DataTable userTables = con.GetSchema("Tables", restrictions);
                    foreach (DataRow table in userTables.Rows)
                    {
                        try
                        {
                            tableNames.Add(table.ItemArray[2].ToString());
                        }
                        catch (Exception exp)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "listinventorytablecreate", exp.Message);
                        }
                    }
                    if (!tableNames.Contains(name))
                    {
                        // Access has no "if not exists", so the table is created only when the
                        // schema list did not contain the name.
                        using (System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", name), con))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }

                    using (System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", name), con))
                    {
                        try
                        {
                            // MAX over an empty table returns DBNull, so the cast throws. The
                            // error is logged and SESSION_INDEXx keeps its value.
                            SESSION_INDEXx = (int)cmd.ExecuteScalar();
                        }
                        catch (Exception exp)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "listinventorytablecreate", exp.Message);
                        }
                    }
                    using (System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", name), con))
                    {
                        try
                        {
                            // In the same way, an empty table leaves LASTCOLLECTIONTIMEx at its
                            // earlier value.
                            LASTCOLLECTIONTIMEx = (DateTime)cmd.ExecuteScalar();
                        }
                        catch (Exception exp)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "listinventorytablecreate", exp.Message);
                        }
                    }
                }
                else if (ds.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection con = (SqlConnection)ds;
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    // Checks sysobjects for the name and creates the table only if it is not
                    // there. The same name fills both placeholders.
                    using (SqlCommand cmd = new SqlCommand(string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", name, name), con))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", name), con))
                    {
                        try
                        {
                            // On SQL Server the failure from an empty table is ignored without a
                            // log entry.
                            SESSION_INDEXx = (int)cmd.ExecuteScalar();
                        }
                        catch
                        {

                        }
                    }
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", name), con))
                    {
                        try
                        {
                            LASTCOLLECTIONTIMEx = (DateTime)cmd.ExecuteScalar();
                        }
                        catch
                        {

                        }
                    }
                }
                else
                {
                    System.Data.SQLite.SQLiteConnection sqlconn = (System.Data.SQLite.SQLiteConnection)ds;
                    if (sqlconn.State == System.Data.ConnectionState.Closed)
                    {
                        sqlconn.Open();
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", name, name), sqlconn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", name), sqlconn))
                    {
                        try
                        {
                            // SQLite returns the scalar as an object, so it is read through its
                            // text. On an empty table the text is empty, int.Parse throws, and the
                            // value is left unchanged.
                            SESSION_INDEXx = int.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch
                        {

                        }
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", name), sqlconn))
                    {
                        try
                        {
                            // Parses the stored date text with the current culture.
                            LASTCOLLECTIONTIMEx = DateTime.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch
                        {

                        }
                    }
                }
                // Shows the newest stored collection time. With an empty table this is still the
                // time the form was built.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        lblDataCollectionTime.Text = LASTCOLLECTIONTIMEx.ToString();
                    }));
                }
                else
                {
                    lblDataCollectionTime.Text = LASTCOLLECTIONTIMEx.ToString();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "listinventorytablecreate", ex.Message);
            }
        }


        private void Ic_LoadingStatus()
        {
        }


        private void templateButtons(bool status)
        {

        }


        private void lstReceipients_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread after either worker has finished. It hides the progress bar,
        /// writes the found count, and, when the list is empty, shows the no-data label and keeps
        /// OK and Select All off.
        /// </summary>
        private void SetLoadingStatus()
        {
            prgPorcess.Visible = false;
            if (litmdata != null)
            {
                // For example, with 12 items and Type set to " groups" the label reads "12 groups
                // found.".
                lblProgress.Text = string.Concat(lstReceipients.Items.Count, Type, " found.");
                litmdata = null;
            }
            if (lstReceipients.Items.Count == 0)
            {
                lblNoData.Visible = true;
                lblNoData.BringToFront();
                lblProgress.Text = string.Empty;
                chkSelectAll.Enabled = false;
            }
            else
            {
                // OK is enabled here even if nothing is checked. Later changes go through
                // lstReceipients_ItemChecked, which enables OK only when at least one item is
                // checked.
                lstReceipients.Items[0].Selected = true;
                lblNoData.Visible = false;
                lblNoData.SendToBack();
                btnOk.Enabled = true;
                chkSelectAll.Enabled = true;
            }
            templateButtons(true);
        }
        /// <summary>
        /// CancelAsync only sets the flag that EnumerateValues polls. Any exception from it is
        /// ignored.
        /// </summary>
        private void CancelOperation()
        {
            try
            {
                backgroundWorker1.CancelAsync(); ;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The order matters: GetMailboxList sets ds and table, and EnumerateRecipients reads both.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            GetMailboxList();
            EnumerateRecipients();
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// The earlier selection is checked before SetLoadingStatus writes its labels.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Reciptcoll != null)
            {
                PopulateExistingValue();
            }
            SetLoadingStatus();
        }

        /// <summary>
        /// For each key in Reciptcoll, checks the first list item whose text equals the key
        /// exactly, including case. Each check raises ItemChecked, which updates the status label
        /// and OK.
        /// </summary>
        private void PopulateExistingValue()
        {
            try
            {
                foreach (KeyValuePair<string, string[]> recep in Reciptcoll)
                {
                    var item1 = from ListViewItem in lstReceipients.Items.Cast<ListViewItem>()
                                where (ListViewItem.Text == recep.Key)
                                select ListViewItem;
                    if (item1.ToList().Count > 0)
                    {
                        item1.ToList()[0].Checked = true;
                    }
                }


            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "LoadExistingRecipients", ex.Message);
            }
        }

        private void EnumerateRecipientsDialog_Shown(object sender, EventArgs e)
        {
            if (Reports == 0)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        this.Text = "Group Picker";
                    }));
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sets every item to the box's state. Each change raises lstReceipients_ItemChecked.
        /// </summary>
        private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkSelectAll.Checked)
                {
                    foreach (object li in lstReceipients.Items)
                    {
                        ((ListViewItem)li).Checked = true;
                    }
                }
                else
                {
                    foreach (object li in lstReceipients.Items)
                    {
                        ((ListViewItem)li).Checked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "chkSelectAll_CheckedChanged", ex.Message);
            }
        }

        /// <summary>
        /// Shows the checked count plus Type plus " selected.", and enables OK only when at least
        /// one item is checked.
        /// </summary>
        private void lstReceipients_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            lblStatus.Text = string.Concat(lstReceipients.CheckedItems.Count, Type, " selected.");
            btnOk.Enabled = (lstReceipients.CheckedItems.Count > 0);

            // When some items are unchecked, the box is cleared with its handler detached, so the
            // items that are still checked stay checked. When all items are checked, the box is
            // set with its handler attached, and the handler checks every item, all of which are
            // already checked.
            if (lstReceipients.Items.Count != lstReceipients.CheckedItems.Count)
            {
                chkSelectAll.CheckedChanged -= (chkSelectAll_CheckedChanged);
                chkSelectAll.Checked = false;
                chkSelectAll.CheckedChanged += (chkSelectAll_CheckedChanged);
            }
            else
            {
                chkSelectAll.Checked = true;
            }
        }

        /// <summary>
        /// Returns the rows of the highest session number, optionally narrowed by a filter joined
        /// with AND. For example, the filter [Recipient Type] = 'MailUniversalSecurityGroup' gives
        /// "... FROM [dbo].[Cache_Groups]) AND [Recipient Type] = 'MailUniversalSecurityGroup'". An
        /// empty filter adds nothing. On error the table comes back empty or partly filled, and
        /// callers treat an empty result as "no cache".
        /// </summary>
        private DataTable GetRecordsFromSql(string tableName, SqlConnection data, string where)
        {
            DataTable dt = new DataTable();
            string key = string.Empty;

            try
            {

                if (where != "")
                {

                    key = string.Format(" AND {0}", where);

                }

                string Check = string.Empty;

                // The subquery picks the highest session number. A CommandTimeout of 0 removes the
                // time limit.
                SqlDataAdapter sqlda = new SqlDataAdapter(new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, key), data) { CommandTimeout = 0 });

                sqlda.Fill(dt);
                // The connection is closed after each read, so the next user must open it again.
                data.Close();
                sqlda.Dispose();
            }
            catch (Exception er)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "getRecordsFromSql", er.Message);

            }

            return dt;
        }
        /// <summary>
        /// Same query and behaviour as GetRecordsFromSql, run through the SQLite provider.
        /// </summary>
        private DataTable GetRecordsFromSqlite(string tableName, System.Data.SQLite.SQLiteConnection data, string where)
        {
            DataTable dt = new DataTable();
            string key = string.Empty;

            try
            {

                if (where != "")
                {

                    key = string.Format(" AND {0}", where);

                }

                string Check = string.Empty;

                SQLiteDataAdapter sqlda = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, key), data) { CommandTimeout = 0 });

                sqlda.Fill(dt);
                data.Close();
                sqlda.Dispose();
            }
            catch (Exception er)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "getRecordsFromSql", er.Message);

            }

            return dt;
        }
        /// <summary>
        /// Same query through OLE DB for Access. The table name is placed in the SQL as given, with
        /// or without brackets.
        /// </summary>
        private DataTable GetRecordsFromMdb(string tableName, System.Data.OleDb.OleDbConnection data, string where)
        {
            DataTable dt = new DataTable();
            string key = string.Empty;

            try
            {

                if (where != "")
                {
                    key = string.Format(" AND {0}", where);
                }

                string Check = string.Empty;

                System.Data.OleDb.OleDbDataAdapter sqlda = new System.Data.OleDb.OleDbDataAdapter(new System.Data.OleDb.OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, key), data) { CommandTimeout = 0 });

                sqlda.Fill(dt);
                data.Close();
            }
            catch (Exception er)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "getRecordsFromMdb", er.Message);

            }

            return dt;
        }
        /// <summary>
        /// Turns a value into the text used in an INSERT value list. Strings have their single
        /// quotes doubled first. Null becomes the SqlTypes null for the type, except TimeSpan,
        /// which becomes TimeSpan.Zero. Text types, bytes and GUIDs are wrapped in quotes, and
        /// numbers are returned as parsed values. If parsing fails, the error is logged and the
        /// value is returned as it was after the quotes were doubled.
        /// </summary>
        private object ConvertValueToDBType(object columnVal, string dataType)
        {
            try
            {
                if (columnVal != null && dataType == "System.String" && columnVal.ToString().Contains("'"))
                {
                    columnVal = columnVal.ToString().Replace("'", "''");
                }
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "convertvaluetodbtype_singlequote", exp.Message);
            }
            object retData = columnVal;

            try
            {

                switch (dataType)
                {
                    case "System.Int64":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Thousands separators and dots are removed before parsing, so "1,234"
                            // becomes 1234.
                            if (columnVal.ToString().Contains(","))
                            {
                                columnVal = columnVal.ToString().Replace(",", "");
                            }
                            if (columnVal.ToString().Contains("."))
                            {
                                columnVal = columnVal.ToString().Replace(".", "");
                            }

                            retData = long.Parse(columnVal.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // The text's ASCII bytes are written as a quoted hex string. For
                            // example "AB" becomes '4142'.
                            retData = Encoding.ASCII.GetBytes(columnVal.ToString()); ;
                            retData = string.Format("'{0}'", BitConverter.ToString((byte[])retData).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // Maps yes/no and 1/0 to true/false before bool.Parse, so "Yes" gives
                            // true. Other text fails to parse and comes back unchanged.
                            if (columnVal.ToString().ToLower() == "yes")
                                columnVal = "true";
                            if (columnVal.ToString().ToLower() == "no")
                                columnVal = "false";
                            if (columnVal.ToString().ToLower() == "1")
                                columnVal = "true";
                            if (columnVal.ToString().ToLower() == "0")
                                columnVal = "false";
                            retData = bool.Parse(columnVal.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (columnVal != null)
                        {
                            // Dates come back as unquoted "yyyy-MM-dd HH:mm:ss" text.
                            // EnumerateValues stores this text in a row, not inside a SQL
                            // statement.
                            retData = Convert.ToDateTime(columnVal, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            retData = string.Format("{0}", retData);
                        }
                        else
                        {
                            retData = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {

                            retData = Convert.ToDateTime(columnVal, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss"); ;
                            retData = string.Format("{0}", retData);
                        }
                        break;
                    case "System.Decimal":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            if (columnVal.ToString().Contains(","))
                            {
                                columnVal = columnVal.ToString().Replace(",", "");
                            }
                            // Commas are removed and the value is parsed with the invariant
                            // culture, so "1,234.5" becomes 1234.5.
                            retData = decimal.Parse(columnVal.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (columnVal.ToString().Contains(","))
                            {
                                columnVal = columnVal.ToString().Replace(",", "");
                            }
                            retData = double.Parse(columnVal.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        }

                        break;
                    case "System.Int32":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (columnVal.ToString().Contains(","))
                            {
                                columnVal = columnVal.ToString().Replace(",", "");
                            }
                            if (columnVal.ToString().Contains("."))
                            {
                                columnVal = columnVal.ToString().Replace(".", "");
                            }
                            retData = int.Parse(columnVal.ToString());
                        }
                        break;
                    case "System.Single":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // The parsed value is turned back into text with the current culture.
                            retData = float.Parse(columnVal.ToString());
                            retData = string.Format("{0}", retData);
                        }
                        break;
                    case "System.Int16":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (columnVal.ToString().Contains(","))
                            {
                                columnVal = columnVal.ToString().Replace(",", "");
                            }
                            if (columnVal.ToString().Contains("."))
                            {
                                columnVal = columnVal.ToString().Replace(".", "");
                            }
                            retData = short.Parse(columnVal.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        if (columnVal == null)
                        {
                            // A null TimeSpan becomes zero instead of a SQL null.
                            retData = TimeSpan.Zero;
                        }
                        else
                        {
                            retData = TimeSpan.Parse(columnVal.ToString());
                            retData = string.Format("'{0}'", retData);
                        }
                        break;
                    case "System.Byte":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            retData = byte.Parse(columnVal.ToString());
                            retData = string.Format("'{0}'", retData);
                        }
                        break;
                    case "System.Guid":
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            retData = Guid.Parse(columnVal.ToString());
                            retData = string.Format("'{0}'", retData);
                        }
                        break;
                    default:
                        if (columnVal == null)
                        {
                            retData = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            retData = columnVal;
                            // Any other type, including the strings written by EnumerateValues, is
                            // wrapped in single quotes.
                            retData = string.Format("'{0}'", retData);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "ConvertValueToDbType", ex.Message);
            }

            return retData;
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                if (!(backgroundWorker1.IsBusy || backgroundWorker2.IsBusy))
                {
                    prgPorcess.Visible = true;
                    lblProgress.Text = string.Empty;
                    dt.Rows.Clear();
                    lstReceipients.Items.Clear();
                    prgPorcess.Style = ProgressBarStyle.Marquee;
                    Ic_LoadingStatus();
                    lblStatus.Text = string.Empty;
                    btnOk.Enabled = false;
                    templateButtons(false);
                    backgroundWorker2.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "btnRefresh_Click", ex.Message);
            }
        }

        /// <summary>
        /// Runs only EnumerateValues. It relies on the ds and table that backgroundWorker1 set at
        /// load.
        /// </summary>
        private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            EnumerateValues();
        }

        private void backgroundWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetLoadingStatus();
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void label1_Click_1(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Runs only when neither worker is busy. Clearing the rows of dt leaves its count at 0,
        /// which makes EnumerateValues collect new data instead of showing the cache. The list is
        /// cleared and OK stays off until SetLoadingStatus runs.
        /// </summary>
        private void btnRefresh_Click_1(object sender, EventArgs e)
        {
            try
            {
                if (!(backgroundWorker1.IsBusy || backgroundWorker2.IsBusy))
                {
                    prgPorcess.Visible = true;
                    lblProgress.Text = string.Empty;
                    dt.Rows.Clear();
                    lstReceipients.Items.Clear();
                    prgPorcess.Style = ProgressBarStyle.Marquee;
                    Ic_LoadingStatus();
                    lblStatus.Text = string.Empty;
                    btnOk.Enabled = false;
                    templateButtons(false);
                    backgroundWorker2.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "btnRefresh_Click", ex.Message);
            }
        }

        /// <summary>
        /// Highlights the items whose display name or e-mail address contains the search text,
        /// ignoring case and surrounding spaces. Earlier highlights are cleared first. An empty
        /// search finds nothing, so it still shows the "No object found" message.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            try
            {
                List<ListViewItem> foundobj = new List<ListViewItem>();
                string findstr = txtFindText.Text.Trim().ToLower();
                foreach (ListViewItem item in lstReceipients.Items)
                {
                    try
                    {
                        item.BackColor = System.Drawing.Color.Transparent;
                        if (findstr != "")
                        {
                            if (item.Text.ToLower().Contains(findstr))
                            {
                                foundobj.Add(item);
                            }
                            else if (item.SubItems[1].Text.ToLower().Contains(findstr))
                            {
                                foundobj.Add(item);
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "btnFind_Click", exp.Message);
                    }
                }
                if (findstr != "")
                {
                    foreach (ListViewItem fd in foundobj)
                    {
                        try
                        {
                            fd.BackColor = System.Drawing.Color.LightBlue;
                        }
                        catch (Exception exp)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "btnFind_Click", exp.Message);
                        }
                    }
                }
                if (foundobj.Count == 0)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Grouppicker", "btnFind_Click", exp.Message);
            }
        }

        /// <summary>
        /// Draws the combo items itself: index 0 (All Groups) in bold, a selected separator at
        /// index 1 with the window colour so it does not look chosen, and other selected items on
        /// light sky blue. With no items e.Index is -1, the lookup throws, and the error is logged.
        /// </summary>
        private void drpGroups_DrawItem(object sender, DrawItemEventArgs e)
        {
            System.Drawing.Brush myBrush = null;
            try
            {
                e.DrawBackground();
                ComboBox combo = (ComboBox)sender;
                string text = combo.Items[e.Index].ToString();
                myBrush = System.Drawing.Brushes.Black;
                combo.BackColor = System.Drawing.Color.White;
                var Type = new System.Drawing.Font(combo.Font, System.Drawing.FontStyle.Bold);
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected && e.Index == 1)
                {
                    e.Graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.SystemColors.Window), e.Bounds);
                }
                else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected && e.Index != 1)
                {
                    e.Graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.LightSkyBlue), e.Bounds);
                }
                if (e.Index == 0)
                {
                    e.Graphics.DrawString(text, Type, myBrush, e.Bounds.X, e.Bounds.Y);
                }
                else
                {
                    e.Graphics.DrawString(text, combo.Font, myBrush, e.Bounds.X, e.Bounds.Y);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, "drpGroups_DrawItem()", ex.Message);
            }
        }

        /// <summary>
        /// Index 0 re-reads the whole latest cached session on the UI thread. Indexes 2 and 3
        /// filter the cache by recipient type. Choosing the separator (index 1) moves the selection
        /// back to 0 with the handler detached, so nothing reloads and the list keeps what the
        /// previous choice loaded.
        /// </summary>
        private void drpGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                if (drpGroups.SelectedIndex == 0)
                {
                    lstReceipients.Items.Clear();
                    EnumerateRecipients();
                }
                else if (drpGroups.SelectedIndex == 2)
                {
                    GetUsersFromGroups("MailUniversalDistributionGroup");
                }
                else if (drpGroups.SelectedIndex == 3)
                {
                    GetUsersFromGroups("MailUniversalSecurityGroup");
                }
                else if (drpGroups.SelectedIndex == 1)
                {
                    drpGroups.SelectedIndexChanged -= (drpGroups_SelectedIndexChanged);
                    drpGroups.SelectedIndex = 0;
                    drpGroups.SelectedIndexChanged += (drpGroups_SelectedIndexChanged);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, "drpGroups_SelectedIndexChanged", ex.Message);
            }
            // The cursor is restored even after an error, because the catch above does not
            // rethrow.
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Reads the connection settings again into its own ds, and shows only the Cache_Groups
        /// rows of the latest session whose Recipient Type equals name. Its local dt and ds hide
        /// the fields, so the full set in the field dt is left as it was. Distinguished name, alias
        /// and identity are shown in upper case.
        /// </summary>
        private void GetUsersFromGroups(string name)
        {
            try
            {
                int iresult = 1;
                string folderPath = SPOnlineReporter.GetInventory.getLogFOlder();
                string datasourcepath = string.Format(@"{0}\{1}\{2}.XML", folderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverName = string.Empty;
                SPOnlineReporter.DatabaseSettings ds_settings = new SPOnlineReporter.DatabaseSettings();
                string userName = string.Empty; string password = string.Empty; short authenticationMode = 0; short dbType = 0;
                dynamic ds = ds_settings.GetSqlServerSettingsFromXML(datasourcepath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, MailSuite.Support.Valuestore.TenantName);
                DataTable dt = new DataTable();
                // Doubles single quotes so the name stays one SQL string literal, for example a'b
                // becomes a''b.
                if (!string.IsNullOrEmpty(name) && name.ToString().Contains("'"))
                {
                    name = name.ToString().Replace("'", "''");
                }
                // Produces a filter such as [Recipient Type] = 'MailUniversalDistributionGroup',
                // which the reader appends with AND.
                string key = string.Format(@"[Recipient Type] = '{0}'", name);
                if (ds.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlcon = (SqlConnection)ds;
                    dt = GetRecordsFromSql("[dbo].[Cache_Groups]", sqlcon, key);
                }
                else if (ds.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection sqlcon = (System.Data.OleDb.OleDbConnection)ds;
                    dt = GetRecordsFromMdb("[Cache_Groups]", sqlcon, key);
                }
                else
                {
                    System.Data.SQLite.SQLiteConnection sqlcon = (System.Data.SQLite.SQLiteConnection)ds;
                    dt = GetRecordsFromSqlite("[Cache_Groups]", sqlcon, key);
                }
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        lstReceipients.Items.Clear();
                    }));
                }
                else
                {
                    lstReceipients.Items.Clear();
                }
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        try
                        {
                            litmdata = new ListViewItem(r[0].ToString());
                            litmdata.SubItems.Add(r[1].ToString());
                            litmdata.SubItems.Add(r[2].ToString().ToUpper());
                            litmdata.SubItems.Add(r[3].ToString().ToUpper());
                            litmdata.SubItems.Add(r[4].ToString().ToUpper());
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate
                                {
                                    lstReceipients.Items.Add(litmdata);
                                }));
                            }
                            else
                            {
                                lstReceipients.Items.Add(litmdata);
                            }
                            iresult++;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupPicker", "GetUsersFromGroups", ex.Message);
                        }
                    }
                    // The count is written only when rows were found; otherwise the label keeps
                    // its earlier text.
                    lblProgress.Text = string.Concat(lstReceipients.Items.Count, Type, " found.");
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupPicker", "GetUsersFromGroups", ex.Message);
            }
        }
        /// <summary>
        /// Reports whether the system's default proxy has an address. With no proxy the Address is
        /// null, so reading AbsoluteUri throws, and the catch returns false.
        /// </summary>
        static bool ProxyEnabled_witCred()
        {
            bool IsProxyEnabled_withCred = false;
            try
            {
                if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    IsProxyEnabled_withCred = true;
                }
            }
            catch (Exception)
            {
                IsProxyEnabled_withCred = false;
            }
            return IsProxyEnabled_withCred;
        }
    }

}
