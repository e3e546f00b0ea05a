/*
 * Shows a modal checklist of one kind of directory object and hands the checked ones back through
 * static fields. Reports picks the kind: 0 mailboxes, 1 mail users, 2 groups, 3 contacts, 4 public
 * folders, 5 users read over HTTP. The caller sets Reports, UserName, Password and
 * Chkincludeonedrivefiles before the form loads. Load starts a background worker that runs
 * InitializeDatabase, which gets the database connection and picks and creates the cache table,
 * and then EnumerateRecipients, which reads the rows of the newest cached session. GenerateData
 * fetches fresh objects from remote PowerShell or Microsoft Graph only when no rows are found,
 * stores them as the next session and reads them back. The rows become list items, earlier
 * selections are re-checked, and OK copies the checked items into Recipientcollection and saves
 * per-kind preferences in Valuestore.
 */
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Microsoft.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using System.Runtime.InteropServices;
using System.Net;
using System.Web;

namespace SPOnlineReporter.RecipientPickers
{
    /// <summary>
    /// Instance fields carry one enumeration's state between the worker thread and the UI thread.
    /// The public static fields carry the selection and the selection mode across dialog instances,
    /// so a later dialog can pre-check what an earlier one returned.
    /// </summary>
    public class RecipientPickerDialog : Form
    {
        internal Panel DescriptionPanel;

        internal GroupBox GroupBox1;

        internal Label lblDescription;

        internal StatusStrip StatusStrip1;

        internal ToolStripStatusLabel SelectedObjectLabel;

        internal ToolStripStatusLabel ProgressLabel;

        internal ToolStripProgressBar ProgressBar;

        internal TableLayoutPanel TableLayoutPanel1;

        internal Button OK_Button;

        internal Button Cancel_Button;

        internal ListView RecipientsListview;

        private ColumnHeader colDisplayName;

        private ColumnHeader colEmailAddress;

        internal Label NoDataLabel;

        /// <summary>
        /// Holds a SqlConnection, OleDbConnection or SQLite connection. Every method tells them
        /// apart by lower-casing ToString(), which for these types is the type name: text
        /// containing "sqlconnection" is SQL Server, text containing "oledbconnection" is OLE DB,
        /// and anything else is cast to the SQLite type. "sqliteconnection" contains neither test
        /// string, so the order of the two tests does not matter.
        /// </summary>
        private object dbConnection;

        /// <summary>
        /// Highest Session Index found in the cache table by CreateCacheTable. GenerateData writes
        /// each new fetch as sessionIndex + 1, and the readers select only rows with the maximum
        /// index, so older fetches stay in the table but are never shown. On an empty table MAX
        /// yields NULL, the read fails and the value stays 0, so the first fetch is session 1.
        /// </summary>
        private int sessionIndex;

        /// <summary>
        /// Static, so it keeps the last kind's table name across dialog instances until
        /// InitializeDatabase sets it again. It is pasted into the SQL text of every query, create
        /// and insert in this class.
        /// </summary>
        private static string cacheTableName = string.Empty;

        /// <summary>
        /// Rows of the newest cached session. An empty table is the signal for GenerateData to
        /// fetch from the service, and btnRefresh_Click clears it to force that.
        /// </summary>
        private DataTable recipientTable = new DataTable();

        private BackgroundWorker enumerationWorker;

        private CheckBox chkSelectAll;

        /// <summary>
        /// Time of the newest cached or fetched session, shown in lblDataCollectionTime.
        /// CreateCacheTable reads it as MAX([Current Date]), and a fetch sets it to the time that
        /// fetch started.
        /// </summary>
        private DateTime dataCollectionTime = DateTime.Now;

        private Label lblDataTime;

        private Label lblDataCollectionTime;

        private BackgroundWorker refreshWorker;

        /// <summary>
        /// Set once by the constructor. When true, the "use this selection" box is hidden and
        /// UsersFromUI is ignored. LoadExistingRecipients then also re-checks items from the static
        /// Recipientcollection of the last OK.
        /// </summary>
        private bool isSecurityImpact;

        /// <summary>
        /// Last list item built in GenerateData. The worker and the Invoke lambda share it.
        /// CompleteEnumeration treats a non-null value as proof that at least one item was built,
        /// replaces the progress text, and clears it.
        /// </summary>
        private ListViewItem currentItem;

        /// <summary>
        /// Plural noun such as "user(s)" used in the status texts. SetPickerTitle sets it on the UI
        /// thread before any count is shown.
        /// </summary>
        private string objectTypeName = string.Empty;

        private CheckBox chkUseUsers;

        private Label lblFind;

        private TextBox txtFindText;

        private CheckBox ChkOnedrivefiles;

        public ImageList imgListReports;

        internal PictureBox PictureBox1;

        private Button btnRefresh;

        private Button btnFind;

        private string logSource = "RecipientPickerDialog";

        /// <summary>
        /// With UserName, this is turned into the PSCredential for the remote runspace.
        /// GenerateData builds that credential for every kind, including the Graph-based kinds 2
        /// and 5. A null Password therefore throws there, the outer catch logs it, and nothing is
        /// listed.
        /// </summary>
        public string Password;

        public string UserName;

        /// <summary>
        /// Selects the object kind: 0 Get-Mailbox, 1 Get-MailUser, 2 Graph groups, 3
        /// Get-MailContact, 4 Get-MailPublicFolder, 5 users read from the Graph REST endpoint. It
        /// also picks the cache table, the picker title and which Valuestore "use same" flag
        /// applies. It must be set after construction and before the form loads.
        /// </summary>
        public short Reports;

        private Thread workerThread;

        /// <summary>
        /// Result of the last accepted OK, shared by all instances. It is keyed by the E-mail
        /// Address column, and each value holds display name, distinguished name, alias and
        /// identity in that order. Cancel leaves the previous dictionary in place.
        /// </summary>
        public static Dictionary<string, string[]> Recipientcollection;

        /// <summary>
        /// Display names the caller wants pre-checked. When non-empty and isSecurityImpact is
        /// false, they replace every other source of pre-checked items. When non-empty and
        /// isSecurityImpact is true, nothing is pre-checked at all.
        /// </summary>
        public static List<string> UsersFromUI = new List<string>();

        /// <summary>
        /// Set together on OK from the Select All box, so exactly one of AllMailBox and
        /// SpecificMailbox is true afterwards.
        /// </summary>
        public static bool AllMailBox = false;

        public static bool SpecificMailbox = false;

        /// <summary>
        /// Set by the caller to offer the Include Files box. When false, the box stays hidden and
        /// OK stores false both in IncludeOneDriveFiles and in Valuestore.
        /// </summary>
        public bool Chkincludeonedrivefiles = false;

        public bool IncludeOneDriveFiles;

        private IContainer components;

        public RecipientPickerDialog(bool securityImpact)
        {
            InitializeComponent();
            isSecurityImpact = securityImpact;
            // chkUseUsers offers "use this selection for all reports". In security-impact mode it
            // is hidden, but its checked state is still saved on OK.
            if (securityImpact)
            {
                chkUseUsers.Visible = false;
            }
            else
            {
                chkUseUsers.Visible = true;
            }
            // At construction Reports still holds its default 0, so this chain only ever reads
            // UseSameMailbox. The Load handler applies the flag of the report kind that was set
            // afterwards.
            if (Reports == 0)
            {
                chkUseUsers.Checked = Valuestore.UseSameMailbox;
            }
            else if (Reports == 1)
            {
                chkUseUsers.Checked = Valuestore.UseSameUsers;
            }
            else if (Reports == 2)
            {
                chkUseUsers.Checked = Valuestore.UseSameGroups;
            }
            else if (Reports == 3)
            {
                chkUseUsers.Checked = Valuestore.UseSameContacts;
            }
            else if (Reports == 4)
            {
                chkUseUsers.Checked = Valuestore.UseSamePublicFolders;
            }
            
            // Restores Include Files only when the stored flag is true; otherwise the box keeps
            // its designer default of unchecked.
            if (Valuestore.IncludeOneDriveFiles == true)
            {
                ChkOnedrivefiles.Checked = Valuestore.IncludeOneDriveFiles;
            }
        }

