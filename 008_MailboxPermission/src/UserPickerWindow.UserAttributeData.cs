/*
 * Builds a per-user license cache from Microsoft Graph and stores it in the window's database, but
 * only when the uattribute table has no rows yet. It first reads the tenant's subscribed SKUs and
 * flattens them into one bag per service plan. It then pages through all users and turns each one
 * into rows in dtLicense: one row per matching plan, or a single unlicensed row. Those rows are
 * written to SQL Server, OleDb or SQLite depending on the connection, and uattribute is reloaded
 * from the same table. AttributeLastModified and its label are stamped with one timestamp in every
 * outcome, and progress is shown through the dispatcher.
 */
#region References

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;

#endregion

namespace MailboxPermission
{
    /// <summary>
    ///     Interaction logic for UserPickerWindow.xaml
    /// </summary>
    public partial class UserPickerWindow : Window
    {

        /// <summary>
        /// Builds the user/license cache only when uattribute is empty. It writes it to the store
        /// that connection's type selects and then reloads uattribute from that table. Each per-item
        /// failure is logged and skipped, so a partial cache can still be written and stamped as
        /// refreshed.
        /// </summary>
        private void GenerateUserAttributeData()
        {
            try
            {
                // The order of these columns matters. SqlBulkCopy without column mappings matches
                // destination columns by position, and both INSERT builders below list columns and
                // values in this same order.
                dtLicense.Columns.Add("Display name");
                dtLicense.Columns.Add("E-mail address");
                dtLicense.Columns.Add("Distinguished Name");
                dtLicense.Columns.Add("Alias");
                dtLicense.Columns.Add("Identity");
                dtLicense.Columns.Add("ObjectType");
                dtLicense.Columns.Add("Recipient Type");
                dtLicense.Columns.Add("First name");
                dtLicense.Columns.Add("Last name");
                dtLicense.Columns.Add("Department");
                dtLicense.Columns.Add("Title");
                dtLicense.Columns.Add("Is Licensed");
                dtLicense.Columns.Add("Licenses");
                dtLicense.Columns.Add("Service Name");
                dtLicense.Columns.Add("Service Type");
                dtLicense.Columns.Add("Service Status");
                dtLicense.Columns.Add("City");
                dtLicense.Columns.Add("State");
                dtLicense.Columns.Add("Country");
                dtLicense.Columns.Add("Usage location");
                dtLicense.Columns.Add("Created Date");
                dtLicense.Columns.Add("Last Password Change");
                dtLicense.Columns.Add("Last Logon");
                dtLicense.Columns.Add("Context Login");
                dtLicense.Columns.Add("Session Index");
                dtLicense.Columns.Add("Current Date");
                // The current local time is formatted as invariant MM/dd/yyyy HH:mm:ss and passed
                // with a type name to convertvaluetodbtype. If that throws, the failure is ignored
                // and sysdate stays null. The same sysdate becomes every row's Current Date and
                // the AttributeLastModified stamp, so all rows from one run share a single
                // timestamp.
                object sysdate = null;
                try
                {
                    sysdate = convertvaluetodbtype(
                        DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                        "System.DateTime");
                }
                catch
                {
                }

                // The Graph fetch runs only while uattribute is empty. Otherwise dtLicense gets no
                // rows here, and the method goes straight to the status update and the timestamp.
                if (uattribute.Rows.Count == 0)
                {
                    // Dispatcher.Invoke updates the progress bar and label on the window's
                    // dispatcher thread, whichever thread runs this method.
                    Dispatcher.Invoke(() =>
                    {
                        PUA.Visibility = Visibility.Visible;
                        PUA.IsIndeterminate = true;
                        lblPUAStatus.Visibility = Visibility.Visible;
                        lblPUAStatus.Content = "Loading user attributes...";
                    });

                    // The three writers below read this table name, and so does the reload that
                    // follows each of them.
                    userattributetable = "Cache_UserAttributeMailbox";

                    string AuthResult = MailSuite.Support.Common.GetAuthResult();
                    using (var Http = new HttpClient())
                    {
                        // The bearer token is set as a default header, so the SKU request and
                        // every user page request carry it.
                        Http.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthResult);
                        string url1 = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                        var apiCaller1 = Http.GetAsync(url1, HttpCompletionOption.ResponseContentRead).Result;
                        // Only this SKU response is HTML-decoded before parsing; the user pages
                        // below are deserialized as received.
                        var jsonResponse1 = HttpUtility.HtmlDecode(apiCaller1.Content.ReadAsStringAsync().Result);
                        try
                        {
                            // A non-success response is logged with its reason phrase and body,
                            // but parsing below runs whatever the status was.
                            if (!apiCaller1.IsSuccessStatusCode == true)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                    ModuleName,
                                    "GetLicenseInfoUsers",
                                    apiCaller1.ReasonPhrase);
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                                    "GetLicenseInfoUsers", jsonResponse1);
                            }
                        }
                        catch
                        {
                        }

