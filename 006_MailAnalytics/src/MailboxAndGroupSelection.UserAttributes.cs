/*
 * Builds a per-user license and attribute report in UserAttributeMailboxReport and stores it in
 * whichever cache database cacheConnection points to. When GlobalDataSource is empty, it reads the
 * tenant's subscribed SKUs and then every page of users from the Graph endpoints under
 * AzureResourceUrl. Each user becomes one row per matched license entry, or a single unlicensed
 * row. The rows are written to the cache table named by the shared tableName field, then
 * GlobalDataSource is reloaded from that table. The write uses SqlBulkCopy, per-row OLE DB
 * inserts, or per-row SQLite inserts inside one transaction. Most failures are logged and skipped
 * item by item, and the cache timestamp label is updated on the dispatcher at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Mail_Analytics
{
    public partial class MailboxAndGroupSelection : Window
    {
    /// <summary>
    /// Takes no arguments and returns nothing; any exception that escapes the inner handlers is
    /// logged by the outer catch and ends the method at that point.
    /// </summary>
    private void GenerateUserAttributeData()
		{
			try
			{
				// These 26 columns are added unconditionally, so the table must not already
				// contain them: a second call on the same table throws DuplicateNameException,
				// which the outer catch logs before anything is fetched. Their order also sets the
				// positional order the bulk copy and both insert builders rely on.
				UserAttributeMailboxReport.Columns.Add("Display name");
				UserAttributeMailboxReport.Columns.Add("E-mail address");
				UserAttributeMailboxReport.Columns.Add("Distinguished Name");
				UserAttributeMailboxReport.Columns.Add("Alias");
				UserAttributeMailboxReport.Columns.Add("Identity");
				UserAttributeMailboxReport.Columns.Add("ObjectType");
				UserAttributeMailboxReport.Columns.Add("Recipient Type");
				UserAttributeMailboxReport.Columns.Add("First name");
				UserAttributeMailboxReport.Columns.Add("Last name");
				UserAttributeMailboxReport.Columns.Add("Department");
				UserAttributeMailboxReport.Columns.Add("Title");
				UserAttributeMailboxReport.Columns.Add("Is Licensed");
                UserAttributeMailboxReport.Columns.Add("Licenses");
                UserAttributeMailboxReport.Columns.Add("Service Name");
                UserAttributeMailboxReport.Columns.Add("Service Type");
                UserAttributeMailboxReport.Columns.Add("Service Status");
                UserAttributeMailboxReport.Columns.Add("City");
				UserAttributeMailboxReport.Columns.Add("State");
				UserAttributeMailboxReport.Columns.Add("Country");
				UserAttributeMailboxReport.Columns.Add("Usage location");
				UserAttributeMailboxReport.Columns.Add("Created Date");
				UserAttributeMailboxReport.Columns.Add("Last Password Change");
				UserAttributeMailboxReport.Columns.Add("Last Logon");
				UserAttributeMailboxReport.Columns.Add("Context Login");
				UserAttributeMailboxReport.Columns.Add("Session Index");
				UserAttributeMailboxReport.Columns.Add("Current Date");
				object obj = null;
				try
				{
					// The capture time is formatted with the invariant culture, so
					// convertvaluetodbtype receives the same month/day/year layout on every
					// locale. If the conversion throws, obj stays null, and that null is what
					// later goes into Current Date and the cache label.
					DateTime now = DateTime.Now;
					obj = convertvaluetodbtype(now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
				}
				catch
				{
                }
                // Fetching happens only while GlobalDataSource has no rows; otherwise control goes
                // straight to the write step, which still runs if the report table already holds
                // rows.
                if (GlobalDataSource.Rows.Count == 0)
				{
                    // Control changes go through Dispatcher.Invoke because WPF controls may only
                    // be touched on their dispatcher thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        progressBar.Visibility = Visibility.Visible;
                        progressBar.IsIndeterminate = true;
                        status.Visibility = Visibility.Visible;
                        status.Content = "Loading user attributes...";
                    }));
                    // Sets the shared field that names the destination table for all three write
                    // paths below.
                    tableName = "Cache_UserAttributeMailbox";
                    MailSuite.Support.GraphProperties.RootObject licenseinfousers = new MailSuite.Support.GraphProperties.RootObject();
                    // One client carrying the bearer token is reused for the SKU request and for
                    // every user page.
                    string AccessToken = MailSuite.Support.Common.GetAuthResult();
                    var clLicenseusers = new HttpClient();
                    clLicenseusers.DefaultRequestHeaders.Add("Authorization", "Bearer " + AccessToken);
                    string reqLicenseUserOne = $"{MailSuite.Support.Valuestore.AzureResourceUrl}/v1.0/subscribedskus";
                    // .Result blocks the calling thread until the whole response body has been
                    // read.
                    var respLicenseUserOne = clLicenseusers.GetAsync(reqLicenseUserOne, HttpCompletionOption.ResponseContentRead).Result;

                    // The body is HTML-decoded before JSON parsing, so entities such as &amp;
                    // become plain characters first.
                    string contLicenseuserOne = HttpUtility.HtmlDecode(respLicenseUserOne.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A failing status is only logged, first the reason phrase and then the
                        // body; parsing still goes ahead on whatever body came back.
                        if (!respLicenseUserOne.IsSuccessStatusCode)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", respLicenseUserOne.ReasonPhrase);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", contLicenseuserOne);
                        }
                    }
                    catch
                    {
                    }
                    dynamic licenseJsonLUOne = Newtonsoft.Json.Linq.JObject.Parse(contLicenseuserOne);
                    List<MailSuite.Support.GraphProperties.LicensePropertyBag> parentLicenses = new List<MailSuite.Support.GraphProperties.LicensePropertyBag>();
                    // Flattens the subscribed SKUs into one entry per SKU and service-plan pair,
                    // each copying the SKU-level fields plus that plan's own fields. Example: two
                    // SKUs with 3 and 5 service plans give 8 entries, each keeping the skuId of
                    // its SKU.
                    foreach (var value in licenseJsonLUOne.value)
                    {
                        try
                        {
                            foreach (var licensecap in value.servicePlans)
                            {
                                // A failure on one plan loses only that entry; the outer try drops
                                // the rest of a SKU if its servicePlans cannot be enumerated.
                                try
                                {
                                    MailSuite.Support.GraphProperties.LicensePropertyBag prop = new MailSuite.Support.GraphProperties.LicensePropertyBag();
                                    prop.appliesTo = value.appliesTo;
                                    prop.capabilityStatus = value.capabilityStatus;
                                    prop.consumedUnits = value.consumedUnits;
                                    prop.id = value.id;
                                    prop.PrepaidUnitsEnabled = value.prepaidUnits.enabled;
                                    prop.PrepaidUnitsSuspended = value.prepaidUnits.suspended;
                                    prop.PrepaidUnitsWarning = value.prepaidUnits.warning;
                                    prop.provisioningStatus = licensecap.provisioningStatus;
                                    prop.serviceappliesTo = licensecap.appliesTo;
                                    prop.servicePlanId = licensecap.servicePlanId;
                                    prop.servicePlanName = licensecap.servicePlanName;
                                    prop.skuId = value.skuId;
                                    prop.skuPartNumber = value.skuPartNumber;
                                    parentLicenses.Add(prop);
                                }
                                catch (Exception e)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers - foreach", e.Message);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", e.Message);
                        }

                    }
                    // Paging starts at the users URL; after each page, the deserialized nextPage
                    // replaces the URL, and the loop ends when a page has no nextPage.
                    // licenseinfousers starts as a fresh object, so unless its nextPage is set,
                    // the first pass keeps the users URL. Example: three pages mean three
                    // requests, with users appended in page order.
                    string req = $"{MailSuite.Support.Valuestore.AzureResourceUrl}/beta/users";
                        List<MailSuite.Support.GraphProperties.PropertyBag> lstusers = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                        do
                    {
                            if (!string.IsNullOrEmpty(licenseinfousers.nextPage))
                            {
                                req = licenseinfousers.nextPage;
                            }
                            var resp = clLicenseusers.GetAsync(req, HttpCompletionOption.ResponseContentRead).Result;

                    string contusers = HttpUtility.HtmlDecode(resp.Content.ReadAsStringAsync().Result);
                            try
                            {
                                if (!resp.IsSuccessStatusCode)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", resp.ReasonPhrase);
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", contusers);
                                }
                            }
                            catch
                            {
                            }
                            licenseinfousers = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(contusers);
                     
                            // Every user on each page is appended to lstusers; all pages are
                            // collected before any report row is built.
                            foreach (MailSuite.Support.GraphProperties.PropertyBag field in licenseinfousers.value)
                            {
                                try
                                {
                                    lstusers.Add(field);
                                }
                                catch (Exception e)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", e.Message);
                                }

                            }
                        }while (!string.IsNullOrEmpty(licenseinfousers.nextPage));
                    foreach (MailSuite.Support.GraphProperties.PropertyBag field in lstusers)
                    {
                        try
                        {
                            // Users with at least one assigned plan go through license matching;
                            // all others take the else branch and get exactly one row marked
                            // unlicensed.
                            if (field.assignedPlans.Count > 0)
                            {
                                // Gathers the skuId of each of the user's assignedLicenses entries
                                // for the filter below. If one entry fails to parse, the rest are
                                // skipped and only the ids added before it remain.
                                List<string> parentLicenses1 = new List<string>();
                                try
                                {
                                    foreach (var asparentLicense in field.assignedLicenses)
                                    {
                                        dynamic licenseJsonbjc = Newtonsoft.Json.Linq.JObject.Parse(asparentLicense.ToString());
                                        parentLicenses1.Add(licenseJsonbjc.skuId.Value);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", e.Message);
                                }
                                foreach (var item in field.assignedPlans)
                                {
                                    try
                                    {
                                        // Each assigned plan is reparsed from its string form to
                                        // read servicePlanId, which is compared against the skuId
                                        // of the flattened entries. Every entry with that skuId
                                        // becomes a candidate, so a SKU whose 4 service plans all
                                        // carry that skuId yields 4 candidates.
                                        dynamic meetlJson = Newtonsoft.Json.Linq.JObject.Parse(item.ToString());
                                        string planId = meetlJson.servicePlanId;
                                        foreach (MailSuite.Support.GraphProperties.LicensePropertyBag items in parentLicenses.Cast<MailSuite.Support.GraphProperties.LicensePropertyBag>().Where(items => items.skuId == planId).ToList())
                                        {
                                            try
                                            {
                                                // A candidate becomes a row only if its skuId is
                                                // among the user's assigned license ids gathered
                                                // above.
                                                if (parentLicenses1.Contains(items.skuId))
                                                {
                                                    // Each row joins user attributes with one license
                                                    // entry. Distinguished Name and Context Login are
                                                    // empty strings, Alias repeats the display name,
                                                    // ObjectType repeats the principal name, and both
                                                    // password and logon columns are DBNull.
                                                    DataRow dr = UserAttributeMailboxReport.NewRow();
                                                    dr["Display name"] = field.displayName;
                                                    dr["E-mail address"] = field.userPrincipalName;
                                                    dr["Distinguished Name"] = "";
                                                    dr["Alias"] = field.displayName;
                                                    dr["Identity"] = field.id;
                                                    dr["ObjectType"] = field.userPrincipalName;
                                                    dr["Recipient Type"] = field.userType;
                                                    dr["First Name"] = field.givenName;
                                                    dr["Last Name"] = field.surname;
                                                    dr["Department"] = field.department;
                                                    dr["Title"] = field.jobTitle;
                                                    // Is Licensed depends only on whether
                                                    // assignedLicenses has any entries, not on the entry
                                                    // placed in this row.
                                                    if (field.assignedLicenses.Count > 0)
                                                        dr["Is Licensed"] = "Yes";
                                                    else
                                                        dr["Is Licensed"] = "No";
                                                    dr["Licenses"] = items.skuPartNumber;
                                                    dr["Service Name"] = items.servicePlanName;
                                                    dr["Service Type"] = items.skuId;
                                                    dr["Service Status"] = items.provisioningStatus;
                                                    dr["City"] = field.city;
                                                    dr["State"] = field.state;
                                                    dr["Country"] = field.country;
                                                    dr["Usage Location"] = field.usageLocation;
                                                    dr["Created Date"] = field.createdDateTime;
                                                    dr["Last Password Change"] = DBNull.Value;
                                                    dr["Last Logon"] = DBNull.Value;
                                                    // Writes sessionIndex + 1 without changing the
                                                    // field, so every row produced by one run carries
                                                    // the same value.
                                                    dr["Session Index"] = sessionIndex + 1;
                                                    dr["Current Date"] = obj;
                                                    dr["Context Login"] = "";
                                                    UserAttributeMailboxReport.Rows.Add(dr);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // The numbered tags 1, 2 and 3 in these log calls
                                                // mark which nesting level failed: a single
                                                // candidate, a single assigned plan, or a whole
                                                // user.
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 1", e.Message);
                                            }
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 2", e.Message);
                                    }
                                }

                            }
                            else
                            {
                                // Only a subset of columns is set here; the unassigned ones stay
                                // DBNull, which the writers below pass on as null.
                                DataRow dr = UserAttributeMailboxReport.NewRow();
                                dr["Display name"] = field.displayName;
                                dr["First Name"] = field.givenName;
                                dr["Last name"] = field.surname;
                                dr["E-mail address"] = field.userPrincipalName;
                                dr["Department"] = field.department;
                                dr["Is Licensed"] = "No";
                                dr["Usage Location"] = field.usageLocation;
                                dr["Licenses"] = "";
                                dr["Service Type"] = "";
                                dr["Service Name"] = "";
                                dr["Service Status"] = "";
                                dr["Session Index"] = sessionIndex + 1;
                                dr["Current Date"] = obj;
                                UserAttributeMailboxReport.Rows.Add(dr);
                            }
                        }
                        catch (Exception e)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", e.Message);
                        }
                    }
                }
                // Persisting runs only when the report holds rows; in both branches the label is
                // then set from obj.
                if (UserAttributeMailboxReport.Rows.Count > 0)
				{
					// The provider is picked from the connection object's ToString text. Text
					// containing sqlconnection goes to SQL Server and oledbconnection goes to OLE
					// DB; "sqliteconnection" contains neither, so anything else is cast to
					// SQLiteConnection. Any other connection type throws InvalidCastException into
					// the outer catch.
					if (cacheConnection.ToString().ToLower().Contains("sqlconnection"))
					{
						SqlConnection sqlConnection = (SqlConnection)cacheConnection;
						try
						{
							// Open failures are ignored; for example, an already open connection
							// throws InvalidOperationException, and the write then proceeds on the
							// connection as it is.
							sqlConnection.Open();
						}
						catch
						{
						}
						using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(sqlConnection))
						{
							// Rows are sent in batches of 100, and a timeout of 0 means no time
							// limit. With no column mappings, SqlBulkCopy maps by ordinal, so the
							// destination table's columns must follow the same order as the 26
							// added above.
							sqlBulkCopy.BatchSize = 100;
							sqlBulkCopy.BulkCopyTimeout = 0;
                            // When Reports is 5, the table name is forced to
                            // Cache_UserAttributeMailbox even if the fetch was skipped; otherwise
                            // the current tableName is used as it stands.
                            if (Reports != 5)
                                sqlBulkCopy.DestinationTableName = tableName;
							else
							{
								tableName = "Cache_UserAttributeMailbox";
								sqlBulkCopy.DestinationTableName = tableName;
							}                            
                            sqlBulkCopy.WriteToServer(UserAttributeMailboxReport);

						}
                        // The SQL Server table name is wrapped as [dbo].[name] for the reload that
                        // replaces GlobalDataSource.
                        GlobalDataSource = GetRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConnection, "");

					}
					else if (cacheConnection.ToString().ToLower().Contains("oledbconnection"))
					{
						OleDbConnection oleDbConnection = (OleDbConnection)cacheConnection;
						try
						{
							oleDbConnection.Open();
						}
						catch
						{
						}
						// Issues one INSERT per row with a new command each time and no
						// transaction; a failing row is logged and skipped, and rows already
						// inserted stay.
						foreach (DataRow dataRow in UserAttributeMailboxReport.Rows)
						{
							try
							{
								StringBuilder stringBuilder = new StringBuilder();
								OleDbCommand oleDbCommand = new OleDbCommand();
								if (Reports == 5)
								{
									tableName = "Cache_UserAttributeMailbox";
								}
								// Builds text such as INSERT INTO [Cache_UserAttributeMailbox]
								// ([Display name], ..., [Current Date] ) VALUES (?, ..., ? ).
								stringBuilder.Append(string.Format("INSERT INTO [{0}] ", tableName));
								stringBuilder.Append("(");
								foreach (DataColumn dataColumn in UserAttributeMailboxReport.Columns)
								{
									try
									{
										stringBuilder.Append(string.Format("[{0}], ", dataColumn.ColumnName));
									}
									catch (Exception ex)
									{
										Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
									}
								}
								// Removes only the final comma and leaves its space: "([A], [B], "
								// becomes "([A], [B] " before ")" is appended.
								stringBuilder.Remove(stringBuilder.Length - 2, 1);
								stringBuilder.Append(")");
								stringBuilder.Append(" VALUES (");
								foreach (DataColumn dataColumn2 in UserAttributeMailboxReport.Columns)
								{
									// Every cell is sent as its ToString text. An empty string
									// becomes DBNull.Value in the parameter, and DBNull cells end
									// up the same way, because their ToString is empty.
									string cellValue = dataRow[dataColumn2.ColumnName].ToString();
									if (cellValue == "")
									{
										cellValue = null;
									}
									// OLE DB parameters are positional "?" markers, so the
									// AddWithValue order must match the column list; both loops
									// walk Columns in the same order.
									oleDbCommand.Parameters.AddWithValue("?", (object)cellValue ?? DBNull.Value);
									stringBuilder.Append("?, ");
								}
								stringBuilder.Remove(stringBuilder.Length - 2, 1);
								string insertSql = stringBuilder.Append(")").ToString();
								// Doubled brackets are collapsed so a name already wrapped in
								// brackets is not quoted twice: "[[Cache_X]]" becomes "[Cache_X]".
								if (insertSql.ToLower().Contains("[["))
								{
									insertSql = insertSql.Replace("[[", "[");
								}
								if (insertSql.ToLower().Contains("]]"))
								{
									insertSql = insertSql.Replace("]]", "]");
								}
								oleDbCommand.CommandText = insertSql;
								oleDbCommand.Connection = oleDbConnection;
								oleDbCommand.ExecuteNonQuery();
							}
							catch (Exception ex)
							{
								Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
							}
						}
						// Replaces GlobalDataSource with the table as read back from the OLE DB
						// cache.
						GlobalDataSource = GetRecordsFromMdb(tableName, oleDbConnection, "");
					}
					else
					{
						SQLiteConnection sqliteConnection = (SQLiteConnection)cacheConnection;
						try
						{
							sqliteConnection.Open();
						}
						catch
						{
						}
						// All SQLite inserts run in one transaction, begun before the loop and
						// committed after it. A single command is reused, with its parameters
						// cleared for each row.
						SQLiteTransaction sqliteTransaction = sqliteConnection.BeginTransaction();
						SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand();
						foreach (DataRow dataRow in UserAttributeMailboxReport.Rows)
						{
							try
							{
								StringBuilder stringBuilder = new StringBuilder();
								sqliteCommand.Parameters.Clear();
								if (Reports == 5)
								{
									tableName = "Cache_UserAttributeMailbox";
								}
								stringBuilder.Append(string.Format("INSERT INTO [{0}] ", tableName));
								stringBuilder.Append("(");
								foreach (DataColumn dataColumn in UserAttributeMailboxReport.Columns)
								{
									try
									{
										stringBuilder.Append(string.Format("[{0}], ", dataColumn.ColumnName));
									}
									catch (Exception ex)
									{
										Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
									}
								}
								stringBuilder.Remove(stringBuilder.Length - 2, 1);
								stringBuilder.Append(")");
								stringBuilder.Append(" VALUES (");
								foreach (DataColumn dataColumn3 in UserAttributeMailboxReport.Columns)
								{
									string cellValue = dataRow[dataColumn3.ColumnName].ToString();
									if (cellValue == "")
									{
										cellValue = null;
									}
									// Names are numbered from the current parameter count; because
									// parameters are cleared per row, each row uses @p0 through
									// @p25 in column order.
									string parameterName = "@p" + sqliteCommand.Parameters.Count;
									sqliteCommand.Parameters.AddWithValue(parameterName, (object)cellValue ?? DBNull.Value);
									stringBuilder.Append(string.Format("{0}, ", parameterName));
								}
								stringBuilder.Remove(stringBuilder.Length - 2, 1);
								string insertSql = stringBuilder.Append(")").ToString();
								if (insertSql.ToLower().Contains("[["))
								{
									insertSql = insertSql.Replace("[[", "[");
								}
								if (insertSql.ToLower().Contains("]]"))
								{
									insertSql = insertSql.Replace("]]", "]");
								}
								sqliteCommand.CommandText = insertSql;
								sqliteCommand.ExecuteNonQuery();
							}
							catch (Exception ex)
							{
								Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
							}
						}
						// Rows that failed were logged and skipped, so the commit keeps every row
						// that succeeded.
						sqliteTransaction.Commit();
						sqliteCommand.Dispose();
						GlobalDataSource = GetRecordsFromSQLite(tableName, sqliteConnection, "");

					}
					// currentdate takes the capture time, and the label shows it via the
					// dispatcher.
					currentdate = obj;
					Dispatcher.Invoke(new Action(() =>
					{
						lblExchangeMailboxCache.Content = currentdate.ToString();
					}));
				}
				else
				{
					// With no rows written, the label still shows this run's capture time.
					currentdate = obj;
					Dispatcher.Invoke(new Action(() =>
					{
						lblExchangeMailboxCache.Content = currentdate.ToString();
					}));
				}
			}
			catch (Exception ex)
			{
				// Catches whatever the inner handlers let through, including a failed column add,
				// cast or page parse, and logs it under this method's name.
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
			}
		}
    }
}
