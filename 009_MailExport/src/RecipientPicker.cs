/*
 * A modal WinForms dialog that lists Exchange Online recipients of one kind and returns the rows
 * the user selects. When the form loads, a background worker opens the database named in the
 * settings XML and picks a cache table by Reports. It then reads that table's newest snapshot,
 * which is the set of rows sharing its highest Session Index. Only when that read yields no rows
 * does it run the matching Exchange cmdlet over remote PowerShell, write the results as a new
 * snapshot and read them back. The refresh button clears the in-memory table and reruns the same
 * path on a second worker, which forces a fresh fetch, and OK copies the selected list items into
 * the static selectedUsers list for the caller. SQL Server, OLE DB and SQLite connections are told
 * apart by the type name of the shared connection object.
 */
using ExchangeMailExtractor;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;

namespace MailExport
{
    /// <summary>
    /// The picker's working state lives in instance fields shared by both background workers and
    /// the UI thread. The chosen table name, the tenant name and the result list are static, so
    /// every instance shares them.
    /// </summary>
    public class RecipientPicker : System.Windows.Forms.Form
    {
        /// <summary>
        /// Schema prefix used only when building SQL Server table names for the snapshot reads,
        /// e.g. [dbo].[Cache_Groups].
        /// </summary>
        private const string SCHEMA = "dbo";
        /// <summary>
        /// Cache table name set by the updateReportUsing_ methods from Reports. Every read and
        /// insert in this class uses it, and because it is static, the last picker to set it
        /// decides it for all instances.
        /// </summary>
        private static string globOleTable = string.Empty;
        /// <summary>
        /// Tenant name passed to the settings reader when GetConnections opens the database, so the
        /// caller sets it before the form loads.
        /// </summary>
        public static string TenantName = string.Empty;
        /// <summary>
        /// Reused for each list item built in EnumerateRecipients; the synchronous Invoke there
        /// adds the item before the next row overwrites this field.
        /// </summary>
        ListViewItem myItem;
        string constFormname = "RecipientPicker";
        /// <summary>
        /// Holds the SqlConnection, OleDbConnection or SQLiteConnection returned by the settings
        /// reader. Every branch chooses its path by testing the lowercased ToString of this object,
        /// so it must be set by GetConnections before any read or write.
        /// </summary>
        object connection = null;
        /// <summary>
        /// Newest cached snapshot read from the cache table. An empty table is what makes
        /// EnumerateRecipients fetch from Exchange, and the refresh button clears it for that
        /// reason.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// Highest Session Index found in the cache table. New rows are written with this value
        /// plus one, so they form the next snapshot. It stays 0 while the table is empty, which
        /// gives the first snapshot index 1.
        /// </summary>
        int maxSessionIndex = 0;
        /// <summary>
        /// Time shown in lblDataCollectionTime. It is read from the table's latest Current Date, or
        /// set to the fetch start time after a fetch.
        /// </summary>
        DateTime cacheTime = DateTime.Now;
        /// <summary>
        /// When true, the load worker's completion handler rebuilds the list from the Outlook
        /// session folders.
        /// </summary>
        bool fromUi = false;
        /// <summary>
        /// Set from the constructor's mailbox argument; when true, rows whose ObjectType is group
        /// are left out of the list.
        /// </summary>
        bool isFeature = true;
        /// <summary>
        /// Text placed after "of" in the status label by the constructor and by addUsersToTree.
        /// </summary>
        string statusStr = string.Empty;
        /// <summary>
        /// Account and password for the non-MFA remote PowerShell credential; the MFA connection in
        /// EnumerateRecipients is made without them.
        /// </summary>
        string eMail = string.Empty;
        string password = string.Empty;
        /// <summary>
        /// Result of the dialog, which the caller reads from the class after the dialog closes with
        /// OK. addUsersToTree replaces it with the selected rows just before closing with OK.
        /// </summary>
        public static List<SelectedUsers> selectedUsers = new List<SelectedUsers>();

        /// <summary>
        /// Recipient kind chosen by the caller: 0 mailboxes, 1 mail users, 2 distribution groups, 3
        /// mail contacts, 4 mail-enabled public folders. It selects both the cmdlet in
        /// EnumerateRecipients and the cache table in GetConnections and
        /// backgroundSearchWorker1_DoWork.
        /// </summary>
        public short Reports;

        /// <summary>
        /// Designer container; the image list is added to it and disposed with it in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblStatus;
        /// <summary>
        /// Recipient list. Each item carries name, e-mail, type, distinguished name, alias and
        /// identity in sub-items 0 to 5, though only the first three are shown as columns.
        /// </summary>
        private System.Windows.Forms.ListView lvAdUsers;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// Worker started when the form loads; it runs generatedata and then
        /// callworkcompletedprocesses.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundSearchWorker;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Label lblDataCollectionTime;
        private System.Windows.Forms.Label lblDataTime;
        /// <summary>
        /// Worker started by the refresh button; it runs backgroundSearchWorker1_DoWork and then
        /// callworkcompletedprocesses1.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundSearchWorker1;
        private System.Windows.Forms.ColumnHeader columnHeader3;

        /// <summary>
        /// One picked recipient as handed back to the caller. addUsersToTree fills name, email,
        /// type, distinguishedName, alias and identity from a list item and leaves department
        /// unset.
        /// </summary>
        public class SelectedUsers
        {
            public string name { get; set; }
            public string email { get; set; }
            public string department { get; set; }
            public string type { get; set; }
            public string distinguishedName { get; set; }
            public string alias { get; set; }
            public string identity { get; set; }
        }


        /// <summary>
        /// Wraps a list of SelectedUsers under mappingDetails.
        /// </summary>
        public class SelectedUserDetails
        {
            public List<SelectedUsers> mappingDetails { get; set; }
        }


        /// <summary>
        /// Builds the controls, then stores the group filter flag and the credentials. The list is
        /// still empty here, so the status reads "0 selected of" followed by statusStr. Loading
        /// starts later, from the Load event.
        /// </summary>
        public RecipientPicker(bool outlookFeature, string uName, string pwd, bool mailbox = false)
        {
            InitializeComponent();
            isFeature = mailbox;
            eMail = uName;
            password = pwd;

            var items = this.lvAdUsers.Items.Cast<ListViewItem>().Where(lstItem => lstItem.Selected);
            int cnt = items.ToList().Count();
            this.lblStatus.Text = string.Format("{0} selected of {1}", cnt, statusStr);
        }

        /// <summary>
        /// Replaces the list with one entry for each Outlook session root folder whose name equals
        /// a user's Email, using the first matching user for that folder. Each entry carries only
        /// name and e-mail. Any failure, including Outlook not starting, is logged and leaves
        /// whatever the list holds at that moment.
        /// </summary>
        private void loadoutlookusers(List<ADUserDetails> lst)
        {
            try
            {
                lvAdUsers.Items.Clear();
                Microsoft.Office.Interop.Outlook.Application outlookApp = new Microsoft.Office.Interop.Outlook.Application();

                Microsoft.Office.Interop.Outlook.NameSpace ns = outlookApp.GetNamespace("MAPI");
                foreach (Microsoft.Office.Interop.Outlook.Folder f in ns.Session.Folders)
                {
                    // The folder name is compared with the e-mail by exact, case-sensitive string
                    // equality.
                    var itemsFound = lst.Cast<ADUserDetails>().Where(e => e.Email == f.Name);

                    if (itemsFound.ToList().Count > 0)
                    {
                        ListViewItem li = new ListViewItem(itemsFound.ToList()[0].Name);
                        li.SubItems.Add(itemsFound.ToList()[0].Email);
                        li.ImageIndex = 0;
                        // The item key joins name, e-mail and department with no separator, so
                        // values "A", "B" and "C" give the key "ABC".
                        li.Name = string.Format("{0}{1}{2}", itemsFound.ToList()[0].Name, itemsFound.ToList()[0].Email, itemsFound.ToList()[0].Department);
                        lvAdUsers.Items.Add(li);
                    }
                }

                // Selecting the first item throws when no folder matched; the empty catch lets an
                // empty list pass without logging.
                try
                {
                    lvAdUsers.Items[0].Selected = true;
                }
                catch { }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpicker", "loadoutlookusers", ex.Message);
            }
        }

