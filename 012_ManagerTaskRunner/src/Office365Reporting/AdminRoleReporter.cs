/*
 * Pulls the mailbox usage report from the Graph reports endpoint as CSV text, turns each data line
 * into a MailboxUsagePropertyBag and inserts the rows into GetMailStatus_tbl_1, tagging every row
 * of a run with one new session index. FillMailCountChart and FillMailSizeChart drive this. Each
 * reads connection settings from the settings XML, creates the table if it is missing, calls its
 * Enumerate method, then loads the ten highest rows of that new session into the shared
 * reportTable and passes it to DeliverReport. The connection travels as an object whose runtime
 * type follows dbType: 0 OleDb, 1 SqlClient, 2 SQLite. Every failure is logged through
 * ActiveErrorLogWriter and never rethrown, so callers get no signal that a run failed.
 */
namespace Office365Reporting
{
	using System;
	using System.Collections.Generic;
	using System.Data.OleDb;
	using System.Data.SqlClient;
	using System.Data.SQLite;
	using System.Net.Http;
	using System.Text;
	using Microsoft.Exchange.WebServices.Data;
	using MailSuite.Support;
	using static MailSuite.Support.GraphProperties.MailboxProperties;
	using SPOnlineReporter;
	using static Pelvera.Office.Application.Logging.ErrorLog;
	
	internal partial class AdminRoleReporter
	{
		private bool filledFromDatabase;
		
		private ExchangeService exchangeService;
		
		/// <summary>
		/// Fetches the usage report and stores one row per mailbox under a fresh session index. It
		/// does this by reading the current maximum index, downloading and parsing the CSV, then
		/// handing the parsed rows to WriteRecordsToDatabase. It returns nothing; success or
		/// failure shows only in the table and the log.
		/// </summary>
		public void EnumerateMailSize(string UserName, string Password, IxneVio.ManagerXmlDetails xmlData)
		{
			try
			{
				int iSessionIndexcount;
				object iSessionIndex = "";
				string tableName = "GetMailStatus_tbl_1";
				
				// Collect Details from XML file.
				DatabaseSettings objDatabaseSettings = new DatabaseSettings();
				// The settings file sits in a fixed subfolder of the log folder and is always
				// named ServerSettings.XML.
				string xmlfilepath = String.Format("{0}\\{1}\\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
				string dbServerName = string.Empty;
				string userName = string.Empty;
				string password = string.Empty;
				short SQLAuth = 0;
				short dbType = 0;
				
				// The returned connection is used as is, with no Open call, so it must already be
				// open. Its runtime type must match the dbType written back through the ref
				// argument, or the cast in the matching branch throws.
				object conn = objDatabaseSettings.GetSqlServerSettingsFromXML(xmlfilepath, ref SQLAuth, ref dbServerName, ref userName, ref password, ref dbType, Valuestore.TenantName);
				
				// The time is taken once, so every row from this run carries the same Current
				// Date.
				DateTime dt = System.DateTime.Now;
				Common.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), typeof(System.DateTime).ToString(), dbType);
				// Get Session Index from the database
				try
				{
					// Microsoft SQLServer Database
					if (dbType == 0)
					{
						OleDbConnection connection = (OleDbConnection)conn;
						// On an empty table MAX returns DBNull, and its ToString is empty, which
						// the check below turns into index 1. A missing table throws instead; the
						// catch logs it and iSessionIndex keeps its initial "", which also gives
						// 1.
						using (OleDbCommand cmd = new OleDbCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							iSessionIndex = cmd.ExecuteScalar();
						}
					}
					
					// Microsoft SQLAzure Database
					if (dbType == 1)
					{
						SqlConnection connection = (SqlConnection)conn;
						using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							iSessionIndex = cmd.ExecuteScalar();
						}
					}
					
					// SQLite Database
					if (dbType == 2)
					{
						SQLiteConnection connection = (SQLiteConnection)conn;
						using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							iSessionIndex = cmd.ExecuteScalar();
						}
					}
				}
				catch (Exception exp)
				{
					ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", exp.Message);
				}
				
				// Worked case: a stored maximum of 7 reads back as "7", is parsed, and becomes 8
				// for this run. A non-numeric value would make int.Parse throw into the outer
				// catch, and nothing would be collected.
				if (!string.IsNullOrEmpty(iSessionIndex.ToString()))
				{
					iSessionIndexcount = int.Parse(iSessionIndex.ToString());
					iSessionIndexcount++;
				}
				else
				{
					iSessionIndexcount = 1;
				}
				
