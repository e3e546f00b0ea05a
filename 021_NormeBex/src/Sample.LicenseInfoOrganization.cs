namespace NormeBex
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Windows.Forms;
    using NormeBex;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Net;
    using System.Web;
    using Pelvera.Office.Application.Logging;
    using System.Security.Cryptography.X509Certificates;
    using System.Data.SqlTypes;
    using System.Data.Common;


    public partial class Sample
    {
        #region GetLicenseInfoOrganiztaion

        public void GetLicenseInfoOrganization(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                reportTable = new DataTable();
                AddReportColumns(reportTable, 21);

                object CurrentDate = null;

                try { CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime"); }
                catch { }

                try
                {
                    var token = MailSuite.Support.Common.GetAuthResult();
                    System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

                    string endpoint = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    System.Net.Http.HttpResponseMessage response = httpClient.GetAsync(endpoint, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                    var responseString = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                    try {
                        if (!response.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoOrganization", response.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoOrganization", responseString);
                        }
                    } catch { }

                    dynamic items = Newtonsoft.Json.Linq.JObject.Parse(responseString);

                    foreach (var item in items.value)
                    {
                        try
                        {
                            foreach (var servicePlan in item.servicePlans)
                            {
                                try
                                {
                                    DataRow dr = reportTable.NewRow();

                                    dr["Sku Part Number"] = item.skuPartNumber;
                                    dr["Sku id"] = item.skuId;
                                    dr["License Id"] = item.id;
                                    dr["License Applies To"] = item.appliesTo;
                                    dr["Capability Status"] = item.capabilityStatus;
                                    dr["Active Units"] = (item.prepaidUnits).enabled;
                                    dr["Consumed Units"] = item.consumedUnits;
                                    dr["Suspended units"] = (item.prepaidUnits).suspended;
                                    dr["Warning units"] = (item.prepaidUnits).warning;

                                    dr["Service Plan Name"] = servicePlan.servicePlanName;
                                    dr["Service Plan Id"] = servicePlan.servicePlanId;
                                    dr["Provisioning Status"] = servicePlan.provisioningStatus;
                                    dr["Service Applies To"] = servicePlan.appliesTo;

                                    dr["Timestamp"] = Timestamp;
                                    dr["SessionIndex"] = sessionIndex;
                                    dr["CurrentDate"] = CurrentDate;

                                    reportTable.Rows.Add(dr);
                                }
                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfoorganization - foreach", ex.Message); }
                            }
                        }

                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfoorganization", ex.Message); }
                    }
                }

                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfoorganization", ex.Message); }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoOrganization", ex.Message);
            }
            finally
            {
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)//MS SQL Server
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)//MS Access
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else //SQLite
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoOrganization", "SqlCopy-Method " + ex.Message); }

                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex) { }

            }
        }
        #endregion
    }
}
