using Microsoft.VisualBasic;
using MigratePermission;
using O365Planning.Common;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailSuite.Support;
using Common = O365Planning.Common.Common;

namespace IxneVio.Settings
{
    /// <summary>
    /// Interaction logic for WndAddExchg.xaml
    /// </summary>
    /// 
    public partial class WndAddExchg : Window
    {
        public bool Configured;
        /// <summary>
        /// Set to true only when the user confirms with OK after both connections succeeded.
        /// BtnCanel_Click and btnCancel_Click leave it unchanged.
        /// </summary>
        public bool ConnectionStatus;
        /// <summary>
        /// Set by the caller before the window loads. When true, Window_Loaded reloads the saved
        /// row for ExchangeServerFQDN and locks the server and version fields.
        /// </summary>
        public bool IsEdit;
        public bool isEnded;
        /// <summary>
        /// Receives the Exchange error text through the ref parameter of ConnectExchangeServer.
        /// DstrError plays the same role for the directory check.
        /// </summary>
        public string strError;
        public string DstrError;
        public Pelvera.Office.Application.UI.ProcessStatusUpdater objStatusUpdater;
        /// <summary>
        /// Becomes true after a status window has been shown once. The next hyperlink click then
        /// copies the buffered Temp text into the freshly bound status object.
        /// </summary>
        public bool IsStatusLoaded;
        /// <summary>
        /// Holds a plain-string copy of the Exchange progress text. The bound status object is
        /// replaced each time a status window closes, so this copy is what lets the text be shown
        /// again.
        /// </summary>
        public string TempExchangeMessage;
        public string TempDirectoryMessage;
        string Module_Name = "WndAddExchg";
        /// <summary>
        /// DataContext of FrmConnectionStatusObj, obtained with an "as" cast. Every connection
        /// method writes its progress into whichever instance is current when it runs.
        /// </summary>
        ConnectionStatusValue ConnectionStatusValueobj;

        public string ExchangeUserName { get; set; }

        /// <summary>
        /// Full server name as typed, for example "ex01.corp.local". It is the key of the saved XML
        /// row, while ExchangeServer holds only the first label, "ex01".
        /// </summary>
        public string ExchangeServerFQDN { get; set; }
        public string ExchangeServer { get; set; }

        public string ExchangeVersion { get; set; }

        public string ExchangePassword { get; set; }

        public string DirectoryServerName { get; set; }

        public string DirectoryUserName { get; set; }

        public string DirectoryPassword { get; set; }

        /// <summary>
        /// Created once per dialog, then replaced after each ShowDialog, because WPF cannot show a
        /// window again once it has closed.
        /// </summary>
        public FrmConnectionStatus FrmConnectionStatusObj = new FrmConnectionStatus();
        public WndAddExchg()
        {
            InitializeComponent();
            // Binds the status object right away, so the connection methods have somewhere to
            // write progress even before any status window has been opened.
            ConnectionStatusValueobj = FrmConnectionStatusObj.DataContext as ConnectionStatusValue;
        }

