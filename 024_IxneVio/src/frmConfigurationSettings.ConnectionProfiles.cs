/*
 * Manages the connection-related parts of the configuration form: a grid of Exchange Online
 * credentials stored in ServerSettings.XML, a list of stored user profiles with descriptions read
 * from XML, the SQL Server and proxy options, and validation of these before saving. Button
 * handlers mostly copy the selected values into form fields, then start a named task ("Connect",
 * "Load Profiles", "Remove Profiles") in the ProcessStatus dialog through the
 * ProcessStatus_ProcessStart handler. Methods that may run off the UI thread send status text and
 * message boxes back to it with Invoke. Settings go to ServerSettings.XML in the application path
 * unless a path is given. Errors are logged through ErrorLog rather than rethrown, so callers
 * learn of failure only from boolean results or fields such as SQLValid and SPValid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using System.Security;
using System.Security.Principal;
using MailSuite.Support;
using Pelvera.Office.Application.WindowsManagement;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Pelvera.Office.Application.UI;
using System.Data.SqlClient;
using LicenseManager;
using System.Reflection;
using System.Xml.Linq;

namespace IxneVio
{
    public partial class frmConfigurationSettings : Form
    {
        /// <summary>
        /// Parameterless delegate that wraps one of the status-update methods below, so a
        /// background method can run it on the UI thread with Control.Invoke.
        /// </summary>
        public delegate void UpdateCallback();
        #region ExchServerButtonsEvent

        #region "Delete an Office 365 User from the List Event"
        /// <summary>
        /// Deletes the credential row selected in dgConnections, after the user confirms, from both
        /// the grid and the XML file.
        /// </summary>
        private void deleteconnection_Click(object sender, EventArgs e)
        {
            try
            {
                if (dgConnections.RowCount > 0)
                {
                    // The user name is read before the row is removed, because afterwards the row
                    // index no longer points at it; the row comes from the first selected cell, so
                    // with several cells selected only that row counts.
                    string UserName = dgConnections.Rows[dgConnections.SelectedCells[0].RowIndex].Cells[0].Value.ToString();
                    // Ask the user to confirm the action.
                    DialogResult result = MessageBox.Show("Do you want to delete '" + dgConnections.Rows[dgConnections.SelectedCells[0].RowIndex].Cells[0].Value + "' from the list?", "Delete Exchange UserName", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                    if (result == DialogResult.Yes)
                    {
                        // The grid row is removed first and the XML entry second; a failure in
                        // Remove1 is logged inside it, so the row stays gone from the grid even if
                        // the file was not updated.
                        dgConnections.Rows.Remove(dgConnections.Rows[dgConnections.SelectedCells[0].RowIndex]);
                        Remove1(UserName,"");
                    }
                    // Once the last row is gone, the edit and delete toolbar buttons are disabled,
                    // because they act on a selected row that no longer exists.
                    if (dgConnections.RowCount == 0)
                        ToggleButtons(false);
                }
            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "deleteconnection_click", ex.Message);
            }
        }
        #endregion

        #region "Remove node in xml"
        /// <summary>
        /// Loads the XML file, removes every CredValues child of a tblExchServerSettings element
        /// whose text equals username, and saves the file again. The parent element and its other
        /// children stay in place. An empty xmlpath means the default ServerSettings.XML; any load
        /// or save error is logged and the file is left as it was.
        /// </summary>
        private void Remove1(string username,string xmlpath)
        {
            try
            {
                if (string.IsNullOrEmpty(xmlpath))
                    xmlpath = Common.ApplicationPath("ServerSettings.XML");
                XDocument doc = XDocument.Load(xmlpath);
                // ToList materialises the matches before they are removed, so the removals do not
                // change the descendant sequence while it is still being enumerated; when nothing
                // matches, the file is still saved unchanged.
                doc.Descendants("tblExchServerSettings").Select(node => new { node, attr = node.Element("CredValues") }).Where(a => a.attr != null && a.attr.Value == username).Select(a => a.attr).ToList().ForEach(x => { x.Remove(); });
                doc.Save(xmlpath);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "remove1()", ex.Message);
            }
        }
        
        /// <summary>
        /// Removes each whole tblExchServerSettings element whose TenantName child exactly equals
        /// Tenantname, including all of its children, and saves the file. Matching is ordinal and
        /// case-sensitive, so "Contoso" does not match "contoso".
        /// </summary>
        private void Remove(string Tenantname, string username,string url,string xmlpath)
        {
            try
            {
                if (string.IsNullOrEmpty(xmlpath))
                    xmlpath = Common.ApplicationPath("ServerSettings.XML");
                XDocument doc = XDocument.Load(xmlpath);
                // x.Parent is the tblExchServerSettings element, so its credentials and any other
                // settings for that tenant are deleted along with it.
                doc.Descendants("tblExchServerSettings").Select(node => new { node, attr = node.Element("TenantName") }).Where(a => a.attr != null && a.attr.Value == Tenantname).Select(a => a.attr).ToList().ForEach(x => { x.Parent.Remove(); });
                doc.Save(xmlpath);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "remove()", ex.Message);
            }
        }
        #endregion

        #region "Connect to Exchange Server Events"
        /// <summary>
        /// Method is called when user selects an exchange server from the list
        /// and creates new connection 
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            // With an empty grid nothing happens; otherwise the selected row supplies the
            // credentials for the background connect task.
            if (dgConnections.RowCount > 0)
            {
                UserName = dgConnections.Rows[dgConnections.SelectedCells[0].RowIndex].Cells[0].Value.ToString();
                // The password comes from the cell's Tag, because FillGridExchServer shows only
                // asterisks in the cell and keeps the real value in Tag.
                Password = dgConnections.Rows[dgConnections.SelectedCells[0].RowIndex].Cells[1].Tag.ToString();
                // The task starts only when the comparison returns 1; a row whose status reads
                // exactly "Connected", as FillGridExchServer writes it, compares to 0 and starts
                // no new connection.
                if (string.Compare(dgConnections.Rows[dgConnections.SelectedCells[0].RowIndex].Cells[2].Value.ToString(), "Connected", StringComparison.InvariantCulture) == 1)
                {
                    try
                    {
                        //Connect Exchange server in new process
                        ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        // The named task "Connect" is passed to the status dialog, which raises
                        // ProcessStart and lets ProcessStatus_ProcessStart choose the work to run.
                        ProcessStatus.StartProcess(this, "Connect", null);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "connect_click", ex.Message);
                    }
                }

            }
        }

        #endregion

        #endregion
        
        #region "SQLServerGroupBox Events"

        #region "Methods for New SQL authentication option"

        /// <summary>
        /// SQL authentication needs an explicit user name and password, so both inputs are enabled;
        /// ValidateInputs then requires them to be non-empty.
        /// </summary>
        private void optSqlAuth_CheckedChanged(object sender, EventArgs e)
        {
            cboSQLUserName.Enabled = true;
            txtSQLPassword.Enabled = true;
        }

        /// <summary>
        /// Windows authentication uses the current account (Integrated Security in
        /// IsValidSqlServer), so the user name and password inputs are disabled.
        /// </summary>
        private void optWinAuth_CheckedChanged(object sender, EventArgs e)
        {
            cboSQLUserName.Enabled = false;
            txtSQLPassword.Enabled = false;
        }

        #endregion

        #endregion

        #region ConnectionSettingsButtonEvents
        #region "Method for window process to add profile"
        /// <summary>
        /// Event to show profile window 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddProfile_Click(object sender, EventArgs e)
        {
            // Opens the profile dialog; adding the profile to the list and reloading the profiles
            // happen in ShowProfileDialog.
            ShowProfileDialog();
        }
        /// <summary>
        /// Method for opening profile dialog
        /// </summary>
        private void ShowProfileDialog()
        {
            // Shows ProfileDialog modally and, on OK, keeps its values in the Profile* fields and
            // adds a list row at once, then starts the "Load Profiles" task so the list is rebuilt
            // from the profile store. Cancel or close does nothing.
            bool result = false;
            try
            {
                ProfileDialog profileDialog = new ProfileDialog();
                profileDialog.ShowDialog(this);
                if (profileDialog.DialogResult == DialogResult.OK)
                {
                    try
                    {
                        result = true;
                        ProfileUserName = profileDialog.UserName;
                        ProfilePassword = profileDialog.Password;
                        ProfileDescription = profileDialog.Description;
                        // The "user" image key and the description subitem match the row layout
                        // LoadProfiles builds, so a row added here looks like one that was loaded.
                        ListViewItem item = lstProfiles.Items.Add(ProfileUserName, "user");
                        item.SubItems.Add(ProfileDescription);
                    }
                    catch (Exception)
                    {
                        // If adding the row fails, result stays false and the reload task is
                        // skipped; the values already copied into the Profile* fields are left as
                        // they are.
                        MessageBox.Show("Unable to load stored user profiles.", "Add profile", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        result = false;
                    }
                    finally
                    {
                        this.Refresh();
                    }
                    if (result)
                    {
                        ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        ProcessStatus.StartProcess(this, "Load Profiles", null);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "showprofiledialog()", ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Requires at least one selected profile and a Yes answer, then starts the "Remove
        /// Profiles" task; the rows to remove are read later from lstProfiles.SelectedItems by
        /// RemoveProfiles, so the selection must not change in between.
        /// </summary>
        private void RemoveProfile_Click(object sender, EventArgs e)
        {
            if (lstProfiles.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Are you sure you want to remove the selected user profile(s)?", "Remove profile", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                    ProcessStatus.StartProcess(this, "Remove Profiles", null);
                }
            }
            else
            {
                MessageBox.Show("Select a user profile to remove.", "Remove profile", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion

        #region ProxySettingsButtonsEvent
        #region "Method for window process to Proxy setting"
        /// <summary>
        /// The profile-based proxy option enables the profile panel and refills cmbProfile from the
        /// stored profiles each time the check state changes, whether it was checked or unchecked.
        /// </summary>
        private void radioButton5_CheckedChanged(object sender, EventArgs e)
        {
            pnlProfile.Enabled = radioButton5.Checked;
            cmbProfile.Items.Clear();
            // LoadProfilesCmbox also clears and refills the SharePoint, Exchange, SQL and OneDrive
            // user name lists, so toggling this option resets any selection made there.
            LoadProfilesCmbox();
            //fill values only if cmbProfile has an item
            if (cmbProfile.Items.Count > 0)
            {
                // Choosing the first profile makes cmbProfile.Text non-empty, which is what
                // ValidateInputs checks when this option is checked.
                cmbProfile.SelectedIndex = 0;
            }
        }
        private void rbtManualProxy_CheckedChanged(object sender, EventArgs e)
        {
            // The manual proxy address and port are editable only while manual proxy is chosen;
            // ValidateInputs requires both then.
            pnlManualProxy.Enabled = rbtManualProxy.Checked;
        }
        #endregion

        #endregion
        #region "Common Methods"

        #region "Close the form"
        //Method for close button event in  COnfiguration setting 
        private void Cancel_Button_Click(object sender, EventArgs e)
        {
            // Closing goes through the normal form close, so FormClosed below still clears the
            // profile list.
            Close();
        }
        //Clear the profile list when the form is closed
        private void frmConfigurationSettings_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing the list on close means the next time the form opens, the profiles are
            // loaded fresh rather than left over from this session.
            lstProfiles.Items.Clear();
            
        }
        #endregion

        #region "Validation for Input values"
        /// <summary>
        /// Checks the settings pages in a fixed order (tenant, SQL, manual proxy, profile proxy,
        /// Exchange user, refresh interval) and stops at the first failure. It brings the matching
        /// panel to the front and shows a warning before returning false. Returns true only when
        /// every applicable check passes.
        /// </summary>
        private bool ValidateInputs()
        {
            if (dgvTentantsdetials != null)
            {
                // When the tenant grid exists but no tenant has been added, the first tree node is
                // selected so the user lands on the tenant page.
                if (drpTenantName.Items.Count == 0)
                {
                    pnlTenant.BringToFront();
                    MessageBox.Show("Add a Tenant in Tenant Settings.", "Configuration Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    trvSettings.SelectedNode = trvSettings.Nodes[0];
                    return false;
                }
            }
            // The SQL fields are checked only when the SQL database option is chosen; the user
            // name and password are checked only under SQL authentication.
            if (rbtsql.Checked == true)
            {
                if(string.IsNullOrEmpty(txtSQLSerName.Text))
                {
                    pnlSQL.BringToFront();
                    MessageBox.Show("Enter SQL Server Name.", "Configuration Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (optSqlAuth.Checked == true)
                {
                    if (string.IsNullOrEmpty(cboSQLUserName.Text))
                    {
                        pnlSQL.BringToFront();
                        MessageBox.Show("For SQL Authentication, User Name should not be empty.", "Configuration Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    if (string.IsNullOrEmpty(txtSQLPassword.Text))
                    {
                        pnlSQL.BringToFront();
                        MessageBox.Show("For SQL Authentication, Password should not be empty.", "Configuration Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
            }
            // The proxy address and port are checked only for presence; the port text is not
            // parsed here, so any non-empty value passes.
            if (rbtManualProxy.Checked == true)
            {
                if (string.IsNullOrEmpty(txtProxyAddress.Text))
                {
                    pnlProxySettings.BringToFront();
                    MessageBox.Show("Specify a Proxy address.", "Configuration Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;                                                                               
                }
                if (string.IsNullOrEmpty(txtProxyPort.Text))
                {
                    pnlProxySettings.BringToFront();
                    MessageBox.Show("Specify a valid Port.", "Configuration Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            //Looks radio button checked but no profile selected
            if (radioButton5.Checked)
            {
                if (string.IsNullOrEmpty(cmbProfile.Text))
                {
                    pnlProxySettings.BringToFront();
                    MessageBox.Show("Specify a valid user name.", "Configuration Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            // This applies only when the selected tree node is a child node at index 1. Unlike the
            // other checks, an empty Exchange user name only shows a warning and sets SPValid to
            // false; validation carries on and can still return true.
            if (trvSettings.SelectedNode.Level > 0 && trvSettings.SelectedNode.Index == 1)
            {
                if (drpExchgUserName.Text.Trim() == "")
                {
                    MessageBox.Show("Specify a valid user name.", "Configuration Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    SPValid = false;
                }
            }
            if (UDMin.Value.ToString().Trim() == "")
            {
                pnlDataRetention.BringToFront();
                MessageBox.Show("Specify a time interval to automatically refresh the report data", "Data Retention Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
                
            }
            return true;
        }
        #endregion

        #region "SQL availability check"

        /// <summary>
        /// Tests the SQL settings by opening a connection to the master database with the chosen
        /// authentication, then closing it. Returns true only if Open succeeds; the same result is
        /// stored in SQLValid. If neither authentication option is checked, no connection is
        /// attempted and the result is false without a message.
        /// </summary>
        private bool IsValidSqlServer()
        {
            bool Success = false;
            SqlConnection Cn = null;
            try
            {
                if (optSqlAuth.Checked == true)
                {
                    // SqlServerName, SqlUserName and SqlPassword are form fields rather than the
                    // text boxes, so they must be set before this is called; a null password is
                    // sent as an empty string.
                    Cn = new SqlConnection("Data Source=" + SqlServerName + ";Initial catalog=master;uid=" + SqlUserName + ";pwd=" + (SqlPassword ?? ""));
                    Cn.Open();
                    Success = true;
                }
                else if (optWinAuth.Checked == true)
                {
                    Cn = new SqlConnection("Data Source=" + SqlServerName + ";Initial catalog=master;Integrated Security =TRUE");
                    Cn.Open();
                    Success = true;
                }
            }
            catch (Exception ex)
            {
                // When called from a background thread, the log entry and message box are sent to
                // the UI thread. Invoke waits for the delegate to finish, so Success is false
                // before the method continues.
                if (this.InvokeRequired == true)
                {
                    this.Invoke(new MethodInvoker(
                        delegate
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "IsValidSqlServer", ex.Message);
                            MessageBox.Show(this, "The following error occured connecting to '" + SqlServerName + "':" + ex.Message, "Office 365 Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            Success = false;
                        }));
                }
                else
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "IsValidSqlServer", ex.Message);
                    MessageBox.Show(this, "The following error occured connecting to '" + SqlServerName + "':" + ex.Message, "Office 365 Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Success = false;
                }
            }
            finally
            {
                // Closing in finally releases the test connection whether Open succeeded or threw;
                // a connection that was never created is skipped.
                if (Cn != null)
                    Cn.Close();
            }
            SQLValid = Success;
            return Success;

        }

        #endregion

        #region "methods for upload Configuration form page"
        /// <summary>
        /// Enables or disables the toolbar edit and delete buttons together; deleteconnection_Click
        /// turns them off once the grid is empty.
        /// </summary>
        private void ToggleButtons(bool Value)
        {
            tpbtnedit.Enabled = Value;
            tsbtndelete.Enabled = Value;
        }

        /// <summary>
        /// True shows the OK button and resets both captions with their keyboard accelerators;
        /// false hides OK and leaves only Cancel, so the form cannot be confirmed.
        /// </summary>
        public void MakeButtonChanges(bool blnStatus)
        {
            if (blnStatus == true)
            {
                OK_Button.Text = "&OK";
                Cancel_Button.Text = "&Cancel";
                OK_Button.Visible = true;
            }
            else
            {
                OK_Button.Visible = false;
                Cancel_Button.Text = "&Cancel";
            }
        }

        #region "Connect to Exchange Server by Powershell"
        /// <summary>
        /// Method for connect to exchange server using power shell
        /// </summary>
        /// 

        private bool ConnectToExchServerPS(string UserName, string Password, ref string Error)
        {
            bool Success = false;
            string strErrvalue = string.Empty;
            string strmsg = string.Empty;

           
            try
            {
                int ErrorCode;
                SecureString secstrPassword = new SecureString();
                // The plain password is copied character by character into a SecureString because
                // PSCredential takes it in that form; a null Password throws here and is handled
                // by the outer catch.
                foreach (char c in Password)
                    secstrPassword.AppendChar(c);

                PSCredential creExchange = new PSCredential(UserName, secstrPassword);
                
                // The connection targets the Exchange Online remote PowerShell endpoint with Basic
                // authentication; the certificate authority, revocation and name checks all stay
                // enabled, and up to 4 redirections are followed.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creExchange);

                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipRevocationCheck = false;
                connectionInfo.SkipCNCheck = false;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                ProcssUpdater = new UpdateCallback(StatusFUpdate);
                // The status text is sent to the UI thread before and after the runspace is
                // created, so the dialog shows each stage ("Creating", then "Opening").
                this.Invoke(ProcssUpdater);
                Runspace objSpace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell objPowerShell = null;

                try
                {
                    ProcssUpdater = new UpdateCallback(StatusSUpdate);
                    this.Invoke(ProcssUpdater);

                    // Opening the runspace is the whole test: it contacts the server and
                    // authenticates, and Success is set only if it returns without throwing.
                    objSpace.Open();
                    Success = true;
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException psremErr)
                {
                    try
                    {
                        // Drops the last two characters of the transport message; if the message
                        // is null or too short, Substring throws and the exception's own Message
                        // is used.
                        strErrvalue = psremErr.TransportMessage.Substring(0, psremErr.TransportMessage.Length - 2);
                    }
                    catch (Exception)
                    {
                        strErrvalue = psremErr.Message;
                    }
                    ErrorCode = psremErr.ErrorCode;
                    // The transport error code picks the hint in the message: code 5 points to
                    // missing privileges, the listed credential codes point to a wrong user name
                    // or password, and any other code gets no hint (strmsg stays empty).
                    switch (ErrorCode)
                    {
                        case 5:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + strErrvalue + Environment.NewLine + "Ensure the given user has sufficient privileges to collect data from target Exchange Server.";
                            strmsg = "Ensure the given user has sufficient privileges to collect data from target Exchange Server.";
                            break;
                        case 1326:
                        case -2144108175:
                        case -2144108477:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + strErrvalue + Environment.NewLine + "Ensure the given user name and password is valid.";
                            strmsg = "Ensure the given user name and password is valid.";
                            break;
                        default:
                            Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + strErrvalue;
                            break;
                    }
                    // The error code is the dictionary key, so the caller can find the user,
                    // detail, hint and full message for this failure.
                    dicError.Add(ErrorCode, new string[] { UserName, strErrvalue, strmsg, Error });
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
                }
                catch (System.Management.Automation.RemoteException remErr)
                {
                    // A RemoteException means the server answered but refused or failed the
                    // request, so the message names the error category and asks for more
                    // privileges; it is stored under key 0.
                    Error = "Unable to access to Exchange Server" + Environment.NewLine + Environment.NewLine + remErr.ErrorRecord.CategoryInfo.Category.ToString() + Environment.NewLine + "Ensure the entered user has sufficient privileges to generate Exchange Server report.";
                    strErrvalue = remErr.Message;
                    strmsg = "Ensure the entered user has sufficient privileges to generate Exchange Server report.";
                    dicError.Add(0, new string[] { UserName, strErrvalue, strmsg, Error });
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
                }
                catch (Exception ex)
                {
                    Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + ex.Message;


                    strErrvalue = ex.Message;
                    dicError.Add(0, new string[] { UserName, strErrvalue, strmsg, Error });
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
                }
                finally
                {
                    // The runspace is created in this call and is closed and disposed here on both
                    // success and failure; an error during cleanup is only logged and does not
                    // change the result.
                    try
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here.
                        if (objSpace != null)
                        {
                            objSpace.Close();
                            objSpace.Dispose();
                        }
                        if (objPowerShell != null)
                            objPowerShell.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when building the credential or connection info fails before any attempt
                // to connect (for example a null password); this is reported like a general
                // connection failure under key 0.
                Error = "Unable to connect to '" + UserName + "'" + Environment.NewLine + ex.Message;
                strErrvalue = ex.Message;
                dicError.Add(0, new string[] { UserName, strErrvalue, strmsg, Error });
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectToPowerShell", Error);
            }
            return Success;
        }
        #endregion
        #endregion

        #region "methods for Load Profiles"

        /// <summary>
        /// Method for loading proile names from registry and list it in configuration settings Admin tab
        /// </summary>
        private void LoadProfiles()
        {
            // Rebuilds lstProfiles from the profile store: shows a status line, resets the
            // columns, then adds one row per stored profile name with its description from XML.
            // Any error is logged and leaves a partly filled list; the list is redrawn in every
            // case.
            try
            {
                // This can run on the status dialog's worker thread, so the status text is sent to
                // the UI thread when needed.
                if (this.InvokeRequired == true)
                {
                    this.Invoke(new MethodInvoker(
                        delegate
                        {
                            ProcessStatus.OnProcessStatusUpdate("Loading profiles'");
                        }));
                }
                else
                {
                    ProcessStatus.OnProcessStatusUpdate("Loading profiles'");
                }
                // The names come from the profile store, not from the XML; the XML only provides
                // the descriptions.
                string[] strProfileNames = ProfileManagerBase.GetProfile();
                InitializeRecipientListView();

                ListViewItem i;
                // Each name is matched against the XML "Profile Name" column, ignoring case, and
                // the first match supplies the description. A profile with no match, or a null row
                // collection, gets a row without a description cell.
                DataRowCollection drow=GetProfilesDescriptionFromXML();
                for (int j = 0; j < strProfileNames.Length; j++)
                {
                    i = lstProfiles.Items.Add(strProfileNames[j], "user");
                    //getting description
                    if (drow != null)
                    {
                        for (int z = 0; z < drow.Count; z++)
                        {
                            if (string.Equals(strProfileNames[j], drow[z]["Profile Name"].ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                i.SubItems.Add(drow[z]["Description"].ToString());
                                break;
                            }
                        }
                    }
                    i = null;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "frmConfigurationSeetings", ex.Message);
                return;
            }
            finally
            {
                this.lstProfiles.Refresh();
            }
        }
        /// <summary>
        /// Deletes each selected profile's stored domain-password credential and removes its row. A
        /// failure on one profile is logged and the loop moves on to the next. Returns false if any
        /// step failed; in that case the whole list is reloaded from the store so the rows match
        /// what was actually deleted.
        /// </summary>
        private bool RemoveProfiles()
        {
            bool Success = true;
            try
            {
                //List of profile names to be removed is controlled by the lstProfiles.SelectedItems collection.
                foreach (ListViewItem item in lstProfiles.SelectedItems)
                {
                    try
                    {
                        // The row is removed only after the credential delete returns, so a failed
                        // delete leaves its row in place until the reload in finally.
                        StoredCredential.Delete(item.Text, StoredCredentialType.DomainPassword);
                        lstProfiles.Items.Remove(item);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveProfiles loop", ex.Message);
                        Success = false;
                    }
                }
                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveProfiles", ex.Message);
                Success = false;
            }
            finally
            {
                if (!Success)
                {
                    LoadProfiles();
                }
            }
            return Success;
        }


        /// <summary>
        /// Method for initializing Configuration window propertise
        /// </summary>
        private void InitializeRecipientListView()
        {
            // Clears rows and columns, then sets up a two-column details view (Profile Name 175
            // px, Description 100 px) with full-row multi-select, which RemoveProfiles relies on
            // to remove several profiles at once.
            lstProfiles.Items.Clear();
            lstProfiles.Columns.Clear();
            lstProfiles.View = View.Details;
            lstProfiles.LabelEdit = false;
            lstProfiles.HideSelection = false;
            lstProfiles.FullRowSelect = true;
            lstProfiles.MultiSelect = true;
            lstProfiles.Columns.Add("", "Profile Name", 175);
            lstProfiles.Columns.Add("", "Description", 100);
        }
        #endregion

        #region "Configuration Settings methods for Exchange Server, Proxy Settings, and Global settings"

        #region "Method for Exchange Server"
        #region "Filling Grid with Exch Server list to show in Exchange Server Configuration page"
        /// <summary>
        /// Fills the credential grid when Mode is 0; any other Mode value leaves the grid
        /// untouched. The grid is unbound, so rows are added one at a time by raising RowCount.
        /// Each key becomes a user name row with the password masked in the cell and kept in Tag,
        /// marked "Connected" in green.
        /// </summary>
        public void FillGridExchServer(short Mode, Dictionary<string, string> dicCredValues)
        {
            if (Mode == 0)
            {
                dgConnections.DataSource = null;
                dgConnections.Columns[0].HeaderText = "User Name";
                dgConnections.Columns[1].HeaderText = "Password";
                dgConnections.Columns[2].HeaderText = "Connection Status";
                if (dicCredValues.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in dicCredValues)
                    {
                        // Raising RowCount by one appends an empty row, and RowCount - 1 is its
                        // index; for example, with two rows already present the new row is row 2.
                        dgConnections.RowCount += 1;
                        dgConnections.Rows[dgConnections.RowCount - 1].Cells[0].Value = obj.Key;
                        dgConnections.Rows[dgConnections.RowCount - 1].Cells[1].Value = "*********";
                        dgConnections.Rows[dgConnections.RowCount - 1].Cells[1].Tag = obj.Value;
                        // The "Connected" text is also what Connect_Click compares against, so
                        // rows filled here do not start a new connection.
                        dgConnections.Rows[dgConnections.RowCount - 1].Cells[2].Value = "Connected";
                        dgConnections.Rows[dgConnections.RowCount - 1].Cells[2].Style.ForeColor = Color.Green;
                    }
                }
            }
        }
        #endregion

        #region "method to Load profiles name to the comobox list of configuration settings form"
        /// <summary>
        /// Clears five user name lists (proxy profile, SharePoint, Exchange, SQL, OneDrive) and
        /// refills each of them with the same stored profile names in the same order. An error is
        /// logged and can leave the lists partly filled.
        /// </summary>
        private void LoadProfilesCmbox()
        {
            try
            {
                drpSPUserName.Items.Clear();
                drpExchgUserName.Items.Clear();
                cmbProfile.Items.Clear();
                cboSQLUserName.Items.Clear();
                drpODUserName.Items.Clear();
                string[] strProfileNames = ProfileManagerBase.GetProfile();
                DataRowCollection drow = GetProfilesDescriptionFromXML();
                for (int j = 0; j < strProfileNames.Length; j++)
                {
                    cmbProfile.Items.Add(strProfileNames[j]);
                    drpSPUserName.Items.Add(strProfileNames[j]);
                    drpExchgUserName.Items.Add(strProfileNames[j]);
                    cboSQLUserName.Items.Add(strProfileNames[j]);
                    drpODUserName.Items.Add(strProfileNames[j]);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "frmConfigurationSeetings", ex.Message);
                return;
            }
            finally
            {
                this.lstProfiles.Refresh();
            }
        }
        #endregion

        #endregion
        
        #region "Status update"

        /// <summary>
        /// Each method below posts one fixed line of text to the ProcessStatus dialog; they are
        /// meant to be wrapped in UpdateCallback and run on the UI thread through Invoke.
        /// </summary>
        private void SqlFUpdate()
        {
            ProcessStatus.OnProcessStatusUpdate("Contacting and validating SQl Server '" + txtSQLSerName.Text + "'. Please Wait...");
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

        /// <summary>
        /// Used by ConnectToExchServerPS before the runspace is created; StatusSUpdate follows just
        /// before it is opened.
        /// </summary>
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
        #endregion

        /// <summary>
        /// Saves the SQL settings as the single row of table tblSqlServerSettings in the settings
        /// XML, keeping any other tables already in the file. The password is not part of this
        /// table. Errors are logged and the file may then be left as it was.
        /// </summary>
        public void WriteToXmlSqlSettings(string XmlPath, string ServerName, string UserName, short DBType, short SqlAuthnOpion = 1)
        {
            try
            {
                DataSet tenantDs = new DataSet();
                DataTable sqlserverTable = new DataTable("tblSqlServerSettings");
                DataColumn tntColumn;
                DataRow tntRow;
                // Create new DataColumn, set DataType
                // and ColumnName and add to DataTable.
                tntColumn = new DataColumn("DBType");
                sqlserverTable.Columns.Add(tntColumn);
                // Create second column.
                tntColumn = new DataColumn("SqlServerName");
                sqlserverTable.Columns.Add(tntColumn);
                tntColumn = new DataColumn("AuthenticationMode");
                sqlserverTable.Columns.Add(tntColumn);
                tntColumn = new DataColumn("UserName");
                sqlserverTable.Columns.Add(tntColumn);
                if (string.IsNullOrEmpty(XmlPath))
                    XmlPath = Common.ApplicationPath("ServerSettings.XML");
                if(File.Exists(XmlPath))
                {
                    // When the file exists, the whole DataSet is read so the other tables are
                    // written back unchanged; an existing tblSqlServerSettings table replaces the
                    // empty one built above.
                    tenantDs.ReadXml(XmlPath);
                    if (tenantDs.Tables.Contains("tblSqlServerSettings"))
                        sqlserverTable = tenantDs.Tables["tblSqlServerSettings"];
                    else
                        tenantDs.Tables.Add(sqlserverTable);
                }
                else
                {
                    tenantDs.Tables.Add(sqlserverTable);
                }

                if (sqlserverTable != null)
                {
                    if (sqlserverTable.Rows.Count > 0)
                    {
                        // Existing rows are cleared so the table always holds exactly one settings
                        // row after the save.
                        sqlserverTable.Rows.Clear();
                    }
                }
                tntRow = sqlserverTable.NewRow();
                tntRow["DBType"] = DBType;
                tntRow["SqlServerName"] = ServerName;
                // The radio buttons override the parameter: Windows authentication stores 0 and
                // SQL authentication stores 1. Only when neither is checked does the passed value
                // (default 1) remain; for example, a call passing 1 while optWinAuth is checked
                // stores 0.
                if (optWinAuth.Checked == true)
                    SqlAuthnOpion = 0;
                else if (optSqlAuth.Checked == true)
                    SqlAuthnOpion = 1;
                tntRow["AuthenticationMode"] = SqlAuthnOpion;
                tntRow["UserName"] = UserName;
                sqlserverTable.Rows.Add(tntRow);
                tenantDs.AcceptChanges();

                // WriteXml overwrites the file with the full DataSet, including the tables that
                // were read from it.
                tenantDs.WriteXml(XmlPath);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "WriteToXmlSqlSettings", ex.Message);
            }
        }
        #endregion
        #endregion

    }
}
