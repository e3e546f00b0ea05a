/*
 * Reads and writes the settings window's per-tenant configuration as XML files. Current tenant
 * names and site URLs are appended to CurrentSettings.xml in the error log's folder. Per-tenant
 * automatic mail addresses are kept in AutoMails.xml: WriteAutoMails first has RemoveAutoMails
 * delete the tenant's rows, then re-reads the file through GetAutoMails and writes it back with
 * the list box contents added. GetTenantDetails copies tenant rows from ServerSettings.XML into
 * Valuestore and the form, and the validators check form fields. ProcessStatus_ProcessStart runs
 * the work for each named progress step, sharing state with the rest of the window through
 * Valuestore and instance fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.ComponentModel;
using System.Security;
using Microsoft.Win32;

using System.Xml.Linq;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using SPOnlineReporter.UserControls;
using System.Data.SqlClient;
using SPOnlineReporter;
using MailSuite.Support;
using System.Windows.Threading;
using System.Net;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Data.SQLite;
using Pelvera.Office.Application.Security;
using System.Management.Automation;
using System.Data.OleDb;
using System.Linq.Expressions;
using Microsoft.Identity.Client;

namespace IxneVio.Settings
{
    /// <summary>
    /// Interaction logic for ConfigSettings.xaml
    /// </summary>
    public partial class ConfigSettings : Window
    {
        #region Write Current Settings
        /// <summary>
        /// Rebuilds the full settings list from LoadCurrentSettings(false) and appends one entry
        /// for the current session. It then overwrites CurrentSettings.xml, so each call grows the
        /// file by one entry and the newest entry is always last. Any exception is logged under
        /// ModuleName and nothing is rethrown.
        /// </summary>
        private void WriteCurrentSettings()
        {
            string methodName = "WriteCurrentSettings";
            try
            {
                // Only TenantName, SPTenantName, ODTenantName, SPUrl and ODUrl are copied into the
                // new objects that get serialized.
                List<CurrentSettings> tempcurrList = LoadCurrentSettings(false);
                CurrentSettingsList currentsettings = new CurrentSettingsList();
                foreach (CurrentSettings m in tempcurrList)
                {
                    CurrentSettings tempcurr = new CurrentSettings();
                    tempcurr.TenantName = m.TenantName;
                    tempcurr.SPTenantName = m.SPTenantName;
                    tempcurr.ODTenantName = m.ODTenantName;
                    tempcurr.SPUrl = m.SPUrl;
                    tempcurr.ODUrl = m.ODUrl;
                    currentsettings.settingDetails.Add(tempcurr);
                }
                // Each null source value becomes "" so the appended entry writes all five
                // elements. XmlSerializer leaves out an element whose string is null.
                CurrentSettings mapping = new CurrentSettings();
                if (Valuestore.TenantName != null)
                {
                    mapping.TenantName = Valuestore.TenantName;
                }
                else
                {
                    mapping.TenantName = "";
                }
                if (Valuestore.SPTenantName != null)
                {
                    mapping.SPTenantName = Valuestore.SPTenantName;
                }
                else
                {
                    mapping.SPTenantName = "";
                }
                if (Valuestore.ODTenantName != null)
                {
                    mapping.ODTenantName = Valuestore.ODTenantName;
                }
                else
                {
                    mapping.ODTenantName = "";
                }
                // The site URL comes from ReportViewer.SiteUrlTextBox, a member read through the
                // type, not from a control on this window.
                if (SPOnlineReporter.UserControls.ReportViewer.SiteUrlTextBox != null)
                {
                    mapping.SPUrl = ReportViewer.SiteUrlTextBox;
                }
                else
                {
                    mapping.SPUrl = "";
                }
                if (Valuestore.PersonalURL != null)
                {
                    mapping.ODUrl = Valuestore.PersonalURL;
                }
                else
                {
                    mapping.ODUrl = "";
                }

                currentsettings.settingDetails.Add(mapping);
                // Every XML file in this region sits in the folder that holds the error log file.
                // Directory.GetParent returns that folder, and the missing-folder case is created
                // before writing.
                DirectoryInfo path = Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath);
                if (!Directory.Exists(path.FullName))
                {
                    Directory.CreateDirectory(String.Format("{0}", path.FullName));
                }
                XmlSerializer formatter = new XmlSerializer(typeof(CurrentSettingsList));
                // StreamWriter opened this way replaces any existing CurrentSettings.xml rather
                // than appending to it.
                StreamWriter writer = new StreamWriter(path.FullName + "\\CurrentSettings.xml");
                formatter.Serialize(writer, currentsettings);
                writer.Close();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, so the stack trace is lost and the caller
                // cannot tell the write failed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }
        #endregion
        #region Get and Set AutoMail Ids
        //Load AutoMail Ids from XML
        private void LoadAutoMails(string tnName)
        {
            // Fills lstAutoMail with the mail ids stored for tnName. GetAutoMails supplies the
            // data, and the file is checked first because GetAutoMails logs an error when the file
            // is absent.
            try
            {
                // The list is cleared before the file check, so a missing file or a tenant with no
                // entries leaves it empty, with its visibility unchanged.
                lstAutoMail.Items.Clear();
                if (File.Exists(Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath).FullName + "\\AutoMails.xml"))
                {
                    // An empty tnName means the last entry of mappingsList, which holds at least
                    // one entry on this path. A null tnName does not match string.Empty, so it
                    // falls through, matches no records, and collapses the list.
                    if (tnName == string.Empty)
                    {
                        CurrentSettings mapping = mappingsList[mappingsList.Count - 1];
                        tnName = mapping.TenantName;
                    }
                    List<AutomatedMails> autoMailDetails = GetAutoMails();
                    // When the file holds no MailId records, neither branch below runs, so the
                    // list and button keep whatever visibility they had.
                    if (autoMailDetails.Cast<AutomatedMails>().ToList().Count != 0)
                    {
                        // Tenant names are compared exactly and case-sensitively here.
                        // RemoveAutoMails lowercases both sides, so stored "TenantA" is removed
                        // for "tenanta" but not listed for it.
                        var query = from mails in autoMailDetails.Cast<AutomatedMails>()
                                    where mails.AutoTenantName == tnName
                                    select mails;
                        if (query.ToList().Count != 0)
                        {
                            foreach (AutomatedMails result in query)
                            {
                                ListBoxItem chkItem = new ListBoxItem();
                                chkItem.Content = result.AutoMailId;
                                lstAutoMail.Items.Add(chkItem);
                            }
                            // The list and the remove button are shown only when at least one id
                            // exists for the tenant.
                            lstAutoMail.Visibility = Visibility.Visible;
                            removeAutoMailBtn.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            lstAutoMail.Visibility = Visibility.Collapsed;
                            removeAutoMailBtn.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "LoadAutoMails", ex.Message);
            }
        }
        //Remove AutoMail Ids from XML
        private void RemoveAutoMails()
        {
            // Deletes every AutoMails.xml row whose AutoTenantName equals Valuestore.TenantName,
            // ignoring case, and writes the remaining rows back. Nothing happens when the file
            // does not exist.
            try
            {
                DirectoryInfo path = Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath);
                if (File.Exists(path.FullName + "\\AutoMails.xml"))
                {
                    string strAutomailxmlpath = string.Empty;
                    DataSet ds = new DataSet();
                    // This two-column table is used only when ReadXml finds no MailId elements. It
                    // is then added to the DataSet, so the file is rewritten without any rows.
                    DataTable dtMailId = new DataTable("MailId");
                    dtMailId.Columns.Add("AutoTenantName", Type.GetType("System.String"));
                    dtMailId.Columns.Add("AutoMailId", Type.GetType("System.String"));
                    strAutomailxmlpath = path.FullName + "\\AutoMails.xml";
                    // DataSet.ReadXml infers tables from element names, so each MailId element
                    // becomes a row of a table named MailId.
                    ds.ReadXml(strAutomailxmlpath);
                    if (ds.Tables.Contains("MailId"))
                    {
                        dtMailId = ds.Tables["MailId"];
                    }
                    else
                    {
                        ds.Tables.Add(dtMailId);
                    }
                    // Matching rows are gathered first and removed afterwards. Removing inside the
                    // index loop would shift later rows down and skip them.
                    int count = dtMailId.Rows.Count;
                    var itemsToRemove = new List<DataRow>();
                    if (dtMailId != null)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            // Valuestore.TenantName must be non-null here, or ToLower throws and
                            // the catch logs it with the file unchanged. WriteAutoMails only calls
                            // this after checking for null or empty.
                            if (dtMailId.Rows[i]["AutoTenantName"].ToString().ToLower() == Valuestore.TenantName.ToLower())
                            {
                                itemsToRemove.Add(dtMailId.Rows[i]);
                            }
                        }
                        foreach (DataRow item in itemsToRemove)
                        {
                            dtMailId.Rows.Remove(item);
                        }
                    }
                    ds.AcceptChanges();
                    // WriteXml overwrites the file with the rows still in the DataSet, that is,
                    // the other tenants' entries.
                    ds.WriteXml(strAutomailxmlpath);
                    dtMailId.Dispose();
                    ds.Dispose();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "RemoveAutoMails", ex.Message);
            }
        }
        //Write AutoMail Ids in XML
        private void WriteAutoMails()
        {
            // Replaces the current tenant's stored mail ids with the items now in lstAutoMail and
            // mirrors them into Valuestore.AutomatedMailsItems. Nothing is done when the tenant
            // name is null or empty.
            if (Valuestore.TenantName != null && Valuestore.TenantName != string.Empty)
            {
                try
                {
                    // The shared list is reset before anything else. With an empty list box it
                    // stays empty, while RemoveAutoMails still deletes the tenant's stored ids.
                    Valuestore.AutomatedMailsItems = new List<string>();
                    // RemoveAutoMails must run before GetAutoMails below, or the tenant's old ids
                    // would be read back and written again next to the new ones. Example: file
                    // TenantA:x, TenantB:y with list x,z becomes TenantB:y, TenantA:x, TenantA:z.
                    RemoveAutoMails();
                    // With no items the file keeps only the other tenants' rows, already written
                    // by RemoveAutoMails.
                    if (lstAutoMail.Items.Count != 0)
                    {
                        try
                        {
                            AutomatedMailsList automatedmails = new AutomatedMailsList();
                            List<string> strAutoMails = new List<string>();
                            string tenantName = Valuestore.TenantName;
                            // If AutoMails.xml does not exist yet, GetAutoMails logs and returns
                            // an empty list. The file is then created holding only this tenant's
                            // ids.
                            foreach (AutomatedMails mails in GetAutoMails())
                            {
                                automatedmails.mailDetails.Add(mails);
                            }
                            foreach (ListBoxItem item in lstAutoMail.Items)
                            {
                                strAutoMails.Add(item.Content.ToString());
                            }
                            // Items are written in list order and duplicates are not filtered, so
                            // a repeated address is stored twice.
                            foreach (string m in strAutoMails)
                            {
                                Valuestore.AutomatedMailsItems.Add(m);
                                AutomatedMails mails = new AutomatedMails();
                                mails.AutoMailId = m;
                                mails.AutoTenantName = tenantName;
                                automatedmails.mailDetails.Add(mails);
                            }
                            DirectoryInfo path = Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath);
                            if (!Directory.Exists(path.FullName))
                            {
                                Directory.CreateDirectory(String.Format("{0}", path.FullName));
                            }
                            XmlSerializer formatter = new XmlSerializer(typeof(AutomatedMailsList));
                            // GetAutoMails and RemoveAutoMails read this file back by the MailId,
                            // AutoTenantName and AutoMailId element names. The serialized shape of
                            // AutomatedMailsList has to keep producing those names.
                            StreamWriter writer = new StreamWriter(path.FullName + "\\AutoMails.xml");
                            formatter.Serialize(writer, automatedmails);
                            writer.Close();
                        }
                        catch (Exception ex)
                        {
                            // The inner handler logs serialization or file errors under a separate
                            // tag. Valuestore.AutomatedMailsItems may already hold some or all of
                            // the new ids when this happens.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "WriteAutoMails-1", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "WriteAutoMails", ex.Message);
                }
            }
        }
        //Get AutoMail Ids
        private List<AutomatedMails> GetAutoMails()
        {
            // Always returns a list, never null. A missing or unreadable file is logged and yields
            // an empty list.
            List<AutomatedMails> AutoMailDetails = new List<AutomatedMails>();
            try
            {
                var automails = XDocument.Load(Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath).FullName + "\\AutoMails.xml").Descendants("MailId");
                foreach (var k in automails)
                {
                    try
                    {
                        AutomatedMails mails = new AutomatedMails();
                        // Element returns null when a child element is absent, so .Value throws.
                        // The inner catch skips just that record and continues with the next.
                        mails.AutoTenantName = k.Element("AutoTenantName").Value;
                        mails.AutoMailId = k.Element("AutoMailId").Value;
                        AutoMailDetails.Add(mails);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "getAutoMails-1", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "getAutoMails", ex.Message);
            }
            return AutoMailDetails;
        }
        #endregion

        #region Validate Onedrive Inputs
        private bool ValidateODInputs()
        {
            // Only the admin URL is required; a value of only spaces counts as empty.
            if (cmboOneDriveAdminURL.Text.Trim() == "")
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Finds the ServerSettings.XML tblExchServerSettings row(s) named TenantName and applies
        /// them by Type. 0 shows the tenant in the grid and sets Valuestore auth values; 1 loads
        /// the row into Valuestore and the form and fetches the stored password. 2 does the same
        /// for rows with a different name. The return value reports only whether the table had
        /// rows.
        /// </summary>
        public bool GetTenantDetails(string TenantName, short Type)
        {
            bool isExist;
            try
            {
                // XMLLocation starts empty, so the check below always resolves it to
                // ServerSettings.XML under the application path.
                string XMLLocation = string.Empty,
                     sdata = string.Empty;
                DataSet ds = new DataSet();
                DataTable dtServerSettings = new DataTable("tblExchServerSettings");

                DataColumn dc = new DataColumn("TenantName");
                dtServerSettings.Columns.Add(dc);
                dc = new DataColumn("UserName");
                dtServerSettings.Columns.Add(dc);
                dc = new DataColumn("URL");
                dtServerSettings.Columns.Add(dc);
                dc = new DataColumn("CredValues");
                dtServerSettings.Columns.Add(dc);
                dc = new DataColumn("Description");
                dtServerSettings.Columns.Add(dc);

                if (string.IsNullOrEmpty(XMLLocation))
                {
                    XMLLocation = Common.ApplicationPath("ServerSettings.XML");
                }
                if (System.IO.File.Exists(XMLLocation))
                {
                    ds.ReadXml(XMLLocation);
                    // The DataSet indexer gives null when the file has no tblExchServerSettings
                    // element, and that case returns false below.
                    dtServerSettings = ds.Tables["tblExchServerSettings"];
                    if (dtServerSettings != null)
                    {
                        if (dtServerSettings.Rows.Count > 0)
                        {
                            // The grid is cleared for every Type. Only Type 0 sets it again, so a
                            // call with Type 1 or 2 leaves the grid empty.
                            dgvTentantsdetials.ItemsSource = null;

                            DataTable dt = new DataTable();
                            dt.Columns.Add("TenantName");
                            dt.Columns.Add("UserName");
                            dt.Columns.Add("Description");
                            dt.Columns.Add("Authentication");
                            dt.Columns.Add("TenantId");
                            dt.Columns.Add("ApplicationId");
                            dt.Columns.Add("RedirectUrl");
                            foreach (DataRow item in dtServerSettings.Rows)
                            {
                                // The tenant name match is exact and case-sensitive.
                                if (item["TenantName"].ToString() == TenantName)
                                {
                                    if (Type == 0)
                                    {
                                        DataRow dgdr = dt.NewRow();
                                        dgdr["TenantName"] = item["TenantName"].ToString();
                                        dgdr["UserName"] = item["UserName"].ToString();
                                        dgdr["Description"] = item["Description"].ToString();
                                        dgdr["Authentication"] = "Single Factor Authentication";
                                        dgdr["TenantId"] = string.Empty;
                                        dgdr["ApplicationId"] = string.Empty;
                                        dgdr["RedirectUrl"] = string.Empty;
                                        // These columns may be missing from the file. Indexing a
                                        // missing column throws, and the empty catch keeps the
                                        // defaults set above. Fields already assigned stay: with
                                        // Authentication present and TenantId absent, only
                                        // Authentication is taken from the file.
                                        try
                                        {
                                            dgdr["Authentication"] = item["Authentication"].ToString();
                                            dgdr["TenantId"] = item["TenantId"].ToString();
                                            dgdr["ApplicationId"] = item["ApplicationId"].ToString();
                                            dgdr["RedirectUrl"] = item["RedirectUrl"].ToString();
                                        }
                                        catch { }
                                        // Valuestore is overwritten for each matching row, so with
                                        // duplicate tenant rows the last one wins.
                                        Valuestore.TenantId = dgdr["TenantId"].ToString();
                                        Valuestore.ApplicationId = dgdr["ApplicationId"].ToString();
                                        Valuestore.RedirectUrl = dgdr["RedirectUrl"].ToString();
                                        // MFA is on only for the exact text "Multi Factor
                                        // Authentication"; any other value means single factor.
                                        if (dgdr["Authentication"].ToString() == "Multi Factor Authentication")
                                        {
                                            Valuestore.UseMFA = true;
                                        }
                                        else
                                        {
                                            Valuestore.UseMFA = false;
                                        }
                                        dt.Rows.Add(dgdr);
                                        dt.AcceptChanges();
                                    }
                                    else if (Type == 1)
                                    {
                                        // The matched row's user, tenant and URL become the
                                        // session values in Valuestore.
                                        Valuestore.UserName = item["UserName"].ToString();
                                        Valuestore.TenantName = item["TenantName"].ToString();
                                        Valuestore.Url = item["URL"].ToString();
                                        // Single factor is the default when the Authentication
                                        // column is missing. If a later column is missing, the
                                        // remaining Valuestore ids keep their earlier values.
                                        string authentication = "Single Factor Authentication";
                                        try
                                        {
                                            authentication = item["Authentication"].ToString();
                                            Valuestore.TenantId = item["TenantId"].ToString();
                                            Valuestore.ApplicationId = item["ApplicationId"].ToString();
                                            Valuestore.RedirectUrl = item["RedirectUrl"].ToString();
                                        }
                                        catch { }
                                        if (authentication == "Multi Factor Authentication")
                                        {
                                            // With MFA the password box is disabled.
                                            // ValidateExchangeInputs also skips its password check
                                            // when Valuestore.UseMFA is true.
                                            TxtPasswordExchangeOnlineSettings.IsEnabled = false;
                                            rdbMFA.IsChecked = true;
                                            Valuestore.UseMFA = true;
                                        }
                                        else
                                        {
                                            TxtPasswordExchangeOnlineSettings.IsEnabled = true;
                                            rdbSFA.IsChecked = true;
                                            Valuestore.UseMFA = false;
                                        }
                                        if (!String.IsNullOrEmpty(Valuestore.UserName))
                                        {
                                            // The password comes from the stored profile for the
                                            // user. The returned credential object's Password is
                                            // set to null after its value is copied into
                                            // Valuestore.
                                            if (MailSuite.Support.ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                            {
                                                System.Net.NetworkCredential credentials = (System.Net.NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                                Valuestore.Password = credentials.Password;
                                                credentials.Password = null;
                                            }
                                            else
                                            {
                                                // Without a stored profile the password is set to
                                                // empty and the miss is logged.
                                                Valuestore.Password = string.Empty;
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", "Stored profile for the username '" + Valuestore.UserName + "' not available.");
                                            }
                                        }
                                        else
                                        {
                                            // Reached only when the row's UserName is empty.
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");
                                        }
                                    }
                                }
                                else if (Type == 2)
                                {
                                    // Type 2 sits in the else of the name comparison, so it
                                    // applies to each row whose TenantName differs from the
                                    // argument. When several rows differ, the last one's values
                                    // stay in Valuestore.
                                    Valuestore.UserName = item["UserName"].ToString();
                                    Valuestore.TenantName = item["TenantName"].ToString();
                                    Valuestore.Url = item["URL"].ToString();
                                    // UseMFA is reset first, so a missing Authentication column
                                    // leaves single factor in place.
                                    Valuestore.UseMFA = false;
                                    try
                                    {
                                        if (item["Authentication"].ToString() == "Multi Factor Authentication")
                                        {
                                            Valuestore.UseMFA = true;
                                        }
                                    }
                                    catch { }
                                    // Password lookup follows the same stored-profile steps as
                                    // Type 1.
                                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                                    {
                                        if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                        {
                                            NetworkCredential credentials = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                            Valuestore.Password = credentials.Password;
                                            credentials.Password = null;
                                        }
                                        else
                                        {
                                            Valuestore.Password = string.Empty;
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", "Stored profile for the username '" + Valuestore.UserName + "' not available.");
                                        }
                                    }
                                    else
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");
                                    }
                                }
                            }
                            if (Type == 0)
                            {
                                dgvTentantsdetials.ItemsSource = dt.DefaultView;
                            }
                            // True means the table has rows, not that any row matched TenantName.
                            isExist = true;
                        }
                        else
                        {
                            isExist = false;
                        }
                    }
                    else
                    {
                        isExist = false;
                    }
                }
                else
                {
                    isExist = false;
                }
                return isExist;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", ex.Message);
                // Any exception, such as malformed XML, is logged and reported as false.
                return false;
            }
        }
        #region SharePoint Validation
        private bool ValidateSPInputs()
        {
            // The tenant name is first checked for exactly "" and then trimmed, which also rejects
            // spaces. Authentication is checked only for exactly "", so a value of spaces passes.
            if (cmboSPOnlineTenantName.Text == "")
            {
                return false;
            }
            if (cmboSPOnlineAuthentication.Text == "")
            {
                return false;
            }
            if (cmboSPOnlineTenantName.Text.Trim() == "")
            {
                return false;
            }
            // The site URL is required after trimming.
            if (cmboSPOnlineSiteURL.Text.Trim() == "")
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Validate Exchange Inputs
        private bool ValidateExchangeInputs()
        {
            // User name and tenant name are required after trimming.
            if (cmboExchangeOnlineUserName.Text.Trim() == "")
            {
                return false;
            }
            // The password is required only when Valuestore.UseMFA is false; GetTenantDetails sets
            // that flag from the tenant's Authentication value.
            if (TxtPasswordExchangeOnlineSettings.Password.Trim() == "" && !Valuestore.UseMFA)
            {
                return false;
            }
            if (cmboExchangeOnlineTenantName.Text.Trim() == "")
            {
                return false;
            }
            return true;
        }
        #endregion

        #region ProcessStatusEvent
        /// <summary>
        /// Runs the work for the step named in e.ProcessName after switching ProcessStatus to a
        /// cancellable marquee bar. Status texts go through Dispatcher.BeginInvoke, which queues
        /// them for the window's thread. They can therefore appear after the following work has
        /// started or finished.
        /// </summary>
        private void ProcessStatus_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                ProcessStatus.ShowProgressBar = true;
                ProcessStatus.CanCancel = true;
                ProcessStatus.MarqueeStyle = true;
                switch (e.ProcessName)
                {

                    // DBType selects the database setup: 0 uses the file at accessdblocation, 2
                    // uses SqliteDbLocation, and 1 uses a SQL Server. SMTP and proxy settings are
                    // then written whatever the database outcome.
                    case "SqlServerSettings":
                        // SQLValid becomes false only when strError is non-empty after setup. For
                        // DBType 1 with an empty server name or a failed IsValidSqlServer, it
                        // stays true and no database settings are written.
                        SQLValid = true;
                        if (DBType == 0)
                        {
                            Valuestore.DBType = DBType;
                            strError = string.Empty;
                            if (!Common.DoesMDBExist(Valuestore.accessdblocation))
                            {
                                // Creation errors are collected in strError and checked only after
                                // the table steps below have run.
                                Common.CreateMsAccessDb(Valuestore.accessdblocation, ref strError);
                            }
                            CheckTrafficDatabase(Valuestore.accessdblocation, 0);
                            // Common tables are created with empty server values and storage kind
                            // 0 against the local database file.
                            Common.CreateCommonTables("", "", "", "", 0, 0, Valuestore.accessdblocation);
                            if (!string.IsNullOrEmpty(strError))
                            {
                                SQLValid = false;
                                MessageBox.Show(strError, "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Error);


                            }
                            else
                            {
                                WriteToXmlSqlSettings(Common.ApplicationPath("ServerSettings.XML"), SqlServerName, SqlUserName, DBType, SqlAuthenticationMode);
                            }
                        }
                        else if (DBType == 2)
                        {
                            Valuestore.DBType = DBType;
                            strError = string.Empty;
                            if (!Common.DoesMDBExist(Valuestore.SqliteDbLocation))
                            {
                                Common.CreateSqliteDb(Valuestore.SqliteDbLocation, ref strError);
                            }
                            // Only DBType 2 runs CheckAuditDatabases before the traffic check; the
                            // DBType 0 path does not.
                            CheckAuditDatabases(Valuestore.SqliteDbLocation, DBType);
                            CheckTrafficDatabase(Valuestore.SqliteDbLocation, 2);
                            Common.CreateCommonTables("", "", "", "", 0, 2, Valuestore.SqliteDbLocation);
                            if (!string.IsNullOrEmpty(strError))
                            {
                                SQLValid = false;
                                MessageBox.Show(strError, "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            else
                            {
                                // Database settings reach ServerSettings.XML only when setup
                                // produced no error text.
                                WriteToXmlSqlSettings(Common.ApplicationPath("ServerSettings.XML"), SqlServerName, SqlUserName, DBType, SqlAuthenticationMode);
                            }
                        }
                        else
                        {
                            if (DBType == 1)
                            {
                                if (!string.IsNullOrEmpty(SqlServerName))
                                {
                                    Valuestore.DBType = DBType;
                                    strError = string.Empty;
                                    // The queued message reads txtSQLServerName.Text when it runs,
                                    // not SqlServerName.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        ProcessStatus.OnProcessStatusUpdate("Contacting and validating SQl Server '" + txtSQLServerName.Text + "'. Please Wait...");
                                        return;
                                    }));
                                    if (IsValidSqlServer())
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            ProcessStatus.OnProcessStatusUpdate("Storing SQL Server settings. Please wait...");
                                            return;
                                        }));
                                        // The SQL credentials are stored as a profile and copied
                                        // to Valuestore before the databases are created. They
                                        // stay stored even if creation fails below.
                                        ProfileManagerBase.AddProfile(SqlUserName, SqlPassword);
                                        Valuestore.SqlServerName = SqlServerName;
                                        Valuestore.SqlUserName = SqlUserName;
                                        Valuestore.SqlPassword = SqlPassword;
                                        Valuestore.SqlAuthentication = SqlAuthenticationMode;
                                        // Databases and tables are created only while no
                                        // connnection object exists.
                                        if (connnection == null)
                                        {
                                            // The report database name is derived from the tenant
                                            // name. A second database for SPTenantName is created
                                            // only when that name is non-empty.
                                            string DBName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                                            if (!Common.DoesDatabaseExist(DBName, Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, ref strError))
                                            {
                                                Common.CreateDatabase(DBName, Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, ref strError);
                                            }
                                            Common.CreateCommonTables(DBName, Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, 1, "");
                                            string DBNameSp = Common.GetReportDataBaseName(Valuestore.SPTenantName, "");
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Intializes", Error);
                                            if (!string.IsNullOrEmpty(Valuestore.SPTenantName))
                                            {
                                                if (!Common.DoesDatabaseExist(DBNameSp, Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, ref strError))
                                                {
                                                    Common.CreateDatabase(DBNameSp, Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, ref strError);
                                                    if (!string.IsNullOrEmpty(Error))
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Initializes", Error);
                                                    }
                                                }
                                                Common.CreateCommonTables(DBNameSp, Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, 1, "");
                                            }
                                        }
                                        // strError gathers errors from every DoesDatabaseExist and
                                        // CreateDatabase call above. Any text shows it and skips
                                        // writing the SQL settings.
                                        if (!string.IsNullOrEmpty(strError))
                                        {
                                            SQLValid = false;
                                            MessageBox.Show(strError, "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Error);
                                        }
                                        else
                                        {
                                            WriteToXmlSqlSettings(Common.ApplicationPath("ServerSettings.XML"), SqlServerName, SqlUserName, DBType, SqlAuthenticationMode);
                                        }
                                    }
                                }
                            }
                        }
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            ProcessStatus.OnProcessStatusUpdate("Storing Smtp Server settings. Please wait...");
                            return;
                        }));
                        // SMTP settings are written on every DBType path, after the database
                        // steps.
                        Common.WriteToXmlSmptServerSettings("", SmptServerName, FromAddress);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            ProcessStatus.OnProcessStatusUpdate("Storing Proxy Server settings. Please wait...");
                            return;
                        }));

                        // Proxy settings are saved to ServerSettings.XML and mirrored in a new
                        // Valuestore.dicProxy with one entry keyed by ProxyKind. Its array order
                        // is address, port, exceptions, bypass flag, credential kind, profile
                        // name, current credential, specific credential, and readers index by that
                        // order.
                        WriteToXmlProxyServerSettings(Common.ApplicationPath("ServerSettings.XML"), ProxyKind, CredentialKind, ProxyAddress, ProxyPort, ProxyExceptions, Convert.ToString(BypassProxyOnLocal), ProfileName, CurrentCredential, SpecificCredential);
                        Valuestore.dicProxy = new Dictionary<short, string[]>();
                        Valuestore.dicProxy.Add(ProxyKind, new string[] { ProxyAddress, ProxyPort, ProxyExceptions, BypassProxyOnLocal.ToString(), CredentialKind.ToString(), ProfileName, Convert.ToString(CurrentCredential), Convert.ToString(SpecificCredential) });
                        break;

                    case "Connect":
                        // A fresh dictionary is created for this attempt, and the same instance is
                        // handed to ErrorViewer when the connection fails.
                        dicError = new Dictionary<int, string[]>();
                        if (ConnectToExchServerPS(UserName, Password, ref Error))
                        {
                            ConStatus = "Connected";

                            // diccredvalues is replaced, so it holds only the user that just
                            // connected.
                            Valuestore.diccredvalues = new Dictionary<string, string>();
                            Valuestore.diccredvalues.Add(UserName, Password);
                            Valuestore.UserName = UserName;
                            Valuestore.Password = Password;
                        }
                        else
                        {
                            ErrorViewer errviewer = new ErrorViewer();
                            errviewer.dicError = dicError;
                            // A non-empty strError marks this connect attempt as failed.
                            strError = "Error";
                            // The error dialog is queued on the window's dispatcher and shown
                            // modally when it runs.
                            this.Dispatcher.BeginInvoke(new Action(() => errviewer.ShowDialog()));
                        }
                        break;
                    case "LoadProfile":
                        // LoadProfiles is queued on the window's dispatcher rather than run
                        // directly in this handler.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            LoadProfiles();
                            return;
                        }));
                        break;
                    case "Remove Profiles":
                        this.Dispatcher.BeginInvoke(new Action(() => RemoveProfiles()));
                        break;
                    case "SPLogin":
                        // This step blocks its thread in a loop until isRunning turns false
                        // elsewhere, so the step ends only then. The same wait is used for
                        // ODLogin, AddTenant and EditTenant.
                        do
                        {
                        } while (isRunning);
                        break;
                    case "ExchangeLogin":
                        // ValidateExchange is only queued, so this step returns before validation
                        // runs.
                        this.Dispatcher.BeginInvoke(new Action(() => ValidateExchange()));
                        break;
                    case "ODLogin":
                        do
                        {
                        } while (isRunning);
                        break;
                    case "AddTenant":
                        do
                        {
                        } while (isRunning);
                        break;
                    case "EditTenant":
                        do
                        {
                        } while (isRunning);
                        break;
                    // Unknown step names do nothing.
                    default: break;
                }
            }
            catch (Exception ex)
            {
                // Failures in any step are logged by message only; the progress display is not
                // changed here.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ProcessStatus_ProcessStart", ex.Message);
            }
        }
        #endregion

    }
}
