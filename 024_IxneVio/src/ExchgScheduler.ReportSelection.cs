/*
 * Reads the members of a distribution group through a remote PowerShell runspace and saves them as
 * rows in a database table, and handles the report tree, select-all and export controls of the
 * scheduler form. WriteGroupUserstoDB builds a 12-column DataTable from
 * Get-DistributionGroupMember output. It then picks a write path from the runtime type of the
 * shared Connection field: SQL Server bulk copy, or row-by-row parameterized INSERTs for OLE DB
 * and SQLite. Selecting a report in the tree calls GetCoumnsforSelectedReport, which fills the
 * lvwCustomize list from CustomFields1. In edit mode, GetEditItemsChecked then re-checks only the
 * saved fields. Errors are logged or swallowed in every method rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using sqlite = System.Data.SQLite;

namespace IxneVio
{
    public partial class ExchgScheduler : System.Windows.Forms.Form
    {
        #region Methods

        #region Get Report in progress result and data collection time

        /// <summary>
        /// Only the group name and runspace are used; url and connInfo are accepted but not read
        /// here. Rows are written to the table named by the tableName field through the shared
        /// Connection. The on-screen collection time changes only when at least one member row was
        /// built.
        /// </summary>
        private void WriteGroupUserstoDB(string grupName, string url, System.Management.Automation.Runspaces.WSManConnectionInfo connInfo, System.Management.Automation.Runspaces.Runspace runspace)
        {
            try
            {
                // sessionIndex is saved before CheckUsersinGroups and written back afterwards.
                // Whatever that call leaves in the field, the rows below are stamped from the
                // value it had on entry.
                int SesIndex = this.sessionIndex;
                CheckUsersinGroups();
                this.sessionIndex = SesIndex;
                // A single timestamp is taken up front, so every row gets the same Current Date,
                // and the same value later becomes dateCollectionTime.
                DateTime currentDateandTime = DateTime.Now;
                // The column order here is the order every write path uses, so the destination
                // table must accept these 12 columns by these names.
                DataTable Dt_GetGroupUsers = new DataTable();
                Dt_GetGroupUsers.Columns.Add("Display Name");
                Dt_GetGroupUsers.Columns.Add("E-mail Address");
                Dt_GetGroupUsers.Columns.Add("Distinguished Name");
                Dt_GetGroupUsers.Columns.Add("Alias");
                Dt_GetGroupUsers.Columns.Add("Identity");
                Dt_GetGroupUsers.Columns.Add("ObjectType");
                Dt_GetGroupUsers.Columns.Add("Recipient Type");
                Dt_GetGroupUsers.Columns.Add("Created Date");
                Dt_GetGroupUsers.Columns.Add("Modified Date");
                Dt_GetGroupUsers.Columns.Add("Session Index");
                Dt_GetGroupUsers.Columns.Add("Current Date");
                Dt_GetGroupUsers.Columns.Add("Context Login");
                try
                {
                    // The command runs on the caller's already-open runspace, so the caller owns
                    // its lifetime. Any exception in this block is logged, and the code still goes
                    // on to write whatever rows were built before the failure.
                    System.Management.Automation.PowerShell Ps_Groupusers = System.Management.Automation.PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                    Ps_Groupusers.AddParameter("-Identity", grupName);
                    // "unlimited" lifts the cmdlet's default result cap, so every member of a
                    // large group is returned.
                    Ps_Groupusers.AddParameter("-ResultSize", "unlimited");
                    Ps_Groupusers.Runspace = runspace;
                    Collection<System.Management.Automation.PSObject> PsObject_GroupUsers = Ps_Groupusers.Invoke();
                    // An empty result adds no rows, which skips the whole write step and leaves
                    // the collection-time label unchanged.
                    if (PsObject_GroupUsers != null && PsObject_GroupUsers.Count > 0)
                    {
                        foreach (System.Management.Automation.PSObject Obj_groupUserDetails in PsObject_GroupUsers)
                        {
                            System.Data.DataRow dr_GroupUsers = Dt_GetGroupUsers.NewRow();
                            dr_GroupUsers["Display Name"] = Obj_groupUserDetails.Properties["DisplayName"].Value.ToString();
                            // When the primary SMTP address is empty, WindowsLiveId is stored
                            // instead. For example, a member with no primary address but a Live ID
                            // of the form user@domain gets that value in E-mail Address.
                            string emailaddress = Obj_groupUserDetails.Properties["primarysmtpaddress"].Value.ToString();
                            if (!string.IsNullOrEmpty(emailaddress))
                            {
                                dr_GroupUsers["E-mail Address"] = emailaddress;
                            }
                            else
                            {
                                dr_GroupUsers["E-mail Address"] = Obj_groupUserDetails.Properties["WindowsLiveId"].Value.ToString();
                            }
                            dr_GroupUsers["Distinguished Name"] = Obj_groupUserDetails.Properties["DistinguishedName"].Value.ToString();
                            dr_GroupUsers["Alias"] = Obj_groupUserDetails.Properties["Alias"].Value.ToString();
                            dr_GroupUsers["Identity"] = Obj_groupUserDetails.Properties["Identity"].Value.ToString();
                            // ObjectType holds the group name, so rows from different groups can
                            // be told apart in the same table.
                            dr_GroupUsers["ObjectType"] = grupName;
                            // This empty string goes to SQL Server as-is through bulk copy. In the
                            // OLE DB and SQLite paths it becomes DBNull, because those paths map
                            // every empty value to null.
                            dr_GroupUsers["Recipient Type"] = "";
                            dr_GroupUsers["Created Date"] = Convert.ToDateTime(Obj_groupUserDetails.Properties["WhenCreated"].Value, System.Globalization.CultureInfo.CurrentCulture);
                            dr_GroupUsers["Modified Date"] = Convert.ToDateTime(Obj_groupUserDetails.Properties["WhenChanged"].Value, System.Globalization.CultureInfo.CurrentCulture);
                            // The stored index is one past the field's value: with sessionIndex at
                            // 4, every row gets 5.
                            dr_GroupUsers["Session Index"] = this.sessionIndex + 1;
                            // The time is first formatted with the invariant culture in
                            // month/day/year order, so the text passed to ConvertValueToDbtype
                            // does not depend on the machine's regional settings.
                            dr_GroupUsers["Current Date"] = this.ConvertValueToDbtype(currentDateandTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                            dr_GroupUsers["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                            Dt_GetGroupUsers.Rows.Add(dr_GroupUsers);
                            Dt_GetGroupUsers.AcceptChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while invoking or reading a member stops adding further rows; rows
                    // already added are still written below.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("mailboxpicker", "writegroupuserstodb", ex.Message);
                }
                if (Dt_GetGroupUsers.Rows.Count > 0)
                {
                    // The backend is chosen by the connection's ToString text, which for these
                    // classes is the type name. "system.data.sqlite.sqliteconnection" does not
                    // contain "sqlconnection", so a SQLite connection falls through to the last
                    // branch.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        var cn = (SqlConnection)Connection;
                        try
                        {
                            // Exceptions from Open are ignored, so a connection that is already
                            // open is used as it is; any other open failure shows up at the write
                            // and is logged by the outer catch.
                            cn.Open();
                        }
                        catch
                        {
                        }

                        // With no column mappings set, SqlBulkCopy matches source columns to
                        // destination columns by position, so the destination table's column order
                        // must line up with the DataTable's.
                        using (var bulkCopy = new SqlBulkCopy(cn))
                        {
                            // Rows go to the server in batches of 100. A failure in the middle can
                            // leave earlier batches already committed.
                            bulkCopy.BatchSize = 100;
                            // A timeout of 0 means the bulk copy has no time limit.
                            bulkCopy.BulkCopyTimeout = 0;
                            bulkCopy.DestinationTableName = tableName;
                            bulkCopy.WriteToServer(Dt_GetGroupUsers);
                        }
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        // Each row is inserted with its own command, and a failing row is logged
                        // and skipped, so the other rows are still inserted.
                        var cn = (OleDbConnection)Connection;
                        try
                        {
                            cn.Open();
                        }
                        catch { }

                        foreach (DataRow dr in Dt_GetGroupUsers.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                // For one row the finished text reads INSERT INTO [table]
                                // ([Display Name], ..., [Context Login] ) VALUES (?, ..., ? ) with
                                // 12 placeholders.
                                sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sb.Append("(");
                                foreach (DataColumn dco in Dt_GetGroupUsers.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dco.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                    }
                                }
                                // This removes the comma of the final ", " and leaves the trailing
                                // space before the closing parenthesis is added.
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn dco in Dt_GetGroupUsers.Columns)
                                {
                                    string columnvalue = dr[dco.ColumnName].ToString();
                                    // An empty cell becomes null here and is then stored as
                                    // DBNull.Value, so empty strings reach the database as NULL.
                                    if (columnvalue == "")
                                        columnvalue = null;
                                    // OLE DB placeholders are positional, so the values list must
                                    // stay in the same column order as the names added above.
                                    sb.Append("?, ");
                                    values.Add(columnvalue ?? (object)DBNull.Value);
                                }

                                sb.Remove(sb.Length - 2, 1);
                                string insertquery = sb.Append(")").ToString();

                                // If tableName already carries its own brackets, the wrapping
                                // above doubles them; collapsing "[[" and "]]" back to single
                                // brackets restores a valid identifier.
                                if (insertquery.ToLower().Contains("[["))
                                {
                                    insertquery = insertquery.Replace("[[", "[");
                                }
                                if (insertquery.ToLower().Contains("]]"))
                                {
                                    insertquery = insertquery.Replace("]]", "]");
                                }

                                var cmd = new OleDbCommand(insertquery, cn);
                                foreach (object value in values)
                                {
                                    // The "?" name is ignored by OLE DB; parameters bind strictly
                                    // in the order they are added.
                                    cmd.Parameters.AddWithValue("?", value);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // Any connection that is neither SQL Server nor OLE DB is cast to
                        // SQLiteConnection. If it is some other type the cast throws, and the
                        // outer catch logs it with nothing written.
                        var cn = (sqlite.SQLiteConnection)Connection;
                        try
                        {
                            cn.Open();
                        }
                        catch { }

                        // This builds the same statement as the OLE DB path but uses named
                        // parameters @p0 to @p11 instead of "?".
                        foreach (DataRow dr in Dt_GetGroupUsers.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sb.Append("(");
                                foreach (DataColumn dco in Dt_GetGroupUsers.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dco.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                                    }
                                }
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn dco in Dt_GetGroupUsers.Columns)
                                {
                                    string columnvalue = dr[dco.ColumnName].ToString();
                                    if (columnvalue == "")
                                        columnvalue = null;
                                    // values.Count is read before the Add, so the first column
                                    // gets @p0, the second @p1, and so on, matching the index of
                                    // its value in the list.
                                    sb.Append(string.Format("@p{0}, ", values.Count));
                                    values.Add(columnvalue ?? (object)DBNull.Value);
                                }

                                sb.Remove(sb.Length - 2, 1);
                                string insertquery = sb.Append(")").ToString();
                                if (insertquery.ToLower().Contains("[["))
                                {
                                    insertquery = insertquery.Replace("[[", "[");
                                }
                                if (insertquery.ToLower().Contains("]]"))
                                {
                                    insertquery = insertquery.Replace("]]", "]");
                                }

                                var cmd = new sqlite.SQLiteCommand(insertquery, cn);
                                // Parameter names are rebuilt from the list index, so they line up
                                // with the @p names written into the statement text.
                                for (int p = 0; p < values.Count; p++)
                                {
                                    cmd.Parameters.AddWithValue("@p" + p, values[p]);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
                            }
                        }
                    }
                    // The collection time is updated only after the write attempt, even if some
                    // rows failed and were only logged.
                    this.dateCollectionTime = currentDateandTime;
                    // The label belongs to the UI thread. When this method runs on a background
                    // thread, the update is marshalled with Invoke, which blocks until the UI
                    // thread has applied it.
                    if (this.InvokeRequired == true)
                    {
                        //to call from a another thread
                        Invoke(new MethodInvoker(delegate ()
                        {
                            lblDataCollectionTime.Text = dateCollectionTime.ToString();
                        }));
                    }
                    else
                    {
                        //for the otherway
                        lblDataCollectionTime.Text = dateCollectionTime.ToString();
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner blocks are logged here: a bad cast of Connection, a
                // bulk copy error, or an exception from CheckUsersinGroups.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mailboxpicker", "WriteGroupUserstoDB", ex.Message);
            }
        }
        #endregion

        #region Event

        /// <summary>
        /// Checks or unchecks every recipient in RecipientsListview to match the select-all box.
        /// </summary>
        private void chkSelectAll_CheckedChanged_1(object sender, System.EventArgs e)
        {
            var withBlock = RecipientsListview;
            try
            {
                if (chkSelectAll.Checked == true)
                {
                    foreach (ListViewItem item in withBlock.Items)
                    {
                        // The ItemChecked handler is detached around each change, so setting many
                        // items does not raise RecipientsListview_ItemChecked once per item.
                        withBlock.ItemChecked -= RecipientsListview_ItemChecked;
                        item.Checked = true;
                        withBlock.ItemChecked += RecipientsListview_ItemChecked;
                    }
                }
                else
                {
                    foreach (ListViewItem item in withBlock.Items)
                    {
                        withBlock.ItemChecked -= RecipientsListview_ItemChecked;
                        item.Checked = false;
                        withBlock.ItemChecked += RecipientsListview_ItemChecked;
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "chkSelectAll_CheckedChanged", ex.Message);
            }
        }

        /// <summary>
        /// Enables the export path, Save As button and overwrite/rename options only while export
        /// is checked.
        /// </summary>
        private void chkExport_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Everything is disabled first and re-enabled only when checked, so after this
                // runs each control's Enabled equals chkExport.Checked.
                txtExportPath.Enabled = false;
                btnSaveAs.Enabled = false;
                rdbExportOverwrite.Enabled = false;
                rdbExportRename.Enabled = false;
                if (chkExport.Checked == true)
                {
                    txtExportPath.Enabled = true;
                    btnSaveAs.Enabled = true;
                    rdbExportOverwrite.Enabled = true;
                    rdbExportRename.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "chkExport_CheckedChanged", ex.Message);
            }
        }

        //treeview after
        private void treeScheduleReports_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                string ReportId = string.Empty;
                string ReportName = string.Empty;
                string ReportCategory = string.Empty;
                // A category node at level 0 is replaced by its first child, so clicking a
                // category selects its first report. A category with no children throws here, and
                // the error is logged.
                if (treeScheduleReports.SelectedNode.Level == 0)
                {
                    treeScheduleReports.SelectedNode = treeScheduleReports.SelectedNode.Nodes[0];
                }
                if (treeScheduleReports.SelectedNode.Level == 1)
                {

                    // The node's Name is the report id and its Text is the display name; the
                    // category comes from the parent node's Name.
                    ReportId = treeScheduleReports.SelectedNode.Name;
                    ReportName = treeScheduleReports.SelectedNode.Text;
                    ReportCategory = treeScheduleReports.SelectedNode.Parent.Name.Trim();

                    GetCoumnsforSelectedReport(ReportId, ReportName, ReportCategory);

                    // In edit mode, the saved field lists are applied only when the selected id
                    // matches xmlDetails.ReportName, ignoring case.
                    if (isEditMode && string.Equals(ReportId, xmlDetails.ReportName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(xmlDetails.strCustomFields2))
                        {
                            GetEditItemsChecked(xmlDetails.strCustomFields2, lvwCustomize, ChkSelectAll1);
                        }

                        // GetEditItemsChecked resets every item on each call, so when both saved
                        // lists are present, the checks from strCustomFields1 (applied second) are
                        // the ones left.
                        if (!string.IsNullOrEmpty(xmlDetails.strCustomFields1))
                        {
                            GetEditItemsChecked(xmlDetails.strCustomFields1, lvwCustomize, ChkSelectAll1);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "treeScheduledReports_AfterSelect", ex.Message);
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Each item is checked only if its text exactly matches one of the comma-separated names
        /// after trimming whitespace. The comparison is case-sensitive. Any exception is silently
        /// ignored.
        /// </summary>
        private void GetEditItemsChecked(string CustomFields, ListView lvwCustomize, CheckBox ChkSelectAll1)
        {
            try
            {
                System.Collections.Generic.List<string> _CustomFieldsList = new System.Collections.Generic.List<string>();
                // Spaces after the commas are removed; for example, "Alias, Identity" gives
                // "Alias" and "Identity".
                foreach (string field in CustomFields.Split(','))
                {
                    string columnAlias = field.Trim();
                    columnAlias = columnAlias.TrimStart();
                    columnAlias = columnAlias.TrimEnd();
                    _CustomFieldsList.Add(columnAlias);
                }
                int checkedCount = 0;
                foreach (ListViewItem item in lvwCustomize.Items)
                {
                    // Items not in the list are actively unchecked, so earlier checks do not carry
                    // over.
                    if (_CustomFieldsList.Contains(item.Text))
                    {
                        item.Checked = true;
                        checkedCount += 1;
                    }
                    else
                    {
                        item.Checked = false;
                    }
                }
                // The select-all box is checked only when every item matched. For example, 3 items
                // with 3 matches sets it to true, while 3 items with 2 matches sets it to false.
                // An empty list view also counts as all matched.
                if (lvwCustomize.Items.Count == checkedCount)
                {
                    // The CheckedChanged handler is detached while the box is set, so changing it
                    // here does not re-check or uncheck all the items.
                    ChkSelectAll1.CheckedChanged -= ChkSelectAll1_CheckedChanged;
                    ChkSelectAll1.Checked = true;
                    ChkSelectAll1.CheckedChanged += ChkSelectAll1_CheckedChanged;
                }
                else
                {
                    ChkSelectAll1.CheckedChanged -= ChkSelectAll1_CheckedChanged;
                    ChkSelectAll1.Checked = false;
                    ChkSelectAll1.CheckedChanged += ChkSelectAll1_CheckedChanged;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds the comma-separated field list in CustomFields1 for the chosen report, then adds
        /// each field to lvwCustomize as a checked item.
        /// </summary>
        private void GetCoumnsforSelectedReport(string ReportId, string ReportName, string ReportCategory)
        {
            try
            {
                // The text set on the next lines is the default message; the earlier call sets up
                // the custom-field state before the list is rebuilt.
                this.SetCustomFieldPropertiesInitial();
                txtCustomization.Text = " Customization is not available for this report";
                lblCustomReport.Text = string.Format("Custom Fields:");

                List<string> lstTitle;
                string[] Tablenames = null;

                // For these reports the customization controls are disabled, but the field list
                // below is still built.
                if (ReportId == "LI9" || ReportCategory == "lstMailVolumeReport" || ReportCategory == "lstMailSizeReport" || ReportCategory == "lstMailAttachmentReports" || ReportCategory == "lstMailGrowthReport" || ReportCategory == "ConvRep" || ReportCategory == "ResMBReports")
                {
                    this.SetCustomizeFieldsDiabled();
                }

                // Reports outside the Dashboard category get their fields from their tables.
                // Dashboard reports use the fixed lists below.
                if (ReportCategory != "Dashboard")
                {
                    FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out lstTitle);
                    Tablenames = lstTitle.ToArray();
                    // Fields from all of the report's tables are appended to CustomFields1 with a
                    // comma between them, and empty field names are skipped. The list is added to
                    // here rather than reset.
                    for (int i = 0; i <= Tablenames.Length - 1; i++)
                    {
                        string[] fields = GetFieldsForRecipientTableName(Tablenames[i], ReportId, ReportCategory);
                        for (int j = 0; j <= fields.Length - 1; j++)
                        {
                            if (!string.IsNullOrEmpty(fields[j]))
                            {
                                // The comma is added only when CustomFields1 already has content,
                                // so the first field has no leading comma.
                                if (!string.IsNullOrEmpty(this.CustomFields1))
                                {
                                    this.CustomFields1 += ",";
                                }
                                this.CustomFields1 += fields[j];
                            }
                        }
                    }
                }
                else if (ReportId == "DS01")
                {
                    // The dashboard ids each set a fixed bracketed list. A Dashboard id not listed
                    // here leaves CustomFields1 as it was.
                    this.CustomFields1 = "[Display Name], [User Principal Name], [Storage Used(MB)], [Mailbox Created Date], [Last Activity Date], [Item Count]";
                }
                else if (ReportId == "DS02")
                {
                    this.CustomFields1 = "[Display Name], [User Principal Name], [Item Count], [Mailbox Created Date], [Last Activity Date], [Storage Used(MB)]";
                }
                else if (ReportId == "DS07")
                {
                    this.CustomFields1 = "[Folder Name], [Folder Path], [Item Count], [Folder Size(MB)]";
                }
                else if (ReportId == "DS10")
                {
                    this.CustomFields1 = "[User Name], [Mail Address], [Role Name]";
                }
                else if (ReportId == "DS11")
                {
                    this.CustomFields1 = "[Display Name], [Mail Address], [Group Type], [Created Date], [Member Count]";
                }
                else if (ReportId == "DS12")
                {
                    this.CustomFields1 = "[User Name], [Mobile Name], [IMEI Number], [Device OS], [Mobile Operator], [OS Language], [Mobile Number], [Device Type], [DeviceUserAgent], [Device Model], [First Time Sync], [Device Access State], [Device Access State Reason], [client Version], [Client Type], [IsDisabled], [Identity], [Created Date], [Modified Date]";
                }
                else if (ReportId == "DS13")
                {
                    this.CustomFields1 = "[Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]";
                }
                else if (ReportId == "DSExternal")
                {
                    this.CustomFields1 = "[Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]";
                }
                else if (ReportId == "DSMailbox")
                {
                    this.CustomFields1 = "[Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]";
                }
                else if (ReportId == "DS14")
                {
                    this.CustomFields1 = "[User Name], [Display Name], [Identity], [Alias], [Location], [Mail Address], [Account Disabled], [Created Date], [Mailbox When Created], [Modified Date], [IsShared]";
                }
                else if (ReportId == "DS16")
                {
                    this.CustomFields1 = "[Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]";
                }
                else if (ReportId == "DSRecentGroups")
                {
                    this.CustomFields1 = "[Display Name], [Mail Address], [Group Type], [Created Date], [Member Count]";
                }
                else if (ReportId == "DS19")
                {
                    this.CustomFields1 = "[Display Name], [Mail Address], [Group Type], [Managed By], [Created Date], [Description]";
                }
                else if (ReportId == "DS24")
                {
                    this.CustomFields1 = "[Display Name], [Mail Address], [Member Count], [Group Type], [Created Date]";
                }

                // lstCustomFieldsTable1 is rebuilt from scratch each time, while items are only
                // appended to lvwCustomize.
                this.lstCustomFieldsTable1.Clear();
                if (!string.IsNullOrEmpty(this.CustomFields1))
                {
                    // Splitting on commas, then trimming spaces and brackets, turns " [Item
                    // Count]" into "Item Count".
                    foreach (string fieldName in this.CustomFields1.Split(','))
                    {
                        string columnAlias = fieldName.Trim();
                        // TrimStart and TrimEnd remove every leading '[' and trailing ']', not
                        // just one of each.
                        columnAlias = columnAlias.TrimStart('[');
                        columnAlias = columnAlias.TrimEnd(']');
                        this.lstCustomFieldsTable1.Add(columnAlias);
                    }

                    if (this.lstCustomFieldsTable1.Count!=0) {
                        foreach (string colName in this.lstCustomFieldsTable1)
                        {
                            // Items are added by display name without brackets, which is the text
                            // GetEditItemsChecked later compares against.
                            lvwCustomize.Items.Add(colName);

                        }

                        foreach (ListViewItem lv in lvwCustomize.Items)
                        {
                            lv.Checked = true;
                        }
                        // The box is set without detaching its CheckedChanged handler, unlike in
                        // GetEditItemsChecked, so that handler runs if the state changes.
                        ChkSelectAll1.Checked = true;
                    }

                    }

            }
            catch (Exception ex)
            {
                // Errors from table or field lookup stop the list from being filled, and the error
                // is only logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetColumnsforSelectedReport", ex.Message);
            }
        }
        #endregion
        #endregion


    }
}
