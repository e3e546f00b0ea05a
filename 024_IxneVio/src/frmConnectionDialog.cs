/*
 * Collects an Exchange Online user name and password, checks them by opening a remote PowerShell
 * runspace, and on success stores a profile and publishes the credentials to Valuestore. Load sets
 * the dialog up for editing (Mode 1, with the stored password filled in) or for adding. OK checks
 * the name's format, then starts a worker thread running ValidateCredentials. Every UI change from
 * that thread goes through Invoke. Status lines build up in the shared Richtxt through
 * ConnectionStatustxt. On success the worker saves the profile and its description XML, writes the
 * server settings XML in add mode, and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Threading;
using Pelvera.Office.Application.WindowsManagement;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using MailSuite.Support;
using Logging = Pelvera.Office.Application.Logging;


namespace IxneVio
{
    public partial class FrmConnectionDialog : Form
    {
        /// <summary>
        /// 1 opens the dialog in edit mode for ExistUserName; any other value, including the
        /// default 0, means add mode, and only 0 makes a successful connection append the user to
        /// the server settings XML.
        /// </summary>
        public short Mode = 0;

        /// <summary>
        /// Set in Load and used both as the window title and as the caption of every message box.
        /// </summary>
        private string MsgbxCaption;
        public string ExistUserName;
        /// <summary>
        /// Status log text: reset at the start of each validation attempt and grown by
        /// ConnectionStatustxt, which rewrites the whole rich text box from it each time.
        /// </summary>
        private String Richtxt;

        /// <summary>
        /// After a successful connection, holds one entry mapping the trimmed user name to the
        /// trimmed password; the same instance is published to Valuestore.diccredvalues.
        /// </summary>
        public Dictionary<string, string> dicNewCredValues;
        string Error;
        public DataGridView dgConnections;

        /// <summary>
        /// Result of the latest connection attempt; it is written on the worker thread.
        /// </summary>
        public bool ConnectVal = false;


        public FrmConnectionDialog()
        {
            InitializeComponent();
        }
        private string ModuleName = "FrmConnectionDialog";
        /// <summary>
        /// In edit mode with a non-empty name, the name box is filled and locked, and the password
        /// comes from the stored profile when one exists; a missing profile is only logged. Add
        /// mode unlocks the name box and shows pictureBox1 instead of pictureBox2. The three status
        /// icons start hidden because the designer places them all at the same spot, so only one
        /// should show at a time.
        /// </summary>
        private void FrmConnectionDialog_Load(object sender, EventArgs e)
        {
            if (Mode == 1)
            {
                MsgbxCaption = "Edit Exchange User Name";
                this.Text = MsgbxCaption;
                pictureBox1.Visible = false;
                pictureBox2.Visible = true;
                if (!String.IsNullOrEmpty(ExistUserName))
                {
                    System.Net.NetworkCredential netcred;

                    txtUserName.Text = ExistUserName;
                    txtUserName.Enabled = false;

                    // GetNetworkCredentials is only called after IsProfileExist confirms a
                    // profile, and its result is cast to NetworkCredential to read the password.
                    if (ProfileManagerBase.IsProfileExist(ExistUserName))
                    {
                        netcred = (System.Net.NetworkCredential)ProfileManagerBase.GetNetworkCredentials(ExistUserName);
                        txtEPwd.Text = netcred.Password;
                        netcred = null;
                    }
                    else
                    {
                        Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FrmConnectionDialog_Load", "Stored profile for the username");
                    }


                }
            }
            else
            {
                MsgbxCaption = "Add New Exchange User Name";
                this.Text = MsgbxCaption;
                txtUserName.Enabled = true;
                pictureBox1.Visible = true;
                pictureBox2.Visible = false;
            }
            Progressdir.Visible = false;
            Faileddir.Visible = false;
            Successdir.Visible = false;

        }
        private void btnFinish_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(txtUserName.Text))
            {
                MessageBox.Show("User Name cannot be empty.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!txtUserName.Text.Contains("."))
            {
                MessageBox.Show("Enter User Name in Username@domain.onmicrosoft.com format.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string[] Username = txtUserName.Text.Trim().Split('.');
            bool Isempty = false;
            foreach (string s in Username)
            {
                if (String.IsNullOrEmpty(s))
                {
                    Isempty = true;
                    break;
                }
            }
            if (Isempty)
            {
                MessageBox.Show("Enter User Name in Username@domain.onmicrosoft.com format.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (String.IsNullOrEmpty(txtEPwd.Text))
            {
                MessageBox.Show("Password cannot be empty.", MsgbxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The connection runs off the UI thread so the dialog keeps painting while the
            // runspace opens; as a foreground thread it keeps the process alive until it ends,
            // even if the form is closed first.
            Thread cred_val = new Thread(ValidateCredentials)
            {
                IsBackground = false
            };
            cred_val.Start();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you want to close the connection dialog?", MsgbxCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Close();
            }
        }
        /// <summary>
        /// Clears the box, appends Txt to Richtxt, then writes the whole log back and scrolls to
        /// the caret. Each UI step is marshalled through Invoke when called from the worker thread,
        /// so the method can be called from either thread.
        /// </summary>
        private void ConnectionStatustxt(string Txt)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {

                    ExServerrichtxt.Text = string.Empty;
                }));
            }
            else
            {
                ExServerrichtxt.Text = string.Empty;
            }

            // The first message of an attempt has no separator; later ones are put after a blank
            // line (two newlines). For example, "Connecting to 'x'..." followed by "Creating
            // runspace in 'x'..." shows two lines with an empty line between them.
            if (string.IsNullOrEmpty(Richtxt))
            {
                Richtxt += Txt;
            }
            else
            {
                Richtxt = Richtxt + Environment.NewLine + Environment.NewLine + Txt;
            }
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    ExServerrichtxt.Text = Richtxt;
                    ExServerrichtxt.ScrollToCaret();
                }));
            }
            else
            {
                ExServerrichtxt.Text = Richtxt;
                ExServerrichtxt.ScrollToCaret();
            }
        }

        /// <summary>
        /// Loads ProfileDescription.XML from the application path if it exists and reuses its
        /// tblProfileDescription table, or adds a new two-column table. It then clears every
        /// existing row and adds one, so the file afterwards holds only the latest user and
        /// description. Any exception is logged and swallowed, so the caller goes on either way.
        /// </summary>
        private void WriteProfileDescriptionToXml(string UserName, string Description)
        {
            string ProfileDescriptionXmlpath = string.Empty;
            try
            {
                DataSet Dset = new DataSet();
                DataTable Dtable = new DataTable("tblProfileDescription");

                DataColumn Dcolumn = new DataColumn("Profile Name");
                Dtable.Columns.Add(Dcolumn);

                Dcolumn = new DataColumn("Description");
                Dtable.Columns.Add(Dcolumn);

                // The local path starts empty, so it is always taken from Common.ApplicationPath.
                if (string.IsNullOrEmpty(ProfileDescriptionXmlpath))
                {
                    ProfileDescriptionXmlpath = Common.ApplicationPath("ProfileDescription.XML");
                }
                if (File.Exists(ProfileDescriptionXmlpath))
                {
                    Dset.ReadXml(ProfileDescriptionXmlpath);
                    if (Dset.Tables.Contains("tblProfileDescription"))
                    {
                        Dtable = Dset.Tables["tblProfileDescription"];
                    }
                    else
                    {
                        Dset.Tables.Add(Dtable);
                    }
                }
                else
                {
                    Dset.Tables.Add(Dtable);
                }

                // Clearing the rows makes the write a replacement, not an append.
                if (Dtable != null)
                {
                    if (Dtable.Rows.Count > 0)
                    {
                        Dtable.Rows.Clear();
                    }
                }

                DataRow Drow = Dtable.NewRow();
                Drow["Profile Name"] = UserName;
                Drow["Description"] = Description;

                Dtable.Rows.Add(Drow);
                Drow = null;
                Dset.AcceptChanges();
                Dset.WriteXml(ProfileDescriptionXmlpath);
            }
            catch (Exception ex)
            {
                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteProfileDescriptionToXml", ex.Message);
            }
        }

        /// <summary>
        /// Same load-or-create pattern as the description writer, for tblExchServerSettings with a
        /// single CredValues column. An empty XmlPath falls back to ServerSettings.XML in the
        /// application path. Existing rows are kept and a new one is appended without looking for a
        /// match, so adding the same user twice gives two rows. Exceptions are logged and
        /// swallowed.
        /// </summary>
        public void WriteExchangeServerSettingsToXml(string XmlPath, string UserName)
        {
            try
            {
                DataSet Dset = new DataSet();
                DataTable Dtable = new DataTable("tblExchServerSettings");//For Exchange Server settings

                DataColumn Dcolumn = new DataColumn("CredValues");
                Dtable.Columns.Add(Dcolumn);

                if (string.IsNullOrEmpty(XmlPath))
                {
                    XmlPath = Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(XmlPath))
                {
                    Dset.ReadXml(XmlPath);
                    if (Dset.Tables.Contains("tblExchServerSettings"))
                    {
                        Dtable = Dset.Tables["tblExchServerSettings"];
                    }
                    else
                    {
                        Dset.Tables.Add(Dtable);
                    }
                }
                else
                {
                    Dset.Tables.Add(Dtable);
                }

                DataRow Dr = Dtable.NewRow();
                Dr["CredValues"] = UserName;

                Dtable.Rows.Add(Dr);
                Dr = null;
                Dset.AcceptChanges();
                Dset.WriteXml(XmlPath);
            }
            catch (Exception ex)
            {
                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteExchangeServerSettingToXml", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the worker thread started by btnFinish_Click. Order: reset the log, show the
        /// progress icon, connect, and then either record success or show the failed icon. On
        /// success it swaps the icon, replaces any stored generic credential, adds the profile,
        /// writes the description, publishes the credentials to Valuestore, writes server settings
        /// in add mode, and closes the form. On failure the form stays open for another try, and
        /// the reason has already been written to the log by ConnectToPowerShell. Unexpected
        /// exceptions are only logged.
        /// </summary>
        private void ValidateCredentials()
        {
            try
            {
                Richtxt = string.Empty;
                string uname = txtUserName.Text.Trim();
                Cursor.Current = Cursors.WaitCursor;
                // Passed by ref; ConnectToPowerShell treats an empty value as success, so it must
                // start empty on each attempt.
                string Error = string.Empty;
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)(() =>
                    {
                        ExServerrichtxt.Clear();

                        Progressdir.Visible = true;
                        Successdir.Visible = false;
                        Faileddir.Visible = false;
                    }));
                }
                else
                {
                    ExServerrichtxt.Clear();

                    Progressdir.Visible = true;
                    Successdir.Visible = false;
                    Faileddir.Visible = false;
                }

                ConnectionStatustxt("Connecting to '" + uname + "'...");
                // The endpoint is fixed inside ConnectToPowerShell, so the empty server name has
                // no effect there; the trimmed password used here is the same value stored
                // afterwards.
                ConnectVal = ConnectToPowerShell("", txtUserName.Text.Trim(), txtEPwd.Text.Trim(), ref Error);
                if (ConnectVal)
                {
                    ConnectionStatustxt("Successfully connected to '" + uname + "'...");
                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)(() =>
                        {
                            Progressdir.Visible = false;
                            Successdir.Visible = true;
                        }));
                    }
                    else
                    {
                        Progressdir.Visible = false;
                        Successdir.Visible = true;
                    }

                    if (!String.IsNullOrEmpty(txtUserName.Text.Trim()) && !String.IsNullOrEmpty(txtEPwd.Text.Trim()))
                    {
                        // Any generic stored credential under this name is deleted before
                        // ProfileManagerBase.AddProfile is called with the new password.
                        if (StoredCredential.Exists(txtUserName.Text.Trim(), StoredCredentialType.Generic))
                        {
                            StoredCredential.Delete(txtUserName.Text.Trim(), StoredCredentialType.Generic);

                        }

                        // Only a successful AddProfile writes the description; a failure is
                        // logged, but the flow still publishes to Valuestore and closes the form.
                        if (ProfileManagerBase.AddProfile(txtUserName.Text.Trim(), txtEPwd.Text.Trim()))
                        {
                            WriteProfileDescriptionToXml(txtUserName.Text.Trim(), "");
                        }
                        else
                        {
                            Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentials", "Unable to add new profile.");
                        }
                    }


                    dicNewCredValues = new Dictionary<string, string>() { { txtUserName.Text.Trim(), txtEPwd.Text.Trim() } };

                    Valuestore.diccredvalues = dicNewCredValues;
                    Valuestore.UserName = txtUserName.Text.Trim();
                    Valuestore.Password = txtEPwd.Text.Trim();

                    Cursor.Current = Cursors.Default;

                    // Edit mode leaves the server settings file unchanged; only add mode appends a
                    // row for this user.
                    if (Mode == 0)
                    {
                        WriteExchangeServerSettingsToXml("", txtUserName.Text.Trim());
                    }

                    // Close must run on the UI thread that owns the form, hence the Invoke from
                    // the worker.
                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)(() =>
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
                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)(() =>
                        {
                            Progressdir.Visible = false;
                            Faileddir.Visible = true;
                        }));
                    }
                    else
                    {
                        Progressdir.Visible = false;
                        Faileddir.Visible = true;
                    }
                    Cursor.Current = Cursors.Default;
                }



            }
            catch (Exception ex)
            {
                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentials", ex.Message);
            }
        }

        private bool ConnectToExchangeWebService(string ServerName, string UserName, string Password, ref string Error)
        {
            bool Connected = false;

            ConnectionStatustxt("Checking impersonation to'" + UserName + "'...");
            ConnectionStatustxt("Impersonation success ...");
            ConnectionStatustxt("Successfully connected to '" + ServerName + "'...");

            return Connected;
        }

        /// <summary>
        /// Builds a PSCredential from the password through a SecureString and a WSMan connection to
        /// the Exchange Online remote PowerShell endpoint with Basic authentication, then opens a
        /// runspace. No command is run: success means only that Open threw nothing, since Connected
        /// is set only when Error is still empty. Every failure path writes a message into Error,
        /// adds it to the status log and writes it to the error log. The runspace is closed in the
        /// finally block whatever the result.
        /// </summary>
        private bool ConnectToPowerShell(string ServerName, string UserName, string Password, ref string Error)
        {
            bool Connected = false;
            try
            {
                SecureString securestr = new SecureString();

                foreach (char c in Password)
                {
                    securestr.AppendChar(c);
                }
                PSCredential cred = new PSCredential(UserName, securestr);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic
                };


                // Uses the Internet Explorer proxy settings only when getproxy finds a system
                // default proxy with an address.
                if (getproxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }

                // Lets the connection follow up to four server redirections.
                connectionInfo.MaximumConnectionRedirectionCount = 4;

                ConnectionStatustxt("Creating runspace in '" + UserName + "'...");

                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell PSPackage = null;
                try
                {
                    ConnectionStatustxt("Opening runspace '" + UserName + "'...");

                    runspace.Open();
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException pe)
                {
                    // Uses the transport message without its last two characters. If that throws,
                    // for example when the message is null or shorter than two characters,
                    // pe.Message is used instead.
                    try
                    {
                        Error = pe.TransportMessage.Substring(0, (pe.TransportMessage.Length) - 2);
                    }
                    catch (Exception)
                    {
                        Error = pe.Message;
                    }
                    // Every case starts with "Unable to connect to 'user'" and a newline, then the
                    // detail. Code 5 adds a privileges hint, the three grouped codes add a user
                    // name and password hint, and any other code gets no hint.
                    switch (pe.ErrorCode)
                    {
                        case 5:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + Error + Environment.NewLine + "Ensure the given user has sufficient privileges to collect data from target Exchange Server.";
                            break;

                        case -2144108175:
                        case 1326:
                        case -2144108477:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + Error + Environment.NewLine + "Ensure the given user name and password is valid.";
                            break;

                        default:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + Error;
                            break;
                    }
                    ConnectionStatustxt(Error);
                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
                }
                catch (Exception ep)
                {
                    Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + ep.Message;
                    ConnectionStatustxt(Error);
                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
                }
                try
                {
                    // Error is still empty only when runspace.Open succeeded, which makes this the
                    // single point where success is decided.
                    if (String.IsNullOrEmpty(Error))
                    {
                        Connected = true;
                    }
                }
                catch (System.Management.Automation.RemoteException re)
                {
                    Error = "Unable to access to Exchange Server" + Environment.NewLine + Environment.NewLine + re.ErrorRecord.CategoryInfo.Category.ToString() + Environment.NewLine + "Ensure the entered user has sufficient privileges to generate Exchange Server report.";
                    ConnectionStatustxt(Error);
                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
                }
                catch (Exception e)
                {
                    Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + e.Message;
                    ConnectionStatustxt(Error);
                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
                }
                finally
                {
                    try
                    {
                        // The runspace is local to this call, so it is always closed and
                        // disposed. Any exception during cleanup is swallowed so it cannot change
                        // the result.
                        if (runspace != null)
                        {
                            runspace.Close();
                            runspace.Dispose();
                        }
                        PSPackage.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }


            }
            catch (Exception et)
            {
                Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + et.Message;
                ConnectionStatustxt(Error);
                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
            }

            return Connected;
        }
        /// <summary>
        /// Returns true when the system default proxy's address gives a non-empty absolute URI. Any
        /// exception, such as a null Address, is caught and gives false, so the connection then
        /// goes without proxy settings.
        /// </summary>
        static bool getproxy()
        {
            bool _status = false;

            try
            {
                if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    _status = true;
                }
            }
            catch (Exception)
            {
                _status = false;
            }
            return _status;


        }
    }
}