        /// <summary>
        /// The same button acts as Connect and as OK. Its content is switched to "_OK" only after
        /// both servers connect, and this string comparison depends on that exact content.
        /// </summary>
        private async void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Both Temp buffers are cleared on every press, including the OK press.
            TempExchangeMessage = string.Empty;
            TempDirectoryMessage = string.Empty;
            if (btnConnect.Content.ToString() == "_OK")
            {
                ConnectionStatus = true;
                // Saves the property values captured at the last successful connect, not the
                // current control text. For example, a user name edited after connecting is not
                // saved until Connect runs again.
                WriteExchangeServerSettingsintoXML(ExchangeServerFQDN);
                Close();
            }
            else
            { 
            if (Validate())
            {
                // Only the first dot-separated label is kept as the short server name:
                // "ex01.corp.local" becomes "ex01". Validate has already required at least three
                // non-empty labels.
                string[] ExchangeServerArrayObj = txtExchgServerName.Text.Trim().Split('.');
                ExchangeServer = ExchangeServerArrayObj[0].ToString();
                ExchangeServerArrayObj = null;
                ExchangeServerFQDN = txtExchgServerName.Text.Trim(); 
                ExchangeUserName = cmbExchUserName.Text.Trim();
                ExchangeVersion = cmbExchangeVersion.Text.Trim();
                // Passwords are kept only in memory and in the profile calls. The XML row written
                // later has no password column.
                ExchangePassword = txtExchgPassword.Password;
                DirectoryServerName = txtDirectoryServerName.Text.Trim();
                DirectoryUserName = cmbDirectoryUserName.Text.Trim();
                DirectoryPassword = txtDirectoryPassword.Password;
               // Awaiting keeps the UI responsive while the checks run on worker tasks. The checks
               // also flip this button between Connect and OK.
               await DirectroyServerandExchangeServer();                
            }
                       
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool Validate()
        {
           
            bool isValid = true;
            // The emptiness tests use the untrimmed text, so a name made only of spaces passes
            // here. It then fails the FQDN check, because trimming leaves no dots.
            if (txtExchgServerName.Text == string.Empty)
            {
                System.Windows.MessageBox.Show("Enter Exchange Server name", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);  
                isValid = false;
            }
            else if (cmbExchUserName.Text == string.Empty)
            {
                System.Windows.MessageBox.Show("Enter Exchange Server User name", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                isValid = false;
            }
            else if (txtExchgPassword.Password == string.Empty)
            {
                System.Windows.MessageBox.Show("Enter Exchange Server Password", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                isValid = false;
            }
            else if (txtDirectoryServerName.Text == string.Empty)
            {
                System.Windows.MessageBox.Show("Enter Directory Server name", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                isValid = false;
            }
            else if (cmbDirectoryUserName.Text == string.Empty)
            {
                System.Windows.MessageBox.Show("Enter Directory Server User name", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                isValid = false;
            }
            else if (txtDirectoryPassword.Password == string.Empty)
            {
                System.Windows.MessageBox.Show("Enter Directory Server Password", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                isValid = false;
            }
            else
            {               
                if (txtExchgServerName.Text != string.Empty)
                {
                    string[] ExchangeServerDetails = txtExchgServerName.Text.Trim().Split('.');
                    // At least two dots are required: "ex01.corp.local" splits into 3 parts
                    // (Length - 1 = 2) and passes, while "ex01.local" gives 2 parts and is
                    // rejected.
                    if (ExchangeServerDetails.Length - 1 >= 2)
                    {
                        foreach (string ArrElement in ExchangeServerDetails)
                        {
                            // Rejects empty labels, such as the middle one in "ex01..corp.local"
                            // or the trailing one in "ex01.corp.".
                            if (string.IsNullOrEmpty(ArrElement))
                            {
                                System.Windows.MessageBox.Show("The entered Exchange Server name is not valid", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                                isValid = false;
                                return isValid;
                            }
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("The entered Exchange Server name is not valid", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        isValid = false;
                        return isValid;
                    }
                }
                if (cmbExchUserName.Text != string.Empty)
                {
                    string[] UserDetails = cmbExchUserName.Text.Trim().Split('\\');
                    if (UserDetails.Length < 2)
                    {
                        System.Windows.MessageBox.Show("The entered Exchange Username is not valid", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        return false;
                    } 
                    foreach (string ArrElement in UserDetails)
                    {
                        // An empty part such as in "CORP\" or "\admin" sets the result to false
                        // but only leaves the loop. The directory user name is still checked
                        // afterwards and can show a second message.
                        if (string.IsNullOrEmpty(ArrElement))
                        {
                            System.Windows.MessageBox.Show("The entered Exchange Username is not valid", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                            isValid = false;
                            break;
                        }
                    }
                }
                if (cmbDirectoryUserName.Text != string.Empty)
                {
                    string[] UserDetails = cmbDirectoryUserName.Text.Trim().Split('\\');
                    if (UserDetails.Length < 2)
                    {
                        System.Windows.MessageBox.Show("The entered Directory Username is not valid", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        return false;
                    } 
                    foreach (string ArrElement in UserDetails)
                    {
                        if (string.IsNullOrEmpty(ArrElement))
                        {
                            System.Windows.MessageBox.Show("The entered Directory Username is not valid", "Server Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                            isValid = false;
                            return isValid;
                        }
                    }
                }
              }               
          return isValid;
        }

        /// <summary>
        /// Upserts one row keyed by Exchange Server FQDN into the settings XML. Existing tables and
        /// rows in the file are preserved. Returns true only when WriteXml finished, and any
        /// exception is logged and yields false. ReportName is the FQDN to replace.
        /// </summary>
        public bool WriteExchangeServerSettingsintoXML(string ReportName)
        {
            bool ReturnValue = false;
            string XmlPath = string.Empty;

            try
            {
                bool blnLocked = false;
                DataSet SettingsDataSet = new DataSet();
                DataTable SettingsDataTable = new DataTable(Product.DirectoryServerSettingsTableName);
                DataRow SettingsDataRow = null;

                try
                {
                    // XmlPath is always empty at this point, so the fixed file under the Product
                    // document and app-data folders is always used.
                    if (string.IsNullOrEmpty(XmlPath)) //default application specific XML path
                    {
                        XmlPath = Product.DocumentPathFolder + Product.appDataFolderName + "\\Pelvera Office 365 Management Suite Settings\\MigrationPlanningServerSettings.XML";
                    }

                    // This freshly prepared table is used only when the file is missing or lacks
                    // the settings table. Otherwise the table read from the file replaces it.
                    Common.SetReportHeader("Exchange Server Settings", ref SettingsDataTable);
                    if (File.Exists(XmlPath))
                    {
                        SettingsDataSet.ReadXml(XmlPath);
                        if (SettingsDataSet.Tables.Contains(Product.DirectoryServerSettingsTableName))
                        {
                            SettingsDataTable = SettingsDataSet.Tables[Product.DirectoryServerSettingsTableName];
                        }
                        else
                        {
                            SettingsDataSet.Tables.Add(SettingsDataTable);
                        }
                    }
                    else
                    {
                        SettingsDataSet.Tables.Add(SettingsDataTable);
                    }

                    if (SettingsDataTable != null && SettingsDataTable.Rows.Count > 0)
                    {
                        int indexToBeRemoved = -1;
                        // Matching ignores case, and the scan keeps only the last matching index.
                        // With duplicate rows for the same FQDN, only the last one is removed.
                        for (int i = 0; SettingsDataTable.Rows.Count > i; i++)
                        {

                            // Reading a missing column throws. The inner catch logs that and the
                            // method returns false.
                            if (SettingsDataTable.Rows[i]["Exchange Server FQDN"].ToString().ToLower() == ReportName.ToLower())
                            {
                                indexToBeRemoved = i;
                            }
                        }

                        if (indexToBeRemoved != -1)
                        {
                            SettingsDataTable.Rows.RemoveAt(indexToBeRemoved);
                        }
                    }

                    // The new row is appended after the removal, so an edited server moves to the
                    // end of the table rather than keeping its old position.
                    SettingsDataRow = SettingsDataTable.NewRow();
                    SettingsDataRow["Exchange Server"] = ExchangeServer;
                    SettingsDataRow["Exchange Server FQDN"] = ExchangeServerFQDN;
                    SettingsDataRow["Exchange Version"] = ExchangeVersion;
                    SettingsDataRow["Exchange Username"] = ExchangeUserName;
                    SettingsDataRow["Directory Server"] = DirectoryServerName;
                    SettingsDataRow["Directory Username"] = DirectoryUserName;
                 
                    SettingsDataTable.Rows.Add(SettingsDataRow);
                    SettingsDataRow = null;

                    // AcceptChanges clears the row states before saving, so the file holds plain
                    // current values.
                    SettingsDataSet.AcceptChanges();
                    SettingsDataSet.WriteXml(XmlPath);
                    // Set only after WriteXml returns. The finally block copies it into
                    // ReturnValue, so any earlier failure leaves the result false.
                    blnLocked = true;
                    SettingsDataTable.Dispose();
                    SettingsDataSet.Dispose();

                }
                catch (Exception rexcv)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "WriteServerSettingsintoXML", rexcv.Message);
                }
                finally
                {
                    ReturnValue = blnLocked;
                }
            }
            catch (Exception exception)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "WriteServerSettingsintoXML", exception.Message);
            }
            return ReturnValue;
        }

        /// <summary>
        /// Clears only the Exchange properties before closing. The directory properties keep
        /// whatever they held.
        /// </summary>
        private void BtnCanel_Click(object sender, RoutedEventArgs e)
        {
            ExchangeVersion = null;
            ExchangeServer = null;
            ExchangeUserName = null;
            ExchangePassword = null;
            Close();
        }

        /// <summary>
        /// Succeeds when the Global Catalog RootDSE of ServerName can be opened through ADSI with
        /// the given credentials; no data is read from it. Progress text goes to both the bound
        /// status object and TempDirectoryMessage. On failure, ErrorMessage receives the exception
        /// text. Runs on a worker task.
        /// </summary>
        public bool ConnectDirectoryServer(string ServerName, string UserName, string Password, ref string ErrorMessage)
        {
            // Assignment rather than append, so each attempt starts a fresh directory log. The
            // text names DirectoryServerName, while the connection itself uses the ServerName
            // argument.
            ConnectionStatusValueobj.DirectoryConnectionStatus = "Preparing to connect with Directory Server " + DirectoryServerName + Environment.NewLine;
            TempDirectoryMessage = "Preparing to connect with Directory Server " + DirectoryServerName + Environment.NewLine;
            bool Functionreturnvalue = false;
            ActiveDs.IADsOpenDSObject GCObject = null;
            try
            {
                string GCConnectionURL = null;
                var queryOptions = 1;
                ConnectionStatusValueobj.DirectoryConnectionStatus += Environment.NewLine + "Connecting to " + DirectoryServerName + Environment.NewLine;
                TempDirectoryMessage += Environment.NewLine + "Connecting to " + DirectoryServerName + Environment.NewLine;
                GCConnectionURL = "GC://" + ServerName + "/RootDSE";
                ConnectionStatusValueobj.DirectoryConnectionStatus += Environment.NewLine + "Attempting to Query Root Directory Service Agent " + DirectoryServerName + Environment.NewLine;
                TempDirectoryMessage += Environment.NewLine + "Attempting to Query Root Directory Service Agent " + DirectoryServerName + Environment.NewLine;
                // Uses the Visual Basic GetObject moniker lookup for the LDAP ADSI namespace. If
                // the result is not an IADsOpenDSObject, the "as" cast gives null, the next call
                // throws, and the catch reports a failure.
                GCObject = Interaction.GetObject("LDAP:") as ActiveDs.IADsOpenDSObject;
                // queryOptions (1) is passed as the flag argument. Success is judged only by this
                // call not throwing.
                ActiveDs.IADs RootDSE = GCObject.OpenDSObject(GCConnectionURL, UserName, Password, queryOptions);
                ConnectionStatusValueobj.DirectoryConnectionStatus += Environment.NewLine + "Connected to " + DirectoryServerName + Environment.NewLine;
                TempDirectoryMessage += Environment.NewLine + "Connected to " + DirectoryServerName + Environment.NewLine;
                Functionreturnvalue = true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ConnectionStatusValueobj.DirectoryConnectionStatus += Environment.NewLine + ErrorMessage + Environment.NewLine;
                TempDirectoryMessage += Environment.NewLine + ErrorMessage + Environment.NewLine;
            }
            finally
            {
                GCObject = null;
            }
            
            return Functionreturnvalue;
        }

        /// <summary>
        /// Chooses the connection method from the version text, which must exactly match one of the
        /// five listed combo values. Any other text returns false without adding an error message
        /// or any further status text. Exceptions from the chosen method are logged and also give
        /// false.
        /// </summary>
        public bool ConnectExchangeServer(string ExchangeVersion, string ExchangeServerName, string ExchangeUserName, string ExchangePassword, ref string error)
        {

            bool Functionreturnvalue = false;
            try
            {
                // Assignment resets the Exchange log for this attempt, and the version-specific
                // methods append to it. The short name in the text is the ExchangeServer property.
                ConnectionStatusValueobj.ExchangeConnectionStatus = "Preparing to connect with Exchange Server " + ExchangeServer + Environment.NewLine;
                TempExchangeMessage = "Preparing to connect with Exchange Server " + ExchangeServer + Environment.NewLine;


                switch (ExchangeVersion)
                {
                    // 2003 and 2007 both use the WMI route. 2010, 2013 and 2016 share the remote
                    // PowerShell route.
                    case "Exchange 2003":

                        Functionreturnvalue = ConnectExchangeServer2003(ExchangeVersion, ExchangeServerName, ExchangeUserName, ExchangePassword, ref error);

                        break;

                    case "Exchange 2007":

                        Functionreturnvalue = ConnectExchangeServer2003(ExchangeVersion, ExchangeServerName, ExchangeUserName, ExchangePassword, ref error);

                        break;

                    case "Exchange 2010":

                        Functionreturnvalue = ConnectExchangeServer2010_2013_2016(ExchangeVersion, ExchangeServerName, ExchangeUserName, ExchangePassword, ref error);

                        break;
                    case "Exchange 2013":

                        Functionreturnvalue = ConnectExchangeServer2010_2013_2016(ExchangeVersion, ExchangeServerName, ExchangeUserName, ExchangePassword, ref error);

                        break;
                    case "Exchange 2016":

                        Functionreturnvalue = ConnectExchangeServer2010_2013_2016(ExchangeVersion, ExchangeServerName, ExchangeUserName, ExchangePassword, ref error);

                        break;
                }
            }
            catch (Exception Exception)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectExchangeServer", Exception.Message);
            }
            return Functionreturnvalue;
        }

        /// <summary>
        /// Connects to the Exchange WMI namespace on the given server and returns the scope's
        /// IsConnected state. Each failure kind gets its own user-facing text, which is written to
        /// strError, appended to both status logs and logged. An empty server name fails
        /// immediately with a fixed message.
        /// </summary>
        private bool ConnectExchangeServer2003(string ExcahngeVersion, string ExchangeServer, string ExchangeUserName, string ExchangePassword, ref string strError)
        {
            bool Functionreturnvalue = false;

            ConnectionOptions objConnectionOptions = new ConnectionOptions();
            ManagementScope objManagementScope = null;

            string strExchangeServerName = "";

            string strExchangeWMIMetaPath = "\\root\\MicrosoftExchangeV2";

            if (!string.IsNullOrEmpty(ExchangeServer))
            {
                // For example, server "ex01" gives the WMI path "\\ex01\root\MicrosoftExchangeV2".
                strExchangeServerName = @"\\" + ExchangeServer + strExchangeWMIMetaPath;
                try
                {
                    string machineObject = "";
                    string LocalDomain="";
                    try
                    {
                        LocalDomain = Environment.UserDomainName;
                    }
                    catch (Exception rwqqq)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", rwqqq.Message);
                    }
                    // Forms DOMAIN\MACHINE for this computer, for example "CORP\PC1". It falls
                    // back to the bare machine name when the domain lookup fails or is empty.
                    machineObject = Environment.MachineName;
                    if (!string.IsNullOrEmpty(LocalDomain))
                    {
                        machineObject = LocalDomain + "\\" + Environment.MachineName;
                    }

                    ConnectionStatusValueobj.ExchangeConnectionStatus += Environment.NewLine + "Connecting to Remote Powershell for " + ExchangeServer + Environment.NewLine;
                    TempExchangeMessage += Environment.NewLine + "Connecting to Remote Powershell for " + ExchangeServer + Environment.NewLine;

                    try
                    {
                        // Case-insensitive comparison. When the given user name equals this
                        // computer's DOMAIN\MACHINE, the scope is built without explicit
                        // credentials.
                        if (string.Compare(ExchangeUserName, machineObject, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // ExchangeUserName is the same as the machine running the app
                            objManagementScope = new ManagementScope(strExchangeServerName);
                        }
                        else
                        {
                            objConnectionOptions.Username = ExchangeUserName;
                            objConnectionOptions.Password = ExchangePassword;

                            objManagementScope = new ManagementScope(strExchangeServerName, objConnectionOptions);
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", ex.Message);
                    }
                    try
                    {
                        objManagementScope.Connect();
                        ConnectionStatusValueobj.ExchangeConnectionStatus += Environment.NewLine + "Connected with Remote Powershell for " + ExchangeServer + Environment.NewLine;
                        TempExchangeMessage += Environment.NewLine + "Connected with Remote Powershell for " + ExchangeServer + Environment.NewLine;
                    }
                    catch (ManagementException ExchManagementException)
                    {
                        string errorCode = ExchManagementException.ErrorCode.ToString();
                        // Case-sensitive comparison of the target server with this computer's
                        // name. A match selects the local-server message before the error code is
                        // checked.
                        if(string.Equals(ExchangeServer, Environment.MachineName))
                        {
                            strError = "Unable to connect to target Exchange 2003 Server." + Environment.NewLine + Environment.NewLine + ExchManagementException.Message;
                            ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                            TempExchangeMessage += strError;
                        }
                        else if (string.Equals(errorCode, "-2147217394"))
                        {
                            strError = "Unable to connect to " + ExchangeServer + "." + Environment.NewLine + Environment.NewLine + ExchManagementException.Message + Environment.NewLine + Environment.NewLine +
                                "Ensure Domain Name and Server Name is valid.";
                            ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                            TempExchangeMessage += strError;
                        }
                        else
                        {
                            strError = "Unable to connect to " + ExchangeServer + "." + Environment.NewLine + Environment.NewLine + ExchManagementException.Message + Environment.NewLine + Environment.NewLine +
                                "Ensure Domain Name and Exchange Server version is valid." + Environment.NewLine + Environment.NewLine + "Error Code: " + ExchManagementException.ErrorCode;
                            ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                            TempExchangeMessage += strError;
                        }

                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", strError);

                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        strError = "Unable to connect to " + ExchangeServer + "." + Environment.NewLine + Environment.NewLine + exception.Message + Environment.NewLine + Environment.NewLine + "Ensure the given user has sufficient privileges to connect to and collect data from target Exchange Server. ";
                        ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                        TempExchangeMessage += strError;
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", strError);
                    }
                    catch (COMException comException)
                    {
                        strError = "Unable to connect to " + ExchangeServer + "." + Environment.NewLine + Environment.NewLine + comException.Message + Environment.NewLine + Environment.NewLine + "Make sure the server name is valid.";
                        ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                        TempExchangeMessage += strError;
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", strError);
                    }
                    catch (Exception exrerr)
                    {
                        strError = "Unable to connect to " + ExchangeServer + "." + Environment.NewLine + Environment.NewLine + exrerr.Message + Environment.NewLine + Environment.NewLine + "Ensure the given user has sufficient privileges to connect to and collect data from target Exchange Server.";
                        ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                        TempExchangeMessage += strError;
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", strError);

                    }

                    // Reached after the inner catches have reported any connect failure.
                    // IsConnected then decides the result.
                    Functionreturnvalue = objManagementScope.IsConnected;
                }
                catch (ThreadAbortException threadAbortException)
                {
                    try
                    {
                        strError = threadAbortException.Message;
                        ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                        TempExchangeMessage += strError;
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", "Click cancel the current report " + strError);
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectExchangeServer2003", ex.Message);
                    }
                }

                catch(Exception Exception)
                {
                    strError = "Unable to connect to " + ExchangeServer + "." + Environment.NewLine + Environment.NewLine + Exception.Message + Environment.NewLine + Environment.NewLine + "Ensure the given user has sufficient privileges to connect to and collect data from target Exchange Server.";
                    ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                    TempExchangeMessage += strError;
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", strError);

                }
            }
            else
            {
                strError = "Connection Failed, Try again...The Exchange Server name is null or empty";
                ConnectionStatusValueobj.ExchangeConnectionStatus += strError;
                TempExchangeMessage += strError;
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectToExchange2k3Server", strError);
            }
            return Functionreturnvalue;
        }

        /// <summary>
        /// Opens a remote PowerShell runspace over WS-Management with the given credentials and
        /// runs Get-ExchangeServer. The result is true when any returned server is a mailbox server
        /// with a non-null AdminDisplayVersion; server names are not compared. The runspace and the
        /// PowerShell instance are disposed in the finally block.
        /// </summary>
        private bool ConnectExchangeServer2010_2013_2016(string ExcahngeVersion, string ExchangeServer, string ExchangeUserName, string ExchangePassword, ref string strError)
        {
            bool Functionreturnvalue = false;

            try
            {
                SecureString ss = new SecureString();
                string pwstr = ExchangePassword;
                // PSCredential accepts only a SecureString, so the plain password is copied into
                // one character by character.
                foreach (char x in pwstr)
                {
                    ss.AppendChar(x);
                }

                Runspace runspace = null;

                string strServerURI;
                string strShellURI;
                PSCredential objPSCredential;
                PowerShell powershellInstance;
                runspace = null;
                ConnectionStatusValueobj.ExchangeConnectionStatus += Environment.NewLine + "Connecting to Remote Powershell for " + ExchangeServer + Environment.NewLine;
                TempExchangeMessage += Environment.NewLine + "Connecting to Remote Powershell for " + ExchangeServer + Environment.NewLine;
                // The connection URI is built from the Common prefix and suffix around the server
                // argument. DirectroyServerandExchangeServer passes the short name here (for
                // example "ex01"), not the FQDN.
                strServerURI = Common.sHttp + ExchangeServer + Common.strSystemURI;
                strShellURI = Common.ShellURI;
                objPSCredential = new PSCredential(ExchangeUserName, ss);
                // Creating the runspace does not contact the server. The first network call
                // happens at runspace.Open below.
                runspace = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(strServerURI), strShellURI, objPSCredential));

                //Get Exchange Server Details
                powershellInstance = PowerShell.Create();
                powershellInstance.AddCommand("Get-ExchangeServer");

                //Execute the power shell commands
                try
                {
                    ConnectionStatusValueobj.ExchangeConnectionStatus += Environment.NewLine + "Invoking Remote Powershell for " + ExchangeServer + Environment.NewLine;
                    TempExchangeMessage += Environment.NewLine + "Invoking Remote Powershell for " + ExchangeServer + Environment.NewLine;

                    runspace.Open();
                    ConnectionStatusValueobj.ExchangeConnectionStatus += Environment.NewLine + "Connected with Remote Powershell for " + ExchangeServer + Environment.NewLine;
                    TempExchangeMessage += Environment.NewLine + "Connected with Remote Powershell for " + ExchangeServer + Environment.NewLine;
                    // The command was added before the runspace existed. Attaching the runspace
                    // only after Open succeeds means Invoke runs remotely on the open session.
                    powershellInstance.Runspace = runspace;

                    Collection<PSObject> ServerInfo = new Collection<PSObject>();

                    ServerInfo = powershellInstance.Invoke();
                    ConnectionStatusValueobj.ExchangeConnectionStatus += Environment.NewLine + "Fetching Exchange Server details and Validating " + ExchangeServer + Environment.NewLine;
                    TempExchangeMessage += Environment.NewLine + "Fetching Exchange Server details and Validating " + ExchangeServer + Environment.NewLine;

                    if (ServerInfo.Count > 0)
                    {
                        foreach (PSObject result in ServerInfo)
                        {
                            // IsDBNull comes from the Visual Basic Information helpers. Both
                            // properties are read from each returned PSObject by member name.
                            if (!Information.IsDBNull(result.Members["IsMailboxServer"].Value) && ((bool)result.Members["IsMailboxServer"].Value) == true)
                            {
                                if (!Information.IsDBNull(result.Members["AdminDisplayVersion"].Value))
                                {
                                    ConnectionStatusValueobj.ExchangeConnectionStatus += Environment.NewLine + "Connected To Exchange Server " + ExchangeServer + Environment.NewLine;
                                    TempExchangeMessage += Environment.NewLine + "Connected To Exchange Server " + ExchangeServer + Environment.NewLine;
                                    Functionreturnvalue = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception Exception)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectExchangeServer2010_2013_2016", Exception.Message);
                    ConnectionStatusValueobj.ExchangeConnectionStatus += Environment.NewLine + Exception.Message + Environment.NewLine;
                    TempExchangeMessage += Environment.NewLine + Exception.Message + Environment.NewLine;
                }
                finally
                {
                    // Runs on success or failure, including when Open threw, because the runspace
                    // was already assigned before the inner try.
                    runspace.Close();
                    runspace.Dispose();
                    powershellInstance.Dispose();
                }


            }
            catch (Exception Exception)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "ConnectExchangeServer2010_2013_2016", Exception.Message);
            }
            return Functionreturnvalue;
        }

        /// <summary>
        /// Returns true when the system default proxy has a non-empty absolute address. Any
        /// exception yields false.
        /// </summary>
        public static bool getproxy()
        {


            bool proxyValue = false;

            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                    proxyValue = true;

            }
            catch (Exception)
            {
                proxyValue = false;
            }

            return proxyValue;
        }

        /// <summary>
        /// Fills both user-name combo boxes with the saved profile names. In edit mode it also
        /// restores the saved row into the properties and the controls. Passwords are not restored
        /// here; they are filled only when a combo selection matches a saved profile.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TempDirectoryMessage = string.Empty;
            TempExchangeMessage = string.Empty;
            string[] aryUserDetails = null;

            try
            {
                // Each returned name is added to both combos, so a single saved account can be
                // chosen for Exchange, for the directory, or for both.
                aryUserDetails = ProfileManagerBase.GetProfile();

                if (aryUserDetails.Length > 0)
                {
                    cmbExchUserName.Items.Clear();
                    cmbDirectoryUserName.Items.Clear();

                    foreach (string userName in aryUserDetails)
                    {
                        cmbExchUserName.Items.Add(userName);
                        cmbDirectoryUserName.Items.Add(userName);
                    }
                }
                if (IsEdit == true)
                {
                    // The properties must be filled from the XML before they are copied into the
                    // controls below. ExchangeServerFQDN must be set by the caller before the
                    // window loads.
                    GetExchangeServerDetails(ExchangeServerFQDN);
                    // The FQDN, version and directory server are locked so the XML row key cannot
                    // change during an edit. The user names stay editable.
                    txtExchgServerName.IsEnabled = false;
                    cmbExchangeVersion.IsEnabled = false;
                    txtDirectoryServerName.IsEnabled = false;
                    txtDirectoryServerName.Text = DirectoryServerName;
                    cmbDirectoryUserName.Text = DirectoryUserName;
                    cmbExchangeVersion.Text = ExchangeVersion;
                    txtExchgServerName.Text = ExchangeServerFQDN;
                    cmbExchUserName.Text = ExchangeUserName;
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "cmbExchUserName_DropDownOpened", ex.Message);
            }
            finally
            {
                aryUserDetails = null;
            }
        }

        /// <summary>
        /// When the selected name has a saved profile, its stored password is copied into the
        /// Exchange password box, so a saved account needs no retyping.
        /// </summary>
        private void cmbExchUserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string userName = null;
            if (cmbExchUserName.SelectedItem != null)
            {
                userName = cmbExchUserName.SelectedItem.ToString();
                if (userName != null && ProfileManagerBase.IsProfileExist(userName))
                {
                    System.Net.NetworkCredential userCredentials = (System.Net.NetworkCredential)ProfileManagerBase.GetNetworkCredentials(userName);
                    txtExchgPassword.Password = userCredentials.Password;
                }
            }
        }

        /// <summary>
        /// Runs the directory check and then the Exchange check one after the other, each on the
        /// thread pool. The awaits resume on the UI thread, which is where the icons and spinners
        /// are switched. The Exchange check runs even if the directory check fails. Only when both
        /// succeed are the credentials saved and the button turned into OK.
        /// </summary>
        private async Task DirectroyServerandExchangeServer()
        {
            // Disabling the button prevents a second overlapping run. Both result branches below
            // enable it again.
            btnConnect.IsEnabled = false;

           
            bool DirectoryblnConnectReturnValue = false;
            bool ExchangeblnConnectReturnValue = false;
            CircularProgressBar ccpbDomainConnectTool = new CircularProgressBar();
            try
            {
                    imgDirectoryServerConnected.Visibility = System.Windows.Visibility.Hidden;
                    imgDirectoryServerError.Visibility = System.Windows.Visibility.Hidden;
                    DirectoryPanelLoading.Visibility = System.Windows.Visibility.Visible;
                    ExchangePanelLoading.Visibility = System.Windows.Visibility.Visible;
                    imgExchangeServerError.Visibility = System.Windows.Visibility.Hidden;
                    imgExchangeServerConnected.Visibility = System.Windows.Visibility.Hidden;
                // ConnectDirectoryServer writes its error into the DstrError field through ref. A
                // field is used because a lambda cannot capture a ref parameter.
                await Task.Run((() =>
                {
                    DirectoryblnConnectReturnValue = ConnectDirectoryServer(DirectoryServerName, DirectoryUserName, DirectoryPassword, ref DstrError);
                }));
                if (DirectoryblnConnectReturnValue == true)
                {
                    imgDirectoryServerConnected.Visibility = System.Windows.Visibility.Visible;
                    DirectoryPanelLoading.Visibility = System.Windows.Visibility.Hidden;
                    imgDirectoryServerError.Visibility = System.Windows.Visibility.Hidden;

                }
                else
                {
                    imgDirectoryServerConnected.Visibility = System.Windows.Visibility.Hidden;
                    DirectoryPanelLoading.Visibility = System.Windows.Visibility.Hidden;
                    imgDirectoryServerError.Visibility = System.Windows.Visibility.Visible;
                }
                await Task.Run((Action)(() =>
                {
                    ExchangeblnConnectReturnValue = ConnectExchangeServer(ExchangeVersion, ExchangeServer, ExchangeUserName, ExchangePassword, ref strError);
                }));
                if (ExchangeblnConnectReturnValue == true)
                {
                    imgExchangeServerConnected.Visibility = System.Windows.Visibility.Visible;
                    ExchangePanelLoading.Visibility = System.Windows.Visibility.Hidden;
                    imgExchangeServerError.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    imgExchangeServerConnected.Visibility = System.Windows.Visibility.Hidden;
                    ExchangePanelLoading.Visibility = System.Windows.Visibility.Hidden;
                    imgExchangeServerError.Visibility = System.Windows.Visibility.Visible;
                }
                // Both flags are already computed, so the non-short-circuit "&" only combines them
                // here.
                if (DirectoryblnConnectReturnValue & ExchangeblnConnectReturnValue)
                {
                    // Assign User Name and Password in the Profile Settings
                    if (!ProfileManagerBase.IsProfileExist(DirectoryUserName))
                    {
                        ProfileManagerBase.AddProfile(DirectoryUserName, DirectoryPassword);
                    }
                    else
                    {
                        ProfileManagerBase.UpdateProfile(DirectoryUserName, DirectoryPassword);
                    }

                    if (!ProfileManagerBase.IsProfileExist(ExchangeUserName))
                    {
                        ProfileManagerBase.AddProfile(ExchangeUserName, ExchangePassword);
                    }
                    else
                    {
                        ProfileManagerBase.UpdateProfile(ExchangeUserName, ExchangePassword);
                    }

                    // From now on, the next click or Enter press saves the settings and closes
                    // instead of reconnecting.
                    btnConnect.Content = "_OK";
                    btnConnect.IsEnabled = true;
                }
                else
                {
                    btnConnect.IsEnabled = true;
                    btnConnect.Content = "_Connect";
                }
            }            
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Module_Name, "VerificationCredentials", ex.Message);
            }
         
        }

        /// <summary>
        /// Same password autofill as for the Exchange combo, but targeting the directory password
        /// box.
        /// </summary>
        private void cmbDirectoryUserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string userName = null;
            if (cmbDirectoryUserName.SelectedItem != null)
            {
                userName = cmbDirectoryUserName.SelectedItem.ToString();
                if (userName != null && ProfileManagerBase.IsProfileExist(userName))
                {
                    System.Net.NetworkCredential userCredentials = (System.Net.NetworkCredential)ProfileManagerBase.GetNetworkCredentials(userName);
                    txtDirectoryPassword.Password = userCredentials.Password;
                }
            }
        }

        /// <summary>
        /// Enter and Esc key functionality
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter takes the same path as a click, so it either connects or confirms OK
                // depending on the current button text. The async handler is not awaited here.
                btnConnect_Click(sender, e);
            }
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Copies the saved values for one FQDN into the properties. Matching here is
        /// case-sensitive, and if several rows match, the last one wins. The FQDN itself and the
        /// passwords are not taken from the row.
        /// </summary>
        private void GetExchangeServerDetails(string ServerFQDN)
        {
            DataTable dtbl = Common.GetServerSettingsFromXML("Exchange Server Settings", ServerFQDN);
            if (dtbl.Rows.Count > 0)
            {
                for (int i = 0; dtbl.Rows.Count > i; i++)
                {
                    if (dtbl.Rows[i]["Exchange Server FQDN"].ToString() == ServerFQDN)
                    {
                        ExchangeServer = dtbl.Rows[i]["Exchange Server"].ToString();
                        DirectoryServerName = dtbl.Rows[i]["Directory Server"].ToString();
                        ExchangeVersion = dtbl.Rows[i]["Exchange Version"].ToString();
                        ExchangeUserName = dtbl.Rows[i]["Exchange Username"].ToString();
                        DirectoryUserName = dtbl.Rows[i]["Directory Username"].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the modal status window with the directory log. Because a closed window cannot be
        /// reopened, a new one is created afterwards. Exceptions are swallowed, so a failure here
        /// leaves the dialog unchanged.
        /// </summary>
        private void DirectoryHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On the first click IsStatusLoaded is false, and the object filled during
                // connecting is shown as is. On later clicks, the new object is empty, so the
                // buffered text is copied into it.
                if (!string.IsNullOrEmpty(TempDirectoryMessage) && IsStatusLoaded)
                {
                    ConnectionStatusValueobj.DirectoryConnectionStatus = string.Empty;
                    ConnectionStatusValueobj.DirectoryConnectionStatus = TempDirectoryMessage;
                    IsStatusLoaded = false;
                }
                FrmConnectionStatusObj.ConnectionLabel = "Connection status for Directory Server";
                FrmConnectionStatusObj.Owner = this;
                FrmConnectionStatusObj.DirectoryScroll.Visibility = System.Windows.Visibility.Visible;
                FrmConnectionStatusObj.ShowDialog();
                IsStatusLoaded = true;
                // Recreate and bind the connection status object

                FrmConnectionStatusObj = new FrmConnectionStatus();
                // This write still goes to the old object, just before the field is rebound. The
                // new object stays empty until the next click copies TempDirectoryMessage in.
                ConnectionStatusValueobj.DirectoryConnectionStatus = TempDirectoryMessage;
                ConnectionStatusValueobj = FrmConnectionStatusObj.DataContext as ConnectionStatusValue;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Exchange counterpart of DirectoryHyperlink_Click, using the same copy, show, recreate
        /// and rebind sequence driven by TempExchangeMessage and IsStatusLoaded.
        /// </summary>
        private void ExchangeHyperLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(TempExchangeMessage) && IsStatusLoaded)
                {
                    ConnectionStatusValueobj.ExchangeConnectionStatus = string.Empty;
                    ConnectionStatusValueobj.ExchangeConnectionStatus = TempExchangeMessage;
                    IsStatusLoaded = false;
                }
                FrmConnectionStatusObj.ConnectionLabel = "Connection status for Exchange Server";
                FrmConnectionStatusObj.Owner = this;
                // Only the Exchange section of the status window is made visible. Each window is
                // created fresh, so the directory section keeps whatever visibility the status
                // window sets by default.
                FrmConnectionStatusObj.ExchangeScroll.Visibility = System.Windows.Visibility.Visible;
                FrmConnectionStatusObj.ShowDialog();
                IsStatusLoaded = true;
                // Recreate and bind the connection status object
                FrmConnectionStatusObj = new FrmConnectionStatus();
                ConnectionStatusValueobj.ExchangeConnectionStatus = TempExchangeMessage;
                ConnectionStatusValueobj = FrmConnectionStatusObj.DataContext as ConnectionStatusValue;
            }
            catch (Exception)
            {
            }

        }
    }
}
