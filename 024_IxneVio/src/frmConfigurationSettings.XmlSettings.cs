/*
 * Reads and writes the application's server settings XML with DataSet.ReadXml and WriteXml. Proxy,
 * data-retention and module-listing values live in tblProxyServerSettings, SQL settings in
 * tblSQLServerSettings, and tenants in tblExchServerSettings, and every method uses
 * ServerSettings.XML under the application path when no path is given. Readers look passwords up
 * in ProfileManagerBase by user name and push some values straight into form controls such as
 * UDMin, dgConnections and dgvTentantsdetials. The tenant toolbar handlers open frmTenant in add
 * or edit mode and then rebuild the tenant grid and three tenant drop-downs through
 * LoadTenantsinGrid, which opens the add dialog itself when no tenant is stored. WriteRecentSites
 * serializes the known site mappings, plus the current one, to RecentSites.xml in the error-log
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Profilers;
using System.Net;
using System.Management.Automation;
using Microsoft.Graph;

namespace IxneVio
{
    public partial class frmConfigurationSettings : Form
    {
        #region "Private Methods"

        #region "Data Retention"
        /// <summary>
        /// Rewrites the proxy settings as a single row. It loads the existing file so the other
        /// tables in the same DataSet survive, clears any rows in tblProxyServerSettings, adds one
        /// new row and writes the whole DataSet back. DataRetention and ModuleListing are taken
        /// from the form controls UDMin and rdbAllMOdules, not from the parameters. Errors are
        /// logged and not rethrown, so the caller cannot tell whether the write happened.
        /// </summary>
        public void WriteToXmlProxyServerSettings(string XmlPath, short ProxyKind, short CredentialKind, 
            string ProxyAddress, string ProxyPort, string ProxyExceptions, string ProxyByPassLocal, string ProfileName, 
            bool CurrentCredential, bool SpecificCredential)
        {
            try
            {
                DataSet dsproxy = new DataSet();
                // This schema is used only when the file is missing or has no proxy table.
                // Otherwise the loaded table replaces it, which is why missing columns are added
                // to the loaded table below.
                DataTable tblPSettings = new DataTable("tblProxyServerSettings");
                DataRow drPSettings; DataColumn ProxyServerSettings;

                ProxyServerSettings = new DataColumn("ProxyKind");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("ProxyAddress");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("ProxyPort");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("ProxyExceptions");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("ProxyByPassLocal");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("CredentialKind");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("ProfileName");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("CurrentCredential");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("SpecificCredential");
                tblPSettings.Columns.Add(ProxyServerSettings);
                ProxyServerSettings = new DataColumn("DataRetention");
                tblPSettings.Columns.Add(ProxyServerSettings);

                ProxyServerSettings = new DataColumn("ModuleListing");
                tblPSettings.Columns.Add(ProxyServerSettings);

                // A null or empty path falls back to ServerSettings.XML in the application path.
                // Every reader in this class uses the same fallback.
                if (string.IsNullOrEmpty(XmlPath))
                {
                    XmlPath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }


                if (System.IO.File.Exists(XmlPath))
                {
                    // ReadXml loads every table in the file. Writing dsproxy back at the end
                    // therefore preserves the SQL and tenant tables that this method never
                    // touches.
                    dsproxy.ReadXml(XmlPath);
                    if (dsproxy.Tables.Contains("tblProxyServerSettings"))
                    {
                       tblPSettings = dsproxy.Tables["tblProxyServerSettings"];
                       try
                       {
                           // Files written before these columns existed would make the assignments
                           // to DataRetention and ModuleListing below throw. Adding the columns
                           // first avoids that. DontShowDialog is added but never assigned here,
                           // so the new row leaves it empty.
                           if (!tblPSettings.Columns.Contains("DataRetention"))
                           {
                               ProxyServerSettings = new DataColumn("DataRetention");
                               tblPSettings.Columns.Add(ProxyServerSettings);
                           }
                           if (!tblPSettings.Columns.Contains("ModuleListing"))
                           {
                               ProxyServerSettings = new DataColumn("ModuleListing");
                               tblPSettings.Columns.Add(ProxyServerSettings);
                           }
                           if (!tblPSettings.Columns.Contains("DontShowDialog"))
                           {
                               ProxyServerSettings = new DataColumn("DontShowDialog");
                               tblPSettings.Columns.Add(ProxyServerSettings);
                           }
                       }
                       catch
                       {

                       }
                    }
                    else
                    {
                        // The file exists but has no proxy table, so the freshly built table is
                        // attached to give the new row somewhere to live.
                        dsproxy.Tables.Add(tblPSettings);
                    }
                }
                else
                {
                    // With no file, the DataSet holds only this table, and WriteXml creates a file
                    // containing just the proxy settings.
                    dsproxy.Tables.Add(tblPSettings);
                }

                // Clearing the table keeps at most one proxy row. The readers loop over every row
                // and keep the values of the last one, so a single row keeps their result
                // unambiguous.
                if (tblPSettings != null && tblPSettings.Rows.Count > 0)
                {
                    tblPSettings.Rows.Clear();
                }

                drPSettings = tblPSettings.NewRow();
                drPSettings["ProxyKind"] = ProxyKind;
                drPSettings["ProxyAddress"] = ProxyAddress;
                drPSettings["ProxyPort"] = ProxyPort;
                drPSettings["ProxyExceptions"] = ProxyExceptions;
                drPSettings["ProxyByPassLocal"] = ProxyByPassLocal;
                drPSettings["CredentialKind"] = CredentialKind;
                drPSettings["ProfileName"] = ProfileName;
                // The decimal is stored as text. GetProxyServerSettingsFromXML and
                // GetDataRetention turn it back into a number with decimal.Parse, so it must stay
                // parseable, for example "30".
                drPSettings["DataRetention"] = UDMin.Value.ToString();
                // The module listing is stored as the literal "all" when rdbAllMOdules is checked
                // and as "licensed" otherwise.
                if (rdbAllMOdules.Checked == true)
                {
                    drPSettings["ModuleListing"] = "all";
                }
                else
                {
                    drPSettings["ModuleListing"] = "licensed";
                }
                // The columns are untyped string columns, so these booleans are stored and read
                // back as the text "True" or "False".
                drPSettings["CurrentCredential"] = CurrentCredential;
                drPSettings["SpecificCredential"] = SpecificCredential;

                tblPSettings.Rows.Add(drPSettings);
                // AcceptChanges marks the rows unchanged. WriteXml without a DiffGram mode writes
                // the current values either way.
                dsproxy.AcceptChanges();
                dsproxy.WriteXml(XmlPath);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the method returns normally.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToXmlProxyServerSettings", ex.Message);
            }
        }
        #endregion

        #region "profile manager data retention"
        /// <summary>
        /// Loads ProfileDescription.XML from the application path and returns the rows of its
        /// tblProfileDescription table. It returns null when the file is missing, when the table is
        /// missing or empty, or when reading fails. The two columns defined below are used only if
        /// no file is read, because a successful read replaces the table.
        /// </summary>
        public DataRowCollection GetProfilesDescriptionFromXML()
        {
            System.Data.DataSet dsprofileList = new DataSet();
            DataTable tblSQLProfileList = new DataTable("tblProfileDescription");
            // The path starts empty and nothing else sets it, so the check below always resolves
            // it to ProfileDescription.XML in the application path.
            string ProfileDescpath = "";
            DataRowCollection drprofileDesc = null;
            try
            {
                if (string.IsNullOrEmpty(ProfileDescpath))
                {
                    ProfileDescpath = Common.ApplicationPath("ProfileDescription.XML");
                }
                tblSQLProfileList.Columns.Clear();

                tblSQLProfileList.Columns.Add("Profile Name", System.Type.GetType("System.String"));
                tblSQLProfileList.Columns.Add("Description", System.Type.GetType("System.String"));

                if (System.IO.File.Exists(ProfileDescpath))
                {
                    dsprofileList.ReadXml(ProfileDescpath);
                    // The DataSet indexer returns null when the file has no table of this name,
                    // and the method then returns null.
                    tblSQLProfileList = dsprofileList.Tables["tblProfileDescription"];
                    if (tblSQLProfileList != null && tblSQLProfileList.Rows.Count > 0)
                    {
                        drprofileDesc = tblSQLProfileList.Rows;
                        return drprofileDesc;
                    }
                }
                return drprofileDesc;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetProfilesDescriptionFromXML", ex.Message);
                drprofileDesc = null;
                return drprofileDesc;
            }
            finally
            {
                if (tblSQLProfileList != null)
                {
                    tblSQLProfileList.Dispose();
                    dsprofileList.Dispose();
                }
            }
        }
        #endregion

        #region "GetSqlServerSettings"
        /// <summary>
        /// Fills the ref parameters from tblSQLServerSettings and returns true when that table has
        /// at least one row. Each row overwrites the outputs, so the last row wins. Password is
        /// read from the stored profile only when the database type is SQL and a profile exists;
        /// otherwise the caller's Password value is left unchanged. Any exception is logged and the
        /// method returns false, with the outputs possibly half filled.
        /// </summary>
        public bool GetSqlServerSettingsFromXML(string XMLFilePath, ref short Authenticationmode, ref string ServerName, ref string UserName,
            ref string Password, ref short DBType)
        {
            bool status = false;
            DataSet dsExch = new DataSet();
            // This predefined schema is replaced by the loaded table whenever the file exists.
            DataTable tblExchServerSettings = new DataTable("tblSQLServerSettings");
            DataColumn SqlServerSettings = new DataColumn("DBType");
            tblExchServerSettings.Columns.Add(SqlServerSettings);
            SqlServerSettings = new DataColumn("SqlServerName");
            tblExchServerSettings.Columns.Add(SqlServerSettings);
            SqlServerSettings = new DataColumn("AuthenticationMode");
            tblExchServerSettings.Columns.Add(SqlServerSettings);
            SqlServerSettings = new DataColumn("UserName");
            tblExchServerSettings.Columns.Add(SqlServerSettings);
            try
            {
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                if (System.IO.File.Exists(XMLFilePath))
                {
                    dsExch.ReadXml(XMLFilePath);
                    tblExchServerSettings = dsExch.Tables["tblSQLServerSettings"];
                    if (tblExchServerSettings != null && tblExchServerSettings.Rows.Count > 0)
                    {
                        foreach (DataRow dr in tblExchServerSettings.Rows)
                        {
                            // The text "0" maps to DBExpress and "1" maps to SQL. Anything else,
                            // including an empty value, also maps to DBExpress.
                            if (dr["DBType"].ToString() == "0")
                            {
                                DBType = (short)DBTypes.DBExpress;
                            }
                            else if (dr["DBType"].ToString() == "1")
                            {
                                DBType = (short)DBTypes.SQL;
                            }
                            else
                            {
                                //by default DbExpress 
                                DBType = (short)DBTypes.DBExpress;
                            }

                            ServerName = dr["SqlServerName"].ToString();

                            // Only the text "0" selects Windows authentication. Any other value,
                            // such as "1" or an empty cell, selects SQL authentication.
                            if (dr["AuthenticationMode"].ToString() == "0")
                            {
                                Authenticationmode = (short)AuthenticationMode.WindowsAuthentication;
                            }
                            else
                            {
                                Authenticationmode = (short)AuthenticationMode.SQLAuthentication;
                            }

                            UserName = dr["UserName"].ToString();

                            if (DBType == (short)DBTypes.SQL)
                            {
                                // The password is never read from the XML. It comes from the
                                // profile store, keyed by the UserName just read. When no profile
                                // exists the case is only logged, and Password keeps whatever
                                // value it had before.
                                if (ProfileManagerBase.IsProfileExist(UserName))
                                {
                                    // This is an explicit cast, so any other credential type
                                    // throws InvalidCastException, which the catch below turns
                                    // into a false result.
                                    NetworkCredential np = (NetworkCredential) ProfileManagerBase.GetNetworkCredentials(UserName);
                                    Password = np.Password;
                                    np = null;
                                }
                                else
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "Stored profile for the Sqlusername '" + UserName + "' not available.", new object[0]);
                                }
                            }
                            
                        }
                        // The method returns true even when the profile lookup failed, as long as
                        // at least one row was read.
                        status = true;
                    }
                }
                // The result is false when the file is missing or when the SQL table is absent or
                // empty.
                return status;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSqlServerSettingsFromXML", ex.Message);
                status = false;
                return status;
            }
            finally
            {
                if (tblExchServerSettings != null)
                {
                    tblExchServerSettings.Dispose();
                    dsExch.Dispose();
                }
            }
        }
        #endregion

        #region "GetProxyServerSettings"
        /// <summary>
        /// Copies the proxy row into the ref parameters and also sets UDMin from DataRetention. It
        /// returns true once at least one row has been read without error. Because every row
        /// overwrites the outputs, the last row wins. WriteToXmlProxyServerSettings keeps only one
        /// row, so normally there is just one.
        /// </summary>
        public bool GetProxyServerSettingsFromXML(string XMLFilePath, ref short ProxyKind, ref short CredentialKind, ref string ProxyAddress, ref string ProxyPort,
            ref string ProxyExceptions, ref string ProxyByPassLocal, ref string ProfileName, ref string CurrentCredetial, ref string SpecificCredential)
        {
            bool status = false;
            DataSet dsExch = new DataSet();
            DataTable tblExchPServerSettings = new DataTable("tblProxyServerSettings");
            DataColumn ExchPServerSettings = new DataColumn("ProxyKind");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProxyAddress");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProxyPort");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProxyExceptions");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProxyByPassLocal");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("CredentialKind");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProfileName");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("CurrentCredential");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("SpecificCredential");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("DataRetention");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            try
            {
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                if (System.IO.File.Exists(XMLFilePath))
                {
                    dsExch.ReadXml(XMLFilePath);
                    // A missing proxy table gives null here, and the method returns false without
                    // changing any ref parameter.
                    tblExchPServerSettings = dsExch.Tables["tblProxyServerSettings"];
                    if (tblExchPServerSettings != null && tblExchPServerSettings.Rows.Count > 0)
                    {
                        foreach (DataRow dr in tblExchPServerSettings.Rows)
                        {
                            // The text "0" gives 0 and "1" gives 1. Any other text, including an
                            // empty cell, gives 2.
                            if (dr["ProxyKind"].ToString() == "0")
                            {
                                ProxyKind = 0;
                            }
                            else if (dr["ProxyKind"].ToString() == "1")
                            {
                                ProxyKind = 1;
                            }
                            else
                            {
                                ProxyKind = 2;
                            }

                            ProxyAddress = dr["ProxyAddress"].ToString();
                            ProxyPort = dr["ProxyPort"].ToString();
                            ProxyExceptions = dr["ProxyExceptions"].ToString();
                            ProxyByPassLocal = dr["ProxyByPassLocal"].ToString();
                            ProfileName = dr["ProfileName"].ToString();
                            // An empty or non-numeric DataRetention makes decimal.Parse throw, and
                            // so does a missing column, where the indexer throws. Either way the
                            // catch returns false, with ProxyKind through ProfileName already
                            // assigned and the later outputs left untouched.
                            UDMin.Value = decimal.Parse(dr["DataRetention"].ToString());
                            // Only the text "0" gives credential kind 0. Anything else gives 1.
                            if (dr["CredentialKind"].ToString() == "0")
                            {
                                CredentialKind = 0;
                            }
                            else
                            {
                                CredentialKind = 1;
                            }

                            // These are returned as the raw stored text, normally "True" or
                            // "False", and the caller must interpret them.
                            CurrentCredetial = dr["CurrentCredential"].ToString();

                            SpecificCredential = dr["SpecificCredential"].ToString();

                        }
                        status = true;
                    }
                }
                return status;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetProxyServerSettingsFromXML", ex.Message);
                status = false;
                return status;
            }
            finally
            {
                if (tblExchPServerSettings != null)
                {
                    tblExchPServerSettings.Dispose();
                    dsExch.Dispose();
                }
            }
        }
        #endregion

        #region "GetDataRetention"
        /// <summary>
        /// Reads only DataRetention from tblProxyServerSettings into UDMin, using the same load and
        /// fallback path as GetProxyServerSettingsFromXML. It returns true when at least one row
        /// parsed. It returns false for a missing file, a missing or empty table, or a value that
        /// decimal.Parse rejects.
        /// </summary>
        public bool GetDataRetention(string XMLFilePath)
        {
            bool status = false;
            DataSet dsExch = new DataSet();
            DataTable tblExchPServerSettings = new DataTable("tblProxyServerSettings");
            DataColumn ExchPServerSettings = new DataColumn("ProxyKind");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProxyAddress");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProxyPort");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProxyExceptions");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProxyByPassLocal");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("CredentialKind");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("ProfileName");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("CurrentCredential");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("SpecificCredential");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            ExchPServerSettings = new DataColumn("DataRetention");
            tblExchPServerSettings.Columns.Add(ExchPServerSettings);
            try
            {
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                if (System.IO.File.Exists(XMLFilePath))
                {
                    dsExch.ReadXml(XMLFilePath);
                    tblExchPServerSettings = dsExch.Tables["tblProxyServerSettings"];
                    if (tblExchPServerSettings != null && tblExchPServerSettings.Rows.Count > 0)
                    {
                        foreach (DataRow dr in tblExchPServerSettings.Rows)
                        {
                            UDMin.Value = decimal.Parse(dr["DataRetention"].ToString());
                        }
                        status = true;
                    }
                }
                return status;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDataRetention", ex.Message);
                status = false;
                return status;
            }
            finally
            {
                if (tblExchPServerSettings != null)
                {
                    tblExchPServerSettings.Dispose();
                    dsExch.Dispose();
                }
            }
        }
        #endregion
        #region "Get Exchange server settings (one tenant)"
        /// <summary>
        /// Loads tenant rows from tblExchServerSettings into a new table bound to
        /// dgvTentantsdetials, without the URL column. For each row with a non-empty UserName it
        /// also writes the user, a masked password and a connection status into the last row of
        /// dgConnections. It returns true when at least one tenant row exists; missing data or any
        /// exception gives false.
        /// </summary>
        public bool GetExchangeServerSettingsFromXml(string XMLFilePath)
        {
            bool status = false;
            try
            {
                string UserName = string.Empty;
                DataSet dsExch = new DataSet();
                DataTable tblExchServerSettings = new DataTable("tblExchServerSettings");
                DataColumn ExchServerSettings = new DataColumn("TenantName");
                tblExchServerSettings.Columns.Add(ExchServerSettings);
                ExchServerSettings = new DataColumn("UserName");
                tblExchServerSettings.Columns.Add(ExchServerSettings);
                ExchServerSettings = new DataColumn("URL");
                tblExchServerSettings.Columns.Add(ExchServerSettings);
                ExchServerSettings = new DataColumn("Description");
                tblExchServerSettings.Columns.Add(ExchServerSettings);

                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                if (System.IO.File.Exists(XMLFilePath))
                {
                    dsExch.ReadXml(XMLFilePath);
                    tblExchServerSettings = dsExch.Tables["tblExchServerSettings"];

                    if (tblExchServerSettings != null && tblExchServerSettings.Rows.Count > 0)
                    {
                        // A separate table holds only the columns shown in the grid, so the grid
                        // is not bound to the loaded DataSet.
                        DataTable dst = new DataTable();
                        dst.Columns.Add("TenantName");
                        dst.Columns.Add("UserName");
                        dst.Columns.Add("Description");
                        foreach (DataRow dr in tblExchServerSettings.Rows)
                        {
                            DataRow dr1 = dst.NewRow();
                            dr1["TenantName"] = dr["TenantName"].ToString();
                            dr1["UserName"] = dr["UserName"].ToString();
                            dr1["Description"] = dr["Description"].ToString();
                            dst.Rows.Add(dr1);
                            dst.AcceptChanges();

                            UserName = dr["UserName"].ToString();
                            if (!string.IsNullOrEmpty(UserName))
                            {
                                // Every tenant writes into the same last row, at index RowCount -
                                // 1, so with several users the last non-empty user is the one left
                                // in dgConnections. If dgConnections has no rows the index is -1,
                                // the access throws, and the catch returns false.
                                dgConnections.Rows[dgConnections.RowCount - 1].Cells[0].Value = UserName;
                                if (ProfileManagerBase.IsProfileExist(UserName))
                                {
                                    NetworkCredential np = (NetworkCredential) ProfileManagerBase.GetNetworkCredentials(UserName);
                                    dgConnections.Rows[dgConnections.RowCount - 1].Cells[1].Value = "***********";
                                    // The grid shows a fixed mask while the real password is kept
                                    // in the cell's Tag. Setting np.Password to null afterwards
                                    // clears only the credential object; the Tag still holds the
                                    // string.
                                    dgConnections.Rows[dgConnections.RowCount - 1].Cells[1].Tag = np.Password;
                                    np.Password = null;
                                }
                                else
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeServerSettingsFromXml", "Stored profile for the username '" + UserName + "' not available.");
                                }
                                // ConStatus is form-level state. It is defaulted only when empty,
                                // so a status set elsewhere is kept, although it is still painted
                                // red.
                                if (string.IsNullOrEmpty(ConStatus))
                                {
                                    ConStatus = "Not Connected";
                                }

                                dgConnections.Rows[dgConnections.RowCount - 1].Cells[2].Value = ConStatus;
                                dgConnections.Rows[dgConnections.RowCount - 1].Cells[2].Style.ForeColor = Color.Red;
                            }
                        }

                        dgvTentantsdetials.DataSource = dst;

                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeServerSettingsFromXml", ex.Message);
                status = false;
            }
            return status;
        }
        #endregion

        #region "Get Exchange server settings"
        /// <summary>
        /// Builds a dictionary that maps each CredValues entry to its stored password, using an
        /// empty string when no profile exists. It returns true when the table has rows. On return
        /// UserName and Password hold the last row's values. The dictionary is replaced only when
        /// rows exist, so otherwise the caller's dictionary is left as it was.
        /// </summary>
        public bool GetExchangeServerSettingsFromXmlEx(string XMLFilePath, ref Dictionary<string, string> dicCredValues, ref string UserName, ref string Password)
        {
            bool status = false;
            try
            {
                // The outputs are reset first so that a missing file or table returns empty
                // strings rather than the caller's old values.
                UserName = string.Empty;
                Password = string.Empty;
                DataSet dsExch = new DataSet();
                DataTable tblExchServerSettings = new DataTable("tblExchServerSettings");
                DataColumn ExchServerSettings = new DataColumn("CredValues");
                tblExchServerSettings.Columns.Add(ExchServerSettings);
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                }
                if (System.IO.File.Exists(XMLFilePath))
                {
                    dsExch.ReadXml(XMLFilePath);
                    tblExchServerSettings = dsExch.Tables["tblExchServerSettings"];
                    if (tblExchServerSettings != null && tblExchServerSettings.Rows.Count > 0)
                    {
                        dicCredValues = new Dictionary<string, string>();
                        foreach (DataRow dr in tblExchServerSettings.Rows)
                        {
                            UserName = dr["CredValues"].ToString();
                            if (ProfileManagerBase.IsProfileExist(UserName))
                            {
                                NetworkCredential np = (NetworkCredential) ProfileManagerBase.GetNetworkCredentials(UserName);
                                Password = np.Password;
                                // Dictionary.Add throws on a repeated user name. The catch then
                                // logs and returns false, leaving the dictionary holding only the
                                // entries added before the duplicate.
                                dicCredValues.Add(UserName, Password);
                                np.Password = null;

                            }
                            else
                            {
                                dicCredValues.Add(UserName, "");
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeServerSettingsFromXmlEx", "Stored profile for the username '" + UserName + "' not available.");
                            }
                        }
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeServerSettingsFromXmlEx", ex.Message);
                status = false;
            }
            return status;
        }
        #endregion

        /// <summary>
        /// The handler ignores the new Checked state, so it disables gpsql both when this button is
        /// checked and when it is unchecked.
        /// </summary>
        private void rbtmsaccss_CheckedChanged(object sender, EventArgs e)
        {
            gpsql.Enabled = false;
        }

        /// <summary>
        /// The handler ignores the new Checked state, so it enables gpsql whenever this button's
        /// state changes in either direction.
        /// </summary>
        private void rbtsql_CheckedChanged(object sender, EventArgs e)
        {
            gpsql.Enabled = true;
        }
        /// <summary>
        /// The handler ignores the new Checked state and disables pnlProfile on every change of
        /// this button.
        /// </summary>
        private void rbtLogonCred_CheckedChanged(object sender, EventArgs e)
        {
            pnlProfile.Enabled = false;
        }
       /// <summary>
       /// Opens frmTenant in add mode. dicTentdetails is copied from the dialog whatever the dialog
       /// result. GetTenantDetailsFromXml runs only after OK, but the grid is always rebuilt, and
       /// the edit and delete buttons are enabled only while the grid has rows.
       /// </summary>
       private void toolStripButton1_Click(object sender, EventArgs e)
        {
            frmTenant objtnt = new frmTenant();
            objtnt.WMode = (short)frmTenant.WorkMode.Add;
            objtnt.ShowDialog(this);
            dicTentdetails = objtnt.dicTenantdetails;
            if (objtnt.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                GetTenantDetailsFromXml("");
                dgvTentantsdetials.Select();
                dgvTentantsdetials.Focus();
            }
            objtnt.Dispose();
            LoadTenantsinGrid();
            if (dgvTentantsdetials != null)
            {
                if (dgvTentantsdetials.Rows.Count > 0)
                {
                    ToggleButtons(true);
                }
                else
                {
                    ToggleButtons(false);
                }
            }
            else
            {
                ToggleButtons(false);
            }
        }
        /// <summary>
        /// Does nothing without a selected grid row. The first cell of that row, the tenant name,
        /// is passed to the dialog before it opens, and the grid is rebuilt afterwards whatever the
        /// dialog result.
        /// </summary>
        private void tpbtnedit_Click(object sender, EventArgs e)
        {
            if (dgvTentantsdetials.SelectedRows.Count == 0)
            {
                return;
            }
            frmTenant objtnt = new frmTenant();
            // EditModeTenantName is a static field on frmTenant, not an instance member, so it
            // must be set before ShowDialog, and it stays set after the dialog closes.
            frmTenant.EditModeTenantName = dgvTentantsdetials.SelectedRows[0].Cells[0].Value.ToString();
            objtnt.WMode = (short)frmTenant.WorkMode.Edit;
            objtnt.ShowDialog(this);
            dicTentdetails = objtnt.dicTenantdetails;
            if (objtnt.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                GetTenantDetailsFromXml("");
                dgvTentantsdetials.Focus();
            }
            LoadTenantsinGrid();
            objtnt.Dispose();
        }
        /// <summary>
        /// Deletes the selected tenant after a Yes confirmation. It removes every grid row whose
        /// first cell matches, calls Remove for the tenant, and rebuilds the grid from the file.
        /// With no selection it shows a warning, and with an empty grid it does nothing.
        /// </summary>
        private void tsbtndelete_Click(object sender, EventArgs e)
        {
            if (dgvTentantsdetials != null && dgvTentantsdetials.Rows.Count > 0)
            {
                if (dgvTentantsdetials.SelectedRows.Count > 0)
                {
                    // The first column holds the tenant name in the layouts built by
                    // LoadTenantsinGrid and GetExchangeServerSettingsFromXml, despite the variable
                    // name.
                    string username = dgvTentantsdetials.SelectedRows[0].Cells[0].Value.ToString();

                    if (MessageBox.Show("Do you want to delete '" + username + "' from the list?", "Delete Tenant", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // This runs before Remove, which receives Valuestore.UserName and
                        // Valuestore.Url as they stand after this call.
                        GetTenantDetails(username, 1);

                        // The query is deferred. ToList builds a separate list, so the loop below
                        // removes rows without enumerating the grid's own row collection while it
                        // changes.
                        var n = from nde in dgvTentantsdetials.Rows.Cast<DataGridViewRow>()
                                where nde.Cells[0].Value.ToString() == username
                                select nde;
                        if (n.ToList().Count > 0)
                        {
                            foreach (DataGridViewRow drv in n.ToList())
                            {
                                dgvTentantsdetials.Rows.Remove(drv);
                            }
                        }

                        Remove(username, Valuestore.UserName, Valuestore.Url, "");

                        // The rebuild rereads the file, so the grid ends up showing whatever
                        // Remove left stored.
                        LoadTenantsinGrid();
                    }
                    if (dgvTentantsdetials.Rows.Count <= 0)
                    {
                        ToggleButtons(false);
                    }
                }
                else
                {
                    MessageBox.Show("Select a Tenat settings to delete", "Delete Tenant", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        /// <summary>
        /// Rebuilds dgvTentantsdetials and the three tenant drop-downs from tblExchServerSettings,
        /// then restores each earlier selection whose index is still valid. When the file is
        /// missing or holds no tenant it opens the add dialog, and on OK it calls itself again,
        /// repeating until a tenant exists or the user cancels. Any exception outside the inner try
        /// blocks is logged and leaves the controls partly rebuilt.
        /// </summary>
        private void LoadTenantsinGrid()
        {
            try
            {
                // The selected indexes are captured before Items.Clear below resets each drop-down
                // to -1.
                int dsptenant = drpTenantName.SelectedIndex;
                int dsptsalp = drpSPTenantName.SelectedIndex;
                int dspODtnt = drpODTenantName.SelectedIndex;

                string XmlPath = Common.ApplicationPath("ServerSettings.XML");

                System.Data.DataSet dsTntsettings = new DataSet();
                drpTenantName.Items.Clear();
                drpSPTenantName.Items.Clear();
                drpODTenantName.Items.Clear();
                if (string.IsNullOrEmpty(XmlPath))
                {
                    XmlPath = Common.ApplicationPath("ServerSettings.XML");
                }
                if (System.IO.File.Exists(XmlPath))
                {
                    dsTntsettings.ReadXml(XmlPath);


                    DataTable tblExchServerSettings = dsTntsettings.Tables["tblExchServerSettings"];

                    if (tblExchServerSettings != null && tblExchServerSettings.Rows.Count > 0)
                    {
                        // The grid is unbound before clearing, because rows of a data-bound
                        // DataGridView cannot be cleared directly.
                        dgvTentantsdetials.DataSource = null;
                        dgvTentantsdetials.Columns.Clear();
                        dgvTentantsdetials.Rows.Clear();
                        DataTable dst = new DataTable();
                        dst.Columns.Add("Tenant Name");
                        dst.Columns.Add("User Name");
                        dst.Columns.Add("Description");
                        dst.Columns.Add("Authentication");

                        foreach (DataRow dr in tblExchServerSettings.Rows)
                        {
                            DataRow dr1 = dst.NewRow();
                            dr1["Tenant Name"] = dr["TenantName"].ToString();
                            drpTenantName.Items.Add(dr["TenantName"].ToString());
                            drpSPTenantName.Items.Add(dr["TenantName"].ToString());
                            drpODTenantName.Items.Add(dr["TenantName"].ToString());

                            dr1["User Name"] = dr["UserName"].ToString();
                            dr1["Description"] = dr["Description"].ToString();

                            // The default covers rows whose Authentication is empty and files with
                            // no Authentication column. In that case the indexer throws, the
                            // exception is ignored, and "Single Factor Authentication" stays in
                            // place.
                            dr1["Authentication"] = "Single Factor Authentication";
                            try
                            {
                                dr1["Authentication"] = dr["Authentication"].ToString();


                                if (String.IsNullOrEmpty(dr["Authentication"].ToString()))
                                {
                                    dr1["Authentication"] = "Single Factor Authentication";
                                }
                            }
                            catch
                            {
                                //Ignored
                            }

                            dst.Rows.Add(dr1);
                        }

                        dgvTentantsdetials.DataSource = dst;

                        // Each non-empty list first selects its first item. The restore step below
                        // may then move it back to the earlier selection.
                        if (drpTenantName.Items.Count > 0)
                        {
                            drpTenantName.SelectedIndex = 0;
                        }
                        if (drpSPTenantName.Items.Count > 0)
                        {
                            drpSPTenantName.SelectedIndex = 0;
                        }
                        if (drpODTenantName.Items.Count > 0)
                        {
                            drpODTenantName.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // The table exists but has no tenant rows, so the add dialog opens. On OK
                        // the recursive call rebuilds everything, and after the dialog the buttons
                        // are toggled according to the grid's row count.
                        frmTenant objtnt = new frmTenant();
                        objtnt.WMode = (short)frmTenant.WorkMode.Add;
                        objtnt.ShowDialog(this);
                        dicTentdetails = objtnt.dicTenantdetails;
                        if (objtnt.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            GetTenantDetailsFromXml("");
                            dgvTentantsdetials.Select();
                            dgvTentantsdetials.Focus();
                            LoadTenantsinGrid();
                        }
                        objtnt.Dispose();
                        if (dgvTentantsdetials != null)
                        {
                            if (dgvTentantsdetials.Rows.Count > 0)
                            {
                                ToggleButtons(true);
                            }
                            else
                            {
                                ToggleButtons(false);
                            }
                        }
                        else
                        {
                            ToggleButtons(false);
                        }
                    }
                    // An earlier index is restored only if it still fits the new list. For
                    // example, index 3 with only two items leaves the selection at 0, while index
                    // 1 with two items restores 1.
                    if (dsptenant != -1)
                    {
                        try
                        {
                            if (dsptenant <= (drpTenantName.Items.Count - 1))
                            {
                                drpTenantName.SelectedIndex = dsptenant;
                            }
                        }
                        catch(Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "loadtenantsingrid", ex.Message);
                        }
                    }
                    if (dsptsalp != -1)
                    {
                        try
                        {
                            if (dsptsalp <= (drpSPTenantName.Items.Count - 1))
                            {
                                drpSPTenantName.SelectedIndex = dsptsalp;
                            }
                        }
                        catch(Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "loadtenantsingrid", ex.Message);
                        }
                    }
                    if (dspODtnt != -1)
                    {
                        try
                        {
                            if (dspODtnt <= (drpODTenantName.Items.Count - 1))
                            {
                                drpODTenantName.SelectedIndex = dspODtnt;
                            }
                        }
                        catch(Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "loadtenantsingrid", ex.Message);
                        }
                    }
                }
                else
                {
                    // No settings file exists, so the add-tenant flow runs exactly as for an empty
                    // table.
                    frmTenant objtnt = new frmTenant();
                    objtnt.WMode = (short)frmTenant.WorkMode.Add;
                    objtnt.ShowDialog(this);
                    dicTentdetails = objtnt.dicTenantdetails;
                    if (objtnt.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        GetTenantDetailsFromXml("");
                        dgvTentantsdetials.Select();
                        dgvTentantsdetials.Focus();
                        LoadTenantsinGrid();
                    }
                    objtnt.Dispose();
                    if (dgvTentantsdetials != null)
                    {
                        if (dgvTentantsdetials.Rows.Count > 0)
                        {
                            ToggleButtons(true);
                        }
                        else
                        {
                            ToggleButtons(false);
                        }
                    }
                    else
                    {
                        ToggleButtons(false);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "loadtenantsingrid()", ex.Message);
            }
        }
        /// <summary>
        /// Although attached to a TreeView event, this handler reads the first selected row of
        /// dgvTentantsdetials and needs at least one selected row. A non-empty first cell is passed
        /// to GetTenantDetails with 0 as the second argument.
        /// </summary>
        private void tvTenants_AfterSelect(object sender, TreeViewEventArgs e)
        {
           
            if (dgvTentantsdetials != null)
            {
                 if (!string.IsNullOrEmpty(dgvTentantsdetials.SelectedRows[0].Cells[0].Value.ToString()))
                {
                    
                    GetTenantDetails(dgvTentantsdetials.SelectedRows[0].Cells[0].Value.ToString(), 0);
                }
            }
                                   
        }
     
       
        /// <summary>
        /// Rebuilds RecentSites.xml in the error-log folder. It copies each mapping returned by
        /// LoadSites(false) into a new list, adds the current site when it is not already listed,
        /// and serializes the list, overwriting the file. Failures are only logged.
        /// </summary>
        private void WriteRecentSites()
        {
            try
            {
                List<SPOnlineReporter.RecentSitesMapping> recentSitesMapping = LoadSites(false);
                SPOnlineReporter.RecentSitesMappingList mappingSettings = new SPOnlineReporter.RecentSitesMappingList();

                foreach (SPOnlineReporter.RecentSitesMapping mappingRecent in recentSitesMapping)
                {
                    // Each mapping is copied field by field, so only Url, Authentication, Username
                    // and TenantName reach the written list.
                    SPOnlineReporter.RecentSitesMapping mappingNew = new SPOnlineReporter.RecentSitesMapping();

                    mappingNew.Url = mappingRecent.Url;
                    mappingNew.Authentication = mappingRecent.Authentication;
                    mappingNew.Username = mappingRecent.Username;
                    mappingNew.TenantName = mappingRecent.TenantName;

                    mappingSettings.mappingDetails.Add(mappingNew);
                }

                // The current site counts as present when both the trimmed URL and the
                // authentication text match; user and tenant are not compared. For example, a
                // stored entry with the same URL and authentication but another user blocks the
                // new entry, and the stored user is kept.
                if (recentSitesMapping.Cast<SPOnlineReporter.RecentSitesMapping>().Where(mappingRecent => mappingRecent.Url == drpSPURL.Text.Trim() && mappingRecent.Authentication == drpSPAuthentication.Text).ToList().Count == 0)
                {
                    SPOnlineReporter.RecentSitesMapping currMapping = new SPOnlineReporter.RecentSitesMapping();

                    currMapping.Url = drpSPURL.Text.Trim();
                    currMapping.Authentication = drpSPAuthentication.Text;
                    currMapping.Username = drpSPUserName.Text;
                    currMapping.TenantName = drpSPTenantName.Text;

                    mappingSettings.mappingDetails.Add(currMapping);
                }

                //Write the mappings to RecentSites.xml
                System.IO.DirectoryInfo folderP = System.IO.Directory.GetParent(ActiveErrorLogWriter.ErrorLogPath);
                // The folder containing the error-log path is created if it does not exist yet, so
                // the StreamWriter below can create the file.
                if (!System.IO.Directory.Exists(folderP.FullName))
                {
                    System.IO.Directory.CreateDirectory(string.Format("{0}", folderP.FullName));
                }
                // StreamWriter replaces any existing RecentSites.xml, so the file always holds
                // exactly the list built above.
                using (System.IO.StreamWriter wr = new System.IO.StreamWriter(folderP.FullName + (@"\RecentSites.xml")))
                {
                    System.Xml.Serialization.XmlSerializer serializer =
                    new System.Xml.Serialization.XmlSerializer(typeof(SPOnlineReporter.RecentSitesMappingList));
                    serializer.Serialize(wr, mappingSettings);
                    wr.Close();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "WriteRecentSites", ex.Message);
            }
        }
                        
        #endregion
    }
}
