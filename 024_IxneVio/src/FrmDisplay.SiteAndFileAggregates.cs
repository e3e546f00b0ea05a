/*
 * Turns a table of audit records into summary tables for the report dialog: per-user operation
 * counts limited to the busiest users, or per-file hit counts for two report ids. Each aggregator
 * sets AggregatedDate from the CurrentDate of the last input row. Each one logs failures instead
 * of throwing and returns whatever table it had built so far. Two helpers build bracketed OR
 * filter clauses over operations or user ids, adding a case-insensitive collation for database
 * type 2. The rest maps an audit category to a list-view control name, pages through directory
 * users with Microsoft Graph to collect principal names, and lays out the dialog's controls and
 * its cancellable background worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Microsoft.Graph;
using IxneVio.Audit;

namespace IxneVio
{
    #region FrmDisplay

    /// <summary>
    /// Represents report progress
    /// </summary>
    public partial class FrmDisplay : System.Windows.Forms.Form
    {
        #region Declaration

        /// <summary>
        /// Static, so the value is shared by every FrmDisplay instance for the life of the process.
        /// </summary>
        public static bool LoadExisting = false;
        // to check the filter is applied or not
        internal static bool IsFiltered = false;
        /// <summary>
        /// Static and shared like the flags above; starts empty.
        /// </summary>
        public static string AuditFilterQuery = string.Empty;

        #endregion

        #region Methods
        /// <summary>
        /// Specifies to aggregate the audit records by its user
        /// <param> data table</param>
        /// </summary>
        private DataTable GetAggregatedSiteTable(DataTable originalTable)
        {
            string categoryMap = "GetAggregatedSiteTable";
            // The table is created before the try, so any failure still returns it with the
            // columns and rows added so far, never null.
            DataTable aggregatedTable = new DataTable();
            try
            {
                aggregatedTable.Columns.Add("User Name");
                // The key is lowercased, so "UserA" and "usera" count as one user; groups are
                // sorted by row count and Take(TopSiteUser) keeps the busiest. Example: 3 "UserA"
                // rows, 2 "usera" rows and 4 "UserB" rows give usera 5 and userb 4, and
                // TopSiteUser 1 keeps only usera. A null "User id" throws while grouping, before
                // any row is added, and the outer catch handles it.
                foreach (var accessedTime in (from row in originalTable.AsEnumerable()
                                              group row by row.Field<string>("User id").ToLower() into grp
                                              orderby grp.Count() descending
                                              select new { UserName = grp.Key, ActivityHits = grp.Count() }).Take(TopSiteUser))
                {
                    // Per-user try: a failure drops only this user's row and the loop moves on to
                    // the next user.
                    try
                    {
                        DataRow row = aggregatedTable.NewRow();

                        row["User Name"] = accessedTime.UserName;

                        // Rescans the whole table for this user, using ToString so DBNull compares
                        // as an empty string, then counts the user's lowercased operations,
                        // busiest first.
                        foreach (var topCount in from aggregatedRow in originalTable.AsEnumerable().Where(aggregatedRow => ((aggregatedRow["User id"].ToString().ToLower() == accessedTime.UserName.ToLower())))
                                                 group aggregatedRow by aggregatedRow.Field<string>("Operations").ToLower() into grp
                                                 orderby grp.Count() descending
                                                 select new { activityName = grp.Key, topHits = grp.Count() })
                        {
                            // Matches the lowercased operation against the lowercased display
                            // names of the selected events; the column takes the display name's
                            // original casing.
                            var currentItem = from SelectedCategories category in (IList)selectedEventsFromUI
                                              where category.EventDisplayName.ToLower() == topCount.activityName
                                              select category.EventDisplayName;
                            // currentItem is deferred and runs again on each ToList; the first
                            // match names the column, and operations outside the selection get no
                            // column.
                            if (currentItem.ToList().Count > 0)
                            {
                                // Columns are created on first use, so the table holds the union
                                // of matched operations over all top users; a user without one of
                                // them leaves that cell DBNull.
                                if (!aggregatedTable.Columns.Contains(currentItem.ToList()[0]))
                                {
                                    aggregatedTable.Columns.Add(currentItem.ToList()[0]);
                                }

                                row[currentItem.ToList()[0]] = topCount.topHits.ToString();
                            }
                        }

                        // Added after the first user's operation columns; operation columns first
                        // seen for later users are appended after it.
                        if (!aggregatedTable.Columns.Contains("Total Site Admin Activity count"))
                        {
                            aggregatedTable.Columns.Add("Total Site Admin Activity count");
                        }

                        // Counts every row of the user, including unselected operations. Example:
                        // 3 hits of a selected operation and 2 of an unselected one give that
                        // column 3 and the total 5.
                        row["Total Site Admin Activity count"] = accessedTime.ActivityHits.ToString();

                        aggregatedTable.Rows.Add(row);
                        // Marks the new row Unchanged, so the returned table carries no pending
                        // Added state.
                        aggregatedTable.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, categoryMap, ex.Message);
                    }
                }

                // Input order decides which date is used. On an empty table Rows[-1] throws and
                // the catch below handles it, so AggregatedDate keeps its previous value and only
                // "User Name" exists.
                AggregatedDate = originalTable.Rows[originalTable.Rows.Count -1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, categoryMap, ex.Message);
            }

            return aggregatedTable;
        }

        /// <summary>
        /// Operation list
        /// <param> lstOfOperations</param>
        /// <param> dbType</param>
        /// </summary>
        private string GetOperationsString(List<string> lstOfOperations, int dbType)
        {
            string operationWithOr = string.Empty;
            try
            {
                foreach (string selectedOrgs in lstOfOperations)
                {
                    // Doubling single quotes keeps each value a single SQL string literal; a null
                    // item becomes ''.
                    string escapedOperation = (selectedOrgs ?? string.Empty).Replace("'", "''");
                    // Type 2 appends collate nocase for case-insensitive matching; every other
                    // type uses plain equality.
                    if (dbType == 2)//SQlite
                        operationWithOr += string.Format("[Operations] = '{0}' collate nocase or ", escapedOperation);
                    else
                        operationWithOr += string.Format("[Operations] = '{0}' or ", escapedOperation);
                }
                // Every term ends in " or ", so the last occurrence is the trailing separator.
                // Example: ["x", "it's"] with type 1 gives "[Operations] = 'x' or [Operations] =
                // 'it''s'".
                var lastIndex = operationWithOr.LastIndexOf(" or ");
                if (lastIndex != -1)
                    operationWithOr = operationWithOr.Substring(0, lastIndex);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetOperationsString", ex.Message);
            }
            // Wrapped in parentheses so it can be ANDed with other conditions; an empty list
            // yields "()".
            operationWithOr = string.Format("({0})", operationWithOr);
            return operationWithOr;
        }

        /// <summary>
        /// Gets upn list
        /// <param> lstOfUsers</param>
        /// <param> dbType</param>
        /// </summary>
        private string GetUserIdString(List<string> lstOfUsers, int dbType)
        {
            string userWithOr = string.Empty;
            try
            {
                foreach (string selectedOrgs in lstOfUsers)
                {
                    // Same quote doubling and null handling as the operations clause.
                    string escapedUser = (selectedOrgs ?? string.Empty).Replace("'", "''");
                    if (dbType == 2)
                        userWithOr += string.Format("[User Id] = '{0}' collate nocase or ", escapedUser);
                    else
                        userWithOr += string.Format("[User Id] = '{0}' or ", escapedUser);
                }
                // Strips the trailing " or " exactly as the operations helper does.
                var lastIndex = userWithOr.LastIndexOf(" or ");
                if (lastIndex != -1)
                    userWithOr = userWithOr.Substring(0, lastIndex);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetOperationsString", ex.Message);
            }
            // An empty user list likewise yields "()".
            userWithOr = string.Format("({0})", userWithOr);
            return userWithOr;
        }
        /// <summary>
        /// Specifies to aggregate the audit records by its file
        /// <param> data table</param>
        /// </summary>
        private DataTable GetAggregatedTable(DataTable originalTable)
        {
            string categoryMap = "GetAggregatedTable";
            // Created outside the try for the same reason as above: callers always get a table.
            DataTable aggregatedTable = new DataTable();
            try
            {
                aggregatedTable.Columns.Add("File Name");                            
                aggregatedTable.Columns.Add("File Url");
                // The count column's name depends on the report id; any other id gets only the
                // name and url columns.
                if (AuditReportId == "AuditFolder6")
                {
                    aggregatedTable.Columns.Add("File Accessed count");
                }
                else if (AuditReportId == "AuditFolder7")
                {
                    aggregatedTable.Columns.Add("File Downloaded count");
                }

                switch (AuditReportId)
                {
                    case "AuditFolder6":
                    case "AuditFolder7":
                        // Groups on ObjectId exactly as stored, so it is case-sensitive, unlike
                        // the user grouping, and keeps every file with no top limit, busiest
                        // first.
                        foreach (var accessedTime in from row in originalTable.AsEnumerable()
                                                     group row by row.Field<string>("ObjectId") into grp
                                                     orderby grp.Count() descending
                                                     select new { FileUrl = grp.Key, AccessedHits = grp.Count() })
                        {
                            // Per-file try: a failing row is logged and skipped.
                            try
                            {
                                DataRow row = aggregatedTable.NewRow();
                                // Path.GetFileName keeps the text after the last slash or
                                // backslash, so "Docs/Report.docx" gives "Report.docx".
                                row["File Name"] = Path.GetFileName(accessedTime.FileUrl);                               
                                row["File Url"] = accessedTime.FileUrl;

                                if (AuditReportId == "AuditFolder6")
                                {
                                    // The int is stored in a column created as string, so it is
                                    // converted to text.
                                    row["File Accessed count"] = accessedTime.AccessedHits;
                                }
                                else if (AuditReportId == "AuditFolder7")
                                {
                                    row["File Downloaded count"] = accessedTime.AccessedHits;
                                }

                                aggregatedTable.Rows.Add(row);
                                aggregatedTable.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, categoryMap, ex.Message);
                            }
                        }
                        break;
                }
                // Runs for any report id, so an id outside the switch still sets the date and
                // returns a table with columns and no rows; an empty input throws here, as in the
                // site method.
                AggregatedDate = originalTable.Rows[originalTable.Rows.Count - 1]["CurrentDate"].ToString();
               
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, categoryMap, ex.Message);
            }

            return aggregatedTable;
        }

        /// <summary>
        /// Specifies to aggregate the audit records by its user
        /// <param> data table</param>
        /// </summary>
        private DataTable GetAggregatedFileTable(DataTable originalTable)
        {
            string categoryMap = "GetAggregatedFileTable";
            DataTable aggregatedTable = new DataTable();
            try
            {
                aggregatedTable.Columns.Add("User Name");

                // Same top-user selection as the site table, but capped by TopFileUser.
                foreach (var accessedTime in (from row in originalTable.AsEnumerable()
                                              group row by row.Field<string>("User id").ToLower() into grp
                                              orderby grp.Count() descending
                                              select new { UserName = grp.Key, ActivityHits = grp.Count() }).Take(TopFileUser))
                {
                    try
                    {
                        DataRow row = aggregatedTable.NewRow();

                        row["User Name"] = accessedTime.UserName;

                        // Per-user operation counts, built the same way as in the site table.
                        foreach (var topCount in from aggregatedRow in originalTable.AsEnumerable().Where(aggregatedRow => ((aggregatedRow["User id"].ToString().ToLower() == accessedTime.UserName.ToLower())))
                                                 group aggregatedRow by aggregatedRow.Field<string>("Operations").ToLower() into grp
                                                 orderby grp.Count() descending
                                                 select new { activityName = grp.Key, topHits = grp.Count() })
                        {
                            var currentItem = from SelectedCategories category in (IList)selectedEventsFromUI
                                              where category.EventDisplayName.ToLower() == topCount.activityName
                                              select category.EventDisplayName;
                            if (currentItem.ToList().Count > 0)
                            {
                                if (!aggregatedTable.Columns.Contains(currentItem.ToList()[0]))
                                {
                                    aggregatedTable.Columns.Add(currentItem.ToList()[0]);
                                }

                                row[currentItem.ToList()[0]] = topCount.topHits.ToString();
                            }
                        }

                        // Same first-use column creation and placement as the site total, under a
                        // different name.
                        if (!aggregatedTable.Columns.Contains("Total File Activity count"))
                        {
                            aggregatedTable.Columns.Add("Total File Activity count");
                        }

                        row["Total File Activity count"] = accessedTime.ActivityHits.ToString();

                        aggregatedTable.Rows.Add(row);
                        aggregatedTable.AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, categoryMap, ex.Message);
                    }
                }
                AggregatedDate = originalTable.Rows[originalTable.Rows.Count - 1]["CurrentDate"].ToString();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, categoryMap, ex.Message);
            }

            return aggregatedTable;
        }

        /// <summary>
        /// Specifies the list view name
        /// <param> categoryName</param>
        /// </summary>
        private string GetListViewNameInString(string categoryName)
        {
            // Only the listed categories are mapped; null or any other value falls to
            // lstAuditDirectory.
            switch (categoryName)
            {
                case "AuditFile":
                    return "lstAuditFile";
                case "AuditSharing":
                    return "lstAuditSharing";
                case "AuditSync":
                    return "lstAuditSync";
                case "AuditSiteAdmin":
                    return "lstAuditSPAdmin";
                case "AuditMailbox":
                    return "lstAuditMailbox";
                case "AuditUser":
                    return "lstAuditUser";
                case "AuditGroup":
                    return "lstAuditGroup";
                case "AuditAppAdmin":
                    return "lstAuditApplication";
                case "AuditRole":
                    return "lstAuditRole";
                case "AuditMicrosoft":
                    return "lstAuditMicrosoftTeam";
                case "AuditeDiscovery":
                    return "lstAuditeDiscovery";
                case "AuditFolder":
                    return "lstAuditFolder";
                case "AuditSitePermission":
                    return "lstAuditSitePermission";
                default:
                    return "lstAuditDirectory";
            }
        }

        /// <summary>
        /// Gets upn list of the tenant users
        /// <param> userName</param>
        /// <param> password</param>
        /// </summary>
        public List<string> GetLicenseInfoUsers(string UserName, SecureString Password)
        {
            List<string> lstUsers = new List<string>();
            try
            {

                // The client is built from the stored tenant and application ids.
                GraphServiceClient graphClient = MailSuite.Support.Common.GetActiveDirectoryClientAsApplication(MailSuite.Support.Valuestore.TenantId, MailSuite.Support.Valuestore.ApplicationId);
                List<User> users = new List<User>();
                // .Result blocks until the first page arrives; errors surface wrapped in an
                // AggregateException and reach the outer catch.
                var usersCollectionPage = graphClient.Users.Request().GetAsync().Result;
                bool bLoop = false;
                // Follows NextPageRequest until it is null, adding each page's users, so the whole
                // directory is held in memory first.
                do
                {
                    bLoop = false;
                    foreach (User user in usersCollectionPage.CurrentPage.ToList())
                    {
                        users.Add(user);
                    }

                    if (usersCollectionPage.NextPageRequest != null)
                    {
                        usersCollectionPage = usersCollectionPage.NextPageRequest.GetAsync().Result;
                        bLoop = true;
                    }
                } while (bLoop);

                // Principal names are copied only after paging finishes, so a failure on any page
                // returns an empty list.
                if (users != null && users.Count > 0)
                {
                    foreach (User user in users)
                    {
                        try
                        {
                            lstUsers.Add(user.UserPrincipalName);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers", ex.Message);
                            // Second entry adds the inner exception's message, where an error
                            // raised through .Result carries the underlying cause.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                // Same pair of entries as above, for failures while fetching or paging.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
            return lstUsers;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created disposables and is released only on an
            // explicit Dispose, not from the finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the controls of the form
        /// </summary>
        private void InitializeComponent()
        {
            this.label3 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button1 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0, 13);
            this.label3.TabIndex = 9;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(4, 93);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(342, 13);
            this.progressBar1.TabIndex = 8;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(128, 109);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 7;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(330, 13);
            this.label1.TabIndex = 5;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 5);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(208, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Checking report data from last run...";
            // 
            // FrmDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(349, 137);
            this.ControlBox = false;
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = ModuleName;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Activated += new System.EventHandler(this.FrmDisplay_Activated);
            this.Load += new System.EventHandler(this.FrmDisplay_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
    #endregion
}
