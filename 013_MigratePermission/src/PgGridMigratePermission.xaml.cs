/*
 * Lets a user pick Exchange mailboxes, then reads who holds full access, send-as and
 * send-on-behalf rights on each mailbox and shows one grid row per grant. A click on the
 * show-recipient button opens the picker and may trim the picked set to the license mailbox limit
 * that CheckEval loads into Valuestore. It then starts a BackgroundWorker. The worker runs
 * MigratePermissions off the UI thread: it opens one remote PowerShell runspace using the Exchange
 * server fields as credentials, queries each mailbox three ways and fills a DataTable built by
 * CreatingColumnsInTable. Every UI change from the worker goes through the Dispatcher, and the
 * completion handler restores the button and controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Windows.Media.Effects;
using MailSuite;
using SPOnlineReporter;
using MailboxPermission;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;

namespace MigratePermission
{
    /// <summary>
    /// Interaction logic for PgGridMigratePermission.xaml
    /// </summary>
    public partial class PgGridMigratePermission : Page
    {
        /// <summary>
        /// Source tag written with every error log entry from this page, next to the name of the
        /// step that failed.
        /// </summary>
        private string PageTag = "PgGridMigratePermission";
        private PgExchangeServer objExchServer = new PgExchangeServer();
        /// <summary>
        /// A single worker is reused across clicks; its handlers are attached in
        /// btnShowRecipient_Click, not in the constructor.
        /// </summary>
        private BackgroundWorker backgroundSearch = new BackgroundWorker();

        /// <summary>
        /// Picked mailboxes keyed by display name; each value holds four strings.
        /// MigratePermissions reads index 0 as the email address, index 1 as the identity passed to
        /// the permission cmdlets and index 2 as the alias. The collection is replaced on each
        /// pick.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection { get; set; }
        public Dictionary<string, string[]> MailboxPermissionCollection { get; set; }

        /// <summary>
        /// MigratePermissions and the completion handler toggle the Visibility of these two
        /// controls to show while a scan is running.
        /// </summary>
        public ProgressBar lblProgressBar = new ProgressBar();
        public Label lblLoadingText = new Label();

        /// <summary>
        /// Last table filled by MigratePermissions; it is set only after the mailbox loop finishes
        /// without an outer exception.
        /// </summary>
        public System.Data.DataTable dtsample { get; set; }
        /// <summary>
        /// Connection details read both by the recipient picker and by the runspace in
        /// MigratePermissions, so they must be set before the button is used. ExchServerName
        /// becomes the host part of the PowerShell endpoint URI.
        /// </summary>
        public string ExchServerName { get; set; }
        public string ExchUserName { get; set; }
        public string ExchPassword { get; set; }
        public string ExchVersion { get; set; }
        public PgGridMigratePermission()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds the seven string columns that every grid row fills. The column names are the exact
        /// keys used by the DataRow assignments in MigratePermissions. Renaming one here without
        /// changing those assignments makes the row indexer throw, and that section's catch would
        /// then drop the row.
        /// </summary>
        private void CreatingColumnsInTable(DataTable dataTable)
        {            
            DataColumn myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.ColumnName = "Display Name";
            dataTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.ColumnName = "Mailbox Alias";
            dataTable.Columns.Add(myDataColumn);
            
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.ColumnName = "Mailbox EmailAddress";
            dataTable.Columns.Add(myDataColumn);
            
            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.ColumnName = "User Name";
            dataTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.ColumnName = "User Alias";
            dataTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.ColumnName = "User EmailAddress";
            dataTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn();
            myDataColumn.DataType = Type.GetType("System.String");
            myDataColumn.ColumnName = "Access Rights";
            dataTable.Columns.Add(myDataColumn);            
        }        

        /// <summary>
        /// Opens the recipient picker modally with the stored Exchange credentials and, once it
        /// closes, starts the background scan of the picked mailboxes. When the picker returns null
        /// or an empty set, no scan starts and the grid keeps its previous contents.
        /// </summary>
        private void btnShowRecipient_Click(object sender, RoutedEventArgs e)
        {
            RecipientPickerDialog dlgRecipientPicker = new RecipientPickerDialog();
            System.Windows.Forms.Application.EnableVisualStyles();
            dlgRecipientPicker.Reports = 0;
            dlgRecipientPicker.UserName = ExchUserName;
            dlgRecipientPicker.Password = ExchPassword;
            dlgRecipientPicker.ServerName = ExchServerName;
            dlgRecipientPicker.ExchVersion = ExchVersion;
            dlgRecipientPicker.ShowDialog();

            bool blnEvaluation = false;

            // Runs on every click so that MgrMailboxLimit and gVssEvalType in Valuestore reflect
            // the current license for this module before the branch below reads them.
            CheckEval(false, "Office 365 Manager", "6.2");

            if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.eEVAL_IN_PROGRESS)
            {
                blnEvaluation = true;
            }
            else
            {
                blnEvaluation = false;
            }

            int limit = 0;

            if (dlgRecipientPicker.Recipientcollection != null && dlgRecipientPicker.Recipientcollection.Count > 0)
            {
                RecipientCollection = new Dictionary<string, string[]>();

                // Caps the set when evaluating or when the license sets a mailbox limit. Example:
                // with a limit of 3 and 5 picked mailboxes, the first 3 in the picker dictionary's
                // enumeration order are copied, then the limit message is shown once and the loop
                // stops. Only the first four values of each entry are copied.
                if (blnEvaluation || Valuestore.MgrMailboxLimit != 0)
                {
                    foreach (KeyValuePair<string, string[]> val in dlgRecipientPicker.Recipientcollection)
                    {
                        if (limit < Valuestore.MgrMailboxLimit)
                        {
                            this.RecipientCollection.Add(val.Key, new string[] {
                        val.Value[0],
                        val.Value[1],
                        val.Value[2],
                        val.Value[3]});
                            limit++;
                        }
                        else
                        {
                            if (Valuestore.MgrMailboxLimit != 0)
                            {
                                MessageBox.Show(string.Format("This {0} version allows you to manage {1} mailboxes.", Valuestore.gstrLicenseType, Valuestore.MgrMailboxLimit), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // No cap applies, so the picker's dictionary is used directly rather than
                    // copied.
                    RecipientCollection = dlgRecipientPicker.Recipientcollection;
                }

                // Removing each handler before adding it leaves exactly one subscription per
                // event. Repeated clicks therefore do not make a single run call
                // MigratePermissions or the completion handler more than once.
                backgroundSearch.DoWork -= new DoWorkEventHandler(backgroundSearch_DoWork);
                backgroundSearch.DoWork += new DoWorkEventHandler(backgroundSearch_DoWork);
                backgroundSearch.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundSearch_RunWorkerCompleted);
                backgroundSearch.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundSearch_RunWorkerCompleted);
                // RunWorkerAsync throws if the worker is still busy from an earlier click, so the
                // button is disabled while the scan runs and re-enabled when it completes.
                btnShowRecipient.IsEnabled = false;
                backgroundSearch.RunWorkerAsync();
            }            
        }

        /// <summary>
        /// Runs on the worker thread. For each picked mailbox it issues three cmdlet queries on one
        /// runspace and adds a row per grantee found: FullAccess from Get-MailboxPermission,
        /// Send-As from Get-ADPermission and SendOnBehalf from Get-Mailbox. Each query has its own
        /// try, so a failing query is logged (the third is silently dropped) and the loop moves on.
        /// A failure outside those blocks, such as opening the runspace, is logged under
        /// OpenRunspace and ends the scan.
        /// </summary>
        void MigratePermissions()
        {
            DataTable datatable;
            try
            {
                // Dispatcher.Invoke blocks the worker until the UI thread has applied the change;
                // the controls belong to the UI thread and cannot be touched from the worker
                // directly.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lblProgressBar.Visibility = Visibility.Visible;
                    lblLoadingText.Visibility = Visibility.Visible;
                }));
            
                datatable = new DataTable();
                CreatingColumnsInTable(datatable);

                string strAccessRight = string.Empty;
                Runspace objRunSpace = null;
                System.Security.SecureString objSecureString = new System.Security.SecureString();

                // PSCredential needs a SecureString, which is built here one character at a time
                // from the stored password. A null password throws, and the outer handler catches
                // it.
                foreach (char c in ExchPassword)
                {
                    objSecureString.AppendChar(c);
                }

                PSCredential objPSCredential = new PSCredential(ExchUserName, objSecureString);
                // Connects to the Exchange PowerShell endpoint on the named server and requests
                // full serialization. The runspace is opened once and shared by every pipeline
                // created in the loop below.
                objRunSpace = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri("http://" + ExchServerName + "/powershell?serializationLevel=Full"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", objPSCredential));
                objRunSpace.Open();
                // Rows are appended in recipient order. Within each mailbox, FullAccess rows come
                // first, then Send-As rows, then SendOnBehalf rows.
                foreach (KeyValuePair<string, string[]> eachRecipient in RecipientCollection)
                {
                    string[] arrOfTDetails = eachRecipient.Value;
                    string strMbxName = arrOfTDetails[2];
                    Command objGetMbxPMSNCommandNoARI = new Command("Get-MailboxPermission");
                    objGetMbxPMSNCommandNoARI.Parameters.Add("-Identity", arrOfTDetails[1]);
                    objGetMbxPMSNCommandNoARI.Parameters.Add("-ResultSize", "unlimited");
                    // SilentlyContinue suppresses non-terminating errors, so a mailbox the cmdlet
                    // cannot resolve yields no results instead of an error.
                    objGetMbxPMSNCommandNoARI.Parameters.Add("-ErrorAction", "SilentlyContinue");
                    Pipeline pipeline1 = null;
                    pipeline1 = objRunSpace.CreatePipeline();
                    pipeline1.Commands.Add(objGetMbxPMSNCommandNoARI);

                    try
                    {
                        Collection<PSObject> MbxPMSNColnNoARI = new Collection<PSObject>();

                        foreach (PSObject objCMPSObject in pipeline1.Invoke())
                        {
                            // Skips inherited entries and the mailbox's own SELF entry, leaving
                            // only rights granted directly to other accounts.
                            if (string.Equals(objCMPSObject.Properties["IsInherited"].Value.ToString(), "False", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string user = objCMPSObject.Properties["User"].Value.ToString();
                                if (!string.Equals(user, "NT AUTHORITY\\SELF", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Each grantee costs one more Get-User round trip to fetch the
                                    // names for the row. If that lookup returns nothing, no row is
                                    // added for the entry.
                                    Command objGetUserCommand = new Command("Get-User");
                                    objGetUserCommand.Parameters.Add("-Identity", user);
                                    Pipeline getUserPipeline = objRunSpace.CreatePipeline();
                                    getUserPipeline.Commands.Add(objGetUserCommand);
                                    Collection<PSObject> Userdtl = new Collection<PSObject>();
                                    Userdtl = getUserPipeline.Invoke();

                                    if (Userdtl.Count > 0)
                                    {
                                        string dispname = string.Empty, samaccountname = string.Empty, userprincipalname = string.Empty;
                                        // If Get-User returns more than one object, the values of
                                        // the last one are kept.
                                        foreach (PSObject obj in Userdtl)
                                        {
                                            dispname = obj.Properties["DisplayName"].Value.ToString();
                                            samaccountname = obj.Properties["SamAccountName"].Value.ToString();
                                            userprincipalname = obj.Properties["UserPrincipalName"].Value.ToString();
                                        }
                                        // Read only after the grantee lookup succeeds, so an entry
                                        // whose user Get-User cannot find is never checked for
                                        // FullAccess.
                                        strAccessRight = objCMPSObject.Properties["AccessRights"].Value.ToString();

                                        // Only entries whose AccessRights text includes
                                        // FullAccess are listed. An entry that combines FullAccess
                                        // with other rights also gets a row, as FullAccess, the
                                        // right that the apply step grants.
                                        if (strAccessRight.IndexOf("FullAccess", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                        {
                                            DataRow drow = datatable.NewRow();
                                            drow["Display Name"] = eachRecipient.Key;
                                            drow["Mailbox Alias"] = strMbxName;
                                            drow["Mailbox EmailAddress"] = arrOfTDetails[0];
                                            drow["User Name"] = dispname;
                                            drow["User Alias"] = samaccountname;
                                            drow["User EmailAddress"] = userprincipalname;
                                            drow["Access Rights"] = "FullAccess";
                                            datatable.Rows.Add(drow);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.PageTag, "Get-MailboxPermission", e1.Message);
                    }

                    // Second query: the Active Directory permissions on the same identity, read
                    // for the Send-As extended right.
                    Command objGetMbxPMCommandForARI = new Command("Get-ADPermission");
                    objGetMbxPMCommandForARI.Parameters.Add("Identity", arrOfTDetails[1]);
                    Pipeline pipeline2 = null;
                    pipeline2 = objRunSpace.CreatePipeline();
                    pipeline2.Commands.Add(objGetMbxPMCommandForARI);

                    try
                    {
                        Collection<PSObject> MbxPMNColnARI = new Collection<PSObject>();

                        foreach (PSObject objARIPSObject in pipeline2.Invoke())
                        {
                            // ExtendedRights can be null on an entry. It is turned into text only
                            // when present; otherwise the comparison below sees an empty string.
                            object exri = objARIPSObject.Properties["ExtendedRights"].Value;
                            string extrights = string.Empty;
                            if (exri != null)
                            {
                                extrights = objARIPSObject.Properties["ExtendedRights"].Value.ToString();
                            }

                            // The whole text must equal Send-As, ignoring case. An entry whose
                            // ExtendedRights text holds more than that does not match.
                            if (string.Equals(extrights, "Send-As", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (string.Equals(objARIPSObject.Properties["IsInherited"].Value.ToString(), "False", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string user = objARIPSObject.Properties["User"].Value.ToString();
                                    if (!string.Equals(user, "NT AUTHORITY\\SELF", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        Command objGetUserCommand = new Command("Get-User");
                                        objGetUserCommand.Parameters.Add("-Identity", user);
                                        Pipeline getUserPipeline = objRunSpace.CreatePipeline();
                                        getUserPipeline.Commands.Add(objGetUserCommand);
                                        Collection<PSObject> Userdtl = new Collection<PSObject>();
                                        Userdtl = getUserPipeline.Invoke();

                                        if (Userdtl.Count > 0)
                                        {
                                            string dispname = string.Empty, samaccountname = string.Empty, userprincipalname = string.Empty;
                                            foreach (PSObject obj in Userdtl)
                                            {
                                                dispname = obj.Properties["DisplayName"].Value.ToString();
                                                samaccountname = obj.Properties["SamAccountName"].Value.ToString();
                                                userprincipalname = obj.Properties["UserPrincipalName"].Value.ToString();
                                            }
                                            DataRow drow = datatable.NewRow();
                                            drow["Display Name"] = eachRecipient.Key;
                                            drow["Mailbox Alias"] = strMbxName;
                                            drow["Mailbox EmailAddress"] = arrOfTDetails[0];
                                            drow["User Name"] = dispname;
                                            drow["User Alias"] = samaccountname;
                                            drow["User EmailAddress"] = userprincipalname;
                                            // Stores the ExtendedRights value itself, while the
                                            // other two sections write fixed labels.
                                            drow["Access Rights"] = exri;
                                            datatable.Rows.Add(drow);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.PageTag, "Get-ADPermission", ex.Message);
                    }

                    // Third query: the mailbox itself, looked up by email address, to read its
                    // GrantSendOnBehalfTo list.
                    Command objGetMbxPMCommandSOBForARI = new Command("Get-Mailbox");
                    objGetMbxPMCommandSOBForARI.Parameters.Add("Identity", arrOfTDetails[0]);
                    Pipeline pipeline3 = null;
                    pipeline3 = objRunSpace.CreatePipeline();
                    pipeline3.Commands.Add(objGetMbxPMCommandSOBForARI);

                    try
                    {
                        foreach (PSObject objSOBPSObject in pipeline3.Invoke())
                        {
                            // GrantSendOnBehalfTo arrives as one text value holding every
                            // delegate. It is split below using the first segment of the mailbox's
                            // own Identity.
                            string username = objSOBPSObject.Properties["GrantSendOnBehalfTo"].Value.ToString();
                            string identity = objSOBPSObject.Properties["Identity"].Value.ToString();
                            if (!string.IsNullOrEmpty(username))
                            {
                                // Only values containing '/' are parsed; any other non-empty value
                                // adds no rows.
                                if (username.Contains("/"))
                                {
                                    // Worked example: Identity example.com/Users/BoxA gives
                                    // space[0] = example.com. The value "example.com/Users/UserB
                                    // example.com/Users/UserC" splits on that prefix into an empty
                                    // piece, "/Users/UserB " and "/Users/UserC". The empty piece
                                    // is skipped, and each other piece is trimmed and re-prefixed,
                                    // giving example.com/Users/UserB and example.com/Users/UserC
                                    // for Get-User.
                                    string[] space = identity.Split('/');
                                    Regex reg = new Regex(space[0], RegexOptions.IgnoreCase);
                                    foreach (string u in reg.Split(username))
                                    {
                                        if (!string.IsNullOrEmpty(u))
                                        {
                                            string uname = space[0] + u.Trim();
                                            Command objGetUserCommand = new Command("Get-User");
                                            objGetUserCommand.Parameters.Add("-Identity", uname);
                                            Pipeline getUserPipeline = objRunSpace.CreatePipeline();
                                            getUserPipeline.Commands.Add(objGetUserCommand);
                                            Collection<PSObject> Userdtl = new Collection<PSObject>();
                                            Userdtl = getUserPipeline.Invoke();

                                            if (Userdtl.Count > 0)
                                            {
                                                string dispname = string.Empty, samaccountname = string.Empty, userprincipalname = string.Empty;
                                                foreach (PSObject obj in Userdtl)
                                                {
                                                    dispname = obj.Properties["DisplayName"].Value.ToString();
                                                    samaccountname = obj.Properties["SamAccountName"].Value.ToString();
                                                    userprincipalname = obj.Properties["UserPrincipalName"].Value.ToString();
                                                }
                                                DataRow drow = datatable.NewRow();
                                                drow["Display Name"] = eachRecipient.Key;
                                                drow["Mailbox Alias"] = strMbxName;
                                                drow["Mailbox EmailAddress"] = arrOfTDetails[0];
                                                drow["User Name"] = dispname;
                                                drow["User Alias"] = samaccountname;
                                                drow["User EmailAddress"] = userprincipalname;
                                                drow["Access Rights"] = "SendOnBehalf";
                                                datatable.Rows.Add(drow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                // Binds the table's default view to the grid only once, after every mailbox is
                // processed, so the grid shows no new rows until the whole scan ends.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.dgMailboxPermissions.ItemsSource = datatable.DefaultView;
                    this.dgMailboxPermissions.Visibility = Visibility.Visible;
                    this.lblProgressBar.Visibility = Visibility.Collapsed;
                    this.lblLoadingText.Visibility = Visibility.Collapsed;
                }));
                // Exposed publicly so the finished table outlives this method; it is assigned
                // after the grid binding.
                this.dtsample = datatable;
                objRunSpace.Close();
                objRunSpace.Dispose();
                objRunSpace = null;
            }
            catch (Exception e2)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.PageTag, "OpenRunspace", e2.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, which is why MigratePermissions routes every UI change
        /// through the Dispatcher.
        /// </summary>
        void backgroundSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            MigratePermissions();
        }

        /// <summary>
        /// Has no body, and nothing here subscribes it to the worker, so no progress is reported
        /// during a scan.
        /// </summary>
        void backgroundSearch_ReportProgress(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread because the worker was started from it. It restores the page
        /// whether or not the scan succeeded: the button becomes usable again, the progress
        /// controls are hidden and the grid is shown, possibly with its previous contents.
        /// </summary>
        void backgroundSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnShowRecipient.IsEnabled = true;
            button2.Visibility = Visibility.Hidden;
            lblProgressBar.Visibility = Visibility.Collapsed;
            lblLoadingText.Visibility = Visibility.Collapsed;
            this.dgMailboxPermissions.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Loads the license state for one module into Valuestore's static fields. It returns false
        /// if the evaluation period has expired or the license calls throw. With blnRegisterProduct
        /// the product is registered and a nonzero result becomes the evaluation type; otherwise an
        /// evaluation check sets it. The named module's limits are then read from LicenseLimit, and
        /// a module name not listed below leaves every limit untouched.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation objVLS_LicEvaluation = new ZalvaVik.Vss_LicEvaluation();
            // Application path passed to the license object: the common application data folder
            // followed by three fixed subfolder names.
            string s2 = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short tot, nDay;
            bool retVal = true;
            try
            {
                if (objVLS_LicEvaluation != null)
                {
                    objVLS_LicEvaluation.SetAppPath(s2);
                    objVLS_LicEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                    objVLS_LicEvaluation.ProductShortName = "Office 365 Suite";
                    objVLS_LicEvaluation.ProductVersion = "6.3";
                    objVLS_LicEvaluation.ModuleName = strModuleName;
                    objVLS_LicEvaluation.ModuleVersion = strModuleVersion;
                    objVLS_LicEvaluation.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    Boolean checkTitle = false;
                    objVLS_LicEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref checkTitle);
                    if (blnRegisterProduct)
                    {
                        // A zero result leaves gVssEvalType as it was.
                        tot = (short)objVLS_LicEvaluation.RegisterProduct();
                        if (tot != 0)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)tot;
                        }
                    }
                    else
                    { nDay = 1; Valuestore.gVssEvalType = objVLS_LicEvaluation.Evaluation("Office 365 Suite", "6.3", nDay); }
                    try
                    {
                        // Each module's limits are parsed from LicenseLimit by key. A missing key
                        // or non-numeric text falls into that branch's catch and sets the limit to
                        // zero.
                        if (strModuleName == "Exchange Reports")
                        {

                            try { Valuestore.ExchgEvalLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["records"]); }
                            catch { Valuestore.ExchgEvalLimit = 0; }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try { Valuestore.SPEvalLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["records"]); }
                            catch { Valuestore.SPEvalLimit = 0; }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try { Valuestore.AuditEvalLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["records"]); }
                            catch { Valuestore.AuditEvalLimit = 0; }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try { Valuestore.TeamsRecordsLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["records"]); }
                            catch { Valuestore.TeamsRecordsLimit = 0; }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            // All five manager limits share one try, so one bad value zeroes all
                            // of them. Example: mailboxes parses to 50 but admin roles fails, so
                            // MgrMailboxLimit also ends at 0.
                            try
                            {
                                Valuestore.MgrMailboxLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(objVLS_LicEvaluation.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    { }
                    // License details are copied into Valuestore; btnShowRecipient_Click reads
                    // gstrLicenseType for its limit message.
                    Valuestore.gstrLicenseType = objVLS_LicEvaluation.LicenseType;
                    Valuestore.gstrLicenseDisplayName = objVLS_LicEvaluation.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = objVLS_LicEvaluation.LicenseDescription;
                    Valuestore.gstrCustomerName = objVLS_LicEvaluation.CustomerName;

                    // An expired period forces a false result whatever the license type.
                    Valuestore.gblnEvalExpired = objVLS_LicEvaluation.IsEvalPeriodExpired;
                    if (Valuestore.gblnEvalExpired)
                    { retVal = false; }

                    // Updates day counts and edition flags per evaluation type; types not listed
                    // here change nothing in this switch.
                    switch (Valuestore.gVssEvalType)
                    {

                        case Valuestore.VSSEvalType.eEVAL_EXPIRED:
                            Valuestore.giMaxEvalDays = objVLS_LicEvaluation.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            retVal = false;
                            break;

                        case Valuestore.VSSEvalType.eEVAL_IN_PROGRESS:
                            Valuestore.giMaxEvalDays = objVLS_LicEvaluation.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            { Valuestore.giNthEvalDay = objVLS_LicEvaluation.GetNthDay(); }

                            // Example: a total period of 30 gives the text "This is a 30-day
                            // evaluation version of ..." followed by the product name.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;

                        case Valuestore.VSSEvalType.eLIC_SITE_USER:
                            Valuestore.giMaxEvalDays = objVLS_LicEvaluation.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            { Valuestore.giNthEvalDay = objVLS_LicEvaluation.GetNthDay(); }

                            break;

                        case Valuestore.VSSEvalType.eLIC_CORPORATE_USER:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.eNOLIC_REGISTERED:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }
                    objVLS_LicEvaluation = null;
                    // GB_FullVersion is decided here from four license types, overriding whatever
                    // the switch set.
                    if ((Valuestore.gVssEvalType == Valuestore.VSSEvalType.eLIC_CORPORATE_USER) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.eLIC_INDIVIDUAL_USER) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.eLIC_SITE_USER) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.eNOLIC_REGISTERED))
                    { Valuestore.GB_FullVersion = true; }
                    else { Valuestore.GB_FullVersion = false; }
                }
            }
            catch (Exception)
            {
                // Any failure in the license calls lands here. The user sees a configuration
                // warning, the result is false, and Valuestore may be left partly updated.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (objVLS_LicEvaluation != null)
                {
                    objVLS_LicEvaluation = null;
                }

                retVal = false;
            }


            return retVal;
        }

    }
}
