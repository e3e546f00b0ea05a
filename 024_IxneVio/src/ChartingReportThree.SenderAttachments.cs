/*
 * Counts, for every mailbox returned by remote PowerShell, the total size of sent mail that has
 * attachments, saves one total per sender to a database table and charts the ten largest.
 * FillSenderAttachmentChart creates the table if it is missing and reads the newest session index.
 * It then charts that session, or calls EnumerateSenderAttachments when there is no session or the
 * session is older than the retention setting. EnumerateSenderAttachments gathers the data over
 * EWS, inserts it under the next session index and calls FillSenderAttachmentChart(false) to draw
 * it. The provider for every query is chosen by sqlsettings from the settings file: 0 for OleDb, 1
 * for SQL Server, 2 for SQLite.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;

using System.Net;
using System.Net.Security;

using System.IO;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;

using Microsoft.Exchange.WebServices.Data;

using System.Diagnostics.PerformanceData;
using System.Security.Principal;

using SPOnlineReporter;

using Pelvera.Office.Application;
using Pelvera.Office.Application.UI;






using Pelvera.Office.Application.Csv;
using Pelvera.Office.Application.Logging;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportThree.xaml
    /// </summary>

    public partial class ChartingReportThree : UserControl
    {
        # region Report Three

        #region Private Events

        /// <summary>
        /// Builds a new data session. It reads the highest stored session index, queries every
        /// mailbox's Sent Items folder for items with attachments, sums their sizes per sender in
        /// megabytes and inserts one row per sender. When any rows were inserted it hands off to
        /// FillSenderAttachmentChart. The refresh flag controls only the loading panel.
        /// </summary>
        private void EnumerateSenderAttachments(String username, String password, bool refresh)
        {
            #region Declarations

            // The session index for this run, one above the highest index already stored, so that
            // every row written by this run can be selected together.
            int qryexecutedidx;
            short dbsettings, sqlsettings;

            string LogFolder;
            LogFolder = getLogFOlder();
            #endregion

            // Without refresh the caller owns the loading panel, so it is neither shown here nor
            // hidden at the end.
            if (refresh)
                ShowLoadingPanel();

            try
            {
                // Queued on the control's dispatcher so that the status text is changed on the UI
                // thread; a failure to queue is only logged and collection continues.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                           new Action(() =>
                           {
                               statusUpdate.OnProcessStatusUpdate("Collecting report data...");
                           }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSenderAttachments - Collecting Data ", ex.Message);
            }
            // Captured once so that every row inserted in this run carries the same Refreshed On
            // value, which FillSenderAttachmentChart later uses to judge the session's age.
            object getSQLIndex = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
            // Kept as an empty string when no provider branch runs, so the check below falls
            // through to session index 1.
            object getindex = "";
            string userEmail, tablename; 

            tablename = "GetSenderAttachment_tbl";

           
            
            DatabaseSettings DBSettings = new DatabaseSettings();


            // Path of the settings XML inside a fixed subfolder of the log folder; for a log
            // folder "C:\Logs" it becomes "C:\Logs\<folder>\ServerSettings.XML".
            string ServerPath = string.Format("{0}\\{1}\\{2}.XML", LogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string sqlservername;
            string sqluserid;
            string sqlpassword;


            dbsettings = 0;

            sqlsettings = 0;

            sqlservername = string.Empty;
            sqluserid = string.Empty;
            sqlpassword = string.Empty;


            // Fills the ref values from the settings file and returns the connection object that
            // each branch below casts according to sqlsettings.
            object val = DBSettings.GetSqlServerSettingsFromXML(ServerPath, ref dbsettings, ref sqlservername, ref sqluserid, ref sqlpassword, ref sqlsettings,MailSuite.Support.Valuestore.TenantName);

            try
            {
            // Each branch issues the same MAX query through its own provider's command type; the
            // unused connection objects created in the branches are never opened.
            if (sqlsettings == 0)
            {
                OleDbConnection accessconn = (OleDbConnection)val;
                SqlConnection sqlconn = new SqlConnection();

                using (OleDbCommand t = new OleDbCommand("select MAX([MSession IndexID]) from " + tablename, accessconn))
                {
                    getindex = t.ExecuteScalar();
                }
            }
            else if (sqlsettings == 1)
            {
                SqlConnection sqlconn = (SqlConnection)val;
                OleDbConnection accessconn = new OleDbConnection();



                using (SqlCommand t = new SqlCommand("select MAX([MSession IndexID]) from " + tablename, sqlconn))
                {
                    getindex = t.ExecuteScalar();
                }

            }
            else if (sqlsettings == 2)
            {
                SQLiteConnection sqliteconn = (SQLiteConnection)val;
                OleDbConnection accessconn = new OleDbConnection();



                using (SQLiteCommand t = new SQLiteCommand("select MAX([MSession IndexID]) from " + tablename, sqliteconn))
                {
                    getindex = t.ExecuteScalar();
                }
            }
            }
            catch (Exception ex)
            {
                // Without a known index the new rows cannot be numbered, so the run stops here and
                // hides the panel it showed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSenderAttachments - SessionId", ex.Message);
                if (refresh)
                {
                    HideLoadingPanel();
                }
                return;
            }

            // On an empty table MAX returns DBNull, whose string form is empty, so the first
            // session gets index 1; a stored maximum of 7 makes this run's index 8.
            if (!string.IsNullOrEmpty(getindex.ToString()))
            {
                int getindeximt = int.Parse(getindex.ToString());
                qryexecutedidx = getindeximt;
                qryexecutedidx = qryexecutedidx + 1;
            }
            else
            {
                qryexecutedidx = 1;
            }

            try
            {

                // PSCredential accepts only a SecureString password, so the plain password is
                // copied into one character by character.
                var securePassword = new SecureString();

                foreach (char c in password)
                {
                    securePassword.AppendChar(c);
                }

                PSCredential psCred = new PSCredential(username, securePassword);

                // Remote PowerShell session to the Exchange Online endpoint; the second argument
                // is the shell URI that selects the Exchange configuration.
                WSManConnectionInfo rsconnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", psCred);

                rsconnectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;

                // With a proxy configured, WinRM is told to take its proxy settings from the
                // Internet Explorer configuration.
                if (IsProxyConfigured())
                {
                    rsconnectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }


                // Both timeouts are in milliseconds, so opening the session and each remote
                // operation may take up to 50 seconds.
                rsconnectionInfo.MaximumConnectionRedirectionCount = 4;
                rsconnectionInfo.OpenTimeout = 50000;
                rsconnectionInfo.OperationTimeout = 50000;
                Runspace rs = RunspaceFactory.CreateRunspace(rsconnectionInfo);

                PowerShell powershell = null;

                try
                {
                    // Opening the runspace authenticates; a transport failure here lands in the
                    // PSRemotingTransportException handler and shows the connection error.
                    rs.Open();

                    powershell = PowerShell.Create();

                    PSCommand psCommand = new PSCommand();

                    // Get-Mailbox with ResultSize Unlimited returns all mailboxes instead of the
                    // default cap, and each result feeds one EWS query below.
                    psCommand.AddCommand("Get-Mailbox");
                    psCommand.AddParameter("ResultSize", "Unlimited");


                    powershell.Commands = psCommand;
                    powershell.Runspace = rs;
                    Collection<PSObject> Results = powershell.Invoke();

                    // An empty mailbox list shows the no-data panel and writes nothing.
                    if (Results.Count > 0)
                    {
                        // One EWS client is shared by every mailbox; only its impersonated user
                        // changes per iteration.
                        exchangeService = new ExchangeService();

                        ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

                        exchangeService.Credentials = new WebCredentials(username, password);

                        exchangeService.WebProxy = ConfigureDefaultProxy();

                        exchangeService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                        // Raw (display name, item size in bytes) pairs from all mailboxes, grouped
                        // and summed after the loop.
                        List<System.Tuple<string, double>> list = new List<System.Tuple<string, double>>();


                        foreach (PSObject result in Results)
                        {

                            try
                            {

                                // Once cancelRequested is set, the loop still walks the remaining
                                // mailboxes but does no work for them, and the totals already
                                // gathered are still saved.
                                if (statusUpdate.IsCancelRequested)
                                {
                                    statusUpdate.CancelProcess();
                                }

                                if (!cancelRequested)
                                {
                                    userEmail = (string)ConvertValueToDbType(result.Properties["PrimarySmtpAddress"].Value, "System.String");
                                    // Two spaces are appended to the display name, and the padded
                                    // string is the grouping key.
                                    String displayName = (string)ConvertValueToDbType(result.Properties["DisplayName"].Value, "System.String") + "  ";

                                    // Impersonating by SMTP address makes the bind and search run
                                    // against that user's mailbox, which lets one account read
                                    // every Sent Items folder.
                                    exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, userEmail);
                                    Folder sentItemsFolder = Folder.Bind(exchangeService, WellKnownFolderName.SentItems);

                                    int offset = 0;
                                    // EWS returns at most one page per call, so the search is
                                    // repeated at growing offsets.
                                    int pageSize = 1000;
                                    FindItemsResults<Item> findEMailResults;

                                    do
                                    {
                                        ItemView pageViewCount;
                                        pageViewCount = new ItemView(pageSize,offset);

                                        // Only items with HasAttachments true are returned, so the
                                        // summed size covers whole messages that carry
                                        // attachments, bodies included.
                                        findEMailResults = sentItemsFolder.FindItems(new SearchFilter.IsEqualTo(
                                        ItemSchema.HasAttachments, true),
                                            pageViewCount);


                                        foreach (Item item in findEMailResults)
                                        {

                                            // One pair per item; a sender with three such items
                                            // adds three pairs that the GroupBy below merges.
                                            list.Add(new System.Tuple<string, double>(displayName, System.Convert.ToDouble(item.Size)));
                                        }

                                   

                                        // For 2,500 matching items the offsets are 0, 1,000 and
                                        // 2,000, and the third page returns 500 items with
                                        // MoreAvailable false, which ends the loop.
                                        offset += pageSize;

                                    }
                                    while (findEMailResults.MoreAvailable);
                                }


                            }
                            catch (Exception ex)
                            {
                                // A failure in one mailbox is logged and skipped so the other
                                // mailboxes are still counted.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSenderAttachments - Foreach ", ex.Message);
                            }


                        }
                        var groupingByID = list.GroupBy(x => x.Item1);

                        // Sums bytes per sender and divides by 1,048,576; items of 1,048,576 and
                        // 524,288 bytes give 1.5 MB.
                        var mylist = groupingByID.ToDictionary(g => g.Key, g => g.Select(x => x.Item2).Sum() / (1024.0 * 1024.0)).ToList(); //in mb

                        // The resulting table must have the "SMTP Address" and "Attachment
                        // Size(MB)" columns read below.
                        DataTable dt = ConvertToDataTable(mylist);


                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // The VALUES list is positional, so the parameter order must match
                                // the column order set by the CREATE TABLE statements in
                                // FillSenderAttachmentChart.
                                string qry = "Insert into " + tablename + " Values(@UserName, @AttachmentSize, @SessionIndex, @RefreshedOn)";
                                // Rounded to two decimals before storing, so 1.23456 MB is saved
                                // as 1.23.
                                double attachmentSize = Math.Round(System.Convert.ToDouble(row["Attachment Size(MB)"]), 2);


                                // Each branch reuses the connection returned by the settings call
                                // and differs only in command type; the parameters come from the
                                // shared helper.
                                if (sqlsettings == 0)
                                {
                                    OleDbConnection accessconn = (OleDbConnection)val;

                                    using (OleDbCommand objaccesscmd = new OleDbCommand(qry, accessconn))
                                    {
                                        AddSenderAttachmentParameters(objaccesscmd, row["SMTP Address"], attachmentSize, qryexecutedidx, getSQLIndex);
                                        objaccesscmd.ExecuteNonQuery();
                                    }
                                }

                                else if (sqlsettings == 1)
                                {
                                    SqlConnection sqlconn = (SqlConnection)val;


                                    using (SqlCommand objsqlcmd = new SqlCommand(qry, sqlconn))
                                    {
                                        AddSenderAttachmentParameters(objsqlcmd, row["SMTP Address"], attachmentSize, qryexecutedidx, getSQLIndex);
                                        objsqlcmd.ExecuteNonQuery();
                                    }
                                }
                                else if (sqlsettings == 2)
                                {
                                    SQLiteConnection sqliteconn = (SQLiteConnection)val;

                                    using (SQLiteCommand objsqlitecmd = new SQLiteCommand(qry, sqliteconn))
                                    {
                                        AddSenderAttachmentParameters(objsqlitecmd, row["SMTP Address"], attachmentSize, qryexecutedidx, getSQLIndex);
                                        objsqlitecmd.ExecuteNonQuery();
                                    }
                                }

                                // insertedCount is a field that is not reset in this method, so it
                                // counts rows across calls and also controls the chart refresh and
                                // panel hiding below.
                                insertedCount++;


                            }
                            if (insertedCount != 0)
                            {
                                // Passing false tells FillSenderAttachmentChart not to hide the
                                // loading panel; that is left to the refresh check at the end of
                                // this method.
                                FillSenderAttachmentChart(false);
                            }
                        }
                        else
                        {
                            // An empty table means no mailbox returned matching items, so nothing
                            // is inserted and the no-data panel is shown.
                            NodataPanel();
                        }

                    }
                    else
                    {
                        NodataPanel();
                    }


                }
                catch (PSRemotingTransportException ex)
                {
                    // Transport errors come from opening or using the remote session, so they
                    // raise the connection error in the UI as well as being logged.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSenderAttachments - PSRemotingTransportException ", ex.Message);
                    ShowConnectionError();


                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSenderAttachments - RunSpaceOpen ", ex.Message);
                }
                finally
                {

                    // The runspace and PowerShell objects hold remote session resources and are
                    // released whatever the outcome; any exception during cleanup is logged, not
                    // rethrown.
                    try
                    {
                        rs.Close();
                        rs.Dispose();
                        rs = null;
                        powershell.Dispose();
                        powershell = null;
                        psCred = null;
                    }

                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSenderAttachments - RunSpaceClose ", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the runspace exists, such as building the credential or
                // connection info.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateSenderAttachments - PsCredentials ", ex.Message);

            }

            // The panel is hidden only when something was inserted and this call showed it.
            if (refresh && insertedCount != 0)
            {
                HideLoadingPanel();
            }
           
        }

        /// <summary>
        /// Adds the four insert parameters through DbCommand.CreateParameter, so the same code
        /// serves OleDb, SQL Server and SQLite commands. OleDb binds parameters by position, not by
        /// name, so the array order must follow the VALUES placeholders.
        /// </summary>
        private static void AddSenderAttachmentParameters(DbCommand command, object userName, double attachmentSize, int sessionIndex, object refreshedOn)
        {
            string[] names = { "@UserName", "@AttachmentSize", "@SessionIndex", "@RefreshedOn" };
            // Parallel to names; the value at each index belongs to the parameter name at the same
            // index.
            object[] values = { userName, attachmentSize, sessionIndex, refreshedOn };

            for (int i = 0; i < names.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = names[i];
                // ADO.NET sends SQL NULL only for DBNull.Value, so a null value is swapped for it.
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Loads the newest session's ten largest senders and queues the chart build. When no
        /// session exists, or the newest one is at least DataRetentionSettings days old, it
        /// collects fresh data instead. doStart controls whether this call hides the loading panel.
        /// </summary>
        private void FillSenderAttachmentChart(bool doStart) 
        {
            // The view carries doStart and a back-reference to this control; its status message is
            // queued on the dispatcher.
            ChartingReportView view = new ChartingReportView();
            view.doStart = doStart;
            view.owner = this;

            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(view.UpdateStatusMessage));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillSenderAttachmentChart - Loading Report ", ex.Message);
            }

            try
            {

                #region Declarations


                DataTable dt;

                string tablename;
                tablename = "GetSenderAttachment_tbl";

                DatabaseSettings DBSettings = new DatabaseSettings();

                object getindex = "";

                
                // The holder bundles the view with the grid table that the queries fill, and its
                // BuildSenderSizeChart is what finally draws the chart.
                ChartDataHolder holder = new ChartDataHolder();
                holder.View = view;
                holder.grdTable = new DataTable();
                dt = new DataTable();
                holder.grdTable.Rows.Clear();

                short dbsettings;
                short sqlsettings;

                string sqlservername;
                string sqluserid;
                string sqlpassword;
                
                string LogFolder = getLogFOlder();

                string ServerPath = string.Format("{0}\\{1}\\{2}.XML", LogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");



                sqlservername = string.Empty;
                sqluserid = string.Empty;
                sqlpassword = string.Empty;

                dbsettings = 0;

                sqlsettings = 0;
                #endregion

                // Same settings lookup as in EnumerateSenderAttachments; sqlsettings picks the
                // branch and val is the connection of that type.
                object val = DBSettings.GetSqlServerSettingsFromXML(ServerPath, ref dbsettings, ref sqlservername, ref sqluserid, ref sqlpassword, ref sqlsettings, MailSuite.Support.Valuestore.TenantName);

                // Each branch creates the table with the same four columns in the same order, in
                // its own provider's types, so that the positional insert in
                // EnumerateSenderAttachments lines up.
                if (sqlsettings == 0)
                {
                    OleDbConnection accessconn = (OleDbConnection)val;
                    SqlConnection sqlconn = new SqlConnection();
                    SQLiteConnection sqliteconn = new SQLiteConnection();
                    if (DoesTableExistInDatabase(tablename, sqlconn, accessconn, sqliteconn, sqlsettings) == false)
                    {
                        string sCreateQuery  = "CREATE TABLE " + tablename +  " ([User Name] LONGTEXT,[Attachment Size(MB)] float, [MSession IndexID] integer,[Refreshed On] datetime )";

                        using (OleDbCommand dockeyCmnd = new OleDbCommand(sCreateQuery, accessconn))
                        {
                            dockeyCmnd.ExecuteNonQuery();
                        }
                    }
                    else { Thread.Sleep(500); }

                    // On an empty table this yields DBNull, which leads to the else branch further
                    // down and a first data collection.
                    using (OleDbCommand t = new OleDbCommand("select MAX([MSession IndexID]) from " + tablename, accessconn))
                    {
                        getindex = t.ExecuteScalar();
                    }
                }
                else if (sqlsettings == 1)
                {
                    SqlConnection sqlconn = (SqlConnection)val;
                    OleDbConnection accessconn = new OleDbConnection();
                    SQLiteConnection sqliteconn = new SQLiteConnection();

                    if (DoesTableExistInDatabase(tablename, sqlconn, accessconn, sqliteconn, sqlsettings) == false)
                    {
                        string sCreateQuery = "CREATE TABLE " + tablename + " ([User Name] [nvarchar](max) NULL,[Attachment Size(MB)] [float] NULL,[MSession IndexID] [int] NULL,[Refreshed On] [datetime] NULL)";

                        using (SqlCommand dockeyCmnd = new SqlCommand(sCreateQuery, sqlconn))
                        {
                            dockeyCmnd.ExecuteNonQuery();
                        }
                    }
                    else { Thread.Sleep(500); }

                    using (SqlCommand t = new SqlCommand("select MAX([MSession IndexID]) from " + tablename, sqlconn))
                    {
                        getindex = t.ExecuteScalar();
                    }

                }
                else if (sqlsettings == 2)
                {

                    SqlConnection sqlconn = new SqlConnection();
                    OleDbConnection accessconn = new OleDbConnection();
                    SQLiteConnection sqliteconn = (SQLiteConnection)val;
                    if (DoesTableExistInDatabase(tablename, sqlconn, accessconn, sqliteconn, sqlsettings) == false)
                    {
                        string sCreateQuery = "CREATE TABLE " + tablename + " ([User Name] [nvarchar] NULL,[Attachment Size(MB)] [float] NULL,[MSession IndexID] [int] NULL,[Refreshed On] [datetime] NULL)";

                        using (SQLiteCommand dockeyCmnd = new SQLiteCommand(sCreateQuery, sqliteconn))
                        {
                            dockeyCmnd.ExecuteNonQuery();
                        }
                    }
                    else { Thread.Sleep(500); }

                    using (SQLiteCommand t = new SQLiteCommand("select MAX([MSession IndexID]) from " + tablename, sqliteconn))
                    {
                        getindex = t.ExecuteScalar();
                    }
                }


                // A non-empty value means at least one session is stored, so its rows are loaded
                // for charting.
                if (!string.IsNullOrEmpty(getindex.ToString()))
                {

                    if (sqlsettings == 0)
                    {
                        OleDbConnection accessconn = new OleDbConnection();

                        // The OleDb branch opens its own connection from the stored database
                        // location instead of reusing val; the using below closes it after the
                        // fill.
                        accessconn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + MailSuite.Support.Valuestore.accessdblocation;
                        accessconn.Open();

                        Thread.Sleep(500);


                        using (accessconn)
                        using (OleDbCommand objloadcmd = new OleDbCommand("select Top 10 * from " + tablename + " where " + " [MSession IndexID] = " + (int)getindex + " order by [Attachment Size(MB)] desc", accessconn))
                        {
                            // Fills the grid with at most ten rows of the newest session, largest
                            // first.
                            using (OleDbDataAdapter da = new OleDbDataAdapter(objloadcmd))
                            {
                                da.Fill(holder.grdTable);
                            }
                        }
                    }
                    else if (sqlsettings == 1)
                    {
                        SqlConnection sqlconn = (SqlConnection)val;

                        // getindex is unboxed straight to int, which works when SQL Server returns
                        // MAX of an int column as Int32.
                        using (SqlCommand objloadcmd = new SqlCommand("select Top 10 * from " + tablename + " where " + " [MSession IndexID] = " + (int)getindex + " order by [Attachment Size(MB)] desc", sqlconn))
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter(objloadcmd))
                            {
                                da.Fill(holder.grdTable);
                            }
                        }

                    }
                    else if (sqlsettings == 2)
                    {
                        SQLiteConnection sqliteconn = (SQLiteConnection)val;
                        // SQLite returns integers as Int64, which cannot be unboxed straight to
                        // int, so the value is parsed from its string form.
                        int get_index = int.Parse(getindex.ToString());
                        // SQLite has no TOP clause, so LIMIT 10 after the ordering returns the
                        // same ten largest rows.
                        using (SQLiteCommand objloadcmd = new SQLiteCommand("select * from " + tablename + " where " + " [MSession IndexID] = " + get_index + " order by [Attachment Size(MB)] desc limit 10", sqliteconn))
                        {
                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(objloadcmd))
                            {
                                da.Fill(holder.grdTable);
                            }
                        }
                    }

                    // A session index without rows for it shows the no-data panel.
                    if (holder.grdTable.Rows.Count != 0)
                    {
                        // Every row of a session shares one Refreshed On value, so the last row
                        // gives the session time even though rows are ordered by size.
                        txtDateTime = holder.grdTable.Rows[holder.grdTable.Rows.Count - 1].Field<System.DateTime>("Refreshed On").ToString();
                        Thread.Sleep(500);

                        // Whole days since the session was written; data refreshed three days ago
                        // gives 3.
                        int diffcnt = (DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                        try
                        {
                            // With a retention setting of 7, a 3-day-old session is charted; with
                            // a setting of 2 it is collected again instead.
                            if (diffcnt < MailSuite.Support.Valuestore.DataRetentionSettings)
                            {
                                // A previous error changed the layout, so it is restored before
                                // the chart is shown and the flag is cleared.
                                if (errorShown)
                                {
                                    RestoreLayout();
                                    errorShown = false;
                                }

                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(holder.BuildSenderSizeChart));

                            }

                            else
                            {
                                // Stale data triggers a new collection with the stored
                                // credentials, which inserts a new session and calls this method
                                // again to chart it.
                                EnumerateSenderAttachments(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false);
                            }


                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillSenderAttachmentChart - Foreach", ex.Message);
                        }

                    }
                    else
                    {
                        NodataPanel();

                    }
                }
               
                else
                {
                    // No session has been stored yet, so data is collected first; that call
                    // returns here through FillSenderAttachmentChart(false) once rows are
                    // inserted.
                    EnumerateSenderAttachments(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false);
                }

                // Hidden here only when this call started the loading, as signalled by doStart.
                if (view.doStart) 
                {
                    HideLoadingPanel();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, the panel is hidden under the same doStart rule, and the
                // message is copied to a local before a message box is queued on the dispatcher.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillSenderAttachmentChart - End", ex.Message);
                if (view.doStart)
                {
                    HideLoadingPanel();
                }
                string errorText = ex.Message;
                Dispatcher.BeginInvoke((Action)(() => MessageBox.Show("Unable to load report data: " + errorText)));
            }
        }

        #endregion

        #endregion
    }
}
