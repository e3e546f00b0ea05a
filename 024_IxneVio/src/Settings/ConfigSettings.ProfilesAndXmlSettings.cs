/*
 * Reads and writes the settings window's XML settings files, fills its tenant grid and user-name
 * combo boxes, checks form input, and tests SQL Server and Exchange Online connections. The
 * writers load the settings file when it exists, reuse the table with the matching name (or add a
 * new one), replace its rows with a single new row and write the whole DataSet back, so other
 * tables in the same file are kept. The readers load the file with DataSet.ReadXml and copy one
 * row's values into ref parameters, controls or the grid; where a table holds several rows, the
 * last row's values remain. Failures are logged through ErrorLog.ActiveErrorLogWriter and usually
 * end as a false result rather than an exception. Progress text is sent through
 * ProcessStatus.OnProcessStatusUpdate, often posted with Dispatcher.BeginInvoke so it runs on the
 * window's thread.
 */
using System;
using System.Windows;
using SqlClient = System.Data.SqlClient;
using System.Data;
using System.Net;
using System.Windows.Threading;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application;
using System.Text.RegularExpressions;

namespace IxneVio.Settings
{
    /// <summary>
    /// Interaction logic for ConfigSettings.xaml
    /// </summary>

    public partial class ConfigSettings
    {
        /// <summary>
        /// Gets the tenant details from the settings XML
        /// </summary>
        public bool GetTenantDetailsFromXml(string XMLFilePath)
        {
            // The result stays false unless the file exists and holds a tblExchServerSettings
            // table with at least one row; any exception later in the method also resets it to
            // false.
            bool IsTenantExists = false;
            try
            {
                string XmlPath = string.Empty;

                DataSet dataset = new DataSet();
                DataTable datatable = new DataTable("tblExchServerSettings");

                DataColumn datacolumn = new DataColumn("TenantName");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("UserName");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("URL");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("Description");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("Authentication");
                datatable.Columns.Add(datacolumn);

                if (string.IsNullOrEmpty(XMLFilePath))
                {

                    // A null or empty argument falls back to ServerSettings.XML, resolved through
                    // ApplicationPath; the writers below use the same default, so they all share
                    // one file.
                    XmlPath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                else
                {
                    // Adding empty strings on both sides leaves the caller's path unchanged.
                    XmlPath = @"" + XMLFilePath + "";
                }
                if (System.IO.File.Exists(XmlPath))
                {
                    // ReadXml infers tables and columns from the element names in the file, so the
                    // columns read below exist only if the file contains them.
                    dataset.ReadXml(XmlPath);
                    datatable = dataset.Tables["tblExchServerSettings"];
                    if (datatable != null && datatable.Rows.Count > 0)
                    {
                        // The grid gets its own table without the URL column, so URL is read from
                        // the file but never shown.
                        DataTable dtGridTenantDetails = new DataTable();
                        dtGridTenantDetails.Columns.Add("TenantName");
                        dtGridTenantDetails.Columns.Add("UserName");
                        dtGridTenantDetails.Columns.Add("Description");
                        dtGridTenantDetails.Columns.Add("Authentication");
                        // Clearing the grid source and both tenant combos first means that a
                        // second call replaces the earlier entries instead of adding to them.
                        dgvTentantsdetials.ItemsSource = null;
                        cmboExchangeOnlineTenantName.Items.Clear();
                        cmboSPOnlineTenantName.Items.Clear();
                        foreach (DataRow dr in datatable.Rows)
                        {
                            DataRow dGridRow = dtGridTenantDetails.NewRow();
                            // The grid and both combos are emptied before this loop, and
                            // ItemsSource is assigned only after it, so every row is copied.
                            if (dgvTentantsdetials.Items.Count == 0)
                            {
                                // A file row without a TenantName, UserName or Description column
                                // makes the indexer throw; the outer catch then logs the error and
                                // returns false, and the grid keeps its null source.
                                dGridRow["TenantName"] = dr["TenantName"].ToString();
                                dGridRow["UserName"] = dr["UserName"].ToString();
                                dGridRow["Description"] = dr["Description"].ToString();
                                // The default value remains only when the file has no
                                // Authentication column, because that indexer then throws and the
                                // empty catch below ignores it; a column that exists but holds no
                                // value gives DBNull, whose ToString is an empty string, and that
                                // replaces the default.
                                dGridRow["Authentication"] = "Single Factor Authentication";
                                try
                                {
                                    dGridRow["Authentication"] = dr["Authentication"].ToString();
                                }
                                catch
                                {
                                    //nothing declared explicitly
                                }
                                dtGridTenantDetails.Rows.Add(dGridRow);
                                // AcceptChanges only marks the grid rows as unchanged; it has no
                                // effect on what the grid displays.
                                dtGridTenantDetails.AcceptChanges();
                                // Both combos receive the tenant names in file order, and
                                // duplicate names are not filtered out.
                                cmboExchangeOnlineTenantName.Items.Add(dr["TenantName"].ToString());
                                cmboSPOnlineTenantName.Items.Add(dr["TenantName"].ToString());
                            }

                        }
                        dgvTentantsdetials.ItemsSource = dtGridTenantDetails.DefaultView;

                        // Returns true whenever the file has at least one tenant row.
                        IsTenantExists = true;
                        // Selecting index 0 picks the first tenant read from the file, so the
                        // combos have a selection without any user action.
                        if (cmboExchangeOnlineTenantName.Items.Count > 0)
                        {
                            cmboExchangeOnlineTenantName.SelectedIndex = 0;
                        }
                        if (cmboSPOnlineTenantName.Items.Count > 0)
                        {
                            cmboSPOnlineTenantName.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Only the exception message is logged, and the false result tells the caller that
                // no tenant list was loaded.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetailsFromXml", exc.Message);
                IsTenantExists = false;
            }
            return IsTenantExists;
        }

        /// <summary>
        /// Validate Inputs
        /// </summary>
        private bool ValidateInputs()
        {
            // The checks run in a fixed order and stop at the first failure, which shows a message
            // box and returns false. This first check applies only when an email user name is
            // given; because the password is trimmed, a password made only of spaces counts as
            // empty.
            if (drpEmailUserName.Text.Trim() != string.Empty && txtEmailPassword.Password.Trim() == string.Empty)
            {
                // Per the inline comment, index 6 is the Email Notification page; on any other
                // page the message also names 'Other Settings', where the field is found.
                if (listMenu.SelectedIndex != 6) //Email Notification
                    MessageBox.Show("Password cannot be empty. Enter the password in 'Other Settings' and try again", CONFIG_SETTINGS_HEADER_STEP2, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                else
                    MessageBox.Show("Password cannot be empty. Enter the password and try again", CONFIG_SETTINGS_HEADER_STEP2, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return false;
            }

            if ((txtFromAddress.Text.Trim() != string.Empty) && !(Regex.IsMatch(txtFromAddress.Text.Trim(), @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase)))
            {
                if (listMenu.SelectedIndex != 6) //Email Notification
                    MessageBox.Show("From address format is not valid. Edit the address in 'Other Settings' and try again", CONFIG_SETTINGS_HEADER_STEP2, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                else
                    MessageBox.Show("From address format is not valid. Edit the address and try again", CONFIG_SETTINGS_HEADER_STEP2, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return false;
            }



            // The tenant check runs only when the grid exists and the current module name is
            // neither empty nor "Office 365 Migration Planning"; it counts the Exchange tenant
            // combo that GetTenantDetailsFromXml fills.
            if (dgvTentantsdetials != null)
            {
                if (Valuestore.CurrentModuleName != "Office 365 Migration Planning")
                {
                    if (!string.IsNullOrEmpty(Valuestore.CurrentModuleName))
                    {
                        if (cmboExchangeOnlineTenantName.Items.Count == 0)
                        {
                            MessageBox.Show("Add a Tenant in Tenant Settings.", "Configuration Settings", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                    }

                }
            }

            // The SQL fields are required only when DatabaseSettings is "SQL". The server name is
            // not trimmed, so a name made only of spaces passes this check.
            if (DatabaseSettings == "SQL")
            {

                if (string.IsNullOrEmpty(txtSQLServerName.Text))
                {
                    MessageBox.Show("Enter SQL Server Name.", "Configuration Settings", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                else
                    if (SQLDatabasesettings == "SQL_Authentication")
                    {
                        if (string.IsNullOrEmpty(cmdSQLUserName.Text))
                        {
                            MessageBox.Show("For SQL Authentication, User Name should not be empty.", "Configuration Settings", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                        else if (string.IsNullOrEmpty(txtSQLPassword.Password))
                        {
                            MessageBox.Show("For SQL Authentication, Password should not be empty.", "Configuration Settings", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return false;
                        }
                    }
            }


            // An empty refresh interval is rejected first, and then a zero interval.
            if (string.IsNullOrEmpty(Convert.ToString(UDMin.Text)))
            {
                MessageBox.Show("Specify a time interval to automatically refresh the report data", "Data Retention Settings", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return false;
            }
            // The text is compared literally, so only the spellings "0" and "00" count as zero
            // here.
            if (UDMin.Text == "0" || UDMin.Text == "00")
            {
                MessageBox.Show("Specify a valid time interval to automatically refresh the report data", "Data Retention Settings", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return false;
            }


            return true;


        }

        void EnableOneDriveFedAuth()
        {
            try
            {
                // Both fields are enabled first and then disabled again when index 1 (Federated
                // Authentication) is selected, so after each call the fields match the current
                // selection, whatever they were before.
                cmboSPOnlineUserName.IsEnabled = true;
                TxtPasswordSPOnlineSettings.IsEnabled = true;
                if (cmboSPOnlineAuthentication.SelectedIndex == 1)  // For Federated Authentication
                {
                    cmboSPOnlineUserName.IsEnabled = false;
                    TxtPasswordSPOnlineSettings.IsEnabled = false;

                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnableOneDriveFedAuth", exc.Message);
            }
        }
        /// <summary>
        /// Method to check SqlServerConnection can be established
        /// </summary>
        bool IsValidSqlServer()
        {
            // Success stays false, and no connection is tried, when SQLDatabasesettings is neither
            // "SQL_Authentication" nor "Windows_Authentication".
            bool Success = false;
            SqlClient.SqlConnection Connection = null;
            try
            {
                SqlClient.SqlConnectionStringBuilder ConnectionBuilder = new SqlClient.SqlConnectionStringBuilder();
                // A null server name becomes an empty data source, which makes Open throw; the
                // connection targets the master database, so the test needs only the server and
                // the login, not any particular application database.
                ConnectionBuilder.DataSource = SqlServerName ?? string.Empty;
                ConnectionBuilder.InitialCatalog = "master";
                if (SQLDatabasesettings == "SQL_Authentication")
                {
                    ConnectionBuilder.UserID = SqlUserName ?? string.Empty;
                    ConnectionBuilder.Password = SqlPassword ?? string.Empty;
                    Connection = (new System.Data.SqlClient.SqlConnection(ConnectionBuilder.ConnectionString));
                    // Success means only that Open returned. The connection is closed in the
                    // finally block right after, so this is a reachability and login test that
                    // keeps nothing open.
                    Connection.Open();
                    Success = true;
                }
                else if (SQLDatabasesettings == "Windows_Authentication")
                {
                    ConnectionBuilder.IntegratedSecurity = true;
                    Connection = (new System.Data.SqlClient.SqlConnection(ConnectionBuilder.ConnectionString));
                    Connection.Open();
                    Success = true;

                }

            }
            catch (Exception ex)
            {
                // The log entry and the message box are posted to the dispatcher, so they run
                // after this method has returned. The returned value is already false, because
                // Success is set to true only after Open succeeds.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {

                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "IsValidSqlServer", ex.Message);
                    MessageBox.Show(this, "The following error occured connecting to '" + SqlServerName + "':" + ex.Message, "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Success = false;
                }));

            }
            finally
            {
                if (Connection != null)
                {
                    Connection.Close();
                }
            }
            // SQLValid keeps the last test result on the form, so other code can read it after
            // this call.
            SQLValid = Success;
            return Success;

        }


        /// <summary>
        /// The edit and delete buttons are always switched together, with the same value.
        /// </summary>
        private void ToggleButtons(bool Value)
        {
            btnTenantEditTenant.IsEnabled = Value;
            btnTenantDeleteTenant.IsEnabled = Value;           
        }

        /// <summary>
        /// Returns true only when the remote runspace opens. The runspace is closed again at once,
        /// so this tests the credentials and the connection without running any command. On
        /// failure, Error receives a message for the user and an entry is added to dicError.
        /// </summary>
        private bool ConnectToExchServerPS(string UserName, string Password, ref string Error)
        {
            bool IsConnected = false;
            string FitredErrorMessage = string.Empty;

            string FinalReason = string.Empty;

            try
            {
                int ErrorCode;
                // The password is copied one character at a time into a SecureString for
                // PSCredential; a null password throws here and ends up in the outer catch.
                System.Security.SecureString securepassword = new System.Security.SecureString();
                foreach (char item in Password)
                {
                    securepassword.AppendChar(item);
                }

                PSCredential creds = new PSCredential(UserName, securepassword);

                // The connection uses WSMan remoting to the Exchange Online remote PowerShell
                // endpoint and the Microsoft.Exchange configuration, with Basic authentication and
                // at most 4 redirections.
                WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);

                connInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connInfo.MaximumConnectionRedirectionCount = 4;

                // Status text is posted rather than shown at once, so it may appear after the
                // connection attempt has already moved on.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    ProcessStatus.OnProcessStatusUpdate("Creating Exchange Online connection...");
                }));

                Runspace Connection = RunspaceFactory.CreateRunspace(connInfo);




                PowerShell PowerShellInstance = null;
                try
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        ProcessStatus.OnProcessStatusUpdate("Opening Exchange Online connection...");
                    }));


                    Connection.Open();
                    IsConnected = true;
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException exception)
                {
                    try
                    {
                        // The last two characters of the transport message are removed. A null
                        // message, or one shorter than two characters, makes Substring throw, and
                        // then the exception's Message is used instead.
                        FitredErrorMessage = exception.TransportMessage.Substring(0, exception.TransportMessage.Length - 2);
                    }
                    catch (Exception)
                    {
                        FitredErrorMessage = exception.Message;
                    }
                    ErrorCode = exception.ErrorCode;
                    // Code 5 adds a hint about user privileges, and 1326 and the two negative
                    // codes add a hint about the user name and password; any other code gives only
                    // the raw message, and FinalReason stays empty.
                    if (ErrorCode == 5)
                    {
                        Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + FitredErrorMessage + (Environment.NewLine) + "Ensure the given user has sufficient privileges to collect data from Exchange Online.";
                        FinalReason = "Ensure the given user has sufficient privileges to collect data from Exchange Online.";
                    }
                    else if ((ErrorCode == 1326) || (ErrorCode == -2144108175) || (ErrorCode == -2144108477))
                    {


                        Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + FitredErrorMessage + (Environment.NewLine) + "Ensure the given user name and password is valid.";
                        FinalReason = "Ensure the given user name and password is valid.";

                    }
                    else
                    {
                        Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + FitredErrorMessage;

                    }

                    // Each dicError entry holds four strings in this order: user name, filtered
                    // message, short reason, full error text; transport failures are keyed by
                    // their error code.
                    var ErrorDetails = new string[] { UserName, FitredErrorMessage, FinalReason, Error };
                    dicError.Add(ErrorCode, ErrorDetails);
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);

                   
                }
                catch (System.Management.Automation.RemoteException exception)
                {
                    // A remote failure reports the category of the error record instead of the
                    // transport message, and it is stored under key 0.
                    Error = "Unable to access to Exchange Server" + Environment.NewLine + Environment.NewLine + exception.ErrorRecord.CategoryInfo.Category.ToString() + Environment.NewLine + "Ensure the entered user has sufficient privileges to generate the reports in Exchange Online.";
                    FitredErrorMessage = exception.Message;
                    FinalReason = "Ensure the entered user has sufficient privileges to generate the reports in Exchange Online.";

                    var ErrorDetails = new string[] { UserName, FitredErrorMessage, FinalReason, Error };
                    dicError.Add(0, ErrorDetails);

                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
                }
                catch (Exception exception)
                {
                    Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + exception.Message;
                    FitredErrorMessage = exception.Message;

                    var ErrorDetails = new string[] { UserName, FitredErrorMessage, FinalReason, Error };
                    // Any other failure while opening is also stored under key 0, with an empty
                    // FinalReason.
                    dicError.Add(0, ErrorDetails);
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);

                }
                finally
                {
                    try
                    {

                            // The runspace is local to this call, so it is always closed and
                            // disposed here.
                            if (Connection != null)
                            {
                                // The runspace is closed before it is disposed; an error during
                                // cleanup is only logged, so it cannot replace the result or Error
                                // set above.
                                Connection.Close();
                                Connection.Dispose();
                                if (PowerShellInstance != null)
                                {
                                    PowerShellInstance.Dispose();
                                }
                            }

                        }
                    catch (System.Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", ex.Message);

                    }
                }
            }
            catch (Exception exception)
            {
                // This outer catch covers failures before the runspace is opened, such as building
                // the credential or the connection info, and it records them the same way as the
                // inner catch, under key 0.
                Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + exception.Message;
                FitredErrorMessage = exception.Message;

                var ErrorDetails = new string[] { UserName, FitredErrorMessage, FinalReason, Error };
                dicError.Add(0, ErrorDetails);

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);

            }

            return IsConnected;
        }

        /// <summary>
        /// LoadProfiles
        /// </summary>
        private void LoadProfiles()
        {
            try
            {
                // The status text is posted to the dispatcher, and the profile names are read at
                // once without waiting for it.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    ProcessStatus.OnProcessStatusUpdate("Loading profiles'");


                }));
                // For each profile name, the loop below looks for a description row whose "Profile
                // Name" matches without regard to case, and stops at the first match; when no
                // description file is available, drProfileDescXML is null and the search is
                // skipped.
                string[] arrProfile = ProfileManagerBase.GetProfile();

                DataRowCollection drProfileDescXML = GetProfilesDescriptionFromXML();
                for (int i = 0; i < arrProfile.Length; i++)
                {
                    if (drProfileDescXML != null)
                    {
                        for (int iProDesc = 0; iProDesc < drProfileDescXML.Count; iProDesc++)
                        {
                            if (string.Equals(arrProfile[i], drProfileDescXML[iProDesc]["Profile Name"].ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "frmConfigurationSeetings", exc.Message);
            }
        }


        /// <summary>
        /// Remove Profiles
        /// </summary>
        private bool RemoveProfiles()
        {
            return true;
        }

        /// <summary>
        /// load profiles in Combo
        /// </summary>
        private void LoadProfilesCmbox()
        {
            try
            {

                // The names from GetProfile are added in the order returned to the SharePoint,
                // Exchange, SQL and email user-name lists, so all four offer the same profiles.
                cmboSPOnlineUserName.Items.Clear();
                cmboExchangeOnlineUserName.Items.Clear();
                cmdSQLUserName.Items.Clear();

                string[] arrProfile = ProfileManagerBase.GetProfile();

                DataRowCollection drProfileDescXML = GetProfilesDescriptionFromXML();
                for (int i = 0; i < arrProfile.Length; i++)
                {
                    cmboSPOnlineUserName.Items.Add(arrProfile[i]);
                    cmboExchangeOnlineUserName.Items.Add(arrProfile[i]);
                    cmdSQLUserName.Items.Add(arrProfile[i]);
                    drpEmailUserName.Items.Add(arrProfile[i]);
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadProfilesCmbox", exc.Message);
            }
        }

        /// <summary>
        /// Status update while validating the SQL Server
        /// </summary>
        private void SqlFUpdate()
        {
            // This reads txtSQLServerName.Text, so it must run on the window's thread, for example
            // by being posted through the Dispatcher.
            ProcessStatus.OnProcessStatusUpdate("Contacting and validating SQl Server '" + txtSQLServerName.Text + "'. Please Wait...");
        }

        private void SqlSUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Storing SQL Server settings. Please wait...");
        }

        private void SmptUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Storing Smpt Server settings. Please wait...");
        }

        private void ProxyUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Storing Proxy Server settings. Please wait...");
        }

        private void StatusFUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Creating Exchange Online connection...");
        }
        private void StatusSUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Opening Exchange Online connection...");

        }
        private void StatusSPUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Opening SharePoint Online connection...");
        }
        private void StatusODUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Storing OneDrive settings. Please wait...");
        }
        private void StatusTUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Checking if mailbox server role is enabled...");
        }

        private void ProfileUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Loading profiles...");
        }

        /// <summary>
        /// Storing SQL server settings
        /// </summary>
        public void WriteToXmlSqlSettings(string XmlPath, string ServerName, string UserName, short DBType, short SqlAuthnOpion = (short)1)
        {
            // Saves the SQL settings as the only row of tblSqlServerSettings. The password is
            // never written; GetSqlServerSettingsFromXML looks it up later through the profile
            // named by UserName.
            try
            {
                DataSet dataset = new DataSet();
                DataTable datatable = new DataTable("tblSqlServerSettings");
                DataRow datarow;

                DataColumn datacolumn = new DataColumn("DBType");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("SqlServerName");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("AuthenticationMode");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("UserName");
                datatable.Columns.Add(datacolumn);

                if (string.IsNullOrEmpty(XmlPath))
                {

                    // A null or empty path falls back to the shared ServerSettings.XML file.
                    XmlPath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                else
                {
                    XmlPath = @"" + XmlPath + "";
                }

                if (System.IO.File.Exists(XmlPath))
                {
                    dataset.ReadXml(XmlPath);
                    // The table already in the file is reused, so the other tables read from the
                    // file, such as the tenant and proxy settings, are written back unchanged.
                    if (dataset.Tables.Contains("tblSqlServerSettings"))
                    {
                        datatable = dataset.Tables["tblSqlServerSettings"];
                    }
                    else
                    {
                        dataset.Tables.Add(datatable);
                    }
                }
                else
                {

                    // When no file exists, the new file holds only this table.
                    dataset.Tables.Add(datatable);

                }

                if (datatable != null && datatable.Rows.Count > 0)
                {
                    // Removing the old rows keeps one row per file: a second save replaces the
                    // first instead of adding a row.
                    datatable.Rows.Clear();
                }

                datarow = datatable.NewRow();
                // The reader maps "0" to Local and "1" to SQLServer, and treats any other value as
                // Local.
                datarow["DBType"] = DBType;
                datarow["SqlServerName"] = ServerName;
                // The SqlAuthnOpion argument is used only when SQLDatabasesettings is neither
                // known string; for example, with "Windows_Authentication" the value 0 is stored
                // even if the caller passed 1.
                if (SQLDatabasesettings == "Windows_Authentication")
                {
                    SqlAuthnOpion = 0;
                }
                else if (SQLDatabasesettings == "SQL_Authentication")
                {
                    SqlAuthnOpion = 1;
                }

                // GetSqlServerSettingsFromXML reads "0" as Windows authentication and any other
                // value as SQL authentication.
                datarow["AuthenticationMode"] = SqlAuthnOpion;
                datarow["UserName"] = UserName;

                datatable.Rows.Add(datarow);
                dataset.AcceptChanges();
                // WriteXml here writes data without an inline schema, so a later ReadXml infers
                // the columns again from the elements.
                dataset.WriteXml(XmlPath);

            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToXmlSqlSettings", exc.Message);
            }
        }

        /// <summary>
        /// Storing proxy server settings
        /// </summary>
        public void WriteToXmlProxyServerSettings(string XmlPath, short ProxyKind, short CredentialKind, string ProxyAddress, string ProxyPort, string ProxyExceptions, string ProxyByPassLocal, string ProfileName, bool CurrentCredential, bool SpecificCredential)
        {
            // Saves the proxy, data retention and module listing settings as the only row of
            // tblProxyServerSettings, following the same load, reuse, clear and write steps as the
            // SQL writer.
            try
            {
                DataSet dataset = new DataSet();
                DataTable datatable = new DataTable("tblProxyServerSettings");
                DataRow datarow;

                DataColumn datacolumn = new DataColumn("ProxyKind");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("ProxyAddress");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("ProxyPort");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("ProxyExceptions");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("ProxyByPassLocal");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("CredentialKind");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("ProfileName");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("CurrentCredential");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("SpecificCredential");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("DataRetention");
                datatable.Columns.Add(datacolumn);

                datacolumn = new DataColumn("ModuleListing");
                datatable.Columns.Add(datacolumn);

                if (string.IsNullOrEmpty(XmlPath))
                {
                    XmlPath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                else
                {
                    XmlPath = @"" + XmlPath + "";
                }
                if (System.IO.File.Exists(XmlPath))
                {
                    dataset.ReadXml(XmlPath);
                    if (dataset.Tables.Contains("tblProxyServerSettings"))
                    {
                        datatable = dataset.Tables["tblProxyServerSettings"];
                        try
                        {
                            // Columns missing from a table loaded from the file are added before
                            // the new row is created, so the DataRetention and ModuleListing
                            // assignments below do not throw; DontShowDialog is added only in this
                            // branch, never to a newly created table, and no value is set for it
                            // here.
                            if (!datatable.Columns.Contains("DataRetention"))
                            {
                                datacolumn = new DataColumn("DataRetention");
                                datatable.Columns.Add(datacolumn);
                            }
                            if (!datatable.Columns.Contains("ModuleListing"))
                            {
                                datacolumn = new DataColumn("ModuleListing");
                                datatable.Columns.Add(datacolumn);

                            }
                            if (!datatable.Columns.Contains("DontShowDialog"))
                            {
                                datacolumn = new DataColumn("DontShowDialog");
                                datatable.Columns.Add(datacolumn);

                            }
                        }
                        catch
                        {

                        }


                    }
                    else  // (table not there in dataset)
                    {
                        // When the file exists but has no proxy table, the new eleven-column table
                        // is added next to the existing tables.
                        dataset.Tables.Add(datatable);
                    }
                }
                else
                {

                    dataset.Tables.Add(datatable);

                }

                if (datatable != null && datatable.Rows.Count > 0)
                {
                    // Clearing the rows keeps a single proxy row per file.
                    datatable.Rows.Clear();
                }

                datarow = datatable.NewRow();

                datarow["ProxyKind"] = ProxyKind;
                datarow["ProxyAddress"] = ProxyAddress;
                datarow["ProxyPort"] = ProxyPort;
                datarow["ProxyExceptions"] = ProxyExceptions;
                datarow["ProxyByPassLocal"] = ProxyByPassLocal;
                datarow["CredentialKind"] = CredentialKind;
                datarow["ProfileName"] = ProfileName;
                // DataRetention comes from UDMinNumericValue, and GetProxyServerSettingsFromXML
                // copies it back into UDMin.Text.
                datarow["DataRetention"] = UDMinNumericValue;

                // ModuleListing holds the text "all" or "licensed", depending on
                // ShowAllModulesinModuleListing.
                if (ShowAllModulesinModuleListing)
                {
                    datarow["ModuleListing"] = "all";
                }
                else
                {
                    datarow["ModuleListing"] = "licensed";
                }
                // The two credential flags are stored as column values, and
                // GetProxyServerSettingsFromXML returns them only as strings.
                datarow["CurrentCredential"] = CurrentCredential;
                datarow["SpecificCredential"] = SpecificCredential;


                datatable.Rows.Add(datarow);
                dataset.AcceptChanges();
                dataset.WriteXml(XmlPath);
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToXmlProxyServerSettings", exc.Message);
            }
        }

        /// <summary>
        ///  Get profile description
        /// </summary>
        public DataRowCollection GetProfilesDescriptionFromXML()
        {
            // Returns the rows of tblProfileDescription from ProfileDescription.XML, or null when
            // the file or table is missing, the table is empty, or reading fails.
            DataSet dataset = new DataSet();
            DataTable datatable = new DataTable("tblProfileDescription");
            string XMLFilePath = "";
            DataRowCollection Profile = null;
            try
            {
                // XMLFilePath is set to an empty string just above, so the path always resolves to
                // ProfileDescription.XML.
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ProfileDescription.XML");
                }

                // As in the other readers, these columns are replaced by whatever table ReadXml
                // creates from the file.
                datatable.Columns.Clear();
                datatable.Columns.Add("Profile Name", System.Type.GetType("System.String"));
                datatable.Columns.Add("Description", System.Type.GetType("System.String"));

                if (System.IO.File.Exists(XMLFilePath))
                {
                    dataset.ReadXml(XMLFilePath);
                    datatable = dataset.Tables["tblProfileDescription"];
                    if ((datatable != null) && (datatable.Rows.Count > 0))
                    {
                        // The caller gets the row collection itself, not a copy; LoadProfiles and
                        // LoadProfilesCmbox check it for null.
                        Profile = datatable.Rows;
                    }
                }

            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetProfilesDescriptionFromXML", exc.Message);
                Profile = null;
            }
            finally
            {
                // Dispose runs only when datatable is not null, so when the file has no
                // tblProfileDescription table, neither the table nor the dataset is disposed.
                if (datatable != null)
                {
                    datatable.Dispose();
                    dataset.Dispose();
                }
            }
            return Profile;

        }


        /// <summary>
        /// Use this method to get sqlauthenticationmode,sqlServername,sqlusername,sqlpassword
        /// </summary>
        public bool GetSqlServerSettingsFromXML(string XMLFilePath, ref short Authenticationmode, ref string ServerName, ref string UserName, ref string Password, ref short DBType)
        {
            // The result is true only when the file exists and the settings table has rows;
            // otherwise the ref parameters keep the values the caller passed in.
            bool IsSqlServerExists = false;
            DataSet dataset = new DataSet();
            DataTable datatable = new DataTable("tblSQLServerSettings");
            string sXMLPath_Common = "";

            DataColumn datacolumn = new DataColumn("DBType");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("SqlServerName");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("AuthenticationMode");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("UserName");
            datatable.Columns.Add(datacolumn);

            try
            {
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    sXMLPath_Common = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                else
                {
                    sXMLPath_Common = @"" + XMLFilePath + "";
                }

                if (System.IO.File.Exists(sXMLPath_Common))
                {
                    dataset.ReadXml(sXMLPath_Common);
                    // The name "tblSQLServerSettings" also finds the "tblSqlServerSettings" table
                    // that WriteToXmlSqlSettings writes, because DataTableCollection ignores case
                    // in name lookups when only one table matches.
                    datatable = dataset.Tables["tblSQLServerSettings"];
                    if (datatable != null && datatable.Rows.Count > 0)
                    {
                        // When several rows exist, each one overwrites the ref parameters, so the
                        // last row's values are returned; WriteToXmlSqlSettings always keeps a
                        // single row.
                        foreach (DataRow datarow in datatable.Rows)
                        {
                            // The value is compared as text: "1" gives SQLServer, and "0", an
                            // empty value or anything else gives Local.
                            if (datarow["DBType"].ToString() == "0")
                            {
                                DBType = (short)DBTypes.Local;

                            }
                            else if (datarow["DBType"].ToString() == "1")
                            {

                                DBType = (short)DBTypes.SQLServer;
                            }
                            else
                            {
                                DBType = (short)DBTypes.Local;
                            }

                            ServerName = (datarow["SqlServerName"].ToString());

                            // Only "0" gives Windows authentication; any other value, including an
                            // empty one, gives SQL authentication.
                            if (datarow["AuthenticationMode"].ToString() == "0")
                            {
                                Authenticationmode = (short)SQLAtuhenticationMode.Windows;
                            }
                            else
                            {
                                Authenticationmode = (short)SQLAtuhenticationMode.Sql;
                            }
                            UserName = (datarow["UserName"].ToString());
                            // The password is read only for the SQLServer type and only when a
                            // stored profile with that user name exists. A missing profile is
                            // logged, Password keeps its previous value, and the method still
                            // returns true.
                            if (DBType == (short)DBTypes.SQLServer)
                            {
                                if (ProfileManagerBase.IsProfileExist(UserName))
                                {
                                    // The stored credential is cast to NetworkCredential, so its
                                    // Password property gives the plain-text password for the
                                    // caller.
                                    NetworkCredential ObjNetworkCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(UserName);
                                    Password = ObjNetworkCredential.Password;
                                    ObjNetworkCredential = null;
                                }
                                else
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Stored profile for the Sqlusername '" + UserName + "' not available.");
                                }
                            }

                        }
                        IsSqlServerExists = true;
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSqlServerSettingsFromXML", exc.Message);
                IsSqlServerExists = false;
            }
            finally
            {
                if (datatable != null)
                {
                    datatable.Dispose();
                    dataset.Dispose();
                }
            }
            return IsSqlServerExists;
        }

        /// <summary>
        /// Use to get ConfigSettings proxy values from xml
        /// </summary>
        public bool GetProxyServerSettingsFromXML(string XMLFilePath, ref short ProxyKind, ref short CredentialKind, ref string ProxyAddress, ref string ProxyPort, ref string ProxyExceptions, ref string ProxyByPassLocal, ref string ProfileName, ref string CurrentCredetial, ref string SpecificCredential)
        {
            // The result is true only when the file exists and the proxy table has rows; a missing
            // column in the row makes the indexer throw, and the method returns false with the
            // earlier ref parameters already set.
            bool IsProxyServerExists = false;
            DataSet dataset = new DataSet();
            DataTable datatable = new DataTable("tblProxyServerSettings");

            DataColumn datacolumn = new DataColumn("ProxyKind");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("ProxyAddress");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("ProxyPort");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("ProxyExceptions");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("ProxyByPassLocal");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("CredentialKind");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("ProfileName");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("CurrentCredential");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("SpecificCredential");
            datatable.Columns.Add(datacolumn);

            datacolumn = new DataColumn("DataRetention");
            datatable.Columns.Add(datacolumn);


            try
            {
                // Unlike the other readers, a given path is used exactly as passed.
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }


                if (System.IO.File.Exists(XMLFilePath))
                {
                    dataset.ReadXml(XMLFilePath);
                    // ReadXml replaces the prepared table; when the file has no proxy table,
                    // datatable becomes null and the method returns false.
                    datatable = dataset.Tables["tblProxyServerSettings"];
                    if (datatable != null && datatable.Rows.Count > 0)
                    {
                        foreach (DataRow datarow in datatable.Rows)
                        {
                            // "0" gives IESettings, "1" gives NoProxy, and any other text,
                            // including an empty value, gives ManualProxy.
                            if (datarow["ProxyKind"].ToString() == "0")
                            {
                                ProxyKind = (short)ProxyScriptKind.IESettings;
                            }
                            else if (datarow["ProxyKind"].ToString() == "1")
                            {
                                ProxyKind = (short)ProxyScriptKind.NoProxy;
                            }
                            else
                            {
                                ProxyKind = (short)ProxyScriptKind.ManualProxy;
                            }

                            ProxyAddress = (datarow["ProxyAddress"].ToString());
                            ProxyPort = (datarow["ProxyPort"].ToString());
                            ProxyExceptions = (datarow["ProxyExceptions"].ToString());
                            ProxyByPassLocal = (datarow["ProxyByPassLocal"].ToString());
                            ProfileName = (datarow["ProfileName"].ToString());
                            // The data retention value goes straight into the UDMin control rather
                            // than a ref parameter, so this method changes the form and must run
                            // on its thread; ValidateInputs later checks this text.
                            UDMin.Text = (datarow["DataRetention"].ToString());
                            // Only "0" gives UserProfile; any other value gives
                            // SpecifiedCredentials.
                            if (datarow["CredentialKind"].ToString() == "0")
                            {
                                CredentialKind = (short)ProxyCredentialKind.UserProfile;
                            }
                            else
                            {
                                CredentialKind = (short)ProxyCredentialKind.SpecifiedCredentials;
                            }

                            // The two credential flags come back as the text stored in the file,
                            // not as booleans.
                            CurrentCredetial = (datarow["CurrentCredential"].ToString());
                            SpecificCredential = (datarow["SpecificCredential"].ToString());

                        }
                        IsProxyServerExists = true;
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetProxyServerSettingsFromXML", exc.Message);
                IsProxyServerExists = false;
            }
            finally
            {
                // As in the other readers, Dispose runs only when the proxy table was found, so a
                // file without that table leaves the dataset undisposed.
                if (datatable != null)
                {
                    datatable.Dispose();
                    dataset.Dispose();
                }
            }
            return IsProxyServerExists;

        }
    }
}
