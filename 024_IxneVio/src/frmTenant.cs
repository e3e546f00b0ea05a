/*
 * Provides a dialog that adds or edits an Exchange Online tenant entry: it validates the form,
 * opens a test connection, and on success stores the credential and the tenant's row in
 * ServerSettings.XML. Clicking OK sets Valuestore.UseMFA from the combo box, runs ValidateInputs,
 * copies the trimmed inputs into fields, and hands the work to a ProcessStatusUpdater whose
 * ProcessStart event calls ValidateCredentials. ValidateCredentials connects through either a
 * basic-auth remote PowerShell runspace (ConnectToPowerShell) or Common.ConnectToMFA, then saves
 * the credential, the profile description and the tenant row, and closes the form. Connection
 * errors collect in dicerrorlist for the error viewer, and many methods catch exceptions and log
 * or drop them rather than rethrowing. WMode and, in edit mode, the static EditModeTenantName are
 * read during Load, so both must be set before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows.Forms;
using System.Xml.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.UI;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.WindowsManagement;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Data.SqlClient;
using SPOnlineReporter;

namespace IxneVio
{
    /// <summary>
    /// Modal tenant settings dialog. Its state lives in instance fields shared between the UI
    /// thread and the ProcessStatusUpdater callback, so any status or UI call from
    /// ValidateCredentials and ConnectToPowerShell goes through InvokeRequired/Invoke.
    /// </summary>
    public class frmTenant : Form
    {
        #region Constants

        /// <summary>
        /// The tenant whose row GetExchangeServerSettingsFromXmlEx loads in edit mode. The
        /// comparison with the XML TenantName is exact and case-sensitive. Because the field is
        /// static, it keeps its value across dialog instances until a caller changes it.
        /// </summary>
        public static string EditModeTenantName = string.Empty; //Stores tenant name in Edit mode

        /// <summary>The dialog's modes, as WMode takes them.</summary>
        public enum WorkMode : short
        {
            /// <summary>
            /// WMode is compared with the raw numbers 0 and 1 throughout the class, so these values
            /// must stay 0 for add and 1 for edit.
            /// </summary>
            Add = 0,
            Edit = 1
        }

        #endregion
        #region "Member Variables"
        /// <summary>
        /// Passed as the module argument of every ActiveErrorLogWriter.WriteToLog call in this
        /// class.
        /// </summary>
        string ModuleName = "frmTenant";
        /// <summary>
        /// Working copies of the tenant settings. btnfinish_Click fills TenantName, UserName,
        /// Password and Url from the text boxes before connecting. In edit mode, Load fills all of
        /// these from the stored XML row and the stored credential through ref parameters.
        /// </summary>
        string TenantName = string.Empty;
        string UserName = string.Empty;
        string Password = string.Empty;
        string Description = string.Empty;
        string Url = string.Empty;
        string Authentication = string.Empty;
        string TenantId = string.Empty;
        string ApplicationId = string.Empty;
        string RedirectUrl = string.Empty;
        //Keeps the message box's caption

        private string MsgbxCaption;
        /// <summary>
        /// Connection error text. ValidateCredentials empties it first and ConnectToPowerShell
        /// fills it through its ref parameter. btnfinish_Click accepts the result only when it is
        /// still empty, so any message left here blocks OK.
        /// </summary>
        string strError = String.Empty;
        private short DBType;
        private short SqlAuthenticationMode;
        /// <summary>
        /// Dialog mode: 0 adds a tenant and 1 edits one (see WorkMode). Any other value leaves
        /// Load, ValidateInputs and ValidateCredentials taking neither branch, so nothing is
        /// prefilled and no tenant row is written.
        /// </summary>
        public short WMode;
        string SqlUserName = string.Empty;
        string SqlPassword = string.Empty;
        string SqlServerName = string.Empty;
        /// <summary>
        /// Progress dialog for one OK click. A new instance is made per click, and
        /// ProcessStatus_ProcessStart sets it to null when validation ends, so status updates are
        /// only valid while that handler runs.
        /// </summary>
        private ProcessStatusUpdater ProcessStatus;
        /// <summary>
        /// Result of the last connection attempt. ValidateCredentials resets it to false before
        /// connecting, and btnfinish_Click reads it after the process returns.
        /// </summary>
        private bool ConnectVal;
        SqlConnection connnection;
        /// <summary>
        /// Errors shown in frmErrorViewer, keyed by user name, each value holding the message and a
        /// hint (the hint may be empty). ConnectToPowerShell and the MFA branch each replace it
        /// with a new dictionary, so only the latest attempt's errors are shown.
        /// </summary>
        Dictionary<string, string[]> dicerrorlist;
        /// <summary>
        /// Receives the tenant-to-values map built by GetExchangeServerSettingsFromXmlEx during
        /// Load in edit mode. Each value is user name, URL, password (empty when no stored profile
        /// exists) and description.
        /// </summary>
        Dictionary<string, string[]> dicredvalues;
        /// <summary>
        /// Output for the caller, built only after a successful OK: one entry mapping the tenant
        /// name to user name, URL and password, in that order. It stays null after Cancel or a
        /// failed connection.
        /// </summary>
        public Dictionary<string, string[]> dicTenantdetails;
        /// <summary>
        /// Whether an existing row for this tenant name may be replaced. ValidateInputs sets it to
        /// true in edit mode, and in add mode when the user confirms replacing an existing name.
        /// ValidateCredentials and WriteExchangeServerSettingsToXml use it to decide whether to
        /// call Remove first.
        /// </summary>
        private bool Tentoverwrite;
        #endregion

        #region "Properties"

        /// <summary>
        /// Mirrors DialogResult as a bool: true only on the successful OK path in btnfinish_Click,
        /// false after Cancel. It keeps its default false when the form closes any other way.
        /// </summary>
        public Boolean DialogResultValue
        {
            get { return _DialogResultValue; }
            set { _DialogResultValue = value; }
        }

        #endregion
        Boolean _DialogResultValue;

        #region Constructor
        /// <summary>
        /// Selecting index 0 raises SelectedIndexChanged, which enables the password box, so the
        /// dialog opens in single-factor mode.
        /// </summary>
        public frmTenant()
        {
            this.InitializeComponent();
            this.cmdAuthenticationType.SelectedIndex = 0;
        }

        #endregion

        #region "Events"

        /// <summary>
        /// Cancel sets DialogResultValue to false so callers that read the property rather than
        /// DialogResult see the same outcome.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            DialogResultValue = false;
            this.Close();
        }

        /// <summary>
        /// Handles OK: validates input, runs the connection test under the progress dialog, and on
        /// success returns OK with dicTenantdetails filled. On failed validation the dialog stays
        /// open with focus on the offending field.
        /// </summary>
        private void btnfinish_Click(object sender, EventArgs e)
        {
            // Valuestore.UseMFA must be set before ValidateInputs, because ValidateInputs skips
            // the user name, password and ID checks when it is true. Index 1 is the second combo
            // item, the multi-factor option.
            if (cmdAuthenticationType.SelectedIndex == 1)
            {
                Valuestore.UseMFA = true;
            }
            else
            {
                Valuestore.UseMFA = false;
            }
            if (ValidateInputs())
            {
                // ValidateCredentials and ConnectToPowerShell read these fields rather than the
                // text boxes for the connection, so they must be filled before StartProcess.
                // Trimming means a password with leading or trailing spaces is stored and sent
                // without them.
                TenantName = txtTenantName.Text.Trim();
                UserName = txtUserName.Text.Trim();
                Password = txtPassword.Text.Trim();
                Url = txtUrl.Text.Trim();
                try
                {
                    // Exceptions thrown while creating or starting the progress process are
                    // swallowed. ConnectVal then keeps its reset or earlier value, and the check
                    // below decides the result from it.
                    pnlcredset.BringToFront();

                    //Initializing the process status dialog
                    ProcessStatus = new ProcessStatusUpdater(false);
                    //Adding the process-start event handler
                    ProcessStatus.ProcessStart += ProcessStatus_ProcessStart;

                    //Starting the connection Process
                    ProcessStatus.StartProcess(this, "TenantSettings", null);

                }
                catch (Exception)
                { }
                // Success needs both a true connection result and no error text. In the MFA branch
                // strError is only reset, never filled, so there ConnectVal alone decides.
                if (ConnectVal && string.IsNullOrEmpty(strError))
                {
                    //Set this form's DialogResultValue to true, so that the parent form, on
                    //this form's closure, can get this information through its DialogResult property
                    this.DialogResult = DialogResult.OK;
                    DialogResultValue = true;
                    dicTenantdetails = new Dictionary<string, string[]>();
                    // The dictionary holds exactly one entry, built from the trimmed values
                    // captured before connecting.
                    dicTenantdetails.Add(TenantName, new string[] { UserName, Url, Password });
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Prepares the form for the mode in WMode: captions, icon and help text, and in edit mode
        /// the locked name fields and the stored values.
        /// </summary>
        private void frmTnt_Load(object sender, EventArgs e)
        {
            if (WMode == 0)
            {
                MsgbxCaption = "Add New Tenant";
                this.Text = MsgbxCaption;
                pictureBox1.Visible = true;
                pictureBox3.Visible = false;
                label10.Visible = true;
                label8.Text = "Enter Tenant name, Exchange Online User name and Password. Tenant name will be used to create unique database for each tenant";
                // Add mode always starts from this connection URL. txtUrl is hidden and read-only,
                // so the user cannot change it.
                txtUrl.Text = "https://outlook.office365.com/powershell-liveid/";
            }
            else if (WMode == 1)
            {
                MsgbxCaption = "Edit Tenant";
                this.Text = MsgbxCaption;
                pictureBox1.Visible = false;
                pictureBox3.Visible = true;
                label10.Visible = false;
                label8.Text = "Edit the description or the password used to connect to Exchange Online. The entered tenant name and Exchange Online User name cannot be changed";
                txtTenantName.Enabled = false;
                txtUserName.Enabled = false;
                // An empty path makes the reader use ServerSettings.XML in the application folder.
                // The row is chosen by EditModeTenantName, not by the empty tenant text box.
                if (GetExchangeServerSettingsFromXmlEx("", ref dicredvalues, ref UserName, ref Password, ref TenantName, ref Url, ref Description, ref Authentication, ref TenantId, ref ApplicationId, ref RedirectUrl))
                {
                    txtTenantName.Text = TenantName;
                    // Only the exact stored text "Single Factor Authentication" selects the
                    // single-factor item. Any other value, including an empty one from an older
                    // file without the column, selects multi-factor. Setting Text on a
                    // DropDownList combo changes SelectedIndex and so raises the password enable
                    // handler.
                    if (Authentication == "Single Factor Authentication")
                    {
                        cmdAuthenticationType.Text = "Use Single Factor Authentication";
                    }
                    else
                    {
                        cmdAuthenticationType.Text = "Use Multi Factor Authentication";
                    }
                    txtApplicationId.Text = ApplicationId;
                    txtTenantId.Text = TenantId;
                    txtRedirectUrl.Text = RedirectUrl;
                }
                // The user, password, URL and description boxes are filled only when the stored
                // row supplied both a user name and a URL. Otherwise the add-mode defaults stay,
                // apart from the disabled name fields.
                if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Url))
                {
                    txtUserName.Text = UserName;
                    txtPassword.Text = Password;
                    txtUrl.Text = Url;
                    txtDescription.Text = Description;
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs the work for a process started by ProcessStatusUpdater, possibly on a thread other
        /// than the UI thread, hence the InvokeRequired checks around every ProcessStatus access.
        /// Only the process name "TenantSettings" is handled; other names do nothing.
        /// </summary>
        void ProcessStatus_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            string processName = e.ProcessName;
            switch (processName)
            {
                //Validation of the tenant connection
                case "TenantSettings":

                    //Show Progressbar in marquee style

                    if (this.InvokeRequired)
                    {
                        // A marquee bar is used because the connection has no measurable progress.
                        this.Invoke(new MethodInvoker(() =>
                        {
                            ProcessStatus.ShowProgressBar = true;
                            ProcessStatus.MarqueeStyle = true;
                        }));
                    }
                    else
                    {
                        ProcessStatus.ShowProgressBar = true;
                        ProcessStatus.MarqueeStyle = true;
                    }

                    //Validate authentication for this tenant
                    if (ValidateCredentials())
                    {
                        //Enable cancel button to allow closing of this form.
                        if (this.InvokeRequired)
                        {
                            //Enable cancel button to allow closing of this form.
                            this.Invoke(new MethodInvoker(() =>
                            {
                                ProcessStatus.CanCancel = true;
                                // CanCancel is set before the field is cleared so the progress
                                // dialog can be closed. After this line ProcessStatus is null, so
                                // no status update may follow in this run. Both success and
                                // failure end the same way; the result is read from ConnectVal and
                                // strError.
                                ProcessStatus = null;
                            }));
                            return;
                        }
                        else
                        {
                            //Enable cancel button to allow closing of this form.
                            ProcessStatus.CanCancel = true;
                            ProcessStatus = null;
                        }
                    }
                    else
                    {
                        //Enable cancel button to allow closing of this form.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(() =>
                            {
                                ProcessStatus.CanCancel = true;
                                ProcessStatus = null;
                            }));
                            return;
                        }
                        else
                        {
                            //Enable cancel button to allow closing of this form.
                            ProcessStatus.CanCancel = true;
                            ProcessStatus = null;
                        }
                    }
                    break;
            }
        }

        #region "Methods"

        /// <summary>
        /// Connects with the entered credentials and, on success, stores the credential, the
        /// profile description and the tenant row, then closes the form. On failure it shows a
        /// warning and, if errors were recorded, the error viewer. Returns the connection result.
        /// </summary>
        private bool ValidateCredentials()
        {
            bool IsValidate = false;
            // Both shared results are reset so a previous attempt cannot make btnfinish_Click
            // report success.
            ConnectVal = false;
            strError = string.Empty;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Single-factor path: a basic-auth remote PowerShell connection to the URL in
                // txtUrl.
                if (!Valuestore.UseMFA)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            //Update status
                            ProcessStatus.OnProcessStatusUpdate("Connecting to '" + UserName + "'...");
                        }));
                    }
                    else
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate("Connecting to '" + UserName + "'...");
                    }
                    // strError is passed by ref and only stays empty when ConnectToPowerShell
                    // raised no error, which is what btnfinish_Click checks later.
                    ConnectVal = ConnectToPowerShell("", UserName, Password, ref strError);
                }
                else
                {
                    // MFA path: a fresh error dictionary, so the viewer only shows this attempt's
                    // error.
                    dicerrorlist = new Dictionary<string, string[]>();
                    if (this.InvokeRequired)
                    {
                        //Update status
                        this.Invoke(new MethodInvoker(() =>
                        {
                            ProcessStatus.OnProcessStatusUpdate("Connecting to user through Multi Factor Authentication...");
                        }));
                    }
                    else
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate("Connecting to user through Multi Factor Authentication...");
                    }
                    Runspace MSOnlineRunSpace = null;
                    string err = string.Empty;
                    // The user name is placed in Valuestore before the MFA call. Whatever runspace
                    // comes back is kept in Valuestore.RegularRunspace, replacing any earlier one.
                    Valuestore.UserName = UserName;
                    ConnectVal = Common.ConnectToMFA(ref err, out MSOnlineRunSpace, "");
                    if (!string.IsNullOrEmpty(err))
                    {
                        // The hint part is empty because the MFA error text is passed through as
                        // returned.
                        dicerrorlist.Add(UserName, new string[] { err, "" });
                    }
                    Valuestore.RegularRunspace = MSOnlineRunSpace;
                }
                IsValidate = ConnectVal;
                if (ConnectVal)
                {
                    if (this.InvokeRequired)
                    {
                        //Update status
                        this.Invoke(new MethodInvoker(() =>
                        {
                            ProcessStatus.OnProcessStatusUpdate("Successfully connected to '" + UserName + "'...");
                        }));
                    }
                    else
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate("Successfully connected to '" + UserName + "'...");
                    }

                    //After successfully connection store the credentials
                    if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                    {
                        //Check whether the profile is available in the stored credentials, delete it if it is present
                        if (StoredCredential.Exists(UserName, StoredCredentialType.Generic))
                        {
                            StoredCredential.Delete(UserName, StoredCredentialType.Generic);
                        }

                        //Store the credetials using credential helper class
                        if (ProfileManagerBase.AddProfile(txtUserName.Text.Trim(), txtPassword.Text.Trim()))
                        {
                            //Store the description in xml file
                            WriteProfileDescriptionToXml(txtUserName.Text.Trim(), "");
                        }
                        else
                        {
                            ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ValidateCredentials", "Unable to add new profile.");
                        }
                    }

                    Cursor.Current = Cursors.Default;
                    var strUserName = txtUserName.Text.Trim();
                    // Add mode: writes the tenant row, removing an existing row of the same name
                    // first when overwrite was confirmed.
                    if (WMode == 0)
                    {
                        var tentexist = CheckTenantExist(txtTenantName.Text.Trim());
                        // In add mode a new name is written directly. An existing name is replaced
                        // only if the user confirmed overwrite in ValidateInputs; declining it
                        // fails the validation, so no connection is made.
                        if (Tentoverwrite == false && tentexist == false)
                        {
                            WriteExchangeServerSettingsToXml("", strUserName, txtTenantName.Text.Trim(), txtUrl.Text.Trim());
                        }
                        else
                        {
                            if (Tentoverwrite == true && txtTenantName.Text.Trim() != null)
                            {
                                Remove(txtTenantName.Text.Trim(), strUserName, txtUrl.Text.Trim(), "");
                                WriteExchangeServerSettingsToXml("", strUserName, txtTenantName.Text.Trim(), txtUrl.Text.Trim());
                            }
                        }
                    }
                    else if (WMode == 1)
                    {
                        if (txtTenantName.Text.Trim() != null)
                        {
                            // Edit mode always replaces the row: Remove drops every row with this
                            // tenant name, then the current form values are written as a new row.
                            Remove(txtTenantName.Text.Trim(), strUserName, txtUrl.Text.Trim(), "");
                            WriteExchangeServerSettingsToXml("", strUserName, txtTenantName.Text.Trim(), txtUrl.Text.Trim());
                        }
                    }
                    // Closing from here happens before btnfinish_Click runs its own checks, so
                    // those checks and dicTenantdetails act on a form that is already closing.
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            this.Close();
                        }));
                    }
                    else
                    {
                        this.Close();
                    }
                }
                else
                {
                    // Failure: the warning always appears, but the error viewer only opens when
                    // the attempt recorded at least one error.
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            MessageBox.Show(this, "Connection failed. Click OK to view the Error Viewer which shows the list of errors occurred during connection.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }));
                    }
                    else
                    {
                        MessageBox.Show(this, "Connection failed. Click OK to view the Error Viewer which shows the list of errors occurred during connection.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            if (dicerrorlist != null && dicerrorlist.Count > 0)
                            {
                                frmErrorViewer frmerview = new frmErrorViewer();
                                frmerview.dicerrors = dicerrorlist;
                                frmerview.ShowDialog(this);
                            }
                        }));
                    }
                    else
                    {
                        if (dicerrorlist != null && dicerrorlist.Count > 0)
                        {
                            frmErrorViewer frmerview = new frmErrorViewer();
                            frmerview.dicerrors = dicerrorlist;
                            frmerview.ShowDialog(this);
                        }
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not shown. The method returns IsValidate, which is
                // already true if the connection succeeded before the exception.
                ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ValidateCredentials", e.Message);
            }
            return IsValidate;
        }

        /// <summary>
        /// Opens a remote PowerShell runspace with basic authentication against the URL in txtUrl,
        /// using the given user name and password, to test the credentials. Returns true only when
        /// Error is empty afterwards. Error is a ref argument that is never cleared here, so a
        /// caller passing a non-empty value gets false. Failures fill Error and dicerrorlist and
        /// post a status line.
        /// </summary>
        public bool ConnectToPowerShell(string ServerName, string UserName, string Password, ref string Error)
        {
            bool retVal = false;
            // Replaced on every call, so dicerrorlist holds only this attempt's errors.
            dicerrorlist = new Dictionary<string, string[]>();
            try
            {
                //Convert the password to SecureString object
                SecureString _Password = new SecureString();
                var passwdStr = Password;
                foreach (char c in passwdStr)
                {
                    _Password.AppendChar(c);
                }
                //Get the credential for remote server in WSMan connection object
                PSCredential _psCredential = new PSCredential(UserName, _Password);
                // The URI comes from txtUrl, not from a parameter. An invalid or empty URL makes
                // the Uri constructor throw, which the outer catch turns into a connection error.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(txtUrl.Text.Trim()), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", _psCredential);
                // Basic authentication sends the user name and password for the remote session.
                // Certificate authority, revocation and name checks stay enabled, and at most four
                // redirections are followed.
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                // The IE proxy settings are applied only when getproxy finds a default proxy
                // address.
                if (getproxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipRevocationCheck = false;
                connectionInfo.SkipCNCheck = false;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate("Validating '" + UserName + "'...");
                    }));
                }
                else
                {
                    //Update status
                    ProcessStatus.OnProcessStatusUpdate("Validating '" + UserName + "'...");
                }
                //Create remote runspace using WSMan connection object
                Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo);
                // No PowerShell object is created in this method, so the variable stays null.
                PowerShell powerShell = null;
                try
                {
                    //Update status
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            //Update status
                            ProcessStatus.OnProcessStatusUpdate("Validating '" + UserName + "'...");
                        }));
                    }
                    else
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate("Validating '" + UserName + "'...");
                    }

                    //Create remote runspace object
                    runSpace.Open();
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    string connectErr;
                    try
                    {
                        // The transport message loses its last two characters. If that fails, for
                        // example when the message is null or shorter than two characters so
                        // Substring throws, the exception's plain Message is used instead.
                        connectErr = ex.TransportMessage.Substring(0, ex.TransportMessage.Length - 2);
                    }
                    catch (Exception)
                    {
                        connectErr = ex.Message;
                    }
                    // The remoting error code picks the hint. Code 5 adds a privilege hint, the
                    // three listed codes share the user name and password hint, and any other code
                    // gives no hint. Each case fills Error and adds a dicerrorlist entry keyed by
                    // the user name.
                    int val = ex.ErrorCode;
                    switch (val)
                    {
                        case 5:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + connectErr + Environment.NewLine + "Ensure the given user has sufficient privileges to collect data from target Exchange Server.";
                            dicerrorlist.Add(UserName, new string[] { "Unable to connect to '" + UserName + "'" + Environment.NewLine + connectErr, "Ensure the given user has sufficient privileges to collect data from target Exchange Server." });
                            break;
                        case 1326:
                        case -2144108175:
                        case -2144108477:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + connectErr + Environment.NewLine + "Ensure the given user name and password is valid.";
                            dicerrorlist.Add(UserName, new string[] { "Unable to connect to '" + UserName + "'" + Environment.NewLine + connectErr, "Ensure the given user name and password is valid." });
                            break;
                        default:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + connectErr;
                            dicerrorlist.Add(UserName, new string[] { "Unable to connect to '" + UserName + "'" + Environment.NewLine + connectErr, "" });
                            break;
                    }
                    // Copied to a local because C# lambdas cannot capture a ref parameter such as
                    // Error, so the Invoke delegate needs its own variable.
                    string errorval = Error;
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            //Update status
                            ProcessStatus.OnProcessStatusUpdate(errorval);
                        }));
                    }
                    else
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate(Error);
                    }
                    // Every failure path logs the same text that was shown in the status line.
                    ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ConnectToPowerShell", Error);
                }
                catch (Exception ec)
                {
                    Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + ec.Message;
                    dicerrorlist.Add(UserName, new string[] { Error, "" });
                    string errorval = Error;
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            //Update status
                            ProcessStatus.OnProcessStatusUpdate(errorval);
                        }));
                    }
                    else
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate(Error);
                    }
                    ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ConnectToPowerShell", Error);
                }

                try
                {
                    // Success is decided only by whether any catch above filled Error.
                    if (string.IsNullOrEmpty(Error))
                    {
                        retVal = true;
                    }
                }
                catch (RemoteException re)
                {
                    Error = "Unable to access to Exchange Server" + Environment.NewLine + Environment.NewLine + re.ErrorRecord.CategoryInfo.Category.ToString() + Environment.NewLine + "Ensure the entered user has sufficient privileges to generate Exchange Server report.";
                    dicerrorlist.Add(UserName, new string[] { "Unable to access to Exchange Server" + Environment.NewLine + Environment.NewLine + re.ErrorRecord.CategoryInfo.Category.ToString(), "Ensure the entered user has sufficient privileges to generate Exchange Server report." });
                    string errorval = Error;
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            //Update status
                            ProcessStatus.OnProcessStatusUpdate(errorval);
                        }));
                    }
                    else
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate(Error);
                    }
                    ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ConnectToPowerShell", Error);

                }
                catch (Exception e)
                {
                    Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + e.Message;
                    dicerrorlist.Add(UserName, new string[] { Error, "" });
                    string errorval = Error;
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            //Update status
                            ProcessStatus.OnProcessStatusUpdate(errorval);
                        }));
                    }
                    else
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate(Error);
                    }
                    ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ConnectToPowerShell", Error);
                }
                finally
                {
                    // The runspace is closed and disposed only for single-factor logins; with MFA
                    // it is left open. Any exception here, including one from disposing, is
                    // swallowed so the result already computed is returned.
                    try
                    {
                        //If the user selects Single Factor Authentication
                        if (Valuestore.UseMFA == false)
                        {
                            runSpace.Close();
                            runSpace.Dispose();
                        }
                        powerShell.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the runspace exists, such as a bad URL or credential
                // construction, and reports them like a connection error.
                Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + ex.Message;
                dicerrorlist.Add(UserName, new string[] { Error, "" });
                string errorval = Error;
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        //Update status
                        ProcessStatus.OnProcessStatusUpdate(errorval);
                    }));
                }
                else
                {
                    //Update status
                    ProcessStatus.OnProcessStatusUpdate(Error);
                }
                ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ConnectToPowerShell", Error);
            }
            return retVal;
        }

        /// <summary>
        /// Checks the form in order, and the first failing check shows a message, focuses its field
        /// and returns false. The tenant name is always checked. The user name, password,
        /// application ID, tenant ID and redirect URL are checked only when single-factor
        /// authentication is selected. As a side effect it sets Tentoverwrite.
        /// </summary>
        private bool ValidateInputs()
        {
            //check the tenant name is empty or not
            if (string.IsNullOrEmpty(txtTenantName.Text))
            {
                MessageBox.Show("Tenant Name cannot be empty.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtTenantName.Focus();
                return false;
            }
            else
            {
                // The trimmed name may not contain file name or path characters the platform
                // rejects, nor any dot. For example "Sales EU" passes, while "Sales.EU" and
                // "Sales/EU" are rejected.
                if (txtTenantName.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1 || txtTenantName.Text.Trim().Contains('.') || txtTenantName.Text.Trim().IndexOfAny(Path.GetInvalidPathChars()) != -1)
                {
                    MessageBox.Show("Tenant name contains some special characters. Remove them and click OK to save the tenant settings", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtTenantName.Focus();
                    return false;
                }
                else
                {
                    // In add mode an existing name asks before replacing: OK sets Tentoverwrite,
                    // Cancel returns false so nothing is connected or saved. For a new name
                    // Tentoverwrite keeps its previous value.
                    if (WMode == 0)
                    {
                        if (CheckTenantExist(txtTenantName.Text.Trim()))
                        {
                            if (MessageBox.Show("Tenant Name already exists. Do you want to update the Tenant information and reconnect?", MsgbxCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                            {
                                Tentoverwrite = true;
                            }
                            else
                            {
                                // Cancel keeps the stored tenant: nothing is connected or saved.
                                Tentoverwrite = false;
                                txtTenantName.Focus();
                                return false;
                            }
                        }
                    }
                    else if (WMode == 1)
                    {
                        // Edit mode always replaces the stored row for the tenant.
                        Tentoverwrite = true;
                    }
                }
            }
            // With MFA none of the following checks run, so an MFA entry can be saved with an
            // empty user name and empty IDs.
            if (Valuestore.UseMFA == false)
            {
                //check the user name is empty or not
                if (string.IsNullOrEmpty(txtUserName.Text))
                {
                    MessageBox.Show("User Name cannot be empty.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtUserName.Focus();
                    return false;
                }
                else
                {
                    //Validate user's input
                    if (!txtUserName.Text.Contains("."))
                    {
                        MessageBox.Show("Enter User Name in Username@domain.onmicrosoft.com format.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        txtUserName.Focus();
                        return false;
                    }
                    else
                    {
                        //Split the user name based on "."
                        var split = txtUserName.Text.Trim().Split('.');
                        bool value = false;
                        //Loop throught the values
                        foreach (string sp in split)
                        {
                            if (string.IsNullOrEmpty(sp))
                            {
                                value = true;
                                break;
                            }
                        }
                        if (value)
                        {
                            MessageBox.Show("Enter User Name in Username@domain.onmicrosoft.com format.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            txtUserName.Focus();
                            return false;
                        }
                    }
                }
                if (string.IsNullOrEmpty(txtPassword.Text.Trim()))
                {
                    MessageBox.Show("Password cannot be empty.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtPassword.Focus();
                    return false;
                }
                // The application ID, tenant ID and redirect URL are only required for
                // single-factor entries and are stored in the tenant row by
                // WriteExchangeServerSettingsToXml.
                if (string.IsNullOrEmpty(txtApplicationId.Text.Trim()))
                {
                    MessageBox.Show("Application Id cannot be empty", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtApplicationId.Focus();
                    return false;
                }

                if (string.IsNullOrEmpty(txtTenantId.Text.Trim()))
                {
                    MessageBox.Show("Tenant Id cannot be empty", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtTenantId.Focus();
                    return false;
                }

                if (string.IsNullOrEmpty(txtRedirectUrl.Text.Trim()))
                {
                    MessageBox.Show("Redirect Url cannot be empty", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtRedirectUrl.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the shared toolTip1's title, icon and colour, then shows the message next to the
        /// given window. The settings persist on toolTip1 for later tooltips.
        /// </summary>
        private void ShowTooltip(string Tipmessage, IWin32Window parent, string Tooltipcaption, ToolTipIcon Tooltipicon)
        {
            toolTip1.ToolTipTitle = Tooltipcaption;
            toolTip1.ToolTipIcon = Tooltipicon;
            toolTip1.ShowAlways = false;
            //show the tool tip
            toolTip1.BackColor = Color.AliceBlue;
            toolTip1.Show(Tipmessage, parent);
        }

        /// <summary>
        /// Writes ProfileDescription.XML so that its tblProfileDescription table holds a single row
        /// for the given profile. Other tables already in the file are read and written back
        /// unchanged. Errors are logged, not thrown.
        /// </summary>
        private void WriteProfileDescriptionToXml(string UserName, string Description)
        {
            //This method is used to write the user profile description entered by user when connecting to the Exchange Server using software

            //Empty file path string
            string filepath = string.Empty;
            try
            {
                //Read the ProfileDescription.XML file and update the values in it
                DataSet dst = new DataSet();
                DataTable dt = new DataTable("tblProfileDescription");
                DataColumn profilenameCol = new DataColumn("Profile Name");
                dt.Columns.Add(profilenameCol);
                DataColumn descriptionCol = new DataColumn("Description");
                dt.Columns.Add(descriptionCol);

                //Check whether the file is already exist or not
                if (string.IsNullOrEmpty(filepath))
                {
                    filepath = Common.ApplicationPath("ProfileDescription.XML");
                }
                if (File.Exists(filepath))
                {
                    //Load the empty data set object with the contents of existing XML file.
                    dst.ReadXml(filepath);
                    //Check whethet the file is containing the table in it
                    if (dst.Tables.Contains("tblProfileDescription"))
                    {
                        // When the file already has the table, the loaded table, with its own
                        // columns, replaces the one built above.
                        dt = dst.Tables["tblProfileDescription"] as DataTable;
                    }
                    else
                    {
                        //DataTable with the exact columns to the newly created data table
                        dst.Tables.Add(dt);
                    }
                }
                else
                {
                    //If file doesn't present, then create it with the exact table structure to save the description
                    dst.Tables.Add(dt);
                }

                //If the data table having any rows in it, then delete all the rows
                if (dt != null && dt.Rows.Count > 0)
                {
                    // All earlier rows are dropped, so the file only ever describes the most
                    // recent profile.
                    dt.Rows.Clear();
                }

                //Get empty row from data table
                DataRow dr = dt.NewRow();
                dr["Profile Name"] = UserName;
                dr["Description"] = Description;

                //Add new row to data table
                dt.Rows.Add(dr);

                //Free the memory
                dr = null;

                //Accept the dataset changes
                dst.AcceptChanges();

                //Write the data to XML file
                dst.WriteXml(filepath);
            }
            catch (Exception e)
            {
                ActiveErrorLogWriter.WriteToLog(this.ModuleName, "WriteProfileDescriptionToXml", e.Message);
            }
        }

        //To Write the Exchange Server Details to XML
        public void WriteExchangeServerSettingsToXml(string XmlPath, string UserName, string TenantName, string Url)
        {
            // Rewrites ServerSettings.XML with all existing tenant rows plus one new row built
            // from the arguments and the form. Existing rows are copied into a table with the full
            // current column set, so rows from files without the newer columns get single-factor
            // authentication and empty IDs. Other tables in the file are kept. The new row is
            // appended even if one with the same name exists; callers remove the old row first.
            // Errors are logged, not thrown.
            try
            {
                DataSet Ds = new DataSet();
                DataTable dt = new DataTable("tblExchServerSettings");
                DataColumn colTenantName = new DataColumn("TenantName");
                dt.Columns.Add(colTenantName);
                DataColumn col = new DataColumn("UserName");
                dt.Columns.Add(col);
                DataColumn col1 = new DataColumn("URL");
                dt.Columns.Add(col1);
                DataColumn col2 = new DataColumn("CredValues");
                dt.Columns.Add(col2);
                DataColumn col4 = new DataColumn("Description");
                dt.Columns.Add(col4);
                DataColumn col5 = new DataColumn("Authentication");
                dt.Columns.Add(col5);
                DataColumn col6 = new DataColumn("TenantId");
                dt.Columns.Add(col6);
                DataColumn col7 = new DataColumn("ApplicationId");
                dt.Columns.Add(col7);
                DataColumn col8 = new DataColumn("RedirectUrl");
                dt.Columns.Add(col8);
                DataRow dr;
                // Stays an empty table when the file or the table is missing, so the copy loop
                // below adds nothing.
                DataTable Dt1 = new DataTable();
                if (string.IsNullOrEmpty(XmlPath))
                {
                    XmlPath = Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(XmlPath))
                {
                    Ds.ReadXml(XmlPath);
                    if (Ds.Tables.Contains("tblExchServerSettings"))
                    {
                        Dt1 = Ds.Tables["tblExchServerSettings"];
                    }
                    else
                    {
                        Ds.Tables.Add(dt);
                    }

                }
                else
                {
                    Ds.Tables.Add(dt);
                }
                if (Tentoverwrite == true)
                {
                    Remove(TenantName, UserName, Url, "");
                }
                foreach (DataRow dr1 in Dt1.Rows)
                {
                    dr = dt.NewRow();
                    dr["TenantName"] = dr1["TenantName"];
                    dr["UserName"] = dr1["UserName"];
                    dr["URL"] = dr1["URL"];
                    dr["CredValues"] = dr1["CredValues"];
                    dr["Description"] = dr1["Description"];
                    dr["Authentication"] = "Single Factor Authentication";
                    dr["TenantId"] = string.Empty;
                    dr["ApplicationId"] = string.Empty;
                    dr["RedirectUrl"] = string.Empty;
                    // Reading a column the loaded table lacks throws ArgumentException. The empty
                    // catch keeps the defaults set above, so an older file without an
                    // Authentication column yields "Single Factor Authentication".
                    try
                    {
                        dr["Authentication"] = dr1["Authentication"];
                        dr["TenantId"] = dr1["TenantId"];
                        dr["ApplicationId"] = dr1["ApplicationId"];
                        dr["RedirectUrl"] = dr1["RedirectUrl"];
                    }
                    catch
                    { }
                    dt.Rows.Add(dr);
                }
                dr = dt.NewRow();
                dr["TenantName"] = TenantName;
                dr["UserName"] = UserName;
                dr["URL"] = Url;
                dr["CredValues"] = TenantName + "," + UserName + "," + Url;
                dr["Description"] = txtDescription.Text;
                // Index 0 is the first combo item, the single-factor option; any other index
                // stores multi-factor.
                if (cmdAuthenticationType.SelectedIndex == 0)
                {
                    dr["Authentication"] = "Single Factor Authentication";
                }
                else
                {
                    dr["Authentication"] = "Multi Factor Authentication";
                }
                dr["TenantId"] = txtTenantId.Text.Trim();
                dr["ApplicationId"] = txtApplicationId.Text.Trim();
                dr["RedirectUrl"] = txtRedirectUrl.Text.Trim();
                dt.Rows.Add(dr);
                dr = null;
                try
                {
                    // Whether Ds holds the loaded table or dt itself under this name, removing and
                    // re-adding leaves dt as the only tblExchServerSettings table written below.
                    if (Ds.Tables.Contains("tblExchServerSettings"))
                    {
                        Ds.Tables.Remove("tblExchServerSettings");
                        Ds.Tables.Add(dt);
                    }
                }
                catch
                { }
                Ds.AcceptChanges();
                Ds.WriteXml(XmlPath);
            }
            catch (Exception e)
            {
                ActiveErrorLogWriter.WriteToLog(this.ModuleName, "WriteExchangeServerSettingToXml", e.Message);
            }
        }

        //To Write the SQL Server settings to XML File
        public void WriteToXmlSqlSettings(string XmlPath, string ServerName, string UserName, Int16 DBType, Int16 SqlAuthnOpion = 1)
        {
            // Stores one SQL Server settings row (database type, server name, authentication mode,
            // user name) in tblSqlServerSettings inside the same ServerSettings.XML, keeping the
            // file's other tables. No password is written. The authentication mode defaults to 1
            // when not given. Errors are logged.
            try
            {
                DataSet Ds;
                Ds = new DataSet();

                DataTable dt = new DataTable("tblSqlServerSettings");

                DataRow dr;
                DataColumn IsDBType = new DataColumn("DBType");
                dt.Columns.Add(IsDBType);
                DataColumn col = new DataColumn("SqlServerName");
                dt.Columns.Add(col);
                DataColumn SqlAuthn = new DataColumn("AuthenticationMode");
                dt.Columns.Add(SqlAuthn);
                DataColumn SqlUn = new DataColumn("UserName");
                dt.Columns.Add(SqlUn);
                if (string.IsNullOrEmpty(XmlPath))
                {
                    XmlPath = Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(XmlPath))
                {

                    Ds.ReadXml(XmlPath);
                    if (Ds.Tables.Contains("tblSqlServerSettings"))
                    {
                        dt = Ds.Tables["tblSqlServerSettings"];
                    }
                    else
                    {
                        Ds.Tables.Add(dt);
                    }

                }
                else
                {
                    Ds.Tables.Add(dt);
                }
                // Previous rows are cleared, so the table always ends with exactly one row.
                if (dt != null && dt.Rows.Count > 0)
                {
                    dt.Rows.Clear();
                }
                dr = dt.NewRow();

                dr["DBType"] = DBType;
                dr["SqlServerName"] = ServerName;
                dr["AuthenticationMode"] = SqlAuthnOpion;
                dr["UserName"] = UserName;

                dt.Rows.Add(dr);

                Ds.AcceptChanges();
                Ds.WriteXml(XmlPath);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(this.ModuleName, "WriteToXmlSqlSettings", ex.Message);
            }

        }

        //To Get Exchange Server Settings from XML file
        public bool GetExchangeServerSettingsFromXmlEx(string XMLFilePath, ref Dictionary<string, string[]> dicCredValues, ref string UserName, ref string Password, ref string TenantName, ref string Url, ref string Description, ref string Authenticaton, ref string TenantId, ref string ApplicationId, ref string RedirectUrl)
        {
            // Looks up the row whose TenantName equals EditModeTenantName and returns its values
            // through the ref parameters, with the password taken from the stored profile. Returns
            // true whenever the file holds at least one tenant row, even if none matched; then
            // UserName and Password come back empty and the other ref values keep what the caller
            // passed. Any exception is logged and returns false.
            bool boolret = false;
            try
            {
                UserName = string.Empty;
                Password = string.Empty;
                DataSet Ds = new DataSet();
                DataTable dt = new DataTable("tblExchServerSettings");
                DataColumn colTenantName = new DataColumn("TenantName");
                dt.Columns.Add(colTenantName);
                DataColumn col = new DataColumn("UserName");
                dt.Columns.Add(col);
                DataColumn col1 = new DataColumn("URL");
                dt.Columns.Add(col1);
                DataColumn col2 = new DataColumn("Description");
                dt.Columns.Add(col2);
                DataColumn col3 = new DataColumn("Authentication");
                dt.Columns.Add(col3);
                DataColumn col4 = new DataColumn("TenantId");
                dt.Columns.Add(col4);
                DataColumn col5 = new DataColumn("ApplicationId");
                dt.Columns.Add(col5);
                DataColumn col6 = new DataColumn("RedirectUrl");
                dt.Columns.Add(col6);
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(XMLFilePath))
                {
                    Ds.ReadXml(XMLFilePath);
                    // The indexer returns null when the file has no such table, which the check
                    // below turns into a false result.
                    dt = Ds.Tables["tblExchServerSettings"];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        dicCredValues = new Dictionary<string, string[]>();
                        foreach (DataRow dr in dt.Rows)
                        {
                            // If several rows share the name, the last one sets the ref values,
                            // and adding the second entry to dicCredValues throws, which the outer
                            // catch turns into false.
                            if ((dr["TenantName"].ToString() == EditModeTenantName))
                            {
                                TenantName = dr["TenantName"].ToString();
                                UserName = dr["UserName"].ToString();
                                Url = dr["URL"].ToString();
                                Description = dr["Description"].ToString();
                                // The password is copied from the stored network credential, and
                                // the credential object's Password is then cleared. Without a
                                // stored profile the password entry is empty and the gap is
                                // logged.
                                if (ProfileManagerBase.IsProfileExist(UserName))
                                {
                                    NetworkCredential networkCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(UserName);
                                    Password = networkCredential.Password;
                                    dicCredValues.Add(TenantName, new string[] { UserName, Url, Password, Description });
                                    networkCredential.Password = null;
                                }
                                else
                                {
                                    dicCredValues.Add(TenantName, new string[] { UserName, Url, "", Description });
                                    ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetExchangeServerSettingsFromXmlEx", "Stored profile for the username '" + UserName + "' not available.");
                                }
                                // These are reset before the read so that a file without the newer
                                // columns yields empty values rather than ones from an earlier
                                // row. They are the class fields, which Load also passes as the
                                // ref arguments.
                                Authentication = string.Empty;
                                TenantId = string.Empty;
                                ApplicationId = string.Empty;
                                RedirectUrl = string.Empty;

                                try
                                {
                                    Authentication = dr["Authentication"].ToString();
                                    TenantId = dr["TenantId"].ToString();
                                    ApplicationId = dr["ApplicationId"].ToString();
                                    RedirectUrl = dr["RedirectUrl"].ToString();
                                }
                                catch
                                { }
                            }
                        }
                        boolret = true;
                    }
                }
            }
            catch (Exception e)
            {
                ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetExchangeServerSettingsFromXmlEx", e.Message);
                boolret = false;
            }
            return boolret;
        }

        //To check whether the tenant already exists in the xml
        public bool CheckTenantExist(string TenantName)
        {
            // Returns true when any tenant row in ServerSettings.XML has exactly this name. The
            // comparison is case-sensitive, so "Sales" and "sales" are different tenants. A
            // missing file or table gives false, and any exception is logged and also gives false.
            bool boolret = false;
            try
            {
                string xmlpath = string.Empty;
                DataSet Ds = new DataSet();
                DataTable dt = new DataTable("tblExchServerSettings");
                DataColumn colTenantName = new DataColumn("TenantName");
                dt.Columns.Add(colTenantName);
                DataColumn col = new DataColumn("UserName");
                dt.Columns.Add(col);
                DataColumn col2 = new DataColumn("URL");
                dt.Columns.Add(col2);
                DataColumn col3 = new DataColumn("CredValues");
                dt.Columns.Add(col3);
                DataColumn col5 = new DataColumn("Description");
                dt.Columns.Add(col5);
                if (string.IsNullOrEmpty(xmlpath))
                {
                    xmlpath = Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(xmlpath))
                {
                    Ds.ReadXml(xmlpath);
                    dt = Ds.Tables["tblExchServerSettings"];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow itm in dt.Rows)
                        {

                            if ((itm["TenantName"].ToString() == TenantName))
                            {

                                boolret = true;
                            }

                        }

                    }
                }
            }
            catch (Exception e)
            {

                ActiveErrorLogWriter.WriteToLog(this.ModuleName, "CheckTenantExist", e.Message);
                boolret = false;
            }
            return boolret;
        }



        /// <summary>
        /// Deletes from the XML file every row element whose TenantName child equals the given
        /// name, then saves. The match is exact and case-sensitive, and all duplicates go. A
        /// missing file or any other error is swallowed, leaving the file unchanged.
        /// </summary>
        private void Remove(string Tenantname, string username, string url, string xmlpath)
        {
            try
            {
                if (string.IsNullOrEmpty(xmlpath))
                {
                    xmlpath = Common.ApplicationPath("ServerSettings.XML");
                }
                // ToList is needed because removing elements from the tree while the Descendants
                // query is still being enumerated would break that enumeration. Each x is the
                // TenantName element, so x.Parent is the whole row element that gets removed.
                XDocument xdoc = XDocument.Load(xmlpath);
                xdoc.Descendants("tblExchServerSettings")
                    .Select(node => new
                    {
                        node,
                        attr = node.Element("TenantName")
                    })
                    .Where(a => a.attr != null && a.attr.Value == Tenantname)
                    .Select(a => a.attr)
                    .ToList()
                    .ForEach(x => x.Parent.Remove());
                xdoc.Save(xmlpath);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns true when the system default proxy has an address. If no proxy is configured the
        /// address is null, so reading AbsoluteUri throws and the catch reports false.
        /// </summary>
        private bool getproxy()
        {
            bool result = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != String.Empty)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// The password box is enabled only for the single-factor item. With MFA it is disabled,
        /// but its text is kept.
        /// </summary>
        private void cmdAuthenticationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmdAuthenticationType.SelectedIndex == 0)
            {
                txtPassword.Enabled = true;
            }
            else
            {
                txtPassword.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the help page on registering an application in Azure AD through the system's
        /// default handler for the link.
        /// </summary>
        private void lnklblRedirect_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.help-portal.example/online-help/office-365-suite/scr/references/register-azure-application.htm");
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Container for components that need disposing, such as toolTip1 and ImgConfigsettings. It
        /// is released in Dispose.
        /// </summary>
        private IContainer components = null;
        private Panel pnlmain;
        private Panel pnlAdd;
        private Panel pnlbottom;
        private Button btnfinish;
        private Button btnCancel;
        private Panel pnlcredset;
        internal Label label4;
        /// <summary>
        /// Hidden and read-only, so the connection URL comes only from Load: the add-mode default
        /// or the stored row.
        /// </summary>
        private TextBox txtUrl;
        private TextBox txtPassword;
        private TextBox txtUserName;
        private Label label1;
        private Label lblPassword;
        private Label label3;
        private Panel panel3;
        private PictureBox pictureBox1;
        private Panel panel2;
        private Label label8;
        private GroupBox groupBox1;
        private ToolTip toolTip1;
        private TextBox txtTenantName;
        private Label lbltntname;
        private TextBox txtDescription;
        private Label label9;
        private Label label10;
        internal ImageList ImgConfigsettings;
        private PictureBox pictureBox3;
        private Panel pnlSFA;
        private Label label11;
        /// <summary>
        /// Drop-down list with two fixed items. The code relies on their order: index 0 is
        /// single-factor and index 1 is multi-factor.
        /// </summary>
        private ComboBox cmdAuthenticationType;
        private TextBox txtTenantId;
        private Label lblTenantId;
        private TextBox txtApplicationId;
        private Label lblApplicationId;
        private TextBox txtRedirectUrl;
        private Label lblRedirectUrl;
        private LinkLabel lnklblRedirect;

        /// <summary>
        /// Disposes designer-owned components before the base form releases its controls.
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
        /// Builds and lays out the controls. btnfinish is the AcceptButton, so Enter runs the OK
        /// handler, and btnCancel is the CancelButton. The form is a fixed-size dialog centred on
        /// its parent and hidden from the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmTenant));
            this.pnlmain = new Panel();
            this.pnlbottom = new Panel();
            this.groupBox1 = new GroupBox();
            this.btnfinish = new Button();
            this.btnCancel = new Button();
            this.pnlAdd = new Panel();
            this.pnlcredset = new Panel();
            this.cmdAuthenticationType = new ComboBox();
            this.label11 = new Label();
            this.pnlSFA = new Panel();
            this.txtUserName = new TextBox();
            this.label4 = new Label();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.label1 = new Label();
            this.label10 = new Label();
            this.txtDescription = new TextBox();
            this.label9 = new Label();
            this.txtTenantName = new TextBox();
            this.lbltntname = new Label();
            this.txtUrl = new TextBox();
            this.label3 = new Label();
            this.panel3 = new Panel();
            this.pictureBox1 = new PictureBox();
            this.pictureBox3 = new PictureBox();
            this.panel2 = new Panel();
            this.label8 = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.ImgConfigsettings = new ImageList(this.components);
            this.txtTenantId = new TextBox();
            this.lblTenantId = new Label();
            this.txtApplicationId = new TextBox();
            this.lblApplicationId = new Label();
            this.txtRedirectUrl = new TextBox();
            this.lblRedirectUrl = new Label();
            this.lnklblRedirect = new LinkLabel();
            this.pnlmain.SuspendLayout();
            this.pnlbottom.SuspendLayout();
            this.pnlAdd.SuspendLayout();
            this.pnlcredset.SuspendLayout();
            this.pnlSFA.SuspendLayout();
            this.panel3.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlmain
            // 
            this.pnlmain.Controls.Add(this.pnlbottom);
            this.pnlmain.Controls.Add(this.pnlAdd);
            this.pnlmain.Controls.Add(this.panel3);
            this.pnlmain.Dock = DockStyle.Fill;
            this.pnlmain.Location = new Point(0, 0);
            this.pnlmain.Name = "pnlmain";
            this.pnlmain.Size = new Size(428, 399);
            this.pnlmain.TabIndex = 0;
            // 
            // pnlbottom
            // 
            this.pnlbottom.Controls.Add(this.lnklblRedirect);
            this.pnlbottom.Controls.Add(this.groupBox1);
            this.pnlbottom.Controls.Add(this.btnfinish);
            this.pnlbottom.Controls.Add(this.btnCancel);
            this.pnlbottom.Dock = DockStyle.Bottom;
            this.pnlbottom.Location = new Point(0, 366);
            this.pnlbottom.Name = "pnlbottom";
            this.pnlbottom.Size = new Size(428, 33);
            this.pnlbottom.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new Point(0, -8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(528, 10);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            // 
            // btnfinish
            // 
            this.btnfinish.Location = new Point(258, 6);
            this.btnfinish.Name = "btnfinish";
            this.btnfinish.Size = new Size(75, 23);
            this.btnfinish.TabIndex = 9;
            this.btnfinish.Text = "&OK";
            this.btnfinish.UseVisualStyleBackColor = true;
            this.btnfinish.Click += new EventHandler(this.btnfinish_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(339, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // pnlAdd
            // 
            this.pnlAdd.Controls.Add(this.pnlcredset);
            this.pnlAdd.Location = new Point(0, 64);
            this.pnlAdd.Name = "pnlAdd";
            this.pnlAdd.Size = new Size(428, 307);
            this.pnlAdd.TabIndex = 0;
            // 
            // pnlcredset
            // 
            this.pnlcredset.Controls.Add(this.txtRedirectUrl);
            this.pnlcredset.Controls.Add(this.lblRedirectUrl);
            this.pnlcredset.Controls.Add(this.txtApplicationId);
            this.pnlcredset.Controls.Add(this.lblApplicationId);
            this.pnlcredset.Controls.Add(this.txtTenantId);
            this.pnlcredset.Controls.Add(this.lblTenantId);
            this.pnlcredset.Controls.Add(this.cmdAuthenticationType);
            this.pnlcredset.Controls.Add(this.label11);
            this.pnlcredset.Controls.Add(this.pnlSFA);
            this.pnlcredset.Controls.Add(this.label10);
            this.pnlcredset.Controls.Add(this.txtDescription);
            this.pnlcredset.Controls.Add(this.label9);
            this.pnlcredset.Controls.Add(this.txtTenantName);
            this.pnlcredset.Controls.Add(this.lbltntname);
            this.pnlcredset.Controls.Add(this.txtUrl);
            this.pnlcredset.Controls.Add(this.label3);
            this.pnlcredset.Dock = DockStyle.Fill;
            this.pnlcredset.Location = new Point(0, 0);
            this.pnlcredset.Name = "pnlcredset";
            this.pnlcredset.Size = new Size(428, 307);
            this.pnlcredset.TabIndex = 0;
            // 
            // cmdAuthenticationType
            // 
            this.cmdAuthenticationType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmdAuthenticationType.FormattingEnabled = true;
            this.cmdAuthenticationType.Items.AddRange(new object[] {
            "Use Single Factor Authentication",
            "Use Multi Factor Authentication"});
            this.cmdAuthenticationType.Location = new Point(95, 198);
            this.cmdAuthenticationType.Name = "cmdAuthenticationType";
            this.cmdAuthenticationType.Size = new Size(319, 21);
            this.cmdAuthenticationType.TabIndex = 5;
            this.cmdAuthenticationType.SelectedIndexChanged += new EventHandler(this.cmdAuthenticationType_SelectedIndexChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(14, 201);
            this.label11.Name = "label11";
            this.label11.Size = new Size(78, 13);
            this.label11.TabIndex = 218;
            this.label11.Text = "Authentication:";
            // 
            // pnlSFA
            // 
            this.pnlSFA.Controls.Add(this.txtUserName);
            this.pnlSFA.Controls.Add(this.label4);
            this.pnlSFA.Controls.Add(this.lblPassword);
            this.pnlSFA.Controls.Add(this.txtPassword);
            this.pnlSFA.Controls.Add(this.label1);
            this.pnlSFA.Location = new Point(6, 221);
            this.pnlSFA.Name = "pnlSFA";
            this.pnlSFA.Size = new Size(422, 76);
            this.pnlSFA.TabIndex = 3;
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new Point(89, 4);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new Size(319, 20);
            this.txtUserName.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.FlatStyle = FlatStyle.System;
            this.label4.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = Color.Black;
            this.label4.Location = new Point(89, 29);
            this.label4.Name = "label4";
            this.label4.Size = new Size(209, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "e.g., Username@domain.onmicrosoft.com";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(8, 55);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(56, 13);
            this.lblPassword.TabIndex = 207;
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(89, 52);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '●';
            this.txtPassword.Size = new Size(319, 20);
            this.txtPassword.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(8, 7);
            this.label1.Name = "label1";
            this.label1.Size = new Size(63, 13);
            this.label1.TabIndex = 206;
            this.label1.Text = "User Name:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(99, 38);
            this.label10.Name = "label10";
            this.label10.Size = new Size(296, 26);
            this.label10.TabIndex = 215;
            this.label10.Text = "* Enter any unique name for your tenant. Entered name need \r\nnot be your exact tenant name.";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new Point(95, 162);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new Size(319, 20);
            this.txtDescription.TabIndex = 4;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(14, 165);
            this.label9.Name = "label9";
            this.label9.Size = new Size(63, 13);
            this.label9.TabIndex = 214;
            this.label9.Text = "Description:";
            // 
            // txtTenantName
            // 
            this.txtTenantName.Location = new Point(95, 15);
            this.txtTenantName.Name = "txtTenantName";
            this.txtTenantName.Size = new Size(319, 20);
            this.txtTenantName.TabIndex = 0;
            // 
            // lbltntname
            // 
            this.lbltntname.AutoSize = true;
            this.lbltntname.Location = new Point(14, 17);
            this.lbltntname.Name = "lbltntname";
            this.lbltntname.Size = new Size(75, 13);
            this.lbltntname.TabIndex = 213;
            this.lbltntname.Text = "Tenant Name:";
            // 
            // txtUrl
            // 
            this.txtUrl.Location = new Point(95, 280);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.ReadOnly = true;
            this.txtUrl.Size = new Size(319, 20);
            this.txtUrl.TabIndex = 211;
            this.txtUrl.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(6, 283);
            this.label3.Name = "label3";
            this.label3.Size = new Size(89, 13);
            this.label3.TabIndex = 208;
            this.label3.Text = "Connection URL:";
            this.label3.Visible = false;
            // 
            // panel3
            // 
            this.panel3.BackgroundImage = ((Image)(resources.GetObject("panel3.BackgroundImage")));
            this.panel3.Controls.Add(this.pictureBox1);
            this.panel3.Controls.Add(this.pictureBox3);
            this.panel3.Controls.Add(this.panel2);
            this.panel3.Location = new Point(3, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(525, 61);
            this.panel3.TabIndex = 214;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.Transparent;
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(52, 50);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = Color.Transparent;
            this.pictureBox3.Image = ((Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new Point(0, 3);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(52, 50);
            this.pictureBox3.TabIndex = 215;
            this.pictureBox3.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.Transparent;
            this.panel2.Controls.Add(this.label8);
            this.panel2.Location = new Point(56, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(469, 50);
            this.panel2.TabIndex = 1;
            // 
            // label8
            // 
            this.label8.Location = new Point(5, 3);
            this.label8.Name = "label8";
            this.label8.Size = new Size(350, 39);
            this.label8.TabIndex = 0;
            // 
            // ImgConfigsettings
            // 
            this.ImgConfigsettings.ImageStream = ((ImageListStreamer)(resources.GetObject("ImgConfigsettings.ImageStream")));
            this.ImgConfigsettings.TransparentColor = Color.Transparent;
            this.ImgConfigsettings.Images.SetKeyName(0, "enumeration");
            this.ImgConfigsettings.Images.SetKeyName(1, "sqlnode");
            this.ImgConfigsettings.Images.SetKeyName(2, "domainnode1");
            // 
            // txtTenantId
            // 
            this.txtTenantId.Location = new Point(95, 69);
            this.txtTenantId.Name = "txtTenantId";
            this.txtTenantId.Size = new Size(319, 20);
            this.txtTenantId.TabIndex = 1;
            // 
            // lblTenantId
            // 
            this.lblTenantId.AutoSize = true;
            this.lblTenantId.Location = new Point(14, 71);
            this.lblTenantId.Name = "lblTenantId";
            this.lblTenantId.Size = new Size(56, 13);
            this.lblTenantId.TabIndex = 220;
            this.lblTenantId.Text = "Tenant Id:";
            // 
            // txtApplicationId
            // 
            this.txtApplicationId.Location = new Point(95, 103);
            this.txtApplicationId.Name = "txtApplicationId";
            this.txtApplicationId.Size = new Size(319, 20);
            this.txtApplicationId.TabIndex = 2;
            // 
            // lblApplicationId
            // 
            this.lblApplicationId.AutoSize = true;
            this.lblApplicationId.Location = new Point(14, 105);
            this.lblApplicationId.Name = "lblApplicationId";
            this.lblApplicationId.Size = new Size(74, 13);
            this.lblApplicationId.TabIndex = 222;
            this.lblApplicationId.Text = "Application Id:";
            // 
            // txtRedirectUrl
            // 
            this.txtRedirectUrl.Location = new Point(95, 133);
            this.txtRedirectUrl.Name = "txtRedirectUrl";
            this.txtRedirectUrl.Size = new Size(319, 20);
            this.txtRedirectUrl.TabIndex = 3;
            // 
            // lblRedirectUrl
            // 
            this.lblRedirectUrl.AutoSize = true;
            this.lblRedirectUrl.Location = new Point(14, 135);
            this.lblRedirectUrl.Name = "lblRedirectUrl";
            this.lblRedirectUrl.Size = new Size(66, 13);
            this.lblRedirectUrl.TabIndex = 224;
            this.lblRedirectUrl.Text = "Redirect Url:";
            // 
            // lnklblRedirect
            // 
            this.lnklblRedirect.AutoSize = true;
            this.lnklblRedirect.Location = new Point(14, 11);
            this.lnklblRedirect.Name = "lnklblRedirect";
            this.lnklblRedirect.Size = new Size(213, 13);
            this.lnklblRedirect.TabIndex = 8;
            this.lnklblRedirect.TabStop = true;
            this.lnklblRedirect.Text = "How to register an Application in Azure AD?";
            this.lnklblRedirect.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnklblRedirect_LinkClicked);
            // 
            // frmTenant
            // 
            this.AcceptButton = this.btnfinish;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(428, 399);
            this.Controls.Add(this.pnlmain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTenant";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "frmTnt";
            this.Load += new EventHandler(this.frmTnt_Load);
            this.pnlmain.ResumeLayout(false);
            this.pnlbottom.ResumeLayout(false);
            this.pnlbottom.PerformLayout();
            this.pnlAdd.ResumeLayout(false);
            this.pnlcredset.ResumeLayout(false);
            this.pnlcredset.PerformLayout();
            this.pnlSFA.ResumeLayout(false);
            this.pnlSFA.PerformLayout();
            this.panel3.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
