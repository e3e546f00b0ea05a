/*
 * Builds a flat table of users and their licensed service plans, writes it to a cache database,
 * then reloads the cache from that database. GenerateUserAttributeData first defines the table's
 * columns. Only when cachedUserAttributes is empty does it fetch the subscribed SKUs and every
 * page of users over HTTP with a bearer token, joining each user's assigned plans to the SKU plan
 * list. The filled table is bulk-copied or inserted row by row, depending on whether
 * cacheConnection is a SQL Server, OLE DB or SQLite connection, and the cache table is then read
 * back into cachedUserAttributes. It shares state with the rest of the window through fields such
 * as userAttributeTable, cacheTableName, Reports, sessionIndex and lastRefreshedOn, and it touches
 * controls only through the Dispatcher.
 */
namespace SPOnlineReporter.RecipientPickers {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    public partial class UserPickerMain : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Fills userAttributeTable and the cache from a remote fetch, or only refreshes the
        /// timestamp label when a cache already exists. Any failure that escapes an inner handler
        /// lands in the outer catch, which logs the message and returns, so callers never see an
        /// exception. The HTTP calls block on .Result, so running this on the UI thread would stall
        /// the window. Controls are changed only through Dispatcher.Invoke, which lets the method
        /// run on another thread.
        /// </summary>
        private void GenerateUserAttributeData() {
            try {
                // The 26 columns are created on every call, so userAttributeTable must start
                // without them. A second call on the same table throws a duplicate-name error on
                // this first Add and goes straight to the outer catch. The column order also
                // matters, because the SQL Server bulk copy below matches columns by position.
                userAttributeTable.Columns.Add("Display name");
                userAttributeTable.Columns.Add("E-mail address");
                userAttributeTable.Columns.Add("Distinguished Name");
                userAttributeTable.Columns.Add("Alias");
                userAttributeTable.Columns.Add("Identity");
                userAttributeTable.Columns.Add("ObjectType");
                userAttributeTable.Columns.Add("Recipient Type");
                userAttributeTable.Columns.Add("First name");
                userAttributeTable.Columns.Add("Last name");
                userAttributeTable.Columns.Add("Department");
                userAttributeTable.Columns.Add("Title");
                userAttributeTable.Columns.Add("Is Licensed");
                userAttributeTable.Columns.Add("Licenses");
                userAttributeTable.Columns.Add("Service Name");
                userAttributeTable.Columns.Add("Service Type");
                userAttributeTable.Columns.Add("Service Status");
                userAttributeTable.Columns.Add("City");
                userAttributeTable.Columns.Add("State");
                userAttributeTable.Columns.Add("Country");
                userAttributeTable.Columns.Add("Usage location");
                userAttributeTable.Columns.Add("Created Date");
                userAttributeTable.Columns.Add("Last Password Change");
                userAttributeTable.Columns.Add("Last Logon");
                userAttributeTable.Columns.Add("Context Login");
                userAttributeTable.Columns.Add("Session Index");
                userAttributeTable.Columns.Add("Current Date");
                // currentDate is one timestamp shared by every row of this run and later copied
                // into lastRefreshedOn; if GetValue throws, the empty catch leaves it null.
                Object currentDate = null;
                try {
                    DateTime now = System.DateTime.Now;
                    // The time is formatted with the invariant culture as month/day/year and a
                    // 24-hour time, then GetValue converts that text using the "System.DateTime"
                    // type name.
                    currentDate = GetValue(now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch {
                }
                // The remote fetch runs only when the cache holds no rows. Otherwise
                // userAttributeTable stays empty and the method falls through to the else branch
                // near the end, which only updates the refreshed label.
                if (cachedUserAttributes.Rows.Count == 0) {
                    // Shows an indeterminate progress bar and status text while the requests run;
                    // Invoke waits for the UI thread to apply them before continuing.
                    this.Dispatcher.Invoke((System.Action)(() => {
                        loadProgressBar.Visibility = System.Windows.Visibility.Visible;
                        loadProgressBar.IsIndeterminate = true;
                        loadStatusLabel.Visibility = System.Windows.Visibility.Visible;
                        loadStatusLabel.Content = "Loading user attributes...";
                    }));
                    // Fetched data is cached under this table name, whatever value cacheTableName
                    // held before.
                    cacheTableName = "Cache_UserAttributeMailbox";
                    // The token from GetAuthResult goes into a default header, so the SKU request
                    // and every user page request reuse it on the same client.
                    string accessToken = MailSuite.Support.Common.GetAuthResult();
                    HttpClient graphClient = new HttpClient();
                    graphClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    string skuUrl = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    // GetAsync(...).Result blocks this thread until the whole response body has
                    // been buffered (ResponseContentRead).
                    HttpResponseMessage skuResponse = graphClient.GetAsync(skuUrl, HttpCompletionOption.ResponseContentRead).Result;
                    string skuContent = System.Web.HttpUtility.HtmlDecode(skuResponse.Content.ReadAsStringAsync().Result);
                    try {
                        // A failed status is only logged with its reason and body. The body is
                        // still parsed below, and if it lacks a "value" array the foreach throws
                        // into the method's outer catch, so nothing is fetched or cached.
                        if (!skuResponse.IsSuccessStatusCode)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", skuResponse.ReasonPhrase);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", skuContent);
                        }
                    }
                    catch {
                    }
                    // The body is parsed as returned, so escapes inside JSON strings are kept.
                    dynamic skuJson = Newtonsoft.Json.Linq.JObject.Parse(skuContent);
                    // licenses flattens the SKUs into one entry per service plan, each carrying
                    // both SKU-level and plan-level fields. With two SKUs listing 3 and 4 plans,
                    // the list gets 7 entries, and the same servicePlanId can appear under several
                    // SKUs.
                    List<MailSuite.Support.GraphProperties.LicensePropertyBag> licenses = new List<MailSuite.Support.GraphProperties.LicensePropertyBag>();
                    foreach (var sku in skuJson["value"])
                    {
                        try
                        {
                            // A SKU without a servicePlans property throws here and is logged by
                            // the outer SKU catch; a bad plan loses only its own entry through the
                            // inner catch.
                            foreach (var servicePlan in sku["servicePlans"])
                            {
                                try
                                {
                                    MailSuite.Support.GraphProperties.LicensePropertyBag license = new MailSuite.Support.GraphProperties.LicensePropertyBag();
                                    license.appliesTo = sku.appliesTo;
                                    license.capabilityStatus = sku.capabilityStatus;
                                    license.consumedUnits = sku.consumedUnits;
                                    license.id = sku.id;
                                    // prepaidUnits is read as a nested object; if it is missing,
                                    // this dereference throws, and the plan is logged and skipped.
                                    license.PrepaidUnitsEnabled = sku.prepaidUnits.enabled;
                                    license.PrepaidUnitsSuspended = sku.prepaidUnits.suspended;
                                    license.PrepaidUnitsWarning = sku.prepaidUnits.warning;
                                    license.provisioningStatus = servicePlan.provisioningStatus;
                                    license.serviceappliesTo = servicePlan.appliesTo;
                                    license.servicePlanId = servicePlan.servicePlanId;
                                    license.servicePlanName = servicePlan.servicePlanName;
                                    license.skuId = sku.skuId;
                                    license.skuPartNumber = sku.skuPartNumber;
                                    licenses.Add(license);
                                }
                                catch (Exception ex) {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers - foreach", ex.Message);
                                }
                            }
                        }
                        catch (Exception skuError) {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", skuError.Message);
                        }
                    }
                    // Users come from the beta path. Each page's JSON is deserialized into
                    // RootObject, whose value list and nextPage drive the loop.
                    string usersUrl = (MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users");
                    var usersPage = new MailSuite.Support.GraphProperties.RootObject();
                    List<MailSuite.Support.GraphProperties.PropertyBag> users = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                    // Pages are fetched until one returns no nextPage, and each later request uses
                    // the nextPage URL from the previous page in place of the base URL. A failed
                    // page is logged but still deserialized. If the page or its value list comes
                    // back null, the code throws into the outer catch, and every page gathered so
                    // far is lost.
                    do
                    {
                        if (!string.IsNullOrEmpty(usersPage.nextPage))
                        {
                            usersUrl = usersPage.nextPage;
                        }
                        HttpResponseMessage usersResponse = graphClient.GetAsync(usersUrl, HttpCompletionOption.ResponseContentRead).Result;
                        string usersContent = System.Web.HttpUtility.HtmlDecode(usersResponse.Content.ReadAsStringAsync().Result);
                        try {
                            if (!usersResponse.IsSuccessStatusCode)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", usersResponse.ReasonPhrase);
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", usersContent);
                            }
                        }
                        catch {
                        }
                        // usersPage is replaced by each new page, so the while condition tests the
                        // nextPage of the page just read.
                        usersPage = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(usersContent);
                        foreach (MailSuite.Support.GraphProperties.PropertyBag user in usersPage.value)
                        {
                            try
                            {
                                users.Add(user);
                            }
                            catch (Exception userError) {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", userError.Message);
                            }
                        }
                    }
                    while (!string.IsNullOrEmpty(usersPage.nextPage));
                         

                    // Each user becomes zero or more rows: one per pair of assigned plan and
                    // matching SKU plan, or a single "No" row when assignedPlans is empty. A user
                    // whose assignedPlans is null throws and is skipped by the catch at the end of
                    // this loop.
                    foreach (MailSuite.Support.GraphProperties.PropertyBag item in users) {                   
                        try {

                            if (item.assignedPlans.Count > 0) {
                                // skuIds holds the skuId of each license assigned to the user;
                                // each license object is re-serialized with ToString and parsed so
                                // its skuId can be read dynamically. If one entry fails to parse,
                                // the ids collected before it are kept and the rest are lost.
                                List<string> skuIds = new List<string>();
                                try {
                                    foreach (var assignedLicense in item.assignedLicenses) {
                                        dynamic licenseJson = Newtonsoft.Json.Linq.JObject.Parse(assignedLicense.ToString());
                                        skuIds.Add(licenseJson.skuId.Value);
                                    }
                                }
                                catch (Exception ex) {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                }
                                // Joins plans to SKUs: each assigned plan is matched by
                                // servicePlanId against licenses, and a match counts only if its
                                // skuId is one of the user's skuIds. Example: the user holds SKU A
                                // and has plan P, and licenses lists P under A and under B, so
                                // only the A entry yields a row. A plan with no match adds
                                // nothing, and a plan listed twice in assignedPlans adds its rows
                                // twice.
                                foreach (var assignedPlan in item.assignedPlans) {
                                    try
                                    {
                                        dynamic planJson = Newtonsoft.Json.Linq.JObject.Parse(assignedPlan.ToString());
                                        string planId = planJson.servicePlanId;
                                        foreach (MailSuite.Support.GraphProperties.LicensePropertyBag matchedLicense in licenses.Cast<MailSuite.Support.GraphProperties.LicensePropertyBag>().Where(x => x.servicePlanId == planId).ToList())
                                        {
                                            try {
                                                if (skuIds.Contains(matchedLicense.skuId))
                                                {
                                                    var licensedRow = userAttributeTable.NewRow();
                                                    // "Alias" and "ObjectType" reuse the display name
                                                    // and the user principal name, and "Distinguished
                                                    // Name" is left empty.
                                                    licensedRow["Display name"] = item.displayName;
                                                    licensedRow["E-mail address"] = item.userPrincipalName;
                                                    licensedRow["Distinguished Name"] = "";
                                                    licensedRow["Alias"] = item.displayName;
                                                    licensedRow["Identity"] = item.id;
                                                    licensedRow["ObjectType"] = item.userPrincipalName;
                                                    licensedRow["Recipient Type"] = item.userType;
                                                    // "First Name", "Last Name" and "Usage Location"
                                                    // differ in case from the defined columns. DataTable
                                                    // resolves a column name case-insensitively when no
                                                    // exact match exists, so these fill "First name",
                                                    // "Last name" and "Usage location".
                                                    licensedRow["First Name"] = item.givenName;
                                                    licensedRow["Last Name"] = item.surname;
                                                    licensedRow["Department"] = item.department;
                                                    licensedRow["Title"] = item.jobTitle;
                                                    // Is Licensed depends on the user's
                                                    // assignedLicenses, not on the plan just matched.
                                                    if (item.assignedLicenses.Count > 0)
                                                    {
                                                        licensedRow["Is Licensed"] = "Yes";
                                                    }
                                                    else
                                                    {
                                                        licensedRow["Is Licensed"] = "No";
                                                    }
                                                    // "Licenses" gets the SKU part number, "Service
                                                    // Name" the plan name and "Service Type" the SKU id
                                                    // of the matched entry.
                                                    licensedRow["Licenses"] = matchedLicense.skuPartNumber;
                                                    licensedRow["Service Name"] = matchedLicense.servicePlanName;
                                                    licensedRow["Service Type"] = matchedLicense.skuId;
                                                    licensedRow["Service Status"] = matchedLicense.provisioningStatus;
                                                    licensedRow["City"] = item.city;
                                                    licensedRow["State"] = item.state;
                                                    licensedRow["Country"] = item.country;
                                                    licensedRow["Usage Location"] = item.usageLocation;
                                                    licensedRow["Created Date"] = item.createdDateTime;
                                                    // Both columns are stamped with the current time
                                                    // when the row is built, not with values from the
                                                    // user record.
                                                    licensedRow["Last Password Change"] = System.DateTime.Now;
                                                    licensedRow["Last Logon"] = System.DateTime.Now;
                                                    // Every row of this run gets one more than the
                                                    // sessionIndex field; the field itself is not
                                                    // changed here.
                                                    licensedRow["Session Index"] = sessionIndex + 1;
                                                    licensedRow["Current Date"] = currentDate;
                                                    licensedRow["Context Login"] = "";
                                                    userAttributeTable.Rows.Add(licensedRow);
                                                }
                                            }
                                            catch (Exception ex) {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 1", ex.Message);
                                            }
                                        }
                                    }
                                    catch (Exception ex) {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 2", ex.Message);
                                    }
                                }
                            }
                        
                            else
                            {
                                // Unlicensed users get one row. Columns not set here, such as
                                // Alias, Identity, Title, City, State and Country, stay DBNull and
                                // become NULL in the cache.
                                var unlicensedRow = userAttributeTable.NewRow();
                                unlicensedRow["Display name"] = item.displayName;
                                unlicensedRow["First Name"] = item.givenName;
                                unlicensedRow["Last name"] = item.surname;
                                unlicensedRow["E-mail address"] = item.userPrincipalName;
                                unlicensedRow["Department"] = item.department;
                                unlicensedRow["Is Licensed"] = "No";
                                unlicensedRow["Usage Location"] = item.usageLocation;
                                unlicensedRow["Licenses"] = "";
                                unlicensedRow["Service Type"] = "";
                                unlicensedRow["Service Name"] = "";
                                unlicensedRow["Service Status"] = "";
                                unlicensedRow["Session Index"] = sessionIndex + 1;
                                unlicensedRow["Current Date"] = currentDate;
                                userAttributeTable.Rows.Add(unlicensedRow);
                            }
                        }                       
                        catch (Exception ex) {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                        }
                    }
                }
                // Reached on both the fetch path and the cache-hit path. Only a non-empty table is
                // written, so a cache hit and a fetch that produced no rows both go to the else
                // branch.
                if (userAttributeTable.Rows.Count > 0)
                {
                    // The backend is chosen by matching the lowercase text of
                    // cacheConnection.ToString(). Anything that matches neither SQL Server nor OLE
                    // DB is cast to SQLiteConnection, and a connection of another type would throw
                    // into the outer catch.
                    if (cacheConnection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection sqlConnection = (SqlConnection)cacheConnection;
                        // Open sits in an empty catch, so a connection that is already open, which
                        // makes Open throw, is used as is; a connection that cannot open fails
                        // later at the write.
                        try {
                            sqlConnection.Open();
                        }
                        catch {
                        }
                        // Without column mappings, SqlBulkCopy matches source and destination
                        // columns by position, so the cache table must list its columns in the
                        // order created above. BatchSize sends rows in groups of 100, and a
                        // timeout of 0 means the copy has no time limit.
                        using (var bulkCopy = new SqlBulkCopy(sqlConnection)) {
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            // When Reports is 5 the name is forced to the mailbox table; otherwise
                            // cacheTableName is used as set during the fetch.
                            if (Reports != 5)
                            {
                                bulkCopy.DestinationTableName = (cacheTableName);
                            }
                            else
                            {
                                cacheTableName = "Cache_UserAttributeMailbox";
                                bulkCopy.DestinationTableName = (cacheTableName);
                            }
                            bulkCopy.WriteToServer(userAttributeTable);
                        }
                        // The cache is read back through ToGenericTab with a schema-qualified,
                        // bracketed name, and the result replaces cachedUserAttributes, so later
                        // calls skip the fetch while it has rows.
                        cachedUserAttributes = ToGenericTab(string.Format("[dbo].[{0}]", cacheTableName), sqlConnection, "");
                    }

                    else if (cacheConnection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection oleDbConnection = (OleDbConnection)(cacheConnection);
                        try {
                            oleDbConnection.Open();
                        }
                        catch {
                        }
                        // Rows are inserted one command at a time with no transaction around them,
                        // so a failing row is logged and skipped while the other rows still go in.
                        foreach (DataRow row in userAttributeTable.Rows) {
                            try {
                                StringBuilder insertBuilder = new StringBuilder();
                                OleDbCommand insertCommand = new OleDbCommand();
                                insertCommand.Connection = oleDbConnection;
                                if (Reports == 5)
                                {
                                    cacheTableName = "Cache_UserAttributeMailbox";
                                }
                                // Builds text like INSERT INTO [Cache_UserAttributeMailbox]
                                // ([Display name], [E-mail address], ...) VALUES (?, ?, ...); the
                                // brackets are needed because several column names contain spaces.
                                insertBuilder.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                insertBuilder.Append("(");
                                foreach (DataColumn column in userAttributeTable.Columns)
                                {
                                    try {
                                        insertBuilder.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex) {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                // Remove(Length - 2, 1) drops only the trailing comma and keeps
                                // the space: "[A], [B], " becomes "[A], [B] " before ")" is
                                // appended.
                                insertBuilder.Remove(insertBuilder.Length - 2, 1);
                                insertBuilder.Append(")");
                                insertBuilder.Append(" VALUES (");
                                foreach (DataColumn column in userAttributeTable.Columns)
                                {
                                    // Every value is sent as its ToString text, so dates and
                                    // numbers arrive as strings. An empty string, including the ""
                                    // that DBNull yields, is sent as DBNull.
                                    string cellValue = row[column.ColumnName].ToString();
                                    if (cellValue == ("")) {
                                        cellValue = null;
                                    }
                                    insertBuilder.Append("?, ");
                                    // OLE DB binds "?" placeholders by position and ignores
                                    // parameter names, so parameters must be added in the same
                                    // column order as the placeholders; the @p names only keep
                                    // them distinct.
                                    insertCommand.Parameters.AddWithValue("@p" + insertCommand.Parameters.Count, (object)cellValue ?? DBNull.Value);
                                }
                                insertBuilder.Remove(insertBuilder.Length - 2, 1);
                                var insertQuery = insertBuilder.Append(")").ToString();
                                // Collapses doubled brackets; for example, a cacheTableName given
                                // as "[Cache]" would otherwise produce "[[Cache]]".
                                if (insertQuery.ToLower().Contains("[["))
                                {
                                    insertQuery = insertQuery.Replace("[[", "[");
                                }
                                if (insertQuery.ToLower().Contains("]]"))
                                {
                                    insertQuery = insertQuery.Replace("]]", "]");
                                }
                                insertCommand.CommandText = insertQuery;
                                insertCommand.ExecuteNonQuery();
                            }
                            catch (Exception insertError) {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", insertError.Message);
                            }
                        }

                        // Reloads the cache using the plain table name, without the dbo schema
                        // used for SQL Server.
                        cachedUserAttributes = ToGenericTab(cacheTableName, oleDbConnection, "");

                    }

                     else  {
                        SQLiteConnection sqliteConnection = (SQLiteConnection)(cacheConnection);
                        try {
                            sqliteConnection.Open();
                        }
                        catch {
                        }
                        // All rows share one transaction and one reused command. Parameters.Clear
                        // resets the count, so each row numbers its parameters from @p0 through
                        // @p25.
                        SQLiteTransaction transaction = sqliteConnection.BeginTransaction();
                        SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand();
                        // A failing row is logged and skipped; rows inserted before and after it
                        // are still committed at the end.
                        foreach (DataRow row in userAttributeTable.Rows) {
                            try {
                                StringBuilder insertBuilder = new StringBuilder();
                                sqliteCommand.Parameters.Clear();
                                if (Reports == 5)
                                {
                                    cacheTableName = "Cache_UserAttributeMailbox";
                                }
                                insertBuilder.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                insertBuilder.Append("(");
                                foreach (DataColumn column in userAttributeTable.Columns)
                                {
                                    try {
                                        insertBuilder.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception columnError) {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", columnError.Message);
                                    }
                                }
                                insertBuilder.Remove(insertBuilder.Length - 2, 1);
                                insertBuilder.Append(")");
                                insertBuilder.Append(" VALUES (");
                                foreach (DataColumn column in userAttributeTable.Columns)
                                {
                                    string cellValue = row[column.ColumnName].ToString();
                                    if (cellValue == ("")) {
                                        cellValue = null;
                                    }
                                    string parameterName = "@p" + sqliteCommand.Parameters.Count;
                                    // SQLite binds parameters by name, so each placeholder uses
                                    // the same @p name as the parameter added for it.
                                    insertBuilder.Append(string.Format("{0}, ", parameterName));
                                    sqliteCommand.Parameters.AddWithValue(parameterName, (object)cellValue ?? DBNull.Value);
                                }
                                insertBuilder.Remove(insertBuilder.Length - 2, 1);
                                var insertQuery = insertBuilder.Append(")").ToString();
                                if (insertQuery.ToLower().Contains("[["))
                                {
                                    insertQuery = insertQuery.Replace("[[", "[");
                                }
                                if (insertQuery.ToLower().Contains("]]"))
                                {
                                    insertQuery = insertQuery.Replace("]]", "]");
                                }
                                sqliteCommand.CommandText = insertQuery;
                                sqliteCommand.ExecuteNonQuery();
                            }
                            catch (Exception insertError) {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", insertError.Message);
                            }
                        }

                        // Commit runs once after the loop, so the inserts become visible together;
                        // if Commit throws, the outer catch skips reloading the cache.
                        transaction.Commit();
                        sqliteCommand.Dispose();

                        // cachedUserAttributes now holds the rows read back from the SQLite table,
                        // as with the other backends.
                        cachedUserAttributes = ToGenericTab(cacheTableName, sqliteConnection, "");

                    }
                     // The refresh time shown is the currentDate captured at the start of this
                     // run, not the time the write finished.
                     lastRefreshedOn = currentDate;
                    this.Dispatcher.Invoke((System.Action)(() => {
                        lastRefreshedLabel.Content = lastRefreshedOn.ToString();
                    }));
                }
                else
                {
                     // With nothing to write, only the timestamp and label change, so on a cache
                     // hit cachedUserAttributes keeps its earlier rows.
                     lastRefreshedOn = currentDate;    
                    this.Dispatcher.Invoke((System.Action)(() => {
                        lastRefreshedLabel.Content = lastRefreshedOn.ToString();
                    }));
                }              
            }
            catch (Exception ex) {
                // Only the message is logged, without the stack trace, and the method then returns
                // normally; rows already written to the cache stay in place.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
            }
        }
    }

}
