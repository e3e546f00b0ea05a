/*
 * Loads tenant accounts from ServerSettings.XML into the tenant grid and three tenant combo boxes.
 * When a tenant or user is picked, it fills the user name and password boxes from stored profiles.
 * It also keeps a RecentSites.xml list of OneDrive site URLs in the folder that holds the error
 * log. Tenant rows go through DataTables into the grid and combos, or into the shared Valuestore
 * object, depending on the Type passed to GetTenantDetails. OneDriveCreateContext checks the
 * OneDrive inputs and opens a SharePoint client context; on success it copies the settings into
 * ManagerUsersReport and Valuestore, then calls WriteOneDriveRecentSites and LoadSites(true) in
 * that order. CheckExistingCredential writes changed passwords back to the profile store, and
 * small handlers enable or disable controls for the chosen authentication.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Pelvera.Office.Application.Logging;
using System.Windows.Forms;
using MigratePermission;
using Pelvera.Office.Application.WindowsManagement;
using System.IO;
using System.Xml.Serialization;
using System.Net;
using MailSuite.Support;
using MailSuite.Support.ExchangeEWS.Management;
using MailSuite.Support.GraphAPI.Management;
using MailSuite.Support.Outlook.Management;
using System.Xml.Linq;
using Microsoft.VisualBasic;
using SPOnlineReporter;

namespace IxneVio
{
    /// <summary>
    /// This class is for performing all operations of configuration setting window .
    /// </summary>
    public partial class frmConfigurationSettings : System.Windows.Forms.Form
    {
        /// <summary>
        /// Reads RecentSites.xml and returns one RecentSitesMapping per Site element. When load is
        /// true, it also adds each site's Url to the SharePoint and OneDrive URL drop-downs. Errors
        /// never escape: a missing or unreadable file gives an empty list.
        /// </summary>
        private List<RecentSitesMapping> LoadSites(bool load)
        {
            List<RecentSitesMapping> listOfSites = new List<RecentSitesMapping>();
            try
            {
                // The file sits in the parent directory of the error log path, which is the same
                // place WriteOneDriveRecentSites writes it. If the file is missing, Load throws,
                // the outer catch logs it, and the empty list is returned.
                XDocument doc = XDocument.Load(Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath).FullName + "\\RecentSites.xml");
                var sites = doc.Descendants("Site");
                // drpSPURL is cleared on every call, even when load is false. drpODURL is not
                // cleared here, so each LoadSites(true) call appends to whatever it already holds.
                drpSPURL.Items.Clear();
                foreach (XElement site in sites)
                {
                    try
                    {
                        RecentSitesMapping map = new RecentSitesMapping();
                        // Element returns null when a child element is missing, so reading Value
                        // throws. The inner catch then skips only that one site and keeps the
                        // rest.
                        map.Url = site.Element("Url").Value;                      
                        map.Authentication = site.Element("Authentication").Value;
                        map.Username = site.Element("Username").Value;
                        map.TenantName = site.Element("TenantName").Value;

                        // WriteOneDriveRecentSites passes false so it can read the list without
                        // adding entries to the drop-downs.
                        if (load)
                        {
                            drpSPURL.Items.Add(site.Element("Url").Value);
                            drpODURL.Items.Add(site.Element("Url").Value);
                        }
                        listOfSites.Add(map);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "TempTaskRunner()", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "LoadSites", ex.Message);
            }
            return listOfSites;
        }
        /// <summary>
        /// This method is used to get all Username and password details
        /// </summary>
        /// <param name="XMLFilePath">file path</param>
        /// <returns>true if loaded successfully else false</returns>
        public bool GetTenantDetailsFromXml(string XMLFilePath)
        {
            bool returnValue = false;

            try
            {
                string strconnectstring = string.Empty;
                DataSet ds = new DataSet();
                // dt is replaced by the table read from the file, so the columns built here do not
                // decide what ReadXml produces.
                DataTable dt = new DataTable("tblExchServerSettings");
                DataColumn oCol;
                oCol = new DataColumn("TenantName");
                dt.Columns.Add(oCol);
                oCol = new DataColumn("UserName");
                dt.Columns.Add(oCol);
                oCol = new DataColumn("URL");
                dt.Columns.Add(oCol);
                oCol = new DataColumn("Description");
                dt.Columns.Add(oCol);

                // A null or empty path falls back to ServerSettings.XML under the application
                // path.
                if (string.IsNullOrEmpty(XMLFilePath))
                {
                    XMLFilePath = Common.ApplicationPath("ServerSettings.XML");
                }

                // When the file is missing, the method returns false and leaves all controls as
                // they were.
                if (File.Exists(XMLFilePath))
                {
                    ds.ReadXml(XMLFilePath);
                    dt = ds.Tables["tblExchServerSettings"];

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // The grid table keeps only three columns, so the URL column read from the
                        // file is not shown in the grid.
                        DataTable tenantsGridTable = new DataTable();
                        tenantsGridTable.Columns.Add("TenantName");
                        tenantsGridTable.Columns.Add("UserName");
                        tenantsGridTable.Columns.Add("Description");
                        
                        foreach (DataRow dr in dt.Rows)
                        {
                            DataRow gridRow = tenantsGridTable.NewRow();
                            gridRow["TenantName"] = dr["TenantName"].ToString();
                            gridRow["UserName"] = dr["UserName"].ToString();
                            gridRow["Description"] = dr["Description"].ToString();
                            tenantsGridTable.Rows.Add(gridRow);
                            // AcceptChanges marks the new row as unchanged, so the bound table
                            // starts with no pending edits.
                            tenantsGridTable.AcceptChanges();
                            // A tenant already in the grid's first column is skipped, so it is not
                            // added a second time to the three tenant combo
                            // boxes. Names are compared exactly, case included.
                            if (dgvTentantsdetials.Rows.Cast<DataGridViewRow>().Where(nde => nde.Cells[0].Value.ToString() == dr["TenantName"].ToString()).ToList().Count == 0)
                            {
                                drpTenantName.Items.Add(dr["TenantName"].ToString());
                                drpSPTenantName.Items.Add(dr["TenantName"].ToString());
                                drpODTenantName.Items.Add(dr["TenantName"].ToString());
                            }
                        }

                        // The grid is bound only after the loop. The duplicate check above
                        // therefore compares against rows from any earlier binding, not the rows
                        // added in this call.
                        dgvTentantsdetials.DataSource = tenantsGridTable;
                        returnValue = true;
                        // Setting SelectedIndex to 0 raises each combo's SelectedIndexChanged
                        // event, so the first tenant's details can be filled in straight after
                        // loading.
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
                }
            }
            catch (Exception ex)
            {
                // On an exception the method returns false, but controls may already hold some of
                // the rows added before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetailsFromXml", ex.Message);
                returnValue = false;
            }
            return returnValue;
        }
        /// <summary>
        /// This method is used to get details of tenant
        /// </summary>
        /// <param name="TenantName">tenantname</param>
        /// <param name="Type">Type</param>
        /// <returns>true if loaded else false</returns>
        public bool GetTenantDetails(string TenantName, short Type)
        {
            bool returnValue = false;
            try
            {
                string strconnectstring = string.Empty;
                string strUsername = string.Empty;
                DataSet ds = new DataSet();
                DataTable dt = new DataTable("tblExchServerSettings");
                DataColumn oCol;
                oCol = new DataColumn("TenantName");
                dt.Columns.Add(oCol);
                oCol = new DataColumn("UserName");
                dt.Columns.Add(oCol);
                oCol = new DataColumn("URL");
                dt.Columns.Add(oCol);
                oCol = new DataColumn("CredValues");
                dt.Columns.Add(oCol);
                oCol = new DataColumn("Description");
                dt.Columns.Add(oCol);

                // The path always resolves to ServerSettings.XML under the application path; this
                // method has no way to read another file.
                if (string.IsNullOrEmpty(strconnectstring))
                {
                    strconnectstring = Common.ApplicationPath("ServerSettings.XML");
                }

                if (File.Exists(strconnectstring))
                {
                    ds.ReadXml(strconnectstring);
                    dt = ds.Tables["tblExchServerSettings"];
                    
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // The grid is emptied for every Type once rows exist. Only Type 0 binds it
                        // again below, so after Type 1 or 2 the grid stays empty.
                        dgvTentantsdetials.DataSource = null;
                        dgvTentantsdetials.Columns.Clear();
                        dgvTentantsdetials.Rows.Clear();
                       
                        
                        DataTable tenantsGridTable = new DataTable();
                        tenantsGridTable.Columns.Add("TenantName");
                        
                       
                        tenantsGridTable.Columns.Add("UserName");
                        tenantsGridTable.Columns.Add("Description");

                        foreach (DataRow dr in dt.Rows)
                        {
                            // Tenant names are compared exactly, case included.
                            if (dr["TenantName"].ToString() == TenantName)
                            {
                                if (Type == 0)
                                {
                                    // Type 0 adds one grid row for each matching entry, so a
                                    // tenant listed twice in the file shows twice.
                                    DataRow gridRow = tenantsGridTable.NewRow();
                                    gridRow["TenantName"] = dr["TenantName"].ToString();
                                    gridRow["UserName"] = dr["UserName"].ToString();
                                    gridRow["Description"] = dr["Description"].ToString();
                                    tenantsGridTable.Rows.Add(gridRow);
                                    tenantsGridTable.AcceptChanges();

                                }
                                else if (Type == 1)
                                {
                                    // Type 1 overwrites Valuestore for each matching row, so when
                                    // the same tenant appears more than once, the last row in the
                                    // file wins.
                                    Valuestore.UserName = dr["UserName"].ToString();
                                    Valuestore.TenantName = dr["TenantName"].ToString();
                                    Valuestore.Url = dr["URL"].ToString();

                                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                                    {
                                        // The password comes from the stored profile for that user
                                        // name. With no profile, Valuestore.Password is set to
                                        // empty and the miss is logged.
                                        if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                        {
                                            NetworkCredential credentials = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                            Valuestore.Password = credentials.Password;

                                            // After the password is copied into Valuestore, it is
                                            // set to null on the credential object that was
                                            // returned.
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
                                        // With an empty user name, Valuestore.Password is not
                                        // touched and keeps whatever an earlier call left there.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");
                                    }
                                }
                            }
                            else
                            {
                                // Rows that do not match are skipped unless Type is 2. For Type 2,
                                // each such row overwrites Valuestore in turn; for example, with
                                // tenants A, B and C in file order and TenantName "B", Valuestore
                                // ends up holding C.
                                if (Type != 2)
                                {
                                    continue;
                                }
                                Valuestore.UserName = dr["UserName"].ToString();
                                Valuestore.TenantName = dr["TenantName"].ToString();
                                Valuestore.Url = dr["URL"].ToString();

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
                            // Only Type 0 rebinds the grid. Its first column, the tenant name, is
                            // set to 120 pixels wide with a light gray background.
                            dgvTentantsdetials.DataSource = tenantsGridTable;
                            dgvTentantsdetials.Columns[0].Width = 120;
                            dgvTentantsdetials.Columns[0].DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;
                        }
                        // The result is true even when no row matched TenantName, so it only
                        // reports that the file was read.
                        returnValue = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTenantDetails", ex.Message);
                returnValue = false;
            }
            return returnValue;
        }
        /// <summary>
        /// The profile dialog runs first and the profile lists are reloaded after it, so a profile
        /// added in the dialog appears in the user name combos.
        /// </summary>
        private void btnSPAddProfile_Click(object sender, EventArgs e)
        {
            ShowProfileDialog();
            LoadProfilesCmbox();
        }

        private void btnExchgAddProfile_Click(object sender, EventArgs e)
        {
            ShowProfileDialog();
            LoadProfilesCmbox();
        }

        /// <summary>
        /// One handler serves the three tenant combos and uses the sender's Name to decide which
        /// one changed. Only the drpTenantName branch also sets the MFA or SFA state.
        /// </summary>
        private void drpSPTenantName_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedUser = string.Empty;
            ComboBox cmb = sender as ComboBox;

            if (cmb.Name == "drpSPTenantName")
            {
                selectedUser = drpSPTenantName.Text;
            }
            else if (cmb.Name == "drpTenantName")
            {
                selectedUser = drpTenantName.Text;
            }
            else if (cmb.Name == "drpODTenantName")
            {
                selectedUser = drpODTenantName.Text;
            }

            // Tenants are read again from ServerSettings.XML on every selection change, not from
            // the grid.
            string strconnectstring = Common.ApplicationPath("ServerSettings.XML");
            DataSet ds = new DataSet();

            if (string.IsNullOrEmpty(strconnectstring))
            {
                strconnectstring = Common.ApplicationPath("ServerSettings.XML");
            }

            if (File.Exists(strconnectstring))
            {
                ds.ReadXml(strconnectstring);
                DataTable dt = ds.Tables["tblExchServerSettings"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    List<TenantCollection> tc = new List<TenantCollection>();

                    foreach (DataRow dr in dt.Rows)
                    {
                        TenantCollection coll = new TenantCollection();
                        coll.TenantName = dr["TenantName"].ToString();
                        coll.UserName = dr["UserName"].ToString();
                        // Single Factor Authentication is the default. If the file has no
                        // Authentication column, the DataRow indexer throws, the empty catch
                        // swallows it, and the default stays.
                        coll.Authentication = "Single Factor Authentication";

                        try
                        {
                            coll.Authentication = dr["Authentication"].ToString();
                        }
                        catch
                        {

                        }
                        tc.Add(coll);
                    }

                    // Only the first tenant with the selected name is used, through the [0] index
                    // below.
                    var credential = tc.Cast<TenantCollection>().Where<TenantCollection>((TenantCollection tenantName) => tenantName.TenantName == selectedUser);

                    if (credential.ToList<TenantCollection>().Count > 0)
                    {
                        if (cmb.Name == "drpTenantName")
                        {
                            drpExchgUserName.Text = credential.ToList<TenantCollection>()[0].UserName;
                            ProfileManager profileManager = new ProfileManager();

                            // The password box is filled only when a stored profile exists.
                            // Otherwise txtPassword keeps the text it already had.
                            if (profileManager.IsProfileExists(drpExchgUserName.Text))
                            {
                                NetworkCredential credentials = (NetworkCredential)profileManager.GetNetworkCredential(drpExchgUserName.Text);
                                txtPassword.Text = credentials.Password;
                            }
                            // Only the exact text "Multi Factor Authentication" disables the
                            // password box, checks rdbMFA and sets Valuestore.UseMFA. Any other
                            // value, including the default, selects single-factor.
                            if (credential.ToList<TenantCollection>()[0].Authentication == "Multi Factor Authentication")
                            {
                                txtPassword.Enabled = false;
                                rdbMFA.Checked = true;
                                Valuestore.UseMFA = true;
                            }
                            else
                            {
                                txtPassword.Enabled = true;
                                rdbSFA.Checked = true;
                                Valuestore.UseMFA = false;
                            }
                        }
                        else if (cmb.Name == "drpSPTenantName")
                        {
                            // The SharePoint and OneDrive branches fill only the user name and
                            // password; their authentication controls are left alone.
                            drpSPUserName.Text = credential.ToList<TenantCollection>()[0].UserName;
                            ProfileManager profileManager = new ProfileManager();

                            if (profileManager.IsProfileExists(drpSPUserName.Text))
                            {
                                NetworkCredential credentials = (NetworkCredential)profileManager.GetNetworkCredential(drpSPUserName.Text);
                                txtSPPassword.Text = credentials.Password;
                            }
                        }
                        else if (cmb.Name == "drpODTenantName")
                        {
                            drpODUserName.Text = credential.ToList<TenantCollection>()[0].UserName;
                            ProfileManager profileManager = new ProfileManager();

                            if (profileManager.IsProfileExists(drpODUserName.Text))
                            {
                                NetworkCredential credentials = (NetworkCredential)profileManager.GetNetworkCredential(drpODUserName.Text);
                                txtODPassword.Text = credentials.Password;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Choosing an Exchange user always enables the password box and clears Valuestore.UseMFA,
        /// whatever authentication the tenant has stored.
        /// </summary>
        private void drpExchgUserName_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProfileManager profileManager = new ProfileManager();
            txtPassword.Enabled = true;
            Valuestore.UseMFA = false;

            // The password is replaced only when a profile exists for the typed or selected user
            // name.
            if (profileManager.IsProfileExists(drpExchgUserName.Text))
            {
                NetworkCredential credentials = (NetworkCredential)profileManager.GetNetworkCredential(drpExchgUserName.Text);
                txtPassword.Text = credentials.Password;
            }
        }

        /// <summary>
        /// Fills the SharePoint password from the stored profile of the selected user, if one
        /// exists.
        /// </summary>
        private void drpSPUserName_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProfileManager profileManager = new ProfileManager();

            if (profileManager.IsProfileExists(drpSPUserName.Text))
            {
                NetworkCredential credentials = (NetworkCredential)profileManager.GetNetworkCredential(drpSPUserName.Text);
                txtSPPassword.Text = credentials.Password;
            }
        }

        /// <summary>
        /// GetSqlServerSettingsFromXML fills the SQL fields by reference and reports whether it
        /// could read them. The result decides which database radio button is checked.
        /// </summary>
        private void LoadSqlSettings()
        {
            try
            {
                if (GetSqlServerSettingsFromXML("", ref SqlAuthenticationMode, ref SqlServerName, ref SqlUserName, ref SqlPassword, ref DBType))
                {
                    // DBType 0, 1 and 2 check rbtmsaccss, rbtsql and rbtSqlLite in turn. Any other
                    // value leaves every radio button as it was.
                    if (DBType == 0)
                    {
                        rbtmsaccss.Checked = true;
                    }
                    else if (DBType == 1)
                    {
                        rbtsql.Checked = true;

                        // An authentication mode of 0 checks optWinAuth, and any other value
                        // checks optSqlAuth.
                        if (SqlAuthenticationMode == 0)
                        {
                            optWinAuth.Checked = true;
                        }
                        else
                        {
                            optSqlAuth.Checked = true;
                        }

                        // Server name, user name and password are restored only for DBType 1.
                        txtSQLSerName.Text = SqlServerName;
                        cboSQLUserName.Text = SqlUserName;
                        txtSQLPassword.Text = SqlPassword;
                    }
                    else if (DBType == 2)
                    {
                        rbtSqlLite.Checked = true;

                    }
                }
                else
                {
                    // When no settings can be read, rbtSqlLite is checked as the default. An
                    // exception leaves every control unchanged.
                    rbtSqlLite.Checked = true;
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Fills the SQL password from the stored profile for the chosen SQL user name, if one
        /// exists.
        /// </summary>
        private void cboSQLUserName_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProfileManager profileManager = new ProfileManager();

            if (profileManager.IsProfileExists(cboSQLUserName.Text))
            {
                NetworkCredential credentials = (NetworkCredential)profileManager.GetNetworkCredential(cboSQLUserName.Text);
                txtSQLPassword.Text = credentials.Password;
            }
        }

        private void drpSPAuthentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableFedAuth();
        }

        /// <summary>
        /// This method enables/disables SharePoint federated authentication interface
        /// </summary>
        private void EnableFedAuth()
        {
            // Both controls are enabled first, so moving away from index 1 turns them back on.
            // Only index 1 disables them.
            drpSPUserName.Enabled = true;
            txtSPPassword.Enabled = true;

            if (drpSPAuthentication.SelectedIndex == 1)
            {
                drpSPUserName.Enabled = false;
                txtSPPassword.Enabled = false;
            }
        }

        /// <summary>
        /// Copies the index of the selected grid row into all three tenant combos, so it assumes
        /// the combos list tenants in the same order as the grid rows. With several rows selected,
        /// the last one wins. An index past a combo's item count throws, and the exception is
        /// logged.
        /// </summary>
        private void dgvTentantsdetials_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                foreach (DataGridViewRow row in dgvTentantsdetials.SelectedRows)
                {
                    drpTenantName.SelectedIndex = row.Index;
                    drpSPTenantName.SelectedIndex = row.Index;
                    drpODTenantName.SelectedIndex = row.Index;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "dgvTentantsdetials_SelectionChanged", ex.Message);
            }

        }

        private void numericUpDown1_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Only digits and backspace (character code 8) get through. The non-short-circuit
                // & evaluates both sides.
                if (!char.IsNumber(e.KeyChar) & !(Microsoft.VisualBasic.Strings.Asc(e.KeyChar) == 8))
                {
                    e.Handled = true;
                }
                else if ((Microsoft.VisualBasic.Strings.Len(UDMin.Text) == 3) & char.IsNumber(e.KeyChar))
                {
                    // A digit is blocked once UDMin already holds three characters; for example,
                    // with "120" in the box, typing 5 is ignored but backspace still works. The
                    // length is read from UDMin whatever control raised the event.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "numericUpDown1_KeyPress", ex.Message);
            }
        }

        private void pnlDataRetention_Paint(object sender, PaintEventArgs e)
        {

        }

        private void label22_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Returns false on the first empty required field. Tenant and URL also fail when they are
        /// only whitespace, but authentication fails only when it is exactly empty. User name and
        /// password are not checked.
        /// </summary>
        private bool ValidateODInputs()
        {
            if (drpODTenantName.Text == "")
            {
                return false;
            }
            if (drpODAuthentication.Text == "")
            {
                return false;
            }
            if (drpODTenantName.Text.Trim() == "")
            {
                return false;
            }
            if (drpODURL.Text.Trim() == "")
            {
                return false;
            }
            return true;
        }
        
        
        /// <summary>
        /// When called from a worker thread, the whole method is run on the UI thread through
        /// Invoke. Input is checked first. A connection is tried only when the
        /// URL, user name (unless authentication index 1) and tenant are all given.
        /// </summary>
        private void OneDriveCreateContext()
        {

            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(OneDriveCreateContext));
                return;
            }
            try
            {
                // This code is already on the UI thread at this point, so Invoke runs
                // StatusODUpdate synchronously before any checks.
                ProcssUpdater = new UpdateCallback(StatusODUpdate);
                this.Invoke(ProcssUpdater);
                // ODValid starts true and is set to false on each failure path, so callers can
                // read it after the call to see whether the connection worked.
                ODValid = true;
                if (drpODURL.Text.Trim() != "")
                {

                    // Authentication index 1 needs no user name. Every other index does.
                    if (drpODAuthentication.SelectedIndex != 1 && drpODUserName.Text.Trim() == "")
                    {
                        ODValid = false;
                        MessageBox.Show("Enter a valid user name", "Task Wizard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else if (drpODTenantName.SelectedIndex < 0)
                    {
                        ODValid = false;
                        MessageBox.Show("Select a valid tenant name", "Task Wizard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        // The OK button is disabled while connecting. Because the inner catch
                        // handles any failure, the line after it always enables the button again.
                        OK_Button.Enabled = false;
                        try
                        {
                            Microsoft.SharePoint.Client.ClientContext context = GetOneDriveClientContext(drpODAuthentication.SelectedIndex, drpODURL.Text.Trim(), drpODUserName.Text.Trim(), txtODPassword.Text);

                            Microsoft.SharePoint.Client.Web web = context.Web;
                            // Loading only the web Title and calling ExecuteQuery makes one server
                            // round trip that proves the URL and credentials work. Any failure
                            // throws into the catch below, which sets ODValid to false.
                            context.Load(web, webTitle => webTitle.Title);
                            context.ExecuteQuery();
                            // The checked settings are copied only after the query succeeds, so
                            // ManagerUsersReport and Valuestore never get values that failed to
                            // connect.
                            ManagerUsersReport.context = context;
                            ManagerUsersReport.ODAuthenticationComboBox = drpODAuthentication.SelectedIndex;
                            ManagerUsersReport.UsernameTextBox = drpODUserName.Text.Trim();
                            ManagerUsersReport.SiteUrlTextBox = drpODURL.Text.Trim();
                            ManagerUsersReport.PasswordTextBox = txtODPassword.Text.Trim();
                            ManagerUsersReport.ODTenantName = drpODTenantName.Text.Trim();
                            Valuestore.UserName = drpODUserName.Text.Trim();
                            Valuestore.Password = txtODPassword.Text.Trim();
                            Valuestore.TenantName = drpODTenantName.Text.Trim();
                            Valuestore.ODAuthindex = drpODAuthentication.SelectedIndex;
                            Valuestore.PersonalURL = drpODURL.Text.Trim();
                            // The file is written first so that LoadSites(true) reads it back with
                            // the new URL and adds it to the URL drop-downs.
                            WriteOneDriveRecentSites();
                            LoadSites(true);


                        }       
                        catch(Exception ex)
                        {
                            ODValid = false;
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "btnok_Click_dispatcher", ex.Message);
                        }
                        OK_Button.Enabled = true;
                    }
                }
                else
                {
                    ODValid = false;
                    MessageBox.Show("Enter a valid site URL", "Task Wizard", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "onedrivecreatecontext()", ex.Message);
            }
        }

        /// <summary>
        /// Rewrites RecentSites.xml with all existing entries plus the current OneDrive site, if it
        /// is not already listed. Errors are logged and not thrown.
        /// </summary>
        private void WriteOneDriveRecentSites()
        {
            try
            {
                // The file is read again on every save, with load false so the URL lists are not
                // refilled; LoadSites still clears drpSPURL.
                List<RecentSitesMapping> exsitingSites = LoadSites(false);

                RecentSitesMappingList cKLWRMapping1 = new RecentSitesMappingList();

                foreach (var site in exsitingSites)
                {
                    RecentSitesMapping map = new RecentSitesMapping();
                    map.Url = site.Url;
                    map.Authentication = site.Authentication;
                    map.Username = site.Username;
                    map.TenantName = site.TenantName;
                    cKLWRMapping1.mappingDetails.Add(map);
                }

                // An entry counts as a duplicate when both its URL and its authentication text
                // match exactly; user and tenant are ignored. For example, the same URL saved with
                // a different authentication adds a second entry.
                if (exsitingSites.Cast<RecentSitesMapping>().Where(mappingRecent => mappingRecent.Url == drpODURL.Text.Trim() && mappingRecent.Authentication == drpODAuthentication.Text).ToList().Count == 0)
                {
                    RecentSitesMapping map = new RecentSitesMapping();
                    map.Url = drpODURL.Text.Trim();
                    map.Authentication = drpODAuthentication.Text;
                    map.Username = drpODUserName.Text;
                    map.TenantName = drpODTenantName.Text;
                    cKLWRMapping1.mappingDetails.Add(map);
                }
                // The target folder is the error log's parent directory, the one LoadSites reads
                // from. It is created if it does not exist.
                var dr = Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath);
                if (!Directory.Exists(dr.FullName))
                {
                    Directory.CreateDirectory(string.Format("{0}", dr.FullName));
                }

                XmlSerializer xs = new XmlSerializer(typeof(RecentSitesMappingList));
                // The StreamWriter overwrites the whole file each time. LoadSites reads back Site
                // elements with Url, Authentication, Username and TenantName children, so the
                // serialized RecentSitesMappingList must keep those names for entries to survive a
                // round trip.
                StreamWriter writers = new StreamWriter(dr.FullName + "\\RecentSites.xml");
                xs.Serialize(writers, cKLWRMapping1);
                writers.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "WriteOneDriveRecentSites", ex.Message);
            }
        }

        /// <summary>
        /// Fills the OneDrive password from the stored profile of the selected user, if one exists.
        /// </summary>
        private void drpODUserName_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProfileManager profileManager = new ProfileManager();

            if (profileManager.IsProfileExists(drpODUserName.Text))
            {
                NetworkCredential credentials = (NetworkCredential)profileManager.GetNetworkCredential(drpODUserName.Text);
                txtODPassword.Text = credentials.Password;

            }
        }

        /// <summary>
        /// The profile dialog runs first and the profile lists are reloaded after it, so a profile
        /// added in the dialog appears in the user name combos.
        /// </summary>
        private void btnODAddProfile_Click(object sender, EventArgs e)
        {
            ShowProfileDialog();
            LoadProfilesCmbox();
        }

        /// <summary>
        /// Saves edited passwords back to the profile store for the Exchange user, the SharePoint
        /// user and, when rbtsql is checked, the SQL server. Each has its own try block, so a
        /// failure in one does not stop the others.
        /// </summary>
        private void CheckExistingCredential()
        {
            try
            {

                try
                {
                    NetworkCredential credentials = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(drpExchgUserName.Text.Trim());

                    // A profile is rewritten only when the box is not empty and its trimmed text
                    // differs from the stored password. For example, stored "abc" and typed "abd"
                    // rewrite it, while an empty box keeps "abc".
                    if ((credentials.Password != txtPassword.Text.Trim()) && txtPassword.Text != "")
                    {
                        // Any generic stored credential under that name is deleted before
                        // AddProfile saves the new password.
                        if (StoredCredential.Exists(drpExchgUserName.Text.Trim(), StoredCredentialType.Generic))
                        {
                            StoredCredential.Delete(drpExchgUserName.Text.Trim(), StoredCredentialType.Generic);
                        }
                        if (!ProfileManagerBase.AddProfile(drpExchgUserName.Text.Trim(), txtPassword.Text.Trim()))
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsExchg", "Unable to edit profile " + drpExchgUserName.Text.Trim());
                        }
                        else
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsExchg", "Profile details modified for " + drpExchgUserName.Text.Trim());
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckExistingCredentialExchg", ex.Message);
                }

                try
                {
                    // The SharePoint profile is checked the same way, using drpSPUserName and
                    // txtSPPassword.
                    NetworkCredential credentials = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(drpSPUserName.Text.Trim());

                    if ((credentials.Password != txtSPPassword.Text.Trim()) && txtSPPassword.Text != "")
                    {
                        if (StoredCredential.Exists(drpSPUserName.Text.Trim(), StoredCredentialType.Generic))
                        {
                            StoredCredential.Delete(drpSPUserName.Text.Trim(), StoredCredentialType.Generic);
                        }
                        if (!ProfileManagerBase.AddProfile(drpSPUserName.Text.Trim(), txtSPPassword.Text.Trim()))
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsSP", "Unable to edit profile " + drpSPUserName.Text.Trim());
                        }
                        else
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsSP", "Profile details modified for " + drpSPUserName.Text.Trim());
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckExistingCredentialSP", ex.Message);
                }

                try
                {
                    // The SQL profile is keyed by the server name, not the user name. Because &&
                    // short-circuits, no profile lookup happens unless rbtsql is checked.
                    if ((rbtsql.Checked) && (((NetworkCredential)ProfileManagerBase.GetNetworkCredentials(txtSQLSerName.Text.Trim())).Password != txtSQLPassword.Text.Trim()) && txtSQLPassword.Text != "")
                    {

                        if (StoredCredential.Exists(txtSQLSerName.Text.Trim(), StoredCredentialType.Generic))
                        {
                            StoredCredential.Delete(txtSQLSerName.Text.Trim(), StoredCredentialType.Generic);
                        }
                        if (!ProfileManagerBase.AddProfile(txtSQLSerName.Text.Trim(), txtSQLPassword.Text.Trim()))
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsSql", "Unable to edit profile " + txtSQLSerName.Text.Trim());
                        }
                        else
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidateCredentialsSql", "Profile details modified for " + txtSQLSerName.Text.Trim());
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckExistingCredentialSql", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckExistingCredential", ex.Message);
            }
        }

        private void drpODAuthentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableOneDriveFedAuth();
        }

        /// <summary>
        /// Both OneDrive controls are enabled first, and authentication index 1 then disables them,
        /// so a user name and password apply only to the other indexes.
        /// </summary>
        private void EnableOneDriveFedAuth()
        {
            drpODUserName.Enabled = true;
            txtODPassword.Enabled = true;



            if (drpODAuthentication.SelectedIndex == 1)
            {
                drpODUserName.Enabled = false;
                txtODPassword.Enabled = false;

            }
        }

        /// <summary>
        /// The single-factor panel stays enabled except while rdbMFA is checked.
        /// </summary>
        private void rdbMFA_CheckedChanged(object sender, EventArgs e)
        {
            pnlSFA.Enabled = true;
            if (rdbMFA.Checked)
            {
                pnlSFA.Enabled = false;
            }
        }

        /// <summary>
        /// Disposes the designer's components container, if any, before the base form disposes
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
