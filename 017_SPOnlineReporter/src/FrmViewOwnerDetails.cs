/*
 * Builds a read-only "Owner Details" dialog that looks up the owners of the recipients or site
 * chosen by the caller and shows them in a grid, one row per recipient or site. On load the form
 * starts a BackgroundWorker, and CollectOwnersInformation picks one lookup by SelectedCategory and
 * ReportName. Mailbox and group lookups run PowerShell commands through the shared rnoc runspace.
 * Personal-site and SharePoint lookups query site users through client contexts. Each lookup
 * replaces datatable, which is then bound to the grid on the UI thread, and errors go to the error
 * log rather than to the user. The static cookie helpers and the request hook keep cookies in
 * static fields and attach them to client-context web requests.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace SPOnlineReporter
{
    public class FrmViewOwnerDetails : System.Windows.Forms.Form
    {

        /// <summary>
        /// Recipients to look up: the key is passed as -Identity to the PowerShell commands, and
        /// Value[0] fills the "Recipient Name" column and is the name resolved on the personal-site
        /// path; fill this before the form is shown.
        /// </summary>
        public Dictionary<string, string[]> dctSelectedRecipients = new Dictionary<string, string[]>();
        public Dictionary<string, string> dctMailboxOwner = new Dictionary<string, string>();
        /// <summary>
        /// Result table; each lookup method replaces it with a new two-column table, and
        /// CollectOwnersInformation binds whichever table is current to the grid.
        /// </summary>
        public DataTable datatable = new DataTable();
        /// <summary>
        /// Used as the admin context URL on the personal-site path and as both the site URL and the
        /// "Site Url" cell on the SharePoint path.
        /// </summary>
        public string onedriveadminsiteurl = string.Empty;
        /// <summary>
        /// The exact value "SharePoint" selects the site lookup; any other value falls through to
        /// the recipient lookups chosen by ReportName.
        /// </summary>
        public string SelectedCategory = string.Empty;
        /// <summary>
        /// Selects the recipient lookup: 0 is mailboxes, 2 is distribution groups, 5 is personal
        /// sites; any other value leaves datatable as it was before binding.
        /// </summary>
        public int ReportName;
        private bool IsfirstTime = true;
        private ClientContext clientContext;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView dtGridviewOwners;
        internal System.Windows.Forms.Panel DescriptionPanel;
        internal System.Windows.Forms.GroupBox GroupBox1;
        internal System.Windows.Forms.Label lblDescription;
        internal System.Windows.Forms.TableLayoutPanel TableLayoutPanel1;
        internal System.Windows.Forms.Button btnClose;
        internal System.Windows.Forms.GroupBox groupBox2;
        private System.ComponentModel.BackgroundWorker bgwViewOwners;
        private System.Windows.Forms.Label lblprogresstext;
        private System.Windows.Forms.ProgressBar progressBar1;

        public FrmViewOwnerDetails()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Runs once when the form loads, so every public field above must be set before Show or
        /// ShowDialog; row auto-size and wrap mode let multi-line owner lists display in full.
        /// </summary>
        private void frmviewOwnerDetails_Load(object sender, EventArgs e)
        {
            dtGridviewOwners.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            dtGridviewOwners.RowsDefaultCellStyle.WrapMode = DataGridViewTriState.True;
            progressBar1.Style = ProgressBarStyle.Marquee;
            bgwViewOwners.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread, so the grid is cleared through Invoke; dropping DataSource
        /// detaches the old table before the new one is bound.
        /// </summary>
        private async void bgwViewOwners_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Invoke((MethodInvoker)(() =>
            {
                dtGridviewOwners.Rows.Clear();
                dtGridviewOwners.DataSource = null;
            }));
            await CollectOwnersInformation();
        }


        /// <summary>
        /// Hides the marquee bar and "Loading Owners..." text once the worker reports completion.
        /// </summary>
        private void bgwViewOwners_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar1.Visible = false;
            lblprogresstext.Visible = false;
        }


        //[Update 27/03/2014] For fixing freezing problem whilst accessing Exchange Online cmdlets.
        Runspace rnoc = null;
        //End Updation [27/03/2014] 

        private async Task CollectOwnersInformation()
        {
            // Clears the shared runspace field before a lookup; the mailbox and group methods
            // assign it again through out parameters.
            rnoc = null;
            try
            {
                {
                    if (SelectedCategory == "SharePoint")
                    {
                        await GetSharePointOwnerInformation();
                    }
                    else
                    {
                        // With no recipients no lookup runs, and the grid is bound to the current
                        // datatable, which on first use is the empty table created at field
                        // initialisation.
                        if (dctSelectedRecipients.Count > 0)
                        {
                            if (ReportName == 0)
                            {
                                GetMailboxOwnerInformation();
                            }
                            else if (ReportName == 2)
                            {
                                GetGroupOwnerInformation();
                            }
                            else if (ReportName == 5)
                            {
                                await GetOneDriveUserOwnerInformation();
                            }
                        }
                    }

                    // The continuation after an await may not be on the UI thread, so the binding
                    // is marshalled through Invoke when needed.
                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)(() => dtGridviewOwners.DataSource = datatable));
                    }
                    else
                    {
                        dtGridviewOwners.DataSource = datatable;
                    }
                }
            }
            catch (Exception err)
            {
                // Failures are only logged; the grid then stays cleared and unbound, with the
                // progress indicators hidden by the completion handler.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmViewOwnerDetails", "CollectOwnersInformation", err.Message.ToString());
            }
        }
        //Get Mailbox Owner info
        private void GetMailboxOwnerInformation()
        {
            datatable = new DataTable();

            datatable.Columns.Add("Recipient Name");
            datatable.Columns.Add("Owner Name");

            //Open Runspace if not opened
            if (!Valuestore.UseMFA)
            {
                // Without MFA a new runspace is opened from the stored user name, password and URL
                // for this call only; it is opened explicitly if it comes back closed, and the
                // finally block releases it.
                WSManConnectionInfo connectionInfo = null;
                Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out rnoc, connectionInfo);
                if (rnoc.RunspaceStateInfo.State == RunspaceState.Closed)
                {
                    rnoc.Open();
                }
            }
            else
            {
                // With MFA one runspace is shared through Valuestore.RegularRunspace: it is
                // created on first use, reused later, reconnected only when its state is Closed,
                // and not closed by this method.
                string errmsg = string.Empty;
                if (Valuestore.RegularRunspace == null)
                {
                    Common.ConnectToMFA(ref errmsg, out rnoc);
                    Valuestore.RegularRunspace = rnoc;
                }
                else
                {
                    rnoc = Valuestore.RegularRunspace;
                    if (rnoc.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        Common.ConnectToMFA(ref errmsg, out rnoc);
                        Valuestore.RegularRunspace = rnoc;
                    }
                }
            }

            try
            {
                // One grid row per recipient is added even when no owner is found, in which case
                // the Owner Name cell is empty.
                foreach (var userdetails in dctSelectedRecipients)
                {
                    try
                    {
                        string OwnerNames = string.Empty;

                        DataRow datarow = datatable.NewRow();
                        datarow["Recipient Name"] = userdetails.Value[0];

                        // Asks for the owner entries of the mailbox with the key as identity; each
                        // returned object carries an Owner property.
                        Command command = new Command("Get-MailboxPermission");

                        command.Parameters.Add("-Identity", userdetails.Key);
                        command.Parameters.Add("-Owner");

                        Pipeline pipeline = rnoc.CreatePipeline();
                        pipeline.Commands.Add(command);

                        Collection<PSObject> deligates = pipeline.Invoke();

                        if (deligates.Count > 0)
                        {
                            foreach (PSObject result in deligates)
                            {
                                // A null Owner becomes an empty string, so it fails both tests
                                // below and adds nothing.
                                object mailbox = result.Properties["Owner"].Value ?? string.Empty;

                                // An owner equal to the SELF principal (compared ignoring case) is
                                // shown as the recipient's own display name rather than being
                                // looked up as a mailbox.
                                if (string.Equals("NT AUTHORITY\\SELF", mailbox.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    OwnerNames = OwnerNames + "\n" + userdetails.Value[0];
                                }
                                else if (!string.IsNullOrEmpty(mailbox.ToString()))
                                {
                                    // Any other owner is resolved with Get-Mailbox, and its
                                    // WindowsEmailAddress is listed; if Get-Mailbox returns
                                    // nothing, that owner is left out.
                                    Command commandOwner = new Command("Get-Mailbox");

                                    commandOwner.Parameters.Add("-Identity", mailbox.ToString());

                                    Pipeline pipelineOwner = rnoc.CreatePipeline();
                                    pipelineOwner.Commands.Add(commandOwner);
                                    Collection<PSObject> ownerDetails = pipelineOwner.Invoke();

                                    if (ownerDetails.Count > 0)
                                    {
                                        string owneremail = ownerDetails[0].Properties["WindowsEmailAddress"].Value.ToString();
                                        OwnerNames = OwnerNames + "\n" + owneremail;
                                    }
                                }
                            }
                        }
                        OwnerNames = OwnerNames.TrimStart('\n');
                        datarow["Owner Name"] = OwnerNames;

                        datatable.Rows.Add(datarow);
                        // AcceptChanges marks the row unchanged; the table is bound for display
                        // only.
                        datatable.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        // A failure for one recipient is logged and skips only that recipient's
                        // row; the loop goes on with the next.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmViewOwnerDetails", "GetMailboxOwnerInformation - GetPermission", ex.Message.ToString());
                    }
                }                
            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmViewOwnerDetails", "GetMailboxOwnerInformation", err.Message.ToString());
            }
            finally
            {
                // Close the connection.
                if (!Valuestore.UseMFA)
                {
                    // Only the per-call runspace of the non-MFA path is released here, and the
                    // field is cleared so no later call reuses it.
                    rnoc.Dispose();
                    rnoc.Close();
                    rnoc = null;    //Updation [27/03/2014]
                }
            }
        }

        //Get Group Owner info
        private void GetGroupOwnerInformation()
        {
            // Same connection handling as the mailbox lookup; rows list the managers of each
            // distribution group.
            datatable = new DataTable();

            datatable.Columns.Add("Recipient Name");
            datatable.Columns.Add("Owner Name");

            //Open Runspace if not opened
            if (!Valuestore.UseMFA)
            {
                WSManConnectionInfo connectionInfo = null;
                Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out rnoc, connectionInfo);
                if (rnoc.RunspaceStateInfo.State == RunspaceState.Closed)
                {
                    rnoc.Open();
                }
            }
            else
            {

                string errmsg = string.Empty;
                if (Valuestore.RegularRunspace == null)
                {
                    Common.ConnectToMFA(ref errmsg, out rnoc);
                    Valuestore.RegularRunspace = rnoc;
                }
                else
                {
                    rnoc = Valuestore.RegularRunspace;
                    if (rnoc.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        Common.ConnectToMFA(ref errmsg, out rnoc);
                        Valuestore.RegularRunspace = rnoc;
                    }
                }
            }

            try
            {
                foreach (var userdetails in dctSelectedRecipients)
                {
                    try
                    {
                        // Get-DistributionGroup returns the group object whose ManagedBy property
                        // names the managers.
                        Command command = new Command("Get-DistributionGroup");

                        command.Parameters.Add("-Identity", userdetails.Key);

                        Pipeline pipeline = rnoc.CreatePipeline();
                        pipeline.Commands.Add(command);

                        Collection<PSObject> deligates = pipeline.Invoke();

                        if (deligates.Count > 0)
                        {
                            foreach (var socName in deligates)
                            {
                                List<string> managedBy = new System.Collections.Generic.List<string>();

                                // ManagedBy arrives wrapped in a PSObject; its BaseObject is
                                // walked as a plain IEnumerable, so any collection type works, and
                                // a value that is not enumerable leaves managedBy empty.
                                object nl = (socName.Properties["Managedby"].Value as PSObject).BaseObject;
                                var itrEnumvalue = nl as System.Collections.IEnumerable;
                                if (itrEnumvalue != null)
                                {
                                    System.Collections.IEnumerator iterate = itrEnumvalue.GetEnumerator();

                                    while (iterate.MoveNext())
                                    {
                                        managedBy.Add(iterate.Current.ToString());
                                    }
                                }

                                // Unlike the mailbox lookup, a group with no managers gets no row
                                // at all.
                                if (managedBy.Count > 0)
                                {
                                    string OwnerNames = string.Empty;
                                    DataRow datarow = datatable.NewRow();
                                    datarow["Recipient Name"] = userdetails.Value[0];
                                    foreach (string ownerName in managedBy)
                                    {
                                        // Each manager is resolved separately with Get-Mailbox; a
                                        // manager with no mailbox match adds nothing, so the cell
                                        // may be empty even though the row exists.
                                        Command commandOwner = new Command("Get-Mailbox");
                                        commandOwner.Parameters.Add("-Identity", ownerName);
                                        Pipeline pipelineOwner = rnoc.CreatePipeline();
                                        pipelineOwner.Commands.Add(commandOwner);
                                        Collection<PSObject> ownerInfo = pipelineOwner.Invoke();

                                        if (ownerInfo.Count > 0)
                                        {
                                            string owneremail = ownerInfo[0].Properties["WindowsEmailAddress"].Value.ToString();
                                            OwnerNames = OwnerNames + "\n" + owneremail;
                                        }
                                    }
                                    OwnerNames = OwnerNames.TrimStart('\n');
                                    datarow["Owner Name"] = OwnerNames;
                                    datatable.Rows.Add(datarow);
                                    datatable.AcceptChanges();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs and skips only the group whose lookup failed.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmViewOwnerDetails", "GetGroupOwnerInformation - GetPermission", ex.Message.ToString());
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmViewOwnerDetails", "GetGroupOwnerInformation - GetPermission", err.Message.ToString());
            }
            finally
            {
                // Close the connection.
                if (!Valuestore.UseMFA)
                {
                    // Releases only the non-MFA runspace, as in the mailbox lookup.
                    rnoc.Dispose();
                    rnoc.Close();
                    rnoc = null;    //Updation [27/03/2014]
                }
            }
        }

        //Get OneDrive Owner info
        private async Task GetOneDriveUserOwnerInformation()
        {
            // For each recipient, finds the personal site through the user profile service and
            // lists that site's site collection administrators.
            datatable = new DataTable();

            datatable.Columns.Add("Recipient Name");
            datatable.Columns.Add("Owner Name");

            ClientContext context = null;
            // The admin context is built once with the stored credentials and shared by every
            // recipient in the loop below.
            context = new ClientContext(onedriveadminsiteurl);
            var securePassword = new SecureString();
            string pass = Valuestore.Password;
            // SharePointOnlineCredentials takes a SecureString, so the stored password is copied
            // into one character by character.
            foreach (char c in pass)
            {
                securePassword.AppendChar(c);
            }
            context.Credentials = new SharePointOnlineCredentials(Valuestore.UserName, securePassword);

            try
            {
                foreach (var userDetails in dctSelectedRecipients)
                {
                    try
                    {                        
                        DataRow datarow = datatable.NewRow();
                        datarow["Recipient Name"] = userDetails.Value[0];

                        string owner = string.Empty;

                        // First the recipient's Value[0] is resolved through EnsureUser on the
                        // admin web; a failure is logged and leaves owner empty for the fallback.
                        try
                        {
                            if (string.IsNullOrEmpty(owner))
                            {
                                Microsoft.SharePoint.Client.User user = context.Web.EnsureUser(userDetails.Value[0]);
                                context.Load(user);
                                context.ExecuteQuery();
                                owner = user.LoginName;
                            }
                        }
                        catch (Exception ex) {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmviewowner", "Getonedriveuserownerinformation - not found", ex.Message);
                        }

                        try
                        {
                            // Fallback: the login name is built from Value[0] with a fixed claims
                            // prefix, and the built name is written to the log.
                            if (string.IsNullOrEmpty(owner))
                            {
                                owner = string.Format("i:0#.f|membership|{0}", userDetails.Value[0]);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmviewowner", "Getonedriveuserownerinformation - login framed", owner);

                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmviewowner", "Getonedriveuserownerinformation - login framed", ex.Message);
                        }

                        // Loads only email, display name and personal URL for the resolved login;
                        // of these only PersonalUrl is read below.
                        Microsoft.SharePoint.Client.UserProfiles.PersonProperties _personProperties = new Microsoft.SharePoint.Client.UserProfiles.PeopleManager(context)
                            .GetPropertiesFor(owner);
                            context.Load(_personProperties,
                                userName => userName.Email,
                                userName => userName.DisplayName,
                                userName => userName.PersonalUrl);
                            Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "SP-GetODUserInfo1");
                            string personalUrl = _personProperties.PersonalUrl;

                            ClientContext _targetUserContext = null;
                            // A second context is opened against the personal site URL, and its
                            // site users are loaded.
                            _targetUserContext = await Common.GetClientContext(0, personalUrl, Valuestore.UserName, Valuestore.Password, 1);

                            Microsoft.SharePoint.Client.UserCollection users = _targetUserContext.Web.SiteUsers;
                            _targetUserContext.Load(users);
                            Common.ExecuteQueryWithIncrementalRetry(_targetUserContext, 5, 500, "SP-GetODUserInfo");
                                string ownerNames = string.Empty;

                                foreach (Microsoft.SharePoint.Client.User user in users)
                                {
                                    try
                                    {
                                        // Only site administrators are listed; an error reading
                                        // one user is swallowed so the other users are still
                                        // checked.
                                        if (user.IsSiteAdmin)
                                        {
                                            ownerNames = string.Format("{0}\n{1}", ownerNames, user.Email);
                                        }
                                    }
                                    catch { }
                                }

                                ownerNames = ownerNames.TrimStart('\n');
                                datarow["Owner Name"] = ownerNames;

                                datatable.Rows.Add(datarow);
                                datatable.AcceptChanges();
                        
                    }
                    catch (Exception ex)
                    {
                        // A failure at any step for one recipient (profile, personal site or
                        // users) drops that recipient's row and is logged.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmViewOwnerDetails", "GetOneDriveUserOwnerInformation - GetOwners", ex.Message.ToString());
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmViewOwnerDetails", "GetOneDriveUserOwnerInformation", err.Message.ToString());
            }
        }

        /// <summary>
        /// Builds a single row for the site at onedriveadminsiteurl, listing the distinct emails of
        /// user-type site administrators.
        /// </summary>
        private async Task GetSharePointOwnerInformation()
        {
            datatable = new DataTable();

            datatable.Columns.Add("Site Url");
            datatable.Columns.Add("Owner Name");
            // Collects owner emails before joining so that repeated addresses can be skipped.
            List<string> OwnerNames = new List<string>();

            try
            {
                DataRow datarow = datatable.NewRow();
                datarow["Site Url"] = onedriveadminsiteurl;
                ClientContext _targetUserContext1 = await Common.GetClientContext(0, onedriveadminsiteurl, Valuestore.UserName, Valuestore.Password, 1);

                Microsoft.SharePoint.Client.UserCollection users = _targetUserContext1.Web.SiteUsers;
                _targetUserContext1.Load(users);
                Common.ExecuteQueryWithIncrementalRetry(_targetUserContext1, 5, 500, "SP-GetSharePointUserOwnerInformation");
                string ownerNames = string.Empty;
                foreach (Microsoft.SharePoint.Client.User user in users)
                {
                    // Users without an email, users who are not site admins and principals whose
                    // type is not "user" (for example groups) are left out.
                    if (!string.IsNullOrEmpty(user.Email))
                    {
                        if (user.IsSiteAdmin)
                        {
                            if (user.PrincipalType.ToString().ToLower() == "user")
                            {
                                // The Contains check uses the email as returned, and the stored
                                // value is lower-cased.
                                if (!OwnerNames.Contains(user.Email))
                                {
                                    OwnerNames.Add(user.Email.ToLower());
                                }
                            }
                        }
                    }
                }

                if (OwnerNames.Count > 0)
                {
                    foreach (string userEmail in OwnerNames)
                    {
                        // Each email is prefixed with "\n", and TrimStart below strips the leading
                        // one.
                        ownerNames = string.Format("{0}\n{1}", ownerNames, userEmail);
                    }
                }
                ownerNames = ownerNames.TrimStart('\n');
                datarow["Owner Name"] = ownerNames;

                datatable.Rows.Add(datarow);
                datatable.AcceptChanges();
            }
            catch (Exception ex)
            {
                // On failure no row is added, so the grid shows the table's columns with no rows.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmViewOwnerDetails", "GetSharePointUserOwnerInformation - GetOwners", ex.Message.ToString());
            }

        }

        /// <summary>
        /// Shows the claims sign-in window (owned by parentWindow when one is given) and returns
        /// the cookies it yields; the result and cookie text are stored in the static fields, so
        /// they are shared by every caller.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string targetSiteUrl, string loginPageUrl, System.Windows.Forms.Form parentWindow, bool isSecondAttempt)
        {
            //Instansiate the class
            using (ClaimsWebAuth webAuth = new ClaimsWebAuth(targetSiteUrl, loginPageUrl))
            {
                //Get cookie
                if (parentWindow == null)
                {
                    coll = webAuth.Show(isSecondAttempt);
                }
                else
                {
                    coll = webAuth.Show(parentWindow, isSecondAttempt);
                }

                cookiestring = webAuth.CookieString;
                
            }
            return coll;
        }

        /// <summary>
        /// Gets the cookies from ClaimsWebAuth.ExtractAuthCookiesFromUrl for the URL; it overwrites
        /// the same static fields as the overload above.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string url)
        {
            //Instansiate the class
            using (ClaimsWebAuth webAuth = new ClaimsWebAuth())
            {

                //Get cookie
                coll = webAuth.ExtractAuthCookiesFromUrl(url);
                cookiestring = webAuth.CookieString;
               
            }
           
            return coll;
        }
        /// <summary>
        /// Shared by both GetAuthenticatedCookies overloads; each call replaces the value left by
        /// the previous one.
        /// </summary>
        private static CookieCollection coll = null;
        private static string cookiestring = string.Empty;

        private void btnclose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns true when the default proxy reports a non-empty absolute URI; any exception
        /// while reading it yields false.
        /// </summary>
        private bool IsProxyNeeded()
        {
            bool isProxyNeeded = false;

            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    isProxyNeeded = true;
                }
            }
            catch (Exception)
            {
                isProxyNeeded = false;
            }

            return isProxyNeeded;
        }

        /// <summary>
        /// Hooks the context so that each web request it executes carries the given cookies; the
        /// coll used in the handler is the parameter, not the static field of the same name.
        /// </summary>
        private void MakeAWebRequest(ClientContext _context, CookieCollection coll)
        {
            // attach an event to intercept the request as it is happening
            _context.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(OnExecutingWebRequest);

            // For each request, a new CookieContainer is filled from the captured collection, and
            // the proxy is given the default network credentials.
            void OnExecutingWebRequest(object sender, WebRequestEventArgs e)
            {
                // Set cookies
                e.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                e.WebRequestExecutor.WebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                foreach (Cookie c in coll)
                {
                    e.WebRequestExecutor.WebRequest.CookieContainer.Add(c);
                }
            }
        }

        /// <summary>
        /// Releases designer components, then lets the base form dispose its controls.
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
        /// Builds the fixed dialog: a read-only grid with wrapped rows and no add row, a
        /// description strip, the Close button, and the marquee progress bar with its label. It
        /// also wires the Load, Close click, DoWork and RunWorkerCompleted handlers that drive the
        /// lookup above.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dtGridviewOwners = new System.Windows.Forms.DataGridView();
            this.DescriptionPanel = new System.Windows.Forms.Panel();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.btnClose = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.bgwViewOwners = new System.ComponentModel.BackgroundWorker();
            this.lblprogresstext = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.dtGridviewOwners)).BeginInit();
            this.DescriptionPanel.SuspendLayout();
            this.TableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dtGridviewOwners
            // 
            this.dtGridviewOwners.AllowUserToAddRows = false;
            this.dtGridviewOwners.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dtGridviewOwners.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.dtGridviewOwners.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dtGridviewOwners.ColumnHeadersHeight = 25;
            this.dtGridviewOwners.Location = new System.Drawing.Point(0, 32);
            this.dtGridviewOwners.Name = "dtGridviewOwners";
            this.dtGridviewOwners.ReadOnly = true;
            this.dtGridviewOwners.RowHeadersVisible = false;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dtGridviewOwners.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dtGridviewOwners.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dtGridviewOwners.Size = new System.Drawing.Size(504, 265);
            this.dtGridviewOwners.TabIndex = 26;
            // 
            // DescriptionPanel
            // 
            this.DescriptionPanel.BackColor = System.Drawing.Color.WhiteSmoke;
            this.DescriptionPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.DescriptionPanel.Controls.Add(this.GroupBox1);
            this.DescriptionPanel.Controls.Add(this.lblDescription);
            this.DescriptionPanel.Location = new System.Drawing.Point(0, 1);
            this.DescriptionPanel.Name = "DescriptionPanel";
            this.DescriptionPanel.Size = new System.Drawing.Size(504, 33);
            this.DescriptionPanel.TabIndex = 23;
            // 
            // GroupBox1
            // 
            this.GroupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GroupBox1.Location = new System.Drawing.Point(0, 31);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(504, 2);
            this.GroupBox1.TabIndex = 3;
            this.GroupBox1.TabStop = false;
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblDescription.Location = new System.Drawing.Point(5, 7);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(359, 21);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "The reported data will be sent to their respective owners.";
            // 
            // TableLayoutPanel1
            // 
            this.TableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.TableLayoutPanel1.ColumnCount = 1;
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Controls.Add(this.btnClose, 1, 0);
            this.TableLayoutPanel1.Location = new System.Drawing.Point(422, 300);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 1;
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Size = new System.Drawing.Size(80, 29);
            this.TableLayoutPanel1.TabIndex = 25;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(6, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(67, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "&Close";
            this.btnClose.Click += new System.EventHandler(this.btnclose_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Location = new System.Drawing.Point(0, 298);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(504, 2);
            this.groupBox2.TabIndex = 24;
            this.groupBox2.TabStop = false;
            // 
            // bgwViewOwners
            // 
            this.bgwViewOwners.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwViewOwners_DoWork);
            this.bgwViewOwners.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwViewOwners_RunWorkerCompleted);
            // 
            // lblprogresstext
            // 
            this.lblprogresstext.BackColor = System.Drawing.SystemColors.Control;
            this.lblprogresstext.Location = new System.Drawing.Point(147, 308);
            this.lblprogresstext.Name = "lblprogresstext";
            this.lblprogresstext.Size = new System.Drawing.Size(100, 15);
            this.lblprogresstext.TabIndex = 28;
            this.lblprogresstext.Text = "Loading Owners...";
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.SystemColors.Control;
            this.progressBar1.Location = new System.Drawing.Point(8, 304);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(133, 22);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 27;
            // 
            // FrmViewOwnerDetails
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(505, 330);
            this.Controls.Add(this.dtGridviewOwners);
            this.Controls.Add(this.DescriptionPanel);
            this.Controls.Add(this.TableLayoutPanel1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.lblprogresstext);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmViewOwnerDetails";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Owner Details";
            this.Load += new System.EventHandler(this.frmviewOwnerDetails_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dtGridviewOwners)).EndInit();
            this.DescriptionPanel.ResumeLayout(false);
            this.TableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
