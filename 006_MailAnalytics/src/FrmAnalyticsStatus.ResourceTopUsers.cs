/*
 * Gathers the required attendees of Exchange calendar items into a list, counts them per address
 * and display-name pair, and writes one row per pair to a top-users table. The form also shows
 * progress while the work runs: Temp_bgWorker opens the report database connections and then
 * awaits the statistics collection, exportTimer_Tick refreshes the elapsed time, and
 * bgWorker_RunWorkerCompleted or the Cancel button closes the form. GetResourcemailboxTopUsers
 * appends to a list of the same type that InsertTopUsersintoDb groups. Shared state lives in
 * static Valuestore settings (database type, current table, recipients, report name) and in
 * AnalyticsDataCollection.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace Mail_Analytics
{
public partial class FrmAnalyticsStatus : Form
{
	/// <summary>
	/// Module tag passed to each error-log call in this file, except setProxy, which logs under its
	/// own tag.
	/// </summary>
	public static string ModuleName = "FrmAnalyticsStatus";

	private static bool blnCalendar = false;

    /// <summary>
    /// Groups the attendee list by the exact pair of emailaddress and DisplayName, so one address
    /// seen under two display names yields two rows. Every row gets the same timestamp and the
    /// current sessionIndex. A failure on one row is logged and the loop moves on to the next
    /// group.
    /// </summary>
    public void InsertTopUsersintoDb(List<ListEmailandDispName> Attendee_checkList, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteconn)
    {
        string str = "InsertTopUsersintoDb";
        try
        {
            DataTable dbtable = new DataTable();
            dbtable = new DataTable();
            dbtable.Columns.Add("Email Address");
            dbtable.Columns.Add("Display Name");
            // The columns mirror those of tblTopUsersONResourceMailBox, which
            // GetResourcemailboxTopUsers creates.
            dbtable.Columns.Add("sessionIndex");
            dbtable.Columns.Add("CurrentDate");
            dbtable.Columns.Add("Total Count");
            DataRow Newrow;
            Object ToDate = null;
            try
            {
                // Uses the invariant culture with a month-first, 24-hour pattern, so the string
                // does not depend on the machine's culture. It is taken once, so all rows of one
                // call share a single CurrentDate.
                ToDate = AnalyticsDataCollection.ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
            }
            catch (System.Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, str, ex.Message); }
            // With an empty list, no rows are built and nothing is written.
            if (Attendee_checkList.Count != 0)
            {
                // Example: entries a/A, a/A, b/B become two groups, a/A with count 2 and b/B with
                // count 1.
                foreach (var item in Attendee_checkList.GroupBy(X1 => new { X1.emailaddress, X1.DisplayName }).Select(x => new { EmailAddress = x.Key.emailaddress, count = x.Count(), x.Key.DisplayName }).ToList().ToList())
                {
                    try
                    {
                        Newrow = dbtable.NewRow();
                        Newrow["Email Address"] = item.EmailAddress;
                        Newrow["Display Name"] = item.DisplayName;
                        Newrow["CurrentDate"] = ToDate;
                        Newrow["sessionIndex"] = AnalyticsDataCollection.sessionIndex;
                        Newrow["Total Count"] = item.count;
                        dbtable.Rows.Add(Newrow);
                        // Each row is added to dbtable before the write, so WritetoDatabase
                        // receives both the new row and the table that holds it.
                        dataCollection.WritetoDatabase(Newrow, connection, oledbconn, sqliteconn, dbtable);
                    }
                    catch (System.Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, str, ex.Message); }
                }

            }
        }
        catch (System.Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, str, ex.Message); }
    }

    /// <summary>
    /// One attendee occurrence from one meeting. Both properties together form the grouping key in
    /// InsertTopUsersintoDb.
    /// </summary>
    public class ListEmailandDispName
    {
        public string emailaddress { get; set; }
        public string DisplayName { get; set; }

    }

    public class DistributionGroupMembers
    {
        public string DisplayName { get; set; }
    }

    #region "Resource Calendar"
    public class ResourceMailbox
    {
        public string Daterange { get; set; }
        public string summarizetime { get; set; }
        public string FromDateandToDate { get; set; }
        public string CalEventType { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
    }
    /// <summary>
    /// Makes sure the top-users table exists using DDL for the configured database type. It then
    /// binds each item as an Appointment and appends each of its required attendees to
    /// Attendee_checkList. Optional attendees are not read.
    /// </summary>
    public void GetResourcemailboxTopUsers(System.Collections.Generic.List<Microsoft.Exchange.WebServices.Data.Item> itemColl, Microsoft.Exchange.WebServices.Data.ExchangeService Service, string mailboxname, string mbxstatus, string srcFolderPath, string CategoryName, SqlConnection connection,
       OleDbConnection oledbconn, SQLiteConnection sqliteconn, DataTable dbtable, List<ListEmailandDispName> Attendee_checkList)
    {
        string str = "GetResourcemailboxTopUsers";
        try
        {
            // Sets the shared static current table name, so later code that reads
            // Valuestore.CurrentTable sees this table.
            Valuestore.CurrentTable = "tblTopUsersONResourceMailBox";
            string sQLQuery = string.Empty;
            // DBType is an int compared against the enum values. If none match, sQLQuery stays
            // empty when it is passed on.
            if (Valuestore.DBType == Convert.ToInt32(DatabaseTypeEnum.StandAlone))
            {
                sQLQuery = "create table tblTopUsersONResourceMailBox([Email Address] LONGTEXT,[sessionIndex] integer,[CurrentDate] datetime,[Total count] integer," +
                                  "[Display Name] LONGTEXT)";

            }
            else if (Valuestore.DBType == Convert.ToInt32(DatabaseTypeEnum.SqlServer))
            {
                sQLQuery = "create table tblTopUsersONResourceMailBox([Email Address] nvarchar(Max),[sessionIndex] int,[CurrentDate] datetime,[Total count] int," +
                                "[Display Name] nvarchar(Max))";
            }
            else if (Valuestore.DBType == Convert.ToInt32(DatabaseTypeEnum.SQLite))
            {
                sQLQuery = "create table tblTopUsersONResourceMailBox([Email Address] nvarchar,[sessionIndex] int,[CurrentDate] datetime,[Total count] int," +
                                "[Display Name] nvarchar)";

            }
            dataCollection.CheckAndCreateDatabaseTables(connection, oledbconn, sqliteconn, sQLQuery, Valuestore.CurrentTable, Valuestore.DBType);

            foreach (Microsoft.Exchange.WebServices.Data.Item item in itemColl)
            {
                try
                {
                    // Bind makes one request to the service per item. A failing bind is logged and
                    // the next item is tried.
                    foreach (Microsoft.Exchange.WebServices.Data.Attendee att in Microsoft.Exchange.WebServices.Data.Appointment.Bind(Service, item.Id).RequiredAttendees)
                    {
                        try
                        {
                            string attendeeAddress = att.Address;
                            string attendeeName = att.Name;
                            ListEmailandDispName lsobj = new ListEmailandDispName();
                            lsobj.emailaddress = attendeeAddress;
                            lsobj.DisplayName = attendeeName;
                            // Duplicates across meetings are kept; InsertTopUsersintoDb turns them
                            // into counts.
                            Attendee_checkList.Add(lsobj);
                        }
                        catch (System.Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, str, ex.Message);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, str, ex.Message);
                }
            }
        }
        catch (System.Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, str, ex.Message); }
    }
    /// <summary>
    /// Maps "Start" and "End" to the appointment schema properties. Any other value, including
    /// null, falls to the default and maps to the item's creation time.
    /// </summary>
    private Microsoft.Exchange.WebServices.Data.PropertyDefinition GetPR_CONVERSATION_TOPIC(string field)
    {
        switch (field)
        {
            case "Start": return Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start;
            case "End": return Microsoft.Exchange.WebServices.Data.AppointmentSchema.End;
            default:
                return Microsoft.Exchange.WebServices.Data.ItemSchema.DateTimeCreated;
        }
    }
    #endregion
    /// <summary>
    /// Reads the system default proxy. If it has an address, gives it the default network
    /// credentials and replaces WebRequest.DefaultWebProxy for the whole process. The default proxy
    /// object is returned either way.
    /// </summary>
    private static System.Net.WebProxy setProxy()
    {
        System.Net.WebProxy proxy = System.Net.WebProxy.GetDefaultProxy();
        try
        {
            if (proxy.Address != null)
            {
                proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
            }
        }
        catch (System.Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "setProxy()", ex.Message); }
        return proxy;
    }

    /// <summary>
    /// Matches the RemoteCertificateValidationCallback signature and returns true only when the SSL
    /// policy reports no errors.
    /// </summary>
    private bool certificatevalidation(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; }

	/// <summary>
	/// Shows the status, opens the report database through the out parameters into the form's
	/// connection fields, and resets the labels when recipients exist. It awaits
	/// GetMailboxAnalyticsStatistics only if the connection opens.
	/// </summary>
	private async Task Temp_bgWorker(object sender, DoWorkEventArgs e)
	{
		try
		{
			new NormeBex.Sample();
			// Controls may be touched only on the UI thread, so the update is marshalled through
			// Invoke when this runs elsewhere.
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(delegate
				{
					this.lblStatus.Text = "Processing...";
					this.progressBar.Style = ProgressBarStyle.Marquee;
				}));
			}
			else
			{
				this.lblStatus.Text = "Processing...";
				this.progressBar.Style = ProgressBarStyle.Marquee;
			}
			string ReportDB = Common.GetReportDataBaseName(Valuestore.TenantName, "");
			if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, ReportDB, out connection, out oledbconn, out sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation))
			{
				if (Valuestore.RecipientCollection != null)
				{
					if (this.InvokeRequired)
					{
						this.Invoke(new MethodInvoker(delegate
						{
							this.lblStatus.Text = "";
							this.lblCurrentObject.Text = "";
							this.lblProgress.Text = "";
							// In Marquee style the bar animates and Value is not shown. Maximum
							// follows the recipient count; for example, 40 recipients gives a
							// range of 0 to 40.
							this.progressBar.Style = ProgressBarStyle.Marquee;
							this.progressBar.Value = 0;
							this.progressBar.Maximum = Valuestore.RecipientCollection.Count;
							this.lblStatus.Text = "Collecting report data...";
						}));
					}
					else
					{
						this.lblStatus.Text = "";
						this.lblCurrentObject.Text = "";
						this.lblProgress.Text = "";
						this.progressBar.Style = ProgressBarStyle.Marquee;
						this.progressBar.Value = 0;
						this.progressBar.Maximum = Valuestore.RecipientCollection.Count;
						this.lblStatus.Text = "Collecting report data...";
					}
				}
				await GetMailboxAnalyticsStatistics();
			}
		}
		catch (System.Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Temp_bgWorker", ex.Message); }
		finally
		{
			// Reset in finally, so it is cleared even after a logged exception or a failed
			// connection.
			ProgressReport_Status = false;
		}
	}

    /// <summary>
    /// Stops the stopwatch and timer first, so no further ticks update labels while the form
    /// closes.
    /// </summary>
    private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		try
		{
			stopwatch.Stop();
			exportTimer.Stop();
			Close();
		}
		catch (System.Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_RunWorkerCompleted", ex.Message); }
	}

	/// <summary>
	/// CancelAsync only sets the worker's CancellationPending flag. The static blnCancel flag is
	/// also raised, and the form closes at once without waiting; it closes in the catch too.
	/// </summary>
	private void button1_Click(object sender, EventArgs e)
	{
		try
		{
			bgWorker.CancelAsync();
			NormeBex.MailboxCategory.blnCancel = true;
			Close();
		}
		catch (System.Exception ex)
		{
			ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "button1_Click-cancel", ex.Message);
			Close();
		}
	}

	/// <summary>
	/// Runs on the UI thread through the WinForms timer. Updates the elapsed time, and for the four
	/// response-time reports also shows the item being processed.
	/// </summary>
	private void exportTimer_Tick(object sender, EventArgs e)
	{
		AnalyticsDataCollection AnalyticsDataCollect = new AnalyticsDataCollection();
		try
		{
			if (stopwatch.IsRunning)
			{
				TimeSpan ts = stopwatch.Elapsed;
				// Example: 1 day, 2 h, 3 min, 4 s gives "01.02:03:04", the same shape as the
				// label's initial text.
				TimeLabel.Text = string.Format("{0:00}.{1:00}:{2:00}:{3:00}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
				if (Valuestore.ReportName == "Response Time Summary" || Valuestore.ReportName == "Resp_Time_Summary" || Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "ResponseTimeformailsfromExternalusers")
				{
					if (this.InvokeRequired)
					{
						this.Invoke(new MethodInvoker(delegate
						{
							lblCurrentFolder.Text = AnalyticsDataCollection.Processingmailitem;
						}));
					}
					else
					{
						lblCurrentFolder.Text = AnalyticsDataCollection.Processingmailitem;
					}
				}
				
			}
		}
		catch (System.Exception ex)
		{
			// Any exception clears the elapsed-time label instead of being logged.
			TimeLabel.Text = string.Empty;
		}
	}

	private void progressBar1_Click(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// Disposes the designer container, which owns exportTimer.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the borderless status dialog and wires its events. WorkerSupportsCancellation must
	/// stay true, because CancelAsync throws otherwise.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.progressBar = new System.Windows.Forms.ProgressBar();
		this.btnCancel = new System.Windows.Forms.Button();
		this.ElapsedTimeLabel = new System.Windows.Forms.Label();
		this.TimeLabel = new System.Windows.Forms.Label();
		this.exportTimer = new System.Windows.Forms.Timer(this.components);
		this.bgWorker = new System.ComponentModel.BackgroundWorker();
		this.lblProgress = new System.Windows.Forms.Label();
		this.lblCurrentObject = new System.Windows.Forms.Label();
		this.lblStatus = new System.Windows.Forms.Label();
		this.lblCurrentFolder = new System.Windows.Forms.Label();
		this.SuspendLayout();
		// 
		// progressBar1
		// 
		this.progressBar.Location = new System.Drawing.Point(1, 112);
		this.progressBar.Name = "progressBar1";
		this.progressBar.Size = new System.Drawing.Size(439, 21);
		this.progressBar.TabIndex = 5;
		this.progressBar.Click += new System.EventHandler(this.progressBar1_Click);
		// 
		// button1
		// 
		this.btnCancel.Location = new System.Drawing.Point(361, 136);
		this.btnCancel.Name = "button1";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 4;
		this.btnCancel.Text = "Cancel";
		this.btnCancel.UseVisualStyleBackColor = true;
		this.btnCancel.Click += new System.EventHandler(this.button1_Click);
		// 
		// label5
		// 
		this.ElapsedTimeLabel.AutoSize = true;
		this.ElapsedTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.ElapsedTimeLabel.Location = new System.Drawing.Point(7, 141);
		this.ElapsedTimeLabel.Name = "ElapsedTimeLabel";
		this.ElapsedTimeLabel.Size = new System.Drawing.Size(84, 13);
		this.ElapsedTimeLabel.TabIndex = 24;
		this.ElapsedTimeLabel.Text = "Elapsed Time:";
		// 
		// label6
		// 
		this.TimeLabel.AutoSize = true;
		this.TimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.TimeLabel.Location = new System.Drawing.Point(95, 141);
		this.TimeLabel.Name = "TimeLabel";
		this.TimeLabel.Size = new System.Drawing.Size(67, 13);
		this.TimeLabel.TabIndex = 23;
		this.TimeLabel.Text = "00.00:00:00";
		// 
		// exportTimer
		// 
		this.exportTimer.Tick += new System.EventHandler(this.exportTimer_Tick);
		// 
		// bgWorker
		// 
		this.bgWorker.WorkerReportsProgress = true;
		this.bgWorker.WorkerSupportsCancellation = true;
		this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
		this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
		// 
		// label3
		// 
		this.lblProgress.AutoSize = true;
		this.lblProgress.Location = new System.Drawing.Point(17, 85);
		this.lblProgress.Name = "label3";
		this.lblProgress.Size = new System.Drawing.Size(0, 13);
		this.lblProgress.TabIndex = 27;
		// 
		// label2
		// 
		this.lblCurrentObject.AutoSize = true;
		this.lblCurrentObject.Location = new System.Drawing.Point(17, 35);
		this.lblCurrentObject.Name = "label2";
		this.lblCurrentObject.Size = new System.Drawing.Size(0, 13);
		this.lblCurrentObject.TabIndex = 26;
		// 
		// label1
		// 
		this.lblStatus.AutoSize = true;
		this.lblStatus.Location = new System.Drawing.Point(17, 10);
		this.lblStatus.Name = "label1";
		this.lblStatus.Size = new System.Drawing.Size(0, 13);
		this.lblStatus.TabIndex = 25;
		// 
		// label4
		// 
		this.lblCurrentFolder.AutoSize = true;
		this.lblCurrentFolder.Location = new System.Drawing.Point(17, 60);
		this.lblCurrentFolder.Name = "label4";
		this.lblCurrentFolder.Size = new System.Drawing.Size(0, 13);
		this.lblCurrentFolder.TabIndex = 28;
		// 
		// FrmAnalyticsStatus
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(441, 163);
		this.ControlBox = false;
		this.Controls.Add(this.lblCurrentFolder);
		this.Controls.Add(this.lblProgress);
		this.Controls.Add(this.lblCurrentObject);
		this.Controls.Add(this.lblStatus);
		this.Controls.Add(this.ElapsedTimeLabel);
		this.Controls.Add(this.TimeLabel);
		this.Controls.Add(this.progressBar);
		this.Controls.Add(this.btnCancel);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "FrmAnalyticsStatus";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "FrmAnalyticsStatus";
		this.Load += new System.EventHandler(this.FrmAnalyticsStatus_Load);
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.ProgressBar progressBar;
	private System.Windows.Forms.Button btnCancel;
	private System.Windows.Forms.Label ElapsedTimeLabel;
	private System.Windows.Forms.Label TimeLabel;
	/// <summary>
	/// Created with the components container, so Dispose also disposes it.
	/// </summary>
	private System.Windows.Forms.Timer exportTimer;
	private System.ComponentModel.BackgroundWorker bgWorker;
	private System.Windows.Forms.Label lblProgress;
	private System.Windows.Forms.Label lblCurrentObject;
	private System.Windows.Forms.Label lblStatus;
	private System.Windows.Forms.Label lblCurrentFolder;
}
}
