/*
 * Builds a per-mailbox report of inbox attachment sizes for an Office 365 tenant and saves it as a
 * new numbered session in a report table. It reads the highest existing session number from the
 * configured database, opens a remote PowerShell session to list every mailbox, and then uses
 * Exchange Web Services impersonation to page through each inbox's items that have attachments.
 * Item sizes are summed per display name, converted to megabytes and inserted with one shared
 * session number and timestamp. The chart is then refreshed, and the loading and status panels
 * bracket the whole run.
 */
namespace IxneVio
{
    using MailSuite.Support;
    using Microsoft.Exchange.WebServices.Data;
    using SPOnlineReporter;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Data.SQLite;
    using System.Globalization;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Remoting;
    using System.Management.Automation.Runspaces;
    using System.Net;
    using System.Net.Security;
    using System.Security;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Pelvera.Office.Application.Logging;

    public partial class ChartingReportThree : UserControl
    {
        private void EnumerateReceiverAttachments(string userName, string password, bool showProgress)
        {
            // The loading panel is shown only when the caller asks for progress, and the later
            // hide calls check the same flag.
            if (showProgress)
            {
                this.ShowLoadingPanel();
            }
            try
            {
                // BeginInvoke queues the status text on the control's dispatcher without waiting,
                // so a failure here is only logged and collection goes on.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    this.statusUpdate.OnProcessStatusUpdate("Collecting report data...");
                }));
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateReceiverAttachments - Collecting Data ", exception.Message);
            }
            // A MAX over an empty table comes back as DBNull, whose ToString is an empty string,
            // and the check further down then starts numbering at session 1.
            object maxSessionId = "";
            // The timestamp is taken once with the invariant culture in month/day/year 24-hour
            // form, so every row from this run carries the same collection time.
            object collectedTime = this.ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            string tableName = "GetReceiverAttachment_tbl";
            DatabaseSettings databaseSettings = new DatabaseSettings();
            string logFolder = getLogFOlder();
            string settingsPath = $@"{logFolder}\{"Pelvera Office 365 Management Suite Settings"}\{"ServerSettings"}.XML";
            string serverName = string.Empty;
            string databaseName = string.Empty;
            string databaseUser = string.Empty;
            short authenticationMode = 0;
            short databaseType = 0;
            // The settings file fills the ref values and returns an open connection object;
            // databaseType then picks the provider used for every query below: 0 for OleDb, 1 for
            // SQL Server and 2 for SQLite.
            object databaseConnection = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref authenticationMode, ref serverName, ref databaseName, ref databaseUser, ref databaseType, Valuestore.TenantName);
            try
            {
            // Only the three known type codes are handled; with any other code maxSessionId stays
            // empty and numbering starts at 1.
            if (databaseType == 0)
            {
                OleDbConnection connection = (OleDbConnection)databaseConnection;
                new SqlConnection();
                using (OleDbCommand command = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, connection))
                {
                    maxSessionId = command.ExecuteScalar();
                }
            }
            else if (databaseType == 1)
            {
                SqlConnection sqlConnection = (SqlConnection)databaseConnection;
                new OleDbConnection();
                using (SqlCommand command2 = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlConnection))
                {
                    maxSessionId = command2.ExecuteScalar();
                }
            }
            else if (databaseType == 2)
            {
                SQLiteConnection sqliteConnection = (SQLiteConnection)databaseConnection;
                new OleDbConnection();
                using (SQLiteCommand command3 = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sqliteConnection))
                {
                    maxSessionId = command3.ExecuteScalar();
                }
            }
            }
            catch (Exception exception7)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateReceiverAttachments - SessionId", exception7.Message);
                if (showProgress)
                {
                    this.HideLoadingPanel();
                }
                return;
            }
            int sessionId = 0;
            // The new session is one past the stored maximum, so a table whose highest value is 7
            // yields session 8 for this run.
            if (!string.IsNullOrEmpty(maxSessionId.ToString()))
            {
                int lastSessionId = int.Parse(maxSessionId.ToString());
                sessionId = lastSessionId;
                sessionId++;
            }
            else
            {
                sessionId = 1;
            }
            try
            {
                // PSCredential needs a SecureString, so the plain password is copied into one
                // character by character.
                SecureString securePassword = new SecureString();
                foreach (char c in password)
                {
                    securePassword.AppendChar(c);
                }
                PSCredential credential = new PSCredential(userName, securePassword);
                // The remote runspace targets the Exchange Online PowerShell endpoint with Basic
                // authentication and the credential built above.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = AuthenticationMechanism.Basic
                };
                if (this.IsProxyConfigured())
                {
                    connectionInfo.ProxyAccessType = ProxyAccessType.IEConfig;
                }
                connectionInfo.SkipRevocationCheck = true;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                // 0xc350 is 50,000 milliseconds for both opening the connection and each
                // operation.
                connectionInfo.OpenTimeout = 0xc350;
                connectionInfo.OperationTimeout = 0xc350;
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell shell = null;
                try
                {
                    runspace.Open();
                    shell = PowerShell.Create();
                    PSCommand command5 = new PSCommand();
                    // ResultSize Unlimited makes Get-Mailbox return every mailbox rather than its
                    // default page; Invoke runs synchronously and returns them all at once.
                    command5.AddCommand("Get-Mailbox");
                    command5.AddParameter("ResultSize", "Unlimited");
                    shell.Commands = command5;
                    shell.Runspace = runspace;
                    Collection<PSObject> source = shell.Invoke();
                    if (source.Count > 0)
                    {
                        this.exchangeService = new ExchangeService();
                        // ServicePointManager's callback is process-wide, so it applies to every
                        // later HTTPS request made through that stack, not just these EWS calls.
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                        // EWS reuses the same user name and password as the PowerShell session,
                        // and the single service object is shared by all mailboxes in the loop.
                        this.exchangeService.Credentials = new WebCredentials(userName, password);
                        this.exchangeService.WebProxy = ConfigureDefaultProxy();
                        this.exchangeService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                        List<Tuple<string, double>> attachmentSizes = new List<Tuple<string, double>>();
                        foreach (PSObject mailbox in source)
                        {
                            try
                            {
                                // A cancel flagged on statusUpdate is passed on here; the loop keeps
                                // iterating but skips any mailbox once cancelRequested is set.
                                if (this.statusUpdate.IsCancelRequested)
                                {
                                    this.statusUpdate.CancelProcess();
                                }
                                if (!this.cancelRequested)
                                {
                                    string smtpAddress = (string)this.ConvertValueToDbType(mailbox.Properties["PrimarySmtpAddress"].Value, "System.String");
                                    // The display name, with two trailing spaces appended, is the
                                    // key that sizes are grouped and stored under, so two
                                    // mailboxes with the same display name are merged into one
                                    // total.
                                    string displayName = ((string)this.ConvertValueToDbType(mailbox.Properties["DisplayName"].Value, "System.String")) + "  ";
                                    // Setting the impersonated user on each pass switches the
                                    // shared service to the current mailbox before its inbox is
                                    // bound.
                                    this.exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                                    Folder folder = Folder.Bind(this.exchangeService, WellKnownFolderName.Inbox);
                                    // grp is the paging offset and idx the page size of 1000. An
                                    // inbox with 2,350 matching items takes three calls at offsets
                                    // 0, 1000 and 2000, and the last call returns 350 items with
                                    // MoreAvailable false.
                                    int grp = 0;
                                    int idx = 0x3e8;
                                    FindItemsResults<Item> results;
                                    do
                                    {
                                        results = folder.FindItems(new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true), new ItemView(idx, grp));
                                        foreach (Item item in results)
                                        {
                                            // Item.Size is in bytes; each attachment-bearing item
                                            // adds one size tuple to the list shared by all
                                            // mailboxes.
                                            attachmentSizes.Add(new Tuple<string, double>(displayName, Convert.ToDouble(item.Size)));
                                        }
                                        grp += idx;
                                    }
                                    while (results.MoreAvailable);
                                }
                                continue;
                            }
                            catch (Exception exception2)
                            {
                                // A failure in one mailbox is logged and the loop moves to the
                                // next one. Sizes already added for that mailbox stay in the list
                                // and count toward its total.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateReceiverAttachments - Foreach", exception2.Message);
                                continue;
                            }
                        }
                        // Sizes are summed per display name and divided by 1,048,576 to give
                        // megabytes. For example, items of 524,288 and 1,572,864 bytes give 2.0.
                        // GroupBy keys are unique, so ToDictionary cannot hit a duplicate key.
                        List<KeyValuePair<string, double>> totals = (from g in attachmentSizes.GroupBy<Tuple<string, double>, string>(x => x.Item1)
                                                                     select new { g.Key, Sum = g.Sum<Tuple<string, double>>(x => x.Item2) / 1048576.0 }).ToDictionary(g => g.Key, g => g.Sum).ToList<KeyValuePair<string, double>>();
                        // The rows are read below by the column names "SMTP Address" and
                        // "Attachment Size(MB)", so the table produced here must use exactly those
                        // names.
                        DataTable table = this.ConvertToDataTable<KeyValuePair<string, double>>(totals);
                        if (table.Rows.Count > 0)
                        {
                            foreach (DataRow row in (IEnumerable)table.Rows)
                            {
                                // The named-parameter text serves SQL Server and SQLite. OleDb
                                // below uses positional question marks, where only the order of
                                // the four AddWithValue calls matters.
                                string insertQuery = "Insert into " + tableName + " Values(@address, @size, @session, @date)";
                                object address = row["SMTP Address"];
                                // Rounding to two decimals turns 2.3456 MB into 2.35 before
                                // storage.
                                double size = Math.Round(Convert.ToDouble(row["Attachment Size(MB)"]), 2);
                                string collectedDate = Convert.ToString(collectedTime);
                                if (databaseType == 0)
                                {
                                    OleDbConnection oleDbConnection = (OleDbConnection)databaseConnection;
                                    using (OleDbCommand command6 = new OleDbCommand("Insert into " + tableName + " Values(?, ?, ?, ?)", oleDbConnection))
                                    {
                                        command6.Parameters.AddWithValue("@address", address);
                                        command6.Parameters.AddWithValue("@size", size);
                                        // Every row of this run gets the same session number,
                                        // which is what separates one collection from the next in
                                        // the table.
                                        command6.Parameters.AddWithValue("@session", sessionId);
                                        command6.Parameters.AddWithValue("@date", collectedDate);
                                        command6.ExecuteNonQuery();
                                    }
                                }
                                else if (databaseType == 1)
                                {
                                    SqlConnection sqlConnection = (SqlConnection)databaseConnection;
                                    using (SqlCommand command7 = new SqlCommand(insertQuery, sqlConnection))
                                    {
                                        command7.Parameters.AddWithValue("@address", address);
                                        command7.Parameters.AddWithValue("@size", size);
                                        command7.Parameters.AddWithValue("@session", sessionId);
                                        command7.Parameters.AddWithValue("@date", collectedDate);
                                        command7.ExecuteNonQuery();
                                    }
                                }
                                else if (databaseType == 2)
                                {
                                    SQLiteConnection sqliteConnection = (SQLiteConnection)databaseConnection;
                                    using (SQLiteCommand command8 = new SQLiteCommand(insertQuery, sqliteConnection))
                                    {
                                        command8.Parameters.AddWithValue("@address", address);
                                        command8.Parameters.AddWithValue("@size", size);
                                        command8.Parameters.AddWithValue("@session", sessionId);
                                        command8.Parameters.AddWithValue("@date", collectedDate);
                                        command8.ExecuteNonQuery();
                                    }
                                }
                                // insertedCount is a field that this method only increments and
                                // never resets, and the chart refresh and final panel hide both
                                // test it for non-zero.
                                this.insertedCount++;
                            }
                            if (this.insertedCount != 0)
                            {
                                this.FillReceiverAttachmentChart(false);
                            }
                        }
                        else
                        {
                            // An empty grouped table, for example when no inbox had attachment
                            // items, shows the no-data panel instead of a chart.
                            this.NodataPanel();
                        }
                    }
                    else
                    {
                        // Reached when Get-Mailbox returned no mailboxes, before any EWS work is
                        // done.
                        this.NodataPanel();
                    }
                }
                catch (PSRemotingTransportException exception3)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateReceiverAttachments - PSRemotingTransportException", exception3.Message);
                    this.ShowConnectionError();
                }
                catch (Exception exception4)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateReceiverAttachments - RunSpaceOpen", exception4.Message);
                }
                finally
                {
                    // Cleanup runs in its own try so that an error while closing or disposing is
                    // logged rather than thrown out of the finally block.
                    try
                    {
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                        shell.Dispose();
                        shell = null;
                        credential = null;
                    }
                    catch (Exception exception5)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateReceiverAttachments - RunSpaceClose", exception5.Message);
                    }
                }
            }
            catch (Exception exception6)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateReceiverAttachments - PsCredentials", exception6.Message);
            }
            // The loading panel is hidden here only when rows were inserted, so on the no-data,
            // error and early-failure paths that reach this point it is left as it was.
            if (showProgress && (this.insertedCount != 0))
            {
                this.HideLoadingPanel();
            }
        }
    }
}
