/*
 * Runs a two-step WPF wizard that connects to an Exchange server and then migrates mailbox
 * permissions listed in a grid. The index field tracks the step. On step 1, Next keeps the current
 * connection when the entered server, user, password and version match the cached ones; otherwise
 * it validates them on a BackgroundWorker, and the worker's completion handler moves the wizard to
 * step 2. On step 2, Next is labelled Apply: it copies the page's table into dtPermission, records
 * report identifiers in the shared Valuestore, opens the report database and passes the table to
 * GetData. SetMigratePermission applies each table row through Exchange PowerShell commands on a
 * remote or MFA runspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MailboxPermission;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using NormeBex;

namespace MigratePermission
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        #region Variables


        PgMigratePermission objControl = new PgMigratePermission();
        public string ReportHeaderValue;

        /// <summary>
        /// First wizard page; it holds the connection inputs and serverInfo.ConnectStatus, which
        /// every part of the connection check reads and writes.
        /// </summary>
        PgExchangeServer objPgExchServer = new PgExchangeServer();

        /// <summary>
        /// Current wizard step: 0 is the connection page and 1 is the permissions page. Next
        /// advances it, Back resets it to 0, and ChangeWizardHeadings only handles these two
        /// values.
        /// </summary>
        public int index = 0;


        public static string ReportHeader = string.Empty;

        public static string ReportHeaderName = string.Empty;

        public delegate void UpdateTextCallback(string text);

        public string ReportId;

        public string ReportName;

        public string ReportCategory;

        public string SqlServerName;

        public string SqlUserName;

        public string SqlPassword;

        public short SqlAthentication;

        public SqlConnection connection;

        public OleDbConnection oledbconn;

        public SQLiteConnection sqliteConn;

        /// <summary>
        /// These four fields cache the server part, user, password and version from the last time
        /// step 2 was entered. btnNext_Click compares the page's current inputs against them to
        /// decide whether the existing connection can be kept.
        /// </summary>
        public string ExchServerName = string.Empty;

        public string ExchUserName = string.Empty;

        public string ExchPassword = string.Empty;

        public string ExchVersion = string.Empty;


        /// <summary>
        /// Second wizard page; its grid (dgMailboxPermissions) and table (dtsample) supply the
        /// permissions to apply, and it receives the connection values when it is shown.
        /// </summary>
        private PgGridMigratePermission migratePermissions = new PgGridMigratePermission();

        private Microsoft.Exchange.WebServices.Data.ExchangeService Service1 = new ExchangeService();

        public Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection ItemSearchFilterCollection;

        public string ReportTypeValue;

        /// <summary>
        /// Heading and description pairs that ChangeWizardHeadings shows for steps 1 and 2.
        /// </summary>
        string Header1 = "Exchange Server";

        string Content1 = "Connect to Exchange Server";
        string Header2 = " Select Mailboxes to Migrate Permissions";

        string Content2 = " Select Mailbox... for which you wish to migrate permissions from the On-premise Mailboxes to the Exchange Online Mailboxes.";


        /// <summary>
        /// Permission rows taken from the second page on Apply and passed unchanged to GetData.
        /// </summary>
        public System.Data.DataTable dtPermission = new System.Data.DataTable();
        /// <summary>
        /// Runs credential validation off the UI thread; ValiadteCredentials replaces it with a
        /// fresh worker on every validation.
        /// </summary>
        BackgroundWorker _bwStarter = new BackgroundWorker();

        /// <summary>
        /// Application name written with every error-log entry from SetMigratePermission.
        /// </summary>
        private const string applicationName = "MigratePermissions";

        /// <summary>
        /// Set by SetInfoForUsers when the database work throws; SetMigratePermissions then returns
        /// early so the window stays open.
        /// </summary>
        private bool blnApplyFailed = false;

        #endregion

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The wizard starts on step 1 with Back disabled, because there is no earlier page.
            lblWizardSteps.Content = "Step 1 of 2 : " + Header1;
            txtblckDesc.Text = Content1;

            objPgExchServer.LoadProfilesCmbox();
            // Moves the version selection one entry down, e.g. from -1 (nothing selected) to 0,
            // the first version.
            objPgExchServer.cmbExchVersion.SelectedIndex = objPgExchServer.cmbExchVersion.SelectedIndex + 1;
            objPgExchServer.cmbExchVersion.SelectedItem = objPgExchServer.cmbExchVersion.SelectedIndex;
            btnBack.IsEnabled = false;
            frmPromoteWindow.Navigate(objPgExchServer);
            
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Back always returns to the connection page whichever step is showing, so the branch
            // below always runs.
            index = 0;

            if (index == 0)
            {
                btnNext.Content = "_Next";
                btnNext.IsEnabled = true;
                btnBack.IsEnabled = false;

                // Refills the password box with the trimmed password saved when step 2 was
                // entered, so pressing Next again without edits can match the cached values and
                // skip reconnecting.
                objPgExchServer.pwdPassword.Password = ExchPassword;
                frmPromoteWindow.Navigate(objPgExchServer);
            }

            ChangeWizardHeadings();


        }
       
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel asks for confirmation before closing, whereas Escape in Window_PreviewKeyDown
            // closes without asking.
            MessageBoxResult Result = MessageBox.Show("Do you want to close the Migrate Permissions wizard?", "Migrate Permission", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (Result == MessageBoxResult.Yes)
            {
                this.Close();

            }


        }
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Stays false unless the connection check passes on step 1; on later steps it is set
            // true, so Next always goes on to apply.
            Boolean bIsValid = false;
            #region ExchangeServer

            if (index == 0)
            {
                objPgExchServer.imgFailed.Visibility = Visibility.Hidden;
                objPgExchServer.imgSuccess.Visibility = Visibility.Hidden;
                objPgExchServer.imgFailed.Visibility = Visibility.Hidden;

                // The click runs on the UI thread, so Dispatcher.Invoke executes this block
                // immediately. Splitting the server text on '.' keeps its first label, e.g.
                // 'abc.example.com' gives 'abc', which is the form cached in ExchServerName.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    string[] Tenandiniatname = objPgExchServer.txtExchServerName.Text.Trim().Split('.');

                    // Any change from the cached server, user, password or version clears
                    // ConnectStatus so the details are validated again; if all four match, the
                    // earlier status is kept.
                    if (ExchServerName != Tenandiniatname[0])
                        objPgExchServer.serverInfo.ConnectStatus = false;
                    else if (ExchUserName != objPgExchServer.cmbUserName.Text)
                        objPgExchServer.serverInfo.ConnectStatus = false;
                    else if (ExchPassword != objPgExchServer.pwdPassword.Password)
                        objPgExchServer.serverInfo.ConnectStatus = false;
                    else if (ExchVersion != objPgExchServer.cmbExchVersion.Text)
                        objPgExchServer.serverInfo.ConnectStatus = false;

                }));
                // ValiadteCredentials starts validation on a background worker and returns before
                // it finishes; after a fresh validation, _bwStarter_RunWorkerCompleted makes the
                // step change, not the code below.
                if (!objPgExchServer.serverInfo.ConnectStatus)
                    ValiadteCredentials();

                // Read straight after ValiadteCredentials returns, so it reflects the cached
                // status when no revalidation was needed.
                bIsValid = objPgExchServer.serverInfo.ConnectStatus;


                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (bIsValid)
                    {
                        objPgExchServer.lblConnectStatus.Content = "Connected";
                        objPgExchServer.imgSuccess.Visibility = Visibility.Visible;
                        objPgExchServer.imgFailed.Visibility = Visibility.Hidden;
                    }
                }));
                

            }
            else
            {
                bIsValid = true;
            }
            #endregion


            // Only a passed check moves the wizard forward; otherwise only the headings are
            // redrawn for the unchanged step.
            if (bIsValid)
            {
                index++;

                // Step 1 shows the permissions page; a higher step (the Apply press) runs the
                // migration.
                NextWizardFrame(index);
                
            }
            ChangeWizardHeadings();

        }
        /// <summary>
        /// Shows the permissions page when index is 1 and applies the grid's permissions for any
        /// other value.
        /// </summary>
        public void NextWizardFrame(int index)
        {
        

            #region ExchangeServer

            if (index == 1)
            {
                btnBack.IsEnabled = true;
                // Saves the entered details both on the permissions page and in the cached fields
                // used by the next connection comparison. The user name and password are trimmed,
                // and the server keeps only its first label.
                string[] TenandiniatName = objPgExchServer.txtExchServerName.Text.Trim().Split('.');

                migratePermissions.ExchUserName = objPgExchServer.cmbUserName.Text.Trim();
                ExchUserName = objPgExchServer.cmbUserName.Text.Trim();
                migratePermissions.ExchPassword = objPgExchServer.pwdPassword.Password.Trim();
                ExchPassword = objPgExchServer.pwdPassword.Password.Trim();
                migratePermissions.ExchServerName = TenandiniatName[0];
                ExchServerName = TenandiniatName[0];
               
                migratePermissions.ExchVersion = objPgExchServer.cmbExchVersion.Text;
                ExchVersion = objPgExchServer.cmbExchVersion.Text;
                
                // From here on, Next reads Apply and triggers the migration on its next press.
                frmPromoteWindow.Navigate(migratePermissions);
                btnNext.Content = "_Apply";
                btnNext.IsEnabled = true;
            }
            #endregion


            
            else 
            {

                // An empty grid shows a warning and returns before anything is written to the
                // database or Exchange.
                if (migratePermissions.dgMailboxPermissions.Items.Count == 0)
                {
                    index--;
                    System.Windows.MessageBox.Show("Add atleast one mailbox to migrate.", "Migrate Permission", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (migratePermissions.dgMailboxPermissions.Items.Count > 0)
                {
                    // The page's dtsample table, not the grid's items, supplies the rows that are
                    // migrated.
                    dtPermission = migratePermissions.dtsample;
                    SetMigratePermissions();

                }


            }
        }
        /// <summary>
        /// Only steps 0 and 1 have headings; any other index leaves the current text unchanged.
        /// </summary>
        private void ChangeWizardHeadings()
        {
            
            if (index == 0)
            {
                lblWizardSteps.Content = "Step 1 of 2 : " + Header1;
                txtblckDesc.Text = Content1;
            }

            else if (index == 1)
            {
                lblWizardSteps.Content = "Step 2 of 2 : " + Header2;
                txtblckDesc.Text = Content2;
            }

        }
        /// <summary>
        /// validate the creadentials
        /// </summary>
        void ValiadteCredentials()
        {
            // Repeats the comparison from btnNext_Click, so this method also clears ConnectStatus
            // by itself whenever the inputs differ from the cached values.
            this.Dispatcher.Invoke((Action)(() =>
            {
                string[] Tenandiniatname = objPgExchServer.txtExchServerName.Text.Trim().Split('.');

                if (ExchServerName != Tenandiniatname[0])
                    objPgExchServer.serverInfo.ConnectStatus = false;
                else if (ExchUserName != objPgExchServer.cmbUserName.Text)
                    objPgExchServer.serverInfo.ConnectStatus = false;
                else if (ExchPassword != objPgExchServer.pwdPassword.Password)
                    objPgExchServer.serverInfo.ConnectStatus = false;
                else if (ExchVersion != objPgExchServer.cmbExchVersion.Text)
                    objPgExchServer.serverInfo.ConnectStatus = false;

            }));
            // A connection that is still valid skips validation entirely.
            if (!objPgExchServer.serverInfo.ConnectStatus)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    // Copies the current inputs into the page's Get properties, which are then
                    // passed to ValidateControls.
                    objPgExchServer.GetExchangeVersion = objPgExchServer.cmbExchVersion.Text;
                    objPgExchServer.GetExchangeServerName = objPgExchServer.txtExchServerName.Text;
                    objPgExchServer.GetExchangeUserName = objPgExchServer.cmbUserName.Text;
                    objPgExchServer.GetExchangePassword = objPgExchServer.pwdPassword.Password;
                }));

                // Both checks on the page must pass before a connection attempt starts; if either
                // fails, nothing more happens here.
                if (objPgExchServer.ValidateControls(objPgExchServer.GetExchangeVersion, objPgExchServer.GetExchangeServerName, objPgExchServer.GetExchangeUserName, objPgExchServer.GetExchangePassword))
                {
                    if (objPgExchServer.ExchangeValidateControl())
                    {

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            objPgExchServer.imgFailed.Visibility = Visibility.Hidden;
                            objPgExchServer.imgSuccess.Visibility = Visibility.Hidden;
                            // Shows 'Connecting...' with the loading area visible while the worker
                            // runs.
                            objPgExchServer.lblConnectStatus.Content = "Connecting...";
                            objPgExchServer.lblConnectStatus.Foreground = System.Windows.Media.Brushes.Black;
                            objPgExchServer.loadingControl.Visibility = System.Windows.Visibility.Visible;
                            
                        }));
                        CircularProgressBar objLoading = new CircularProgressBar();

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                                // Clearing first leaves exactly one progress indicator in the
                                // loading area, however many times validation runs.
                                objPgExchServer.loadingControl.Children.Clear();
                                objPgExchServer.loadingControl.Children.Insert(0, objLoading);
                            
                        }));

                        // A new worker each time keeps the handlers from earlier attempts from
                        // being attached again and firing more than once.
                        _bwStarter = new BackgroundWorker();
                        _bwStarter.DoWork += new DoWorkEventHandler(_bwStarter_DoWork);
                        _bwStarter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bwStarter_RunWorkerCompleted);
                        _bwStarter.RunWorkerAsync();

                    }
                }

            }

        }

        /// <summary>
        /// Runs on a thread-pool thread; its result comes back only through
        /// serverInfo.ConnectStatus, which the completion handler reads.
        /// </summary>
        void _bwStarter_DoWork(object sender, DoWorkEventArgs e)
        {
            
                        objPgExchServer.ValidateCredentialsExchange();


                        
        }
     
        void _bwStarter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
         
        }
      
        /// <summary>
        /// In WPF, BackgroundWorker raises this event on the UI thread that started it, so the
        /// Invoke calls run inline. The handler hides the loading area, then either enters step 2
        /// the same way NextWizardFrame(1) does or marks the connection as failed.
        /// </summary>
        void _bwStarter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                objPgExchServer.loadingControl.Visibility = System.Windows.Visibility.Collapsed;
              
            })
);

            // The outcome is taken only from ConnectStatus, not from the event arguments. An
            // exception in DoWork therefore shows as 'Not Connected' whenever it leaves the status
            // false.
            bool blnvalue = false;
            blnvalue = objPgExchServer.serverInfo.ConnectStatus;
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (blnvalue)
                {
                    // Sets the step directly, because btnNext_Click did not advance it while
                    // validation was pending.
                    index = 1;
                    objPgExchServer.imgFailed.Visibility = Visibility.Hidden;
                    objPgExchServer.loadingControl.Visibility = Visibility.Hidden;
                    objPgExchServer.imgSuccess.Visibility = Visibility.Visible;
                    objPgExchServer.lblConnectStatus.Content = "Connected";
                    string[] TenandiniatName = objPgExchServer.txtExchServerName.Text.Trim().Split('.');

                    migratePermissions.ExchUserName = objPgExchServer.cmbUserName.Text.Trim();
                    ExchUserName = objPgExchServer.cmbUserName.Text.Trim();
                    migratePermissions.ExchPassword = objPgExchServer.pwdPassword.Password.Trim();
                    ExchPassword = objPgExchServer.pwdPassword.Password.Trim();
                    migratePermissions.ExchServerName = TenandiniatName[0];
                    ExchServerName = TenandiniatName[0];

                    migratePermissions.ExchVersion = objPgExchServer.cmbExchVersion.Text;
                    ExchVersion = objPgExchServer.cmbExchVersion.Text;

                    frmPromoteWindow.Navigate(migratePermissions);
                    btnNext.Content = "_Apply";
                    btnBack.IsEnabled = true;
                    btnNext.IsEnabled = true;
                    ChangeWizardHeadings();
                }
                else
                {
                    // Failure keeps the wizard on step 1 and clears ConnectStatus, so the next
                    // press of Next validates again.
                    objPgExchServer.serverInfo.ConnectStatus = false;
                    objPgExchServer.imgSuccess.Visibility = System.Windows.Visibility.Hidden;
                    objPgExchServer.imgFailed.Visibility = System.Windows.Visibility.Visible;
                    objPgExchServer.loadingControl.Visibility = System.Windows.Visibility.Hidden;
                    objPgExchServer.lblConnectStatus.Content = "Not Connected";
                }
            }));


        
        }
        /// <summary>
        /// Records fixed report identifiers in the shared Valuestore, runs SetInfoForUsers, and
        /// closes the wizard unless that call failed.
        /// </summary>
        private void SetMigratePermissions()
        {
            
            Dictionary<string, string[]> recipientCollection = new Dictionary<string, string[]>();
            ReportId = "MGP1";
            ReportCategory = "Migrate Permissions";
            ReportName = "Set Migrate Permissions";
            MailSuite.Support.Valuestore.ReportId = ReportId;
            MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
            MailSuite.Support.Valuestore.ReportName = ReportName;

            // The recipient collection holds only the signed-in user name with a null value, and
            // SpecificMailbox is set while AllMailbox is cleared. This shared state is what
            // GetData later reads through Valuestore.
            recipientCollection.Add(MailSuite.Support.Valuestore.UserName, null);
            MailSuite.Support.Valuestore.RecipientCollection = recipientCollection;
            MailSuite.Support.Valuestore.SpecificMailbox = true;
            MailSuite.Support.Valuestore.AllMailbox = false;
            SetInfoForUsers();
            // On failure the error has already been shown, so the method returns without closing.
            if (blnApplyFailed)
                return;
            // The success message is skipped when MailboxCategory.blnCancel is set, but the window
            // closes either way.
            if (NormeBex.MailboxCategory.blnCancel == false)
            {
                System.Windows.MessageBox.Show("Mailbox Permissions are migrated successfully.", "Pelvera Office 365 Management Suite");
            }


            this.Close();
            
        }
      
        /// <summary>
        /// Opens the tenant's report database, clears earlier data for this report, makes sure each
        /// report table exists, then passes dtPermission to GetData with the other shared
        /// Valuestore settings.
        /// </summary>
        public void SetInfoForUsers()
        {
            // Reset on every call so an earlier failure does not stop a later apply.
            blnApplyFailed = false;
            try
            {


                FunctionsOfMA objFunctionsOfCA = new FunctionsOfMA();


                string databaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // A false return skips all database work without setting blnApplyFailed, so the
                // caller carries on as it would after success.
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, databaseName, out connection, out oledbconn, out sqliteConn, Valuestore.DBType, "", Valuestore.accessdblocation))
                {

                    // Removes earlier rows stored under this report id, category and name before
                    // new data is written.
                    objFunctionsOfCA.ClearData(ReportId, ReportCategory, ReportName, connection, oledbconn, sqliteConn, Valuestore.DBType);
                 
                    // Stamped once, before tables are created and data is collected, in the
                    // current culture's default date format.
                    Valuestore.Timestamp = DateTime.Now.ToString();
                    List<string> tableList = new List<string>();
                    // Each table listed for this report is created if missing before GetData runs.
                    FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out tableList);
                    foreach (string tableName in tableList)
                    {
                        objFunctionsOfCA.CheckAndCreateTable(tableName, connection, oledbconn, sqliteConn, Valuestore.DBType, "");
                    }
                    //set permission object
                    objFunctionsOfCA.GetData(Valuestore.TenantName, Valuestore.Url, Valuestore.UserName, Valuestore.Password, Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, Valuestore.DBType, ReportId, ReportCategory, ReportName, Valuestore.AllMailbox, Valuestore.SpecificMailbox, Valuestore.RecipientCollection, ItemSearchFilterCollection, Valuestore.dicProxy, ReportTypeValue, Valuestore.StartDate, Valuestore.EndDate, "", "", "", "", "", (List<string>)null, (Dictionary<int, string[]>)null, false, false, false, Valuestore.lstMailboxes, "", (Dictionary<string, string[]>)null, false, false, dtPermission, "", (List<string>)null);
                
                }
            }
            catch (Exception ex)
            {
                // Any database or GetData failure is shown as its message, and the window
                // stays open afterwards.
                blnApplyFailed = true;
                MessageBox.Show(ex.Message);
            }



        }
        /// <summary>
        /// Applies each row of datatable to Exchange through PowerShell. It looks the mailbox up by
        /// alias, confirms the match by alias, display name or e-mail address, then grants the
        /// row's access right to the row's user alias. Account, URL and MFA choice come from
        /// Valuestore. Errors from single commands are logged and the loop moves on, so one bad row
        /// does not stop the rest.
        /// </summary>
        public void SetMigratePermission(string UserName, string Password, SqlConnection Connection, OleDbConnection oledbconn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy, System.Data.DataTable datatable)
        {
            Runspace runSpace = null;
            try
            {
                bool Sendasflag = false;
                bool Fullaccessflag = false;
                bool OnBehalfFlag = false;

                WSManConnectionInfo connectionInfo = null;

                // Without MFA a new runspace is opened on every call. With MFA one shared runspace
                // is kept in Valuestore and reused, and it is replaced only when it is found
                // closed.
                if (!Valuestore.UseMFA)
                {
                    // OpenRunspace connects with the stored account and URL; a runspace that comes
                    // back closed is opened before use.
                    Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out runSpace, connectionInfo, "");

                    if (runSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                        runSpace.Open();
                }
                else
                {
                    string validationmessage = string.Empty;

                    // The MFA runspace is created on first use and stored for later calls.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref validationmessage, out runSpace, "");
                        Valuestore.RegularRunspace = runSpace;
                    }

                    else
                    {
                        runSpace = Valuestore.RegularRunspace;

                        // A closed stored runspace is replaced by a new MFA connection, which is
                        // stored in its place.
                        if (runSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref validationmessage, out runSpace, "");
                            Valuestore.RegularRunspace = runSpace;
                        }
                    }
                }

                // An empty table sends no commands.
                if (datatable.Rows.Count > 0)
                {
                    for (int i = 0; i < datatable.Rows.Count; i++)
                    {
                        // The flags are reset for each row so that a right from the previous row
                        // is not granted again.
                        Fullaccessflag = false;
                        Sendasflag = false;
                        OnBehalfFlag = false;

                        // Get a mailbox name
                        string MailboxName = datatable.Rows[i]["Display Name"].ToString();

                        // Get a Mailbox Value
                        string strAlias = datatable.Rows[i]["Mailbox Alias"].ToString();
                        string strMemberName = datatable.Rows[i]["Mailbox EmailAddress"].ToString();
                        string UserName1 = datatable.Rows[i]["User Name"].ToString();
                        string UserAlias = datatable.Rows[i]["User Alias"].ToString();
                        string UseremailAddress = datatable.Rows[i]["User EmailAddress"].ToString();
                        string AccessRights = datatable.Rows[i]["Access Rights"].ToString();
                        Collection<PSObject> commandResult = null;
                        Pipeline cmdPipeLine = null;

                        Command getAllMailboxCommand = null;

                        // Get-Mailbox with the row's alias returns the mailbox whose properties
                        // are checked below. With SilentlyContinue, an unknown alias gives an
                        // empty result and no grants rather than an exception.
                        getAllMailboxCommand = new Command("Get-Mailbox");
                        getAllMailboxCommand.Parameters.Add("-Identity", strAlias);
                        getAllMailboxCommand.Parameters.Add("-ResultSize", "unlimited");

                        getAllMailboxCommand.Parameters.Add("-ErrorAction", "SilentlyContinue");
                        cmdPipeLine = runSpace.CreatePipeline();
                        cmdPipeLine.Commands.Add(getAllMailboxCommand);
                        try
                        {

                            commandResult = cmdPipeLine.Invoke();
                        }
                        catch (System.Management.Automation.RemoteException e)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(applicationName, "ConnecttoServerPS-RemoteException", e.Message);
                        }
                        catch (Exception er)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(applicationName, "ConnecttoServerPS", er.Message);
                        }


                        Command recipCommand = null;
                        string displayname = string.Empty;
                        string Alias = string.Empty;
                        string EmailAddress = string.Empty;
                        // A failed Get-Mailbox call is only logged, so commandResult stays null
                        // here and only this row is skipped.
                        if (commandResult == null)
                            continue;
                        // Each returned mailbox is matched and granted on its own.
                        foreach (var item in commandResult)
                        {
                            displayname = (item.Properties["DisplayName"].Value).ToString();
                            Alias = (item.Properties["Alias"].Value).ToString();
                            string[] strAddresses = (item.Properties["EmailAddresses"].Value).ToString().Split(',');

                            if (strAddresses.Length > 0)
                            {
                                foreach (string values in strAddresses)
                                {
                                    string[] Addressvalue = values.Split(':');
                                    if (Addressvalue.Count() > 2)
                                    {
                                        EmailAddress = Addressvalue[2].Replace("{", "");
                                        EmailAddress = Addressvalue[2].Replace("}", "");
                                    }
                                    else
                                    {
                                        EmailAddress = Addressvalue[1].Replace("{", "");
                                        EmailAddress = Addressvalue[1].Replace("}", "");
                                    }



                                }
                            }


                            // If any of these three values match, grant the permissions
                            if ((String.Equals(strAlias, Alias, StringComparison.InvariantCultureIgnoreCase)) || (String.Equals(MailboxName, displayname, StringComparison.InvariantCultureIgnoreCase)) || (String.Equals(strMemberName, EmailAddress, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // Access Rights must match exactly and case-sensitively. At most
                                // one of the three flags can be set per row, and any other value
                                // grants nothing.
                                if (AccessRights == "FullAccess")
                                {
                                    Fullaccessflag = true;
                                }
                                else if (AccessRights == "Send-As")
                                {
                                    Sendasflag = true;
                                }
                                else if (AccessRights == "SendOnBehalfTo")
                                {
                                    OnBehalfFlag = true;
                                }

                                if (Fullaccessflag == true)
                                {

                                    // FullAccess is added with Add-MailboxPermission and
                                    // InheritanceType All; Confirm false keeps the cmdlet from
                                    // prompting in this non-interactive pipeline.
                                    recipCommand = new Command("Add-MailboxPermission");
                                    recipCommand.Parameters.Add("-Identity", strAlias);
                                    recipCommand.Parameters.Add("-User", UserAlias);
                                    recipCommand.Parameters.Add("-AccessRights", "FullAccess");
                                    recipCommand.Parameters.Add("-InheritanceType", "All");
                                    recipCommand.Parameters.Add("Confirm", false);
                                    recipCommand.Parameters.Add("-ErrorAction", "SilentlyContinue");
                                    Pipeline pipeline = null;
                                    pipeline = runSpace.CreatePipeline();
                                    pipeline.Commands.Add(recipCommand);


                                    // A failed grant is logged, and the loop continues with the
                                    // next mailbox or row.
                                    try
                                    {
                                        pipeline.Invoke();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(applicationName, "FullAccess - MigratePermission", ex.Message);
                                    }


                                }
                                if (Sendasflag == true)
                                {
                                    // Send-As rows map to Add-RecipientPermission with the SendAs
                                    // right and the user alias as trustee.
                                    recipCommand = new Command("Add-RecipientPermission");
                                    recipCommand.Parameters.Add("-Identity", strAlias);
                                    recipCommand.Parameters.Add("-AccessRights", "SendAs");
                                    recipCommand.Parameters.Add("-Trustee", UserAlias);
                                    recipCommand.Parameters.Add("Confirm", false);
                                    recipCommand.Parameters.Add("-ErrorAction", "SilentlyContinue");
                                    Pipeline pipeline = null;
                                    pipeline = runSpace.CreatePipeline();
                                    pipeline.Commands.Add(recipCommand);


                                    try
                                    {
                                        pipeline.Invoke();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(applicationName, "SendAs - MigratePermission", ex.Message);
                                    }


                                }
                                if (OnBehalfFlag == true)
                                {
                                    // SendOnBehalfTo rows are applied with Set-Mailbox
                                    // -GrantSendOnBehalfTo, which is given the user alias as its
                                    // value.
                                    recipCommand = new Command("Set-Mailbox");
                                    recipCommand.Parameters.Add("-Identity", strAlias);
                                    recipCommand.Parameters.Add("-GrantSendOnBehalfTo", UserAlias);
                                    recipCommand.Parameters.Add("Confirm", false);
                                    recipCommand.Parameters.Add("-ErrorAction", "SilentlyContinue");
                                    Pipeline pipeline = null;
                                    pipeline = runSpace.CreatePipeline();
                                    pipeline.Commands.Add(recipCommand);


                                    try
                                    {
                                        pipeline.Invoke();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(applicationName, "SendOnbahalf - MigratePermission", ex.Message);
                                    }
                                }

                            }
                        }



                    }
                }

            }
            catch (Exception ex)
            {
                // Anything thrown outside the per-command handlers, such as a missing column in
                // the table, is logged and ends the whole run.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(applicationName, "MigratePermission", ex.Message);

            }
            finally
            {
                // Only the per-call runspace is disposed; the MFA runspace stays open in
                // Valuestore for reuse.
                if (!Valuestore.UseMFA && runSpace != null)
                    runSpace.Dispose();
            }
        }
        /// <summary>
        /// Reports whether the system default proxy has an address; any exception, such as a null
        /// Address when no proxy is set, gives false.
        /// </summary>
        private bool IsProxyServerSetForBrowser()
        {
            bool useproxy=false;
           
           
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    useproxy = true;
                 }
              }
            catch (Exception)
            {
                useproxy = false;
            }

            return useproxy;

           
        }
        /// <summary>
        /// Escape closes the window at once, skipping the confirmation that Cancel asks for.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            }
            catch (Exception)
            {
            }
        }
   }

}
