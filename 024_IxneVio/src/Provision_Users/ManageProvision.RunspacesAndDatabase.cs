/*
 * Builds PowerShell runspaces from the stored user name and password, runs the create-user flow of
 * the provisioning form, and saves that flow's records to a database. GetAllValue checks the form
 * fields and fills one row each in the general and additional-details tables. It then creates the
 * account on a worker thread and, on success, writes RawTabl, AddlnTabl and GenTabl through
 * WritetoDatabase before resetting the form. The three tables are shared state and are emptied at
 * the end of every run that reaches creation, whether it worked or not. The other handlers reveal
 * the password while held, enable option groups, flag cancellation and load saved templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Data;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Net.Http.Headers;


namespace IxneVio.Provision_Users
{
    /// <summary>
    /// Interaction logic for ManageProvision.xaml
    /// </summary>
    /// 

    public partial class ManageProvision : UserControl
    {

        /// <summary>
        /// Returns an opened runspace, or null when any step throws. The exception message is
        /// logged under this method's name, so callers must check for null.
        /// </summary>
        public Runspace GetMSOnlineServiceRunspace()
        {

            Runspace myrunspace = null;
            try
            {
                // The stored password is copied character by character into a SecureString because
                // PSCredential takes its password only in that form.
                System.Security.SecureString mypasswd = new System.Security.SecureString();

                foreach (char tmpval in Valuestore.Password)
                    mypasswd.AppendChar(tmpval);
                PSCredential usercred = new PSCredential(Valuestore.UserName, mypasswd);
                WSManConnectionInfo O365connectInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/")
                                                                               , "http://schemas.microsoft.com/powershell/Microsoft.Exchange", usercred);
                // Remote connection settings: basic authentication, certificate-authority and name
                // checks kept on, and open and operation timeouts of 50000 milliseconds, which is
                // 50 seconds.
                O365connectInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                // When getproxy reports true, the connection uses the Internet Explorer proxy
                // configuration; otherwise the default proxy setting is left as it is.
                if (getproxy())
                {
                    O365connectInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }

                O365connectInfo.SkipCACheck = false;
                O365connectInfo.SkipCNCheck = false;
                O365connectInfo.OpenTimeout = 50000;
                O365connectInfo.OperationTimeout = 50000;
                O365connectInfo.SkipRevocationCheck = true;
                // Up to four redirections from the service endpoint are followed before the
                // connection fails.
                O365connectInfo.MaximumConnectionRedirectionCount = 4;

                myrunspace = RunspaceFactory.CreateRunspace(O365connectInfo);

                // The runspace handed back is a local one built from the default session state
                // with the MSOnline module imported. It is opened here, so callers can run that
                // module's commands at once.
                InitialSessionState iss = InitialSessionState.CreateDefault();
                iss.ImportPSModule(new[] { "MSOnline" });
                myrunspace = RunspaceFactory.CreateRunspace(iss);
                myrunspace.Open();

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMSOnlineServiceRunspace", ex.Message);
            }

            return myrunspace;
        }

        /// <summary>
        /// Uses the same credential and connection settings as GetMSOnlineServiceRunspace, but
        /// returns the remote runspace without opening it. The caller must call Open before use and
        /// owns its disposal. Returns null on failure, with the error logged.
        /// </summary>
        public Runspace GetPlainRunspace()
        {

            Runspace myrunspace = null;
            try
            {
                System.Security.SecureString mypasswd = new System.Security.SecureString();

                foreach (char tmpval in Valuestore.Password)
                    mypasswd.AppendChar(tmpval);
                PSCredential usercred = new PSCredential(Valuestore.UserName, mypasswd);
                WSManConnectionInfo O365connectInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/")
                                                                               , "http://schemas.microsoft.com/powershell/Microsoft.Exchange", usercred);
                O365connectInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (getproxy())
                {
                    O365connectInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                O365connectInfo.SkipCACheck = false;
                O365connectInfo.SkipCNCheck = false;
                O365connectInfo.OpenTimeout = 50000;
                O365connectInfo.OperationTimeout = 50000;
                O365connectInfo.SkipRevocationCheck = true;
                O365connectInfo.MaximumConnectionRedirectionCount = 4;

                myrunspace = RunspaceFactory.CreateRunspace(O365connectInfo);



            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPlainRunspace", ex.Message);
            }

            return myrunspace;
        }

        /// <summary>
        /// Copies the three in-memory tables into database tables in the same order. The write
        /// method is chosen from the connection's ToString text: bulk copy for SQL Server, or one
        /// parameterised INSERT per row for OLE DB and SQLite. A connection whose text matches none
        /// of the three writes nothing.
        /// </summary>
        private void WritetoDatabase()
        {
            short DbType = 0;

            object connexn = GetDBConnection(ref DbType);
            int iCount = 0;

            // The two arrays are parallel, and iCount is their shared index. RawTabl goes to
            // GetCollaboration_tbl, AddlnTabl to GetAdditionalDetails_tbl, and GenTabl to
            // GetGeneral_tbl.
            DataTable[] datatables = { RawTabl, AddlnTabl, GenTabl };
            string[] tables = { "GetCollaboration_tbl", "GetAdditionalDetails_tbl", "GetGeneral_tbl" };

            foreach (DataTable dt in datatables)
            {
                try
                {
                    // The branch is picked by searching the lowercased ToString of the connection
                    // object for its class name, so the same connection is tested once per table.
                    if (connexn.ToString().ToLower().Contains("sqlconnection"))
                    {
                        using (System.Data.SqlClient.SqlBulkCopy bulkHandlerO = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)connexn))
                        {
                            // Rows are sent in batches of 100, and a timeout of 0 lets the copy
                            // run with no time limit however large the table. No column mappings
                            // are added, so columns map by position and the DataTable column order
                            // must match the destination table.
                            bulkHandlerO.BatchSize = 100;
                            bulkHandlerO.BulkCopyTimeout = 0;
                            bulkHandlerO.DestinationTableName = tables[iCount];
                            bulkHandlerO.WriteToServer(dt);

                        }
                    }


                    else if (connexn.ToString().ToLower().Contains("oledbconnection"))
                    {

                        var cnnTemp = (System.Data.OleDb.OleDbConnection)connexn;

                        // Each row is its own INSERT inside its own try. A failing row is logged
                        // as "WriteToDatabase - II" and the loop moves on to the next row; rows
                        // already inserted stay.
                        foreach (DataRow dw in dt.Rows)
                        {
                            try
                            {

                                StringBuilder strbuilder = new StringBuilder();
                                List<object> paramValues = new List<object>();
                                strbuilder.Append(string.Format("INSERT INTO [{0}] ", tables[iCount]));
                                strbuilder.Append("(");

                                foreach (DataColumn col in dt.Columns)
                                {
                                    try
                                    {
                                        strbuilder.Append(string.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - I", ex.Message);
                                    }
                                }

                                // Removes the comma of the trailing ", " and keeps the space. For
                                // example, columns A and B give "INSERT INTO [T] ([A], [B] )".
                                strbuilder.Remove(strbuilder.Length - 2, 1);
                                strbuilder.Append(")");
                                strbuilder.Append(" VALUES (");

                                foreach (DataColumn col in dt.Columns)
                                {
                                    // Empty text and the text "Null" both count as missing. Such a
                                    // column gets the literal Null in the SQL and no parameter, so
                                    // the parameter list can be shorter than the column list.
                                    string rawString = dw[col.ColumnName].ToString();
                                    if (rawString == "" || rawString == "Null")
                                        rawString = null;

                                    object dbValue = ConvertValueToDbtype(rawString, col.DataType.FullName);


                                    if (rawString != null)
                                    {
                                        // OLE DB placeholders are positional, so values must be
                                        // added in the same order as the "?" marks. A value the
                                        // converter returns as null is sent as DBNull.
                                        strbuilder.Append("?, ");
                                        paramValues.Add(dbValue ?? DBNull.Value);
                                    }
                                    else
                                        strbuilder.Append(string.Format("{0}, ", "Null"));

                                }

                                strbuilder.Remove(strbuilder.Length - 2, 1);
                                string strQuery = strbuilder.Append(")").ToString();

                                // A column name that already carries brackets, such as "[X]",
                                // would otherwise appear as "[[X]]", and collapsing doubled
                                // brackets turns it back into "[X]". The replacement runs over the
                                // whole query text, table name included.
                                if (strQuery.ToLower().Contains("[["))
                                {
                                    strQuery = strQuery.Replace("[[", "[");
                                }
                                if (strQuery.ToLower().Contains("]]"))
                                {
                                    strQuery = strQuery.Replace("]]", "]");
                                }

                                // Every parameter is added under the same name "?" because OLE DB
                                // binds them by order, not by name.
                                System.Data.OleDb.OleDbCommand command = new System.Data.OleDb.OleDbCommand(strQuery, cnnTemp);
                                foreach (object paramValue in paramValues)
                                    command.Parameters.AddWithValue("?", paramValue);
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - II", ex.Message);
                            }
                        }
                    }
                    else if (connexn.ToString().ToLower().Contains("sqliteconnection"))
                    {

                        // Builds the statement the same way as the OLE DB branch, but with named
                        // placeholders numbered by paramValues.Count. A row whose second of three
                        // columns is missing gets "@p0, Null, @p1".
                        var cnnTemp = (System.Data.SQLite.SQLiteConnection)connexn;

                        foreach (DataRow dw in dt.Rows)
                        {
                            try
                            {

                                StringBuilder strbuilder = new StringBuilder();
                                List<object> paramValues = new List<object>();
                                strbuilder.Append(string.Format("INSERT INTO [{0}] ", tables[iCount]));
                                strbuilder.Append("(");

                                foreach (DataColumn col in dt.Columns)
                                {
                                    try
                                    {
                                        strbuilder.Append(string.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - I", ex.Message);
                                    }
                                }

                                strbuilder.Remove(strbuilder.Length - 2, 1);
                                strbuilder.Append(")");
                                strbuilder.Append(" VALUES (");

                                foreach (DataColumn col in dt.Columns)
                                {
                                    string rawString = dw[col.ColumnName].ToString();
                                    if (rawString == "" || rawString == "Null")
                                        rawString = null;

                                    object dbValue = ConvertValueToDbtype(rawString, col.DataType.FullName);


                                    if (rawString != null)
                                    {
                                        strbuilder.Append(string.Format("@p{0}, ", paramValues.Count));
                                        paramValues.Add(dbValue ?? DBNull.Value);
                                    }
                                    else
                                        strbuilder.Append(string.Format("{0}, ", "Null"));

                                }


                                strbuilder.Remove(strbuilder.Length - 2, 1);
                                string strQuery = strbuilder.Append(")").ToString();

                                if (strQuery.ToLower().Contains("[["))
                                {
                                    strQuery = strQuery.Replace("[[", "[");
                                }
                                if (strQuery.ToLower().Contains("]]"))
                                {
                                    strQuery = strQuery.Replace("]]", "]");
                                }


                                System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(strQuery, cnnTemp);
                                // Each parameter name is rebuilt from its list index, which
                                // matches the number used when the placeholder was written.
                                for (int paramIndex = 0; paramIndex < paramValues.Count; paramIndex++)
                                    command.Parameters.AddWithValue("@p" + paramIndex, paramValues[paramIndex]);
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - II", ex.Message);
                            }
                        }
                    }
                    // iCount is advanced both here and in the catch below. A table that fails
                    // still moves the index on, so the next DataTable keeps its own destination
                    // name.
                    iCount++;
                }
                catch (Exception ex)
                {
                    iCount++;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase - III", ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs one user creation from the form. Only a filled mail name, a display name and a
        /// password that passed the strength check start the creation. Otherwise the method just
        /// marks fields red and shows a message. Any exception is logged, and the tables are
        /// emptied and controls released so the form stays usable.
        /// </summary>
        private async Task GetAllValue()
        {
            try
            {
                if (!string.IsNullOrEmpty(txtMail.Text) && !string.IsNullOrEmpty(txtDisplay.Text) && strongPWD)
                {
                    // Controls stay frozen for the whole run and are released by ReleaseAllControl
                    // at the end or in the catch.
                    FreezeAllControl();
                    ExpGeneral.IsExpanded = true;
                    ExpLicense.IsExpanded = false;
                    ExpPermission.IsExpanded = false;
                    ExpGroupMembership.IsExpanded = false;
                    ExpAdminRoles.IsExpanded = false;
                    ExpExchgRoles.IsExpanded = false;

                    // These values are read from WPF controls here, on the UI thread, because the
                    // worker lambda below must not touch controls. The lambda uses only these
                    // copies.
                    bool? isSendOk = chkSendMail.IsChecked;
                    string strSendMail = TxtEmailAddress.Text.Trim();
                    // With no domain selected the cast yields null and reading ItemVal throws; the
                    // outer catch then logs the error and releases the form.
                    string strDomainAddr = ((DetailNotion)this.cboDomainAddress.SelectedItem).ItemVal;
                    strUserMailAddr = txtMail.Text.Trim() + "@" + strDomainAddr;
                    isForceChange = ChkForceChangePassword.IsChecked;
                    isLicenseTick = chkLicense.IsChecked;

                    #region Reset Styling

                    txtMail.ClearValue(TextBox.BorderBrushProperty);
                    txtDisplay.ClearValue(TextBox.BorderBrushProperty);
                    txtPasswordBox.ClearValue(PasswordBox.BorderBrushProperty);

                    #endregion


                    #region Saving additional details

                    DataRow drAdditional = this.AddlnTabl.NewRow();

                    // Each key of dctReplaceadditional names a column of AddlnTabl, and only the
                    // first value of its array is stored.
                    foreach (var item in dctReplaceadditional)
                    {
                        drAdditional[item.Key] = item.Value.First();
                    }
                    try
                    {
                       // With no location selected, ToString throws; the empty catch keeps
                       // strLicenseLocation at its previous value.
                       strLicenseLocation = cboxLocation.SelectedItem.ToString();
                    }
                    catch { }

                    

                    // Both rows carry the session number and timestamp, which tie the general and
                    // additional-detail records of one run together.
                    drAdditional["SessID"] = this.sesID;
                    drAdditional["Refreshed On"] = dtNowString;
                    AddlnTabl.Rows.Add(drAdditional);
                    AddlnTabl.AcceptChanges();

                    #endregion

                    #region Saving general information

                    DataRow drGeneral = this.GenTabl.NewRow();
                    drGeneral["First Name"] = this.txtFirst.Text.Trim();
                    drGeneral["Last Name"] = this.txtLast.Text.Trim();
                    drGeneral["Mail Address"] = strUserMailAddr;
                    drGeneral["Display Name"] = txtDisplay.Text.Trim();
                    drGeneral["Sign-In"] = rdSignAllowed.IsChecked == true ? "Allowed" : "Blocked";
                    // The pass code column is always stored empty, so the password is never
                    // written to the database.
                    drGeneral["Pass Code"] = string.Empty;
                    drGeneral["Change Status"] = ChkForceChangePassword.IsChecked.ToString();
                    drGeneral["Transfer Status"] = chkSendMail.IsChecked.ToString();
                    drGeneral["Transfer Mail"] = TxtEmailAddress.Text.Trim();
                    drGeneral["SessID"] = this.sesID;
                    drGeneral["Refreshed On"] = this.dtNowString;
                    GenTabl.Rows.Add(drGeneral);
                    GenTabl.AcceptChanges();


                    #endregion

                    lblProgress.Content = "Creating user..";


                    bool isUserSuccess = false;
                    // Both directory clients are created here on the UI thread before the worker
                    // starts. The second is built from the stored tenant and application IDs.
                    Microsoft.Azure.ActiveDirectory.GraphClient.ActiveDirectoryClient graphClient = Common.GetActiveDirectoryClient();
                    var graphAzureClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                    // The account work runs on a thread-pool thread so the window stays
                    // responsive, and the await resumes on the UI thread so the controls below can
                    // be used directly. The details step and the mail run only after
                    // CreateOffice365User returns true. The mail also needs a non-empty address
                    // and the send box ticked.
                    await Task.Run(async () =>
                    {
                        isUserSuccess = CreateOffice365User(graphClient);
                        if (isUserSuccess)
                        {
                            await CreateUserFromUI(graphAzureClient);
                            if (!string.IsNullOrEmpty(strSendMail))
                            {
                                if (isSendOk == true)
                                {
                                    await SendEmail(strSendMail, strPWD,strSendMail);
                                }
                            }
                        }
                    });

                    if (isUserSuccess)
                    {
                        #region DataBase Insertion
                        // The session number is raised before writing; the rows already hold the
                        // value from before the increment.
                        sesID++;
                        WritetoDatabase();
                        #endregion


                        txtFirst.Clear();
                        txtLast.Clear();
                        // The TextChanged handler is detached while the mail box is cleared so
                        // that clearing does not trigger MailAddress_TextChanged. It is then
                        // attached again.
                        txtMail.TextChanged -= MailAddress_TextChanged;
                        txtMail.Clear();
                        txtMail.TextChanged += MailAddress_TextChanged;
                        txtDisplay.Clear();
                        TxtEmailAddress.Clear();
                        chkSendMail.IsChecked = false;
                        rdSignAllowed.IsChecked = true;
                        TxtEmailAddress.IsEnabled = false;
                        ChkForceChangePassword.IsChecked = true;
                        // A new dictionary drops this user's additional details so they do not
                        // carry over to the next user.
                        dctReplaceadditional = new Dictionary<string, string[]>();

                        // The password box, the kept password text and the strength flag are reset
                        // together. The next run must pass the strength check again.
                        txtPasswordBox.Password = string.Empty;
                        strPWD = string.Empty;
                        strongPWD = false;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessageBox.Show("User creation process is completed successfully", "Provision user", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        });

                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessageBox.Show("User not created. Check error log for more information", "Provision user", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        });

                    }


                    // Rows are cleared on success and failure alike. The next run starts from
                    // empty tables and never writes this user's rows twice.
                    GenTabl.Rows.Clear();
                    AddlnTabl.Rows.Clear();
                    RawTabl.Rows.Clear();
                    ReleaseAllControl();

                }
                else if (!string.IsNullOrEmpty(txtMail.Text) && !string.IsNullOrEmpty(txtDisplay.Text) && !strongPWD)
                {

                    // Here the fields are filled but the password has not passed the strength
                    // check, so only the password box is marked.
                    txtPasswordBox.BorderBrush = new SolidColorBrush(Colors.Red);
                    MessageBox.Show("You need to create a strong password 8-16 characters long that combines at least three of the following:uppercase letters, lowercase letters, symbols, and numbers", "Information", MessageBoxButton.OK, MessageBoxImage.Hand);
                    if (!ExpGeneral.IsExpanded)
                    {
                        ExpGeneral.IsExpanded = true;
                    }

                    ExpLicense.IsExpanded = false;
                    ExpPermission.IsExpanded = false;
                    ExpGroupMembership.IsExpanded = false;
                    ExpAdminRoles.IsExpanded = false;
                    ExpExchgRoles.IsExpanded = false;
                }

                else
                {

             
                    // Each required field is marked red when empty and reset otherwise. The
                    // password test here reads strPWD, not the strength flag.
                    if (string.IsNullOrEmpty(txtMail.Text))
                    {
                        txtMail.BorderBrush = new SolidColorBrush(Colors.Red);
                    }

                    else
                    {
                        txtMail.ClearValue(TextBox.BorderBrushProperty);
                    }

                    if (string.IsNullOrEmpty(txtDisplay.Text))
                    {
                        txtDisplay.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        txtDisplay.ClearValue(TextBox.BorderBrushProperty);
                    }

                    if (string.IsNullOrEmpty(strPWD))
                    {
                        txtPasswordBox.BorderBrush = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        txtPasswordBox.ClearValue(TextBox.BorderBrushProperty);
                    }


                    MessageBox.Show("Fill all the mandatory fields in User Login Information section", "Information", MessageBoxButton.OK, MessageBoxImage.Hand);
                    // In both failure branches the general section is opened and every other
                    // section collapsed, so the marked fields are in view.
                    if (!ExpGeneral.IsExpanded)
                    {
                        ExpGeneral.IsExpanded = true;
                    }

                    ExpLicense.IsExpanded = false;
                    ExpPermission.IsExpanded = false;
                    ExpGroupMembership.IsExpanded = false;
                    ExpAdminRoles.IsExpanded = false;
                    ExpExchgRoles.IsExpanded = false;
                }

            }



            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAllValue - I", ex.Message);
                GenTabl.Rows.Clear();
                AddlnTabl.Rows.Clear();
                RawTabl.Rows.Clear();
                ReleaseAllControl();
            }
        }

        /// <summary>
        /// Reveals the password while the mouse button is held on the eye image. The text goes into
        /// the template's "UserMessage" block and the normal input host is hidden. Nothing happens
        /// when strPWD is empty, and a template part that is not found makes this throw, which the
        /// catch logs.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(strPWD))
                {
                    ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri("/Images/show_eye.png", UriKind.Relative));
                    TextBlock msgBlock = txtPasswordBox.Template.FindName("UserMessage", txtPasswordBox) as TextBlock;
                    msgBlock.Text = strPWD;
                    msgBlock.Visibility = Visibility.Visible;
                    PasswordHide = false;
                    ScrollViewer PART_ContentHost = txtPasswordBox.Template.FindName("PART_ContentHost", txtPasswordBox) as ScrollViewer;
                    PART_ContentHost.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Image_MouseLeftButtonDown - I", ex.Message);
            }
        }

        /// <summary>
        /// Undoes the reveal when the button is released over the image. The text block is hidden,
        /// the input host shown again, and PasswordHide set back to true.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(strPWD))
                {
                    ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri("/Images/hidden_eye.png", UriKind.Relative));
                    TextBlock msgBlock = txtPasswordBox.Template.FindName("UserMessage", txtPasswordBox) as TextBlock;
                    msgBlock.Visibility = Visibility.Hidden;
                    PasswordHide = true;
                    ScrollViewer PART_ContentHost = txtPasswordBox.Template.FindName("PART_ContentHost", txtPasswordBox) as ScrollViewer;
                    PART_ContentHost.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Image_MouseLeftButtonUp - I", ex.Message);
            }
        }

        /// <summary>
        /// Covers a button released outside the image: leaving the image while the password is
        /// shown hides it again. PasswordHide keeps this from running when the text is already
        /// hidden.
        /// </summary>
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!PasswordHide && !string.IsNullOrEmpty(strPWD))
            {
                ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri("/Images/hidden_eye.png", UriKind.Relative));
                TextBlock msgBlock = txtPasswordBox.Template.FindName("UserMessage", txtPasswordBox) as TextBlock;
                msgBlock.Visibility = Visibility.Hidden;
                PasswordHide = true;
                ScrollViewer PART_ContentHost = txtPasswordBox.Template.FindName("PART_ContentHost", txtPasswordBox) as ScrollViewer;
                PART_ContentHost.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only sets IsProgressCancel and updates the label; any running work stops only where code
        /// checks that flag.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsProgressCancel = true;
            lblProgress.Content = "Cancellation in process..";
        }

        /// <summary>
        /// First disables the conditional-access options and collapses the section, then re-enables
        /// and expands them when the box is ticked. Because it reads IsChecked, the same handler
        /// gives the right state whether the box was checked or cleared.
        /// </summary>
        private void chkConditionalAccess_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                txtMobileDevice.IsEnabled = false;
                txtMailConnect.IsEnabled = false;
                chkExchgSync.IsEnabled = false;
                chkOWADevice.IsEnabled = false;
                chkOWADisable.IsEnabled = false;
                ExpConditionalAccess.IsExpanded = false;

                if (chkConditionalAccess.IsChecked == true)
                {
                    txtMobileDevice.IsEnabled = true;
                    txtMailConnect.IsEnabled = true;
                    chkExchgSync.IsEnabled = true;
                    chkOWADevice.IsEnabled = true;
                    chkOWADisable.IsEnabled = true;
                    ExpConditionalAccess.IsExpanded = true;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "chkConditionalAccess_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Reads IsChecked, so the name box ends enabled only while the save-template box is
        /// ticked, whichever event called this.
        /// </summary>
        private void chkSaveTemplate_checked(object sender, RoutedEventArgs e)
        {
            txtTemplateName.IsEnabled = false;
            if (chkSaveTemplate.IsChecked == true)
                txtTemplateName.IsEnabled = true;
        }
   
        /// <summary>
        /// Index 0 of the list means no template, and the form is only reset. Any other choice also
        /// resets first so values from an earlier template do not linger. It then loads each of the
        /// five XML files found in the folder named after the template and skips any that are
        /// missing.
        /// </summary>
        private void drpSelectTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                if (drpSelectTemplate.SelectedIndex != 0)
                {
                    ResetOldTemplateValues();
                    // For example, template "Sales" reads "<log
                    // folder>\ProvisionTemplates\Sales\MainSettings.xml" and the other files
                    // beside it.
                    var templateDir = string.Format("{0}\\{1}\\{2}", Common.getLogFOlder(), "ProvisionTemplates", drpSelectTemplate.SelectedItem);
                    string tempGM = string.Format("{0}\\{1}.xml", templateDir, "GroupMembership");
                    string tempSL = string.Format("{0}\\{1}.xml", templateDir, "SelectedLicenses");
                    string tempMP = string.Format("{0}\\{1}.xml", templateDir, "MailboxPermissions");
                    string tempAR = string.Format("{0}\\{1}.xml", templateDir, "AdminRoles");
                    string tempMS = string.Format("{0}\\{1}.xml", templateDir, "MainSettings");


                    // Main settings are applied before group membership, licenses, mailbox
                    // permissions and admin roles.
                    if (File.Exists(tempMS))
                        LoadMainSettings(tempMS);


                    if (File.Exists(tempGM))
                        LoadGroupMembership(tempGM);


                    if (File.Exists(tempSL))
                        LoadLicenseDetails(tempSL);


                    if (File.Exists(tempMP))
                        LoadMailboxPermissions(tempMP);


                    if (File.Exists(tempAR))
                        LoadAdminRoles(tempAR);


                }
                else
                {
                    ResetOldTemplateValues();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "drpSelectTemplate_SelectionChanged", ex.Message);
            }
        }



    }
   
}
