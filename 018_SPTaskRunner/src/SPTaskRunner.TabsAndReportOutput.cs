/*
 * Loads the report database settings, makes sure the report tables exist, gathers the report data
 * and then exports or emails the resulting table, depending on the task's options. GetInfoForTabs
 * drives the whole run: it stores the SQL settings both on the form and in the shared static
 * Valuestore, opens the connections into the form's connection fields, and only when opening
 * succeeds goes on to fetch, display and deliver the data. ExportReport and EmailReport each trim
 * the table to the selected columns and pass it to their manager classes. ConvertValue turns a raw
 * value into a typed or formatted value for a named .NET type. HasDefaultProxy reports whether a
 * system default proxy address exists.
 */
using OverwriteCondition = IxneVio.OverwriteCondition;
namespace SPTaskRunner
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.OleDb;
	using System.Data.SQLite;
	using System.Data.SqlClient;
	using System.Data.SqlTypes;
	using System.Globalization;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using System.Xml.Linq;

	using App.Strings;

	using MailSuite.Support;

	using Microsoft.SharePoint.Client;

	using Pelvera.Office.Application.Logging;

	using SPOnlineReporter;

	using static MailSuite.Support.Valuestore;


    /// <summary>
    /// Task runner winform class
    /// </summary>
    public partial class SPTaskRunner : System.Windows.Forms.Form
    {
		/// <summary>
		/// Get value based on data type
		/// </summary>
		/// <param name="values">object</param>
		/// <param name="typeName">type string</param>
		/// <returns>object</returns>
		private object ConvertValue(object values, string typeName)
		{
			// ReturnValue is set from values before the switch, so if a parse below throws, the
			// catch logs it and the method returns the marker-stripped input rather than a
			// converted value.
			object ReturnValue;
			try
			{
				if (values != null)
				{
					// Only for the type name from LoadString348 is the marker text removed from
					// the value's string form; a null value skips this step entirely.
					if (typeName == StringTable.LoadString348() && values.ToString().Contains(StringTable.LoadValueMarker()))
					{
						values = values.ToString().Replace(StringTable.LoadValueMarker(), "");
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.LoadString350(), StringTable.LoadString351(), ex.Message);
			}

			// In each case a null value becomes the matching Sql*.Null; the exceptions are
			// TimeSpan, which becomes TimeSpan.Zero, and unknown types, which become
			// SqlString.Null.
			ReturnValue = values;

			try
			{
				switch (typeName)
				{
					// Commas and dots are both stripped before parsing, so "1,234" becomes "1234"
					// and parses as 1234.
					case "System.Int64":
						if (values == null)
						{
							ReturnValue = SqlInt64.Null;
						}
						else
						{
							if (values.ToString().Contains(","))
							{
								values = values.ToString().Replace(",", "");
							}

							if (values.ToString().Contains("."))
							{
								values = values.ToString().Replace(".", "");
							}

							ReturnValue = long.Parse(values.ToString());
						}

						break;
					case "System.Byte[]":
						if (values == null)
						{
							ReturnValue = SqlBytes.Null;
						}
						else
						{
							// If the input is already a byte array it is returned unchanged;
							// otherwise its string form is encoded as ASCII bytes.
							ReturnValue = Encoding.ASCII.GetBytes(values.ToString());
							ReturnValue = values as byte[] ?? (byte[])ReturnValue;
						}

						break;
					case "System.Boolean":
						if (values == null)
						{
							ReturnValue = SqlBoolean.Null;
						}
						else
						{
							// "yes" and "no" are mapped to "true" and "false" case-insensitively,
							// so bool.Parse accepts them; any other text makes bool.Parse throw
							// and the raw value is returned.
							if (values.ToString().ToLower() == "yes")
							{
								values = "true";
							}

							if (values.ToString().ToLower() == "no")
							{
								values = "false";
							}

							if (values.ToString().ToLower() == "true")
							{
								values = "true";
							}

							if (values.ToString().ToLower() == "false")
							{
								values = "false";
							}

							ReturnValue = bool.Parse(values.ToString());
						}

						break;
					case "System.DateTime":
						if (values != null)
						{
							// Both date type names go through the same steps: an invariant-culture
							// parse, then formatting with the date pattern from LoadString368,
							// then wrapping with the format string from LoadString357, so the
							// result is a string rather than a DateTime.
							ReturnValue = Convert.ToDateTime(values, CultureInfo.InvariantCulture).ToString(StringTable.LoadString368());
							ReturnValue = string.Format(StringTable.LoadString357(), ReturnValue);
						}
						else
						{
							ReturnValue = SqlDateTime.Null;
						}

						break;
					case "DATETIME":
						if (values == null)
						{
							ReturnValue = SqlDateTime.Null;
						}
						else
						{
							ReturnValue = Convert.ToDateTime(values, CultureInfo.InvariantCulture).ToString(StringTable.LoadString368());
							ReturnValue = string.Format(StringTable.LoadString357(), ReturnValue);
						}

						break;
					case "System.Decimal":
						if (values == null)
						{
							ReturnValue = SqlDecimal.Null;
						}
						else
						{
							// Only commas are stripped here and the parse uses the invariant
							// culture, so "1,234.50" yields 1234.50.
							if (values.ToString().Contains(","))
							{
								values = values.ToString().Replace(",", "");
							}

							ReturnValue = decimal.Parse(values.ToString(), CultureInfo.InvariantCulture);
						}

						break;
					case "System.Double":
						if (values == null)
						{
							ReturnValue = SqlDouble.Null;
						}
						else
						{
							if (values.ToString().Contains(","))
							{
								values = values.ToString().Replace(",", "");
							}

							ReturnValue = double.Parse(values.ToString(), CultureInfo.InvariantCulture);
						}

						break;
					case "System.Int32":
						if (values == null)
						{
							ReturnValue = SqlInt32.Null;
						}
						else
						{
							// Handled like Int64 but parsed as a 32-bit int; a value outside the
							// int range makes int.Parse throw and the raw value is returned.
							if (values.ToString().Contains(","))
							{
								values = values.ToString().Replace(",", "");
							}

							if (values.ToString().Contains("."))
							{
								values = values.ToString().Replace(".", "");
							}

							ReturnValue = int.Parse(values.ToString());
						}

						break;
					case "System.Single":
						if (values == null)
						{
							ReturnValue = SqlSingle.Null;
						}
						else
						{
							// Unlike the numeric cases above, Single, TimeSpan, Byte, Guid and the
							// default case return a formatted string and not the parsed value.
							ReturnValue = float.Parse(values.ToString());
							ReturnValue = string.Format(StringTable.LoadString357(), ReturnValue);
						}

						break;
					case "System.Int16":
						if (values == null)
						{
							ReturnValue = SqlInt16.Null;
						}
						else
						{
							if (values.ToString().Contains(","))
							{
								values = values.ToString().Replace(",", "");
							}

							if (values.ToString().Contains("."))
							{
								values = values.ToString().Replace(".", "");
							}

							ReturnValue = short.Parse(values.ToString());
						}

						break;
					case "System.TimeSpan":
						if (values == null)
						{
							ReturnValue = TimeSpan.Zero;
						}
						else
						{
							ReturnValue = TimeSpan.Parse(values.ToString());
							ReturnValue = string.Format(StringTable.LoadString357(), ReturnValue);
						}

						break;
					case "System.Byte":
						if (values == null)
						{
							ReturnValue = SqlByte.Null;
						}
						else
						{
							ReturnValue = byte.Parse(values.ToString());
							ReturnValue = string.Format(StringTable.LoadString357(), ReturnValue);
						}

						break;
					case "System.Guid":
						if (values == null)
						{
							ReturnValue = SqlGuid.Null;
						}
						else
						{
							ReturnValue = Guid.Parse(values.ToString());
							ReturnValue = string.Format(StringTable.LoadString357(), ReturnValue);
						}

						break;
					default:
						if (values == null)
						{
							ReturnValue = SqlString.Null;
						}
						else
						{
							ReturnValue = values;
							ReturnValue = string.Format(StringTable.LoadString357(), ReturnValue);
						}

						break;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.LoadString371(), StringTable.LoadString372(), ex.Message);
			}

			return ReturnValue;
		}

		/// <summary>
		/// To check whether proxy enable or not
		/// </summary>
		/// <returns>boolean</returns>
		private bool HasDefaultProxy()
        {
            // Any exception, including one raised when the default proxy has no address, leaves
            // the result false.
            bool proxyEnableCheck = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri !=
                    string.Empty)
                {
                    proxyEnableCheck = true;
                }
            }
            catch (Exception)
            {
                proxyEnableCheck = false;
            }

            return proxyEnableCheck;
        }

		/// <summary>
		/// Fill details infromation in tabs
		/// </summary>
		/// <returns>Task info</returns>
		public async Task GetInfoForTabs()
        {

			// Any exception in the whole run is logged under logSource and nothing is rethrown, so
			// callers see a completed task either way.
			try
			{
				DatabaseSettings dataSettings = new DatabaseSettings();

				string dataPath = getLogFOlder();
				string accessDbPath = string.Format(StringTable.LoadString003(), dataPath, StringTable.LoadString004(), StringTable.LoadString005());
				string sqlServerName = string.Empty, sqlUserName = string.Empty, sqlPassword = string.Empty;
				short sqlAuthentication = 0, dbType = 0;

				// The settings come back through ref parameters and are copied both to the form's
				// properties and to the static Valuestore, so other components that read
				// Valuestore see the same server, credentials and database type.
				dataSettings.GetSqlServerSettingsFromXML(accessDbPath, ref sqlAuthentication, ref sqlServerName,
					ref sqlUserName, ref sqlPassword, ref dbType, Valuestore.TenantName);
				SqlAthentication = sqlAuthentication;
				SqlServerName = sqlServerName;
				SqlUserName = sqlUserName;
				SqlPassword = sqlPassword;
				DBType = dbType;

				Valuestore.SqlAuthentication = SqlAthentication;
				Valuestore.SqlServerName = SqlServerName;
				Valuestore.SqlUserName = SqlUserName;
				Valuestore.SqlPassword = SqlPassword;
				Valuestore.DBType = DBType;

				// Both database paths are built from the log folder and the tenant name, so each
				// tenant gets its own Access and SQLite file.
				Valuestore.accessdblocation = string.Format(StringTable.LoadString006(), dataPath, StringTable.LoadString007(), Valuestore.TenantName);

				Valuestore.SqliteDbLocation = string.Format(StringTable.LoadString008(), dataPath, StringTable.LoadString007(), Valuestore.TenantName);

				ManagerFunctions mangFunctions = new ManagerFunctions();
				string reportdb = Common.GetReportDataBaseName(Valuestore.TenantName, "");
				// The out parameters fill the form's SQL Server, OleDb and SQLite connection
				// fields; when this returns false nothing else runs and the method ends quietly.
				if (Common.OpenSQLConnection(SqlServerName, SqlUserName,
							   SqlPassword, SqlAthentication, reportdb,
							   out this.connection, out this.oledbconn,
							   out this.sqliteCOnn, DBType, "", Valuestore.accessdblocation))
				{
					Valuestore.Timestamp = DateTime.Now.ToString();
					List<string> lstTableNames;
					ManagerFunctions.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out lstTableNames);

					// For these six report IDs one extra table name is added, so that table is
					// created along with the report's own tables.
					if (Valuestore.ReportId == StringTable.LoadString009() || Valuestore.ReportId == StringTable.LoadString010()
					|| Valuestore.ReportId == StringTable.LoadString011() || Valuestore.ReportId == StringTable.LoadString012()
					|| Valuestore.ReportId == StringTable.LoadString013() || Valuestore.ReportId == StringTable.LoadString014())
					{
						lstTableNames.Add(StringTable.LoadString015());
					}

					// Every table is checked and created before GetData runs, so the data fetch
					// can write into existing tables.
					foreach (string tableName in lstTableNames)
					{
						mangFunctions.CheckAndCreateTable(tableName, this.connection, this.oledbconn,
							this.sqliteCOnn, DBType, "");
					}

					mangFunctions.GetData(Valuestore.TenantName, Valuestore.Url, Valuestore.UserName, Valuestore.Password, SqlServerName, SqlUserName, SqlPassword,
						SqlAthentication, DBType, Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, Valuestore.AllMailbox,
						Valuestore.SpecificMailbox, RecipientCollection, ItemSearchFilterCollection, Valuestore.dicProxy, ReportTypeValue,
						StartDate, EndDate, Valuestore.Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName,
						CurrentLocation, lstLicensePlans, dicLicenseplans, SendAsPermission, FullAccessPermission);

					// The status update is marshaled to the UI thread when this runs on a worker
					// thread, because WinForms controls may only be touched from the thread that
					// created them.
					if (this.InvokeRequired)
					{
						this.Invoke((MethodInvoker)delegate
						{
							StatusLabel.Text = StringTable.LoadString016();
							progressBar.Style = ProgressBarStyle.Marquee;
						});
					}
					else
					{
						this.StatusLabel.Text = StringTable.LoadString016();
						this.progressBar.Style = ProgressBarStyle.Marquee;
					}

					RunTask();

					ManagerDisplayTable displayTable = new ManagerDisplayTable();
					DataView customView = displayTable.LoadGrid().AsDataView();

					// The loop walks the columns of a separate ToTable copy, so removing columns
					// from dtCustomTable does not change the collection being enumerated.
					DataTable dtCustomTable = customView.ToTable().Copy();
					if (SelectedColumns.Count > 0)
					{
						foreach (DataColumn dc in customView.ToTable().Columns)
						{
							// Selected names use spaces where column names use underscores; a
							// column "Mail_Box" is kept only if SelectedColumns contains "Mail
							// Box". When SelectedColumns is empty every column is kept.
							if (!this.SelectedColumns.Contains(dc.ColumnName.Replace("_", " ")))
							{
								dtCustomTable.Columns.Remove(dc.ColumnName);
							}
						}
					}

					if (taskDetails.ExportChecked == true)
					{
						ExportReport(dtCustomTable);
					}

					// When email is on but neither recipient option is checked, the report is
					// emailed as a manual send; when both are checked it is emailed manually and
					// then processed per owner.
					if (taskDetails.EmailChecked == true)
					{
						if (taskDetails.EmailtoManualChecked || taskDetails.EmailtoOwnerChecked)
						{
							if (taskDetails.EmailtoManualChecked)
							{
								EmailReport(dtCustomTable);
							}

							if (taskDetails.EmailtoOwnerChecked)
							{
								// This is the only awaited call; an exception thrown by
								// EmailReport just before it skips it, since EmailReport does not
								// catch its own errors.
								await ProcessDataTableAsync(dtCustomTable);
							}
						}
						else
						{
							EmailReport(dtCustomTable);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString019(), ex.Message);
			}
		}

		/// <summary>
		/// Email report
		/// </summary>
		/// <param name="result">datatable</param>
		private void EmailReport(DataTable result)
        {
            ManagerEmailFile fileEmail = new ManagerEmailFile();
            // isZip follows the task's compress option, and the attachment is sent compressed only
            // when it is checked.
            bool isZip = taskDetails.EmailCompressChecked;
            bool Applytable = false;
            bool eval = false;
            CheckEval(eval, StringTable.LoadEvalClassName(), StringTable.LoadEvalRegistryPath());

            // Applytable is true only when gVssEvalType equals VSSEvalType.Eval after CheckEval
            // has run, so the check must come after that call.
            if (gVssEvalType == VSSEvalType.Eval)
            {
                Applytable = true;
            }
            else
            {
                Applytable = false;
            }

            string messageHeader = string.Empty;
            // The message header is filled only for these two report IDs; for all others an empty
            // header is passed.
            if (Valuestore.ReportId == StringTable.LoadString014() || Valuestore.ReportId == StringTable.LoadString011())
            {
                messageHeader = StringTable.LoadString345();
            }

            // Invoke is called without an InvokeRequired check, so the status text is always set
            // through the form's UI thread.
            this.Invoke((MethodInvoker)delegate
            {
                StatusLabel.Text = StringTable.LoadEmailStatusText();
            });
            DataView dv = result.AsDataView();
            DataTable dtCustomTable = dv.ToTable().Copy();
            // The same column filter as in GetInfoForTabs is applied here, so a table that is
            // already filtered keeps its columns unchanged.
            if (SelectedColumns.Count > 0)
            {
                foreach (DataColumn dc in dv.ToTable().Columns)
                {
                    if (!this.SelectedColumns.Contains(dc.ColumnName.Replace("_", " ")))
                    {
                        dtCustomTable.Columns.Remove(dc.ColumnName);
                    }
                }
            }

            fileEmail.ExporttoLocal(dtCustomTable, taskDetails.EmailAttachmentFormat, 
                taskDetails.EmailFrom, taskDetails.EmailTo,
                taskDetails.EmailSubject, taskDetails.EmailBodyText, taskDetails.EmailAttachmentFormat,
                                taskDetails.SmtpServer, isZip, Valuestore.ReportName, Applytable, messageHeader);
        }

		/// <summary>
		/// Export to file
		/// </summary>
		/// <param name="dt">datatable</param>
		private void ExportReport(DataTable dt)
        {
            try
            {
                ManagerExport export = new ManagerExport();
                OverwriteCondition overwriteFile = OverwriteCondition.overwrite;
                // Only a case-insensitive "yes" overwrites an existing file; any other text
                // selects renaming. A null setting makes ToLower throw, which is logged and
                // nothing is exported.
                if (taskDetails.OverwriteConditions.ToLower() == "yes")
                {
                    overwriteFile = OverwriteCondition.overwrite;
                }
                else
                {
                    overwriteFile = OverwriteCondition.rename;
                }
                
                bool ApplyTable = false;
                bool eval = false;
                CheckEval(eval, StringTable.LoadEvalClassName(), StringTable.LoadEvalRegistryPath());
                if (gVssEvalType == VSSEvalType.Eval)
                {
                    ApplyTable = true;

                }
                else
                {
                    ApplyTable = false;
                }

                string messageHeader = string.Empty;
                if (Valuestore.ReportId == StringTable.LoadString014() || Valuestore.ReportId == StringTable.LoadString011())
                {
                    messageHeader = StringTable.LoadString345();
                }

                // Export runs only when ExportChecked is true, so the method does nothing if it is
                // called while the option is off.
                if (taskDetails.ExportChecked == true)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        StatusLabel.Text = StringTable.LoadExportStatusText();
                    });

                    DataView dv = dt.AsDataView();
                    DataTable dtCustomTable = dv.ToTable().Copy();
                    if (SelectedColumns.Count > 0)
                    {
                        foreach (DataColumn dc in dv.ToTable().Columns)
                        {
                            if (!this.SelectedColumns.Contains(dc.ColumnName.Replace("_", " ")))
                            {
                                dtCustomTable.Columns.Remove(dc.ColumnName);
                            }
                        }
                    }

                    // The trimmed table, the export path, the overwrite rule and the evaluation
                    // and header flags are passed together to ManagerExport.
                    export.ExporttoLocal(dtCustomTable, taskDetails.ExportPath, overwriteFile,
                                    Valuestore.ReportName, ApplyTable, messageHeader);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged here and not rethrown, so a failed export does not stop the
                // email steps that follow in GetInfoForTabs.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.LoadString346(), StringTable.LoadString347(), ex.Message);
            }
        }
    }
}
