namespace MigratePermission
{
    using MailboxPermission;
    using System;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Management.Automation;
    using System.Management.Automation.Remoting;
    using System.Management.Automation.Runspaces;
    using System.Net;
    using System.Security;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Exchange.WebServices.Data;
    using MailSuite.Support;
    using Pelvera.Office.Application.Logging;
    using Pelvera.Office.Application.WindowsManagement;
    using ZalvaVik;
    using Pelvera.Office.Application;
    using SPOnlineReporter;

    public partial class PgExchangeServer : System.Windows.Controls.Page
    {
        /// <summary>
        /// Module tag written into every error log entry from this page, paired with the method
        /// name.
        /// </summary>
        private const string MODULE_NAME = "MigratePermissions";

        private string strProfileName = string.Empty;
        private string strProfileDescription = string.Empty;
        private string strExchVersion = string.Empty;

        /// <summary>
        /// Service account type, handed unchanged down the connection chain to
        /// `Connect2ExchServer`.
        /// </summary>
        private short SvcAcctype = 0;

        public PgExchangeServer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Snapshot of the four input controls taken at button click. `ValidateControls` tests all
        /// four for emptiness, and `ExchangeValidateControl` uses only the server name snapshot;
        /// the later checks read the controls directly.
        /// </summary>
        public string GetExchangeVersion = string.Empty;
        public string GetExchangeServerName = string.Empty;
        public string GetExchangeUserName = string.Empty;
        public string GetExchangePassword = string.Empty;

        /// <summary>
        /// Filled by `InitServerConnInfoStructExchange` with the first label of the server name.
        /// `ExchUserName` and `ExchPassword` are the trimmed values later used to add the profile.
        /// </summary>
        public string ExchServerName
        {
            get;
            set;
        }
        public string ExchUserName
        {
            get;
            set;
        }
        public string ExchPassword
        {
            get;
            set;
        }
        public string Exchversion
        {
            get;
            set;
        }

