/*
 * Builds several mailbox and usage chart reports inside a WPF user control, and gathers mailbox
 * status data into a database table. The constructor maps a numeric selector to a report key and
 * title. It then connects the status dialog's start and cancel events to this control and starts
 * the process with a per-report code. CollectMailStatus reads the database settings and takes the
 * next session id from the status table. It then opens a remote Exchange Online PowerShell
 * runspace, lists every mailbox, and inserts one statistics row per mailbox, all tagged with that
 * session id and one shared refresh time. Afterwards it calls LoadReport(false) if rows were
 * inserted, or NodataPanel if no mailboxes came back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Net.Mail;
using System.Resources;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Principal;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Exchange.WebServices.Data;
using SPOnlineReporter;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media.Effects;
using MailSuite.Support;
using Microsoft.Win32;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportThree.xaml
    /// </summary>
    public partial class ChartingReportThree : UserControl
    {
        /// <summary>
        /// Read by the mailbox loop in CollectMailStatus to skip the remaining mailboxes. That
        /// method reads it but never sets it.
        /// </summary>
        bool cancelRequested;
        public Runspace Msolrunspace;
        public string chrtValue;
        bool errorShown = false;
        ExchangeService exchangeService;

        #region variables
        /// <summary>
        /// Counts rows inserted by CollectMailStatus. It is a field and is not reset there, so on
        /// the same instance it keeps counting across calls. Any non-zero value makes the method
        /// call LoadReport and hide the loading panel.
        /// </summary>
        int insertedCount = 0;
        /// <summary>
        /// Set only by the constructor, from the numeric selector. It stays empty when the selector
        /// matches no branch.
        /// </summary>
        string reportKey = string.Empty;

        string reportTitle = string.Empty;
        /// <summary>
        /// Passed as the source argument to every ErrorLog write in this class.
        /// </summary>
        string logSource = "ChartingReportThree";
        string reportNote = string.Empty;
        List<string> excludedColumns = new List<string>();
        /// <summary>
        /// Replaced with a fresh updater in each constructor branch before its events are wired, so
        /// handlers are never attached to this initial instance.
        /// </summary>
        ProcessStatusUpdater statusUpdate = new ProcessStatusUpdater(true);
        public string txtDateTime;
        public string tabSentValue;
        public int txtComboSelectedValue;
        DataTable displayTable;
        DataTable resultTable = new DataTable();
        bool isDataLoaded;
        /// <summary>
        /// Holds the most recently constructed instance, assigned right after InitializeComponent.
        /// </summary>
        public static ChartingReportThree chartThree;
        #endregion

        /// <summary>
        /// Only the values 1, 2, 6, 22 and 24 are handled. Any other value leaves reportKey and
        /// reportTitle empty and starts no process. Each branch follows the same order: set the key
        /// and title, create the updater, subscribe OnProcessStart and OnProcessCancel, then call
        /// StartProcess. Subscribing before StartProcess lets the handlers see events raised when
        /// the process starts. For example, x == 22 gives "SenderAttach" with code "E2". Any
        /// exception, including one from InitializeComponent, is only logged, so the control can be
        /// left half set up.
        /// </summary>
        public ChartingReportThree(int x)
        {
            try
            {
                InitializeComponent();
                chartThree = this;

                if (x == 6)
                {
                    this.reportKey = "Active";
                    this.reportTitle = "Active and Inactive Mailboxes";
                    this.statusUpdate = new ProcessStatusUpdater(true);
                    this.statusUpdate.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(OnProcessStart);
                    this.statusUpdate.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(OnProcessCancel);
                    this.statusUpdate.StartProcess(null, "E1", null);
                }
                else if (x == 22)
                {
                    this.reportKey = "SenderAttach";
                    this.reportTitle = "Top Senders by Attachment Size";
                    this.statusUpdate = new ProcessStatusUpdater(true);
                    this.statusUpdate.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(OnProcessStart);
                    this.statusUpdate.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(OnProcessCancel);
                    this.statusUpdate.StartProcess(null, "E2", null);
                }
                else if (x == 24)
                {
                    this.reportKey = "ReceiverAttach";
                    this.reportTitle = "Top Receivers by Attachment Size";
                    this.statusUpdate = new ProcessStatusUpdater(true);
                    this.statusUpdate.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(OnProcessStart);
                    this.statusUpdate.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(OnProcessCancel);
                    this.statusUpdate.StartProcess(null, "E3", null);
                }
                else if (x == 1)
                {
                    this.reportKey = "TopDistribution";
                    this.reportTitle = "Top Distribution Groups by Member Count";
                    this.statusUpdate = new ProcessStatusUpdater(true);
                    this.statusUpdate.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(OnProcessStart);
                    this.statusUpdate.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(OnProcessCancel);
                    this.statusUpdate.StartProcess(null, "E7", null);
                }
                else if (x == 2)
                {
                    this.reportKey = "TopOneDriveUsers";
                    this.reportTitle = "Top OneDrive Users";
                    this.statusUpdate = new ProcessStatusUpdater(true);
                    this.statusUpdate.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(OnProcessStart);
                    this.statusUpdate.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(OnProcessCancel);
                    this.statusUpdate.StartProcess(null, "E9", null);

                }


            }
            catch (Exception ex)
            {
                // Logs and swallows the exception, so construction still returns an instance.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ChartingReportThree", ex.Message);
            }
        }

        #region EnumerateMailStatus
        /// <summary>
        /// Collects per-mailbox statistics into GetMailStatus_tbl. officeCred and spass are the
        /// user name and plain-text password for the remote session. bDataCollect controls only
        /// whether the loading panel is shown and hidden. If the session-id query fails, the method
        /// returns early after hiding the panel. Failures in the PowerShell part are logged instead
        /// of rethrown.
        /// </summary>
        private void CollectMailStatus(string officeCred, string spass, bool bDataCollect)
        {
            #region Variable
            int searchId = 0;
            object maxid = "";
            // Taken once before the loop, so every row of this run carries the same refresh
            // timestamp. It is formatted with the invariant culture before conversion so that the
            // month and day order does not depend on the machine locale.
            object refreshedOn = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            string table = "GetMailStatus_tbl";
            #endregion
            if (bDataCollect)
            {
                ShowLoadingPanel();
            }
            try
            {
                // The status text is posted to the UI thread with BeginInvoke without waiting, so
                // collection continues straight away.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    statusUpdate.OnProcessStatusUpdate("Collecting report data...");
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailStatus - Collecting Data ", ex.Message);
            }

            #region connect  Database
            DatabaseSettings database = new DatabaseSettings();
            string fold = getLogFOlder();
            string strfilePath = string.Format(@"{0}\{1}\{2}.XML", fold, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string strServerName = string.Empty;
            string strDatabaseName = string.Empty;
            string strUserName = string.Empty;
            short strAuthenticationMode = 0;
            short strProviderType = 0;
            // Fills the ref variables from the settings XML and returns the open connection as a
            // plain object. Its concrete type must match strProviderType: 0 is OleDb, 1 is
            // SqlClient, 2 is SQLite. Each later cast relies on that pairing. Any other provider
            // value runs no query and leaves maxid as an empty string.
            Object obj1 = database.GetSqlServerSettingsFromXML(strfilePath, ref strAuthenticationMode, ref strServerName, ref strDatabaseName, ref strUserName, ref strProviderType, Valuestore.TenantName);

            try
            {
            if (strProviderType == 0)
            {
                OleDbConnection conn = (OleDbConnection)obj1;
                SqlConnection conn1 = new SqlConnection();
                {

                    // Reads the highest session index already stored. Every row inserted in this
                    // run then uses that value plus one, which groups one collection run under a
                    // single id.
                    OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + table + "", conn);
                    try
                    {
                        maxid = cmd.ExecuteScalar();
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                };
            }
            else if (strProviderType == 1)
            {
                SqlConnection conn = (SqlConnection)obj1;
                OleDbConnection conn1 = new OleDbConnection();
                {

                    SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + table + "", conn);
                    try
                    {
                        maxid = cmd.ExecuteScalar();
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                };
            }
            else if (strProviderType == 2)
            {
                SQLiteConnection conn = (SQLiteConnection)obj1;
                OleDbConnection conn1 = new OleDbConnection();
                {

                    SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + table + "", conn);
                    try
                    {
                        maxid = cmd.ExecuteScalar();
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                };
            }
            }
            catch (Exception ex)
            {
                // On failure here no session id is known, so the method hides the panel and
                // returns before any PowerShell work.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailStatus - SessionId", ex.Message);
                if (bDataCollect)
                {
                    HideLoadingPanel();
                }
                return;
            }


            // Check if no maximum id, get 0 as maximum id then searchId will be 1  
            if (maxid.ToString() != "" && maxid != null)
            {
                // For example, a stored maximum of 7 gives searchId 8. An empty result from an
                // empty table goes to the else branch and starts at 1.
                searchId = int.Parse(maxid.ToString());
                searchId = searchId + 1;
            }
            else
            {
                searchId = 1;
            }
            #endregion
            try
            {
                // PSCredential needs the password as a SecureString, so it is copied in character
                // by character.
                SecureString secureStringPassword = new SecureString();
                foreach (char c in spass)
                {
                    secureStringPassword.AppendChar(c);
                }
                PSCredential credentials = new PSCredential(officeCred, secureStringPassword);
                WSManConnectionInfo cliConnection = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                    credentials);

                // The runspace uses Basic authentication. The proxy follows the Internet Explorer
                // settings only when IsProxyConfigured reports one. Revocation, CA and name checks
                // on the certificate all stay enabled.
                cliConnection.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (IsProxyConfigured())
                {
                    cliConnection.ProxyAccessType = ProxyAccessType.IEConfig;
                }
                cliConnection.SkipRevocationCheck = false;
                cliConnection.SkipCACheck = false;
                cliConnection.SkipCNCheck = false;
                cliConnection.MaximumConnectionRedirectionCount = 4;
                // Both the open and the operation timeouts are 50 seconds (the values are in
                // milliseconds).
                cliConnection.OpenTimeout = 50000;
                cliConnection.OperationTimeout = 50000;
                Runspace runspace = RunspaceFactory.CreateRunspace(cliConnection);
                System.Management.Automation.PowerShell shell1 = null;
                try
                {

                    runspace.Open();
                    shell1 = PowerShell.Create();
                    PSCommand psCommand = new PSCommand();
                    psCommand.AddCommand("Get-Mailbox");
                    // "Unlimited" makes Get-Mailbox return all mailboxes rather than the cmdlet's
                    // default page size.
                    psCommand.AddParameter("ResultSize", "Unlimited");
                    shell1.Commands = psCommand;
                    shell1.Runspace = runspace;
                    Collection<PSObject> PSOutput = shell1.Invoke();
                    if (PSOutput.Count > 0)
                    {
                        List<object> Identity = new List<object>();
                        // Only each mailbox's Identity is kept. It is the key for the per-mailbox
                        // statistics call below.
                        foreach (PSObject outputItem in PSOutput)
                        {
                            Identity.Add(outputItem.Properties["Identity"].Value);
                        }

                        foreach (var item in Identity)
                        {
                            try
                            {
                                #region checkcancle
                                // When the dialog reports a cancel request, CancelProcess is
                                // called here. The loop still visits every remaining identity, but
                                // it skips the work while cancelRequested is true.
                                if (statusUpdate.IsCancelRequested)
                                {
                                    statusUpdate.CancelProcess();
                                }
                                #endregion
                                if (!cancelRequested)
                                {
                                    if (item != null)
                                    {
                                        // The same PowerShell object and runspace are reused for
                                        // every mailbox, and Commands is replaced each time.
                                        psCommand = new PSCommand();
                                        psCommand.AddCommand("Get-MailboxStatistics");
                                        psCommand.AddParameter("Identity", item.ToString());
                                        shell1.Commands = psCommand;
                                        shell1.Runspace = runspace;
                                        Collection<PSObject> Output = shell1.Invoke();
                                        if (Output.Count > 0)
                                        {
                                            // OutValue positions 0 to 8 are fixed by the order of
                                            // the Add calls, as marked. Everything below indexes
                                            // into them, so the order must not change. If the
                                            // output had several objects their values would be
                                            // appended after index 8, but only indexes 0 to 8 are
                                            // read.
                                            List<object> OutValue = new List<object>();

                                            foreach (PSObject outputItem in Output)
                                            {
                                                OutValue.Add(ConvertValueToDbType(outputItem.Properties["DisplayName"].Value, "System.String"));//0
                                                OutValue.Add(outputItem.Properties["LastLogOnTime"].Value);//1
                                                OutValue.Add(outputItem.Properties["LastLogOffTime"].Value);//2
                                                OutValue.Add(outputItem.Properties["LastLoggedOnUserAccount"].Value);//3
                                                OutValue.Add(outputItem.Properties["DeletedItemCount"].Value);//4
                                                OutValue.Add(outputItem.Properties["ItemCount"].Value);//5
                                                OutValue.Add(ConvertValueToDbType(outputItem.Properties["MailboxType"].Value, "System.String"));//6
                                                OutValue.Add(outputItem.Properties["TotalDeletedItemSize"].Value);//7
                                                OutValue.Add(outputItem.Properties["TotalItemSize"].Value);//8
                                            }


                                            // MailBoxName holds OutValue[1] (LastLogOnTime) and
                                            // LastLogonTime holds OutValue[2] (LastLogOffTime),
                                            // each re-formatted as an invariant date string.
                                            // Convert.ToDateTime on null returns
                                            // DateTime.MinValue, so this does not throw for a
                                            // mailbox with no logon. The null checks below then
                                            // decide whether these values are used.
                                            object MailBoxName = ConvertValueToDbType(Convert.ToDateTime(OutValue[1], CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                            object LastLogonTime = ConvertValueToDbType(Convert.ToDateTime(OutValue[2], CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");



                                            // The size text has the form "1.5 MB (1,572,864
                                            // bytes)". Removing "bytes)" and splitting on '('
                                            // leaves "1,572,864 " at index 1. Stripping the commas
                                            // gives 1572864, which divided by 1024 twice gives 1.5
                                            // MB, rounded to four decimals. Text without '(' would
                                            // make index 1 throw, which is caught per mailbox.
                                            string[] valuestore = OutValue[7].ToString().Replace("bytes)", "").Split('(');
                                            OutValue[7] = valuestore[1].Replace(",", "");
                                            double l1 = (Math.Round(double.Parse(OutValue[7].ToString()) / 1024 / 1024, 4));
                                            valuestore = OutValue[8].ToString().Replace("bytes)", "").Split('(');
                                            OutValue[8] = valuestore[1].Replace(",", "");
                                            double l2 = (Math.Round(double.Parse(OutValue[8].ToString()) / 1024 / 1024, 4));


                                            // OleDb takes only positional "?" markers, while
                                            // SqlClient and SQLite use named ones. OleDb binds by
                                            // position, so the AddWithValue calls below must stay
                                            // in the order name, type, user to match the order of
                                            // the markers in the query.
                                            string nameParam = strProviderType == 0 ? "?" : "@MailboxName";
                                            string typeParam = strProviderType == 0 ? "?" : "@MailboxType";
                                            string userParam = strProviderType == 0 ? "?" : "@LastUser";
                                            string TextQuery;
                                            {
                                                // Four query shapes cover every combination of
                                                // present and missing logon and logoff times. A
                                                // missing one is written as SqlDateTime.Null, whose
                                                // text is Null, unquoted in place of a quoted date,
                                                // so the column receives SQL NULL. The eleven values
                                                // go in this order: name, session id, refresh time,
                                                // logon, logoff, deleted item count, item count,
                                                // mailbox type, deleted size in MB, total size in
                                                // MB, last user.
                                                if (OutValue[2] != null)
                                                {
                                                    if (OutValue[1] != null)
                                                    {
                                                        TextQuery = "Insert into " + table + " Values(" + nameParam + "," + searchId + ",'"
                                                                            + refreshedOn + "','" + MailBoxName + "','" + LastLogonTime + "'," + OutValue[4] + "," + OutValue[5] + ","
                                                                            + typeParam + "," + l1.ToString(CultureInfo.InvariantCulture) + "," + l2.ToString(CultureInfo.InvariantCulture) + "," + userParam + ")";
                                                    }
                                                    else
                                                    {
                                                        TextQuery = "Insert into " + table + " Values(" + nameParam + "," + searchId + ",'"
                                                            + refreshedOn + "'," + System.Data.SqlTypes.SqlDateTime.Null + ",'" + LastLogonTime + "'," + OutValue[4] + "," + OutValue[5] + ","
                                                            + typeParam + "," + l1.ToString(CultureInfo.InvariantCulture) + "," + l2.ToString(CultureInfo.InvariantCulture) + "," + userParam + ")";
                                                    }
                                                }
                                                else if (OutValue[1] != null)
                                                {
                                                    TextQuery = "Insert into " + table + " Values(" + nameParam + "," + searchId + ",'"
                                                                        + refreshedOn + "','" + MailBoxName + "'," + System.Data.SqlTypes.SqlDateTime.Null + "," + OutValue[4] + "," + OutValue[5] + ","
                                                                        + typeParam + "," + l1.ToString(CultureInfo.InvariantCulture) + "," + l2.ToString(CultureInfo.InvariantCulture) + "," + userParam + ")";
                                                }
                                                else
                                                {
                                                    TextQuery = "Insert into " + table + " Values(" + nameParam + "," + searchId + ",'"
                                                            + refreshedOn + "'," + System.Data.SqlTypes.SqlDateTime.Null + "," + System.Data.SqlTypes.SqlDateTime.Null + "," + OutValue[4] + "," + OutValue[5] + ","
                                                            + typeParam + "," + l1.ToString(CultureInfo.InvariantCulture) + "," + l2.ToString(CultureInfo.InvariantCulture) + "," + userParam + ")";
                                                }

                                                // Skips the mailbox whose display name is "Discovery
                                                // Search Mailbox". No row is written and
                                                // insertedCount is not raised for it.
                                                if (!OutValue[0].Equals("Discovery Search Mailbox"))
                                                {
                                                    if (strProviderType == 0)
                                                    {
                                                        OleDbConnection conn = (OleDbConnection)obj1;
                                                        {
                                                            OleDbCommand cmd = new OleDbCommand(TextQuery, conn);
                                                            try
                                                            {
                                                                // The mailbox name is stored with a single trailing
                                                                // space appended.
                                                                cmd.Parameters.AddWithValue("@MailboxName", OutValue[0] + " ");
                                                                cmd.Parameters.AddWithValue("@MailboxType", Convert.ToString(OutValue[6]));
                                                                cmd.Parameters.AddWithValue("@LastUser", Convert.ToString(OutValue[3]));
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                            finally
                                                            {
                                                                if (cmd != null)
                                                                    cmd.Dispose();
                                                            }
                                                        };
                                                    }
                                                    else if (strProviderType == 1)
                                                    {
                                                        SqlConnection conn = (SqlConnection)obj1;
                                                        {
                                                            SqlCommand cmd = new SqlCommand(TextQuery, conn);
                                                            try
                                                            {
                                                                cmd.Parameters.AddWithValue("@MailboxName", OutValue[0] + " ");
                                                                cmd.Parameters.AddWithValue("@MailboxType", Convert.ToString(OutValue[6]));
                                                                cmd.Parameters.AddWithValue("@LastUser", Convert.ToString(OutValue[3]));
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                            finally
                                                            {
                                                                if (cmd != null)
                                                                    cmd.Dispose();
                                                            }
                                                        }
                                                        ;
                                                    }
                                                    else if (strProviderType == 2)
                                                    {
                                                        SQLiteConnection conn = (SQLiteConnection)obj1;
                                                        {
                                                            SQLiteCommand cmd = new SQLiteCommand(TextQuery, conn);
                                                            try
                                                            {
                                                                cmd.Parameters.AddWithValue("@MailboxName", OutValue[0] + " ");
                                                                cmd.Parameters.AddWithValue("@MailboxType", Convert.ToString(OutValue[6]));
                                                                cmd.Parameters.AddWithValue("@LastUser", Convert.ToString(OutValue[3]));
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                            finally
                                                            {
                                                                if (cmd != null)
                                                                    cmd.Dispose();
                                                            }
                                                        }
                                                        ;
                                                    }
                                                    // Incremented after the provider branch for each
                                                    // non-discovery mailbox. Any insert error is thrown
                                                    // before this line and lands in the per-mailbox
                                                    // catch below.
                                                    insertedCount++;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one mailbox is logged and the loop moves on to the
                                // next, so one bad mailbox does not stop the run.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailStatus - Foreach ", ex.Message);
                            }
                        }

                        #region insert condition
                        // LoadReport is called with false only when at least one row has been
                        // counted in insertedCount.
                        if (insertedCount != 0)
                        {
                            LoadReport(false);
                        }
                        #endregion
                    }
                    else
                    {
                        // Reached when Get-Mailbox returns no objects at all, not when every
                        // statistics call fails.
                        NodataPanel();
                    }
                }
                catch (PSRemotingTransportException psRemotingTransportException)
                {
                    // Transport failures, such as a runspace that cannot connect, also trigger
                    // ShowConnectionError. Other exceptions are only logged.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailStatus - PSRemotingTransportException ", psRemotingTransportException.Message);
                    ShowConnectionError();
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailStatus - RunspaceOpen ", ex.Message);
                }
                finally
                {
                    try
                    {
                        // Runs on every path out of the try. If an earlier disposal call throws,
                        // the exception is logged here and the remaining cleanup steps are
                        // skipped.
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                        shell1.Dispose();
                        shell1 = null;
                        credentials = null;

                    }

                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailStatus - RunspaceClose ", ex.Message);
                    }
                }
            }


            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailStatus - PsCredentials ", ex.Message);
            }
            // The loading panel is hidden only when collection was requested and at least one row
            // has been counted in insertedCount. Otherwise it is left as it is.
            if (bDataCollect && insertedCount != 0)
            {
                HideLoadingPanel();
            }
        }
        #endregion
    }
}
