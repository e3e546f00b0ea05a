using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using ExchgTaskRunner;
using IxneVio;
using MailSuite.Support;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using SPOnlineReporter;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// The admin-role collector is the manager runner's (Office365Reporting.AdminRoleReporter):
        /// it stores the role holders of this session in GetAdminRole_tbl_1 for FillAdminRole.
        /// </summary>
        private void EnumerateAdminRole(string UserName, string Password, XmlDetails xmlData)
        {
            new Office365Reporting.AdminRoleReporter().EnumerateAdminRole(UserName, Password, ToManagerXmlDetails(xmlData));
        }

        /// <summary>
        /// The mobile-device collector is the manager runner's as well; it stores the devices and
        /// exports and mails the "List of Mobile Devices" report as the task says.
        /// </summary>
        public void EnumerateMobileDevice(string UserName, string Password, XmlDetails xmlData)
        {
            new Office365Reporting.AdminRoleReporter().EnumerateMobileDevice(UserName, Password, ToManagerXmlDetails(xmlData));
        }

        /// <summary>The task's settings under the names that the manager runner's reports read.</summary>
        private static ManagerXmlDetails ToManagerXmlDetails(XmlDetails xmlData)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ManagerXmlDetails>(Newtonsoft.Json.JsonConvert.SerializeObject(xmlData));
        }

        /// <summary>
        /// Grants (true) or removes (false) site collection admin rights of the given login on a
        /// personal site, through the tenant admin context. Sites off the "-my" host are refused.
        /// </summary>
        private string TurnOn_Off_O365SA(string SiteURL, bool action, string loginName, ClientContext adminContext)
        {
            string errorMessage = string.Empty;
            try
            {
                string sharepointSite = new Uri(SiteURL).GetLeftPart(UriPartial.Authority);
                if (sharepointSite.Contains("-my.sharepoint.com"))
                {
                    Tenant tenant = new Tenant(adminContext);
                    tenant.SetSiteAdmin(SiteURL, loginName, action);
                    adminContext.ExecuteQuery();
                }
                else
                    errorMessage = "Not a valid Tenant Site";
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "TurnOn_Off_O365SA", ex.Message);
                errorMessage = ex.Message;
            }
            return errorMessage;
        }

        /// <summary>
        /// True when a message was received on behalf of the selected group: the representing
        /// address or display name equals one of the group's two identifiers, ignoring case.
        /// </summary>
        private bool CheckCondition(string address, string name, string first, string second)
        {
            return string.Equals(address, first, StringComparison.OrdinalIgnoreCase) || string.Equals(address, second, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, first, StringComparison.OrdinalIgnoreCase) || string.Equals(name, second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The conversation rows of the user report, built by the conversation collection of the
        /// main program; working hours were already applied while collecting.
        /// </summary>
        private DataTable SaveIntoTreeview(Dictionary<string, string> dicNewValue, List<AllRecordAccord> lstRecordAccord, string exceedVal)
        {
            return new AllConvCollection().SaveIntoTreeview(dicNewValue, lstRecordAccord, exceedVal, new List<Holiday>());
        }

        /// <summary>
        /// Collects the OneDrive storage of every user and exports it largest first.
        /// </summary>
        public async Task EnumerateTopOneDriveUsers(string UserName, string Password, XmlDetails xmlData)
        {
            // Set before collecting, so the storage collection does not export its own report.
            this.reportDispatched = true;
            await EnumerateOneDriveStorage(UserName, Password, xmlData);
            try
            {
                DataTable topUsers = reportTable.AsEnumerable().OrderByDescending(row => Convert.ToDouble(row["Used(MB)"])).CopyToDataTable();
                DispatchExports(xmlData, "Top OneDrive Users", topUsers);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateTopOneDriveUsers", ex.Message);
            }
        }

        /// <summary>
        /// Collects the groups and exports the ten with the most members of the newest session.
        /// </summary>
        public void FillTopDistributionGroup(XmlDetails details, int SessionID)
        {
            try
            {
                string tableName = "GetDistributionGroup_tbl_3";
                reportTable.Rows.Clear();
                EnumerateRecentGroup(Valuestore.UserName, Valuestore.Password, details);

                DatabaseSettings databaseSettings = new DatabaseSettings();
                string settingsPath = String.Format(@"{0}\{1}\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string server = String.Empty;
                string user = String.Empty;
                string password = String.Empty;
                short authentication = 0;
                short dbType = 0;
                object conn = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref authentication, ref server, ref user, ref password, ref dbType, Valuestore.TenantName);
                object maxSession = "";
                if (dbType == 0)
                {
                    using (OleDbCommand cmd = new OleDbCommand("select MAX([Session Index]) from " + tableName, (OleDbConnection)conn))
                        maxSession = cmd.ExecuteScalar();
                }
                else if (dbType == 1)
                {
                    using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + tableName, (SqlConnection)conn))
                        maxSession = cmd.ExecuteScalar();
                }
                else if (dbType == 2)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + tableName, (SQLiteConnection)conn))
                        maxSession = cmd.ExecuteScalar();
                }
                if (!string.IsNullOrEmpty(maxSession.ToString()))
                    SessionID = int.Parse(maxSession.ToString());

                if (dbType == 0)
                {
                    using (OleDbCommand cmd = new OleDbCommand("select Top 10 [Display Name], [Mail Address], [Member Count], [Group Type], [Created Date] from " + tableName + " where [Session Index] = ? order by [Member Count] desc", (OleDbConnection)conn))
                    {
                        cmd.Parameters.AddWithValue("@session", SessionID);
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(cmd))
                            adapter.Fill(reportTable);
                    }
                }
                else if (dbType == 1)
                {
                    using (SqlCommand cmd = new SqlCommand("select Top 10 [Display Name], [Mail Address], [Member Count], [Group Type], [Created Date] from " + tableName + " where [Session Index] = @session order by [Member Count] desc", (SqlConnection)conn))
                    {
                        cmd.Parameters.AddWithValue("@session", SessionID);
                        using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                            adapter.Fill(reportTable);
                    }
                }
                else if (dbType == 2)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("select [Display Name], [Mail Address], [Member Count], [Group Type], [Created Date] from " + tableName + " where [Session Index] = @session order by [Member Count] desc limit 10", (SQLiteConnection)conn))
                    {
                        cmd.Parameters.AddWithValue("@session", SessionID);
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                            adapter.Fill(reportTable);
                    }
                }
                DispatchExports(details, "Top Distribution Groups by Member Count", reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillTopDistributionGroup", ex.Message);
            }
        }
    }
}
