using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;
using O365Planning.Common;
using Pelvera.Office.Application.Logging;

namespace O365Planning.Collection
{
    /// <summary>
    /// The migration-planning collectors of the on-premises Exchange server that DelegateReportCollection
    /// starts (permissions, mailboxes, public folders): as Exchange_Settings
    /// does, each reads the server named in the server settings with its stored profile behind the
    /// progress dialog, and fills the report's tables, which the delegate has just created. A column
    /// takes the property of the same name (spaces and units dropped); sizes in KB or MB come from the
    /// byte counts that Exchange gives.
    /// </summary>
    public abstract class ExchangeServerCollector
    {
        public string ReportName { get; set; }
        public string ReportText { get; set; }
        public string SelectedServerFQDN { get; set; }
        public string CategoryName { get; set; }
        public string CategoryText { get; set; }
        public string DBName { get; set; }
        public StatusUpdater objStatusUpdater = new StatusUpdater();
        private bool IsProcessAborted;
        private Runspace spaceRun;

        // Columns named otherwise than the property they show.
        private static readonly Dictionary<string, string> OtherNames = new Dictionary<string, string>
        {
            { "mailitemcount", "ItemCount" }, { "foldersize", "TotalItemSize" }, { "recipientslimits", "RecipientLimits" },
            { "mailboxname", "DisplayName" }, { "emailaddress", "PrimarySmtpAddress" }, { "useremailid", "User" }, { "username", "User" },
        };

        /// <summary>Shows the progress dialog, which runs CollectReport.</summary>
        public void CollectData()
        {
            objStatusUpdater = new StatusUpdater();
            objStatusUpdater.OnCancelClicked += () => IsProcessAborted = true;
            StatusUpdaterInfo info = new StatusUpdaterInfo();
            info.DataCollectorObject = this;
            info.CallBackProcedureName = "CollectReport";
            info.StatusUpdaterType = Common.Common.StatusUpdaterTypeEnum.Office365PlanningStatus;
            info.IsCancelButtonNeeded = true;
            objStatusUpdater.StatusUpdaterInfo = info;
            objStatusUpdater.ShowDialog();
        }

