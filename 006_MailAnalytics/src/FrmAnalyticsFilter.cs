/*
 * Lets the user build a filter for the current report and saves it per report in the Filter_2
 * table. The report id, category, tenant and database type all come from the shared Valuestore. On
 * load the form opens the database connections, fills the field list from a fixed set of columns
 * for each report, and reloads any saved conditions. Each ADD/AND/OR click turns the chosen field,
 * operator and value into one SQL condition and adds it to two parallel lists: lbFilter holds the
 * text that gets saved and lbDisplayFilter the text shown, so every edit must keep their indexes
 * aligned. OK checks that parentheses balance, replaces the report's saved row and closes the
 * dialog.
 */
using System;
using System.Text;
using System.Globalization;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;
using Pelvera.Office.Application.Logging;
using System.Resources;
using System.Collections.Generic;
using MailSuite.Support;
namespace Mail_Analytics
{
	/// <summary>
	/// The public range fields below must be set before the form is shown, because the Load handler
	/// reads them once to choose the report's table and field list.
	/// </summary>
	public class FrmAnalyticsFilter
        : Form
	{
        /// <summary>
        /// All three connections are assigned together by LoadFields through out parameters; the
        /// shared helpers take all three along with Valuestore.DBType.
        /// </summary>
        SqlConnection SQLcon = null;
        OleDbConnection MSAcon = null;
        System.Data.SQLite.SQLiteConnection SQLiteCon = null;
		
		/// <summary>
		/// Buffer for the condition AddToFilter is building, in its saved form with any T0./T1./T2.
		/// alias; cmdOK_Click reuses it for the INSERT statement.
		/// </summary>
		string MysquleryHr = string.Empty;
		/// <summary>
		/// Display form of the same condition, built in step with MysquleryHr but without the table
		/// alias.
		/// </summary>
		string MysquleryHrFilter = string.Empty;
        /// <summary>
        /// Column list passed to the constructor and kept for the form's lifetime.
        /// </summary>
        List<string> selectedColumnsList = new List<string>();
        public string strAttchSizeLimits = string.Empty;
        public List<RecipientsName> lstRecipientsCollDetails = new List<RecipientsName>();
        public List<MailSuite.Support.AttachmentFileName> lstAttachmentfileDetails = new List<MailSuite.Support.AttachmentFileName>();
        public List<string> lstAttchFileExtension = new List<string>();
        /// <summary>
        /// Read by GetTableNames and GetFieldsForRecipientTableName to choose the MA2 table and its
        /// columns, compared in lowercase against one fixed phrase.
        /// </summary>
        public string strVolumeSizeRangeDistribution = string.Empty;
        /// <summary>
        /// Chooses the time-bucket columns and, for MA7, the table. It is lowercased before
        /// comparison and must be set before Load runs, because the field list is built only once.
        /// </summary>
        public string strMailVolumeTimeRange = string.Empty;
        private const string MODULE_NAME = "FrmAnalyticsFilter";
		
		/// <summary>
		/// Type code of the last field looked up by GetDataTypeForFieldName; ValidateInput and
		/// AddToFilter read it to choose validation and quoting, so the value carries over between
		/// conditions unless it is refreshed first.
		/// </summary>
		short DATA_TYPE = 0;
		StringBuilder fltr = new StringBuilder("");
		/// <summary>
		/// False after load and after a failed parenthesis check; set to true at the start of every
		/// OK click.
		/// </summary>
		public bool sFilter;

        /// <summary>
        /// Holds the ToolTip and ImageList created in InitializeComponent; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// InitializeComponent must run first so the controls exist; loading data waits for the
        /// Load event.
        /// </summary>
        public FrmAnalyticsFilter(List<string> selectedColumns) {
			InitializeComponent();
			this.selectedColumnsList = selectedColumns;
		}
		/// <summary>
		/// cmdCancel also carries DialogResult.Cancel, so ShowDialog returns Cancel and nothing is
		/// written to Filter_2.
		/// </summary>
		void cmdCancel_Click(object sender, System.EventArgs e) {
            Close();
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL literal by doubling each quote, so O'Neil
        /// becomes O''Neil; null becomes an empty string so the concatenation never sees null.
        /// </summary>
        static string EscapeQuotes(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// The order matters: LoadFields opens the connections that the table check and the
        /// saved-filter load then use. Any exception is logged and leaves the form open with
        /// whatever had loaded so far.
        /// </summary>
        void FrmAnalyticsFilter_Load(object sender, System.EventArgs e)
            {
                try
                {

                    Text = "Filter Criteria";
                    sFilter = false;
                    // Toolbar items at odd indexes are separators, so even indexes 0 to 10 are the
                    // Open, Close1, DOpen, DClose, Delete and Clear buttons in that order.
                    tbFilter.ImageList = ImgListTools;
                    tbFilter.Items[0].ImageKey = "Open";
                    tbFilter.Items[2].ImageKey = "Close";
                    tbFilter.Items[4].ImageKey = "DOpen";
                    tbFilter.Items[6].ImageKey = "DClose";
                    tbFilter.Items[8].ImageKey = "Delete";
                    tbFilter.Items[10].ImageKey = "Clear";
                    LoadFields();
                    new IxneVio.FunctionsOfMA().CheckAndCreateTable("Filter_2", SQLcon, MSAcon, SQLiteCon, Valuestore.DBType, MODULE_NAME);
                    LoadOperator();

                    // Only the loader for the active database type runs, with argument 1 to read
                    // saved conditions; an unrecognised type leaves both lists empty.
                    if(Valuestore.DBType == (short)DBTypes.SQLSERVER)
                        LoadDataFromDB(1);
                    else if(Valuestore.DBType == (short)DBTypes.MSACCESS)
                        LoadDataFromMDB(1);
                    else if(Valuestore.DBType == (short)DBTypes.SQLITE)
                        LoadDataFromSQLiteDB(1);

                    // With no saved conditions the next one needs no conjunction, so the AND
                    // button reads ADD, and OR, OK and Clear are disabled.
                    if(lbFilter.Items.Count == 0)
                    {
                        cmdORToFilter.Enabled = false;
                        cmdAdd.Text = "&ADD To Filter";
                        cmdOK.Enabled = false;
                        cmdClearFilter.Enabled = false;
                    }
                    else
                    {
                        cmdORToFilter.Enabled = true;
                        cmdAdd.Text = "&AND To Filter";
                        cmdOK.Enabled = true;
                        cmdClearFilter.Enabled = true;
                    }
                }
                catch(Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmfilter", "frmfilter_load", ex.Message);
                }
            }
		
		/// <summary>
		/// Fills cboField with the hardcoded column lists of every table the current report maps
		/// to, in table order, skips empty names and selects the first entry. Items are appended
		/// and never cleared, so a second call duplicates them. Exceptions are swallowed without
		/// logging.
		/// </summary>
		public void LoadFields()
            {
                try
                {
                    List<string> lstTableName;
                    string[] tableNames = null;
                    string[] distinctField;
                    int i, len;
                    // Database name for the tenant; it is used only when the connections have to
                    // be opened.
                    string strReportDatabaseName = Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");

                    // OpenSQLConnection assigns all three connections through out parameters, so
                    // it runs when any one of them is still null and replaces all three.
                    if(SQLcon == null || MSAcon == null || SQLiteCon == null)
                    {
                        MailSuite.Support.Common.OpenSQLConnection(MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, strReportDatabaseName, out SQLcon,out MSAcon,out SQLiteCon, MailSuite.Support.Valuestore.DBType, "", MailSuite.Support.Valuestore.accessdblocation);
                    }
                    // An unmatched report leaves the list empty, the loop adds nothing, cboField
                    // stays empty and no field is selected.
                    GetTableNames(MailSuite.Support.Valuestore.ReportId, MailSuite.Support.Valuestore.ReportCategory, MailSuite.Support.Valuestore.ReportName, out lstTableName);
                    tableNames = lstTableName.ToArray();
                    for(i = 0; i <= tableNames.Length - 1; i++)
                    {
                        distinctField = GetFieldsForRecipientTableName(tableNames[i], MailSuite.Support.Valuestore.ReportId, MailSuite.Support.Valuestore.ReportCategory);

                        for(int l = 0; l <= distinctField.Length - 1; l++)
                        {
                            if(!string.IsNullOrEmpty(distinctField[l]))
                            {

                                len = cboField.Items.Count;
                                // Inserting at the current count appends, so the column order of
                                // each list is kept.
                                cboField.Items.Insert(len, distinctField[l]);

                            }

                        }
                    }


                    // With no fields SelectedIndex stays -1 and cboField.Text is empty.
                    if(cboField.Items.Count > 0)
                        cboField.SelectedIndex = 0;
                }
                catch(Exception ex)
                {

                }
            }
		
		/// <summary>
		/// Resets the operator list and selects Equals; AddToFilter maps these names to =, &lt;&gt;
		/// and like.
		/// </summary>
		public void LoadOperator()
        {
            cboOperator.Items.Clear();
            cboOperator.Items.Add("Equals");
            cboOperator.Items.Add("Not Equals");
            cboOperator.Items.Add("Contains");
            if(cboOperator.Items.Count > 0)
                cboOperator.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns the bracketed column names a filter may use, chosen by ReportID and by
        /// strMailVolumeTimeRange or strVolumeSizeRangeDistribution; the result always passes
        /// through GetFilteredFields. For example, ReportID "MA7" with range "Week" lowercases to
        /// "week", matches neither "hour of day" nor "day of week", and returns the seven columns
        /// that include [Date] and [Total Mail Count].
        /// </summary>
        string[] GetFieldsForRecipientTableName(string tableName, string ReportID, string ReportCategory)
		{
			string[] distinctFields = null;
			
			try
			{

                switch (ReportID)
                {
                    case "mailinbound":
                    case "mailoutbound":
                    case "mailinoutbound":
                        // For the in/out volume reports "week" shares the "day" column set; any
                        // other value, empty or not, yields the six base columns.
                        if (!string.IsNullOrEmpty(strMailVolumeTimeRange))
                        {
                            if (strMailVolumeTimeRange.ToLower() == "hour of day")
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]","[Date]","[00:00 to 00:59]","[01:00 to 01:59]","[02:00 to 02:59]","[03:00 to 03:59]","[04:00 to 04:59]","[05:00 to 05:59]","[06:00 to 06:59]","[07:00 to 07:59]","[08:00 to 08:59]","[09:00 to 09:59]","[10:00 to 10:59]",
                                                  "[11:00 to 11:59]","[12:00 to 12:59]","[13:00 to 13:59]","[14:00 to 14:59]","[15:00 to 15:59]","[16:00 to 16:59]","[17:00 to 17:59]","[18:00 to 18:59]","[19:00 to 19:59]","[20:00 to 20:59]","[21:00 to 21:59]","[22:00 to 22:59]","[23:00 to 23:59]","[Total Mail Count]"};
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day" || strMailVolumeTimeRange.ToLower() == "week")
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Date]", "[Total Mail Count]" };
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day of week")
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Date]", "[Sunday]", "[Monday]", "[Tuesday]", "[Wednesday]", "[Thursday]", "[Friday]", "[Saturday]", "[Total Mail Count]" };
                            }
                            else
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Total Mail Count]" };
                            }
                        }
                        else
                        {
                            distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Total Mail Count]" };
                        }
                        break;
                    case "GroupTrafficLogs_Inbound":
                    case "GroupTrafficLogs_Outbound":
                    case "GroupTrafficLogs_Total":
                        // No empty-string test here, but an empty range falls through to the four
                        // base columns, and so does "week".
                        if (strMailVolumeTimeRange.ToLower() == "hour of day")
                        {
                            distinctFields = new string[] {"[Group Name]", "[Mailbox Name]", "[00:00 to 00:59]","[01:00 to 01:59]","[02:00 to 02:59]","[03:00 to 03:59]","[04:00 to 04:59]","[05:00 to 05:59]","[06:00 to 06:59]","[07:00 to 07:59]","[08:00 to 08:59]","[09:00 to 09:59]","[10:00 to 10:59]",
                                                  "[11:00 to 11:59]","[12:00 to 12:59]","[13:00 to 13:59]","[14:00 to 14:59]","[15:00 to 15:59]","[16:00 to 16:59]","[17:00 to 17:59]","[18:00 to 18:59]","[19:00 to 19:59]","[20:00 to 20:59]","[21:00 to 21:59]","[22:00 to 22:59]","[23:00 to 23:59]","[Mail Count]","[Message Type]"};
                        }
                        else if (strMailVolumeTimeRange.ToLower() == "day")
                        {
                            distinctFields = new string[] { "[Group Name]", "[Mailbox Name]", "[Date]", "[Mail Count]","[Message Type]" };
                        }
                        else if (strMailVolumeTimeRange.ToLower() == "day of week")
                        {
                            distinctFields = new string[] { "[Group Name]", "[Mailbox Name]", "[Sunday]", "[Monday]", "[Tuesday]", "[Wednesday]", "[Thursday]", "[Friday]", "[Saturday]", "[Mail Count]","[Message Type]" };
                        }
                        else
                        {
                            distinctFields = new string[] {"[Group Name]", "[Mailbox Name]", "[Mail Count]","[Message Type]" };
                        }
                        break;
                    case "MA1":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Total Mail Count]" };
                        break;
                    case "MA2":
                        // This is the same lowercased phrase GetTableNames tests, so the table and
                        // its columns are chosen together.
                        if (strVolumeSizeRangeDistribution.ToLower() == "show item count with distribution sub-range size")
                        {
                            distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Less than 50 KB]", "[50 KB - 250 KB]", "[250 KB - 500 KB]", "[500 KB - 1 MB]", "[Greater than 1 MB]", "[Total Mail Count]", "[% of Total Count]", "[% of Total Size]" };
                        }
                        else
                        {
                            distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Size Range]", "[Total Message Count]", "[% of Total Count]", "[% of Total Size]" };
                        }
                        break;
                    case "MA3":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Body Keyword]", "[Total Mail Count]" };
                        break;
                    case "MA7":
                        if (!string.IsNullOrEmpty(strMailVolumeTimeRange))
                        {
                            if (strMailVolumeTimeRange.ToLower() == "hour of day")
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]","[Date]","[00:00 to 00:59]","[01:00 to 01:59]","[02:00 to 02:59]","[03:00 to 03:59]","[04:00 to 04:59]","[05:00 to 05:59]","[06:00 to 06:59]","[07:00 to 07:59]","[08:00 to 08:59]","[09:00 to 09:59]","[10:00 to 10:59]",
                                                  "[11:00 to 11:59]","[12:00 to 12:59]","[13:00 to 13:59]","[14:00 to 14:59]","[15:00 to 15:59]","[16:00 to 16:59]","[17:00 to 17:59]","[18:00 to 18:59]","[19:00 to 19:59]","[20:00 to 20:59]","[21:00 to 21:59]","[22:00 to 22:59]","[23:00 to 23:59]","[Total Mail Count]"};
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day of week")
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Date]", "[Sunday]", "[Monday]", "[Tuesday]", "[Wednesday]", "[Thursday]", "[Friday]", "[Saturday]", "[Total Mail Count]" };
                            }
                            else
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Date]", "[Total Mail Count]" };
                            }
                        }
                        else
                        {
                            distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Date]", "[Total Mail Count]" };
                        }
                        break;
                    case "MA4":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Total Mail Count]" };
                        break;
                    case "MA5":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Read Mail Count]", "[Unread Mail Count]", "[Total Count]" };
                        break;
                    case "MA6":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[High Importance Count]", "[Low Importance Count]", "[Normal Importance Count]", "[Total Count]" };
                        break;
                    case "MA8":
                    case "MA9":
                    case "MA10":
                    case "MA11":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Total Mail Count]" };
                        break;

                    case "Conversation_Reports":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Number of Received Mails]", "[Number of Responded Mails]", "[Number of Mails without Responses]", "[Number of Mails within the Response Time limit]", "[Number of Mails exceeding the Response Time limit]" };
                        break;

                    case "MAS1":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (Bytes)]","[Message Size (KB)]","[Message Size (MB)]" };
                        break;
                    case "MAS2":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Total Mail Size(MB)]"};
                        break;

                    case "MAA1":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Total Attachment Count]" };
                        break;

                    case "MAA2":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Total Message Count]","[Total Message Size (KB)]" };
                        break;

                    case "MAA3":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]","[Attachment File Name]", "[Total Attachment Count]","[Total Attachment Size (KB)]"};
                        break;

                    case "MAA5":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (KB)]", "[Attachment File Name]", "[Attachment Size (KB)]" };
                        break;

                    case "MAA4":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (KB)]", "[Attachment File Name]", "[Attachment File Extension]", "[Attachment Size (KB)]" };
                        break;

                    case "lbiRoomGeneral":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Automate Processing]", "[Allow Conflicts]", "[Booking Window (in Days)]", "[Maximum Duration (in Hours)]", "[Allow Repeating Meetings]", "[Schedule Only During Work Hours]", "[Add Organizer to Subject]", "[Delete Non Calendar Items]", "[Delegates]" };
                        break;
                    case "lbiRoomUsage":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Subject]", "[Organizer]", "[Created Date]", "[Start Date]", "[End Date]", "[Duration (in Hours)]", "[Location]", "[Required Attendees]", "[Optional Attendees]", "[Is Reminder Set]", "[Reminder Date]", "[Is Canceled]", "[Is Meeting]", "[Is Online Meeting]", "[Is Recurring]" };
                        break;
                    case "lbiRoomTopUsers":
                        distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Total Count]" };
                        break;
                    // With an empty range no branch assigns, so distinctFields stays null and the
                    // caller gets an empty array from GetFilteredFields.
                    case "Mails_ON_Nw_Hours":
                        if (!string.IsNullOrEmpty(strMailVolumeTimeRange))
                        {
                            if (strMailVolumeTimeRange.ToLower() == "hour of day")
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]",
                                                  "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Mail Count]" };
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day" || strMailVolumeTimeRange.ToLower() == "week")
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Date]", "[Total Mail Count]" };
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day of week")
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Date]", "[Sunday]", "[Monday]", "[Tuesday]", "[Wednesday]", "[Thursday]", "[Friday]", "[Saturday]", "[Total Mail Count]" };
                            }
                            else
                            {
                                distinctFields = new string[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Sent Time]", "[Received Time]", "[Modified Time]", "[Created Time]", "[From]", "[To]", "[Cc]", "[Bcc]", "[Subject]", "[Attachments]" };
                            }
                        }
                        break;
                }
			}
			catch(Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME,"GetFieldsForRecipientTableName()",ex.Message);
			}
			// A ReportID that matches no case also leaves distinctFields null, with the same empty
			// result.
			return GetFilteredFields(distinctFields);
		}
		
		/// <summary>
		/// Copies the array into a new one. A null array makes the foreach throw; the exception is
		/// logged and an empty array is returned, so callers never receive null.
		/// </summary>
		string[] GetFilteredFields(string[] fieldsarray)
		{
			var res = new List<string>();
			try
			{
				foreach(string str in fieldsarray)
				{
					res.Add(str);
				}
			}catch(Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("frmfilter","getfilteredfields",ex.Message);
			}
			return res.ToArray();
		}
		/// <summary>
		/// Maps the report category and id to the table the report reads. Each matching case adds
		/// one name, "group_traffic_logs" adds GroupTrafficData for any id, and unmatched input
		/// leaves the list empty. For MA7, a non-empty range other than the three known values also
		/// adds nothing.
		/// </summary>
		public void GetTableNames(string ReportId, string ReportCategory, string ReportName, out List<string> TableNames) {
            TableNames = new List<string>();
            if(ReportCategory == "lstMailVolumeReport")
            {
                switch(ReportId)
                {
                    case "mailinbound":
                    case "mailoutbound":
                    case "mailinoutbound":
                        TableNames.Add("tblInboundOutboundVolume");
                        break;
                    case "MA1":
                        TableNames.Add("tblMailVolumebySubject");
                        break;
                    case "MA2":
                        if (strVolumeSizeRangeDistribution.ToLower() == "show item count with distribution sub-range size")
                        {
                            TableNames.Add("tblMailVolumebyDistributionSize");
                        }
                        else
                        {
                            TableNames.Add("tblMailVolumebyCustomSize");
                        }                      
                        break;
                    case "MA3":
                        TableNames.Add("tblMailVolumebyBodyKeywords");
                        break;
                    case "MA4":
                        TableNames.Add("tblMailFoldersRecipientsCount");
                        break;
                    case "MA5":
                        TableNames.Add("tblMailVolumeReadUnreadCount");
                        break;
                    case "MA6":
                        TableNames.Add("tblMailVolumeImportanceCount");
                        break;
                    case "MA7":
                        if (!string.IsNullOrEmpty(strMailVolumeTimeRange))
                        {
                            if (strMailVolumeTimeRange.ToLower() == "hour of day")
                            {
                                TableNames.Add("tblMailFoldersTimeHoursVolumeCount");
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day" || strMailVolumeTimeRange.ToLower() == "week")
                            {
                                TableNames.Add("tblMailFoldersTimeDailyVolumeCount");
                            }
                            else if (strMailVolumeTimeRange.ToLower() == "day of week")
                            {
                                TableNames.Add("tblMailFoldersTimeDayOfWeekVolumeCount");
                            }
                        }
                        else
                        {
                            TableNames.Add("tblMailFoldersVolumeCount");
                        }
                        break;
                    case "MA8":
                        TableNames.Add("tblTopUsersbyMailboxCountandSize");
                        break;
                    case "MA9":
                    case "MA10":
                    case "MA11":
                        TableNames.Add("tblTopSendersReceiversbyMailCount");
                        break;
                    case "Conversation_Reports":
                        TableNames.Add("TBL_InboxConversation_Analytics");
                        break;
                    case "MA12":
                        TableNames.Add("TblMailsOnNonWorkingHours");
                        break;
                    case "Mails_ON_Nw_Hours":
                        TableNames.Add("TblMailsOnNonWorkingHours");
                        break;
                }
            }
            else if(ReportCategory == "lstMailSizeReport")
            {
                switch(ReportId)
                {
                    case "MAS1":
                        TableNames.Add("tblMailSizebyMessageSubject");
                        break;
                    case "MAS2":
                        TableNames.Add("tblTopUsersbyMailboxCountandSize");
                        break;
                }
            }
            else if(ReportCategory == "lstMailAttachmentReports")
            {
                switch(ReportId)
                {
                    case "MAA1":
                        TableNames.Add("tblMailVolumebyAttachments");
                        break;
                    case "MAA2":
                        TableNames.Add("tblMailAttachmentsbySubject");
                        break;
                    case "MAA3":
                        TableNames.Add("tblMailAttachmentsbyFileName");
                        break;
                    case "MAA4":
                    case "MAA5":
                        TableNames.Add("tblMailAttachmentsbyKeywords");
                        break;
                }
            }
            else if(ReportCategory == "lstResourceMailbox")
            {
                switch(ReportId)
                {
                    case "lbiRoomGeneral":
                        TableNames.Add("tblRoomDetails_1");
                        break;
                    case "lbiRoomUsage":

                        TableNames.Add("tblRoomEvents_1");

                        break;
                    case "lbiRoomTopUsers":
                        TableNames.Add("tblTopUsersONResourceMailBox");
                        break;
                }
            }
            else if(ReportCategory == "group_traffic_logs")
            {
                TableNames.Add("GroupTrafficData");
            }
        }

		/// <summary>
		/// cmdOK carries DialogResult.OK, so the dialog closes after this handler unless
		/// DialogResult is reset to None, as the parenthesis check does.
		/// </summary>
		void cmdOK_Click(object sender, System.EventArgs e) {
            try {
                sFilter = true;
                string filterStr = "";
                int i = 0;
                // Joins every stored condition, for example "([Type] = 'Inbox'" and " OR [Type] =
                // 'Sent')", into one string for the count check.
                for(; i <= lbFilter.Items.Count - 1; i++) {
                    filterStr = filterStr + lbFilter.Items[i].ToString();
                }
                // Removing every "(" and removing every ")" give equal lengths only when both
                // characters occur equally often. "(a OR b" loses one character to the first
                // removal and none to the second, so the lengths differ by one and the save is
                // refused. Only counts are compared, not order.
                if(filterStr.Replace("(", "").Length != filterStr.Replace(")", "").Length) {
                    MessageBox.Show("Mismatched Parentheses.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    sFilter = false;
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                    return;
                } else {
                    // Existing rows for this report are deleted first so the insert below replaces
                    // them; rows for other report ids are untouched.
                    MailSuite.Support.Common.ExecuteQuery("DELETE FROM Filter_2 WHERE [Report ID] = '" + EscapeQuotes(MailSuite.Support.Valuestore.ReportId) + "'", SQLcon, MSAcon, SQLiteCon, MailSuite.Support.Valuestore.DBType, "FrmFilter-cmdOk_Click()");
                    filterStr = string.Empty;
                    i = 0;
                    for(; i <= lbFilter.Items.Count - 1; i++) {
                        string filter = lbFilter.Items[i].ToString();
                        // Quotes are doubled so the condition fits inside the INSERT literal:
                        // [Type] = 'Inbox' is written as [Type] = ''Inbox'' and stored as [Type] =
                        // 'Inbox'.
                        filter = filter.Replace("'", "''");
                        filterStr = filterStr + filter;
                    }
                    // With an empty list only the delete runs, so OK clears the saved filter for
                    // this report.
                    if(!string.IsNullOrEmpty(filterStr)) {
                        // Values are given by position without a column list: report id, report
                        // name, user name, then all conditions joined into one string. Reloading
                        // therefore yields a single list row holding the whole filter.
                        MysquleryHr = "insert into Filter_2 values('" + EscapeQuotes(MailSuite.Support.Valuestore.ReportId) + "','" + EscapeQuotes(MailSuite.Support.Valuestore.ReportName) + "','" + EscapeQuotes(MailSuite.Support.Valuestore.UserName) + "','" + filterStr + "')";
                        MailSuite.Support.Common.ExecuteQuery(MysquleryHr, SQLcon, MSAcon, SQLiteCon, MailSuite.Support.Valuestore.DBType, "FrmFilter-cmdOk_Click()");
                    }
                    Close();
                }
            } catch(Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "cmdOk-Click", ex.Message);
            }
        }
		
		/// <summary>
		/// Wired to cboOperator; hides the value box and its label for "Is Null" and "Is Not Null",
		/// which take no value.
		/// </summary>
		void cboAdd_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(cboOperator.Text == "Is Null" || cboOperator.Text == "Is Not Null")
			{
				cboData.Visible = false;
				lblFieldValue.Visible = false;
			}
			else
			{
				cboData.Visible = true;
				lblFieldValue.Visible = true;
			}
		}
		
		/// <summary>
		/// Returns a type code for one column: 0 for text, 1 for int, float or double, 2 for dates,
		/// 3 for bit or boolean. A closed connection, no rows, an unlisted type or any exception
		/// leaves the result at 0.
		/// </summary>
		public short GetDataTypeForFieldName(string strTableName, string strFieldName, SqlConnection connection,OleDbConnection oledbconn,System.Data.SQLite.SQLiteConnection Sqliteconn,short DBType)
		{
			short result = 0;
			try
			{
				if (DBType == (short)DBTypes.MSACCESS)
				{
					OleDbDataReader dr = null;
					if (oledbconn.State == ConnectionState.Open)
					{
						// For Access the column itself is selected and the .NET type of its first
						// value is used; System.Int32 lowercases to "system.int32" and gives 1. An
						// empty table returns no rows and the result stays 0.
						dr = Common.OpenOleDataReaderWithQuery("SELECT [" + strFieldName + "] FROM " + strTableName, oledbconn, true, "GetDataTypeForFieldName");
						if (dr != null && dr.HasRows)
						{
							while (dr.Read())
							{
								switch (dr.GetFieldType(0).ToString().ToLower())
								{
									case "system.string":
										result = 0;
										break;

									case "longtext":
										result = 0;
										break;

									case "integer":
										result = 1;
										break;

									case "datetime":
										result = 2;
										break;

									case "bit":
										result = 3;
										break;

									case "system.int32":
									case "system.double":
										result = 1;
										break;

									case "system.datetime":
										result = 2;
										break;

									case "system.boolean":
										result = 3;
										break;
								}
								// The reader is closed and the loop left after the first row, so
								// only one row is ever inspected.
								dr.Close();
								break;
							}
						}
					}
					else
						ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "GetDataTypeForFieldName()", "ConnectionObjectOpen failed-Mdb");
				}
				else if (DBType == (short)DBTypes.SQLSERVER)
				{
					SqlDataReader dr = null;
					if (connection.State == ConnectionState.Open)
					{
						// Reads the declared type name of the named column from SQL Server's
						// sys.columns joined to sys.types, then maps nvarchar, int, float,
						// datetime and bit.
						dr = Common.OpenDataReaderWithQuery("SELECT c.name ,c.column_id, t.name AS type_name, c.max_length FROM sys.columns AS c JOIN sys.types AS t ON c.user_type_id=t.user_type_id WHERE c.object_id = OBJECT_ID(" + Common.Quotes(strTableName) + ") AND c.name =" + Common.Quotes(strFieldName) + "ORDER BY c.column_id", connection, "GetDataTypeForFieldName");
						if (dr != null && dr.HasRows)
						{
							while (dr.Read())
							{
								switch (dr["type_name"].ToString().ToLower())
								{
									case "nvarchar":
										result = 0;
										break;

									case "int":
									case "float":
										result = 1;
										break;

									case "datetime":
										result = 2;
										break;

									case "bit":
										result = 3;
										break;
								}
								dr.Close();
								break;
							}
						}
					}
					else
						ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "GetDataTypeForFieldName()", "ConnectionObjectOpen failed-SQL");
				}
                else if(DBType == (short)DBTypes.SQLITE)
                {
                    System.Data.SQLite.SQLiteDataReader dr = null;
                    if(Sqliteconn.State == ConnectionState.Open)
                    {
                        // Sends the same catalog query text as the SQL Server branch through the
                        // SQLite reader and applies the same type-name mapping.
                        dr = Common.OpenLiteDataReaderWithQuery("SELECT c.name ,c.column_id, t.name AS type_name, c.max_length FROM sys.columns AS c JOIN sys.types AS t ON c.user_type_id=t.user_type_id WHERE c.object_id = OBJECT_ID(" + Common.Quotes(strTableName) + ") AND c.name =" + Common.Quotes(strFieldName) + "ORDER BY c.column_id", Sqliteconn, "GetDataTypeForFieldName");
                        if(dr != null && dr.HasRows)
                        {
                            while(dr.Read())
                            {
                                switch(dr["type_name"].ToString().ToLower())
                                {
                                    case "nvarchar":
                                        result = 0;
                                        break;

                                    case "int":
                                    case "float":
                                        result = 1;
                                        break;

                                    case "datetime":
                                        result = 2;
                                        break;

                                    case "bit":
                                        result = 3;
                                        break;
                                }
                                dr.Close();
                                break;
                            }
                        }
                    }
                    else
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "GetDataTypeForFieldName()", "ConnectionObjectOpen failed-SQL");
                }
            }
			catch (Exception ex)
			{
			}
			return result;
		}
		/// <summary>
		/// With x = 0 it works out the report table and the field's type code, stores the code in
		/// DATA_TYPE and builds a select of that column. With x = 1 it reads this report's saved
		/// conditions from Filter_2 into both lists. Rows are read only for x = 1, and exceptions
		/// are swallowed.
		/// </summary>
		void LoadDataFromDB(int x)
		{
			string strQuery = string.Empty;
			try
			{
				string strField;
				string resTable;
				switch (x)
				{
					case 0:
						strField = cboField.Text;
						strField = strField.Replace("[", string.Empty);
						strField = strField.Replace("]", string.Empty);
						// Derived name, for example category "lstMailVolumeReport" and id "MA1"
						// give "tblReport_lstMailVolumeReport_MA1". The Other and License ids
						// below map to fixed names instead, and an unlisted id in those categories
						// keeps the derived name.
						resTable = "tblReport_" + MailSuite.Support.Valuestore.ReportCategory + "_" + MailSuite.Support.Valuestore.ReportId;
						if (MailSuite.Support.Valuestore.ReportCategory == "Other" || MailSuite.Support.Valuestore.ReportCategory == "License")
						{
							if (MailSuite.Support.Valuestore.ReportId == "OT1")
							{
								resTable = "OtherMailboxActivity";
							}
							else if (MailSuite.Support.Valuestore.ReportId == "OT2")
							{
								resTable = "OtherGroupActivity";
							}
							else if (MailSuite.Support.Valuestore.ReportId == "OT3")
							{
								resTable = "OtherMailboxUsage";
							}
							else if (MailSuite.Support.Valuestore.ReportId == "OT4")
							{
								resTable = "OtherMailboxDetailUsage";
							}
							else if (MailSuite.Support.Valuestore.ReportId == "L1")
							{
								resTable = "LicenseinfoOrganization_1";
							}
							else if (MailSuite.Support.Valuestore.ReportId == "L2")
							{
								resTable = "LicenseinfoUsers_2";
							}
							else if (MailSuite.Support.Valuestore.ReportId == "L3")
							{
								resTable = "LicenseinfoUsersByLicense_1";
							}
							else if (MailSuite.Support.Valuestore.ReportId == "L4")
							{
								resTable = "LicenseCountbyLicenseType_1";
							}
						}
						// Updates the shared DATA_TYPE that ValidateInput and AddToFilter read.
						DATA_TYPE = GetDataTypeForFieldName(resTable, strField, SQLcon, MSAcon, SQLiteCon, MailSuite.Support.Valuestore.DBType);
						strQuery = "select ";
						// DISTINCT is added only for text columns, so a text field Type gives
						// "select DISTINCT [Type] from" followed by the table.
						if (DATA_TYPE == (short)FilterDataTypes.TEXT)
							strQuery += "DISTINCT ";
						strQuery = strQuery + "[" + strField + "] from " + resTable;
						break;
					case 1:
						// The report id is escaped because it is placed inside a quoted literal.
						strQuery = "Select [Report Condition] from Filter_2 Where [Report Id] = '" + EscapeQuotes(MailSuite.Support.Valuestore.ReportId) + "'";
						break;
				}

				// Opens a reader on SQLcon for either query; a null reader is logged and nothing
				// else happens.
				SqlDataReader dr = Common.OpenDataReaderWithQuery(strQuery, SQLcon, "LoadDataFromDB");
				if (dr == null)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "LoadDataFromDB() ", "First RecordsetObjectOpen failed");
				}
				else if (dr.HasRows && x != 0)
				{
					if (x == 1)
					{
						// The lists are cleared only when saved rows exist, so a report without a
						// saved filter keeps whatever the lists already held.
						lbFilter.Items.Clear();
						lbDisplayFilter.Items.Clear();
						while (dr.Read())
						{
							lbFilter.Items.Add(dr["Report Condition"].ToString());
							string origfltr = dr["Report Condition"].ToString();
							// The stored form keeps the T0./T1./T2. aliases and the displayed form
							// drops them, so " AND T1.[Type] = 'x'" is shown as " AND [Type] =
							// 'x'". Replace removes these prefixes anywhere in the text, including
							// inside values.
							origfltr = origfltr.Replace("T0.", "");
							origfltr = origfltr.Replace("T1.", "");
							origfltr = origfltr.Replace("T2.", "");
							lbDisplayFilter.Items.Add(origfltr);
						}
					}
				}
				// Closing releases the reader before the connection is used again.
				if (dr != null)
				{
					dr.Close();
					dr = null;
				}
			}
			catch (Exception ex)
			{
			}
		}
        /// <summary>
        /// Same steps as LoadDataFromDB, but the query runs on SQLiteCon through the SQLite reader.
        /// </summary>
        void LoadDataFromSQLiteDB(int x) {
            string strQuery = string.Empty;
            try {
                string strField;
                string resTable;
                switch(x) {
                    case 0:
                    strField = cboField.Text;
                    strField = strField.Replace("[", string.Empty);
                    strField = strField.Replace("]", string.Empty);
                    resTable = "tblReport_" + MailSuite.Support.Valuestore.ReportCategory + "_" + MailSuite.Support.Valuestore.ReportId;
                    if(MailSuite.Support.Valuestore.ReportCategory == "Other" || MailSuite.Support.Valuestore.ReportCategory == "License") {
                        if(MailSuite.Support.Valuestore.ReportId == "OT1") {
                            resTable = "OtherMailboxActivity";
                        } else if(MailSuite.Support.Valuestore.ReportId == "OT2") {
                            resTable = "OtherGroupActivity";
                        } else if(MailSuite.Support.Valuestore.ReportId == "OT3") {
                            resTable = "OtherMailboxUsage";
                        } else if(MailSuite.Support.Valuestore.ReportId == "OT4") {
                            resTable = "OtherMailboxDetailUsage";
                        } else if(MailSuite.Support.Valuestore.ReportId == "L1") {
                            resTable = "LicenseinfoOrganization_1";
                        } else if(MailSuite.Support.Valuestore.ReportId == "L2") {
                            resTable = "LicenseinfoUsers_2";
                        } else if(MailSuite.Support.Valuestore.ReportId == "L3") {
                            resTable = "LicenseinfoUsersByLicense_1";
                        } else if(MailSuite.Support.Valuestore.ReportId == "L4") {
                            resTable = "LicenseCountbyLicenseType_1";
                        }
                    }
                    DATA_TYPE = GetDataTypeForFieldName(resTable, strField, SQLcon, MSAcon, SQLiteCon, MailSuite.Support.Valuestore.DBType);
                    strQuery = "select ";
                    if(DATA_TYPE == (short)FilterDataTypes.TEXT)
                        strQuery += "DISTINCT ";
                    strQuery = strQuery + "[" + strField + "] from " + resTable;
                    break;
                    case 1:
                    strQuery = "Select [Report Condition] from Filter_2 Where [Report Id] = '" + EscapeQuotes(MailSuite.Support.Valuestore.ReportId) + "'";
                    break;
                }

                System.Data.SQLite.SQLiteDataReader dr = Common.OpenLiteDataReaderWithQuery(strQuery, SQLiteCon, "LoadDataFromSQLiteDB");
                if(dr == null) {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "LoadDataFromSQLiteDB() ", "First RecordsetObjectOpen failed");
                } else if(dr.HasRows && x != 0) {
                    if(x == 1) {
                        lbFilter.Items.Clear();
                        lbDisplayFilter.Items.Clear();
                        while(dr.Read()) {
                            lbFilter.Items.Add(dr["Report Condition"].ToString());
                            string origfltr = dr["Report Condition"].ToString();
                            origfltr = origfltr.Replace("T0.", "");
                            origfltr = origfltr.Replace("T1.", "");
                            origfltr = origfltr.Replace("T2.", "");
                            lbDisplayFilter.Items.Add(origfltr);
                        }
                    }
                }
                if(dr != null) {
                    dr.Close();
                    dr = null;
                }
            } catch(Exception ex) {
            }
        }
        /// <summary>
        /// Same steps as LoadDataFromDB, but the query runs on MSAcon through the OleDb reader.
        /// </summary>
        void LoadDataFromMDB(int x) {
            string strQuery = string.Empty;
            try {
                string strField;
                string resTable;
                switch(x) {
                    case 0:
                    strField = cboField.Text;
                    strField = strField.Replace("[", string.Empty);
                    strField = strField.Replace("]", string.Empty);
                    resTable = "tblReport_" + MailSuite.Support.Valuestore.ReportCategory + "_" + MailSuite.Support.Valuestore.ReportId;
                    if(MailSuite.Support.Valuestore.ReportCategory == "Other" || MailSuite.Support.Valuestore.ReportCategory == "License") {
                        if(MailSuite.Support.Valuestore.ReportId == "OT1") {
                            resTable = "OtherMailboxActivity";
                        } else if(MailSuite.Support.Valuestore.ReportId == "OT2") {
                            resTable = "OtherGroupActivity";
                        } else if(MailSuite.Support.Valuestore.ReportId == "OT3") {
                            resTable = "OtherMailboxUsage";
                        } else if(MailSuite.Support.Valuestore.ReportId == "OT4") {
                            resTable = "OtherMailboxDetailUsage";
                        } else if(MailSuite.Support.Valuestore.ReportId == "L1") {
                            resTable = "LicenseinfoOrganization_1";
                        } else if(MailSuite.Support.Valuestore.ReportId == "L2") {
                            resTable = "LicenseinfoUsers_2";
                        } else if(MailSuite.Support.Valuestore.ReportId == "L3") {
                            resTable = "LicenseinfoUsersByLicense_1";
                        } else if(MailSuite.Support.Valuestore.ReportId == "L4") {
                            resTable = "LicenseCountbyLicenseType_1";
                        }
                    }
                    DATA_TYPE = GetDataTypeForFieldName(resTable, strField, SQLcon, MSAcon, SQLiteCon, MailSuite.Support.Valuestore.DBType);
                    strQuery = "select ";
                    if(DATA_TYPE == (short)FilterDataTypes.TEXT)
                        strQuery += "DISTINCT ";
                    strQuery = strQuery + "[" + strField + "] from " + resTable;
                    break;
                    case 1:
                    strQuery = "Select [Report Condition] from Filter_2 Where [Report Id] = '" + EscapeQuotes(MailSuite.Support.Valuestore.ReportId) + "'";
                    break;
                }

                OleDbDataReader dr = Common.OpenOleDataReaderWithQuery(strQuery, MSAcon, true, "LoadDataFromMDB");
                if(dr == null) {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MODULE_NAME, "LoadDataFromMDB() ", "First RecordsetObjectOpen failed");

                } else if(dr.HasRows && x != 0) {
                    if(x == 1) {
                        lbFilter.Items.Clear();
                        lbDisplayFilter.Items.Clear();
                        while(dr.Read()) {
                            lbFilter.Items.Add(dr["Report Condition"].ToString());
                            string origfltr = dr["Report Condition"].ToString();
                            origfltr = origfltr.Replace("T0.", "");
                            origfltr = origfltr.Replace("T1.", "");
                            origfltr = origfltr.Replace("T2.", "");
                            lbDisplayFilter.Items.Add(origfltr);
                        }
                    }
                }
                if(dr != null) {
                    dr.Close();
                    dr = null;
                }
            } catch(Exception ex) {
            }
        }
		/// <summary>
		/// Removes rows from the end down so each index stays valid, taking the same index from
		/// both lists to keep them aligned. OK and Clear keep their enabled state, so pressing OK
		/// after a clear deletes the saved filter.
		/// </summary>
		void cmdClearFilter_Click(object sender, System.EventArgs e)
		{
			if(lbFilter.Items.Count != 0)
			{
				for(int i = lbFilter.Items.Count - 1; i >= 0; i--)
				{
					lbFilter.Items.RemoveAt(i);
					lbDisplayFilter.Items.RemoveAt(i);
				}
			}
			if(lbFilter.Items.Count == 0)
			{
				cmdORToFilter.Enabled = false;
				cmdAdd.Text = "&ADD To Filter";
			}
			else
			{
				cmdORToFilter.Enabled = true;
				cmdAdd.Text = "&AND To Filter";
			}
		}
		
		void cboField_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}
		
		/// <summary>
		/// Adds the condition with AND; the label reads ADD while the list is empty because the
		/// first condition gets no conjunction.
		/// </summary>
		void cmdAdd_Click(object sender, System.EventArgs e)
		{
			AddToFilter("AND");
			if(lbFilter.Items.Count == 0)
			{
				cmdORToFilter.Enabled = false;
				cmdAdd.Text = "&ADD To Filter";
			}
			else
			{
				cmdORToFilter.Enabled = true;
				cmdAdd.Text = "&AND To Filter";
			}
		}
		
		/// <summary>
		/// Checks the value against DATA_TYPE; an empty argument means cboData's trimmed text.
		/// Dates and text always pass, and booleans must be exactly "True" or "False". Numbers must
		/// parse with the invariant culture and be finite, so "1.5" and "2e3" pass while "1,5" and
		/// "abc" fail. Unknown codes pass.
		/// </summary>
		bool ValidateInput(string txtb)
		{
			string strquoted;
			bool res = true;
			if(txtb == "")
			{
				strquoted = cboData.Text.Trim();
			}
			else
			{
				strquoted = txtb;
			}
			switch(DATA_TYPE)
			{
				case (short)FilterDataTypes.DATETIME:
					res = true;
					break;
				case (short)FilterDataTypes.BOOLEAN:
					if(strquoted == "True" || strquoted == "False")
					{
						res = true;
					}
					else
					{
						res = false;
					}
					break;
				case (short)FilterDataTypes.NUMERIC:
					double number;
					res = double.TryParse(strquoted, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
						&& !double.IsNaN(number) && !double.IsInfinity(number);
					break;
				case (short)FilterDataTypes.TEXT:
					res = true;
					break;
			}
			// Null tests need no value, so they pass whatever the value box holds.
			if(cboOperator.Text == "Is Null" || cboOperator.Text == "Is Not Null")
			{
				res = true;
			}
			return res;
		}
		/// <summary>
		/// Turns the selected field, operator and value into one condition and inserts it into both
		/// lists at the same index; the stored text may carry a table alias and the display text
		/// does not. Invalid input shows a message and changes neither list.
		/// </summary>
		void AddToFilter(string strConj)
		{
			string strtest;
			int i;
			string strOperator = string.Empty;
			string strreportname = string.Empty;
			string strdata = string.Empty;

            List<string> lstTableName;
            string resTable = null;
            string[] tableNames = null;            
            GetTableNames(MailSuite.Support.Valuestore.ReportId, MailSuite.Support.Valuestore.ReportCategory, MailSuite.Support.Valuestore.ReportName, out lstTableName);
            tableNames = lstTableName.ToArray();

            // When the report maps to more than one table, the first table whose column list
            // contains the selected field sets the report name and the alias. A field found in the
            // second table gives "T1." and that table's name; only the first three tables produce
            // an alias.
            if (lstTableName.Count > 1)
            {
                for (int tableCount = 0; tableCount <= tableNames.Length - 1; tableCount++)
                {
                    string[] distinctField = GetFieldsForRecipientTableName(tableNames[tableCount], MailSuite.Support.Valuestore.ReportId, MailSuite.Support.Valuestore.ReportCategory);

                    for (int l = 0; l <= distinctField.Length - 1; l++)
                    {
                        if (cboField.Text.Trim() == distinctField[l])
                        {
                            if (tableCount == 0)
                            {
                                strreportname = tableNames[0];
                                resTable = "T" + tableCount + ".";
                                break;
                            }
                            else if (tableCount == 1)
                            {
                                strreportname = tableNames[1];
                                resTable = "T" + tableCount + ".";
                                break;
                            }
                            else if (tableCount == 2)
                            {
                                strreportname = tableNames[2];
                                resTable = "T" + tableCount + ".";
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(resTable))
                            break;
                    }
                    if (!string.IsNullOrEmpty(resTable))
                        break;
                }
            }
            else if (tableNames.Length > 0)
                strreportname = tableNames[0];

            // Brackets are stripped for the type lookup, so "[Total Mail Count]" becomes "Total
            // Mail Count"; the condition text keeps the brackets.
            strdata = cboField.Text.Trim();
            strdata = strdata.Replace("[", string.Empty);
            strdata = strdata.Replace("]", string.Empty);
            // Only the Access path refreshes DATA_TYPE here; for other databases the value left by
            // the last lookup is used.
            if(MailSuite.Support.Valuestore.DBType == (short)DBTypes.MSACCESS)
            {
                DATA_TYPE = GetDataTypeForFieldName(strreportname, strdata, SQLcon, MSAcon, SQLiteCon, MailSuite.Support.Valuestore.DBType);
            }

            if (ValidateInput(""))
			{
				// Quotes in the value are doubled before it goes into the literal.
				strtest = cboData.Text.Trim().Replace("'", "''");
				// The first condition gets no conjunction; later ones start with " AND " or " OR
				// ", which Open_Click and Delete_Click rely on.
				if(lbFilter.Items.Count == 0)
				{
					MysquleryHr = "";
					MysquleryHrFilter = "";
				}
				else
				{
					MysquleryHr = " " + strConj + " ";
					MysquleryHrFilter = " " + strConj + " ";
				}
				// Unmapped operator names pass through unchanged, so "Is Null" becomes the SQL
				// text itself.
				switch(cboOperator.Text)
				{
					case "Equals":
						strOperator = "=";
						break;
					case "Not Equals":
						strOperator = "<>";
						break;
					case "Contains":
						strOperator = "like";
						break;
					default:
						strOperator = cboOperator.Text;
						break;
				}
				
                if (lstTableName.Count > 1)
                {
                    // For example, alias "T0." with field [Type] and Equals gives "T0.[Type] = ".
                    MysquleryHr = MysquleryHr + resTable + cboField.Text.Trim() + " " + strOperator + " ";
                }
                else
                {
                    MysquleryHr = MysquleryHr + cboField.Text.Trim() + " " + strOperator + " ";
                }

				// Example: field [Type], Equals and value O'Neil on a text column give "[Type] =
				// 'O''Neil'"; added as a second condition with OR, the display text is " OR [Type]
				// = 'O''Neil'".
				MysquleryHrFilter = MysquleryHrFilter + cboField.Text.Trim() + " " + strOperator + " ";
				// Contains wraps the value in % and always quotes it as text whatever DATA_TYPE
				// says, so abc becomes like '%abc%'.
				if(cboOperator.Text == "Contains")
				{
					strtest = "%" + strtest + "%";
				}
				// Dates get single quotes on SQL Server and SQLite and # delimiters on Access;
				// numbers and booleans go in unquoted, and unknown codes are quoted like text.
				switch(cboOperator.Text == "Contains" ? (short)FilterDataTypes.TEXT : DATA_TYPE)
				{
					case (short)FilterDataTypes.DATETIME:
						if(MailSuite.Support.Valuestore.DBType == (short)DBTypes.SQLSERVER)
						{
							strtest = "'" + strtest + "'";
						}else if(MailSuite.Support.Valuestore.DBType == (short)DBTypes.SQLITE) {
                            strtest = "'" + strtest + "'";
                        }
                        else
						{
							strtest = "#" + strtest + "#";
						}
						break;
					case (short)FilterDataTypes.TEXT:
						strtest = "'" + strtest + "'";
						break;
					case (short)FilterDataTypes.NUMERIC:
						break;
					case (short)FilterDataTypes.BOOLEAN:
						break;
					default:
						strtest = "'" + strtest + "'";
						break;
				}
				// Null tests drop the value, so the condition ends at the operator.
				if(cboOperator.Text == "Is Null" || cboOperator.Text == "Is Not Null")
				{
					strtest = "";
				}
				MysquleryHr += strtest;
				MysquleryHrFilter += strtest;
				// The new row goes after lbFilter's selected row, or at the end when nothing is
				// selected. lbFilter is hidden, so its selection changes only where this code sets
				// it, not when the user clicks in lbDisplayFilter.
				i = lbFilter.SelectedIndex;
				if(lbFilter.Items.Count > 0)
				{
					if(i == -1)
					{
						// Inserting at Count appends.
						lbFilter.Items.Insert(lbFilter.Items.Count, MysquleryHr);
						lbDisplayFilter.Items.Insert(lbDisplayFilter.Items.Count, MysquleryHrFilter);

                    }
                    else if(i == 0)
					{
						lbFilter.Items.Insert(i + 1, MysquleryHr);
						lbDisplayFilter.Items.Insert(i + 1, MysquleryHrFilter);
					}
					else
					{
						// Reselecting i keeps both lists pointing at the row the new one follows.
						lbFilter.Items.Insert(i + 1, MysquleryHr);
						lbFilter.SelectedIndex = i;
						lbDisplayFilter.Items.Insert(i + 1, MysquleryHrFilter);
						lbDisplayFilter.SelectedIndex = i;
					}
				}
				else
				{
					lbFilter.Items.Insert(0, MysquleryHr);
					lbDisplayFilter.Items.Insert(0, MysquleryHrFilter);
				}
			}
			else
			{
				MessageBox.Show("Invalid input. Enter valid data corresponding to the expected field value type.", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			// OK and Clear are enabled only while at least one condition exists.
			if(lbFilter.Items.Count == 0)
			{
				cmdOK.Enabled = false;
				cmdClearFilter.Enabled = false;
			}
			else
			{
				cmdOK.Enabled = true;
				cmdClearFilter.Enabled = true;
			}
		}
		
		/// <summary>
		/// Same as cmdAdd_Click but joins the condition with OR.
		/// </summary>
		void cmdORToFilter_Click(object sender, System.EventArgs e)
		{
			AddToFilter("OR");
		}
		/// <summary>
		/// Acts on the row selected in lbDisplayFilter and writes the result to the same index in
		/// both lists.
		/// </summary>
		void Open_Click(object sender, System.EventArgs e)
		{
			if(lbDisplayFilter.Items.Count > 0)
			{
				if(lbDisplayFilter.SelectedIndex > -1)
				{
					int Index = lbDisplayFilter.SelectedIndex;
					string cur = lbDisplayFilter.Items[Index].ToString();
					// The display text, not the stored text, is copied into both lists, so for
					// prefixed conditions the "T0."/"T1."/"T2." alias is lost from lbFilter after
					// editing a parenthesis.
					// The "(" goes after the row's leading " AND " or " OR ", so the condition stays valid SQL.
					string conj = cur.StartsWith(" AND ") ? " AND " : cur.StartsWith(" OR ") ? " OR " : "";
					// Example: " OR [Type] = 'x'" becomes " OR ([Type] = 'x'", and a first row
					// "[Type] = 'x'" becomes "([Type] = 'x'".
					lbDisplayFilter.Items[Index] = conj + "(" + cur.Substring(conj.Length);
					lbFilter.Items[Index] = conj + "(" + cur.Substring(conj.Length);
				}
			}
		}
		
		/// <summary>
		/// Appends ")" to the end of the selected row, after any value; as in Open_Click, lbFilter
		/// receives the display text.
		/// </summary>
		void Close1_Click(object sender, System.EventArgs e)
		{
			if(lbDisplayFilter.Items.Count > 0)
			{
				if(lbDisplayFilter.SelectedIndex > -1)
				{
					int Index = lbDisplayFilter.SelectedIndex;
					string cur = lbDisplayFilter.Items[Index].ToString();
					lbDisplayFilter.Items[Index] = cur + ")";
					lbFilter.Items[Index] = cur + ")";
				}
			}
		}
		
		/// <summary>
		/// Removes every "(" in the selected row, not just one, including any inside a quoted
		/// value, so " AND ((a = 1" becomes " AND a = 1".
		/// </summary>
		void DOpen_Click(object sender, System.EventArgs e)
		{
			if(lbDisplayFilter.Items.Count > 0)
			{
				if(lbDisplayFilter.SelectedIndex > -1)
				{
					int Index = lbDisplayFilter.SelectedIndex;
					string cur = lbDisplayFilter.Items[Index].ToString();
					cur = cur.Replace("(", string.Empty);
					lbDisplayFilter.Items[Index] = cur;
					lbFilter.Items[Index] = cur;
				}
			}
		}
		
		/// <summary>
		/// Removes every ")" in the selected row in the same way, writing the display text to both
		/// lists.
		/// </summary>
		void DClose_Click(object sender, System.EventArgs e)
		{
			if(lbDisplayFilter.Items.Count > 0)
			{
				if(lbDisplayFilter.SelectedIndex > -1)
				{
					int Index = lbDisplayFilter.SelectedIndex;
					string cur = lbDisplayFilter.Items[Index].ToString();
					cur = cur.Replace(")", string.Empty);
					lbDisplayFilter.Items[Index] = cur;
					lbFilter.Items[Index] = cur;
				}
			}
		}
		
		/// <summary>
		/// Deletes the selected row from both lists, then selects the row that took its place in
		/// both, or the new last row when the last one was removed.
		/// </summary>
		void Delete_Click(object sender, System.EventArgs e)
		{
			if(lbDisplayFilter.Items.Count > 0)
			{
				if(lbDisplayFilter.SelectedIndex > -1)
				{
					int Index = lbDisplayFilter.SelectedIndex;
					if(Index != -1)
					{
						// Row 0 is the only condition without a leading conjunction; removing it
						// while others remain would leave the next row starting with AND or OR.
						if(Index == 0 && lbDisplayFilter.Items.Count > 1)
						{
							MessageBox.Show("Cannot remove the first condition while there are conditions below it", Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
						else
						{
							lbDisplayFilter.Items.RemoveAt(Index);
							lbFilter.Items.RemoveAt(Index);
							// Example: with three rows, deleting index 2 leaves two, Index equals
							// the count and index 1 is selected; deleting index 1 selects the row
							// that moved up into index 1.
							if(lbDisplayFilter.Items.Count > 0 && Index <= lbDisplayFilter.Items.Count)
							{
								if(Index == lbDisplayFilter.Items.Count)
								{
									lbDisplayFilter.SelectedIndex = Index - 1;
									lbFilter.SelectedIndex = Index - 1;
								}
								else
								{
									lbDisplayFilter.SelectedIndex = Index;
									lbFilter.SelectedIndex = Index;
								}
							}
						}
					}
				}
			}
			// The label and the OR button follow the row count, as in the other handlers.
			if(lbDisplayFilter.Items.Count == 0)
			{
				cmdORToFilter.Enabled = false;
				cmdAdd.Text = "&ADD To Filter";
			}
			else
			{
				cmdORToFilter.Enabled = true;
				cmdAdd.Text = "&AND To Filter";
			}
		}
		/// <summary>
		/// Releases the designer container's components before the base form disposes its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
                if(components != null)
                    components.Dispose();
            }
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Designer layout. lbFilter is hidden, only four pixels tall, and holds the conditions in
		/// saved form, while lbDisplayFilter is the visible list the toolbar buttons act on. OK and
		/// Cancel carry DialogResult values, the toolbar items are added in the order the Load
		/// handler indexes them, and the Clear button is hidden.
		/// </summary>
		void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmAnalyticsFilter));
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.Clear = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.Delete = new System.Windows.Forms.ToolStripButton();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.fraSep = new System.Windows.Forms.GroupBox();
            this.DescriptionPanel = new System.Windows.Forms.Panel();
            this.lblWindowDesc = new System.Windows.Forms.Label();
            this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tbFilter = new System.Windows.Forms.ToolStrip();
            this.Open = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.Close1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.DOpen = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.DClose = new System.Windows.Forms.ToolStripButton();
            this.cmdClearFilter = new System.Windows.Forms.Button();
            this.cboField = new System.Windows.Forms.ComboBox();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdORToFilter = new System.Windows.Forms.Button();
            this.cmdAdd = new System.Windows.Forms.Button();
            this.lbFilter = new System.Windows.Forms.ListBox();
            this.cboOperator = new System.Windows.Forms.ComboBox();
            this.lblFieldValue = new System.Windows.Forms.Label();
            this.lblOperator = new System.Windows.Forms.Label();
            this.lblFieldName = new System.Windows.Forms.Label();
            this.lbDisplayFilter = new System.Windows.Forms.ListBox();
            this.cboData = new System.Windows.Forms.TextBox();
            this.ImgListTools = new System.Windows.Forms.ImageList(this.components);
            this.DescriptionPanel.SuspendLayout();
            this.TableLayoutPanel1.SuspendLayout();
            this.tbFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "ToolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 24);
            // 
            // Clear
            // 
            this.Clear.AutoSize = false;
            this.Clear.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Clear.Name = "Clear";
            this.Clear.Size = new System.Drawing.Size(24, 22);
            this.Clear.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.Clear.ToolTipText = "Delete All";
            this.Clear.Visible = false;
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "ToolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            this.toolStripSeparator5.Visible = false;
            // 
            // Delete
            // 
            this.Delete.AutoSize = false;
            this.Delete.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Delete.Name = "Delete";
            this.Delete.Size = new System.Drawing.Size(24, 22);
            this.Delete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.Delete.ToolTipText = "Delete Condition";
            this.Delete.Click += new System.EventHandler(this.Delete_Click);
            // 
            // GroupBox1
            // 
            this.GroupBox1.Location = new System.Drawing.Point(-5, 109);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(441, 2);
            this.GroupBox1.TabIndex = 38;
            this.GroupBox1.TabStop = false;
            // 
            // fraSep
            // 
            this.fraSep.Dock = System.Windows.Forms.DockStyle.Top;
            this.fraSep.Location = new System.Drawing.Point(0, 34);
            this.fraSep.Name = "fraSep";
            this.fraSep.Size = new System.Drawing.Size(434, 2);
            this.fraSep.TabIndex = 37;
            this.fraSep.TabStop = false;
            // 
            // DescriptionPanel
            // 
            this.DescriptionPanel.BackColor = System.Drawing.Color.White;
            this.DescriptionPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.DescriptionPanel.Controls.Add(this.lblWindowDesc);
            this.DescriptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.DescriptionPanel.Location = new System.Drawing.Point(0, 0);
            this.DescriptionPanel.Name = "DescriptionPanel";
            this.DescriptionPanel.Size = new System.Drawing.Size(434, 34);
            this.DescriptionPanel.TabIndex = 36;
            // 
            // lblWindowDesc
            // 
            this.lblWindowDesc.BackColor = System.Drawing.Color.Transparent;
            this.lblWindowDesc.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblWindowDesc.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWindowDesc.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblWindowDesc.Location = new System.Drawing.Point(8, 2);
            this.lblWindowDesc.Name = "lblWindowDesc";
            this.lblWindowDesc.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblWindowDesc.Size = new System.Drawing.Size(398, 30);
            this.lblWindowDesc.TabIndex = 0;
            this.lblWindowDesc.Text = "Select the fields and the corresponding values to be filtered in the report";
            // 
            // TableLayoutPanel1
            // 
            this.TableLayoutPanel1.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Inset;
            this.TableLayoutPanel1.ColumnCount = 1;
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Controls.Add(this.tbFilter, 0, 0);
            this.TableLayoutPanel1.Location = new System.Drawing.Point(277, 114);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 1;
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Size = new System.Drawing.Size(154, 28);
            this.TableLayoutPanel1.TabIndex = 35;
            // 
            // tbFilter
            // 
            this.tbFilter.Dock = System.Windows.Forms.DockStyle.None;
            this.tbFilter.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tbFilter.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Open,
            this.toolStripSeparator1,
            this.Close1,
            this.toolStripSeparator2,
            this.DOpen,
            this.toolStripSeparator3,
            this.DClose,
            this.toolStripSeparator4,
            this.Delete,
            this.toolStripSeparator5,
            this.Clear});
            this.tbFilter.Location = new System.Drawing.Point(2, 2);
            this.tbFilter.Name = "tbFilter";
            this.tbFilter.Size = new System.Drawing.Size(147, 24);
            this.tbFilter.TabIndex = 10;
            // 
            // Open
            // 
            this.Open.AutoSize = false;
            this.Open.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Open.Name = "Open";
            this.Open.Size = new System.Drawing.Size(24, 22);
            this.Open.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.Open.ToolTipText = "Insert \'(\'";
            this.Open.Click += new System.EventHandler(this.Open_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "ToolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 24);
            // 
            // Close1
            // 
            this.Close1.AutoSize = false;
            this.Close1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.Close1.Name = "Close1";
            this.Close1.Size = new System.Drawing.Size(24, 22);
            this.Close1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.Close1.ToolTipText = "Insert \')\'";
            this.Close1.Click += new System.EventHandler(this.Close1_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "ToolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 24);
            // 
            // DOpen
            // 
            this.DOpen.AutoSize = false;
            this.DOpen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.DOpen.Name = "DOpen";
            this.DOpen.Size = new System.Drawing.Size(24, 22);
            this.DOpen.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.DOpen.ToolTipText = "Delete \'(\'";
            this.DOpen.Click += new System.EventHandler(this.DOpen_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "ToolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 24);
            // 
            // DClose
            // 
            this.DClose.AutoSize = false;
            this.DClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.DClose.Name = "DClose";
            this.DClose.Size = new System.Drawing.Size(24, 22);
            this.DClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.DClose.ToolTipText = "Delete \')\'";
            this.DClose.Click += new System.EventHandler(this.DClose_Click);
            // 
            // cmdClearFilter
            // 
            this.cmdClearFilter.BackColor = System.Drawing.SystemColors.Control;
            this.cmdClearFilter.Cursor = System.Windows.Forms.Cursors.Default;
            this.cmdClearFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdClearFilter.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdClearFilter.Location = new System.Drawing.Point(3, 247);
            this.cmdClearFilter.Name = "cmdClearFilter";
            this.cmdClearFilter.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cmdClearFilter.Size = new System.Drawing.Size(81, 23);
            this.cmdClearFilter.TabIndex = 34;
            this.cmdClearFilter.Text = "Cl&ear Filter";
            this.cmdClearFilter.UseVisualStyleBackColor = false;
            this.cmdClearFilter.Click += new System.EventHandler(this.cmdClearFilter_Click);
            // 
            // cboField
            // 
            this.cboField.BackColor = System.Drawing.SystemColors.Window;
            this.cboField.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboField.DropDownWidth = 180;
            this.cboField.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboField.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboField.Location = new System.Drawing.Point(3, 55);
            this.cboField.Name = "cboField";
            this.cboField.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboField.Size = new System.Drawing.Size(145, 21);
            this.cboField.TabIndex = 22;
            this.cboField.SelectedIndexChanged += new System.EventHandler(this.cboField_SelectedIndexChanged);
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = System.Drawing.SystemColors.Control;
            this.cmdCancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdCancel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdCancel.Location = new System.Drawing.Point(356, 247);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 31;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = false;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = System.Drawing.SystemColors.Control;
            this.cmdOK.Cursor = System.Windows.Forms.Cursors.Default;
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOK.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdOK.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdOK.Location = new System.Drawing.Point(276, 247);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.TabIndex = 30;
            this.cmdOK.Text = "&OK";
            this.cmdOK.UseVisualStyleBackColor = false;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdORToFilter
            // 
            this.cmdORToFilter.BackColor = System.Drawing.SystemColors.Control;
            this.cmdORToFilter.Cursor = System.Windows.Forms.Cursors.Default;
            this.cmdORToFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdORToFilter.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdORToFilter.Location = new System.Drawing.Point(331, 80);
            this.cmdORToFilter.Name = "cmdORToFilter";
            this.cmdORToFilter.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cmdORToFilter.Size = new System.Drawing.Size(100, 23);
            this.cmdORToFilter.TabIndex = 28;
            this.cmdORToFilter.Text = "O&R To Filter";
            this.cmdORToFilter.UseVisualStyleBackColor = false;
            this.cmdORToFilter.Click += new System.EventHandler(this.cmdORToFilter_Click);
            // 
            // cmdAdd
            // 
            this.cmdAdd.BackColor = System.Drawing.SystemColors.Control;
            this.cmdAdd.Cursor = System.Windows.Forms.Cursors.Default;
            this.cmdAdd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdAdd.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdAdd.Location = new System.Drawing.Point(220, 80);
            this.cmdAdd.Name = "cmdAdd";
            this.cmdAdd.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cmdAdd.Size = new System.Drawing.Size(105, 23);
            this.cmdAdd.TabIndex = 27;
            this.cmdAdd.Text = "&ADD To Filter";
            this.cmdAdd.UseVisualStyleBackColor = false;
            this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
            // 
            // lbFilter
            // 
            this.lbFilter.BackColor = System.Drawing.SystemColors.Window;
            this.lbFilter.Cursor = System.Windows.Forms.Cursors.Default;
            this.lbFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbFilter.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lbFilter.Location = new System.Drawing.Point(3, 149);
            this.lbFilter.Name = "lbFilter";
            this.lbFilter.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lbFilter.Size = new System.Drawing.Size(428, 4);
            this.lbFilter.TabIndex = 29;
            this.lbFilter.Visible = false;
            // 
            // cboOperator
            // 
            this.cboOperator.BackColor = System.Drawing.SystemColors.Window;
            this.cboOperator.Cursor = System.Windows.Forms.Cursors.Default;
            this.cboOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOperator.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboOperator.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboOperator.Location = new System.Drawing.Point(155, 55);
            this.cboOperator.Name = "cboOperator";
            this.cboOperator.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboOperator.Size = new System.Drawing.Size(102, 21);
            this.cboOperator.TabIndex = 24;
            this.cboOperator.SelectedIndexChanged += new System.EventHandler(this.cboAdd_SelectedIndexChanged);
            // 
            // lblFieldValue
            // 
            this.lblFieldValue.AutoSize = true;
            this.lblFieldValue.BackColor = System.Drawing.SystemColors.Control;
            this.lblFieldValue.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblFieldValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFieldValue.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFieldValue.Location = new System.Drawing.Point(258, 40);
            this.lblFieldValue.Name = "lblFieldValue";
            this.lblFieldValue.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblFieldValue.Size = new System.Drawing.Size(33, 13);
            this.lblFieldValue.TabIndex = 25;
            this.lblFieldValue.Text = "&Value";
            // 
            // lblOperator
            // 
            this.lblOperator.AutoSize = true;
            this.lblOperator.BackColor = System.Drawing.SystemColors.Control;
            this.lblOperator.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblOperator.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOperator.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblOperator.Location = new System.Drawing.Point(155, 40);
            this.lblOperator.Name = "lblOperator";
            this.lblOperator.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblOperator.Size = new System.Drawing.Size(51, 13);
            this.lblOperator.TabIndex = 23;
            this.lblOperator.Text = "Opera&tor";
            // 
            // lblFieldName
            // 
            this.lblFieldName.AutoSize = true;
            this.lblFieldName.BackColor = System.Drawing.SystemColors.Control;
            this.lblFieldName.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblFieldName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFieldName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFieldName.Location = new System.Drawing.Point(3, 40);
            this.lblFieldName.Name = "lblFieldName";
            this.lblFieldName.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblFieldName.Size = new System.Drawing.Size(29, 13);
            this.lblFieldName.TabIndex = 21;
            this.lblFieldName.Text = "&Field";
            // 
            // lbDisplayFilter
            // 
            this.lbDisplayFilter.BackColor = System.Drawing.SystemColors.Window;
            this.lbDisplayFilter.Cursor = System.Windows.Forms.Cursors.Default;
            this.lbDisplayFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbDisplayFilter.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lbDisplayFilter.Location = new System.Drawing.Point(3, 159);
            this.lbDisplayFilter.Name = "lbDisplayFilter";
            this.lbDisplayFilter.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lbDisplayFilter.Size = new System.Drawing.Size(428, 82);
            this.lbDisplayFilter.TabIndex = 39;
            // 
            // cboData
            // 
            this.cboData.Location = new System.Drawing.Point(263, 55);
            this.cboData.Name = "cboData";
            this.cboData.Size = new System.Drawing.Size(168, 20);
            this.cboData.TabIndex = 26;
            // 
            // ImgListTools
            // 
            this.ImgListTools.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImgListTools.ImageStream")));
            this.ImgListTools.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.ImgListTools.Images.SetKeyName(0, "");
            this.ImgListTools.Images.SetKeyName(1, "warn");
            this.ImgListTools.Images.SetKeyName(2, "Properties");
            this.ImgListTools.Images.SetKeyName(3, "Edit Server");
            this.ImgListTools.Images.SetKeyName(4, "New Server");
            this.ImgListTools.Images.SetKeyName(5, "Delete Server");
            this.ImgListTools.Images.SetKeyName(6, "Filter");
            this.ImgListTools.Images.SetKeyName(7, "ApplFilter1");
            this.ImgListTools.Images.SetKeyName(8, "EPrevious");
            this.ImgListTools.Images.SetKeyName(9, "ApplFilter");
            this.ImgListTools.Images.SetKeyName(10, "DFirst");
            this.ImgListTools.Images.SetKeyName(11, "DLast");
            this.ImgListTools.Images.SetKeyName(12, "DNext");
            this.ImgListTools.Images.SetKeyName(13, "DPrevious");
            this.ImgListTools.Images.SetKeyName(14, "EFirst");
            this.ImgListTools.Images.SetKeyName(15, "ELast");
            this.ImgListTools.Images.SetKeyName(16, "ENext");
            this.ImgListTools.Images.SetKeyName(17, "NewServer");
            this.ImgListTools.Images.SetKeyName(18, "DeleteServer");
            this.ImgListTools.Images.SetKeyName(19, "EditServer");
            this.ImgListTools.Images.SetKeyName(20, "SaveCR1");
            this.ImgListTools.Images.SetKeyName(21, "Customize");
            this.ImgListTools.Images.SetKeyName(22, "SaveCR");
            this.ImgListTools.Images.SetKeyName(23, "ShowTree");
            this.ImgListTools.Images.SetKeyName(24, "");
            this.ImgListTools.Images.SetKeyName(25, "Filter1");
            this.ImgListTools.Images.SetKeyName(26, "Filter2");
            this.ImgListTools.Images.SetKeyName(27, "Filter3");
            this.ImgListTools.Images.SetKeyName(28, "HideTree");
            this.ImgListTools.Images.SetKeyName(29, "Export_old");
            this.ImgListTools.Images.SetKeyName(30, "Print1");
            this.ImgListTools.Images.SetKeyName(31, "Print2");
            this.ImgListTools.Images.SetKeyName(32, "Print_old");
            this.ImgListTools.Images.SetKeyName(33, "NewReport1");
            this.ImgListTools.Images.SetKeyName(34, "NewReport");
            this.ImgListTools.Images.SetKeyName(35, "EditReport");
            this.ImgListTools.Images.SetKeyName(36, "DeleteReport");
            this.ImgListTools.Images.SetKeyName(37, "DeleteReport1");
            this.ImgListTools.Images.SetKeyName(38, "Open");
            this.ImgListTools.Images.SetKeyName(39, "Close");
            this.ImgListTools.Images.SetKeyName(40, "DOpen");
            this.ImgListTools.Images.SetKeyName(41, "DClose");
            this.ImgListTools.Images.SetKeyName(42, "Delete");
            this.ImgListTools.Images.SetKeyName(43, "Clear");
            this.ImgListTools.Images.SetKeyName(44, "Hand");
            this.ImgListTools.Images.SetKeyName(45, "Refresh_");
            this.ImgListTools.Images.SetKeyName(46, "Export");
            this.ImgListTools.Images.SetKeyName(47, "Print");
            this.ImgListTools.Images.SetKeyName(48, "eMail");
            this.ImgListTools.Images.SetKeyName(49, "Refresh");
            this.ImgListTools.Images.SetKeyName(50, "eventlog");
            this.ImgListTools.Images.SetKeyName(51, "help");
            // 
            // FrmAnalyticsFilter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 273);
            this.Controls.Add(this.cboData);
            this.Controls.Add(this.lbDisplayFilter);
            this.Controls.Add(this.GroupBox1);
            this.Controls.Add(this.fraSep);
            this.Controls.Add(this.DescriptionPanel);
            this.Controls.Add(this.TableLayoutPanel1);
            this.Controls.Add(this.cmdClearFilter);
            this.Controls.Add(this.cboField);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdORToFilter);
            this.Controls.Add(this.cmdAdd);
            this.Controls.Add(this.lbFilter);
            this.Controls.Add(this.cboOperator);
            this.Controls.Add(this.lblFieldValue);
            this.Controls.Add(this.lblOperator);
            this.Controls.Add(this.lblFieldName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmAnalyticsFilter";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filter";
            this.Load += new System.EventHandler(this.FrmAnalyticsFilter_Load);
            this.DescriptionPanel.ResumeLayout(false);
            this.TableLayoutPanel1.ResumeLayout(false);
            this.TableLayoutPanel1.PerformLayout();
            this.tbFilter.ResumeLayout(false);
            this.tbFilter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		internal ToolStripSeparator toolStripSeparator4;
		public ToolTip ToolTip1;
		public ToolStripButton Clear;
		internal ToolStripSeparator toolStripSeparator5;
		public ToolStripButton Delete;
		internal GroupBox GroupBox1;
		internal GroupBox fraSep;
		internal Panel DescriptionPanel;
		public Label lblWindowDesc;
		internal TableLayoutPanel TableLayoutPanel1;
		public ToolStrip tbFilter;
		public ToolStripButton Open;
		internal ToolStripSeparator toolStripSeparator1;
		public ToolStripButton Close1;
		internal ToolStripSeparator toolStripSeparator2;
		public ToolStripButton DOpen;
		internal ToolStripSeparator toolStripSeparator3;
		public ToolStripButton DClose;
		public Button cmdClearFilter;
		public ComboBox cboField;
		public Button cmdCancel;
		public Button cmdOK;
		public Button cmdORToFilter;
		public Button cmdAdd;
		/// <summary>
		/// Hidden list of conditions in saved form; its rows are what OK writes to Filter_2.
		/// </summary>
		public ListBox lbFilter;
		public ComboBox cboOperator;
		public Label lblFieldValue;
		public Label lblOperator;
		public Label lblFieldName;
		/// <summary>
		/// Visible list of the same conditions without table aliases, kept at the same indexes as
		/// lbFilter.
		/// </summary>
		public ListBox lbDisplayFilter;
		/// <summary>
		/// A TextBox; its trimmed Text is the condition value.
		/// </summary>
		private TextBox cboData;
		public ImageList ImgListTools;
    }
}