				try
				{
					string strResponse;
					string[] mArray;
					List<MailboxUsagePropertyBag> iMailBoxSizeList = new List<MailboxUsagePropertyBag>();
					
					// The token from Common.GetAuthResult is sent as a bearer token on every
					// request made by this client.
					string token = Common.GetAuthResult();
					
					HttpClient client = new HttpClient();
					client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
					
					// GET      https://graph.microsoft.com/v1.0/reports/getMailboxUsageDetail(period='D180')
					string requestUrl = Valuestore.AzureResourceUrl + "/v1.0/reports/getMailboxUsageDetail(period='D180')";
					
					// Blocking on .Result makes the whole download synchronous.
					// ResponseContentRead buffers the full body before the call returns.
					HttpResponseMessage response = client.GetAsync(requestUrl, HttpCompletionOption.ResponseContentRead).Result;
					// The body is HTML-decoded before it is split. It is parsed even when the
					// status is not a success, so an error body simply yields lines that fail the
					// 13-field test below, and nothing is stored.
					strResponse = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
					
					try
					{
						// A failed status only adds the reason phrase and body to the log;
						// processing continues with whatever text came back.
						if (!response.IsSuccessStatusCode)
						{
							ActiveErrorLogWriter.WriteToLog(logSource, "enemeratemailsize", response.ReasonPhrase);
							ActiveErrorLogWriter.WriteToLog(logSource, "enemeratemailsize", strResponse);
						}
					}
					catch
					{}
					
					// Blank lines are dropped. The loop starts at 1 because element 0 is the CSV
					// header line.
					mArray = strResponse.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 1; i <= mArray.Length - 1; i++)
					{
						try
						{
							string[] rowdetails;
							// Only lines that split into exactly 13 fields are kept. Any other
							// count, including one raised by a comma inside a field value, drops
							// the line silently without a log entry.
							rowdetails = mArray[i].Split(new char[] { ',' }, StringSplitOptions.None);
							MailboxUsagePropertyBag objContentsizeObj = new MailboxUsagePropertyBag();
							
							if (rowdetails.Length == 13)
							{
								// Field positions used: 1 is the user principal name, 2 the
								// display name, 5 the created date, 6 the last activity date, 7
								// the item count and 8 the storage value. Each value passes
								// through Common.ConvertValueToDbtype with the target type name
								// and dbType.
								objContentsizeObj.CreatedDate = Common.ConvertValueToDbtype(rowdetails[5], typeof(string).ToString(), dbType);
								objContentsizeObj.DisplayName = Common.ConvertValueToDbtype(rowdetails[2], typeof(string).ToString(), dbType);
								objContentsizeObj.ItemCount = Common.ConvertValueToDbtype(rowdetails[7], typeof(int).ToString(), dbType);
								objContentsizeObj.LastActivityDate = Common.ConvertValueToDbtype(rowdetails[6], typeof(string).ToString(), dbType);
								// The raw storage field must parse as a long. An empty or
								// non-numeric value throws, the per-line catch logs it, and only
								// that line is skipped.
								objContentsizeObj.StorageUsed = Common.ConvertValueToDbtype(ConvertBytes(long.Parse(rowdetails[8]), 4), typeof(double).ToString(), dbType);
								
								objContentsizeObj.UserPrincipalName = Common.ConvertValueToDbtype(rowdetails[1], typeof(string).ToString(), dbType);
								// Every row in this run gets the same index, which is how the
								// chart queries later pick out this run's rows.
								objContentsizeObj.SessionIndex = Common.ConvertValueToDbtype(iSessionIndexcount.ToString(), typeof(int).ToString(), dbType);
								objContentsizeObj.CurrentDate = Common.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), typeof(System.DateTime).ToString(), dbType);
								iMailBoxSizeList.Add(objContentsizeObj);
							}
						}
						catch (Exception exp)
						{
							ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", exp.Message);
						}
					}

					// When no line parsed, nothing is written and the table keeps only earlier
					// sessions.
					if (iMailBoxSizeList.Count > 0)
					{
						WriteRecordsToDatabase(conn, iMailBoxSizeList, tableName);
					}
				}
				catch (Exception exp)
				{
					ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", exp.Message);
				}
			}
			catch (Exception exp)
			{
				ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", exp.Message);
			}
		}
		
		/// <summary>
		/// Builds the "Top Users by Mail Count" report. It reads the settings, computes the index
		/// the coming collection will use, ensures the table exists, runs EnumerateMailCount, then
		/// fills reportTable with that session's ten rows with the highest item count.
		/// </summary>
		public void FillMailCountChart(IxneVio.ManagerXmlDetails details, int SessionID)
		{
			try
			{
				string tableName = "GetMailStatus_tbl_1";
				// reportTable is shared by both chart methods, so old rows are cleared before this
				// fill adds new ones.
				reportTable.Rows.Clear();
				
				// Collect Details from XML file.
				DatabaseSettings objDatabaseSettings = new DatabaseSettings();
				string folderpath = Common.getLogFOlder();
				string xmlfilepath = String.Format("{0}\\{1}\\{2}.XML", folderpath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
				
				string dataSource = string.Empty;
				string userName = string.Empty;
				string password = string.Empty;
				short SQlAuth = 0;
				short dbType = 0;
				object conn = objDatabaseSettings.GetSqlServerSettingsFromXML(xmlfilepath, ref SQlAuth, ref dataSource, ref userName, ref password, ref dbType, Valuestore.TenantName);
				
				object strSessionIndex = "";
				
				// Get the latest Session Index
				
				try
				{
					// Microsoft SQLServer Database
					if (dbType == 0)
					{
						OleDbConnection connection = (OleDbConnection)conn;
						using (OleDbCommand cmd = new OleDbCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							// This read must happen before EnumerateMailCount runs. That method
							// reads the same maximum before inserting anything, so both compute
							// the same next index.
							strSessionIndex = cmd.ExecuteScalar();
						}
					}
					
					// Microsoft SQLAzure Database
					if (dbType == 1)
					{
						SqlConnection connection = (SqlConnection)conn;
						using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							strSessionIndex = cmd.ExecuteScalar();
						}
					}
					
					// SQLite Database
					if (dbType == 2)
					{
						SQLiteConnection connection = (SQLiteConnection)conn;
						using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							strSessionIndex = cmd.ExecuteScalar();
						}
					}
				}
				catch (Exception exp)
				{
					ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart", exp.Message);
				}
				// The session that the collection below adds: one past the highest stored index, or 1.
				SessionID = string.IsNullOrEmpty(strSessionIndex.ToString()) ? 1 : int.Parse(strSessionIndex.ToString()) + 1;
				
				// create the database table if it does not exist
				
				if (dbType == 1)
				{
					SqlConnection connection = (SqlConnection)conn;
					
					// DoesTableExistInDatabase takes one connection of each kind plus the type
					// code; only the connection matching the code comes from the settings, and the
					// others are placeholders.
					OleDbConnection oleDbConnection = null;
					
					SQLiteConnection sQLiteConnection = new SQLiteConnection();
					
					if (!DoesTableExistInDatabase(tableName, connection, oleDbConnection, sQLiteConnection, 1))
					{
						// These column names and types have to line up with columnList in
						// WriteRecordsToDatabase, because the inserts name exactly these eight
						// columns.
						using (SqlCommand cmd = new SqlCommand(string.Format("create table [{0}] ([Display Name] nvarchar(max), [User Principal Name] nvarchar(max), [Mailbox Created Date] nvarchar(max), [Last Activity Date] nvarchar(max), [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", tableName), connection))
						{
							cmd.ExecuteNonQuery();
						}
					}
				}
				else if (dbType == 2)
				{
					SqlConnection connection = new SqlConnection();
					
					OleDbConnection oleDbConnection = null;
					
					SQLiteConnection sQLiteConnection = (SQLiteConnection)conn;
					
					if (!DoesTableExistInDatabase(tableName, connection, oleDbConnection, sQLiteConnection, dbType))
					{
						// This SQLite schema uses the same eight columns as the SQL Server one,
						// declared without length limits.
						using (SQLiteCommand cmd = new SQLiteCommand(string.Format("create table [{0}] ([Display Name] nvarchar, [User Principal Name] nvarchar, [Mailbox Created Date] nvarchar, [Last Activity Date] nvarchar, [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", tableName), sQLiteConnection))
						{
							cmd.ExecuteNonQuery();
						}
					}
				}
				
				// Runs only after the table check, so the inserts find the table. Its rows carry
				// the index stored in SessionID above.
				EnumerateMailCount(Valuestore.UserName, Valuestore.Password, details);
				
				// Connect to the database and fetch data.
				
				if (dbType == 1)
				{
					SqlConnection connection = (SqlConnection)conn;
					// Picks the ten rows of the new session with the highest item count. If the
					// collection wrote nothing, the table comes back empty and an empty report is
					// still delivered.
					using (SqlCommand cmd = new SqlCommand("select Top 10 [Display Name], [User Principal Name], [Item Count], [Mailbox Created Date], [Last Activity Date],  [Storage Used(MB)] from " + tableName + " where [Session Index] = " + SessionID + " order by [Item Count] desc", connection))
					{
						using (SqlDataAdapter nwindAdapter = new SqlDataAdapter(cmd))
						{
							nwindAdapter.Fill(reportTable);
						}
					}
				}
				else if (dbType == 2)
				{
					SQLiteConnection connection = (SQLiteConnection)conn;
					// SQLite has no TOP, so the same selection uses ORDER BY with LIMIT 10.
					using (SQLiteCommand cmd = new SQLiteCommand("select [Display Name], [User Principal Name], [Item Count], [Mailbox Created Date], [Last Activity Date], [Storage Used(MB)] from " + tableName + " where [Session Index] = " + SessionID + " order by [Item Count] desc limit 10", connection))
					{
						using (SQLiteDataAdapter nwindAdapter = new SQLiteDataAdapter(cmd))
						{
							nwindAdapter.Fill(reportTable);
						}
					}
				}
				// Sent whether or not any rows were loaded; a failure anywhere above skips
				// delivery and is only logged.
				DeliverReport(details, "Top Users by Mail Count", reportTable);
			}
			catch (Exception exp)
			{
				ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart - End", exp.Message);
			}
		}

		/// <summary>
		/// Builds the "Top Users by Mail Size" report in the same steps as FillMailCountChart. It
		/// collects through EnumerateMailSize and ranks the new session's rows by the Storage
		/// Used(MB) column.
		/// </summary>
		public void FillMailSizeChart(IxneVio.ManagerXmlDetails details, int SessionID)
		{
			try
			{
				string tableName = "GetMailStatus_tbl_1";
				// reportTable is shared with the count chart, so its rows are cleared before
				// refilling.
				reportTable.Rows.Clear();
				
				// Collect Details from XML file.
				DatabaseSettings objDatabaseSettings = new DatabaseSettings();
				string folderpath = Common.getLogFOlder();
				string xmlfilepath = String.Format("{0}\\{1}\\{2}.XML", folderpath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
				
				string dataSource = string.Empty;
				string userName = string.Empty;
				string password = string.Empty;
				short SQlAuth = 0;
				short dbType = 0;
				object conn = objDatabaseSettings.GetSqlServerSettingsFromXML(xmlfilepath, ref SQlAuth, ref dataSource, ref userName, ref password, ref dbType, Valuestore.TenantName);
				object strSessionIndex = "";
				
				// Get the latest Session Index
				
				try
				{
					// Microsoft SQLServer Database
					if (dbType == 0)
					{
						OleDbConnection connection = (OleDbConnection)conn;
						using (OleDbCommand cmd = new OleDbCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							// As in the count chart, this maximum is read before EnumerateMailSize
							// inserts, so SessionID matches the index that method assigns.
							strSessionIndex = cmd.ExecuteScalar();
						}
					}
					
					// Microsoft SQLAzure Database
					if (dbType == 1)
					{
						SqlConnection connection = (SqlConnection)conn;
						using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							strSessionIndex = cmd.ExecuteScalar();
						}
					}
					
					// SQLite Database
					if (dbType == 2)
					{
						SQLiteConnection connection = (SQLiteConnection)conn;
						using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							strSessionIndex = cmd.ExecuteScalar();
						}
					}
				}
				catch (Exception exp)
				{
					ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", exp.Message);
				}
				// The session that the collection below adds: one past the highest stored index, or 1.
				SessionID = string.IsNullOrEmpty(strSessionIndex.ToString()) ? 1 : int.Parse(strSessionIndex.ToString()) + 1;
				
				// create the database table if it does not exist
				
				if (dbType == 1)
				{
					SqlConnection connection = (SqlConnection)conn;
					
					OleDbConnection oleDbConnection = null;
					
					SQLiteConnection sQLiteConnection = new SQLiteConnection();
					
					if (!DoesTableExistInDatabase(tableName, connection, oleDbConnection, sQLiteConnection, 1))
					{
						// The schema must stay identical to the one in FillMailCountChart, since
						// both charts read and write the same table.
						using (SqlCommand cmd = new SqlCommand(string.Format("create table [{0}] ([Display Name] nvarchar(max), [User Principal Name] nvarchar(max), [Mailbox Created Date] nvarchar(max), [Last Activity Date] nvarchar(max), [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", tableName), connection))
						{
							cmd.ExecuteNonQuery();
						}
					}
				}
				else if (dbType == 2)
				{
					SqlConnection connection = new SqlConnection();
					
					OleDbConnection oleDbConnection = null;
					
					SQLiteConnection sQLiteConnection = (SQLiteConnection)conn;
					
					if (!DoesTableExistInDatabase(tableName, connection, oleDbConnection, sQLiteConnection, dbType))
					{
						using (SQLiteCommand cmd = new SQLiteCommand(string.Format("create table [{0}] ([Display Name] nvarchar, [User Principal Name] nvarchar, [Mailbox Created Date] nvarchar, [Last Activity Date] nvarchar, [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", tableName), sQLiteConnection))
						{
							cmd.ExecuteNonQuery();
						}
					}
				}
				
				// Called after the table check so its inserts have a target. Its run is tagged
				// with the index computed above.
				EnumerateMailSize(Valuestore.UserName, Valuestore.Password, details);
				
				// Connect to the database and fetch data.
				
				if (dbType == 1)
				{
					SqlConnection connection = (SqlConnection)conn;
					// Selects the ten rows of the new session with the most storage used. Storage
					// Used(MB) is a float column, so the ordering is numeric.
					using (SqlCommand cmd = new SqlCommand("select Top 10 [Display Name], [User Principal Name], [Storage Used(MB)], [Mailbox Created Date], [Last Activity Date], [Item Count] from " + tableName + " where [Session Index] = " + SessionID + " order by [Storage Used(MB)] desc", connection))
					{
						using (SqlDataAdapter nwindAdapter = new SqlDataAdapter(cmd))
						{
							nwindAdapter.Fill(reportTable);
						}
					}
				}
				else if (dbType == 2)
				{
					SQLiteConnection connection = (SQLiteConnection)conn;
					// The SQLite form uses LIMIT 10 in place of TOP, with the same filter and
					// ordering.
					using (SQLiteCommand cmd = new SQLiteCommand("select [Display Name], [User Principal Name], [Storage Used(MB)], [Mailbox Created Date], [Last Activity Date], [Item Count] from " + tableName + " where [Session Index] = " + SessionID + " order by [Storage Used(MB)] desc limit 10", connection))
					{
						using (SQLiteDataAdapter nwindAdapter = new SQLiteDataAdapter(cmd))
						{
							nwindAdapter.Fill(reportTable);
						}
					}
				}
				// The report goes out even when the query returned no rows.
				DeliverReport(details, "Top Users by Mail Size", reportTable);
			}
			catch (Exception exp)
			{
				ActiveErrorLogWriter.WriteToLog(logSource, "FillMailSizeChart - End", exp.Message);
			}
		}
		
		/// <summary>
		/// Collects the same usage report as EnumerateMailSize and stores the same fields under a
		/// new session index. Only its log labels differ, so each chart call adds its own complete
		/// snapshot to the shared table.
		/// </summary>
		public void EnumerateMailCount(string UserName, string Password, IxneVio.ManagerXmlDetails xmlData)
		{
			try
			{
				int iSessionIndexcount;
				object iSessionIndex = "";
				string tableName = "GetMailStatus_tbl_1";
				
				// Collect Details from XML file.
				DatabaseSettings objDatabaseSettings = new DatabaseSettings();
				string xmlfilepath = String.Format("{0}\\{1}\\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
				string dbServerName = string.Empty;
				string userName = string.Empty;
				string password = string.Empty;
				short SQLAuth = 0;
				short dbType = 0;

				// The connection must come back already open and typed to match dbType; the casts
				// below depend on it.
				object conn = objDatabaseSettings.GetSqlServerSettingsFromXML(xmlfilepath, ref SQLAuth, ref dbServerName, ref userName, ref password, ref dbType, Valuestore.TenantName);

				// Taken once so all rows of this run share one Current Date value.
				DateTime dt = System.DateTime.Now;
				Common.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), typeof(System.DateTime).ToString(), dbType);
				// Get Session Index from the database
				try
				{
					// Microsoft SQLServer Database
					if (dbType == 0)
					{
						OleDbConnection connection = (OleDbConnection)conn;
						// An empty table gives DBNull and a missing table throws into the catch;
						// either way the check below sets the index to 1.
						using (OleDbCommand cmd = new OleDbCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							iSessionIndex = cmd.ExecuteScalar();
						}
					}
					
					// Microsoft SQLAzure Database
					if (dbType == 1)
					{
						SqlConnection connection = (SqlConnection)conn;
						using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							iSessionIndex = cmd.ExecuteScalar();
						}
					}
					
					// SQLite Database
					if (dbType == 2)
					{
						SQLiteConnection connection = (SQLiteConnection)conn;
						using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + tableName, connection))
						{
							iSessionIndex = cmd.ExecuteScalar();
						}
					}
				}
				catch (Exception exp)
				{
					ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", exp.Message);
				}
				
				// Example: a stored maximum of 12 yields 13 for this run; no stored rows yields 1.
				if (!string.IsNullOrEmpty(iSessionIndex.ToString()))
				{
					iSessionIndexcount = int.Parse(iSessionIndex.ToString());
					iSessionIndexcount++;
				}
				else
				{
					iSessionIndexcount = 1;
				}
				
				try
				{
					string strResponse;
					string[] mArray;
					List<MailboxUsagePropertyBag> iMailBoxCountList = new List<MailboxUsagePropertyBag>();
					
					string token = Common.GetAuthResult();
					
					// The bearer token is attached to the client's default headers, so the single
					// GET below carries it.
					HttpClient client = new HttpClient();
					client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
					
					// GET      https://graph.microsoft.com/v1.0/reports/getMailboxUsageDetail(period='D180')
					string requestUrl = Valuestore.AzureResourceUrl + "/v1.0/reports/getMailboxUsageDetail(period='D180')";
					
					// .Result blocks until the whole buffered body has been read.
					HttpResponseMessage response = client.GetAsync(requestUrl, HttpCompletionOption.ResponseContentRead).Result;
					// The HTML-decoded body is parsed whatever the status code, so error text just
					// produces no usable rows.
					strResponse = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
					
					try
					{
						if (!response.IsSuccessStatusCode)
						{
							ActiveErrorLogWriter.WriteToLog(logSource, "enemeratemailcount", response.ReasonPhrase);
							ActiveErrorLogWriter.WriteToLog(logSource, "enemeratemailcount", strResponse);
						}
					}
					catch
					{}
					// Empty lines are removed, and the header at index 0 is skipped by starting
					// the loop at 1.
					mArray = strResponse.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 1; i <= mArray.Length - 1; i++)
					{
						try
						{
							string[] rowdetails;
							// A line is stored only when it splits into exactly 13 fields; other
							// lines are skipped without logging.
							rowdetails = mArray[i].Split(new char[] { ',' }, StringSplitOptions.None);
							MailboxUsagePropertyBag objContentsizeObj = new MailboxUsagePropertyBag();
							
							if (rowdetails.Length == 13)
							{
								// Uses the same field positions as EnumerateMailSize: 1 is the
								// user principal name, 2 the display name, 5 the created date, 6
								// the last activity date, 7 the item count and 8 the raw storage
								// value.
								objContentsizeObj.CreatedDate = Common.ConvertValueToDbtype(rowdetails[5], typeof(string).ToString(), dbType);
								objContentsizeObj.DisplayName = Common.ConvertValueToDbtype(rowdetails[2], typeof(string).ToString(), dbType);
								objContentsizeObj.ItemCount = Common.ConvertValueToDbtype(rowdetails[7], typeof(int).ToString(), dbType);
								objContentsizeObj.LastActivityDate = Common.ConvertValueToDbtype(rowdetails[6], typeof(string).ToString(), dbType);
								// A storage field that is not a valid long throws here. The line's
								// catch logs it and moves on to the next line.
								objContentsizeObj.StorageUsed = Common.ConvertValueToDbtype(ConvertBytes(long.Parse(rowdetails[8]), 4), typeof(double).ToString(), dbType);
								
								objContentsizeObj.UserPrincipalName = Common.ConvertValueToDbtype(rowdetails[1], typeof(string).ToString(), dbType);
								// One index for the whole run, so the chart query can select
								// exactly this batch.
								objContentsizeObj.SessionIndex = Common.ConvertValueToDbtype(iSessionIndexcount.ToString(), typeof(int).ToString(), dbType);
								objContentsizeObj.CurrentDate = Common.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), typeof(System.DateTime).ToString(), dbType);
								iMailBoxCountList.Add(objContentsizeObj);
							}
						}
						catch (Exception exp)
						{
							ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", exp.Message);
						}
					}
					
					// Skips the database call when no line produced a row.
					if (iMailBoxCountList.Count > 0)
					{
						WriteRecordsToDatabase(conn, iMailBoxCountList, tableName);
					}
				}
				catch (Exception exp)
				{
					ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", exp.Message);
				}
			}
			catch (Exception exp)
			{
				ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", exp.Message);
			}
		}
		
		/// <summary>
		/// Inserts each property bag as its own INSERT statement, built as text with every value
		/// quoted as a literal. The branch is chosen from the connection object's type name.
		/// </summary>
		private void WriteRecordsToDatabase(object conn, List<MailboxUsagePropertyBag> objstatisticsexportdata, String temptbl)
		{
			try
			{
				// This order fixes both the column list and the value list, and the names must
				// match the CREATE TABLE statements in the chart methods.
				string[] columnList = new string[] { "Display Name", "User Principal Name", "Mailbox Created Date", "Last Activity Date", "Item Count", "Storage Used(MB)", "Session Index", "Current Date" };
				
				// To determine SQLServer or SQLAzure
				if (conn.ToString().ToLower().Contains("sqlconnection"))
				{
					SqlConnection dbConn = (SqlConnection)conn;
					try
					{
						foreach (MailboxUsagePropertyBag rowdetails in objstatisticsexportdata)
						{
							try
							{
								StringBuilder sqlCmd = new StringBuilder();
								sqlCmd.Append("INSERT INTO [" + temptbl + "] ");
								sqlCmd.Append("(");
								foreach (string columnName in columnList)
								{
									try
									{
										// Each column name is wrapped in brackets because the
										// names contain spaces and parentheses.
										sqlCmd.Append("[" + columnName + "], ");
									}
									catch (Exception exp)
									{
										ActiveErrorLogWriter.WriteToLog(logSource, "WritetoDatabase", exp.Message);
									}
								}
								// Remove(Length - 2, 1) deletes only the comma and keeps the
								// trailing space. For example, "[Current Date], " becomes
								// "[Current Date] " before ")" is appended.
								sqlCmd.Remove(sqlCmd.Length - 2, 1); // remove the trailing comma
								sqlCmd.Append(")");
								sqlCmd.Append(" VALUES (");
								foreach (string columnName in columnList)
								{
									object itemValue = null;
									// Maps each column name to its property. A name with no case
									// would leave itemValue null and insert an empty string.
									switch (columnName)
									{
										case "Display Name":
											itemValue = rowdetails.DisplayName;
											break;
										case "User Principal Name":
											itemValue = rowdetails.UserPrincipalName;
											break;
										case "Mailbox Created Date":
											itemValue = rowdetails.CreatedDate;
											break;
										case "Last Activity Date":
											itemValue = rowdetails.LastActivityDate;
											break;
										case "Item Count":
											itemValue = rowdetails.ItemCount;
											break;
										case "Storage Used(MB)":
											itemValue = rowdetails.StorageUsed;
											break;
										case "Session Index":
											itemValue = rowdetails.SessionIndex;
											break;
										case "Current Date":
											itemValue = rowdetails.CurrentDate;
											break;
									}
									// Every value, numbers and dates included, is written as a
									// quoted literal, so the database must convert the text to the
									// column type. A null value becomes ''.
									sqlCmd.Append(string.Format("'{0}', ", itemValue));
								}
								sqlCmd.Remove(sqlCmd.Length - 2, 1); // remove the trailing comma
								string strSql = sqlCmd.Append(")").ToString();
								// Collapses doubled brackets anywhere in the statement. For
								// example, a table name passed as "[t]" produces "[[t]]", which
								// becomes "[t]". Matching text inside values is changed too.
								if (strSql.ToLower().Contains("[["))
								{
									strSql = strSql.Replace("[[", "[");
								}
								if (strSql.ToLower().Contains("]]"))
								{
									strSql = strSql.Replace("]]", "]");
								}
								// Each row runs as a separate command with no transaction. A
								// failing row is logged and skipped, so a batch can be partly
								// written.
								using (SqlCommand cmd = new SqlCommand(strSql, dbConn))
								{
									cmd.ExecuteNonQuery();
								}
							}
							catch (Exception exp)
							{
								ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", exp.Message);
							}
						}
					}
					catch (Exception exp)
					{
						ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", exp.Message);
					}
				}
				else
				{
					
					// This branch builds the same SQL text as the SQL Server branch and runs it on
					// the SQLite connection.
					SQLiteConnection sqlLiteConn = (SQLiteConnection)conn;
					try
					{
						foreach (MailboxUsagePropertyBag rowdetails in objstatisticsexportdata)
						{
							try
							{
								StringBuilder sqlCmd = new StringBuilder();
								sqlCmd.Append("INSERT INTO [" + temptbl + "] ");
								sqlCmd.Append("(");
								foreach (string columnName in columnList)
								{
									try
									{
										sqlCmd.Append("[" + columnName + "], ");
									}
									catch (Exception exp)
									{
										ActiveErrorLogWriter.WriteToLog(logSource, "WritetoDatabase", exp.Message);
									}
								}
								// As above, only the comma is removed, leaving a space before the
								// closing parenthesis.
								sqlCmd.Remove(sqlCmd.Length - 2, 1); // remove the trailing comma
								sqlCmd.Append(")");
								sqlCmd.Append(" VALUES (");
								foreach (string columnName in columnList)
								{
									object itemValue = null;
									switch (columnName)
									{
										case "Display Name":
											itemValue = rowdetails.DisplayName;
											break;
										case "User Principal Name":
											itemValue = rowdetails.UserPrincipalName;
											break;
										case "Mailbox Created Date":
											itemValue = rowdetails.CreatedDate;
											break;
										case "Last Activity Date":
											itemValue = rowdetails.LastActivityDate;
											break;
										case "Item Count":
											itemValue = rowdetails.ItemCount;
											break;
										case "Storage Used(MB)":
											itemValue = rowdetails.StorageUsed;
											break;
										case "Session Index":
											itemValue = rowdetails.SessionIndex;
											break;
										case "Current Date":
											itemValue = rowdetails.CurrentDate;
											break;
									}
									// Values are quoted as text here too, and SQLite's column type
									// affinity converts numeric text in the int and float columns.
									sqlCmd.Append(string.Format("'{0}', ", itemValue));
								}
								sqlCmd.Remove(sqlCmd.Length - 2, 1); // remove the trailing comma
								string strSql = sqlCmd.Append(")").ToString();
								// Same bracket collapsing as the SQL Server branch; it also
								// applies to any "[[" or "]]" inside values.
								if (strSql.ToLower().Contains("[["))
								{
									strSql = strSql.Replace("[[", "[");
								}
								if (strSql.ToLower().Contains("]]"))
								{
									strSql = strSql.Replace("]]", "]");
								}
								// One command per row. A failure is logged by the catch below and
								// the loop continues with the next bag.
								using (SQLiteCommand cmd = new SQLiteCommand(strSql, sqlLiteConn))
								{
									cmd.ExecuteNonQuery();
								}
							}
							catch (Exception exp)
							{
								ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", exp.Message);
							}
						}
					}
					catch (Exception exp)
					{
						ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", exp.Message);
					}
				}
			}
			catch (Exception exp)
			{
				// Catches what the branches do not, such as a failed cast of the connection
				// object. Any rows already inserted stay in the table.
				ActiveErrorLogWriter.WriteToLog(logSource, "WritetoDatabase", exp.Message);
			}
		}
	}
}