        public void CollectReport()
        {
            try
            {
                objStatusUpdater.ReportProgress("Collecting Report for " + ReportText, "Connecting to Exchange Server", 0);
                Exchange_Settings server = new Exchange_Settings { SelectedServerFQDN = SelectedServerFQDN };
                string password = string.Empty;
                server.GetServerDetails(SelectedServerFQDN, ref server.SelectedExchangeServer, ref server.SelectedExchangeUserName, ref password, ref server.SelectedExchangeVersion);
                spaceRun = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri("http://" + server.SelectedExchangeServer + "/powershell?serializationLevel=Full"),
                    "http://schemas.microsoft.com/powershell/Microsoft.Exchange", new PSCredential(server.SelectedExchangeUserName, MailSuite.Support.Common.ToSecureString(password))));
                spaceRun.Open();
                Collect();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CategoryName, "CollectReport", ex.Message);
            }
            finally
            {
                if (spaceRun != null)
                    spaceRun.Dispose();
                objStatusUpdater.CloseDialog();
            }
        }

        /// <summary>The report named ReportName into its tables.</summary>
        protected abstract void Collect();

        /// <summary>The objects a cmdlet returns; parameters in pairs of name and value.</summary>
        protected Collection<PSObject> Run(string cmdlet, params object[] parameters)
        {
            using (PowerShell powerShell = PowerShell.Create())
            {
                powerShell.Runspace = spaceRun;
                powerShell.AddCommand(cmdlet);
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                    powerShell.AddParameter((string)parameters[i], parameters[i + 1]);
                return powerShell.Invoke();
            }
        }

        /// <summary>Each mailbox with what a cmdlet returns for it.</summary>
        protected IEnumerable<KeyValuePair<PSObject, PSObject>> PerMailbox(string cmdlet, params object[] mailboxParameters)
        {
            foreach (PSObject mailbox in Run("Get-Mailbox", new object[] { "ResultSize", "Unlimited" }.Concat(mailboxParameters).ToArray()))
            {
                if (IsProcessAborted)
                    yield break;
                objStatusUpdater.ReportProgress("Collecting Report for " + ReportText, "collecting details for: " + Value(mailbox, "Name"), 0);
                foreach (PSObject detail in Run(cmdlet, "Identity", Value(mailbox, "Identity") ?? Value(mailbox, "Name")))
                    yield return new KeyValuePair<PSObject, PSObject>(mailbox, detail);
            }
        }

        /// <summary>
        /// One row of the table a source: each column from the first of the objects that has its
        /// property, unless given.
        /// </summary>
        protected void Fill(string table, IEnumerable<PSObject[]> sources, Func<PSObject[], Dictionary<string, object>> given = null)
        {
            DataBaseTables database = new DataBaseTables();
            DataTable rows = new DataTable();
            database.GetResultedTable(DBName, "Select * from [" + table + "]", ref rows);
            foreach (PSObject[] source in sources)
            {
                Dictionary<string, object> values = given != null ? given(source) : new Dictionary<string, object>();
                DataRow row = rows.NewRow();
                foreach (DataColumn column in rows.Columns)
                {
                    object value = values.ContainsKey(column.ColumnName) ? values[column.ColumnName] : Property(source, column.ColumnName);
                    row[column] = Convert(value, column);
                }
                rows.Rows.Add(row);
            }
            database.UpdateDatatable(rows, table, DBName, "Select * from [" + table + "]");
        }

        private static object Property(PSObject[] source, string column)
        {
            string name = Regex.Replace(Regex.Replace(column, @"\(.*?\)", ""), "[^A-Za-z0-9]", "").ToLowerInvariant();
            foreach (string candidate in new[] { name, OtherNames.ContainsKey(name) ? OtherNames[name].ToLowerInvariant() : null })
            {
                foreach (PSObject item in source)
                {
                    PSPropertyInfo property = item == null || candidate == null ? null : item.Properties.FirstOrDefault(p => p.Name.ToLowerInvariant() == candidate);
                    if (property != null)
                        return property.Value;
                }
            }
            return null;
        }

        private static object Convert(object value, DataColumn column)
        {
            object raw = value is PSObject ? ((PSObject)value).BaseObject : value;
            if (raw == null)
                return DBNull.Value;
            string text = raw is IEnumerable && !(raw is string) ? string.Join(", ", ((IEnumerable)raw).Cast<object>()) : raw.ToString();
            double divisor = column.ColumnName.Contains("(KB)") ? 1024 : column.ColumnName.Contains("(MB)") ? 1048576 : 0;
            if (divisor > 0)
            {
                Match bytes = Regex.Match(text, @"\(([\d,]+) bytes\)");
                double count;
                if (double.TryParse(bytes.Success ? bytes.Groups[1].Value.Replace(",", "") : text, NumberStyles.Any, CultureInfo.InvariantCulture, out count))
                    text = Math.Round(count / divisor, 2).ToString(CultureInfo.InvariantCulture);
            }
            try
            {
                return column.DataType == typeof(string) ? (object)text : System.Convert.ChangeType(raw is DateTime ? raw : text, column.DataType, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return DBNull.Value;
            }
        }

        protected static object Value(PSObject item, string property)
        {
            PSPropertyInfo found = item == null ? null : item.Properties[property];
            return found == null ? null : found.Value;
        }

        protected static IEnumerable<PSObject[]> Each(IEnumerable<PSObject> items)
        {
            return items.Select(i => new[] { i });
        }

        protected static PSObject Nested(PSObject item, string property)
        {
            object nested = Value(item, property);
            return nested == null ? null : nested as PSObject ?? new PSObject(nested);
        }
    }

    /// <summary>The mailboxes' permissions: those beyond a mailbox's own (not inherited, not SELF), and all of them.</summary>
    public class Permission_Report : ExchangeServerCollector
    {
        protected override void Collect()
        {
            List<KeyValuePair<PSObject, PSObject>> permissions = PerMailbox("Get-MailboxPermission").ToList();
            if (ReportName == "Lst_Mailbox_having_ubnormal_or_non_Normal_standard_Report")
            {
                Fill(ReportName, permissions.Where(p => !true.Equals(Value(p.Value, "IsInherited")) && !(Value(p.Value, "User") ?? "").ToString().EndsWith("SELF"))
                    .Select(p => new[] { p.Key, p.Value }), s => new Dictionary<string, object> { { "UserName", Value(s[1], "User") } });
            }
            else if (ReportName == "Permission_Summary")
            {
                Fill(ReportName, permissions.Select(p => new[] { p.Value, p.Key }), s => new Dictionary<string, object> { { "Name", Value(s[1], "Name") } });
            }
        }
    }

    /// <summary>The mailboxes: shared ones and their folders, sizes, dormant ones, groups, all of them.</summary>
    public class Mailbox_Report : ExchangeServerCollector
    {
        /// <summary>Inactive_or_Dormant_Mailboxes: mailboxes last used before this.</summary>
        public DateTime NoOfDays { get; set; }

        protected override void Collect()
        {
            switch (ReportName)
            {
                case "Outlook_Usage":
                    List<PSObject> shared = Run("Get-Mailbox", "ResultSize", "Unlimited", "RecipientTypeDetails", "SharedMailbox").ToList();
                    Fill("Shared_Mailbox_Settings", Each(shared));
                    Fill("Shared_Mailbox_Usage", shared.SelectMany(m => Run("Get-MailboxFolderStatistics", "Identity", Value(m, "Identity") ?? Value(m, "Name"))
                        .Select(f => new[] { f, m })), s => new Dictionary<string, object> { { "Name", Value(s[1], "Name") } });
                    List<PSObject> resources = Run("Get-Mailbox", "ResultSize", "Unlimited", "RecipientTypeDetails", "RoomMailbox,EquipmentMailbox").ToList();
                    List<PSObject> users = resources.SelectMany(m => Run("Get-User", "Identity", Value(m, "Identity") ?? Value(m, "Name"))).ToList();
                    Fill("Calender_Info_Settings", Each(users));
                    Fill("Calender_Info_Usage", Each(users));
                    List<PSObject> folders = Run("Get-PublicFolder", "Recurse", true).ToList();
                    Fill("Public_Folder_Settings", folders.Select(f => new[] { f, Nested(f, "Statistics") }));
                    Fill("Public_Folder_Usage", folders.Select(f => new[] { Nested(f, "Statistics"), f }));
                    break;
                case "Mailbox_Size_Reports":
                    Fill(ReportName, PerMailbox("Get-MailboxStatistics").Select(p => new[] { p.Value, p.Key }));
                    break;
                case "Inactive_or_Dormant_Mailboxes":
                    Fill(ReportName, PerMailbox("Get-MailboxStatistics").Where(p => !(Value(p.Value, "LastLogonTime") is DateTime) || (DateTime)Value(p.Value, "LastLogonTime") < NoOfDays)
                        .Select(p => new[] { p.Value, p.Key }));
                    break;
                case "Distribution_Group_Summary":
                    Fill(ReportName, Each(Run("Get-DistributionGroup", "ResultSize", "Unlimited")));
                    break;
                case "Total_Number_of_Mailboxes":
                    Fill(ReportName, Each(Run("Get-Mailbox", "ResultSize", "Unlimited")));
                    break;
            }
        }
    }
}