                        // The body is parsed as returned, so JSON escape sequences in string values
                        // are kept.
                        dynamic userobject = Newtonsoft.Json.Linq.JObject.Parse(jsonResponse1);

                        // Each SKU is flattened into one bag per service plan, with the SKU-level
                        // fields copied into every bag. For example, a SKU with three service
                        // plans yields three bags that share the same skuId and skuPartNumber.
                        var licences = new List<MailSuite.Support.GraphProperties.LicensePropertyBag>();

                        foreach (var score in userobject["value"])
                        {
                            // This outer catch logs and skips a whole SKU when reading its
                            // servicePlans fails. The inner catch skips only the one plan whose
                            // fields fail to read, so the other plans of that SKU are still added.
                            try
                            {
                                foreach (var serviceplans in score["servicePlans"])
                                {
                                    try
                                    {
                                        var license = new MailSuite.Support.GraphProperties.LicensePropertyBag();

                                        license.appliesTo = score["appliesTo"];

                                        license.capabilityStatus = score["capabilityStatus"];

                                        license.consumedUnits = score["consumedUnits"];

                                        license.id = score["id"];

                                        // The prepaid counts come from the nested prepaidUnits
                                        // object of the SKU, not from the service plan.
                                        license.PrepaidUnitsEnabled = score["prepaidUnits"]["enabled"];

                                        license.PrepaidUnitsSuspended = score["prepaidUnits"]["suspended"];

                                        license.PrepaidUnitsWarning = score["prepaidUnits"]["warning"];

                                        license.provisioningStatus = serviceplans["provisioningStatus"];

                                        license.serviceappliesTo = serviceplans["appliesTo"];

                                        license.servicePlanId = serviceplans["servicePlanId"];

                                        license.servicePlanName = serviceplans["servicePlanName"];

                                        license.skuId = score["skuId"];

                                        license.skuPartNumber = score["skuPartNumber"];

                                        licences.Add(license); }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                            ModuleName,
                                            "GetLicenseInfoUsers - foreach", ex.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                                    "GetLicenseInfoUsers", ex.Message);
                            }
                        }

                        string url = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";

                        var Root1 = new MailSuite.Support.GraphProperties.RootObject();


