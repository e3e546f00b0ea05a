/*
 * Builds a table with one row per user and licence plan from the Graph API at
 * Valuestore.AzureResourceUrl, stores it in the window's cache database, and filters the cached
 * rows by attribute conditions. GenerateUserAttributeData fetches the subscribed SKUs and all user
 * pages only when recordsTable is empty. It writes the rows through SqlBulkCopy, OleDb or SQLite
 * depending on the Connection's type, reloads recordsTable from the stored table, and reports
 * progress on the UI thread. GetUsersForAttributes turns recordsTable rows into UsersInformation
 * items, keeps those that MatchesAttribute accepts for each condition, and combines the results
 * with AND or OR for the list view. The fields dbTableLicense, recordsTable, tableName and
 * dateCollectionTime carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using MailSuite.Support.GraphProperties;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using RootObject = MailSuite.Support.GraphProperties.RootObject;
namespace IxneVio
{
    public partial class AdvancedUserPicker : Window
    {
        /// <summary>
        /// Expects dbTableLicense to have no columns yet: Columns.Add throws DuplicateNameException
        /// for an existing name, and the outer catch logs it and ends the method before anything is
        /// fetched. The columns hold strings, and their order here is the column order of every
        /// insert built below.
        /// </summary>
        private void GenerateUserAttributeData()
        {
            try
            {
                dbTableLicense.Columns.Add("Display name");
                dbTableLicense.Columns.Add("E-mail address");
                dbTableLicense.Columns.Add("Distinguished Name");
                dbTableLicense.Columns.Add("Alias");
                dbTableLicense.Columns.Add("Identity");
                dbTableLicense.Columns.Add("ObjectType");
                dbTableLicense.Columns.Add("Recipient Type");
                dbTableLicense.Columns.Add("First name");
                dbTableLicense.Columns.Add("Last name");
                dbTableLicense.Columns.Add("Department");
                dbTableLicense.Columns.Add("Title");
                dbTableLicense.Columns.Add("Is Licensed");
                dbTableLicense.Columns.Add("Licenses");
                dbTableLicense.Columns.Add("Service Name");
                dbTableLicense.Columns.Add("Service Type");
                dbTableLicense.Columns.Add("Service Status");
                dbTableLicense.Columns.Add("City");
                dbTableLicense.Columns.Add("State");
                dbTableLicense.Columns.Add("Country");
                dbTableLicense.Columns.Add("Usage location");
                dbTableLicense.Columns.Add("Created Date");

                dbTableLicense.Columns.Add("Last Password Change");
                dbTableLicense.Columns.Add("Last Logon");
                dbTableLicense.Columns.Add("Context Login");
                dbTableLicense.Columns.Add("Session Index");
                dbTableLicense.Columns.Add("Current Date");
                // Stays null when ConvertValueToDbtype throws; the same value is stamped on every
                // generated row and later copied to the field the time label reads.
                var dateCollectionTime = (object)null;
                try
                {
                    DateTime currentTime = DateTime.Now;
                    // The time is formatted with the invariant culture, so the month-first pattern
                    // is fixed whatever the user's culture, before it goes to ConvertValueToDbtype
                    // with the type name "System.DateTime".
                    dateCollectionTime = ConvertValueToDbtype(currentTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                // Data is fetched only when recordsTable holds no rows; otherwise nothing is added
                // here, and what follows depends on rows dbTableLicense may already hold.
                if (recordsTable.Rows.Count == 0)
                {
                    // Dispatcher.Invoke runs the update on the window's UI thread and waits for
                    // it, so the loading text shows before the requests begin.
                    Dispatcher.Invoke(new Action(ShowGeneratingMessage));
                    tableName = "Cache_UserAttributeMailbox";
                    var authToken = Common.GetAuthResult();
                    HttpClient nexGenClient = new HttpClient();
                    // One client with this bearer token serves the SKU request and every user
                    // page.
                    nexGenClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authToken);
                    string stringUrlLicene = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    // .Result blocks the calling thread until the whole response body has been
                    // read.
                    HttpResponseMessage resultLicense = nexGenClient.GetAsync(stringUrlLicene, HttpCompletionOption.ResponseContentRead).Result;
                    // The SKU body is HTML-decoded before parsing; the user pages below are not.
                    var licenseJsonResult = HttpUtility.HtmlDecode(resultLicense.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A failed status is only logged, with its reason and body, and processing
                        // continues.
                        if (!resultLicense.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", resultLicense.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", licenseJsonResult);
                        }
                    }
                    catch { }

                    // The body is parsed as it is. The user pages at line 147 are read the same
                    // way.
                    dynamic dyObjlicense = JObject.Parse(licenseJsonResult);
                    // Holds one entry per SKU and service plan pair: a SKU with three plans gives
                    // three entries, each repeating the SKU's fields next to one plan's fields.
                    // This is the lookup that users' assigned plans are matched against.
                    List<LicensePropertyBag> LbClcResultList = new List<LicensePropertyBag>();
                    foreach (var item in dyObjlicense.value)
                    {
                        // A failure in one SKU, such as a missing servicePlans array, skips only
                        // that SKU; a failure in one plan skips only that plan.
                        try
                        {
                            foreach (var servicePlan in item.servicePlans)
                            {
                                try
                                {
                                    LicensePropertyBag LBCLC = new LicensePropertyBag
                                    {
                                        appliesTo = item.appliesTo,
                                        capabilityStatus = item.capabilityStatus,
                                        consumedUnits = item.consumedUnits,
                                        id = item.id,
                                        PrepaidUnitsEnabled = item.prepaidUnits.enabled,
                                        PrepaidUnitsSuspended = item.prepaidUnits.suspended,
                                        PrepaidUnitsWarning = item.prepaidUnits.warning,

                                        serviceappliesTo = servicePlan.appliesTo,
                                        provisioningStatus = servicePlan.provisioningStatus,
                                        servicePlanId = servicePlan.servicePlanId,
                                        servicePlanName = servicePlan.servicePlanName,
                                        skuId = item.skuId,
                                        skuPartNumber = item.skuPartNumber
                                    };
                                    LbClcResultList.Add(LBCLC);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers - foreach", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                        }
                    }

                    #region User
                    string stringUrlUser = (Valuestore.AzureResourceUrl + "/beta/users");
                    RootObject rootusers = new RootObject();
                    List<PropertyBag> allMicrosoftOffice365GroupCollection = new List<PropertyBag>();
                    // The first pass uses the base URL because the new RootObject has no nextPage;
                    // the loop ends when a page returns no next link. Every page's users are
                    // gathered into one list before any row is built.
                    do
                    {
                        if (!string.IsNullOrEmpty(rootusers.nextPage))
                        {
                            stringUrlUser = rootusers.nextPage;
                        }
                        HttpResponseMessage resultuser = nexGenClient.GetAsync(stringUrlUser, HttpCompletionOption.ResponseContentRead).Result;
                        var jsonResultUser = resultuser.Content.ReadAsStringAsync().Result;
                        try
                        {
                            if (!resultuser.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", resultuser.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", jsonResultUser);
                            }
                        }
                        catch { }
                        // rootusers is replaced by each page, so the while test reads the link of
                        // the page just read.
                        rootusers = JsonConvert.DeserializeObject<RootObject>(jsonResultUser);
                        foreach (PropertyBag item in rootusers.value)
                        {
                            try
                            {
                                allMicrosoftOffice365GroupCollection.Add(item);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }
                    }

                    while (!string.IsNullOrEmpty(rootusers.nextPage));


                    // Each user yields either one row per matching SKU and plan pair or, with no
                    // assigned plans, a single unlicensed row. An exception for one user is
                    // logged, and that user gets no further rows.
                    foreach (var item in allMicrosoftOffice365GroupCollection)
                    {
                        try
                        {
                            // assignedPlans and assignedLicenses must be List<object> at run time;
                            // any other type makes the cast throw, and the catch below skips the
                            // user.
                            if (((List<object>)item.assignedPlans).Count > 0)
                            {
                                // Holds the SKU ids of the user's assigned licences. A plan yields
                                // a row only under a SKU in this list, so a plan shared by several
                                // SKUs is not reported under SKUs the user lacks.
                                List<string> skuIdParentLicense = new List<string>();
                                try
                                {
                                    // Each element's text is parsed again as JSON. If one element
                                    // fails, the ids collected before it are kept and the rest are
                                    // not read.
                                    foreach (var itemPa in (List<object>)item.assignedLicenses)
                                    {
                                        dynamic parentAssignedLicenses = JObject.Parse(itemPa.ToString());
                                        skuIdParentLicense.Add(parentAssignedLicenses.skuId.Value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                }
                                foreach (var itemp in (List<object>)item.assignedPlans)
                                {
                                    try
                                    {
                                        dynamic assignedPlanId = JObject.Parse(itemp.ToString());
                                        string planId = assignedPlanId.servicePlanId;

                                        // Example: the user holds SKU A, has assigned plans p1 and
                                        // p2, and the lookup has (A,p1), (B,p1) and (A,p2). For
                                        // p1, both (A,p1) and (B,p1) match, but only A is held, so
                                        // p1 gives one row. p2 gives one row under A, for two rows
                                        // in all. A plan listed twice in assignedPlans gives its
                                        // rows twice.
                                        foreach (LicensePropertyBag skuIdValue in LbClcResultList.Where(c => planId == c.servicePlanId).ToList())
                                        {
                                            try
                                            {
                                                if (skuIdParentLicense.Contains(skuIdValue.skuId))
                                                {
                                                    var NewRow1 = dbTableLicense.NewRow();


                                                    NewRow1["Display name"] = item.displayName;
                                                    NewRow1["E-mail address"] = item.userPrincipalName;
                                                    // These three columns get no data of their own: an
                                                    // empty string, the display name again, and the user
                                                    // principal name.
                                                    NewRow1["Distinguished Name"] = "";
                                                    NewRow1["Alias"] = item.displayName; ;
                                                    NewRow1["Identity"] = item.id;
                                                    NewRow1["ObjectType"] = item.userPrincipalName;

                                                    NewRow1["Recipient Type"] = item.userType;
                                                    // "First Name", "Last Name" and "Usage Location"
                                                    // differ in case from the names added above.
                                                    // DataTable resolves a name without regard to case
                                                    // when only one column matches, so they reach those
                                                    // same columns.
                                                    NewRow1["First Name"] = item.givenName;
                                                    NewRow1["Last Name"] = item.surname;
                                                    NewRow1["Department"] = item.department;
                                                    NewRow1["Title"] = item.jobTitle;
                                                    if (((List<object>)item.assignedLicenses).Count > 0)
                                                    {
                                                        NewRow1["Is Licensed"] = "Yes";
                                                    }
                                                    else
                                                    {
                                                        NewRow1["Is Licensed"] = "No";
                                                    }

                                                    // Licenses holds the SKU part number and Service
                                                    // Type holds the SKU id. MatchesAttribute reads
                                                    // Licenses and Service Name back as AccountSKUId and
                                                    // ServiceName.
                                                    NewRow1["Licenses"] = skuIdValue.skuPartNumber;

                                                    NewRow1["Service Name"] = skuIdValue.servicePlanName;


                                                    NewRow1["Service Type"] = skuIdValue.skuId;


                                                    // Service Status comes from the tenant's SKU plan
                                                    // entry, not from the user's own assigned plan.
                                                    // MatchesAttribute requires it to be "Success" for a
                                                    // licence condition that names both SKU and plan.
                                                    NewRow1["Service Status"] = skuIdValue.provisioningStatus;
                                                    NewRow1["City"] = item.city;
                                                    NewRow1["State"] = item.state;
                                                    NewRow1["Country"] = item.country;
                                                    NewRow1["Usage Location"] = item.usageLocation;
                                                    NewRow1["Created Date"] = item.createdDateTime;
                                                    // Neither date comes from the fetched data, so both
                                                    // stay DBNull, and GetUsersForAttributes reads them
                                                    // as DateTime.MinValue.
                                                    NewRow1["Last Password Change"] = DBNull.Value;


                                                    NewRow1["Last Logon"] = DBNull.Value;
                                                    // The stored index is one more than the sessionIndex
                                                    // field, which this method does not change.
                                                    NewRow1["Session Index"] = sessionIndex + 1;
                                                    NewRow1["Current Date"] = dateCollectionTime;
                                                    NewRow1["Context Login"] = "";
                                                    dbTableLicense.Rows.Add(NewRow1);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 1", ex.Message);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 2", ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                // Unlicensed users get a shorter row. Columns not set here stay
                                // DBNull and reach the database as NULL through every write path
                                // below.
                                var NewRow1 = dbTableLicense.NewRow();
                                NewRow1["Display name"] = item.displayName;
                                NewRow1["First Name"] = item.givenName;
                                NewRow1["Last name"] = item.surname;
                                NewRow1["E-mail address"] = item.userPrincipalName;
                                NewRow1["Department"] = item.department;
                                NewRow1["Is Licensed"] = "No";
                                NewRow1["Usage Location"] = item.usageLocation;
                                NewRow1["Licenses"] = "";
                                NewRow1["Service Type"] = "";
                                NewRow1["Service Name"] = "";
                                NewRow1["Service Status"] = "";
                                NewRow1["Session Index"] = sessionIndex + 1;
                                NewRow1["Current Date"] = dateCollectionTime;
                                dbTableLicense.Rows.Add(NewRow1);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                        }
                    }
                    #endregion
                }
                // The database kind is picked from the text of Connection.ToString(), which
                // contains the connection's type name. Anything that is neither SqlConnection nor
                // OleDbConnection is cast to SQLiteConnection.
                if (dbTableLicense.Rows.Count > 0)
                {
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection sqlconnection = (SqlConnection)Connection;
                        // Open errors, such as an already open connection, are ignored. A
                        // connection that truly cannot open fails in the write that follows and
                        // ends in the outer catch.
                        try { sqlconnection.Open(); }
                        catch { }
                        using (var sqlBulk = new SqlBulkCopy(sqlconnection))
                        {
                            // Rows go to the server in batches of 100, and a BulkCopyTimeout of 0
                            // removes the time limit. With no column mappings, SqlBulkCopy maps
                            // columns by position, so the cache table's column order must match
                            // the order added above.
                            sqlBulk.BatchSize = 100;
                            sqlBulk.BulkCopyTimeout = 0;
                            // Reports == 5 forces the cache table. Other values keep the current
                            // tableName, which the fetch branch has already set to the same table.
                            if (Reports != 5)
                            {
                                sqlBulk.DestinationTableName = tableName;
                            }
                            else
                            {
                                tableName = "Cache_UserAttributeMailbox";
                                sqlBulk.DestinationTableName = tableName;
                            }
                            sqlBulk.WriteToServer(dbTableLicense);
                        }
                        // recordsTable is reloaded from the stored table, so later filtering reads
                        // the database copy rather than dbTableLicense.
                        recordsTable = getRecordsFromSql("[dbo].[" + tableName + "]", sqlconnection, string.Empty);
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection oledbconnection = (OleDbConnection)Connection;
                        try { oledbconnection.Open(); }
                        catch { }
                        // One INSERT is built per row, each in its own try: a failed row is logged
                        // and skipped while the rest are still written.
                        foreach (DataRow sourceRow in dbTableLicense.Rows)
                        {
                            try
                            {
                                StringBuilder query = new StringBuilder();
                                if (Reports == 5)
                                {
                                    tableName = "Cache_UserAttributeMailbox";
                                }
                                query.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                query.Append("(");
                                foreach (DataColumn item in dbTableLicense.Columns)
                                {
                                    try
                                    {
                                        query.Append(string.Format("[{0}], ", item.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                // Removes only the last comma and leaves its space: "[A], [B], "
                                // becomes "[A], [B] " before ")" closes the list.
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");
                                query.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn column in dbTableLicense.Columns)
                                {
                                    string sourceValue = sourceRow[column.ColumnName].ToString();
                                    // Empty text, which is also what a DBNull cell gives from
                                    // ToString, is stored as NULL; every other value is sent as a
                                    // string.
                                    if (sourceValue == "")
                                    {
                                        sourceValue = null;
                                    }
                                    values.Add((object)sourceValue ?? DBNull.Value);
                                    // OleDb binds "?" placeholders by position, so the "@p" names
                                    // given below are labels only, and values must keep the column
                                    // order.
                                    query.Append("?, ");
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");
                                var queryCmd = query.ToString();
                                // Collapses doubled brackets, which appear when tableName or a
                                // column name already carries its own brackets.
                                if (queryCmd.ToLower().Contains("[["))
                                {
                                    queryCmd = queryCmd.Replace("[[", "[");
                                }
                                if (queryCmd.ToLower().Contains("]]"))
                                {
                                    queryCmd = queryCmd.Replace("]]", "]");
                                }
                                OleDbCommand Command = new OleDbCommand(queryCmd, oledbconnection);
                                for (int index = 0; index < values.Count; index++)
                                {
                                    Command.Parameters.AddWithValue("@p" + index, values[index]);
                                }
                                Command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                            }
                        }
                        // As with SQL Server, later filtering reads what was stored in the
                        // Access-style table.
                        recordsTable = getRecordsFromMdb(tableName, oledbconnection, string.Empty);
                    }
                    else
                    {
                        SQLiteConnection conn = (SQLiteConnection)Connection;
                        try { conn.Open(); }
                        catch { }
                        // All SQLite inserts run in one transaction, committed after the loop. A
                        // row that throws is logged and left out, while the other rows are still
                        // committed.
                        SQLiteTransaction tr = conn.BeginTransaction();
                        SQLiteCommand cmd = conn.CreateCommand();
                        foreach (DataRow sourceRow in dbTableLicense.Rows)
                        {
                            try
                            {
                                StringBuilder query = new StringBuilder();
                                if (Reports == 5)
                                {
                                    tableName = "Cache_UserAttributeMailbox";
                                }
                                query.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                query.Append("(");
                                foreach (DataColumn item in dbTableLicense.Columns)
                                {
                                    try
                                    {
                                        query.Append(string.Format("[{0}], ", item.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");
                                query.Append(" VALUES (");
                                // The single command is reused, so its parameters are cleared for
                                // each row. Here the "@pN" names are bound by name and appear in
                                // the SQL: three columns give "VALUES (@p0, @p1, @p2 )".
                                cmd.Parameters.Clear();
                                int parameterIndex = 0;
                                foreach (DataColumn column in dbTableLicense.Columns)
                                {
                                    string sourceValue = sourceRow[column.ColumnName].ToString();
                                    if (sourceValue == "")
                                    {
                                        sourceValue = null;
                                    }
                                    string parameterName = "@p" + parameterIndex++;
                                    cmd.Parameters.AddWithValue(parameterName, (object)sourceValue ?? DBNull.Value);
                                    query.Append(string.Format("{0}, ", parameterName));
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");
                                var queryCmd = query.ToString();
                                if (queryCmd.ToLower().Contains("[["))
                                {
                                    queryCmd = queryCmd.Replace("[[", "[");
                                }
                                if (queryCmd.ToLower().Contains("]]"))
                                {
                                    queryCmd = queryCmd.Replace("]]", "]");
                                }
                                cmd.CommandText = queryCmd;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                            }
                        }
                        tr.Commit();
                        cmd.Dispose();
                       recordsTable = getRecordsFromSqlite(tableName, conn, string.Empty);
                    }
                    // The local of the same name shadows this field. Copying it before the UI call
                    // is what lets ShowGeneratedMessage show this run's time.
                    this.dateCollectionTime = dateCollectionTime;
                    Dispatcher.Invoke(new Action(ShowGeneratedMessage));
                }
                else
                {
                    this.dateCollectionTime = dateCollectionTime;
                    // Reached when dbTableLicense has no rows, which includes every call where
                    // recordsTable already held rows and nothing was fetched.
                    Dispatcher.Invoke(new Action(ShowNoRecordsMessage));
                }
            }
            catch (Exception ex)
            {
                // Failures not caught closer, such as a failed token call, request or SKU parse,
                // end the method here with only a log entry.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
            }
        }

        /// <summary>
        /// The user attribute collection's progress: loading, then the collection time with or
        /// without data.
        /// </summary>
        private void ShowGeneratingMessage()
        {
            // The bar is indeterminate because nothing here reports a count or percentage. The two
            // message methods below only set the time label and leave the bar and loading text as
            // they are.
            Userprogrssbar.Visibility = Visibility.Visible;
            Userprogrssbar.IsIndeterminate = true;
            lblLoadingText.Visibility = Visibility.Visible;
            lblLoadingText.Content = "Loading user attributes...";
        }

        /// <summary>
        /// Reads the dateCollectionTime field, which the caller assigns just before invoking this.
        /// </summary>
        private void ShowGeneratedMessage()
        {
            lblDataCollectionTime.Content = dateCollectionTime.ToString();
        }

        private void ShowNoRecordsMessage()
        {
            lblDataCollectionTime.Content = dateCollectionTime.ToString();
        }

        /// <summary>
        /// Reads the attribute cache's rows as users and lists those that the attribute conditions
        /// (UserAttributeMain.itemmappingList) select: each condition picks from all users, and the
        /// picks are intersected (ANDCondition) or joined.
        /// </summary>
        private void GetUsersForAttributes(DataTable recordsTable)
        {
            try
            {
                // userInfoColl is rebuilt on each call. The cache holds one row per user and
                // licence plan, so a user can appear several times.
                userInfoColl.Clear();
                foreach (DataRow row in recordsTable.Rows)
                {
                    // Columns.Contains and the row indexer match names without regard to case, so
                    // "Display Name" finds the "Display name" column. A missing column yields an
                    // empty string, and a DBNull cell yields "" through ToString.
                    Func<string, string> text = column => recordsTable.Columns.Contains(column) ? row[column].ToString() : string.Empty;
                    // Missing columns and DBNull cells become DateTime.MinValue. A text
                    // Convert.ToDateTime cannot parse throws, which ends the whole call in the
                    // catch with userInfoColl partly filled and the list view not updated.
                    Func<string, DateTime> date = column => recordsTable.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToDateTime(row[column]) : DateTime.MinValue;
                    userInfoColl.Add(new UsersInformation
                    {
                        DisplayName = text("Display Name"), EmailAddress = text("E-mail Address"), DistingName = text("Distinguished Name"), ObjectId = text("Identity"),
                        FirstName = text("First Name"), LastName = text("Last Name"), Department = text("Department"), Title = text("Title"), City = text("City"),
                        State = text("State"), Country = text("Country"), UsageLocation = text("Usage Location"), Licensed = text("Is Licensed"), AccountSKUId = text("Licenses"),
                        ServiceName = text("Service Name"), ServiceType = text("Service Type"), ServiceStatus = text("Service Status"),
                        CreatedDate = date("Created Date"), LastPasswordChange = date("Last Password Change"), LastLogonTime = date("Last Logon")
                    });
                }
                // null marks that no condition has run yet, so the first condition's matches are
                // taken as they are. Example: A matches u1 and u2, and B matches u2 and u3; AND
                // gives u2, OR gives u1, u2 and u3. With no conditions, selected stays null and
                // the list view is left unchanged.
                List<UsersInformation> selected = null;
                foreach (UserAttributeMain.SearchAttributeMapping condition in UserAttributeMain.itemmappingList.mappingDetails)
                {
                    List<UsersInformation> matching = userInfoColl.Where(user => MatchesAttribute(user, condition)).ToList();
                    selected = selected == null ? matching : ANDCondition ? selected.Intersect(matching).ToList() : selected.Union(matching).ToList();
                }
                if (selected != null)
                {
                    AddFilteredUserstoListview(selected);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersForAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Text properties are compared without case ("equals" or else "not equals"; a usage
        /// location by its country code); a licence name with '-' is a SKU and service plan that
        /// must be active; dates fall in the day or range of GetDateRange ("is", on or after, on or
        /// before).
        /// </summary>
        private bool MatchesAttribute(UsersInformation user, UserAttributeMain.SearchAttributeMapping condition)
        {
            // Only condition.value is lowercased here. condition.condition is compared as written
            // for text properties and lowercased for dates.
            string value = condition.value.ToLower();
            switch (condition.property)
            {
                case "Is Licensed":
                    // A value of "yes" maps to "true" and anything else to "false", compared with
                    // the user's Licensed text lowercased; a null Licensed counts as empty.
                    return (user.Licensed ?? string.Empty).ToLower() == (value == "yes" ? "true" : "false");
                case "Assigned License Name":
                    // With a '-', the value is read as part number and plan name joined:
                    // "skua-planb" matches a row with Licenses "SKUA" and Service Name "PlanB"
                    // whose status is "Success" in any case. Without a '-', only the part number
                    // is compared, whatever the plan's status.
                    return value.Contains('-') ? (user.AccountSKUId + "-" + user.ServiceName).ToLower() == value && (user.ServiceStatus ?? string.Empty).ToLower() == "success" : (user.AccountSKUId ?? string.Empty).ToLower() == value;
                case "Created Date":
                case "Last Password Change":
                case "Last Logon":
                    DateTime when = condition.property == "Created Date" ? user.CreatedDate : condition.property == "Last Logon" ? user.LastLogonTime : user.LastPasswordChange;
                    // GetDateRange's text is split on "to": one part makes start and end the same
                    // day, and two parts make a range. DateTime.Parse accepts the spaces the split
                    // leaves, but it uses the current culture, which must match the format
                    // GetDateRange produces.
                    string[] range = GetDateRange(condition.value).Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime start = DateTime.Parse(range[0], CultureInfo.CurrentCulture);
                    // end is the last day at 23:59:59, so all times in that day count: for a
                    // single day D, "is" accepts D 00:00:00 through D 23:59:59.
                    DateTime end = DateTime.Parse(range[range.Length - 1], CultureInfo.CurrentCulture).AddDays(1).AddSeconds(-1);
                    string dateCondition = condition.condition.ToLower();
                    // Any condition other than the two named ones is treated as "is". A user with
                    // no date (MinValue) passes every "on or before" test and fails the others.
                    return dateCondition == "on or after" ? when >= start : dateCondition == "on or before" ? when <= end : when >= start && when <= end;
                default:
                    // A property not in this map leaves actual null, which compares as an empty
                    // string, so "equals" then fails for any non-empty value and every other
                    // condition passes.
                    Dictionary<string, string> properties = new Dictionary<string, string> { { "Display Name", user.DisplayName }, { "First Name", user.FirstName }, { "Last Name", user.LastName }, { "E-mail Address", user.EmailAddress }, { "Department", user.Department }, { "Title", user.Title }, { "Usage Location", user.UsageLocation }, { "Country", user.Country }, { "State", user.State } };
                    string actual;
                    properties.TryGetValue(condition.property, out actual);
                    // For Usage Location, the expected text is GetCountryCode's result for the
                    // condition value, lowercased; every other property uses the lowercased value
                    // itself.
                    string expected = condition.property == "Usage Location" ? GetCountryCode(condition.value).ToLower() : value;
                    // Only the exact text "equals" means equality; any other condition, whatever
                    // its wording, means inequality. Example: Department equals "Sales" matches
                    // "sales" and "SALES".
                    return condition.condition == "equals" ? (actual ?? string.Empty).ToLower() == expected : (actual ?? string.Empty).ToLower() != expected;
            }
        }
    }
}
