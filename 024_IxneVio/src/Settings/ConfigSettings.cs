/*
 * Handles the logic of a WPF settings window: it loads stored settings into the controls, switches
 * the visible settings panel by the selected node, validates the database, SQL Server and Exchange
 * choices, and saves on OK. Values pass through shared fields and the static Valuestore and
 * ReportViewer members, which this code reads at load and writes on OK. OK_Button_Click drives the
 * main path: it updates stored credentials, validates inputs, copies the controls into fields,
 * runs the SharePoint, Exchange and OneDrive login steps through ProcessStatusUpdater instances,
 * then either reopens the failing panel or closes the window. Most methods catch every exception
 * and only log its message, so failures show up as false results or unchanged controls rather than
 * as thrown errors.
 */
using MailSuite.Support;
using Microsoft.Win32;
using SPOnlineReporter.UserControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Settings
{
	public partial class ConfigSettings : Window
	{
		/// <summary>
		/// Opens the WndAddExchg dialog in edit mode for one Exchange server entry and reloads the
		/// server settings when the dialog reports a successful connection. A SelectedIndexValue of
		/// -1 means nothing is selected, so the first list item is edited instead; on an empty list
		/// that path throws, and the exception is only logged.
		/// </summary>
		private void EditExchangeServer(int SelectedIndexValue)
		{
			try
			{
				// -1 is the index WPF selectors report when no item is selected.
				if (SelectedIndexValue == -1)
				{
					ExchangeandDirectoryServer exchangeandDirectoryServer = (ExchangeandDirectoryServer)LstExchangeServers.Items[0];
					WndAddExchg wndAddExchg = new WndAddExchg
					{
						Title = "Edit Server",
						ExchangeServerHeader = 
						{
							Text = "Edit Exchange Server and Directory Server"
						},
						ExchangeServerDescription = 
						{
							Text = "The Exchange Server and Directory Server will be used to retrieve Exchange resource and Exchange organization information."
						},
						ExchangeServerFQDN = exchangeandDirectoryServer.Exchange_ServerNameFQDN,
						Owner = this,
						IsEdit = true
					};
					// ShowDialog blocks until the edit window closes, so ConnectionStatus is read
					// only after the user has finished with it.
					wndAddExchg.ShowDialog();
					if (wndAddExchg.ConnectionStatus)
					{
						// The refresh runs only on a successful connection, so a cancelled or
						// failed edit leaves the list as it was.
						RefreshExchangeServerSettings();
					}
				}
				else
				{
					// The selected item must be an ExchangeandDirectoryServer; any other item type
					// makes the cast throw, and the error is logged.
					ExchangeandDirectoryServer exchangeandDirectoryServer = (ExchangeandDirectoryServer)LstExchangeServers.SelectedItem;
					WndAddExchg wndAddExchg = new WndAddExchg
					{
						Title = "Edit Server",
						ExchangeServerHeader = 
						{
							Text = "Edit Exchange Server and Directory Server"
						},
						ExchangeServerDescription = 
						{
							Text = "The Exchange Server and Directory Server will be used to retrieve Exchange resource and Exchange organization information."
						},
						ExchangeServerFQDN = exchangeandDirectoryServer.Exchange_ServerNameFQDN,
						Owner = this,
						IsEdit = true
					};
					wndAddExchg.ShowDialog();
					if (wndAddExchg.ConnectionStatus)
					{
						RefreshExchangeServerSettings();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EditExchangeServer", ex.Message);
			}
		}

		/// <summary>
		/// Fills the SMTP fields from the first row returned by GetSMTPSettingsFromXML. The user
		/// name, password and from-address controls are enabled only when a server name is present,
		/// so they cannot be edited without a server.
		/// </summary>
		private void GetSMTPSErverSettings()
		{
			try
			{
				DataTable sMTPSettingsFromXML = O365Planning.Common.Common.GetSMTPSettingsFromXML();
				if (sMTPSettingsFromXML != null)
				{
					if (sMTPSettingsFromXML.Rows.Count > 0)
					{
						// ToString on a DBNull cell gives an empty string, so a missing value also
						// takes the disable branch; a missing column throws instead and is logged.
						if (!string.IsNullOrEmpty(sMTPSettingsFromXML.Rows[0]["SMTP Server Name"].ToString()))
						{
							txtSMTP.Text = sMTPSettingsFromXML.Rows[0]["SMTP Server Name"].ToString();
							drpEmailUserName.IsEnabled = true;
							txtEmailPassword.IsEnabled = true;
							txtFromAddress.IsEnabled = true;
						}
						else
						{
							txtSMTP.Text = string.Empty;
							drpEmailUserName.IsEnabled = false;
							txtEmailPassword.IsEnabled = false;
							txtFromAddress.IsEnabled = false;
						}
						// The from address is copied even when the server name is empty, although
						// its box is then disabled.
						if (string.IsNullOrEmpty(sMTPSettingsFromXML.Rows[0]["From Address"].ToString()))
						{
							txtFromAddress.Text = string.Empty;
						}
						else
						{
							txtFromAddress.Text = sMTPSettingsFromXML.Rows[0]["From Address"].ToString();
						}
					}
					else
					{
						// No rows and a null table both reset the controls to the same empty,
						// disabled state.
						txtSMTP.Text = string.Empty;
						drpEmailUserName.IsEnabled = false;
						txtFromAddress.IsEnabled = false;
						txtEmailPassword.IsEnabled = false;
						txtFromAddress.Text = string.Empty;
					}
				}
				else
				{
					txtSMTP.Text = string.Empty;
					drpEmailUserName.IsEnabled = false;
					txtFromAddress.IsEnabled = false;
					txtEmailPassword.IsEnabled = false;
					txtFromAddress.Text = string.Empty;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSMTPSErverSettings", ex.Message);
			}
		}

		/// <summary>
		/// Wraps CheckDatabaseSettings and returns false if it throws; true comes back only when
		/// the chosen database option passes its checks.
		/// </summary>
		private bool ValidateSQLSettings()
		{
			bool returnValue = false;
			try
			{
				try
				{
					returnValue = CheckDatabaseSettings();
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateSettings", ex.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateSQLSettings", ex.Message);
			}
			return returnValue;
		}

		/// <summary>
		/// Decides whether the database choice is usable. The application database option passes at
		/// once, the SQL Server option is handed to ValidateSQLserverFields, and with neither
		/// checked a prompt is shown and false is returned.
		/// </summary>
		public bool CheckDatabaseSettings()
		{
			bool result = false;
			try
			{
				bool? isChecked = rdbApplicationDB.IsChecked;
				bool value = true;
				// Comparing with true and also requiring HasValue is true only when IsChecked is
				// exactly true; a null (indeterminate) radio button counts as unchecked.
				if ((isChecked.GetValueOrDefault() == value) & isChecked.HasValue)
				{
					result = true;
				}
				else
				{
					isChecked = rdbSQLDB.IsChecked;
					value = true;
					if ((isChecked.GetValueOrDefault() == value) & isChecked.HasValue)
					{
						// result is still false here, so ValidateSQLserverFields starts from false
						// and only its own success paths can turn it true.
						result = ValidateSQLserverFields(result);
					}
					else
					{
						MessageBox.Show("Select a database settings in Configuration Settings", "Settings", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						result = false;
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckDatabaseSettings", ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Picks the Exchange server to use and stores its FQDN and user name in
		/// SelectedExchangeServerFQDN and SelectedExchangeUserName. A single configured server is
		/// used without needing a selection; with two or more the user must have selected one, and
		/// with none a prompt is shown and false is returned.
		/// </summary>
		private bool CheckServerSettings()
		{
			bool result = false;
			try
			{
				if (LstExchangeServers.Items.Count > 0)
				{
					if (LstExchangeServers.Items.Count == 1)
					{
						ExchangeandDirectoryServer exchangeandDirectoryServer = (ExchangeandDirectoryServer)LstExchangeServers.Items[0];
						SelectedExchangeServerFQDN = exchangeandDirectoryServer.Exchange_ServerNameFQDN;
						SelectedExchangeUserName = exchangeandDirectoryServer.Exchange_UserName;
						result = true;
					}
					else if (LstExchangeServers.SelectedItems.Count > 0)
					{
						ExchangeandDirectoryServer exchangeandDirectoryServer = (ExchangeandDirectoryServer)LstExchangeServers.SelectedItem;
						SelectedExchangeServerFQDN = exchangeandDirectoryServer.Exchange_ServerNameFQDN;
						SelectedExchangeUserName = exchangeandDirectoryServer.Exchange_UserName;
						result = true;
					}
					else
					{
						MessageBox.Show("Select an Exchange Server from the list of configured Exchange Servers under Migration Planning Settings, to collect report for Migration Planning Module.", "Exchange Server", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						result = false;
					}
				}
				else
				{
					MessageBox.Show("Configure an Exchange Server under Migration Planning Settings to collect report for Migration Planning Module.", "Exchange Server", MessageBoxButton.OK);
					result = false;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkServerSettings", ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Checks the SQL Server fields and, for SQL authentication, tries a real connection.
		/// ReturnValue is the starting result and stays unchanged on paths that assign nothing. For
		/// example, with Windows authentication checked while SQLDatabasesettings is not
		/// "Windows_Authentication", the method returns the value passed in, which is false when
		/// called from CheckDatabaseSettings.
		/// </summary>
		private bool ValidateSQLserverFields(bool ReturnValue)
		{
			try
			{
				if (string.IsNullOrEmpty(txtSQLServerName.Text))
				{
					MessageBox.Show("Enter SQL Server Name", "SQL Server", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					ReturnValue = false;
				}
				else if (SQLDatabasesettings == "Windows_Authentication")
				{
					// When the stored setting is Windows authentication, a server name alone is
					// enough and no connection is attempted.
					ReturnValue = true;
				}
				else
				{
					bool? isChecked = rdbWindowsAuthentication.IsChecked;
					bool value = false;
					// Both radio buttons reading exactly false means no mode was picked. The
					// message is shown, but the check below still runs and, finding SQL
					// authentication unchecked, leaves ReturnValue false.
					if ((isChecked.GetValueOrDefault() == value) & isChecked.HasValue)
					{
						isChecked = rdbSQLAuthentication.IsChecked;
						value = false;
						if ((isChecked.GetValueOrDefault() == value) & isChecked.HasValue)
						{
							MessageBox.Show("Select any Authentication mode.", "SQL Server", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							ReturnValue = false;
						}
					}
					isChecked = rdbSQLAuthentication.IsChecked;
					value = true;
					// Only SQL authentication requires a user name and password, and only it
					// triggers a test connection here.
					if ((isChecked.GetValueOrDefault() == value) & isChecked.HasValue)
					{
						if (string.IsNullOrEmpty(cmdSQLUserName.Text))
						{
							MessageBox.Show("Enter SQL Server User Name.", "SQL Server", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							ReturnValue = false;
						}
						else if (string.IsNullOrEmpty(txtSQLPassword.Password))
						{
							MessageBox.Show("Enter SQL Server Password.", "SQL Server", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							ReturnValue = false;
						}
						else
						{
							string Error = string.Empty;
							// The server and user names are trimmed, but the password is passed
							// exactly as typed, so leading or trailing spaces in it count.
							string ServerName = txtSQLServerName.Text.Trim();
							string UserName = cmdSQLUserName.Text.Trim();
							string Password = txtSQLPassword.Password;
							// The authentication type passed is the stored SQLDatabasesettings
							// rather than the radio buttons; any value other than
							// "Windows_Authentication" makes the test log in with these
							// credentials.
							if (CheckSQLDBConnection(SQLDatabasesettings, ServerName, UserName, Password, out Error))
							{
								ReturnValue = true;
							}
							else
							{
								// Error holds the exception message from the failed connection
								// attempt, so the user sees the driver's own text.
								MessageBox.Show(Error, "SQL Server", MessageBoxButton.OK, MessageBoxImage.Exclamation);
								ReturnValue = false;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateSQLserverFields", ex.Message);
			}
			return ReturnValue;
		}

		/// <summary>
		/// Tests whether a SQL Server can be reached by opening and closing a connection to its
		/// master database. Returns true only if Open succeeds; otherwise Error carries the
		/// exception message, which is also logged.
		/// </summary>
		private bool CheckSQLDBConnection(string AuthenticationType, string ServerName, string UserName, string Password, out string Error)
		{
			bool result = false;
			Error = string.Empty;
			try
			{
				string connectionString = string.Empty;
				SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
				connectionBuilder.DataSource = ServerName;
				// master exists on every SQL Server instance, so the test does not depend on any
				// application database being present.
				connectionBuilder.InitialCatalog = "master";
				connectionBuilder.MultipleActiveResultSets = true;
				if (AuthenticationType == "Windows_Authentication")
				{
					// Integrated security uses the Windows account running the program, so the
					// user name and password are not put into the connection string in this
					// branch.
					connectionBuilder.IntegratedSecurity = true;
				}
				else
				{
					string storedPassword = ((System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(UserName)).Password;
					connectionBuilder.UserID = UserName;
					// The Password parameter, as typed by the user, is what goes into the
					// connection string.
					connectionBuilder.Password = Password;
				}
				// The builder escapes its values, so a server name or password containing ';' or
				// '=' cannot break the connection string.
				connectionString = connectionBuilder.ConnectionString;
				using (SqlConnection sqlConnection = new SqlConnection(connectionString))
				{
					try
					{
						// Open throws on an unreachable server, bad credentials or a timeout;
						// closing right after means the test keeps no connection open.
						sqlConnection.Open();
						sqlConnection.Close();
						result = true;
					}
					catch (Exception ex)
					{
						ErrorLog.ActiveErrorLogWriter.WriteToLog("ConfigSettings", "CheckSQLDBConnection", ex.Message);
						Error = ex.Message;
					}
					finally
					{
						sqlConnection.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("ConfigSettings", "CheckSQLDBConnection", ex.Message);
				Error = ex.Message;
			}
			return result;
		}

		public string ToSelectNodeTag
		{
			get
			{
				return strToSelectNodeTag;
			}
			set
			{
				strToSelectNodeTag = value;
			}
		}

		public string EventId
		{
			get
			{
				return _eventid;
			}
			set
			{
				_eventid = value;
			}
		}

		public bool ShowWizard
		{
			get
			{
				return blnShowWizard;
			}
			set
			{
				blnShowWizard = value;
			}
		}

		/// <summary>
		/// Load handler: marks SharePoint and OneDrive as valid, loads the profiles, reads the
		/// module listing option from the default settings file and copies previously used values
		/// into the controls.
		/// </summary>
		private void frmConfigurationSettings_Load(object sender, EventArgs e)
		{
			try
			{
				SPValid = true;
				ODValid = true;
				LoadProfilesCmbox();
				// An empty path makes GetModuleListingOption use ServerSettings.XML under the
				// application path.
				GetModuleListingOption("");
				LoadExistingItems();
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "frmConfigurationSettings_Load", ex.Message);
			}
		}

		/// <summary>
		/// Reads the module listing choice from the tblProxyServerSettings table of the settings
		/// XML, checks the matching radio button and sets Valuestore.ShowAllModules. Returns true
		/// only when the file exists and the table has at least one row.
		/// </summary>
		private bool GetModuleListingOption(string XMLFilePath)
		{
			bool result = false;
			try
			{
				DataSet dataSet = new DataSet();
				DataTable dataTable = new DataTable("tblProxyServerSettings");
				DataColumn column = new DataColumn("ProxyKind");
				dataTable.Columns.Add(column);
				column = new DataColumn("ProxyAddress");
				dataTable.Columns.Add(column);
				column = new DataColumn("ProxyPort");
				dataTable.Columns.Add(column);
				column = new DataColumn("ProxyExceptions");
				dataTable.Columns.Add(column);
				column = new DataColumn("ProxyByPassLocal");
				dataTable.Columns.Add(column);
				column = new DataColumn("CredentialKind");
				dataTable.Columns.Add(column);
				column = new DataColumn("ProfileName");
				dataTable.Columns.Add(column);
				column = new DataColumn("CurrentCredential");
				dataTable.Columns.Add(column);
				column = new DataColumn("SpecificCredential");
				dataTable.Columns.Add(column);
				column = new DataColumn("DataRetention");
				dataTable.Columns.Add(column);
				try
				{
					if (string.IsNullOrEmpty(XMLFilePath))
					{
						XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
					}
					if (File.Exists(XMLFilePath))
					{
						dataSet.ReadXml(XMLFilePath);
						// Tables returns null when the file holds no table of that name, which
						// leaves result false.
						dataTable = dataSet.Tables["tblProxyServerSettings"];
						if (dataTable != null && dataTable.Rows.Count > 0)
						{
							foreach (DataRow dataRow in dataTable.Rows)
							{
								// Any value other than exactly "all", including an empty cell,
								// selects licensed modules only, and a missing ModuleListing
								// column throws and is logged. With several rows each one
								// overwrites the last, so the final row decides.
								if (dataRow["ModuleListing"].ToString() == "all")
								{
									RDBOtherSettingsShowAllModule.IsChecked = true;
									Valuestore.ShowAllModules = true;
								}
								else
								{
									RDBOtherSettingsShowOnlyLicensedModule.IsChecked = true;
									Valuestore.ShowAllModules = false;
								}
							}
							result = true;
						}
					}
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetModuleListingOption", ex.Message);
					result = false;
				}
				finally
				{
					// Runs whether or not reading succeeded, disposing the table and the data set.
					if (dataTable != null)
					{
						dataTable.Dispose();
						dataSet.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "getmodulelisting", ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Copies values kept from an earlier session in Valuestore, ReportViewer and
		/// ManagerUsersReport into the tenant, user, password, site URL, authentication and
		/// OneDrive admin controls; a null or default value leaves its control untouched.
		/// </summary>
		private void LoadExistingItems()
		{
			try
			{
				if (Valuestore.TenantName != null)
				{
					cmboExchangeOnlineTenantName.Text = Valuestore.TenantName;
					int index = 0;
					// The loop does not stop at a match, so with duplicate tenant names the last
					// one is selected. Every item must be a TenantSettings, or the cast throws and
					// the rest of the loading is skipped.
					foreach (object item in dgvTentantsdetials.ItemsSource)
					{
						TenantSettings tenantSettings = (TenantSettings)item;
						if (tenantSettings.TenantName == Valuestore.TenantName)
						{
							dgvTentantsdetials.SelectedIndex = index;
						}
						index++;
					}
				}
				if (Valuestore.UserName != null)
				{
					cmboExchangeOnlineUserName.Text = Valuestore.UserName;
				}
				if (Valuestore.Password != null)
				{
					TxtPasswordExchangeOnlineSettings.Password = Valuestore.Password;
				}
				if (Valuestore.SPTenantName != null)
				{
					cmboSPOnlineTenantName.Text = Valuestore.SPTenantName;
				}
				if (ReportViewer.SiteUrlTextBox != "")
				{
					cmboSPOnlineSiteURL.Text = ReportViewer.SiteUrlTextBox;
				}
				// -1 means no authentication choice has been stored.
				if (ReportViewer.AuthenticationComboBox != -1)
				{
					cmboSPOnlineAuthentication.SelectedIndex = ReportViewer.AuthenticationComboBox;
				}
				if (ManagerUsersReport.context != null)
				{
					cmboOneDriveAdminURL.Text = ManagerUsersReport.context.Url;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "loadexistingitems", ex.Message);
			}
		}

		/// <summary>
		/// Updates the stored credentials of the Exchange Online and SharePoint Online users when
		/// the typed password differs from the saved one. The Windows generic credential of that
		/// name is deleted, then a profile is added with the new password, and an empty password
		/// box leaves the stored credential unchanged. The two accounts are handled in separate try
		/// blocks, so a failure on one still lets the other be updated.
		/// </summary>
		private void CheckExistingCredential()
		{
			try
			{
				try
				{
					string password = ((System.Net.NetworkCredential)ProfileManagerBase.GetNetworkCredentials(cmboExchangeOnlineUserName.Text.Trim())).Password;
					// The comparison uses the trimmed entry, so a password that differs only by
					// outer spaces is not rewritten.
					if (password != TxtPasswordExchangeOnlineSettings.Password.Trim() && TxtPasswordExchangeOnlineSettings.Password != "")
					{
						if (Pelvera.Office.Application.WindowsManagement.StoredCredential.Exists(cmboExchangeOnlineUserName.Text.Trim(), Pelvera.Office.Application.WindowsManagement.StoredCredentialType.Generic))
						{
							// The old credential is removed before AddProfile, so the retyped
							// password replaces the existing entry for the same account name.
							Pelvera.Office.Application.WindowsManagement.StoredCredential.Delete(cmboExchangeOnlineUserName.Text.Trim(), Pelvera.Office.Application.WindowsManagement.StoredCredentialType.Generic);
						}
						if (!ProfileManagerBase.AddProfile(cmboExchangeOnlineUserName.Text.Trim(), TxtPasswordExchangeOnlineSettings.Password.Trim()))
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsExchg", "Unable to edit profile " + cmboExchangeOnlineUserName.Text.Trim());
						}
						else
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsExchg", "Profile details modified for " + cmboExchangeOnlineUserName.Text.Trim());
						}
					}
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckExistingCredentialExchg", ex.Message);
				}
				try
				{
					string password2 = ((System.Net.NetworkCredential)ProfileManagerBase.GetNetworkCredentials(cmboSPOnlineUserName.Text.Trim())).Password;
					if (password2 != TxtPasswordSPOnlineSettings.Password.Trim() && TxtPasswordSPOnlineSettings.Password != "")
					{
						if (Pelvera.Office.Application.WindowsManagement.StoredCredential.Exists(cmboSPOnlineUserName.Text.Trim(), Pelvera.Office.Application.WindowsManagement.StoredCredentialType.Generic))
						{
							Pelvera.Office.Application.WindowsManagement.StoredCredential.Delete(cmboSPOnlineUserName.Text.Trim(), Pelvera.Office.Application.WindowsManagement.StoredCredentialType.Generic);
						}
						if (!ProfileManagerBase.AddProfile(cmboSPOnlineUserName.Text.Trim(), TxtPasswordSPOnlineSettings.Password.Trim()))
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsSP", "Unable to edit profile " + cmboSPOnlineUserName.Text.Trim());
						}
						else
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsSP", "Profile details modified for " + cmboSPOnlineUserName.Text.Trim());
						}
					}
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckExistingCredentialSP", ex.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckExistingCredential", ex.Message);
			}
		}

		/// <summary>
		/// Shows the settings panel for SelectedNode and sets the header and description texts: 0
		/// tenants, 1 Exchange, 2 SharePoint, 3 OneDrive, 4 SMTP, 6 data retention and 7 module
		/// listing. Any other value changes nothing after the first two steps.
		/// </summary>
		private void trvSettings_AfterSelect()
		{
			try
			{
				// Resets the SharePoint authentication choice from
				// ReportViewer.AuthenticationComboBox on every node change.
				cmboSPOnlineAuthentication.SelectedIndex = ReportViewer.AuthenticationComboBox;
				EnableOneDriveFedAuth();
				if (SelectedNode == 0)
				{
					pnlTenantSettings.Visibility = Visibility.Visible;
					lblHeader.Text = TENANT_MAN;
					lblheaderdescription.Text = TENANT_MAN_HEADER;
                    if ((dgvTentantsdetials==null))
                    {
                        ToggleButtons(false);
                    }
					// Errors from loading the data retention setting are ignored here, so the
					// tenant panel still appears.
					try
					{
						GetDataRetention("");
					}
					catch
					{
					}
				}
				else if (SelectedNode == 1)
				{
					lblHeader.Text = EXCHANGE_HEADER;
					lblheaderdescription.Text = EXCHANGE_DESCRIPTION;
					// Without tenant names there is nothing to pick, so the tenant, user and
					// password inputs are disabled; when tenants exist, the password box keeps its
					// current state.
					if (cmboExchangeOnlineTenantName.Items.Count == 0)
					{
						cmboExchangeOnlineTenantName.IsEnabled = false;
						cmboExchangeOnlineUserName.IsEnabled = false;
						TxtPasswordExchangeOnlineSettings.IsEnabled = false;
					}
					else
					{
						cmboExchangeOnlineTenantName.IsEnabled = true;
						cmboExchangeOnlineUserName.IsEnabled = true;
					}
				}
				else if (SelectedNode == 2)
				{
					lblHeader.Text = SHAREPOINT_HEADER;
					lblheaderdescription.Text = SHAREPOINT_DESCRIPTION;
					if (cmboSPOnlineTenantName.Items.Count == 0)
					{
						cmboSPOnlineTenantName.IsEnabled = false;
						cmboSPOnlineUserName.IsEnabled = false;
						TxtPasswordSPOnlineSettings.IsEnabled = false;
					}
					else
					{
						cmboSPOnlineTenantName.IsEnabled = true;
						cmboSPOnlineUserName.IsEnabled = true;
						TxtPasswordSPOnlineSettings.IsEnabled = true;
					}
				}
				else if (SelectedNode == 3)
				{
					lblHeader.Text = ONEDRIVE_HEADER;
					lblheaderdescription.Text = ONEDRIVE_DESCRIPTION;
					// The OneDrive panel uses the SharePoint tenant and user controls, so the same
					// enabling rule as node 2 applies.
					if (cmboSPOnlineTenantName.Items.Count == 0)
					{
						cmboSPOnlineTenantName.IsEnabled = false;
						cmboSPOnlineUserName.IsEnabled = false;
						TxtPasswordSPOnlineSettings.IsEnabled = false;
					}
					else
					{
						cmboSPOnlineTenantName.IsEnabled = true;
						cmboSPOnlineUserName.IsEnabled = true;
						TxtPasswordSPOnlineSettings.IsEnabled = true;
					}
					EnableOneDriveFedAuth();
				}
				else if (SelectedNode == 4)
				{
					lblHeader.Text = CONFIG_SETTINGS_HEADER_STEP2;
					lblheaderdescription.Text = CONFIG_SETTINGS_SUBTITLE_STEP2;
					// SmptServerName, FromAddress and EmailUserName are passed by ref and may be
					// filled by the call; the text boxes are updated only when it returns true.
					bool serverSettingsFromXML = MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref SmptServerName, ref FromAddress, ref EmailUserName);
					if (serverSettingsFromXML)
					{
						txtSMTP.Text = SmptServerName;
						txtFromAddress.Text = FromAddress;
					}
				}
				else if (SelectedNode == 6)
				{
					GetDataRetention("");
					lblHeader.Text = "Data Retention Settings";
					lblheaderdescription.Text = "Specify the duration to retain report data";
				}
				else if (SelectedNode == 7)
				{
					GetModuleListingOption("");
					lblHeader.Text = "Module Listing";
					lblheaderdescription.Text = "Select an option to show modules in Pelvera Office 365 Management Suite";
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "trvSettings_AfterSelect", ex.Message);
			}
		}

		/// <summary>
		/// Saves the settings. It clears cached SharePoint state, updates stored credentials,
		/// validates the inputs and copies them into fields and Valuestore, then runs the
		/// SharePoint, Exchange and OneDrive login steps in that order. Afterwards it reopens the
		/// menu entry of the first failed area or closes the window. WriteCurrentSettings and
		/// WriteAutoMails run whenever no exception escapes earlier, including when ValidateInputs
		/// returns false.
		/// </summary>
		private async void OK_Button_Click(object sender, EventArgs e)
		{
			try
			{
				SPOnlineReporter.UserControls.ReportViewer.SiteUrlTextBox = string.Empty;
				Valuestore.PersonalURL = string.Empty;
				Valuestore.ClientContextAccessToken = string.Empty;
				Mouse.OverrideCursor = Cursors.Wait;
				// Credentials are updated before validation, so a changed password is stored even
				// if the later checks fail.
				CheckExistingCredential();
				strError = string.Empty;
				// The validity flags start as true and are read after the login steps, so only
				// code that sets them to false changes the outcome below.
				SQLValid = true;
				SPValid = true;
				ODValid = true;
				SPOnlineReporter.FilterDialog.filterText = string.Empty;
				if (ValidateInputs())
				{
					bool? isChecked = rdbSQLDB.IsChecked;
					bool value = true;
					if ((isChecked.GetValueOrDefault() == value) & isChecked.HasValue)
					{
						// DBType 1 means SQL Server and 2 the application database; with neither
						// option checked, DBType keeps its previous value.
						DBType = 1;
						SqlServerName = txtSQLServerName.Text.Trim();
						// The SQL user name, password and SqlAuthenticationMode are set only for
						// SQL authentication; with Windows authentication their previous values
						// stay.
						if (SQLDatabasesettings == "SQL_Authentication")
						{
							SqlUserName = cmdSQLUserName.Text.Trim();
							SqlPassword = txtSQLPassword.Password.Trim();
							SqlAuthenticationMode = 1;
						}
					}
					else
					{
						isChecked = rdbApplicationDB.IsChecked;
						value = true;
						if ((isChecked.GetValueOrDefault() == value) & isChecked.HasValue)
						{
							DBType = 2;
						}
					}
					SmptServerName = txtSMTP.Text.Trim();
					FromAddress = txtFromAddress.Text.Trim();
					if (ValidateSPInputs())
					{
						Valuestore.SPTenantName = cmboSPOnlineTenantName.Text;
						GetTenantDetails(Valuestore.TenantName, 1);
					}
					if (ValidateExchangeInputs())
					{
						Valuestore.TenantName = cmboExchangeOnlineTenantName.Text;
						MailExport.RecipientPicker.TenantName = cmboExchangeOnlineTenantName.Text;
						GetTenantDetails(Valuestore.TenantName, 1);
					}
					if (ValidateODInputs())
					{
						Valuestore.ODTenantName = cmboSPOnlineTenantName.Text;
						GetTenantDetails(Valuestore.TenantName, 1);
					}
					Valuestore.EmailUserName = drpEmailUserName.Text.Trim();
					SPOnlineReporter.ProfileManager profileManager = new SPOnlineReporter.ProfileManager();
					profileManager.GetProfiles();
					// The email account is added to the profile store only if no profile of that
					// name exists, so an existing profile keeps its stored password even if a new
					// one was typed. Errors from AddProfile are logged and do not stop the save.
					if (!profileManager.IsProfileExists(drpEmailUserName.Text.Trim()))
					{
						try
						{
							profileManager.AddProfile(drpEmailUserName.Text.Trim(), txtEmailPassword.Password.Trim());
							ErrorLog.ActiveErrorLogWriter.WriteToLog("ProfileManager", "AddProfile", drpEmailUserName.Text.Trim() + "added in credential manager");
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("ProfileManager", "AddProfile", ex.Message);
						}
					}
					// The retention value is skipped for the migration planning module. UDMin must
					// hold integer text, or int.Parse throws and the outer catch skips every later
					// step, including the two settings writes.
					if (Valuestore.CurrentModuleName != "Office 365 Migration Planning" && !string.IsNullOrEmpty(UDMin.Text))
					{
						Valuestore.DataRetentionSettings = int.Parse(UDMin.Text.ToString());
					}
					if (Directory.Exists(ErrorLog.ActiveErrorLogWriter.ErrorLogPath))
					{
						// The database files are placed in a DB folder beside the log folder and
						// named after the tenant. With ErrorLogPath C:\App\Logs and tenant T1,
						// this gives C:\App\DB\T1.mdb and C:\App\DB\T1.sqlite.
						string path = Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath).FullName + "\\DB";
						Valuestore.accessdblocation = path + "\\" + Valuestore.TenantName + ".mdb";
						Valuestore.SqliteDbLocation = path + "\\" + Valuestore.TenantName + ".sqlite";
					}
					try
					{
						// A fresh ProcessStatusUpdater is created for each step, and the handler
						// is attached before StartProcess so it is in place when the step starts.
						ProcessStatus = new Pelvera.Office.Application.UI.ProcessStatusUpdater(false);
						ProcessStatus.ProcessStart += ProcessStatus_ProcessStart;
						ProcessStatus.StartProcess(null, "SqlServerSettings", null);
						// The SharePoint steps run only if the SharePoint inputs validate and
						// SQLValid is still true.
						if (ValidateSPInputs() && SQLValid)
						{
							isRunning = true;
							// The task returned by the async lambda is awaited as well, so
							// CreateContext finishes before the SPLogin status step starts and
							// before SPValid is read.
							await await base.Dispatcher.InvokeAsync(async () =>
							{
								await CreateContext();
							}, DispatcherPriority.Normal);
							ProcessStatus = new Pelvera.Office.Application.UI.ProcessStatusUpdater(false);
							ProcessStatus.ProcessStart += ProcessStatus_ProcessStart;
							ProcessStatus.StartProcess(null, "SPLogin", null);
						}
						// Exchange login also requires SPValid, so a SharePoint failure in the
						// step above skips it. The Exchange user name and password are copied into
						// fields before the step starts.
						if (ValidateExchangeInputs() && SPValid && SQLValid)
						{
							UserName = cmboExchangeOnlineUserName.Text.Trim();
							Password = TxtPasswordExchangeOnlineSettings.Password.Trim();
							ProcessStatus = new Pelvera.Office.Application.UI.ProcessStatusUpdater(false);
							ProcessStatus.ProcessStart += ProcessStatus_ProcessStart;
							ProcessStatus.StartProcess(null, "ExchangeLogin", null);
						}
						// The OneDrive steps run after Exchange and require ODValid and SQLValid,
						// but not SPValid.
						if (ValidateODInputs() && ODValid && SQLValid)
						{
							isRunning = true;
							// The inner task is likewise awaited, so OneDriveCreateContext
							// completes before ODValid is read.
							await await base.Dispatcher.InvokeAsync(async () =>
							{
								await OneDriveCreateContext();
							}, DispatcherPriority.Normal);
							ProcessStatus = new Pelvera.Office.Application.UI.ProcessStatusUpdater(false);
							ProcessStatus.ProcessStart += ProcessStatus_ProcessStart;
							ProcessStatus.StartProcess(null, "ODLogin", null);
						}
					}
					catch (Exception ex)
					{
						ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OK_Button_Click", ex.Message);
					}
					// The first failing area decides which menu entry is shown: a SQL failure goes
					// to entry 0, a non-empty strError to 2, SharePoint to 3 and OneDrive to 4.
					// The window closes only when none of them failed, and because strError was
					// cleared at the start, only errors from this run count.
					if (!SQLValid)
					{
						listMenu.SelectedIndex = 0;
					}
					else if (!string.IsNullOrEmpty(strError))
					{
						listMenu.SelectedIndex = 2;
					}
					else if (!SPValid)
					{
						listMenu.SelectedIndex = 3;
					}
					else if (!ODValid)
					{
						listMenu.SelectedIndex = 4;
					}
					else
					{
						Close();
					}
				}
				WriteCurrentSettings();
				WriteAutoMails();
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OK_Button_Click", ex.Message);
			}
			finally
			{
				// Clearing the override here restores the normal cursor on every exit, including
				// after an exception or a failed validation.
				Mouse.OverrideCursor = null;
			}
		}
	}
}