                        var Entries = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                        // On the first pass Root1.nextPage is null or empty, so the base
                        // /beta/users URL is requested. Later passes follow nextPage until a page
                        // comes back without one.
                        do
                        {
                            if (!string.IsNullOrEmpty(Root1.nextPage))
                            {
                                url = Root1.nextPage;
                            }

                            // Calling .Result blocks this thread until the response has been fully
                            // read.
                            var apiCaller = Http.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                            var jsonResponse = apiCaller.Content.ReadAsStringAsync().Result;
                            try
                            {
                                if (!apiCaller.IsSuccessStatusCode == true)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                        ModuleName,
                                        "GetLicenseInfoUsers",
                                        apiCaller.ReasonPhrase);
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                        ModuleName,
                                        "GetLicenseInfoUsers", jsonResponse);
                                }
                            }
                            catch
                            {
                            }

                            // Root1 is replaced by each new page, so the loop condition always
                            // tests the nextPage of the page just read.
                            Root1 = Newtonsoft.Json.JsonConvert
                                .DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(
                                    jsonResponse);
                            foreach (var propertyBag in Root1.value)
                            {
                                try
                                {
                                    Entries.Add(propertyBag);
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                        ModuleName,
                                        "GetLicenseInfoUsers", ex.Message);
                                }
                            }
                        } while (!string.IsNullOrEmpty(Root1.nextPage));

                        foreach (var Entry in Entries)
                        {
                            try
                            {
                                // A user with at least one assigned plan can produce many rows,
                                // one per plan and matching license bag. A user with no assigned
                                // plans gets the single row built in the else branch.
                                if (((List<object>)Entry.assignedPlans).Count > 0)
                                {
                                    // licenceids collects the skuId of each of the user's assigned
                                    // licenses. If reading them fails, the list may be empty or
                                    // partial, and then fewer or no licensed rows are produced for
                                    // that user.
                                    var licenceids = new List<string>();
                                    try
                                    {
                                        foreach (var plans in (List<object>)Entry.assignedLicenses)
                                        {
                                            // Each element is turned back into a string and
                                            // reparsed as a JObject to read its fields
                                            // dynamically.
                                            dynamic o2 = Newtonsoft.Json.Linq.JObject.Parse(plans.ToString());
                                            licenceids.Add(o2["skuId"].Value);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                            ModuleName,
                                            "getlicenseinfouser - getparentlicense", ex.Message);
                                    }

                                    foreach (var plans in (List<object>)Entry.assignedPlans)
                                    {
                                        try
                                        {
                                            dynamic o2 = Newtonsoft.Json.Linq.JObject.Parse(plans.ToString());
                                            string planid = o2["servicePlanId"];

                                            // This keeps the license bags whose skuId equals the
                                            // assigned plan's servicePlanId string. The check at
                                            // the next guard then limits them to SKUs that appear
                                            // among the user's assigned licenses.
                                            foreach (var subscription in
                                                (from subscription in licences.Cast<MailSuite.Support.GraphProperties.LicensePropertyBag>()
                                                 where
                                                     subscription.skuId == planid
                                                 select subscription).ToList())

                                            {
                                                try
                                                {
                                                    if (licenceids.Contains(subscription.skuId))
                                                    {
                                                        var dr = dtLicense.NewRow();
                                                        // Some columns are filled from fields other than
                                                        // their header names. Alias repeats displayName,
                                                        // ObjectType holds userPrincipalName, Service Type
                                                        // holds skuId, and Distinguished Name is left blank.
                                                        dr["Display name"] = Entry.displayName;
                                                        dr["E-mail address"] = Entry.userPrincipalName;
                                                        dr["Distinguished Name"] = "";
                                                        dr["Alias"] = Entry.displayName;
                                                        dr["Identity"] = Entry.id;
                                                        dr["ObjectType"] = Entry.userPrincipalName;
                                                        dr["Recipient Type"] = Entry.userType;
                                                        // DataRow lookup by name ignores case when only one
                                                        // column matches. So "First Name", "Last Name" and
                                                        // "Usage Location" resolve to the columns added as
                                                        // "First name", "Last name" and "Usage location".
                                                        dr["First Name"] = Entry.givenName;
                                                        dr["Last Name"] = Entry.surname;
                                                        dr["Department"] = Entry.department;
                                                        dr["Title"] = Entry.jobTitle;
                                                        if (((List<object>)Entry.assignedLicenses).Count > 0)
                                                        {
                                                            dr["Is Licensed"] = "Yes";
                                                        }
                                                        else
                                                        {
                                                            dr["Is Licensed"] = "No";
                                                        }

                                                        dr["Licenses"] = subscription.skuPartNumber;
                                                        dr["Service Name"] = subscription.servicePlanName;
                                                        dr["Service Type"] = subscription.skuId;
                                                        dr["Service Status"] = subscription.provisioningStatus;
                                                        dr["City"] = Entry.city;
                                                        dr["State"] = Entry.state;
                                                        dr["Country"] = Entry.country;
                                                        dr["Usage Location"] = Entry.usageLocation;
                                                        dr["Created Date"] = Entry.createdDateTime;
                                                        dr["Last Password Change"] = DBNull.Value;
                                                        dr["Last Logon"] = DBNull.Value;
                                                        // Every row from this run gets the same Session
                                                        // Index, UsersCount + 1, because UsersCount is not
                                                        // changed here.
                                                        dr["Session Index"] = UsersCount + 1;
                                                        dr["Current Date"] = sysdate;
                                                        dr["Context Login"] = "";
                                                        dtLicense.Rows.Add(dr);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter
                                                        .WriteToLog(ModuleName,
                                                            "getlicenseinfousers - 1", ex.Message);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                                ModuleName,
                                                "getlicenseinfousers - 2", ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    // The unlicensed row sets only these columns. The rest stay
                                    // unset, and the writers store them as null.
                                    var dr = dtLicense.NewRow();
                                    dr["Display name"] = Entry.displayName;
                                    dr["First Name"] = Entry.givenName;
                                    dr["Last name"] = Entry.surname;
                                    dr["E-mail address"] = Entry.userPrincipalName;
                                    dr["Department"] = Entry.department;
                                    dr["Is Licensed"] = "No";
                                    dr["Usage Location"] = Entry.usageLocation;
                                    dr["Licenses"] = "";
                                    dr["Service Type"] = "";
                                    dr["Service Name"] = "";
                                    dr["Service Status"] = "";
                                    dr["Session Index"] = UsersCount + 1;
                                    dr["Current Date"] = sysdate;
                                    dtLicense.Rows.Add(dr);
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                                    "getlicenseinfousers - 3", ex.Message);
                            }
                        }
                    }
                }

                      // This status update runs whether or not the fetch above took place.
                      Dispatcher.Invoke(() =>
                    {
                        PUA.Visibility = Visibility.Visible;
                        PUA.IsIndeterminate = true;
                        lblPUAStatus.Visibility = Visibility.Visible;
                        lblPUAStatus.Content = string.Format("Displaying users...");
                    });

                // Nothing is written when no rows were built. The else branch then only stamps the
                // time.
                if (dtLicense.Rows.Count > 0)
                {

                    // The store is chosen from the type name in connection's string form; anything
                    // that is neither SQL Server nor OleDb is cast to SQLiteConnection.
                    if (connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        // A failing Open is swallowed, so an already-open connection, whose Open
                        // would throw, is used as it is.
                        var sqlConnection = (SqlConnection)connection;
                        try
                        {
                            sqlConnection.Open();
                        }
                        catch
                        {
                        }

                        using (var bulkCopy = new SqlBulkCopy(sqlConnection))
                        {
                            bulkCopy.BatchSize = 100;
                            // A BulkCopyTimeout of 0 removes the time limit, so a large cache is
                            // never cut off by the timeout. Rows are sent 100 at a time.
                            bulkCopy.BulkCopyTimeout = 0;
                            if (Reports != 5)
                                bulkCopy.DestinationTableName = userattributetable;
                            else
                            {
                                userattributetable = "Cache_UserAttributeMailbox";
                                bulkCopy.DestinationTableName = userattributetable;
                            }

                            bulkCopy.WriteToServer(dtLicense);
                        }

                        // uattribute is reloaded from [dbo].[table] after the write, so later
                        // calls see rows and skip the fetch.
                        uattribute = getRecordsFromSql(
                            string.Format("[dbo].[{0}]", userattributetable),
                            sqlConnection, "");
                    }
                    else if (connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        var sqlConnection = (OleDbConnection)connection;
                        try
                        {
                            sqlConnection.Open();
                        }
                        catch
                        {
                        }

                        // One INSERT is executed per row, each with its own command and no
                        // transaction. A failing row is logged and skipped, and the rows already
                        // inserted remain.
                        foreach (DataRow row in dtLicense.Rows)
                        {
                            try
                            {
                                var str = new StringBuilder();
                                var command = new OleDbCommand();
                                // When Reports is 5, the cache table name is set again for every
                                // row before the statement is built.
                                if (Reports == 5)
                                {
                                    userattributetable = "Cache_UserAttributeMailbox";
                                }

                                str.Append(string.Format("INSERT INTO [{0}] ", userattributetable));
                                str.Append("(");
                                foreach (DataColumn column in dtLicense.Columns)
                                {
                                    try
                                    {
                                        str.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                            ModuleName,
                                            "GenerateData()", ex.Message);
                                    }
                                }

                                // This removes the comma of the trailing ", " and keeps the space.
                                // For example, "([Alias], [Title], " becomes "([Alias], [Title] "
                                // before ")" is appended.
                                str.Remove(str.Length - 2, 1);
                                str.Append(")");
                                str.Append(" VALUES (");
                                foreach (DataColumn column in dtLicense.Columns)
                                {
                                    // A DBNull cell also turns into "" through ToString, so both
                                    // empty strings and unset cells are sent as DBNull.Value.
                                    var fieldvalue = row[column.ColumnName].ToString();
                                    if (fieldvalue == "")
                                    {
                                        fieldvalue = null;
                                    }

                                    // OleDb "?" parameters are matched by position. They must be
                                    // added in the same column order as the column list built
                                    // above.
                                    command.Parameters.AddWithValue("?", (object)fieldvalue ?? DBNull.Value);

                                    str.Append("?, ");
                                }

                                str.Remove(str.Length - 2, 1);
                                var Query = str.Append(")").ToString();
                                // Any doubled brackets are collapsed, such as those produced when
                                // the table or a column name already carries its own brackets. For
                                // example, a table name "[X]" becomes "[[X]]" and is reduced back
                                // to "[X]".
                                if (Query.ToLower().Contains("[["))
                                {
                                    Query = Query.Replace("[[", "[");
                                }

                                if (Query.ToLower().Contains("]]"))
                                {
                                    Query = Query.Replace("]]", "]");
                                }

                                command.CommandText = Query;
                                command.Connection = sqlConnection;
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                                    "GenerateData()", ex.Message);
                            }
                        }

                        // The rows just inserted are read back into uattribute from the same
                        // table.
                        uattribute = getRecordsFromMdb(userattributetable, sqlConnection, "");
                    }
                    else
                    {
                        var sqLiteConnection = (SQLiteConnection)connection;
                        try
                        {
                            sqLiteConnection.Open();
                        }
                        catch
                        {
                        }

                        // All SQLite inserts share one transaction and one reused command. Rows
                        // whose insert throws are logged and skipped, and the rest are committed
                        // together after the loop.
                        var myTrans = sqLiteConnection.BeginTransaction();
                        var sqLiteCommand = sqLiteConnection.CreateCommand();
                        foreach (DataRow row in dtLicense.Rows)
                        {
                            try
                            {
                                var str = new StringBuilder();
                                // The parameters are cleared because the command is reused for
                                // every row. Without this, each row would add 26 more parameters
                                // on top of the previous row's.
                                sqLiteCommand.Parameters.Clear();
                                var paramIndex = 0;
                                if (Reports == 5)
                                {
                                    userattributetable = "Cache_UserAttributeMailbox";
                                }

                                str.Append(string.Format("INSERT INTO [{0}] ", userattributetable));
                                str.Append("(");
                                foreach (DataColumn column in dtLicense.Columns)
                                {
                                    try
                                    {
                                        str.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                            ModuleName,
                                            "GenerateData()", ex.Message);
                                    }
                                }

                                str.Remove(str.Length - 2, 1);
                                str.Append(")");
                                str.Append(" VALUES (");
                                foreach (DataColumn column in dtLicense.Columns)
                                {
                                    var fieldvalue = row[column.ColumnName].ToString();
                                    if (fieldvalue == "")
                                    {
                                        fieldvalue = null;
                                    }

                                    // The parameters are named @p0 to @p25, one for each of the 26
                                    // columns in column order, and the same names are placed in
                                    // the VALUES list.
                                    var paramName = "@p" + paramIndex++;
                                    sqLiteCommand.Parameters.AddWithValue(paramName, (object)fieldvalue ?? DBNull.Value);

                                    str.Append(string.Format("{0}, ", paramName));
                                }

                                str.Remove(str.Length - 2, 1);
                                var Query = str.Append(")").ToString();
                                if (Query.ToLower().Contains("[["))
                                {
                                    Query = Query.Replace("[[", "[");
                                }

                                if (Query.ToLower().Contains("]]"))
                                {
                                    Query = Query.Replace("]]", "]");
                                }

                                sqLiteCommand.CommandText = Query;
                                sqLiteCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                                    "GenerateData()", ex.Message);
                            }
                        }

                        // The commit happens only after every row has been attempted, and the
                        // command is disposed before the table is read back into uattribute.
                        myTrans.Commit();
                        sqLiteCommand.Dispose();
                        uattribute = getRecordsFromSqlite(userattributetable, sqLiteConnection, "");
                    }

                    // The write branch stamps AttributeLastModified with the same sysdate as the
                    // rows, and the label shows it through the dispatcher.
                    AttributeLastModified = sysdate;



                    Dispatcher.Invoke(() =>
                    {
                        lablepersonaldetails.Content = AttributeLastModified.ToString();
                    });
                }
                else
                {
                    // With no rows to write, the label is still stamped with the current sysdate,
                    // so it updates even when the fetch was skipped or produced nothing.
                    AttributeLastModified = sysdate;
                    Dispatcher.Invoke(() =>
                    {
                        lablepersonaldetails.Content = AttributeLastModified.ToString();
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught by an inner handler ends the method here and is logged
                // under the method's name.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                    "GenerateUserAttributeData()",
                    ex.Message);
            }
        }
    }
}
