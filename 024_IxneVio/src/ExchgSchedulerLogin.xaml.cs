/*
 * Runs a sign-in window that checks a password against Exchange Online remote PowerShell before
 * saving it. The sign-in button trims and checks the password, takes the user name from Valuestore
 * and starts a ProcessStatusUpdater whose ProcessStart handler calls ConnectToPowerShell. That
 * method opens a remote runspace with Basic authentication and, on success, stores the password in
 * Valuestore and sets the connect flag. The button handler then reads connect and, when it is
 * true, replaces the stored domain credential with a new profile and closes the window.
 */
namespace IxneVio
{
    #region"NameSpaces" //created

    using System;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using MailSuite.Support;
    using Pelvera.Office.Application.Logging;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Newtonsoft.Json;

    using Pelvera.Office.Application.UI;

    #endregion
    /// <summary>
    /// Interaction logic for ExchgSchedulerLogin.xaml
    /// </summary>
    public partial class ExchgSchedulerLogin
    {
        #region Constructor and Destructor

        /// <summary>
        /// Both fields are set by SigninBtn_Click and later read by ConnectToPowerShell, so they
        /// carry the credentials into the progress dialog's handler.
        /// </summary>
        private string UserName = string.Empty;
        private string password = string.Empty;
        ProcessStatusUpdater ProcessStatus;

        public ExchgSchedulerLogin(string ReportName)
        {
            this.InitializeComponent();
            reportName = ReportName;
        }

        #endregion

        #region Local Properties

        private string reportName { get; set; }
   
        #endregion

        #region Private Events

        private void SigninBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trim removes surrounding whitespace, so a password made only of spaces counts as
                // empty and is rejected below.
                password = PwdTextBox.Password.ToString().Trim();

                if (string.IsNullOrEmpty(password))
                {
                    MessageBox.Show("Password cannot be empty.", reportName, MessageBoxButton.OK);
                    PwdTextBox.Focus();
                }
                else
                {
                    UserName = Valuestore.UserName;

                    // If Valuestore holds no user name, nothing happens and no message is shown.
                    if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(password))
                    {
                        // ConnectToPowerShell runs from the ProcessStart handler wired here, and
                        // connect below is the flag it leaves behind.
                        ProcessStatus = new ProcessStatusUpdater(false);
                        ProcessStatus.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        ProcessStatus.StartProcess(null, "SignIn", null);

                        if (connect)
                        {
                            try
                            {
                                // Any stored domain-password credential under this user name is
                                // deleted before AddProfile; a failure in either step is logged
                                // and the window still closes.
                                if (Pelvera.Office.Application.WindowsManagement.StoredCredential.Exists(UserName, Pelvera.Office.Application.WindowsManagement.StoredCredentialType.DomainPassword))
                                {
                                    Pelvera.Office.Application.WindowsManagement.StoredCredential.Delete(UserName, Pelvera.Office.Application.WindowsManagement.StoredCredentialType.DomainPassword);
                                }

                                ProfileManagerBase.AddProfile(UserName, password);
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("ExchgSchedulerLogin", "SigninBtn_Click1", ex.Message);
                            }                      
                            this.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("ExchgSchedulerLogin", "SigninBtn_Click", ex.Message);
            }
        }
        private void Temp()
        {

        }
        #endregion
        #region New login

        void ProcessStatus_ProcessStart(object sender, Pelvera.Office.Application.UI.ProcessStartEventArgs e)
        {
            try
            {
                // Sets the dialog to an indeterminate, cancellable marquee before the connection
                // attempt starts.
                ProcessStatus.ShowProgressBar = true;
                ProcessStatus.CanCancel = true;
                ProcessStatus.MarqueeStyle = true;
                ConnectToPowerShell();
            }
            catch (Exception)
            {

            }
        }


        #endregion

        #region Private Methods

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Title = reportName;

                TenantNameTextBlk.Content = Valuestore.TenantName;
                UserNameTextBlk.Content = Valuestore.UserName;
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog("ExchgSchedulerLogin", "Window_Loaded", ex.Message);
            }
        }

        #endregion

        #region New login

        private bool connect = false;
        public void ConnectToPowerShell()
        {
            // Reset first so a failed attempt never leaves a true value from an earlier sign-in.
            connect = false;
            try
            {
                if (!string.IsNullOrEmpty(password))
                {
                    SecureString SecurePassword = new System.Security.SecureString();

                    // Copies the plain password character by character into a SecureString, which
                    // PSCredential takes.
                    foreach (char c in password.ToCharArray())
                    {
                        SecurePassword.AppendChar(c);
                    }

                    PSCredential credentials = new PSCredential(UserName, SecurePassword);
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);

                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                    // Uses the IE proxy settings only when getproxy finds a default proxy address.
                    if (getproxy())
                    {
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }

                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    // Posted to the window's dispatcher so the status text is updated on the UI
                    // thread.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                    { ProcessStatus.OnProcessStatusUpdate("Validating '" + UserName + "'..."); }));

                    Runspace remoteRunspace = RunspaceFactory.CreateRunspace(connectionInfo);

                    // Opening the runspace is what validates the credentials; if it throws, the
                    // catch runs and Valuestore.Password is not written.
                    remoteRunspace.Open();

                    Valuestore.Password = password;
                    connect = true;
                }
            }
            catch (Exception ex)
            {

                // Only this HResult shows the access-denied message; any other error just leaves
                // connect false.
                if (ex.HResult == -2146233087)
                {
                    MessageBox.Show(" Access Denied \n Check Password", reportName, MessageBoxButton.OK);
                }

                connect = false;
            }
        }

        private bool getproxy()
        {
            bool getProxyStatus = false;

            try
            {   if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    getProxyStatus = true;
                }                
            }
            catch (Exception)
            {
                getProxyStatus = false;
            }

            return getProxyStatus;
        }
               
        #endregion

    }

    
}
