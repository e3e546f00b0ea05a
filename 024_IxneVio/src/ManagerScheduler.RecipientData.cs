/*
 * Loads recipients for a scheduled-task form and shows them in RecipientsListview, along with the
 * form's schedule-page handlers. GenerateData first reads the cache table through the shared
 * Connection into recordsTable. When that table is empty, it collects recipients from Exchange
 * Online remote PowerShell or Microsoft Graph, chosen by Reports. It writes those rows back into
 * the cache table and rebuilds the list from the re-read table. When the background worker
 * completes, HideProgressEx restores the controls that ShowProgressEx locked, and in edit mode
 * CheckRecipients ticks the items saved in the task's Recipients XML. The fields recordsTable,
 * tableName, lstitem and dateCollectionTime are shared between these steps, so their order
 * matters.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Management.Automation;
using Runspaces = System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Net;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using MailSuite.Support;
using SPOnlineReporter;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    public partial class ManagerScheduler : Form
    {
        #region "Methods"
        /// <summary>
        /// Ticks list items for recipients saved with the task, so it only has an effect once
        /// GenerateData has filled RecipientsListview. It finds the task's Recipients.xml, reads
        /// each User element into a RecipientDetails, then matches each one to an item by e-mail
        /// address. Every failure is logged, and any recipients already matched stay ticked.
        /// </summary>
        private void CheckRecipients()
        {
            try
            {
                string ODSettingsFilePath = string.Empty;
                // The Config folder under CommonApplicationData is created when absent, although
                // this method only reads settings.xml from it and never writes there.
                string appdatafolder = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "Config");
                if ((!(Directory.Exists(appdatafolder))))
                {
                    Directory.CreateDirectory(appdatafolder);
                }

                string AppSettingsfilePath = string.Format("{0}\\settings.xml", appdatafolder);



                // Without settings.xml the task file is looked up under the common Documents
                // folder, in Task Settings\Office365Manager\<taskName>\Recipients.xml, so taskName
                // must already be set.
                if ((!(File.Exists(AppSettingsfilePath))))
                {
                    ODSettingsFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Office365Manager", taskName, "Recipients", ".xml");


                }
                else
                {
                    // Each AppdataFolder element rebuilds the path from its Location child, so
                    // with several elements the last one that has a Location wins. An element
                    // without Location throws on .Value, which is logged, and the previous path is
                    // kept. With no such elements the path stays empty, and the load below fails
                    // and is logged, leaving RecDetails empty.
                    foreach (XElement node in XDocument.Load(AppSettingsfilePath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            ODSettingsFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", node.Element("Location").Value, "Task Settings", "Office365Manager", taskName, "Recipients");
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "AppDataFolderRead", ex.Message);
                        }
                    }
                }




                List<MailExport.RecipientDetails> RecDetails = new List<MailExport.RecipientDetails>();
                try
                {
                    // A User element needs both smtpAddress and displayName children; if one is
                    // missing, only that user is skipped and the error is logged, while the others
                    // are still read.
                    foreach (XElement node in XDocument.Load(ODSettingsFilePath).Descendants("User"))
                    {
                        try
                        {
                            MailExport.RecipientDetails u = new MailExport.RecipientDetails();
                            u.smtpAddress = node.Element("smtpAddress").Value;
                            u.displayName = node.Element("displayName").Value;
                            RecDetails.Add(u);
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "Edittaskloadproperties_loadrecipients_mappedColumns", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "Edittaskloadproperties_loadrecipients", ex.Message);
                }

                if (RecDetails.Count > 0)
                {
                    foreach (MailExport.RecipientDetails recDetail in RecDetails)
                    {
                        try
                        {
                            var key = string.Format("{0}{1}", recDetail.displayName, recDetail.smtpAddress);
                            if (!RecipientsListview.Items.ContainsKey(key))
                            {
                                var items = RecipientsListview.Items.Cast<ListViewItem>().Where(lvItem => lvItem.SubItems[1].Text.ToLower() == recDetail.smtpAddress.ToLower());
                                if (items.ToList().Count > 0)
                                {
                                    items.ToList()[0].Checked = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "Edittaskloadproperties_loadrecipientslstView", ex.Message);
                        }
                    }
                }

            }

            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "checkrecipients", ex.Message);
            }
        }


        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// HideProgressEx runs first to unlock the controls; CheckRecipients then ticks saved
        /// recipients, which only works on the list the worker has just filled.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
            if (isEditMode)
            {
                CheckRecipients();
            }
        }
        /// <summary>
        /// Locks the form while recipients load: it shows the progress bar and loading label, hides
        /// the select-all and ChkIncludeODFiles boxes, and disables every navigation button and
        /// Refresh so the user cannot leave the page or start a second load.
        /// </summary>
        private void ShowProgressEx()
        {
            pgBar.Visible = true;
            chkSelectAll.Visible = false;
            ChkIncludeODFiles.Visible = false;
            loadingLabel.Visible = true;

            btnBack.Enabled = false;
            btnNext.Enabled = false;
            btnFinish.Enabled = false;
            btnCancel.Enabled = false;
            chkSelectAll.Enabled = false;
            btnRefresh.Enabled = false;

        }

        /// <summary>
        /// Counterpart of ShowProgressEx. It shows select-all again but leaves ChkIncludeODFiles
        /// hidden, and drops the shared lstitem reference left by the last list fill. Back, Cancel
        /// and Refresh are always re-enabled. Next and select-all are enabled only when the list
        /// has items; otherwise NoDataLabel is shown and Next stays disabled from ShowProgressEx.
        /// </summary>
        private void HideProgressEx()
        {
            pgBar.Visible = false;
            chkSelectAll.Visible = true;
            loadingLabel.Visible = false;
            if (lstitem != null)
            {
                lstitem = null;
            }

            btnBack.Enabled = true;
            btnCancel.Enabled = true;
            if (RecipientsListview.Items.Count == 0)
            {
                NoDataLabel.Visible = true;
                chkSelectAll.Enabled = false;
                btnRefresh.Enabled = true;
            }
            else
            {
                // Selecting the first item is only reached when Count is above zero, so index 0
                // exists.
                RecipientsListview.Items[0].Selected = true;
                NoDataLabel.Visible = false;
                btnNext.Enabled = true;
                chkSelectAll.Enabled = true;
                btnRefresh.Enabled = true;
            }

        }

        /// <summary>
        /// Reads the cached recipients for tableName into recordsTable with the reader matching the
        /// connection type, then hands over to GenerateData. If the read throws, GenerateData is
        /// not reached, and the error is logged under EnumerateRecipients.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                // The provider is recognised from the connection's ToString text, which for these
                // classes is the full type name. A SQLite connection's name contains
                // "sqliteconnection", which matches neither test, so it reaches the last branch.
                // Any other type fails the cast there and is logged.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection cnn = (SqlConnection)Connection;
                    // Only the SQL Server read puts the table in the dbo schema; the OLE DB and
                    // SQLite reads use the bare bracketed name.
                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), cnn, "");
                }


                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection cnn = (OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), cnn, "");
                }


                else
                {
                    SQLiteConnection cnn = (SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSqlite(string.Format("[{0}]", tableName), cnn, "");

                }
                GenerateData();

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }


        /// <summary>
        /// Fills the list from recordsTable. When recordsTable has no rows, it first collects
        /// recipients from the source chosen by Reports, writes them into the cache table and
        /// re-reads it. Values 0, 1, 3 and 4 run an Exchange cmdlet, 2 pages through Graph groups,
        /// and 5 pages through Graph beta users. It can run off the UI thread, so every control
        /// update goes through Invoke when InvokeRequired.
        /// </summary>
        private void GenerateData()
        {
            try
            {
                // A cache table holding at least one row skips every remote call and goes straight
                // to rebuilding the list from those rows.
                if (recordsTable.Rows.Count == 0)
                {
                    LoadDialogText();
                    DataTable dummyTable = new DataTable();
                    PSCredential cred = null;
                    Runspaces.Runspace rsrunspace = null;
                    // The time is taken once, so every row written in this run gets the same
                    // Current Date, and lblDataCollectionTime later shows this same value.
                    DateTime dt = DateTime.Now;

                    List<MailSuite.Support.GraphProperties.PropertyBag> users = new List<MailSuite.Support.GraphProperties.PropertyBag>();


                    List<Microsoft.Graph.Group> groups = new List<Microsoft.Graph.Group>();

                    RootObject jsonstatus = new RootObject();

                    // PSCredential takes its password as a SecureString, so the stored plain-text
                    // password is appended to one character at a time.
                    System.Security.SecureString password = new System.Security.SecureString();
                    string pass = MailSuite.Support.Valuestore.Password;
                    for (int i = 0; i < pass.Length; i++)
                    {
                        char c = pass[i];
                        password.AppendChar(c);
                    }


                    cred = new PSCredential(MailSuite.Support.Valuestore.UserName, password);
                    // Remote PowerShell session against the Exchange Online endpoint with the
                    // Exchange configuration name, using Basic authentication and the credential
                    // built above. It is created and opened for every Reports value, including 2
                    // and 5, which never run a command in it.
                    System.Management.Automation.Runspaces.WSManConnectionInfo connectionInfo = new System.Management.Automation.Runspaces.WSManConnectionInfo(new Uri(@"https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    connectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                    // When getproxy returns true, WSMan takes its proxy settings from the Internet
                    // Explorer configuration; otherwise the default proxy behaviour of the
                    // connection info applies.
                    if (Mail_Analytics.AnalyticsDataCollection.getproxy())
                    {
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }
                    // Certificate revocation is not checked for this connection, and WSMan may
                    // follow up to four redirections before the connection attempt fails.
                    connectionInfo.SkipRevocationCheck = true;
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    rsrunspace = Runspaces.RunspaceFactory.CreateRunspace(connectionInfo);
                    PowerShell powershelliku = null;

                    try
                    {
                        try
                        {
                            #region reportview

                            // The runspace is opened before any Reports branch. If opening fails,
                            // all collection is skipped and the catch below logs the error.
                            // dummyTable then never gets its columns, nothing is inserted, and the
                            // list is rebuilt from the still empty recordsTable.
                            rsrunspace.Open();

                            // For values 0, 1, 3 and 4 a single cmdlet with an unlimited result
                            // size is only built and bound to the runspace here; it is run later
                            // by Invoke in the row-building loop.
                            if (Reports == 0)
                            {
                                powershelliku = PowerShell.Create().AddCommand("Get-Mailbox");
                                powershelliku.AddParameter("-ResultSize", "unlimited");

                                powershelliku.Runspace = rsrunspace;
                            }

                            if (Reports == 1)
                            {
                                powershelliku = PowerShell.Create().AddCommand("Get-MailUser");
                                powershelliku.AddParameter("-ResultSize", "unlimited");
                                powershelliku.Runspace = rsrunspace;
                            }
                            if (Reports == 3)
                            {
                                powershelliku = PowerShell.Create().AddCommand("Get-MailContact");
                                powershelliku.AddParameter("-ResultSize", "unlimited");

                                powershelliku.Runspace = rsrunspace;
                            }


                            if (Reports == 4)
                            {

                                powershelliku = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                                powershelliku.AddParameter("-ResultSize", "unlimited");

                                powershelliku.Runspace = rsrunspace;


                            }

                            if (Reports == 2)
                            {

                                // Graph groups are fetched with application credentials, and
                                // .Result blocks until each page arrives. The loop adds the
                                // current page, then follows NextPageRequest until it is null, so
                                // all pages end up in groups before any rows are built.
                                var Groups = MailSuite.Support.Common.GetActiveDirectoryClientAsApplication(MailSuite.Support.Valuestore.TenantId, MailSuite.Support.Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                                var morepagesuser = false;
                                do
                                {
                                    morepagesuser = false;
                                    foreach (var group in Groups.CurrentPage.ToList())
                                    {
                                        groups.Add(group);
                                    }
                                    if (Groups.NextPageRequest != null)
                                    {
                                        Groups = Groups.NextPageRequest.GetAsync().Result;
                                        morepagesuser = true;
                                    }
                                } while (morepagesuser);


                            }

                            if (Reports == 5)
                            {

                                // Users come from the Graph beta users endpoint with a bearer
                                // token. After the first request, getUrl is replaced by the
                                // nextPage link of the previous response, and the loop stops when
                                // a response carries no nextPage. A non-success status is logged,
                                // but the body is still parsed and its value items are still
                                // added.
                                string AuthResult = MailSuite.Support.Common.GetAuthResult();

                                HttpClient client = new HttpClient();
                                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthResult);
                                string getUrl = Valuestore.AzureResourceUrl + "/beta/users";
                                do
                                {
                                    if (!string.IsNullOrEmpty(jsonstatus.nextPage))
                                    {
                                        getUrl = jsonstatus.nextPage;
                                    }

                                    HttpResponseMessage response = client.GetAsync(getUrl, HttpCompletionOption.ResponseContentRead).Result;
                                    string responseResult = response.Content.ReadAsStringAsync().Result;
                                    try
                                    {
                                        if (!response.IsSuccessStatusCode)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", response.ReasonPhrase);
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", responseResult);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                    }

                                    // The body is parsed as it is, so escaped characters in
                                    // values reach the parser with their escapes.
                                    jsonstatus = JsonConvert.DeserializeObject<RootObject>(responseResult);


                                    foreach (var user in jsonstatus.value)
                                    {
                                        try
                                        {
                                            users.Add(user);
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                        }
                                    }

                                } while (!string.IsNullOrEmpty(jsonstatus.nextPage));
                            }
                            // These ten columns have a fixed order that later code depends on.
                            // Positions 0 to 4 become the list columns, and position 6 holds the
                            // user type tested by the member filter. SqlBulkCopy without column
                            // mappings also maps by position, so the cache table's columns must
                            // follow the same order.
                            dummyTable.Columns.Add("Display Name");
                            dummyTable.Columns.Add("E-mail Address");
                            dummyTable.Columns.Add("Distinguished Name");
                            dummyTable.Columns.Add("Alias");
                            dummyTable.Columns.Add("Identity");
                            dummyTable.Columns.Add("ObjectType");
                            dummyTable.Columns.Add("Recipient Type");
                            dummyTable.Columns.Add("Session Index");
                            dummyTable.Columns.Add("Current Date");
                            dummyTable.Columns.Add("Context Login");

                            if ((Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1))
                            {

                                // Invoke is synchronous and returns every result of the cmdlet
                                // before the loop starts, so cancellation below only stops rows
                                // being added, not the remote query.
                                foreach (PSObject result in powershelliku.Invoke())
                                {
                                    // The mailbox whose display name is "Discovery Search Mailbox"
                                    // is left out; every other result is turned into a row.
                                    if ((result.Properties["DisplayName"].Value).ToString() != "Discovery Search Mailbox")
                                    {
                                        // Once cancellation is requested, each remaining result is
                                        // skipped, but rows added before that are still inserted
                                        // into the cache below.
                                        if (!(backgroundWorker1.CancellationPending))
                                        {

                                            DataRow values = dummyTable.NewRow();

                                            values["Display Name"] = (result.Properties["DisplayName"].Value).ToString();
                                            values["E-mail Address"] = (result.Properties["primarysmtpaddress"].Value).ToString();
                                            values["Distinguished Name"] = (result.Properties["DistinguishedName"].Value).ToString();
                                            values["Alias"] = (result.Properties["Alias"].Value).ToString();
                                            values["Identity"] = (result.Properties["Identity"].Value).ToString();
                                            values["ObjectType"] = "user";
                                            values["Recipient Type"] = "";
                                            // The stored session index is one above the
                                            // sessionIndex field, as text.
                                            values["Session Index"] = Convert.ToString(sessionIndex + 1);
                                            // The date is formatted with the invariant culture as
                                            // MM/dd/yyyy HH:mm:ss, so the order of month and day
                                            // does not depend on the machine's culture, and is
                                            // then converted with the System.DateTime type name.
                                            values["Current Date"] = Mail_Analytics.AnalyticsDataCollection.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                            values["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;

                                            dummyTable.Rows.Add(values);
                                            dummyTable.AcceptChanges();
                                        }
                                    }
                                }
                            }

                            else if ((Reports == 5))
                            {
                                // For Graph users, userPrincipalName goes into E-mail Address,
                                // givenName into Distinguished Name and userType into Recipient
                                // Type; Alias and ObjectType stay empty. A row that fails to build
                                // is logged and skipped.
                                foreach (var user in users)
                                {
                                    try
                                    {
                                        DataRow values = dummyTable.NewRow();

                                        values["Display Name"] = user.displayName;
                                        values["E-mail Address"] = user.userPrincipalName;
                                        values["Distinguished Name"] = user.givenName;
                                        values["Identity"] = user.id;

                                        values["Recipient Type"] = user.userType;
                                        values["Session Index"] = Convert.ToString(sessionIndex + 1);
                                        values["Current Date"] = Mail_Analytics.AnalyticsDataCollection.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                        values["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;

                                        dummyTable.Rows.Add(values);
                                        dummyTable.AcceptChanges();
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }

                                }


                            }
                            else
                            {

                                foreach (Microsoft.Graph.Group group in groups)
                                {
                                    {
                                        // Only groups whose Mail is neither null nor the empty
                                        // string are listed. The type is decided in order: "Unified" in GroupTypes gives an
                                        // Office 365 group, then SecurityEnabled gives a security
                                        // group, and anything else is a distribution group.
                                        if (!string.IsNullOrEmpty(group.Mail))
                                        {
                                            var gid = group.Id;
                                            var groupname = group.DisplayName;
                                            var email = group.Mail;
                                            var emailenabled = group.MailEnabled;

                                            string type = string.Empty;
                                            if (group.GroupTypes.ToList().Count > 0 && group.GroupTypes.Contains("Unified"))
                                            {
                                                type = "office365groups";
                                            }
                                            else if (group.SecurityEnabled == true)
                                            {
                                                type = "securitygroup";
                                            }
                                            else
                                            {
                                                type = "distributiongroups";
                                            }

                                            var securityenabled = group.SecurityEnabled;
                                            var createdDateTime = group.CreatedDateTime;
                                            createdDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
                                            var renewedDateTime = group.RenewedDateTime;
                                            renewedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();

                                            var visibility = group.Visibility;

                                            DataRow values = dummyTable.NewRow();

                                            // Group rows carry only name, mail, type, session
                                            // index and date; Distinguished Name, Alias, Identity,
                                            // Recipient Type and Context Login stay DBNull.
                                            values["Display Name"] = groupname;
                                            values["E-mail Address"] = email;
                                            values["ObjectType"] = type;

                                            values["Session Index"] = Convert.ToString(sessionIndex + 1);
                                            values["Current Date"] = Mail_Analytics.AnalyticsDataCollection.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

                                            dummyTable.Rows.Add(values);
                                            dummyTable.AcceptChanges();
                                        }
                                    }
                                }
                                // WriteGroupUserstoDB runs after the group rows are built and
                                // before they are inserted into the cache table.
                                WriteGroupUserstoDB();
                            }
                            #endregion

                            #region Reports Insertion

                            // The cache is only written when at least one row was collected;
                            // otherwise only the collection time label is updated.
                            if (dummyTable.Rows.Count > 0)
                            {
                                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                                {


                                    // The SQL Server branch always writes to Cache_User_Mailbox,
                                    // whatever Reports is, and leaves tableName set to it for
                                    // later calls. The OLE DB and SQLite branches switch only for
                                    // Reports 5 and otherwise keep the table read by
                                    // EnumerateRecipients.
                                    tableName = "Cache_User_Mailbox";
                                    SqlConnection cnn = (SqlConnection)Connection;
                                    // Open throws when the connection is already open; the empty
                                    // catch swallows that, so the following code works whether or
                                    // not the connection was open before.
                                    try
                                    {
                                        cnn.Open();
                                    }
                                    catch { }
                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnn))
                                    {
                                        // Rows go to the server in batches of 100, and a timeout
                                        // of 0 means no time limit. For example, 250 rows are sent
                                        // as three batches of 100, 100 and 50.
                                        bulkCopy.BatchSize = 100;
                                        bulkCopy.BulkCopyTimeout = 0;
                                        bulkCopy.DestinationTableName = tableName;
                                        bulkCopy.WriteToServer(dummyTable);
                                    }
                                    // The cache is read back so the list shows what the table now
                                    // holds rather than dummyTable itself.
                                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), cnn, "");

                                }

                                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                                {

                                    if (Reports == 5)
                                    {
                                        tableName = "Cache_User_Mailbox";
                                    }
                                    OleDbConnection cnn = (OleDbConnection)Connection;
                                    try
                                    {
                                        cnn.Open();
                                    }
                                    catch { }

                                    // Each row gets its own INSERT command, so a failing row is
                                    // logged and skipped while the remaining rows are still
                                    // inserted.
                                    foreach (DataRow drow in dummyTable.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder sbinsert = new StringBuilder();
                                            // The column list repeats the dummyTable column names
                                            // in brackets, each followed by ", ", for example
                                            // "([Display Name], [E-mail Address], ".
                                            sbinsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                            sbinsert.Append("(");
                                            foreach (DataColumn column in dummyTable.Columns)
                                            {
                                                try
                                                {
                                                    sbinsert.Append(string.Format("[{0}], ", column.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "PerformSelectedOperation_Update", ex.Message);
                                                }
                                            }
                                            // Removing one character at Length - 2 drops the last
                                            // comma but keeps its space. For example, "([Alias], "
                                            // becomes "([Alias] ", and the closing parenthesis is
                                            // then appended.
                                            sbinsert.Remove(sbinsert.Length - 2, 1);
                                            sbinsert.Append(")");
                                            sbinsert.Append(" VALUES (");
                                            OleDbCommand insertcommand = new OleDbCommand();
                                            insertcommand.Connection = cnn;
                                            foreach (DataColumn column in dummyTable.Columns)
                                            {
                                                string value = drow[column.ColumnName].ToString();
                                                // A DBNull cell turns into an empty string through
                                                // ToString, so both DBNull cells and real empty
                                                // strings are stored as NULL.
                                                if (value == "")
                                                {
                                                    value = null;
                                                }

                                                // OLE DB placeholders are positional "?" marks, so
                                                // the parameters must be added in column order. Both
                                                // loops walk dummyTable.Columns in the same order,
                                                // which keeps each value matched to its column.
                                                sbinsert.Append("?, ");
                                                insertcommand.Parameters.AddWithValue("?", (object)value ?? DBNull.Value);
                                            }
                                            sbinsert.Remove(sbinsert.Length - 2, 1);
                                            string insertcommandtext = sbinsert.Append(")").ToString();

                                            // Collapses doubled brackets that appear when
                                            // tableName already carries its own brackets. For
                                            // example, a tableName of "[Cache]" gives "[[Cache]]",
                                            // which becomes "[Cache]".
                                            if (insertcommandtext.ToLower().Contains("[["))
                                            {
                                                insertcommandtext = insertcommandtext.Replace("[[", "[");
                                            }
                                            if (insertcommandtext.ToLower().Contains("]]"))
                                            {
                                                insertcommandtext = insertcommandtext.Replace("]]", "]");
                                            }
                                            insertcommand.CommandText = insertcommandtext;
                                            insertcommand.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "PerformSelectedOperation_Update", ex.Message);
                                        }
                                    }
                                    // The read-back passes the bare tableName here, while
                                    // EnumerateRecipients wraps it in brackets.
                                    recordsTable = getRecordsFromMdb(tableName, cnn, "");

                                }
                                else
                                {
                                    if (Reports == 5)
                                    {
                                        tableName = "Cache_User_Mailbox";
                                    }
                                    SQLiteConnection cnn = (SQLiteConnection)Connection;
                                    try
                                    {
                                        cnn.Open();
                                    }
                                    catch { }

                                    foreach (DataRow drow in dummyTable.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder sbinsert = new StringBuilder();
                                            sbinsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                            sbinsert.Append("(");
                                            foreach (DataColumn column in dummyTable.Columns)
                                            {
                                                try
                                                {
                                                    sbinsert.Append(string.Format("[{0}], ", column.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "PerformSelectedOperation_Update", ex.Message);
                                                }
                                            }
                                            sbinsert.Remove(sbinsert.Length - 2, 1);
                                            sbinsert.Append(")");
                                            sbinsert.Append(" VALUES (");
                                            SQLiteCommand insertcommand = new SQLiteCommand(cnn);
                                            // SQLite gets named parameters numbered from zero.
                                            // With the ten dummyTable columns they are @p0 to @p9,
                                            // each bound by name to the value of the same column.
                                            int paramIndex = 0;
                                            foreach (DataColumn column in dummyTable.Columns)
                                            {
                                                string value = drow[column.ColumnName].ToString();
                                                if (value == "")
                                                {
                                                    value = null;
                                                }

                                                string paramName = "@p" + paramIndex++;
                                                sbinsert.Append(string.Format("{0}, ", paramName));
                                                insertcommand.Parameters.AddWithValue(paramName, (object)value ?? DBNull.Value);
                                            }

                                            sbinsert.Remove(sbinsert.Length - 2, 1);
                                            string insertcommandtext = sbinsert.Append(")").ToString();

                                            if (insertcommandtext.ToLower().Contains("[["))
                                            {
                                                insertcommandtext = insertcommandtext.Replace("[[", "[");
                                            }
                                            if (insertcommandtext.ToLower().Contains("]]"))
                                            {
                                                insertcommandtext = insertcommandtext.Replace("]]", "]");
                                            }
                                            insertcommand.CommandText = insertcommandtext;
                                            insertcommand.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "PerformSelectedOperation_Update", ex.Message);
                                        }
                                    }

                                    recordsTable = getRecordsFromSqlite(tableName, cnn, "");
                                }

                                // The collection time is the start time of this run, set after the
                                // cache write; the label is changed through Invoke when the call
                                // runs off the UI thread.
                                dateCollectionTime = dt;

                                if (this.InvokeRequired)
                                {
                                    this.Invoke((System.Delegate)new MethodInvoker(delegate ()
                                    {
                                        lblDataCollectionTime.Text = dateCollectionTime.ToString();
                                    }));
                                }
                                else
                                {
                                    lblDataCollectionTime.Text = dateCollectionTime.ToString();
                                }
                            }
                            else
                            {
                                // When nothing was collected, the label still shows this run's
                                // time, even though the table stays empty.
                                dateCollectionTime = dt;
                                if (this.InvokeRequired)
                                {
                                    this.Invoke((System.Delegate)new MethodInvoker(delegate ()
                                    {
                                        lblDataCollectionTime.Text = dateCollectionTime.ToString();
                                    }));
                                }
                                else
                                {
                                    lblDataCollectionTime.Text = dateCollectionTime.ToString();
                                }
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
                        }
                    }
                    finally
                    {
                        try
                        {
                            // The runspace is local to this call, so it is always closed and
                            // disposed here. Any exception during cleanup, including one from a
                            // command that was never created, is only logged.
                            if (rsrunspace != null)
                            {
                                rsrunspace.Close();
                                rsrunspace.Dispose();
                                rsrunspace = null;
                            }

                            powershelliku.Dispose();
                            powershelliku = null;
                            cred = null;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
                        }
                    }
                }
                // The list is cleared before rebuilding, marshalled to the UI thread when the
                // call runs off it (the background-worker path).
                if (this.InvokeRequired)
                {
                    this.Invoke((System.Delegate)new MethodInvoker(delegate ()
                    {
                        RecipientsListview.Items.Clear();
                    }));
                }
                else
                {
                    RecipientsListview.Items.Clear();
                }
                // The list is rebuilt from recordsTable, which is either the existing cache read
                // by EnumerateRecipients or the table re-read after insertion.
                foreach (DataRow dr in recordsTable.Rows)
                {
                    try
                    {
                        // Of the tenant's users (Reports 5) only rows whose seventh column
                        // (index 6) equals "MEMBER", compared case-insensitively, become list
                        // items; the other sources carry no user type, and each of their rows is
                        // listed. Rows are read by position, so the order of columns in the cache
                        // table must match the order used when building dummyTable (Recipient Type
                        // is index 6).
                        if (Reports != 5 || dr[6].ToString().ToUpper() == "MEMBER")
                        {
                            // The item is named by display name (column 0), and its sub-items are,
                            // in order, e-mail, distinguished name, alias and identity. This puts
                            // the e-mail at SubItems[1], where CheckRecipients looks for it.
                            lstitem = new ListViewItem(dr[0].ToString());
                            lstitem.Name = dr[0].ToString();
                            lstitem.SubItems.Add(dr[1].ToString());
                            lstitem.SubItems.Add(dr[2].ToString());
                            lstitem.SubItems.Add(dr[3].ToString());
                            lstitem.SubItems.Add(dr[4].ToString());
                            // lstitem is a shared field, but Invoke blocks until the delegate has
                            // run on the UI thread, so the item is added before the next row
                            // replaces the field.
                            if (this.InvokeRequired)
                            {
                                this.Invoke((System.Delegate)new MethodInvoker(delegate ()
                                {
                                    RecipientsListview.Items.Add(lstitem);
                                }));
                            }
                            else
                            {
                                RecipientsListview.Items.Add(lstitem);
                            }
                        }
                        else if (this.InvokeRequired)
                        {
                            this.Invoke((System.Delegate)new MethodInvoker(delegate ()
                            {
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "GenerateData()", ex.Message);
                    }
                }

                if (this.InvokeRequired)
                {
                    this.Invoke((System.Delegate)new MethodInvoker(delegate ()
                    {
                    }));
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "generatedata()", ex.Message);
            }
        }
        /// <summary>
        /// Hides all five schedule panels, then shows, docks and brings forward the one whose
        /// caption matches the selected text. AtLogon and AtSystemStartup have no panel here, so
        /// all panels stay hidden for them. The start-time picker is then switched by SelectedIndex
        /// cast to ScheduleTypes, so the order of the dropdown items must match the enum values.
        /// </summary>
        private void drpScheduleType_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            grpScheduleInfoDaily.Visible = false;
            grpScheduleInfoWeekly.Visible = false;
            grpScheduleInfoMonthly.Visible = false;
            grpScheduleInfoOnce.Visible = false;
            grpScheduleInfoIdle.Visible = false;
            switch (drpScheduleType.Text)
            {
                case "Daily":
                    grpScheduleInfoDaily.Visible = true;
                    grpScheduleInfoDaily.Dock = DockStyle.Fill;
                    grpScheduleInfoDaily.BringToFront();
                    break;
                case "Weekly":
                    grpScheduleInfoWeekly.Visible = true;
                    grpScheduleInfoWeekly.Dock = DockStyle.Fill;
                    grpScheduleInfoWeekly.BringToFront();
                    break;
                case "Monthly":
                    grpScheduleInfoMonthly.Visible = true;
                    grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                    grpScheduleInfoMonthly.BringToFront();
                    break;
                case "Once":
                    grpScheduleInfoOnce.Visible = true;
                    grpScheduleInfoOnce.Dock = DockStyle.Fill;
                    grpScheduleInfoOnce.BringToFront();
                    break;
                case "When idle":
                    grpScheduleInfoIdle.Visible = true;
                    grpScheduleInfoIdle.Dock = DockStyle.Fill;
                    grpScheduleInfoIdle.BringToFront();
                    break;
            }

            switch (drpScheduleType.SelectedIndex)
            {
                case (int)ScheduleTypes.Daily:
                case (int)ScheduleTypes.Weekly:
                case (int)ScheduleTypes.Monthly:
                case (int)ScheduleTypes.Once:
                    dtpStartTime.Enabled = true;
                    break;
                case (int)ScheduleTypes.AtLogon:
                case (int)ScheduleTypes.AtSystemStartup:
                case (int)ScheduleTypes.AtIdle:
                    dtpStartTime.Enabled = false;
                    break;
            }
            // Repaints the form so the panel swap shows at once.
            Refresh();
        }

        private void chkEmail_CheckedChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Lets through digits and backspace (character code 8) only, and stops a fourth digit once
        /// the box already holds three characters. For example, with "120" typed, a "5" is
        /// rejected, but backspace still works. Char.IsNumber also accepts non-ASCII numeric
        /// characters.
        /// </summary>
        private void UDMin_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (Char.IsNumber(e.KeyChar) == false & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else if (Strings.Len(UDMin.Text) == 3 & Char.IsNumber(e.KeyChar) == true)
            {
                e.Handled = true;
            }
        }

        private void UDWeek_KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            //Allow only numeric in week text
            if (Char.IsNumber(e.KeyChar) == false & Strings.Asc(e.KeyChar) != 8)
            {
                // Any key other than a digit or backspace (code 8) is swallowed.
                e.Handled = true;
            }
            else if (Strings.Len(UDWeek.Text) == 4 & Char.IsNumber(e.KeyChar) == true)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The months dialog starts from the current _selectedMonths. The chosen months are copied
        /// back only when it closes with OK, so Cancel keeps the previous choice. ShowDialog does
        /// not dispose the form, which is why it is disposed by the using block after its result
        /// has been read.
        /// </summary>
        private void cmdMonths_Click(object sender, System.EventArgs e)
        {
            SelectMonths selectMonthsObj = new SelectMonths(_selectedMonths);
            selectMonthsObj.StartPosition = FormStartPosition.CenterScreen;
            selectMonthsObj.ShowDialog();
            try
            {
                using (selectMonthsObj)
                {
                    if (selectMonthsObj.DialogResult == DialogResult.OK)
                    {
                        _selectedMonths = selectMonthsObj._selectedMonths;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ManagerScheduler", "cmdMonths_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Day-of-month input and its label are usable only while the "day" option is checked; they
        /// are disabled as soon as it is cleared.
        /// </summary>
        private void OptDay_CheckedChanged(object sender, System.EventArgs e)
        {
            UDMonthDay.Enabled = OptDay.Checked;
            label35.Enabled = OptDay.Checked;
        }

        /// <summary>
        /// The week and weekday choices and their label follow the "The" option in the same way, so
        /// only the selected monthly mode can be edited.
        /// </summary>
        private void OptThe_CheckedChanged(object sender, System.EventArgs e)
        {
            cboWeek.Enabled = OptThe.Checked;
            cboday.Enabled = OptThe.Checked;
            label34.Enabled = OptThe.Checked;
        }

        private void UDMonthDay_KeyPress(object sender, KeyPressEventArgs e)
        {
            //Allow only numeric .
            if (Char.IsNumber(e.KeyChar) == false & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else if (Strings.Len(UDMonthDay.Text) == 2 & Char.IsNumber(e.KeyChar) == true)
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
