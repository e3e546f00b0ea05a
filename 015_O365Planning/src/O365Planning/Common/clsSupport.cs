/*
 * Shared helpers read settings tables from XML files in the application's settings folder, delete
 * rows from them, convert size and date strings, find the log folder and drive a status form. Each
 * reader builds an empty table with SetReportHeader and loads the file into a DataSet. It uses the
 * file's table of the expected name if there is one and returns a copied, optionally filtered set
 * of rows, or null when nothing is found or an error occurs. The delete methods load the same way,
 * then write the whole DataSet back. StatusUpdater passes progress, cancel and completion calls on
 * to its current form.
 */
using System;
using System.Data;
using Pelvera.Office.Application.Logging;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using MailSuite.Support;

namespace O365Planning.Common
{
	public static class Common
	{
		/// <summary>
		/// Callback shape for progress reporting: a description of the whole job, a description of
		/// the current step, and the count of items processed so far.
		/// </summary>
		public delegate void OnProcessStatusUpdate(string strOverallDescription, string strCurrentDescription, int iProcessedItems);

		public delegate void OnEnableCancelButton(bool blnEnable);

		public delegate void OnProcessCompleted();

		public delegate void TotalCount(int iTotalCount);

		/// <summary>
		/// Chooses how the status form is laid out. InitializeStatusUpdater handles only
		/// ShowProgressBarWithPercentage, ShowNormalWithPercantage and ShowMarqueeOnly, and leaves
		/// the progress bar unchanged for the other three.
		/// </summary>
		public enum StatusUpdaterTypeEnum
		{
			ShowProgressBarWithPercentage,
			ShowNormalWithPercantage,
			ShowMarqueeOnly,
			DynamicProgressBarAndActivity,
			Office365PlanningStatus,
			ProcessCompletionStatus
		}

		/// <summary>
		/// Source tag passed to the error log by most methods here; the size converters log under
		/// "Common" instead.
		/// </summary>
		private static string ERRSRC = "O365Planning.Common_Common";

		public const string DEFAULT_CALLBACK_PROCEDURE_NAME = "PrepareReport";

		/// <summary>
		/// Fixed lookup set of eight integers; 66050, 66082, 328194 and 328226 appear both here and
		/// in AccountDisabled.
		/// </summary>
		public static int[] PasswordExpires = new int[8]
		{
			66048,
			66050,
			66080,
			66082,
			328192,
			328194,
			328224,
			328226
		};

		public static int[] AccountDisabled = new int[8]
		{
			514,
			546,
			66050,
			66082,
			262658,
			262690,
			328194,
			328226
		};

		public static string strSystemURI = "/powershell?serializationLevel=Full";

		public static string sHttp = "http://";

		public static string ShellURI = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

		public static string CurrentPath(ref string FileName)
		{
			return Product.CurrentPath(ref FileName);
		}

		/// <summary>
		/// Resolves the settings folder name through CurrentPath and appends FileName after a
		/// backslash, e.g. "a.xml" gives "&lt;resolved folder&gt;\a.xml"; it does not check that
		/// the file exists.
		/// </summary>
		public static string ApplicationPath(string FileName)
		{
			string settingsPath = string.Empty;
			string settingsFolderName = "Examplesoft Office 365 Management Suite Settings";
			settingsPath = CurrentPath(ref settingsFolderName);
			return settingsPath + "\\" + FileName;
		}

		/// <summary>
		/// Fills the four ref values for reports whose grid groups rows. All four are reset to null
		/// first, so an empty or unlisted report name leaves every value null. No case sets
		/// ChildExpanderName, and only Lst_Client_Summary sets ChildColumnName.
		/// </summary>
		public static void CheckReportContainsExpander(string ReportName, ref string ParentColumnName, ref string ChildColumnName, ref string ParentExpanderName, ref string ChildExpanderName)
		{
			ParentColumnName = null;
			ChildColumnName = null;
			ParentExpanderName = null;
			ChildExpanderName = null;
			// Null passes this test but matches no case below, so it also ends with all values
			// null.
			if (!(ReportName != string.Empty))
			{
				return;
			}
			switch (ReportName)
			{
			case "Mailbox_Attachment_Size_Reports":
				ParentColumnName = "Name";
				ParentExpanderName = "Email Address";
				break;
			case "Desktop_Inventory":
				ParentColumnName = "Name";
				ParentExpanderName = "Server Name";
				break;
			case "DNS_Settings_Report":
				ParentColumnName = "Name";
				ParentExpanderName = "Zone Name";
				break;
			case "Lst_Client_Summary":
				ParentColumnName = "ParentExpanderName";
				ChildColumnName = "ChildExpanderName";
				ParentExpanderName = "Account Type";
				break;
			case "Permission_Summary":
				ParentColumnName = "Name";
				ParentExpanderName = "Access Rights";
				break;
			}
		}

