using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using IxneVio;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using SPOnlineReporter;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace ManagerTaskRunner
{
    /// <summary>
    /// The task's settings as the manager scheduler writes them, the run's shared state, and the
    /// collect, export and mail steps of a report.
    /// </summary>
    public partial class ManagerTaskRunner
    {
        public enum DatabaseTypes { MSAccess = 0, MSSQLServer = 1 }

        public static Dictionary<string, string[]> RecipientCollection = null;
        Runspace runspaceOffice365;
        string causeOfException = "ManagerTaskRunner";
        string taskReportId = string.Empty;
        string taskReportCategory = string.Empty;
        string taskReportName = string.Empty;
        bool ie2sW = false;

        /// <summary>
        /// Reads the task's settings file, Task Settings\Office365Manager\&lt;task&gt;\&lt;task&gt;.xml
        /// under the data folder that settings.xml names (else the shared documents folder).
        /// </summary>
        private ManagerXmlDetails ReadManagerXmlDetails(string configFolder, string appSettingsFile)
        {
            ManagerXmlDetails details = new ManagerXmlDetails();
            string taskFile = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Office365Manager", XCmds, XCmds);
            if (System.IO.File.Exists(appSettingsFile))
            {
                foreach (XElement folder in XDocument.Load(appSettingsFile).Descendants("AppdataFolder"))
                {
                    try
                    {
                        taskFile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", folder.Element("Location").Value, "Task Settings", "Office365Manager", XCmds, XCmds);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(_scriptname, "ReadManagerXmlDetails", ex.Message);
                    }
                }
            }
            foreach (XElement task in XDocument.Load(taskFile).Descendants("TaskProperties"))
            {
                try
                {
                    details.ReportName = task.Element("ReportName").Value;
                    details.ReportHeader = task.Element("ReportHeader").Value;
                    details.ReportCategory = task.Element("ReportCategory").Value;
                    details.ReportCategoryHeader = task.Element("ReportCategoryHeader").Value;
                    details.DestinationUrl = task.Element("DestinationUrl").Value;
                    details.DestSpAuthenticationType = string.IsNullOrEmpty(task.Element("DestSpAuthenticationType").Value) ? 0 : int.Parse(task.Element("DestSpAuthenticationType").Value);
                    details.DestWndUserName = task.Element("DestWndUserName").Value;
                    details.InactiveDays = int.Parse(task.Element("InactiveDays").Value);
                    details.ODFilesChecked = bool.Parse(task.Element("ODFilesChecked").Value);
                    details.ExportChecked = bool.Parse(task.Element("ExportChecked").Value);
                    details.ExportPath = task.Element("ExportPath").Value;
                    details.OverwriteConditions = task.Element("OverwriteConditions").Value;
                    details.UserName = task.Element("UserName").Value;
                    details.EmailChecked = bool.Parse(task.Element("EmailChecked").Value);
                    details.EmailtoOwnerChecked = bool.Parse(task.Element("EmailtoOwnerChecked").Value);
                    details.EmailOwnerAttachmentFormat = task.Element("EmailOwnerAttachmentFormat").Value;
                    details.EmailOwnerCompressChecked = bool.Parse(task.Element("EmailOwnerCompressChecked").Value);
                    details.EmailtoManualChecked = bool.Parse(task.Element("EmailtoManualChecked").Value);
                    details.SmtpServer = task.Element("SmtpServer").Value;
                    details.EmailFrom = task.Element("EmailFrom").Value;
                    details.EmailTo = task.Element("EmailTo").Value;
                    details.EmailSubject = task.Element("EmailSubject").Value;
                    details.EmailAttachmentFormat = task.Element("EmailAttachmentFormat").Value;
                    details.EmailCompressChecked = bool.Parse(task.Element("EmailCompressChecked").Value);
                    details.EmailBodyText = task.Element("EmailBodyText").Value;
                    details.strCustomFields1 = task.Element("strCustomFields1").Value;
                    details.Description = task.Element("Description").Value;
                    details.TenantName = task.Element("TenantName").Value;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(_scriptname, "ReadManagerXmlDetails", ex.Message);
                }
            }
            taskReportId = details.ReportName;
            taskReportCategory = details.ReportCategory;
            taskReportName = details.ReportHeader;
            if (!string.IsNullOrEmpty(details.strCustomFields1))
            {
                foreach (string field in details.strCustomFields1.Split(','))
                {
                    lstSelectedColumns1.Add(field.Trim());
                }
            }
            return details;
        }

        /// <summary>Hands one run's settings to the statics that the collection reads.</summary>
        public static void GetParameters(string TntName, string url, string UserNme, string Pwd, string SqlServerNme, string SqlUserNme, string SqlPwd, short SqlAuthen, short AccssDbtype, string AccDbloc,
            string ReptId, string ReptCategory, string ReptName, bool AllMbxs, bool SpecificMbxs, Dictionary<string, string[]> RecipientColl, Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection ItmSearchFilterCollection,
            Dictionary<short, string[]> dicPrxy, string OthReportTypeValue, DateTime OthStartDate, DateTime OthEndDate, string Tmstmp, string ImpCsvFileName, string ExpCsvFileName,
            string LinsePlnName, string CurntLocation, List<string> lstLinsePlan, Dictionary<int, string[]> dicLicnseplns, bool SendAsPerm, bool FullAccessPerm)
        {
            TenantName = TntName; UserName = UserNme; Password = Pwd; Url = url;
            SqlServerName = SqlServerNme; SqlUserName = SqlUserNme; SqlPassword = SqlPwd; SqlAuthentication = SqlAuthen;
            DBType = AccssDbtype; accessdblocation = AccDbloc;
            ReportId = ReptId; ReportCategory = ReptCategory; ReportName = ReptName;
            AllMailboxes = AllMbxs; SpecificMailboxes = SpecificMbxs; RecipientCollection = RecipientColl;
            ItemSearchFilterCollection = ItmSearchFilterCollection; dicProxy = dicPrxy;
            ReportTypeValue = OthReportTypeValue; StartDate = OthStartDate; EndDate = OthEndDate; Timestamp = Tmstmp;
            ImportedCsvFileName = ImpCsvFileName; ExportedCsvFileName = ExpCsvFileName;
            LicensePlanName = LinsePlnName; CurrentLocation = CurntLocation; lstLicensePlans = lstLinsePlan; dicLicenseplans = dicLicnseplns;
            SendAsPermission = SendAsPerm; FullAccessPermission = FullAccessPerm;
        }

        List<string> GetTableNames(string reportId, string reportCategory, string reportName)
        {
            List<string> tableNames;
            ManagerFunctions.GetTableNames(reportId, reportCategory, reportName, out tableNames);
            return tableNames;
        }

        /// <summary>
        /// Collects the report's tables into the tenant's report database, reads the report from
        /// them, and exports and mails it as the task says.
        /// </summary>
        async Task GetInfoForTabs()
        {
            try
            {
                string folder = Common.getLogFOlder();
                string settingsFile = string.Format(@"{0}\{1}\{2}.XML", folder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverName = string.Empty, sqlUser = string.Empty, sqlPassword = string.Empty;
                short authentication = 0, dbType = 0;
                new DatabaseSettings().GetSqlServerSettingsFromXML(settingsFile, ref authentication, ref serverName, ref sqlUser, ref sqlPassword, ref dbType, XML.TenantName);
                SqlAuthentication = SqlAthentication = Valuestore.SqlAuthentication = authentication;
                SqlServerName = Valuestore.SqlServerName = serverName;
                SqlUserName = Valuestore.SqlUserName = sqlUser;
                SqlPassword = Valuestore.SqlPassword = sqlPassword;
                DBType = Valuestore.DBType = dbType;
                accessdblocation = Valuestore.accessdblocation = string.Format(@"{0}\{1}\{2}.mdb", folder, "DB", XML.TenantName);
                Valuestore.SqliteDbLocation = string.Format(@"{0}\{1}\{2}.sqlite", folder, "DB", XML.TenantName);
                Valuestore.TenantName = XML.TenantName;

                ManagerFunctions functions = new ManagerFunctions();
                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, Common.GetReportDataBaseName(Valuestore.TenantName, ""), out connection, out oledbconn, out sqliteConn, DBType, "", Valuestore.accessdblocation))
                {
                    Valuestore.Timestamp = DateTime.Now.ToString();
                    foreach (string tableName in GetTableNames(ReportId, ReportCategory, ReportName))
                    {
                        functions.CheckAndCreateTable(tableName, connection, oledbconn, sqliteConn, DBType, "");
                    }
                    // The collection reads the run's settings from the statics that GetParameters
                    // fills; GetData then hands them over again with the recipients it enumerated,
                    // which the report's display reads from Valuestore.
                    GetParameters(Valuestore.TenantName, Valuestore.Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAthentication, DBType, Valuestore.accessdblocation, ReportId, ReportCategory, ReportName, AllMailbox, SpecificMailbox, RecipientCollection, ItemSearchFilterCollection, Valuestore.dicProxy, ReportTypeValue, StartDate, EndDate, Valuestore.Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlans, dicLicenseplans, SendAsPermission, FullAccessPermission);
                    await ManagerReportsMainAsync();
                    functions.GetData(Valuestore.TenantName, Valuestore.Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAthentication, DBType, ReportId, ReportCategory, ReportName, AllMailboxes, SpecificMailboxes, RecipientCollection, ItemSearchFilterCollection, Valuestore.dicProxy, ReportTypeValue, StartDate, EndDate, Valuestore.Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlans, dicLicenseplans, SendAsPermission, FullAccessPermission);

                    DataTable table = new ManagerDisplayTable().LoadGrid();
                    DataTable result = table.Copy();
                    if (lstSelectedColumns1.Count > 0)
                    {
                        foreach (DataColumn column in table.Columns)
                        {
                            if (!lstSelectedColumns1.Contains(column.ColumnName.Replace("||", "-")))
                            {
                                result.Columns.Remove(column.ColumnName);
                            }
                        }
                    }
                    if (XML.ExportChecked)
                    {
                        ExportinLicenseMatrix(result);
                    }
                    if (XML.EmailChecked)
                    {
                        if (XML.EmailtoOwnerChecked)
                        {
                            await SendMailToOwner(result);
                        }
                        if (XML.EmailtoManualChecked || !XML.EmailtoOwnerChecked)
                        {
                            EmailLicenseMatrix(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_scriptname, "GetInfoForTabs", ex.Message);
            }
        }

        /// <summary>Runs the dashboard that the task names; each dashboard exports and mails itself.</summary>
        void ProcessDashboardJsonData()
        {
            try
            {
                UserName = XML.UserName;
                TenantName = XML.TenantName;
                Password = new ProfileManager().GetNetworkCredential(UserName).Password;
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;
                Valuestore.TenantName = TenantName;
                ReportId = Valuestore.ReportId = taskReportId;
                ReportCategory = Valuestore.ReportCategory = taskReportCategory;
                ReportName = Valuestore.ReportName = taskReportName;
                switch (XML.ReportName)
                {
                    case "DS01":
                        obj_SPToDataSource.FillMailSizeChart(XML, -1);
                        break;
                    case "DS02":
                        obj_SPToDataSource.FillMailCountChart(XML, -1);
                        break;
                    case "DS10":
                        obj_SPToDataSource.FillAdminRole(XML, -1);
                        break;
                    case "DS11":
                        obj_SPToDataSource.FillNumberOfGroup(XML, -1);
                        break;
                    case "DS12":
                        obj_SPToDataSource.EnumerateMobileDevice(Valuestore.UserName, Valuestore.Password, XML);
                        break;
                    case "DS14":
                        obj_SPToDataSource.FillSharedFolderGrid(XML, -1);
                        break;
                    case "DS16":
                        obj_SPToDataSource.FillRecentUserGrid(XML, -1);
                        break;
                    case "DS17":
                        obj_SPToDataSource.FillRecentDeletedUserGrid(XML, -1);
                        break;
                    case "DSRecentGroups":
                        obj_SPToDataSource.FillRecentGroupGrid(XML, -1);
                        break;
                    case "DS19":
                        obj_SPToDataSource.FillNonAdminUser(XML, -1);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_scriptname, "ProcessDashboardJsonData", ex.Message);
            }
        }

        /// <summary>Exports the report to the task's export path (overwrite or rename).</summary>
        void ExportinLicenseMatrix(DataTable report)
        {
            try
            {
                OverwriteCondition condition = XML.OverwriteConditions == "overwrite" ? OverwriteCondition.overwrite : OverwriteCondition.rename;
                new ManagerExport().ExporttoLocal(report, XML.ExportPath, condition, XML.ReportHeader, Valuestore.gVssEvalType == Valuestore.VSSEvalType.EVAL, "");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_scriptname, "ExportinLicenseMatrix", ex.Message);
            }
        }

        /// <summary>Mails the report to the task's recipients.</summary>
        void EmailLicenseMatrix(DataTable report)
        {
            try
            {
                new ManagerEmailFile().ExporttoScheduler(XML, report, XML.ReportHeader, Valuestore.gVssEvalType == Valuestore.VSSEvalType.EVAL);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(_scriptname, "EmailLicenseMatrix", ex.Message);
            }
        }

        /// <summary>Every user of the tenant, page by page, through Graph.</summary>
        List<Microsoft.Graph.User> GetAllUsers()
        {
            List<Microsoft.Graph.User> users = new List<Microsoft.Graph.User>();
            Microsoft.Graph.IGraphServiceUsersCollectionPage page = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Users.Request().GetAsync().Result;
            while (page != null)
            {
                users.AddRange(page.CurrentPage);
                page = page.NextPageRequest == null ? null : page.NextPageRequest.GetAsync().Result;
            }
            return users;
        }

        /// <summary>Adds or removes the account as a site collection administrator of a personal site.</summary>
        void SetPersonalSiteAdmin(string siteUrl, bool isSiteAdmin, string loginName, ClientContext adminContext)
        {
            try
            {
                new Tenant(adminContext).SetSiteAdmin(siteUrl, loginName, isSiteAdmin);
                Common.ExecuteQueryWithIncrementalRetry(adminContext, 5, 500, "ManagerTaskRunner-SetPersonalSiteAdmin");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "SetPersonalSiteAdmin", ex.Message);
            }
        }
    }

    /// <summary>A signed-in context of a OneDrive (or other) site, with the account's stored profile.</summary>
    static class SharePointHelper
    {
        public static ClientContext GetOnedriveClientContext(string siteUrl, string userName)
        {
            return Common.GetClientContext(0, siteUrl, userName, new ProfileManager().GetNetworkCredential(userName).Password).Result;
        }
    }
}