        /// <summary>
        /// Validates that something is checked, rebuilds the static result, records the Select All
        /// and Include Files choices, saves the per-kind "use same" flag, asks the worker to stop,
        /// and closes with DialogResult.OK. With nothing checked it warns and returns, leaving the
        /// dialog open and the previous Recipientcollection untouched.
        /// </summary>
        private void OK_Button_Click(object sender, EventArgs e)
        {
            if (RecipientsListview.CheckedItems.Count == 0)
            {
                MessageBox.Show("Select atleast one object to proceed", "Picker", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // A new dictionary replaces the shared static one on every accepted OK, so only this
            // dialog's choice remains.
            Recipientcollection = new Dictionary<string, string[]>();
            if (RecipientsListview.CheckedItems.Count > 0)
            {
                foreach (ListViewItem checkedItem in RecipientsListview.CheckedItems)
                {
                    // SubItems 1 to 4 hold the E-mail Address, Distinguished Name, Alias and
                    // Identity columns, copied by position in GenerateData. Kinds that never fill
                    // a column store NULL, which reads back here as an empty string. Add throws on
                    // a repeated key, so two checked items with the same address make this call
                    // fail.
                    Recipientcollection.Add(checkedItem.SubItems[1].Text, new string[4]
                    {
                        checkedItem.Text,
                        checkedItem.SubItems[2].Text,
                        checkedItem.SubItems[3].Text,
                        checkedItem.SubItems[4].Text
                    });
                }
            }
            // ItemChecked keeps chkSelectAll checked exactly when every item is checked, so
            // AllMailBox means the whole list was chosen.
            if (chkSelectAll.Checked == true)
            {
                AllMailBox = true;
                SpecificMailbox = false;
            }else
            {
                SpecificMailbox = true;
                AllMailBox = false;
            }

            // When the box was offered, its state is saved both on the dialog and in Valuestore;
            // when it was not offered, both become false.
            if (Chkincludeonedrivefiles == true)
            {
                if (ChkOnedrivefiles.Checked == true)
                {
                    IncludeOneDriveFiles = true;
                    Valuestore.IncludeOneDriveFiles = true;
                }else
                {
                    IncludeOneDriveFiles = false;
                    Valuestore.IncludeOneDriveFiles = false;
                }
            }
            else
            {
                ChkOnedrivefiles.Visible = false;
                IncludeOneDriveFiles = false;
                Valuestore.IncludeOneDriveFiles = false;
            }

            // Kind 5 has no stored flag, so its choice is not kept.
            if (Reports == 0)
            {
                Valuestore.UseSameMailbox = chkUseUsers.Checked;
            }
            else if (Reports == 1)
            {
                Valuestore.UseSameUsers = chkUseUsers.Checked;
            }
            else if (Reports == 2)
            {
                Valuestore.UseSameGroups = chkUseUsers.Checked;
            }
            else if (Reports == 3)
            {
                Valuestore.UseSameContacts = chkUseUsers.Checked;
            }
            else if (Reports == 4)
            {
                Valuestore.UseSamePublicFolders = chkUseUsers.Checked;
            }
            // Cancellation is only requested, not awaited. The PowerShell row loop in GenerateData
            // is the one place that checks it.
            CancelEnumeration();
            if (RecipientsListview.CheckedItems.Count > 0)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Runs on the enumeration worker after InitializeDatabase. It loads the newest cached
        /// session into recipientTable using the reader for the connection's kind, then lets
        /// GenerateData fetch if that came back empty and fill the list. The SQL Server reader gets
        /// a dbo-qualified name; the other two get the bare bracketed name.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                if (dbConnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)dbConnection;
                    // GetRecordsFromSql closes the connection when done. Later steps reopen it
                    // through CreateCacheTable.
                    recipientTable = GetRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), sqlConnection, "");
                }
                else if (dbConnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleDbConnection = (OleDbConnection)dbConnection;
                    recipientTable = GetRecordsFromMdb(string.Format("[{0}]", cacheTableName), oleDbConnection, "");
                }
                else
                {
                    System.Data.SQLite.SQLiteConnection sqLiteConnection = (System.Data.SQLite.SQLiteConnection)dbConnection;
                    recipientTable = GetRecordsFromSQLite(string.Format("[{0}]", cacheTableName), sqLiteConnection, "");
                }
                GenerateData();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Called on a worker thread by EnumerateRecipients and by the refresh worker. When
        /// recipientTable is empty, it queries the service for the current kind, shapes the results
        /// into a ten-column table, inserts them into the cache as session sessionIndex + 1, and
        /// reloads that session. In every case it then turns recipientTable into list items.
        /// Failures are logged rather than thrown, so the worst outcome is an empty list.
        /// </summary>
        private void GenerateData()
        {
            try
            {
                SetPickerTitle();
                // Called again because the readers closed the connection. CreateCacheTable reopens
                // it, makes sure the table exists and re-reads sessionIndex, so a refresh numbers
                // its rows after the newest stored session.
                CreateCacheTable(cacheTableName);
                if (recipientTable.Rows.Count == 0)
                {
                    DataTable returntable = new DataTable();
                    // One timestamp shared by every row of this fetch. It also becomes
                    // dataCollectionTime, so all rows of a session carry the same Current Date.
                    DateTime time = DateTime.Now;
                    string resultsforusermailbox = string.Empty;

                    List<PropertyBag> Propertybags = new List<PropertyBag>();
                    List<Group> Propertybagss = new List<Group>();

                    RootObject root = new RootObject();
                    // The credential is built before the kind is examined, so every kind needs
                    // UserName and Password.
                    SecureString securePassword = new SecureString();
                    foreach (char item in Password)
                    {
                        securePassword.AppendChar(item);
                    }
                    PSCredential credentials = new PSCredential(UserName, securePassword);
                    // Remote PowerShell over WS-Management against the Exchange PowerShell
                    // endpoint with Basic authentication. The runspace is opened below for every
                    // kind, so kinds 2 and 5 also need it to open.
                    WSManConnectionInfo wSManConnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);
                    wSManConnectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                    // Uses the Internet Explorer proxy settings only when GetProxy finds a default
                    // proxy address.
                    if (GetProxy())
                    {
                        wSManConnectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }
                    // Lets the connection follow up to 4 redirects from the endpoint before it
                    // fails.
                    wSManConnectionInfo.MaximumConnectionRedirectionCount = 4;
                    Runspace runspace = RunspaceFactory.CreateRunspace(wSManConnectionInfo);
                    PowerShell powerShell = null;
                    try
                    {
                        // Open connects and authenticates. If it throws, the catch below logs the
                        // error, no kind is queried, and the finally block still disposes the
                        // runspace.
                        runspace.Open();
                        // The cmdlet kinds only build the command here. It runs later, after the
                        // runspace is attached, inside the row loop.
                        if (Reports == 0)
                        {
                            string commandText = "Get-Mailbox";
                            powerShell = PowerShell.Create().AddCommand(commandText);

                            // "unlimited" lifts the cmdlet's default cap on returned objects, so
                            // the whole set is listed.
                            powerShell.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == 1)
                        {
                            string commandText = "Get-MailUser";
                            powerShell = PowerShell.Create().AddCommand(commandText);

                            powerShell.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == 2)
                        {
                            // Groups come through the Graph SDK with .Result, which blocks this
                            // worker thread. The loop appends each page and follows
                            // NextPageRequest until it is null. With three pages, the first two
                            // set hasnextpage, and the third ends the loop after adding its
                            // groups.
                            IGraphServiceGroupsCollectionPage resultgroups = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                            bool hasnextpage = false;
                            do
                            {
                                hasnextpage = false;
                                foreach (Group grp in resultgroups.CurrentPage.ToList())
                                {
                                    Propertybagss.Add(grp);
                                }
                                if (resultgroups.NextPageRequest != null)
                                {
                                    resultgroups = resultgroups.NextPageRequest.GetAsync().Result;
                                    hasnextpage = true;
                                }
                            } while (hasnextpage);
                        }
                        else if (Reports == 3)
                        {
                            string commandText = "Get-MailContact";
                            powerShell = PowerShell.Create().AddCommand(commandText);

                            powerShell.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == 4)
                        {
                            string commandText = "Get-MailPublicFolder";
                            powerShell = PowerShell.Create().AddCommand(commandText);

                            powerShell.AddParameter("-ResultSize", "unlimited");
                        }
                        else if (Reports == 5)
                        {
                            // Kind 5 calls the Graph REST users endpoint with a bearer token and
                            // follows the nextPage link of each response. root starts with no
                            // nextPage, so the first request uses the base URL and each later one
                            // uses the link from the previous page.
                            var accessToken = Common.GetAuthResult();
                            var httpClient = new HttpClient();
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                            var requestUrl = Valuestore.AzureResourceUrl + "/v1.0/users";

                            do
                            {
                                if (!string.IsNullOrEmpty(root.nextPage))
                                {
                                    requestUrl = root.nextPage;
                                }
                                var graphResponse = httpClient.GetAsync(requestUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                                // The body is HTML-decoded before JSON parsing. A non-success
                                // status is only logged together with its body, and parsing then
                                // goes ahead on that body.
                                string result = System.Web.HttpUtility.HtmlDecode(graphResponse.Content.ReadAsStringAsync().Result);
                                try
                                {
                                    if (!graphResponse.IsSuccessStatusCode)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateUsers", graphResponse.ReasonPhrase);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateUsers", result);
                                    }
                                }
                                catch
                                { }

                                var graphData = result;
                                // Each page replaces root, so the loop condition sees the link
                                // from the page just read. The loop ends when that link is null or
                                // empty.
                                root = JsonConvert.DeserializeObject<RootObject>(graphData);
                                foreach (var user in root.value)
                                {
                                    try
                                    {
                                        Propertybags.Add(user);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", ex.Message);
                                    }
                                }
                            }
                            while (!string.IsNullOrEmpty(root.nextPage));
                        }
                        // Attaching the runspace here makes the later Invoke run remotely. The
                        // Graph kinds leave powerShell null.
                        if (powerShell != null)
                        {
                            powerShell.Runspace = runspace;
                        }
                        // Other code relies on this column order. It matches the CREATE TABLE
                        // statements in CreateCacheTable. The INSERT text builds one name and one
                        // parameter per column in this order. The list builder below reads columns
                        // 0 to 4 by position.
                        returntable.Columns.Add("Display Name");
                        returntable.Columns.Add("E-mail Address");
                        returntable.Columns.Add("Distinguished Name");
                        returntable.Columns.Add("Alias");
                        returntable.Columns.Add("Identity");
                        returntable.Columns.Add("ObjectType");
                        returntable.Columns.Add("Recipient Type");
                        returntable.Columns.Add("Session Index");
                        returntable.Columns.Add("Current Date");
                        returntable.Columns.Add("Context Login");
                        if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
                        {
                            // Invoke runs the cmdlet synchronously and returns all results at
                            // once.
                            foreach (PSObject item2 in powerShell.Invoke())
                            {
                                // Once cancellation is requested, every remaining result is
                                // skipped rather than the loop ending, so no more rows are added.
                                // The Discovery Search Mailbox is always left out, matched by
                                // display name.
                                if (enumerationWorker.CancellationPending || ((PSMemberInfo)item2.Properties["DisplayName"]).Value.ToString() == "Discovery Search Mailbox")
                                {
                                    continue;
                                }

                                DataRow dataRow = returntable.NewRow();
                                dataRow["Display Name"] = ((PSMemberInfo)item2.Properties["DisplayName"]).Value.ToString();
                                if (Reports == 5)
                                {
                                    dataRow["E-mail Address"] = ((PSMemberInfo)item2.Properties["UserPrincipalName"]).Value.ToString();
                                    dataRow["Distinguished Name"] = "";
                                    dataRow["Alias"] = "";
                                    dataRow["Identity"] = "";
                                }
                                else
                                {
                                    dataRow["E-mail Address"] = ((PSMemberInfo)item2.Properties["primarysmtpaddress"]).Value.ToString();
                                    dataRow["Distinguished Name"] = ((PSMemberInfo)item2.Properties["DistinguishedName"]).Value.ToString();
                                    dataRow["Alias"] = ((PSMemberInfo)item2.Properties["Alias"]).Value.ToString();
                                    dataRow["Identity"] = ((PSMemberInfo)item2.Properties["Identity"]).Value.ToString();
                                }
                                dataRow["ObjectType"] = "";
                                if (Reports != 2)
                                {
                                    dataRow["Recipient Type"] = "";
                                }
                                else
                                {
                                    dataRow["Recipient Type"] = ((PSMemberInfo)item2.Properties["RecipientType"]).Value.ToString();
                                }
                                // Rows of this fetch form the session after the newest stored one.
                                dataRow["Session Index"] = sessionIndex + 1;
                                // The MM/dd/yyyy text is parsed back with the invariant culture
                                // and returned as yyyy-MM-dd HH:mm:ss text, which the insert
                                // passes as the Current Date parameter.
                                dataRow["Current Date"] = ConvertValueToDbType(time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                dataRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                returntable.Rows.Add(dataRow);
                                returntable.AcceptChanges();
                            }
                        }
                        else if (Reports == 5)
                        {
                            // Kind 5 copies from the deserialized users: the user principal name
                            // goes into E-mail Address and the given name into Distinguished Name.
                            // Alias, ObjectType and Recipient Type stay unset. A row that fails is
                            // logged and skipped, and the rest are still added.
                            foreach (var user in Propertybags)
                            {
                                try
                                {
                                    DataRow dataRow = returntable.NewRow();
                                    dataRow["Display Name"] = user.displayName;
                                    dataRow["E-mail Address"] = user.userPrincipalName;
                                    dataRow["Distinguished Name"] = user.givenName;
                                    dataRow["Identity"] = user.id;
                                    dataRow["Session Index"] = sessionIndex + 1;
                                    dataRow["Current Date"] = ConvertValueToDbType(time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    dataRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                    returntable.Rows.Add(dataRow);
                                    returntable.AcceptChanges();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GenerateData()", ex.Message);
                                }
                            }
                        }
                        else
                        {
                            foreach (var item2 in Propertybagss)
                            {
                                // Only groups whose Mail is neither null nor an empty string are listed.
                                if (!string.IsNullOrEmpty(item2.Mail))
                                {
                                    var grpId = item2.Id;
                                    var grpdisplayname = item2.DisplayName;
                                    var grpemailaddress = item2.Mail;
                                    var grpmailenabled = item2.MailEnabled;
                                    var grpsecurityenabled = item2.SecurityEnabled;

                                    resultsforusermailbox = string.Empty;
                                    // A GroupTypes entry "Unified" gives office365groups.
                                    // Otherwise SecurityEnabled must be exactly true for
                                    // securitygroup, and both false and null give
                                    // distributiongroups.
                                    if (item2.GroupTypes.ToList().Count > 0 && item2.GroupTypes.Contains("Unified"))
                                    {
                                        resultsforusermailbox = "office365groups";
                                    }
                                    else
                                    {
                                        if (item2.SecurityEnabled == true)
                                        {
                                            resultsforusermailbox = "securitygroup";
                                        }
                                        else
                                        {
                                            resultsforusermailbox = "distributiongroups";
                                        }
                                    }
                                    // A group missing CreatedDateTime or RenewedDateTime gets a
                                    // null here and is still listed.
                                    var createddatetime = item2.CreatedDateTime?.UtcDateTime.ToLocalTime();
                                    var renewedDateTime = item2.RenewedDateTime?.UtcDateTime.ToLocalTime();
                                    var visibility = item2.Visibility;

                                    // Group rows store only display name, mail, category, session
                                    // and date. The other columns, Context Login included, are
                                    // left unset and end up NULL in the cache.
                                    DataRow dataRow = returntable.NewRow();
                                    dataRow["Display Name"] = grpdisplayname;
                                    dataRow["E-mail Address"] = grpemailaddress;
                                    dataRow["ObjectType"] = resultsforusermailbox;
                                    dataRow["Session Index"] = sessionIndex + 1;
                                    dataRow["Current Date"] = ConvertValueToDbType(time.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    returntable.Rows.Add(dataRow);
                                    returntable.AcceptChanges();
                                }
                            }
                        }

                        // With no rows, nothing is written and recipientTable stays empty, but the
                        // label still shows this fetch time.
                        if (returntable.Rows.Count > 0)
                        {
                            if (dbConnection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection sqlcon = (SqlConnection)dbConnection;
                                try
                                {
                                    // CreateCacheTable may have left the connection open. In that
                                    // case Open throws and the empty catch ignores it, so either
                                    // way the connection is open for the inserts.
                                    sqlcon.Open();
                                }
                                catch { }
                                foreach (DataRow dr in returntable.Rows)
                                {
                                    try
                                    {
                                        // One INSERT per row. For the ten columns it builds INSERT
                                        // INTO [table] ([Display Name], ..., [Context Login])
                                        // VALUES (@p0, ..., @p9), numbering each placeholder by
                                        // its position in insertValues.
                                        StringBuilder StrInsert = new StringBuilder();
                                        StrInsert.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        StrInsert.Append("(");
                                        foreach (DataColumn cl in returntable.Columns)
                                        {
                                            try
                                            {
                                                StrInsert.Append(string.Format("[{0}], ", cl.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                            }
                                        }
                                        // Remove(Length - 2, 1) deletes the comma of the trailing
                                        // ", ", so "[Context Login], " becomes "[Context Login] "
                                        // before the closing parenthesis is added.
                                        StrInsert.Remove(StrInsert.Length - 2, 1);
                                        StrInsert.Append(")");
                                        StrInsert.Append(" VALUES (");
                                        List<object> insertValues = new List<object>();
                                        foreach (DataColumn cl in returntable.Columns)
                                        {
                                            var value = dr[cl.ColumnName].ToString();
                                            // Every value is passed as its string form, and the
                                            // database converts it to the column type. An empty
                                            // string is sent as DBNull, so the column is stored as
                                            // NULL; an unset DBNull column also gives an empty
                                            // string here.
                                            insertValues.Add(value == "" ? (object)DBNull.Value : value);
                                            StrInsert.Append(string.Format("@p{0}, ", insertValues.Count - 1));
                                        }
                                        StrInsert.Remove(StrInsert.Length - 2, 1);
                                        string columnData = StrInsert.Append(")").ToString();

                                        // Collapses doubled brackets, such as a table name that
                                        // already carries brackets would produce:
                                        // "[[Cache_Groups]]" becomes "[Cache_Groups]".
                                        if (columnData.ToLower().Contains("[["))
                                        {
                                            columnData = columnData.Replace("[[", "[");
                                        }
                                        if (columnData.ToLower().Contains("]]"))
                                        {
                                            columnData = columnData.Replace("]]", "]");
                                        }
                                        // Each row runs as its own command without a transaction,
                                        // so a failing row is logged and the rest are still
                                        // inserted.
                                        SqlCommand command = new SqlCommand(columnData, sqlcon);
                                        for (int i = 0; i < insertValues.Count; i++)
                                        {
                                            command.Parameters.AddWithValue("@p" + i, insertValues[i]);
                                        }
                                        command.ExecuteNonQuery();
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message); }
                                }
                                // Reads back the session just written, now the maximum, so the
                                // list shows the stored values. The reader closes the connection.
                                recipientTable = GetRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), sqlcon, "");
                            }
                            else if (dbConnection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection oleDbConnection = (OleDbConnection)dbConnection;
                                try
                                {
                                    oleDbConnection.Open();
                                }
                                catch { }
                                // OLE DB binds parameters by position, so each value gets a plain
                                // ? marker and the "@p" names given to AddWithValue serve only as
                                // labels. The order of insertValues must therefore match the
                                // column order.
                                foreach (DataRow dr in returntable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder StrInsert = new StringBuilder();
                                        StrInsert.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        StrInsert.Append("(");
                                        foreach (DataColumn cl in returntable.Columns)
                                        {
                                            try
                                            {
                                                StrInsert.Append(string.Format("[{0}], ", cl.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                            }
                                        }
                                        StrInsert.Remove(StrInsert.Length - 2, 1);
                                        StrInsert.Append(")");
                                        StrInsert.Append(" VALUES (");
                                        List<object> insertValues = new List<object>();
                                        foreach (DataColumn cl in returntable.Columns)
                                        {
                                            var value = dr[cl.ColumnName].ToString();
                                            insertValues.Add(value == "" ? (object)DBNull.Value : value);
                                            StrInsert.Append("?, ");
                                        }
                                        StrInsert.Remove(StrInsert.Length - 2, 1);
                                        string columnData = StrInsert.Append(")").ToString();

                                        if (columnData.ToLower().Contains("[["))
                                        {
                                            columnData = columnData.Replace("[[", "[");
                                        }
                                        if (columnData.ToLower().Contains("]]"))
                                        {
                                            columnData = columnData.Replace("]]", "]");
                                        }
                                        OleDbCommand command = new OleDbCommand(columnData, oleDbConnection);
                                        for (int i = 0; i < insertValues.Count; i++)
                                        {
                                            command.Parameters.AddWithValue("@p" + i, insertValues[i]);
                                        }
                                        command.ExecuteNonQuery();
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message); }
                                }

                                recipientTable = GetRecordsFromMdb(cacheTableName, oleDbConnection, "");
                            }
                            else
                            {
                                System.Data.SQLite.SQLiteConnection sqlcon = (System.Data.SQLite.SQLiteConnection)dbConnection;
                                try
                                {
                                    sqlcon.Open();
                                }
                                catch { }
                                // All SQLite inserts share one transaction and one command whose
                                // parameters are cleared for each row. A row that throws is
                                // skipped, and the others are committed together after the loop.
                                var tr = sqlcon.BeginTransaction();
                                var cmd = sqlcon.CreateCommand();

                                foreach (DataRow dr in returntable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder StrInsert = new StringBuilder();
                                        StrInsert.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        StrInsert.Append("(");
                                        foreach (DataColumn cl in returntable.Columns)
                                        {
                                            try
                                            {
                                                StrInsert.Append(string.Format("[{0}], ", cl.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                            }
                                        }
                                        StrInsert.Remove(StrInsert.Length - 2, 1);
                                        StrInsert.Append(")");
                                        StrInsert.Append(" VALUES (");
                                        List<object> insertValues = new List<object>();
                                        foreach (DataColumn cl in returntable.Columns)
                                        {
                                            var value = dr[cl.ColumnName].ToString();
                                            insertValues.Add(value == "" ? (object)DBNull.Value : value);
                                            StrInsert.Append(string.Format("@p{0}, ", insertValues.Count - 1));
                                        }
                                        StrInsert.Remove(StrInsert.Length - 2, 1);
                                        string columnData = StrInsert.Append(")").ToString();

                                        if (columnData.ToLower().Contains("[["))
                                        {
                                            columnData = columnData.Replace("[[", "[");
                                        }
                                        if (columnData.ToLower().Contains("]]"))
                                        {
                                            columnData = columnData.Replace("]]", "]");
                                        }
                                        cmd.CommandText = columnData;
                                        cmd.Parameters.Clear();
                                        for (int i = 0; i < insertValues.Count; i++)
                                        {
                                            cmd.Parameters.AddWithValue("@p" + i, insertValues[i]);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message); }
                                }
                                tr.Commit();
                                cmd.Dispose();
                                recipientTable = GetRecordsFromSQLite(string.Format("[{0}]", cacheTableName), sqlcon, "");
                            }

                            // Both outcomes record the fetch time and marshal the label update to
                            // the UI thread, because this code runs on a worker.
                            dataCollectionTime = time;
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() =>
                                {
                                    lblDataCollectionTime.Text = dataCollectionTime.ToString();
                                }));
                            }
                            else
                                lblDataCollectionTime.Text = dataCollectionTime.ToString();
                        }
                        else
                        {
                            dataCollectionTime = time;
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(() =>
                                {
                                    lblDataCollectionTime.Text = dataCollectionTime.ToString();
                                }));
                            }
                            else
                                lblDataCollectionTime.Text = dataCollectionTime.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecipients", ex.Message);
                    }
                    finally
                    {
                        try
                        {
                            // The runspace is local to this call, so it is always closed and
                            // disposed here, as is the PowerShell command.
                            if (runspace != null)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                            }
                            if (powerShell != null)
                            {
                                powerShell.Dispose();
                            }

                            powerShell = null;
                            credentials = null;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecipients", ex.Message);
                        }
                    }
                }

                // 1-based count of the items added so far, shown in the status bar as the list
                // fills.
                int ObjCount = 1;

                foreach (DataRow dr in recipientTable.Rows)
                {
                    try
                    {
                        // Each item takes columns 0 to 4 by position: display name as the item
                        // text, then E-mail Address, Distinguished Name, Alias and Identity as
                        // subitems. Only the first two have list headers; the rest are carried for
                        // OK to copy into Recipientcollection.
                        currentItem = new ListViewItem(dr[0].ToString());

                        currentItem.SubItems.Add(dr[1].ToString());
                        currentItem.SubItems.Add(dr[2].ToString());
                        currentItem.SubItems.Add(dr[3].ToString());
                        currentItem.SubItems.Add(dr[4].ToString());
                        
                        // Invoke waits for the UI thread, so the shared currentItem field and
                        // ObjCount still hold this row's values when the lambda runs. A row that
                        // fails is logged and the loop goes on.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(() =>
                            {
                                RecipientsListview.Items.Add(currentItem);
                                ProgressLabel.Text = ObjCount + " object(s).";
                            }));
                        }
                        else
                        {
                            RecipientsListview.Items.Add(currentItem);
                            ProgressLabel.Text = ObjCount + " object(s).";
                        }

                        ObjCount++;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog()", "enumeraterecipients", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "generatedata", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread before the form shows. It disables OK, shows or hides the Include
        /// Files box, and restores the "use same" flag for kinds 1 to 4; kind 0 was restored in the
        /// constructor. It then starts the enumeration worker, which does all data work off the UI
        /// thread.
        /// </summary>
        private void RecipientPickerDialog_Load(object sender, EventArgs e)
        {
            ProgressBar.Style = ProgressBarStyle.Marquee;
            ResetControls();
            SelectedObjectLabel.Text = string.Empty;
            OK_Button.Enabled = false;
            EnableControls(enabled: false);
            if (Chkincludeonedrivefiles == true)
            {
                ChkOnedrivefiles.Visible = true;
            }
            else
            {
                ChkOnedrivefiles.Visible = false;
                IncludeOneDriveFiles = false;
            }
            if (Reports == 1)
            {
                chkUseUsers.Checked = Valuestore.UseSameUsers;
            }
            else if (Reports == 2)
            {
                chkUseUsers.Checked = Valuestore.UseSameGroups;
            }
            else if (Reports == 3)
            {
                chkUseUsers.Checked = Valuestore.UseSameContacts;
            }
            else if (Reports == 4)
            {
                chkUseUsers.Checked = Valuestore.UseSamePublicFolders;
            }
            enumerationWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Gets the database connection from the server settings XML under the data folder, keyed
        /// by Valuestore.TenantName. It then sets cacheTableName for the current kind and creates
        /// that table. Only the returned connection object is kept; the values passed by ref stay
        /// local. For a Reports value outside 0 to 5, no table is chosen and cacheTableName keeps
        /// its previous static value.
        /// </summary>
        private void InitializeDatabase()
        {
            DatabaseSettings databaseSettings = new DatabaseSettings();
            var folder = getLogFOlder();
            // The path is the folder from getLogFOlder plus a fixed settings subfolder and
            // ServerSettings.XML. If getLogFOlder returned an empty string, the path starts with a
            // backslash.
            string path = string.Format("{0}\\{1}\\{2}.XML", folder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string hostname = string.Empty;
            string userName = string.Empty;
            string password = string.Empty;
            short authenticationMode = 0;
            Int16 dbType = 0;
            dbConnection = databaseSettings.GetSqlServerSettingsFromXML(path, ref authenticationMode, ref hostname, ref userName, ref password, ref dbType, Valuestore.TenantName);

            if (Reports == 0)
            {
                SetMailboxCacheTable();
            }
            else if (Reports == 1)
            {
                SetMailUsersCacheTable();
            }
            else if (Reports == 2)
            {
                SetGroupsCacheTable();
            }
            else if (Reports == 3)
            {
                SetMailContactsCacheTable();
            }
            else if (Reports == 4)
            {
                SetPublicFoldersCacheTable();
            }
            else if (Reports == 5)
            {
                SetMsolUserCacheTable();
            }
        }

        /// <summary>
        /// Finds the data folder. It first makes sure the configuration folder under
        /// CommonApplicationData exists. When settings.xml is absent it uses a fixed folder under
        /// CommonDocuments; otherwise it uses the Location of the last AppdataFolder element, since
        /// each match overwrites the one before. It creates the chosen folder if missing. If
        /// settings.xml has no AppdataFolder element, the result is empty, CreateDirectory throws,
        /// the catch logs it, and an empty string is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string logfolder = string.Empty;
            try
            {
                string appDataFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(appDataFolder))
                {
                    System.IO.Directory.CreateDirectory(appDataFolder);
                }
                var settingsPath = appDataFolder + "\\settings.xml";
                if (!System.IO.File.Exists(settingsPath))
                {
                    logfolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xDocument = XDocument.Load(settingsPath);
                    foreach (XElement item in xDocument.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            logfolder = item.Element("Location").Value;
                        }
                        catch (Exception arg2)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", arg2.Message);
                        }
                    }
                }
                if (!System.IO.Directory.Exists(logfolder))
                {
                    System.IO.Directory.CreateDirectory(logfolder);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return logfolder;
        }

        /// <summary>
        /// Each Set*CacheTable method stores its fixed table name in the static field before
        /// creating the table, so the later reads and inserts use the same name.
        /// </summary>
        private void SetMailUsersCacheTable()
        {
            cacheTableName = "Cache_MailUsers";
            CreateCacheTable("Cache_MailUsers");
        }

        private void SetMailContactsCacheTable()
        {
            cacheTableName = "Cache_MailContacts";
            CreateCacheTable("Cache_MailContacts");
        }

        private void SetPublicFoldersCacheTable()
        {
            cacheTableName = "Cache_PublicFolders";
            CreateCacheTable("Cache_PublicFolders");
        }

        private void SetGroupsCacheTable()
        {
            cacheTableName = "Cache_Groups";
            CreateCacheTable("Cache_Groups");
        }

        private void SetMailboxCacheTable()
        {
            cacheTableName = "Cache_Mailbox";
            CreateCacheTable("Cache_Mailbox");
        }

        private void SetMsolUserCacheTable()
        {
            cacheTableName = "Cache_MsolUser";
            CreateCacheTable("Cache_MsolUser");
        }

        /// <summary>
        /// Opens the connection if it is closed and creates the cache table when it does not exist.
        /// It then reads MAX([Session Index]) into sessionIndex and MAX([Current Date]) into
        /// dataCollectionTime, and shows the time. A failed read keeps the old value, so an empty
        /// table, whose MAX is NULL, leaves both fields unchanged. The connection is left open.
        /// </summary>
        private void CreateCacheTable(string tableName)
        {
            try
            {
                if (dbConnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection conn = (OleDbConnection)dbConnection;
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    // Pull the schema
                    string[] restrictions = new string[] { null, null, null, "TABLE" }; // there are 4 restriction options to pass in, here we just say we want TABLEs
                    DataTable schema = conn.GetSchema("Tables", restrictions);
                    List<string> tableNames = new List<string>();
                    foreach (DataRow dataRow in schema.Rows)
                    {
                        try
                        {
                            // Column 2 of the OLE DB Tables schema is TABLE_NAME. The names are
                            // compared with tableName below, case-sensitively.
                            tableNames.Add(dataRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                        }
                    }

                    if (!tableNames.Contains(tableName))
                    {
                        // The column order matches the ten columns built in GenerateData. The text
                        // columns are LONGTEXT; only Session Index and Current Date are typed.
                        using (OleDbCommand cmd = new OleDbCommand((string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName)), conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    using (OleDbCommand cmd1 = new OleDbCommand((string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName)), conn))
                    {
                        try
                        {
                            // On an empty table MAX returns DBNull, the cast throws, and the error
                            // is logged, leaving sessionIndex unchanged.
                            sessionIndex = (int)cmd1.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                        }
                    }
                    // For a non-empty table the date comes back as a DateTime, so the cast works.
                    // An empty table again gives DBNull and keeps the old value.
                    using (OleDbCommand cmd1 = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            dataCollectionTime = (DateTime)cmd1.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
                        }
                    }
                }
                else if (dbConnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection conn = (SqlConnection)dbConnection;
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    // Checks sysobjects by name before creating the table, so reopening an
                    // existing cache keeps its data. The same name fills both placeholders.
                    using (SqlCommand cmd = new SqlCommand(string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName), conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SqlCommand cmd1 = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), conn))
                    {
                        try
                        {
                            // An int column gives an int here. An empty table gives DBNull, the
                            // cast fails silently, and sessionIndex keeps its value.
                            sessionIndex = (int)cmd1.ExecuteScalar();
                        }
                        catch
                        { }
                    }
                    using (SqlCommand cmd1 = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), conn))
                    {
                        try
                        {
                            dataCollectionTime = (DateTime)cmd1.ExecuteScalar();
                        }
                        catch { }
                    }
                }
                else
                {
                    System.Data.SQLite.SQLiteConnection conn = (System.Data.SQLite.SQLiteConnection)dbConnection;
                    if (conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }
                    // CREATE TABLE IF NOT EXISTS keeps existing data. The nvarchar column types
                    // give these columns text affinity in SQLite.
                    using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName), conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (System.Data.SQLite.SQLiteCommand cmd1 = new System.Data.SQLite.SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            // The scalar is converted through its text form. On an empty table
                            // that text is empty, Parse throws, and the empty catch keeps the
                            // previous value.
                            sessionIndex = Int32.Parse(cmd1.ExecuteScalar().ToString());
                        }
                        catch
                        { }
                    }
                    using (System.Data.SQLite.SQLiteCommand cmd1 = new System.Data.SQLite.SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            // DateTime.Parse reads the stored date text with the current culture.
                            dataCollectionTime = DateTime.Parse(cmd1.ExecuteScalar().ToString());
                        }
                        catch
                        { }
                    }
                }
                // Marshals the label update when this is called from the worker thread.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        lblDataCollectionTime.Text = dataCollectionTime.ToString();
                    }));
                }
                else
                    lblDataCollectionTime.Text = dataCollectionTime.ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
            }
        }

        private void ResetControls()
        {
        }

        private void EnableControls(bool enabled)
        {
        }

        private void RecipientsListview_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread when either worker finishes. It hides the progress bar, replaces
        /// the running count with a total, and sets the controls for an empty or a non-empty list.
        /// </summary>
        private void CompleteEnumeration()
        {
            ProgressBar.Visible = false;
            // currentItem is non-null only if GenerateData built an item since the last
            // completion, because it is cleared here.
            if (currentItem != null)
            {
                ProgressLabel.Text = RecipientsListview.Items.Count + " " + objectTypeName + " found.";
                currentItem = null;
            }
            if (RecipientsListview.Items.Count == 0)
            {
                NoDataLabel.Visible = true;
                NoDataLabel.BringToFront();
                ProgressLabel.Text = string.Empty;
                chkSelectAll.Enabled = false;
                btnFind.Enabled = false;
                chkUseUsers.Enabled = false;
            }
            else
            {
                // Selecting the first item and enabling OK checks nothing; OK_Button_Click still
                // refuses an empty selection.
                RecipientsListview.Items[0].Selected = true;
                NoDataLabel.Visible = false;
                NoDataLabel.SendToBack();
                OK_Button.Enabled = true;
                chkSelectAll.Enabled = true;
                btnFind.Enabled = true;
                chkUseUsers.Enabled = true;
            }
            EnableControls(enabled: true);
        }


        /// <summary>
        /// CancelAsync only sets CancellationPending. The worker supports cancellation, and any
        /// exception is ignored.
        /// </summary>
        private void CancelEnumeration()
        {
            try
            {
                enumerationWorker.CancelAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Order matters: InitializeDatabase sets dbConnection and cacheTableName, which
        /// EnumerateRecipients needs.
        /// </summary>
        private void EnumerationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InitializeDatabase();
            EnumerateRecipients();
        }

        private void EnumerationWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread. Previous selections are re-checked only on this path; the refresh
        /// worker goes straight to CompleteEnumeration, so a refreshed list starts with nothing
        /// checked.
        /// </summary>
        private void EnumerationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadExistingRecipients();

            CompleteEnumeration();
        }

        /// <summary>
        /// Re-checks items from an earlier choice, matching each name or key against the item text,
        /// which is the display name. The sources are UsersFromUI when it is non-empty and
        /// isSecurityImpact is false. Otherwise they are the keys of
        /// Valuestore.RecipientCollection, plus the keys of the static Recipientcollection when
        /// isSecurityImpact is true. For each name only the first matching item is checked.
        /// </summary>
        private void LoadExistingRecipients()
        {
            try
            {
                
                List<ListViewItem> listViewItems = new List<ListViewItem>();
                if (UsersFromUI.Count > 0)
                {
                    if (isSecurityImpact==false)
                    {
                        foreach (string selectedUser in UsersFromUI)
                        {
                            try
                            {
                                var tempItems = from ListViewItem n in RecipientsListview.Items
                                                where n.Text == selectedUser
                                                select n;
                                // Setting Checked raises ItemChecked, which updates the selected
                                // count and the OK button for each pre-checked item.
                                if (tempItems.ToList().Count > 0)
                                {
                                    tempItems.ToList()[0].Checked = true;
                                    ListViewItem listViewItem = tempItems.ToList()[0];
                                    listViewItems.Add(listViewItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("mailboxpicker", "LoadExistingRecipients", ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    if (Valuestore.RecipientCollection != null)
                    {
                        foreach (KeyValuePair<string, string[]> recep in Valuestore.RecipientCollection)
                        {
                            try
                            {
                                var tempItems = from ListViewItem n in RecipientsListview.Items
                                                where n.Text == recep.Key
                                                select n;
                                if (tempItems.ToList().Count > 0)
                                {
                                    tempItems.ToList()[0].Checked = true;
                                    ListViewItem listViewItem = tempItems.ToList()[0];
                                    listViewItems.Add(listViewItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "loadexistingrecipients", ex.Message);
                            }
                        }
                    }
                    // Recipientcollection is the result of the last OK in any instance of this
                    // dialog.
                    if (isSecurityImpact==true && Recipientcollection != null)
                    {
                        foreach (KeyValuePair<string, string[]> recep in Recipientcollection)
                        {
                            try
                            {
                                var tempItems = from ListViewItem n in RecipientsListview.Items
                                                where n.Text == recep.Key
                                                select n;
                                if (tempItems.ToList().Count > 0)
                                {
                                    tempItems.ToList()[0].Checked = true;
                                    ListViewItem listViewItem = tempItems.ToList()[0];
                                    listViewItems.Add(listViewItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "loadexistingrecipients", ex.Message);
                            }
                        }
                    }
                }
                foreach (ListViewItem item in listViewItems)
                {
                    try
                    {
                        RecipientsListview.Items.Remove(item);
                        RecipientsListview.Items.Insert(0, item);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "loadexistingrecipients", ex.Message);
                    }
                }
                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadExistingRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Sets the window title, the description and objectTypeName for the current kind on the UI
        /// thread. It is called only from GenerateData on a worker thread, where InvokeRequired is
        /// true. So kinds 0 to 3, which test InvokeRequired, and kinds 4 and 5, which invoke
        /// directly, behave alike. Kind 5 shares the user labels of kind 1, and other values leave
        /// the designer defaults.
        /// </summary>
        private void SetPickerTitle()
        {
            if (Reports == 0)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        Text = "Mailbox Picker";
                        lblDescription.Text = "Select the desired mailboxes for which report has to be generated.";
                        objectTypeName = "mailboxe(s)";
                    }));
                }
            }
            else if (Reports == 1)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        Text = "User Picker";
                        lblDescription.Text = "Select the desired users for which report has to be generated.";
                        objectTypeName = "user(s)";
                    }));
                }
            }
            else if (Reports == 2)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        Text = "Group Picker";
                        lblDescription.Text = "Select the desired groups for which report has to be generated.";
                        objectTypeName = "group(s)";
                    }));
                }
            }
            else if (Reports == 3)
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        Text = "Contact Picker";
                        lblDescription.Text = "Select the desired contacts for which report has to be generated.";
                        objectTypeName = "contact(s)";
                    }));
                }
            }
            else if (Reports == 4)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    Text = "Public Folder Picker";
                    lblDescription.Text = "Select the desired public folders for which report has to be generated.";
                    objectTypeName = "public folder(s)";
                }));
            }
            else if (Reports == 5)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    Text = "User Picker";
                    lblDescription.Text = "Select the desired users for which report has to be generated.";
                    objectTypeName = "user(s)";
                }));
            }
        }

        /// <summary>
        /// Checks or unchecks every item, and each change raises ItemChecked. With three items,
        /// checking the box checks the first item, and ItemChecked briefly clears the box without
        /// this handler, since one of three is checked. When the third item is checked the counts
        /// match, ItemChecked sets the box again, and this handler runs once more over items that
        /// are already checked.
        /// </summary>
        private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkSelectAll.Checked == true)
                {
                    foreach (var item in RecipientsListview.Items)
                    {
                        ((ListViewItem)item).Checked = true;
                    }
                }
                else
                {
                    foreach (var item in RecipientsListview.Items)
                    {
                        ((ListViewItem)item).Checked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientPickerDialog", "chkSelectAll_CheckedChanged", ex.Message);
            }
        }


        /// <summary>
        /// Keeps chkSelectAll in step with the items. The box is cleared with its handler detached,
        /// so unchecking one of three items clears the box but leaves the other two checked. When
        /// every item is checked, the box is set with the handler attached, which has an effect
        /// only if the box was clear.
        /// </summary>
        private void RecipientsListview_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            SelectedObjectLabel.Text = RecipientsListview.CheckedItems.Count + " " + objectTypeName + " selected.";
            OK_Button.Enabled = RecipientsListview.CheckedItems.Count > 0;
            if (RecipientsListview.Items.Count != RecipientsListview.CheckedItems.Count)
            {
                chkSelectAll.CheckedChanged -= chkSelectAll_CheckedChanged;
                chkSelectAll.Checked = false;
                chkSelectAll.CheckedChanged += chkSelectAll_CheckedChanged;
            }
            else
            {
                chkSelectAll.Checked = true;
            }
        }

        /// <summary>
        /// Returns every row of the newest session: the subquery takes MAX([Session Index]), and IN
        /// keeps the rows with that value. A non-empty whcls is appended with AND. An empty table
        /// gives a NULL MAX and no rows. CommandTimeout 0 removes the time limit. The connection is
        /// closed after the fill. Any error is logged and gives an empty table, which GenerateData
        /// treats as a cache miss and fetches again.
        /// </summary>
        private DataTable GetRecordsFromSql(string tableName, SqlConnection conn, string whcls)
        {
            DataTable dataTable = new DataTable();
            string wherecls = string.Empty;
            try
            {
                if (whcls != "")
                {
                    wherecls = string.Format(" AND {0}", whcls);
                }
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, wherecls), conn)
                {
                    CommandTimeout = 0
                });

                sqlDataAdapter.Fill(dataTable);
                conn.Close();
                sqlDataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message);
            }
            return dataTable;
        }

        /// <summary>
        /// The same query and behaviour as GetRecordsFromSql, on a SQLite connection.
        /// </summary>
        private DataTable GetRecordsFromSQLite(string tableName, System.Data.SQLite.SQLiteConnection conn, string whcls)
        {
            DataTable dataTable = new DataTable();
            string wherecls = string.Empty;
            try
            {
                if (whcls != "")
                {
                    wherecls = string.Format(" AND {0}", whcls);
                }
                System.Data.SQLite.SQLiteDataAdapter sqlDataAdapter = new System.Data.SQLite.SQLiteDataAdapter(new System.Data.SQLite.SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, wherecls), conn)
                {
                    CommandTimeout = 0
                });

                sqlDataAdapter.Fill(dataTable);
                conn.Close();
                sqlDataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message);
            }
            return dataTable;
        }


        /// <summary>
        /// The same query on an OLE DB connection. SqlQuery is the table name, placed into both
        /// FROM clauses as given.
        /// </summary>
        private DataTable GetRecordsFromMdb(string SqlQuery, OleDbConnection myconn, string whcls)
        {
            DataTable datatable = new DataTable();
            string wherecls = string.Empty;
            try
            {
                if (whcls != "")
                {
                    wherecls = string.Format(" AND {0}", whcls);
                }
                OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(new OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", SqlQuery, wherecls), myconn)
                {
                    CommandTimeout = 0
                });
                oleDbDataAdapter.Fill(datatable);
                myconn.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message);
            }
            return datatable;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Normalises a value for storage. Strings get single quotes doubled. Integer types have
        /// both ',' and '.' stripped before parsing, so "1,234" becomes 1234; decimal and double
        /// keep '.' as the decimal point, so "1,234.50" becomes 1234.50. Dates become
        /// "yyyy-MM-dd HH:mm:ss". Several types come back wrapped in quotes as strings. A null
        /// input gives the matching Sql*.Null, and a parse failure is logged and returns the
        /// quote-adjusted input.
        /// </summary>
        private object ConvertValueToDbType(object value, string datatype)
        {
            try
            {
                if (value != null)
                {
                    // Quote doubling applies only when datatype is System.String. It runs before
                    // the switch, so a failure below returns this adjusted value.
                    if (datatype == "System.String" && value.ToString().Contains("'"))
                    {
                        value = value.ToString().Replace("'", "''");
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientPickerDialog", "convertvaluetodbtype_singlequote", ex.Message);
            }
            var retVal = value;
            try
            {
                switch (datatype)
                {
                    case "System.Int64":
                        if (value == null)
                        {
                            retVal = SqlInt64.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            retVal = Int64.Parse(value.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (value == null)
                        {
                            retVal = SqlBytes.Null;
                        }
                        else
                        {
                            // The text's ASCII bytes become a quoted hex literal: "AB" gives
                            // '4142'.
                            retVal = Encoding.ASCII.GetBytes(value.ToString());
                            retVal = string.Format("'{0}'", BitConverter.ToString((byte[])retVal).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (value == null)
                        {
                            retVal = SqlBoolean.Null;
                        }
                        else
                        {
                            // "yes"/"no" and "1"/"0", in any case, are mapped to true/false before
                            // bool.Parse. Any other text must already read true or false.
                            if (value.ToString().ToLower() == "yes")
                            {
                                value = "true";
                            }
                            if (value.ToString().ToLower() == "no")
                            {
                                value = "false";
                            }
                            if (value.ToString().ToLower() == "1")
                            {
                                value = "true";
                            }
                            if (value.ToString().ToLower() == "0")
                            {
                                value = "false";
                            }
                            retVal = bool.Parse(value.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (value != null)
                        {
                            // Parsing uses the invariant culture, so MM/dd/yyyy input is read
                            // month first. The result is text re-formatted as yyyy-MM-dd HH:mm:ss,
                            // not a DateTime.
                            retVal = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            retVal = string.Format("{0}", retVal);
                        }
                        else
                        {
                            retVal = SqlDateTime.Null;
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (value == null)
                        {
                            retVal = SqlDateTime.Null;
                        }
                        else
                        {
                            retVal = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            retVal = string.Format("{0}", retVal);
                        }
                        break;
                    case "System.Decimal":
                        if (value == null)
                        {
                            retVal = SqlDecimal.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            retVal = decimal.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (value == null)
                        {
                            retVal = SqlDouble.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            retVal = double.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (value == null)
                        {
                            retVal = SqlInt32.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            retVal = int.Parse(value.ToString());
                        }
                        break;
                    case "System.Single":
                        if (value == null)
                        {
                            retVal = SqlSingle.Null;
                        }
                        else
                        {
                            // Unlike the decimal and double cases, Single parsing uses the current
                            // culture.
                            retVal = Single.Parse(value.ToString());
                            retVal = string.Format("{0}", retVal);
                        }
                        break;
                    case "System.Int16":
                        if (value == null)
                        {
                            retVal = SqlInt16.Null;
                        }
                        else
                        {
                            if (value.ToString().Contains(","))
                            {
                                value = value.ToString().Replace(",", "");
                            }
                            if (value.ToString().Contains("."))
                            {
                                value = value.ToString().Replace(".", "");
                            }
                            retVal = Int16.Parse(value.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        if (value == null)
                        {
                            // A null TimeSpan becomes TimeSpan.Zero rather than a database null.
                            retVal = TimeSpan.Zero;
                        }
                        else
                        {
                            retVal = TimeSpan.Parse(value.ToString());
                            retVal = string.Format("'{0}'", retVal);
                        }
                        break;
                    case "System.Byte":
                        if (value == null)
                        {
                            retVal = SqlByte.Null;
                        }
                        else
                        {
                            retVal = Byte.Parse(value.ToString());
                            retVal = string.Format("'{0}'", retVal);
                        }
                        break;
                    case "System.Guid":
                        if (value == null)
                        {
                            retVal = SqlGuid.Null;
                        }
                        else
                        {
                            retVal = Guid.Parse(value.ToString());
                            retVal = string.Format("'{0}'", retVal);
                        }
                        break;
                    // Types not listed, System.String included, come back wrapped in single quotes
                    // after the quote doubling above: It's becomes 'It''s'.
                    default:
                        if (value == null)
                        {
                            retVal = SqlString.Null;
                        }
                        else
                        {
                            retVal = value;
                            retVal = string.Format("'{0}'", retVal);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientPickerDialog", "ConvertValueToDbType", ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Designer layout. Besides placing the controls, it wires the handlers the dialog depends
        /// on: Load starts enumeration, OK runs OK_Button_Click, ItemChecked keeps the counts, and
        /// it hooks both workers' events. Cancel has no click handler; its DialogResult.Cancel
        /// closes the dialog and leaves the static results untouched. The list uses checkboxes,
        /// single selection and ascending sorting.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(RecipientPickerDialog));
            this.DescriptionPanel = new System.Windows.Forms.Panel();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.StatusStrip1 = new System.Windows.Forms.StatusStrip();
            this.SelectedObjectLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.ProgressLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.ProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.OK_Button = new System.Windows.Forms.Button();
            this.Cancel_Button = new System.Windows.Forms.Button();
            this.RecipientsListview = new System.Windows.Forms.ListView();
            this.colDisplayName = new System.Windows.Forms.ColumnHeader();
            this.colEmailAddress = new System.Windows.Forms.ColumnHeader();
            this.NoDataLabel = new System.Windows.Forms.Label();
            this.enumerationWorker = new System.ComponentModel.BackgroundWorker();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.lblDataTime = new System.Windows.Forms.Label();
            this.lblDataCollectionTime = new System.Windows.Forms.Label();
            this.refreshWorker = new System.ComponentModel.BackgroundWorker();
            this.chkUseUsers = new System.Windows.Forms.CheckBox();
            this.lblFind = new System.Windows.Forms.Label();
            this.txtFindText = new System.Windows.Forms.TextBox();
            this.ChkOnedrivefiles = new System.Windows.Forms.CheckBox();
            this.imgListReports = new System.Windows.Forms.ImageList(this.components);
            this.PictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnFind = new System.Windows.Forms.Button();
            this.DescriptionPanel.SuspendLayout();
            this.StatusStrip1.SuspendLayout();
            this.TableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // DescriptionPanel
            // 
            this.DescriptionPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.DescriptionPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.DescriptionPanel.Controls.Add(this.PictureBox1);
            this.DescriptionPanel.Controls.Add(this.GroupBox1);
            this.DescriptionPanel.Controls.Add(this.lblDescription);
            this.DescriptionPanel.Location = new System.Drawing.Point(2, 0);
            this.DescriptionPanel.Name = "DescriptionPanel";
            this.DescriptionPanel.Size = new System.Drawing.Size(584, 55);
            this.DescriptionPanel.TabIndex = 16;
            // 
            // GroupBox1
            // 
            this.GroupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GroupBox1.Location = new System.Drawing.Point(0, 53);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(584, 2);
            this.GroupBox1.TabIndex = 3;
            this.GroupBox1.TabStop = false;
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblDescription.Location = new System.Drawing.Point(67, 9);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(359, 32);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "Select the desired objects for which report has to be generated.";
            // 
            // StatusStrip1
            // 
            this.StatusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SelectedObjectLabel,
            this.ProgressLabel,
            this.ProgressBar});
            this.StatusStrip1.Location = new System.Drawing.Point(0, 347);
            this.StatusStrip1.Name = "StatusStrip1";
            this.StatusStrip1.Size = new System.Drawing.Size(590, 22);
            this.StatusStrip1.SizingGrip = false;
            this.StatusStrip1.TabIndex = 18;
            this.StatusStrip1.Text = "StatusStrip1";
            // 
            // SelectedObjectLabel
            // 
            this.SelectedObjectLabel.AutoSize = false;
            this.SelectedObjectLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.SelectedObjectLabel.Name = "SelectedObjectLabel";
            this.SelectedObjectLabel.Size = new System.Drawing.Size(180, 17);
            this.SelectedObjectLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.AutoSize = false;
            this.ProgressLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.ProgressLabel.Name = "ProgressLabel";
            this.ProgressLabel.Size = new System.Drawing.Size(293, 17);
            this.ProgressLabel.Spring = true;
            this.ProgressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ProgressBar
            // 
            this.ProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.ProgressBar.AutoSize = false;
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(100, 16);
            this.ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // TableLayoutPanel1
            // 
            this.TableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.TableLayoutPanel1.ColumnCount = 2;
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Controls.Add(this.OK_Button, 0, 0);
            this.TableLayoutPanel1.Controls.Add(this.Cancel_Button, 1, 0);
            this.TableLayoutPanel1.Location = new System.Drawing.Point(440, 315);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 1;
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Size = new System.Drawing.Size(146, 29);
            this.TableLayoutPanel1.TabIndex = 15;
            // 
            // OK_Button
            // 
            this.OK_Button.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.OK_Button.Location = new System.Drawing.Point(3, 3);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new System.Drawing.Size(67, 23);
            this.OK_Button.TabIndex = 0;
            this.OK_Button.Text = "OK";
            this.OK_Button.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // Cancel_Button
            // 
            this.Cancel_Button.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_Button.Location = new System.Drawing.Point(76, 3);
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.Size = new System.Drawing.Size(67, 23);
            this.Cancel_Button.TabIndex = 1;
            this.Cancel_Button.Text = "&Cancel";
            // 
            // RecipientsListview
            // 
            this.RecipientsListview.CheckBoxes = true;
            this.RecipientsListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colDisplayName,
            this.colEmailAddress});
            this.RecipientsListview.FullRowSelect = true;
            this.RecipientsListview.HideSelection = false;
            this.RecipientsListview.Location = new System.Drawing.Point(0, 87);
            this.RecipientsListview.MultiSelect = false;
            this.RecipientsListview.Name = "RecipientsListview";
            this.RecipientsListview.Size = new System.Drawing.Size(586, 225);
            this.RecipientsListview.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.RecipientsListview.TabIndex = 17;
            this.RecipientsListview.UseCompatibleStateImageBehavior = false;
            this.RecipientsListview.View = System.Windows.Forms.View.Details;
            this.RecipientsListview.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.RecipientsListview_ItemChecked);
            this.RecipientsListview.SelectedIndexChanged += new System.EventHandler(this.RecipientsListview_SelectedIndexChanged);
            // 
            // colDisplayName
            // 
            this.colDisplayName.Text = "Display Name";
            this.colDisplayName.Width = 255;
            // 
            // colEmailAddress
            // 
            this.colEmailAddress.Text = "Email Address";
            this.colEmailAddress.Width = 325;
            // 
            // NoDataLabel
            // 
            this.NoDataLabel.BackColor = System.Drawing.SystemColors.Window;
            this.NoDataLabel.Location = new System.Drawing.Point(153, 113);
            this.NoDataLabel.Name = "NoDataLabel";
            this.NoDataLabel.Size = new System.Drawing.Size(162, 18);
            this.NoDataLabel.TabIndex = 19;
            this.NoDataLabel.Text = "There are no objects to select.";
            this.NoDataLabel.Visible = false;
            // 
            // enumerationWorker
            // 
            this.enumerationWorker.WorkerReportsProgress = true;
            this.enumerationWorker.WorkerSupportsCancellation = true;
            this.enumerationWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.EnumerationWorker_DoWork);
            this.enumerationWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.EnumerationWorker_ProgressChanged);
            this.enumerationWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.EnumerationWorker_RunWorkerCompleted);
            // 
            // chkSelectAll
            // 
            this.chkSelectAll.AutoSize = true;
            this.chkSelectAll.Enabled = false;
            this.chkSelectAll.Location = new System.Drawing.Point(4, 322);
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.Size = new System.Drawing.Size(70, 17);
            this.chkSelectAll.TabIndex = 20;
            this.chkSelectAll.Text = "Select All";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
            // 
            // lblDataTime
            // 
            this.lblDataTime.AutoSize = true;
            this.lblDataTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataTime.Location = new System.Drawing.Point(7, 63);
            this.lblDataTime.Name = "lblDataTime";
            this.lblDataTime.Size = new System.Drawing.Size(111, 13);
            this.lblDataTime.TabIndex = 21;
            this.lblDataTime.Text = "Enumeration time:";
            this.lblDataTime.Click += new System.EventHandler(this.lblDataTime_Click);
            // 
            // lblDataCollectionTime
            // 
            this.lblDataCollectionTime.AutoSize = true;
            this.lblDataCollectionTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataCollectionTime.Location = new System.Drawing.Point(131, 63);
            this.lblDataCollectionTime.Name = "lblDataCollectionTime";
            this.lblDataCollectionTime.Size = new System.Drawing.Size(79, 13);
            this.lblDataCollectionTime.TabIndex = 22;
            this.lblDataCollectionTime.Text = "Enumerating...";
            this.lblDataCollectionTime.Click += new System.EventHandler(this.lblDataCollectionTime_Click);
            // 
            // refreshWorker
            // 
            this.refreshWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.RefreshWorker_DoWork);
            this.refreshWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RefreshWorker_RunWorkerCompleted);
            // 
            // chkUseUsers
            // 
            this.chkUseUsers.AutoSize = true;
            this.chkUseUsers.Location = new System.Drawing.Point(75, 322);
            this.chkUseUsers.Name = "chkUseUsers";
            this.chkUseUsers.Size = new System.Drawing.Size(240, 17);
            this.chkUseUsers.TabIndex = 24;
            this.chkUseUsers.Text = "Use this selection for all reports in this session";
            this.chkUseUsers.UseVisualStyleBackColor = true;
            // 
            // lblFind
            // 
            this.lblFind.AutoSize = true;
            this.lblFind.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFind.Location = new System.Drawing.Point(348, 63);
            this.lblFind.Name = "label2";
            this.lblFind.Size = new System.Drawing.Size(27, 13);
            this.lblFind.TabIndex = 34;
            this.lblFind.Text = "&Find";
            // 
            // txtFindText
            // 
            this.txtFindText.Location = new System.Drawing.Point(383, 60);
            this.txtFindText.Name = "txtFindText";
            this.txtFindText.Size = new System.Drawing.Size(160, 20);
            this.txtFindText.TabIndex = 32;
            // 
            // ChkOnedrivefiles
            // 
            this.ChkOnedrivefiles.AutoSize = true;
            this.ChkOnedrivefiles.Location = new System.Drawing.Point(97, 322);
            this.ChkOnedrivefiles.Name = "ChkOnedrivefiles";
            this.ChkOnedrivefiles.Size = new System.Drawing.Size(85, 17);
            this.ChkOnedrivefiles.TabIndex = 35;
            this.ChkOnedrivefiles.Text = "Include Files";
            this.ChkOnedrivefiles.UseVisualStyleBackColor = true;
            this.ChkOnedrivefiles.Visible = false;
            // 
            // imgListReports
            // 
            this.imgListReports.ImageStream = ((System.Windows.Forms.ImageListStreamer)(componentResourceManager.GetObject("imgListReports.ImageStream")));
            this.imgListReports.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.imgListReports.Images.SetKeyName(0, "SiteConnector");
            this.imgListReports.Images.SetKeyName(1, "Check_CR");
            this.imgListReports.Images.SetKeyName(2, "Uncheck_CR");
            this.imgListReports.Images.SetKeyName(3, "AdminGroup");
            this.imgListReports.Images.SetKeyName(4, "Policies");
            this.imgListReports.Images.SetKeyName(5, "AddressList");
            this.imgListReports.Images.SetKeyName(6, "Contact_old");
            this.imgListReports.Images.SetKeyName(7, "Mailbox-Enabled User_old");
            this.imgListReports.Images.SetKeyName(8, "Mail-Enabled User_old");
            this.imgListReports.Images.SetKeyName(9, "Mail-Enabled Group_old");
            this.imgListReports.Images.SetKeyName(10, "Report");
            this.imgListReports.Images.SetKeyName(11, "CReport1");
            this.imgListReports.Images.SetKeyName(12, "CReport");
            this.imgListReports.Images.SetKeyName(13, "Uncheck");
            this.imgListReports.Images.SetKeyName(14, "Check");
            this.imgListReports.Images.SetKeyName(15, "Favorites");
            this.imgListReports.Images.SetKeyName(16, "InformationStore");
            this.imgListReports.Images.SetKeyName(17, "PublicIS");
            this.imgListReports.Images.SetKeyName(18, "SA");
            this.imgListReports.Images.SetKeyName(19, "MTA");
            this.imgListReports.Images.SetKeyName(20, "Connector");
            this.imgListReports.Images.SetKeyName(21, "Newsfeed");
            this.imgListReports.Images.SetKeyName(22, "Server");
            this.imgListReports.Images.SetKeyName(23, "Site");
            this.imgListReports.Images.SetKeyName(24, "Configuration");
            this.imgListReports.Images.SetKeyName(25, "Mail-Enabled User");
            this.imgListReports.Images.SetKeyName(26, "Mail-Enabled Group");
            this.imgListReports.Images.SetKeyName(27, "Contact");
            this.imgListReports.Images.SetKeyName(28, "Mailbox-Enabled User");
            this.imgListReports.Images.SetKeyName(29, "Public Folder");
            this.imgListReports.Images.SetKeyName(30, "Servers");
            this.imgListReports.Images.SetKeyName(31, "Connections");
            this.imgListReports.Images.SetKeyName(32, "CR");
            this.imgListReports.Images.SetKeyName(33, "DL");
            this.imgListReports.Images.SetKeyName(34, "MB");
            this.imgListReports.Images.SetKeyName(35, "Organization");
            this.imgListReports.Images.SetKeyName(36, "Protocols");
            this.imgListReports.Images.SetKeyName(37, "Recipients");
            // 
            // PictureBox1
            // 
            this.PictureBox1.Image = ((System.Drawing.Image)(componentResourceManager.GetObject("PictureBox1.Image")));
            this.PictureBox1.Location = new System.Drawing.Point(3, 3);
            this.PictureBox1.Name = "PictureBox1";
            this.PictureBox1.Size = new System.Drawing.Size(59, 47);
            this.PictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.PictureBox1.TabIndex = 5;
            this.PictureBox1.TabStop = false;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Image = ((System.Drawing.Image)(componentResourceManager.GetObject("btnRefresh.Image")));
            this.btnRefresh.Location = new System.Drawing.Point(261, 57);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(33, 25);
            this.btnRefresh.TabIndex = 36;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnFind
            // 
            this.btnFind.Image = ((System.Drawing.Image)(componentResourceManager.GetObject("btnFind.Image")));
            this.btnFind.Location = new System.Drawing.Point(550, 57);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(33, 25);
            this.btnFind.TabIndex = 37;
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // RecipientPickerDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(590, 369);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.ChkOnedrivefiles);
            this.Controls.Add(this.lblFind);
            this.Controls.Add(this.txtFindText);
            this.Controls.Add(this.chkUseUsers);
            this.Controls.Add(this.lblDataCollectionTime);
            this.Controls.Add(this.lblDataTime);
            this.Controls.Add(this.chkSelectAll);
            this.Controls.Add(this.DescriptionPanel);
            this.Controls.Add(this.StatusStrip1);
            this.Controls.Add(this.TableLayoutPanel1);
            this.Controls.Add(this.RecipientsListview);
            this.Controls.Add(this.NoDataLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecipientPickerDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Recipient Picker";
            this.Load += new System.EventHandler(this.RecipientPickerDialog_Load);
            this.DescriptionPanel.ResumeLayout(false);
            this.DescriptionPanel.PerformLayout();
            this.StatusStrip1.ResumeLayout(false);
            this.StatusStrip1.PerformLayout();
            this.TableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Starts a fresh fetch only when neither worker is running. Clearing recipientTable is
        /// what makes GenerateData query the service instead of reusing the cache.
        /// InitializeDatabase does not run again, so the connection and table chosen at load are
        /// reused, and each refresh adds a new session after the newest stored one.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                if (enumerationWorker.IsBusy == false && refreshWorker.IsBusy == false)
                {
                    ProgressBar.Visible = true;
                    ProgressLabel.Text = string.Empty;
                    recipientTable.Rows.Clear();
                    RecipientsListview.Items.Clear();

                    ProgressBar.Style = ProgressBarStyle.Marquee;
                    ResetControls();
                    SelectedObjectLabel.Text = string.Empty;
                    OK_Button.Enabled = false;
                    EnableControls(enabled: false);
                    
                    refreshWorker.RunWorkerAsync();
                }
                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "btnRefresh_Click", ex.Message);
            }
        }

        /// <summary>
        /// Runs GenerateData directly on the refresh worker, relying on the dbConnection and
        /// cacheTableName set during the earlier load.
        /// </summary>
        private void RefreshWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateData();
        }

        /// <summary>
        /// Only CompleteEnumeration runs here, so earlier selections are not re-checked after a
        /// refresh.
        /// </summary>
        private void RefreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CompleteEnumeration();
        }

        private void lblDataCollectionTime_Click(object sender, EventArgs e)
        {

        }

        private void lblDataTime_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clears every earlier highlight, then highlights the items whose display name or address
        /// contains the trimmed search text, ignoring case. For "  Sales " the text becomes "sales"
        /// and matches "Sales Team". With an empty box every highlight is removed, and because
        /// nothing matched, the No object found message still appears.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            try
            {
                List<ListViewItem> listViewItems = new List<ListViewItem>();
                string usertext = txtFindText.Text.Trim().ToLower();
                foreach (ListViewItem item in RecipientsListview.Items)
                {
                    try
                    {
                        item.BackColor = Color.Transparent;
                        if (usertext != "")
                        {
                            if (item.Text.ToLower().Contains(usertext))
                            {
                                listViewItems.Add(item);
                            }
                            else if (item.SubItems[1].Text.ToLower().Contains(usertext))
                            {
                                listViewItems.Add(item);
                            }
                        }
                    }
                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "btnFind_Click", ex.Message); }
                }
                if (usertext != "")
                {
                    foreach (ListViewItem item in listViewItems)
                    {
                        try
                        {
                            item.BackColor = Color.LightBlue;
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "btnFind_Click", ex.Message); }
                    }
                }
                if (listViewItems.Count == 0)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "btnFind_Click", ex.Message);
            }
        }

        /// <summary>
        /// Reports whether the system default proxy has an address. With no proxy configured,
        /// Address is null, reading AbsoluteUri throws, and the catch returns false.
        /// </summary>
        private bool GetProxy()
        {
            bool result = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    result = true;
                }
            }
            catch (Exception)
            { result = false; }
            return result;
        }
    }
}
