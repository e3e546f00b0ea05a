using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace NormeBex
{
    /// <summary>
    /// Status window of MailboxCategory.GetParameters: while it is shown, a background worker runs
    /// the job that the MailboxCategory statics describe (report id and category, recipients, the
    /// permission choices) through Sample, into the report database, and the window closes when
    /// the job ends. Cancel sets MailboxCategory.blnCancel and closes it.
    /// </summary>
    public class FrmStatus : Form
    {
        private const string ModuleName = "FrmStatus";

        private Label lblStatus;
        private ProgressBar progressBar;
        private Button btnCancel;
        private BackgroundWorker worker;

        public FrmStatus()
        {
            lblStatus = new Label { Location = new Point(12, 12), Size = new Size(360, 20), Text = "Processing..." };
            progressBar = new ProgressBar { Location = new Point(12, 40), Size = new Size(360, 20), Style = ProgressBarStyle.Marquee };
            btnCancel = new Button { Location = new Point(297, 70), Size = new Size(75, 23), Text = "Cancel" };
            btnCancel.Click += btnCancel_Click;
            worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (s, e) => RunJob();
            worker.RunWorkerCompleted += (s, e) => Close();
            Text = "Status";
            ClientSize = new Size(384, 105);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Controls.AddRange(new Control[] { lblStatus, progressBar, btnCancel });
            Load += (s, e) => worker.RunWorkerAsync();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            MailboxCategory.blnCancel = true;
            worker.CancelAsync();
            Close();
        }

        private void SetStatus(string text)
        {
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(delegate () { lblStatus.Text = text; }));
            else
                lblStatus.Text = text;
        }

        /// <summary>
        /// Opens the report database and the session the report needs, then runs the job of
        /// MailboxCategory.ReportId once, or once per recipient for the per-mailbox and per-group
        /// jobs. Errors are logged.
        /// </summary>
        public void RunJob()
        {
            SqlConnection connection = null;
            OleDbConnection oledbconn = null;
            SQLiteConnection sqliteConn = null;
            Runspace runspace = null;
            try
            {
                MailboxCategory.blnCancel = false;
                string database = Common.GetReportDataBaseName(MailboxCategory.TenantName, "");
                if (!Common.OpenSQLConnection(MailboxCategory.SqlServerName, MailboxCategory.SqlUserName, MailboxCategory.SqlPassword, MailboxCategory.SqlAuthentication,
                    database, out connection, out oledbconn, out sqliteConn, MailboxCategory.DBType, "", MailboxCategory.accessdblocation))
                    return;
                Sample sample = new Sample();
                if (!sample.OpenRunspace(MailboxCategory.UserName, MailboxCategory.Password, MailboxCategory.Url, out runspace, null, MailboxCategory.dicProxy, MailboxCategory.ReportId))
                    return;
                string user = MailboxCategory.UserName, pwd = MailboxCategory.Password;
                short dbType = MailboxCategory.DBType;
                // For all mailboxes the recipients are enumerated first, and the callers read them
                // back from MailboxCategory.RecipientCollection; the ones reached so far are kept in
                // RecipientCollectionCancel for a cancelled run.
                if (MailboxCategory.AllMailboxes)
                    sample.EnumerateRecipients(user, pwd, runspace, out MailboxCategory.RecipientCollection, MailboxCategory.ReportCategory, MailboxCategory.dicProxy);
                Dictionary<string, string[]> recipients = MailboxCategory.RecipientCollection ?? new Dictionary<string, string[]>();
                MailboxCategory.RecipientCollectionCancel = new Dictionary<string, string[]>();
                switch (MailboxCategory.ReportId)
                {
                    case "BU1":
                        sample.CreateBulkUsers(user, pwd, "BulkUsers", runspace, connection, oledbconn, sqliteConn, dbType, MailboxCategory.Timestamp, MailboxCategory.ImportedCsvFileName,
                            MailboxCategory.ExportedCsvFileName, MailboxCategory.LicensePlanName, MailboxCategory.CurrentLocation, MailboxCategory.lstLicensePlans, MailboxCategory.dicLicenseplans, MailboxCategory.dicProxy);
                        break;
                    case "SM1":
                        sample.CreateSharedMailboxes(user, pwd, "SharedMailbox", runspace, connection, oledbconn, sqliteConn, dbType, MailboxCategory.Timestamp, MailboxCategory.ImportedCsvFileName,
                            MailboxCategory.ExportedCsvFileName, MailboxCategory.LicensePlanName, MailboxCategory.CurrentLocation, MailboxCategory.lstLicensePlans, MailboxCategory.dicLicenseplans, MailboxCategory.dicProxy);
                        break;
                    case "MGP1":
                        // The migrated permissions: one row per mailbox, user and right, as the
                        // Migrate Permissions wizard's grid holds them.
                        if (MailboxCategory.dtpermission != null)
                        {
                            foreach (System.Data.DataRow row in MailboxCategory.dtpermission.Rows)
                            {
                                if (MailboxCategory.blnCancel)
                                    break;
                                SetStatus("Processing " + row[0]);
                                sample.SetMigratePermission(user, pwd, "SetMigratePermission", connection, runspace, oledbconn, sqliteConn, dbType, MailboxCategory.Timestamp, MailboxCategory.dicProxy,
                                    row[0].ToString(), row[1].ToString(), row[2].ToString(), row[3].ToString(), row[4].ToString(), row[5].ToString(), row[6].ToString());
                            }
                        }
                        break;
                    case "CRP1":
                        // Copy Role Permissions: the role groups and their members are read once,
                        // then each picked user (keyed by name, address first) is added to the
                        // role groups the copy takes.
                        sample.CopyRolePermissionsforUserstoDatatable(runspace);
                        foreach (KeyValuePair<string, string[]> recipient in recipients)
                        {
                            if (MailboxCategory.blnCancel)
                                break;
                            SetStatus("Processing " + recipient.Key);
                            MailboxCategory.RecipientCollectionCancel[recipient.Key] = recipient.Value;
                            string member = recipient.Value != null && recipient.Value.Length > 0 ? recipient.Value[0] : recipient.Key;
                            sample.CopyRolePermissionsforUsers(user, pwd, "CopyRolePermissions", recipient.Key, member, runspace, connection, oledbconn, sqliteConn, dbType, MailboxCategory.dicProxy);
                        }
                        break;
                    case "MP1": case "MF1": case "MGU1": case "MAR1": case "MRN1":
                        foreach (KeyValuePair<string, string[]> recipient in recipients)
                        {
                            if (MailboxCategory.blnCancel)
                                break;
                            SetStatus("Processing " + recipient.Key);
                            MailboxCategory.RecipientCollectionCancel[recipient.Key] = recipient.Value;
                            string name = recipient.Value != null && recipient.Value.Length > 0 ? recipient.Value[0] : recipient.Key;
                            switch (MailboxCategory.ReportId)
                            {
                                case "MP1":
                                    sample.SetMailboxPermissions(user, pwd, "SetMailboxPermission", recipient.Key, name, runspace, connection, oledbconn, sqliteConn, dbType, MailboxCategory.dicProxy,
                                        MailboxCategory.SendAsPermission, MailboxCategory.FullAccessPermission, MailboxCategory.SendonbehalfofPermission, MailboxCategory.lstMailboxes,
                                        MailboxCategory.GrantPermission, MailboxCategory.RemovePermission, true);
                                    break;
                                case "MF1":
                                    sample.SetMailboxFolderPermissions(user, pwd, "SetMailboxFolderPermission", recipient.Key, name, runspace, connection, oledbconn, sqliteConn, dbType, MailboxCategory.dicProxy,
                                        MailboxCategory.FolderPermission, MailboxCategory.FolderSelection, MailboxCategory.GrantPermission, MailboxCategory.RemovePermission, MailboxCategory.CustomFoldPerms);
                                    break;
                                case "MGU1":
                                    sample.ManageGroupMembers(user, pwd, "ManageGroupMembers", recipient.Key, name, runspace, connection, oledbconn, sqliteConn, dbType, MailboxCategory.lstMailboxes,
                                        recipient, MailboxCategory.GrantPermission, MailboxCategory.RemovePermission);
                                    break;
                                case "MAR1":
                                    sample.ManageAdminRoleMembers(user, pwd, "ManageAdminRoleMembers", recipient.Key, name, runspace, connection, oledbconn, sqliteConn, dbType, MailboxCategory.lstMailboxes,
                                        recipient, MailboxCategory.GrantPermission, MailboxCategory.RemovePermission);
                                    break;
                                case "MRN1":
                                    sample.ResetNonOwnerMailboxAccessPermissions(user, pwd, "ResetNonOwnerMailboxAccess", recipient.Key, name, runspace, connection, oledbconn, sqliteConn, dbType, MailboxCategory.dicProxy);
                                    break;
                            }
                        }
                        break;
                    default:
                        CollectReport(sample, runspace, connection, oledbconn, sqliteConn, recipients);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RunJob", ex.Message);
            }
            finally
            {
                try
                {
                    if (runspace != null)
                        runspace.Dispose();
                    if (connection != null)
                        connection.Close();
                    if (oledbconn != null)
                        oledbconn.Close();
                    if (sqliteConn != null)
                        sqliteConn.Close();
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RunJob-close", ex.Message);
                }
            }
        }

        /// <summary>
        /// A report of the report viewers: in a new session (taken from the report's first table),
        /// each table that FunctionsOfMA names for it is filled by its collector, for each recipient
        /// (for all recipients the groups' and contacts' general tables and the e-mail and quota
        /// tables once, as their collector then reads every recipient), or once for the tenant for
        /// a security impact report or a report without recipients (statistics, licences). A
        /// recipient is listed as the pickers and EnumerateRecipients list it (name, distinguished
        /// name, alias, identity): its container is its distinguished name for a mail item or
        /// public folder, else its identity.
        /// </summary>
        private void CollectReport(Sample sample, Runspace runspace, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Dictionary<string, string[]> recipients)
        {
            List<string> tables;
            IxneVio.FunctionsOfMA.GetTableNames(MailboxCategory.ReportId, MailboxCategory.ReportCategory, MailboxCategory.ReportName, out tables);
            if (tables.Count == 0)
                return;
            string user = MailboxCategory.UserName, pwd = MailboxCategory.Password, id = MailboxCategory.ReportId, category = MailboxCategory.ReportCategory, stamp = MailboxCategory.Timestamp;
            short db = MailboxCategory.DBType;
            bool all = MailboxCategory.AllMailboxes;
            Dictionary<short, string[]> proxy = MailboxCategory.dicProxy;
            var filter = MailboxCategory.ItemSearchFilterCollection;
            DateTime start = MailboxCategory.StartDate, end = MailboxCategory.EndDate;
            Sample.GetSessionIndex(tables[0], connection, oledbconn, sqliteConn, db);
            if (category == "SecurityImpactReport")
            {
                // The security impact tables hold what the whole tenant grants, each read once, as the
                // manager runner reads them; the recipients narrow what the report shows (and are the
                // users whose licences are listed). The grantees are named from the tenant's users (by
                // user principal name) and distribution groups (by address).
                Dictionary<string, string[]> users = new Dictionary<string, string[]>(), groups = new Dictionary<string, string[]>();
                foreach (PSObject item in Sample.InvokeCommand(runspace, "Get-User", "Identity", null))
                    users[Sample.Property(item, "UserPrincipalName")] = new string[] { Sample.Property(item, "DisplayName") };
                foreach (PSObject item in Sample.InvokeCommand(runspace, "Get-DistributionGroup", "Identity", null))
                    groups[Sample.Property(item, "WindowsEmailAddress")] = new string[] { Sample.Property(item, "DisplayName") };
                foreach (string table in tables)
                {
                    SetStatus("Collecting " + table);
                    switch (table)
                    {
                        case "ManagerGroupSecurityReport": sample.GetGroupMemberUserReport(user, pwd, table, "", "", connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "ManagerDistGroupSecurityReport": sample.GetDistGroupMemberUserReport(user, pwd, table, "", "", runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "ManagerAdminSecurityReport": sample.GetAdminRoleUserReport(user, pwd, table, "", "", connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "ManagerMBSecurityReport": sample.GetOtherMailboxAccessUserReport(user, pwd, table, "", "", runspace, connection, oledbconn, sqliteConn, db, stamp, proxy, users); break;
                        case "ManagerSharesMBSecurityReport": sample.GetSharedMailboxUserReport(user, pwd, table, "", "", runspace, connection, oledbconn, sqliteConn, db, stamp, proxy, users); break;
                        case "ManagerPubFoldSecurityReport": sample.GetPublicFolderMailboxUserReport(user, pwd, table, "", "", runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "ManagerLicenseSecurityReport":
                            sample.GetLicenseInfoManagerUsersReport(user, pwd, table, connection, oledbconn, sqliteConn, db, stamp, proxy, recipients.Keys.Select(k => new Microsoft.Graph.User { UserPrincipalName = k }).ToList());
                            break;
                        case "NonOwnerMailboxAccessReport_1":
                        case "SharedMailboxAccessReport_1":
                            // One call per mailbox: the non-owner report takes the users' mailboxes, the
                            // shared one the shared mailboxes.
                            foreach (PSObject mailbox in Sample.InvokeCommand(runspace, "Get-Mailbox", "Identity", null))
                            {
                                if (table == "NonOwnerMailboxAccessReport_1")
                                    sample.NonOwnerMailboxAccessReport(user, pwd, table, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy, mailbox, users, groups);
                                else
                                    sample.SharedMailboxAccessReport(user, pwd, table, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy, mailbox, users, groups);
                            }
                            break;
                    }
                }
                return;
            }
            if (recipients.Count == 0)
            {
                foreach (string table in tables)
                {
                    SetStatus("Collecting " + table);
                    switch (table)
                    {
                        case "OtherMailboxActivity": sample.GetMailboxActivityReport(user, pwd, table, "", "", MailboxCategory.ReportTypeValue, start, end, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "OtherGroupActivity": sample.GetGroupActivityReport(user, pwd, table, "", "", MailboxCategory.ReportTypeValue, start, end, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "OtherMailboxUsage": sample.GetMailboxUsageReport(user, pwd, table, "", "", start, end, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "OtherMailboxDetailUsage": sample.GetMailboxUsageDetailReport(user, pwd, table, "", "", start, end, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "LicenseinfoOrganization_1": sample.GetLicenseInfoOrganization(user, pwd, table, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "LicenseinfoUsers_2": case "LicenseinfoUsersByLicense_1": sample.GetLicenseInfoUsers(user, pwd, table, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "LicenseCountbyGroups": sample.GetLicenseCountbyGroups(user, pwd, table, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                        case "LicenseCountbyLicenseType_1": sample.GetLicensebyCount(user, pwd, table, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                    }
                }
                return;
            }
            HashSet<string> filledForAll = new HashSet<string>();
            foreach (KeyValuePair<string, string[]> recipient in recipients)
            {
                if (MailboxCategory.blnCancel)
                    break;
                SetStatus("Processing " + recipient.Key);
                MailboxCategory.RecipientCollectionCancel[recipient.Key] = recipient.Value;
                string[] value = recipient.Value;
                string key = recipient.Key, name = value[0];
                foreach (string table in tables)
                {
                    try
                    {
                        string container = category == "mailitem1" || category == "publicfolders1" ? value[1] : value[3];
                        MailSuite.Support.Valuestore.Type_of_Group[value[1]] = new string[] { value[3], value[2] };
                        switch (table)
                        {
                            case "MailboxGeneral": case "MailUserGeneral": sample.GetMailboxGeneral(user, pwd, table, container, key, runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "DistributionGroupGeneral": if (!all || filledForAll.Add(table)) sample.GetDistributionGroupGeneral(user, pwd, table, container, key, "", runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "MailContactGeneral": if (!all || filledForAll.Add(table)) sample.GetMailContactGeneral(user, pwd, table, container, key, runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "MailboxEmail": case "MailboxQuota": case "MailUserEmail": case "MailUserExSettings": case "DistributionGroupEmail": case "MailContactEmail":
                                if (all && !filledForAll.Add(table))
                                    break;
                                if (table == "MailboxEmail") sample.GetMailboxEmail(user, pwd, table, container, key, runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy);
                                else if (table == "MailboxQuota") sample.GetMailboxQuota(user, pwd, table, container, key, runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy);
                                else if (table == "MailUserEmail") sample.GetMailUserEmail(user, pwd, table, container, key, runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy);
                                else if (table == "MailUserExSettings") sample.GetMailUserExSettings(user, pwd, table, container, key, runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy);
                                else if (table == "DistributionGroupEmail") sample.GetDistributionGroupEmail(user, pwd, table, container, key, "", runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy);
                                else sample.GetMailContactEmail(user, pwd, table, container, key, runspace, all, connection, oledbconn, sqliteConn, db, stamp, proxy);
                                break;
                            case "MailboxPermission": sample.GetMailboxPermission(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "MailboxSize":
                                if (id == "MB19") sample.GetMailboxSizeExceedingLimits(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy);
                                else sample.GetMailboxSize(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy);
                                break;
                            case "MailboxLastLogon": sample.GetMailboxLastLogon(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "InactiveMailboxes": sample.GetInactiveMailboxes(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "MailboxFolderSecurity": sample.GetMailboxFolderSecurity(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "MailboxFolderProperties": sample.GetMailboxFolderProperties(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "MailboxFolderAttachment": sample.GetMailboxFolderAttachments(user, pwd, table, container, key, name, proxy, connection, oledbconn, sqliteConn, db, stamp).Wait(); break;
                            case "DistributionGroupMember": sample.GetDistributionGroupMember(user, pwd, table, container, key, "", runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "PublicFolderGeneral": sample.GetPublicFolderGeneral(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "PublicFolderEmail": sample.GetPublicFolderEmail(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "PublicFolderQuota": sample.GetPublicFolderQuota(user, pwd, table, container, key, runspace, connection, oledbconn, sqliteConn, db, stamp, proxy); break;
                            case "ReadMailItem": case "UnreadMailItem": case "DeletedMailItem": case "HighMailItem": case "LowMailItem": case "JunkMailItem": case "RecoverDeletedMailItem": case "MailItem":
                                sample.GetMailItems(user, pwd, table, name, container, key, id, connection, proxy, filter, oledbconn, sqliteConn, db, stamp).Wait(); break;
                            case "MailItemDetails_2": sample.GetMailItemDetails(user, pwd, table, name, container, key, id, connection, proxy, filter, oledbconn, sqliteConn, db, stamp).Wait(); break;
                            case "MailSendAs": sample.GetSendAsMailItems(user, pwd, table, name, container, key, id, connection, proxy, filter, oledbconn, sqliteConn, db, stamp).Wait(); break;
                            case "MailItemSummary": sample.GetMailItemsCountSummary(user, pwd, table, name, container, key, id, connection, sqliteConn, proxy, filter, oledbconn, db, stamp).Wait(); break;
                            case "ExternalInboxItem1": sample.GetExternalInboxItems(user, pwd, table, name, container).Wait(); break;
                            case "ExternalSentItem1": sample.GetExternalSentItems(user, pwd, table, name, container).Wait(); break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failing table of a recipient is logged; the others are still collected.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectReport-" + table, ex.Message);
                    }
                }
            }
        }
    }
}