        /// <summary>
        /// Closes the form without setting DialogResult first.
        /// </summary>
        private void close(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Cancel path: selectedUsers is left as it was, and the caller sees DialogResult.Cancel.
        /// </summary>
        private void close_dialog(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// OK handler. It maps each selected item's text and sub-items 1 to 5 to name, email, type,
        /// distinguishedName, alias and identity, which is the order in which EnumerateRecipients
        /// adds them. Empty texts leave type, distinguishedName, alias and identity null, while
        /// name and email fall back to empty strings. An item lacking a sub-item throws on that
        /// index, is logged and is skipped, and the other items are still kept. The form then
        /// closes with OK.
        /// </summary>
        private void addUsersToTree(object sender, EventArgs e)
        {
            // A new list instance is assigned rather than the old one cleared, so a reference the
            // caller kept to the previous list is left unchanged.
            selectedUsers = new List<SelectedUsers>();
            var items = this.lvAdUsers.Items.Cast<ListViewItem>().Where(lstItem => lstItem.Selected);
            lblStatus.Text = string.Format("{0} of {1} selected.", items.ToList().Count, statusStr);
            foreach (ListViewItem item in items.ToList<ListViewItem>())
            {
                try
                {
                    SelectedUsers select = new SelectedUsers();
                    select.name = string.Empty;
                    select.email = string.Empty;
                    if (item.Text != null && item.Text != string.Empty)
                    {
                        select.name = item.Text;
                    }

                    if (item.SubItems[1].Text != null && item.SubItems[1].Text != string.Empty)
                    {
                        select.email = item.SubItems[1].Text;
                    }

                    if (item.SubItems[2].Text != null && item.SubItems[2].Text != string.Empty)
                    {
                        select.type = item.SubItems[2].Text;
                    }

                    if (item.SubItems[3].Text != null && item.SubItems[3].Text != string.Empty)
                    {
                        select.distinguishedName = item.SubItems[3].Text;
                    }

                    if (item.SubItems[4].Text != null && item.SubItems[4].Text != string.Empty)
                    {
                        select.alias = item.SubItems[4].Text;
                    }

                    if (item.SubItems[5].Text != null && item.SubItems[5].Text != string.Empty)
                    {
                        select.identity = item.SubItems[5].Text;
                    }

                    selectedUsers.Add(select);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpicker", "button2_Click", ex.Message);
                }
            }

            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Keeps the status label in step with the selection, e.g. "2 selected of 40" when two of
        /// forty items are picked. Unlike the constructor, it uses the list's item count.
        /// </summary>
        private void lvAdUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            var items = this.lvAdUsers.Items.Cast<ListViewItem>().Where(lstItem => lstItem.Selected);
            int cnt = items.ToList().Count();
            this.lblStatus.Text = string.Format("{0} selected of {1}", cnt, this.lvAdUsers.Items.Count);
        }

        /// <summary>
        /// DoWork for the load worker. GetConnections must come first, because it sets the
        /// connection, globOleTable and maxSessionIndex that the cache read and any fetch depend
        /// on.
        /// </summary>
        private void generatedata(object sender, DoWorkEventArgs e)
        {
            GetConnections();
            LoadCachedRecipients();
        }

        /// <summary>
        /// Reads the newest snapshot of the current cache table into dt, then hands over to
        /// EnumerateRecipients, which fetches from Exchange only if dt came back empty. A null
        /// connection throws on ToString here, and the error is logged without a fetch.
        /// </summary>
        private void LoadCachedRecipients()
        {
            try
            {
                // The lowercased type name tells the engines apart: "sqlconnection" does not occur
                // inside "sqliteconnection", so SQLite connections fall through to the last
                // branch. Only SQL Server names get the schema prefix.
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConn = (SqlConnection)connection;
                    dt = getrecordsfromsql(string.Format("[" + SCHEMA + "].[{0}]", globOleTable), sqlConn, "");
                }
                else if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleConn = (OleDbConnection)connection;
                    dt = getrecordsfromoledbTable(string.Format("[{0}]", globOleTable), oleConn, "");
                }
                else
                {
                    SQLiteConnection sqliteConn = (SQLiteConnection)connection;
                    dt = getrecordsfromSqlite(string.Format("[{0}]", globOleTable), sqliteConn, "");
                }

                EnumerateRecipients();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("enumeraterecipients", "EnumerateRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Fills the list from dt, first refilling dt from Exchange when it has no rows. A fetch
        /// runs one cmdlet chosen by Reports on a remote PowerShell runspace and builds rows under
        /// the next Session Index. It adds distribution groups unless groups were the target,
        /// writes the rows to the cache table and reads the new snapshot back into dt. This runs on
        /// a worker thread, so every control update goes through Invoke. Fetch errors are logged,
        /// and the list is then filled from whatever dt holds.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                // This branch is also reached after a failed cache read, because the read methods
                // return an empty table on error.
                if (dt.Rows.Count == 0)
                {
                    DataTable dt_users = new DataTable();
                    DateTime st = DateTime.Now;
                    string uriPath = "https://outlook.office365.com/powershell-liveid/";
                    Runspace rs = null;

                    // Without MFA, a runspace is opened for each fetch from the stored account and
                    // is closed again in the finally block.
                    if (MailSuite.Support.Valuestore.UseMFA == false)
                    {
                        // PSCredential takes the password as a SecureString, so the stored text is
                        // copied into one character by character.
                        SecureString sec = new SecureString();

                        foreach (char item in password)
                        {
                            sec.AppendChar(item);
                        }

                        PSCredential credentials = new PSCredential(eMail, sec);

                        Uri uri = new Uri("https://outlook.office365.com/powershell-liveid/");

                        // Connection details for the Exchange Online remote PowerShell endpoint
                        // with the Exchange configuration name, authenticated by the credential
                        // built above.
                        WSManConnectionInfo connObj = new WSManConnectionInfo(uri, "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                            credentials);

                        MailSuite.Support.Common.OpenRunspace(eMail, password, uriPath, out rs, connObj);
                        // Opened here only if OpenRunspace handed it back closed.
                        if (rs.RunspaceStateInfo.State == RunspaceState.Closed) { rs.Open(); }
                    }
                    else
                    {
                        string varTempCommand = string.Empty;
                        // With MFA the runspace is created once and kept in Valuestore. Later
                        // calls reuse it and replace it with a new connection if it has closed.
                        if (MailSuite.Support.Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref varTempCommand, out rs);
                            MailSuite.Support.Valuestore.RegularRunspace = rs;
                        }
                        else
                        {
                            rs = MailSuite.Support.Valuestore.RegularRunspace;
                            if (rs.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref varTempCommand, out rs);
                                MailSuite.Support.Valuestore.RegularRunspace = rs;
                            }
                        }
                    }

                    PowerShell PowerShellInst = null;

                    try
                    {
                        // Reports picks the cmdlet. Each one asks for unlimited results, so the
                        // cmdlet's default result cap does not cut the list short.
                        if (Reports == (short)0)
                        {
                            PowerShellInst = PowerShell.Create().AddCommand("Get-Mailbox");
                            PowerShellInst.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == (short)1)
                        {
                            PowerShellInst = PowerShell.Create().AddCommand("Get-MailUser");
                            PowerShellInst.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == (short)2)
                        {
                            PowerShellInst = PowerShell.Create().AddCommand("Get-DistributionGroup");
                            PowerShellInst.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == (short)3)
                        {
                            PowerShellInst = PowerShell.Create().AddCommand("Get-MailContact");
                            PowerShellInst.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == (short)4)
                        {
                            PowerShellInst = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                            PowerShellInst.AddParameter("-ResultSize", "unlimited");
                        }

                        // The command runs on the remote runspace chosen above, not on a local
                        // one.
                        PowerShellInst.Runspace = rs;

                        System.Collections.ObjectModel.Collection<PSObject> results = PowerShellInst.Invoke();

                        // This column order matches the CREATE TABLE statements in
                        // listinventorytablecreate. SqlBulkCopy below maps by position, and the
                        // list-building code reads ObjectType as column 5, so the order must be
                        // kept the same in all three places.
                        dt_users.Columns.Add("Display Name");
                        dt_users.Columns.Add("E-mail Address");
                        dt_users.Columns.Add("Distinguished Name");
                        dt_users.Columns.Add("Alias");
                        dt_users.Columns.Add("Identity");
                        dt_users.Columns.Add("ObjectType");
                        dt_users.Columns.Add("Session Index");
                        dt_users.Columns.Add("Current Date");
                        dt_users.Columns.Add("Context Login");

                        foreach (PSObject obj in results)
                        {
                            // Stops reading results once cancellation is requested on the load
                            // worker; rows built so far are still saved.
                            if (backgroundSearchWorker.CancellationPending)
                            {
                                break;
                            }

                            // The discovery search mailbox is left out. Each property value goes
                            // through ToString, so a missing property throws, ends the loop in the
                            // outer catch and nothing from this fetch is saved.
                            if (obj.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                            {
                                DataRow dr = dt_users.NewRow();
                                dr["Display Name"] = obj.Properties["DisplayName"].Value.ToString();
                                dr["E-mail Address"] = obj.Properties["primarysmtpaddress"].Value.ToString();
                                dr["Distinguished Name"] = obj.Properties["DistinguishedName"].Value.ToString();
                                dr["Alias"] = obj.Properties["Alias"].Value.ToString();
                                dr["Identity"] = obj.Properties["Identity"].Value.ToString();
                                // Only the group cmdlet produces "group" rows here. Everything
                                // else, including contacts and public folders, is stored as
                                // "user", and isFeature later filters on this value.
                                dr["ObjectType"] = Reports == (short)2 ? "group" : "user";
                                // All rows of one fetch share maxSessionIndex + 1, e.g. 4 when the
                                // table's highest index is 3, so the snapshot read afterwards
                                // returns just these rows.
                                dr["Session Index"] = this.maxSessionIndex + 1;
                                // The start time is written as invariant MM/dd/yyyy HH:mm:ss text,
                                // which ConvertValueToDbType turns into yyyy-MM-dd HH:mm:ss text,
                                // so the cell holds the same instant in a culture-independent
                                // layout.
                                dr["Current Date"] = ConvertValueToDbType(st.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                dt_users.Rows.Add(dr);
                                dt_users.AcceptChanges();
                            }
                        }

                        // Distribution groups are appended unless Reports already fetched them, with the
                        // same Session Index and date as the rows above. Because of that they
                        // belong to the same snapshot.
                        if (Reports != (short)2)
                        {
                            extractGroups(eMail, password, uriPath, ref dt_users, rs);
                        }

                        // With no rows nothing is written, dt stays empty, and only the collection
                        // time is updated.
                        if (dt_users.Rows.Count > 0)
                        {
                            if (connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection sqlConn = (SqlConnection)connection;
                                try
                                {
                                    // The connection may already be open; the error from opening
                                    // an open connection is swallowed so that the copy can go
                                    // ahead.
                                    sqlConn.Open();
                                }
                                catch { }
                                // Rows are bulk-copied into the bare table name in batches of 100
                                // with no time limit, and are mapped to table columns by position.
                                // The snapshot is then read back through the schema-qualified
                                // name, and that read also closes the connection.
                                using (SqlBulkCopy copy = new SqlBulkCopy(sqlConn))
                                {
                                    copy.BatchSize = 100;
                                    copy.BulkCopyTimeout = 0;
                                    copy.DestinationTableName = globOleTable;
                                    copy.WriteToServer(dt_users);
                                }
                                dt = getrecordsfromsql(string.Format("[" + SCHEMA + "].[{0}]", globOleTable), sqlConn, "");
                            }
                            else if (connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection oleConn = (OleDbConnection)connection;
                                try
                                {
                                    oleConn.Open();
                                }
                                catch { }
                                // Each row becomes its own parameterised INSERT. A row that fails
                                // is logged, and the remaining rows are still inserted.
                                foreach (DataRow dr in dt_users.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        sb.Append(string.Format("INSERT INTO [{0}] ", globOleTable));
                                        sb.Append("(");
                                        foreach (DataColumn dc in dt_users.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                            }
                                            catch (Exception Ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner",
                                                    "PerformSelectedOperation_Update", Ex.Message);
                                            }
                                        }
                                        // Drops the comma of the trailing ", " after the last
                                        // column and leaves the space before the closing
                                        // parenthesis, giving e.g. "([Alias], [Identity] )".
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");

                                        sb.Append(" VALUES (");
                                        List<object> values = new List<object>();
                                        foreach (DataColumn dc in dt_users.Columns)
                                        {
                                            // Empty cell text is stored as DBNull instead of an
                                            // empty string, so blank values end up as NULL in the
                                            // table.
                                            string valueUpd = dr[dc.ColumnName].ToString();
                                            if (valueUpd == "")
                                            {
                                                valueUpd = null;
                                            }
                                            values.Add(valueUpd == null ? (object)DBNull.Value : valueUpd);
                                            // OLE DB parameters are positional: each "?" is bound
                                            // in the order the values are added below, so both
                                            // column loops must walk the columns in the same
                                            // order.
                                            sb.Append("?, ");
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        string insertQuery = sb.Append(")").ToString();
                                        // Collapses doubled brackets in case a table or column
                                        // name already carried its own brackets.
                                        if (insertQuery.ToLower().Contains("[["))
                                        {
                                            insertQuery = insertQuery.Replace("[[", "[");
                                        }
                                        if (insertQuery.ToLower().Contains("]]"))
                                        {
                                            insertQuery = insertQuery.Replace("]]", "]");
                                        }
                                        OleDbCommand cmd = new OleDbCommand(insertQuery, oleConn);
                                        foreach (object value in values)
                                        {
                                            cmd.Parameters.AddWithValue("?", value);
                                        }
                                        int result = cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception Ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", Ex.Message);
                                    }
                                }
                                // Reads the new snapshot through the bare table name; the read
                                // also closes the connection.
                                dt = getrecordsfromoledbTable(globOleTable, oleConn, "");
                            }
                            else
                            {
                                SQLiteConnection sqlConn = (SQLiteConnection)connection;
                                try
                                {
                                    sqlConn.Open();
                                }
                                catch { }
                                // Same row-by-row insert as for OLE DB, but with named parameters
                                // @p0, @p1 and so on, each derived from the value's position in
                                // the list.
                                foreach (DataRow dr in dt_users.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        sb.Append(string.Format("INSERT INTO [{0}] ", globOleTable));
                                        sb.Append("(");
                                        foreach (DataColumn dc in dt_users.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                            }
                                            catch (Exception Ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner",
                                                    "PerformSelectedOperation_Update", Ex.Message);
                                            }
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");

                                        sb.Append(" VALUES (");
                                        List<object> values = new List<object>();
                                        foreach (DataColumn dc in dt_users.Columns)
                                        {
                                            string valueUpd = dr[dc.ColumnName].ToString();
                                            if (valueUpd == "")
                                            {
                                                valueUpd = null;
                                            }
                                            // The name is taken from values.Count before the add,
                                            // so the first column gets @p0 and the ninth gets @p8,
                                            // matching the binding loop below.
                                            sb.Append(string.Format("@p{0}, ", values.Count));
                                            values.Add(valueUpd == null ? (object)DBNull.Value : valueUpd);
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        string insertQuery = sb.Append(")").ToString();
                                        if (insertQuery.ToLower().Contains("[["))
                                        {
                                            insertQuery = insertQuery.Replace("[[", "[");
                                        }
                                        if (insertQuery.ToLower().Contains("]]"))
                                        {
                                            insertQuery = insertQuery.Replace("]]", "]");
                                        }
                                        SQLiteCommand cmd = new SQLiteCommand(insertQuery, sqlConn);
                                        for (int p = 0; p < values.Count; p++)
                                        {
                                            cmd.Parameters.AddWithValue(string.Format("@p{0}", p), values[p]);
                                        }
                                        int result = cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception Ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", Ex.Message);
                                    }
                                }
                                dt = getrecordsfromSqlite(globOleTable, sqlConn, "");
                            }

                            // The label shows the fetch start time. The worker thread may not
                            // touch controls directly, so the update is marshalled through Invoke
                            // when that is required.
                            cacheTime = st;
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate
                                {
                                    lblDataCollectionTime.Text = cacheTime.ToString();
                                }));
                            }
                            else
                            {
                                lblDataCollectionTime.Text = cacheTime.ToString();
                            }
                        }
                        else
                        {
                            // An empty fetch still moves the shown time to this attempt's start.
                            cacheTime = st;
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate
                                {
                                    lblDataCollectionTime.Text = cacheTime.ToString();
                                }));
                            }
                            else
                            {
                                lblDataCollectionTime.Text = cacheTime.ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(constFormname, "EnumerateRecipients", ex.Message);
                    }
                    finally
                    {
                        // The runspace is closed and disposed only without MFA; under MFA it stays
                        // in Valuestore for the next fetch. Failures here, such as a PowerShell
                        // object that was never created, are logged without leaving the method.
                        try
                        {
                            cacheTime = st;
                            if (MailSuite.Support.Valuestore.UseMFA == false)
                            {
                                rs.Close();
                                rs.Dispose();
                                rs = null;
                            }

                            PowerShellInst.Dispose();
                            PowerShellInst = null;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(constFormname, "EnumerateRecipients", ex.Message);
                        }
                    }
                }

                // Builds one list item per dt row, reading columns by position: 0 name, 1 e-mail,
                // 5 type, 2 distinguished name, 3 alias, 4 identity. Type and the last three are
                // upper-cased. With isFeature set, rows whose type is group in any casing are
                // skipped. A failing row is logged and skipped.
                int i = 1;
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        if (isFeature)
                        {
                            if (dr[5].ToString().ToUpper() != "GROUP")
                            {
                                myItem = new ListViewItem(dr[0].ToString());
                                myItem.SubItems.Add(dr[1].ToString());
                                myItem.SubItems.Add(dr[5].ToString().ToUpper());
                                myItem.SubItems.Add(dr[2].ToString().ToUpper());
                                myItem.SubItems.Add(dr[3].ToString().ToUpper());
                                myItem.SubItems.Add(dr[4].ToString().ToUpper());
                                // Invoke waits until the item is added. That matters because the
                                // delegate reads the shared myItem field, which the next row
                                // overwrites.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(delegate
                                    {
                                        lvAdUsers.Items.Add(myItem);
                                    }));
                                }
                                else
                                {
                                    lvAdUsers.Items.Add(myItem);
                                }
                                i++;
                            }
                        }                        
                        else
                        {
                            myItem = new ListViewItem(dr[0].ToString());
                            myItem.SubItems.Add(dr[1].ToString());
                            myItem.SubItems.Add(dr[5].ToString().ToUpper());
                            myItem.SubItems.Add(dr[2].ToString().ToUpper());
                            myItem.SubItems.Add(dr[3].ToString().ToUpper());
                            myItem.SubItems.Add(dr[4].ToString().ToUpper());
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate
                                {
                                    lvAdUsers.Items.Add(myItem);
                                }));
                            }
                            else
                            {
                                lvAdUsers.Items.Add(myItem);
                            }
                            i++;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog()", "enumeraterecipients", ex.Message);
                    }
                }

                // Selects the first item and focuses the list, so the status label shows a
                // selection; an empty list leaves nothing selected.
                try
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(delegate
                        {
                            if (lvAdUsers.Items.Count > 0)
                            {
                                lvAdUsers.Items[0].Selected = true;
                                lvAdUsers.Select();
                            }
                        }));
                    }
                    else
                    {
                        if (lvAdUsers.Items.Count > 0)
                        {
                            lvAdUsers.Items[0].Selected = true;
                            lvAdUsers.Select();
                        }
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "generatedata", ex.Message);
            }
        }

        /// <summary>
        /// Returns every row of the table whose Session Index equals the table's highest, which is
        /// the latest snapshot. For example, with rows at indexes 1, 2 and 3, only the index-3 rows
        /// come back. A non-empty condition is appended with AND. On any error an empty table is
        /// returned, and after a successful fill the connection is closed.
        /// </summary>
        private DataTable getrecordsfromsql(string tablename, SqlConnection sqlcon, string condition)
        {
            DataTable dt = new DataTable();
            string conditionwhole = string.Empty;
            try
            {
                if (condition != "")
                {
                    conditionwhole = string.Format(" AND {0}", condition);
                }
                string querystr = string.Empty;
                // tablename is spliced in exactly as given, so callers pass it already bracketed;
                // the MAX subquery repeats it.
                querystr = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tablename, conditionwhole);

                SqlCommand cmd = new System.Data.SqlClient.SqlCommand(querystr, sqlcon);
                // A timeout of 0 lets the query run without a limit.
                cmd.CommandTimeout = 0;
                SqlDataAdapter sda = new SqlDataAdapter(cmd);

                sda.Fill(dt);
                sqlcon.Close();
                sda.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Same latest-snapshot query as getrecordsfromsql, run over OLE DB. Errors give an empty
        /// table, and the connection is closed after the fill.
        /// </summary>
        private DataTable getrecordsfromoledbTable(string tablename, OleDbConnection oleDbCon, string condition)
        {
            DataTable dt = new DataTable();
            string conditionwhole = string.Empty;
            try
            {
                if (condition != "")
                {
                    conditionwhole = string.Format(" AND {0}", condition);
                }
                string querystr = string.Empty;

                querystr = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tablename, conditionwhole);

                OleDbCommand cmd = new OleDbCommand(querystr, oleDbCon);
                cmd.CommandTimeout = 0;
                OleDbDataAdapter sda = new OleDbDataAdapter(cmd);

                sda.Fill(dt);
                oleDbCon.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Same latest-snapshot query, run over SQLite. Errors give an empty table, and the
        /// connection is closed after the fill.
        /// </summary>
        private DataTable getrecordsfromSqlite(string tablename, SQLiteConnection sqlitecon, string condition)
        {
            DataTable dt = new DataTable();
            string conditionwhole = string.Empty;
            try
            {
                if (condition != "")
                {
                    conditionwhole = string.Format(" AND {0}", condition);
                }

                string querystr = string.Empty;

                querystr = string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tablename, conditionwhole);

                SQLiteCommand cmd = new SQLiteCommand(querystr, sqlitecon);
                cmd.CommandTimeout = 0;
                SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd);

                sda.Fill(dt);
                sqlitecon.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Converts a raw value into the form the named .NET type expects for a database value.
        /// String values first get each single quote doubled, e.g. O'Neil becomes O''Neil. Null
        /// maps to the matching SqlTypes null, except TimeSpan, which becomes TimeSpan.Zero.
        /// Several branches return quoted text rather than a typed value. Both calls in this form
        /// pass System.DateTime.
        /// </summary>
        private object ConvertValueToDbType(object fieldValue, string dataType)
        {
            try
            {
                if (fieldValue != null && dataType == "System.String")
                {
                    if (fieldValue.ToString().Contains("'"))
                    {
                        fieldValue = fieldValue.ToString().Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "convertvaluetodbtype_singlequote", ex.Message);
            }
            // Fallback result: if a branch throws before it assigns, the error is logged and this
            // value from before the switch is returned.
            object varReturnValue = fieldValue;
            try
            {
                switch (dataType)
                {
                    case "System.Int64":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlInt64.Null;
                            }
                            else
                            {
                                // Thousands commas are removed, so "1,234" parses as 1234; dots
                                // are removed as well before Int64.Parse.
                                if (fieldValue.ToString().Contains(','))
                                {
                                    fieldValue = fieldValue.ToString().Replace(",", "");
                                }
                                if (fieldValue.ToString().Contains('.'))
                                {
                                    fieldValue = fieldValue.ToString().Replace(".", "");
                                }
                                varReturnValue = Int64.Parse(fieldValue.ToString());
                            }
                        }
                        break;
                    case "System.Byte[]":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlBytes.Null;
                            }
                            else
                            {
                                // The text's ASCII bytes are written as one quoted hex string,
                                // e.g. "AB" becomes '4142'.
                                varReturnValue = Encoding.ASCII.GetBytes(fieldValue.ToString());
                                varReturnValue = string.Format("'{0}'", BitConverter.ToString((byte[])varReturnValue).Replace("-", ""));
                            }
                        }
                        break;
                    case "System.Boolean":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlBoolean.Null;
                            }
                            else
                            {
                                // yes and 1 map to true, and no and 0 map to false,
                                // case-insensitively. Any other text goes straight to
                                // Boolean.Parse, which accepts true or false in any casing and
                                // otherwise throws into the catch.
                                if (fieldValue.ToString().ToLower() == "yes") { fieldValue = "true"; }
                                if (fieldValue.ToString().ToLower() == "no") { fieldValue = "false"; }
                                if (fieldValue.ToString().ToLower() == "1") { fieldValue = "true"; }
                                if (fieldValue.ToString().ToLower() == "0") { fieldValue = "false"; }
                                varReturnValue = Boolean.Parse(fieldValue.ToString());
                            }
                        }
                        break;
                    case "System.DateTime":
                        {
                            if (fieldValue != null)
                            {
                                // The value is parsed with the invariant culture and reformatted
                                // as yyyy-MM-dd HH:mm:ss text, so MM/dd/yyyy input is not misread
                                // under a day-first locale.
                                varReturnValue = Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture).ToString(@"yyyy-MM-dd HH:mm:ss");
                                varReturnValue = string.Format("{0}", varReturnValue);
                            }
                            else
                            {
                                varReturnValue = System.Data.SqlTypes.SqlDateTime.Null;
                            }
                        }
                        break;
                    case "System.DateTimeOffset":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlDateTime.Null;
                            }
                            else
                            {
                                // Handled the same way as System.DateTime.
                                varReturnValue = Convert.ToDateTime(fieldValue, System.Globalization.CultureInfo.InvariantCulture).ToString(@"yyyy-MM-dd HH:mm:ss");
                                varReturnValue = string.Format("{0}", varReturnValue);
                            }
                        }
                        break;
                    case "System.Decimal":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlDecimal.Null;
                            }
                            else
                            {
                                // Commas are stripped and "." is read as the decimal point, so
                                // "2.5" stays 2.5.
                                if (fieldValue.ToString().Contains(','))
                                {
                                    fieldValue = fieldValue.ToString().Replace(",", "");
                                }
                                varReturnValue = Decimal.Parse(fieldValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        break;
                    case "System.Double":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlDouble.Null;
                            }
                            else
                            {
                                // Commas are dropped before an invariant parse, so "1,234.5"
                                // becomes 1234.5.
                                if (fieldValue.ToString().Contains(','))
                                {
                                    fieldValue = fieldValue.ToString().Replace(",", "");
                                }
                                varReturnValue = Double.Parse(fieldValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        break;
                    case "System.Int32":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlInt32.Null;
                            }
                            else
                            {
                                // As for Int64, commas and dots are removed before int.Parse. A
                                // value beyond the Int32 range throws into the catch.
                                if (fieldValue.ToString().Contains(','))
                                {
                                    fieldValue = fieldValue.ToString().Replace(",", "");
                                }
                                if (fieldValue.ToString().Contains('.'))
                                {
                                    fieldValue = fieldValue.ToString().Replace(".", "");
                                }
                                varReturnValue = int.Parse(fieldValue.ToString());
                            }
                        }
                        break;
                    case "System.Single":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlSingle.Null;
                            }
                            else
                            {
                                // Parsed with the current culture, unlike Decimal and Double, and
                                // returned as unquoted text.
                                varReturnValue = Single.Parse(fieldValue.ToString());
                                varReturnValue = string.Format("{0}", varReturnValue);
                            }
                        }
                        break;
                    case "System.Int16":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlInt16.Null;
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
                                varReturnValue = Int16.Parse(fieldValue.ToString());
                            }
                        }
                        break;
                    case "System.TimeSpan":
                        {
                            if (fieldValue == null)
                            {
                                // A null TimeSpan becomes zero instead of a database null; other
                                // values are returned quoted.
                                varReturnValue = TimeSpan.Zero;
                            }
                            else
                            {
                                varReturnValue = TimeSpan.Parse(fieldValue.ToString());
                                varReturnValue = string.Format("'{0}'", varReturnValue);
                            }
                        }
                        break;
                    case "System.Byte":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlByte.Null;
                            }
                            else
                            {
                                // Byte and Guid values are checked by parsing them and are
                                // returned as quoted text.
                                varReturnValue = Byte.Parse(fieldValue.ToString());
                                varReturnValue = string.Format("'{0}'", varReturnValue);
                            }
                        }
                        break;
                    case "System.Guid":
                        {
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlGuid.Null;
                            }
                            else
                            {
                                varReturnValue = Guid.Parse(fieldValue.ToString());
                                varReturnValue = string.Format("'{0}'", varReturnValue);
                            }
                        }
                        break;
                    default:
                        {
                            // Any other type, System.String included, is returned wrapped in
                            // single quotes after the quote doubling above; null becomes
                            // SqlString.Null.
                            if (fieldValue == null)
                            {
                                varReturnValue = System.Data.SqlTypes.SqlString.Null;
                            }
                            else
                            {
                                varReturnValue = fieldValue;
                                varReturnValue = string.Format("'{0}'", varReturnValue);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("sample", "ConvertValueToDbType", ex.Message);
            }
            return varReturnValue;
        }

        /// <summary>
        /// Runs on the UI thread when the load worker finishes. It re-enables OK and refresh and
        /// swaps the progress bar for the status label. With fromUi set, it then rebuilds the list
        /// from the Outlook folders using each item's name and e-mail.
        /// </summary>
        private void callworkcompletedprocesses(object sender, RunWorkerCompletedEventArgs e)
        {
            btnOK.Enabled = true;
            btnRefresh.Enabled = true;
            progressBar1.Visible = false;
            lblStatus.Visible = true;
            if (fromUi)
            {
                if (lvAdUsers.Items.Count > 0)
                {
                    List<ADUserDetails> userList = new List<ADUserDetails>();

                    foreach (ListViewItem li in lvAdUsers.Items)
                    {
                        ADUserDetails hmdrd = new ADUserDetails();
                        hmdrd._name = li.Text;
                        hmdrd._email = li.SubItems[1].Text;
                        userList.Add(hmdrd);
                    }
                    loadoutlookusers(userList);
                }
            }

        }

        /// <summary>
        /// Load handler: disables OK and refresh while the load worker runs, so nothing can be
        /// confirmed or refreshed from a half-filled list.
        /// </summary>
        private void importousers(object sender, EventArgs e)
        {
            btnOK.Enabled = false;
            btnRefresh.Enabled = false;

            progressBar1.Visible = true;
            lblStatus.Visible = false;

            // RunWorkerAsync throws if the worker is already busy; at load time it is idle.
            this.backgroundSearchWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Reads the database settings and gets the connection, then picks and prepares the cache
        /// table for Reports. It must run before any read or fetch, because it sets connection,
        /// globOleTable, maxSessionIndex and cacheTime.
        /// </summary>
        private void GetConnections()
        {
            DatabaseSettings dlg = new DatabaseSettings();
            string localFolder = getLogFOlder();

            // The settings file is ServerSettings.XML inside a fixed subfolder of the folder that
            // getLogFOlder returns.
            string targetFile = string.Format(@"{0}\{1}\{2}.XML", localFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string serverName = string.Empty;
            string userName = string.Empty;
            string password = string.Empty;
            short authenticationMode = 0;
            short dbType = 0;

            // The settings reader returns the connection object itself; TenantName is passed along
            // with the file path.
            connection = dlg.GetSqlServerSettingsFromXML(targetFile, ref authenticationMode, ref serverName,
                        ref userName, ref password, ref dbType, TenantName);

            if (Reports == 0)
            {
                updateReportUsing_UserMailboxTable();
            }
            else if (Reports == 1)
            {
                updateReportUsing_MailUserTable();
            }
            else if (Reports == 2)
            {
                updateReportUsing_GroupTable();
            }
            else if (Reports == 3)
            {
                updateReportUsing_MailContactTable();
            }
            else if (Reports == 4)
            {
                updateReportUsing_PublicFolderTable();
            }
        }

        /// <summary>
        /// Returns the application data folder. If settings.xml is missing from the shared Config
        /// folder, the result is a fixed folder under Common Documents; otherwise it is the
        /// Location of the last AppdataFolder element in that file. The Config folder and the
        /// result folder are created when missing. If the file yields no Location, creating ""
        /// throws, the error is logged, and an empty string is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string targetFile = string.Empty;
            try
            {
                // Builds the Config path under CommonApplicationData from fixed folder names.
                string directoryPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                 "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                string targetSettingsFile = string.Format(@"{0}\settings.xml", directoryPath);

                if (!File.Exists(targetSettingsFile))
                {
                    targetFile = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                        "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xd = XDocument.Load(targetSettingsFile);

                    var vm = xd.Descendants("AppdataFolder");

                    // Each AppdataFolder element overwrites targetFile, so the last one with a
                    // Location wins; an element without one is logged and skipped.
                    foreach (var el in vm)
                    {
                        try
                        {
                            targetFile = el.Element("Location").Value;
                        }
                        catch (Exception Ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", Ex.Message);
                        }
                    }
                }

                if (!Directory.Exists(targetFile))
                {
                    Directory.CreateDirectory(targetFile);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return targetFile;
        }

        /// <summary>
        /// Each updateReportUsing_ method sets the static table name and then makes sure that table
        /// exists. Reports 1 uses Cache_MailUsers, which, like every kind except groups, also
        /// receives the appended distribution groups.
        /// </summary>
        private void updateReportUsing_MailUserTable()
        {
            globOleTable = "Cache_MailUsers";
            listinventorytablecreate("Cache_MailUsers");
        }

        /// <summary>
        /// Reports 3 uses Cache_MailContacts.
        /// </summary>
        private void updateReportUsing_MailContactTable()
        {
            globOleTable = "Cache_MailContacts";

            listinventorytablecreate("Cache_MailContacts");
        }

        /// <summary>
        /// Reports 4 uses Cache_PublicFolders.
        /// </summary>
        private void updateReportUsing_PublicFolderTable()
        {
            globOleTable = "Cache_PublicFolders";

            listinventorytablecreate("Cache_PublicFolders");
        }

        /// <summary>
        /// Reports 2 uses Cache_Groups, the only table that gets no extra group rows from
        /// extractGroups.
        /// </summary>
        private void updateReportUsing_GroupTable()
        {
            globOleTable = "Cache_Groups";
            listinventorytablecreate("Cache_Groups");
        }

        /// <summary>
        /// Reports 0 (mailboxes) uses Cache_Mailbox_Groups, which also receives the distribution
        /// groups appended in EnumerateRecipients.
        /// </summary>
        private void updateReportUsing_UserMailboxTable()
        {
            globOleTable = "Cache_Mailbox_Groups";
            listinventorytablecreate("Cache_Mailbox_Groups");
        }

        /// <summary>
        /// Makes sure the cache table exists, then loads its highest Session Index into
        /// maxSessionIndex and its latest Current Date into cacheTime and the label. Each engine
        /// has its own existence check and column types, but all three create the same nine columns
        /// in the same order. On an empty table the MAX queries yield NULL and the conversion
        /// throws, so each field keeps its earlier value; for example, maxSessionIndex stays 0 and
        /// the first fetch writes index 1.
        /// </summary>
        private void listinventorytablecreate(string tablenmae)
        {
            try
            {
                // The branch order differs from the other methods, but the result is the same,
                // since "oledbconnection" and "sqlconnection" cannot match each other's type
                // names.
                if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleDBConn = (OleDbConnection)connection;
                    try
                    {
                        if (oleDBConn.State == ConnectionState.Closed)
                        {
                            oleDBConn.Open();
                        }
                    }
                    catch { }
                    string cstrTableType = "TABLE";

                    //Define restriction array
                    string[] asRestrictions = { null, null, null, cstrTableType };
                    List<string> tablelist = new List<string>();
                    //Get the data table containing the schema
                    DataTable dt = oleDBConn.GetSchema("Tables", asRestrictions);

                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            // Column 2 of the schema rows holds TABLE_NAME.
                            tablelist.Add(dr.ItemArray[2].ToString());
                        }
                        catch (Exception Ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", Ex.Message);
                        }
                    }

                    // The lookup is an exact, case-sensitive match on the table name.
                    if (!tablelist.Contains(tablenmae))
                    {
                        // Text columns are LONGTEXT here, while Session Index and Current Date are
                        // typed so that MAX works numerically and by date.
                        string createTableQuery = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, " +
                            "[Identity] LONGTEXT, [ObjectType] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tablenmae);

                        using (OleDbCommand cmd = new OleDbCommand(createTableQuery, oleDBConn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }

                    string selQueryIndex = string.Format("SELECT Max([Session Index]) FROM [{0}]", tablenmae);
                    using (OleDbCommand cmd = new OleDbCommand(selQueryIndex, oleDBConn))
                    {
                        try
                        {
                            // ExecuteScalar returns DBNull for an empty table, so the cast throws
                            // and maxSessionIndex keeps its value.
                            maxSessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                        }
                    }

                    string selQuery = string.Format("SELECT Max([Current Date]) FROM [{0}]", tablenmae);
                    using (OleDbCommand cmd = new OleDbCommand(selQuery, oleDBConn))
                    {
                        try
                        {
                            cacheTime = (DateTime)cmd.ExecuteScalar();
                            lblDataCollectionTime.Text = cacheTime.ToString();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                        }
                    }
                }
                else if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConn = (SqlConnection)connection;
                    try
                    {
                        if (sqlConn.State == ConnectionState.Closed)
                        {
                            sqlConn.Open();
                        }
                    }
                    catch
                    {
                    }
                    // Creates the table only when no object of that name is in sysobjects. The
                    // name is spliced in twice, once as a string literal and once as the table
                    // name.
                    string createTableQuery = string.Format("If not exists (select name from sysobjects where name = '{0}') " +
                                                   "CREATE TABLE {1}(" +
                                                   "[Display Name] nvarchar(max)," +
                                                   "[E-mail Address] nvarchar(max)," +
                                                   "[Distinguished Name] nvarchar(max)," +
                                                    "[Alias] nvarchar(max), " +
                                                    "[Identity] nvarchar(max), " +
                                                    "[ObjectType] nvarchar(max), " +
                                                    "[Session Index] int, " +
                                                    "[Current Date] datetime, " +
                                                    "[Context Login] nvarchar(max))", tablenmae, tablenmae);

                    using (SqlCommand cmd = new SqlCommand(createTableQuery, sqlConn))
                    {
                        cmd.ExecuteNonQuery();

                    }
                    string selQueryIndex = string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tablenmae);
                    using (SqlCommand cmd = new SqlCommand(selQueryIndex, sqlConn))
                    {
                        try
                        {
                            // Same empty-table rule as above, but the error is swallowed without
                            // logging.
                            maxSessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }

                    string selQuery = string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tablenmae);
                    using (SqlCommand cmd = new SqlCommand(selQuery, sqlConn))
                    {
                        try
                        {
                            cacheTime = (DateTime)cmd.ExecuteScalar();
                            lblDataCollectionTime.Text = cacheTime.ToString();
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    SQLiteConnection sqlConn = (SQLiteConnection)connection;
                    try
                    {
                        if (sqlConn.State == ConnectionState.Closed)
                        {
                            sqlConn.Open();
                        }
                    }
                    catch
                    {
                    }
                    // SQLite's own IF NOT EXISTS does the check here, and the declared nvarchar,
                    // int and datetime types only set SQLite column affinity.
                    string createTableQuery = string.Format("CREATE TABLE If not exists {1}(" +
                                                   "[Display Name] nvarchar," +
                                                   "[E-mail Address] nvarchar," +
                                                   "[Distinguished Name] nvarchar," +
                                                    "[Alias] nvarchar, " +
                                                    "[Identity] nvarchar, " +
                                                    "[ObjectType] nvarchar, " +
                                                    "[Session Index] int, " +
                                                    "[Current Date] datetime, " +
                                                    "[Context Login] nvarchar)", tablenmae, tablenmae);

                    using (SQLiteCommand cmd = new SQLiteCommand(createTableQuery, sqlConn))
                    {
                        cmd.ExecuteNonQuery();

                    }
                    string selQueryIndex = string.Format("SELECT Max([Session Index]) FROM [{0}]", tablenmae);
                    using (SQLiteCommand cmd = new SQLiteCommand(selQueryIndex, sqlConn))
                    {
                        try
                        {
                            // The scalar goes through text: DBNull gives "", int.Parse throws, and
                            // maxSessionIndex is left unchanged.
                            maxSessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch { }
                    }

                    string selQuery = string.Format("SELECT Max([Current Date]) FROM [{0}]", tablenmae);

                    using (SQLiteCommand cmd = new SQLiteCommand(selQuery, sqlConn))
                    {
                        try
                        {
                            // SQLite hands the stored date back as text, which is parsed here with
                            // the current culture; if that fails, the label shows the existing
                            // cacheTime instead.
                            cacheTime = DateTime.Parse(cmd.ExecuteScalar().ToString());
                            lblDataCollectionTime.Text = cacheTime.ToString();
                        }
                        catch
                        {
                            lblDataCollectionTime.Text = cacheTime.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
            }
        }

        /// <summary>
        /// Starts a forced refetch when neither worker is busy. Clearing dt makes
        /// EnumerateRecipients treat the cache as empty and fetch from Exchange, and the list is
        /// cleared up front because EnumerateRecipients only adds items. Clicks made while a worker
        /// runs are ignored.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.backgroundSearchWorker.IsBusy == false && this.backgroundSearchWorker1.IsBusy == false)
                {
                    progressBar1.Visible = true;
                    lblStatus.Visible = false;
                    dt.Rows.Clear();
                    lvAdUsers.Items.Clear();
                    progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;

                    btnOK.Enabled = false;
                    btnRefresh.Enabled = false;

                    this.backgroundSearchWorker1.RunWorkerAsync();
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "btnRefresh_Click", Ex.Message);
            }
        }

        /// <summary>
        /// Refresh work: reruns the table setup on the existing connection, which re-reads
        /// maxSessionIndex so that the new rows get the next index. It then fetches and fills the
        /// list, without calling GetConnections again.
        /// </summary>
        private void backgroundSearchWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Reports == 0)
            {
                updateReportUsing_UserMailboxTable();
            }
            else if (Reports == 1)
            {
                updateReportUsing_MailUserTable();
            }
            else if (Reports == 2)
            {
                updateReportUsing_GroupTable();
            }
            else if (Reports == 3)
            {
                updateReportUsing_MailContactTable();
            }
            else if (Reports == 4)
            {
                updateReportUsing_PublicFolderTable();
            }
            EnumerateRecipients();
        }

        /// <summary>
        /// Runs on the UI thread after a refresh and restores the buttons and the status label;
        /// unlike the load handler, it never rebuilds the list from Outlook.
        /// </summary>
        private void callworkcompletedprocesses1(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar1.Visible = false;
            btnOK.Enabled = true;
            btnRefresh.Enabled = true;
            progressBar1.Visible = false;
            lblStatus.Visible = true;
        }

        /// <summary>
        /// Empty handler; the designer wires Load to importousers instead.
        /// </summary>
        private void recipientpickerdialog_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Appends one row per distribution group to dt1 on the caller's runspace, with ObjectType
        /// "group" and the same next Session Index as the other rows. Errors are logged, and rows
        /// added before a failure stay in dt1.
        /// </summary>
        private void extractGroups(string userName, string password, string uriPath, ref DataTable dt1, Runspace rs)
        {
            try
            {
                DateTime st = DateTime.Now;
                PowerShell PowerShellInst = null;

                try
                {
                    PowerShellInst = PowerShell.Create().AddCommand("Get-DistributionGroup");
                    PowerShellInst.AddParameter("-ResultSize", "unlimited");

                    PowerShellInst.Runspace = rs;
                    System.Collections.ObjectModel.Collection<PSObject> results = PowerShellInst.Invoke();

                    // No rows are added when the cmdlet returns null or an empty collection.
                    if (results != null)
                    {
                        if (results.Count > 0)
                        {
                            foreach (PSObject obj in results)
                            {
                                DataRow dr = dt1.NewRow();
                                dr["Display Name"] = obj.Properties["DisplayName"].Value.ToString();
                                dr["E-mail Address"] = obj.Properties["primarysmtpaddress"].Value.ToString();
                                dr["Distinguished Name"] = obj.Properties["DistinguishedName"].Value.ToString();
                                dr["Alias"] = obj.Properties["Alias"].Value.ToString();
                                dr["Identity"] = obj.Properties["Identity"].Value.ToString();
                                dr["ObjectType"] = "group";
                                dr["Session Index"] = this.maxSessionIndex + 1;
                                dr["Current Date"] = ConvertValueToDbType(st.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                dt1.Rows.Add(dr);
                                dt1.AcceptChanges();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "getgroups", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "getgroups", ex.Message);
            }
        }

        /// <summary>
        /// Reports whether the system default proxy has an address. When no proxy is set, Address
        /// is null, reading it throws, and false is returned.
        /// </summary>
        private bool checkProxy()
        {
            bool returnValue = false;
            try
            {
                WebProxy proxy = WebProxy.GetDefaultProxy();

                if (proxy.Address.AbsoluteUri != string.Empty)
                {
                    returnValue = true;
                }

            }
            catch (Exception)
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Disposes the designer container, and with it the image list, before the base form
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout and wiring. Load starts the load worker through importousers, OK runs
        /// addUsersToTree, Cancel runs close_dialog, and each worker's DoWork and
        /// RunWorkerCompleted events are bound to their handlers. The list view sorts items by name
        /// ascending and shows three columns, so sub-items 3 to 5 are carried but not displayed.
        /// Enter and Escape map to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecipientPicker));
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.lblDataCollectionTime = new System.Windows.Forms.Label();
            this.lblDataTime = new System.Windows.Forms.Label();
            this.lvAdUsers = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel5 = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.backgroundSearchWorker = new System.ComponentModel.BackgroundWorker();
            this.backgroundSearchWorker1 = new System.ComponentModel.BackgroundWorker();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 54);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(597, 384);
            this.panel2.TabIndex = 0;
            // 
            // panel4
            // 
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Controls.Add(this.btnRefresh);
            this.panel4.Controls.Add(this.lblDataCollectionTime);
            this.panel4.Controls.Add(this.lblDataTime);
            this.panel4.Controls.Add(this.lvAdUsers);
            this.panel4.Controls.Add(this.panel5);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(597, 384);
            this.panel4.TabIndex = 1;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnRefresh.Image")));
            this.btnRefresh.Location = new System.Drawing.Point(559, 4);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(33, 26);
            this.btnRefresh.TabIndex = 26;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // lblDataCollectionTime
            // 
            this.lblDataCollectionTime.AutoSize = true;
            this.lblDataCollectionTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataCollectionTime.Location = new System.Drawing.Point(136, 9);
            this.lblDataCollectionTime.Name = "lblDataCollectionTime";
            this.lblDataCollectionTime.Size = new System.Drawing.Size(79, 13);
            this.lblDataCollectionTime.TabIndex = 25;
            this.lblDataCollectionTime.Text = "Enumerating...";
            // 
            // lblDataTime
            // 
            this.lblDataTime.AutoSize = true;
            this.lblDataTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataTime.Location = new System.Drawing.Point(12, 9);
            this.lblDataTime.Name = "lblDataTime";
            this.lblDataTime.Size = new System.Drawing.Size(111, 13);
            this.lblDataTime.TabIndex = 24;
            this.lblDataTime.Text = "Enumeration time:";
            // 
            // lvAdUsers
            // 
            this.lvAdUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.lvAdUsers.FullRowSelect = true;
            this.lvAdUsers.Location = new System.Drawing.Point(0, 33);
            this.lvAdUsers.Name = "lvAdUsers";
            this.lvAdUsers.Size = new System.Drawing.Size(597, 312);
            this.lvAdUsers.SmallImageList = this.imageList1;
            this.lvAdUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvAdUsers.TabIndex = 5;
            this.lvAdUsers.UseCompatibleStateImageBehavior = false;
            this.lvAdUsers.View = System.Windows.Forms.View.Details;
            this.lvAdUsers.SelectedIndexChanged += new System.EventHandler(this.lvAdUsers_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 206;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Email";
            this.columnHeader2.Width = 199;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Type";
            this.columnHeader3.Width = 167;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "user-mgt.png");
            // 
            // panel5
            // 
            this.panel5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel5.Controls.Add(this.progressBar1);
            this.panel5.Controls.Add(this.lblStatus);
            this.panel5.Controls.Add(this.btnOK);
            this.panel5.Controls.Add(this.btnCancel);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.Location = new System.Drawing.Point(0, 344);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(595, 38);
            this.panel5.TabIndex = 2;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(5, 5);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(100, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 5;
            this.progressBar1.Visible = false;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(2, 10);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(37, 13);
            this.lblStatus.TabIndex = 4;
            this.lblStatus.Text = "Status";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(435, 5);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.addUsersToTree);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(516, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.close_dialog);
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(597, 54);
            this.panel1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(536, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(55, 50);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(11, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(239, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select the desired recipient objects";
            // 
            // backgroundSearchWorker
            // 
            this.backgroundSearchWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.generatedata);
            this.backgroundSearchWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.callworkcompletedprocesses);
            // 
            // backgroundSearchWorker1
            // 
            this.backgroundSearchWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundSearchWorker1_DoWork);
            this.backgroundSearchWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.callworkcompletedprocesses1);
            // 
            // RecipientPicker
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(597, 438);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Recipient Picker";
            this.Load += new System.EventHandler(this.importousers);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
