/*
 * Keeps per-recipient-type cache tables in whichever database the form's shared Connection points
 * to: OLE DB, SQL Server or SQLite. Each Check* method stores a table name in the tableName field
 * and calls TableCreate, which opens the connection, creates the table if it is absent, reads the
 * highest Session Index and latest Current Date into fields, and shows that date on a label.
 * EnumerateRecipients later loads the rows of tableName and hands them to GenerateData.
 * ShowProgressEx and HideProgressEx lock and unlock the wizard controls around background work,
 * and the worker's completion handler re-ticks recipients chosen earlier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Xml.Linq;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
	public partial class ExchgScheduler : global::System.Windows.Forms.Form
	{
		/// <summary>
		/// Builds a Config folder under CommonApplicationData and creates it if needed. With no
		/// settings.xml there, the result is a folder under CommonDocuments. Otherwise every
		/// AppdataFolder element is read in turn, so the last one that has a Location child wins.
		/// Any exception is logged, and whatever folderPath holds at that moment is returned.
		/// </summary>
		public static string getLogFOlder()
		{
			string folderPath = string.Empty;
			try
			{
				string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", new object[]
				{
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					"Pelvera",
					"Pelvera Office 365 Management Suite",
					"6x",
					"Config"
				});
				if (!Directory.Exists(configFolder))
				{
					Directory.CreateDirectory(configFolder);
				}
				string settingsFile = string.Format("{0}\\settings.xml", configFolder);
				if (!File.Exists(settingsFile))
				{
					folderPath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
				}
				else
				{
					// An AppdataFolder element with no Location child makes Element return null,
					// so .Value throws; that element is logged and skipped, and folderPath keeps
					// its earlier value.
					foreach (XElement xelement in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
					{
						try
						{
							folderPath = xelement.Element("Location").Value;
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
						}
					}
				}
				// If settings.xml held no usable Location, folderPath is empty, so CreateDirectory
				// throws. The outer catch logs it and an empty string is returned.
				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
			}
			return folderPath;
		}

		/// <summary>
		/// The field is set as well as passed because EnumerateRecipients later reads the field,
		/// while TableCreate uses only its parameter, which hides the field inside that method.
		/// </summary>
		private void CheckMailUsers()
		{
			tableName = "Cache_MailUsers";
			this.TableCreate("Cache_MailUsers");
		}

		private void CheckMailContacts()
		{
			tableName = "Cache_MailContacts";
			this.TableCreate("Cache_MailContacts");
		}

		private void CheckPublicFolders()
		{
			tableName = "Cache_PublicFolders";
			this.TableCreate("Cache_PublicFolders");
		}

		private void CheckResourceMailbox()
		{
			tableName = "Cache_Analytics_RoomMailbox";
			this.TableCreate("Cache_Analytics_RoomMailbox");
		}

		private void CheckGroups()
		{
			tableName = "Cache_Groups";
			this.TableCreate("Cache_Groups");
		}

		private void CheckMailbox()
		{
			tableName = "Cache_Mailbox_Groups";
			this.TableCreate("Cache_Mailbox_Groups");
		}

		private void CheckUsersinGroups()
		{
			tableName = "Cache_GroupUsers";
			this.TableCreate("Cache_GroupUsers");
		}

		/// <summary>
		/// The provider is chosen by matching the lowercased ToString text of Connection against
		/// "oledbconnection" and "sqlconnection". "sqliteconnection" does not contain
		/// "sqlconnection", so SQLite falls to the last branch. Any other connection type fails the
		/// SQLiteConnection cast, and the outer catch logs it.
		/// </summary>
		private void TableCreate(string tableName)
		{
			try
			{
				if (this.Connection.ToString().ToLower().Contains("oledbconnection"))
				{
					OleDbConnection oleDbConnection = (OleDbConnection)this.Connection;
					try
					{
						// Errors from Open are ignored, so an already open connection carries on.
						// A real connection failure surfaces at the first command instead.
						oleDbConnection.Open();
					}
					catch
					{
					}
					// The four restrictions are catalog, schema, table name and table type, so
					// only user tables are listed. Column 2 of each returned row is the table
					// name.
					string[] restrictionValues = new string[]
					{
						null,
						null,
						null,
						"TABLE"
					};
					List<string> list = new List<string>();
					foreach (DataRow dataRow in oleDbConnection.GetSchema("Tables", restrictionValues).Rows)
					{
						try
						{
							list.Add(dataRow.ItemArray[2].ToString());
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
						}
					}
					// This is an exact, case-sensitive match, so a table named with other letter
					// case is not seen and CREATE TABLE is tried again.
					if (!list.Contains(tableName))
					{
						// Only Cache_GroupUsers gets the extra Created Date and Modified Date
						// columns, giving 12 columns. Every other table has the same 10 columns.
						if (tableName == "Cache_GroupUsers")
						{
							using (OleDbCommand oleDbCommand = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleDbConnection))
							{
								oleDbCommand.ExecuteNonQuery();
							}
						}
						else
						{
							using (OleDbCommand oleDbCommand = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName), oleDbConnection))
							{
								oleDbCommand.ExecuteNonQuery();
							}
						}
					}
					// On an empty table Max returns DBNull, so the cast throws. The error is
					// logged and sessionIndex keeps the value it had before this call, possibly
					// one read from another table.
					using (OleDbCommand oleDbCommand = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), oleDbConnection))
					{
						try
						{
							this.sessionIndex = (int)oleDbCommand.ExecuteScalar();
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
						}
					}
					using (OleDbCommand oleDbCommand = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), oleDbConnection))
					{
						try
						{
							this.dateCollectionTime = (DateTime)oleDbCommand.ExecuteScalar();
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
						}
					}
				}
				else if (this.Connection.ToString().ToLower().Contains("sqlconnection"))
				{
					SqlConnection sqlConnection = (SqlConnection)this.Connection;
					try
					{
						sqlConnection.Open();
					}
					catch
					{
					}
					string cmdText = string.Empty;
					if (tableName == "Cache_GroupUsers")
					{
						// The existence check on sysobjects and the CREATE run as one batch, so no
						// schema query is needed. Both format arguments are the same name. The
						// SELECTs below qualify the table with [dbo].
						cmdText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
					}
					else
					{
						cmdText = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
					}
					using (SqlCommand sqlCommand = new SqlCommand(cmdText, sqlConnection))
					{
						sqlCommand.ExecuteNonQuery();
					}
					using (SqlCommand sqlCommand = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), sqlConnection))
					{
						try
						{
							// Unlike the OLE DB branch, a failed cast here, for example DBNull
							// from an empty table, is ignored without logging.
							this.sessionIndex = (int)sqlCommand.ExecuteScalar();
						}
						catch
						{
						}
					}
					using (SqlCommand sqlCommand = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), sqlConnection))
					{
						try
						{
							this.dateCollectionTime = (DateTime)sqlCommand.ExecuteScalar();
						}
						catch
						{
						}
					}
				}
				else
				{
					SQLiteConnection sqliteConnection = (SQLiteConnection)this.Connection;
					try
					{
						sqliteConnection.Open();
					}
					catch
					{
					}
					string cmdText2 = string.Empty;
					if (tableName == "Cache_GroupUsers")
					{
						// Only placeholder {1} is used. Both arguments are tableName, so the
						// result is the same.
						cmdText2 = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
					}
					else
					{
						cmdText2 = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
					}
					using (SQLiteCommand sqliteCommand = new SQLiteCommand(cmdText2, sqliteConnection))
					{
						sqliteCommand.ExecuteNonQuery();
					}
					using (SQLiteCommand sqliteCommand = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), sqliteConnection))
					{
						try
						{
							// Converting to text and parsing accepts whichever numeric type the
							// provider returns. On an empty table the parse fails, the error is
							// ignored and sessionIndex is left unchanged.
							this.sessionIndex = int.Parse(sqliteCommand.ExecuteScalar().ToString());
						}
						catch
						{
						}
					}
					using (SQLiteCommand sqliteCommand = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), sqliteConnection))
					{
						try
						{
							// Parsing the returned text uses the current culture, so stored date
							// text must match it. A failed parse leaves dateCollectionTime
							// unchanged.
							this.dateCollectionTime = DateTime.Parse(sqliteCommand.ExecuteScalar().ToString());
						}
						catch
						{
						}
					}
				}
				// TableCreate may run off the UI thread. Invoke runs the label update on the UI
				// thread and waits for it. The label shows whatever dateCollectionTime holds, even
				// if no date was read for this table.
				if (base.InvokeRequired)
				{
					base.Invoke(new MethodInvoker(delegate()
					{
						this.lblDataCollectionTime.Text = this.dateCollectionTime.ToString();
					}));
				}
				else
				{
					this.lblDataCollectionTime.Text = this.dateCollectionTime.ToString();
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
			}
		}

		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
		}

		/// <summary>
		/// Does the same Max([Session Index]) lookup as TableCreate but for a table and connection
		/// passed in by the caller, without creating the table or reading the date. The Connection
		/// parameter hides the form field. As in TableCreate, a failed read leaves sessionIndex
		/// unchanged.
		/// </summary>
		private void GetSessionIndex(string tableName, object Connection)
		{
			try
			{
				if (Connection.ToString().ToLower().Contains("oledbconnection"))
				{
					OleDbConnection oleDbConnection = (OleDbConnection)Connection;
					try
					{
						oleDbConnection.Open();
					}
					catch
					{
					}
					using (OleDbCommand oleDbCommand = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), oleDbConnection))
					{
						try
						{
							this.sessionIndex = (int)oleDbCommand.ExecuteScalar();
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", ex.Message);
						}
					}
				}
				else if (Connection.ToString().ToLower().Contains("sqlconnection"))
				{
					SqlConnection sqlConnection = (SqlConnection)Connection;
					try
					{
						sqlConnection.Open();
					}
					catch
					{
					}
					using (SqlCommand sqlCommand = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), sqlConnection))
					{
						try
						{
							this.sessionIndex = (int)sqlCommand.ExecuteScalar();
						}
						catch
						{
						}
					}
				}
				else
				{
					SQLiteConnection sqliteConnection = (SQLiteConnection)Connection;
					try
					{
						sqliteConnection.Open();
					}
					catch
					{
					}
					using (SQLiteCommand sqliteCommand = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), sqliteConnection))
					{
						try
						{
							this.sessionIndex = int.Parse(sqliteCommand.ExecuteScalar().ToString());
						}
						catch
						{
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "GetSessionIndex", ex.Message);
			}
		}

		/// <summary>
		/// Runs when the background work ends. It restores the controls, then in edit mode calls
		/// CheckRecipients. Next, for each saved recipient, it ticks the first list item whose
		/// second column matches, ignoring letter case. An item with fewer than two subitems
		/// throws, and that recipient is skipped.
		/// </summary>
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.HideProgressEx();

			if (isEditMode)
			{

				this.CheckRecipients();

			}

			if (lstSelectedRecipients.Count > 0)
			{
				foreach (string recDetail in lstSelectedRecipients)
				{
					try
					{
						var maillist = (from lvItem in RecipientsListview.Items.Cast<ListViewItem>()
										where lvItem.SubItems[1].Text.ToString().ToLower() == recDetail.ToLower()
										select lvItem).ToList();

						if (maillist.Count > 0)
							maillist[0].Checked = true;
					}

					catch (Exception)
					{
					}

				}
			}


		}


		/// <summary>
		/// Expects the selected tree node and its parent to be non-null; otherwise the name checks
		/// throw. Apply Filter is shown only under the six listed parent nodes, and it stays
		/// disabled until HideProgressEx enables it.
		/// </summary>
		private void ShowProgressEx()
		{
			this.pgBar.Visible = true;
			this.chkSelectAll.Visible = false;

			if (treeScheduleReports.SelectedNode.Parent.Name == "lstMailVolumeReport" || treeScheduleReports.SelectedNode.Parent.Name == "lstMailSizeReport" || treeScheduleReports.SelectedNode.Parent.Name == "lstMailAttachmentReports" || treeScheduleReports.SelectedNode.Parent.Name == "mailitem1" || treeScheduleReports.SelectedNode.Parent.Name == "mailbox1" || treeScheduleReports.SelectedNode.Parent.Name == "ConvRep")
			{
				this.btnApplyFilter.Visible = true;
			}
			else
			{
				this.btnApplyFilter.Visible = false;
			}

			this.loadingLabel.Visible = true;
			this.btnBack.Enabled = false;
			this.btnNext.Enabled = false;
			this.btnFinish.Enabled = false;
			this.btnCancel.Enabled = false;
			this.chkSelectAll.Enabled = false;
			this.btnRefresh.Enabled = false;
			this.btnApplyFilter.Enabled = false;
		}

		private void HideProgressEx()
		{
			this.pgBar.Visible = false;
			btnApplyFilter.Enabled = true;
			// For these three report nodes the list has no checkboxes and Select All is hidden, so
			// the choice is made through a click handler instead of ticking.
			if (treeScheduleReports.SelectedNode.Name == "DIG3" || treeScheduleReports.SelectedNode.Name == "ConR1" || treeScheduleReports.SelectedNode.Name == "ConR2")
			{
				RecipientsListview.CheckBoxes = false;
				chkSelectAll.Visible = false;
				RecipientsListview.Click += new EventHandler(RecipientsListview_Click);
			}
			else
			{
				RecipientsListview.CheckBoxes = true;
				chkSelectAll.Visible = true;
			}
			this.loadingLabel.Visible = false;

			if (lstitem != null)
				lstitem = null;

			this.btnBack.Enabled = true;
			this.btnCancel.Enabled = true;
			// Next stays disabled while the list is empty, so the wizard cannot advance without
			// recipients. Refresh is enabled in both cases so the user can reload.
			if (RecipientsListview.Items.Count == 0)
			{

				this.NoDataLabel.Visible = true;
				this.chkSelectAll.Enabled = false;
				btnRefresh.Enabled = true;
			}
			else
			{
				// Selecting the first item gives the list a current row once data has arrived.
				RecipientsListview.Items[0].Selected = true;
				this.NoDataLabel.Visible = false;
				this.btnNext.Enabled = true;
				this.chkSelectAll.Enabled = true;
				btnRefresh.Enabled = true;
			}
		}

		/// <summary>
		/// Reads the table named by the tableName field, so a Check* method must run first. SQL
		/// Server names are qualified with [dbo]; the others are only bracketed. GenerateData runs
		/// only if the read did not throw, and any exception is logged under ModuleName.
		/// </summary>
		private void EnumerateRecipients()
		{
			try
			{

				if (Connection.ToString().ToLower().Contains("sqlconnection"))
				{
					SqlConnection conn = (SqlConnection)Connection;
					recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), conn, "");
				}
				else if (Connection.ToString().ToLower().Contains("oledbconnection"))
				{
					OleDbConnection conn = (OleDbConnection)Connection;
					recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), conn, "");
				}
				else
				{
					SQLiteConnection conn = (SQLiteConnection)Connection;
					recordsTable = getRecordsFromSqlite(string.Format("[{0}]", tableName), conn, "");
				}

				GenerateData();

			}
			catch (Exception e)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", e.Message);
			}
		}
	}
}