        /// <summary>
        /// Only the exact lowercase string "true" shows the image; "True", null or any other text
        /// collapses it.
        /// </summary>
        public void ExchangeUpdateFailed(string value)
        {
            if (value == "true")
                imgFailed.Visibility = System.Windows.Visibility.Visible;
            else
                imgFailed.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Same rule as `ExchangeUpdateFailed`, applied to the success image.
        /// </summary>
        public void ExchangeUpdateSuccess(string value)
        {
            if (value == "true")
                imgSuccess.Visibility = System.Windows.Visibility.Visible;
            else
                imgSuccess.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Same rule, applied to the processing image.
        /// </summary>
        public void ExchangeUpdateProcessing(string value)
        {
            if (value == "true")
                imgProcessing.Visibility = System.Windows.Visibility.Visible;
            else
                imgProcessing.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Connection details shared across the page's methods. `InitServerConnInfoStructExchange`
        /// fills `ExchVersion` and the E-prefixed fields, and the connect methods set
        /// `ConnectStatus`.
        /// </summary>
        public struct EXCHSERVERINFO
        {
            public string ServerName;
            public string PortNo;
            public string UserName;
            public string Password;
            public string ExchVersion;
            public string OSVersion;
            public string ProfileName;
            public string ExchUserName;
            public string ExchPassword;
            public bool ConnectStatus;
            public string EServerName;
            public string EDomainName;
            public string EUserName;
            public string EPassword;
            public string EFQDN;
            public string EUserDomainName;
        }

        /// <summary>
        /// `EXCHSERVERINFO` is a struct held in a field, so methods write into this page's own copy
        /// directly, and every reader sees the latest values.
        /// </summary>
        public EXCHSERVERINFO serverInfo;



        /// <summary>
        /// Entry point of the connect flow. It resets the status display, snapshots the inputs,
        /// runs the two validation stages in order, and starts the credential check only when both
        /// pass.
        /// </summary>
        private void btnExchConnect_Click(object sender, RoutedEventArgs e)
        {
            //Exchange
            imgSuccess.Visibility = System.Windows.Visibility.Collapsed; 
            // Shows only the processing image and marks the label as not connected before any
            // check runs, so the result of an earlier attempt is cleared.
            imgProcessing.Visibility = System.Windows.Visibility.Visible;
            imgFailed.Visibility = System.Windows.Visibility.Collapsed;
            lblConnectStatus.Content = "Not Connected";
            lblConnectStatus.Foreground = System.Windows.Media.Brushes.Red;
            // The version is compared later as exact combobox text, such as "Exchange 2010", so
            // the text here decides which connection method is used.
            GetExchangeVersion = cmbExchVersion.Text;
            GetExchangeServerName = txtExchServerName.Text;
            GetExchangeUserName = cmbUserName.Text;
            GetExchangePassword = pwdPassword.Password;

            // The empty-field checks come first and stop at the first empty input. The format
            // checks in `ExchangeValidateControl` run only after all four inputs are non-empty.
            if (ValidateControls(GetExchangeVersion, GetExchangeServerName, GetExchangeUserName, GetExchangePassword))
            {
                imgSuccess.Visibility = System.Windows.Visibility.Collapsed;
                imgProcessing.Visibility = System.Windows.Visibility.Visible;
                imgFailed.Visibility = System.Windows.Visibility.Collapsed;
                if (ExchangeValidateControl())
                {
                    ValidateCredentialsExchange();
                }
            }
        }

        /// <summary>
        /// Validates the server name, user name and password formats in that order. Each stage runs
        /// only if the earlier ones passed, so at most one message box appears. Control reads go
        /// through `Dispatcher.Invoke`. Whatever the outcome, it fills `serverInfo` before
        /// returning the result.
        /// </summary>
        public bool ExchangeValidateControl()
        {
            bool blnValidate = true;

            // Uses the click snapshot for the empty test, while the FQDN test below reads the text
            // box again and trims it.
            if (string.IsNullOrEmpty(GetExchangeServerName))
            {
                MessageBox.Show("Enter Server Name in FQDN format." + Environment.NewLine +
                                "e.g., RD97.EXAMPLE.COM", "New Exchange Server", MessageBoxButton.OK, MessageBoxImage.Information);
                txtExchServerName.Focus();
                blnValidate = false;
            }
            else
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    // The trimmed name is split on dots, and at least three labels are needed.
                    // Example: "rd97.example.com" gives 3 parts (idx 2) and passes; "rd97.example"
                    // gives idx 1 and fails; "rd97..com" and "a.b.c." pass the count but fail on
                    // an empty part.
                    string[] fqdn = txtExchServerName.Text.Trim().Split(new Char[] { '.' });

                    int idx = fqdn.Length - 1;

                    bool blnCheckFQDN = true;

                    // A whitespace-only name trims to "", which splits into a single empty part
                    // with idx 0 and falls to the failure branch.
                    if (idx >= 2)
                    {
                        foreach (string sname in fqdn)
                        {
                            if (string.IsNullOrEmpty(sname))
                            {
                                blnCheckFQDN = false;
                                break;
                            }
                        }

                    }
                    else
                        blnCheckFQDN = false;

                    if (!blnCheckFQDN)
                    {
                        MessageBox.Show("Enter Server Name in FQDN format." + Environment.NewLine +
                                        "e.g., RD97.EXAMPLE.COM", "New Exchange Server", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtExchServerName.Focus();
                        blnValidate = false;
                    }
                }));
            }

            // User name stage: the name must be non-empty after trimming and contain a backslash.
            if (blnValidate)
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    if (string.IsNullOrEmpty(cmbUserName.Text.Trim()))
                    {
                        MessageBox.Show("Enter user name in Domain Name\\User Name format.", "New Exchange Server", MessageBoxButton.OK, MessageBoxImage.Information);
                        cmbUserName.Focus();
                        blnValidate = false;
                        // Returning from the delegate ends only this dispatcher call.
                        // `blnValidate` is already false, so the password stage below is skipped.
                        return;
                    }
                    else if (!cmbUserName.Text.Trim().Contains(@"\"))
                    {
                        MessageBox.Show("Enter user name in Domain Name\\User Name format.", "New Exchange Server", MessageBoxButton.OK, MessageBoxImage.Information);
                        cmbUserName.Focus();
                        blnValidate = false;
                        return;
                    }
                    strDomainName = cmbUserName.Text.Trim();

                    // Every backslash-separated part must be non-empty. Example: "CORP\admin"
                    // passes; "CORP\" and "\admin" each yield an empty part and fail; "A\B\C"
                    // passes because all three parts are non-empty.
                    string[] domain_name = cmbUserName.Text.Trim().Split(new Char[] { '\\' });
                    bool blnCheckUserName = true;

                    foreach (string domain in domain_name)
                    {
                        if (string.IsNullOrEmpty(domain))
                        {
                            blnCheckUserName = false;
                            break;
                        }
                    }

                    if (!blnCheckUserName)
                    {
                        MessageBox.Show("Enter user name in Domain Name\\User Name format.", "New Exchange Server", MessageBoxButton.OK, MessageBoxImage.Information);
                        cmbUserName.Focus();
                        blnValidate = false;
                    }
                }));
            }
            if (blnValidate)
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    // The password is trimmed before testing, so a password of only spaces is
                    // refused here even though `ValidateControls` accepted it.
                    if (string.IsNullOrEmpty(pwdPassword.Password.Trim()))
                    {
                        MessageBox.Show("Password cannot be empty.", "New Exchange Server", MessageBoxButton.OK, MessageBoxImage.Information);
                        pwdPassword.Focus();
                        blnValidate = false;
                    }
                }));
            }
            // Runs even when validation failed, so `serverInfo` and the `Exch*` properties always
            // reflect the current control text.
            InitServerConnInfoStructExchange();                        

            return blnValidate;
        }

        /// <summary>
        /// Copies the trimmed control values into `serverInfo` and the public properties on the
        /// dispatcher thread. The connection path reads from these copies, not from the controls.
        /// </summary>
        public void InitServerConnInfoStructExchange()
        {
            
            this.Dispatcher.Invoke(new Action(delegate
            {
                // `Split` always returns at least one element, so `fqdn[0]` exists even for empty
                // text. For "rd97.example.com" it is "rd97".
                string[] fqdn = txtExchServerName.Text.Trim().Split(new Char[] { '.' });
                serverInfo.EServerName = fqdn[0];
                serverInfo.ExchVersion = cmbExchVersion.Text;
                serverInfo.EDomainName = cmbUserName.Text.Trim();
                serverInfo.EUserName = cmbUserName.Text.Trim();
                // Leading and trailing spaces are removed, so the password sent to the server may
                // differ from what was typed.
                serverInfo.EPassword = pwdPassword.Password.Trim();
                serverInfo.EFQDN = txtExchServerName.Text.Trim();
                serverInfo.EUserDomainName = cmbUserName.Text.Trim();

                ExchServerName = fqdn[0];
                ExchUserName = cmbUserName.Text.Trim();
                ExchPassword = pwdPassword.Password.Trim();
                Exchversion = cmbExchVersion.Text;


            }));
        }

        /// <summary>
        /// Working copies used to build the argument list for `ExchangeConnectionProgress`.
        /// `ValidateCredentialsExchange` refreshes some of them from `serverInfo` before each
        /// attempt.
        /// </summary>
        private string strDomainName = string.Empty, strEServerName = string.Empty, strEVersion = string.Empty, strEUserName = string.Empty,
            strEPassword = string.Empty, strEDomainName = string.Empty, strEFQDN = string.Empty, strReportingDomainName = string.Empty,
            szSvcAccUserName = string.Empty, szSvcAccPassword = string.Empty;


        /// <summary>
        /// Clears `ConnectStatus`, so a failed attempt cannot leave an earlier success in place. It
        /// then copies the inputs and starts the connection.
        /// </summary>
        public void ValidateCredentialsExchange()
        {
            serverInfo.ConnectStatus = false;

            strEVersion = serverInfo.ExchVersion;

            // The server argument is the full FQDN, not the first label kept in `EServerName`, so
            // every connection method addresses the server by its full name.
            strEServerName = serverInfo.EFQDN;

            strEUserName = serverInfo.EUserName;

            strEPassword = serverInfo.EPassword;

            strEFQDN = serverInfo.EFQDN;
            // Arguments are positional: `strReportingDomainName` fills the `SvcAcc` parameter,
            // `szSvcAccUserName` fills `SvcAccUserNameFormat`, and `szSvcAccPassword` fills
            // `SvcAccPassword`.
            ExchangeConnectionProgress(strEServerName, strEVersion, strEDomainName, strEUserName, strEPassword, strEFQDN, strReportingDomainName, szSvcAccUserName, szSvcAccPassword, SvcAcctype);

        }
        public delegate void UpdateTextCallback(string text);

        /// <summary>
        /// Forwards to `Connect2ExchServer` and does not return its bool. Callers learn the outcome
        /// from `serverInfo.ConnectStatus`, which the connect methods set.
        /// </summary>
        public void ExchangeConnectionProgress(string strEServerName, string strEVersion, string strEDomainName, string strEUserName, string strEPassword,
                                string strEFQDN, string SvcAcc, string SvcAccUserNameFormat, string SvcAccPassword, short SvcAcctype)
        {
                string strLastException = string.Empty;
                try
                {
                    Connect2ExchServer(strEVersion, strEServerName, strEUserName, strEPassword, SvcAcc, SvcAccUserNameFormat, SvcAccPassword, SvcAcctype, strLastException);
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// Chooses a connection method from the version text. On success, it stores the account as
        /// a profile on the dispatcher thread. Returns true only when the chosen method reported
        /// success.
        /// </summary>
        private bool Connect2ExchServer(string strEVersion, string strEServerName, string strEUserName, string strEPassword,
                              string SvcAcc, string SvcAccUserNameFormat, string SvcAccPassword, short SvcAcctype, string strLastException)
        {
            string UserName = strEUserName;
            string Password = strEPassword;

            bool blnConnectStatus = false;
            try
            {
                // "Exchange 2013" and "Exchange 2010" share the PowerShell remoting method,
                // "Exchange 2007" uses EWS, and "Exchange 2003" uses WMI. Any other text matches
                // no case and leaves the result false.
                switch (strEVersion)
                {
                    case "Exchange 2013":
                        if (ConnectToExchange2k1013Server(strLastException, strEServerName, UserName, Password))
                        {
                            blnConnectStatus = true;
                            serverInfo.ConnectStatus = blnConnectStatus;
                        }
                        break;
                    case "Exchange 2010":
                        if (ConnectToExchange2k1013Server(strLastException, strEServerName, UserName, Password))
                        {
                            blnConnectStatus = true;
                            serverInfo.ConnectStatus = blnConnectStatus;
                        }
                        break;
                    case "Exchange 2007":
                        if (ConnectToExchangeWebService2K7(strLastException, strEServerName, UserName, Password))
                        {
                            blnConnectStatus = true;
                            serverInfo.ConnectStatus = blnConnectStatus;
                        }
                        break;
                    case "Exchange 2003":
                        if (ConnectToExchange2k3Server(strLastException, strEServerName, UserName, Password))
                        {
                            blnConnectStatus = true;
                            serverInfo.ConnectStatus = blnConnectStatus;
                        }
                        break;
                }
                if (blnConnectStatus)
                {
                    // Profile storage runs only after a successful connection, and it also needs a
                    // non-empty user name and password.
                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                        {
                            // Removes an existing Windows stored credential under the same user
                            // name before `AddProfile` runs.
                            if (StoredCredential.Exists(UserName, StoredCredentialType.Windows))
                            {
                                StoredCredential.Delete(UserName, StoredCredentialType.Windows);
                            }
                            // The profile uses the trimmed `ExchUserName` and `ExchPassword` from
                            // `InitServerConnInfoStructExchange`. Its description is written as an
                            // empty string.
                            if (ProfileManagerBase.AddProfile(ExchUserName.Trim(), ExchPassword.Trim()))
                            {
                                WriteProfileDescriptionToXml(ExchUserName.Trim(),"");
                            }
                            else
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ValidateCredentials", "Unable to add new profile.");
                            }
                        }
                    }));
                }
                return blnConnectStatus;
            }
            catch (Exception ex) {
                // Any exception in the switch or in the profile step ends here, and the method
                // returns the flag as it stood when the exception occurred.
                strLastException = "Connecting to Exchange Server '" + strEServerName + "' " + ex.Message;
            }
            return blnConnectStatus;
        }

        /// <summary>
        /// Opens a remote PowerShell runspace to the server's Exchange endpoint with the given
        /// credentials and runs `Get-ExchangeServer`. Success means at least one returned server
        /// reports an `AdminDisplayVersion` containing "Version 14." or "Version 15.". Failures are
        /// logged and shown in a message box.
        /// </summary>
        public bool ConnectToExchange2k1013Server(string strError, string ServerName, string UserName, string Password)
        {
            bool _success = false;
            try
            {
                System.Security.SecureString SecurePassword = new System.Security.SecureString();

                // `PSCredential` takes a `SecureString`, so the plain password is copied into one
                // character by character. An empty password gives an empty `SecureString`.
                foreach (char c in Password)
                {
                    SecurePassword.AppendChar(c);
                }

                Runspace _context = null;

                PSCredential _credentials;

                PowerShell Shell;

                string _uri = "http://" + ServerName + "/powershell?serializationLevel=Full";

                string _schemaURI = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                _credentials = new PSCredential(UserName, SecurePassword);
                _context = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(_uri), _schemaURI, _credentials));
                // The command is built before the runspace exists. It is attached to the runspace
                // only after `Open` succeeds.
                Shell = PowerShell.Create().AddCommand("Get-ExchangeServer");

                try
                {
                    _context.Open();
                    Shell.Runspace = _context;
                    // The loop checks every returned server and does not stop at the first match.
                    // If none matches, the method returns false without showing a message.
                    foreach (PSObject PSO in Shell.Invoke())
                    {
                        string displayVersion = PSO.Properties["AdminDisplayVersion"].Value.ToString();
                        
                        if (displayVersion.Contains("Version 14.") || displayVersion.Contains("Version 15."))
                        {
                            _success = true;
                            serverInfo.ConnectStatus = true;
                        }
                    }
                    // Returning here still runs the `finally` block, so the runspace is closed on
                    // the success path too.
                    return _success;
                }
                catch (PSRemotingTransportException transExcep)
                {
                    string exMessage = null;

                    try
                    {
                        // Drops the last two characters of the transport message; a 10-character
                        // message keeps its first 8. If the message is null or shorter than two
                        // characters, the exception's own `Message` is used instead.
                        exMessage = transExcep.TransportMessage.Substring(0, transExcep.TransportMessage.Length - 2);
                    }
                    catch (Exception)
                    {
                        exMessage = transExcep.Message;
                    }

                    // Four specific transport error codes get tailored hints. Any other code is
                    // shown with its number and the message.
                    int errorCode = transExcep.ErrorCode;

                    if (errorCode == 53)
                    {
                        strError = "Unable to connect to '" + ServerName + Environment.NewLine + Environment.NewLine + exMessage.ToString() + Environment.NewLine + Environment.NewLine + " Make sure the server name is valid.";
                    }
                    else if (errorCode == 1311)
                    {
                        strError = "Unable to connect to '" + ServerName + "'." + Environment.NewLine + Environment.NewLine + exMessage.ToString() + Environment.NewLine + Environment.NewLine + "Make sure the server name is valid.";
                    }
                    else if (errorCode == 5)
                    {
                        strError = "Unable to access to '" + ServerName + "'." + Environment.NewLine + Environment.NewLine + exMessage.ToString() + Environment.NewLine + Environment.NewLine + "Ensure the given user has sufficient privileges to collect data from target Exchange Server.";
                    }
                    else if (errorCode == 1326)
                    {
                        strError = "Unable to connect to '" + ServerName + "'." + Environment.NewLine + Environment.NewLine + exMessage.ToString() + Environment.NewLine + Environment.NewLine + "Ensure the given user name and password is valid.";
                    }
                    else
                    {
                        strError = "Unable to connect to '" + ServerName + "'." + Environment.NewLine + Environment.NewLine + "Error Code: " + errorCode + Environment.NewLine + exMessage.ToString();
                    }
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k1013Server", "PSRTException::" + strError);
                    MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (RemoteException remExcep)
                {
                    // A failure raised by the remote command shows its error category together
                    // with a privilege hint.
                    strError = "Unable to access to Exchange Server" + Environment.NewLine + Environment.NewLine + remExcep.ErrorRecord.CategoryInfo.Category.ToString() + Environment.NewLine + Environment.NewLine + "Ensure the entered user has sufficient privileges to generate Exchange Server report.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k1013Server", "PshellRemoteException::" + remExcep.Message);
                    MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    strError = "Unable to connect to " + ServerName + "." + Environment.NewLine + Environment.NewLine + ex.Message;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k1013Server", "PshellException::" + ex.Message);
                    MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Runs for every outcome of the inner `try` block, including the early
                    // `return`.
                    _context.Close();
                }

            }
            catch (ThreadAbortException ex)
            {
                try
                {
                    strError = ex.Message;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k1013Server", "Click cancel the current report::" + strError);
                    MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                strError = "Unable to connect to " + ServerName + "." + Environment.NewLine + Environment.NewLine + ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k1013Server", "LastException DomainName= '" + ServerName + "' " + strError);
                MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Records the final flag whichever catch path was taken. It can be true if a later
            // returned object failed after an earlier one matched.
            serverInfo.ConnectStatus = _success;
            return _success;
        }

        /// <summary>
        /// Accepts a server certificate only when the TLS handshake reported no policy errors at
        /// all.
        /// </summary>
        private bool RemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public bool ConnectToExchangeWebService2K7(string strError, string ServerName, string UserName, string Password)
        {
            bool blnSuccess = false;
            try
            {
                bool isConnected = false;

                string strSName = ServerName;
                string strSDomainName = string.Empty;
                string strSUserName = UserName;
                string strSPassword = Password;

                // `ServicePointManager` is process-wide, so this callback also governs every later
                // HTTPS request made by the process.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                ExchangeService exService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);

                strSName = strSName.Trim();
                // Example: "CORP\admin" gives user "admin" and domain "CORP". A name without a
                // backslash makes index 1 throw, and the outer catch then returns false without a
                // message.
                string[] username_format = strSUserName.Trim().Split(new char[] { '\\' });
                strSUserName = username_format[1];
                strSDomainName = username_format[0];

                exService.Credentials = new WebCredentials(strSUserName, strSPassword, strSDomainName);
                exService.Url = new Uri(@"HTTPS://" + strSName + "/EWS/Exchange.asmx");
                try
                {
                    // The bind serves as a probe: it must authenticate and reach the mailbox for
                    // no exception to be raised.
                    Folder.Bind(exService, WellKnownFolderName.MsgFolderRoot);
                    isConnected = true;

                    blnSuccess = isConnected;
                    serverInfo.ConnectStatus = true;
                }
                catch (Exception ex)
                {
                    string erMsg = ex.Message;
                    // Each branch matches the exception message exactly. Different wording, casing
                    // or language falls through to the generic message at the end.
                    if (erMsg == "The request failed. The remote server returned an error: (401) Unauthorized.")
                    {
                        strError = "Unable to connect to '" + strSName + "' ." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Ensure the following: " + Environment.NewLine + " - specified Server is up and running." + Environment.NewLine + " - specified credential and the corresponding password is valid." + Environment.NewLine + " -specified user account has must have impersonation rights in the given Exchange Server." + Environment.NewLine + " - specified user account resides in the given Exchange Server’s database.";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchangeWebService2K7", strError);
                    }
                    else if (erMsg == "The request failed. The remote name could not be resolved: '" + strSName.ToLower() + "'")
                    {
                        strError = "Unable to connect to '" + strSName + "' ." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Ensure the following: " + Environment.NewLine + " - specified Server is up and running." + Environment.NewLine + " - specified credential and the corresponding password is valid." + Environment.NewLine + " -specified user account has must have impersonation rights in the given Exchange Server." + Environment.NewLine + " - specified user account resides in the given Exchange Server’s database.";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchangeWebService2K7", strError);
                    }
                    else if (erMsg == "The request failed. The operation has timed out")
                    {
                        strError = "Unable to connect to '" + strSName + "' ." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Ensure that Exchange Information Store Service has been started in the given Exchange Server.";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchangeWebService2K7", strError);
                    }
                    else if (erMsg == "The mailbox database is temporarily unavailable.")
                    {
                        strError = "Unable to connect to '" + strSName + "' ." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Ensure that Exchange Information Store Service is started.";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchangeWebService2K7", strError);
                    }
                    else if (erMsg == "The XML document ended unexpectedly.")
                    {
                        strError = "Unable to connect to '" + strSName + "' ." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Ensure that you have selected the appropriate Exchange Version for the given Exchange Server..";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchangeWebService2K7", strError);
                    }
                    else if (erMsg == "The Client Access Server version does not match the accessed resource's Mailbox Server version.  Use AutoDiscover with the address of the resource being accessed to determine the correct URL to use to access the specified resource.")
                    {
                        strError = "Unable to connect to '" + strSName + "' ." + Environment.NewLine + Environment.NewLine + "The Client Access Server version does not match the accessed resource's " + Environment.NewLine + "Mailbox Server version.Use AutoDiscover with the address of the " + Environment.NewLine + "resource being accessed to determine the correct URL to use to access " + Environment.NewLine + "the specified resource." + Environment.NewLine + Environment.NewLine + "Ensure that have you provided a user account corresponding to the selected Exchange Version.";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchangeWebService2K7", strError);
                    }
                    else if (erMsg == "Connection did not succeed. Try again later.")
                    {
                        strError = "Unable to connect to '" + strSName + "' ." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Ensure that the Mailbox Database in the given Exchange Server is mounted.";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchangeWebService2K7", strError);
                    }
                    else
                    {
                        strError = "Unable to connect to '" + strSName + "' ." + Environment.NewLine + Environment.NewLine + ex.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchangeWebService2K7", strError);
                    }
                    MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Mirrors the probe result into the shared status. After a failed bind it stays
                // false.
                serverInfo.ConnectStatus = isConnected;
                return blnSuccess;
            }
            catch (Exception) { }
            return blnSuccess;
        }

        /// <summary>
        /// Connects to the Exchange WMI namespace on the server. When the user name equals the
        /// local `DOMAIN\MACHINE` account, it connects without explicit credentials, because WMI
        /// refuses user credentials on local connections; otherwise the given name and password are
        /// used. The result is `scope.IsConnected`.
        /// </summary>
        public bool ConnectToExchange2k3Server(string strError, string ServerName, string UserName, string Password)
        {
            ConnectionOptions options = new ConnectionOptions();

            ManagementScope scope = null;

            string ExchConnection_Path = string.Empty;

            string Wmi_Path = @"\root\MicrosoftExchangeV2";

            bool success = false;
            if (!string.IsNullOrEmpty(ServerName))
            {
                // Example: "rd97.example.com" gives `\\rd97.example.com\root\MicrosoftExchangeV2`.
                ExchConnection_Path = @"\\" + ServerName + Wmi_Path;

                try
                {
                    string strUserFormat = string.Empty;
                    string strDomainName = string.Empty;

                    // If reading the domain throws, the domain stays empty and the local account
                    // format is just the machine name.
                    try { strDomainName = Environment.UserDomainName; }
                    catch (Exception) { }

                    strUserFormat = Environment.MachineName;

                    if (!string.IsNullOrEmpty(strDomainName))
                    {
                        // Example: domain "CORP" and machine "HOST1" give "CORP\HOST1". The
                        // comparison below ignores case, so "corp\host1" also selects the
                        // credential-free scope.
                        strUserFormat = strDomainName + @"\" + Environment.MachineName;
                    }

                    try
                    {
                        if (string.Compare(UserName, strUserFormat, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // A scope without options connects as the current process identity.
                            scope = new ManagementScope(ExchConnection_Path);
                        }
                        else
                        {
                            options.Username = UserName;
                            options.Password = Password;
                            scope = new ManagementScope(ExchConnection_Path, options);
                        }
                    }
                    catch (Exception EX)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k3Server", EX.Message);
                    }

                    try
                    {
                        // `Connect` raises on failure, and the catches below turn each exception
                        // type into a message.
                        scope.Connect();
                        success = true;
                    }
                    catch (ManagementException mEx)
                    {
                        string ErrorMsg = mEx.ErrorCode.ToString();

                        // This check compares the server name with the machine name using
                        // case-sensitive ordinal equality. A match gets the local-target message
                        // whatever the error code.
                        if (string.Equals(ServerName, Environment.MachineName))
                        {
                            strError = "Unable to connect to target Exchange 2003 Server." + Environment.NewLine + Environment.NewLine + mEx.Message;
                        }
                        else if (string.Equals(ErrorMsg, "-2147217394"))
                        {
                            strError = "Unable to connect to " + ServerName + "." + Environment.NewLine + Environment.NewLine + mEx.Message + Environment.NewLine + Environment.NewLine + "Ensure Domain Name and Server Name is valid.";
                        }
                        else
                        {
                            strError = "Unable to connect to " + ServerName + "." + Environment.NewLine + Environment.NewLine + mEx.Message + Environment.NewLine + Environment.NewLine + "Ensure Domain Name and Exchange Server version is valid." + Environment.NewLine + Environment.NewLine + "Error Code: " + mEx.ErrorCode;
                        }
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k3Server", strError);
                        MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch (UnauthorizedAccessException unAuth)
                    {
                        strError = "Unable to connect to " + ServerName + "." + Environment.NewLine + Environment.NewLine + unAuth.Message + Environment.NewLine + Environment.NewLine + "Ensure the given user has sufficient privileges to connect to and collect data from target Exchange Server. ";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k3Server", strError);
                        MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch (System.Runtime.InteropServices.COMException comEx)
                    {
                        strError = "Unable to connect to " + ServerName + "." + Environment.NewLine + Environment.NewLine + comEx.Message + Environment.NewLine + Environment.NewLine + "Make sure the server name is valid.";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k3Server", strError);
                        MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch (Exception ex)
                    {
                        strError = "Unable to connect to " + ServerName + "." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Ensure the given user has sufficient privileges to connect to and collect data from target Exchange Server.";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k3Server", strError);
                        MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // The success flag is taken from the scope itself after the catches, so it
                    // reflects the real connection state.
                    success = scope.IsConnected;
                    serverInfo.ConnectStatus = success;
                }
                catch (ThreadAbortException ex)
                {
                    try
                    {
                        strError = ex.Message;
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k3Server", "Click cancel the current report " + strError);
                        MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch (Exception) { }
                }
                catch (Exception ex)
                {
                    strError = "Unable to connect to " + ServerName + "." + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Ensure the given user has sufficient privileges to connect to and collect data from target Exchange Server.";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k3Server", strError);
                    MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                strError = "Connection Failed, Try again...The Exchange Server name is null or empty";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "ConnectToExchange2k3Server", strError);
                MessageBox.Show(strError, "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return success;
        }
        /// <summary>
        /// First-pass check on the raw inputs. It stops at the first failure, shows one message and
        /// returns false. "---Select---" is the unchosen version entry. Inputs are compared
        /// untrimmed, so whitespace passes here and is caught by `ExchangeValidateControl`.
        /// </summary>
        public bool ValidateControls(string ExchangeVersion, string ExchangeServerName, string ExchangeUserName, string ExchangePassword)
        {
            bool blnValid = true;

            if (ExchangeVersion == "---Select---")
            {
                MessageBox.Show("Select the Exchange Version.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                blnValid = false;
            }
            else if (ExchangeServerName == string.Empty)
            {
                MessageBox.Show("Enter the Exchange Server Name.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                blnValid = false;
            }
            else if (ExchangeUserName == string.Empty)
            {
                MessageBox.Show("Enter the User Name.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                blnValid = false;
            }
            else if (ExchangePassword == string.Empty)
            {
                MessageBox.Show("Enter the Password.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                blnValid = false;
            }
            return blnValid;
        }
        
        /// <summary>
        /// When a saved profile is chosen, fills the password box from that profile's stored
        /// network credential. Unknown names and a null selection leave the password unchanged.
        /// </summary>
        private void cmbUserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // A new profile manager is created on each selection change, so the lookup reflects
            // the current stored profiles.
            MailExport.ProfileManager pm = new MailExport.ProfileManager();
            if (cmbUserName.SelectedValue != null && pm.IsProfileExists(cmbUserName.SelectedValue.ToString()))
            {
                var credential = pm.GetNetworkCredential(cmbUserName.SelectedValue.ToString());
                pwdPassword.Password = ((System.Net.NetworkCredential)(credential)).Password;
            }
        }

        /// <summary>
        /// Clears the user name list and refills it with every stored profile name. If the lookup
        /// throws, the error is logged and the list keeps whatever was added before the failure.
        /// </summary>
        public void LoadProfilesCmbox()
        {
            try
            {
                cmbUserName.Items.Clear();
                string[] ProfileNames = ProfileManagerBase.GetProfile();
                for (int i = 0; i < ProfileNames.Length; i++)
                {
                    cmbUserName.Items.Add(ProfileNames[i]);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "frmConfigurationSeetings", ex.Message);
            }
        }

        /// <summary>
        /// Loads `ProfileDescription.XML` from the application path if it exists, or starts a new
        /// table. It then clears all rows, writes a single row for this profile and saves the file,
        /// so the file holds only the latest profile's description. Errors are logged, not thrown.
        /// </summary>
        private void WriteProfileDescriptionToXml(string profileNameLocal, string profileDescriptionLocal)
        {
            string _outputReportFilePath = string.Empty;

            try
            {
                System.Data.DataSet dsProfileDescription = new System.Data.DataSet();
                System.Data.DataTable dtProfile = new System.Data.DataTable("tblProfileDescription");

                System.Data.DataColumn dc;

                dc = new System.Data.DataColumn("Profile Name");
                dtProfile.Columns.Add(dc);

                dc = new System.Data.DataColumn("Description");
                dtProfile.Columns.Add(dc);

                // The path is always empty at this point, so it is always resolved to the file
                // under the application path.
                if (string.IsNullOrEmpty(_outputReportFilePath))
                {
                    _outputReportFilePath = MailSuite.Support.Common.ApplicationPath("ProfileDescription.XML");
                }

                if (File.Exists(_outputReportFilePath))
                {
                    dsProfileDescription.ReadXml(_outputReportFilePath);

                    // A file that exists but lacks the table gets the new two-column table added
                    // before writing.
                    if (dsProfileDescription.Tables.Contains("tblProfileDescription"))
                    {
                        dtProfile = dsProfileDescription.Tables["tblProfileDescription"];
                    }
                    else
                    {
                        dsProfileDescription.Tables.Add(dtProfile);
                    }
                }
                else
                {
                    dsProfileDescription.Tables.Add(dtProfile);
                }
                // Removes every earlier row, so the saved table ends with exactly one row.
                if (dtProfile != null && dtProfile.Rows.Count > 0)
                {
                    dtProfile.Rows.Clear();
                }
                System.Data.DataRow dr;

                dr = dtProfile.NewRow();
                dr["Profile Name"] = profileNameLocal;
                dr["Description"] = profileDescriptionLocal;
                dtProfile.Rows.Add(dr);
                dr = null;

                // Marks the new row as unchanged before saving, and `WriteXml` then writes the
                // data set to the same file it was read from.
                dsProfileDescription.AcceptChanges();

                dsProfileDescription.WriteXml(_outputReportFilePath);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "WriteProfileDescriptionToXml", ex.Message);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
