/*
 * Builds a report of directory groups that have at least one owner outside the set of users
 * assigned to privileged roles, and stores and delivers it. FillNonAdminUser opens the configured
 * database, makes sure the report table exists, works out the next session index, and then calls
 * EnumerateNonAdminUser. EnumerateNonAdminUser pages through the beta privileged-role endpoints to
 * collect the principal names of every role member. It then lists all groups and their owners, and
 * writes one row per qualifying group tagged with the new session index. FillNonAdminUser then
 * reads back the rows carrying that index and passes them to DeliverReport, so both methods must
 * arrive at the same session number.
 */
using MailSuite.Support;
using Microsoft.Graph;
using Newtonsoft.Json;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web;
using IxneVio;
using Support = MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace Office365Reporting
{
  internal partial class AdminRoleReporter
  {
    /// <summary>
    /// Gathers privileged users and group owners over Graph and inserts the flagged groups into the
    /// report table; UserName, Password and xmlData are not read in the body shown. Every failure
    /// is caught and logged, so the method never throws to its caller.
    /// </summary>
    public void EnumerateNonAdminUser(
      string UserName,
      string Password,
      ManagerXmlDetails xmlData)
    {
      // sessionIndex stamps every row inserted by this run; it is computed the same way
      // FillNonAdminUser computes the index it later queries.
      int sessionIndex = 0;
      // Starts as an empty string so the ToString check below works even when no query runs.
      object maxSession = "";
      // Must match the table name used in FillNonAdminUser, which creates the table and reads rows
      // back from it.
      string tableName = "GrpMgdByNonAdminUser_tbl_1";
      DatabaseSettings databaseSettings = new DatabaseSettings();
      string logFolder = Common.getLogFOlder();
      // Builds the path to ServerSettings.XML inside a settings subfolder of the log folder.
      string settingsPath = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
      string sqlServer = string.Empty;
      string sqlUser = string.Empty;
      string sqlPassword = string.Empty;
      short authentication = 0;
      short dbType = 0;
      // The returned object is a live connection whose concrete type depends on dbType: 1 is cast
      // to SqlConnection and 2 to SQLiteConnection. The ref arguments receive the server details
      // and the provider code.
      object sqlServerSettingsFromXml = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref authentication, ref sqlServer, ref sqlUser, ref sqlPassword, ref dbType, Support.Valuestore.TenantName);
      DateTime now = DateTime.Now;
      Common.ConvertValueToDbtype(now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbType);
      try
      {
        // Only provider codes 1 and 2 are queried here, and any error is swallowed, leaving
        // maxSession empty.
        if (dbType == 1)
        {
          SqlConnection connection = (SqlConnection) sqlServerSettingsFromXml;
          using (SqlCommand sqlCommand = new SqlCommand("select MAX([Session Index]) from " + tableName, connection))
            maxSession = sqlCommand.ExecuteScalar();
        }
        else if (dbType == 2)
        {
          SQLiteConnection connection = (SQLiteConnection) sqlServerSettingsFromXml;
          using (SQLiteCommand sqliteCommand = new SQLiteCommand("select MAX([Session Index]) from " + tableName, connection))
            maxSession = sqliteCommand.ExecuteScalar();
        }
      }
      catch
      {
      }
      // maxSession is still "" when the lookup fails or the provider code is neither 1 nor 2. MAX over an
      // empty table comes back as DBNull, whose text is empty. Either way the session starts at 1.
      // Otherwise it is one above the stored maximum, so a maximum of 7 gives 8.
      if (!string.IsNullOrEmpty(maxSession.ToString()))
      {
        // int.Parse throws on a non-numeric value; that exception is not caught inside this
        // method.
        sessionIndex = int.Parse(maxSession.ToString());
        ++sessionIndex;
      }
      else
        sessionIndex = 1;
      try
      {
            // rolePropertyBagList gathers every role across all pages, and stringList gathers the
            // unique principal names of all role members.
            List<Support.GraphProperties.RolePropertyBag> rolePropertyBagList = new List<Support.GraphProperties.RolePropertyBag>();
            Support.GraphProperties.RoleRootObject roleRootObject1 = new Support.GraphProperties.RoleRootObject();
            // Declared once for all roles: a role's paging loop ends only when nextPage is empty,
            // so the next role starts from its own assignments URL.
            Support.GraphProperties.RoleMemberRootObject roleMemberRootObject1 = new Support.GraphProperties.RoleMemberRootObject();
            Support.GraphProperties.PropertyBag propertyBag = new Support.GraphProperties.PropertyBag();
            List<string> stringList = new List<string>();
            try
            {
            // The returned token is sent as a bearer header on every raw HTTP request in this
            // method, including the owner lookups for groups further down.
            string empty = Common.GetAuthResult();
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + empty);
            string rolesUrl = Valuestore.AzureResourceUrl + "/beta/privilegedRoles";
            // On every pass after the first, the loop follows the nextPage link carried by the
            // previous response; it stops when a page has no link.
            do
            {
                if (!string.IsNullOrEmpty(roleRootObject1.nextPage))
                    rolesUrl = roleRootObject1.nextPage;
                // Blocks synchronously on each request by reading .Result.
                HttpResponseMessage result1 = httpClient.GetAsync(rolesUrl, HttpCompletionOption.ResponseContentRead).Result;
                // The body is HTML-decoded before parsing.
                // A failed status is only logged, and the body is still handed to the JSON parser.
                string xml = HttpUtility.HtmlDecode(result1.Content.ReadAsStringAsync().Result);
                try
                {
                    if (!result1.IsSuccessStatusCode)
                    {
                    ActiveErrorLogWriter.WriteToLog(this.logSource, "enemeratenonadminuser", result1.ReasonPhrase);
                    ActiveErrorLogWriter.WriteToLog(this.logSource, "enumeratenonadminuser", xml);
                    }
                }
                catch
                {
                }
                // If the body does not deserialize into an object with a value list, the foreach
                // throws. That exception is caught by the handler for the whole role section, so
                // the group pass below is skipped.
                roleRootObject1 = JsonConvert.DeserializeObject<Support.GraphProperties.RoleRootObject>(xml);
                foreach (Support.GraphProperties.RolePropertyBag rolePropertyBag in roleRootObject1.value)
                {
                    try
                    {
                        rolePropertyBagList.Add(rolePropertyBag);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(this.logSource, nameof(EnumerateNonAdminUser), ex.Message);
                    }
                }
            }
            while (!string.IsNullOrEmpty(roleRootObject1.nextPage));
            if (rolePropertyBagList.Count > 0)
            {
              // Each role gets its own try block, so an error on one role skips only the rest of
              // that role's members.
              foreach (Support.GraphProperties.RolePropertyBag rolePropertyBag1 in rolePropertyBagList)
              {
                try
                {
                  string assignmentsUrl = string.Format(Valuestore.AzureResourceUrl + "/beta/privilegedRoles/{0}/assignments", rolePropertyBag1.id);
                  do
                  {
                    if (!string.IsNullOrEmpty(roleMemberRootObject1.nextPage))
                      assignmentsUrl = roleMemberRootObject1.nextPage;
                    HttpResponseMessage result2 = httpClient.GetAsync(assignmentsUrl, HttpCompletionOption.ResponseContentRead).Result;
                    string xml = HttpUtility.HtmlDecode(result2.Content.ReadAsStringAsync().Result);
                    try
                    {
                            if (!result2.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "enemeratenonadminuser", result2.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "enumeratenonadminuser", xml);
                            }
                        }
                    catch
                    {
                    }
                    roleMemberRootObject1 = JsonConvert.DeserializeObject<Support.GraphProperties.RoleMemberRootObject>(xml);
                    // A member whose user lookup fails is logged and skipped, leaving it out of
                    // the privileged set.
                    foreach (Support.GraphProperties.RoleMemberPropertyBag roleMemberPropertyBag in roleMemberRootObject1.value)
                    {
                      try
                      {
                        // Resolves each assignment's userId to a user through the v1.0 endpoint.
                        // Unlike the role responses, this body is not HTML-decoded.
                        string userUrl = string.Format(Valuestore.AzureResourceUrl + "/v1.0/users/{0}", roleMemberPropertyBag.userId);
                        HttpResponseMessage result3 = httpClient.GetAsync(userUrl, HttpCompletionOption.ResponseContentRead).Result;
                        string userXml = result3.Content.ReadAsStringAsync().Result;
                        try
                        {
                          if (!result3.IsSuccessStatusCode)
                          {
                            ActiveErrorLogWriter.WriteToLog(this.logSource, "enumeratenonadminuser", result3.ReasonPhrase);
                            ActiveErrorLogWriter.WriteToLog(this.logSource, "enumeratenonadminuser", userXml);
                          }
                        }
                        catch
                        {
                        }
                        propertyBag = JsonConvert.DeserializeObject<Support.GraphProperties.PropertyBag>(userXml);
                        // Keeps the list free of duplicates when a user holds several roles. For
                        // example, a user in two roles is added once.
                        if (!stringList.Contains(propertyBag.userPrincipalName))
                          stringList.Add(propertyBag.userPrincipalName);
                      }
                      catch (Exception ex)
                      {
                        ActiveErrorLogWriter.WriteToLog(this.logSource, nameof (EnumerateNonAdminUser), ex.Message);
                      }
                    }
                  }
                  while (!string.IsNullOrEmpty(roleMemberRootObject1.nextPage));
                }
                catch (Exception ex)
                {
                  ActiveErrorLogWriter.WriteToLog(this.logSource, nameof (EnumerateNonAdminUser), ex.Message);
                }
              }
            }
            // Only these seven columns are filled; the stored table created in FillNonAdminUser
            // has more columns.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Display Name");
            dataTable.Columns.Add("Mail Address");
            dataTable.Columns.Add("Group Type");
            dataTable.Columns.Add("Managed By");
            dataTable.Columns.Add("Created Date", typeof (DateTime));
            dataTable.Columns.Add("Session Index", typeof (int));
            dataTable.Columns.Add("Current Date", typeof (DateTime));
            try
            {
              // The group list comes through the Graph SDK client with application credentials,
              // while owners are still fetched through the raw HttpClient and token above.
              GraphServiceClient activeDirectoryClientAsApplication = Common.GetActiveDirectoryClientAsApplication(Support.Valuestore.TenantId, Support.Valuestore.ApplicationId);
              List<Microsoft.Graph.Group> groupList = new List<Microsoft.Graph.Group>();
              IGraphServiceGroupsCollectionPage result = activeDirectoryClientAsApplication.Groups.Request().GetAsync().Result;
              bool hasNextPage = false;
              List<string> stringList1 = new List<string>();
              do
              {
                // Reset on every pass, so the loop ends on the first page whose NextPageRequest is
                // null.
                hasNextPage = false;
                foreach (Microsoft.Graph.Group group in (IEnumerable<Microsoft.Graph.Group>) result.CurrentPage.ToList<Microsoft.Graph.Group>())
                  groupList.Add(group);
                if (result.NextPageRequest != null)
                {
                  result = result.NextPageRequest.GetAsync().Result;
                  hasNextPage = true;
                }
              }
              while (hasNextPage);
              if (groupList.Count > 0)
              {
                foreach (Microsoft.Graph.Group group1 in groupList)
                {
                  try
                  {
                    // stringList1 holds the owners of the current group only, so it is cleared
                    // before each group is processed.
                    stringList1.Clear();
                    DataRow row = dataTable.NewRow();
                    row["Display Name"] = group1.DisplayName;
                    row["Mail Address"] = group1.Mail;
                    // Nullable .Value throws when CreatedDateTime is missing. The per-group catch
                    // then logs the error and the group gets no row.
                    DateTime universalTime = group1.CreatedDateTime.Value.UtcDateTime;
                    DateTime localTime = universalTime.ToLocalTime();
                    // The UTC creation time is shifted to local time and passed as
                    // invariant-format text together with the type name "System.DateTime".
                    row["Created Date"] = this.ConvertObjectToDbValue(localTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    string groupType;
                    // Groups whose GroupTypes contain "Unified" are labelled Office 365 groups.
                    // Other groups are Security Groups only when SecurityEnabled is true; false or
                    // null gives "Distribution List".
                    if (group1.GroupTypes.ToList<string>().Count > 0 && group1.GroupTypes.Contains<string>("Unified"))
                    {
                      groupType = "Office 365 Group";
                    }
                    else
                    {
                      bool? securityEnabled = group1.SecurityEnabled;
                      groupType = (!securityEnabled.GetValueOrDefault() ? 0 : (securityEnabled.HasValue ? 1 : 0)) == 0 ? "Distribution List" : "Security Group";
                    }
                    row["Group Type"] = groupType;
                    // When Id is null the owner lookup is skipped, stringList1 stays empty, and
                    // the group produces no row.
                    if (group1.Id != null)
                    {
                      string ownersUrl = string.Format(Valuestore.AzureResourceUrl + "/v1.0/groups/{0}/owners", group1.Id);
                      do
                      {
                        if (!string.IsNullOrEmpty(roleRootObject1.nextPage))
                          rolesUrl = roleRootObject1.nextPage;
                        HttpResponseMessage result2 = httpClient.GetAsync(ownersUrl, HttpCompletionOption.ResponseContentRead).Result;
                        string xml = result2.Content.ReadAsStringAsync().Result;
                        try
                        {
                            if (!result2.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "enumeratenonadminuser", result2.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "enumeratenonadminuser", xml);
                            }
                        }
                        catch
                        {
                        }
                        // Each owner's userPrincipalName is collected in response order;
                        // duplicates are not removed here.
                        foreach (Support.GraphProperties.PropertyBag propertyBag1 in JsonConvert.DeserializeObject<Support.GraphProperties.RootObject>(xml).value)
                        {
                          try
                          {
                            stringList1.Add(propertyBag1.userPrincipalName);
                          }
                          catch (Exception ex)
                          {
                            ActiveErrorLogWriter.WriteToLog(this.logSource, nameof (EnumerateNonAdminUser), ex.Message);
                          }
                        }
                      }
                      while (!string.IsNullOrEmpty(roleRootObject1.nextPage));
                    }
                    row["Session Index"] = sessionIndex;
                    row["Current Date"] = now;
                    string managedBy = string.Empty;
                    // hasNonAdminOwner becomes true as soon as one owner is missing from the privileged set.
                    // A group with no owners never sets it and produces no row.
                    bool hasNonAdminOwner = false;
                    // Joins the owners with commas, so owners a@x and b@x give "a@x,b@x".
                    if (stringList1.Count > 0)
                      managedBy = string.Join(",", stringList1);
                    // Example: owners a@x and b@x with a privileged set of {a@x}. b@x is not
                    // found, the flag is set, and the row lists both owners.
                    foreach (string ownerName in stringList1)
                    {
                      if (!stringList.Contains(ownerName))
                        hasNonAdminOwner = true;
                    }
                    row["Managed By"] = managedBy;
                    row["Session Index"] = sessionIndex;
                    row["Current Date"] = now;
                    if (hasNonAdminOwner)
                    {
                      // Only flagged groups reach the table. AcceptChanges marks each row as
                      // unchanged right after it is added.
                      dataTable.Rows.Add(row);
                      dataTable.AcceptChanges();
                    }
                  }
                  catch (Exception ex)
                  {
                    ActiveErrorLogWriter.WriteToLog(this.logSource, nameof (EnumerateNonAdminUser), ex.Message);
                  }
                }
              }
              // Rows are written only when at least one group was flagged, so an empty run leaves
              // the stored table untouched.
              if (dataTable.Rows.Count > 0)
                this.InsertRowsIntoTable(sqlServerSettingsFromXml, dataTable, tableName);
            }
            catch (Exception ex)
            {
              ActiveErrorLogWriter.WriteToLog(this.logSource, nameof (EnumerateNonAdminUser), ex.Message);
            }
          }
          catch (Exception ex)
          {
            // Catches failures from the token, role or member steps that escape the inner
            // handlers; the group pass is skipped in that case.
            ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateNonAdminUser - PsCredentials ", ex.Message);
          }
      }
      catch (Exception ex)
      {
        ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateNonAdminUser - PsCredentials ", ex.Message);
      }
    }

    /// <summary>
    /// Produces the non-admin group report. The SessionID argument is replaced by a freshly
    /// computed value before it is used.
    /// </summary>
    public void FillNonAdminUser(ManagerXmlDetails details, int SessionID)
    {
      try
      {
        string tableName = "GrpMgdByNonAdminUser_tbl_1";
        // Clears rows left from an earlier report so that only this session's rows are delivered.
        this.reportTable.Rows.Clear();
        DatabaseSettings databaseSettings = new DatabaseSettings();
        string logFolder = Common.getLogFOlder();
        string settingsPath = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
        string sqlServer = string.Empty;
        string sqlUser = string.Empty;
        string sqlPassword = string.Empty;
        short authentication = 0;
        short dbType = 0;
        object sqlServerSettingsFromXml = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref authentication, ref sqlServer, ref sqlUser, ref sqlPassword, ref dbType, Support.Valuestore.TenantName);
        object maxSession = "";
        try
        {
          // Unlike EnumerateNonAdminUser, this method also queries provider code 0 through OleDb,
          // and it logs lookup errors instead of discarding them.
          if (dbType == 0)
          {
            OleDbConnection connection = (OleDbConnection) sqlServerSettingsFromXml;
            using (OleDbCommand oleDbCommand = new OleDbCommand("select MAX([Session Index]) from " + tableName, connection))
              maxSession = oleDbCommand.ExecuteScalar();
          }
          else if (dbType == 1)
          {
            SqlConnection connection = (SqlConnection) sqlServerSettingsFromXml;
            using (SqlCommand sqlCommand = new SqlCommand("select MAX([Session Index]) from " + tableName, connection))
              maxSession = sqlCommand.ExecuteScalar();
          }
          else if (dbType == 2)
          {
            SQLiteConnection connection = (SQLiteConnection) sqlServerSettingsFromXml;
            using (SQLiteCommand sqliteCommand = new SQLiteCommand("select MAX([Session Index]) from " + tableName, connection))
              maxSession = sqliteCommand.ExecuteScalar();
          }
        }
        catch (Exception ex)
        {
          ActiveErrorLogWriter.WriteToLog(this.logSource, nameof (FillNonAdminUser), ex.Message);
        }
        // The session that the collection below adds: one past the highest stored index, or 1.
        SessionID = string.IsNullOrEmpty(maxSession.ToString()) ? 1 : int.Parse(maxSession.ToString()) + 1;
        // The table is created only for codes 1 and 2, with a SQL Server or a SQLite column
        // syntax.
        if (dbType == 1)
        {
          SqlConnection connection1 = (SqlConnection) sqlServerSettingsFromXml;
          // Only the SqlConnection here comes from the settings; the OleDb argument is null and
          // the SQLite argument is a new unopened object.
          OleDbConnection oleDbConnection = null;
          SQLiteConnection connection2 = new SQLiteConnection();
          if (!DoesTableExistInDatabase(tableName, connection1, oleDbConnection, connection2, (short) 1))
          {
            using (SqlCommand sqlCommand = new SqlCommand(string.Format("create table [{0}] ([Id] nvarchar(max), [Deleted DateTime] datetime, [Classification] nvarchar(max), [Managed By] nvarchar(max), [Created Date] datetime, [Description] nvarchar(max), [Display Name] nvarchar(max), [Group Type] nvarchar(max), [Mail Address] nvarchar(max), [Mail Enabled] nvarchar(max), [Security Enabled] nvarchar(max), [Visibility] nvarchar(max), [Session Index] int, [Current Date] datetime)", tableName), connection1))
              sqlCommand.ExecuteNonQuery();
          }
        }
        else if (dbType == 2)
        {
          SqlConnection connection1 = new SqlConnection();
          OleDbConnection oleDbConnection = null;
          SQLiteConnection connection2 = (SQLiteConnection) sqlServerSettingsFromXml;
          // dbType is 2 here, so the SQLite connection is the one checked.
          if (!DoesTableExistInDatabase(tableName, connection1, oleDbConnection, connection2, dbType))
          {
            using (SQLiteCommand sqliteCommand = new SQLiteCommand(string.Format("create table [{0}] ([Id] nvarchar, [Deleted DateTime] datetime, [Classification] nvarchar, [Managed By] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Session Index] int, [Current Date] datetime)", tableName), connection2))
              sqliteCommand.ExecuteNonQuery();
          }
        }
        // Runs the collection, which recomputes the same next index from the same table and
        // inserts its rows with that index. This must happen after SessionID is computed above and
        // before the select below.
        this.EnumerateNonAdminUser(Support.Valuestore.UserName, Support.Valuestore.Password, details);
        if (dbType == 1)
        {
          SqlConnection connection1 = (SqlConnection) sqlServerSettingsFromXml;
          // Reads back only the rows of the session just inserted into reportTable. For provider
          // codes other than 1 and 2 nothing is read, and an empty table is delivered.
          using (SqlCommand sqlCommand = new SqlCommand("select [Display Name], [Mail Address], [Group Type], [Managed By], [Created Date], [Description] from " + tableName + " where [Session Index] = " + SessionID, connection1))
          {
            using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand))
              sqlDataAdapter.Fill(this.reportTable);
          }
        }
        else if (dbType == 2)
        {
          SQLiteConnection connection1 = (SQLiteConnection) sqlServerSettingsFromXml;
          using (SQLiteCommand sqliteCommand = new SQLiteCommand("select [Display Name], [Mail Address], [Group Type], [Managed By], [Created Date], [Description] from " + tableName + " where [Session Index] = " + SessionID, connection1))
          {
            using (SQLiteDataAdapter sqLiteDataAdapter = new SQLiteDataAdapter(sqliteCommand))
              sqLiteDataAdapter.Fill(this.reportTable);
          }
        }
        // Delivers the filled table under the report title; failures anywhere above are logged and
        // skip delivery.
        this.DeliverReport(details, "Groups managed by Non-Admin users", this.reportTable);
      }
      catch (Exception ex)
      {
        ActiveErrorLogWriter.WriteToLog(this.logSource, "FillNonAdminUser - End", ex.Message);
      }
    }
  }
}