namespace GroupPolicyReports
{
    using System.Management.Automation;
    using O365Planning.Collection;

    /// <summary>The public folders: all of them, the unused ones, their permissions and owners, their sizes.</summary>
    public class PublicFolderCollector : ExchangeServerCollector
    {
        /// <summary>Unused_PublicFolders: folders not changed since this.</summary>
        public DateTime CollectdateGreaterThan { get; set; }

        protected override void Collect()
        {
            List<PSObject> folders = Run("Get-PublicFolder", "Recurse", true).Where(f => (Value(f, "Name") ?? "").ToString() != "IPM_SUBTREE").ToList();
            IEnumerable<PSObject[]> withStatistics = folders.Select(f => new[] { f, Nested(f, "Statistics") });
            switch (ReportName)
            {
                case "List_of_Public_Folders":
                case "PublicFolder_SizeReport":
                    Fill(ReportName, withStatistics, s => new Dictionary<string, object> { { "Folder Path", FolderPath(s[0]) } });
                    break;
                case "Unused_PublicFolders":
                    Fill(ReportName, withStatistics.Where(s => s[1] == null || !(Value(s[1], "LastModificationTime") is DateTime) || (DateTime)Value(s[1], "LastModificationTime") < CollectdateGreaterThan),
                        s => new Dictionary<string, object> { { "Folder Path", FolderPath(s[0]) } });
                    break;
                case "PublicFolder_Permissions":
                case "PublicFolder_OwnerShip":
                    Fill(ReportName, folders.SelectMany(f => Run("Get-PublicFolderClientPermission", "Identity", FolderPath(f)).Select(p => new[] { p, f }))
                        .Where(s => ReportName == "PublicFolder_Permissions" || (Value(s[0], "AccessRights") ?? "").ToString().Contains("Owner")),
                        s => new Dictionary<string, object> { { "Name", Value(s[1], "Name") }, { "Identity", FolderPath(s[1]) } });
                    break;
            }
        }

        private static string FolderPath(PSObject folder)
        {
            object identity = Value(folder, "Identity") ?? Value(folder, "Name");
            return identity == null ? null : identity.ToString();
        }
    }
}
