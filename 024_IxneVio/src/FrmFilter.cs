/*
 * Lets the user build a row filter for the current report as a list of SQL condition fragments,
 * and saves it per report ID in the Filter_2 table. On load the form opens the database
 * connections and fills the field list from per-report field tables, narrowed to the columns the
 * caller passed in. It then reloads any saved condition. Each AND/OR click turns field, operator
 * and value into one fragment, quoted by the field's detected data type, and stores it at the same
 * index in two lists: with T0./T1./T2. table prefixes in the hidden lbFilter, without them in the
 * visible lbDisplayFilter. Toolbar buttons add or strip parentheses or delete entries in both
 * lists, and OK checks parenthesis balance before replacing the saved row. Valuestore.DBType picks
 * SQL Server (1), OleDb (0) or SQLite (any other value).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Modal dialog whose result is read through sFilter and the Filter_2 row it writes. lbFilter
    /// and lbDisplayFilter are index-aligned throughout: every method here that adds, removes or
    /// edits an entry does the same to both at the same index, so index i in one always describes
    /// the same condition as index i in the other.
    /// </summary>
    public class FrmFilter : Form
    {
        /// <summary>
        /// Three database handles, of which only the one matching Valuestore.DBType is queried.
        /// LoadFields fills all three through Common.OpenSQLConnection's out parameters, and the
        /// later steps of FrmFilter_Load pass them on, so LoadFields has to run first.
        /// </summary>
        SqlConnection connection = null;
        OleDbConnection oledbconn = null;
        SQLiteConnection sqliteConnection = null;
        /// <summary>
        /// Holds the condition fragment being assembled by AddDatatoFilter, and later the whole
        /// INSERT statement built in cmdOK_Click; the two uses never overlap within one call.
        /// </summary>
        string strFilterQuery;
        /// <summary>
        /// Display twin of strFilterQuery: the same fragment without the T0./T1./T2. table prefix,
        /// shown to the user in lbDisplayFilter.
        /// </summary>
        string strDisplayFilterQuery;
        /// <summary>
        /// Type code of the field currently being filtered (0 string, 1 number, 2 date/time, 3
        /// boolean). AddDatatoFilter uses it to quote the value and IsValidInputforDataType uses it
        /// to check it. It starts at 0 and only changes when GetDataTypeForFieldName is called.
        /// </summary>
        short iDataType;
        /// <summary>
        /// Column names without brackets, as given to the constructor. GetFilteredFields keeps only
        /// the bracketed field names whose inner text appears here, so it decides which fields the
        /// user may pick.
        /// </summary>
        List<string> columnsSelected = new List<string>();
        /// <summary>
        /// Result flag for the caller: false on load and after a parenthesis mismatch, true once OK
        /// has started saving.
        /// </summary>
        public bool sFilter = false;
        /// <summary>
        /// Passed as the module tag to the error log and to CheckAndCreateTable.
        /// </summary>
        private string ModuleName = "FrmFilter";

        private IContainer components;
        internal ToolStripSeparator ToolStripSeparator4;
        public ToolTip ToolTip1;
        public ToolStripButton Clear;
        internal ToolStripSeparator ToolStripSeparator5;
        public ToolStripButton Delete;
        internal GroupBox GroupBox1;
        internal GroupBox fraSep;
        internal Panel DescriptionPanel;
        public Label lblWindowDesc;
        internal TableLayoutPanel TableLayoutPanel1;
        public ToolStrip tbFilter;
        public ToolStripButton Open;
        internal ToolStripSeparator ToolStripSeparator1;
        public ToolStripButton Close1;
        internal ToolStripSeparator ToolStripSeparator2;
        public ToolStripButton DOpen;
        internal ToolStripSeparator ToolStripSeparator3;
        public ToolStripButton DClose;
        public Button cmdClearFilter;
        public ComboBox cboField;
        public Button cmdCancel;
        public Button cmdOK;
        public Button cmdORToFilter;
        public Button cmdAdd;
        public ListBox lbFilter;
        public ComboBox cboOperator;
        public Label lblFieldValue;
        public Label lblOperator;
        public Label lblFieldName;
        public ListBox lbDisplayFilter;
        public ImageList ImgListTools;
        private TextBox cboData;

        /// <summary>
        /// InitializeComponent must run before the list is stored because it creates the controls;
        /// the list itself is read only later, when Load fills the field combo.
        /// </summary>
        public FrmFilter(List<string> selectedColumns)
        {
            InitializeComponent();
            columnsSelected = selectedColumns;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien; null yields an empty string instead of throwing.
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// cmdCancel also has DialogResult.Cancel set in the designer, so the dialog returns Cancel
        /// and no Filter_2 change is made.
        /// </summary>
        private void cbnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Prepares the dialog in a fixed order: toolbar icons, field list (which also opens the
        /// connections), table check, operators, then the saved filter for this report. Any
        /// exception stops the remaining steps and is only logged, leaving the form partly filled.
        /// </summary>
        private void FrmFilter_Load(object sender, EventArgs e)
        {
            try
            {
                Text = "Filter Criteria";
                sFilter = false;
                // The toolbar alternates buttons and separators, so the buttons sit at the even
                // indexes 0 to 10. Reordering items in InitializeComponent would attach these
                // image keys to the wrong items or to separators.
                tbFilter.ImageList = this.ImgListTools;
                this.tbFilter.Items[0].ImageKey = "Open";
                this.tbFilter.Items[2].ImageKey = "Close";
                this.tbFilter.Items[4].ImageKey = "DOpen";
                this.tbFilter.Items[6].ImageKey = "DClose";
                this.tbFilter.Items[8].ImageKey = "Delete";
                this.tbFilter.Items[10].ImageKey = "Clear";
                // Must come before the next line: LoadFields opens the connections whose fields
                // are passed to CheckAndCreateTable and used by the LoadDataFrom* methods.
                LoadFields();
                // Filter_2 is the table that cmdOK_Click deletes from and inserts into and that
                // LoadDataFrom* reads; this call is handed the current connection fields and the
                // DB type.
                new FunctionsOfMA().CheckAndCreateTable("Filter_2", connection, oledbconn, sqliteConnection, MailSuite.Support.Valuestore.DBType, ModuleName);
                LoadOperator();
                // Argument 1 makes each loader read the saved [Report Condition] rows for this
                // report ID into both lists; argument 0 would build a value query for the selected
                // field instead.
                if (MailSuite.Support.Valuestore.DBType == 1)
                {
                    LoadDataFromDB(1);
                }
                else if (MailSuite.Support.Valuestore.DBType == 0)
                {
                    LoadDataFromMDB(1);
                }
                else
                {
                    LoadDataFromSQLite(1);
                }

                // With no saved condition there is nothing to combine with, so OR is disabled and
                // the main button reads ADD; once a condition exists it reads AND. OK and Clear
                // are only usable when something is in the list.
                if (lbFilter.Items.Count == 0)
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
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmfilter", "frmfilter_load", ex.Message);
            }

        }

        /// <summary>
        /// Fills cboField with every filterable field of every table the report uses, in table
        /// order. Duplicate names are not merged: a field returned for two tables appears twice.
        /// Any exception, including a failed connection, is swallowed silently and leaves the combo
        /// as filled so far.
        /// </summary>
        public void LoadFields()
        {
            try
            {
                string strSql = string.Empty;
                List<string> tableNames;
                string[] Names = null;
                string[] sRecFields;
                int iTableRowCount;
                int FieldCount;
                string dbName = Common.GetReportDataBaseName(Valuestore.TenantName, "MailSuite.ExchangeReports");
                // Opens all three handles again if any one of them is null;
                // Common.OpenSQLConnection receives the DB type and the tenant's report database
                // name worked out above.
                if (connection == null || oledbconn == null || sqliteConnection == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dbName, out connection, out oledbconn, out sqliteConnection, Valuestore.DBType, "", Valuestore.accessdblocation);
                }
                // The table order returned here matters: AddDatatoFilter runs the same call again
                // and turns a field's table position 0, 1 or 2 into the T0., T1. or T2. prefix.
                FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tableNames);
                Names = tableNames.ToArray();
                // Loop bounds use Length - 1 with <=, so an empty table list skips the loop and an
                // empty field array adds nothing.
                for (FieldCount = 0; FieldCount <= Names.Length - 1; FieldCount++)
                {
                    //Get Fields for Different tables
                    sRecFields = GetFieldsForRecipientTableName(Names[FieldCount], Valuestore.ReportId, Valuestore.ReportCategory);

                    for (int intRecFieldsCount = 0; intRecFieldsCount <= sRecFields.Length - 1; intRecFieldsCount++)
                    {
                        // Skips null or empty entries in the field array before adding.
                        if (!String.IsNullOrEmpty(sRecFields[intRecFieldsCount]))
                        {
                            iTableRowCount = cboField.Items.Count;
                            // Inserting at the current Count is an append, so fields keep the
                            // order of the arrays in GetFieldsForRecipientTableName.
                            cboField.Items.Insert(iTableRowCount, sRecFields[intRecFieldsCount]);
                        }
                    }
                }
                // Preselects the first field so AddDatatoFilter always has a field name; with no
                // fields the combo stays empty and unselected.
                if (cboField.Items.Count > 0)
                {
                    cboField.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// AddDatatoFilter matches these exact texts to produce =, &lt;&gt; and like, so changing a
        /// caption also needs the mapping there changed.
        /// </summary>
        public void LoadOperator()
        {
            cboOperator.Items.Add("Equals");
            cboOperator.Items.Add("Not Equals");
            cboOperator.Items.Add("Contains");
            if (cboOperator.Items.Count > 0)
            {
                cboOperator.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns the bracketed field names the filter may use for one table of one report. It
        /// selects a list by category, then report ID, then table name, and passes it through
        /// GetFilteredFields so only columns the caller selected survive. Example: category
        /// Mailbox, report MB3, table MailboxEmail gives [Alias], [Email Address Type], [Email
        /// Address], minus any not in columnsSelected.
        /// </summary>
        private string[] GetFieldsForRecipientTableName(string strTableName, string ReportId, string ReportCategory)
        {
            // Stays null when no case matches the category, report ID or table name;
            // GetFilteredFields then throws on the foreach, logs it in its own catch and returns
            // an empty array, so that table contributes no fields.
            string[] recipientFields = null;
            try
            {
                // Each group accepts two spellings of its category, e.g. Mailbox and mailbox1, and
                // both lead to the same report IDs.
                switch (ReportCategory)
                {
                    case "Mailbox":
                    case "mailbox1":
                    case "MailUser":
                    case "users1":
                    case "MailItem":
                    case "mailitem1":
                        // Paired IDs such as MB1 and MU1 share one case label and therefore the
                        // same field lists.
                        switch (ReportId)
                        {
                            // Mailbox reports
                            //All mailbox, Mail User and Inactive mailboxe
                            //Mailbox General Information 
                            case "MB1":
                            case "MU1":
                                // Both branches build the same array, so for MB1 and MU1 every
                                // table name, even one not listed, yields the full general field
                                // list.
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]", 
                            "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]",
                             "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]",
                              "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]" };
                                }
                                else
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Initials]",
                            "[Office]", "[Manager]", "[Assistant Name]", "[Department]", "[Company]", "[Phone]", "[Home Phone]", "[Mobile Phone]", "[Fax]",
                             "[Pager]", "[Other Home Phone]", "[Other Mobile Phone]", "[Other Fax]", "[E-mail]", "[Notes]", "[Web Page]", "[Street Address]",
                              "[State or Province]", "[Postal Code]", "[Post Office Box]", "[City]", "[Country or Region]" };
                                }
                                break;
                            //Mailbox Created and Modified
                            case "MB2":
                            case "MU2":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]" };
                                }
                                else
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]", "[Created]", "[Modified]" };
                                }
                                break;
                            //Mailbox Email Addresses 
                            case "MB3":
                            case "MU3":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                                }
                                // Within a report case the if tests name different tables, so at
                                // most one of them assigns; a table name none of them names leaves
                                // the array null.
                                if (strTableName == "MailboxEmail" || strTableName == "MailUserEmail")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Email Address Type]", "[Email Address]" };
                                }
                                break;
                            //Mailbox Message Size and Acceptance Restrictions
                            case "MB4":
                            case "MU4":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Do Not Permanently Delete Items]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]" };
                                }
                                if (strTableName == "MailUserExSettings")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]" };
                                }
                                break;
                            case "MB5":
                            case "MU5":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                                }
                                break;
                            case "MB6":
                            case "MU6":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                                }
                                break;
                            //Mailbox used Managed Folder Policy
                            case "MB7":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Managed Folder Mailbox Policy]", "[Retention Start Date]", "[Retention End Date]" };
                                }
                                break;
                            // Mailbox quota
                            case "MB8":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Home Server]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]", "[Deleted Item Retention Settings]", "[Keep Deleted Item For (days)]", "[Do Not Permanently Delete Items]" };
                                }
                                break;
                            case "MB9":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]", "[Recipient Limits]" };
                                }
                                break;
                            //All Mailboxes permission
                            case "MB10":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxPermission")
                                {
                                    recipientFields = new string[] { "[User]", "[Type]", "[Permission]", "[Inherited]", "[State]", "[Inheritance Type]" };
                                }
                                break;
                            // Mailbox Active Sync Device Settings and User's without Active Sync Device Settings
                            case "MB11":
                            case "MU7":
                                if (strTableName == "MailboxQuota" || strTableName == "MailUserExSettings")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]" };
                                }
                                break;
                            //User's without Active Sync Device Settings 
                            case "MB12":
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]" };
                                }
                                break;
                            case "MB13":
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                                }
                                break;
                            // mailbox Size
                            case "MB14":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                                }
                                if (strTableName == "MailboxSize")
                                {
                                    recipientFields = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]" };
                                }
                                break;
                            //Inactive mailbox
                            case "MB20":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                                }
                                if (strTableName == "InactiveMailboxes")
                                {
                                    recipientFields = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]" };
                                }
                                break;
                            // No table name is tested here, so each table of the report gets this
                            // same list, and LoadFields adds these fields once per table.
                            case "MBL20":
                                recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address]", "[Last Logon Time]", "[Last Logoff Time]", "[Created Date]", "[Modified Date]" };
                                break;
                            case "MB15":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxFolderSecurity")
                                {
                                    recipientFields = new string[] { "[Folder Name]", "[Folder Path]", "[Account Name]", "[Permission Level]" };
                                }
                                break;
                            //All Mailboxes
                            case "MB16":
                                if (strTableName == "MailboxQuota")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Home Server]", "[Mailbox Plan]", "[Issue warning at (KB)]", "[Prohibit send at (KB)]", "[Prohibit send and receive at (KB)]" };
                                }
                                break;
                            //Mailbox Folder Properties
                            case "MB17":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxFolderProperties")
                                {
                                    recipientFields = new string[] { "[Folder Name]", "[Folder Path]", "[Total Size (KB)]", "[Created Date]", "[Folder Type]", "[Items in Folder]", "[Deleted Items in Folder]", "[Items in Folder and Subfolders]", "[Deleted Items in Folder and Subfolders]" };
                                }
                                break;
                            //Mailbox Folder Attachment
                            case "MB18":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxFolderAttachment")
                                {
                                    recipientFields = new string[] { "[Folder Name]", "[Folder Path]", "[Attachment Name]", "[Attachment Extension]", "[Attachment Path]", "[Last Access Time]" };
                                }
                                break;
                            //MailboxTotalStorageUsage
                            case "MB19":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailboxSize")
                                {
                                    recipientFields = new string[] { "[Mailbox Type]", "[Database Name]", "[Total Size (KB)]", "[Total number of items]", "[Last Logon Time]", "[Last Logoff Time]", "[Deleted Items (KB)]", "[Storage Limits]", "[Total number of associated messages]", "[Total number of deleted items]", "[Last Logged On User Account]" };
                                }
                                break;
                            //MailItemsDeleted
                            case "MI1":
                            //MailItemReceived
                            case "MI2":
                            case "DMI3":
                            case "MI3":
                            case "MI4":
                            case "MI5":
                            case "MI6":
                            //MailItemSent
                            case "MI10":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                // Both UnReadMailItem and UnreadMailItem are accepted, so either
                                // spelling of the table name gives the same field list.
                                if (strTableName == "ReadMailItem" || strTableName == "UnReadMailItem" || strTableName == "UnreadMailItem" || strTableName == "DeletedMailItem" || strTableName == "HighMailItem" || strTableName == "LowMailItem" || strTableName == "JunkMailItem" || strTableName == "MailSendAs" || strTableName == "RecoverDeletedMailItem")
                                {
                                    recipientFields = new string[] { "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[To]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]" };
                                }
                                break;
                            // Mailbox External Recipeint
                            case "MI7":
                            case "MI8":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "ExternalInboxItem1")
                                {
                                    recipientFields = new string[] { "[From]", "[To]", "[Subject]", "[Folder Name]", "[Folder Path]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]" };
                                }
                                if (strTableName == "ExternalSentItem1")
                                {
                                    recipientFields = new string[] { "[From]", "[To]", "[Subject]", "[Folder Name]", "[Folder Path]", "[Item Size (KB)]", "[Has Attachments]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]" };
                                }
                                break;
                            case "MI9":
                                if (strTableName == "MailboxGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[First Name]", "[Last Name]" };
                                }
                                if (strTableName == "MailItemSummary")
                                {
                                    recipientFields = new string[] { "[Email Address]", "[Total number of folders]", "[Total number of items]", "[Total number of read items]", "[Total number of unread items]", "[Total number of appointments]", "[Total Number of tasks]", "[Total Number of contacts]", "[Folder name]", "[Folder path]", "[Number of Subfolders]", "[Number of items]", "[Number of read items]", "[Number of unread items]" };
                                }
                                break;
                            case "MI11":

                                if (strTableName == "MailVolumeCountSentAndReceived")
                                {
                                    // One column per hour of the day, each covering minute 00 to
                                    // 59, followed by a total.
                                    recipientFields = new string[] { "[Display Name]", "[E-mail Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]", "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Count]" };
                                }
                                break;
                            case "MI12":
                            case "MI13":
                                if (strTableName == "MailItemDetails_2")
                                {
                                    recipientFields = new string[] { "[Email Address]", "[Folder Name]", "[Folder Path]", "[Count]", "[From]", "[From Address]", "[To]", "[To Address]", "[Cc]", "[Cc Address]", "[Subject]", "[Item Size (KB)]", "[Has Attachments]", "[Attachment Name]", "[Attachment Size (KB)]", "[Is Read]", "[Item Created Date]", "[Item Received Date]", "[Item Sent Date]", "[Item Last Modified Name]", "[Item Last Modified Time]", "[SessionIndex]" };
                                }
                                break;
                        }
                        break;
                    case "DistributionGroup":
                    case "groups1":
                    case "MailContact":
                    case "contacts1":
                        switch (ReportId)
                        {
                            // DistributionGroup Reports
                            //All Distribution Groups and Mail Contact
                            //Distribution Group General Information
                            case "DG1":
                            case "MC1":
                                if (strTableName == "DistributionGroupGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Group Type]", "[Managed By]" };
                                }
                                if (strTableName == "MailContactGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Recipient Type]", "[Max Recipient Per Message]", "[Use Mapi Rich Text Format]", "[Use Prefer Message Format]", "[Message Format]", "[Message Body Format]" };
                                }
                                break;
                            //Distribution Group Created and Modified
                            case "DG2":
                            case "MC2":
                                if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Created]", "[Modified]" };
                                }
                                break;
                            //Distribution Group E-mail Addresses
                            case "DG3":
                            case "MC3":
                                if (strTableName == "DistributionGroupEmail" || strTableName == "MailContactEmail")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Email Address Type]", "[Email Address]" };
                                }
                                break;
                            //Distribution Group Message Size
                            case "DG4":
                            case "MC4":
                                if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[E-mail]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                                }
                                break;
                            // Distribution group message size
                            case "DG5":
                            case "MC5":
                                if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                                }
                                break;
                            case "DG6":
                            case "MC6":
                                if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                                }
                                break;
                            case "DG7":
                            case "MC7":
                                if (strTableName == "DistributionGroupGeneral" || strTableName == "MailContactGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]" };
                                }
                                break;
                            case "DG8":
                                if (strTableName == "DistributionGroupGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]" };
                                }
                                if (strTableName == "DistributionGroupMember")
                                {
                                    recipientFields = new string[] { "[Number of members]", "[Member Name]", "[First Name]", "[Last Name]", "[Alias]", "[E-mail]", "[Company]" };
                                }
                                break;
                            case "DG9":
                                if (strTableName == "DistributionGroupGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias]", "[E-mail]", "[Member Join Restriction]", "[Member Depart Restriction]" };
                                }
                                break;
                        }
                        break;
                    case "PublicFolder":
                    case "publicfolders1":
                        switch (ReportId)
                        {
                            //Public Folder Reports
                            //Allpublic Folders
                            // MailPublicFolderGeneral Information 
                            case "PF1":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Recipient Type]", "[Address ListMembership]" };
                                }
                                break;
                            //MailPublicFolder Created and Modified
                            case "PF2":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Created]", "[Modified]" };
                                }
                                break;
                            //MailPublicFolder Email Addresses
                            case "PF3":
                                if (strTableName == "PublicFolderEmail")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[Folder Name]", "[E-mail Address Type]", "[E-mail Address]" };
                                }
                                break;
                            //MailPublicFolder Quota
                            case "PF4":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Recipient Type]" };
                                }
                                if (strTableName == "PublicFolderQuota")
                                {
                                    recipientFields = new string[] { "[Folder Name]", "[Folder Path]", "[Issue warning quota at (KB)]", "[Prohibit post quota at (KB)]", "[MaxItemSize]", "[Age Limit]", "[Keep Deleted Item For (days)]" };
                                }
                                break;
                            //PublicFolder Message Size
                            case "PF5":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]", "[Forwarding Address To]", "[Give Send On Behalf Of Permission To]", "[Deliver Messages To Both Forwarding Address And Mailbox]" };
                                }
                                break;
                            //PublicFolder Message Size
                            case "PF6":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Outgoing Message Size (KB)]", "[Incoming Message Size (KB)]" };
                                }
                                break;
                            //Public Folder message retrivction
                            case "PF7":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Accept Messages From]", "[Reject Messages From]", "[Require That All Senders Are Authenticated]" };
                                }
                                break;
                            //PublicFolder message rejection
                            case "PF8":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]" };
                                }
                                break;
                            //Publicfolder User Permission
                            case "PF9":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]" };
                                }
                                if (strTableName == "PublicFolderPermission")
                                {
                                    recipientFields = new string[] { "[Folder Name]", "[Folder Path]", "[Permissions]" };
                                }
                                break;
                            //Publicfolder Size and Public Folder Size mail
                            case "PF10":
                            case "PF11":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]" };
                                }
                                if (strTableName == "PublicFolderSize")
                                {
                                    recipientFields = new string[] { "[Folder Name]", "[Folder Path]", "[Owner Count]", "[Contact Count]", "[Total Size (KB)]", "[Total number of items]", "[Created Time]", "[Last Modified Time]", "[Deleted Items (KB)]", "[Total number of associated messages]", "[Total number of deleted items]" };
                                }
                                break;
                            case "PF12":
                                if (strTableName == "PublicFolderGeneral")
                                {
                                    recipientFields = new string[] { "[Object Name]", "[Display Name]", "[Alias name]", "[E-mail address]", "[Folder Name]", "[Folder Path]" };
                                }
                                break;
                        }
                        break;

                    case "Other":
                    case "mailboxstats1":
                        switch (ReportId)
                        {
                            //Mailbox activity Report
                            case "OT1":
                                if (strTableName == "OtherMailboxActivity")
                                {
                                    recipientFields = new string[] { "[Tenant Name]", "[Date]", "[Total number of active mailboxes]", "[Number of accounts created]", "[Number of accounts deleted]" };
                                }
                                break;
                            //Group activity Report
                            case "OT2":
                                if (strTableName == "OtherGroupActivity")
                                {
                                    recipientFields = new string[] { "[Tenant name]", "[Date]", "[Group created]", "[Group deleted]" };
                                }
                                break;
                            //Mailbox usage distribution
                            case "OT3":
                                if (strTableName == "OtherMailboxUsage")
                                {
                                    recipientFields = new string[] { "[Tenant name]", "[Date]", "[Total number of mailboxes]", "[Total number of inactive mailboxes]", "[Number of mailboxes exceeded warning size]", "[Number of mailboxes which uses less than 25% of its quota]" };
                                }
                                break;
                            //Mailbox usage detail by user
                            case "OT4":
                                if (strTableName == "OtherMailboxDetailUsage")
                                {
                                    recipientFields = new string[] { "[User name]", "[E-mail address]", "[Mailbox plan]", "[Tenant name]", "[Date]", "[Mailbox size (bytes)]", "[Current mailbox size (bytes)]", "[Percentage used]", "[Inactive]", "[Issue warning when exceeds (bytes)]", "[Exceeded warning quota]" };
                                }
                                break;
                        }
                        break;

                    case "License":
                    case "license1":
                    case "license2":
                        switch (ReportId)
                        {
                            case "L1":
                            case "LI1":
                            case "LI5":
                            case "L5":
                                if (strTableName == "LicenseinfoOrganization_1")
                                {
                                    recipientFields = new string[] { "[Sku Part Number]", "[Sku id]", "[License Id]", "[License Applies To]", "[Capability Status]", "[Active Units]", "[Consumed Units]", "[Suspended units]", "[Warning units]", "[Service Plan Name]", "[Service Plan Id]", "[Provisioning Status]", "[Service Applies To]" };
                                }
                                break;
                            case "L2":
                            case "LI2":
                            case "LI6":
                            case "L6":
                                if (strTableName == "LicenseinfoUsers_2")
                                {
                                    recipientFields = new string[] { "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Usage location]", "[SessionIndex]" };
                                }
                                break;
                            case "L3":
                            case "LI3":
                            case "LI7":
                            case "L7":
                                if (strTableName == "LicenseinfoUsersByLicense_1")
                                {
                                    recipientFields = new string[] { "[Sku Part Number]", "[Sku id]", "[Service Plan Name]", "[Provisioning Status]", "[Display name]", "[First name]", "[Last name]", "[E-mail address]", "[Mobile Phone]", "[Department]", "[Licensed]", "[Usage location]", "[SessionIndex]" };
                                }
                                break;
                            case "L4":
                            case "LI4":
                            case "LI8":
                            case "L8":
                                if (strTableName == "LicenseCountbyLicenseType_1")
                                {
                                    recipientFields = new string[] { "[Sku Part Number], [Service name]", "[Service status]", "[Assigned License Count]", "[SessionIndex]" };
                                }
                                break;
                            case "L11":
                            case "LI11":
                                // As with MBL20, these lists ignore the table name, so every table
                                // of the report gets them.
                                recipientFields = new string[] { "[Group Name]","[Group Address]", "[Service Plan Name]", "[Sku Part Number]", "[Total Count]" };
                                break;
                            case "L12":
                            case "LI12":
                                recipientFields = new string[] { "[Group Name]","[Group Address]", "[Service Plan Name]", "[Sku Part Number]", "[Total Count]" };
                                break;

                        }
                        break;
                    case "lstteams":
                    case "lstteamsSecurity":
                        switch (ReportId)
                        {
                            case "TeamsLstBoxItem":
                                if (strTableName == "TeamsGeneral")
                                {
                                    recipientFields = new string[] { "[Display Name]", "[Mail Id]", "[Description]", "[Created Date]", "[Visibility]", "[Number of Channels]", "[Number of Members]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsDeletedLstBoxItem":
                                if (strTableName == "TeamsDeletedGeneral")
                                {
                                    recipientFields = new string[] { "[Display Name]", "[Mail Addredd]", "[Description]", "[Created Date]", "[Deleted Date]", "[Visibility]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamMembersLstBoxItem":
                                if (strTableName == "TeamMembersGeneral")
                                {
                                    recipientFields = new string[] {  "[Teams Name]",  "[Address of Teams]","[Member Name]", "[Mail Id]", "[Number of Members]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsOwnersLstBoxItem":
                                if (strTableName == "TeamsOwnersGeneral_1")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Address of Teams]", "[Owner Name]", "[Mail Address]", "[Number of Owners]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsOwnersNotMembersLstBoxItem":
                                if (strTableName == "TeamsOwnersNotMembersGeneral")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Address of Teams]", "[Owner Name]", "[Mail Address]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsUserMembershipLstBoxItem":
                                if (strTableName == "TeamsUserMembership")
                                {
                                    recipientFields = new string[] { "[User Name]", "[Mail Address]", "[Name of the Teams]", "[Address of the Teams]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsUsers":
                                if (strTableName == "TeamsUsers")
                                {
                                    recipientFields = new string[] { "[User Name]", "[Mail Address]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsChannelsLstBoxItem":
                                if (strTableName == "TeamsChannelsGeneral_1")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Address of Teams]", "[Number of Channels]", "[Channel Name]", "[Mail Address]", "[Membership Type]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamExternalMembersLstBoxItem":
                                if (strTableName == "TeamExternalMembers")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Address of Teams]", "[Member Name]", "[Mail Id]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamExternalOwnersLstBoxItem":
                                if (strTableName == "TeamExternalOwners")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Address of Teams]", "[Owner Name]", "[Mail Id]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsMeetingsLstBoxItem":
                                if (strTableName == "TeamsMeetingsGeneral_1")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Address of Teams]", "[Subject]", "[Start Time]", "[End Time]", "[Recurrence]", "[Location]", "[Organizer]", "[Required Attendees]", "[Optional Attendees]", "[Importance]", "[Reminder before start (in mins)]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsMeetingsMessagesLstBoxItem":
                                if (strTableName == "TeamsMeetingsMessagesGeneral")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Address of Teams]", "[Subject]", "[Channel]", "[Start Time]", "[End Time]", "[Location]", "[Organizer]", "[Sender]", "[Count]", "[Total Count]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsApplicationsLstBoxItem":
                                if (strTableName == "TeamsApplicationsGeneral")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Application Name]", "[Version]", "[SessionIndex]" };
                                }
                                break;
                            case "TeamsTabsLstBoxItem":
                                if (strTableName == "TeamsTabsGeneral")
                                {
                                    recipientFields = new string[] { "[Teams Name]", "[Channel Name]", "[Tab Name]", "[Tab Type]", "[Web Url]", "[Content Url]", "[Distribution Method]", "[SessionIndex]" };
                                }
                                break;
                        }
                        break;
                    case "SecurityImpactReport":
                    case "ExchangeSecurityReport":
                    case "SharepointOneDriveReport":
                        switch (ReportId)
                        {
                            case "MNO1":
                            case "SMA1":
                            case "EMNO1":
                            case "ESMA1":
                                if (strTableName == "NonOwnerMailboxAccessReport_1" || strTableName == "SharedMailboxAccessReport_1")
                                {
                                    recipientFields = new string[] { "[Mailbox Name]", "[Mailbox E-mail Address]", "[Identity]", "[User or Group Name]", "[Account Type]", "[User or Group E-mail Address]", "[Access Rights]" };
                                }
                                break;
                            case "MSAP1":
                            // The braces only form a block; no table name is checked, so every
                            // table of these reports gets this list.
                            case "SPSAP1":
                                {
                                    recipientFields = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[Site Admin Access]" };
                                }
                                break;
                            case "MODAP1":
                            case "SPODAP1":
                                recipientFields = new string[] { "[Personal Site Of (User)]", "[Personal Site Email]", "[Personal Site URL]", "[User or Group Name]", "[Email Address]", "[Type]", "[Permission Levels]" };
                                break;
                            case "MOPU1":
                            case "MONPU1":
                                recipientFields = new string[] { "[Display Name]", "[First Name]", "[Last Name]", "[E-mail Address]", "[Identity]", "[Mobile Phone]", "[Fax]", "[Office]", "[Title]", "[Department]", "[Blackberry User]", "[Licensed]",
                                    "[Street Address]", "[Postal Code]", "[City]", "[State or Province]", "[Country or Region]", "[Usage Location]",
                                    "[Last Password Change]", "[Created Date]", "[Modified Date]" };

                                break;
                        }
                        break;
                    case "Distribution Bonds":
                        switch (ReportId)
                        {
                            case "DIG1":
                                if (strTableName == "GetDistributionInbound_tbl")
                                {
                                    recipientFields = new string[] { "[Group Name]", "[Display Name]", "[Mail Address]", "[Folder Name]", "[From]", "[To]", "[Subject]", "[Size]","[Last Modified By]" };
                                }
                                break;
                            case "DIG2":
                                if (strTableName == "GetDistributionOutbound_tbl")
                                {
                                    recipientFields = new string[] { "[Group Name]", "[Folder Name]", "[From]", "[To]", "[Subject]", "[Size]", "[Last Modified By]" };
                                }
                                break;
                            case "DLP1":
                                if (strTableName == "GetDlpUserPolicy_tbl")
                                {
                                    recipientFields = new string[] { "[Policy Name]","[Sensitive Info Type]", "[Severity Level]","[Activation Date]", "[Expiry Date]", "[Created By]", "[Notify User]", "[Notify Email Custom Text]", "[Workload]", "[Mode]", "[Policy Setting Name]" };
                                }
                                break;
                            case "DLP2":
                                if (strTableName == "GetDlpPolicy_tbl")
                                {
                                    recipientFields = new string[] { "[Actor]", "[Created Date]", "[Title]", "[Location]", "[Size]", "[Action]", "[Dlp Compliance Policy]", "[Dlp Compliance Rule]", "[Event Type]", "[Sensitive Information Confidence]", "[Sensitive Information Count]", "[Sensitive Information Type]" };
                                }
                                break;
                            case "DLP3":
                                if (strTableName == "GetDlpPolicy_tbl")
                                {
                                    recipientFields = new string[] { "[Actor]", "[Created Date]", "[Title]", "[Location]", "[Size]", "[Action]", "[Dlp Compliance Policy]", "[Dlp Compliance Rule]", "[Event Type]", "[Sensitive Information Confidence]", "[Sensitive Information Count]", "[Sensitive Information Type]" };
                                }
                                break;
                            case "BM1":
                                if (strTableName == "GetBounceMail_tbl")
                                {
                                    recipientFields = new string[] { "[Mailbox Name]", "[Folder Name]", "[Folder Path]", "[Subject]", "[Sender Address]", "[To Address]", "[Cc Recipients]", "[Bcc Recipients]", "[Created Date]", "[Sent Date]", "[Received Date]", "[Bounced Address]", "[Bounced Date]", "[Modified Date]", "[HasAttachment]" };
                                }
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // After a logged error the method still falls through to the filtering step with
                // whatever array was assigned, possibly null.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFieldsForRecipientTableName()", ex.Message);
            }
            // Every path ends here, so no raw list reaches the caller without passing through the
            // selected-column check.
            return GetFilteredFields(recipientFields);
        }

        /// <summary>
        /// Keeps the entries of recFields whose name without brackets appears in columnsSelected,
        /// preserving the order of recFields and the brackets. A null or failing input is logged,
        /// and the entries collected before the failure are returned.
        /// </summary>
        private string[] GetFilteredFields(string[] recFields)
        {
            List<string> LstFilteredFieldsendFields = new List<string>();
            try
            {
                foreach (var item in recFields)
                {
                    // TrimStart and TrimEnd remove all leading [ and trailing ] characters, so
                    // [Display Name] is compared as Display Name. List.Contains is an exact,
                    // case-sensitive match, so Display name would not match Display Name.
                    if (columnsSelected.Contains(item.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' })))
                    {
                        LstFilteredFieldsendFields.Add(item);
                    }
                }
                if (FrmDisplay.IsFiltered && Valuestore.CurrentModuleName.Equals("Exchange Reports"))
                {
                    foreach (var item in recFields)
                    {
                        if (!recFields.Contains(item))
                        {
                            LstFilteredFieldsendFields.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmfilter", "getfilteredfields", ex.Message);
            }
            // An empty array here makes LoadFields and AddDatatoFilter treat the table as having
            // no fields.
            return LstFilteredFieldsendFields.ToArray();
        }

        /// <summary>
        /// Saves the built filter: joins the hidden lbFilter entries, checks parentheses, then
        /// replaces this report's Filter_2 row. cmdOK has DialogResult.OK set in the designer, so
        /// unless the handler resets DialogResult the dialog closes with OK. Exceptions are logged
        /// and leave sFilter true.
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e)
        {
            try
            {
                sFilter = true;
                string strFilterQuery4 = "";
                // Entries already begin with their own " AND " or " OR " connector, except the
                // first, so plain concatenation gives a complete condition, e.g. T0.[City] =
                // 'Rome' followed by  OR T0.[City] = 'Oslo'.
                for (int count = 0; count <= lbFilter.Items.Count - 1; count++)
                {
                    strFilterQuery4 = strFilterQuery4 + lbFilter.Items[count];
                }
                //Check whether String contains Mismatched Parentess or Not
                long iLeftParenthesesCount = strFilterQuery4.Replace("(", "").Length;
                long iRightParenthesesCount = strFilterQuery4.Replace(")", "").Length;
                // Removing ( and removing ) each shorten the string by the number of that
                // character, so equal lengths mean equal counts. Example: (T0.[A] = 'x' plus  OR
                // T0.[B] = 'y') leaves L-1 both times and passes; without the ) it is L-1 against
                // L and fails. Parentheses typed inside values count too.
                if (iLeftParenthesesCount != iRightParenthesesCount)
                {
                    MessageBox.Show("Mismatched Parentheses.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    sFilter = false;
                    // Resetting DialogResult to None cancels the OK result the button would
                    // otherwise set, so the dialog stays open for the user to fix the parentheses.
                    DialogResult = DialogResult.None;
                }
                else
                {
                    // Removes any earlier row for this report ID first, so Filter_2 holds at most
                    // one row per report ID from this form and reloading shows a single combined
                    // entry.
                    MailSuite.Support.Common.ExecuteQuery("DELETE FROM Filter_2 WHERE [Report ID] = '" + EscapeQuotes(MailSuite.Support.Valuestore.ReportId) + "'", connection, oledbconn, sqliteConnection, MailSuite.Support.Valuestore.DBType, "FrmFilter-cmdOk_Click()");
                    strFilterQuery4 = string.Empty;

                    // Quotes are doubled a second time here, on top of the doubling done when
                    // values were added, because the whole condition is itself stored as a quoted
                    // SQL literal; the stored text then reads exactly as lbFilter held it.
                    for (int count = 0; count <= lbFilter.Items.Count - 1; count++)
                    {
                        string strFilterQueryOnly = lbFilter.Items[count].ToString();
                        strFilterQueryOnly = strFilterQueryOnly.Replace("'", "''");
                        strFilterQuery4 = strFilterQuery4 + strFilterQueryOnly;
                    }
                    // With an empty list the DELETE above still runs and nothing is inserted, so
                    // saving an empty list removes the report's saved filter.
                    if (!string.IsNullOrEmpty(strFilterQuery4))
                    {
                        // Positional INSERT without column names: the values go in the table's
                        // column order as report ID, report name, user name and the condition, so
                        // Filter_2's column order must match.
                        strFilterQuery = "insert into Filter_2 values('" + EscapeQuotes(MailSuite.Support.Valuestore.ReportId) + "','" + EscapeQuotes(MailSuite.Support.Valuestore.ReportName) + "','" + EscapeQuotes(MailSuite.Support.Valuestore.UserName) + "','" + strFilterQuery4 + "')";
                         MailSuite.Support.Common.ExecuteQuery(strFilterQuery, connection, oledbconn, sqliteConnection, MailSuite.Support.Valuestore.DBType, "FrmFilter-cmdOk_Click()");
                    }
                    // Close keeps the OK dialog result set by the button, so the caller sees OK
                    // together with sFilter true.
                    Close();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmdOk-Click", ex.Message);
            }
        }

        /// <summary>
        /// Hides the value box and its label for the operators Is Null and Is Not Null, which take
        /// no value, and shows them for any other operator text.
        /// </summary>
        private void cboOperator_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboOperator.Text == "Is Null" || cboOperator.Text == "Is Not Null")
            {
                cboData.Visible = false;
                lblFieldValue.Visible = false;
                return;
            }
            cboData.Visible = true;
            lblFieldValue.Visible = true;
        }

        /// <summary>
        /// Returns the type code of one column: 0 string, 1 number, 2 date/time, 3 boolean.
        /// Unrecognised types, a closed connection, no rows, and any exception, which is swallowed,
        /// all yield 0. DBType 0 inspects a sample row through OleDb; 1 and 2 query the sys.columns
        /// and sys.types catalog views.
        /// </summary>
        public short GetDataTypeForFieldName(string strTableName, string strFieldName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection Sqliteconn, short DBType)
        {
            // Local variable shadowing the field; the caller assigns the return value to the
            // field.
            short iDataType = 0;
            try
            {
                // The OleDb path reads the column's runtime type from one fetched row, so an empty
                // table has no rows to inspect and the method returns 0.
                if (DBType == 0)
                {
                    string sSql = string.Empty;
                    OleDbDataReader rsFieldType = null;
                    if (oledbconn.State == ConnectionState.Open)
                    {
                        // The field name is wrapped in brackets and the table name is used as
                        // given; strTableName comes from the report's table list or from the
                        // tblReport_ naming in LoadDataFrom*.
                        rsFieldType = Common.OpenOleDataReaderWithQuery("SELECT top 1 [" + strFieldName + "] FROM " + strTableName, oledbconn, false, "GetDataTypeForFieldName");
                        if (rsFieldType != null && rsFieldType.HasRows)
                        {
                            while (rsFieldType.Read())
                            {
                                // GetFieldType returns a .NET type, e.g. System.Int32, which
                                // lowercases to system.int32 and maps to 1; System.DateTime maps
                                // to 2 and System.Boolean to 3.
                                string fieldType = rsFieldType.GetFieldType(0).ToString().ToLower();
                                switch (fieldType)
                                {
                                    case "system.string":
                                        iDataType = 0; // String
                                        break;
                                    case "longtext":
                                        iDataType = 0;
                                        break;
                                    case "integer":
                                        iDataType = 1;
                                        break;
                                    case "datetime":
                                        iDataType = 2;
                                        break;
                                    case "bit":
                                        iDataType = 3;
                                        break;
                                    case "system.int32":
                                        iDataType = 1;
                                        break;
                                    case "system.datetime":
                                        iDataType = 2;
                                        break;
                                    case "system.boolean":
                                        iDataType = 3;
                                        break;
                                }
                                // Only the first row matters, so the reader is closed and the loop
                                // left immediately after mapping it.
                                rsFieldType.Close();
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Only logs; the method still returns 0, which makes the caller treat the
                        // field as a string.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDataTypeForFieldName()", "ConnectionObjectOpen failed-Mdb");
                    }
                }
                else if (DBType == 1)
                {
                    string sSql = string.Empty;
                    SqlDataReader rsFieldType = null;
                    // On SQL Server the type comes from the catalog rather than data, so it works
                    // even when the table is empty.
                    if (connection.State == ConnectionState.Open)
                    {
                        // Matches the column by table object ID and exact name; the type_name
                        // column holds names like nvarchar or int, and only the four names below
                        // change the code from 0.
                        rsFieldType = Common.OpenDataReaderWithQuery("SELECT c.name ,c.column_id, t.name AS type_name, c.max_length FROM sys.columns AS c JOIN sys.types AS t ON c.user_type_id=t.user_type_id WHERE c.object_id = OBJECT_ID(" + Common.Quotes(strTableName) + ") AND c.name =" + Common.Quotes(strFieldName) + "ORDER BY c.column_id", connection, "GetDataTypeForFieldName");
                        if (rsFieldType != null && rsFieldType.HasRows)
                        {
                            while (rsFieldType.Read())
                            {
                                // The name is lowercased before the switch, so NVarChar and
                                // nvarchar map alike.
                                string fieldType = rsFieldType["type_name"].ToString().ToLower();
                                switch (fieldType)
                                {
                                    case "nvarchar":
                                        iDataType = 0; // String
                                        break;
                                    case "int":
                                        iDataType = 1;
                                        break;
                                    case "datetime":
                                        iDataType = 2;
                                        break;
                                    case "bit":
                                        iDataType = 3;
                                        break;
                                }
                                // The reader is closed after the first matching row, ending the
                                // loop.
                                rsFieldType.Close();
                                break;
                            }
                        }
                    }
                    else
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDataTypeForFieldName()", "ConnectionObjectOpen failed-SQL");
                    }
                }
                else if (DBType == 2)
                {
                    string sSql = string.Empty;
                    SQLiteDataReader rsFieldType = null;
                    // Same catalog query and mapping as the SQL Server branch, sent through the
                    // SQLite reader on sqliteConnection.
                    if (sqliteConnection.State == ConnectionState.Open)
                    {
                        rsFieldType = Common.OpenLiteDataReaderWithQuery("SELECT c.name ,c.column_id, t.name AS type_name, c.max_length FROM sys.columns AS c JOIN sys.types AS t ON c.user_type_id=t.user_type_id WHERE c.object_id = OBJECT_ID(" + Common.Quotes(strTableName) + ") AND c.name =" + Common.Quotes(strFieldName) + "ORDER BY c.column_id", sqliteConnection, "GetDataTypeForFieldName");
                        if (rsFieldType != null && rsFieldType.HasRows)
                        {
                            while (rsFieldType.Read())
                            {
                                string fieldType = rsFieldType["type_name"].ToString().ToLower();
                                switch (fieldType)
                                {
                                    case "nvarchar":
                                        iDataType = 0; // String
                                        break;
                                    case "int":
                                        iDataType = 1;
                                        break;
                                    case "datetime":
                                        iDataType = 2;
                                        break;
                                    case "bit":
                                        iDataType = 3;
                                        break;
                                }
                                rsFieldType.Close();
                                break;
                            }
                        }
                    }
                    else
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDataTypeForFieldName()", "ConnectionObjectOpen failed-SQL");
                    }
                }
            }
            catch (Exception)
            {
            }
            // Returns 0 for all paths that did not reach a matching type.
            return iDataType;
        }
        /// <summary>
        /// SQL Server loader. With load 1 it replaces both lists with the saved conditions for this
        /// report. With load 0 it builds a value query for the selected field and sets the
        /// iDataType field along the way. A null reader is logged, and all exceptions are
        /// swallowed.
        /// </summary>
        private void LoadDataFromDB(int load)
        {
            string sSql = string.Empty;
            try
            {
                string strFieldName;
                string strTableName;
                // Any load value other than 0 or 1 leaves sSql empty and the query call gets an
                // empty string.
                switch (load)
                {
                    case 0:
                        strFieldName = Convert.ToString(cboField.Text);
                        strFieldName = strFieldName.Replace("[", string.Empty);
                        strFieldName = strFieldName.Replace("]", string.Empty);
                        // Default table naming, e.g. category Mailbox and report MB14 give
                        // tblReport_Mailbox_MB14.
                        strTableName = "tblReport_" + Valuestore.ReportCategory + "_" + Valuestore.ReportId;
                        // Only OT1 to OT4 and L1 to L4 are remapped to their named tables; any
                        // other report in these categories keeps the tblReport_ name built above.
                        if (Valuestore.ReportCategory == "Other" || Valuestore.ReportCategory == "License")
                        {
                            if (Valuestore.ReportId == "OT1")
                            {
                                strTableName = "OtherMailboxActivity";
                            }
                            else if (Valuestore.ReportId == "OT2")
                            {
                                strTableName = "OtherGroupActivity";
                            }
                            else if (Valuestore.ReportId == "OT3")
                            {
                                strTableName = "OtherMailboxUsage";
                            }
                            else if (Valuestore.ReportId == "OT4")
                            {
                                strTableName = "OtherMailboxDetailUsage";
                            }
                            else if (Valuestore.ReportId == "L1")
                            {
                                strTableName = "LicenseinfoOrganization_1";
                            }
                            else if (Valuestore.ReportId == "L2")
                            {
                                strTableName = "LicenseinfoUsers_2";
                            }
                            else if (Valuestore.ReportId == "L3")
                            {
                                strTableName = "LicenseinfoUsersByLicense_1";
                            }
                            else if (Valuestore.ReportId == "L4")
                            {
                                strTableName = "LicenseCountbyLicenseType_1";
                            }
                        }
                        // Sets the field iDataType as a side effect, so later validation and
                        // quoting in AddDatatoFilter use this field's type.
                        iDataType = GetDataTypeForFieldName(strTableName, strFieldName, connection, oledbconn, sqliteConnection, MailSuite.Support.Valuestore.DBType);
                        sSql = "select ";
                        // DISTINCT is added only for type 0, e.g. select DISTINCT [City] from
                        // tblReport_Mailbox_MB1; numbers, dates and booleans are selected with
                        // duplicates.
                        if (iDataType == 0)
                        {
                            sSql = sSql + "DISTINCT ";
                        }
                        sSql = sSql + "[" + strFieldName + "] from " + strTableName;
                        break;
                    case 1:
                        // The report ID is quote-escaped before it goes into the literal, so an ID
                        // containing ' still forms valid SQL.
                        sSql = "Select [Report Condition] from Filter_2 Where [Report Id] = '" + EscapeQuotes(Valuestore.ReportId) + "'";
                        break;
                }
                SqlDataReader rsFilter = Common.OpenDataReaderWithQuery(sSql, connection, "LoadDataFromDB");
                // A null reader is logged and nothing else changes, so both lists keep their
                // designer-empty state.
                if (rsFilter == null)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadDataFromDB() ", "First RecordsetObjectOpen failed");
                }
                else if (rsFilter.HasRows)
                {
                    // Only the saved-condition mode touches the lists; rows from a load 0 query
                    // are not read here.
                    if (load == 1)
                    {
                        // Both lists are cleared together and then filled row by row with the same
                        // count, keeping them index-aligned.
                        lbFilter.Items.Clear();
                        lbDisplayFilter.Items.Clear();
                        while (rsFilter.Read())
                        {
                            lbFilter.Items.Add(rsFilter["Report Condition"].ToString());
                            string strFilterQuery5 = rsFilter["Report Condition"].ToString();
                            // The display copy drops the T0., T1. and T2. prefixes, e.g. T0.[City]
                            // = 'Rome' is shown as [City] = 'Rome'; the hidden copy keeps them for
                            // the query.
                            strFilterQuery5 = strFilterQuery5.Replace("T0.", "");
                            strFilterQuery5 = strFilterQuery5.Replace("T1.", "");
                            strFilterQuery5 = strFilterQuery5.Replace("T2.", "");
                            lbDisplayFilter.Items.Add(strFilterQuery5);
                        }
                    }
                }
                // The reader is closed here on every path that got one, whether or not it had
                // rows.
                if (rsFilter != null)
                {
                    rsFilter.Close();
                    rsFilter = null;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// SQLite counterpart of LoadDataFromDB with the same load 0 and load 1 behaviour, reading
        /// through sqliteConnection.
        /// </summary>
        private void LoadDataFromSQLite(int load)
        {
            string sSql = string.Empty;
            try
            {
                string strFieldName;
                string strTableName;
                switch (load)
                {
                    case 0:
                        strFieldName = Convert.ToString(cboField.Text);
                        strFieldName = strFieldName.Replace("[", string.Empty);
                        strFieldName = strFieldName.Replace("]", string.Empty);
                        strTableName = "tblReport_" + Valuestore.ReportCategory + "_" + Valuestore.ReportId;
                        if (Valuestore.ReportCategory == "Other" || Valuestore.ReportCategory == "License")
                        {
                            if (Valuestore.ReportId == "OT1")
                            {
                                strTableName = "OtherMailboxActivity";
                            }
                            else if (Valuestore.ReportId == "OT2")
                            {
                                strTableName = "OtherGroupActivity";
                            }
                            else if (Valuestore.ReportId == "OT3")
                            {
                                strTableName = "OtherMailboxUsage";
                            }
                            else if (Valuestore.ReportId == "OT4")
                            {
                                strTableName = "OtherMailboxDetailUsage";
                            }
                            else if (Valuestore.ReportId == "L1")
                            {
                                strTableName = "LicenseinfoOrganization_1";
                            }
                            else if (Valuestore.ReportId == "L2")
                            {
                                strTableName = "LicenseinfoUsers_2";
                            }
                            else if (Valuestore.ReportId == "L3")
                            {
                                strTableName = "LicenseinfoUsersByLicense_1";
                            }
                            else if (Valuestore.ReportId == "L4")
                            {
                                strTableName = "LicenseCountbyLicenseType_1";
                            }
                        }
                        iDataType = GetDataTypeForFieldName(strTableName, strFieldName, connection, oledbconn, sqliteConnection, MailSuite.Support.Valuestore.DBType);
                        sSql = "select ";
                        if (iDataType == 0)
                        {
                            sSql = sSql + "DISTINCT ";
                        }
                        sSql = sSql + "[" + strFieldName + "] from " + strTableName;
                        break;
                    case 1:
                        sSql = "Select [Report Condition] from Filter_2 Where [Report Id] = '" + EscapeQuotes(Valuestore.ReportId) + "'";
                        break;
                }
                // The query text is the same as in the other loaders; only the reader type and
                // connection differ.
                SQLiteDataReader rsFilter = Common.OpenLiteDataReaderWithQuery(sSql, sqliteConnection, "LoadDataFromLite");
                if (rsFilter == null)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadDataFromlite() ", "First RecordsetObjectOpen failed");
                }
                else if (rsFilter.HasRows)
                {
                    if (load == 1)
                    {
                        lbFilter.Items.Clear();
                        lbDisplayFilter.Items.Clear();
                        while (rsFilter.Read())
                        {
                            lbFilter.Items.Add(rsFilter["Report Condition"].ToString());
                            string strFilterQuery5 = rsFilter["Report Condition"].ToString();
                            strFilterQuery5 = strFilterQuery5.Replace("T0.", "");
                            strFilterQuery5 = strFilterQuery5.Replace("T1.", "");
                            strFilterQuery5 = strFilterQuery5.Replace("T2.", "");
                            lbDisplayFilter.Items.Add(strFilterQuery5);
                        }
                    }
                }
                if (rsFilter != null)
                {
                    rsFilter.Close();
                    rsFilter = null;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// OleDb counterpart of LoadDataFromDB with the same load 0 and load 1 behaviour, reading
        /// through oledbconn.
        /// </summary>
        private void LoadDataFromMDB(int load)
        {
            string sSql = string.Empty;

            try
            {
                string strFieldName;
                string strTableName;

                switch (load)
                {
                    case 0:
                        strFieldName = Convert.ToString(cboField.Text);
                        strFieldName = strFieldName.Replace("[", string.Empty);
                        strFieldName = strFieldName.Replace("]", string.Empty);
                        strTableName = "tblReport_" + Valuestore.ReportCategory + "_" + Valuestore.ReportId;

                        if (Valuestore.ReportCategory == "Other" || Valuestore.ReportCategory == "License")
                        {
                            if (Valuestore.ReportId == "OT1")
                            {
                                strTableName = "OtherMailboxActivity";
                            }
                            else if (Valuestore.ReportId == "OT2")
                            {
                                strTableName = "OtherGroupActivity";
                            }
                            else if (Valuestore.ReportId == "OT3")
                            {
                                strTableName = "OtherMailboxUsage";
                            }
                            else if (Valuestore.ReportId == "OT4")
                            {
                                strTableName = "OtherMailboxDetailUsage";
                            }
                            else if (Valuestore.ReportId == "L1")
                            {
                                strTableName = "LicenseinfoOrganization_1";
                            }
                            else if (Valuestore.ReportId == "L2")
                            {
                                strTableName = "LicenseinfoUsers_2";
                            }
                            else if (Valuestore.ReportId == "L3")
                            {
                                strTableName = "LicenseinfoUsersByLicense_1";
                            }
                            else if (Valuestore.ReportId == "L4")
                            {
                                strTableName = "LicenseCountbyLicenseType_1";
                            }
                        }

                        iDataType = GetDataTypeForFieldName(strTableName, strFieldName, connection, oledbconn, sqliteConnection, MailSuite.Support.Valuestore.DBType);
                        sSql = "select ";
                        if (iDataType == 0)
                        { // Only for String type we have to fetch DISTINCT 
                            sSql = sSql + "DISTINCT ";
                        }
                        sSql = sSql + "[" + strFieldName + "] from " + strTableName;
                        break;
                    case 1:
                        sSql = "Select [Report Condition] from Filter_2 Where [Report Id] = '" + EscapeQuotes(Valuestore.ReportId) + "'";
                        break;
                }
                // Unlike GetDataTypeForFieldName, this call passes true as the third argument to
                // the helper.
                OleDbDataReader rsFilter = Common.OpenOleDataReaderWithQuery(sSql, oledbconn, true, "LoadDataFromMDB");
                if (rsFilter == null)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadDataFromMDB() ", "First RecordsetObjectOpen failed");
                }
                else if (rsFilter.HasRows)
                {
                    if (load == 1)
                    {
                        lbFilter.Items.Clear();
                        lbDisplayFilter.Items.Clear();
                        while (rsFilter.Read())
                        {
                            lbFilter.Items.Add(rsFilter["Report Condition"].ToString());
                            string strFilterQueryONly = rsFilter["Report Condition"].ToString();

                            //For preceding table name
                            strFilterQueryONly = strFilterQueryONly.Replace("T0.", "");
                            strFilterQueryONly = strFilterQueryONly.Replace("T1.", "");
                            strFilterQueryONly = strFilterQueryONly.Replace("T2.", "");
                            lbDisplayFilter.Items.Add(strFilterQueryONly);
                        }
                    }
                }
                if (rsFilter != null)
                {
                    rsFilter.Close();
                    rsFilter = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Empties both lists and resets the add buttons to the no-condition state; nothing is
        /// written to Filter_2 until OK is pressed.
        /// </summary>
        private void cmdClearFilter_Click(object sender, EventArgs e)
        {
            if (lbFilter.Items.Count != 0)
            {
                // Removes from the last index down, so each RemoveAt uses an index that is still
                // valid in both lists.
                for (int count = lbFilter.Items.Count - 1; count >= 0; count += -1)
                {
                    lbFilter.Items.RemoveAt(count);
                    lbDisplayFilter.Items.RemoveAt(count);
                }
            }

            // After the loop the list is always empty, so this always takes the first branch.
            if (lbFilter.Items.Count == 0)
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

        private void cboField_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Adds the current field, operator and value as a condition joined with AND, then updates
        /// the buttons: the first added item turns ADD into AND and enables OR.
        /// </summary>
        private void cmdAdd_Click(object sender, EventArgs e)
        {
            AddDatatoFilter("AND");
            if (lbFilter.Items.Count == 0)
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

        //This Function Checks for the datatype of the input given
        //0 - String 
        //1 - Number
        //2 - Date Time
        //3 - Boolean

        //If strValue is empty the text of cboData is validated, else strValue is validated
        private bool IsValidInputforDataType(string strValue)
        {
            string strData;
            bool isValid = true;
            // An empty argument means check the value box, trimmed; any other string is checked as
            // given.
            if (strValue == "")
            {
                strData = Convert.ToString(cboData.Text.Trim());
            }
            else
            {
                strData = strValue;
            }

            // The check follows the iDataType field as last set, so it must be refreshed for the
            // current field before this runs.
            switch (iDataType)
            {
                case 2:
                    // Dates are parsed only for the OleDb database, where they are later written
                    // as #value#; other databases accept any text because the value is passed as a
                    // quoted string.
                    if (MailSuite.Support.Valuestore.DBType == 0)
                    {
                        DateTime dateValue;
                        isValid = DateTime.TryParse(strData, out dateValue);
                    }
                    else
                    {
                        isValid = true;
                    }
                    break;
                case 3:
                    // Case-sensitive: only True and False pass, so true or 1 are rejected.
                    if (strData == "True" || strData == "False")
                    {
                        isValid = true;
                    }
                    else
                    {
                        isValid = false;
                    }
                    break;
                case 1:
                    long numberValue;
                    // Whole numbers in invariant culture with optional sign and surrounding
                    // spaces: -5 passes, 1,000 and 2.5 fail.
                    isValid = long.TryParse(strData, NumberStyles.Integer, CultureInfo.InvariantCulture, out numberValue);
                    break;
                case 0:
                    isValid = true;
                    break;
            }
            // Null tests carry no value, so any text, including none, is accepted for them.
            if (cboOperator.Text == "Is Null" || cboOperator.Text == "Is Not Null")
            {
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Builds one condition from the combo boxes and value box and inserts it into both lists.
        /// The fragment gets a leading " AND " or " OR " when the list is not empty, a table
        /// prefix, the SQL operator and a value quoted for the field's type. Invalid input shows a
        /// message and adds nothing; OK and Clear are re-enabled from the final list count either
        /// way.
        /// </summary>
        private void AddDatatoFilter(string strLogicalOperator)
        {
            string strData;
            int iSelectedFilterIndex;
            string strTNO = string.Empty;
            string strDispFilterQuery = string.Empty;
            List<string> tableNames;
            string strTNO2 = null;
            string[] Names = null;
            // Same table list and order as LoadFields, so the position found below matches the
            // T-number used in the query.
            FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tableNames);
            Names = tableNames.ToArray();
            // With several tables, the loop finds the first table whose field list contains the
            // selected field text, brackets included, and records its name and a T0., T1. or T2.
            // prefix. Only positions 0 to 2 set a prefix; a field found in a fourth table leaves
            // the prefix unset.
            if (tableNames.Count > 1)
            {
                for (int FieldCount = 0; FieldCount <= Names.Length - 1; FieldCount++)
                {
                    string[] sRecFields = GetFieldsForRecipientTableName(Names[FieldCount], Valuestore.ReportId, Valuestore.ReportCategory);

                    for (int intRecFieldsCount = 0; intRecFieldsCount <= sRecFields.Length - 1; intRecFieldsCount++)
                    {
                        // For MI12, MI13 and the two named mail-item reports no match is ever
                        // taken, so no prefix is set and the condition later uses the bare field
                        // name.
                        if ((cboField.Text.Trim() == (sRecFields[intRecFieldsCount])) && !(Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName == "Mail Attachments" || Valuestore.ReportId == "MI13"))
                        {
                            if (FieldCount == 0)
                            {
                                strTNO = Names[0];
                                strTNO2 = "T" + FieldCount + ".";
                                break;
                            }
                            else if (FieldCount == 1)
                            {
                                strTNO = Names[1];
                                strTNO2 = "T" + FieldCount + ".";
                                break;
                            }
                            else if (FieldCount == 2)
                            {
                                strTNO = Names[2];
                                strTNO2 = "T" + FieldCount + ".";
                                break;
                            }
                        }
                        // The inner and outer checks stop both loops at the first table that set a
                        // prefix, so a field listed for two tables takes the lower T-number.
                        if (!string.IsNullOrEmpty(strTNO2))
                        {
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(strTNO2))
                    {
                        break;
                    }
                }
            }
            else
            {
                // A single-table report uses its only table for the type lookup; the T0. prefix is
                // added later.
                strTNO = Names[0];
            }

            //Get the Condition for that particular filter
            if (MailSuite.Support.Valuestore.DBType == 0)
            {
                // Only the OleDb database refreshes the field's type here, using the table found
                // above and the name without brackets. For SQL Server and SQLite the iDataType
                // field keeps whatever value it already holds.
                string strFieldNameOnly = Convert.ToString(cboField.Text.Trim()).Replace("[", string.Empty).Replace("]", string.Empty);
                iDataType = GetDataTypeForFieldName(strTNO, strFieldNameOnly, connection, oledbconn, sqliteConnection, MailSuite.Support.Valuestore.DBType);
            }

            // Validation uses the type just looked up, or the retained one, and the current
            // operator text.
            if (IsValidInputforDataType(""))
            {
                strData = Convert.ToString(cboData.Text.Trim());

                // The first condition gets no connector; later ones start with " AND " or " OR ",
                // which InsertOpenParenthesis and the Delete rule for the first item both depend
                // on.
                if (lbFilter.Items.Count == 0)
                {
                    strFilterQuery = "";
                    strDisplayFilterQuery = "";
                }
                else
                {
                    strFilterQuery = " " + strLogicalOperator + " ";
                    strDisplayFilterQuery = " " + strLogicalOperator + " ";
                }
                string _OperatorValue = cboOperator.Text;

                // Maps the three operator captions to SQL: Equals to =, Not Equals to <> and
                // Contains to like. Any other caption, such as Is Null, is used as its own text.
                if (_OperatorValue == "Equals")
                {
                    _OperatorValue = "=";
                }
                else
                {
                    if (_OperatorValue == "Not Equals")
                    {
                        _OperatorValue = "<>";
                    }
                    else
                    {
                        if (_OperatorValue == "Contains")
                        {
                            _OperatorValue = "like";
                        }
                    }
                }
                // Multi-table reports use the prefix found above. If none was found it is null,
                // and concatenating null in C# adds nothing.
                if (tableNames.Count > 1)
                {
                    strFilterQuery = strFilterQuery + strTNO2 + cboField.Text.Trim() + " " + _OperatorValue + " ";
                }
                else if (Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName == "Mail Attachments" || Valuestore.ReportId == "MI13")
                {
                    strFilterQuery = strFilterQuery + cboField.Text.Trim() + " " + _OperatorValue + " ";
                }
                else
                {
                    // Single-table reports always qualify the field as T0., e.g. T0.[City] = .
                    strFilterQuery = strFilterQuery + "T0." + cboField.Text.Trim() + " " + _OperatorValue + " ";
                }

                strDispFilterQuery = Convert.ToString(cboField.Text.Trim());
                strDispFilterQuery = strDispFilterQuery.Replace("[", string.Empty);
                strDispFilterQuery = strDispFilterQuery.Replace("]", string.Empty);
                // The display text repeats the field and operator with brackets but without a
                // table prefix.
                strDisplayFilterQuery = strDisplayFilterQuery + cboField.Text.Trim() + " " + _OperatorValue + " ";

                // Contains wraps the value in SQL % wildcards before quoting, e.g. ab becomes
                // '%ab%', matching any text containing ab.
                if (cboOperator.Text == "Contains")
                {
                    strData = "%" + strData + "%";
                }
                // Quoting follows the type code: strings and unknown codes become quoted literals
                // with doubled quotes, booleans stay bare, and numbers stay bare unless used with
                // Contains.
                switch (iDataType)
                {
                    case 2:
                        if (MailSuite.Support.Valuestore.DBType == 1 || MailSuite.Support.Valuestore.DBType == 2)
                        {
                            strData = "'" + strData.Replace("'", "''") + "'";
                        }
                        else
                        {
                            // Date literals for the OleDb database are wrapped in #, e.g.
                            // #2020-01-31#, and are not quote-escaped.
                            strData = "#" + strData + "#";
                        }
                        break;
                    case 0:
                        strData = "'" + strData.Replace("'", "''") + "'";
                        break;
                    case 1:
                        // A number with Contains becomes a quoted pattern such as '%42%', because
                        // like needs text; the value is not quote-escaped, which validation as a
                        // whole number makes unnecessary.
                        if (cboOperator.Text == "Contains")
                        {
                            strData = "'" + strData + "'";
                        }
                        break;
                    case 3:
                        // True and False are inserted bare, e.g. T0.[Licensed] = True.
                        break;
                    default:
                        strData = "'" + strData.Replace("'", "''") + "'";
                        break;
                }
                // Null operators drop the value entirely, leaving only the field and operator
                // text.
                if (cboOperator.Text == "Is Null" || cboOperator.Text == "Is Not Null")
                {
                    strData = "";
                }
                strFilterQuery += strData;
                strDisplayFilterQuery += strData;
                // Placement follows the selection: no selection appends at the end, otherwise the
                // new condition goes right after the selected one in both lists. An empty list
                // takes the first slot.
                iSelectedFilterIndex = lbFilter.SelectedIndex;
                if (lbFilter.Items.Count > 0)
                {
                    // Example: with items 0 and 1 and nothing selected, the new item becomes index
                    // 2 in both lists.
                    if (iSelectedFilterIndex == -1)
                    {
                        lbFilter.Items.Insert(lbFilter.Items.Count, strFilterQuery);
                        lbDisplayFilter.Items.Insert(lbDisplayFilter.Items.Count, strDisplayFilterQuery);
                    }
                    else if (iSelectedFilterIndex == 0)
                    {
                        lbFilter.Items.Insert(iSelectedFilterIndex + 1, strFilterQuery);
                        lbDisplayFilter.Items.Insert(iSelectedFilterIndex + 1, strDisplayFilterQuery);
                    }
                    else
                    {
                        // Inserting below the selection keeps the same index selected, and the
                        // selection is set again in both lists so they stay matched.
                        lbFilter.Items.Insert(iSelectedFilterIndex + 1, strFilterQuery);
                        lbFilter.SelectedIndex = iSelectedFilterIndex;
                        lbDisplayFilter.Items.Insert(iSelectedFilterIndex + 1, strDisplayFilterQuery);
                        lbDisplayFilter.SelectedIndex = iSelectedFilterIndex;
                    }
                }
                else
                {
                    // The first condition has no connector, so it is valid at the head of the
                    // combined query.
                    lbFilter.Items.Insert(0, strFilterQuery);
                    lbDisplayFilter.Items.Insert(0, strDisplayFilterQuery);
                }
            }
            else
            {
                // Nothing is added, but the button-state update below still runs.
                MessageBox.Show("Invalid input. Enter valid data corresponding to the expected field value type.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Enables OK and Clear Filter exactly when at least one condition exists; the OR
            // button and AND caption are updated by the click handlers instead.
            if (lbFilter.Items.Count == 0)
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
        /// Same as the AND button but joins with OR. The OR button is disabled while the list is
        /// empty, so the first condition comes through the AND button.
        /// </summary>
        private void cmdORToFilter_Click(object sender, EventArgs e)
        {
            AddDatatoFilter("OR");
        }
        /// <summary>
        /// Places "(" after a leading " AND " or " OR " connector, or at the start when there is none.
        /// </summary>
        private static string InsertOpenParenthesis(string value)
        {
            // The Substring offsets 5 and 4 are the lengths of " AND " and " OR ". Example: " AND
            // T0.[A] = 'x'" becomes " AND (T0.[A] = 'x'", and a first item with no connector gets
            // the parenthesis at the very start.
            if (value.StartsWith(" AND "))
            {
                return " AND (" + value.Substring(5);
            }
            if (value.StartsWith(" OR "))
            {
                return " OR (" + value.Substring(4);
            }
            return "(" + value;
        }

        /// <summary>
        /// Puts "(" at the start of the selected item's condition, after any connector, in both
        /// lists, so the lists stay aligned. cmdOK only checks that the counts balance.
        /// </summary>
        private void Open_Click(object sender, EventArgs e)
        {
            int iStartIndex;
            string strFilterStr;
            //Check whether there is ane Filter to add or not
            if (lbDisplayFilter.Items.Count > 0 && lbDisplayFilter.SelectedIndex > -1)
            {
                // The selected index in the visible list is used for both lists, relying on their
                // alignment; the hidden list keeps its own prefixed text and gets the same
                // parenthesis.
                iStartIndex = lbDisplayFilter.SelectedIndex;
                strFilterStr = lbDisplayFilter.Items[iStartIndex].ToString();
                lbDisplayFilter.Items[iStartIndex] = InsertOpenParenthesis(strFilterStr);
                lbFilter.Items[iStartIndex] = InsertOpenParenthesis(lbFilter.Items[iStartIndex].ToString());
            }
        }

        /// <summary>
        /// Appends ")" to the end of the selected condition, after its value, in both lists.
        /// Nothing limits how many can be added; balance is checked only when OK is pressed.
        /// </summary>
        private void Close1_Click(object sender, EventArgs e)
        {
            int iEndIndex;
            string strFilterStr;
            //Check whether there is ane Filter to add or not
            if (lbDisplayFilter.Items.Count > 0 && lbDisplayFilter.SelectedIndex > -1)
            {
                iEndIndex = lbDisplayFilter.SelectedIndex;
                strFilterStr = lbDisplayFilter.Items[iEndIndex].ToString();
                lbDisplayFilter.Items[iEndIndex] = strFilterStr + ")";
                lbFilter.Items[iEndIndex] = lbFilter.Items[iEndIndex].ToString() + ")";
            }
        }

        //Delete a '('
        private void DOpen_Click(object sender, EventArgs e)
        {
            // Removes every ( in the selected condition, not just one, including any typed inside
            // the value, in both lists.
            string strStartFilter;

            //Check whether there is ane Filter to add or not
            if (lbDisplayFilter.Items.Count > 0 && lbDisplayFilter.SelectedIndex > -1)
            {
                int iStartIndex = lbDisplayFilter.SelectedIndex;
                strStartFilter = lbDisplayFilter.Items[iStartIndex].ToString();
                strStartFilter = strStartFilter.Replace("(", string.Empty);
                lbDisplayFilter.Items[iStartIndex] = strStartFilter;
                lbFilter.Items[iStartIndex] = lbFilter.Items[iStartIndex].ToString().Replace("(", string.Empty);
            }
        }

        //Delete a ')'
        private void DClose_Click(object sender, EventArgs e)
        {
            // Removes every ) in the selected condition, including any inside the value, in both
            // lists.
            string strEndFilter;
            //Check whether there is ane Filter to add or not
            if (lbDisplayFilter.Items.Count > 0 && lbDisplayFilter.SelectedIndex > -1)
            {
                int iEndIndex = lbDisplayFilter.SelectedIndex;
                strEndFilter = lbDisplayFilter.Items[iEndIndex].ToString();
                strEndFilter = strEndFilter.Replace(")", string.Empty);
                lbDisplayFilter.Items[iEndIndex] = strEndFilter;
                lbFilter.Items[iEndIndex] = lbFilter.Items[iEndIndex].ToString().Replace(")", string.Empty);
            }
        }

        //Delete
        private void Delete_Click(object sender, EventArgs e)
        {
            // Removes the selected condition from both lists and moves the selection to a
            // neighbour; the add buttons are updated from the remaining count.
            int iSelectedFilterIndex;

            //Check whether there is ane Filter to add or not
            if (lbDisplayFilter.Items.Count > 0 && lbDisplayFilter.SelectedIndex > -1)
            {
                iSelectedFilterIndex = lbDisplayFilter.SelectedIndex;
                if (iSelectedFilterIndex != -1)
                {
                    // The first item has no leading connector while the others start with " AND "
                    // or " OR ", so removing it while others remain would leave the new first item
                    // starting with a connector. It can only be deleted when it is the last item
                    // left.
                    if (iSelectedFilterIndex == 0)
                    {
                        if (lbDisplayFilter.Items.Count > 1)
                        {
                            MessageBox.Show("Cannot remove the first condition while there are conditions below it", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            lbDisplayFilter.Items.RemoveAt(iSelectedFilterIndex);
                            lbFilter.Items.RemoveAt(iSelectedFilterIndex);
                        }
                    }
                    else
                    {
                        lbDisplayFilter.Items.RemoveAt(iSelectedFilterIndex);
                        lbFilter.Items.RemoveAt(iSelectedFilterIndex);
                        if (lbDisplayFilter.Items.Count > 0)
                        {
                            // After removal, the same index is selected if an item still sits
                            // there, else the new last item. Example: three items, deleting index
                            // 2 leaves two, so index 1 is selected; deleting index 1 leaves two,
                            // and index 1 is selected again.
                            if (iSelectedFilterIndex <= lbDisplayFilter.Items.Count)
                            {
                                if (iSelectedFilterIndex == lbDisplayFilter.Items.Count)
                                {
                                    lbDisplayFilter.SelectedIndex = iSelectedFilterIndex - 1;
                                    lbFilter.SelectedIndex = iSelectedFilterIndex - 1;
                                }
                                else
                                {
                                    lbDisplayFilter.SelectedIndex = iSelectedFilterIndex;
                                    lbFilter.SelectedIndex = iSelectedFilterIndex;
                                }
                            }
                        }
                        if (lbDisplayFilter.Items.Count == 0)
                        {
                            iSelectedFilterIndex = -1;
                        }
                        else
                        {
                            iSelectedFilterIndex = lbDisplayFilter.SelectedIndex;
                        }
                    }
                }
            }

            // Buttons follow the remaining count: an empty list disables OR and shows ADD,
            // otherwise OR is enabled and the caption reads AND. OK and Clear Filter are left as
            // they were.
            if (lbDisplayFilter.Items.Count == 0)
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
        /// Disposes the designer container, which owns the tooltip and image list, before the base
        /// form cleanup; the database handles held in fields are not touched here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. lbFilter is created hidden and tiny, while lbDisplayFilter is the list
        /// the user sees and selects in. cmdOK and cmdCancel carry DialogResult OK and Cancel. The
        /// toolbar items are added in the order FrmFilter_Load's even indexes expect, and the image
        /// list defines the Open, Close, DOpen, DClose, Delete and Clear keys used there. The Clear
        /// button and its separator are hidden and Clear has no click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmFilter));
            this.ToolStripSeparator4 = new ToolStripSeparator();
            this.ToolTip1 = new ToolTip(this.components);
            this.Clear = new ToolStripButton();
            this.ToolStripSeparator5 = new ToolStripSeparator();
            this.Delete = new ToolStripButton();
            this.GroupBox1 = new GroupBox();
            this.fraSep = new GroupBox();
            this.DescriptionPanel = new Panel();
            this.lblWindowDesc = new Label();
            this.TableLayoutPanel1 = new TableLayoutPanel();
            this.tbFilter = new ToolStrip();
            this.Open = new ToolStripButton();
            this.ToolStripSeparator1 = new ToolStripSeparator();
            this.Close1 = new ToolStripButton();
            this.ToolStripSeparator2 = new ToolStripSeparator();
            this.DOpen = new ToolStripButton();
            this.ToolStripSeparator3 = new ToolStripSeparator();
            this.DClose = new ToolStripButton();
            this.cmdClearFilter = new Button();
            this.cboField = new ComboBox();
            this.cmdCancel = new Button();
            this.cmdOK = new Button();
            this.cmdORToFilter = new Button();
            this.cmdAdd = new Button();
            this.lbFilter = new ListBox();
            this.cboOperator = new ComboBox();
            this.lblFieldValue = new Label();
            this.lblOperator = new Label();
            this.lblFieldName = new Label();
            this.lbDisplayFilter = new ListBox();
            this.ImgListTools = new ImageList(this.components);
            this.cboData = new TextBox();
            this.DescriptionPanel.SuspendLayout();
            this.TableLayoutPanel1.SuspendLayout();
            this.tbFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // ToolStripSeparator4
            // 
            this.ToolStripSeparator4.Name = "ToolStripSeparator4";
            this.ToolStripSeparator4.Size = new Size(6, 24);
            // 
            // Clear
            // 
            this.Clear.AutoSize = false;
            this.Clear.ImageScaling = ToolStripItemImageScaling.None;
            this.Clear.Name = "Clear";
            this.Clear.Size = new Size(24, 22);
            this.Clear.TextImageRelation = TextImageRelation.ImageAboveText;
            this.Clear.ToolTipText = "Delete All";
            this.Clear.Visible = false;
            // 
            // ToolStripSeparator5
            // 
            this.ToolStripSeparator5.Name = "ToolStripSeparator5";
            this.ToolStripSeparator5.Size = new Size(6, 25);
            this.ToolStripSeparator5.Visible = false;
            // 
            // Delete
            // 
            this.Delete.AutoSize = false;
            this.Delete.ImageScaling = ToolStripItemImageScaling.None;
            this.Delete.Name = "Delete";
            this.Delete.Size = new Size(24, 22);
            this.Delete.TextImageRelation = TextImageRelation.ImageAboveText;
            this.Delete.ToolTipText = "Delete Condition";
            this.Delete.Click += new EventHandler(this.Delete_Click);
            // 
            // GroupBox1
            // 
            this.GroupBox1.Location = new Point(-5, 109);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new Size(441, 2);
            this.GroupBox1.TabIndex = 38;
            this.GroupBox1.TabStop = false;
            // 
            // fraSep
            // 
            this.fraSep.Dock = DockStyle.Top;
            this.fraSep.Location = new Point(0, 34);
            this.fraSep.Name = "fraSep";
            this.fraSep.Size = new Size(434, 2);
            this.fraSep.TabIndex = 37;
            this.fraSep.TabStop = false;
            // 
            // DescriptionPanel
            // 
            this.DescriptionPanel.BackColor = Color.White;
            this.DescriptionPanel.BackgroundImageLayout = ImageLayout.Stretch;
            this.DescriptionPanel.Controls.Add(this.lblWindowDesc);
            this.DescriptionPanel.Dock = DockStyle.Top;
            this.DescriptionPanel.Location = new Point(0, 0);
            this.DescriptionPanel.Name = "DescriptionPanel";
            this.DescriptionPanel.Size = new Size(434, 34);
            this.DescriptionPanel.TabIndex = 36;
            // 
            // lblWindowDesc
            // 
            this.lblWindowDesc.BackColor = Color.Transparent;
            this.lblWindowDesc.Cursor = Cursors.Default;
            this.lblWindowDesc.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblWindowDesc.ForeColor = SystemColors.ControlText;
            this.lblWindowDesc.Location = new Point(8, 2);
            this.lblWindowDesc.Name = "lblWindowDesc";
            this.lblWindowDesc.RightToLeft = RightToLeft.No;
            this.lblWindowDesc.Size = new Size(398, 30);
            this.lblWindowDesc.TabIndex = 0;
            this.lblWindowDesc.Text = "Select the fields and the corresponding values to be filtered in the report";
            // 
            // TableLayoutPanel1
            // 
            this.TableLayoutPanel1.CellBorderStyle = TableLayoutPanelCellBorderStyle.Inset;
            this.TableLayoutPanel1.ColumnCount = 1;
            this.TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TableLayoutPanel1.Controls.Add(this.tbFilter, 0, 0);
            this.TableLayoutPanel1.Location = new Point(277, 114);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 1;
            this.TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.TableLayoutPanel1.Size = new Size(154, 28);
            this.TableLayoutPanel1.TabIndex = 35;
            // 
            // tbFilter
            // 
            this.tbFilter.Dock = DockStyle.None;
            this.tbFilter.GripStyle = ToolStripGripStyle.Hidden;
            this.tbFilter.Items.AddRange(new ToolStripItem[] {
            this.Open,
            this.ToolStripSeparator1,
            this.Close1,
            this.ToolStripSeparator2,
            this.DOpen,
            this.ToolStripSeparator3,
            this.DClose,
            this.ToolStripSeparator4,
            this.Delete,
            this.ToolStripSeparator5,
            this.Clear});
            this.tbFilter.Location = new Point(2, 2);
            this.tbFilter.Name = "tbFilter";
            this.tbFilter.Size = new Size(147, 24);
            this.tbFilter.TabIndex = 10;
            // 
            // Open
            // 
            this.Open.AutoSize = false;
            this.Open.ImageScaling = ToolStripItemImageScaling.None;
            this.Open.Name = "Open";
            this.Open.Size = new Size(24, 22);
            this.Open.TextImageRelation = TextImageRelation.ImageAboveText;
            this.Open.ToolTipText = "Insert '('";
            this.Open.Click += new EventHandler(this.Open_Click);
            // 
            // ToolStripSeparator1
            // 
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new Size(6, 24);
            // 
            // Close1
            // 
            this.Close1.AutoSize = false;
            this.Close1.ImageScaling = ToolStripItemImageScaling.None;
            this.Close1.Name = "Close1";
            this.Close1.Size = new Size(24, 22);
            this.Close1.TextImageRelation = TextImageRelation.ImageAboveText;
            this.Close1.ToolTipText = "Insert ')'";
            this.Close1.Click += new EventHandler(this.Close1_Click);
            // 
            // ToolStripSeparator2
            // 
            this.ToolStripSeparator2.Name = "ToolStripSeparator2";
            this.ToolStripSeparator2.Size = new Size(6, 24);
            // 
            // DOpen
            // 
            this.DOpen.AutoSize = false;
            this.DOpen.ImageScaling = ToolStripItemImageScaling.None;
            this.DOpen.Name = "DOpen";
            this.DOpen.Size = new Size(24, 22);
            this.DOpen.TextImageRelation = TextImageRelation.ImageAboveText;
            this.DOpen.ToolTipText = "Delete '('";
            this.DOpen.Click += new EventHandler(this.DOpen_Click);
            // 
            // ToolStripSeparator3
            // 
            this.ToolStripSeparator3.Name = "ToolStripSeparator3";
            this.ToolStripSeparator3.Size = new Size(6, 24);
            // 
            // DClose
            // 
            this.DClose.AutoSize = false;
            this.DClose.ImageScaling = ToolStripItemImageScaling.None;
            this.DClose.Name = "DClose";
            this.DClose.Size = new Size(24, 22);
            this.DClose.TextImageRelation = TextImageRelation.ImageAboveText;
            this.DClose.ToolTipText = "Delete ')'";
            this.DClose.Click += new EventHandler(this.DClose_Click);
            // 
            // cmdClearFilter
            // 
            this.cmdClearFilter.BackColor = SystemColors.Control;
            this.cmdClearFilter.Cursor = Cursors.Default;
            this.cmdClearFilter.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cmdClearFilter.ForeColor = SystemColors.ControlText;
            this.cmdClearFilter.Location = new Point(3, 247);
            this.cmdClearFilter.Name = "cmdClearFilter";
            this.cmdClearFilter.RightToLeft = RightToLeft.No;
            this.cmdClearFilter.Size = new Size(81, 23);
            this.cmdClearFilter.TabIndex = 34;
            this.cmdClearFilter.Text = "Cl&ear Filter";
            this.cmdClearFilter.UseVisualStyleBackColor = false;
            this.cmdClearFilter.Click += new EventHandler(this.cmdClearFilter_Click);
            // 
            // cboField
            // 
            this.cboField.BackColor = SystemColors.Window;
            this.cboField.Cursor = Cursors.Default;
            this.cboField.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboField.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cboField.ForeColor = SystemColors.WindowText;
            this.cboField.Location = new Point(3, 55);
            this.cboField.Name = "cboField";
            this.cboField.RightToLeft = RightToLeft.No;
            this.cboField.Size = new Size(145, 21);
            this.cboField.TabIndex = 22;
            this.cboField.SelectedIndexChanged += new EventHandler(this.cboField_SelectedIndexChanged);
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = SystemColors.Control;
            this.cmdCancel.Cursor = Cursors.Default;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cmdCancel.ForeColor = SystemColors.ControlText;
            this.cmdCancel.Location = new Point(356, 247);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.RightToLeft = RightToLeft.No;
            this.cmdCancel.Size = new Size(75, 23);
            this.cmdCancel.TabIndex = 31;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = false;
            this.cmdCancel.Click += new EventHandler(this.cbnCancel_Click);
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = SystemColors.Control;
            this.cmdOK.Cursor = Cursors.Default;
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cmdOK.ForeColor = SystemColors.ControlText;
            this.cmdOK.Location = new Point(276, 247);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.RightToLeft = RightToLeft.No;
            this.cmdOK.Size = new Size(75, 23);
            this.cmdOK.TabIndex = 30;
            this.cmdOK.Text = "&OK";
            this.cmdOK.UseVisualStyleBackColor = false;
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
            // 
            // cmdORToFilter
            // 
            this.cmdORToFilter.BackColor = SystemColors.Control;
            this.cmdORToFilter.Cursor = Cursors.Default;
            this.cmdORToFilter.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cmdORToFilter.ForeColor = SystemColors.ControlText;
            this.cmdORToFilter.Location = new Point(331, 80);
            this.cmdORToFilter.Name = "cmdORToFilter";
            this.cmdORToFilter.RightToLeft = RightToLeft.No;
            this.cmdORToFilter.Size = new Size(100, 23);
            this.cmdORToFilter.TabIndex = 28;
            this.cmdORToFilter.Text = "O&R To Filter";
            this.cmdORToFilter.UseVisualStyleBackColor = false;
            this.cmdORToFilter.Click += new EventHandler(this.cmdORToFilter_Click);
            // 
            // cmdAdd
            // 
            this.cmdAdd.BackColor = SystemColors.Control;
            this.cmdAdd.Cursor = Cursors.Default;
            this.cmdAdd.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cmdAdd.ForeColor = SystemColors.ControlText;
            this.cmdAdd.Location = new Point(220, 80);
            this.cmdAdd.Name = "cmdAdd";
            this.cmdAdd.RightToLeft = RightToLeft.No;
            this.cmdAdd.Size = new Size(105, 23);
            this.cmdAdd.TabIndex = 27;
            this.cmdAdd.Text = "&ADD To Filter";
            this.cmdAdd.UseVisualStyleBackColor = false;
            this.cmdAdd.Click += new EventHandler(this.cmdAdd_Click);
            // 
            // lbFilter
            // 
            this.lbFilter.BackColor = SystemColors.Window;
            this.lbFilter.Cursor = Cursors.Default;
            this.lbFilter.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbFilter.ForeColor = SystemColors.WindowText;
            this.lbFilter.Location = new Point(3, 149);
            this.lbFilter.Name = "lbFilter";
            this.lbFilter.RightToLeft = RightToLeft.No;
            this.lbFilter.Size = new Size(428, 4);
            this.lbFilter.TabIndex = 29;
            this.lbFilter.Visible = false;
            // 
            // cboOperator
            // 
            this.cboOperator.BackColor = SystemColors.Window;
            this.cboOperator.Cursor = Cursors.Default;
            this.cboOperator.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboOperator.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cboOperator.ForeColor = SystemColors.WindowText;
            this.cboOperator.Location = new Point(155, 55);
            this.cboOperator.Name = "cboOperator";
            this.cboOperator.RightToLeft = RightToLeft.No;
            this.cboOperator.Size = new Size(102, 21);
            this.cboOperator.TabIndex = 24;
            this.cboOperator.SelectedIndexChanged += new EventHandler(this.cboOperator_SelectedIndexChanged);
            // 
            // lblFieldValue
            // 
            this.lblFieldValue.AutoSize = true;
            this.lblFieldValue.BackColor = SystemColors.Control;
            this.lblFieldValue.Cursor = Cursors.Default;
            this.lblFieldValue.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblFieldValue.ForeColor = SystemColors.ControlText;
            this.lblFieldValue.Location = new Point(258, 40);
            this.lblFieldValue.Name = "lblFieldValue";
            this.lblFieldValue.RightToLeft = RightToLeft.No;
            this.lblFieldValue.Size = new Size(33, 13);
            this.lblFieldValue.TabIndex = 25;
            this.lblFieldValue.Text = "&Value";
            // 
            // lblOperator
            // 
            this.lblOperator.AutoSize = true;
            this.lblOperator.BackColor = SystemColors.Control;
            this.lblOperator.Cursor = Cursors.Default;
            this.lblOperator.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblOperator.ForeColor = SystemColors.ControlText;
            this.lblOperator.Location = new Point(155, 40);
            this.lblOperator.Name = "lblOperator";
            this.lblOperator.RightToLeft = RightToLeft.No;
            this.lblOperator.Size = new Size(51, 13);
            this.lblOperator.TabIndex = 23;
            this.lblOperator.Text = "Opera&tor";
            // 
            // lblFieldName
            // 
            this.lblFieldName.AutoSize = true;
            this.lblFieldName.BackColor = SystemColors.Control;
            this.lblFieldName.Cursor = Cursors.Default;
            this.lblFieldName.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblFieldName.ForeColor = SystemColors.ControlText;
            this.lblFieldName.Location = new Point(3, 40);
            this.lblFieldName.Name = "lblFieldName";
            this.lblFieldName.RightToLeft = RightToLeft.No;
            this.lblFieldName.Size = new Size(29, 13);
            this.lblFieldName.TabIndex = 21;
            this.lblFieldName.Text = "&Field";
            // 
            // lbDisplayFilter
            // 
            this.lbDisplayFilter.BackColor = SystemColors.Window;
            this.lbDisplayFilter.Cursor = Cursors.Default;
            this.lbDisplayFilter.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lbDisplayFilter.ForeColor = SystemColors.WindowText;
            this.lbDisplayFilter.Location = new Point(3, 159);
            this.lbDisplayFilter.Name = "lbDisplayFilter";
            this.lbDisplayFilter.RightToLeft = RightToLeft.No;
            this.lbDisplayFilter.Size = new Size(428, 82);
            this.lbDisplayFilter.TabIndex = 39;
            // 
            // ImgListTools
            // 
            this.ImgListTools.ImageStream = ((ImageListStreamer)(resources.GetObject("ImgListTools.ImageStream")));
            this.ImgListTools.TransparentColor = Color.FromArgb(192, 192, 192);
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
            // cboData
            // 
            this.cboData.Location = new Point(263, 55);
            this.cboData.Name = "cboData";
            this.cboData.Size = new Size(168, 20);
            this.cboData.TabIndex = 40;
            // 
            // FrmFilter
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(434, 273);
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
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmFilter";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Filter";
            this.Load += new EventHandler(this.FrmFilter_Load);
            this.DescriptionPanel.ResumeLayout(false);
            this.TableLayoutPanel1.ResumeLayout(false);
            this.TableLayoutPanel1.PerformLayout();
            this.tbFilter.ResumeLayout(false);
            this.tbFilter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