		/// <summary>
		/// Returns rows from the tenant table of ServerSettings.XML, filtered by exact Tenant Name
		/// when one is given. The header is always built for "Tenant Settings", so TableName only
		/// names the placeholder table. The result is null when the file is missing, the table has
		/// no rows, no row matches, or reading fails.
		/// </summary>
		public static DataTable GetTenantSettingsFromXML(string TableName, string TenantName = "")
		{
			DataSet dataSet = new DataSet();
			DataTable dataTable = new DataTable(TableName);
			string settingsFile = "";
			DataTable selectedRows = null;
			try
			{
				if (string.IsNullOrEmpty(settingsFile))
				{
					settingsFile = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
				}
				// Gives the placeholder its columns, so the DataSet has a table with the expected
				// schema even when the file lacks one.
				SetReportHeader("Tenant Settings", ref dataTable);
				if (System.IO.File.Exists(settingsFile))
				{
					dataSet.ReadXml(settingsFile);
					if (dataSet.Tables.Contains("tblExchServerSettings"))
					{
						dataTable = dataSet.Tables["tblExchServerSettings"];
					}
					else
					{
						dataSet.Tables.Add(dataTable);
					}
					if (dataTable != null && dataTable.Rows.Count > 0)
					{
						if (!string.IsNullOrEmpty(TenantName))
						{
							// Quotes doubles any single quote so the value stays one string
							// literal in the filter, e.g. O'Neil becomes 'O''Neil'. When no row
							// matches, CopyToDataTable throws InvalidOperationException, and the
							// catch turns that into null.
							selectedRows = dataTable.Select("[Tenant Name]=" + Quotes(TenantName)).CopyToDataTable();
						}
						else
						{
							// Copying detaches the result from the DataSet that is disposed in
							// finally.
							selectedRows = dataTable.Select().CopyToDataTable();
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetMainDetailsforTaskFromXML", ex.Message);
				selectedRows = null;
			}
			finally
			{
				if (dataTable != null)
				{
					dataTable.Dispose();
					dataSet.Dispose();
				}
			}
			return selectedRows;
		}

		/// <summary>
		/// Same flow as GetTenantSettingsFromXML, but it reads
		/// Product.DirectoryServerSettingsTableName from MigrationPlanningServerSettings.XML and
		/// matches ReportName against the Exchange Server FQDN column.
		/// </summary>
		public static DataTable GetServerSettingsFromXML(string TableName, string ReportName = "")
		{
			DataSet dataSet = new DataSet();
			DataTable dataTable = new DataTable(TableName);
			string settingsFile = string.Empty;
			DataTable selectedRows = null;
			try
			{
				if (String.IsNullOrEmpty(settingsFile))
				{
					settingsFile = MailSuite.Support.Common.ApplicationPath("MigrationPlanningServerSettings.XML");
				}
				// TableName must be a name SetReportHeader knows. Any other name sets dataTable to
				// null, and if the file lacks the table, the Add call then throws and the method
				// returns null.
				SetReportHeader(TableName, ref dataTable);
				if (System.IO.File.Exists(settingsFile))
				{
					dataSet.ReadXml(settingsFile);
					if (dataSet.Tables.Contains(Product.DirectoryServerSettingsTableName))
					{
						dataTable = dataSet.Tables[Product.DirectoryServerSettingsTableName];
					}
					else
					{
						dataSet.Tables.Add(dataTable);
					}
					if (dataTable != null && dataTable.Rows.Count > 0)
					{
						if (!string.IsNullOrEmpty(ReportName))
						{
							selectedRows = dataTable.Select("[Exchange Server FQDN]=" + Quotes(ReportName)).CopyToDataTable();
						}
						else
						{
							selectedRows = dataTable.Select().CopyToDataTable();
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetMainDetailsforTaskFromXML", ex.Message);
				selectedRows = null;
			}
			finally
			{
				if (dataTable != null)
				{
					dataTable.Dispose();
					dataSet.Dispose();
				}
			}
			return selectedRows;
		}

		/// <summary>
		/// Same as GetServerSettingsFromXML, but it reads Product.DatabaseSettingsTableName from
		/// the same file and also filters on Exchange Server FQDN.
		/// </summary>
		public static DataTable GetDataBaseSettingsFromXML(string TableName, string ReportName = "")
		{
			DataSet dataSet = new DataSet();
			DataTable dataTable = new DataTable(TableName);
			string settingsFile = string.Empty;
			DataTable selectedRows = null;
			try
			{
				if (string.IsNullOrEmpty(settingsFile))
				{
					settingsFile = MailSuite.Support.Common.ApplicationPath("MigrationPlanningServerSettings.XML");
				}
				SetReportHeader(TableName, ref dataTable);
				if (System.IO.File.Exists(settingsFile))
				{
					dataSet.ReadXml(settingsFile);
					if (dataSet.Tables.Contains(Product.DatabaseSettingsTableName))
					{
						dataTable = dataSet.Tables[Product.DatabaseSettingsTableName];
					}
					else
					{
						dataSet.Tables.Add(dataTable);
					}
					if (dataTable != null && dataTable.Rows.Count > 0)
					{
						if (!string.IsNullOrEmpty(ReportName))
						{
							selectedRows = dataTable.Select("[Exchange Server FQDN]=" + Quotes(ReportName)).CopyToDataTable();
						}
						else
						{
							selectedRows = dataTable.Select().CopyToDataTable();
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetMainDetailsforTaskFromXML", ex.Message);
				selectedRows = null;
			}
			finally
			{
				if (dataTable != null)
				{
					dataTable.Dispose();
					dataSet.Dispose();
				}
			}
			return selectedRows;
		}

		/// <summary>
		/// Returns every row of the SMTP table from MigrationPlanningServerSettings.XML with no
		/// filter. It returns null when the file is missing, the table is empty or reading fails.
		/// </summary>
		public static DataTable GetSMTPSettingsFromXML()
		{
			DataSet dataSet = new DataSet();
			DataTable dataTable = new DataTable("SMTP Server Settings");
			string settingsFile = "";
			DataTable selectedRows = null;
			try
			{
				if (string.IsNullOrEmpty(settingsFile))
				{
					settingsFile = MailSuite.Support.Common.ApplicationPath("MigrationPlanningServerSettings.XML");
				}
				SetReportHeader("SMTP Server Settings", ref dataTable);
				if (System.IO.File.Exists(settingsFile))
				{
					dataSet.ReadXml(settingsFile);
					if (dataSet.Tables.Contains(Product.SMTPServerSettingsTableName))
					{
						dataTable = dataSet.Tables[Product.SMTPServerSettingsTableName];
					}
					else
					{
						dataSet.Tables.Add(dataTable);
					}
					if (dataTable != null && dataTable.Rows.Count > 0)
					{
						selectedRows = dataTable.Select().CopyToDataTable();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetMainDetailsforTaskFromXML", ex.Message);
				selectedRows = null;
			}
			finally
			{
				if (dataTable != null)
				{
					dataTable.Dispose();
					dataSet.Dispose();
				}
			}
			return selectedRows;
		}

		/// <summary>
		/// Clears the table's columns and adds string columns for the named kind of settings. An
		/// unknown name replaces the caller's reference with null through ref. A null table is
		/// logged and left as it is.
		/// </summary>
		public static void SetReportHeader(string SettingsName, ref DataTable SettingsDataTable)
		{
			try
			{
				if (SettingsDataTable == null)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "SetReportHeader", "DataTable is Nothing");
					return;
				}
				SettingsDataTable.Columns.Clear();
				switch (SettingsName)
				{
				case "Exchange Server Settings":
					SettingsDataTable.Columns.Add("Exchange Server", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("Exchange Server FQDN", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("Exchange Username", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("Exchange Version", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("Directory Server", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("Directory Username", Type.GetType("System.String"));
					break;
				case "Tenant Settings":
					SettingsDataTable.Columns.Add("Tenant Name", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("UserName", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("Description", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("User Name", Type.GetType("System.String"));
					break;
				case "SQL Server Settings":
					SettingsDataTable.Columns.Add("DBType", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("SqlServerName", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("AuthenticationMode", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("UserName", Type.GetType("System.String"));
					break;
				case "SMTP Server Settings":
					SettingsDataTable.Columns.Add("SMTP Server Name", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("From Address", Type.GetType("System.String"));
					break;
				case "SharePoint Server Settings":
					SettingsDataTable.Columns.Add("Site URL", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("Authentication", Type.GetType("System.String"));
					SettingsDataTable.Columns.Add("Username", Type.GetType("System.String"));
					break;
				default:
					SettingsDataTable = null;
					break;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "SetReportHeader", ex.Message);
			}
		}

		/// <summary>
		/// Accepts either a plain number or text whose first word inside parentheses is the byte
		/// count, and returns kilobytes rounded to two places. For "1.5 MB (1572864 bytes)" the
		/// splits yield "1572864", giving 1572864 / 1024 = 1536. Unparsable or null input is logged
		/// and gives 0.
		/// </summary>
		public static double ConvertFolderSizeToKB(string SourceValues, string MethodName = "")
		{
			double byteCount = 0;
			double result = 0;
			try
			{
				if (SourceValues.Contains('(') && SourceValues.Contains(')'))
				{
					// Takes the text after the first '(' up to the next ')', then its first
					// space-separated word; the parse follows the current culture.
					byteCount = double.Parse(SourceValues.Split('(')[1].Split(')')[0].Split(' ')[0].ToString());
				}
				else
				{
					byteCount = double.Parse(SourceValues);
				}
				result = byteCount / 1024.0;
				result = Math.Round(result, 2);
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("Common", MethodName, ex.Message);
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Calls ConvertFolderSizeToKB and divides by 1024 again, so "1.5 MB (1572864 bytes)" gives
		/// 1536 KB and then 1.5. A zero or failed KB result stays 0. MethodName is not passed on,
		/// so errors in the KB step are logged with an empty method name.
		/// </summary>
		public static double ConvertFolderSizeToMB(string SourceValues, string MethodName = "")
		{
			double size = 0;
			try
			{
				size = ConvertFolderSizeToKB(SourceValues);
				if (size > 0)
				{
					size /= 1024.0;
					size = Math.Round(size, 2);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("Common", MethodName, ex.Message);
				size = 0;
			}
			return size;
		}

		/// <summary>
		/// Reads the folder location from settings.xml in a fixed config folder under common
		/// application data, creating that config folder if needed. Without settings.xml it uses a
		/// folder under common documents. The chosen folder is created when missing, and any
		/// failure is logged, returning whatever logFolder held at that point.
		/// </summary>
		public static string getLogFOlder()
		{
			string logFolder = string.Empty;
			try
			{
				string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Examplesoft", "Examplesoft Office 365 Management Suite", "6x", "Config");
				if (!System.IO.Directory.Exists(configFolder))
				{
					System.IO.Directory.CreateDirectory(configFolder);
				}
				string settingsFile = string.Format("{0}\\settings.xml", configFolder);
				if (!System.IO.File.Exists(settingsFile))
				{
					logFolder = string.Format("{0}\\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Office 365 Suite");
				}
				else
				{
					// When there are several AppdataFolder elements, the last one with a Location
					// child wins. An element without Location throws inside the inner try, is
					// logged and skipped.
					foreach (XElement item in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
					{
						try
						{
							logFolder = item.Element("Location").Value;
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "EvalSiteRead", ex.Message);
						}
					}
				}
				// If settings.xml has no Location, logFolder stays empty and Directory.CreateDirectory
				// throws. The outer catch logs this and an empty string is returned.
				if (!System.IO.Directory.Exists(logFolder))
				{
					System.IO.Directory.CreateDirectory(logFolder);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "getlogfolder()", ex.Message);
			}
			return logFolder;
		}

		/// <summary>
		/// Parses with the current culture, then calls ToLocalTime, which treats a result of
		/// unspecified kind as UTC and shifts it by the local offset. Empty, null or unparsable
		/// input returns DateTime.MinValue.
		/// </summary>
		public static DateTime ConvertGivenvaluetoDateTimeFormat(string SeletedDate)
		{
			DateTime result = default(DateTime);
			try
			{
				if (!string.IsNullOrEmpty(SeletedDate))
				{
					result = Convert.ToDateTime(SeletedDate, System.Globalization.CultureInfo.CurrentCulture);
					result = result.ToLocalTime();
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "ConvertGivenvaluetoDateTimeFormat", ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Same parsing as ConvertGivenvaluetoDateTimeFormat, without the shift to local time.
		/// </summary>
		public static DateTime ConvertvaluetoDateTimeFormat(string SeletedDate)
		{
			DateTime result = default(DateTime);
			try
			{
				if (!string.IsNullOrEmpty(SeletedDate))
				{
					result = Convert.ToDateTime(SeletedDate, System.Globalization.CultureInfo.CurrentCulture);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "ConvertvaluetoDateTimeFormat", ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Removes the row whose Exchange Server FQDN equals ServerName, ignoring case, and writes
		/// the whole DataSet back to MigrationPlanningServerSettings.XML. The file is rewritten
		/// even when no row matches, and is created from the empty header table when it did not
		/// exist. Returns true only when WriteXml completed.
		/// </summary>
		public static bool DeleteExchangeServerSettingsintoXML(string ServerName)
		{
			bool deleted = false;
			string settingsFile = string.Empty;
			try
			{
				bool written = false;
				DataSet dataSet = new DataSet();
				DataTable dataTable = new DataTable(Product.DirectoryServerSettingsTableName);
				try
				{
					if (string.IsNullOrEmpty(settingsFile))
					{
						settingsFile = MailSuite.Support.Common.ApplicationPath("MigrationPlanningServerSettings.XML");
					}
					SetReportHeader("Exchange Server Settings", ref dataTable);
					if (System.IO.File.Exists(settingsFile))
					{
						dataSet.ReadXml(settingsFile);
						if (dataSet.Tables.Contains(Product.DirectoryServerSettingsTableName))
						{
							dataTable = dataSet.Tables[Product.DirectoryServerSettingsTableName];
						}
						else
						{
							dataSet.Tables.Add(dataTable);
						}
					}
					if (dataTable != null && dataTable.Rows.Count > 0)
					{
						int matchIndex = -1;
						// The loop does not stop at a match, so when several rows match, only the
						// last one is removed.
						for (int i = 0; dataTable.Rows.Count > i; i++)
						{
							if (dataTable.Rows[i]["Exchange Server FQDN"].ToString().ToLower() == ServerName.ToLower())
							{
								matchIndex = i;
							}
						}
						if (matchIndex != -1)
						{
							dataTable.Rows.RemoveAt(matchIndex);
						}
					}
					dataSet.AcceptChanges();
					dataSet.WriteXml(settingsFile);
					written = true;
					dataTable.Dispose();
					dataSet.Dispose();
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "WriteServerSettingsintoXML", ex.Message);
				}
				finally
				{
					// Runs whether or not the write succeeded, so the result mirrors written.
					deleted = written;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "WriteServerSettingsintoXML", ex.Message);
			}
			return deleted;
		}

		/// <summary>
		/// Same flow as DeleteExchangeServerSettingsintoXML, but it works on
		/// Product.TenantSettingsTableName in ServerSettings.XML and compares the TenantName
		/// column, ignoring case.
		/// </summary>
		public static bool DeleteTenantSettingsintoXML(string TenantName)
		{
			bool deleted = false;
			string settingsFile = string.Empty;
			try
			{
				bool written = false;
				DataSet dataSet = new DataSet();
				DataTable dataTable = new DataTable(Product.TenantSettingsTableName);
				try
				{
					if (string.IsNullOrEmpty(settingsFile))
					{
						settingsFile = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
					}
					SetReportHeader("Tenant Settings", ref dataTable);
					if (System.IO.File.Exists(settingsFile))
					{
						dataSet.ReadXml(settingsFile);
						if (dataSet.Tables.Contains(Product.TenantSettingsTableName))
						{
							dataTable = dataSet.Tables[Product.TenantSettingsTableName];
						}
						else
						{
							dataSet.Tables.Add(dataTable);
						}
					}
					if (dataTable != null && dataTable.Rows.Count > 0)
					{
						int matchIndex = -1;
						for (int i = 0; dataTable.Rows.Count > i; i++)
						{
							if (dataTable.Rows[i]["TenantName"].ToString().ToLower() == TenantName.ToLower())
							{
								matchIndex = i;
							}
						}
						if (matchIndex != -1)
						{
							dataTable.Rows.RemoveAt(matchIndex);
						}
					}
					dataSet.AcceptChanges();
					dataSet.WriteXml(settingsFile);
					written = true;
					dataTable.Dispose();
					dataSet.Dispose();
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "WriteServerSettingsintoXML", ex.Message);
				}
				finally
				{
					deleted = written;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "WriteServerSettingsintoXML", ex.Message);
			}
			return deleted;
		}

		/// <summary>
		/// Wraps a value as a single-quoted DataTable filter literal, with embedded quotes doubled;
		/// null or empty input returns an empty string, not ''.
		/// </summary>
		public static string Quotes(string varData)
		{
			if (!string.IsNullOrEmpty(varData))
			{
				return "'" + varData.Replace("'", "''") + "'";
			}
			return "";
		}

		/// <summary>
		/// Reports whether a default proxy address is configured. Any exception, for example a null
		/// Address when no proxy is set, gives false.
		/// </summary>
		public static bool getproxy()
		{
			bool result = false;
			try
			{
				if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
				{
					result = true;
				}
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
	}

	/// <summary>
	/// Owns one status form at a time and passes calls on to it. StatusUpdaterInfo must be assigned
	/// before ShowDialog, which reads its ISSynchronousMode.
	/// </summary>
	public class StatusUpdater
	{
		private StatusUpdaterInfo _StatusUpdaterInfo;

		private frmstatusUpdater _objfrmStatusUpdater = new frmstatusUpdater();

		/// <summary>
		/// The setter moves the cancel subscription from the old form to the new one, so only the
		/// current form raises OnCancelClicked. The field initializer bypasses this setter, so the
		/// first form is not subscribed until a form is assigned.
		/// </summary>
		public frmstatusUpdater objfrmStatusUpdater
		{
			get
			{
				return _objfrmStatusUpdater;
			}
			set
			{
				if (_objfrmStatusUpdater != null)
				{
					_objfrmStatusUpdater.OnCancelClicked -= StatusUpdater_CancelClicked;
				}
				_objfrmStatusUpdater = value;
				if (_objfrmStatusUpdater != null)
				{
					_objfrmStatusUpdater.OnCancelClicked += StatusUpdater_CancelClicked;
				}
			}
		}

		public StatusUpdaterInfo StatusUpdaterInfo
		{
			get
			{
				return _StatusUpdaterInfo;
			}
			set
			{
				_StatusUpdaterInfo = value;
			}
		}

		public event OnCancelClickedEventHandler OnCancelClicked;

		public event OnWorkCompletedEventHandler OnWorkCompleted;

		public delegate void OnCancelClickedEventHandler();

		public delegate void OnWorkCompletedEventHandler();

		/// <summary>
		/// Creates and assigns a fresh form on each call. It shows the form modelessly and returns
		/// at once when ISSynchronousMode is true; otherwise it shows it modally and blocks until
		/// the form closes.
		/// </summary>
		public void ShowDialog()
		{
			objfrmStatusUpdater = new frmstatusUpdater();
			objfrmStatusUpdater.StatusUpdaterInfo = _StatusUpdaterInfo;
			if (StatusUpdaterInfo.ISSynchronousMode)
			{
				objfrmStatusUpdater.Show();
			}
			else
			{
				objfrmStatusUpdater.ShowDialog();
			}
		}

		public void CloseDialog()
		{
			objfrmStatusUpdater.CloseForm();
		}

		/// <summary>
		/// Raised through the form's OnCancelClicked; does nothing when no handler is attached.
		/// </summary>
		public void StatusUpdater_CancelClicked()
		{
			if (this.OnCancelClicked != null)
			{
				this.OnCancelClicked();
			}
		}

		public void ReportProgress(string OverAllDescription, string CurrentDescription, int ProcessedItems)
		{
			objfrmStatusUpdater.UpdateStatus(OverAllDescription, CurrentDescription, ProcessedItems);
		}

		private int _TotalItemsCount;

		public int TotalItemsCount
		{
			get
			{
				return _TotalItemsCount;
			}
			// Setting the total also calls ProcessCompleted on the current form with the new
			// count.
			set
			{
				_TotalItemsCount = value;
				if (objfrmStatusUpdater != null)
				{
					objfrmStatusUpdater.ProcessCompleted(_TotalItemsCount);
				}
			}
		}

		public void EnableCancelButton(bool blnEnable)
		{
			objfrmStatusUpdater.SetCancelButtonEnabled(blnEnable);
		}
	}
}
